/*
 * Sends requests to the game server through SendWWW as coroutines and keeps a process-wide
 * response cache keyed by request path. Execute picks the protocol and domain and starts
 * ExecuteRoutine. That routine can end early on an unexpired cache hit; otherwise it waits for the
 * shared sender to unlock, sends, and hands the response to OnSuccess. OnSuccess stores the raw
 * text and applies the meta block: expiries, cached updates, progress ids and the server clock.
 * The typed client then parses the raw text in GetResult or on a worker task, while VoidHttpClient
 * never uses the cache.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;

using BattleServer.Shared.Logic;
using BattleServer.Shared.UnityWrap;
using BattleServer.Shared.Util;
using UnityEngine;

using App;
using App.View;
using App.Util;
using App.View.Common.Animation;
using JsonFx;
using Sy;
using U3D.Threading.Tasks;

namespace App.Service
{
	// Http通信ユーティリティ
	public class VoidHttpClient : HttpClient
	{
		public VoidHttpClient(string path)
			: base (path)
		{
		}
		
		/// <summary>
		/// Reporting no cache forces every void request onto the network.
		/// </summary>
		protected override bool HasCache(string path)
		{
			return false;
		}
		
		protected override void ClearCache()
		{
		}
	}
	
	public class HttpClient<T> : HttpClient where T : class
	{
		/// <summary>
		/// Once set, TryGetCache returns this without reading RawResult or the shared cache again.
		/// </summary>
		private T resultObject;

		public HttpClient(string path)
			: base (path)
		{
		}
		
		// 同期動作のみ
		// キャッシュがない場合はnullを返す
		// キャッシュとインスタンス変数開放済みなら取得はできない
		public T TryGetCache()
		{
			if (this.resultObject != null)
			{
				return this.resultObject;
			}
			// An empty RawResult means no response reached this instance, as after a cache hit in
			// ExecuteRoutine, so the object comes from the shared cache by path. The indexer
			// throws if no entry exists, and the cast throws if the entry holds another type.
			if (string.IsNullOrEmpty(this.RawResult))
			{
				// すでにParse済みかキャッシュから取得
				this.resultObject = (T)HttpClient.Cache[this.Path];
				return this.resultObject;
			}	
			// Raw text is present but not yet parsed; null tells GetResult to deserialize.
			return null;
		}
		
		public T GetResult()
		{
			T cachedResult = TryGetCache();
			if (cachedResult != null)
			{
				return cachedResult;
			}
			
			// ドメインが悪いなどでDataがHTMLで返ってくる等
			try
			{
				float st = Time.realtimeSinceStartup;
				this.resultObject = JsonSerializer.Deserialize<T>(this.RawResult);
				// Every parsed result is stored under the path, even when the request bypassed the
				// cache, so it can serve later cached calls once an expiry exists for that path.
				HttpClient.Cache[this.Path] = this.resultObject;
			}
			catch (Exception e)
			{
				// Any parse failure is rethrown as a ServiceException that keeps the type, message
				// and stack trace as text.
				string error = string.Format("exception type={0}\n message={1}\n stacktrace={2}", e.GetType(), e.Message, e.StackTrace);
				
				throw new ServiceException(error);
			}
			return this.resultObject;
		}

		// UI処理をブロックしない非同期Deserialize
		public IEnumerator DeserializeThread()
		{
			var result = TryGetCache();
			if (result != null)
			{
				yield break;
			}

			var time = 0f;
			var isDone = false;
			var throwMessage = string.Empty;
			// The worker task parses while the coroutine polls isDone once per frame. Unlike
			// GetResult, this does not write to the shared cache, but a later GetResult returns
			// the object through TryGetCache.
			Task.Run(() =>
			{
				try
				{
					resultObject = JsonSerializer.Deserialize<T>(RawResult);
				}
				catch(Exception e)
				{
					throwMessage = e.Message;
				}
				isDone = true;
			});

			while (!isDone)
			{
				time += Time.deltaTime;
				yield return null;
			}

			if (!string.IsNullOrEmpty(throwMessage))
			{
				// Only the exception message crosses back from the worker, and it is rethrown here
				// on the coroutine's side.
				throw new ServiceException(throwMessage);
			}
		}

		// Deserialize専用Coroutine
		public YieldInstruction Deserialize()
		{
			return CoroutineWrapper.BeginCoroutine(DeserializeThread(), null);
		}
		
		protected override bool HasCache(string path)
		{
			object obj;
			if (!HttpClient.Cache.TryGetValue(path, out obj))
			{
				return false;
			}
			
			if (obj == null)
			{
				return false;
			}
			
			// An entry of another type counts as a miss and is logged, for example when a path
			// cached as one response class is requested as a different one.
			if (obj as T != null)
			{
				return true;
			}
			
			DebugWrap.LogWarning(path + " の要求された型" + typeof(T) + "がキャッシュの型" + obj.GetType() + "と一致しません。");
			return false;
		}
		
		protected override void ClearCache()
		{
			// Empties the whole shared cache, not only entries of type T, and leaves expiries in
			// place.
			HttpClient.Cache.Clear();
		}
	}
	
	public abstract class HttpClient
	{
		public static event Action CacheClearEvent;
		
		public string RawResult { get; protected set; }
		public readonly string Path;
		/// <summary>
		/// Expiry time per path, set from response metadata; a path with no entry counts as
		/// expired.
		/// </summary>
		protected static Dictionary<string, DateTime> Expire = new Dictionary<string, DateTime>();
		/// <summary>
		/// Shared by every client instance and type parameter; keys are request paths including any
		/// query string, and values are parsed objects.
		/// </summary>
		protected static Dictionary<string, object> Cache = new Dictionary<string, object>();
		
		public static int ImageVersion;

		// HTTPレスポンスのトップレベルの共通処理
		public static Func<HttpResponse, HttpRequestParameter, Func<HttpRequestParameter, IEnumerator>, IEnumerator> CoroutineCommonResponseSequence;

		/// <summary>
		/// Taken at construction and compared against expiries, so a client created before a path
		/// expired may still use its cache entry even if it executes later.
		/// </summary>
		private readonly DateTime createdTime;
		private static DateTime lastReceivedServerTime = DateTime.MinValue;
		private static DateTime lastReceivedClientTime = DateTime.MinValue;
		
		protected abstract bool HasCache(string path);

		protected abstract void ClearCache();
		
		protected HttpClient(string path)
		{
			this.Path = path;
			this.createdTime = DateTime.Now;
		}

		public static TimeSpan TimeSpanClientAndServerTime
		{
			get
			{
				// Before any timestamp arrives, both are MinValue and the offset is zero. A server
				// stamp of 12:00:00 received at client time 12:00:05 gives 5 seconds, which
				// ServerTimeNow subtracts from the current client time.
				return lastReceivedClientTime - lastReceivedServerTime;
			}
		}

		public static DateTime ServerTimeNow
		{
			get
			{
				return DateTime.Now - TimeSpanClientAndServerTime;
			}
		}

		public static bool NeedUpdateMasterCache()
		{
			// Version 0 means none is stored yet and forces an update; otherwise an update is
			// needed whenever the next version differs, as with stored 3 and next 4. Once the next
			// key is cleared it reads 0, so any nonzero stored version reports true.
			var version = GetClientMasterApiVersion();
			if(version == 0)
			{
				return true;
			}

			var nextVersion = GetNextClientMasterApiVersion();
			if(nextVersion == version)
			{
				return false;
			}

			return true;
		}

		public static int GetClientMasterApiVersion()
		{
			return PreviewLabs.PlayerPrefs.GetInt("api_master_version", 0);
		}

		public static void SetClientMasterApiVersion(int value)
		{
			DebugWrap.Log("SetClientMasterApiVersion:" + value, true);
			PreviewLabs.PlayerPrefs.SetInt("api_master_version", value);
		}
		
		public static int GetNextClientMasterApiVersion()
		{
			return PreviewLabs.PlayerPrefs.GetInt("next_api_master_version", 0);
		}

		public static void ClearNextClientMasterApiVersion()
		{
			PreviewLabs.PlayerPrefs.DeleteKey("next_api_master_version");
		}

		public static Dictionary<string, string> CreateListedPostData<T>(string key, T[] list)
		{
			return AddListedPostData<T>(null, key, list);
		}

		public static Dictionary<string, string> AddListedPostData<T>(Dictionary<string, string> postData, string key, T[] list)
		{
			// Copies postData rather than changing it, then adds one key per element as
			// key[index]: key "ids" with {7, 9} adds "ids[0]"="7" and "ids[1]"="9". Add throws if
			// the copy already holds such a key, and a null list throws.
			var newPostData = postData == null ? new Dictionary<string, string>() : new Dictionary<string, string>(postData);
			
			for(var i = 0; i < list.Length; ++i){
				newPostData.Add(string.Format("{0}[{1}]", key, i), list[i].ToString());
			}

			return newPostData;
		}

		// Coroutineのインスタンスを返す
		public YieldInstruction Execute(Dictionary<string, string> postData = null, bool useCache = true, bool needOauth = true, string protocol = null, bool isIndicator = true)
		{
			if (protocol == null)
			{
				// With no protocol given, https is chosen whenever an SSL domain is configured,
				// and the domain then follows the protocol.
				protocol = SyConfig.DomainAppSSL == null ? "http" : "https";
			}

			var domain = protocol == "https" ? SyConfig.DomainAppSSL : SyConfig.DomainApp;
			// Returns the running coroutine, which the caller must yield before calling GetResult;
			// isUpdateApi and isBytes are false on this path.
			return CoroutineWrapper.BeginCoroutine(ExecuteRoutine(postData, needOauth, domain, protocol, useCache, false, false, isIndicator), null);
		}
		
		public YieldInstruction ExecuteForUpdateApi(Dictionary<string, string> postData = null, bool needOauth = true, string protocol = null)
		{
			if (protocol == null)
			{
				protocol = SyConfig.DomainAppSSL == null ? "http" : "https";
			}

			var domain = protocol == "https" ? SyConfig.DomainAppSSL : SyConfig.DomainApp;
			// Update API calls never use the cache and always show the indicator.
			return CoroutineWrapper.BeginCoroutine(ExecuteRoutine(postData, needOauth, domain, protocol, false, true, false, true), null);
		}
		
		public IEnumerator ExecuteRoutine(Dictionary<string, string> postData, bool needOAuth, string domain, string protocol, bool useCache, bool isUpdateApi, bool isBytes, bool isIndicator)
		{
			var path = this.Path;
			var uri = new HttpUri(path, domain, protocol, needOAuth);
			// Completed tutorial progress ids are sent with every request as strings.
			var completedProgressIds = HttpProgress.CompletedProgressIds.Select(p => p.ToString()).ToArray();
			var param = new HttpRequestParameter(postData, uri, needOAuth, completedProgressIds, useCache, isUpdateApi, isBytes);
			
			yield return CoroutineWrapper.BeginCoroutine(ExecuteRoutine(param, isIndicator), null);
		}

		public IEnumerator ExecuteRoutine(HttpRequestParameter param, bool isIndicator)
		{
			if (isIndicator)
			{
				Indicator.Show(Indicator.Type.Transmitting, Localization.Get("Transmitting"), false, null, null);
			}
			var urlPath = param.urlPath;
			var isUpdateApi = param.isUpdateApi;
			
			// キャッシュ有効ならキャッシュ使用
			if (param.useCache)
			{
				var path = new Uri(urlPath).LocalPath;
				// On a hit nothing is sent and RawResult stays empty, which later steers
				// TryGetCache to the shared cache.
				if (CanUseCache())
				{
					if (isIndicator)
					{
						Indicator.Hide(Indicator.Type.Transmitting);
					}
					yield break;
				}
			}
			
			// Polls each frame until the shared sender unlocks before sending.
			while (SendWWW.Instance.IsLock)
			{
				yield return null;
			}
			
			DebugWrap.Log(string.Format("[HTTPCLIENT] urlPath=\n{0}\n postData=\n{1}\nupdate api=\n{2}",
				urlPath,
				param.data,
				param.isUpdateApi
			));
			
			var isDone = false;
			HttpResponse response = null;
			// The callback runs OnSuccess or OnError before raising isDone, so the raw text and
			// meta are applied before the routine continues.
			SendWWW.Instance.Send(urlPath, param.data, param.headers, param.isResponseByteFormat, _response =>
			{
				response = _response;
				if (!response.isError)
				{
					OnSuccess(response);
				}
				else
				{
					OnError(response);
				}
				isDone = true;
			});
			
			while (!isDone)
			{
				yield return 0;
			}

			// Hides the indicator even when isIndicator was false.
			Indicator.Hide(Indicator.Type.Transmitting);

			if (CoroutineCommonResponseSequence != null)
			{
				// The common sequence receives the response, the parameter set and a delegate that
				// re-runs this routine for a given parameter with the indicator shown.
				yield return CoroutineWrapper.BeginCoroutine(CoroutineCommonResponseSequence(
					response,
					param,
					parameter => ExecuteRoutine(parameter, true)), null);
			}
			else
			{
				DebugWrap.LogWarning("CommonResponseSequence is null");
			}

			DebugWrap.Log(string.Format("[HTTPCLIENT] http Request done. urlPath=\n{0}\n postData=\n{1}\nis update api=\n{2}\nresponse progress_id={3}",
				urlPath,
				param.data,
				param.isUpdateApi,
				response.meta != null && response.meta.progress_ids != null ? response.meta.progress_ids.Aggregate(string.Empty, (current, progressId) => current + " " + progressId) : string.Empty
			));
		}
		
		protected virtual void OnSuccess(HttpResponse response)
		{
			// RawResult is set before the meta check, so a response without meta can still be
			// parsed.
			this.RawResult = response.ToString();
			
			if (response.meta == null){
				return;
			}

			ImageVersion = response.meta.image_version;

			// ExpireAtを信頼
			if (response.meta.cache)
			{
				// meta.path, not this client's Path, names the entry whose expiry is set.
				SetExpireAt(response.meta.path, response.meta.expires);
			}
			
			// Updatesはすべてキャッシュとして保存
			if (response.meta.updates != null)
			{
				// Only paths already cached are refreshed: the content is written to JSON and read
				// back as the runtime type of the existing object, so that type is kept. Uncached
				// paths are skipped along with their expiry.
				foreach (var update in response.meta.updates)
				{	
					object obj;
					if (!Cache.TryGetValue(update.path, out obj))
					{
						continue;
					}

					if (obj == null)
					{
						continue;
					}
					
					Cache[update.path] = JsonSerializer.Deserialize(JsonWriter.Serialize(update.content), obj.GetType());
					SetExpireAt(update.path, update.expires);
				}
			}
			
			// プログレスIDを更新
			if (response.meta.progress_ids != null)
			{
				// Replaces the whole progress map with every id marked not completed. A
				// non-numeric id makes int.Parse throw, and a repeated id makes ToDictionary
				// throw.
				HttpProgress.SetProgressIds(response.meta.progress_ids.ToDictionary(s => int.Parse(s), _ => false));
			}

			// サーバーの現在時刻の更新
			if (response.meta.timestamp > DateTime.MinValue)
			{
				lastReceivedServerTime = response.meta.timestamp;
				lastReceivedClientTime = DateTime.Now;
			}
		}
		
		protected virtual void OnError(HttpResponse response)
		{
		}
		
		public bool CanUseCache()
		{
			// A usable entry needs both a cached object of the client's type and an expiry later
			// than this client's creation time.
			return HasCache(this.Path) && !HasExpired(this.Path);
		}
		
		public static void ClearCache<T>() where T : class
		{
			// Iterates a copy of the keys because removing from the dictionary while enumerating
			// it would throw; the expiries of removed paths stay.
			foreach (var key in Cache.Keys.ToArray())
			{
				if (Cache[key] as T != null)
				{
					Cache.Remove(key);
				}
			}
		}

		public static void ClearAllCache()
		{
			Cache.Clear();
			Expire.Clear();
		}
		
		protected void SetExpireAt(string path, DateTime expireAt)
		{
			Expire[path] = expireAt;
		}
		
		protected void ClearExpireAt(string path)
		{
			Expire.Remove(path);
		}

		protected bool HasExpired(string path)
		{
			DateTime expireAt;
			// No recorded expiry counts as expired. An expiry of 10:00 is still valid for a client
			// created at 09:59, but has passed for one created at 10:01.
			return !Expire.TryGetValue(path, out expireAt) || this.createdTime > expireAt;
        }
	}

		public class HttpHeader: Hashtable
		{
	}
}
