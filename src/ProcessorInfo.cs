/*
 * Tracks runs of named processors in a static dictionary keyed by name. ProcessStart reuses a
 * name's entry when its last run has finished. If that entry is still running, it is re-keyed as
 * the name plus "-" and a counter, and a fresh entry takes the plain name. Completed records the
 * end time and duration, and removes hyphenated entries from the dictionary.
 */
using System;
using System.Collections.Generic;
using System.Web;

namespace MelraBex
{
    [Serializable()]
    [System.Diagnostics.DebuggerDisplay("Name={Name},Count={Count},Start={Start},End={End}")]
    public class ProcessorInfo
    {
        /// <summary>
        /// Guarded by locking the dictionary itself in both ProcessStart and Completed.
        /// </summary>
        public static Dictionary<String, ProcessorInfo> ProcessorList = new Dictionary<String, ProcessorInfo>();
        /// <summary>
        /// Supplies the numeric suffix for re-keyed entries; it is incremented only while the
        /// ProcessorList lock is held.
        /// </summary>
        static int ObjectCount = 0;
        public String Name { get; set; }	//请求地址
        public int Count { get; set; }//同时间请求数量
        public DateTime Start { get; set; }//处理开始时间
        public DateTime End { get; set; } //请求结束时间
        public int TimeSpan { get; set; } //处理时长,默认-1
        public string Status { get; set; } //请求状态

        public ProcessorInfo(String n)
        {
            Name = n;
            TimeSpan = -1;
            Status = "";
        }

        public void Completed()
        {
            End = DateTime.Now;
            System.TimeSpan timespan = End - Start;
            // The duration is truncated to whole milliseconds.
            TimeSpan = (int)timespan.TotalMilliseconds;

            Status += "-END";
            if (Name.Contains("-"))     // an overlapping run, re-keyed by ProcessStart
                lock (ProcessorList) ProcessorList.Remove(Name);
        }

        public static ProcessorInfo ProcessStart(String name)
        {
            ProcessorInfo info = null;
            lock (ProcessorList)
            {
                if (ProcessorList.TryGetValue(name, out info))
                {
                    // An End still equal to the default DateTime means the previous run has not
                    // completed. Example: a running "Import" becomes "Import-3" and stays listed
                    // until its Completed call, while a new entry takes "Import".
                    if (info.End == new DateTime())
                    {
                        info.Name = name + "-" + (++ObjectCount).ToString();
                        ProcessorList.Add(info.Name, info);
                        info = new ProcessorInfo(name);
                        ProcessorList[name] = info;
                    }
                }
                else
                {
                    info = new ProcessorInfo(name);
                    ProcessorList.Add(name, info);
                }
            }

            // Count keeps growing across reused runs of the same entry. The other fields are reset
            // for the new run after the lock is released.
            info.Count++;
            info.Start = DateTime.Now;
            info.End = new DateTime();
            info.TimeSpan = -1;
            info.Status = "";
            return info;
        }
    }

}
