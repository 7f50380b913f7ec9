/*
 * Accumulates the request count and total milliseconds of work for one time slot that starts at
 * StartTime. From these it derives the average duration and the share of the slot's elapsed time
 * not covered by recorded work.
 */
using System;
using System.Diagnostics;
using System.Web;
using System.Xml.Serialization;

namespace MelraBex
{
    [DebuggerDisplay("StartTime={StartTime}, TotalTimeSpan={TotalTimeSpan}, Count={ProcessCount}")]
    public sealed class PerformanceMeasurement
    {
        public DateTime StartTime { get; set; }
        public int ProcessCount { get; set; }
        public double TotalTimeSpan { get; set; }
        /// <summary>
        /// Truncated integer average; it is 0 when nothing was recorded, which avoids dividing by
        /// zero.
        /// </summary>
        public int Average { get { return ProcessCount == 0 ? 0 : (int)(TotalTimeSpan / ProcessCount); } }

        //每项业务统计数据的实际统计时长
        public TimeSpan LiveTime { get { return DateTime.Now - StartTime; } }
        //该PerformanceMeasurement代表的时间范围内的闲置比例
        public float IdleRate
        {
            // Example: 60000 ms alive with 15000 ms recorded gives 75. When concurrent work sums
            // above the elapsed time, the idle time is clamped to 0.
            get
            {
                double d = LiveTime.TotalMilliseconds;
                if (d == 0)
                    return 0;
                double l = d - TotalTimeSpan;
                if (l < 0)
                    l = 0;
                return (float)(l * 100 / d); 
            }
        }

        public PerformanceMeasurement(DateTime dt)
        {
            StartTime = dt;
        }

        public PerformanceMeasurement()
        {
            StartTime = DateTime.Now;
        }

        public void AddMeasureVolume(double Milliseconds)
        {
            TotalTimeSpan += Milliseconds;
            ProcessCount ++;
        }
    }
}
