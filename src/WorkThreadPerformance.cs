/*
 * Keeps all-time totals together with a sliding window of one-minute PerformanceMeasurement slots.
 * AddMeasureVolume goes through the Calculator property, which advances the window to the current
 * minute and returns the slot to add into. UpdateMeasureArray advances the window without adding
 * anything. The remaining properties derive averages, rates, the idle share and an HTML detail
 * grid from the totals and the slots.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Xml.Serialization;

namespace MelraBex
{
    public sealed class WorkThreadPerformance
    {
        public const int DEFAULTMEASUREARRAY = 5;
        /// <summary>
        /// Shared by all instances and incremented atomically, giving each instance a distinct
        /// ObjectID.
        /// </summary>
        private static int ObjectCounter;
        public int ObjectID { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime LastAccess { get; set; }
        public int TotalProcessCount { get; set; }
        public double TotalTimeSpan { get; set; }
        /// <summary>
        /// A value of 0 or less disables timeout counting.
        /// </summary>
        public double TimeoutLimit { get; set; }
        public int TimeoutCount{ get; set; }
        public int MaxTimeSpan { get; set; }
        /// <summary>
        /// Ring of one-minute slots: the slot for minute offset m since StartTime lives at index m
        /// % MeasureArraySize.
        /// </summary>
        PerformanceMeasurement[] MeasureArray;
        /// <summary>
        /// Minute offset from StartTime that the newest slot covers.
        /// </summary>
        int CurrentIndexOffset; //记录已经统计到的时间点
        int MeasureArraySize; 

        public WorkThreadPerformance()
            : this(DEFAULTMEASUREARRAY)
        {
        }

        /// <summary>
        /// Sizes below 2 fall back to 5, and every slot starts at the current time.
        /// </summary>
        public WorkThreadPerformance(int measurearraysize)
        {
            ObjectID = Interlocked.Increment(ref ObjectCounter);
            StartTime = DateTime.Now;
            MeasureArraySize = measurearraysize;
            if (MeasureArraySize < 2)
                MeasureArraySize = DEFAULTMEASUREARRAY;
            MeasureArray = new PerformanceMeasurement[MeasureArraySize];
            for (int i = 0; i < MeasureArraySize; ++i)
                MeasureArray[i] = new PerformanceMeasurement();
        }

        public TimeSpan LiveTime { get { return DateTime.Now - StartTime; } }
        public int CurrentPeriodTotalRequest { get { return MeasureArray.Sum(w => w.ProcessCount); } }
        /// <summary>
        /// Total milliseconds, cast to int, divided by the total count across all slots; 0 when the
        /// window is empty.
        /// </summary>
        public int CurrentPeriodAverageTimeSpan { get { int total = MeasureArray.Sum(w => w.ProcessCount); if (total == 0) return 0; return (int)MeasureArray.Sum(w => w.TotalTimeSpan) / total;; } }
        /// <summary>
        /// TotalTimeSpan is cast to int before dividing, so the result is truncated integer
        /// division.
        /// </summary>
        public int AverageTimeSpan { get { if (TotalProcessCount == 0) return 0; return (int)TotalTimeSpan / TotalProcessCount; } }
        public double AverageTraffic  {get{
                    // Requests per second since StartTime, counting whole seconds; under one
                    // second gives 0.
                    int TotalSeconds = (int)LiveTime.TotalSeconds;
                    if (TotalSeconds == 0)
                        return 0;
                                                return TotalProcessCount / (double)(TotalSeconds); }  }
        /// <summary>
        /// Time since the oldest slot's start, i.e. the span the window actually covers.
        /// </summary>
        public TimeSpan CurrentPeriod { get { var p15 = MeasureArray.OrderBy(obj => obj.StartTime).FirstOrDefault(); return DateTime.Now - p15.StartTime; } }
        /// <summary>
        /// Requests per second over that span; a zero span is treated as one second.
        /// </summary>
        public double CurrentPeriodBusyScore { get { var Seconds = CurrentPeriod.TotalSeconds; if (Seconds == 0 ) Seconds = 1; return CurrentPeriodProcessCount / Seconds; } }
        public double CurrentPeriodTimeSpan { get { return MeasureArray.Sum(obj => obj.TotalTimeSpan); } }
        public int CurrentPeriodProcessCount { get { return MeasureArray.Sum(obj => obj.ProcessCount); } }

        public List<PerformanceMeasurement> SortArray
        {
            get { return MeasureArray.OrderBy(obj => obj.StartTime).ToList(); }
        }


        /// <summary>
        /// A weighted rate. Slots are sorted oldest first, and slot i gets weight (i+1)*10, so
        /// newer minutes count more. Each slot's span runs to the next slot's start, or to now for
        /// the newest. Example: 60 s with 20 requests, then 30 s with 15, gives 500/1200, about
        /// 0.42 per second.
        /// </summary>
        public double CurrentPeriodAccessTraffic
        {
            get
            {
                int ProcessedVolume = 0;
                double SpanSeconds = 0;
                var sortedarray = SortArray;
                for (int i = 0; i < sortedarray.Count; ++i)
                {
                    var m = sortedarray[i];
                    double Span;
                    if (i == sortedarray.Count - 1)
                        Span = m.LiveTime.TotalSeconds;
                    else
                        Span = (sortedarray[i + 1].StartTime - m.StartTime).TotalSeconds;
                    SpanSeconds += Span * (i + 1) * 10;
                    ProcessedVolume += m.ProcessCount * (i + 1) * 10;
                }

                if (SpanSeconds == 0)
                    return 0;

                return ProcessedVolume / SpanSeconds;
            }
        }

        /// <summary>
        /// Clears the totals and replaces every slot; TimeoutLimit and LastAccess keep their
        /// values.
        /// </summary>
        public void Reset()
        {
            TotalTimeSpan = 0;
            TimeoutCount = 0;
            MaxTimeSpan = 0;
            TotalProcessCount = 0;
            StartTime = DateTime.Now;
            for (int i = 0; i < MeasureArraySize; ++i)
                MeasureArray[i] = new PerformanceMeasurement();
        }
        //PerformanceInfo Requests/Second
        public double CurrentPeriodAccessTrafficAverage
        {
            get
            {
                // An unweighted rate over the window. Spans under one second give 0 rather than
                // using the busy score's one-second floor.
                double SpanSeconds = CurrentPeriod.TotalSeconds;
                if (SpanSeconds < 1)
                    return 0;
                return CurrentPeriodProcessCount / SpanSeconds;
            }
        }

        public string PerformanceDetail
        {
            get
            {
                // One row per slot in array order: n is the slot's minute offset from StartTime, i
                // is the index it maps to, and a is the truncated average duration.
                var Data = from uri in MeasureArray
                           select new
                           {
                               k = uri.StartTime,
                               n = (int)((uri.StartTime.Ticks - StartTime.Ticks) / TimeSpan.TicksPerMinute)  ,
                               i = (int)((uri.StartTime.Ticks - StartTime.Ticks) / TimeSpan.TicksPerMinute) % MeasureArraySize,
                               t = uri.TotalTimeSpan,
                               c = uri.ProcessCount,
                               a = uri.ProcessCount == 0 ? 0 : (int)((uri.TotalTimeSpan)/ uri.ProcessCount),
                           };

                InlineGridView grid = new InlineGridView("PerformanceDetail", true);
                grid.FontSize = "13pt";
                return grid.GetHTMLString(Data);
            }
        }

        public string MeasurePeriod
        {
            get
            {
                var timespan = CurrentPeriod;
                return String.Format("{0:D2}:{1:D2}:{2:D2}", timespan.Hours, timespan.Minutes, timespan.Seconds);
            }
        }

        /// <summary>
        /// Start time of the oldest slot.
        /// </summary>
        public DateTime PeriodStart { get { return MeasureArray.OrderBy(obj => obj.StartTime).FirstOrDefault().StartTime; } }

        /// <summary>
        /// Percentage of the window span not covered by recorded work, clamped at 0; it uses the
        /// same formula as PerformanceMeasurement.IdleRate, applied over all slots.
        /// </summary>
        public float IdleRate
        {
            get
            {
                double d = CurrentPeriod.TotalMilliseconds;
                if (d == 0)
                    return 0;
                double l = d - CurrentPeriodTimeSpan;
                if (l < 0)
                    l = 0;
                return (float)(l * 100 / d);
            }
        }

        //移动时间点
        public void UpdateMeasureArray()
        {
            // Reading Calculator advances the window; the returned slot is not needed here.
            var m = Calculator;
        }

        
        /// <summary>
        /// If CurrentIndexOffset is already the current minute, nothing changes. If
        /// MeasureArraySize or more minutes have passed, every slot is replaced. Otherwise each
        /// skipped minute's slot is replaced in turn. Example with size 5: moving from offset 3 to
        /// 6 renews indices 4, 0 and 1 (minutes 4, 5, 6) and returns index 1.
        /// </summary>
        public PerformanceMeasurement Calculator
        {
            get
            {
                //计算所处的时间区间
                int previousoffset = CurrentIndexOffset;     //该统计周期开始时间至上一个时间点经历的时间分钟数
                int CurrentMinutesOffset = (int)((DateTime.Now.Ticks - StartTime.Ticks) / TimeSpan.TicksPerMinute); //该统计周期至今天经历的时间分钟数
                int CurseIndex = CurrentMinutesOffset %  MeasureArraySize;
                if (CurrentMinutesOffset - previousoffset >= MeasureArraySize)
                {
                    // In this full reset every slot shares one start time, so CurrentPeriod
                    // restarts from the current minute.
                    for (int i = 0; i < MeasureArraySize; ++i)
                        MeasureArray[i] = new PerformanceMeasurement(StartTime.AddMinutes(CurrentMinutesOffset));
                    CurrentIndexOffset = CurrentMinutesOffset;
                }
                else if (CurrentMinutesOffset != previousoffset)
                {
                    while (previousoffset < CurrentMinutesOffset)
                    {
                        ++previousoffset;
                        int index = previousoffset % MeasureArraySize;
                        MeasureArray[index] = new PerformanceMeasurement(StartTime.AddMinutes(previousoffset));
                    }
                    CurrentIndexOffset = CurrentMinutesOffset;
                }

                return MeasureArray[CurseIndex];
            }
        }


        /// <summary>
        /// Advances the window and adds into the current minute's slot, then updates the totals.
        /// MaxTimeSpan keeps the truncated int of the largest duration seen.
        /// </summary>
        public void AddMeasureVolume(double Milliseconds)
        {
            Calculator.AddMeasureVolume(Milliseconds);
            TotalTimeSpan += Milliseconds;
            TotalProcessCount++;
            if (TimeoutLimit > 0 && Milliseconds > TimeoutLimit)
                TimeoutCount++;

            if (MaxTimeSpan < Milliseconds)
                MaxTimeSpan = (int)Milliseconds;

            LastAccess = DateTime.Now;
        }

    }

}
