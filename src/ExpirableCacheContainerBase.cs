namespace MelraBex
{
    /// <summary>
    /// 一个cache容器所有公共属性的基类, 其主要接口如下
    ///     - CacheName,
    ///     - CacheLife,
    ///     - UpdateFrequency
    ///     - static symbol EXPIRABLEDDATETIME
    ///     - static void CacheObjectDailyMaintenance()
    ///     - static void ClearAllCache()
    ///     - static void ExpiredCacheUpdateProcess()
    ///     - static void RebuildAllCache()
    /// </summary>
    public abstract class ExpirableCacheContainerBase
    {
        public int CacheCount { get { return GlobalList.Count;  } }

        protected AlarmTimer UpdateTimer;

        /// <summary>
        /// 缓存的名字 - 用于识别当前的缓存容器
        /// </summary>
        public string CacheName { get; set; }

        /// <summary>
        /// 容器中内容的生存周期(以分钟为单位). 
        /// </summary>
        public int CacheLife { get; set; }

        /// The frequency to start a update-thread.
        /// The value '0' means no updating cache thread
        /// The value >= 4 will enable updating cache thread to start on specified minutes.
        /// The updating concerns all un-expired cache objects to be updated in advance.
        /// 
        /// Since the build & init process leads to time spend on the cpu, so even in the case of un-expired status, we also need to buildup the 
        /// cache objecg; it will speeding up the cache object retriving.
        /// 主动更新间隔 - 更新频率必须短于缓存生存周期(CacheLife).
        public int UpdateFrequency { get; set; }

        /// <summary>
        /// 构造函数 - 建议子类都遵循这种形式，避免误操作。
        /// </summary>
        /// <param name="name"></param>
        public ExpirableCacheContainerBase(string name)
        {
            this.CreateTime = System.DateTime.Now;

            CacheName = name;
            lock (GlobalList)
            {
                GlobalList.Add(this);
            }
        }

        public readonly System.DateTime CreateTime;
        public static System.DateTime EXPIRABLEDDATETIME = System.DateTime.Parse("2000-01-01");
        private static System.Collections.Generic.List<ExpirableCacheContainerBase> GlobalList = new System.Collections.Generic.List<ExpirableCacheContainerBase>();

        private static System.Collections.Generic.List<ExpirableCacheContainerBase> SnapshotList()
        {
            lock (GlobalList)
            {
                return new System.Collections.Generic.List<ExpirableCacheContainerBase>(GlobalList);
            }
        }

        /// <summary>
        /// 在一个24小时的周期中，这个函数会被调用一次。主要用于日志数据的清理。
        /// </summary>
        public static void CacheObjectDailyMaintenance()
        {
            try
            {
                PerformanceTimer tm = new PerformanceTimer();

                foreach (ExpirableCacheContainerBase cacheBase in SnapshotList())
                {
                    try
                    {
                        cacheBase.DailyCachePurging();
                    }
                    catch (System.Exception ex)
                    {
                        RequestHistory.RuntimeLogging("DailyCachePurging failed for {0}: {1}", cacheBase.CacheName, ex.Message);
                    }
                }
                RequestHistory.RuntimeLogging("CacheObjectDailyMaintenance TimeSpan: {0} Seconds", tm.TotalSeconds);
            }
            catch (System.Exception)
            {
            }
        }

        public static void CacheObjectHourlyMaintenance()
        {
            try
            {
                PerformanceTimer tm = new PerformanceTimer();

                foreach (ExpirableCacheContainerBase cacheBase in SnapshotList())
                {
                    cacheBase.HourlyCachePurging();
                }

                Utils.ProcessMessage("CacheObjectHourlyMaintenance TimeSpan: {0} Seconds", tm.TotalSeconds);
            }
            catch (System.Exception)
            {
            }
        }


        public static void CacheObjectSemiHourlyMaintenance()
        {
            try
            {
                PerformanceTimer tm = new PerformanceTimer();

                foreach (ExpirableCacheContainerBase cacheBase in SnapshotList())
                {
                    cacheBase.SemiHourlyCachePurging();
                }
                Utils.CacheUpdateLog("CacheObjectSemiHourlyMaintenance TimeSpan: {0} Seconds", tm.TotalSeconds);
            }
            catch (System.Exception)
            {
            }
        }

        /// <summary>
        /// 清除系统中所有缓存对象
        /// </summary>
        public static void ClearAllCache()
        {
            try
            {
                PerformanceTimer tm = new PerformanceTimer();
                foreach (ExpirableCacheContainerBase cacheBase in SnapshotList())
                {
                    try
                    {
                        cacheBase.RemoveAllCache();
                    }
                    catch (System.Exception ex)
                    {
                        RequestHistory.RuntimeLogging("RemoveAllCache failed for {0}: {1}", cacheBase.CacheName, ex.Message);
                    }
                }
                RequestHistory.RuntimeLogging("ClearAllCache TimeSpan: {0} Seconds", tm.TotalSeconds);
            }
            catch (System.Exception)
            {
            }
        }

        public static void ExpiredAllCache(int LastAccesshours, int createhours, ProcessTracker Tracker)
        {
            try
            {
                foreach (ExpirableCacheContainerBase cacheBase in GlobalList)
                {
                    if (cacheBase.CacheLife == 0) continue;
                }
            }
            catch (System.Exception)
            {
            }
        }


        public static void RebuildAllCache(ProcessTracker Tracker)
        {
            try
            {
                PerformanceTimer tm = new PerformanceTimer();

                foreach (ExpirableCacheContainerBase cacheBase in SnapshotList())
                {
                    try
                    {
                        cacheBase.RebuildCache(Tracker);
                    }
                    catch (System.Exception ex)
                    {
                        Utils.CacheUpdateLog("RebuildCache failed for {0}: {1}", cacheBase.CacheName, ex.Message);
                    }
                }

                Utils.CacheUpdateLog("RebuildAllCache TimeSpan: {0} Seconds", tm.TotalSeconds);
            }
            catch (System.Exception)
            {
            }
        }

        /// <summary>
        /// 全局更新缓存对象过程. 被计划任务线程以一张频率触发.
        /// </summary>
        public static void ExpiredCacheUpdateProcess(ProcessTracker Tracker)
        {
            try
            {
                PerformanceTimer tm = new PerformanceTimer();

                foreach (ExpirableCacheContainerBase cacheBase in SnapshotList())
                {
                    if (cacheBase.CacheLife == 0) continue;
                    if (cacheBase.UpdateTimer != null) continue;
                    {
                        // updates all caches which have chance to be expired.
                        // rebuild the cache in advance to ensure the following code is fast enough.
                        try
                        {
                            tm.Progress += cacheBase.UpdateExpiringCache(11);
                        }
                        catch (System.Exception ex)
                        {
                            Utils.CacheUpdateLog("UpdateExpiringCache failed for {0}: {1}", cacheBase.CacheName, ex.Message);
                        }
                    }
                }

                Utils.CacheUpdateLog("ExpiredCacheUpdateProcess(Every 10 Minuts) Total Updated: {0}, TimeSpan: {1} Seconds",
                        tm.Progress, tm.TotalSeconds);
            }
            catch (System.Exception)
            {
            }
        }
        protected void CacheTimerUpdateProcess(ProcessTracker Tracker)
        {
            this.UpdateExpiringCache(UpdateFrequency + 1);
        }

        // 将即将失效的缓存更新.
        /// <summary>
        /// Updates all caches will be expire in specified minutes
        /// </summary>
        /// <param name="minutes">Update caches which will be expired *in such minutes*</param>
        /// <returns>Returns total amount of cache objects to be updated</returns>
        public virtual int UpdateExpiringCache(int minutes) { return 0; }

        /// <summary>
        /// 以下成员函数构造类标记. 主要用作运维监控.
        /// </summary>
        public virtual void DailyCachePurging() { }
        public virtual void SemiHourlyCachePurging() { }
        public virtual void HourlyCachePurging() { }

        public virtual void RemoveAllCache() { }
        public virtual void ExpiredCache(int LastAccesshours, int createhours, ProcessTracker Tracker) { }
        public virtual void RebuildCache(ProcessTracker Tracker) { }
    }
}
