/*
 * A quest stage. is_cleared and isNew each test one value of its three-state status.
 */
namespace App.Model.Quest
{
	public class Stage : ModelBase
	{
		public enum Status
		{
			newly,
			challenged,
			cleared
		}

		public int stage_id;
		public int is_challenged;
		public Stage.Status status;

		public bool is_cleared {
			get {
				return status == Stage.Status.cleared;
			}
		}

		public bool isNew {
			get {
				return status == Stage.Status.newly;
			}
		}
	}
}
