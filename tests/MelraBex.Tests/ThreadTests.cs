using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using MelraBex;
using Xunit;

namespace MelraBex.Tests
{
    // threads and timers: worker pools, trigger loop, background threads, clock-aligned timers, scheduler, guards.
    // Pools and loops run only while WorkThreadInfo.ShutdownService is false; each test that starts one shuts it again.
    public class ThreadTests
    {
        class QueuedRequest : IProcesseRequest<QueuedRequest>
        {
            public DateTime CreateTime { get; set; }
            public int TimeSpan { get; set; }
            public int ProcessTime { get; set; }
            public int Id;
            public volatile WorkThreadInfo RanOn;
            public volatile bool Completed;

            public void ProcessRequest(WorkThreadInfo objThread) { RanOn = objThread; }
            public void SetProcessCompleted(int processtime) { ProcessTime = processtime; Completed = true; }
            public void SetRequestCompleted() { }
        }

        class DataRequest : IDataProcesseRequest
        {
            public int Id;
        }

        static bool WaitUntil(Func<bool> done, int ms = 10000)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!done())
            {
                if (watch.ElapsedMilliseconds > ms) return false;
                Thread.Sleep(10);
            }
            return true;
        }

        // the timers keep their System.Timers.Timer to themselves; the tests read its wait and fire it early
        static System.Timers.Timer ClockOf(object owner)
        {
            return (System.Timers.Timer)owner.GetType().GetField("m_ClockTimer", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
        }

        // seconds from `due` to the nearest multiple of `period` seconds counted from the top of the hour
        static double OffMark(DateTime due, int period, int mark = 0)
        {
            double s = (due.Minute * 60 + due.Second + due.Millisecond / 1000.0 - mark + 7200) % period;
            return Math.Min(s, period - s);
        }

        static void StopPools(bool wasShut, Action wake, Func<bool> ended)
        {
            WorkThreadInfo.ShutdownService = true;
            bool stopped = WaitUntil(() => { wake(); return ended(); });
            WorkThreadInfo.ShutdownService = wasShut;
            Assert.True(stopped, "threads still running");
        }

        [Fact]
        public void PoolRunsQueuedRequestsOnAllItsThreads()
        {
            bool wasShut = WorkThreadInfo.ShutdownService;
            WorkThreadInfo.ShutdownService = false;
            ConcurrentDictionary<int, int> runs = new ConcurrentDictionary<int, int>();
            ConcurrentDictionary<WorkThreadInfo, bool> threads = new ConcurrentDictionary<WorkThreadInfo, bool>();
            Barrier both = new Barrier(2);
            bool together = true;
            ProcessThreadPool<QueuedRequest> pool = new ProcessThreadPool<QueuedRequest>("JobProcessQueue", 2, (thread, request) =>
            {
                threads[thread] = true;
                runs.AddOrUpdate(request.Id, 1, (id, n) => n + 1);
                if (request.Id < 2 && !both.SignalAndWait(10000)) together = false;   // two requests in hand at once
                Thread.Sleep(20);
                if (request.Id == 3) throw new InvalidOperationException("job failed");
            });
            try
            {
                List<QueuedRequest> requests = Enumerable.Range(0, 6).Select(i => new QueuedRequest { Id = i }).ToList();
                requests.ForEach(pool.AddRequestObject);
                Assert.True(WaitUntil(() => requests.All(r => r.Completed)));

                // each request once, both threads at work, and a failing job neither stops the thread nor loses its timing
                Assert.True(together);
                Assert.Equal(2, threads.Count);
                Assert.All(threads.Keys, t => Assert.Contains(t, pool.WorkThreadPool));
                Assert.Equal(Enumerable.Range(0, 6), runs.Keys.OrderBy(k => k));
                Assert.All(runs.Values, n => Assert.Equal(1, n));
                Assert.All(requests, r => Assert.True(r.ProcessTime >= 15, "ProcessTime " + r.ProcessTime));
                Assert.True(WaitUntil(pool.IsCompleted));

                // without a user function the request processes itself on the pool's thread
                pool.UserProcessFunction = null;
                QueuedRequest own = new QueuedRequest { Id = 9 };
                pool.AddRequestObject(own);
                Assert.True(WaitUntil(() => own.Completed));
                Assert.Contains(own.RanOn, pool.WorkThreadPool);
            }
            finally
            {
                StopPools(wasShut, () => pool.AddRequestObject(new QueuedRequest { Id = -1 }),
                    () => pool.WorkThreadPool.All(t => t.Status == THREADSTATUS.Ended));
            }
        }

        [Fact]
        public void TriggerLoopRunsAtOnceAgainOnSetEventAndEndsOnShutdown()
        {
            bool wasShut = WorkThreadInfo.ShutdownService;
            WorkThreadInfo.ShutdownService = false;
            List<ProcessTracker> calls = new List<ProcessTracker>();
            Thread loop = null;
            Func<int> count = () => { lock (calls) return calls.Count; };
            // a long interval, so every run after the first comes from SetEvent
            ProcessTriggers triggers = new ProcessTriggers("Background", 60000, tracker =>
            {
                lock (calls)
                {
                    calls.Add(tracker);
                    loop = Thread.CurrentThread;
                    if (calls.Count == 1) throw new ApplicationException("first run fails");
                }
            });
            try
            {
                Assert.True(WaitUntil(() => count() == 1));
                Assert.NotSame(Thread.CurrentThread, loop);
                Assert.True(WaitUntil(() => { triggers.SetEvent(); return count() >= 2; }));
                lock (calls)
                {
                    Assert.Equal(new[] { 1, 2 }, calls.Take(2).Select(t => t.ProcesedCount));
                    Assert.All(calls, t => Assert.Equal(60000, t.ProcessInterval));
                    Assert.Equal("Background", calls[1].ProcessName);
                }
            }
            finally
            {
                StopPools(wasShut, triggers.SetEvent, () => loop != null && !loop.IsAlive);
            }
        }

        [Fact]
        public void BackgroundThreadRunsTheJobWithItsTrackerOnItsOwnThread()
        {
            // as the hourly process starts the maintenance thread
            ProcessTracker tracker = new ProcessTracker("BackgroundHourlyProcess", false);
            ProcessTracker given = null;
            Thread ranOn = null;
            ManualResetEventSlim release = new ManualResetEventSlim();
            BGProcessThread job = BGProcessThread.StartProcessThread(1002, tracker,
                new BGProcessThread.ThreadStartMethod(t => { ranOn = Thread.CurrentThread; given = t; release.Wait(5000); }), "Maintenance");
            Assert.True(WaitUntil(() => given != null));
            Assert.True(job.m_IsBusy);
            Assert.True(job.IsAlive);
            Assert.Equal("Maintenance", job.ThreadName);
            release.Set();
            Assert.True(job.WordThread.Join(5000));
            Assert.Same(tracker, given);
            Assert.Same(job.WordThread, ranOn);
            Assert.False(job.m_IsBusy);
            Assert.False(job.IsAlive);

            // the other overload hands the job its own thread info
            WorkThreadInfo info = null;
            BGProcessThread other = BGProcessThread.StartProcessThread(3, tracker, new BGProcessThread.ThreadStartMethodWithThreadInfo(t => info = t));
            Assert.True(other.WordThread.Join(5000));
            Assert.Same(other, info);
            Assert.Equal("BP GID:3", other.ThreadName);
        }

        [Fact]
        public void AlarmTimerFiresOnClockMarksAndSkipsATickWhileBusy()
        {
            bool wasShut = WorkThreadInfo.ShutdownService;
            WorkThreadInfo.ShutdownService = false;
            List<ProcessTracker> calls = new List<ProcessTracker>();
            Func<int> count = () => { lock (calls) return calls.Count; };
            ManualResetEventSlim free = new ManualResetEventSlim(true);
            DateTime made = DateTime.Now;
            AlarmTimer alarm = new AlarmTimer("FiveMinutes", t => { lock (calls) calls.Add(t); free.Wait(5000); }, 5);
            System.Timers.Timer clock = ClockOf(alarm);
            try
            {
                // the first tick waits for the next five-minute mark of the clock
                Assert.InRange(clock.Interval, 1000, 301000);
                Assert.True(OffMark(made.AddMilliseconds(clock.Interval), 300) < 1.5);

                // a tick runs the handler and sets the wait to the next mark, never under a second
                clock.Interval = 50;
                Assert.True(WaitUntil(() => count() == 1));
                DateTime now = DateTime.Now;
                Assert.InRange(clock.Interval, 1000, 301000);
                Assert.True(OffMark(now.AddMilliseconds(clock.Interval), 300) < 1.5);

                // while the handler is still busy, another tick resets the wait but does not call it again
                free.Reset();
                clock.Interval = 50;
                Assert.True(WaitUntil(() => count() == 2));
                clock.Interval = 50;
                Assert.True(WaitUntil(() => clock.Interval > 1000));
                Assert.Equal(2, count());
                free.Set();
                lock (calls)
                {
                    Assert.Equal(new[] { 1, 2 }, calls.Select(t => t.ProcesedCount));
                    Assert.StartsWith("FiveMinutes-", calls[0].ProcessName);
                }

                // on shutdown a tick stops the timer without calling the handler
                WorkThreadInfo.ShutdownService = true;
                clock.Interval = 50;
                Assert.True(WaitUntil(() => !clock.Enabled, 5000));
                WorkThreadInfo.ShutdownService = wasShut;
                Assert.Equal(2, count());
            }
            finally
            {
                WorkThreadInfo.ShutdownService = wasShut;
                free.Set();
                alarm.Close();
            }
        }

        [Fact]
        public void HourlyTimerTicksAtItsMinuteOncePerHour()
        {
            int target = (DateTime.Now.Minute + 1) % 60;
            List<int> calls = new List<int>();
            DateTime made = DateTime.Now;
            using (HourlyTimer hourly = new HourlyTimer(n => { lock (calls) calls.Add(n); }, target))
            using (HourlyTimer begun = new HourlyTimer(n => { }, made.Minute))
            {
                System.Timers.Timer clock = ClockOf(hourly);
                // the coming minute `target` is the first call; a minute already begun waits for the next hour
                Assert.InRange(clock.Interval, 1000, 121000);
                Assert.True(OffMark(made.AddMilliseconds(clock.Interval), 3600, target * 60) < 1.5);
                Assert.InRange(ClockOf(begun).Interval, 3400000, 3600000);

                // a tick that comes early still counts for its slot: the next is the same minute an hour on
                clock.Interval = 50;
                Assert.True(WaitUntil(() => { lock (calls) return calls.Count == 1; }));
                DateTime now = DateTime.Now;
                Assert.Equal(1, calls[0]);
                Assert.InRange(clock.Interval, 3500000, 3721000);
                Assert.True(OffMark(now.AddMilliseconds(clock.Interval), 3600, target * 60) < 1.5);

                // a tick more than half an hour ahead of its minute counts as late for the last one: the next call is the coming minute
                int ahead = (DateTime.Now.Minute + 40) % 60;
                using (HourlyTimer far = new HourlyTimer(n => { lock (calls) calls.Add(n); }, ahead))
                {
                    System.Timers.Timer farClock = ClockOf(far);
                    farClock.Interval = 50;
                    Assert.True(WaitUntil(() => { lock (calls) return calls.Count == 2; }));
                    now = DateTime.Now;
                    Assert.InRange(farClock.Interval, 2270000, 2401000);
                    Assert.True(OffMark(now.AddMilliseconds(farClock.Interval), 3600, ahead * 60) < 1.5);
                }
            }
        }

        [Fact]
        public void ScheduleSlotsRoundUpFromStartTimeAndAMissedSlotMovesOn()
        {
            Func<DateTime, DateTime> minute = t => new DateTime(t.Year, t.Month, t.Day, t.Hour, t.Minute, 0);

            // a start still ahead is the first run, cut to its minute
            DateTime ahead = DateTime.Now.AddMinutes(10);
            ScheduleSetting item = new ScheduleSetting(ahead) { Interval = 600 };
            item.SetNextRuntime(0);
            Assert.Equal(minute(ahead), item.NextRuntime);

            // 7.5 minutes past the start, a 10-minute interval gives the slot at 10 minutes; an offset can pass it
            DateTime start = DateTime.Now.AddSeconds(-450);
            item = new ScheduleSetting(start) { Interval = 600 };
            item.SetNextRuntime(0);
            Assert.Equal(minute(start.AddSeconds(600)), item.NextRuntime);
            item.SetNextRuntime(200);
            Assert.Equal(minute(start.AddSeconds(1200)), item.NextRuntime);

            // on schedule only in the very minute of the same day
            DateTime slot = item.NextRuntime;
            Assert.True(item.IsOnSchedule(slot.AddSeconds(59)));
            Assert.False(item.IsOnSchedule(slot.AddDays(-1)));
            Assert.False(item.IsOnSchedule(slot.AddHours(-1)));
            Assert.False(item.IsOnSchedule(slot.AddMonths(-1)));
            Assert.Equal(slot, item.NextRuntime);

            // a slot that has passed is not run late: the next one counts from now
            item.NextRuntime = minute(DateTime.Now.AddHours(-2));
            Assert.False(item.IsOnSchedule(DateTime.Now));
            Assert.Equal(minute(start.AddSeconds(600)), item.NextRuntime);
        }

        [Fact]
        public void SchedulerRunsADueItemAndKeepsItsCounts()
        {
            // an item due this minute is picked up by the polling thread and run off it; its next run moves a slot on
            while (DateTime.Now.Second > 50) Thread.Sleep(100);     // the thread polls every 5 s: a poll in this minute
            int statusInside = -1;
            ManualResetEventSlim ran = new ManualResetEventSlim();
            ScheduleSetting due = new ScheduleSetting(DateTime.Now.AddMilliseconds(300))
            {
                Type = ScheduleType.Minutes,
                Interval = 600,
                EventOnSchedule = item => { statusInside = item.Status; Thread.Sleep(20); ran.Set(); }
            };
            Scheduler scheduler = Scheduler.Instance;     // its thread starts with it
            try
            {
                scheduler.AddSchedule(due);
                Assert.True(ran.Wait(7000));
                Assert.True(WaitUntil(() => due.Status == 0 && due.ExecutionCount == 1));
                Assert.Equal(1, statusInside);                 // busy while it runs
                Assert.True(due.Active);
                Assert.True(due.LastTimeSpan.TotalMilliseconds >= 15);
                Assert.InRange(due.NextRuntime, DateTime.Now.AddMinutes(8), DateTime.Now.AddMinutes(10));

                // the program's form: a type and a count; slots line up with the clock from midnight
                ScheduleSetting twoHours = scheduler.AddSchedule(ScheduleType.Hours, 2, null);
                ScheduleSetting fiveMinutes = scheduler.AddSchedule(ScheduleType.Minutes, 5, null);
                ScheduleSetting once = scheduler.AddSchedule(ScheduleType.Once, 0, null);
                DateTime now = DateTime.Now;
                Assert.Equal(7200, twoHours.Interval);
                Assert.Equal(0, twoHours.NextRuntime.Hour % 2);
                Assert.Equal(0, twoHours.NextRuntime.Minute);
                Assert.InRange(twoHours.NextRuntime, now.AddSeconds(-1), now.AddHours(2));
                Assert.Equal(300, fiveMinutes.Interval);
                Assert.Equal(0, fiveMinutes.NextRuntime.Minute % 5);
                Assert.InRange(fiveMinutes.NextRuntime, now.AddSeconds(-1), now.AddMinutes(5));
                Assert.Equal(60, once.Interval);
                Assert.Equal(new[] { twoHours.ScheduleID + 1, twoHours.ScheduleID + 2 }, new[] { fiveMinutes.ScheduleID, once.ScheduleID });
                Assert.True(once.Active);

                // a Once item is switched off by its run
                ScheduleSetting single = new ScheduleSetting { Type = ScheduleType.Once, Interval = 60, Active = true, EventOnSchedule = item => { } };
                scheduler.ExecuteSchedule(single);
                Assert.False(single.Active);
                Assert.Equal(1, single.ExecutionCount);

                // a busy item is not started again; a failing handler leaves its message and no count
                int calls = 0;
                ScheduleSetting busy = new ScheduleSetting { Interval = 60, Status = 1, EventOnSchedule = item => calls++ };
                scheduler.ExecuteSchedule(busy);
                Assert.Equal(0, calls);
                ScheduleSetting failing = new ScheduleSetting(DateTime.Now) { Type = ScheduleType.Minutes, Interval = 600, EventOnSchedule = item => throw new InvalidOperationException("disk full") };
                scheduler.ExecuteSchedule(failing);
                Assert.Equal("disk full", failing.Message);
                Assert.Equal(0, failing.ExecutionCount);
                Assert.Equal(0, failing.Status);
            }
            finally
            {
                scheduler.Stop();
            }
        }

        [Fact]
        public void BackgroundProcessorRefillsItsQueueOnlyOnceDataIsReady()
        {
            bool wasShut = WorkThreadInfo.ShutdownService;
            WorkThreadInfo.ShutdownService = false;
            ConcurrentQueue<int> done = new ConcurrentQueue<int>();
            ConcurrentQueue<int> stock = new ConcurrentQueue<int>(new[] { 10, 11, 12 });
            int refills = 0;
            BackgroundProcessor processor = new BackgroundProcessor("Statistics", 2,
                (thread, request) => done.Enqueue(((DataRequest)request).Id),
                p => { Interlocked.Increment(ref refills); int id; if (stock.TryDequeue(out id)) p.AddRequestDataObject(new DataRequest { Id = id }); });
            try
            {
                processor.AddRequestDataObject(new DataRequest { Id = 1 });
                processor.AddRequestDataObject(new DataRequest { Id = 2 });
                Assert.True(WaitUntil(() => done.Count == 2));
                Assert.Equal(0, refills);

                processor.bDataReady = true;       // as WaitForCompleted sets it
                Assert.True(WaitUntil(() => done.Count == 5));
                Assert.Equal(new[] { 1, 2, 10, 11, 12 }, done.OrderBy(i => i));
                Assert.Equal(5, processor.RequestCount);
            }
            finally
            {
                processor.SetProcessorEnd();
                bool ended = WaitUntil(processor.IsEnded);
                WorkThreadInfo.ShutdownService = wasShut;
                Assert.True(ended, "threads still running");
            }
        }

        [Fact]
        public void SwitchControlAlternatesItsOnAndOffPeriods()
        {
            List<Tuple<bool, DateTime>> events = new List<Tuple<bool, DateTime>>();
            SwitchControl light = new SwitchControl(50, 400, on => { lock (events) events.Add(Tuple.Create(on, DateTime.Now)); });
            light.StartOn();
            try
            {
                Assert.True(events[0].Item1);      // switched on at once
                Assert.True(WaitUntil(() => { lock (events) return events.Count >= 4; }, 5000));
            }
            finally
            {
                ClockOf(light).Dispose();
            }
            lock (events)
            {
                Assert.Equal(new[] { true, false, true, false }, events.Take(4).Select(e => e.Item1));
                // both periods timed from the timer's own events: off (400 ms) lasts at least twice on (50 ms)
                double off = (events[2].Item2 - events[1].Item2).TotalMilliseconds, on = (events[3].Item2 - events[2].Item2).TotalMilliseconds;
                Assert.True(off >= 2 * on, "off " + off + " ms, on " + on + " ms");
            }
        }

        [Fact]
        public void OneShotTimerCallsBackOnceOnAnotherThread()
        {
            int calls = 0;
            Thread ranOn = null;
            OneShotTimer.Start(() => { ranOn = Thread.CurrentThread; Interlocked.Increment(ref calls); }, 20);
            Assert.True(WaitUntil(() => calls == 1, 5000));
            Thread.Sleep(100);
            Assert.Equal(1, calls);
            Assert.NotSame(Thread.CurrentThread, ranOn);
        }

        [Fact]
        public void SingletonLockerLetsOneRunAtATime()
        {
            SingletonProcessorLocker locker = new SingletonProcessorLocker("HourlyProcessLock");
            Assert.Contains(locker, SingletonProcessorLocker.GlobalList);
            Assert.Equal("0: Idle", locker.Notes);

            // callers racing for the guard: exactly one gets the run
            int winners = 0;
            ManualResetEventSlim go = new ManualResetEventSlim();
            List<Thread> callers = Enumerable.Range(0, 8).Select(i => new Thread(() =>
            {
                go.Wait();
                if (locker.ProcessStart("hourly")) Interlocked.Increment(ref winners);
            })).ToList();
            callers.ForEach(t => t.Start());
            go.Set();
            callers.ForEach(t => t.Join());
            Assert.Equal(1, winners);
            Assert.True(locker.IsProcessorBusy);
            locker.TotalToComplete = 10;
            locker.ProcessCount = 4;
            Assert.StartsWith("1: Busy, Star: ", locker.Notes);
            Assert.EndsWith(", Progress: 4 of 10", locker.Notes);
            Assert.Equal("(hourly)", locker.CurrentProcesssName);

            locker.ProcessEnd();
            Assert.False(locker.IsProcessorBusy);
            Assert.StartsWith("1: Idle, Last Time: ", locker.Notes);

            // the next run starts with fresh progress
            Assert.True(locker.ProcessStart());
            Assert.Equal(0, locker.ProcessCount);
            Assert.Equal(0, locker.TotalToComplete);
            Assert.Equal("", locker.CurrentProcesssName);
            Assert.Equal(2, locker.StartCount);
            locker.ProcessEnd();
        }
    }
}
