/*
 * An inverted index from keyword to the IDs added under it, kept in key order by a
 * SortedDictionary. Add creates a keyword's ID list on first use and appends to it, keeping
 * duplicates. Enumeration yields each keyword with the number of IDs it holds.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace MelraBex
{
    [Serializable]
    [System.Diagnostics.DebuggerDisplay("Count={Count}")]
    public class KeywordIndex
    {
        SortedDictionary<string, List<int>> Cache;
        public int Count { get { return Cache.Count; } }

        public KeywordIndex()
        {
            Cache = new SortedDictionary<string, List<int>>();
        }

        public List<int> GetIDList(string  key)
        {
            // An unknown key throws KeyNotFoundException; it does not return null or an empty
            // list.
            return Cache[key];
        }

        public void Add(string key, int id)
        {
            List<int> list = null;
            if (Cache.TryGetValue(key, out list) == false)
            {
                list = new List<int>();
                Cache.Add(key, list);
            }

            list.Add(id);
        }

        public IEnumerator<NameValuePair> GetEnumerator()
        {
            foreach (KeyValuePair<string, List<int>> item in Cache)
            {
                yield return new NameValuePair(item.Key, item.Value.Count);
            }
        }

    }
}
