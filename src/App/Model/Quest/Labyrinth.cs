/*
 * Labyrinth state: expiry text, caution, the newly reached area and floor, and its areas.
 */
using JsonFx;

namespace App.Model.Quest
{
	public class Labyrinth : ModelBase
	{
		[JsonName(Name = "expire_text")]
		public string expireText;
		public string caution;
		[JsonName(Name = "newly_area_id")]
		public int newlyAreaId;
		[JsonName(Name = "newly_floor")]
		public int newlyFloor;
		public LabyrinthArea[] areas;
	}
}
