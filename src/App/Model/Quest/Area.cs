/*
 * A quest area with its stages. is_cleared and is_new each test one value of its three-state
 * status.
 */
namespace App.Model.Quest
{
	public class Area : ModelBase
	{
		public enum Status
		{
			newly,
			watched,
			cleared
		}

		public int area_id;
		public Area.Status status;
		public Stage[] stages;

		public bool is_cleared {
			get {
				return status == Area.Status.cleared;
			}
		}

		public bool is_new {
			get {
				return status == Area.Status.newly;
			}
		}
	}
}
