/*
 * Fetches the server's asset bundle list and downloads bundles through Unity's WWW cache, or loads
 * the same content from Resources when no bundle is used. AssetService.RequestAssets must run
 * first: it fills DictAssetInfo, and AssetServiceDownload.Request reads that dictionary's hash,
 * CRC, capacity and URL lookups to set up one loader per bundle. DownloadTables builds those
 * loaders and starts DownloadTableEnumrators, which runs each loader's LoadCore coroutine in turn.
 * It then polls the shrinking loader list to report TableDownloadProgress. DownloadCommon instead
 * loads the master data, queues resource slot requests and polls the shared request list for its
 * own progress.
 */
namespace App.Service
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Linq;

	using BattleServer.Shared.UnityWrap;

	using Model.Master;
	using Sy;
	using Sy.Util;

	using UnityEngine;

	using Util;

	/// <summary>
	/// 個別AssetBundleのダウンロードを処理する
	/// </summary>
	[SerializeField]
	public class AssetServiceDownload
	{
		/// <summary>
		/// Maps a lowercased asset path to every object loaded under that key; CopyObject and
		/// LoadCore both append, so repeated names collect in one list.
		/// </summary>
		[SerializeField]
		public Dictionary<string, List<UnityEngine.Object>> ObjectDictionary = new Dictionary<string, List<UnityEngine.Object>>();

		/// <summary>
		/// AssetBundle
		/// </summary>
		[SerializeField]
		public bool AssetBundle;
		/// <summary>
		/// 読込関連でエラーが出たメッセージ
		/// </summary>
		[SerializeField]
		public string ErrorMessage;

		/// <summary>
		/// Set only by Finish; LoadCore keeps retrying until this becomes true.
		/// </summary>
		[SerializeField]
		public bool Loaded;

		[SerializeField]
		public bool Loading;

		/// <summary>
		/// Runs from 0 to 1 with the WWW download, and Finish forces it to 1.
		/// </summary>
		[SerializeField]
		public float Progress;
		/// <summary>
		/// Counts failed LoadCore attempts; each failure adds one before the next attempt starts.
		/// </summary>
		[SerializeField]
		public uint RetryCount;
		/// <summary>
		/// Taken from the bundle's capacity entry once a URL has been produced.
		/// </summary>
		[SerializeField]
		public int Size;

		/// <summary>
		/// WWW #gl
		/// </summary>
		[SerializeField]
		public float WwwTime;

		private const float ScaleTime = 1f;

		[SerializeField]
		private uint _crc;

		[SerializeField]
		private Hash128 _hash;

		/// <summary>
		/// Kept lowercase, so prefix and Contains checks against lowercased keys and emulator names
		/// compare in one case.
		/// </summary>
		[SerializeField]
		private string _path;

		[SerializeField]
		private string _url;

		/// <summary>
		/// ダウンロード時間の記録
		/// </summary>
		public float LoadSyncTime;

		/// <summary>
		/// リクエストを受けてAssetのアドレスに取りに行く
		/// </summary>
		/// <param name="service"></param>
		/// <param name="lname"></param>
		public string Request(AssetService service, string lname)
		{
			// An empty string means success; DownloadTables keeps the loader only in that case and
			// logs any other text.
			string errorMessage = string.Empty;
			Dictionary<string, AssetService.AssetsInfos> dict = service.GetAssetDictionaly();
			if (dict.ContainsKey(lname))
			{
				AssetInfo assetInfo = dict[lname].Info;
				if (assetInfo == null)
				{
					errorMessage = "info is NULL !!! :" + lname;
				}
				else
				{
					try
					{
						// These lookups index DictAssetInfo directly and throw
						// KeyNotFoundException for an unknown name, which the catch below rethrows
						// with the bundle name added.
						uint crc = service.GetCrcWithAssetBundleName(lname);
						Hash128 hash = service.GetHashWithAssetBundleName(lname);
						string url = service.GenerateAssetBundleUrl(lname);
						if (string.IsNullOrEmpty(url))
						{
							errorMessage = "no url!! + " + lname;
						}
						else
						{
							// The loader is only configured here; nothing downloads until LoadCore
							// runs.
							Request(url, hash, crc, lname);
							this.Size = service.GetCapacityWithAssetBundleName(lname);
						}
					}
					catch(KeyNotFoundException e)
					{
						throw new KeyNotFoundException("アセットバンドル「" + lname + "」が見つかりませんでした。", e);
					}
				}
			}
			else
			{
				errorMessage = "No Dictionary !!! : " + lname;
			}
			return errorMessage;
		}

		private void Request(string url, Hash128 hash, uint crc, string path)
		{
			// A loader that has already finished is not marked as loading again.
			Loading = !Loaded;
			this._url = url;
			this._hash = hash;
			this._crc = crc;
			this._path = path.ToLower();
		}

		/// <summary>
		/// Leaves _hash at its default value, because this overload takes no hash.
		/// </summary>
		public void Request(string url, uint crc, string path)
		{
			Loading = !Loaded;
			this._url = url;
			this._crc = crc;
			this._path = path.ToLower();
		}


		/// <summary>
		/// ローディング
		/// </summary>
		/// <returns>bool</returns>
		public bool IsLoading()
		{
			return Loading;
		}

		/// <summary>
		/// ロード完了
		/// </summary>
		/// <returns>bool</returns>
		public bool IsLoaded()
		{
			return Loaded;
		}

		/// <summary>
		/// When forceUnuseAssetBundle is true and the path falls under an emulated bundle folder,
		/// objects come from the emulator's file list. Otherwise every object under the path comes
		/// from Resources.LoadAll. Returns false only when LoadAll finds nothing, and Finish is
		/// then skipped, so the loader stays unloaded.
		/// </summary>
		public bool CopyObject(string path, bool forceUnuseAssetBundle = true)
		{
			this._path = path.ToLower();
			bool useAssetBundle = false;

			if (forceUnuseAssetBundle)
			{
				// Matches when the lowercased path begins with any emulator folder name.
				if (AssetBundleEmulator.AbFolders.Where(_path.StartsWith).Any())
				{
					useAssetBundle = true;
				}
			}

			if (!useAssetBundle)
			{
				// Uses the path as given, while the keys below use the lowercased form.
				UnityEngine.Object[] result = Resources.LoadAll(path);
				
				if (result.Length == 0)
				{
					DebugWrap.LogError("No Resources File ! : " + path);
					return false;
				}

				foreach (UnityEngine.Object objRes in result)
				{
					// For example, path "Audio/SE" with an object named "hit" becomes the
					// PathCombine of "audio/se" and "hit", lowercased.
					string Key = BattleServer.Shared.Util.Util.PathCombine(this._path, objRes.name).ToLower();

					if(!ObjectDictionary.ContainsKey(Key))
						ObjectDictionary.Add(Key, new List<UnityEngine.Object>());

					ObjectDictionary[Key].Add(objRes);
				}
			}
			else
			{
				//リソースファイルを一個づつ登録のために。
				foreach (AssetBundleEmulator.FileList json in AssetBundleEmulator.Json.Where(json => _path.StartsWith(json.Path)))
				{
					// Takes each entity whose name contains the path and loads it with the type
					// that WrapClass resolves from the entity's type string.
					foreach (AssetBundleEmulator.FileList.Entity list in json.entity.Where(list => list.Name.Contains(_path)))
					{
						if(!ObjectDictionary.ContainsKey(list.Name))
							ObjectDictionary.Add(list.Name, new List<UnityEngine.Object>());

						UnityEngine.Object objRes = Resources.Load(list.Name, WrapClass.GetType(list.Type));
						if (objRes != null)
						{
							ObjectDictionary[list.Name].Add(objRes);
						}
						else if (ObjectDictionary[list.Name].Count == 0)
						{
							// A key whose load failed and that holds no objects is removed, so
							// failed entries leave no empty list behind.
							ObjectDictionary.Remove(list.Name);
						}
					}
					// Only the first file list whose Path prefixes the path is used.
					break;
				}

				//もし後で使ったときのために。
				AssetBundle = true;
			}

			Finish();
			return true;
		}

		/// <summary>
		/// Marks completion: Progress 1, Loaded true, Loading false. This ends the retry loop in
		/// LoadCore.
		/// </summary>
		private void Finish()
		{
			Progress = 1f;
			Loaded = true;
			Loading = false;
		}

		/// <summary>
		/// Corutine BAS
		/// </summary>
		/// <param name="loadOnMemory"></param>
		/// <returns></returns>
		public IEnumerator LoadCore(bool loadOnMemory)
		{
			// Each pass opens a WWW from cache or network with the stored URL, hash and CRC, and
			// waits frame by frame until it is done. A pass with an error or a null bundle
			// increments RetryCount, and the do loop starts a new attempt. A successful pass
			// optionally copies every asset into ObjectDictionary, unloads the bundle and calls
			// Finish.
			do
			{
				// The using block disposes each attempt's WWW before any retry opens a new one.
				using (WWW www = WWW.LoadFromCacheOrDownload(_url, _hash, _crc))
				{
					// Cleared on every attempt, so a message from an earlier failure does not mark
					// this attempt as failed.
					this.ErrorMessage = string.Empty;

					while (!www.isDone)
					{
						this.Progress = 1f * www.progress;
						WwwTime += Time.deltaTime;

						// Stops polling as soon as an error is reported; the check below records
						// the error again.
						if (www.error != null)
						{
							this.ErrorMessage = www.error;
							break;
						}

						yield return null;
					}

					if (www.error != null)
					{
						this.ErrorMessage = www.error;
					}
					else if (www.assetBundle == null)
					{
						//とりあえずerror以外がdoneで帰ってくることはバグだと思われる
						ErrorMessage += " /null AssetBundle";
					}
		
					// A non-empty message is the one signal for failure here.
					if (this.ErrorMessage != string.Empty)
					{
						DebugWrap.Log(ErrorMessage + "(AssetName:" + this._url + ")", false);
						this.RetryCount++;
					}
					else
					{
						if (loadOnMemory)
						{
							var Names = www.assetBundle.GetAllAssetNames();
							//assets/data/resources/asset/bg/cmn/bg_title.prefab
							for (int i = 0; i < Names.Length; i++)
							{
								var item = Names[i];
								try
								{
									// For example,
									// "assets/data/resources/asset/bg/cmn/bg_title.prefab" becomes
									// the key "asset/bg/cmn/bg_title".
									string tmp = item.Replace("assets/data/resources/", string.Empty);
									tmp = tmp.Replace(System.IO.Path.GetExtension(tmp), string.Empty);

									// A mismatch is only logged; the asset is still stored under
									// its own key.
									if (!tmp.Contains(_path))
									{
										DebugWrap.LogError("Different AssetBundle in Filenames PATH="+_path + " File="+ tmp);
									}

									if (!ObjectDictionary.ContainsKey(tmp))
										ObjectDictionary.Add(tmp, new List<UnityEngine.Object>());

									var obj = www.assetBundle.LoadAsset(item) as UnityEngine.Object;

									if (obj == null)
										DebugWrap.LogError("www.assetBundle.LoadAsset == null : " + item + " path :" + _path);
									else
										ObjectDictionary[tmp].Add(obj);
								}
								catch (Exception er)
								{
									Exception e = er;
									// Each asset has its own catch, so one asset that fails to
									// load does not stop the rest.
									DebugWrap.LogException(new InvalidOperationException("load failed:" + www.assetBundle.name + "@" + item, e));
								}
							}
						}
						// Unload(false) frees the bundle but keeps assets already loaded from it,
						// so the objects stored above stay usable.
						www.assetBundle.Unload(false);
						this.Finish();
					}
					// Waits one frame after every attempt, including before a retry.
					yield return null;
				}
			} while (!Loaded);
			//もし失敗したらこれを再送する
		}


	}

	/// <summary>
	/// Holds the downloaded asset list and the battle server address, and drives common and table
	/// downloads; the progress and time fields are static and shared by every instance.
	/// </summary>
	[SerializeField]
	public class AssetService
	{
		/// <summary>
		/// Unity5移行によりAssetBudnle=AssetBundleに変更
		/// </summary>
		[SerializeField]
		public struct AssetsInfos
		{
			[SerializeField]
			public AssetInfo Info;
		}

		/// <summary>
		/// Set by RequestAssets before its request is sent, so later calls skip the fetch.
		/// </summary>
		private bool isRequestAssets;

		/// <summary>
		/// Cache削除依頼
		/// </summary>
		public bool IsClearCacheing;

		/// <summary>
		/// Assets一覧および各情報
		/// </summary>
		protected Dictionary<string, AssetsInfos> DictAssetInfo = new Dictionary<string, AssetsInfos>();

		/// <summary>
		/// Cache削除時間
		/// </summary>
		public float CachingWaitTime;

		public string DomainBattleServer;

		/// <summary>
		/// Download #gl
		/// </summary>
		[SerializeField]
		public static float DownloadProgress;

		/// <summary>
		/// DL所要時間 #gl
		/// </summary>
		[SerializeField]
		public static float DownloadTime;

		public int PortBattleServer;

		/// <summary>
		/// TableDownload #gl
		/// </summary>
		[SerializeField]
		public static float TableDownloadProgress;

		/// <summary>
		/// DL所要時間 #gl
		/// </summary>
		[SerializeField]
		public static float TableDownloadTime;

		/// <summary>
		/// Begunしたけど終わってないTableダウンロードを記録しておく
		/// </summary>
		private List<AssetServiceDownload> _downloadTableList;

		/// <summary>
		/// Checked by DownloadTableEnumrators before each loader; setting it clears the remaining
		/// list.
		/// </summary>
		public bool IsRequestCancelAllDownload;
		/// <summary>
		/// 現状キャッシュ数取得が手動だからiOS/Androidいる
		/// </summary>
		private static string PlatformName
		{
			// Always "android"; it is the first folder of every generated bundle URL.
			get { return "android"; }
		}

		// 擬似リクエスト用
		public bool IsReadyAssetService()
		{
			// True only after RequestAssets has run and returned at least one asset.
			return isRequestAssets && DictAssetInfo.Count != 0;
		}

		/// <summary>
		/// Dictionaryを返す
		/// </summary>
		/// <returns></returns>
		public Dictionary<string, AssetsInfos> GetAssetDictionaly()
		{
			return DictAssetInfo;
		}

		/// <summary>
		/// スロットへのリクエスト
		/// </summary>
		/// <param name="slot"></param>
		/// <param name="sname"></param>
		private void SlotRequest(SyResourcesSlot.Slot slot, string sname)
		{
			// Forces a garbage collection before each slot request.
			GC.Collect();
			slot.Request(sname, false, null);
		}

		/// <summary>
		/// DeviceSupport
		/// </summary>
		/// <returns></returns>
		public static string GetPerformanceUsage()
		{
			// Divides integers by 1024 twice, so the megabyte figures are whole numbers. For
			// example, 50 MB used of a 100 MB heap prints "50.0/100.0 50.0% ".
			uint MonoSize = Profiler.GetMonoUsedSize();
			uint MonoHeapSize = Profiler.GetMonoHeapSize();

			uint NativeAllocSize = Profiler.GetTotalAllocatedMemory();
			uint NativeReserveSize = Profiler.GetTotalReservedMemory();

			string result = "";
			result += (MonoSize / 1024 / 1024).ToString("0.0") + "/" + (MonoHeapSize / 1024 / 1024).ToString("0.0") + " " + (100d * MonoSize / MonoHeapSize).ToString("0.0") + "% ";
			result += (NativeAllocSize / 1024 / 1024).ToString("0.0") + (NativeReserveSize / 1024 / 1024).ToString("0.0") + " " + (100d * NativeAllocSize / NativeReserveSize).ToString("0.0") + "%\n";
			return result;
		}


		/// <summary>
		/// MustDL先リスト
		/// requestList /WebDownload/Sync AssetWeb ファイル参照先
		/// </summary>
		public IEnumerator DownloadCommon()
		{
			// Each step below yields a frame so the slot requests are issued one per frame.
			DownloadProgress = 0f;

			// Master data is loaded before any slot is requested.
			yield return SyResources.LoadRequest("master", false, null);

			SlotRequest(SySingleton<SyResourcesSlot>.Instance.Se, "Audio/SE");
			yield return null;
			SlotRequest(SySingleton<SyResourcesSlot>.Instance.Music, "Audio/BGM");
			yield return null;
			SlotRequest(SySingleton<SyResourcesSlot>.Instance.Jingle, "Audio/Jingle");
			yield return null;
			SlotRequest(SySingleton<SyResourcesSlot>.Instance.SystemSe, "Audio/SystemSE");
			yield return null;

			SlotRequest(SySingleton<SyResourcesSlot>.Instance.Item, "Item");
			yield return null;
			SlotRequest(SySingleton<SyResourcesSlot>.Instance.Scenario, "Scenario/Data");
			yield return null;
			SlotRequest(SySingleton<SyResourcesSlot>.Instance.Skill, "Skill");
			yield return null;

			SlotRequest(SySingleton<SyResourcesSlot>.Instance.Avatar, "Avatar/Face");
			yield return null;
			// The Avatar slot receives three separate paths: Face, Motion and Shadow.
			SlotRequest(SySingleton<SyResourcesSlot>.Instance.Avatar, "Avatar/Motion");
			yield return null;
			SlotRequest(SySingleton<SyResourcesSlot>.Instance.Avatar, "Avatar/Shadow");
			yield return null;
			SlotRequest(SySingleton<SyResourcesSlot>.Instance.WorldMap, "WorldMap");
			yield return null;

			// Wait For WebRequstList 
			int total = SySingleton<SyResources>.Instance.GetRequestList().Count;
			// Progress is (current item progress + finished count) / (total + 1). For example,
			// with total 4, 2 left and the front item at 0.5, this gives (0.5 + 2) / 5 = 0.5.
			int now = total;
			do
			{
				DownloadTime += Time.deltaTime;
				var req = SySingleton<SyResources>.Instance.GetRequestList();
				var left = req.Count;
				if (req.Count != 0)
				{
					var r = req[0].GetResourceObject();
					if (r != null) DownloadProgress = r.GetEntity().Progress;
				}

				DownloadProgress += (total - left);
				DownloadProgress /= (total + 1);

				// A collection runs each time the pending count drops.
				if (left != now)
				{
					now = left;
					GC.Collect();
				}
				yield return null;
			} while (now != 0);

			// Forced to 1 once the request list is empty.
			DownloadProgress = 1f;
		}

		/// <summary>
		/// 充分に待つ
		/// </summary>
		/// <returns></returns>
		public IEnumerator WaitCacheing()
		{
			// Runs at least one frame, then waits until Caching.ready is true and adds up the wait
			// in CachingWaitTime.
			do
			{
				CachingWaitTime += Time.deltaTime;
				IsClearCacheing = Caching.ready;
				yield return null;
			} while (!IsClearCacheing);
		}

		/// <summary>
		/// MustDL先リスト
		/// requestList /WebDownload/Sync AssetWeb ファイル参照先
		/// </summary>
		public IEnumerator DownloadTables(string[] table)
		{
			// Resets the cancel flag so a cancel left over from an earlier run does not stop this
			// one.
			TableDownloadProgress = 0f;
			IsRequestCancelAllDownload = false;

			this._downloadTableList = new List<AssetServiceDownload>();

			if (table != null)
			{
				foreach (string t in table)
				{
					var loader = new AssetServiceDownload();

					// A name that produced an error is logged and skipped, so only usable loaders
					// enter the list.
					string isError = loader.Request(this, t);
					if (string.IsNullOrEmpty(isError))
					{
						this._downloadTableList.Add(loader);
					}
					else
					{
						DebugWrap.LogError(isError);
					}
				}
				// Starts the loaders as a separate coroutine; this method does not wait for it and
				// polls the list instead.
				DownloadTableInstruction();
			}
			// With a null or empty table, total is 0, so the loop runs once and exits.
			int total = _downloadTableList.Count;
			int now = total;
			do
			{
				TableDownloadTime += Time.deltaTime;
				var req = _downloadTableList;
				var left = req.Count;
				if (req.Count != 0)
				{
					TableDownloadProgress = req[0].Progress;
				}

				// Same formula as DownloadCommon, using the Progress of the loader at index 0.
				TableDownloadProgress += (total - left);
				TableDownloadProgress /= (total + 1);
				if (left != now)
				{
					now = left;
				}
				yield return null;
			} while (now != 0);
			GC.Collect();

			TableDownloadProgress = 1f;
		}

		public YieldInstruction DownloadTableInstruction()
		{
			return this.DownloadTableEnumrators().BeginCoroutine();
		}

		public IEnumerator DownloadTableEnumrators()
		{
			// Walks backwards so RemoveAt does not shift the loaders still to be visited; the
			// shrinking count is what DownloadTables watches.
			for (int i = _downloadTableList.Count - 1; i >= 0; i--)
			{
				// Clearing the list makes DownloadTables see zero left and finish.
				if (IsRequestCancelAllDownload)
				{
					_downloadTableList.Clear();
					break;
				}
				// Each loader's LoadCore runs to completion, with its retries, before the next
				// loader starts.
				yield return _downloadTableList[i].LoadCore(false).BeginCoroutine();
				_downloadTableList.RemoveAt(i);
			}
			// Reset here as well as in DownloadTables, so a finished run leaves no pending cancel.
			IsRequestCancelAllDownload = false;
		}

		/// <summary>
		/// バージョン情報と各アセット情報を取得リクエスト
		/// </summary>
		/// <returns></returns>
		public IEnumerator RequestAssets()
		{
			// Fetches only once; a repeat call yields nothing new.
			if (!isRequestAssets && DictAssetInfo.Count == 0)
			{
				isRequestAssets = true;
				// The Unix time query makes each request URL distinct.
				string url = string.Format("/asset/list?timestamp={0}", BattleServer.Shared.Util.Util.UnixTime);
				var client = new HttpClient<AssetMasterResponse>(url);
				yield return client.Execute(null, true, false, null, false);
				yield return client.Deserialize();

				AssetMasterResponse response = client.GetResult();
				foreach (var asset in response.assets)
				{
					// Dictionary.Add throws if the server lists the same bundle_name twice.
					DictAssetInfo.Add(asset.bundle_name, new AssetsInfos() { Info = asset });
				}
				DomainBattleServer = response.battle_information.domain;
				PortBattleServer = response.battle_information.port;
			}
			yield break;
		}

		/// <summary>
		/// WWW用。アセットバンドルハッシュの取得
		/// </summary>
		/// <param name="assetBundleName"></param>
		/// <returns>HashString</returns>
		public Hash128 GetHashWithAssetBundleName(string assetBundleName)
		{
			// Throws KeyNotFoundException when the name is not in the list, as the CRC and
			// capacity lookups below also do.
			return Hash128.Parse(DictAssetInfo[assetBundleName].Info.hash);
		}

		/// <summary>
		/// WWW用。アセットバンドルCRCの取得
		/// </summary>
		/// <param name="assetBundleName"></param>
		/// <returns>uint crc</returns>
		public uint GetCrcWithAssetBundleName(string assetBundleName)
		{
			return DictAssetInfo[assetBundleName].Info.crc;
		}

		/// <summary>
		/// アセットバンドルサイズの取得
		/// </summary>
		/// <param name="assetBundleName"></param>
		/// <returns>アセットバンドルサイズ</returns>
		public int GetCapacityWithAssetBundleName(string assetBundleName)
		{
			return DictAssetInfo[assetBundleName].Info.capacity;
		}

		/// <summary>
		/// アセットバンドルのDL先URLの生成
		/// </summary>
		/// <param name="assetBundleName"></param>
		/// <returns></returns>
		public string GenerateAssetBundleUrl(string assetBundleName)
		{
			string path = PlatformName;
			path = BattleServer.Shared.Util.Util.PathCombine(path, assetBundleName);
			AssetInfo ai = DictAssetInfo[assetBundleName].Info;
			// For example, bundle "table/a" with hash "h1" and CRC 7 gives the PathCombine of
			// "android" and "table/a", followed by ".h1.7.unity3d".
			string subPath = path + "." + ai.hash + "." + ai.crc + ".unity3d";

			string url = "http://";
			url = "https://";
			string domain = url + BattleServer.Shared.Util.Util.PathCombine(SyConfig.DomainAsset, SyConfig.AssetSubPath);

			return BattleServer.Shared.Util.Util.PathCombine(domain, subPath);
		}

		#region Response Class

		/// <summary>
		/// The field names match the keys of the asset list JSON response.
		/// </summary>
		private class AssetMasterResponse
		{
			public App.Model.Master.AssetInfo[] assets;
			public BattleInformation battle_information;
		}

		private class BattleInformation : App.Model.ModelBase
		{
			public string domain;

			public int port;
		}

		#endregion
	}
}
