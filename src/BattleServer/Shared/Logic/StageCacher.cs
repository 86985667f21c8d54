/*
 * Cached stage master rows, with a lookup for the first stage in an adventure-map world.
 */
using System.Linq;
using App.Model.Master;

namespace BattleServer.Shared.Logic
{
	/// <summary>
	/// ステージキャッシャー
	/// </summary>
	public class StageCacher : MasterCacher<StageCacher, Stage>
	{
		/// <summary>
		/// チュートリアル用のマップのステージを見つける
		/// </summary>
		public Stage FirstAdventureMapStage()
		{
			// Walks stage to area to world and returns the first stage in cache order whose world
			// has isAdventureMap set, or null when none has it.
			return this.FirstOrDefault(stage => stage.area.world.isAdventureMap);
		}
	}
}
