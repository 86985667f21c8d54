using System;
using JsonFx;

namespace App.Model.Master
{
	/// <summary>
	/// ジョブ経験値マスタークラス
	/// jlマスターモデル
	/// マスターデータから持ってくる Job level mastre
	/// </summary>
	[Serializable]
	public class JobLevel : ModelBase
	{
		//ジョブID
		[JsonName("ji")]
		public int jobId;
		//ジョブレベル
		[JsonName("jl")]
		public int jobLevel;
		//必要経験値
		[JsonName("exp")]
		public int exp;
		//加算スキルポイント
		[JsonName("sp")]
		public int point;
		//加算基礎パラ
		[JsonName("bs")]
		public BasicStatus basicStatus;
	}
}
