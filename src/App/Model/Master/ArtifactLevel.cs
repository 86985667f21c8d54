using System;

namespace App.Model.Master
{
	// Master management
	[Serializable]
	public class ArtifactLevel : ModelBase
	{	
		public int level; 								// 装備レベル
		public int lupi_enhance; 						// 強化素材ルピ
		public int lupi_sell;							// 売却ルピ
		public int lupi_synthesis;						// 合成ルピ
		public int lupi_evolve_synthesis;				// 進化合成ルピ
		public int lupi_transcendence;					// 超越素材ルピ
	}
}
