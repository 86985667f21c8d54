/*
 * Maps sprite names to the NGUI atlas that contains them through a read-only IDictionary, and
 * keeps a static registry of loaded atlases by atlas name. LoadAtlasList loads a bundle path,
 * instantiates the list asset, builds the sprite map with InitializeDictionary, which also
 * registers each atlas, and hands the list to the caller. The lookup members read the private map,
 * so InitializeDictionary must run first. The Add and Clear calls throw, and the Remove calls
 * return false.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Sy.Util;
using App.Util;
using BattleServer.Shared.UnityWrap;

namespace App.View.Common
{
	public class IconAtlasList : ScriptableObject, IDictionary<string, UIAtlas>
	{
		#region IDictionary<string,UIAtlas> メンバ
		
		[SerializeField]
		List<UIAtlas> atlasList;
		/// <summary>
		/// InitializeDictionary builds this once; it is null until then.
		/// </summary>
		Dictionary<string, UIAtlas> dictionary;
		
		System.Collections.Generic.IEnumerator<KeyValuePair<string,UIAtlas>> System.Collections.Generic.IEnumerable<KeyValuePair<string,UIAtlas>>.GetEnumerator()
		{
			return dictionary.GetEnumerator();
		}
		
		public ICollection<string> Keys {
			get { return ((IDictionary<string, UIAtlas>)dictionary).Keys; }
		}
		
		public ICollection<UIAtlas> Values {
			get { return ((IDictionary<string, UIAtlas>)dictionary).Values; }
		}
		
		// Get スプライトから対象のアトラスを返す; 
		public UIAtlas this[string key] {
			get {
				return ((IDictionary<string, UIAtlas>)dictionary)[key];
			}
			set {
				((IDictionary<string, UIAtlas>)dictionary)[key] = value;
			}
		}
		
		//IconAtlasList.LoadAtlasList でロードされたアトラスを保持するための辞書
		static Dictionary<string, UIAtlas> loadedAtlas = new Dictionary<string, UIAtlas>();
		
		/// <summary>
		/// LoadAtlasList でロードしたアトラスの名前からアトラスを取得します。
		/// </summary>
		/// <param name="name"></param>
		/// <returns></returns>
		public static UIAtlas GetAtlasFromName (string name)
		{
			// Throws KeyNotFoundException when no atlas of that name has been loaded;
			// TryGetAtlasFromName is the form that does not throw.
			return loadedAtlas[name];
        }

        public static bool TryGetAtlasFromName(string atlasName, out UIAtlas atlas)
        {
            return loadedAtlas.TryGetValue(atlasName, out atlas);
        }
		
		public void InitializeDictionary (string thisAtlasName)
		{
			// A second call on the same instance throws, so each instance maps its atlases only
			// once.
			if (this.dictionary != null) {
				throw new InvalidOperationException ("すでにテーブルが初期化されています");
			}
			//辞書の初期化
			this.dictionary = new Dictionary<string, UIAtlas>(); 
			
			foreach (var atlas in this.atlasList) {
				foreach (string spriteName in atlas.GetListOfSprites()) {
					//アトラスが被っている場合は警告を出力
					//以下に例外を追加
					//・ワールドアイコンに使用するアトラス
					if(atlas.name != "WorldField" && atlas.name != "WorldField_highlight") {
						// The two world field atlases are exempt from this duplicate warning.
						if (dictionary.ContainsKey (spriteName)) {
							Debug.LogWarning("duplicate key" + spriteName);
						}
					}					
					// A later atlas overwrites an earlier one, so a sprite name found in several
					// atlases maps to the last atlas in atlasList that contains it.
					this.dictionary [spriteName] = atlas;
				}
				// This registry is static and shared by every instance. Loading the same atlas
				// name again replaces the older entry, and ClearLoadedAtlases empties it.
				loadedAtlas [atlas.name] = atlas;
			}
		}
		
		public UIAtlas GetAtlas(string spriteName)
		{
			UIAtlas atlas;

			// The indexer throws for an unknown sprite, but this returns null instead.
			if( this.TryGetValue(spriteName, out atlas) ){
				return atlas;
			}
			//ない場合はnull
			return null;
		}
		
		public UIAtlas GetAtlasByAtlasName(string atlasName)
		{
			// First throws InvalidOperationException when no atlas in the serialized list has that
			// name.
			return atlasList.First( a=> a.name == atlasName);
		}
		
		public void Add (string key, UIAtlas value)
		{
			throw new NotImplementedException("ゲーム中ではアトラスを追加できません。");
		}
		
		public void Add (KeyValuePair<string, UIAtlas> item)
		{
			throw new NotImplementedException("ゲーム中ではアトラスを追加できません。");
		}
		
		public bool ContainsKey (string key)
		{
			return ((IDictionary<string, UIAtlas>)dictionary).ContainsKey (key);
		}
		
		public bool Remove (string key)
		{
			return false;
		}
		
		public bool TryGetValue (string key, out UIAtlas value)
		{
			return ((IDictionary<string, UIAtlas>)dictionary).TryGetValue (key, out value);
		}
		
		public void Clear ()
		{
			throw new NotImplementedException("ゲーム中ではアトラスを削除できません。");
		}
		
		public bool Contains (KeyValuePair<string, UIAtlas> item)
		{
			return ((ICollection<KeyValuePair<string, UIAtlas>>)dictionary).Contains (item);
		}
		
		public void CopyTo (KeyValuePair<string, UIAtlas>[] array, int arrayIndex)
		{
			((ICollection<KeyValuePair<string, UIAtlas>>)dictionary).CopyTo (array, arrayIndex);
		}
		
		public int Count {
			get { return ((ICollection<KeyValuePair<string, UIAtlas>>)dictionary).Count; }
		}
		
		public bool IsReadOnly {
			get { return true; }
		}
		
		public bool Remove (KeyValuePair<string, UIAtlas> item)
		{
			return false;
		}
		
		public System.Collections.IEnumerator GetEnumerator ()
		{
			return ((IEnumerable<KeyValuePair<string, UIAtlas>>)dictionary).GetEnumerator ();
		}
		#endregion
		public static void ClearLoadedAtlases() {
            loadedAtlas = new Dictionary<string, UIAtlas>();
        }

        // NGUIでスプライトを指定して素材を表示する場合は、まずこれを呼び出してください。
        public static IEnumerator LoadAtlasList(string path, System.Action<IconAtlasList> callback)
        {


            // The instantiated copy, not the bundle asset, is initialised and passed to callback,
            // so each load builds its own map.
            yield return CoroutineWrapper.BeginCoroutine(SyResources.Load(path, false, handle => {

                // リソースのロード
                IconAtlasList result = GameObject.Instantiate(handle.GetObject("atlaslist")) as IconAtlasList;
                result.InitializeDictionary(path);
                callback(result);
            }),null);


        }
	}
}
