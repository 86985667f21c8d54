/*
 * Wraps the SNS share and invite endpoints. Each coroutine requests one path, waits on the client
 * and, where it keeps a result, stores it in snsList or snsInvite for the caller to read after
 * completion. The reward claim posts the reward id as a string and stores nothing from the reply.
 */
using App.Model;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace App.Service
{
	public class SnsService : ServiceBase
	{
		public SnsPost[] snsList;
		public ResultSnsInvite snsInvite;

		/// <summary>
		/// SNS投稿報酬一覧の取得
		/// </summary>
		/// <returns>当日のSNS共有一覧</returns>
		public IEnumerator RequestSharelist()
		{
			var url = "/sns/sharelist";
			var client = new HttpClient<ResponseList>(url);
			yield return client.Execute();
			var result = client.GetResult();
			// Replaces the whole list each time, so a caller holding the old array keeps the
			// earlier data.
			snsList = result.snsList;
		}

		/// <summary>
		/// Wire shape of /sns/sharelist, mapping the sns_list JSON key onto snsList.
		/// </summary>
		public class ResponseList
		{
			[JsonFx.JsonName(Name = "sns_list")]
			public SnsPost[] snsList;
		}
		
		/// <summary>
		/// SNS投稿報酬を受け取る
		/// </summary>
		/// <param name="id">SNS投稿報酬ID</param>
		public IEnumerator RequestSharereward(int id)
		{
			var url = "/sns/sharereward";
			var postData = new Dictionary<string, string>{
				{"id", id.ToString()}
			};

			var client = new HttpClient<ResultSnsPost>(url);
			yield return client.Execute(postData);
		}

		public class ResultSnsPost
		{
			BonusContent content;
			string status;
		}

		/// <summary>
		/// SNS招待
		/// </summary>
		/// <returns>招待URL</returns>
		public IEnumerator RequestSnsInvite()
		{
			var url = "/sns/invite";
			var client = new HttpClient<ResultSnsInvite>(url);
			yield return client.Execute();
			var result = client.GetResult();
			snsInvite = result;
		}

		/// <summary>
		/// Reply of /sns/invite, stored whole in snsInvite. Message and url come straight from the
		/// same-named JSON keys.
		/// </summary>
		public class ResultSnsInvite
		{
			public string message;
			public string url;
		}
	}
}
