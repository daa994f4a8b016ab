/*
 * Editor-created asset that pairs a BGM clip with two lengths in seconds: the intro, and the
 * length up to the end of the looped part. The fields are set in the inspector and are only read
 * through the getters.
 */
using UnityEngine;

/// <summary>
/// BGMデータのスクリプタブルオブジェクト
/// </summary>
[CreateAssetMenu(menuName = "ScriptableObject/BgmDataScriptableObject", fileName = "BgmDataScriptableObject", order = 10000)]
public class BgmDataScriptableObject : ScriptableObject
{
	[SerializeField, Header("BGMデータ")]
	private AudioClip bgm;

	/// <summary>
	/// イントロの長さ[sec]
	/// </summary>
	[SerializeField, Header("イントロの長さ")]
	private float introLength;

	/// <summary>
	/// ループする最後までの長さ[sec]
	/// </summary>
	[SerializeField, Header("ループする最後までの長さ")]
	private float endLength;

	/// <summary>
	/// BGM情報
	/// </summary>
	public AudioClip Bgm
	{
		get { return bgm; }
	}

	public float IntroLength
	{
		get { return introLength; }
	}

	public float EndLength
	{
		get { return endLength; }
	}
}
