// Stand-in for LINQ to GameObject: the descendants of an object, depth first.
using System.Collections.Generic;
using UnityEngine;

namespace Unity.Linq
{
	public static class GameObjectExtensions
	{
		public static IEnumerable<GameObject> Descendants(this GameObject origin)
		{
			for (int i = 0; i < origin.transform.childCount; i++)
			{
				var child = origin.transform.GetChild(i).gameObject;
				yield return child;
				foreach (var descendant in child.Descendants()) yield return descendant;
			}
		}
	}
}
