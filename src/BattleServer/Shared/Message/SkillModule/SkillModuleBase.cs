namespace BattleServer.Shared.Message.SkillModule
{
	/// <summary>
	/// スキルモジュールのベース
	/// </summary>
	public class SkillModuleBase
	{
		/// <summary>対象のユーザーID</summary>
		public int UserID;
	}
}
