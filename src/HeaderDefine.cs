/*
 * Loads a header layout from a JSON data file (banner and navigation entries plus two search
 * options) and returns it as a HeaderDefine. Outside TEST servers, each parsed result is kept in a
 * process-wide dictionary keyed by the file argument. GetHeaderDefine is the entry point; the
 * nested types only give Newtonsoft.Json the shape to fill.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using System.Diagnostics;

namespace MelraBex
{
    [Serializable]
    [DebuggerDisplay("Count={Navigation.Length}")]
    public class HeaderDefine
    {
        /// <summary>
        /// Shared by all threads, and every access in GetHeaderDefine takes a lock on this
        /// dictionary. Nothing in this class removes entries, so a cached header stays for the life
        /// of the process.
        /// </summary>
        public static Dictionary<string, HeaderDefine> CacheContainer = new Dictionary<string, HeaderDefine>();
        [Serializable]
        [DebuggerDisplay("Title={title}")]
        public class FunctionInfo
        {
            public string function { get; set; }
            public string title { get; set; }
            public string classname { get; set; }
        }
        public FunctionInfo[] BannerInfo { get; set; }
        public FunctionInfo[] Navigation { get; set; }
        public class SearchOption
        {
            public int SearchId { get; set; }
            public string Title { get; set; }
            public string Url { get; set; }
            public Template Templates { get; set; }
        }
        public class Template
        {
            public string List { get; set; }
            public string View { get; set; }
        }
        public SearchOption FirstSearch { get; set; }
        public SearchOption SecondSearch { get; set; }

        static public HeaderDefine GetHeaderDefine(string JsonFile)
        {
            try
            {
                // TEST servers reparse the file on every call and never touch the cache, so edits
                // to the file show up at once.
                if (DataProcessorsBase.BaseInstance.m_ServerType == SERVERTYPE.TEST)
                {
                    string sTxt = Utils.LoadDataFile(JsonFile);
                    if (string.IsNullOrEmpty(sTxt)) return null;
                    return JsonConvert.DeserializeObject<HeaderDefine>(sTxt);
                }
                else
                {
                    HeaderDefine Value = null;
                    lock (CacheContainer)
                    {
                        if (CacheContainer.TryGetValue(JsonFile, out Value))
                            return Value;
                    }

                    // The lock is released while the file is read and parsed, so two threads that
                    // miss at the same moment both load it and the later store wins. An empty or
                    // missing file returns null without caching, so the next call tries again.
                    string sTxt = Utils.LoadDataFile(JsonFile);
                    if (string.IsNullOrEmpty(sTxt)) return null;
                    Value = JsonConvert.DeserializeObject<HeaderDefine>(sTxt);
                    lock (CacheContainer)
                    {
                        CacheContainer[JsonFile] = Value;
                    }
                    return Value;
                }
            }
            catch (Exception ex)
            {
                DataProcessorsBase.DumpError(ex);
            }
            return null;
        }
    }
}
