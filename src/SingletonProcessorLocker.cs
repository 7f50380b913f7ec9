/*
 * A named guard that lets only one run of a long job go ahead at a time and records its timing and
 * progress for display. ProcessStart claims the guard atomically and resets the counters, the job
 * updates TotalToComplete and ProcessCount while it runs, and ProcessEnd releases the guard. Notes
 * turns that state into one status line. Every instance adds itself to GlobalList when it is
 * constructed, so all lockers can be listed together.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;

namespace MelraBex
{
    public class SingletonProcessorLocker
    {
        public static List<SingletonProcessorLocker> GlobalList = new List<SingletonProcessorLocker>();

        public string LockerName { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public int TotalToComplete { get; set; }
        public int ProcessCount { get; set; }
        public int ProcessingID { get; set; }
        public int StartCount { get; set; }
        private int ProcessorBusy = 0;
        public string ProcesssName { get; set; }

        public TimeSpan TimeSpan
        {
            get { return EndTime - StartTime; }
        }
        public TimeSpan Elapsed
        {
            get { return new TimeSpan(DateTime.Now.Ticks - StartTime.Ticks); }
        }
        
        public string Notes
        {
            get
            {
                var sb = new StringBuilder();
                sb.AppendFormat("{0}: ", StartCount.ToString());
                if (ProcessorBusy == 0)
                {
                    sb.Append("Idle");
                    // StartTime keeps DateTime's default value, year 1, until the first
                    // ProcessStart, so last-run details appear only after a run has started.
                    if (StartTime.Year > 2010)
                    {
                        sb.AppendFormat(", Last Time: {0}, TimeSpan: {1}", StartTime.ToString(), TimeSpan.ToString());
                    }
                }
                else
                {
                    sb.AppendFormat("Busy, Star: {0}", StartTime.ToString());
                    if (TotalToComplete > 0)
                    {
                        sb.AppendFormat(", Progress: {0} of {1}", ProcessCount, TotalToComplete);
                    }
                }
                return sb.ToString();
            }

        }

        public SingletonProcessorLocker(string name)
        {
            LockerName = name;
            lock (GlobalList)
            {
                GlobalList.Add(this);
            }
        }
        public bool IsProcessorBusy
        {
            get
            {
                return ProcessorBusy != 0;
            }
        }
        public bool ProcessStart(string Name = null)
        {
            // Exchange sets the flag to 1 and returns the old value in one step; a nonzero old
            // value means another caller already holds the guard, so this call returns false and
            // changes nothing.
            if (Interlocked.Exchange(ref ProcessorBusy, 1) != 0)
            {
                return false;
            }
            StartTime = DateTime.Now;
            TotalToComplete = 0;
            ProcessCount = 0;
            ProcesssName = Name;
            // StartCount counts only successful starts, and Notes prints it first.
            StartCount++;
            return true;
        }
        public string CurrentProcesssName
        {
            get
            {
                if (string.IsNullOrEmpty(ProcesssName))
                {
                    return "";
                }
                return "(" + ProcesssName + ")";
            }
        }
        public void ProcessEnd()
        {
            try
            {
                Interlocked.Exchange(ref ProcessorBusy, 0);
                EndTime = DateTime.Now;
            }
            catch (Exception )
            {
            }
        }
    }
}
