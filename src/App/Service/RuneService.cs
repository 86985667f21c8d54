/*
 * Reads the rune inventory and an analysis preview, and posts sales, disassembly and inventory
 * expansion. The list, analysis and disassembly answers land in public fields that each request
 * replaces. Sales and expansion read no answer, so list keeps its old contents until
 * RequestRuneList runs again.
 */
using App.Model;
using App.Model.Artifact;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace App.Service
{
	/// <summary>
	/// ルーンSVC
	/// </summary>
	public class RuneService : ServiceBase
	{
		/// <summary>
		/// Set only by RequestRuneList, not updated by selling or disassembling.
		/// </summary>
		public Rune[] list;

		// 分析結果: 必ず得られるアイテム, 追加で得られるアイテムとその確率(%)
		public Item constantItem;
		public Item additionItem;
		public float additionRate;

		// 分解で得たアイテム
		public Item[] disassemblyItems;

		#region API RESPONSE INNER CLASS
		public class ResponseRuneList
		{
			public Rune[] runes;
		}

		public class ResponseAnalyzeList
		{
			public Item constant_item;
			public Item addition_item;
			public float addition_rate;
		}

		public class ResponseDisassemble
		{
			public Item[] items;
		}
		#endregion

		public IEnumerator RequestRuneList()
		{
			var client = new HttpClient<ResponseRuneList>("/rune/list");
			yield return client.Execute(null, false);
			list = client.GetResult().runes;
		}

		public IEnumerator SellRune(int id, int quantity)
		{
			var postData = new Dictionary<string, string>();
			postData.Add("id", id.ToString());
			postData.Add("quantity", quantity.ToString());
			var client = new VoidHttpClient("/rune/sell");
			yield return client.Execute(postData);
		}

		/// <summary>
		/// Sells several runes at once: the ids and their quantities go as two comma-separated
		/// values in the same order.
		/// </summary>
		public IEnumerator PackageSellRune(Dictionary<int, int> runes)
		{
			var postData = new Dictionary<string, string>();
			// Keys and Values of the same dictionary enumerate in matching order, so the i-th id
			// pairs with the i-th quantity. For example, {3:2, 8:5} posts ids "3,8" and quantities
			// "2,5".
			postData.Add("ids", string.Join(",", runes.Keys.Select(a => a.ToString()).ToArray()));
			postData.Add("quantities", string.Join(",", runes.Values.Select(a => a.ToString()).ToArray()));
			var client = new VoidHttpClient("/rune/packagesell");
			yield return client.Execute(postData);
		}

		public IEnumerator RequestAnalyzeList(int id)
		{
			// The id goes in the query string, and the cache is bypassed.
			var client = new HttpClient<ResponseAnalyzeList>("/rune/analyze?id=" + id);
			yield return client.Execute(null, false);
			var response = client.GetResult();
			constantItem = response.constant_item;
			additionItem = response.addition_item;
			additionRate = response.addition_rate;
		}

		public IEnumerator DisassembleRune(int id, int quantity)
		{
			var postData = new Dictionary<string, string>();
			postData.Add("id", id.ToString());
			postData.Add("quantity", quantity.ToString());
			var client = new HttpClient<ResponseDisassemble>("/rune/disassemble");
			// False, so each disassembly result comes fresh from the server.
			yield return client.Execute(postData, false);
			disassemblyItems = client.GetResult().items;
		}

		public IEnumerator ExpandRuneList(App.Model.Master.ConsumeType type)
		{
			var postData = new Dictionary<string, string>();
			// ToString posts the enum member's name, not its number, unlike the mode in
			// QuestService.MatchRoom.
			postData.Add("type", type.ToString());
			var client = new VoidHttpClient("/rune/expand");
			yield return client.Execute(postData);
		}
	}
}
