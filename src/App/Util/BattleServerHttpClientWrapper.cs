using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using App.Service;
using BattleServer;
using BattleServer.Shared.Logic;
using Sy;

namespace App.Util
{
	/// <summary>
	/// The battle logic's HTTP calls, sent like the app's own: the path (DependencyResolver.BaseUrl
	/// is never set) goes to the app's domain with the same url, OAuth and headers, through SendWWW.
	/// The answer's body goes to successCallback, or to failCallback when HttpResponse marks it an
	/// error.
	/// </summary>
	public class BattleServerHttpClientWrapper : SySingleton<BattleServerHttpClientWrapper>, IHttpClientWrapper
	{
		public void HttpGet(string url, string sessionId, string userAgent, Dictionary<string, string> headers, Action<string> successCallback, Action<string> failCallback)
		{
			StartCoroutine(SendRoutine(url, userAgent, null, headers, successCallback, failCallback));
		}

		public void HttpPost(string url, string sessionId, string userAgent, Dictionary<string, string> postData, Dictionary<string, string> headers, Action<string> successCallback, Action<string> failCallback)
		{
			StartCoroutine(SendRoutine(url, userAgent, postData ?? new Dictionary<string, string>(), headers, successCallback, failCallback));
		}

		private IEnumerator SendRoutine(string url, string userAgent, Dictionary<string, string> postData, Dictionary<string, string> headers, Action<string> successCallback, Action<string> failCallback)
		{
			var protocol = SyConfig.DomainAppSSL == null ? "http" : "https";
			var domain = protocol == "https" ? SyConfig.DomainAppSSL : SyConfig.DomainApp;
			var progressIds = HttpProgress.CompletedProgressIds.Select(p => p.ToString()).ToArray();
			var param = new HttpRequestParameter(postData, new HttpUri(url, domain, protocol, true), true, progressIds, false, false, false);
			var requestHeaders = param.headers;
			if (userAgent != null)
			{
				requestHeaders["User-Agent"] = userAgent;
			}
			if (headers != null)
			{
				foreach (var header in headers)
				{
					requestHeaders[header.Key] = header.Value;
				}
			}

			while (SendWWW.Instance.IsLock)
			{
				yield return null;
			}

			SendWWW.Instance.Send(param.urlPath, param.data, requestHeaders, false, response =>
			{
				if (response.isError)
				{
					failCallback(response.ToString());
				}
				else
				{
					successCallback(response.ToString());
				}
			});
		}
	}
}
