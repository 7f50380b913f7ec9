/*
 * Measures wall-clock time since construction with DateTime.Now and exposes it as milliseconds,
 * seconds or a TimeSpan. Total, Progress and SkipCount are counters that this class itself never
 * reads.
 */
using System;
using System.Web;

namespace MelraBex
{
    public class PerformanceTimer
    {
        public DateTime m_StartTime;
        public int Total;
        public int Progress;
        public int SkipCount;

        public PerformanceTimer()
        {
            m_StartTime = DateTime.Now;
        }

        public int TotalMilliseconds
        {
            // Truncated to whole milliseconds.
            get { return (int)(DateTime.Now - m_StartTime).TotalMilliseconds; }
        }

        public double TotalSeconds
        {
            get { return (DateTime.Now - m_StartTime).TotalSeconds; }
        }

        public TimeSpan Elapsed
        {
            get { return DateTime.Now - m_StartTime; }
        }
        /// <summary>
        /// Declared without override, so it hides object.ToString and applies only when called
        /// through a PerformanceTimer reference.
        /// </summary>
        public string ToString()
        {
            return Elapsed.ToString();
        }
    }
}
