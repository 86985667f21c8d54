using UnityEngine;
using System.Collections.Generic;
using System.Linq;

namespace App.Util
{
	/// <summary>
	/// Creates effects from their prefabs. An effect put back in the pool (it was disabled) is
	/// reused by the next spawn of the same prefab instead of a new copy.
	/// </summary>
	public static class EffectManager
	{
		// pooled instances, keyed by the name of the prefab they were made from
		private static readonly Dictionary<string, List<GameObject>> pool = new Dictionary<string, List<GameObject>>();
		private static readonly Dictionary<GameObject, string> prefabNames = new Dictionary<GameObject, string>();

		public static GameObject Spawn(GameObject prefab, GameObject parent = null, GameObject use = null, GameObject target = null, float scale = 1f)
		{
			if (prefab == null) return null;

			GameObject instance = null;
			List<GameObject> list;
			if (pool.TryGetValue(prefab.name, out list))
			{
				list.RemoveAll(go => go == null);
				instance = list.FirstOrDefault();
				if (instance != null) list.Remove(instance);
			}
			if (instance == null)
			{
				instance = (GameObject)Object.Instantiate(prefab);
				prefabNames[instance] = prefab.name;
			}

			if (parent != null)
			{
				instance.transform.parent = parent.transform;
				instance.transform.localPosition = prefab.transform.localPosition;
				instance.transform.localRotation = prefab.transform.localRotation;
			}
			if (target != null)
			{
				instance.transform.position = target.transform.position;
			}
			instance.transform.localScale = prefab.transform.localScale * scale;
			instance.SetActive(true);
			return instance;
		}

		/// <summary>
		/// A skill effect: placed under the camera anchor, at the target (or else the user).
		/// </summary>
		public static GameObject SpawnEffect(GameObject prefab, GameObject cameraAnchor, GameObject use, GameObject target, bool useIsYou, bool targetIsYou)
		{
			return Spawn(prefab, cameraAnchor, use, target ?? use);
		}

		public static void SetPool(GameObject instance)
		{
			if (instance == null || IsInPool(instance)) return;
			string name;
			if (!prefabNames.TryGetValue(instance, out name)) name = instance.name;
			if (!pool.ContainsKey(name)) pool[name] = new List<GameObject>();
			pool[name].Add(instance);
		}

		public static bool IsInPool(GameObject instance)
		{
			return pool.Values.Any(list => list.Contains(instance));
		}

		/// <summary>
		/// Destroys the pooled effects, keeping at most keep of each prefab.
		/// </summary>
		public static void ClearPool(int keep)
		{
			foreach (var list in pool.Values)
			{
				while (list.Count > keep)
				{
					var go = list[list.Count - 1];
					list.RemoveAt(list.Count - 1);
					prefabNames.Remove(go);
					if (go != null) Object.Destroy(go);
				}
			}
		}
	}
}
