/*
 * Claims tutorial rewards for several progress steps in one request and keeps the rewards the
 * server returns in the rewards field.
 */
using BattleServer.Shared.Message;
using System;
using System.Collections;
using System.Collections.Generic;

namespace App.Service
{
	public class TutorialService : ServiceBase
	{
		public QuestReward rewards;
		
		public IEnumerator RequestReward(int[] progressIds)
		{
			var url = "/tutorial/reward";

			var postData = new Dictionary<string, string>();
			// The ids are joined with commas, so {3, 5, 8} is posted as progress_id=3,5,8, and an
			// empty array posts an empty string.
			postData.Add("progress_id", string.Join(",", Array.ConvertAll(progressIds, a => a.ToString())));

			var client = new HttpClient<ResponseQuestReward>(url);
			yield return client.Execute(postData, true, true, null, false);
			var response = client.GetResult();
			rewards = response.rewards;
		}
		
		class ResponseQuestReward
		{
			public QuestReward rewards;
		}
	}
}
