/*
 * Keeps keyed values of T in holder objects that record read, write and access counts, an expiry
 * time and an Updating flag, and fills missing or expired values on demand. Values are filled
 * either by a callback passed to a call or by the builder predicate given at construction. Reads
 * go through GetCacheObject, which builds and stores misses. For an expired entry it either
 * returns the stale value while a background rebuild runs, or rebuilds before returning.
 * BuildCache refills an existing holder, and the bulk and per-key rebuild methods all call it.
 * Subclasses can follow insertions, removals and rebuilds through three virtual hooks that do
 * nothing here.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Collections;
using System.Diagnostics;

namespace MelraBex
{
    [DebuggerDisplay("Count={Count}}")]
    public class ExpirableCommonCacheContainer<TKey, T> : ExpirableCacheContainerBase, IRuntimeCache where T : new()
    {
        /// <summary>
        /// Builder used when a call passes no callback. It receives the T instance to fill, and its
        /// bool result is ignored everywhere it is called.
        /// </summary>
        protected Predicate<T> DelegateCacheBuilder;

        public uint OrdinalID { get; set; }
        public DOCTYPE CacheType { get; set; }

        /// <summary>
        /// Key to holder map. It is locked only in RemoveCache, UpdateCache and AddCache; every
        /// other member reads it without a lock.
        /// </summary>
        public Dictionary<TKey, CacheDataHolder<TKey, T>> Container { get; set; }
        public int Count
        {
            get
            {
                return Container.Count;
            }
        }
        /// <summary>
        /// Reads with UseExpired set to true, so an expired entry that still has data is returned
        /// at once while it is rebuilt in the background.
        /// </summary>
        public T this[TKey idex]
        {
            get
            {
                return GetCacheObject(idex, true);
            }
        }
        /// <summary>
        /// Builds a new list on each call, so callers can change the list without touching the
        /// container.
        /// </summary>
        public List<T> CacheList
        {
            get
            {
                return (from s in Container.Values select s.CacheData).ToList();
            }
        }
        public List<CacheDataHolder<TKey, T>> CacheHolderList
        {
            get
            {
                return (from s in Container.Values select s).ToList();
            }
        }
        public ExpirableCommonCacheContainer(string name)
            : base (name)
        {
            Container = new Dictionary<TKey, CacheDataHolder<TKey, T>>();
            // Every constructor takes a fresh global ordinal from OrdinalCache, so each container
            // instance gets its own OrdinalID.
            OrdinalID = OrdinalCache.GetObjectGlobalOrdinalID();
        }
        public ExpirableCommonCacheContainer(string name, int CacheLife)
            : base(name)
        {
            this.CacheLife = CacheLife;
            Container = new Dictionary<TKey, CacheDataHolder<TKey, T>>();
            OrdinalID = OrdinalCache.GetObjectGlobalOrdinalID();
        }
        public ExpirableCommonCacheContainer(string name, Predicate<T> builder)
            : base(name)
        {
            DelegateCacheBuilder = builder;
            Container = new Dictionary<TKey, CacheDataHolder<TKey, T>>();
            OrdinalID = OrdinalCache.GetObjectGlobalOrdinalID();
        }
        public ExpirableCommonCacheContainer(string name, int CacheLife, int UpdateFrequency, Predicate<T> builder)
            : base(name)
        {
            OrdinalID = OrdinalCache.GetObjectGlobalOrdinalID();
            this.CacheLife = CacheLife;
            this.UpdateFrequency = UpdateFrequency;
            DelegateCacheBuilder = builder;
            Container = new Dictionary<TKey, CacheDataHolder<TKey, T>>();
            // The periodic AlarmTimer is created only for an UpdateFrequency of 4 or more; smaller
            // values leave the container without a timer.
            if (UpdateFrequency >= 4)
            {
                UpdateTimer = new AlarmTimer("ExpirableObject", CacheTimerUpdateProcess, UpdateFrequency);
            }
        }
        /// <summary>
        /// Rebuilds entries that have been read since their last build and that will expire within
        /// the next `minutes` minutes. For example, with minutes = 10 at 12:00, a holder with
        /// ReadCount 3 and ExpireTime 12:05 is rebuilt, while one with ReadCount 0 is skipped.
        /// Returns the number of rebuilds attempted, counting ones where BuildCache returned false.
        /// If CacheLife is 0 it does nothing and returns 0.
        /// </summary>
        public override int UpdateExpiringCache(int minutes)
        {
            if (CacheLife == 0)
                return 0;

            PerformanceTimer p = new PerformanceTimer();
            try
            {
                DateTime updateExpireTime = DateTime.Now.AddMinutes(minutes);
                // Works on a snapshot of the holders, so BuildCache can change holders without
                // disturbing the loop.
                List<CacheDataHolder<TKey, T>> elist = Container.Values.ToList();
                foreach (var o in elist)
                {
                    if (o.ReadCount > 0 && o.ExpireTime < updateExpireTime)
                    {
                        BuildCache(o, null);
                        p.Progress++;
                    }
                }
                if (ActiveUserList.SYSFLAG_RUNTIMEDEBUGINFO && p.Progress > 0)
                {
                    Utils.CacheUpdateLog("<span style=\"color: #660000;\">UpdateExpiringCache({0}) Total Cache Object: {1}, TimeSpan: {2} Seconds</span>", CacheName, p.Progress, p.TotalSeconds);
                }
            }
            catch (Exception ex)
            {
            }
            // Any exception in the loop is discarded, and the count reached so far is returned.
            return p.Progress;
        }
        /// <summary>
        /// Refills one holder and returns whether it succeeded. An explicit callback takes priority
        /// over DelegateCacheBuilder. Both receive the existing CacheData instance, so the object
        /// is refilled in place rather than replaced. With neither available, CacheData is set to
        /// default and false is returned. On success, ReadCount goes back to 0, so
        /// UpdateExpiringCache skips the entry until it is read again. The expiry is pushed
        /// CacheLife minutes ahead when CacheLife is positive.
        /// </summary>
        protected bool BuildCache(CacheDataHolder<TKey, T> objExpirable, Predicate<T> callback)
        {
            // A holder already being rebuilt is left alone, so overlapping rebuilds of the same
            // entry return false.
            if (objExpirable.Updating)
                return false;

            try
            {
                objExpirable.Updating = true;

                if (objExpirable.CacheData == null)
                    objExpirable.CacheData = new T();

                PerformanceTimer p = new PerformanceTimer();
                if (callback != null)
                {
                    // A callback returning false aborts the rebuild. Whatever the callback already
                    // wrote into CacheData stays, and the expiry is not extended.
                    if (!callback(objExpirable.CacheData))
                        return false;
                }
                else if (DelegateCacheBuilder != null)
                {
                    DelegateCacheBuilder(objExpirable.CacheData);
                }
                else
                {
                    objExpirable.CacheData = default(T);
                    return false;
                }
                objExpirable.BuiltTimeSpan = p.TotalMilliseconds;
                objExpirable.ReadCount = 0;
                if (CacheLife > 0)
                    objExpirable.ExpireTime = DateTime.Now.AddMinutes(CacheLife);

                // Hook for subclasses, called only after a successful build.
                this.UpdateCacheHolder(objExpirable);
            }
            catch (Exception ex)
            {
                return false;
            }
            finally
            {
                // Runs on every exit, including the early returns and exceptions, so a holder is
                // never left marked as Updating.
                objExpirable.Updating = false;
            }
            return true;
        }
        public override void RemoveAllCache()
        {
            // Unlike RemoveCache, this clears the map without taking the lock and without calling
            // ReomveCaheIndex for the removed holders.
            Container.Clear();
        }
        /// <summary>
        /// Removes the key under the container lock and then gives the removed holder to
        /// ReomveCaheIndex. A missing key does nothing.
        /// </summary>
        public void RemoveCache(TKey key)
        {
            try
            {
                lock (Container)
                {
                    CacheDataHolder<TKey, T> objExpirable = null;
                    if (Container.TryGetValue(key, out objExpirable))
                    {
                        Container.Remove(key);
                        ReomveCaheIndex(objExpirable);
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }
/*
 * REBUILD
 *  If the data pipe with external systems, or when caches took long time to built
 *  temporary objects should call this routine to built caches.
 */
        public void RebuildCache(TKey key)
        {
            // Does nothing without DelegateCacheBuilder, or for a key that is not cached; it never
            // creates entries.
            if (DelegateCacheBuilder == null)
                return;

            CacheDataHolder<TKey, T> objExpirable = null;
            if (Container.TryGetValue(key, out objExpirable))
            {
                BuildCache(objExpirable, null);
                return;
            }
        }
        /// <summary>
        /// Like RebuildCache but without the DelegateCacheBuilder check. With no builder,
        /// BuildCache sets the entry's CacheData to default.
        /// </summary>
        public void SynchronizeCache(TKey key)
        {
            CacheDataHolder<TKey, T> objExpirable = null;
            if (!Container.TryGetValue(key, out objExpirable))
                return;

            BuildCache(objExpirable, null);
        }
        /// <summary>
        /// Stores objCache under key, replacing the data of an existing holder. A null objCache is
        /// returned untouched and nothing is stored.
        /// </summary>
        public T UpdateCache(TKey key, T objCache)
        {
            if (objCache == null)
                return objCache;

            CacheDataHolder<TKey, T> objExpirable = null;
            lock (Container)
            {
                try
                {
                    // New key: the holder is created by AddCache, which already runs
                    // UpdateCaheIndex, and then UpdateCacheHolder is called as well.
                    if (!Container.TryGetValue(key, out objExpirable))
                    {
                        objExpirable = AddCache(key, objCache);
                        objExpirable.WriteCount++;
                        objExpirable.LastAccess = DateTime.Now;
                        this.UpdateCacheHolder(objExpirable);
                        return objExpirable.CacheData;
                    }

                    // Existing key: the value is swapped in, and the expiry is pushed CacheLife
                    // minutes ahead when CacheLife is positive. UpdateCacheHolder is not called on
                    // this path.
                    objExpirable.CacheData = objCache;
                    objExpirable.WriteCount++;
                    objExpirable.LastAccess = DateTime.Now;
                    if (CacheLife > 0)
                        objExpirable.ExpireTime = DateTime.Now.AddMinutes(CacheLife);

                    return objExpirable.CacheData;
                }
                catch (Exception ex)
                {
                }
                return objCache;
            }
        }
        /// <summary>
        /// Extension points for subclasses. ReomveCaheIndex runs after RemoveCache removes a
        /// holder, UpdateCaheIndex runs after AddCache inserts a new key, and UpdateCacheHolder
        /// runs after a build or first store. All three do nothing here.
        /// </summary>
        protected virtual void ReomveCaheIndex(CacheDataHolder<TKey, T> objExpirable)
        {
            return;
        }
        protected virtual void UpdateCaheIndex(CacheDataHolder<TKey, T> objExpirable)
        {
            return;
        }
        protected virtual void UpdateCacheHolder(CacheDataHolder<TKey, T> objExpirable)
        {
            return;
        }
        /// <summary>
        /// Wraps cache in a new holder using the current CacheLife and stores it. An existing key
        /// has its holder replaced without UpdateCaheIndex being called. Returns the new holder
        /// even when storing threw, after logging the error.
        /// </summary>
        public CacheDataHolder<TKey, T> AddCache(TKey key, T cache)
        {
            CacheDataHolder<TKey, T> objExpirable = new CacheDataHolder<TKey, T>(key, cache, this.CacheLife);
            try
            {
                lock (this.Container)
                {
                    if (this.Container.ContainsKey(key))
                    {
                        this.Container[key] = objExpirable;
                        return objExpirable;
                    }
                    this.Container.Add(key, objExpirable);
                    UpdateCaheIndex(objExpirable);
                }
            }
            catch (Exception ex)
            {
                // A null cache gets its own error message, and the key is not used in that case.
                if (cache == null)
                {
                    DataProcessorsBase.DumpError(ex, "cache is null");
                    return objExpirable;
                }
                DataProcessorsBase.DumpError(ex, "ObjectKey:" + key.ToString());
            }
            return objExpirable;
        }
        public T GetCacheObject(TKey key, bool UseExpired)
        {
            return GetCacheObject(key, UseExpired, null);
        }
        public void SetCacheExpireTime(TKey key, DateTime time)
        {
            CacheDataHolder<TKey, T> objExpirable = null;
            if (Container.TryGetValue(key, out objExpirable))
            {
                objExpirable.ExpireTime = time;
            }
        }
        public bool CacheExists(TKey key)
        {
            CacheDataHolder<TKey, T> objExpirable = null;
            if (Container.TryGetValue(key, out objExpirable))
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Plain lookup: it builds nothing, ignores expiry and leaves the counters unchanged. It
        /// returns default for a null or missing key.
        /// </summary>
        public T TryGetCacheObject(TKey key)
        {
            if (key == null)
                return default(T);

            CacheDataHolder<TKey, T> objExpirable = null;
            if (Container.TryGetValue(key, out objExpirable))
            {
                return objExpirable.CacheData;
            }
            return default(T);
        }
        /// <summary>
        /// Main read path. On a miss, a new T is filled by callback, or else by
        /// DelegateCacheBuilder, then stored and returned. With no builder, or a callback that
        /// returns false, default is returned and nothing is stored. On a hit, an unexpired entry
        /// is returned directly and its ReadCount, AccessCount and LastAccess are updated.
        /// </summary>
        public T GetCacheObject(TKey key, bool UseExpired, Predicate<T> callback)
        {
            try
            {
                if (key == null)
                    return default(T);

                CacheDataHolder<TKey, T> objExpirable = null;
                if (!Container.TryGetValue(key, out objExpirable))
                {
                    T objGeneric = new T();
                    PerformanceTimer p = new PerformanceTimer();

                    // The builder's time is measured from just before it runs and is stored in
                    // BuiltTimeSpan once the holder exists.
                    if (callback != null)
                    {
                        if (!callback(objGeneric))
                            return default(T);
                    }
                    else if (DelegateCacheBuilder != null)
                    {
                        DelegateCacheBuilder(objGeneric);
                    }
                    else
                    {
                        return default(T);
                    }

                    objExpirable = AddCache(key, objGeneric);
                    objExpirable.BuiltTimeSpan = p.TotalMilliseconds;
                    objExpirable.ReadCount++;
                    objExpirable.AccessCount++;
                    objExpirable.LastAccess = DateTime.Now;

                    this.UpdateCacheHolder(objExpirable);
                    return objGeneric;
                }

                if (objExpirable.IsExpired())
                {
                    // Stale data is served immediately and BuildCache is queued on another thread.
                    // Each such read queues a new rebuild, and any rebuild that starts while
                    // another is running returns early because of the Updating flag.
                    if (UseExpired && objExpirable.CacheData != null)
                    {
                        objExpirable.ReadCount++;
                        objExpirable.AccessCount++;
                        objExpirable.LastAccess = DateTime.Now;
                        T objGeneric = objExpirable.CacheData;
                        AsyncThreadQueue.StartAsynchronousMethod(delegate()
                        {
                           Utils.CacheUpdateLog("<span style=\"color: #660000;\">Rebuild Cache Object: {0}</span>", key.ToString());
                           BuildCache(objExpirable, callback);
                           return;
                        }
                         );
                        return objGeneric;
                    }
                    else
                    {
                        // Without UseExpired, or when there is no data, the rebuild runs on the
                        // calling thread, and a failed rebuild returns default instead of the old
                        // value.
                        if (!BuildCache(objExpirable, callback))
                            return default(T);
                    }
                }

                objExpirable.ReadCount++;
                objExpirable.AccessCount++;
                objExpirable.LastAccess = DateTime.Now;
                return objExpirable.CacheData;
            }
            catch (Exception ex)
            {
                // Any exception is logged and the read falls back to default.
                DataProcessorsBase.DumpError(ex);
            }
            return default(T);
        }
/*
 * GetUpdateLogs for deep debug
 */
        public CacheDataHolder<TKey, T> GetExpirableCache(TKey idex)
        {
            // Returns the holder itself, or null when the key is absent.
            CacheDataHolder<TKey, T> objExpirable = null;
            Container.TryGetValue(idex, out objExpirable);
            return objExpirable;
        }
        public string GetUpdateLogs(TKey idex)
        {
            CacheDataHolder<TKey, T> objExpirable = GetExpirableCache(idex);
            // An unknown key gives an empty string rather than null.
            if (objExpirable == null)
                return "";

            return objExpirable.GetUpdateLogs();
        }
        public void SetCacheExpired(TKey Key)
        {
            CacheDataHolder<TKey, T> objExpirable = GetExpirableCache(Key);
            if (objExpirable != null)
                objExpirable.SetExpired();
        }
        /// <summary>
        /// Selector used by the bulk methods below; it returns true for each holder that should be
        /// acted on.
        /// </summary>
        public delegate bool CheckCacheStatusCallbak(CacheDataHolder<TKey, T> objExpirable);
        /// <summary>
        /// Marks every holder chosen by callback as expired, working on a snapshot. A null callback
        /// throws on the first holder, and that exception is discarded like any other.
        /// </summary>
        public void SetAllCachesExpired(CheckCacheStatusCallbak callback)
        {
            try
            {
                PerformanceTimer p = new PerformanceTimer();
                List<CacheDataHolder<TKey, T>> objList = Container.Values.ToList();
                foreach (CacheDataHolder<TKey, T> o in objList)
                {
                    if (callback(o))
                    {
                        o.SetExpired();
                        p.Progress++;
                    }
                }
                if (p.Progress > 0)
                {
                    Utils.CacheUpdateLog("<span style=\"color: #660000;\">SetAllCachesExpired({0}) Total Cache Object: {1}, TimeSpan: {2} Seconds</span>", CacheName, p.Progress, p.TotalSeconds);
                }
            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// Rebuilds each chosen holder through BuildCache. The logged count covers every rebuild
        /// attempted, including ones that returned false.
        /// </summary>
        public void RebuildAllCaches(CheckCacheStatusCallbak callback)
        {
            try
            {
                PerformanceTimer p = new PerformanceTimer();
                List<CacheDataHolder<TKey, T>> objList = Container.Values.ToList();
                foreach (CacheDataHolder<TKey, T> o in objList)
                {
                    if (callback(o))
                    {
                        BuildCache(o, null);
                        p.Progress++;
                    }
                }
                if (p.Progress > 0)
                {
                    Utils.CacheUpdateLog("<span style=\"color: #660000;\">RebuildAllCaches({0}) Total Cache Object: {1}, TimeSpan: {2} Seconds</span>", CacheName, p.Progress, p.TotalSeconds);
                }
            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// Removes each chosen holder through RemoveCache, so the ReomveCaheIndex hook runs for
        /// each one.
        /// </summary>
        public void RemoveAllCaches(CheckCacheStatusCallbak callback)
        {
            try
            {
                PerformanceTimer p = new PerformanceTimer();
                List<CacheDataHolder<TKey, T>> objList = Container.Values.ToList();
                foreach (CacheDataHolder<TKey, T> o in objList)
                {
                    if (callback(o))
                    {
                        RemoveCache(o.CacheKey);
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
        /// <summary>
        /// Iterator bodies run lazily, so the snapshot is taken on the first MoveNext, and changes
        /// made after that are not seen.
        /// </summary>
        public IEnumerator<CacheDataHolder<TKey, T>> GetExpirableObjectEnumerator()
        {
            List<CacheDataHolder<TKey, T>> cachelist = Container.Values.ToList();
            foreach (CacheDataHolder<TKey, T> i in cachelist)
            {
                yield return i;
            }
            yield break;
        }
        public IEnumerator<T> GetEnumerator()
        {
            List<CacheDataHolder<TKey, T>> cachelist = Container.Values.ToList();
            foreach (CacheDataHolder<TKey, T> i in cachelist)
            {
                yield return i.CacheData;
            }
            yield break;
        }
        public void AddCacheUpdateLog(TKey cacheid, string fmt, params object[] val)
        {
            try
            {
                CacheDataHolder<TKey, T> objExpirable = null;
                if (Container.TryGetValue(cacheid, out objExpirable))
                {
                    objExpirable.AddUpdateLog(fmt, val);
                }
            }
            catch (Exception ex)
            {
            }
        }
         /// <summary>
         /// Both base-class maintenance hooks are overridden to do nothing in this container.
         /// </summary>
         public override void RebuildCache(ProcessTracker Tracker) { }
         public override void DailyCachePurging() { }
         public List<CacheDataHolder<TKey, T>> GetCacheList()
         {
             try
             {
                 // An unset or empty map yields a new empty list instead of null.
                 if (Container == null || Container.Count == 0)
                     return new List<CacheDataHolder<TKey, T>>();

                 return Container.Values.ToList();
             }
             catch (Exception e)
             {
             }
             return new List<CacheDataHolder<TKey, T>>();
         }
    }
}
