using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// セーブデータの読み書き(JSONをPreviewLabs.PlayerPrefsに文字列で保存)
/// </summary>
public static class PlayerPrefsUtils
{
	public static void SaveClass<T>(string key, T value)
	{
		PreviewLabs.PlayerPrefs.SetString(key, JsonUtility.ToJson(value));
	}

	/// <summary>
	/// Returns null when nothing is saved under the key.
	/// </summary>
	public static T LoadClass<T>(string key) where T : class
	{
		if (!PreviewLabs.PlayerPrefs.HasKey(key))
		{
			return null;
		}

		return JsonUtility.FromJson<T>(PreviewLabs.PlayerPrefs.GetString(key));
	}

	public static void SaveList<T>(string key, List<T> list)
	{
		SaveClass(key, new JsonSerialization<T>(list));
	}

	public static List<T> LoadList<T>(string key)
	{
		var data = LoadClass<JsonSerialization<T>>(key);
		return data != null ? data.ToList() : new List<T>();
	}

	public static void SaveDict<TKey, TValue>(string key, Dictionary<TKey, TValue> dict)
	{
		SaveClass(key, new JsonSerialization<TKey, TValue>(dict));
	}

	public static Dictionary<TKey, TValue> LoadDict<TKey, TValue>(string key)
	{
		var data = LoadClass<JsonSerialization<TKey, TValue>>(key);
		return data != null ? data.ToDictionary() : new Dictionary<TKey, TValue>();
	}
}
