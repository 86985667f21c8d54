/*
 * General log severities ordered Debug to Fatal, plus skill-log detail levels and skill-log target
 * filters.
 */
using System.Diagnostics;

namespace BattleServer.Shared.UnityWrap
{
	public enum LogLevel
	{
		Debug,
		Info,
		Warning,
		Error,
		Fatal
	}

	public enum SkillLogLevel
	{
		All,
		Summary,
		Detail
	}

	public enum SkillLogTarget
	{
		All,
		Player,
		OwnParty,
		Monsters
	}
}
