/*
 * A process-wide scheduler that polls its list of ScheduleSetting items on a background thread and
 * starts each due handler on the thread pool. The single instance starts its thread from the
 * constructor, so the loop runs as soon as Instance is first used. Each pass checks every active
 * item that has a handler. ExecuteSchedule uses the item's Status as a busy flag so one item never
 * runs twice at once, and it moves NextRuntime forward before calling the handler.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Threading;

namespace MelraBex
{
    public delegate void EventScheduleHandler(ScheduleSetting item);

    public sealed class Scheduler
    {
        public delegate void GeneralAsyncDelegate();
        public delegate void ProcessAsyncDelegate(ScheduleSetting item);

        private static readonly Scheduler _instance = new Scheduler();
        private Thread _backgriundThread =null;
        private AutoResetEvent _actionEvent = new AutoResetEvent(false);

        public DateTime StartTime;
        public int LastScheduleID = 0;
        public static Scheduler Instance
        {
            get
            {
                return _instance;
            }
        }
        public List<ScheduleSetting> SchedulerList = new List<ScheduleSetting>();

        public Scheduler()
        {
            StartTime = DateTime.Now;
            Start();
        }
        public void Start()
        {
            try
            {
                _backgriundThread = new Thread(ScheduleProcessor);
                _backgriundThread.IsBackground = true;
                _backgriundThread.Start();
            }
            catch (Exception)
            {
            }
        }
        public void Stop()
        {
            // Clearing the thread field ends the while loop at its next check, and setting the
            // event cuts the current five-second wait short.
            _backgriundThread = null;
            _actionEvent.Set();
        }
        private void ScheduleProcessor()
        {
            _actionEvent = new AutoResetEvent(false);
            EventWaitHandle[] myHandles = new EventWaitHandle[] { _actionEvent };

            while (_backgriundThread != null)
            {
                // for each active item, execute single process
                try
                {
                    lock (SchedulerList)
                    foreach (var item in SchedulerList)
                    {
                        if (item.Active && item.EventOnSchedule != null && item.IsOnSchedule(DateTime.Now))
                        {
                            // BeginInvoke queues ExecuteSchedule on the thread pool, so a slow
                            // handler does not hold up the polling loop or the other items.
                            new ProcessAsyncDelegate(ExecuteSchedule).BeginInvoke(item, null, null);
                        }
                    }
                }
                catch (Exception)
                {
                }
                // wait until schedule event or five seconds
                _actionEvent.Reset();
                WaitHandle[] bb = myHandles;
                // WaitAny returns after 5000 ms or when Stop signals the event, so a due minute is
                // checked several times.
                WaitHandle.WaitAny(bb, 5000, false);
            }
        }
        public void ExecuteSchedule(ScheduleSetting item)
        {
            lock (item)
            {
                if (item.Status != 0)
                {
                    return;
                }
                item.Status = 1;
            }
            // Moving NextRuntime before the handler runs stops later polls in the same minute from
            // firing it again. The 30-second offset matters on an exact slot: at 10:10:00 with
            // Interval 600, an offset of 0 would give 10:10 again, while 30 gives 10:20.
            item.SetNextRuntime(30);
            if (item.Type == ScheduleType.Once) item.Active = false;

            var CurrentTime = DateTime.Now;
            try
            {
                item.EventOnSchedule(item);
                // The count, duration and last run time change only when the handler returns
                // normally; a thrown exception only sets Message.
                item.ExecutionCount++;
                item.LastTimeSpan = DateTime.Now - CurrentTime;
                item.LastRuntime = CurrentTime;
            }
            catch (Exception ex)
            {
                item.Message = ex.Message;
            }
            finally
            {
                item.Status = 0;
            }
        }
        public int AddSchedule(ScheduleSetting item)
        {
            try
            {
                // An interval below one second becomes 60; this also applies to Once, whose
                // interval the other overload sets to 0 and which ExecuteSchedule deactivates after its run.
                if (item.Interval < 1)
                {
                    item.Interval = 60;
                }
                item.Active = true;
                lock (SchedulerList)
                {
                    // IDs start at 0 and rise by one for each added item; assigning them under the
                    // list lock keeps them unique.
                    item.ScheduleID = LastScheduleID;
                    Interlocked.Increment(ref LastScheduleID);
                    SchedulerList.Add(item);
                    // With the parameterless constructor, StartTime is DateTime.MinValue, a
                    // midnight, so slots line up with multiples of Interval from then: Daily runs
                    // at midnight and Hours with 1 runs at the top of each hour.
                    item.SetNextRuntime(0);
                }
                return item.ScheduleID;
            }
            catch (Exception)
            {
            }
            return -1;
        }
        public ScheduleSetting AddSchedule(ScheduleType type, int Interval, EventScheduleHandler handel)
        {
            var ss = new ScheduleSetting();
            ss.Type = type;
            switch (type)
            {
                case ScheduleType.Daily: ss.Interval = 60 * 60 * 24; break;
                case ScheduleType.Weekly: ss.Interval = 60 * 60 * 24 * 7; break;
                case ScheduleType.Monthly: ss.Interval = 60 * 60 * 24 * 30; break;
                case ScheduleType.Hours: ss.Interval = 60 * 60 * Interval; break;
                case ScheduleType.Minutes: ss.Interval = 60 * Interval; break;
                case ScheduleType.Once: ss.Interval = 0; break;
            }
            ss.EventOnSchedule = handel;
            AddSchedule(ss);
            return ss;
        }
    }
}
