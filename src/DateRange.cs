/*
 * Represents an inclusive span of calendar days packed into one 32-bit value, and supplies
 * ready-made ranges such as this month, last year or the current half-year semester. The Start and
 * End properties turn each date into a 16-bit day number through SamllDateTime and store it in the
 * high and low halves of m_Data. As a result, the whole range can be saved or restored as a single
 * number through Value and FromInt. Constructors and static factories all go through those
 * setters, and iteration and membership tests read the dates back out.
 */
using System;

namespace MelraBex
{
    [System.Diagnostics.DebuggerDisplay("Start={Start}, End={End}, Days={Days}")]
	public class DateRange
	{
        /// <summary>
        /// Start's day number sits in the upper 16 bits and End's in the lower 16 bits; a new
        /// DateRange leaves this at 0 for both.
        /// </summary>
        private uint m_Data;
        public static DateTime Yesterday
        {
            get
            {
                return System.DateTime.Today.AddDays(-1);
            }

        }
        public static DateTime GetBeggingofMonth(DateTime dt)
        {
            return new DateTime(dt.Year, dt.Month, 1);
        }
        /// <summary>
        /// Splits the year into two half-years that begin on 1 August and 1 February. On 15 Jan
        /// 2024 the current one began 1 Aug 2023, giving 1 Aug 2023 to 31 Jan 2024; on 3 Mar 2024
        /// it is 1 Feb to 31 Jul 2024.
        /// </summary>
        public static DateRange ThisSemester
        {
            get
            {
                DateTime thisDay = System.DateTime.Today;
                DateTime start;
                if (thisDay.Month >= 8)
                {
                    start = new DateTime(thisDay.Year, 8, 1, 0, 0, 0);
                }
                else if (thisDay.Month < 2)
                {
                    start = new DateTime(thisDay.Year - 1, 8, 1, 0, 0, 0);
                }
                else
                {
                    start = new DateTime(thisDay.Year, 2, 1, 0, 0, 0);
                }
                // Six months on, less one day, gives the half-year's last day: 1 Feb plus 6 months
                // is 1 Aug, minus a day is 31 Jul.
                DateTime end = start.AddMonths(6);
                end = end.AddDays(-1);
                return new DateRange(start, end);
            }
        }
        /// <summary>
        /// The half-year before the current one: if this semester starts 1 Feb 2024, the result is
        /// 1 Aug 2023 to 31 Jan 2024.
        /// </summary>
        public static DateRange LastSemester
        {
            get
            {
                DateRange currentDataRange = ThisSemester;
                DateTime start = currentDataRange.Start.AddMonths(-6);
                return new DateRange(start, currentDataRange.Start.AddDays(-1));
            }

        }
        public static DateRange ThisYear
        {
            get
            {
                DateTime dtLastYear = System.DateTime.Today;
                DateTime firstDay = new DateTime(dtLastYear.Year, 1, 1, 0, 0, 0);
                DateTime lastDay = new DateTime(dtLastYear.Year, 12, 31, 0, 0, 0);
                return new DateRange(firstDay, lastDay);
            }

        }
        public static DateRange LastYear
        {
            get
            {
                DateTime dtLastYear = System.DateTime.Today;

                DateTime firstDay = new DateTime(dtLastYear.Year - 1, 1, 1, 0, 0, 0);
                DateTime lastDay = new DateTime(dtLastYear.Year - 1, 12, 31, 0, 0, 0);
                return new DateRange(firstDay, lastDay);
            }

        }
        public static DateRange ThirdYear
        {
            get
            {
                DateTime dtLastYear = System.DateTime.Today;

                DateTime firstDay = new DateTime(dtLastYear.Year - 2, 1, 1, 0, 0, 0);
                DateTime lastDay = new DateTime(dtLastYear.Year - 2, 12, 31, 0, 0, 0);
                return new DateRange(firstDay, lastDay);
            }

        }
        public static DateRange ThisMonth
        {

            get
            {
                DateTime ThisMonth = System.DateTime.Today;
                DateTime firstDay = new DateTime(ThisMonth.Year, ThisMonth.Month, 1, 0, 0, 0);
                // Adding a month to the first day and stepping back one day yields the month's
                // real last day, e.g. 29 Feb in 2024.
                DateTime lastDay = firstDay.AddMonths(1).AddDays(-1);
                return new DateRange(firstDay, lastDay);
            }
        }
        public static DateRange LastMonth
        {

            get
            {
                // Stepping back a month from today before taking day 1 avoids invalid dates: 31
                // Mar 2024 becomes 29 Feb 2024, and then 1 Feb 2024.
                DateTime LastMonth = System.DateTime.Today.AddMonths(-1);
                DateTime firstDay = new DateTime(LastMonth.Year, LastMonth.Month, 1, 0, 0, 0);
                DateTime lastDay = firstDay.AddMonths(1).AddDays(-1);
                return new DateRange(firstDay, lastDay);
            }
        }
        public static DateTime YearStart(DateTime dt)
        {
            return new DateTime(dt.Year, 1, 1, 0, 0, 0);
        }
        public static DateTime MonthStart(DateTime dt)
        {
            return new DateTime(dt.Year, dt.Month, 1, 0, 0, 0);
        }

