using System;
using App.Model;
using System.Collections;
using System.Collections.Generic;
using App.Model.Feature;

namespace App.Service
{
	using Gacha = App.Model.Feature.Gacha;
	/// <summary>
	/// ガチャSVC
	/// </summary>
	public class GachaService : ServiceBase
	{
		/// <summary>
		/// リクエストするガチャを引くのレスポンス
		/// </summary> 
		/// <value>The results.</value>
		public BonusContent[] results { get; private set; }
		/// <summary>
		/// リクエストするガチャリストのレスポンス
		/// </summary>
		/// <value>The gachas.</value>
		public Gacha[] gachas { get; private set; }
		
		public GachaExchangeSeries[] responseExchangeSeries;
		
		/// <summary>
		/// ガチャリストの取得
		/// </summary>
		public IEnumerator RequestList(int bannerId=0)
		{
			const string url = "/gacha/list";

			// bannerId is always sent, so the default of 0 is passed to the server as banner_id=0
			// rather than left out.
			string setUrl = url + "?banner_id=" + bannerId;
			var client = new HttpClient<Gachas>(setUrl);
			yield return client.Execute();
			
			// gachas is assigned only after the request finishes, so it keeps the previous list
			// until then.
			gachas = client.GetResult().gachas;
		}
		
		/// <summary>
		/// ガチャを引く
		/// </summary>
		/// <param name="gachaId">Gacha identifier.</param>
		/// <param name="payType">Pay type.</param>
		/// <param name="lotCount">Lot count.</param>
		public IEnumerator RequestLot(int gachaId, Gacha.PayType payType, int lotCount=1)
		{
			const string url = "/gacha/lot";
			
			// POST用データを設定する
			var postData = new Dictionary<string, string>();
			postData.Add("gacha_id", gachaId.ToString());
			// The enum is sent by its member name, not its numeric value, so renaming a PayType
			// member changes what the server receives.
			postData.Add("pay_type", payType.ToString());
			postData.Add("lot_count", lotCount.ToString());
			
			// The exchange reply is read with the same ResponseLot shape as a draw, so both calls
			// overwrite results and a reader cannot tell which request produced the current value.
			var client = new HttpClient<ResponseLot>(url);
			yield return client.Execute(postData);
			
			results = client.GetResult().results;
		}
		
		public IEnumerator RequestExchangeList()
		{
			const string url = "/gacha/exchangelist";
			var client = new HttpClient<ResponseGachaExchangeSeries>(url);
			yield return client.Execute();
			// This field is public and writable, unlike results and gachas, so other code can
			// replace it between requests.
			responseExchangeSeries = client.GetResult().series;
		}
		
		public  IEnumerator RequestExchange(int shopId, int artifact_id)
		{
			const string url = "/gacha/exchange";
			
			// POST用データを設定する
			var postData = new Dictionary<string, string>();
			postData.Add("id", shopId.ToString());
			postData.Add("artifact_id", artifact_id.ToString());
			
			var client = new HttpClient<ResponseLot>(url);
			yield return client.Execute(postData);
			
			// Replaces any earlier draw results; callers that still need the draw outcome must
			// copy it before exchanging.
			results = client.GetResult().results;
		}
		
		/// <summary>
		/// リクエストするガチャを引くのレスポンス
		/// </summary>
		class ResponseLot
		{
			public BonusContent[] results;
		}
		
		/// <summary>
		/// リクエストするガチャリストのレスポンス
		/// </summary>
		class GachaList
		{
			public Gacha[] gachas;
		}

		// ----------
		// Model
		// ----------

		/// <summary>
		/// ガチャリスト
		/// </summary>
		public class Gachas : ModelBase
		{
			public Gacha[] gachas;	// ガチャ入ってます
		}


		// ================================================
		// ガチャ交換 関連
		// ================================================

		/// <summary>
		/// アーティファクト入手へのリンク情報
		/// </summary> 
		public class GachaExchangeArtifact : ModelBase
		{
			public int id;			/// <summary> ガチャ交換キャンペーンの内部で使用する、リンク情報のID </summary>
			public int point;			/// <summary> アーティファクトと交換するのに要するポイント数 </summary>
			/// <summary>
			/// Expected values are always, once and perweek; the string is kept as received.
			/// </summary>
			public string limited;			/// <summary> 交換の限定性 always/once/perweek </summary>
		}

		/// <summary>
		/// ガチャ交換キャンペーンの1シリーズ情報
		/// </summary> 
		public class GachaExchangeSeries : ModelBase
		{
			public int id;					/// <summary> ガチャ交換キャンペーンのID </summary> 
			public GachaService.GachaExchangeArtifact[] artifacts;			/// <summary> アーティファクトへのリンク情報 </summary>
			public string name;					/// <summary> シリーズ名 </summary>
			public DateTime open_date;					/// <summary> キャンペーン公開日時 </summary>
			public DateTime close_date;					/// <summary> キャンペーン終了日時 </summary>
		}

		/// <summary>
		/// ガチャ交換キャンペーンのシリーズレスポンス
		/// </summary>
		public class ResponseGachaExchangeSeries : ModelBase
		{
			public GachaService.GachaExchangeSeries[] series;
		}
		
	}
}
