/*
 * Holds a lazily built dictionary of cached objects, guarded by locking the dictionary itself. A
 * caller-supplied BuildCacheMethod fills the container; CheckCache runs it on first read or after
 * the status falls back to NEEDREBUILD, either inline or queued on AsyncThreadQueue, and most
 * readers call CheckCache before taking a snapshot of keys or values under the lock. Expiry is not
 * tracked here but delegated to an optional IExpirableProperty, which is also handed to every
 * CommonCacheList the container produces. BuildContainer copies matching entries into a new
 * container that has no build method.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Web;
using System.Linq;

namespace MelraBex
{
    [System.Diagnostics.DebuggerDisplay("Count={Count}}")]
    public class CommonCacheContainer<TKey, T> : IRuntimeCache, IExpirableProperty where T : new()
    {
        /// <summary>
        /// Called with the container to fill and a flag that is true for builds started from
        /// NEEDREBUILD and for every asynchronous build.
        /// </summary>
        public delegate void BuildCacheMethod(CommonCacheContainer<TKey, T> cache, bool rebuild);

        public delegate void CacheBuilder<M>(M cache, T value);

        /// <summary>
        /// Build state read by CheckCache, Rebuild and SetLastModifed; BUILDED and BUILDING both
        /// make CheckCache return at once, so any other state starts a build.
        /// </summary>
        private CACHESTATUS CacheStatus;
        private bool AsyncBuild;
        /// <summary>
        /// BuildTime is stamped when CheckCache starts a build and LastModifed by SetLastModifed;
        /// NeedRebuild compares the two.
        /// </summary>
        private DateTime BuildTime = new DateTime();
        private DateTime LastModifed = new DateTime();
        private BuildCacheMethod BuildMethod;


        #region 属性

        public uint OrdinalID { get; set; }

        /// <summary>
        /// 过期设置对象
        /// </summary>
        protected IExpirableProperty 有效期;

        public bool IsExpired
        {
            get { return 有效期 != null && 有效期.IsExpired; }
        }

        public DOCTYPE CacheType { get; set; }

        public Dictionary<TKey, T> Container { get; set; }

        public bool IsCacheReady { get { return CacheStatus == CACHESTATUS.BUILDED; } }

        public int Count { get { return Container.Count; } }

        public T this[TKey idex] { get { return TryGetCacheObject(idex); } }

        public List<T> CacheList
        {
            get
            {
                CheckCache();
                lock (Container) return Container.Values.ToList();
            }
        }

        public CommonCacheList<T> CommonCacheList
        {
            get
            {
                CheckCache();
                var objList = new CommonCacheList<T>(有效期);
                lock (Container) objList.AddRange(Container.Values.ToList());
                return objList;
            }
        }

        public List<TKey> Keys
        {
            get
            {
                lock (Container) return Container.Keys.ToList();
            }
        }
        #endregion

        #region 构造
        public CommonCacheContainer(BuildCacheMethod callback)
        {
            AsyncBuild = false;
            Container = new Dictionary<TKey, T>();
            BuildMethod = callback;
            OrdinalID = OrdinalCache.GetObjectGlobalOrdinalID();
        }

        public CommonCacheContainer(bool asyncbuild, BuildCacheMethod callback)
        {
            AsyncBuild = asyncbuild;
            Container = new Dictionary<TKey, T>();
            BuildMethod = callback;
            OrdinalID = OrdinalCache.GetObjectGlobalOrdinalID();
        }

        #endregion

        #region 过期设置处理

        public void SetCacheValidity(IExpirableProperty m)
        {
            有效期 = m;
        }

        /// <summary>
        /// Replaces the globally assigned OrdinalID with the numeric value of the document type.
        /// </summary>
        public void SetDocType(DOCTYPE type)
        {
            CacheType = type;
            OrdinalID = (uint)CacheType;
        }

        public void SetCacheReady()
        {
            CacheStatus = CACHESTATUS.BUILDED;
        }

        /// <summary>
        /// Has effect only when no build is done or running: it stamps LastModifed, which is then
        /// later than BuildTime, and sets NEEDREBUILD so the next read rebuilds.
        /// </summary>
        public void SetLastModifed()
        {
            if (CacheStatus == CACHESTATUS.BUILDED || CacheStatus == CACHESTATUS.BUILDING)
                return;

            this.LastModifed = DateTime.Now;
            if (LastModifed > BuildTime)
                CacheStatus = CACHESTATUS.NEEDREBUILD;
        }

        public bool NeedRebuild
        {
            get
            {
                return (LastModifed > BuildTime);
            }
        }

        #endregion

        #region 缓存管理方法

        public void RemoveAllCache()
        {
            Container.Clear();
        }

        public void RemoveCache(TKey key)
        {
            try
            {
                lock (Container)
                {
                    T cache = default(T);
                    if (Container.TryGetValue(key, out cache))
                    {
                        Container.Remove(key);
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Inserts or overwrites the entry for key; a failure is logged together with the key.
        /// </summary>
        public void Add(TKey key, T cache)
        {
            try
            {
                lock (Container)
                {
                    if (Container.ContainsKey(key))
                        Container[key] = cache;
                    else
                        Container.Add(key, cache);
                }
            }
            catch (Exception ex)
            {
                DataProcessorsBase.DumpError(ex, "ObjectKey:" + key.ToString());
            }
        }

        public bool CacheExists(TKey key)
        {
            CheckCache();
            lock (Container) return Container.ContainsKey(key);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="key">key缺省时创建新对象</param>
        /// <returns></returns>
        public T GetCacheObject(TKey key, Predicate<T> callback)
        {
            // Returns the stored object if present; otherwise a new T is offered to callback while
            // the lock is held and stored only if callback returns true. With no callback nothing
            // is stored and default is returned; if callback throws, the error is logged and the
            // new object is stored anyway.
            try
            {
                lock (Container)
                {
                    T cache;
                    if (Container.TryGetValue(key, out cache))
                        return cache;

                    cache = new T();
                    if (callback == null)
                        return default(T);

                    try
                    {
                        if (!callback(cache))
                            return default(T);
                    }
                    catch (Exception ex2)
                    {
                        DataProcessorsBase.DumpError(ex2);
                    }
                    Container.Add(key, cache);
                    return cache;
                }
            }
            catch (Exception ex)
            {
                DataProcessorsBase.DumpError(ex);
            }

            return default(T);
        }
        #endregion

        #region 缓存数据集合处理方法

        public void Invalidate()
        {
            CacheStatus = CACHESTATUS.NEEDREBUILD;
        }

        /// <summary>
        /// Body of an asynchronous build: it passes rebuild true and on failure returns the status
        /// to NEEDREBUILD so a later CheckCache tries again.
        /// </summary>
        void RebuildObjectCacheContainer()
        {
            try
            {
                CacheStatus = CACHESTATUS.BUILDING;
                BuildMethod(this, true);
                CacheStatus = CACHESTATUS.BUILDED;
            }
            catch (Exception ex)
            {
                CacheStatus = CACHESTATUS.NEEDREBUILD;
            }
        }

        /// <summary>
        /// Skipped while a build runs or when no build method was given. The dictionary is emptied
        /// first and then refilled inline or on AsyncThreadQueue; this path does not stamp
        /// BuildTime, and the async branch leaves the status as it is until
        /// RebuildObjectCacheContainer sets BUILDING.
        /// </summary>
        public void Rebuild()
        {
            if (CacheStatus == CACHESTATUS.BUILDING)
                return;

            if (BuildMethod == null)
                return;

            try
            {
                lock (Container) Container.Clear();

                if (AsyncBuild)
                {
                    AsyncThreadQueue.StartAsynchronousMethod(RebuildObjectCacheContainer);
                }
                else
                {
                    BuildMethod(this, CacheStatus == CACHESTATUS.NEEDREBUILD);
                    CacheStatus = CACHESTATUS.BUILDED;
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Most readers call this before each lookup. BuildTime is stamped before the build starts;
        /// in the asynchronous branch the status becomes BUILDING before queuing, so calls arriving
        /// meanwhile return at once and read the dictionary as it currently is. A build that throws
        /// leaves NEEDREBUILD, so the next read tries again.
        /// </summary>
        public void CheckCache()
        {
            if (CacheStatus == CACHESTATUS.BUILDED || CacheStatus == CACHESTATUS.BUILDING)
                return;

            if (BuildMethod == null)
                return;

            try
            {
                BuildTime = DateTime.Now;

                if (AsyncBuild)
                {
                    CacheStatus = CACHESTATUS.BUILDING;
                    AsyncThreadQueue.StartAsynchronousMethod(RebuildObjectCacheContainer);
                }
                else
                {
                    // Captured before the status is overwritten with BUILDING.
                    bool rebuild = CacheStatus == CACHESTATUS.NEEDREBUILD;
                    CacheStatus = CACHESTATUS.BUILDING;
                    BuildMethod(this, rebuild);
                    CacheStatus = CACHESTATUS.BUILDED;
                }
            }
            catch (Exception ex)
            {
                CacheStatus = CACHESTATUS.NEEDREBUILD;
            }
        }

        public List<T> Values
        {
            get
            {
                CheckCache();
                lock (Container) return Container.Values.ToList();
            }
        }

        /// <summary>
        /// Sorts the snapshot list returned by Values, so the dictionary itself is not reordered.
        /// </summary>
        public List<T> GetSortedList(Comparison<T> comparison)
        {
            List<T> list = this.Values;
            list.Sort(comparison);
            return list;
        }

        public bool TryGetValue(TKey key, out T value)
        {
            CheckCache();
            lock (Container) return Container.TryGetValue(key, out value);
        }

        public T TryGetCacheObject(TKey key)
        {
            CheckCache();
            // The build check runs before the null test, so even a null key can trigger a build.
            if (key == null)
                return default(T);

            T item;
            lock (Container)
                if (Container.TryGetValue(key, out item))
                    return item;
            return default(T);
        }

        /// <summary>
        /// Collects matching values into a list sharing this container's expiry object; an
        /// exception from match ends the scan and the items found so far are returned.
        /// </summary>
        public CommonCacheList<T> FindAll(Predicate<T> match)
        {
            CheckCache();
            var objList = new CommonCacheList<T>(有效期);

            try
            {
                foreach (var v in Values)
                    if (match(v))
                        objList.Add(v);
            }
            catch (Exception ex)
            {
            }

            return objList;
        }

        /// <summary>
        /// The new container gets a null build method, so its own CheckCache returns at once and it
        /// never rebuilds; values are added as stored, not cloned.
        /// </summary>
        public CommonCacheContainer<TKey, T> BuildContainer(Predicate<T> match)
        {
            CheckCache();
            var objList = new CommonCacheContainer<TKey, T>(null);

            try
            {
                foreach (var v in Container)
                    if (match(v.Value))
                        objList.Add(v.Key, v.Value);
            }
            catch (Exception ex)
            {
            }

            return objList;
        }

        /// <summary>
        /// Like the overload above, but each matching value is turned into a new M by builder, and
        /// the result keeps the original keys.
        /// </summary>
        public CommonCacheContainer<TKey, M> BuildContainer<M>(Predicate<T> match, CacheBuilder<M> builder) where M : new()
        {
            CheckCache();
            var objList = new CommonCacheContainer<TKey, M>(null);

            try
            {
                foreach (var v in Container)
                    if (match(v.Value))
                    {
                        var m = new M();

                        builder(m, v.Value);
                        objList.Add(v.Key, m);
                    }
            }
            catch (Exception ex)
            {
            }

            return objList;
        }

        /// <summary>
        /// 枚举缓存的所有对象
        /// </summary>
        /// <returns>数目</returns>
        public int NavigatorObjects(Predicate<T> callback)
        {
            return NavigatorObjects(0, 0, callback);
        }

        /// <summary>
        /// 枚举缓存的所有对象, 当callback 返回false 时终止循环
        /// </summary>
        /// <returns>数目</returns>
        public int NavigatorObjects(int start, int total, Predicate<T> callback)
        {
            // start items are skipped and total caps how many are handed to callback, 0 meaning no
            // cap. The count includes the item whose callback returned false, and a callback that
            // throws is ignored while the loop goes on: with start 10 and total 5 over 100 values,
            // items 10 to 14 are visited and 5 is returned; if the third returns false, 3 is
            // returned.
            var count = 0;

            foreach (var Item in Values.Skip(start))
            {
                if (total > 0 && count >= total)
                    break;
                count += 1;

                try
                {
                    if (!callback(Item))
                        break;
                }
                catch (Exception ex)
                {
                }
            }
            return count;
        }
        #endregion
    }

    /// <summary>
    /// A plain List&lt;T&gt; that carries the expiry object of the container it came from;
    /// IsExpired is false when none was given.
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("Count={Count}}")]
    public class CommonCacheList<T> : List<T>, IExpirableProperty where T : new()
    {
        #region 过期设置
        /// <summary>
        /// 过期设置对象
        /// </summary>
        protected IExpirableProperty 有效期;

        public bool IsExpired
        {
            get { return 有效期 != null && 有效期.IsExpired; }
        }
        #endregion

        #region 构造
        public CommonCacheList(IExpirableProperty m)
        {
            有效期 = m;
        }
        #endregion
    }
}
