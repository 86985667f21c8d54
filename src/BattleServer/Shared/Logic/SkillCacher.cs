/*
 * Exposes FindFromID for Skill master rows under the name FindMasterFromID.
 */
using BattleServer.Shared.Util;
using App.Model.Master;

namespace BattleServer.Shared.Logic
{
	public class SkillCacher : MasterCacher<SkillCacher, Skill>
	{
		public Skill FindMasterFromID(int id)
		{
			return FindFromID(id);
		}
	}
}
