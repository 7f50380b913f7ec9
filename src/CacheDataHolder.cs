/*
 * Wraps one cached value with its key, creation and expiry times, usage counters, an Updating flag
 * and an optional list of update-log strings. IsExpired decides expiry from the data and
 * ExpireTime alone.
 */
namespace MelraBex
{
    /// <summary>
    /// Base container class
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("Key={CacheKey}, Data={CacheData.ToString()}, Expired={IsExpired()}}")]
    public class CacheDataHolder<TKey, T>
    {
        public System.DateTime CreateTime { get; set; }
        public System.DateTime ExpireTime { get; set; }
        public System.DateTime LastAccess { get; set; }
        public int AccessCount { get; set; }
        public int ReadCount { get; set; } // ReadCount & BuildTime (=> ExpireTime)
        public int WriteCount { get; set; }
        public int BuiltTimeSpan { get; set; }

        public TKey CacheKey { get; set; }
        public T CacheData { get; set; }
        public bool Updating { get; set; }

        public System.Collections.Generic.List<string> IndexKeys { get; set; }
        public System.Collections.Generic.List<string> UpdateLogs { get; set; }

        /// <summary>
        /// A null CacheData counts as expired. An ExpireTime before year 1900, such as the default
        /// left when the constructor gets a life of 0 or less, means no time-based expiry.
        /// SetExpired writes EXPIRABLEDDATETIME (2000-01-01), which passes the 1900 check but is
        /// already past, so the holder reads as expired.
        /// </summary>
        public bool IsExpired()
        {
            if (CacheData == null) return true;

            if (ExpireTime.Year < 1900) return false;

            if (ExpireTime < System.DateTime.Now)
            {
                return true;
            }
            return false;
        }

        public bool Expired { get { return IsExpired(); } }

        /// <summary>
        /// life is in minutes: a life of 30 at creation time 10:00 gives expiry at 10:30. Both
        /// counters start at 1, so creation counts as the first read.
        /// </summary>
        public CacheDataHolder(TKey key, T cache, int life)
        {
            CreateTime = System.DateTime.Now;
            if (life > 0)
            {
                ExpireTime = CreateTime.AddMinutes(life);
            }
            ReadCount = 1;
            AccessCount = 1;
            CacheData = cache;
            CacheKey = key;
        }

        public void SetExpired()
        {
            ExpireTime = ExpirableCacheContainerBase.EXPIRABLEDDATETIME;
        }

        /// <summary>
        /// The text is built with string.Format, so placeholders that do not match val throw here.
        /// </summary>
        public void AddUpdateLog(string fmt, params object[] val)
        {
            string msg = string.Format(fmt, val);
            if (UpdateLogs == null)
            {
                UpdateLogs = new System.Collections.Generic.List<string>();
            }
            AddUpdateLog(msg);
        }
        public void AddUpdateLog(string Title)
        {
            if (UpdateLogs == null)
            {
                UpdateLogs = new System.Collections.Generic.List<string>();
            }
            UpdateLogs.Add(Title);
        }

        /// <summary>
        /// Entries are joined with a comma plus an HTML non-breaking space. No entries gives an
        /// empty string.
        /// </summary>
        public string GetUpdateLogs()
        {
            if (UpdateLogs != null && UpdateLogs.Count > 0)
            {
                return string.Join(",&nbsp;", UpdateLogs);
            }
            return "";
        }
    }
}
