/*
 * Fetches the player's present box and takes presents by id. Both requests parse a
 * PresentStatusList and replace the stored list and the maximum count. Only RequestReceipt also
 * sets resultPresentStatusList from receive_result; the list request leaves that field as it was.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using App.Model;
using App.Util;
using App.Model.Present;

namespace App.Service
{
	/// <summary>
	/// プレゼントサービスです。
	/// </summary>
	public class PresentService : ServiceBase
	{
		public class PresentStatusList
		{
			/// <summary>
			/// The JSON keys max, status and receive_result map onto these three fields.
			/// </summary>
			[JsonFx.JsonName(Name = "max")]
			public int maxRetention;

			[JsonFx.JsonName(Name = "status")]
			public PresentStatus[] list;

			[JsonFx.JsonName(Name = "receive_result")]
			public ResultPresentStatus[] receiveResult;
		}


		/// <summary>
		/// プレゼントの最大保有数
		/// </summary>
		/// <remarks>サーバから取得します</remarks>
		public int maxRetention;

		/// <summary>
		/// プレゼントのリスト
		/// </summary>
		public PresentStatus[] presentStatusList;

		/// <summary>
		/// プレゼント受取結果のリスト
		/// </summary>
		/// <remarks>
		/// 年指定の正常に処理したプレゼントが格納されています
		/// </remarks>
		public ResultPresentStatus[] resultPresentStatusList;


		/// <summary>
		/// プレゼントリストをリクエストする
		/// </summary>
		/// <returns>The present list.</returns>
		public IEnumerator RequestPresentList()
		{
			string url = "/present/list";
			var client = new HttpClient<PresentStatusList>(url);

			yield return client.Execute();

			var presents = client.GetResult();

			presentStatusList = presents.list;
			// The maximum is refreshed on every fetch, not fixed on the client.
			maxRetention = presents.maxRetention;
		}

		/// <summary>
		/// プレゼントを受け取り、削除する。
		/// </summary>
		/// <returns>The present.</returns>
		/// <param name="presentIds">Present identifiers.</param>
		public IEnumerator RequestReceipt(int[] presentIds)
		{
			string url = "/present/take";
			var client = new HttpClient<PresentStatusList>(url);
			var postData = new Dictionary<string, string>();

			// Example: ids {101, 102} are posted as present_ids "101,102".
			postData.Add("present_ids", string.Join(",", Array.ConvertAll(presentIds, id => id.ToString())));

			yield return client.Execute(postData);

			var presents = client.GetResult();

			presentStatusList = presents.list;
			maxRetention = presents.maxRetention;
			// Holds the per-present outcome of this take request only.
			resultPresentStatusList = presents.receiveResult;
		}
	}
}
