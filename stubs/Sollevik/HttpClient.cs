// Stand-in for the platform SDK's Sollevik.Util.HttpClient: a request to the SDK's server
// (SdkConfig.Domain), made for real through the engine's WWW and waited for on the SDK's object.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Sollevik.Util
{
	public class HttpClient
	{
		public enum HttpMethod
		{
			GET,
			POST,
		}

		/// <summary>Seconds a request may take before it counts as timed out.</summary>
		const float TimeoutSeconds = 30f;

		readonly HttpMethod method;
		readonly string path;
		readonly Dictionary<string, string> parameters;

		public HttpClient(HttpMethod method, string path, Dictionary<string, string> parameters)
		{
			this.method = method;
			this.path = path;
			this.parameters = parameters ?? new Dictionary<string, string>();
		}

		/// <summary>Sends the request; one of the three callbacks runs when it ends.</summary>
		public void Request(Action<WWW> onSuccess, Action<WWW> onError, Action onTimeout)
		{
			Service.Object.StartCoroutine(Send(onSuccess, onError, onTimeout));
		}

		IEnumerator Send(Action<WWW> onSuccess, Action<WWW> onError, Action onTimeout)
		{
			string url = "http://" + SdkConfig.Config.Domain + path;
			WWW www;
			if (method == HttpMethod.GET)
			{
				string query = string.Join("&", parameters.Select(p => WWW.EscapeURL(p.Key) + "=" + WWW.EscapeURL(p.Value)).ToArray());
				www = new WWW(query.Length == 0 ? url : url + "?" + query);
			}
			else
			{
				var form = new WWWForm();
				foreach (var p in parameters) form.AddField(p.Key, p.Value);
				www = new WWW(url, form);
			}
			float limit = Time.realtimeSinceStartup + TimeoutSeconds;
			while (!www.isDone)
			{
				if (Time.realtimeSinceStartup > limit)
				{
					onTimeout();
					yield break;
				}
				yield return null;
			}
			if (string.IsNullOrEmpty(www.error))
				onSuccess(www);
			else
				onError(www);
		}
	}
}
