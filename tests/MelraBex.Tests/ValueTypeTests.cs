using System;
using System.Text;
using MelraBex;
using Xunit;

namespace MelraBex.Tests
{
    // zip, date and time value types; a failed zip logs its error through the application object
    [Collection("Application")]
    public class ValueTypeTests
    {
        // DownloadFormData unzips what the server zipped; more than one 2 KB read block.
        [Fact]
        public void ZipRoundTrip()
        {
            byte[] data = Encoding.UTF8.GetBytes(new StringBuilder().Insert(0, "索书号 I247.5/123;", 400).ToString());
            byte[] zipped = ZipUntility.BuildZipData("formdata.bin", data);
            Assert.True(zipped.Length < data.Length);
            Assert.Equal(data, ZipUntility.UnZipData(zipped));
            Assert.False(ZipUntility.OutputZipFile(System.IO.Path.GetTempFileName(), "none", "/no/such/file.txt"));   // a missing input is a failure
        }

        // Both dates packed as days from 2000-01-01 in one uint.
        [Fact]
        public void DateRangeOfAMonthPacksAndCounts()
        {
            DateRange february = new DateRange(new DateTime(2024, 2, 17, 15, 0, 0));
            Assert.Equal(new DateTime(2024, 2, 1), february.Start);
            Assert.Equal(29, february.Days);
            DateRange copy = DateRange.FromInt((int)february.Value);
            Assert.Equal(new DateTime(2024, 2, 29), copy.End);
            Assert.True(copy.IsBetween(new DateTime(2024, 2, 29)));
            Assert.False(copy.IsBetween(new DateTime(2024, 3, 1)));
            Assert.Equal(5, copy.ForEachXDay(7, (index, day) => { }));
        }

        // A range holds the whole of its last day; this semester (Aug-Jan or Feb-Jul) holds today
        [Fact]
        public void DateRangeHoldsItsLastDayAndThisSemesterToday()
        {
            DateRange week = new DateRange(new DateTime(2024, 3, 4), new DateTime(2024, 3, 10));
            Assert.True(week.IsBetween(new DateTime(2024, 3, 10, 15, 30, 0)));
            Assert.False(week.IsBetween(new DateTime(2024, 3, 11)));
            Assert.True(DateRange.ThisSemester.IsBetween(DateTime.Now));
            Assert.True(new DateRange(new DateTime(1999, 12, 1), new DateTime(2000, 1, 10)).IsBetween(new DateTime(2000, 1, 5)));   // kept from 2000-01-01, the first day it can hold
        }

        [Fact]
        public void YearMonthParsesWhatItPrintsAndOrders()
        {
            YearMonth march = new YearMonth(2024, 3);
            Assert.Equal("2024.3", march.ToString());
            Assert.Equal(202403, new YearMonth(march.ToString()).Value);
            Assert.Equal(202403, new YearMonth(march.ReportString(1)).Value);
            Assert.Equal(202403, new YearMonth(march.ReportString(0)).Value);
            Assert.Equal(202403, new YearMonth("20240315").Value);
            Assert.Equal(202400, new YearMonth("2024-13").Value);
            Assert.True(march < new YearMonth(2024, 11) && new YearMonth(2023, 12) < march);
            Assert.True(march >= new DateTime(2024, 3, 31) && march < new DateTime(2024, 4, 1));
        }

        // Form fields hour_x/min_x packed as HHmm (FormDataList.ValueHourAndMinute) and the "H:mm" text form.
        [Fact]
        public void HourAndMinutePacksAndComparesWithTheClock()
        {
            FormDataList form = new FormDataList();
            form.AddItem("hour_open", 8);
            form.AddItem("min_open", 5);
            HourAndMinute open = form.ValueHourAndMinute("open");
            Assert.Equal("08:05", open.ToString());
            Assert.Equal(open.Value, new HourAndMinute("8:05").Value);
            Assert.True(open <= new DateTime(2024, 3, 5, 8, 5, 0));
            Assert.True(open > new DateTime(2024, 3, 5, 7, 59, 0));
        }
    }
}
