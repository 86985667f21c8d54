/*
 * Wraps four mission endpoints as coroutines. Each one creates an HttpClient for MissionList,
 * waits for Execute, and stores the parsed result in the shared list field. All four write that
 * same field, so whichever request completes last decides its contents, and results from explore,
 * letter, reward and delete are not kept apart.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using App.Model;
using App.Util;

namespace App.Service
{
	/// <summary>
	/// ミッション通信サービス
	/// </summary>
	public class MissionService
	{
		/// <summary>
		/// Holds the MissionList from the most recently completed request of any kind; it is null
		/// until one finishes.
		/// </summary>
		public MissionList list;



		/// <summary>
		/// ミッション(探検)取得API
		/// </summary>
		/// <returns></returns>
		public IEnumerator RequestMissionExplore()
		{
			string url = "/mission/explore";
			HttpClient<MissionList> client = new HttpClient<MissionList> (url);

			// GetResult is read only after the yielded Execute completes, so list is assigned from
			// a finished request.
			yield return client.Execute();

			this.list = client.GetResult ();
		}



		/// <summary>
		/// ミッション(手紙)取得API
		/// </summary>
		/// <returns></returns>
		public IEnumerator RequestMissionLetter()
		{
			string url = "/mission/letter";
			HttpClient<MissionList> client = new HttpClient<MissionList> (url);

			yield return client.Execute ();

			this.list = client.GetResult ();
		}



		/// <summary>
		/// ミッション(報酬受け取り)サービス
		/// </summary>
		/// <param name="id"></param>
		/// <returns></returns>
		public IEnumerator RequestMissionReward(int id)
		{
			string url = "/mission/reward";
			HttpClient<MissionList> client = new HttpClient<MissionList> (url);
			// The id is posted as the form field mission_id in decimal text; for example, id 42 is
			// sent as "42".
			Dictionary<string, string> postData = new Dictionary<string, string> {
				{ "mission_id", id.ToString () }
			};

			yield return client.Execute (postData);

			this.list = client.GetResult ();
		}



		public IEnumerator RequestMissionDelete(int id)
		{
			string url = "/mission/delete";
			HttpClient<MissionList> client = new HttpClient<MissionList> (url);
			Dictionary<string, string> postData = new Dictionary<string, string> {
				{ "mission_id", id.ToString () }
			};

			// Delete posts the same form shape as reward, and it too replaces list with the
			// MissionList the server returns.
			yield return client.Execute (postData);

			this.list = client.GetResult ();
		}
	}
}
