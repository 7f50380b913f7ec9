/*
 * Wraps one cached item with its key, timestamps, access counters, index keys and an update log.
 * Expiry is decided first by the item's own IsExpired flag and then by ExpireTime. Updates merge a
 * new item into the held one after recording the change log the new item reports, and the debug
 * methods render the holder and its item as an HTML table.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;
using System.Text;

namespace MelraBex
{
    [System.Diagnostics.DebuggerDisplay("Key={CacheKey}, Data={CacheData.ToString()}, Expired={IsExpired()}}")]
    public class CacheHolder<TKey, T> where T : IExpirableCache<TKey, T>
    {
        public DateTime CreateTime { get; set; }

        public DateTime ExpireTime { get; set; }

        public DateTime LastAccess { get; set; }

        public int AccessCount { get; set; }

        public int ReadCount { get; set; }

        public int WriteCount { get; set; }

        public int BuiltTimeSpan { get; set; }

        public TKey CacheKey { get; set; }


        public T CacheData { get; set; }

        public bool Updating { get; set; }


        public List<string> IndexKeys { get; set; }

        public List<string> UpdateLogs { get; set; }

        /// <summary>
        /// An ExpireTime with year below 1900 is treated as never set (a default DateTime has year
        /// 1), so a holder built with life 0 or less expires only through the item's own flag.
        /// </summary>
        public bool IsExpired()
        {
            if (this.CacheData != null)
            {
                if (CacheData.IsExpired)
                    return true;
            }

            if (ExpireTime.Year < 1900)
                return false;

            if (ExpireTime < DateTime.Now)
                return true;

            return false;
        }

        public bool Expired { get { return IsExpired(); } }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="life">Minutes</param>
        public CacheHolder(TKey key, T cache, int life)
        {
            // life is in minutes: life 30 at 10:00 gives ExpireTime 10:30, and life 0 leaves
            // ExpireTime unset; read and access counts both start at 1.
            this.CreateTime = DateTime.Now;

            if (life > 0)
                ExpireTime = CreateTime.AddMinutes(life);

            this.ReadCount = 1;
            this.AccessCount = 1;
            this.CacheData = cache;
            this.CacheKey = key;
        }

        public void SetExpired()
        {
            ExpireTime = ExpirableCacheContainerBase.EXPIRABLEDDATETIME;
        }


        /// <summary>
        /// The first update only stores the item; later ones ask the new item for a change log
        /// against the held data, append it, then merge into the existing CacheData object rather
        /// than replacing it. Exceptions go to DumpError instead of propagating.
        /// </summary>
        public void UpdateCacheData(T Cacheitem)
        {
            try
            {
                if (CacheData == null)
                {
                    this.CacheData = Cacheitem;
                    return;
                }

                var Log = Cacheitem.GetCacheChangeLog(this.CacheData);
                if (Log != null)
                {

                    AddUpdateLog(Log);
                }

                CacheData.UpdateCacheData(Cacheitem);
            }
            catch (Exception ex)
            {
                if (CacheData == null)
                    DataProcessorsBase.DumpError(ex, "CacheData is null");
                else
                    DataProcessorsBase.DumpError(ex);
            }
        }

        public void AddUpdateLog(string fmt, params object[] val)
        {
            var Title = string.Format(fmt, val);

            if (UpdateLogs == null)
                UpdateLogs = new List<string>();

            AddUpdateLog(Title);
        }

        public void AddUpdateLog(string Title)
        {
            if (UpdateLogs == null)
                UpdateLogs = new List<string>();

            UpdateLogs.Add(Title);
        }

        public string GetObjectDebugInfo()
        {
            var sb = new StringBuilder();
            // Builds a two-cell HTML table, holder fields on the left and item fields on the
            // right, then appends the update log joined by comma and non-breaking space.
            sb.Append("<table border=0><tr><td valign='top'>");
            sb.Append(Utils.GetObjectDebugInfo(this, 0));
            sb.Append("</td><td valign='top'>");
            sb.Append(CacheData.GetObjectDebugInfo());
            sb.Append("</td></tr></table>");

            if (UpdateLogs != null && UpdateLogs.Count > 0)
                sb.Append(string.Join(",&nbsp;", UpdateLogs));
            return sb.ToString();
        }

        public string GetUpdateLogs()
        {
            if (UpdateLogs != null && UpdateLogs.Count > 0)
                return string.Join(",&nbsp;", UpdateLogs);
            return "";
        }
    }
}
