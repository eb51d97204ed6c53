// Stand-in for AdvancedInspector.UDictionary<TKey, TValue> (Advanced Inspector, asset-store plugin): a dictionary Unity
// can serialize, kept as two serialized lists (keys, values) with a lookup rebuilt from them when needed.
// Prefab data: { "keys": [...], "values": [...] } (Unity's own form); it is also an IDictionary, so a loader may fill
// it from a JSON object with d[key] = value.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace AdvancedInspector
{
    [Serializable]
    public class UDictionary<TKey, TValue> : IDictionary<TKey, TValue>, IDictionary
    {
        [SerializeField] List<TKey> keys = new List<TKey>();
        [SerializeField] List<TValue> values = new List<TValue>();
        [NonSerialized] Dictionary<TKey, int> index;

        Dictionary<TKey, int> Index
        {
            get
            {
                if (index == null || index.Count != keys.Count)
                {
                    index = new Dictionary<TKey, int>();
                    for (int i = 0; i < keys.Count; i++)
                    {
                        index[keys[i]] = i;
                    }
                }
                return index;
            }
        }

        public int Count
        {
            get { return keys.Count; }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        public ICollection<TKey> Keys
        {
            get { return keys.AsReadOnly(); }
        }

        public ICollection<TValue> Values
        {
            get { return values.AsReadOnly(); }
        }

        public TValue this[TKey key]
        {
            get
            {
                int i;
                if (!Index.TryGetValue(key, out i))
                {
                    throw new KeyNotFoundException("The key '" + key + "' is not in the dictionary.");
                }
                return values[i];
            }
            set
            {
                int i;
                if (Index.TryGetValue(key, out i))
                {
                    values[i] = value;
                }
                else
                {
                    Add(key, value);
                }
            }
        }

        public void Add(TKey key, TValue value)
        {
            if (Index.ContainsKey(key))
            {
                throw new ArgumentException("An item with the same key has already been added: " + key);
            }
            keys.Add(key);
            values.Add(value);
            index[key] = keys.Count - 1;
        }

        public bool ContainsKey(TKey key)
        {
            return Index.ContainsKey(key);
        }

        public bool Remove(TKey key)
        {
            int i;
            if (!Index.TryGetValue(key, out i))
            {
                return false;
            }
            keys.RemoveAt(i);
            values.RemoveAt(i);
            index = null;
            return true;
        }

        public bool TryGetValue(TKey key, out TValue value)
        {
            int i;
            bool found = Index.TryGetValue(key, out i);
            value = found ? values[i] : default(TValue);
            return found;
        }

        public void Clear()
        {
            keys.Clear();
            values.Clear();
            index = null;
        }

        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
        {
            for (int i = 0; i < keys.Count; i++)
            {
                yield return new KeyValuePair<TKey, TValue>(keys[i], values[i]);
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        void ICollection<KeyValuePair<TKey, TValue>>.Add(KeyValuePair<TKey, TValue> item)
        {
            Add(item.Key, item.Value);
        }

        bool ICollection<KeyValuePair<TKey, TValue>>.Contains(KeyValuePair<TKey, TValue> item)
        {
            TValue v;
            return TryGetValue(item.Key, out v) && EqualityComparer<TValue>.Default.Equals(v, item.Value);
        }

        bool ICollection<KeyValuePair<TKey, TValue>>.Remove(KeyValuePair<TKey, TValue> item)
        {
            return ((ICollection<KeyValuePair<TKey, TValue>>)this).Contains(item) && Remove(item.Key);
        }

        public void CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex)
        {
            foreach (KeyValuePair<TKey, TValue> e in this)
            {
                array[arrayIndex++] = e;
            }
        }

        // Non-generic IDictionary, for loaders that fill any dictionary.
        object IDictionary.this[object key]
        {
            get
            {
                TValue v;
                return key is TKey && TryGetValue((TKey)key, out v) ? (object)v : null;
            }
            set { this[(TKey)key] = (TValue)value; }
        }

        ICollection IDictionary.Keys
        {
            get { return keys.ToArray(); }
        }

        ICollection IDictionary.Values
        {
            get { return values.ToArray(); }
        }

        bool IDictionary.IsFixedSize
        {
            get { return false; }
        }

        bool ICollection.IsSynchronized
        {
            get { return false; }
        }

        object ICollection.SyncRoot
        {
            get { return this; }
        }

        void IDictionary.Add(object key, object value)
        {
            Add((TKey)key, (TValue)value);
        }

        bool IDictionary.Contains(object key)
        {
            return key is TKey && ContainsKey((TKey)key);
        }

        void IDictionary.Remove(object key)
        {
            if (key is TKey)
            {
                Remove((TKey)key);
            }
        }

        IDictionaryEnumerator IDictionary.GetEnumerator()
        {
            var copy = new Hashtable();
            for (int i = 0; i < keys.Count; i++)
            {
                copy[keys[i]] = values[i];
            }
            return copy.GetEnumerator();
        }

        void ICollection.CopyTo(Array array, int arrayIndex)
        {
            foreach (KeyValuePair<TKey, TValue> e in this)
            {
                array.SetValue(new DictionaryEntry(e.Key, e.Value), arrayIndex++);
            }
        }
    }
}
