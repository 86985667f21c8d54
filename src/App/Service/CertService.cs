/*
 * Exchanges a bridge session id for an API session id and an OAuth token pair, and stores all
 * three for later reads.
 */
namespace App.Service
{
	using System.Collections;
	using System.Collections.Generic;
	using System.Linq;
	using System.Text;


	using UnityEngine;

	using Util;

	public class CertService
	{
		private class ResponseCert
		{
			public string api_session_id;
			public string oauth_token;
			public string oauth_token_secret;
		}

		// ブリッジからネイティブに送る用のキー
		public string SessionId
		{
			get;
			protected set;
		}

		// OAUTH情報
		public string OAuthToken
		{
			get;
			protected set;
		}

		// 秘密xOAUTH鍵
		public string OAuthTokenSecret
		{
			get;
			protected set;
		}

		public IEnumerator RequestCert(string bridgeSessionId)
		{
			Dictionary<string, string> queries = new Dictionary<string, string>();
			queries["bridge_session_id"] = bridgeSessionId;
			// Adds the saved push payload only when PlayerPrefs has one.
			if (PlayerPrefs.HasKey("PushInfo") == true)
			{
				string payload = PlayerPrefs.GetString("PushInfo");

				queries["push_payload"] = payload;
			}

			string url = "/cert/index";

			// Escapes each key and value as UTF-8, then joins the pairs with "&".
			if (queries.Count > 0)
				url += '?' + string.Join("&", queries.Select(kvp => WWW.EscapeURL(kvp.Key, Encoding.UTF8) + '=' + WWW.EscapeURL(kvp.Value, Encoding.UTF8)).ToArray());

			var client = new HttpClient<ResponseCert>(url);
			yield return client.Execute(null, false, true, null, true);

			// The properties are set only after the request finishes.
			ResponseCert response = client.GetResult();
			SessionId = response.api_session_id;
			OAuthToken = response.oauth_token;
			OAuthTokenSecret = response.oauth_token_secret;
		}
	}
}
