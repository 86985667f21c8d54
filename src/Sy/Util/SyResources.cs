using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using App.Service;
using App.Util;

namespace Sy.Util
{
    /// <summary>
    /// Loads a folder or asset path once for all who ask. A request gives a Handle at once; the
    /// callback gets it on a later frame, when the path is loaded. Paths come from the engine's
    /// Resources (in-build paths, and the others laid out as the bundles are), or, with
    /// UseAssetBundle, from the bundles the AssetService downloads. Disposing the last handle of a
    /// path lets it go.
    /// </summary>
    public class SyResources : SySingleton<SyResources>
    {
        /// <summary>
        /// Off: everything comes from Resources.
        /// </summary>
        public static bool UseAssetBundle = false;

        /// <summary>
        /// One loaded path, shared by its handles.
        /// </summary>
        public class ResourceObject
        {
            public readonly string path;
            public bool loaded;
            public int handleCount;
            private readonly AssetServiceDownload entity = new AssetServiceDownload();

            public ResourceObject(string path)
            {
                this.path = path;
            }

            public AssetServiceDownload GetEntity()
            {
                return entity;
            }

            public IEnumerator Load(AssetService service, bool fromAssetBundle)
            {
                if (fromAssetBundle)
                {
                    string error = entity.Request(service, path.ToLower());
                    if (string.IsNullOrEmpty(error))
                    {
                        yield return CoroutineWrapper.BeginCoroutine(entity.LoadCore(true));
                    }
                    else
                    {
                        BattleServer.Shared.UnityWrap.DebugWrap.LogError(error);
                    }
                }
                else
                {
                    // Bundle folders are read through their file list once AppInitialize has read it.
                    entity.CopyObject(path, AssetBundleEmulator.Json != null);
                }
                // A path that is missing still ends its requests; its handle finds nothing.
                loaded = true;
            }

            /// <summary>
            /// Keys are lower-case paths. An empty name gives the path's own asset or its first;
            /// a name is looked up under the path, then by its file name alone.
            /// </summary>
            public UnityEngine.Object Find(string name, Type type)
            {
                var dictionary = entity.ObjectDictionary;
                string key = (string.IsNullOrEmpty(name) ? path : BattleServer.Shared.Util.Util.PathCombine(path, name)).ToLower();
                List<UnityEngine.Object> objects;
                if (!dictionary.TryGetValue(key, out objects))
                {
                    if (!string.IsNullOrEmpty(name))
                    {
                        string fileName = "/" + System.IO.Path.GetFileName(name).ToLower();
                        objects = dictionary.Where(pair => pair.Key.EndsWith(fileName)).Select(pair => pair.Value).FirstOrDefault();
                    }
                    else
                    {
                        objects = dictionary.Values.FirstOrDefault();
                    }
                }
                if (objects == null)
                {
                    return null;
                }
                foreach (var obj in objects)
                {
                    if (type.IsInstanceOfType(obj))
                    {
                        return obj;
                    }
                    var gameObject = obj as GameObject;
                    if (gameObject != null && typeof(Component).IsAssignableFrom(type))
                    {
                        var component = gameObject.GetComponent(type);
                        if (component != null)
                        {
                            return component;
                        }
                    }
                }
                return null;
            }
        }

        public class Handle
        {
            public string path;
            public bool _isAssetBundle;
            public float LoadingTime;

            private ResourceObject resourceObject;
            private Action<Handle> callback;
            private float requestTime;

            public Handle(string path, bool isAssetBundle, Action<Handle> callback)
            {
                this.path = path;
                this._isAssetBundle = isAssetBundle;
                this.callback = callback;
                this.requestTime = Time.realtimeSinceStartup;
            }

            /// <summary>
            /// Null while the request waits for its path.
            /// </summary>
            public ResourceObject GetResourceObject()
            {
                return resourceObject;
            }

            public string GetStatus()
            {
                if (resourceObject == null)
                {
                    return "Wait";
                }
                return resourceObject.loaded ? "Loaded" : "Loading";
            }

            public UnityEngine.Object[] GetObjectArray()
            {
                if (resourceObject == null)
                {
                    return new UnityEngine.Object[0];
                }
                return resourceObject.GetEntity().ObjectDictionary.Values.SelectMany(list => list).ToArray();
            }

            /// <summary>
            /// logError reports a name that is not there.
            /// </summary>
            public UnityEngine.Object GetObject(string name, bool logError = false)
            {
                return GetObject<UnityEngine.Object>(name, logError);
            }

            public T GetObject<T>(string name = "", bool logError = false) where T : UnityEngine.Object
            {
                T obj = resourceObject == null ? null : resourceObject.Find(name, typeof(T)) as T;
                if (obj == null && logError)
                {
                    BattleServer.Shared.UnityWrap.DebugWrap.LogError("SyResources: no " + name + " in " + path);
                }
                return obj;
            }

            public void Dispose()
            {
                callback = null;
                SySingleton<SyResources>.Instance.Release(this);
                if (resourceObject != null)
                {
                    resourceObject.handleCount--;
                    resourceObject = null;
                }
            }

