/*
 * Status effect change on a user.
 */
using System;
using BattleServer.Shared.Model;

namespace BattleServer.Shared.Message.SkillModule
{
	public class StatusModule : SkillModuleBase
	{
		public StatusType Type;
		public int GroupId; 
		/// <summary>
		/// Starts at 1 unless it is set otherwise.
		/// </summary>
		public int Value = 1; // 付加値
		public bool IsRemoved;
		public int ResultValue;
		public float TimeLimit;
	}
}
