/*
 * Wraps a private string-keyed Dictionary in which the first value added for a key wins and later
 * Adds for that key are ignored. Lookups come in three strengths: the indexer returns default(T)
 * silently, TryGetValue reports success, and GetValue also logs through
 * DataProcessorsBase.PrintError when the key is absent.
 */
using System.Collections.Generic;
using System.Linq;

namespace MelraBex
{
    public class NameValueDictionary<T>
    {
        Dictionary<string, T> Container { get; set; }

        public NameValueDictionary()
        {
            Container = new Dictionary<string, T>();
        }

        public void Add(string key, T value)
        {
            if (Container.ContainsKey(key))
                return;

            Container.Add(key, value);
        }

        public bool ItemExist(string Key)
        {
            return Container.ContainsKey(Key);
        }
        
        public string FindKey(T Value)
        {
            foreach (var element in Container)
            {
                // This reverse lookup compares ToString() text, so values with equal text match
                // even if they are different objects. It returns the first match in enumeration
                // order, or null if none matches, and a null Value or stored value throws.
                if (element.Value.ToString() == Value.ToString())
                    return element.Key;
            }
            return null;
        }

        public List<string> Keys
        {
            get
            {
                // Returns a new list each time, so changing it does not touch the dictionary.
                return Container.Keys.ToList();
            }
        }

        public int Count
        {
            get
            {
                return Container.Count;
            }
        }

        public T this[string key]
        {
            get
            {
                T getValue = default(T);
                Container.TryGetValue(key, out getValue);
                return getValue;
            }
        }

        public bool TryGetValue(string key, out T value)
        {
            return Container.TryGetValue(key, out value);
        }

        public T GetValue(string key)
        {
            T getValue = default(T);
            if (Container.TryGetValue(key, out getValue) == false)
            {
                DataProcessorsBase.PrintError("NameValueDictionary Error  GetValue={0}", key);
            }

            return getValue;
        }
    }
}
