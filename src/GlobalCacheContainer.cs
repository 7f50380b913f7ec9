/*
 * Holds self-describing cache objects keyed by their own ObjectKey. When an object with the same
 * key arrives, it merges into the stored instance through UpdateCacheData instead of replacing it,
 * so references already handed out stay current. Objects are created on demand through
 * CreateCacheObject, or through GetCacheObject with a callback that must approve the new object.
 * Expired objects are dropped by the hourly purge. Bulk walks go over snapshots from CacheList,
 * and a lazily created SingletonProcessorLocker lets callers guard one shared process.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using System.Diagnostics;

namespace MelraBex
{
    [DebuggerDisplay("Count={Count}")]
    public class GlobalCacheContainer<TKey, T>
                           : ExpirableCacheContainerBase, IEnumerable where T : IExpirableCache<TKey, T>, new()
    {
        public Dictionary<TKey, T> Container { get; set; }
        public int Count
        {
            get
            {
                return Container.Count;
            }
        }
        public GlobalCacheContainer(string name)
            : base(name)
        {
            Container = new Dictionary<TKey, T>();
        }
        public T this[TKey idex]
        {
            get
            {
                return GetCacheObject(idex, null);
            }
        }
        public T Find(Predicate<T> callback)
        {
            foreach (T o in CacheList)
            {
                if (callback(o))
                    return o;
            }
            return default(T);
        }
        /// <summary>
        /// Copies the values into a new list. If copying throws, the exception is logged and the
        /// copy is retried in an endless loop until it succeeds.
        /// </summary>
        public List<T> CacheList
        {
            get
            {
                while (true)
                {
                    try
                    {
                        return Container.Values.ToList();
                    }
                    catch (Exception e)
                    {
                        RequestHistory.RuntimeLogging("??? GlobalCacheContainer CacheList Exception: {0}", e.Message);
                    }
                }
            }
        }
        /// <summary>
        /// Returns the instance that is stored after the call. For an existing key, that is the old
        /// instance, updated from cache only when their OrdinalIDs differ; otherwise cache itself
        /// is inserted.
        /// </summary>
        public T AddCache(T cache)
        {
            try
            {
                lock (this.Container)
                {
                    T t;
                    if (Container.TryGetValue(cache.ObjectKey, out t))
                    {
                        if (t.OrdinalID != cache.OrdinalID)
                        {
                            t.UpdateCacheData(cache);
                        }
                        return t;
                    }
                    this.Container.Add(cache.ObjectKey, cache);
                }
            }
            catch (Exception ex)
            {
                throw;
            }
            return cache;
        }
        /// <summary>
        /// Returns the cached object or creates, initialises and stores a new one; it returns
        /// default only for a null key. The lookup and the insert take the lock separately. If
        /// another thread adds the key in between, AddCache returns that thread's instance.
        /// </summary>
        public virtual T CreateCacheObject(TKey key)
        {
            if (key == null)
                return default(T);

            T objExpirable;
            if (!TryGetCached(key, out objExpirable))
            {
                objExpirable = new T();
                objExpirable.ObjectKey = key;
                objExpirable.CacheInit(key);
                return AddCache(objExpirable);
            }
            return objExpirable;
        }
        public T GetExistingCacheObject(TKey key)
        {
            T c;
            c = default(T);
            TryGetCached(key, out c);
            return c;
        }
        public bool IsCacheExists(TKey key)
        {
            return Container.ContainsKey(key);
        }
        public T GetCacheObject(TKey key)
        {
            return GetCacheObject(key, null);
        }
        private bool TryGetCached(TKey key, out T value)
        {
            lock (this.Container)
            {
                return Container.TryGetValue(key, out value);
            }
        }
        /// <summary>
        /// Without a callback, a missing key returns default and nothing is created. With a
        /// callback, the new object is stored only if the callback returns true.
        /// </summary>
        public virtual T GetCacheObject(TKey key, Predicate<T> callback)
        {
            T objExpirable;
            if (!TryGetCached(key, out objExpirable))
            {
                objExpirable = new T();
                objExpirable.ObjectKey = key;
                objExpirable.CacheInit(key);
                if (callback != null)
                {
                    if (!callback(objExpirable))
                        return default(T);
                }
                else
                    return default(T);

                return  AddCache(objExpirable);
            }
            return objExpirable;
        }
        /// <summary>
        /// Inserts a new key, leaves an entry with the same OrdinalID untouched, or merges objCache
        /// into the stored instance. The stored instance is returned in each case, and objCache is
        /// returned only if an exception occurred.
        /// </summary>
        public T UpdateCache(T objCache)
        {
            lock (this.Container)
            {
                try
                {
                    T objExpirable;
                    if (!Container.TryGetValue(objCache.ObjectKey, out objExpirable))
                    {
                        objExpirable = AddCache(objCache);
                        return objExpirable;
                    }

                    if(objExpirable.OrdinalID == objCache.OrdinalID)
                        return objExpirable;

                    objExpirable.UpdateCacheData(objCache);
                    return objExpirable;
                }
                catch (Exception ex)
                {
                }
                return objCache;
            }
        }
        public void RemoveCache(T objCache)
        {
            RemoveCache(objCache.ObjectKey);
        }
        public virtual void RemoveCache(TKey key)
        {
            try
            {
                lock (this.Container)
                {
                    if (Container.ContainsKey(key))
                    {
                        Container.Remove(key);
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }
        public override void HourlyCachePurging()
        {
            RemoveExpiredCache();
        }
        /// <summary>
        /// Removes each object whose IsExpired is true. The removals work from a CacheList
        /// snapshot, so removing does not disturb the loop.
        /// </summary>
        public virtual void RemoveExpiredCache()
        {
            if (this.Count == 0)
                return;
            try
            {
                PerformanceTimer p = new PerformanceTimer();
                List<T> objList = CacheList;
                foreach (T o in objList)
                {
                    if (o.IsExpired)
                    {
                        RemoveCache(o.ObjectKey);
                        p.Progress++;
                    }
                }
                if (p.Progress > 0)
                {
                    Utils.CacheUpdateLog("<span style=\"color: #882200;\">GlobalCacheContainer RemoveExpiredCache({0})  Total Cache Object: {1}, TimeSpan: {2} Seconds</span>", CacheName, p.Progress, p.TotalSeconds);
                }
            }
            catch (Exception ex)
            {
            }
        }
        public void RemoveAllCaches(Predicate<T> callback)
        {
            try
            {
                PerformanceTimer p = new PerformanceTimer();
                List<T> objList = CacheList;
                foreach (T o in objList)
                {
                    if (callback(o))
                    {
                        RemoveCache(o.ObjectKey);
                        p.Progress++;
                    }
                }
                if (p.Progress > 0)
                {
                    Utils.CacheUpdateLog("<span style=\"color: #660000;\">RemoveAllCaches({0}) Total Cache Object: {1}, TimeSpan: {2} Seconds</span>", CacheName, p.Progress, p.TotalSeconds);
                }
            }
            catch (Exception ex)
            {
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            List<T> list = CacheList;
            foreach (T i in list)
            {
                yield return i;
            }
            yield break;
        }
        /// <summary>
        /// Created on first use by ProcessStart, with a check, lock and recheck so that concurrent
        /// first calls share one locker.
        /// </summary>
        public SingletonProcessorLocker SingletonLocker;
        public bool ProcessStart()
        {
            if (SingletonLocker == null)
            {
                lock (this.Container)
                {
                    if (SingletonLocker == null)
                        SingletonLocker = new SingletonProcessorLocker("GlobalCacheContainer");
                }
            }
            return SingletonLocker.ProcessStart(null);
        }
        /// <summary>
        /// Safe to call before ProcessStart; without a locker it does nothing.
        /// </summary>
        public void ProcessEnd()
        {
            if (SingletonLocker != null)
                SingletonLocker.ProcessEnd();
        }
        public int NavigatorObjects(Predicate<T> callback)
        {
            return NavigatorObjects(0, 0, callback);
        }
        /// <summary>
        /// Calls callback on the snapshot items from start up to start + total, stopping early at
        /// the first false. A total of 0, or a range past the end, runs to the last item. For
        /// example, 12 items with start 10 and total 5 gives endNo 12, so two calls are made and 2
        /// is returned. The count includes the call that returned false and calls that threw;
        /// exceptions are discarded and the walk continues.
        /// </summary>
        public int NavigatorObjects(int start, int total, Predicate<T> callback)
        {
            int callCounter = 0;
            int endNo = start + total;
            List<T> list = CacheList;

            if (total == 0 || endNo > list.Count)
                endNo = list.Count;

            for (int ix = start; ix < endNo; ix++)
            {
                callCounter++;
                try
                {
                    if (!callback(list[ix]))
                    {
                        break;
                    }
                }
                catch (Exception ex)
                {
                }
            }
            return callCounter;
        }
    }
}
