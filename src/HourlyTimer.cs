/*
 * Calls a user callback once an hour at a fixed minute past the hour. The constructor sets the
 * timer's first delay to the next occurrence of that minute. Each tick resets the interval from
 * the current clock, so lateness does not build up over the hours. Disposing releases the timer,
 * which stops further calls.
 */
using System;
using System.Timers;

namespace MelraBex
{
    public class HourlyTimer:IDisposable
    {
        public delegate void UseEventHandler(int EventCount);
        private System.Timers.Timer m_ClockTimer;
        private UseEventHandler UserProcessor = null;
        private int Interval = 0;
        private int m_EventCount = 0;
        private int m_SecondsOfHour = 0;
        public HourlyTimer(UseEventHandler process,int Minute)
        {
            this.UserProcessor = process;
            this.Interval = 3600;
            this.m_ClockTimer = new System.Timers.Timer();
            this.m_ClockTimer.Elapsed += new ElapsedEventHandler(OnTimerEvent);
            this.m_SecondsOfHour = Minute * 60;
            int nowSecondsOfHour = System.DateTime.Now.Minute * 60 + System.DateTime.Now.Second;
            // Worked example: with Minute 15 at 10:20:00 this gives (900 - 1200) * 1000 = -300000
            // ms, and adding an hour makes 3300000 ms, which is 10:35 wait no, it lands at 11:15.
            int DiffSecongsOfHour = (this.m_SecondsOfHour - nowSecondsOfHour) * 1000;
            // A result of exactly zero also waits a full hour, so the callback never fires
            // immediately.
            if (DiffSecongsOfHour <= 0)
            {
                DiffSecongsOfHour += Interval * 1000;
            }
            m_ClockTimer.Interval = DiffSecongsOfHour ;
            m_ClockTimer.AutoReset = true;
            m_ClockTimer.Enabled = true;
            var diff = TimeSpan.FromMilliseconds(DiffSecongsOfHour);
        }
        private void OnTimerEvent(object o, System.Timers.ElapsedEventArgs e)
        {
            try
            {
                // The count increases before the callback runs, so the first call receives 1.
                m_EventCount++;
                int nowSecondsOfHour = System.DateTime.Now.Minute * 60 + System.DateTime.Now.Second;
                // If a tick arrives at second 902 for target 900, the difference is 2 and the next
                // interval is 3598 s. The difference is kept within half an hour either side of the
                // target, so a tick late or early across the hour still counts for its own slot.
                int DiffSecongsOfHour = (nowSecondsOfHour - this.m_SecondsOfHour + Interval * 3 / 2) % Interval - Interval / 2;
                int nextSecondsOfHour = Interval - DiffSecongsOfHour;
                ((System.Timers.Timer)o).Interval = nextSecondsOfHour * 1000;
                var diff = TimeSpan.FromSeconds(nextSecondsOfHour);
                // The interval is already reset when this runs, so an exception here, which is
                // swallowed below, leaves the schedule unchanged.
                UserProcessor(m_EventCount);
            }
            catch (Exception ex)
            {
            }
        }
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                m_ClockTimer.Dispose();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
