/*
 * Finds Pose rows by ID, and picks the first of a list of IDs whose motion type, artifact type and
 * subtype all match.
 */
using App.Model.Master;

namespace BattleServer.Shared.Logic
{
	public class PoseCacher : MasterCacher<PoseCacher, Pose>
	{
		public Pose FindMasterFromID(int id)
		{
			return FindFromID(id);
		}

		/// <summary>
		/// IDs are tried in array order, and IDs with no row are skipped; null is returned when
		/// none match, including for an empty array.
		/// </summary>
		public Pose FindFromIDs(string motionType, Artifact.Type type, Artifact.SubType subType, int[] ids)
		{
			foreach (int id in ids)
			{
				Pose pose = FindFromID(id);
				if (pose != null
					&& pose.motion_type == motionType
					&& pose.type == type
					&& pose.subtype == subType
				)
				{
					return pose;
				}
			}

			return null;
		}
	}
}
