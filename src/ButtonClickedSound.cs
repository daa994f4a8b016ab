/*
 * Plays the assigned sound effect through SoundManager each time the Button on the same object is
 * clicked.
 */
using UnityEngine;
using UnityEngine.UI;
using UniRx;

[RequireComponent(typeof(Button))]
public class ButtonClickedSound : MonoBehaviour
{
	[SerializeField]
	private AudioClip clickedAudioClip;

	private void Start()
	{
		this.GetComponent<Button>().OnClickAsObservable()
			.Subscribe(x =>
			{
				SoundManager.Instance.PlaySe(clickedAudioClip);
			});
	}
}
