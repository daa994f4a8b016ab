using AnimatorExtension;
using UnityEngine;

/// <summary>
/// タップエフェクト管理
/// </summary>
public class TapEffectManager : SingletonMonoBehaviour<TapEffectManager>
{
	[SerializeField]
	private Animator tapEffectPrefab;

	public bool IsActive { get; set; }

	private void Update()
	{
		// Each tap spawns the effect at the tap position; it removes itself when its animation ends.
		if (IsActive && Input.GetMouseButtonDown(0))
		{
			var effect = Instantiate(tapEffectPrefab, transform, false);
			effect.transform.position = Input.mousePosition;
			effect.DestroyWhenFinished();
		}
	}
}
