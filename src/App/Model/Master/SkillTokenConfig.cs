/*
 * Holds skill token settings: per-view scale entries, the holding cap, and the pickup lifetime in
 * seconds.
 */
using System;
using JsonFx;


namespace App.Model.Master
{
	/// <summary>
	/// スキルトークン設定
	/// </summary>
	[Serializable]
	public class SkillTokenConfig
	{
		[JsonName("view_scale")]
		public SkillTokenViewConfig[] viewConfig;
		[JsonName("quantity_max")]
		public int quantityMax;							// 魂の欠片最大所持数
		[JsonName("life_time")]
		public int lifeTime;							// 魂の欠片の取得有効期限(秒)
	}
}
