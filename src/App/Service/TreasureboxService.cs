/*
 * Lists, unlocks, shortens and opens treasure chests through the /treasurebox endpoints. The list
 * call fills chestList and salaryList together from one reply. Shorten and receive both overwrite
 * chestReceive, so whichever finishes last is the value kept, and unlock stores nothing. Every
 * call posts the chest id as a string, and receive also posts a type supplied by the caller.
 */
using App.Model;
using App.Model.Chest;
using BattleServer.Shared.UnityWrap;

using System.Collections;
using System.Collections.Generic;

namespace App.Service
{
	public class TreasureboxService : ServiceBase
	{
		public Chest[] chestList;
		public Salary[] salaryList;
		public ResponseChestReceive chestReceive;

		/// <summary>
		/// 宝箱チェック
		/// </summary>
		public IEnumerator RequestTreasureboxList()
		{
			var url = "/treasurebox/list";
			var client = new HttpClient<ResponseChestList>(url);
			yield return client.Execute();
			var response = client.GetResult();
			// Both arrays come from the same reply, so they always describe the same moment.
			chestList = response.chest;
			salaryList = response.salary;
		}

		/// <summary>
		/// 宝箱のロックを解除
		/// </summary>
		public IEnumerator RequestTreasureboxUnlock(int id)
		{
			var url = "/treasurebox/unlock";

			var client = new HttpClient<ResponseChestUnlock>(url);
			var data = new Dictionary<string, string>();
			data.Add("id", id.ToString());
			yield return client.Execute(data);
		}

		/// <summary>
		/// 宝箱の時間短縮
		/// </summary>
		public IEnumerator RequestTreasureboxShorten(int id)
		{
			var url = "/treasurebox/shorten";

			var client = new HttpClient<ResponseChestReceive>(url);
			var data = new Dictionary<string, string>();
			data.Add("id", id.ToString());
			yield return client.Execute(data);
			chestReceive = client.GetResult();
		}
		/// <summary>
		/// Posts both type and id, then replaces chestReceive with the parsed reply.
		/// </summary>
		public IEnumerator RequestTreasureboxReceive(string type, int id)
		{
			var url = "/treasurebox/receive";

			var client = new HttpClient<ResponseChestReceive>(url);
			var data = new Dictionary<string, string>();
			data.Add("type", type);
			data.Add("id", id.ToString());
			yield return client.Execute(data);
			chestReceive = client.GetResult();
		}
		
		/// <summary>
		/// The field names match the JSON keys chest and salary directly, with no JsonName mapping.
		/// </summary>
		private class ResponseChestList
		{
			public Chest[] chest;
			public Salary[] salary;
		}

		private class ResponseChestUnlock
		{
			public bool result;
		}

		/// <summary>
		/// Reply of shorten and receive: the type string plus the list of bonus contents granted.
		/// </summary>
		public class ResponseChestReceive
		{
			public string type;
			public BonusContent[] result;
		}
	}
}
