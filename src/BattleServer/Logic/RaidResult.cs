namespace BattleServer.Logic
{
	/// <summary>
	/// レイド結果.
	/// </summary>
	public class RaidResult
	{
		/// <summary>
		/// Damage dealt to the raid boss.
		/// </summary>
		public int boss_dmg;
	}
}
