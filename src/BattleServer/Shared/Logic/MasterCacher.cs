/*
 * Three singleton base classes for master-data caches: one backed by an array and searched
 * linearly, one backed by a dictionary keyed by int, and one that holds a single value. Each
 * derived type gets its own instance because the static field belongs to each constructed generic
 * type. Instance creates that instance on the first call, and Reset replaces the held data as a
 * whole.
 */
using UnityEngine;
using System.Linq;
using System.Collections.Generic;
using App.Model.Master;

namespace BattleServer.Shared.Logic
{
    /// <summary>
    /// IEnumerable（配列）専用キャッシュのテンプレート
    /// </summary>
    public abstract class ArrayMasterCacher<TCacher, TValue> : IEnumerable<TValue>, IEnumerableMasterCache<TValue> where TCacher : class, new() where TValue : App.Model.ModelBase
    {
        private static TCacher instance;

        private TValue[] array = new TValue[] { };

        protected ArrayMasterCacher() { }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return array.GetEnumerator(); }

        public static TCacher Instance()
        {
            // Derived cachers pass themselves as TCacher, so this creates the derived type through
            // the parameterless constructor that the new() constraint requires.
            return instance ?? (instance = new TCacher());
        }

        /// <summary>
        /// Indexes by position in the array, not by record id.
        /// </summary>
        public TValue this[int index] { get { return array[index]; } }

        public int Count
        {
            get { return array.Length; }
        }
        public virtual void Reset(IEnumerable<TValue> models)
        {
            if (models == null) {
                array = new TValue[] { };
                return;
            }
            // ToArray takes a snapshot, so later changes to the source collection do not reach the
            // cache. A null argument gives an empty cache instead of a null array.
            array = models.ToArray();
        }
        public virtual IEnumerator<TValue> GetEnumerator() { return ((IEnumerable<TValue>)array).GetEnumerator(); }
        
        /// <summary>
        /// The base lookup finds nothing and returns null; array cachers override it with a linear
        /// search.
        /// </summary>
        public virtual TValue FindFromID(int id) { return default(TValue); }
    }

    /// <summary>
    /// IDictionary（辞書）専用キャッシュのテンプレート
    /// </summary>
    public abstract class MasterCacher<TCacher, TValue> : IEnumerable<TValue>, IDictionaryMasterCache<TValue> where TCacher : class, new() where TValue : App.Model.ModelBase
    {
        private static TCacher instance;

        private Dictionary<int, TValue> dictionary = new Dictionary<int, TValue>();

        protected MasterCacher() { }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return dictionary.Values.GetEnumerator(); }

        public static TCacher Instance()
        {
            return instance != null ? instance : (instance = new TCacher());
        }

        /// <summary>
        /// Looks up by key and throws KeyNotFoundException for a missing key, unlike FindFromID,
        /// which returns null.
        /// </summary>
        public TValue this[int index] { get { return dictionary[index]; } }

        public int Count
        {
            get { return dictionary.Count; }
        }
        public TValue FindFromID(int id)
        {
            TValue val;
            if (dictionary.TryGetValue(id, out val)) {
                return val;
            }
            return default(TValue);
        }
        public virtual void Reset(IDictionary<int, TValue> dictionary)
        {
            if (dictionary == null) {
                dictionary = new Dictionary<int, TValue>();
            }
            // A null argument becomes an empty cache. In both cases the entries are copied into a
            // new dictionary, so the caller's dictionary stays separate from the cache.
            this.dictionary = new Dictionary<int, TValue>(dictionary);
        }
        public IEnumerator<TValue> GetEnumerator() { return dictionary.Values.GetEnumerator(); }
    }

    /// <summary>
    /// IMasterCache用（用途多いかなーと思ってそのうち全部IMasterCacheにして汎用的にしましょうと考えてた。）
    /// </summary>
    public abstract class SingleMasterCacher<Cacher, SourceType> : IMasterCache<SourceType> where Cacher : class, new()
    {
        private static Cacher instance;
        public static Cacher Instance()
        {
            return instance != null ? instance : (instance = new Cacher());
        }
        public SourceType Cache { get; protected set;}
        public void Reset(SourceType source)
        {
            // Replaces the held value with source as given, null included.
            this.Cache = source;
        }
    }
}
