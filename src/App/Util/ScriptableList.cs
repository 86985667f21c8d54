/*
 * List wrapper for serialized fields. A single serialized List holds the items; it is created on
 * first access if none was loaded, and every IList member forwards to it. Subclasses reach the
 * list through the protected List property. Int32List adds a static FromObject, which the
 * dictionary wrapper's object indexer calls to convert raw object arrays.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace App.Util
{
    [Serializable]
    public class ScriptableList<T> : IEnumerable, ICollection<T>, IList<T>, IEnumerable<T>
    {
        [SerializeField]
        private List<T> innerList;

        IEnumerator IEnumerable.GetEnumerator()
        {
            return ((IEnumerable<T>)List).GetEnumerator();
        }

        #region IList<T> メンバ

        public T this[int index]
        {
            get
            {
                return this.List[index];
            }
            set
            {
                this.List[index] = value;
            }
        }

        public int Count
        {
            get
            {
                return this.List.Count;
            }
        }

        public bool IsReadOnly
        {
            get
            {
                return ((ICollection<T>)this.List).IsReadOnly;
            }
        }

        protected List<T> List
        {
            get
            {
                return (this.innerList ?? (this.innerList = new List<T>()));
            }
        }

        public void Add(T item)
        {
            this.List.Add(item);
        }

        public void Clear()
        {
            this.List.Clear();
        }

        public bool Contains(T item)
        {
            return this.List.Contains(item);
        }

        public void CopyTo(T[] array, int arrayIndex)
        {
            this.List.CopyTo(array, arrayIndex);
        }

        public IEnumerator<T> GetEnumerator()
        {
            return this.List.GetEnumerator();
        }

        public int IndexOf(T item)
        {
            return this.List.IndexOf(item);
        }

        public void Insert(int index, T item)
        {
            this.List.Insert(index, item);
        }

        public bool Remove(T item)
        {
            return this.List.Remove(item);
        }

        public void RemoveAt(int index)
        {
            this.List.RemoveAt(index);
        }

        #endregion

        /// <summary>
        /// Deserializes one item of type T from JSON text through the shared JsonSerializer; only
        /// subclasses can call it.
        /// </summary>
        protected static T ReadItemFromJson(string json)
        {
            return BattleServer.Shared.Util.JsonSerializer.Deserialize<T>(json);
        }
    }

    [Serializable]
    public class Int32List : ScriptableList<Int32>
    {
        /// <summary>
        /// Each element is converted to text and parsed as an int, so 3, 3L and "3" all give 3. A
        /// "3.5" or a null element throws. A null array gives an empty list.
        /// </summary>
        public static Int32List FromObject(object[] arr)
        {
            var obj = new Int32List();
            if (arr != null)
            {
                obj.List.AddRange(arr.Select(o => int.Parse(o.ToString())));
            }
            return obj;
        }
    }
}
