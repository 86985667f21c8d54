/*
 * Skill token slot change on a user.
 */
using System;
using BattleServer.Shared.Model;
using BattleServer.Logic;


namespace BattleServer.Shared.Message.SkillModule
{
	public class SkillTokenModule : SkillModuleBase
	{
		/// <summary>
		/// Index into the user's token array; identifies which slot changed.
		/// </summary>
		public int Index;  // SkillTokenの配列のインデックス 付与したスロットの管理に使用
		public float TimeLimit; // 残り場スト有効時間(秒)
		public bool IsRemoved;
	}
}
