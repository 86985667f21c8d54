using System;

namespace App.Model.Master
{
	/// <summary>レア度</summary>
	// Master management
	[Serializable]
	public class ArtifactRarity : ModelBase
	{
		public int rarity; 						// 装備レアリティ
		public int lupi_evolve; 				// 進化素材ルピ
		public int lupi_sell;					// 売却ルピ
		public int lupi_synthesis;				// 合成ルピ
		public int lupi_evolve_synthesis;		// 進化合成ルピ
		public int lupi_transcendence;			// 覚醒後超越素材ルピ
	}
}
