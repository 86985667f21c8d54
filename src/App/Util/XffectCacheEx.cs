/*
 * Extends the Xffect cache with a second pool of plain GameObjects keyed by prefab name, for
 * prefabs whose root carries no XffectComponent, next to the base EffectDic of components.
 * ReleaseEffect is the entry point: it stamps the access time, reuses a free pooled instance or
 * the base pool's effect, and otherwise instantiates a new copy through CacheEffect.
 * ClearCacheWithCacheCount uses those stamps to drop the least recently released names.
 */
using App.View.Actor;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xft;

namespace App.Util
{
    public class XffectCacheEx : XffectCache
    {
        /// <summary>
        /// Instances of prefabs whose root has no XffectComponent, keyed by prefab name; lookups
        /// here come after the base pool's.
        /// </summary>
        protected Dictionary<string, List<GameObject>> EffectInstanceDic = new Dictionary<string, List<GameObject>>();
        /// <summary>
        /// Time of the latest ReleaseEffect per prefab name, used to rank names when trimming.
        /// </summary>
        protected Dictionary<string, DateTime> lastAccessDic = new Dictionary<string, DateTime>();
        /// <summary>
        /// Counts names, not instances, so a name present in both pools counts twice.
        /// </summary>
        public int CacheCount { get { return EffectInstanceDic.Count + this.EffectDic.Count; } }
        public override void Init()
        {
            // Keeps the cache object alive across scene loads before the base setup runs.
            UnityEngine.Object.DontDestroyOnLoad(gameObject);
            base.Init();
        }

        public void ClearCache()
        {
            // Object.Destroy is deferred to the end of the frame, so childCount and the child
            // indices stay stable during the loop.
            var count = transform.childCount;
            for (var i = 0; i < count; ++i)
            {
                Destroy(transform.GetChild(i).gameObject);
            }
            // Both pools become empty dictionaries; lastAccessDic keeps its entries.
            EffectInstanceDic = new Dictionary<string, List<GameObject>>();
            EffectDic = new Dictionary<string, List<XffectComponent>>();
        }
        /// <summary>
        /// Keeps the cacheCount most recently released names and drops the rest: with five names
        /// and cacheCount 3 the two oldest go, with exactly 3 nothing is removed, and with fewer
        /// the method returns at once.
        /// </summary>
        public void ClearCacheWithCacheCount(int cacheCount)
        {
            if (lastAccessDic.Count < cacheCount)
            {
                return;
            }
            // Sorted newest first, Skip(cacheCount) leaves the older names; these are the keys
            // removed below.
            var remainKeys = lastAccessDic.OrderByDescending(pair => pair.Value).Select(pair => pair.Key).Skip(cacheCount).ToArray();
            lastAccessDic = lastAccessDic.Where(pair => !remainKeys.Contains(pair.Key)).ToDictionary(pair => pair.Key, pair => pair.Value);
            EffectInstanceDic = EffectInstanceDic.Where(pair => !remainKeys.Contains(pair.Key)).ToDictionary(pair => pair.Key, pair => pair.Value);
            EffectDic = EffectDic.Where(pair => !remainKeys.Contains(pair.Key)).ToDictionary(pair => pair.Key, pair => pair.Value);

            // Children match by GameObject name, which CacheEffect and AddXffectInstance set to
            // the prefab name.
            var count = transform.childCount;
            for (var i = 0; i < count; ++i)
            {
                var child = transform.GetChild(i).gameObject;
                if (remainKeys.Contains(child.name))
                {
                    Destroy(child);
                }
            }
        }


        /// <summary>
        /// Returns a ready effect object for prefab, keyed by its name; every call refreshes the
        /// name's access stamp, even when a new copy is made.
        /// </summary>
        public GameObject ReleaseEffect(GameObject prefab)
        {
            var name = prefab.name;
            if (!lastAccessDic.ContainsKey(prefab.name))
            {
                lastAccessDic.Add(prefab.name, DateTime.Now);
            }
            else
            {
                lastAccessDic[prefab.name] = DateTime.Now;
            }
            if (ContainsEffect(name))
            {
                // Null means the name is not in EffectInstanceDic or no template was found, so the
                // base ReleaseEffect is tried next.
                var tmp = GetEffectInstance(name);
                if (tmp != null)
                {
                    // The instance is reset and started through its first XffectComponent,
                    // inactive children included.
                    var effects = tmp.GetComponentsInChildren<XffectComponent>(true);
                    if (effects.Length > 0)
                    {
                        effects[0].Initialize();
                        effects[0].Active();
                    }
                    return tmp;
                }
                else
                {
                    var effect = this.ReleaseEffect(name);
                    if (effect != null)
                    {
                        return effect.gameObject;
                    }

                    // Neither pool gave an effect, so the name's entries are destroyed before a
                    // fresh copy is made below.
                    BattleServer.Shared.UnityWrap.DebugWrap.LogWarningFormat("{0} is not cached.", name);
                    this.RemoveFromCache(name);
                }
            }

            return this.CacheEffect(prefab);
        }


