/*
 * Declares a wrapper that holds one object, and an abstract base that gives cache items a key, an
 * ordinal id and empty hooks for initialising, updating, change logging and debug text.
 */
namespace MelraBex
{
    public class ExpirableCache<T>
    {
        private CacheAging Aging;
        private T Cache;

        public ExpirableCache(T obj)
        {
            Cache = obj;
        }
    }

    public abstract class ExpirableCacheBase<TKey, T>
    {
        public TKey ObjectKey { get; set; }
        public uint OrdinalID { get; set; }
        public bool IsExpired { get; }

        public void CacheInit(TKey Key) {}
        public void UpdateCacheData(T rhs) { }
        /// <summary>
        /// Always returns null.
        /// </summary>
        public string GetCacheChangeLog(T olditem) { return null; }
        public string GetObjectDebugInfo() { return null; }
        
    }
}
