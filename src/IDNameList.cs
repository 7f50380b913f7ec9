/*
 * Small serializable pair and list types used as lookup tables. NameIDPairList is a cache list of
 * name and id pairs tagged with a DOCTYPE; it is searched linearly and walked through callbacks.
 * DataPairList holds key and value strings built from "key=value" text. It is searched linearly or
 * by binary search after SortList, and it fills templates or "{key}" placeholders. IDNames<T>
 * bundles an id and an optional name with a value of any type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;

namespace MelraBex
{
    [Serializable()]
    [System.Diagnostics.DebuggerDisplay("Name={m_Name}, ID={m_ID}")]
    public class NameIDPair
    {
        public string m_Name;
        public int m_ID;
        public NameIDPair(string name, int v)
        {
            m_Name = name;
            m_ID = v;
        }
        public NameIDPair() { }
    }

    [Serializable()]
    public class NameIDPairList : List<NameIDPair>, IRuntimeCache
    {
        /// <summary>
        /// SetDocType sets this to the numeric value of the DOCTYPE, together with CacheType; the
        /// parameterless constructor leaves both at their defaults.
        /// </summary>
        public uint OrdinalID { get; set; }
        public DOCTYPE CacheType { get; set; }
        public NameIDPairList() { }
        public NameIDPairList(DOCTYPE type)
        {
            SetDocType(type);
        }
        public void Append(NameIDPairList list)
        {
            AddRange(list);
        }
        /// <summary>
        /// Adds only the pairs for which condition returns true, in list order.
        /// </summary>
        public void Append(NameIDPairList list, Predicate<NameIDPair> condition)
        {
            foreach (NameIDPair p in list)
            {
                if (condition.Invoke(p))
                    Add(p);
            }
        }
        public void SetDocType(DOCTYPE type)
        {
            CacheType = type;
            OrdinalID = (uint)CacheType;
        }
        public void AddName(string name, int v)
        {
            Add(new NameIDPair(name, v));
        }
        /// <summary>
        /// Linear search that returns the first pair with that id, or null.
        /// </summary>
        public NameIDPair GetNameIDPair(int v)
        {
            return Find(x => x.m_ID == v);
        }
        /// <summary>
        /// A missing id gives an empty string instead of null.
        /// </summary>
        public string GetIDName(int v)
        {
            NameIDPair p = Find(x => x.m_ID == v);
            if (p == null)
                return "";
            return p.m_Name;
        }

        public int NavigatorObjects(Predicate<NameIDPair> callback)
        {
            return NavigatorObjects(0, 0, callback);
        }
        /// <summary>
        /// A total of 0 means "to the end", and an end past Count is clamped. Example: start 2,
        /// total 3 and Count 4 give end 4, so indexes 2 and 3 are visited and 2 is returned. The
        /// count includes the item whose callback returned false. An exception from the callback is
        /// ignored and the walk goes on.
        /// </summary>
        public int NavigatorObjects(int start, int total, Predicate<NameIDPair> callback)
        {
            int cnt = 0;
            int end = start + total;
            if (total == 0 || end > this.Count)
                end = Count;
            for (int i = start; i < end; i++)
            {
                NameIDPair bzobj = this[i];
                cnt++;

                try
                {
                    if (!callback(bzobj))
                        break;
                }
                catch (Exception)
                {

                }
            }
            return cnt;
        }

        public int NavigatorObjects(CallbakDelegate<NameIDPair> callback)
        {
            return NavigatorObjects(0, 0, callback);
        }
        /// <summary>
        /// Same walk as the Predicate version, except that the callback also receives the item's
        /// index.
        /// </summary>
        public int NavigatorObjects(int start, int total, CallbakDelegate<NameIDPair> callback)
        {
            int cnt = 0;
            int end = start + total;
            if (total == 0 || end > this.Count)
                end = Count;
            for (int i = start; i < end; i++)
            {
                NameIDPair bzobj = this[i];
                cnt++;

                try
                {
                    if (!callback(bzobj, i))
                        break;
                }
                catch (Exception)
                {

                }
            }
            return cnt;
        }
    }

    [Serializable()]
    [System.Diagnostics.DebuggerDisplay("Name={m_Name}, Value={m_Value}")]
    public class NameValuePair
    {
        public string m_Name;
        public int m_Value;
        public NameValuePair(string name, int v)
        {
            m_Name = name;
            m_Value = v;
        }
        public NameValuePair() { }
    }

    [Serializable()]
    [System.Diagnostics.DebuggerDisplay("RecordID={m_RecordID}, Value={m_Value}")]
    public class IDPair
    {
        public int m_RecordID;
        public int m_Value;
        public IDPair(int id, int v)
        {
            m_RecordID = id;
            m_Value = v;
        }
        public IDPair() { }
    }

    [Serializable()]
    public class DataPairList : List<DataPair>
    {
        public DataPairList()
        {
        }
        public DataPairList(string text)
        {
            BuildList(text);
        }
        /// <summary>
        /// Uses ordinal comparison, the same ordering as DataPairComparer, which GetFindValue
        /// depends on.
        /// </summary>
        public void SortList()
        {
            Sort(delegate(DataPair objA, DataPair objB)
            {
                return string.CompareOrdinal(objA.Key, objB.Key);
            });
        }
        /// <summary>
        /// Binary search gives correct results only after SortList; with repeated keys, any one of
        /// the matches may be returned, and a miss returns null.
        /// </summary>
        public string GetFindValue(string code)
        {
            DataPair obj = new DataPair();
            obj.Key = code;

            int pos = BinarySearch(obj, new DataPairComparer());
            if (pos < 0)
                return null;
            return this[pos].Value;
        }
        /// <summary>
        /// Linear and exact; returns the first matching value, or null.
        /// </summary>
        public string GetKeyValue(string key)
        {
            return (from x in this where x.Key == key select x.Value).FirstOrDefault();
        }
        public class DataPairComparer : IComparer<DataPair>
        {
            public int Compare(DataPair objA, DataPair objB)
            {
                return string.CompareOrdinal(objA.Key, objB.Key);
            }
        }

        public void Add(string k, string v)
        {
            Add(new DataPair(k, v));
        }

        /// <summary>
        /// The whole text is lowercased, values included. Entries are split at commas and then at
        /// the first '=', so "a=b=c" gives key "a" and value "b=c". Entries with no '=' or with an
        /// empty side are skipped.
        /// </summary>
        public void BuildList(string text)
        {
            try
            {
                //split the [variablename=>value] pairs
                foreach (string line in text.ToLower().Split(new char[] { ',' }, System.StringSplitOptions.RemoveEmptyEntries))
                {
                    string[] parts = line.Split(new char[] { '=' }, 2, System.StringSplitOptions.RemoveEmptyEntries);
                    if (parts.Length > 1)
                        Add(parts[0].Trim(), parts[1].Trim());
                }
            }
            catch (Exception ex)
            {
                DataProcessorsBase.DumpError(ex);
            }
        }
        /// <summary>
        /// For each template element, writes the value stored under the element's name; a missing
        /// key writes nothing. Values longer than 10 characters go through Callbak first, and the
        /// result is cut to MaxLength when MaxLength is positive.
        /// </summary>
        public void Rendering(iPageBuiler AjaxBilder, int LibraryID, TemplateSets objTemplate, FormatCallbakDelegate Callbak)
        {
            if (objTemplate == null)
                return;
            objTemplate.Rendering(AjaxBilder, (builder, ele) =>
            {
                string text = this.GetKeyValue(ele.Name);
                if (text == null)
                    return;

                if (text != null && text.Length > 10 && Callbak != null)
                    text = Callbak(LibraryID, text);
                if (ele.MaxLength > 0 && ele.MaxLength < text.Length)
                    text = text.Substring(0, ele.MaxLength);
                builder.Append(text);
            }
            );
        }

        /// <summary>
        /// replace {name} with the matching key value
        /// </summary>
        public string ReplaceOLd(int LibraryID, string orgtxt, FormatCallbakDelegate FormatCallbak)
        {
            StringBuilder builder = new StringBuilder();
            try
            {
                // Scans the text once, copying plain characters and replacing each {name} or
                // {name:Ln} with the stored value. Example: "{title:L5}" with a 12-character title
                // gives its first 5 characters, after FormatCallbak has run because the title is
                // longer than 10. A missing key or an empty "{}" writes nothing, and a '{' with no
                // closing '}' takes the rest of the text as the name.
                int maxlen = orgtxt.Length;
                int pos = 0;
                while (pos < maxlen)
                {
                    char ch = orgtxt[pos++];
                    if (ch == '{')
                    {
                        StringBuilder name = new StringBuilder();
                        while (pos < maxlen)
                        {
                            ch = orgtxt[pos++];
                            if (ch == '}')
                                break;
                            name.Append(ch);
                        }

                        if (name.Length > 0)
                        {
                            string text;
                            string[] names = name.ToString().Split(new char[] { ':' });

                            text = this.GetKeyValue(names[0]);
                            if (text != null && text.Length > 10 && FormatCallbak != null)
                                text = FormatCallbak(LibraryID, text);
                            if (names.Length > 1)
                            {
                                for (int i = 1; i < names.Length; i++)
                                {
                                    string opname = names[i];
                                    // Only options that start with 'L' are acted on. A length that
                                    // is not positive, or not shorter than the text, leaves the
                                    // text as is.
                                    if (opname.Length > 0 && opname[0] == 'L')
                                    {
                                        int len = Utils.GetObjectIntegerValue(opname.Substring(1));
                                        if (!string.IsNullOrEmpty(text) && len > 0 && len < text.Length)
                                            text = text.Substring(0, len);
                                    }
                                }
                            }
                            builder.Append(text);
                        }
                    }
                    else
                        builder.Append(ch);
                }
            }
            catch (Exception ex)
            {
                // After an exception the error is dumped, and the text built so far is still
                // returned.
                DataProcessorsBase.DumpError(ex);
            }


            return builder.ToString();
        }
    }

    /// <summary>
    /// Holds an id, a value of type T and an optional name; the two-argument constructor leaves
    /// DataName null.
    /// </summary>
    [Serializable()]
    [System.Diagnostics.DebuggerDisplay("Name={DataName}, DataID={DataID}")]
    public class IDNames<T>
    {
        public int DataID;
        public T Values;
        public string DataName;
        public IDNames(string n, int id, T v)
        {
            DataName = n;
            DataID = id;
            Values = v;
        }
        public IDNames(int id, T v)
        {
            DataID = id;
            Values = v;
        }
        public IDNames()
        {
        }
    }
}
