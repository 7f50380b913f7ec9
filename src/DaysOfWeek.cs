/*
 * Stores one on/off flag per weekday, tests a date against those flags and renders the chosen days
 * as short uppercase codes.
 */
using System;
namespace MelraBex
{
    public class DaysOfWeek
    {
        public bool Sunday
        {
            set; get;
        }
        public bool Monday
        {
            set; get;
        }
        public bool Tuesday
        {
            set; get;
        }
        public bool Wednesday
        {
            set; get;
        }
        public bool Thursday
        {
            set; get;
        }
        public bool Friday
        {
            set; get;
        }
        public bool Saturday
        {
            set;
            get;
        }
        /// <summary>
        /// Returns the flag for the date's weekday; the final false is reached only for a DayOfWeek
        /// value outside the seven named days.
        /// </summary>
        public bool IsSelected(DateTime day)
        {
            if (day.DayOfWeek == System.DayOfWeek.Sunday)
                return Sunday;
            if (day.DayOfWeek == System.DayOfWeek.Monday)
                return Monday;
            if (day.DayOfWeek == System.DayOfWeek.Tuesday)
                return Tuesday;
            if (day.DayOfWeek == System.DayOfWeek.Wednesday)
                return Wednesday;
            if (day.DayOfWeek == System.DayOfWeek.Thursday)
                return Thursday;
            if (day.DayOfWeek == System.DayOfWeek.Friday)
                return Friday;
            if (day.DayOfWeek == System.DayOfWeek.Saturday)
                return Saturday;

            return false;
        }
        /// <summary>
        /// Each selected day adds its code and a space, in Sunday-first order. Monday and Friday
        /// give "MON FRI ", and no selected days give an empty string.
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0}{1}{2}{3}{4}{5}{6}",
               Sunday? "SUN ":"",
               Monday? "MON ":"",
               Tuesday ? "TUE " : "",
               Wednesday ? "WED " : "",
               Thursday ? "THU " : "",
                Friday ? "FRI " : "",
                Saturday ? "SAT " : "");
        }

    }
}
