/*
 * Holds an explore mission's master data and resolves its icon atlas from resouceId through the
 * shared Item.iconAtlasList.
 */
using System;
using JsonFx;
using App.View.Common;

namespace App.Model.Master
{
	/// <summary>
	/// 探索ミッションマスター
	/// </summary>
	[Serializable]
	public class ExploreMissionMaster
	{
		public int id;
		public string name;
		public string description;
		[JsonName("feature_id")]
		public int featureId;
		[JsonName("stage_id")]
		public int stageId;
		[JsonName("resource_id")]
		public string resouceId;

		/// <summary>
		/// 画像ファイル名を返却する
		/// </summary>
		public string GetResourceFileName()
		{
			return resouceId;
		}

		public UIAtlas GetAtlas()
		{
			// Item.iconAtlasList is a static field set by Item.SetAtlasList; it must be assigned
			// before this call, or the call throws NullReferenceException.
			return Item.iconAtlasList.GetAtlas(GetResourceFileName());
		}
	}
}
