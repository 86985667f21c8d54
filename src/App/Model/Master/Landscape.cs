using System;
using JsonFx;
using BattleServer.Shared.Util;

namespace App.Model.Master
{
	/// <summary>
	/// スカイボックスマスターモデル
	/// </summary>
	[Serializable]
	public class Landscape : ModelBase
	{
		public int id;
		public string terrain_id;
		public string myroom_bg_id;
		public string lobby_bg_id;
		public string lightparam_id;
		
		private static readonly string ResourcesRootPath = "landscape";

		/// <summary>
		/// スカイボックスリソースのパスを取得する
		/// </summary>
		public string GetResourcePath()
		{
			// The resource folder has the same name as the terrain_id file inside it.
			return BattleServer.Shared.Util.Util.PathCombine(ResourcesRootPath, terrain_id);
		}

		/// <summary>
		/// スカイボックスリソースのファイル名を返却する
		/// </summary>
		public string GetResourceFileName()
		{
			return terrain_id;
		}

		/// <summary>
		/// ロビーの背景画像が置いてあるパスを返却する
		/// </summary>
		public string GetLobbyBgPath()
		{
			return "scenario/bg/";
		}

		/// <summary>
		/// ロビーの背景画像のテクスチャ名
		/// </summary>
		public string GetLobbyBgName()
		{
			// Joins lobby_bg_id with lobby_bg_id suffixed by "_cp", which gives a folder and a
			// texture name derived from the same ID.
			return BattleServer.Shared.Util.Util.PathCombine( lobby_bg_id, lobby_bg_id + "_cp");
		}
	}
}
