/*
 * Asset holding item rows: the item and sprite names, combination partner and result, and a
 * tap-acquired item with its trigger flag.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class EscapeGameItemMaster : ScriptableObject
{
	/// <summary> アイテム情報のクラス </summary>
	[Serializable]
	public class Param
	{
		public string ItemName;
		public string SpriteName;
		public string CombinableItemName;
		public string CombinedItemName;
		public string TapGetItemName;
		public string TapGetItemTriggerFlag;
	}

	public List<Param> param = new List<Param>();
}
