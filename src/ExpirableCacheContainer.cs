/*
 * Keeps items of type T in a dictionary keyed by TKey, each wrapped in a CacheHolder that carries
 * expiry, counters and update logs. GetCacheObject handles a miss by creating a fresh T, calling
 * CacheInit and filling it with a per-call predicate or the constructor's builder, then storing it
 * through AddCache. Expired entries, entries with null data and entries read with REBUILD are
 * refilled in place by BuildCache. UpdateExpiringCache refreshes entries that will expire soon, so
 * readers rarely wait; it runs from this container's AlarmTimer when one exists, or from the base
 * class's global pass. Additions, updates and single removals lock Container, while lookups and
 * the find and count helpers read it unlocked or over a copied list.
 */
using System.Linq;

namespace MelraBex
{
    /// <summary>
    /// This is the base of all un-compiled container for CacheHolder
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("Count={Count}")]
    public class ExpirableCacheContainer<TKey, T> : ExpirableCacheContainerBase 
        where T : IExpirableCache<TKey, T>, new()
    {
        /// <summary>
        /// Selector passed to SetAllCachesExpired, RebuildAllCaches and RemoveAllCaches; returning
        /// true picks that holder.
        /// </summary>
        public delegate bool CheckCacheStatusCallbak(CacheHolder<TKey, T> objExpirable);
        /// <summary>
        /// Fills a T in place. Its bool result is ignored, whereas a false from a per-call callback
        /// aborts the build.
        /// </summary>
        protected System.Predicate<T> DelegateCacheBuilder;
        /// <summary>
        /// Keyed by each item's ObjectKey. The dictionary itself is also the lock object for
        /// writers.
        /// </summary>
        public System.Collections.Generic.Dictionary<TKey, CacheHolder<TKey, T>> Container { get; set; }
        public int Count { get { return Container.Count; } }
        /// <summary>
        /// Uses USEEXPIRED, so an expired entry comes back without a rebuild, while a missing one
        /// is still built.
        /// </summary>
        public T this[TKey idex] { get { return GetCacheObject(idex, USECACHE.USEEXPIRED); } }

        /// <summary>
        /// Builds a new list on each call. Entries whose data was cleared appear as null.
        /// </summary>
        public System.Collections.Generic.List<T> CacheList
        {
            get
            {
                return Container.Values.Select(s => s.CacheData).ToList();
            }
        }

        public System.Collections.Generic.List<CacheHolder<TKey, T>> CacheHolderList
        {
            get { return Container.Values.ToList(); }
        }

        #region  Constructors
        /// <summary>
        /// CacheLife stays 0 here, so UpdateExpiringCache returns 0 at once. No builder is set
        /// either, so a miss yields default(T) unless a callback is given.
        /// </summary>
        public ExpirableCacheContainer(string name)
            : base(name)
        {
            Container = new System.Collections.Generic.Dictionary<TKey, CacheHolder<TKey, T>>();
        }

        /// <summary>
        /// CacheLife is in minutes and is also used to push ExpireTime forward after each build or
        /// update.
        /// </summary>
        public ExpirableCacheContainer(string name, int CacheLife)
            : base(name)
        {
            this.CacheLife = CacheLife;
            Container = new System.Collections.Generic.Dictionary<TKey, CacheHolder<TKey, T>>();
        }

        public ExpirableCacheContainer(string name, System.Predicate<T> builder)
            : base(name)
        {
            DelegateCacheBuilder = builder;
            Container = new System.Collections.Generic.Dictionary<TKey, CacheHolder<TKey, T>>();
        }

        /// <summary>
        /// Only this constructor can start a timer, and only when UpdateFrequency is at least 4.
        /// The timer calls CacheTimerUpdateProcess, which refreshes entries expiring within
        /// UpdateFrequency + 1 minutes. The base class's global ExpiredCacheUpdateProcess skips
        /// containers that have a timer.
        /// </summary>
        public ExpirableCacheContainer(string name, int CacheLife, int UpdateFrequency, System.Predicate<T> builder)
            : base(name)
        {
            this.CacheLife = CacheLife;
            this.UpdateFrequency = UpdateFrequency;
            DelegateCacheBuilder = builder;
            Container = new System.Collections.Generic.Dictionary<TKey, CacheHolder<TKey, T>>();

            if (UpdateFrequency >= 4)
            {
                UpdateTimer = new AlarmTimer("ExpirableObject",
                    new AlarmTimer.UseEventHandler(CacheTimerUpdateProcess),
                    UpdateFrequency);
            }
        }
        #endregion

        /// <summary>
        /// A plain lookup with no build, no counter update, no expiry check and no lock. An expired
        /// entry's data is returned as it is.
        /// </summary>
        public T TryGetCacheObject(TKey key)
        {
            if (key == null)
            {
                return default(T);
            }

            CacheHolder<TKey, T> objExpirable = null;
            if (Container.TryGetValue(key, out objExpirable))
            {
                return objExpirable.CacheData;
            }
            return default(T);
        }

        /// <summary>
        /// Example: with minutes 11 and now 10:00, the reference is 10:11. A holder expiring at
        /// 10:05 with ReadCount 2 is rebuilt. A holder with ReadCount 0 is skipped, because
        /// BuildCache resets that count, so only entries read since their last build are refreshed.
        /// </summary>
        public override int UpdateExpiringCache(int minutes)
        {
            if (this.CacheLife == 0) return 0;

            PerformanceTimer tm = new PerformanceTimer();

            try
            {
                System.DateTime ReferenceTime = System.DateTime.Now.AddMinutes(minutes);

                /// Once the cache expired, the next request has to wait for ~240 milliseconds.
                /// We do not want any request thread to wait for the reconstruction of cache.
                /// So the countdown expiring time is 10 minutes, we rebuild the all cache holders
                /// with long countdown expire time.
                CacheHolder<TKey, T>[] holders;
                // Copies the holders under the lock so the slow builds run outside it and do not
                // block additions.
                lock (Container) holders = Container.Values.ToArray();
                foreach (CacheHolder<TKey, T> objExpirable in holders)
                {
                    if (objExpirable.ReadCount > 0 && objExpirable.ExpireTime < ReferenceTime)
                    {
                        BuildCache(objExpirable, null);

                        // Counts attempts, not successes, because BuildCache's result is ignored.
                        ++tm.Progress;
                    }
                }

                if (ActiveUserList.SYSFLAG_RUNTIMEDEBUGINFO && tm.Progress > 0)
                {
                    Utils.CacheUpdateLog(
                        "<span style=\"color: #660000;\">UpdateExpiringCache({0}) Total Cache Object: {1}, TimeSpan: {2} Seconds</span>",
                        CacheName, tm.Progress, tm.TotalSeconds);
                }
            }
            catch (System.Exception)
            {
            }
            // Any exception is swallowed, and the count reached so far is returned.
            return tm.Progress;
        }

        /// <summary>
        /// Returns true only when the data was refilled. Order of choice: the caller's callback,
        /// then DelegateCacheBuilder, else the data is cleared. A holder whose Updating flag is
        /// already set is skipped, returning false.
        /// </summary>
        protected bool BuildCache(CacheHolder<TKey, T> objExpirable, System.Predicate<T> callback)
        {
            if (objExpirable.Updating) return false;

            try
            {
                objExpirable.Updating = true;

                PerformanceTimer tm = new PerformanceTimer();
                if (callback != null)
                {
                    if (callback(objExpirable.CacheData) == false)
                    {
                        // A false from the callback leaves the data as the callback left it and
                        // does not extend the expiry.
                        return false;
                    }
                }
                else if (DelegateCacheBuilder != null)
                {
                    DelegateCacheBuilder(objExpirable.CacheData);
                }
                else
                {
                    // Expriable object has to re-build its own cache
                    objExpirable.CacheData = default(T);
                    // Cleared data sends the next GetCacheObject for this key down its null-data
                    // rebuild path.
                    return false;
                }

                objExpirable.BuiltTimeSpan = tm.TotalMilliseconds;
                // Resetting to 0 means UpdateExpiringCache refreshes this entry again only after
                // it has been read.
                objExpirable.ReadCount = 0;

                // With CacheLife 0 the existing ExpireTime is kept.
                if (this.CacheLife > 0)
                {
                    objExpirable.ExpireTime = System.DateTime.Now.AddMinutes(this.CacheLife);
                }

                UpdateCacheHolder(objExpirable);
                return true;
            }
            catch (System.Exception)
            {
            }
            finally
            {
                // Runs on every exit path, including the early returns and exceptions, so the flag
                // cannot stay set.
                objExpirable.Updating = false;
            }

            // Reached only after an exception was caught inside the build.
            return false;
        }

        /// <summary>
        /// Empties the dictionary without the lock and without calling ReomveCaheIndex for each
        /// entry.
        /// </summary>
        public override void RemoveAllCache()
        {
            Container.Clear();
        }

        public void RemoveCache(T objCache)
        {
            RemoveCache(objCache.ObjectKey);
        }

        /// <summary>
        /// A missing key is ignored. Exceptions, such as the ArgumentNullException that Dictionary
        /// throws for a null key, are swallowed. The index hook runs while the lock is still held.
        /// </summary>
        public void RemoveCache(TKey key)
        {
            try
            {
                lock (Container)
                {
                    CacheHolder<TKey, T> objExpirable = null;
                    if (Container.TryGetValue(key, out objExpirable))
                    {
                        Container.Remove(key);
                        ReomveCaheIndex(objExpirable);
                    }
                }
            }
            catch (System.Exception)
            {
            }
        }
        /// <summary>
        /// Does nothing without a builder or for a missing key.
        /// </summary>
        public void RebuildCache(TKey key)
        {
            if (DelegateCacheBuilder != null)
            {
                CacheHolder<TKey, T> objExpirable = null;
                if (Container.TryGetValue(key, out objExpirable))
                {
                    BuildCache(objExpirable, null);
                }
            }
        }

        /// <summary>
        /// Unlike RebuildCache there is no builder check, so with no builder BuildCache clears the
        /// entry's data instead of refilling it.
        /// </summary>
        public void SynchronizeCache(TKey key)
        {
            CacheHolder<TKey, T> objExpirable = null;
            if (Container.TryGetValue(key, out objExpirable) == false)
            {
                // let next queue to add this into cache
                return;
            }

            BuildCache(objExpirable, null);
        }

        /**
        * The method is to update the cache from modification
        * Note: If the item does not exist, create the new one; if it's
        * existed, update its data.
        */
        public T UpdateCache(T objCache)
        {
            // A null item is returned unchanged and nothing is stored.
            if (objCache == null)
            {
                return objCache;
            }

            CacheHolder<TKey, T> objExpirable = null;
            lock (Container)
            {
                try
                {
                    // For an existing key, the new object goes to the holder's UpdateCacheData.
                    // The method then returns the holder's CacheData, which need not be the
                    // objCache that was passed in.
                    if (Container.TryGetValue(objCache.ObjectKey, out objExpirable))
                    {
                        objExpirable.UpdateCacheData(objCache);
                        ++objExpirable.WriteCount;
                        objExpirable.LastAccess = System.DateTime.Now;

                        if (CacheLife > 0)
                        {
                            objExpirable.ExpireTime = System.DateTime.Now.AddMinutes(this.CacheLife);
                        }

                        // The new item supplies the log text, with default(T) as the old item. A
                        // null result adds no log entry.
                        string logValue = objCache.GetCacheChangeLog(default(T));
                        if (logValue != null) objExpirable.AddUpdateLog(logValue);
                    }
                    else
                    {
                        // A new key goes through AddCache. Only on this path is UpdateCacheHolder
                        // called.
                        objExpirable = AddCache(objCache);

                        ++objExpirable.WriteCount;
                        objExpirable.LastAccess = System.DateTime.Now;

                        UpdateCacheHolder(objExpirable);
                    }

                    return objExpirable.CacheData;
                }
                catch (System.Exception)
                {
                }
            }
            // Reached only when an exception inside the lock was swallowed.
            return objCache;
        }

        /// <summary>
        /// Hook called after a key is removed, while the lock is held.
        /// </summary>
        protected virtual void ReomveCaheIndex(CacheHolder<TKey, T> objExpirable) { }
        /// <summary>
        /// Hook called after a new holder is added, while the lock is held.
        /// </summary>
        protected virtual void UpdateCaheIndex(CacheHolder<TKey, T> objExpirable) { }
        /// <summary>
        /// Hook called after a successful build and after a new entry is stored.
        /// </summary>
        protected virtual void UpdateCacheHolder(CacheHolder<TKey, T> objExpirable) { }

        /// <summary>
        /// The holder is created before the lock, with CacheLife as its life. If the key already
        /// exists, the stored holder receives the data and is returned; the new holder is dropped
        /// and the index hook is not called. After a logged exception, the new, unstored holder is
        /// still returned.
        /// </summary>
        protected CacheHolder<TKey, T> AddCache(T cache)
        {
            CacheHolder<TKey, T> objExpirable = new CacheHolder<TKey, T>(cache.ObjectKey, cache, CacheLife);
            try
            {
                lock (Container)
                {
                    // lock scope must be in the scope of timer invoking.
                    // otherwise, two threads will call this function simultaneously.
                    //  - the first thread added a cache itme.
                    //  - the second thread failed to add cache item and got error in LOG file.
                    if (Container.ContainsKey(cache.ObjectKey))
                    {
                        Container[cache.ObjectKey].UpdateCacheData(cache);
                        return Container[cache.ObjectKey];
                    }
                    Container.Add(cache.ObjectKey, objExpirable);
                    UpdateCaheIndex(objExpirable);
                }
            }
            catch (System.Exception e)
            {
                if (cache == null)
                {
                    DataProcessorsBase.DumpError(e, "cache is null");
                }
                else if (cache.ObjectKey == null)
                {
                    DataProcessorsBase.DumpError(e, "ObjectKey is null");
                }
                else
                {
                    DataProcessorsBase.DumpError(e, "ObjectKey:" + cache.ObjectKey.ToString());
                }
            }
            return objExpirable;
        }

        /// <summary>
        /// Same as the three-argument overload with no per-call callback.
        /// </summary>
        public T GetCacheObject(TKey key, USECACHE option)
        {
            return GetCacheObject(key, option, null);
        }

        /// <summary>
        /// A missing key is ignored. A time in the past makes the entry read as expired.
        /// </summary>
        public void SetCacheExpireTime(TKey key, System.DateTime time)
        {
            CacheHolder<TKey, T> objExpirable = null;
            if (Container.TryGetValue(key, out objExpirable))
            {
                objExpirable.ExpireTime = time;
            }
        }

        /// <summary>
        /// Checks presence only, with no lock and no expiry check.
        /// </summary>
        public bool CacheExists(TKey key)
        {
            CacheHolder<TKey, T> objExpirable = null;
            if (Container.TryGetValue(key, out objExpirable))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// With USEEXPIRED, stale data is returned as is. With REBUILD, the entry is always
        /// refilled. Any other option rebuilds the entry once it has expired. Null keys and failed
        /// builds give default(T), and exceptions are logged.
        /// </summary>
        public T GetCacheObject(TKey key, USECACHE options, System.Predicate<T> callback)
        {
            try
            {
                if (key == null) return default(T);
                CacheHolder<TKey, T> objExpirable = null;
                bool found;
                // Only the lookup is locked. Two threads missing the same key may both build, and
                // AddCache then keeps the first holder and feeds it the second result.
                lock (Container) found = Container.TryGetValue(key, out objExpirable);
                if (found == false)
                {
                    // CacheInit runs before the builder sees the object, so the builder fills an
                    // initialised item.
                    T init = new T();
                    PerformanceTimer tm = new PerformanceTimer();
                    init.ObjectKey = key;
                    init.CacheInit(key);
                    try
                    {
                        if (callback != null)
                        {
                            if (callback(init) == false)
                            {
                                // A callback that refuses the item leaves nothing stored.
                                return default(T);
                            }
                        }
                        else if (DelegateCacheBuilder != null)
                        {
                            DelegateCacheBuilder(init);
                        }
                        else
                        {
                            // With neither callback nor builder, a miss stores nothing.
                            return default(T);
                        }
                    }
                    catch (System.Exception ex)
                    {
                        DataProcessorsBase.DumpError(ex);
                        return default(T);
                    }

                    // Restores the key in case the builder changed it, since AddCache files the
                    // holder under ObjectKey.
                    init.ObjectKey = key;
                    objExpirable = this.AddCache(init);
                    objExpirable.BuiltTimeSpan = tm.TotalMilliseconds;
                    objExpirable.ReadCount++;
                    objExpirable.AccessCount++;
                    objExpirable.LastAccess = System.DateTime.Now;
                    UpdateCacheHolder(objExpirable);

                    // Returns the freshly built object, which may differ from the stored holder's
                    // data if another thread added the key first.
                    return init;
                }

                if (options == USECACHE.REBUILD || objExpirable.CacheData == null)
                {
                    DataProcessorsBase.RuntimeDebugInfo(
                        "Expirable.CacheData is null, key:{0}", objExpirable.CacheKey.ToString());

                    // A blank initialised T replaces the data before BuildCache, so the builder
                    // fills a fresh object. On failure the previous data is put back, unless
                    // BuildCache cleared the data because there was no builder; then the entry
                    // stays null.
                    T previous = objExpirable.CacheData;
                    T init = new T();
                    init.ObjectKey = key;
                    init.CacheInit(key);
                    objExpirable.CacheData = init;
                    if (BuildCache(objExpirable, callback) == false)
                    {
                        if (objExpirable.CacheData != null)
                            objExpirable.CacheData = previous;
                        return default(T);
                    }
                }

                // if expiring has been set and the cache is expired
                if (options != USECACHE.USEEXPIRED && objExpirable.IsExpired())
                {
                    if (BuildCache(objExpirable, callback) == false)
                    {
                        return default(T);
                    }
                }

                // Hit counters are updated without the lock.
                ++objExpirable.ReadCount;
                ++objExpirable.AccessCount;
                objExpirable.LastAccess = System.DateTime.Now;

                return objExpirable.CacheData;
            }
            catch (System.Exception ex)
            {
                DataProcessorsBase.DumpError(ex);
            }
            return default(T);
        }

        /// <summary>
        /// Returns the holder or null, without the lock.
        /// </summary>
        public CacheHolder<TKey, T> GetExpirableCache(TKey idex)
        {
            CacheHolder<TKey, T> objExpirable = null;
            Container.TryGetValue(idex, out objExpirable);
            return objExpirable;
        }

        /// <summary>
        /// Gives an empty string when the key is missing.
        /// </summary>
        public string GetUpdateLogs(TKey idex)
        {
            CacheHolder<TKey, T> objExpirable = this.GetExpirableCache(idex);
            if (objExpirable == null)
            {
                return "";
            }

            return objExpirable.GetUpdateLogs();
        }

        /// <summary>
        /// Marks the holder expired but keeps its data, so USEEXPIRED reads still get it. A missing
        /// key is ignored.
        /// </summary>
        public void SetCacheExpired(TKey Key)
        {
            CacheHolder<TKey, T> objCache = GetExpirableCache(Key);
            if (objCache != null)
            {
                objCache.SetExpired();
            }
        }

        /// <summary>
        /// Walks a copy of the holders. A null or throwing callback ends the loop silently, and
        /// entries already marked stay marked.
        /// </summary>
        public void SetAllCachesExpired(CheckCacheStatusCallbak callback)
        {
            try
            {
                PerformanceTimer tm = new PerformanceTimer();
                foreach (CacheHolder<TKey, T> objExpirable in Container.Values.ToList())
                {
                    if (callback(objExpirable))
                    {
                        objExpirable.SetExpired();
                        ++tm.Progress;
                    }
                }

                if (tm.Progress > 0)
                {
                    RequestHistory.RuntimeLogging(
                        "<span style=\"color: #660000;\">SetAllCachesExpired({0}) Total Cache Object: {1}, TimeSpan: {2} Seconds</span>",
                        CacheName, tm.Progress, tm.TotalSeconds);
                }
            }
            catch (System.Exception)
            {
            }
        }


        /// <summary>
        /// Progress counts callback matches, not successful builds.
        /// </summary>
        public void RebuildAllCaches(CheckCacheStatusCallbak callback)
        {
            try
            {
                PerformanceTimer tm = new PerformanceTimer();
                foreach (CacheHolder<TKey, T> objExpirable in Container.Values.ToList())
                {
                    if (callback(objExpirable))
                    {
                        BuildCache(objExpirable, null);
                        ++tm.Progress;
                    }
                }

                if (tm.Progress > 0)
                {
                    RequestHistory.RuntimeLogging(
                        "<span style=\"color: #660000;\">RebuildAllCaches({0}) Total Cache Object: {1}, TimeSpan: {2} Seconds</span>",
                        CacheName, tm.Progress, tm.TotalSeconds);
                }
            }
            catch (System.Exception)
            {
            }
        }

        /// <summary>
        /// Walking a copy lets RemoveCache change the dictionary during the loop.
        /// </summary>
        public void RemoveAllCaches(CheckCacheStatusCallbak callback)
        {
            try
            {
                PerformanceTimer tm = new PerformanceTimer();
                foreach (CacheHolder<TKey, T> objExpirable in Container.Values.ToList())
                {
                    if (callback(objExpirable))
                    {
                        RemoveCache(objExpirable.CacheKey);
                        ++tm.Progress;
                    }
                }

                if (tm.Progress > 0)
                {
                    Utils.CacheUpdateLog(
                        "<span style=\"color: #660000;\">RemoveAllCaches({0}) Total Cache Object: {1}, TimeSpan: {2} Seconds</span>",
                        CacheName, tm.Progress, tm.TotalSeconds);
                }
            }
            catch (System.Exception)
            {
            }
        }

        /// <summary>
        /// Iterator methods run lazily, so the copy is taken on the first MoveNext, not when this
        /// method is called.
        /// </summary>
        public System.Collections.Generic.IEnumerator<CacheHolder<TKey, T>> GetExpirableObjectEnumerator()
        {
            var list = Container.Values.ToList();

            foreach (var cache in list)
            {
                yield return cache;
            }
        }

        /// <summary>
        /// Yields each item's data, which can be null, and lets the container be used directly in
        /// foreach.
        /// </summary>
        public System.Collections.Generic.IEnumerator<T> GetEnumerator()
        {
            var list = Container.Values.ToList();

            foreach (var cache in list)
            {
                yield return cache.CacheData;
            }
        }

        /// <summary>
        /// A missing key and any exception from formatting are ignored.
        /// </summary>
        public void AddCacheUpdateLog(TKey cacheid, string fmt, params object[] val)
        {
            try
            {
                CacheHolder<TKey, T> objExpirable = null;
                if (Container.TryGetValue(cacheid, out objExpirable))
                {
                    objExpirable.AddUpdateLog(fmt, val);
                }
            }
            catch (System.Exception)
            {
            }
        }

        /// <summary>
        /// Empty override, so the global RebuildAllCache does nothing for this container.
        /// </summary>
        public override void RebuildCache(ProcessTracker Tracker)
        {
        }

        /// <summary>
        /// Empty override, so daily maintenance does nothing for this container.
        /// </summary>
        public override void DailyCachePurging()
        {
        }

        /// <summary>
        /// Returns a fresh list in every case, empty when the dictionary is empty or a read fails.
        /// </summary>
        public System.Collections.Generic.List<CacheHolder<TKey, T>> GetCacheList()
        {
            try
            {
                if (Container == null || Container.Count == 0)
                {
                    return new System.Collections.Generic.List<CacheHolder<TKey, T>>();
                }
                return Container.Values.ToList();
            }
            catch (System.Exception)
            {
            }

            return new System.Collections.Generic.List<CacheHolder<TKey, T>>();
        }

        /// <summary>
        /// Gives an empty string when the key is missing.
        /// </summary>
        public string GetDebugInfo(TKey chacheid)
        {
            CacheHolder<TKey, T> holder = null;
            if (Container.TryGetValue(chacheid, out holder))
            {
                return holder.GetObjectDebugInfo();
            }
            return "";
        }

        /// <summary>
        /// Scans every holder in dictionary order and returns the first whose data has this
        /// OrdinalID, else default(T).
        /// </summary>
        public T GetCacheObjectByOrdinalID(int ordinalid)
        {
            CacheHolder<TKey, T> hold = CacheHolderList.Find(item => (item == null ? false : item.CacheData.OrdinalID == ordinalid));
            if (hold != null)
            {
                return hold.CacheData;
            }
            return default(T);
        }

        /// <summary>
        /// 指定规则查找到的第一条匹配的Chache
        /// </summary>
        /// <param name="callback"></param>
        public T Find(System.Predicate<T> callback)
        {
            // The predicate may receive null data. If the predicate throws, the search stops and
            // default(T) is returned.
            try
            {
                foreach (CacheHolder<TKey, T> holder in Container.Values.ToList())
                {
                    if (callback(holder.CacheData))
                    {
                        return holder.CacheData;
                    }
                }
            }
            catch (System.Exception)
            {
            }

            return default(T);
        }

        /// <summary>
        /// 指定规则查找到的前至多max条匹配的Cache
        /// </summary>
        /// <param name="max">maxinum results count (0=all)</param>
        /// <param name="callback"></param>
        public System.Collections.Generic.List<T> FindTop(int max, System.Predicate<T> callback)
        {
            // The limit is checked after each holder. With max 2 and matches in holders 1, 3 and
            // 5, the loop stops at holder 3. A max of 0 or less returns every match. If the
            // predicate throws, the matches found so far are returned.
            System.Collections.Generic.List<T> matches = new System.Collections.Generic.List<T>();
            try
            {
                foreach (CacheHolder<TKey, T> holder in Container.Values.ToList())
                {
                    if (callback(holder.CacheData))
                    {
                        matches.Add(holder.CacheData);
                    }

                    if (max > 0 && matches.Count >= max)
                    {
                        break;
                    }
                }
            }
            catch (System.Exception)
            {
            }

            return matches;
        }


        /// <summary>
        /// 指定规则查找到的所有匹配的Cache
        /// </summary>
        /// <param name="callback"></param>
        public System.Collections.Generic.List<T> FindAll(System.Predicate<T> callback)
        {
            // If the predicate throws, the matches gathered so far are returned.
            System.Collections.Generic.List<T> matches = new System.Collections.Generic.List<T>();
            try
            {
                foreach (CacheHolder<TKey, T> holder in Container.Values.ToList())
                {
                    if (callback(holder.CacheData))
                    {
                        matches.Add(holder.CacheData);
                    }
                }
            }
            catch (System.Exception)
            {
            }

            return matches;
        }

        public int CountAll(System.Predicate<T> callback)
        {
            // If the predicate throws, the partial count is returned.
            int results = 0;
            try
            {
                foreach (CacheHolder<TKey, T> holder in Container.Values.ToList())
                {
                    if (callback(holder.CacheData))
                    {
                        ++results;
                    }
                }
            }
            catch (System.Exception)
            {
            }

            return results;
        }

        /// <summary>
        /// Visits every entry, since a total of 0 means no limit.
        /// </summary>
        public int NavigatorObjects(System.Predicate<T> callback)
        {
            return NavigatorObjects(0, 0, callback);
        }

        /// <summary>
        /// Example: start 10, total 5 and 12 entries give end 15, which is clipped to 12, so
        /// indexes 10 and 11 are visited and 2 is returned. The count includes the item whose
        /// callback returned false. A callback exception is swallowed and the walk continues.
        /// </summary>
        public int NavigatorObjects(int start, int total, System.Predicate<T> callback)
        {
            int results = 0;
            int end = start + total;
            var list = Container.Values.ToList();

            if (total == 0 || end > list.Count)
            {
                end = list.Count;
            }

            for (int i = start; i < end; ++i)
            {
                var cacheData = list[i].CacheData;
                ++results;
                try
                {
                    if (callback(cacheData) == false)
                    {
                        break;
                    }
                }
                catch (System.Exception)
                {
                }
            }

            return results;
        }
    }
}
