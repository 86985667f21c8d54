/*
 * Gathers the resource loader's pending requests and cached entries into text lines, adds up their
 * sizes and object counts, and can draw the lines on screen. Inspector fields mirror the loader's
 * caching settings and the asset service's download progress and times. Unity calls OnGUI several
 * times per frame, so the code clears the list and resets the totals at the start of each call.
 * IsDumpList is a one-shot switch: it logs the cached paths once, then turns itself off.
 */
using UnityEngine;
using System.Collections.Generic;
using Sy.Util;
using System.Linq;

namespace Assets.Scripts.Debug
{
    class AssetBundleDebugDisp : MonoBehaviour
    {
        [SerializeField]
        public bool UseAssetBundle;

        [SerializeField]
        public bool AssetBundleDisp;

        [SerializeField]
        public bool IsCache;

        [SerializeField]
        public bool IsDumpList;

        [SerializeField]
        public bool NoSortCacheList;
        /// <summary>
        /// Rebuilt on every OnGUI call, so anything typed into it in the inspector is overwritten.
        /// </summary>
        [SerializeField]
        public List<string> CacheLists = new List<string>() { };
        [SerializeField]
        public List<string> PreloadLists = new List<string>();

        [SerializeField]
        public int CacheingWaitTime;

        /// <summary>
        /// ダウンロードプログレス
        /// </summary>
        [SerializeField]
        public float DownloadProgress;

        /// <summary>
        /// ダウンロードまでのタイム
        /// </summary>
        [SerializeField]
        public float DownloadTime;

        /// <summary>
        /// テーブルダウンロードプログレス
        /// </summary>
        [SerializeField]
        public float DownloadTableProgress;

        /// <summary>
        /// テーブルダウンロードまでのタイム
        /// </summary>
        [SerializeField]
        public float DownloadTableTime;

        /// <summary>
        /// Sum in MB over loaded requests and cache entries, recomputed from zero on each OnGUI
        /// call.
        /// </summary>
        [SerializeField]
        public float TotalSize;

        [SerializeField]
        public float TotalObjectCount;
        // Use this for initialization
        void Awake()
        {
            
        }

        /// <summary>
        /// Formats seconds as zero-padded minutes and seconds: 125.7 gives 2 and 5, so "02:05".
        /// Minutes above 99 print with more digits.
        /// </summary>
        private string GetTimeStrings(float TotalTime)
        {
            int ScriptFunctionSec = (int)(TotalTime / 60);
            int ScriptCoroutineSec = (int)(TotalTime % 60);
            string TotalTimeString = ScriptFunctionSec < 10 ? "0" + ScriptFunctionSec : ScriptFunctionSec.ToString();
            string TotalAllInSecString = ScriptCoroutineSec < 10 ? "0" + ScriptCoroutineSec : ScriptCoroutineSec.ToString();
            return TotalTimeString + ":" + TotalAllInSecString;
        }

        private string GetTypeList<T>(out List<string> mylist)
        {
            mylist = new List<string>();

            // Finds every loaded object of type T, including assets and hidden objects, not only
            // those in the scene.
            Object[] objects = Resources.FindObjectsOfTypeAll(typeof(T));

            float total = 0;
            var tot = 0;
            foreach (var c in objects)
            {
                int size = Profiler.GetRuntimeMemorySize(c);
                // Each line starts with its size text, so the sort below orders lines by that text
                // and Reverse puts them in descending order.
                mylist.Add((size / 1024 / 1024).ToString("0.0") + "MB : " + c.name);
                total += size;
                tot++;
            }
            mylist.Sort();
            mylist.Reverse();
            total = total / 1024 / 1024;
            // The header gives the runtime type of the first object found, then the total in MB
            // and the object count.
            return objects[0].GetType() + "Size : " + total.ToString("0.0") + "MB Count :" + tot + "\n";
        }

