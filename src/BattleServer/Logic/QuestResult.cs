/*
 * Holds a quest's outcome: whether it was cleared, per-wave and per-item results, and damage, heal
 * and plasma tallies.
 */
using System.Collections.Generic;
using System.Linq;

namespace BattleServer.Logic
{
	/// <summary>
	/// クエストの結果を保持する
	/// </summary>
	public class QuestResult
	{
		/// <summary>
		/// クリアしたかどうか
		/// </summary>
		public bool cleared;

		public Dictionary<int,WaveResult> wave_results;
		public Dictionary<int,int> item_results;
		public int largest_phy_dmg;
		public int largest_mag_dmg;
		public int largest_heal;
		public int receive_plasma_count;
		public int give_plasma_count;

		public QuestResult()
		{
			wave_results = new Dictionary<int, WaveResult>();
			item_results = new Dictionary<int, int>();
		}

		public static Dictionary<int,WaveResult> CreateWaveResults(int[] waveIndexes, WaveResult[] listWaveResult)
		{
			// Each index is both key and array position, so indexes must be in range and unique,
			// or ToDictionary throws; {0,2} maps to listWaveResult[0] and listWaveResult[2].
			return waveIndexes.ToDictionary(index => index, index => listWaveResult[index]);
		}
	}
}
