/*
 * Filters cached Item rows. FindFromType copies all rows of a type into a new list, and
 * FindFromSkillID takes the first row with the skill ID, or default when there is none.
 */
using System.Linq;
using System.Collections.Generic;
using App.Model.Master;

namespace BattleServer.Shared.Logic
{
	public class ItemCacher : MasterCacher<ItemCacher, Item>
	{
		public List<Item> FindFromType(Item.Type type)
		{
			return this.Where(item => item.type == type).ToList();
		}

		public Item FindFromSkillID(int skill_id)
		{
			return this.FirstOrDefault(item => item.skill_id == skill_id);
		}
	}
}