            public void Attach(ResourceObject resource)
            {
                resourceObject = resource;
                resource.handleCount++;
            }

            public void Complete()
            {
                LoadingTime = Time.realtimeSinceStartup - requestTime;
                if (callback != null)
                {
                    callback(this);
                }
            }
        }

        private AssetService service;
        private readonly List<Handle> requestList = new List<Handle>();
        private readonly List<Handle> cacheList = new List<Handle>();
        private readonly Dictionary<string, ResourceObject> resources = new Dictionary<string, ResourceObject>();

        public static bool IsLoading
        {
            get { return Instance.requestList.Count != 0; }
        }

        public static void InitializeService()
        {
            Instance.service = new AssetService();
        }

        public static Handle LoadRequest(string path, bool onbuild = false, Action<Handle> callback = null)
        {
            var handle = new Handle(path, UseAssetBundle && !onbuild, callback);
            Instance.requestList.Add(handle);
            return handle;
        }

        public static Handle LoadRequest(string path, Action<Handle> callback)
        {
            return LoadRequest(path, false, callback);
        }

        public static Handle LoadRequestAssetBundle(string path, Action<Handle> callback = null)
        {
            return LoadRequest(path, false, callback);
        }

        /// <summary>
        /// Requests the path and waits until it is loaded and the callback has run.
        /// </summary>
        public static IEnumerator Load(string path, bool onbuild, Action<Handle> callback)
        {
            var handle = LoadRequest(path, onbuild, callback);
            while (Instance.requestList.Contains(handle))
            {
                yield return null;
            }
        }

        public static IEnumerator Load(string path, string name, bool onbuild, Action<Handle> callback)
        {
            return Load(BattleServer.Shared.Util.Util.PathCombine(path, name), onbuild, callback);
        }

        /// <summary>
        /// An asset of a path already loaded, or null.
        /// </summary>
        public static UnityEngine.Object FindCache(string path, string name)
        {
            return FindCache<UnityEngine.Object>(path, name);
        }

        public static T FindCache<T>(string path, string name) where T : UnityEngine.Object
        {
            var handle = Instance.cacheList.Find(h => string.Equals(h.path, path, StringComparison.OrdinalIgnoreCase));
            return handle == null ? null : handle.GetObject<T>(name);
        }

        public static IEnumerator WaitForLoadEnd()
        {
            while (IsLoading)
            {
                yield return null;
            }
        }

        public AssetService GetService()
        {
            return service;
        }

        public List<Handle> GetRequestList()
        {
            return requestList;
        }

        public List<Handle> GetCacheList()
        {
            return cacheList;
        }

        public string[] GetAllAssetsLists()
        {
            return service.GetAssetDictionaly().Keys.ToArray();
        }

        /// <summary>
        /// With request, asks the asset server for its bundle list (and the battle server's address).
        /// </summary>
        public YieldInstruction InitializeAssetsBundleLists(bool request)
        {
            return request ? CoroutineWrapper.BeginCoroutine(service.RequestAssets()) : null;
        }

        public YieldInstruction WaitCacheing()
        {
            return CoroutineWrapper.BeginCoroutine(service.WaitCacheing());
        }

        public YieldInstruction DownloadTables(string[] table)
        {
            return CoroutineWrapper.BeginCoroutine(service.DownloadTables(table));
        }

        public YieldInstruction DownloadCommon()
        {
            return CoroutineWrapper.BeginCoroutine(service.DownloadCommon());
        }

        public void ClearCache()
        {
            foreach (var handle in cacheList.ToArray())
            {
                handle.Dispose();
            }
        }

        /// <summary>
        /// Lets the effects loaded during a battle go.
        /// </summary>
        public void ClearOverEffectCache()
        {
            foreach (var handle in cacheList.Where(h => h.path.StartsWith("effect", StringComparison.OrdinalIgnoreCase)).ToArray())
            {
                handle.Dispose();
            }
        }

        private void Release(Handle handle)
        {
            requestList.Remove(handle);
            cacheList.Remove(handle);
            var resource = handle.GetResourceObject();
            if (resource != null && resource.handleCount == 1)
            {
                resources.Remove(resource.path.ToLower());
            }
        }

        /// <summary>
        /// Starts the loads of new requests and hands finished ones to their callbacks.
        /// </summary>
        private void Update()
        {
            foreach (var handle in requestList.ToArray())
            {
                if (handle.GetResourceObject() == null)
                {
                    string key = handle.path.ToLower();
                    ResourceObject resource;
                    if (!resources.TryGetValue(key, out resource))
                    {
                        resource = new ResourceObject(handle.path);
                        resources.Add(key, resource);
                        CoroutineWrapper.BeginCoroutine(resource.Load(service, handle._isAssetBundle), this);
                    }
                    handle.Attach(resource);
                }
                if (handle.GetResourceObject().loaded && requestList.Remove(handle))
                {
                    cacheList.Add(handle);
                    handle.Complete();
                }
            }
        }
    }
}
