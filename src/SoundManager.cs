using EscapeGame.Common;
using UnityEngine;

/// <summary>
/// サウンド管理
/// </summary>
public class SoundManager : SingletonMonoBehaviour<SoundManager>
{
	private AudioSource seSource;

	private AudioSource bgmSource;

	private BgmDataScriptableObject currentBgm;

	private float bgmVolume;

	private float fadeInTime;

	private float fadeTime;

	private void Awake()
	{
		seSource = gameObject.AddComponent<AudioSource>();
		bgmSource = gameObject.AddComponent<AudioSource>();
	}

	private void Update()
	{
		if (currentBgm == null)
		{
			return;
		}

		// The volume rises from 0 over fadeInTime seconds.
		fadeTime += Time.deltaTime;
		bgmSource.volume = fadeInTime > 0 ? Mathf.Lerp(0, bgmVolume, fadeTime / fadeInTime) : bgmVolume;

		// The intro plays once; past EndLength play goes back to IntroLength.
		if (bgmSource.time >= currentBgm.EndLength)
		{
			bgmSource.time -= currentBgm.EndLength - currentBgm.IntroLength;
		}
	}

	/// <summary>
	/// Plays the clip once at the SE volume of the settings, so SE off plays it at 0.
	/// </summary>
	public void PlaySe(AudioClip clip)
	{
		seSource.PlayOneShot(clip, GameManager.Instance.SettingInfo.SeVolume);
	}

	public void PlaySe(string name)
	{
		PlaySe(Resources.Load<AudioClip>(string.Format("SE/{0}", name)));
	}

	public void PlayBgm(string name, float volume, float fadeInTime)
	{
		currentBgm = Resources.Load<BgmDataScriptableObject>(string.Format("BGM/{0}", name));
		if (currentBgm == null)
		{
			return;
		}

		bgmVolume = GameManager.Instance.SettingInfo.BgmVolume * volume;
		this.fadeInTime = fadeInTime;
		fadeTime = 0f;
		bgmSource.clip = currentBgm.Bgm;
		bgmSource.volume = fadeInTime > 0 ? 0f : bgmVolume;
		bgmSource.Play();
	}
}
