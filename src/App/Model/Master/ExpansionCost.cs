/*
 * Describes one expansion cost row: its type, step and count, the lupi and orb prices, and a
 * next_id that refers to another row.
 */
using System;
using JsonFx;

namespace App.Model.Master
{
	/// <summary>
	/// 拡張コスト設定モデル
	/// </summary>
	[Serializable]
	public class ExpansionCost : ModelBase
	{
		public int id;
		public ExpansionCostType type;
		public int step;
		public int count;
		public int next_id;
		public int lupi;
		public int orb;
	}
}
