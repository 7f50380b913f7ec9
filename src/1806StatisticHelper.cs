/*
 * Counts events in one-minute buckets over a sliding window of recent minutes. Each bucket is
 * keyed by an integer count of minutes from a fixed base instant, so bucket times are easy to
 * compute. TrafficSummary keeps a plain counter per minute. TrafficStatisticCalculator<T> keeps a
 * pluggable summary object per minute and can merge lists of summaries reported by another
 * calculator. Both use the same indexer: it maps a DateTime to a position relative to StartPoint
 * and appends empty buckets up to that minute. When the list grows past Capacity, the indexer
 * drops the oldest buckets and moves StartPoint forward.
 */
using System;
using System.Collections.Generic;
using System.Linq;
namespace MelraBex
{
    /// <summary>
    /// A single minute bucket of TrafficSummary; TimeOffset is the number of whole minutes since
    /// the shared base minute STARTOFFSET.
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("Time={Time}, Count={TrafficCount}")]
    public class TimeUnit
    {
        //以1分钟为单位,高精度统计,最高统计24小时,实时更新流量.
        public int TimeOffset { get; set; }
        /// <summary>
        /// Turns the bucket back into an absolute time. The sum is a long, so the product is
        /// computed in long arithmetic; offset 0 gives exactly the base instant.
        /// </summary>
        public DateTime Time
        {
            get
            {
                long ticks = (TrafficSummary.STARTOFFSET + this.TimeOffset) * 60 * 1000 * 1000 * 10;
                return new DateTime(ticks);
            }
        }
        public int TrafficCount { get; set; }

        public TimeUnit(int dt)
        {
            this.TimeOffset = dt;
        }
    }

    /// <summary>
    /// TrafficSummary是统计流量的工具类
    /// </summary>
    public class TrafficSummary
    {
        /// <summary>
        /// The number of 100-nanosecond ticks in one minute, 600,000,000, which still fits in an
        /// int before it is widened to long.
        /// </summary>
        public const long MinutesTicks = 60 * 1000 * 1000 * 10;
        /// <summary>
        /// The base instant as a whole-minute count; every TimeOffset and StartPoint is measured
        /// from it.
        /// </summary>
        public static long STARTOFFSET = DateTime.Parse("2013-01-01").Ticks / MinutesTicks;
        /// <summary>
        /// The maximum number of buckets kept; the constructor sets it to Hours * 60, so the
        /// default 24 hours gives 1440.
        /// </summary>
        public int Capacity;
        /// <summary>
        /// The TimeOffset of List[0]. The indexer relies on List[i].TimeOffset == StartPoint + i,
        /// which holds because buckets are only appended with consecutive offsets and are trimmed
        /// from the front.
        /// </summary>
        public int StartPoint;

        public List<TimeUnit> List;
        private object Locker = new object();

        public TrafficSummary()
            : this(24)
        {
        }
        public TrafficSummary(int Hours)
        {
            this.Capacity = Hours * 60;     // original is 10 minute per unit, now is 1 minute per unit
            // Seeds the window with the current minute, so the first bucket is "now" and earlier
            // times have no bucket.
            this.StartPoint = (int)(DateTime.Now.Ticks / MinutesTicks - TrafficSummary.STARTOFFSET);
            this.List = new List<TimeUnit>();
            this.List.Add(new TimeUnit(this.StartPoint));
        }

        public TimeUnit FirstUnit
        {
            get
            {
                if (this.List.Count == 0)
                    return null;
                return this.List[0];
            }
        }

        public TimeUnit LastUnit
        {
            get
            {
                if (this.List.Count == 0)
                    return null;
                return this.List[this.List.Count - 1];
            }
        }
        /// <summary>
        /// Returns the bucket for the minute containing dt and creates any missing buckets up to
        /// it. A dt earlier than the first bucket gives a negative n, and List[n] then throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public TimeUnit this[DateTime dt]
        {
            get
            {
                lock (this.Locker)
                {
                    int n = (int)(dt.Ticks / MinutesTicks - TrafficSummary.STARTOFFSET - this.StartPoint);
                    TimeSpan ts = new TimeSpan(dt.Ticks);
                    int minutes = (int)ts.TotalMinutes;
                    if (n < this.List.Count)
                        return this.List[n];

                    // Appends exactly n - Count + 1 buckets. For example, with Count 3 and n 5, it
                    // adds offsets StartPoint+3 through StartPoint+5, so List[5] exists.
                    for (int i = n - this.List.Count + 1; i > 0; i--)
                    {
                        this.List.Add(new TimeUnit(this.LastUnit.TimeOffset + 1));
                    }
                    // The bucket is taken before trimming, so the caller still gets the requested
                    // bucket even though the list is replaced.
                    TimeUnit ut = this.List[n];
                    // Keeps only the newest Capacity buckets. For example, with Capacity 1440 and
                    // Count 1442, indices 2..1441 are copied and StartPoint advances by 2 minutes.
                    if (this.List.Count > this.Capacity)
                    {
                        List<TimeUnit> plist = new List<TimeUnit>();
                        for (int i = this.List.Count - this.Capacity; i < this.List.Count; i++)
                            plist.Add(this.List[i]);
                        this.List = plist;
                        this.StartPoint = this.List[0].TimeOffset;
                    }
                    return ut;
                }
            }
        }

        /// <summary>
        /// Adds one to the count for dt's minute. The indexer locks the same Locker again, which is
        /// allowed because Monitor locks are re-entrant.
        /// </summary>
        public void SetTraffic(DateTime dt)
        {
            lock (this.Locker)
            {
                this[dt].TrafficCount++;
            }
        }
        public void SetTraffic()
        {
            this.SetTraffic(DateTime.Now);
        }
    }

    //----------------------------------------------------------------------------------------------------

    public class StatisticSummary : IStatisticSummary<StatisticSummary>
    {
        public DateTime Time { get; set; }
        public int Summary { get; set; }

        /// <summary>
        /// The index argument is ignored here; every report adds one to the total.
        /// </summary>
        public void ReportTraffic ( int index )
        {
            this.Summary++;
        }

        /// <summary>
        /// Adds the other summary's total into this one and returns this same instance, so the
        /// caller's object is changed in place.
        /// </summary>
        public StatisticSummary Combine(StatisticSummary Item)
        {
            this.Summary += Item.Summary;
            return this;
        }
    }


    /// <summary>
    /// The generic form of TrafficSummary. Each minute holds a T that decides how reports are
    /// counted and merged, and whole lists of T can be combined from a lower-level calculator.
    /// </summary>
    public class TrafficStatisticCalculator<T> where T : IStatisticSummary<T>, new()
    {
        public const long MinutesTicks = 1 * 60 * 1000 * 1000 * 10;        // one small unit is one minute
        public static long STARTOFFSET = DateTime.Parse("2013-01-01").Ticks / MinutesTicks;     //The start point is 2013-01-01

        public int Capacity;
        public int StartPoint;

        public List<TimeUnit> List;

        public TrafficStatisticCalculator()
        {
            // Fixes the window at 1440 one-minute buckets, and the list starts with the current
            // minute.
            this.Capacity = 1440;
            this.StartPoint = (int)(DateTime.Now.Ticks / MinutesTicks - TrafficStatisticCalculator<T>.STARTOFFSET);
            this.List = new List<TimeUnit>();
            this.List.Add(new TimeUnit(this.StartPoint));
        }

        [System.Diagnostics.DebuggerDisplay("Time={Time}, Summary={Summary}")]
        public sealed class TimeUnit
        {
            //以1分钟为单位,高精度统计,最高统计24小时,实时更新流量.
            public int TimeOffset { get; set; }
            public T Summary { get; set; }
            /// <summary>
            /// Builds an empty summary for a minute and stamps it with that minute's time, so
            /// Combine can later map the summary back to its bucket through its Time.
            /// </summary>
            public TimeUnit(int dt)
            {
                this.Summary = new T();
                this.TimeOffset = dt;
                T summary = this.Summary;
                summary.Time = this.Time;
            }
            public TimeUnit(T item)
            {
                this.Summary = item;
                // Derives the bucket from the item's own Time, truncated to the whole minute
                // containing it.
                this.TimeOffset = (int)(item.Time.Ticks / MinutesTicks - TrafficStatisticCalculator<T>.STARTOFFSET);
            }

            public DateTime Time
            {
                get
                {
                    long ticks = (TrafficStatisticCalculator<T>.STARTOFFSET + this.TimeOffset) * MinutesTicks;
                    return new DateTime(ticks);
                }
            }
        }

        /// <summary>
        /// Returns a new list of the summaries in bucket order, from oldest to newest minute; the
        /// summary objects themselves are the ones held by the buckets.
        /// </summary>
        public List<T> Statistics
        {
            get { return this.List.Select(s => s.Summary).ToList(); }
        }

        public TimeUnit FirstUnit
        {
            get
            {
                if (this.List.Count == 0)
                    return null;
                return this.List[0];
            }
        }

        public TimeUnit LastUnit
        {
            get
            {
                if (this.List.Count == 0)
                    return null;
                return this.List[this.List.Count - 1];
            }
        }
        public TimeUnit this[DateTime dt]
        {
            get
            {
                lock (this.Locker)
                {
                    // Converts dt to a position in List. It works the same way as TrafficSummary's
                    // indexer: missing minutes up to dt are appended, and the oldest buckets are
                    // trimmed past Capacity.
                    int n = (int)(dt.Ticks / MinutesTicks - TrafficStatisticCalculator<T>.STARTOFFSET - this.StartPoint);
                    TimeSpan ts = new TimeSpan(dt.Ticks);
                    int minutes = (int)ts.TotalMinutes;     // this is the index of minute capacity. It is not the key of this time unit.
                    if (n < this.List.Count)
                        return this.List[n];

                    for (int i = n - this.List.Count + 1; i > 0; i--)
                    {
                        this.List.Add(new TimeUnit(this.LastUnit.TimeOffset + 1));
                    }
                    TimeUnit ut = this.List[n];
                    if (this.List.Count > this.Capacity)
                    {
                        List<TimeUnit> plist = new List<TimeUnit>();
                        for (int i = this.List.Count - this.Capacity; i < this.List.Count; i++)     // remove those out of calculation range
                            plist.Add(this.List[i]);
                        this.List = plist;
                        this.StartPoint = this.List[0].TimeOffset;
                    }
                    return ut;
                }
            }
        }

        private object Locker = new object();
        public void ReportTraffic(int index = 0)
        {
            this.ReportTraffic(DateTime.Now, index);
        }

        /// <summary>
        /// Passes index through to the summary for dt's minute, under the lock so that concurrent
        /// reports do not race on the same summary.
        /// </summary>
        public void ReportTraffic(DateTime dt, int index = 0)
        {
            lock (this.Locker)
            {
                this[dt].Summary.ReportTraffic(index);
            }
        }

        public delegate void ReportCallbak<M>(T Statistic, M Object);

        /// <summary>
        /// 报告更新, 将结果传给下级总统计器
        /// </summary>
        /// <param name="Object">object to update, normally is a CPortal_Server, FPortal_Server</param>
        /// <param name="dt">Date and time key</param>
        /// <param name="callbak">For CPortal_Server, it is PortalTraffic, FPortal_Server it is PortalFiberTraffic</param>
        public void ReportTraffic<M>(M Object, DateTime dt, ReportCallbak<M> callbak)
        {
            // The indexer locks only while finding or creating the bucket. The callback then runs
            // on the summary outside the lock.
            TrafficStatisticCalculator<T>.TimeUnit tu = this[dt];
            callbak(tu.Summary, Object);
        }

        public void ReportTraffic<M>(M Object, ReportCallbak<M> callbak)
        {
            TrafficStatisticCalculator<T>.TimeUnit tu = this[DateTime.Now];
            callbak(tu.Summary, Object);
        }

        /// <summary>
        /// 报告更新, 与下级总统计器的统计结果进行合并
        /// </summary>
        /// <param name="report">statistics reported by the lower level calculator</param>
        public void Combine(List<T> report)
        {
            try
            {
                // A null or empty report leaves the calculator unchanged.
                if (report == null || report.Count == 0)
                    return;

                T rpt = report[0];
                lock (this.Locker)
                {
                    // The report starts inside the current window, so each item is merged into its
                    // own minute. Items older than the first bucket are skipped, and later items
                    // extend the window through the indexer.
                    if (rpt.Time >= this.FirstUnit.Time)
                    {
                        foreach (T item in report)
                        {
                            if (item.Time < this.FirstUnit.Time)
                                continue;
                            TimeUnit tu = this[item.Time];
                            tu.Summary.Combine(item);
                        }
                        return;
                    }

                    // The report reaches back before the window, so the list is rebuilt starting
                    // at the report's first minute. This assumes the report holds one item per
                    // consecutive minute in ascending order, because the later indexer lookups
                    // compute positions as offset minus StartPoint.
                    List<TimeUnit> items = this.List;
                    this.List = new List<TimeUnit>();
                    this.StartPoint = (int)(rpt.Time.Ticks / MinutesTicks - TrafficStatisticCalculator<T>.STARTOFFSET);
                    foreach (T item in report)
                    {
                        TimeUnit nu = new TimeUnit((int)(item.Time.Ticks / MinutesTicks - TrafficStatisticCalculator<T>.STARTOFFSET));
                        // Each rebuilt bucket starts from a fresh T and merges the reported item
                        // into it, so the reported object is not stored directly.
                        nu.Summary = nu.Summary.Combine(item);
                        this.List.Add(nu);
                    }
                    //recover the items which are out of the timestamp of the summary
                    foreach (TimeUnit i in items)
                    {
                        // Re-merges the old buckets into the rebuilt list. For example, with new
                        // buckets for minutes 95..104, the old bucket for minute 100 lands at
                        // index 5 and old minutes past 104 are appended. An empty list makes
                        // FirstUnit null, and the resulting exception is swallowed by the catch.
                        if (i.Time < this.FirstUnit.Time)
                            continue;
                        TimeUnit ut = this[i.Time];
                        ut.Summary = ut.Summary.Combine(i.Summary);
                    }
                }
            }
            catch (Exception) {}
        }
    }
}
