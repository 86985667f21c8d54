/*
 * Keeps a list of named resource loads, each holding the handle that SyResources.LoadRequest
 * delivers, and releases ones no longer needed once the list grows past a limit. Request adds an
 * entry and starts its load, or marks an existing one as needed again. Destroy clears that mark,
 * then evicts unneeded, loaded entries from the end of the list. Find and GetPathName look objects
 * up through the stored handles, in list order.
 */
using Sy.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// 任意のリソースを指定キャッシュ管理する
/// </summary>
[Serializable]
public class SyResourcesCache
{
    /// <summary>
    /// One named load. Needs says whether any holder still wants it, and Handle stays null until
    /// the load callback has run.
    /// </summary>
    [Serializable]
    public class Entity
    {
        [SerializeField]
        public bool Needs;
        [SerializeField]
        public string Name;
        [SerializeField]
        public SyResources.Handle Handle;

        public Entity(string n)
        {
            this.Name = n;
            this.Needs = true;
        }

        public void LoadRequest(bool onbuild, System.Action callback)
        {
            SyResources.LoadRequest(Name, onbuild, (SyResources.Handle handle) =>
            {
                Handle = handle;
                callback();
            });
        }

        public bool IsLoaded()
        {
            return Handle != null;
        }

        public void Destroy(System.Action callback)
        {
            if (Handle == null)
            {
                BattleServer.Shared.UnityWrap.DebugWrap.LogError("No Handle!!!");
                return;
            }

            Handle.Dispose();
            callback();
        }
    }

    /// <summary>
    /// Entry count above which Destroy starts evicting. Entries still needed, or not yet loaded,
    /// are kept even past it.
    /// </summary>
    [SerializeField]
    private readonly uint _maxCache;
    public SyResourcesCache(uint max)
    {
        this._maxCache = max;
    }

    [SerializeField]
    private readonly List<Entity> _lists = new List<Entity>();

    /// <summary>
    /// Returns the object from the first entry whose lower-cased name contains path. Path itself is
    /// not lower-cased, so an upper-case path never matches. An entry with a null name or handle,
    /// such as one whose load is pending, stops the search: it logs the request and cache lists and
    /// returns null.
    /// </summary>
    public UnityEngine.Object GetPathName(string path, string name)
    {
        foreach (Entity c in _lists)
        {
            string log = string.Empty;
            if (c.Name == null)
            {
                log = "GetPathName : null Name " + path + " " + name;
            }
            if (c.Handle == null)
            {
                log = "GetPathName : null Handle " + path + " " + name;
            }
            if (!string.IsNullOrEmpty(log))
            {
                var _rList = SySingleton<SyResources>.Instance.GetRequestList().Aggregate(string.Empty, (current, t) => current + ("R:" + t.path + "\n"));
                _rList = SySingleton<SyResources>.Instance.GetCacheList().Aggregate(_rList, (current, t) => current + ("C:" + t.path + "\n"));
                if (App.Global.SceneManager.GetCurrentPanel() is App.Controller.Quest.QuestProcessController)
                {
                    var qc = (App.Global.SceneManager.GetCurrentPanel() as App.Controller.Quest.QuestProcessController);
                    _rList = _rList + "\n QuestProcessController : " + qc.debugProcess + " SyRes IsLoad :" + Sy.Util.SyResources.IsLoading;
                }
                else
                {
                    _rList = _rList + "\n is Not QuestProcessController !! SyRes IsLoad :" + Sy.Util.SyResources.IsLoading; 
                }
                
                BattleServer.Shared.UnityWrap.DebugWrap.LogError(log + "\n" + _rList + "\n");
                return null;
            }

            if (c.Name.ToLower().Contains(path))
            {
                return c.Handle.GetObject(name, false);
            }
        }
        return null;
    }

    /// <summary>
    /// Asks each entry's handle for name in list order and returns the first non-null object.
    /// Returns null when nothing matches or the list is empty.
    /// </summary>
    public UnityEngine.Object Find(string name)
    {
        foreach (Entity c in _lists)
        {
            UnityEngine.Object obj = c.Handle.GetObject(name, false);
            if (obj != null)
            {
                return obj;
            }
        }

        return null;
    }

    void ResolveList()
    {

    }

    /// <summary>
    /// Duplicate names are never added. A repeated request only sets Needs back to true, so an
    /// entry marked for release is kept.
    /// </summary>
    public void Request(string name, bool onbuild)
    {
        if (!_lists.Any(s => s.Name == name))
        {
            Entity entity = new Entity(name);
            _lists.Add(entity);
            entity.LoadRequest(onbuild, ResolveList);
        }
        else
        {
            _lists.First(s => s.Name == name).Needs = true;
        }
    }

    public void Destroy(string name)
    {
        foreach (Entity c in _lists.Where(s => s.Name == name))
        {
            c.Needs = false;
            break;
        }

        // Count is int and _maxCache is uint, so both compare as long. Example: max 2, four
        // entries, the last three unneeded and loaded. Removing index 3 and then 2 leaves 2, which
        // is not below 2, so index 1 goes too and one entry remains. Walking backward keeps lower
        // indices valid after Remove.
        if (_lists.Count > _maxCache)
        {
            for (int i = _lists.Count-1; i >= 0; i--)
            {
                if (!_lists[i].Needs && _lists[i].IsLoaded())
                {
                    _lists[i].Destroy(ResolveList);
                    _lists.Remove(_lists[i]);
                    if (_lists.Count < _maxCache)
                    {
                        break;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Negative while under the limit: one entry with max 3 gives -2.
    /// </summary>
    public long GetOverMaxCount()
    {
        return _lists.Count - _maxCache;
    }
}