        /// <summary>
        /// An inactive instance counts as free; the first non-null one is returned, and when all
        /// are active the pool grows through AddXffectInstance.
        /// </summary>
        GameObject GetEffectInstance(string name)
        {
            if (!EffectInstanceDic.ContainsKey(name))
            {
                BattleServer.Shared.UnityWrap.DebugWrap.LogErrorFormat("XffectCacheEx: there is no effect: {0} in effect cache!", name);
                return null;
            }

            var insts = EffectInstanceDic[name];
            if (insts == null)
            {
                BattleServer.Shared.UnityWrap.DebugWrap.LogErrorFormat("XffectCacheEx: there is effect is null: {0}", name);
                return null;
            }

            foreach (var inst in insts)
            {
                if (inst == null)
                {
                    continue;
                }

                if (!inst.activeSelf)
                {
                    return inst;
                }
            }
            return this.AddXffectInstance(name);
        }

        /// <summary>
        /// Clones FindXffect's template at the origin under the cache, inactive; the caller must
        /// have checked that EffectInstanceDic holds name, or the Add throws.
        /// </summary>
        GameObject AddXffectInstance(string name)
        {
            var xffect = FindXffect(name);
            if (xffect == null)
            {
                BattleServer.Shared.UnityWrap.DebugWrap.LogErrorFormat("XffectCacheEx: object: {0} doesn't exist!", name);
                return null;
            }
            Transform spawn = UnityEngine.Object.Instantiate(xffect, Vector3.zero, Quaternion.identity) as Transform;
            var instance = spawn.gameObject;

            spawn.parent = transform;
            Xft.XffectComponent.SetActive(instance, false);
            // Overrides the "(Clone)" suffix Unity appends, so name-based matching still finds the
            // copy.
            instance.gameObject.name = xffect.gameObject.name;
            EffectInstanceDic[name].Add(instance);

            var effects = instance.GetComponentsInChildren<XffectComponent>(true);
            if (effects != null && effects.Length > 0)
            {
                effects[0].Initialize();
            }

            return instance;
        }

        /// <summary>
        /// Clears just one pool: EffectDic is touched only when EffectInstanceDic lacks the name.
        /// </summary>
        void RemoveFromCache(string name)
        {
            if (EffectInstanceDic.ContainsKey(name))
            {
                var list = EffectInstanceDic[name];
                foreach (var inst in list.Where(a => a != null))
                {
                    Destroy(inst);
                }
                list.Clear();
                EffectInstanceDic.Remove(name);
            }
            else if (this.EffectDic.ContainsKey(name))
            {
                var list = this.EffectDic[name];
                foreach (var eftCmp in list.Where(a => a != null))
                {
                    Destroy(eftCmp.gameObject);
                }
                list.Clear();
                this.EffectDic.Remove(name);
            }
        }

        /// <summary>
        /// The first pooled instance serves as clone template when the base pool has none.
        /// </summary>
        public override Transform FindXffect(string name)
        {
            var xffectTransform = base.FindXffect(name);
            if (xffectTransform != null)
            {
                return xffectTransform;
            }
            if (EffectInstanceDic.ContainsKey(name))
            {
                var effect = EffectInstanceDic[name].First();
                if (effect == null)
                {
                    BattleServer.Shared.UnityWrap.DebugWrap.LogErrorFormat("XffectCacheEx: EffectInstanceDic contains key {0} but not has values.", name);
                    return null;
                }
                return effect.transform;
            }
            else
            {
                BattleServer.Shared.UnityWrap.DebugWrap.LogErrorFormat("XffectCacheEx: {0} is not found.", name);
                return null;
            }
        }
        /// <summary>
        /// Files the new copy into EffectDic when its root has an XffectComponent, otherwise into
        /// EffectInstanceDic; AutoDestroy is off so it stays reusable.
        /// </summary>
        public GameObject CacheEffect(GameObject prefab)
        {
            GameObject effect = UnityEngine.Object.Instantiate(prefab) as GameObject;
            effect.name = prefab.name;
            effect.transform.parent = this.transform;
            XffectComponent component = effect.GetComponent<XffectComponent>();
            if (component != null)
            {
                component.AutoDestroy = false;
                component.Initialize();
                // component.name is the GameObject's name, already set to prefab.name.
                if (!this.EffectDic.ContainsKey(component.name))
                {
                    this.EffectDic[component.name] = new List<XffectComponent>();
                }

                this.EffectDic[component.name].Add(component);
            }
            else
            {
                var child = effect.GetComponentInChildren<XffectComponent>();
                if (child != null)
                {
                    child.AutoDestroy = false;
                    child.Initialize();
                }
                if (!EffectInstanceDic.ContainsKey(effect.name))
                {
                    EffectInstanceDic[effect.name] = new List<GameObject>();
                }

                EffectInstanceDic[effect.name].Add(effect);
            }
            return effect;
        }

        public override bool ContainsEffect(string name)
        {
            var result = base.ContainsEffect(name);
            if (result)
                return result;
            return EffectInstanceDic.ContainsKey(name);
        }

        /// <summary>
        /// Deactivating pooled instances also marks them free for GetEffectInstance; names absent
        /// there go to the base implementation.
        /// </summary>
        public override void StopEffect(string eftName)
        {
            if (!EffectInstanceDic.ContainsKey(eftName))
            {
                base.StopEffect(eftName);
                return;
            }
            var list = EffectInstanceDic[eftName];
            foreach (var go in list)
            {
                go.SetActive(false);
            }
        }
    }
}
