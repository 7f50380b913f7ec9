/*
 * Keeps string-keyed DataPair entries for list controls and writes them out as one delimited
 * string.
 */
namespace MelraBex
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;

    /// <summary>
    /// Support for DropDownList based on Key string
    /// </summary>
    public class DocumentsObjectDictionary : Dictionary<string, DataPair>
    {
        public string m_CachedKey;
        public DocumentsObjectDictionary(string key)
            : base()
        {
            m_CachedKey = key;
        }
        public void AddDictionaryElement(string k, string v)
        {
            try
            {
                // The first value for a key is kept, and later duplicates are ignored.
                if (!ContainsKey(k))
                    Add(k, new DataPair(k, v));
            }
            catch (Exception) { }
        }
        public string GetListBoxString()
        {
            var sb = new StringBuilder();
            foreach (var v in this.Values)
            {
                // Each entry is written as its Value, a '|' and its Key, with entries joined by
                // commas in the dictionary's enumeration order. An empty dictionary gives an empty
                // string.
                if (sb.Length > 0) sb.Append(",");
                sb.Append(v.Value);
                sb.Append("|");
                sb.Append(v.Key);
            }
            return sb.ToString();
        }
    }
}
