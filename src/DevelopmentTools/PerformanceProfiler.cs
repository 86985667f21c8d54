/*
 * Times named code sections in real seconds and draws each one's latest, average and longest time
 * as a clickable row on screen. Instance lazily creates a hidden GameObject that survives scene
 * loads and carries the component. Start(name) and End(name) share one dictionary keyed by name.
 * Update times each frame under the key "FPS", and OnGUI lists the dictionary, removing a row when
 * its button is pressed.
 */
using UnityEngine;
using System.Collections.Generic;

namespace DevelopmentTools {
//  パフォーマンスプロファイルツール
//  利用例)        PerformanceProfiler.Instance.Start("プロファイル概要");
//                PerformanceProfiler.Instance.End("プロファイル概要");

//  諸注意
//  リリース前にPerformanceProfilerの呼び出しをすべて削除してください

public class PerformanceProfiler : MonoBehaviour
{
    private static PerformanceProfiler instance;

    // 測定結果を表示するかを管理する
    public bool Visibled=true;

    //   FPSの表示を行うか
    private bool showFPS = true;
    public bool ShowFPS
    {
        get { return this.showFPS; }
        set
        {
            // Disabling FPS removes its item; on re-enabling, Update's End finds no item and
            // returns 0, then Start recreates it.
            showFPS = value;
            if (!showFPS)
            {
                Remove("FPS");
            }
        }
    }
    private Dictionary<string, InspectionItem> Items = new Dictionary<string, InspectionItem>();

    /// <summary>
    /// One timing record: count counts Starts, start holds the last Time.realtimeSinceStartup
    /// stamp, and End adds the elapsed time to total and raises max if it is larger.
    /// </summary>
    private class InspectionItem
    {
        public long count;         
        public float start;        
        public float max;          
        public float total;         
        public float newest;

        public InspectionItem()
        {
            Start();
        }
        public void Start()
        {
            this.start = Time.realtimeSinceStartup;
            ++count;
        }

        public void End()
        {
            //最遅記録タイム、平均タイムを算出します。
            this.newest = Time.realtimeSinceStartup - this.start;
            this.total += this.newest;
            this.max = Mathf.Max(this.newest, this.max);
        }
    }

    private PerformanceProfiler()
    {
    }

    public static PerformanceProfiler Instance
    {
        get
        {
            if (instance == null)
            {
                GameObject profiler = new GameObject();
                profiler.AddComponent<PerformanceProfiler>();

                // HierarchyViewに表示されないようにしておきます
                profiler.hideFlags = HideFlags.HideInHierarchy;

                // GameObjectリソースの解放対象リストから除外します
                GameObject.DontDestroyOnLoad(profiler);
                instance = profiler.GetComponent<PerformanceProfiler>();
            }
            return instance;
        }
    }
    public void Start()
    {
    }
    //コルーチンなどでフレーム間で測定する場合。
    public void Start(string name)
    {
        // 項目を作成
        if (!Items.ContainsKey(name))
        {
            Items[name] = new InspectionItem();
        }
        else
        {
            Items[name].Start();
        }
    }

    public float End(string name)
    {
        // Unknown names return 0 and change nothing; otherwise the result is the seconds since the
        // latest Start for that name.
        if (!Items.ContainsKey(name))
        {
            return 0;
        }
        Items[name].End();
        return Items[name].newest;
    }


    public void Remove(string name)
    {
        Items.Remove(name);
    }

    private void Update()
    {
        if (showFPS)
        {
            // Calling End before Start makes each sample span exactly one frame, from the previous
            // Update to this one.
            End("FPS");
            Start("FPS");
        }
    }

    private void OnGUI()
    {
        if (!Visibled)
        {
            return;
        }
        // Deletion waits until after the loop because removing from Items while enumerating it
        // would throw.
        string deleteKey = null;
        Rect r = new Rect(SafeScreen.width - 300, 0, 300, 24);

        foreach (KeyValuePair<string, InspectionItem> item in Items)
        {
            GUI.BeginGroup(r);
            InspectionItem value = item.Value;
            // Row text is name:latest|average|max with four decimals; e.g. a total of 0.05 over a
            // count of 5 shows an average of 0.0500.
            string message = string.Format("{0}:{1:0.0000}|{2:0.0000}|{3:0.0000}", item.Key, value.newest, value.total / value.count, value.max);
            if (GUI.Button(new Rect(0, 0, r.width, r.height), message))
            {
                deleteKey = item.Key;
            }

            GUI.EndGroup();
            r.y += r.height;
        }
        if (!string.IsNullOrEmpty(deleteKey))
        {
            Remove(deleteKey);
        }
    }
}
}
