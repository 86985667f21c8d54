/*
 * Holds one serializable chest master record; snake_case JSON keys resource_id, unlock_time and
 * ins_date map onto camelCase fields.
 */
using JsonFx;

namespace App.Model.Master
{
	// 宝箱
	[System.Serializable]
	public class Chest : ModelBase
	{
		public int		id;
		public string	name;
		public string	description;
		[JsonName( Name = "resource_id" )]
		public string	resourceId;
		[JsonName( Name = "unlock_time" )]
		public int		unlockTime;
		public int		weight;
		[JsonName( Name = "ins_date" )]
		public string insDate;
	}
}
