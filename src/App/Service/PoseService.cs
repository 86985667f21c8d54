/*
 * Gets the character's pose id lists from /pose/list and sends the chosen ids to /pose/set.
 * SetPose does not refresh the stored pose, so RequestPoseList must run again to see the change.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace App.Service
{
	public class PoseService : ServiceBase
	{
		public class Pose
		{
			public int[] list;
			public int[] selected;
		}

		public Pose pose;


		/// <summary>
		/// モーション一覧を取得
		/// </summary>
		/// <returns></returns>
		public IEnumerator RequestPoseList()
		{
			var url="/pose/list";
			var client = new HttpClient<Pose>(url);

			yield return client.Execute();

			pose = client.GetResult();
		}

		/// <summary>
		/// モーション設定
		/// </summary>
		/// <returns></returns>
		public IEnumerator SetPose(int[] updatePoses)
		{
			var url="/pose/set";

			var postData = new Dictionary<string, string>();
			// Ids are joined with commas; for example, {3, 7} becomes "3,7", and an empty array
			// sends an empty string.
			postData.Add("ids", string.Join(",", Array.ConvertAll(updatePoses, a => a.ToString())));

			var client = new VoidHttpClient(url);
			yield return client.Execute(postData, true, true, null, false);
		}
	}
}
