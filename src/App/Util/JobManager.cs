using System.Collections.Generic;

using BattleServer.Shared.Logic;
using App.View.Common;

using Master = App.Model.Master;

namespace App.Util
{
	public class JobManager
	{
		/// <summary>
		/// Lists every job's short name, in master order: white when the job can equip the
		/// artifact, gray when it cannot.
		/// </summary>
		public static void SetJobs (Master.Artifact artifact, ScrollView scrollView)
		{
			var list = new List<JobShortNameModel> ();
			foreach (var job in MasterCacher<JobCacher, Master.Job>.Instance ()) {
				var color = artifact.CanEquipByJobId (job.id) ? TextViewSetting.FontColor.White : TextViewSetting.FontColor.Gray;
				list.Add (new JobShortNameModel (job.shortName, color));
			}
			scrollView.UpdateView (list, false);
		}
	}
}
