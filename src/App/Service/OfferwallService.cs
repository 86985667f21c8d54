/*
 * Fetches the offerwall offers and premium gacha items from the server, and disables an offer by
 * id. RequestOfferwallList fills both lists from one response. The offerwallList getter then
 * filters the stored offers on every read, keeping only those whose close_date is later than
 * HttpClient.ServerTimeNow.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using App.Util;
using App.Model;
using App.Model.Shop;
using JsonFx;

namespace App.Service
{
	/// <summary>
	/// オファーウォール取得サービス
	/// </summary>
	public class OfferwallService
	{
		public class ResponseOfferwallList
		{
			/// <summary>
			/// JsonName maps the server keys offerwall_list and premium_list onto these fields.
			/// </summary>
			[JsonName(Name = "offerwall_list")]
			public Offerwall[] offerwallList;
			[JsonName(Name = "premium_list")]
			public ShopPremiumItem[] premiumList;
		}

		private Offerwall[] _offerwallList;
		/// <summary>
		/// Only the first id in this list is sent with the next list request, and then the list is
		/// emptied.
		/// </summary>
		public List<int> artifactIds = new List<int>();

		/// <summary>
		/// 利用可能なオファーウォールのリストクエリ。
		/// </summary>
		public Offerwall[] offerwallList
		{
			get
			{
				// The filter builds a new array on each read, so an offer drops out as soon as
				// server time reaches its close_date, without a refetch. The getter needs
				// RequestOfferwallList to have set the list first.
				return System.Array.FindAll(_offerwallList, delegate(Offerwall offerwall) {
					return (HttpClient.ServerTimeNow < offerwall.close_date);
				});
			}
			set { _offerwallList = value; }
		}

		/// <summary>
		/// 有償プレミアムガチャのオファーウォールリスト
		/// </summary>
		public ShopPremiumItem[] premiumList;

		public IEnumerator RequestOfferwallList(int af_id = 0)
		{
			var url = "/offerwall/list?chk_flag=1";
			// Example: artifactIds [12, 40] gives "/offerwall/list?chk_flag=1&af_id=12" and clears
			// both ids, so 40 is never sent.
			if( artifactIds.Count > 0 )
			{
				url += "&af_id=" + artifactIds[0];
				artifactIds.Clear();
			}
			var client = new HttpClient<ResponseOfferwallList>(url);
			yield return client.Execute();
			var response = client.GetResult();
			this.offerwallList = response.offerwallList;
			this.premiumList = response.premiumList;
		}

		public IEnumerator RequestOfferwallDisable(int id)
		{
			var url = "/offerwall/disable";
			var postData = new Dictionary<string,string> {
				{ "offer_id", id.ToString() }
			};
			// VoidHttpClient is used here because nothing from the response is kept.
			var client = new VoidHttpClient(url);
			yield return client.Execute(postData);
		}
	}
}
