/*
 * Test subscribes two console writers to a Clock and calls Run, which never returns. Each pass
 * sleeps one second, reads the current time and raises SecondChange with the hour, minute and
 * second whenever the second differs from the one stored last. Handlers run in the order they were
 * added, so the display line prints before the log line.
 */
using System;
using System.Threading;

namespace MelraBex
{
    public class ClockEventTest
    {
        public static void Test()
        {
            Clock clock = new Clock();
            DisplayClock dc = new DisplayClock();
            dc.Subscribe(clock);
            LogClock lc = new LogClock();
            lc.Subscribe(clock);

            clock.Run();
        }
    }

    public class Clock
    {
        private int _hour;
        private int _minute;
        private int _second;

        //define event delegate
        public delegate void SecondChangeHandler(object clock, TimeInfoEventArgs timeInformation);

        //define event
        public event SecondChangeHandler SecondChange;

        /// <summary>
        /// With no subscribers the event field is null; the check avoids a NullReferenceException.
        /// </summary>
        protected void OnSecondChange(object clock, TimeInfoEventArgs timeInformation)
        {
            if (SecondChange != null)
            {
                SecondChange(clock, timeInformation);
            }
        }

        /// <summary>
        /// Blocks the calling thread forever; there is no exit condition.
        /// </summary>
        public void Run()
        {
            while (true)
            {
                //we are in a flue so after one second
                System.Threading.Thread.Sleep(1000);
                DateTime dt = DateTime.Now;
                //--if second changed
                if (dt.Second != _second)
                {
                    // _second starts at 0, so a first reading at second 0 raises nothing.
                    TimeInfoEventArgs timeInformation = new TimeInfoEventArgs(dt.Hour, dt.Minute, dt.Second);
                    OnSecondChange(this, timeInformation);
                }

                //set these varbles
                _second = dt.Second;
                _minute = dt.Minute;
                _hour = dt.Hour;
            }
        }
    }

    //define event for second
    public class TimeInfoEventArgs : EventArgs
    {
        /// <summary>
        /// Readonly fields that subscribers read directly; they can't change after construction.
        /// </summary>
        public readonly int hour;
        public readonly int minute;
        public readonly int second;

        public TimeInfoEventArgs(int hour, int minute, int second)
        {
            this.hour = hour;
            this.minute = minute;
            this.second = second;
        }
    }

    public class DisplayClock
    {
        public void Subscribe(Clock theClock)
        {
            // Each call adds another handler, so subscribing twice prints every tick twice.
            theClock.SecondChange += new Clock.SecondChangeHandler(TimeHasChanged);
        }

        public void TimeHasChanged(object theClock, TimeInfoEventArgs ti)
        {
            Console.WriteLine("Current Time: {0}:{1}:{2}", ti.hour.ToString(), ti.minute.ToString(), ti.second.ToString());
        }
    }

    public class LogClock
    {
        public void Subscribe(Clock theClock)
        {
            theClock.SecondChange += new Clock.SecondChangeHandler(WriteLogEntry);
        }

        public void WriteLogEntry(object theClock, TimeInfoEventArgs ti)
        {
            Console.WriteLine("Logging to file: {0}:{1}:{2}", ti.hour.ToString(), ti.minute.ToString(), ti.second.ToString());
        }
    }
}