        public DateTime Start
        {
            set
            {
                ushort sday = SamllDateTime.DateTimeToInt(value);
                // Masks off the old start half and keeps End's low 16 bits, so setting Start never
                // disturbs End.
                m_Data = (m_Data & 0xffff) | (((uint)sday) << 16);
            }
            get
            {
                return SamllDateTime.IntToDateTime((ushort)(m_Data >> 16));
            }
        }
        public DateTime End
        {
            set
            {
                ushort sday = SamllDateTime.DateTimeToInt(value);
                // Keeps the upper 16 bits, so Start is left untouched.
                m_Data = (m_Data & 0xffff0000) | (((uint)sday));
            }
            get
            {
                return SamllDateTime.IntToDateTime((ushort)(m_Data & 0xffff));
            }
        }
        public int Days
        {
            get
            {
                // Counts both ends: 1 Jan to 31 Jan gives 30 + 1 = 31.
                return End.Date.Subtract(Start.Date).Days + 1;
            }
        }

        public override string ToString()
        {
            return string.Format("{0} - {1} ({2}) days", Start.ToString(FormDataList.DATEFORMAT), End.ToString(FormDataList.DATEFORMAT), Days);
        }

        public DateRange()
        {
        }
        public DateRange(DateTime startDate, DateTime endDate)
        {
            Start = startDate.Date;
            End = endDate.Date;
        }
        /// <summary>
        /// End lies days after Start, so Days reports days + 1: start 1 Jan with 6 gives 1–7 Jan
        /// and Days 7.
        /// </summary>
        public DateRange(DateTime startDate, double days)
        {
            Start = startDate.Date;
            End = Start.AddDays(days);
        }
        public DateRange(DateTime startDate, int days)
        {
            Start = startDate.Date;
            End = Start.AddDays(days);
        }
        public DateRange(int days)
        {
            Start = System.DateTime.Today;
            End = Start.AddDays(days);
        }
        /// <summary>
        /// Covers the whole calendar month that contains startDate.
        /// </summary>
        public DateRange(DateTime startDate)
        {
            Start = new DateTime(startDate.Year, startDate.Month, 1, 0, 0, 0);
            End = Start.AddMonths(1);
            End = End.AddDays(-1);
        }
        public delegate void LoopCallbak(int Index,DateTime scanDay);
        /// <summary>
        /// Calls back once per day from Start to End inclusive, with a zero-based index. An
        /// exception from the callback is swallowed and the loop continues with the next index. If
        /// Start is after End, nothing is called.
        /// </summary>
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
        /// <summary>
        /// The raw packed form of both dates, for storing the range as one number; FromInt rebuilds
        /// a range from it.
        /// </summary>
        public uint Value
        {
            set
            {
                m_Data = value;
            }
            get
            {
                return m_Data;
            }
        }
        public static DateRange FromInt(int value)
        {
            DateRange dt = new DateRange();
            dt.Value = (uint)value;
            return dt;
        }
        /// <summary>
        /// Steps x days at a time and returns how many days were visited; x must be positive for
        /// the loop to end. For 1–10 Jan with x = 3, the days visited are 1, 4, 7 and 10, so it
        /// returns 4.
        /// </summary>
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
        /// Start is compared with the full value, but End only with its date part, so any time on
        /// the last day still counts. For 1–31 Jan, 31 Jan 18:00 is inside.
        /// </summary>
        public bool IsBetween(DateTime data)
        {
            DateTime dt = End;
            if (Start.CompareTo(data) <= 0)
            {
                if (End.CompareTo(data.Date) >= 0)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
