/*
 * ContentCacheKey bundles the fields that identify a piece of cached page content and flattens
 * them into one dash-joined string. PageContentData carries the content itself and gets its cache
 * key from that object. Its IExpirableCache members are fixed: it never reports itself expired, an
 * update does nothing, and the change log is empty.
 */
namespace MelraBex
{
    [System.Diagnostics.DebuggerDisplay("Key={Key},Name={Name},CategoryId={CategoryId},Controller={Controller}")]
    public class ContentCacheKey
    {
        public string Name { get; set; }
        public string Key { get; set; }
        public int CategoryId{ get; set; }
        public int Controller { get; set; }
        public string Subject { get; set; }
        public OptionsSwitch Options { get; set; }

        public string GetCacheKey()
        {
            // Options goes through its implicit int conversion, so the key holds a decimal number.
            // For example, Name news, CategoryId 3, Key a, Controller 0, an empty Subject and
            // Options 0 give news-3-a-0--0.
            return string.Format("{0}-{1}-{2}-{3}-{4}-{5}", Name, CategoryId, Key, Controller, Subject, (int)Options);
        }
        /// <summary>
        /// The third argument goes into CategoryId, not Subject, and Subject is set to empty.
        /// </summary>
        public ContentCacheKey(string name, string key, int subject)
        {
            Name = name; Key = key; CategoryId = subject; Controller = 0; Subject = "";
            Options = new OptionsSwitch();
        }

        public ContentCacheKey(string name, string key, int categoryid, int ctrlid)
        {
            Name = name; Key = key; CategoryId = categoryid; Controller = ctrlid; Subject = "";
            Options = new OptionsSwitch();
        }

        public ContentCacheKey(string name, string key, int categoryid, int ctrlid, string subject)
        {
            Name = name; Key = key; CategoryId = categoryid; Controller = ctrlid; Subject = subject;
            Options = new OptionsSwitch();
        }

        public ContentCacheKey(string name, string key, int categoryid, int ctrlid, string subject, OptionsSwitch options)
        {
            Name = name; Key = key; CategoryId = categoryid; Controller = ctrlid; Subject = subject;
            Options = options;
        }
    }

    [System.Diagnostics.DebuggerDisplay("Key={CacheKey.Key},Name={CacheKey.Name},CategoryId={CacheKey.CategoryId},Controller={CacheKey.Controller}")]
    public class PageContentData : OrdinalCache, IExpirableCache<string,PageContentData>
    {
        public string ObjectKey { get; set; }
        public ContentCacheKey CacheKey { get; set; }
        public string ContentData { get; set; }
        public int ItemsCount { get; set; }
        
        /// <summary>
        /// Stores the key only in ObjectKey. GetCacheKey does not read ObjectKey; it needs CacheKey
        /// to be set.
        /// </summary>
        public void CacheInit(string Key)
        {
             ObjectKey = Key;
        }
             
        public string GetCacheKey()
        {
            return CacheKey.GetCacheKey();
        }

        public void UpdateCacheData(PageContentData rhs)
        {
        }

        public string GetCacheChangeLog(PageContentData olditem)
        {
            return "";
        }

        public bool IsExpired
        {
            get { return false; }
        }

    }
}