        void OnGUI()
        {
            // Cleared on each call so entries are not appended again on every GUI event.
            CacheLists.Clear();

            TotalSize = 0;
            TotalObjectCount = 0;

            //クライアントからのリクエストリストを表示する。
            var streamList = SySingleton<SyResources>.Instance.GetRequestList();
            foreach (var stream in streamList)
            {
                // A request without a resource object is still waiting, so only its path and
                // status are listed and it adds nothing to the totals.
                if (stream.GetResourceObject() == null)
                {
                    CacheLists.Add("(Wait) " + stream.path + stream.GetStatus());
                }
                else
                {
                    // Dividing by 1024 twice turns 3,145,728 into 3.0 for the "MB" text.
                    float nowSize = stream.GetResourceObject().GetEntity().Size / 1024f / 1024f;
                    int nowCnt = stream.GetResourceObject().GetEntity().ObjectDictionary.Count;
                    TotalSize += nowSize;
                    TotalObjectCount += nowCnt;
                    CacheLists.Add(
                        "(Loading) "
                        + stream.path + " " + stream.GetStatus()
                        + " [" + stream._isAssetBundle + "] "
                        + nowSize.ToString("0.0") + " MB (" + nowCnt + ")"
                        + " LD:" + stream.GetResourceObject().GetEntity().Progress.ToString("0.0")
                        + " WW:" + stream.GetResourceObject().GetEntity().WwwTime.ToString("0.0")
                        + " RT:" + stream.GetResourceObject().GetEntity().RetryCount
                        + " ER:" + stream.GetResourceObject().GetEntity().ErrorMessage);
                }

            }
            if (IsDumpList)
            {
                // Joins each cached path, followed by a newline, into one string for a single log
                // call.
                var str = SySingleton<SyResources>.Instance.GetCacheList().Aggregate(string.Empty, (current, c) => current + (c.path + "\n"));
                BattleServer.Shared.UnityWrap.DebugWrap.Log(str);
                IsDumpList = false;
            }

            //使用済みリストを整列して表示
            var list = SySingleton<SyResources>.Instance.GetCacheList();
            foreach (var stream in list)
            {
                // Cache entries add to the same totals as the loading requests, so TotalSize and
                // TotalObjectCount cover both lists.
                float nowSize = stream.GetResourceObject().GetEntity().Size / 1024f / 1024f;
                int nowCnt = stream.GetResourceObject().GetEntity().ObjectDictionary.Count;
                TotalSize += nowSize;
                TotalObjectCount += nowCnt;
                CacheLists.Add(
                        stream.path
                        + " [" + stream._isAssetBundle + "] "
                        + nowSize.ToString("0.0") + " MB (" + nowCnt + ")"
                        + " LD:" + stream.GetResourceObject().GetEntity().Progress.ToString("0.0")
                        + " WW:" + stream.GetResourceObject().GetEntity().WwwTime.ToString("0.0")
                        + " RT:" + stream.GetResourceObject().GetEntity().RetryCount);
            }

            // Sorting interleaves the "(Wait)" and "(Loading)" request lines with the cache lines
            // by text; NoSortCacheList keeps the request lines first, in the order they were read.
            if (!NoSortCacheList)
            {
                CacheLists.Sort();
            }
                

            if (AssetBundleDisp)
            {
                // The lines are laid out top to bottom inside a fixed 1280x700 area starting at
                // 32,128.
                GUILayout.BeginArea(new Rect(32, 128, 1280, 700));
                GUILayout.BeginVertical();
                GUILayout.Label("SyResources:" + SyResources.UseAssetBundle);
				GUILayout.Label (App.Service.AssetService.GetPerformanceUsage ());
                foreach (string str in CacheLists)
                {
                    GUILayout.Label(str);
                }

                GUILayout.EndVertical();
                GUILayout.EndArea();
            }
            var bundle = SySingleton<SyResources>.Instance.GetService();

            // Cache settings are copied only when the loader returns a service; otherwise the
            // fields keep their last values.
            if (bundle != null)
            {
                IsCache = bundle.IsClearCacheing;
                CacheingWaitTime = (int)bundle.CachingWaitTime;
            }

            // Download figures are copied on every call so the inspector shows current values.
            DownloadProgress = App.Service.AssetService.DownloadProgress;
            DownloadTime = App.Service.AssetService.DownloadTime;

            DownloadTableProgress = App.Service.AssetService.TableDownloadProgress;
            DownloadTableTime = App.Service.AssetService.TableDownloadTime;
        }
    }
}
