/*
 * Wrappers that give a List or a Dictionary a field layout Unity serialization can handle. The
 * list is kept as one serialized field. The dictionary is flattened into parallel key and value
 * lists before serializing and rebuilt from them after deserializing.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// JSONシリアライズ用クラス(List<T>用)
/// </summary>
[System.Serializable]
public class JsonSerialization<T>
{
	[SerializeField]
	private List<T> target;
	public JsonSerialization(List<T> target) { this.target = target; }
	public List<T> ToList() { return target; }
}

/// <summary>
/// JSONシリアライズ用クラス(Dictionary<TKey, TValue>用)
/// </summary>
[System.Serializable]
public class JsonSerialization<TKey, TValue> : ISerializationCallbackReceiver
{
	[SerializeField]
	private List<TKey> keys;
	[SerializeField]
	private List<TValue> values;

	private Dictionary<TKey, TValue> target;
	public JsonSerialization(Dictionary<TKey, TValue> target)
	{
		this.target = target;
	}

	public Dictionary<TKey, TValue> ToDictionary()
	{
		return target;
	}

	/// <summary>
	/// シリアライズ前のコールバック
	/// </summary>
	public void OnBeforeSerialize()
	{
		// Keys and Values enumerate in matching order, so index i in both lists belongs to the
		// same entry.
		keys = new List<TKey>(target.Keys);
		values = new List<TValue>(target.Values);
	}

	/// <summary>
	/// デシリアライズ後のコールバック
	/// </summary>
	public void OnAfterDeserialize()
	{
		// Extra items in the longer list are dropped, and a duplicate key makes Add throw.
		var count = System.Math.Min(keys.Count, values.Count);
		target = new Dictionary<TKey, TValue>(count);
		for (var i = 0; i < count; ++i)
		{
			target.Add(keys[i], values[i]);
		}
	}
}
