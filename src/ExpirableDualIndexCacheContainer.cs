/*
 * Adds a string-keyed secondary index to the int-keyed expirable cache it derives from. Each entry
 * in SecondaryIndex points at a holder in the base Container; the keys come from the item's
 * GetIndexKeys and are refreshed by UpdateCaheIndex, while the holder remembers them in IndexKeys
 * so they can be dropped when the item changes or is removed. String lookups go through
 * GetCacheObject, which builds and registers a new item on a miss when a callback is given. Hourly
 * purging scans the index and drops entries whose item is gone from the main container or has been
 * replaced there.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace MelraBex
{
    public class ExpirableDualIndexCacheContainer<T> : ExpirableCacheContainer<int, T> where T : IExpirableCache<int, T>, ICacheIndexKey, new()
    {
        protected Dictionary<string, CacheHolder<int, T>> SecondaryIndex { get; set; }


        /// <summary>
        /// Uses cached data even when expired and passes no callback, so a miss returns default.
        /// </summary>
        public T this[string strKey]
        {
            get { return GetCacheObject(strKey, true); }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="CacheLife">Minutes</param>
        /// <param name="UpdateFrequency">Minutes</param>
        public ExpirableDualIndexCacheContainer(string name, int CacheLife, Int32 UpdateFrequency, Predicate<T> builder)
            : base(name, CacheLife, UpdateFrequency, builder)
        {
            SecondaryIndex = new Dictionary<string, CacheHolder<int, T>>();
        }

        /// <summary>
        /// 通过二级索引获取数据，若有缓存数据则根据是否过期判断是否再次请求 Cache, 不存在时使用命中二级索引建立新的缓存
        /// </summary>
        /// <param name="strKey">二级索引</param>
        /// <returns></returns>
        public T GetCacheObject(string strKey, bool UseExpired)
        {
            return GetCacheObject(strKey, UseExpired, null);
        }

        /// <summary>
        /// 通过二级索引获取数据，若有缓存数据则根据是否过期判断是否再次请求 Cache, 不存在时使用命中二级索引建立新的缓存
        /// </summary>
        /// <param name="strKey">二级索引</param>
        /// <param name="callback">缓存未命中时用于构建新缓存的方法</param>
        /// <returns></returns>
        public T GetCacheObject(string strKey, bool UseExpired, Predicate<T> callback)
        {
            // Only the dictionary read is locked; building, registering and counter updates run
            // outside the lock.
            CacheHolder<int, T> objCacheItem = null;
            bool found;
            lock (SecondaryIndex)
            {
                found = SecondaryIndex.TryGetValue(strKey, out objCacheItem);
            }
            if (!found)
            {
                if (callback == null)
                    return default(T);

                // On a miss the callback fills a new T; false means nothing is cached and default
                // is returned. Build time is measured with PerformanceTimer and saved on the
                // holder that AddCache returns.
                var objData = new T();
                var t = new PerformanceTimer();
                var success = callback(objData);

                if (!success) 
                    return default(T);

                objCacheItem = AddCache(objData);
                objCacheItem.BuiltTimeSpan = t.TotalMilliseconds;
                objCacheItem.ReadCount++;
                objCacheItem.AccessCount++;
                objCacheItem.LastAccess = DateTime.Now;
                UpdateCacheHolder(objCacheItem);
                return objData;
            }

            // An expired hit is rebuilt through BuildCache only when the caller refuses expired
            // data; the holder's CacheData is returned afterwards either way.
            if (!UseExpired && objCacheItem.IsExpired())
            {
                BuildCache(objCacheItem, callback);
            }

            objCacheItem.ReadCount++;
            objCacheItem.AccessCount++;
            objCacheItem.LastAccess = DateTime.Now;
            return objCacheItem.CacheData;
        }

        /// <summary>
        /// Removes each non-empty key that is present; a null or empty list is ignored.
        /// </summary>
        protected void ReomveCaheIndexList(IEnumerable<string> objList)
        {
            try
            {
                if (objList != null && objList.Count() > 0)
                {
                    lock (SecondaryIndex)
                    {
                        foreach (var key in objList)
                        {
                            if (!string.IsNullOrEmpty(key) && SecondaryIndex.ContainsKey(key))
                            {
                                SecondaryIndex.Remove(key);
                            }
                        }
                    }
                }

            }
            catch (Exception ex2)
            {
            }
        }

        /// <summary>
        /// Looks up the holder by its int key in the base Container and re-indexes it; unknown keys
        /// are ignored.
        /// </summary>
        public void UpdateCaheIndex(int key)
        {
            CacheHolder<int, T> item = null;
            if (!Container.TryGetValue(key, out item))
                return;

            UpdateCaheIndex(item);
        }

        protected override void ReomveCaheIndex(CacheHolder<int, T> objExpirable)
        {
            try
            {
                ReomveCaheIndexList(objExpirable.IndexKeys);
            }
            catch (Exception ex)
            {
            }
        }


        /// <summary>
        /// Points every non-empty current key at this holder, taking it over from any other holder,
        /// then removes keys the holder listed before but no longer reports, and finally saves the
        /// new list. Example: old keys A,B and new keys B,C leave B and C mapped to this holder and
        /// remove A.
        /// </summary>
        protected override void UpdateCaheIndex(CacheHolder<int, T> objExpirable)
        {
            try
            {
                var IndexKeys = objExpirable.CacheData.GetIndexKeys();

                lock (SecondaryIndex)
                {
                    foreach (var strIndexKey in IndexKeys)
                    {
                        if (!string.IsNullOrEmpty(strIndexKey))
                        {
                            if (!SecondaryIndex.ContainsKey(strIndexKey))
                            {
                                SecondaryIndex.Add(strIndexKey, objExpirable);
                            }
                            else
                            {
                                SecondaryIndex[strIndexKey] = objExpirable;
                            }
                        }
                    }
                }
                
                if (objExpirable.IndexKeys != null && objExpirable.IndexKeys.Count > 0)
                {
                    var ExpiredIndexKeys = objExpirable.IndexKeys.Except(IndexKeys);
                    ReomveCaheIndexList(ExpiredIndexKeys);
                }

                objExpirable.IndexKeys = IndexKeys;
            }
            catch (Exception ex)
            {
            }
        }


        public override void RemoveAllCache()
        {
            lock (SecondaryIndex)
            {
                Container.Clear();
                SecondaryIndex.Clear();
            }
        }

        /// <summary>
        /// Hourly maintenance for this container consists only of the secondary index scan.
        /// </summary>
        public override void HourlyCachePurging()
        {
            ScanSecondaryIndex();
        }

        /// <summary>
        /// Works on a snapshot taken under the lock, so entries can be removed while iterating; the
        /// lock is taken again for each removal.
        /// </summary>
        public void ScanSecondaryIndex()
        {
            if (SecondaryIndex.Count == 0)
                return;
            
            try
            {
                var t = new PerformanceTimer();

                List<KeyValuePair<string, CacheHolder<int, T>>> Items;
                lock (SecondaryIndex)
                {
                    Items = SecondaryIndex.ToList();
                }
                foreach (var Item in Items)
                {
                    var objCache = Item.Value.CacheData;
                    CacheHolder<int, T> objExpirable;
                    // The item's ObjectKey is no longer in the main Container: the entry is logged
                    // to the runtime log and as an auto-correct event, then removed from the
                    // index.
                    if (!Container.TryGetValue(objCache.ObjectKey, out objExpirable))
                    {
                        RequestHistory.RuntimeLogging("<span style=\"color: #660000;\">HourlyCachePurging RemoveExpirableCache Deleted Cache objcache.RecordID: {0}, IndexKey: {1}</span>",
                            objCache.ObjectKey, Item.Key);
                        ActiveUserList.m_Application.CreateRuntimeEvent(EVENTCATEGORY.AUTOCORRECTERROR, "HourlyCachePurging", 0, "RemoveExpirableCache", "Deleted Cache objcache.RecordID: {0}, IndexKey: {1}",
                            objCache.ObjectKey, Item.Key);
                        lock (SecondaryIndex)
                        {
                            SecondaryIndex.Remove(Item.Key);
                        }
                        continue;
                    }

                    // The key still exists but now holds a different object, detected by a
                    // differing OrdinalID; the stale index entry is logged and removed.
                    if (objExpirable.CacheData.OrdinalID != objCache.OrdinalID)
                    {
                        RequestHistory.RuntimeLogging("<span style=\"color: #660000;\">HourlyCachePurging RemoveExpirableCache Cache not exists in Main Index, objcache.RecordID: {0}, IndexKey: {1}</span>",
                            objCache.ObjectKey, Item.Key);
                        ActiveUserList.m_Application.CreateRuntimeEvent(EVENTCATEGORY.AUTOCORRECTERROR, "HourlyCachePurging", 0, "RemoveExpirableCache", "Cache not exists in Main Index, objcache.RecordID: {0}, IndexKey: {1}",
                            objCache.ObjectKey, Item.Key);
                        lock (SecondaryIndex)
                        {
                            SecondaryIndex.Remove(Item.Key);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }
    }
}
