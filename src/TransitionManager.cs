using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UniRx;
using UniRx.Triggers;

/// <summary>
/// シーン遷移のフェード(シーンをまたいで残る黒い全画面Image)
/// </summary>
public class TransitionManager : MonoBehaviour
{
	private const float Duration = 0.5f;

	private static TransitionManager instance;

	private Image fadeImage;

	private static TransitionManager Instance
	{
		get
		{
			if (instance == null)
			{
				instance = new GameObject("TransitionManager").AddComponent<TransitionManager>();
				instance.fadeImage = new GameObject("TransitionFade").AddComponent<Image>();
				instance.fadeImage.transform.SetParent(instance.transform, false);
				instance.fadeImage.color = new Color(0, 0, 0, 0);
				DontDestroyOnLoad(instance);
			}

			return instance;
		}
	}

	/// <summary>
	/// Lowers the black from 1 to 0, then calls onCompleted.
	/// </summary>
	public static void FadeIn(Action onCompleted = null)
	{
		Instance.Fade(1f, 0f, onCompleted);
	}

	/// <summary>
	/// Raises the black from 0 to 1, then loads the scene.
	/// </summary>
	public static void FadeOut(string sceneName)
	{
		Instance.Fade(0f, 1f, () => SceneManager.LoadScene(sceneName));
	}

	private void Fade(float from, float to, Action onCompleted)
	{
		var time = 0f;
		fadeImage.gameObject.SetActive(true);
		this.UpdateAsObservable().Do(_ => time += Time.deltaTime).Select(_ => time / Duration).TakeWhile(rate => rate <= 1).Subscribe(rate =>
		{
			fadeImage.color = new Color(0, 0, 0, Mathf.Lerp(from, to, rate));
		}, () =>
		{
			fadeImage.color = new Color(0, 0, 0, to);
			// A clear screen takes no taps.
			fadeImage.gameObject.SetActive(to > 0);
			if (onCompleted != null)
			{
				onCompleted();
			}
		});
	}
}
