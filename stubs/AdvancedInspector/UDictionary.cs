// Stand-in for AdvancedInspector.UDictionary<TKey, TValue> (Advanced Inspector, asset-store plugin): a dictionary Unity
// can serialize, kept as two serialized lists (keys, values) with a lookup rebuilt from them when needed.
// Prefab data: { "keys": [...], "values": [...] } (Unity's own form); foreach gives its key/value pairs.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace AdvancedInspector
{
    [Serializable]
    public class UDictionary<TKey, TValue>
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

        public TValue this[TKey key]
        {
            get { return values[Index[key]]; }
            set
            {
                int i;
                if (Index.TryGetValue(key, out i))
                {
                    values[i] = value;
                    return;
                }
                keys.Add(key);
                values.Add(value);
                index[key] = keys.Count - 1;
            }
        }

        public bool ContainsKey(TKey key)
        {
            return Index.ContainsKey(key);
        }

        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
        {
            for (int i = 0; i < keys.Count; i++)
            {
                yield return new KeyValuePair<TKey, TValue>(keys[i], values[i]);
            }
        }
    }
}
