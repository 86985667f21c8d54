using System;
using System.Collections;
using System.Collections.Generic;
using BattleServer.Shared.Logic;
using UnityEngine;

namespace App.Service
{
	/// <summary>
	/// HTTP送信. One request at a time goes out through WWW: a GET without data, a form POST with
	/// it, with the given headers. The callback runs on the frame loop with the answer, or with
	/// HttpResponse.Timeout when the server cannot be reached or does not answer in time.
	/// </summary>
	public class SendWWW : SySingleton<SendWWW>
	{
		// 秒
		public float timeout = 30f;

		private int sendingCount;

		// 送信中は次のリクエストを待たせる
		public bool IsLock { get { return sendingCount > 0; } }

		// 完了したリクエストの数
		public float progress { get; private set; }

		public void Send(string url, byte[] data, Hashtable headers, bool isResponseByteFormat, Action<HttpResponse> callback)
		{
			sendingCount++;
			StartCoroutine(SendRoutine(url, data, headers, isResponseByteFormat, callback));
		}

		private IEnumerator SendRoutine(string url, byte[] data, Hashtable headers, bool isResponseByteFormat, Action<HttpResponse> callback)
		{
			var requestHeaders = new Dictionary<string, string>();
			if (headers != null)
			{
				foreach (DictionaryEntry header in headers)
				{
					requestHeaders[header.Key.ToString()] = header.Value.ToString();
				}
			}

			var startTime = Time.realtimeSinceStartup;
			var www = new WWW(url, data, requestHeaders);
			while (!www.isDone && Time.realtimeSinceStartup - startTime < timeout)
			{
				yield return null;
			}

			HttpResponse response;
			string status;
			// No status line means no answer: the server was not reached or took too long.
			if (!www.isDone || !www.responseHeaders.TryGetValue("STATUS", out status))
			{
				response = HttpResponse.Timeout(url);
			}
			else
			{
				var responseHeaders = new Dictionary<string, string>();
				foreach (var header in www.responseHeaders)
				{
					responseHeaders[header.Key.ToUpperInvariant()] = header.Value;
				}
				var bytes = www.bytes;
				response = new HttpResponse(url, new HttpResponseHeader(responseHeaders), www.text, www.error,
					Time.realtimeSinceStartup - startTime, bytes.Length, isResponseByteFormat ? bytes : null);
			}

			sendingCount--;
			progress++;
			callback(response);
		}
	}
}
