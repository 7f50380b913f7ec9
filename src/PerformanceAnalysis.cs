/*
 * Collects request timings into one overall PerformanceInfo and one PerformanceInfo per
 * lower-cased category, then renders them as HTML. Callers report either a duration or a start
 * time through AddRequest. AddRequest hands the update to a delegate invoked with BeginInvoke.
 * AddRequestAsync then updates the overall and per-category records under a lock on RequestHist,
 * and it can also insert slow requests into a PerformanceLogs table. The report methods first call
 * UpdateMeasureArray on the overall record, then read the same records, copying the category
 * dictionary under the same lock before sorting it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Serialization;

namespace MelraBex
{
    public class PerformanceAnalysis
    {
        public DateTime StartTime;
        /// <summary>
        /// Besides holding the totals, this instance is the lock object that guards both it and
        /// PerformanceHist.
        /// </summary>
        PerformanceInfo RequestHist; //总数据统计
        /// <summary>
        /// Keyed by lower-cased category; entries are created on first use and removed only by
        /// Reset.
        /// </summary>
        Dictionary<string, PerformanceInfo> PerformanceHist;
        bool SaveLogs;
        /// <summary>
        /// Passed to every PerformanceInfo; the report prints it as the number of minutes in the
        /// current period.
        /// </summary>
        int MeasureArraySize;

        public int TotalRequest { get { return RequestHist.TotalRequest; } }
        public int CurrentPeriodTotalRequest { get { return RequestHist.CurrentPeriodTotalRequest; } }
        public DateTime PeriodStart { get { return RequestHist.PeriodStart; } }
        public DateTime LastAccess { get { return RequestHist.LastAccess; } }


        /// <summary>
        /// Sizes below 2 fall back to 5, so 0 or 1 yields 5. The overall record gets an empty
        /// category name.
        /// </summary>
        public PerformanceAnalysis(bool savelog, int measurearraysize)
        {
            SaveLogs = savelog;
            MeasureArraySize = measurearraysize;
            if (MeasureArraySize < 2)
                MeasureArraySize = 5;

            StartTime = DateTime.Now;
            RequestHist = new PerformanceInfo("", MeasureArraySize);
            PerformanceHist = new Dictionary<string, PerformanceInfo>();
        }

        /// <summary>
        /// Restarts all statistics: a new StartTime, the overall record reset in place, and every
        /// per-category record dropped.
        /// </summary>
        public void Reset()
        {
            StartTime = DateTime.Now;
            RequestHist.Reset();
            PerformanceHist.Clear();
        }
        /// <summary>
        /// The time since start is truncated to whole milliseconds. A start time in the future
        /// gives a negative value, which the other overload discards.
        /// </summary>
        public void AddRequest(string Category, DateTime start, int GroupID, string DebugInfo)
        {
            TimeSpan span = DateTime.Now - start;
            AddRequest(Category, (int)span.TotalMilliseconds, GroupID, DebugInfo);
        }

        /// <summary>
        /// Negative durations are ignored. The update is queued with BeginInvoke with no callback
        /// and no EndInvoke, so this returns before the statistics change.
        /// </summary>
        public void AddRequest(string Category, int TimeSpan, int GroupID, string DebugInfo)
        {
            if (TimeSpan < 0)
                return;

            AddRequestAsyncDelegate func = new AddRequestAsyncDelegate(AddRequestAsync);
            func.BeginInvoke(Category, TimeSpan, GroupID, DebugInfo, null, null);
        }

        delegate void AddRequestAsyncDelegate(string Category, int TimeSpan, int GroupID, string DebugInfo);
        /// <summary>
        /// Runs on the delegate's worker thread. A null category throws at ToLower, and the catch
        /// swallows it, so nothing is recorded. Every exception, including a failed log insert, is
        /// discarded.
        /// </summary>
        public void AddRequestAsync(string Category, int TimeSpan, int GroupID, string DebugInfo)
        {
            try
            {
                Category = Category.ToLower();
                // Both records change under the same lock that GetPerformanceReport takes when it
                // copies the dictionary values.
                lock (RequestHist)
                {
                    RequestHist.AddRequest(TimeSpan);
                    PerformanceInfo PInfo;
                    if (!PerformanceHist.TryGetValue(Category, out PInfo))
                    {
                        PInfo = new PerformanceInfo(Category, MeasureArraySize);
                        PerformanceHist.Add(Category, PInfo);
                    }
                    PInfo.AddRequest(TimeSpan);
                }
                // A request is persisted only when it took over 2000 ms, logging was enabled in
                // the constructor, and a page-log connection string is set. This runs outside the
                // lock.
                if (SaveLogs && TimeSpan > 2000 && !String.IsNullOrEmpty(DataProcessorsBase.m_PageLogConnectionString))
                {
                    using (BzObject obj = new BzObject(new ProcessHandle((WebPageLib)null, DataProcessorsBase.m_PageLogConnectionString)))
                    {
                        obj.AddItem("Name", Category);
                        obj.AddItem("TimeSpan", (int)TimeSpan);
                        obj.AddItem("GroupID", GroupID);
                        if (DebugInfo != null)
                            obj.AddItem("DebugInfo", DebugInfo);
                        obj.Insert("PerformanceLogs");
                    }
                }
            }
            catch (Exception)
            {
            }
        }
        public double GetAverageTimeSpan()
        {
            return RequestHist.AverageTimeSpan;
        }
        public double GetCurrentPeriodAverageTimeSpan()
        {
            return RequestHist.CurrentPeriodAverageTimeSpan;
        }
        public double GetBusyScore()
        {
            return RequestHist.CurrentPeriodBusyScore;
        }
        /// <summary>
        /// The span ids end with prefix, so several fragments can sit on one page with distinct
        /// ids. Average and count are all-time, but the busy score shown is the current-period one.
        /// </summary>
        public string GetPerformanceInfo(String prefix)
        {
            RequestHist.UpdateMeasureArray();
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("Average is <span id=\"MILLISECONDS{3}\">{0}</span> ms on <span id=\"REQUESTS{3}\">{1}</span> requests (<span id=\"BUSYSCORE{3}\">{2:0.00}</span> 次/每秒)",
                (int)GetAverageTimeSpan(), TotalRequest, GetBusyScore(), prefix);
            return sb.ToString();
        }

        /// <summary>
        /// Same markup as GetPerformanceInfo, but with the current-period average and request
        /// count.
        /// </summary>
        public string GetCurrentPeriodPerformanceInfo(String prefix)
        {
            RequestHist.UpdateMeasureArray();
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("Average is <span id=\"MILLISECONDS{3}\">{0}</span> ms on <span id=\"REQUESTS{3}\">{1}</span> requests (<span id=\"BUSYSCORE{3}\">{2:0.00}</span> 次/每秒)",
                (int)GetCurrentPeriodAverageTimeSpan(), CurrentPeriodTotalRequest, GetBusyScore(), prefix);
            return sb.ToString();
        }
        /// <summary>
        /// Builds the header line, the current-period and all-time summaries, and the overall
        /// record's detail grid. It ends with a grid whose first row, "---", holds overall totals,
        /// followed by one row per category sorted by name.
        /// </summary>
        public string GetPerformanceReport()
        {
            RequestHist.UpdateMeasureArray();
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("<br>Current Time:{0}, LastAccess: {1}, PeriodStart: {2}&nbsp;&nbsp;&nbsp; {3} 页/每秒, 以下数据统计始于:{4}<br><br>", DateTime.Now.ToString(), LastAccess, PeriodStart, GetBusyScore().ToString("0.00"), StartTime);
            sb.AppendFormat("{0}, from: {1} (CurrentPeriod {2} Mins) <br>", GetCurrentPeriodPerformanceInfo(""), PeriodStart, MeasureArraySize);
            sb.AppendFormat("{0}, from: {1} <br><br>", GetPerformanceInfo(""), StartTime);
            sb.Append(RequestHist.PerformanceDetail);
            sb.Append("<br>");

            PerformanceInfo[] Snapshot;
            // Copying under the lock keeps the later sort from enumerating the dictionary while
            // AddRequestAsync adds entries to it.
            lock (RequestHist)
                Snapshot = PerformanceHist.Values.ToArray();
            var Data = from obj in Snapshot
                       orderby obj.Category
                       select new { link = obj.Category, n = obj.TotalRequest, a = obj.AverageTimeSpan, m = obj.MaxTimeSpan };

            // This row's anonymous type must match the category rows in property names, order and
            // types; otherwise Concat cannot join the two sequences.
            var Data2 = new[] { new {
                                     link = "---",
                                     n = TotalRequest,
                                     a = GetAverageTimeSpan(),
                                     m = RequestHist.MaxTimeSpan,
                                 } }.Concat(Data);

            InlineGridView grid = new InlineGridView("PerformanceReport", true);
            grid.FontSize = "13pt";
            sb.Append(grid.GetHTMLString(Data2));
            return sb.ToString();
        }
    }
}
