/*
 * A lazily built, int-keyed cache of named objects. Readers such as Values, the int indexer, First
 * and TryGetValue call CheckCache, which runs the supplied BuildCacheMethod when the status is
 * neither built nor building. Rebuild forces a new build, optionally on a background thread, and
 * SetCache loads a ready list. The status moves from its initial value through BUILDING to
 * BUILDED, and Invalidate or a failed build sets it back to NEEDREBUILD. Add, GetCacheObject,
 * BuildCache and SetCache lock the dictionary; the other members do not.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace MelraBex
{
    [System.Diagnostics.DebuggerDisplay("Count={Count}, BuildTime={BuildTime}, LastModifed={LastModifed}")]
    public class NameCacheContainer<T> where T : INameCacheObject, new()
    {
        /// <summary>
        /// SetContainsObjectData uses this delegate to hand one cached object to the caller.
        /// </summary>
        public delegate void SetDataCallBack(T callback);

        Dictionary<int, T> ObjList;
        BuildCacheMethod BuildMethod;
        CACHESTATUS CacheStatus;
        /// <summary>
        /// This flag only affects Rebuild; CheckCache always builds on the calling thread.
        /// </summary>
        bool AsyncBuild = false;

        DateTime BuildTime;
        /// <summary>
        /// NeedRebuild becomes true once SetLastModifed records a time later than the moment the
        /// last CheckCache build started.
        /// </summary>
        DateTime LastModifed;

        /// <summary>
        /// With a null build method, CheckCache and Rebuild build nothing, so the cache fills only
        /// through Add, Append and SetCache.
        /// </summary>
        public NameCacheContainer()
            : this(null)
        {
        }

        public NameCacheContainer(BuildCacheMethod callback)
        {
            AsyncBuild = false;
            ObjList = new Dictionary<int, T>();
            BuildMethod = callback;
        }

        public NameCacheContainer(bool async, BuildCacheMethod callback)
        {
            AsyncBuild = async;
            ObjList = new Dictionary<int, T>();
            BuildMethod = callback;
        }


        public bool IsCacheReady
        {
            get
            {
                return CacheStatus == CACHESTATUS.BUILDED;
            }
        }

        public void SetLastModifed()
        {
            LastModifed = DateTime.Now;
        }

        public bool NeedRebuild
        {
            get { return LastModifed > BuildTime; }
        }

        public int Count
        {
            get
            {
                return ObjList.Count;
            }
        }

        public List<T> Values
        {
            get
            {
                CheckCache();
                return ObjList.Values.ToList();
            }
        }

        public bool TryGetValue(int key, out T value)
        {
            CheckCache();
            return ObjList.TryGetValue(key, out value);
        }

        /// <summary>
        /// Unlike TryGetValue, this does not call CheckCache, so it never starts a build.
        /// </summary>
        public T TryGetCacheObject(int key)
        {
            T value = default(T);
            if (ObjList.TryGetValue(key, out value))
            {
                return value;
            }
            return default(T);
        }

        /// <summary>
        /// On a miss, a new T goes to the callback and is stored under key only if the callback
        /// returns true. With no callback nothing is created. This method does not call CheckCache.
        /// </summary>
        public T GetCacheObject(int key, Predicate<T> callback)
        {
            try
            {
                lock (ObjList)
                {
                    T value = default(T);
                    if (ObjList.TryGetValue(key, out value))
                    {
                        return value;
                    }

                    value = new T();
                    if (callback == null)
                        return default(T);

                    if (callback(value) == false)
                        return default(T);

                    ObjList.Add(key, value);
                    return value;
                }
            }
            catch (Exception ex)
            {
                DataProcessorsBase.DumpError(ex);
            }

            return default(T);
        }

        public T First
        {
            get
            {
                CheckCache();
                if (ObjList.Count == 0)
                {
                    return default(T);
                }
                // Which item comes first depends on the dictionary's enumeration order, which Sort
                // rearranges.
                return ObjList.Values.ElementAt<T>(0);
            }
        }

        public T this[int key]
        {
            get
            {
                CheckCache();
                T value;
                if (ObjList.TryGetValue(key, out value))
                {
                    return value;
                }
                return default(T);
            }

            // Replaces an existing entry, then calls Add, which does nothing if value.m_RecordID
            // is already present. For a new key, the value is stored under its own m_RecordID, not
            // under key.
            set
            {
                if (ObjList.ContainsKey(key))
                {
                    ObjList[key] = value;
                }

                Add(value);
            }
        }

        public void Add(T item)
        {
            try
            {
                lock (ObjList)
                {
                    // A second object with the same m_RecordID is ignored, so the first one stays.
                    // Exceptions are swallowed.
                    if (ObjList.ContainsKey(item.m_RecordID))
                    {
                        return;
                    }

                    ObjList.Add(item.m_RecordID, item);
                }
            }
            catch (Exception ex)
            {
            }
        }

        public void Append(List<T> list)
        {
            foreach (T item in list)
            {
                Add(item);
            }
        }

        public void SetCache(List<T> list)
        {
            lock (ObjList)
            {
                // Invalidate empties the cache and sets NEEDREBUILD, and Append refills it. Add
                // takes the same lock again, which C# monitors allow. The status is then set to
                // BUILDED, so readers do not start a build.
                Invalidate();
                Append(list);
            }

            CacheStatus = CACHESTATUS.BUILDED;
        }

        public IEnumerator GetEnumerator()
        {
            List<T> temp = Values;
            foreach (T value in temp)
            {
                yield return value;
            }
        }

        /// <summary>
        /// A virtual hook that Invalidate calls after the dictionary is emptied. It does nothing
        /// here.
        /// </summary>
        public virtual void ClearCache()
        {
        }

        public void Invalidate()
        {
            ObjList.Clear();
            ClearCache();
            CacheStatus = CACHESTATUS.NEEDREBUILD;
        }

        /// <summary>
        /// The background rebuild always passes true to the build method.
        /// </summary>
        void RebuildObjectCacheContainer()
        {
            try
            {
                BuildMethod(true);
                CacheStatus = CACHESTATUS.BUILDED;
            }
            catch (Exception ex)
            {
                DataProcessorsBase.DumpError(ex);
                CacheStatus = CACHESTATUS.NEEDREBUILD;
            }
        }

        public void Rebuild()
        {
            // The dictionary is emptied before the null check, so with no build method Rebuild
            // still empties the cache and leaves the status unchanged.
            ObjList.Clear();
            if (BuildMethod == null)
            {
                return;
            }

            // The synchronous build gets true only if the status was NEEDREBUILD. During an
            // asynchronous build the status stays BUILDING, so readers skip CheckCache and see
            // whatever has been filled so far.
            bool rebuild = CacheStatus == CACHESTATUS.NEEDREBUILD;
            CacheStatus = CACHESTATUS.BUILDING;
            try
            {
                if (AsyncBuild)
                {
                    AsyncThreadQueue.StartAsynchronousMethod(RebuildObjectCacheContainer);
                }
                else
                {
                    BuildMethod(rebuild);
                    CacheStatus = CACHESTATUS.BUILDED;
                }
            }
            catch (Exception ex)
            {
                DataProcessorsBase.DumpError(ex);
                CacheStatus = CACHESTATUS.NEEDREBUILD;
            }
        }

        public void CheckCache()
        {
            // Returning on BUILDING also stops a build method that reads Values or the indexer
            // from starting a nested build, because the status is set before the build method is
            // called.
            if (CacheStatus == CACHESTATUS.BUILDED || CacheStatus == CACHESTATUS.BUILDING)
                return;

            if (BuildMethod == null)
            {
                return;
            }

            try
            {
                // The build method gets true when the cache was modified since the last build or
                // was flagged NEEDREBUILD. On a first build with no SetLastModifed call it gets
                // false, because both times still hold their default value.
                bool NeedRebuild = this.NeedRebuild || CacheStatus == CACHESTATUS.NEEDREBUILD;
                // The time is recorded before the build runs, so a SetLastModifed call made during
                // the build still counts as newer.
                BuildTime = DateTime.Now;
                CacheStatus = CACHESTATUS.BUILDING;
                BuildMethod(NeedRebuild);
                CacheStatus = CACHESTATUS.BUILDED;

            }
            catch (Exception ex)
            {
                DataProcessorsBase.DumpError(ex);
                CacheStatus = CACHESTATUS.NEEDREBUILD;
            }
        }

        public bool ContainsKey(int key)
        {
            return ObjList.ContainsKey(key);
        }

        public bool ContainsValue(T key)
        {
            return ObjList.ContainsValue(key);
        }

        public void SetContainsObjectData(int key, SetDataCallBack callback)
        {
            try
            {
                CheckCache();
                T value;
                if (ObjList.TryGetValue(key, out value) == false)
                {
                    return;
                }

                // The callback runs outside any lock, and its exceptions are swallowed.
                callback(value);
            }
            catch (Exception ex)
            {
            }
        }

        public void Sort(Comparison<T> comparison)
        {
            try
            {
                // Rebuilds the dictionary by adding the entries back in sorted order. Only the
                // enumeration order seen by Values and First changes; lookups by key are
                // unaffected.
                List<KeyValuePair<int, T>> cache = ObjList.ToList();
                cache.Sort((objA, objB) => comparison(objA.Value, objB.Value));
                ObjList.Clear();
                foreach (var obj in cache)
                {
                    ObjList.Add(obj.Key, obj.Value);
                }
            }
            catch (Exception ex)
            {
            }
        }

        public List<T> FindObjects(Predicate<T> callback)
        {
            List<T> result = new List<T>();
            try
            {
                foreach (var obj in Values)
                {
                    if (callback(obj))
                    {
                        result.Add(obj);
                    }
                }
            }
            catch (Exception ex)
            {
            }

            return result;
        }

        public int RemoveObjects(Predicate<T> callback)
        {
            int total = 0;
            try
            {
                // Values is a copy, so removing from the dictionary inside the loop is allowed. If
                // the callback throws, the walk stops, and removals already made stay in place.
                foreach (var obj in Values)
                {
                    if (callback(obj))
                    {
                        ObjList.Remove(obj.m_RecordID);
                        total++;
                    }
                }
            }
            catch (Exception ex)
            {
            }

            return total;
        }

        public int NavigatorObjects(Predicate<T> callback)
        {
            return NavigatorObjects(0, 0, callback);
        }

        public int NavigatorObjects(int start, int total, Predicate<T> callback)
        {
            int index = 0;
            // Counts as the ObjectCollections walk does: the item is counted before its callback
            // runs. Start and total limit the walk over a fresh copy made by Values.
            foreach (var obj in Values.Skip(start))
            {
                if (total > 0 && index >= total)
                    break;
                index++;
                try
                {
                    if (callback(obj) == false)
                        break;

                }
                catch (Exception ex)
                {
                }
            }
            return index;
        }

        /// <summary>
        /// Unlike GetCacheObject, the new T is stored before the callback runs and is kept whatever
        /// the callback returns. The callback runs inside the lock.
        /// </summary>
        public T BuildCache(int key, Predicate<T> callback)
        {
            T value;
            lock (ObjList)
            if (ObjList.TryGetValue(key, out value) == false)
            {
                value = new T();
                ObjList.Add(key, value);
                callback(value);
            }

            return value;
        }

    }
}
