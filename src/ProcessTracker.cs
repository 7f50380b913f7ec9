/*
 * Keeps a static, shared registry of batch job trackers: a tracker joins it when constructed with
 * tracking on and leaves when ProcessEnd is called, and both steps lock the list. Each tracker
 * stores its totals and start time. The processed count and the timing checkpoints are kept in its
 * own ProcessTimeSpan, created in the constructor. Progress text, status text and interval checks
 * are all computed on demand from these values and the time elapsed since construction.
 */
using System;
using System.Threading;
using System.Collections.Generic;

namespace MelraBex
{
    [System.Diagnostics.DebuggerDisplay("Name={ProcessName}, Status={Status}")]
    public class ProcessTracker
    {
        public const string TRACKERBACKGROUND = "Background";
        public static int ActiveCount { get { return ProcessTrackerList.Count; } }
        public static List<MelraBex.ProcessTracker> ProcessTrackerList = new List<ProcessTracker>();
        /// <summary>
        /// Shared by all instances and advanced only through Interlocked.Increment, so IDs are
        /// unique across threads, starting at 1.
        /// </summary>
        private static int ObjectCounter = 0;
        public string ProcessName { get; set; }
        public int ObjectID { get; set; }
        public int ProcessTotal { get; set; }           //要處理的筆數
        public int ProcesedCount                        //已處理的筆數
        {
            // The count is stored in the ProcessTimeSpan, so it is read and written through that
            // object.
            get { return TimeSpan.ProcesedCount; }
            set { TimeSpan.ProcesedCount = value; }
        }
        public DateTime StartTime { get; set; }         //開始時間
        public List<string> Message { get; set; }
        public bool CancelProcess { get; set; }
        public int ProcessInterval { get; set; }        //處理間隔
        public ProcessTimeSpan TimeSpan { get; set; }   //時間檢查點
        public TimeSpan LiveTime { get { return DateTime.Now - StartTime; } }
		
        public ProcessTracker(string name) : this (name, true)
        {
        }
		
        public ProcessTracker(string name, bool tracking)
        {
            ObjectID = Interlocked.Increment(ref ObjectCounter);
            StartTime = DateTime.Now;
            ProcessName = name;
            TimeSpan = new ProcessTimeSpan(name);
            try
            {
                if (tracking)
                {
                    // Locks the list itself; ProcessEnd takes the same lock before removing.
                    lock (ProcessTrackerList)
                        ProcessTrackerList.Add(this);
                }
            }
            catch (Exception)
            {
            }
        }

        //設定該程式結束
        public void ProcessEnd()
        {
            try
            {
                lock (ProcessTrackerList)
                    ProcessTrackerList.Remove(this);
            }
            catch (Exception)
            {
            }
        }

        //設定Progress Message訊息
        public string ProgressMessage
        {
            get
            {
                // With no total, a negative count shows only elapsed seconds, with fractions;
                // otherwise whole seconds are shown. For example, total 200, count 50 and 12.7 s
                // give "Progress: 50 / 200, Elapsed: 12".
                if (ProcessTotal == 0)
                {
                    if (ProcesedCount<0)
                        return String.Format("Elapsed: {0}", this.LiveTime.TotalSeconds);
                    else
                        return String.Format("Procesed: {0}, Elapsed: {1}", this.ProcesedCount, (int)this.LiveTime.TotalSeconds);
                }
                else
                    return String.Format("Progress: {0} / {1}, Elapsed: {2}", this.ProcesedCount, this.ProcessTotal, (int)this.LiveTime.TotalSeconds);
            }
        }
		
        //傳回Process狀態
        public string Status
        {
            get
            {
                // Memory is formatted with thousands separators, and elapsed time uses the
                // TimeSpan's default text.
                return String.Format("【{0}({1}) Memory: {2:N0} Elapsed: {3}】", 
                    this.ProcessName, this.ObjectID, Utils.GetMemoryUsage(), this.LiveTime.ToString());
            }
        }
		
        public bool IsXMinuteEvent(int Minutes)
        {
            if (ProcessInterval == 0)
                return false;
            // Records expected per period, taking ProcessInterval as milliseconds per record. For
            // example, 5 minutes at 500 gives 600, so the result is true at counts 1, 601, 1201
            // and so on.
            int intervalX = Minutes * 60 * 1000 / ProcessInterval;
            // Guards the modulo below when the interval is longer than the whole period.
            if (intervalX == 0)
                return false;
            if (ProcesedCount % intervalX == 1 % intervalX)
                return true;
            return false;
        }
		
        //加入執行時間點
        public void AddCheckPoint(string fmt, params object[] val)
        {
            if (TimeSpan == null)
                return; 
            TimeSpan.AddCheckPoint(fmt, val);
        }

        public int TotalMilliseconds
        {
            get
            {
                // Returns 0 instead of failing when no ProcessTimeSpan is set.
                if (TimeSpan == null)
                    return 0;
                return TimeSpan.TotalMilliseconds;
            }
        }
    }
}
