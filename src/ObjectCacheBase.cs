/*
 * Keeps a string-keyed dictionary that a caller-supplied builder, run from an AlarmTimer, can
 * rebuild periodically. Each successful build swaps in the whole new dictionary and records the
 * build's start time in an ObjectAging, which IsCacheReady and BuildTime read. A failed build, or
 * one that returns null, leaves the previous dictionary in place. Code that fills Cache by hand
 * should call SetBuildTime so the cache is reported as ready.
 */
using System;
using System.Collections.Generic;


namespace MelraBex
{
    //--------------------------------------------------------
    //      ObjectCache
    //--------------------------------------------------------

    public class ObjectCacheBase<T> : IDisposable
    {
        public delegate Dictionary<string, T> BuildCacheMethod();

        private AlarmTimer Trigger;
        private ObjectAging Aging;
        private Dictionary<string, T> _cache;

        private BuildCacheMethod CallbackBuilder;
        private bool _disposed;
        public Dictionary<string, T> Cache
        {
            get
            {
                return _cache;
            }
            set
            {
                _cache = value;
            }
        }
        public int Count
        {
            get
            {
                return this.Cache.Count;
            }
        }

        public DateTime BuildTime
        {
            get
            {
                if (Aging == null)
                    return new DateTime();
                return Aging.Time;
            }
        }

        public bool IsCacheReady
        {
            get
            {
                if (Aging == null)
                    return false;
                return true;
            }
        }

        public string CacheInfo
        {
            get
            {
                return string.Format("BuiltTime: {0}, Count: {1}", BuildTime, Count);
            }
        }

        public void Dispose()
        {
            _disposed = true;
            IDisposable timer = Trigger as IDisposable;
            if (timer != null)
                timer.Dispose();
            Trigger = null;
        }

        public ObjectCacheBase()
        {
            _cache = new Dictionary<string, T>();
        }


        /// <summary>
        /// Without a callback nothing is scheduled. With a callback and a non-positive interval,
        /// the builder is stored but BuildCache must be called directly.
        /// </summary>
        public ObjectCacheBase(int Interval, BuildCacheMethod callback)
        {
            _cache = new Dictionary<string, T>();
            if (callback != null)
            {
                CallbackBuilder = callback;   

                if (Interval > 0)
                    Trigger = new AlarmTimer("", new AlarmTimer.UseEventHandler(BuildCache), Interval);
            }
        }


        public void SetBuildTime()
        {
            Aging = new ObjectAging();
        }

        
        //--------------------------------------------------
        //	Method for Timer used
        //--------------------------------------------------
        public void BuildCache(ProcessTracker Tracker)
        {
            if (_disposed)
                return;
            try
            {
                // The time is taken before building, so BuildTime marks when the build started
                // rather than when it finished.
                DateTime newbegin = DateTime.Now;                
                Dictionary<string,T> tempList = CallbackBuilder();
                if (tempList != null)
                {
                    // The dictionary is replaced, not merged, so keys missing from the new build
                    // disappear from the cache.
                    _cache = tempList;
                    Aging = new ObjectAging(newbegin);
                }
            }
            catch (Exception) { };//不做任何處理(繼續使用之前的cache)
        }
        //--------------------------------------------------
        //      Method directly call 
        //--------------------------------------------------
        public T GetCacheObjec(string key)
        {
            // A missing key returns default(T), for example null for reference types, so a miss
            // and a stored default value look the same.
            T obj;
            if (Cache.TryGetValue(key, out obj))
                return obj;
            return default(T);
        }
    }
}
