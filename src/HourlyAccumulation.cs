/*
 * Counts two integer series in hourly slots of a 52-slot ring that starts at midnight of the day
 * before the type was first used. SetData1 and SetData2 add to the slot for a given time.
 * GetHourlyData reads slots back newest first. Add and the & operator combine two accumulations
 * slot by slot.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace MelraBex
{
    [DebuggerDisplay("Hour={Hour}, Data1={Data1}, Data2={Data2}")]
    public class HourlyData
    {
        public DateTime Hour { get; set; }
        public int Data1 { get; set; }
        public int Data2 { get; set; }
        public HourlyData()
        {
        }
    }
    public class HourlyAccumulation
    {
        public static int CONTAINERSIZE = 52;
        /// <summary>
        /// Shared by every instance and fixed once by the static constructor, so all instances use
        /// the same slot numbering.
        /// </summary>
        public static DateTime BeginTime;
        private int[] data1;
        private int[] data2;

        static HourlyAccumulation()
        {
            DateTime dt = DateTime.Now;
            dt = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day);
            BeginTime = dt.AddDays(-1);
        }
        public HourlyAccumulation()
        {
            data1 = new int[CONTAINERSIZE];
            data2 = new int[CONTAINERSIZE];
        }
        public void SetData1(DateTime dt, int val)
        {
            // The slot is the whole number of hours since BeginTime, taken modulo 52. With
            // BeginTime at yesterday 00:00, a time of today 03:30 gives 27.5 hours and slot 27.
            // After 52 hours the slots wrap, so hour 60 adds into slot 8 on top of hour 8's count.
            int idx = (int)((dt - BeginTime).TotalHours % HourlyAccumulation.CONTAINERSIZE);
            // A negative slot, for times an hour or more before BeginTime, is ignored.
            if (idx < 0)
                return;
            data1[idx] += val;
        }
        public void SetData2(DateTime dt, int val)
        {
            int idx = (int)((dt - BeginTime).TotalHours % HourlyAccumulation.CONTAINERSIZE);
            if (idx < 0)
                return;
            data2[idx] += val;
        }
        /// <summary>
        /// Walks from the current slot down to slot 0, labelling each entry with the current time
        /// minus one more hour each step, without rounding. At today 03:30 the index is 27, so 28
        /// entries are returned. After a wrap, for example at hour 60, only 9 entries are returned.
        /// </summary>
        public List<HourlyData> GetHourlyData()
        {
            List<HourlyData> hList = new List<HourlyData>();

            DateTime timePtr = DateTime.Now;
            int idx = (int)((timePtr - BeginTime).TotalHours % HourlyAccumulation.CONTAINERSIZE);
            for (; idx >= 0; idx--)
            {
                HourlyData h = new HourlyData();
                h.Hour = timePtr;
                h.Data1 = this.data1[idx];
                h.Data2 = this.data2[idx];
                hList.Add(h);
                timePtr = timePtr.AddHours(-1);
            }
            return hList;
        }
        /// <summary>
        /// Adds aList's counts into this instance in place; a null argument does nothing.
        /// </summary>
        public void Add(HourlyAccumulation aList)
        {
            if (aList == null)
                return;
            for (int i = 0; i < CONTAINERSIZE; i++)
            {
                this.data1[i] += aList.data1[i];
                this.data2[i] += aList.data2[i];
            }
        }
        /// <summary>
        /// Sums both operands into a new instance and leaves the operands unchanged.
        /// </summary>
        public static HourlyAccumulation operator &(HourlyAccumulation aList, HourlyAccumulation bList)
        {
            HourlyAccumulation cList = new HourlyAccumulation();
            for (int i = 0; i < CONTAINERSIZE; i++)
            {
                cList.data1[i] = aList.data1[i] + bList.data1[i];
                cList.data2[i] = aList.data2[i] + bList.data2[i];
            }
            return cList;
        }
    }
}
