// Stand-in for LINQ to GameObject, which no registry serves here: only the calls the game makes.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Unity.Linq
{
	public static class GameObjectExtensions
	{
		public static IEnumerable<T> OfComponent<T>(this IEnumerable<GameObject> objects) where T : Component
		{
			return objects.Select(o => o.GetComponent<T>()).Where(c => c != null);
		}

		public static IEnumerable<GameObject> Children(this GameObject gameObject)
		{
			return gameObject.transform.children.ToArray();
		}

		public static void ForEach<T>(this IEnumerable<T> source, Action<T> action)
		{
			foreach(var item in source) action(item);
		}
	}
}
