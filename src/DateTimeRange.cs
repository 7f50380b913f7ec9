/*
 * Holds a start and an end moment, keeping the time of day, as plain properties that XML
 * serialization writes directly; From and To are unserialized aliases. It mirrors DateRange's
 * constructors, day count and day-by-day iteration. It also adds a clock-time label and a
 * constructor spanning a number of minutes from an hour-and-minute on today's date.
 */
using System;

namespace MelraBex
{
    [Serializable]
    [System.Diagnostics.DebuggerDisplay("Start={Start}, End={End}, Days={Days}")]
    public class DateTimeRange
    { 
        public DateTime Start
        {
            set;get;
        }
        public DateTime End
        {
            set;get;
        }
        /// <summary>
        /// XmlIgnore keeps these aliases out of the XML, so each moment is written only once, as
        /// Start and End.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public DateTime From
        {
            set {
                Start = value; 
            }
            get
            {
                 return Start;
            }
        }
        [System.Xml.Serialization.XmlIgnore]
        public DateTime To
        {
            get
            {
                return End; 
            }
            set
            {
                End = value;  
            }
        }
        /// <summary>
        /// Counts calendar days from the date parts only, with both ends included, whatever the
        /// times are.
        /// </summary>
        public int Days
        {
            get
            {
                return End.Date.Subtract(Start.Date).Days + 1;
            }
        }

        public override string ToString()
        {
            return string.Format("{0} - {1} ({2}) days", Start.ToString(FormDataList.DATEFORMAT), End.ToString(FormDataList.DATEFORMAT), Days);
        }
        public string ToTimePeriod
        {
            get
            {
                // Gives clock times only, e.g. "09:00-10:30".
                return Start.ToString("HH:mm") + "-" + End.ToString("HH:mm");
            }
        }
        public DateTimeRange()
        {
        }
        public DateTimeRange(DateTime startDate, DateTime endDate)
        {
            Start = startDate.Date;
            End = endDate.Date;
        }
        public DateTimeRange(DateTime startDate, double days)
        {
            Start = startDate.Date;
            End = Start.AddDays(days);
        }
        public DateTimeRange(DateTime startDate, int days)
        {
            Start = startDate.Date;
            End = Start.AddDays(days);
        }
        public DateTimeRange(int days)
        {
            Start = System.DateTime.Today;
            End = Start.AddDays(days);
        }
        public DateTimeRange(DateTime startDate)
        {
            Start = new DateTime(startDate.Year, startDate.Month, 1,0,0,0);
            End = Start.AddMonths(1);
            End = End.AddDays(-1);
        }
        /// <summary>
        /// Starts at hm on today's date and runs Minute minutes, e.g. 09:00 with 90 gives 09:00 to
        /// 10:30.
        /// </summary>
        public DateTimeRange(HourAndMinute hm, int Minute)
        {
            Start = hm.GetDateTime(System.DateTime.Today);
            End = Start.AddMinutes(Minute);
        }

        public delegate void LoopCallbak(int Index, DateTime scanDay);
        public void ForEachDay(LoopCallbak callbak)
        {
            int Index = 0;
            for (DateTime scanDay = Start; scanDay <= End; scanDay = scanDay.AddDays(1))
            {
                try
                {
                    callbak(Index, scanDay);
                }
                catch (System.Exception ex)
                {
                }
                Index++;
            }
        }
        public int ForEachXDay(int x, LoopCallbak callbak)
        {
            int Index = 0;
            for (DateTime scanDay = Start; scanDay <= End; scanDay = scanDay.AddDays(x))
            {
                try
                {
                    callbak(Index, scanDay);
                }
                catch (System.Exception ex)
                {
                }
                Index++;
            }
            return Index;
        }
        /// <summary>
        /// Unlike DateRange, both ends compare the full date and time. A range built from dates
        /// therefore ends at midnight, so 31 Jan 18:00 falls outside 1–31 Jan.
        /// </summary>
        public bool IsBetween(DateTime data)
        {
            DateTime dt = End;
            if (Start.CompareTo(data) <= 0)
            {
                if (End.CompareTo(data) >= 0)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
