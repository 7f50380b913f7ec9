/*
 * Loads a two-level lookup table (group name, then key, then value) from the application's
 * dictionary.xml into a static map and answers lookups from it. GetAllPYLetters uses it to map CJK
 * characters to their first listed PINYIN reading. The map is filled either by a background call
 * started from BuildAppDictionary or on demand by the first GetValue that finds it empty. Both
 * paths take the same lock, so readers wait while a load is in progress. After the first load the
 * file is not read again, and that includes a load cut short by an exception.
 */
using System;
using System.Xml;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace MelraBex
{
    public class AppDictionary
    {
        /// <summary>
        /// Maps a group name (the XML element name under DICTIONARY) to its key/value entries;
        /// StringDictionary compares keys without regard to case.
        /// </summary>
        private static Dictionary<string, System.Collections.Specialized.StringDictionary> m_DictionaryList = new Dictionary<string, System.Collections.Specialized.StringDictionary>();
        private static readonly object m_SyncRoot = new object();
        private delegate void UntilityAsyncDelegate();
        public static void BuildAppDictionary()
        {
            UntilityAsyncDelegate objClass = new UntilityAsyncDelegate(AsyncBuildAppDictionary);
            // Returns at once; the load runs on a thread-pool thread, and any failure is swallowed
            // inside AsyncBuildAppDictionary.
            objClass.BeginInvoke(null, null);
        }
        public static void AsyncBuildAppDictionary()
        {
            // The lock covers the whole try block, so a concurrent GetValue blocks until loading
            // finishes instead of seeing a half-filled map.
            lock (m_SyncRoot)
            try
            {
                // If there is no application object yet, or the map is already loaded, there is
                // nothing to do, which keeps repeated calls cheap.
                if (ActiveUserList.m_Application == null || m_DictionaryList.Count > 0)
                    return;

                XmlDocument objXmlDOM = ActiveUserList.m_Application.GetXmlDocument("dictionary.xml");
                XmlNodeList objDictionary = objXmlDOM.DocumentElement.SelectNodes("/DICTIONARY/*");
                if (objDictionary != null)
                {
                    foreach (XmlNode objSingleXmlNode in objDictionary)
                    {
                        System.Collections.Specialized.StringDictionary objStrGroup;
                        // Elements that repeat a group name are merged into one group.
                        if (!m_DictionaryList.TryGetValue(objSingleXmlNode.Name, out objStrGroup))
                        {
                            objStrGroup = new System.Collections.Specialized.StringDictionary();
                            m_DictionaryList.Add(objSingleXmlNode.Name, objStrGroup);
                        }

                        foreach (XmlNode objDictionaryKeyVaue in objSingleXmlNode.ChildNodes)
                        {
                            XmlAttributeCollection objKeyValues = objDictionaryKeyVaue.Attributes;
                            // Child nodes without attributes (text, comments) or without KEYNAME
                            // are skipped.
                            if (objKeyValues == null || objKeyValues.GetNamedItem("KEYNAME") == null)
                                continue;
                            string strkeyname = objKeyValues.GetNamedItem("KEYNAME").Value;
                            // A node that has KEYNAME but no KEYVALUE throws here; the catch below
                            // ends the load and keeps the entries read so far.
                            string strkeyvalue = objKeyValues.GetNamedItem("KEYVALUE").Value;
                            // The first occurrence of a key wins; later duplicates in the same
                            // group are ignored.
                            if (!objStrGroup.ContainsKey(strkeyname))
                                objStrGroup.Add(strkeyname, strkeyvalue);
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }
        public static string GetValue(string strGroup, string strKey)
        {
            lock (m_SyncRoot)
            try
            {
                // Monitor locks are re-entrant, so this synchronous load can run while this thread
                // already holds m_SyncRoot.
                if (m_DictionaryList.Count == 0)
                    AsyncBuildAppDictionary();
                System.Collections.Specialized.StringDictionary objStrGroup = null;
                // If the group exists but the key does not, the StringDictionary indexer gives
                // null; an unknown group or any exception gives "".
                if (m_DictionaryList.TryGetValue(strGroup, out objStrGroup))
                    return objStrGroup[strKey];
            }
            catch (Exception)
            {
            }

            return "";
        }

        public static string GetAllPYLetters(string hzString)
        {
            //取hzString的所有汉字字母
            System.Text.StringBuilder strResult = new System.Text.StringBuilder();
            try
            {
                for (int intPos = 0; intPos < hzString.Length; intPos++)
                {
                    char curChar = hzString[intPos];

                    // Only characters in U+4E00 to U+9FA5 are looked up; letters, digits and
                    // punctuation are dropped from the result.
                    if (curChar >= 0x4E00 && curChar <= 0x9FA5)
                    {
                        string strpy = GetValue("PINYIN", curChar.ToString());
                        if (!string.IsNullOrEmpty(strpy))
                        {
                            // Only the first space-separated reading is kept, followed by a space:
                            // an entry "a b" appends "a ", so two matched characters give "a c "
                            // with a trailing space. Null input throws, is caught, and returns "".
                            string[] strtmp = strpy.Split(' ');
                            strResult.Append(strtmp[0]);
                            strResult.Append(" ");
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            return strResult.ToString();
        }
    }
}
