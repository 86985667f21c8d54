/*
 * Loads one instance of each master asset type and hands them out by type. MasterAssetTypes finds
 * the direct subclasses of MasterAssetBase in the App.Model.MasterAssets namespace. Initialize
 * loads each one from Resources or the asset bundle cache and swaps the filled table in at the
 * end. Reset clears the table.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using App.Model.MasterAssets;
using UnityEngine;
using App.Util;
using Sy;
using Sy.Util;

namespace App.Service
{
	/// <summary>
	/// マスターデータから引っ張ってくる情報をまとめたサービス
	/// </summary>
	public static class MasterAssetService
	{
		public static bool Initialized { get; private set; }
		private static Dictionary<Type, MasterAssetBase> assets;
		private static IEnumerable<Type> masterAssetTypes;
		public static IEnumerable<Type> MasterAssetTypes() {
			var baseType = typeof(MasterAssetBase);
			// Only the query is cached, not its results; it runs again each time the sequence is
			// enumerated.
			return masterAssetTypes ?? (masterAssetTypes = 
				AppDomain.CurrentDomain.GetAssemblies().SelectMany(a=>a.GetTypes())
				.Where(t=>t.Namespace=="App.Model.MasterAssets")
				.Where(t=>t.BaseType==baseType));
		}
		public static void Reset() {assets = null; Initialized = false;}
		private static MasterAssetBase LoadFromResources(string assetsName)
		{
			return Resources.Load<MasterAssetBase>(assetsName);
		}
		/// <summary>
		/// 初期化
		/// </summary>
		public static IEnumerator Initialize()
		{
			var assets = new Dictionary<Type, MasterAssetBase>();
			var types = MasterAssetTypes().ToArray();
			foreach(var t in types)
			{
				if (!SyResources.UseAssetBundle)
				{
					var assetsName = "Master/" + t.Name;
					assets[t] = LoadFromResources(assetsName);
				}
				else
				{
					assets[t] = SyResources.FindCache("master", t.Name.ToLower()) as MasterAssetBase;
				}
			}
			MasterAssetService.assets = assets;
			Initialized = true;
			// No frame is awaited; all loading happens in the first MoveNext.
			yield break;
		}
		/// <summary>
		/// Tの実体を取得。無ければnull
		/// </summary>
		/// <returns>The asset.</returns>
		public static T Get<T>() where T : MasterAssetBase
		{
			var t = typeof(T);
			// Before Initialize or after Reset, assets is null and this throws; a type whose asset
			// was not found returns null.
			return assets[t] as T;
		}

		public static MasterAssetBase Get(Type type)
		{
			return assets[type];
		}
	}
}
