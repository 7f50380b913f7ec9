/*
 * Holds the timing state of one recurring job: the next minute it should run, how often it runs,
 * and the counters the scheduler fills in after each run. SetNextRuntime moves the next run to the
 * first multiple of Interval seconds after StartTime that is at or past now plus an offset.
 * IsOnSchedule compares times minute by minute and resets NextRuntime once a slot has passed.
 */
using System;
using System.Diagnostics;
using System.Data.SqlClient;
using Newtonsoft.Json;

namespace MelraBex
{
    [DebuggerDisplay("ID={ScheduleID}, NextRuntime={NextRuntime}, Interval={Interval}")]
    public class ScheduleSetting : IComparable<ScheduleSetting>
    {
        public EventScheduleHandler EventOnSchedule;

        public int ScheduleID { get; set; }
        public ScheduleType Type { get; set; }
        public int ExecutionCount { get; set; }
        public long Interval { get; set; }
        public int Status { get; set; }
        public bool Active { get; set; }
        public int HourlyFrom { get; set; }
        public int HourlyTo { get; set; }
        
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public DateTime LastRuntime { get; set; }
        public TimeSpan LastTimeSpan { get; set; }
        public DateTime NextRuntime { get; set; }
        
        public string Message { get; set; }

        public ScheduleSetting(DateTime st)
        {
            StartTime = st;
        }
        public ScheduleSetting(){}

        public int CompareTo(ScheduleSetting obj)
        {
            return ScheduleID - obj.ScheduleID;
        }
        public void SetNextRuntime(int addsecs)
        {
            var dt = DateTime.Now.AddSeconds(addsecs);
            DateTime next;
            if (StartTime > dt)
            {
                next = StartTime;
            }
            else
            {
                var ts = dt - StartTime;
                // This rounds up to whole intervals: StartTime 10:00:00, Interval 600 and now
                // 10:07:30 give ts 450, and (450+599)/600 truncates to 1, so next is 10:10; a
                // moment exactly on a slot stays on that slot.
                int iCount = (int)((ts.TotalSeconds + Interval - 1) / Interval);
                next = StartTime.AddSeconds(iCount * this.Interval);
            }
            // Dropping the seconds makes NextRuntime always land on a whole minute for the minute
            // comparison in IsOnSchedule.
            NextRuntime = new DateTime(next.Year, next.Month, next.Day, next.Hour, next.Minute, 0);
        }
        public bool IsOnSchedule(DateTime CurrentTime)
        {
            if(NextRuntime.Year==CurrentTime.Year)
            {
                if (NextRuntime.Month == CurrentTime.Month)
                {
                    if (NextRuntime.Day == CurrentTime.Day)
                    {
                        if (NextRuntime.Hour == CurrentTime.Hour)
                        {
                            if (NextRuntime.Minute == CurrentTime.Minute)
                            {
                                return true;
                            }
                        }
                    }
                }
            }
            // A missed slot is not run late; NextRuntime just moves to the next slot counted from
            // now.
            if (NextRuntime < CurrentTime)
            {
                SetNextRuntime(0);
            }
            return false;
        }
    }
}
