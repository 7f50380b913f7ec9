/*
 * Stores IRuntimeCache objects. RuntimeCache<T> wraps a value with its DOCTYPE and a global
 * ordinal taken from OrdinalCache when it is built. RuntimeCacheCollection keeps one entry per
 * DOCTYPE and locks its dictionary for each access. CacheCollection keys entries by OrdinalID,
 * takes no locks, and finds entries by DOCTYPE by scanning its values.
 */
using System.Collections.Generic;
using System.Diagnostics;

namespace MelraBex
{
    public class RuntimeCache<T> : IRuntimeCache
    {
        public uint OrdinalID { get; set; }
        public DOCTYPE CacheType { get; set; }
        public T Cache { get; set; }
        public RuntimeCache(DOCTYPE doctype, T cache)
        {
            CacheType = doctype;
            Cache = cache;
            // The ordinal is taken once at construction, and CacheCollection uses it as the
            // dictionary key.
            OrdinalID = OrdinalCache.GetObjectGlobalOrdinalID();
        }
    }

    [DebuggerDisplay("Count={Container.Count}")]
    public class RuntimeCacheCollection
    {
        protected Dictionary<DOCTYPE, IRuntimeCache> Container = new Dictionary<DOCTYPE, IRuntimeCache>();

        /// <summary>
        /// Returns default(T) (null for reference types) when nothing is stored for the doctype. If
        /// the stored entry is of another type, the cast throws InvalidCastException.
        /// </summary>
        public T GetCache<T>(DOCTYPE doctype)
            where T : IRuntimeCache
        {
            IRuntimeCache objRet;
            lock (Container)
            {
                if (Container.TryGetValue(doctype, out objRet))
                {
                    return (T)objRet;
                }
            }
            return default(T);
        }

        /// <summary>
        /// The callback runs outside the lock, so concurrent misses can each call it, and the later
        /// SetCache replaces the earlier result. The built object is stored under its own
        /// CacheType, not under doctype. That CacheType must therefore equal doctype, or every
        /// later lookup for doctype misses and builds again.
        /// </summary>
        public T GetCache<T>(DOCTYPE doctype, BuilderCallbak<T> callback)
            where T : IRuntimeCache
        {
            IRuntimeCache objRet;
            lock (Container)
            {
                if (Container.TryGetValue(doctype, out objRet))
                {
                    return (T)objRet;
                }
            }
            T objCacheRet = callback();
            SetCache<T>(objCacheRet);
            return objCacheRet;
        }

        /// <summary>
        /// An entry whose CacheType is already present replaces the old one.
        /// </summary>
        public void SetCache<T>(T objeCahe)
            where T : IRuntimeCache
        {
            lock (Container)
            {
                if (Container.ContainsKey(objeCahe.CacheType))
                {
                    Container[objeCahe.CacheType] = objeCahe;
                    return;
                }
                Container.Add(objeCahe.CacheType, objeCahe);
            }
        }
        public void Clear()
        {
            lock (Container)
            {
                Container.Clear();
            }
        }
        /// <summary>
        /// Removing a doctype that is not present does nothing.
        /// </summary>
        public void ResetCache(DOCTYPE doctype)
        {
            lock (Container)
            {
                Container.Remove(doctype);
            }
        }
    }

    [DebuggerDisplay("Count={Container.Count}")]
    public class CacheCollection
    {
        /// <summary>
        /// None of this class's members lock, so callers must serialize any access across threads.
        /// </summary>
        protected Dictionary<uint, IRuntimeCache> Container = new Dictionary<uint, IRuntimeCache>();

        /// <summary>
        /// Linear scan that returns the first entry with a matching CacheType in dictionary
        /// enumeration order. That order is not defined when several entries share a CacheType.
        /// </summary>
        public T GetCache<T>(DOCTYPE doctype) where T : IRuntimeCache
        {
            foreach (IRuntimeCache objRet in Container.Values)
            {
                if (objRet.CacheType == doctype)
                {
                    return (T)objRet;
                }
            }
            return default(T);
        }

        public T GetCache<T>(uint ordinalid)
            where T : IRuntimeCache
        {
            IRuntimeCache objRet;
            if (Container.TryGetValue(ordinalid, out objRet))
            {
                return (T)objRet;
            }
            return default(T);
        }

        /// <summary>
        /// An entry whose OrdinalID is already present replaces the old one.
        /// </summary>
        public void SetCache<T>(T objeCahe)
            where T : IRuntimeCache
        {
            if (Container.ContainsKey(objeCahe.OrdinalID))
            {
                Container[objeCahe.OrdinalID] = objeCahe;
                return;
            }

            Container.Add(objeCahe.OrdinalID, objeCahe);
        }
        public void Clear()
        {
            Container.Clear();
        }
        public void ResetCache(uint ordinalid)
        {
            Container.Remove(ordinalid);
        }
    }
}
