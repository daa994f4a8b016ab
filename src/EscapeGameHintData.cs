/*
 * Asset holding hint rows, each with flag, item and contents strings.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class EscapeGameHintData : ScriptableObject
{
	[Serializable]
	public class Param
	{
		public string Flag;
		public string Item;
		public string Contents;
	}

	public List<Param> param = new List<Param>();
}
