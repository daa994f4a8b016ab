/*
 * Asset rows read by the story manager: group, command, a text argument, and a duration in seconds
 * for fades.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class EscapeGameStoryScript : ScriptableObject
{
	/// <summary> ストーリーデモデータ情報のクラス </summary>
	[Serializable]
	public class Param
	{
		public string GroupName;
		public string Command;
		public string Contents;
		public double Duration;
	}

	public List<Param> param = new List<Param>();
}
