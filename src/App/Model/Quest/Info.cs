/*
 * Quest info holding monster ids and reward strings. JsonName maps the snake_case keys.
 */
using JsonFx;

namespace App.Model.Quest
{
	public class Info : ModelBase
	{
		[JsonName(Name = "monster_ids")]
		public int[] monsterIds;
		public string[] rewards;
		[JsonName(Name = "first_rewards")]
		public string[] firstRewards;
	}
}
