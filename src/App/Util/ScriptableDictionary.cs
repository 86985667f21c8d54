/*
 * Dictionary wrapper whose contents can be stored as serialized fields. Edits go to a lazily built
 * Dictionary. Before serialization, its keys and values are copied into two parallel lists, which
 * are the stored form. On the first access after loading, those lists are read back into a new
 * dictionary and then released. The generic and non-generic dictionary interfaces both forward to
 * that one dictionary. The non-generic indexer converts values of another type through a static
 * FromObject method on the value type. Closed subclasses at the end fix the key and value types
 * for use as field types.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace App.Util
{
    [Serializable]
    public class ScriptableDictionary<Key, Value> : IDictionary, ICollection, IEnumerable, IDictionary<Key, Value>, ICollection<System.Collections.Generic.KeyValuePair<Key, Value>>, IEnumerable<System.Collections.Generic.KeyValuePair<Key, Value>>, ISerializationCallbackReceiver
    {
        /// <summary>
        /// Not marked for serialization. The two lists below are the stored form, and this field is
        /// built from them by the Dictionary getter.
        /// </summary>
        private Dictionary<Key, Value> innerDictionary;
        [SerializeField]
        private List<Key> initialKeys;
        [SerializeField]
        private List<Value> initialValues;

        IEnumerator IEnumerable.GetEnumerator()
        {
            return ((IEnumerable<KeyValuePair<Key, Value>>)this.Dictionary).GetEnumerator();
        }

        ICollection IDictionary.Keys
        {
            get 
            {
                return this.Dictionary.Keys;
            }
        }

        ICollection IDictionary.Values
        {
            get 
            {
               return this.Dictionary.Values;
            }
        }

        IDictionaryEnumerator IDictionary.GetEnumerator()
        {
            return this.Dictionary.GetEnumerator();
        }

        /// <summary>
        /// Every member reads and writes through this property, so the rebuild from the serialized
        /// lists happens before any operation. initialValues must be at least as long as
        /// initialKeys, or the loop below throws.
        /// </summary>
        private Dictionary<Key, Value> Dictionary
        {
            get
            {
                if (this.innerDictionary == null)
                {
                    this.innerDictionary = new Dictionary<Key, Value>();
                    if (this.initialKeys != null)
                    {
                        for (int i = 0; i < this.initialKeys.Count; i++)
                        {
                            // Duplicate keys are not an error here, because indexer assignment
                            // keeps the later value: keys [a, a] with values [1, 2] give {a: 2}.
                            this.innerDictionary[this.initialKeys[i]] = this.initialValues[i];
                        }
                        // Later edits live in innerDictionary and are written back to the
                        // serialized fields before serialization.
                        this.initialKeys = null;
                        this.initialValues = null;
                    }
                }
                return this.innerDictionary;
            }
        }

        /// <summary>
        /// Keys and Values of the same unmodified Dictionary enumerate in matching order, so index
        /// i of both lists is one entry. When innerDictionary was never built, the loaded lists
        /// stay untouched, so an object that was never accessed is written back with its original
        /// data.
        /// </summary>
        public void OnBeforeSerialize()
        {
            if (this.innerDictionary != null)
            {
                this.initialKeys = new List<Key>(this.innerDictionary.Keys);
                this.initialValues = new List<Value>(this.innerDictionary.Values);
            }
        }

        /// <summary>
        /// Converting the lists back into a dictionary happens lazily in the Dictionary getter
        /// rather than here.
        /// </summary>
        public void OnAfterDeserialize()
        {
        }

        private void SetItem(Key key, Value value)
        {
        }

        /// <summary>
        /// Converts by calling a public static FromObject on the Value type through reflection. For
        /// example, Int32List.FromObject turns an object[] into an Int32List. If Value has no such
        /// method, m is null and the Invoke call throws.
        /// </summary>
        private void ForceSetItem(Key key, object value)
        {
            // 型の違うオブジェクトだったらそれに合わせて変換する
            MethodInfo m = typeof(Value).GetMethod("FromObject", BindingFlags.Static | BindingFlags.Public);
            var v = (Value)m.Invoke(null, new object[] { value });
            Dictionary[key] = v;
            SetItem(key, v);
        }

        #region IDictionary<Key,Value> メンバ

        public ICollection<Key> Keys
        {
            get
            {
                return this.Dictionary.Keys;
            }
        }

        public ICollection<Value> Values
        {
            get
            {
                return this.Dictionary.Values;
            }
        }

        public int Count
        {
            get
            {
                return this.Dictionary.Count;
            }
        }

        public bool IsReadOnly
        {
            get
            {
                return ((ICollection<KeyValuePair<Key, Value>>)this.Dictionary).IsReadOnly;
            }
        }

        public bool IsFixedSize
        {
            get
            {
                return ((IDictionary)this.Dictionary).IsFixedSize;
            }
        }

        public bool IsSynchronized
        {
            get
            {
                return ((ICollection)this.Dictionary).IsSynchronized;
            }
        }

        public object SyncRoot
        {
            get
            {
                return ((ICollection)this.Dictionary).SyncRoot;
            }
        }

        /// <summary>
        /// Goes through the non-generic IDictionary view of the same dictionary.
        /// </summary>
        public object this[object key]
        {
            get
            {
                // Through IDictionary, a missing key yields null instead of throwing.
                return ((IDictionary)this.Dictionary)[key];
            }
            set
            {
                // A null value throws at GetType. Any value whose runtime type is not exactly
                // Value, including a subclass, goes through the FromObject conversion.
                if (value.GetType() != typeof(Value))
                {
                    ForceSetItem((Key)key, value);
                }
                else
                {
                    ((IDictionary)this.Dictionary)[key] = value;
                    SetItem((Key)key, (Value)value);
                }
            }
        }

        /// <summary>
        /// Unlike the object indexer, getting a missing key here throws KeyNotFoundException.
        /// Setting adds the key or overwrites its value.
        /// </summary>
        public Value this[Key key]
        {
            get
            {
                return this.Dictionary[key];
            }
            set
            {
                this.Dictionary[key] = value;
                SetItem(key, value);
            }
        }

        /// <summary>
        /// Throws on a duplicate key, unlike the indexer setter, which overwrites.
        /// </summary>
        public void Add(Key key, Value value)
        {
            this.Dictionary.Add(key, value);
        }

        public bool ContainsKey(Key key)
        {
            return this.Dictionary.ContainsKey(key);
        }

        public bool Remove(Key key)
        {
            return this.Dictionary.Remove(key);
        }

        public bool TryGetValue(Key key, out Value value)
        {
            return this.Dictionary.TryGetValue(key, out value);
        }

        #endregion

        #region ICollection<KeyValuePair<Key,Value>> メンバ

        public void Add(System.Collections.Generic.KeyValuePair<Key, Value> item)
        {
            ((ICollection<KeyValuePair<Key, Value>>)this.Dictionary).Add(item);
        }

        public void Clear()
        {
            this.Dictionary.Clear();
        }

        public bool Contains(System.Collections.Generic.KeyValuePair<Key, Value> item)
        {
            return ((ICollection<KeyValuePair<Key, Value>>)this.Dictionary).Contains(item);
        }

        public void CopyTo(System.Collections.Generic.KeyValuePair<Key, Value>[] array, int arrayIndex)
        {
            ((ICollection<KeyValuePair<Key, Value>>)this.Dictionary).CopyTo(array, arrayIndex);
        }

        public bool Remove(System.Collections.Generic.KeyValuePair<Key, Value> item)
        {
            return ((ICollection<KeyValuePair<Key, Value>>)this.Dictionary).Remove(item);
        }

        #endregion

        #region IEnumerable<KeyValuePair<Key,Value>> メンバ

        public IEnumerator<System.Collections.Generic.KeyValuePair<Key, Value>> GetEnumerator()
        {
            return this.Dictionary.GetEnumerator();
        }

        #endregion

        #region IDictionary メンバ

        public void Add(object key, object value)
        {
            ((IDictionary)this.Dictionary).Add(key, value);
        }

        public bool Contains(object key)
        {
            return ((IDictionary)this.Dictionary).Contains(key);
        }

        public void Remove(object key)
        {
            ((IDictionary)this.Dictionary).Remove(key);
        }

        #endregion

        #region ICollection メンバ

        public void CopyTo(Array array, int index)
        {
            ((ICollection)this.Dictionary).CopyTo(array, index);
        }

        #endregion
    }

    /// <summary>
    /// Closed types over string keys. StringInt32ArrayDictionary holds Int32List values, whose
    /// static FromObject lets the object indexer convert an object[] into a list.
    /// </summary>
    [Serializable] public class StringStringDictionary : ScriptableDictionary<string, string>	{}
    [Serializable] public class StringSingleDictionary : ScriptableDictionary<string, float>	{}
    [Serializable] public class StringInt32Dictionary : ScriptableDictionary<string, int>	    {}
    [Serializable] public class StringInt32ArrayDictionary : ScriptableDictionary<string, Int32List>	{}
    /// <summary>
    /// Nested case: each value is itself a serialized dictionary of strings.
    /// </summary>
    [Serializable] public class String_StringStringDictionary_Dictionary: ScriptableDictionary<string, StringStringDictionary>{}
}
