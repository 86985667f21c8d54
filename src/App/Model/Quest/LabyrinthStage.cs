/*
 * A labyrinth stage with its AP cost, mapped from use_ap. is_cleared and isNew each test one value
 * of its three-state status.
 */
using JsonFx;

namespace App.Model.Quest
{
	public class LabyrinthStage : ModelBase
	{
		public enum Status
		{
			newly,
			challenged,
			cleared
		}

		public int stage_id;
		public int is_challenged;
		public LabyrinthStage.Status status;
		[JsonName(Name = "use_ap")]
		public int useAP;

		public bool is_cleared {
			get {
				return status == LabyrinthStage.Status.cleared;
			}
		}

		public bool isNew {
			get {
				return status == LabyrinthStage.Status.newly;
			}
		}
	}
}
