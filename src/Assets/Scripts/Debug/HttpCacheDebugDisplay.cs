/*
 * Mirrors a static cache and its expiry table into a serialized list so the entries can be read in
 * the Inspector. Nothing is shown until SetCache has given it an expiry table.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Assets.Scripts.Debug {
	public class HttpCacheDebugDisplay : MonoBehaviour {

		static Dictionary<string, object> cache;
		static Dictionary<string, System.DateTime> expire;
		[SerializeField] List<string> cacheDisplay = new List<string> ();

		public static void SetCache(Dictionary<string, object> cache, Dictionary<string, System.DateTime> expire) {
			// Only the first non-null dictionaries are kept, and later calls leave the stored
			// references as they are.
			HttpCacheDebugDisplay.cache = HttpCacheDebugDisplay.cache ?? cache;
			HttpCacheDebugDisplay.expire = HttpCacheDebugDisplay.expire ?? expire;
		}

		void Update() {
			if (expire == null) {
				return;
			}
			cacheDisplay.Clear ();
			// Walks the expiry table and lists only keys that are also in the cache, as key,
			// expiry time and value type.
			foreach (var e in expire) {
				if (cache.ContainsKey (e.Key)) {
					var val = cache [e.Key];
					cacheDisplay.Add (e.Key + "(" + e.Value + "):" + val.GetType ());
				}
			}
		}
	}

}
