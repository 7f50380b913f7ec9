/*
 * Provides threading utilities for background work. BackgroundProcessor runs a fixed set of
 * dedicated worker threads that drain a shared request queue into a user callback. It also
 * asynchronously invokes a second callback to refill the queue, and reports progress through
 * per-thread status values. SwitchControl alternates a timer between on and off phases, AlarmTimer
 * fires a handler at clock-aligned intervals while guarding against overlapping runs, and
 * OneShotTimer runs an action once after a delay. Several of these stop once
 * WorkThreadInfo.ShutdownService becomes true.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Diagnostics.Eventing.Reader;
using System.Threading;
using System.Linq.Expressions;
using System.Web;
using System.Web.Script.Serialization;
using System.Text;
using Newtonsoft.Json;
using System.Timers;

namespace MelraBex
{
    public class StatisticsQueueRequest : IDataProcesseRequest
    {
        public int LibraryID { get; set; }

        public int ProcessQueueID { get; set; }

        public string Objinfo { get; set; }

        public int UserID { get; set; }

        public DateTime CreateTime { get; set; }

        /// <summary>
        /// RecordID and LibraryID are always read. UserID, Info and CreateTime are read only when
        /// LibraryID is 1001 or more; otherwise they keep their defaults of 0, null and
        /// DateTime.MinValue.
        /// </summary>
        public static StatisticsQueueRequest CreateStatisticsQueueRequest(System.Data.DataRow myDataRow)
        {
            StatisticsQueueRequest obj = new StatisticsQueueRequest();

            obj.ProcessQueueID = Utils.GetObjectIntegerValue(myDataRow["RecordID"]);
            obj.LibraryID = Utils.GetObjectIntegerValue(myDataRow["LibraryID"]);

            if (obj.LibraryID >= 1001)
            {
                obj.UserID = Utils.GetObjectIntegerValue(myDataRow["UserID"]);
                obj.Objinfo = Utils.GetObjectStringValue(myDataRow["Info"]);
                obj.CreateTime = Utils.GetObjectDateTimeValue(myDataRow["CreateTime"]);
            }

            return obj;
        }
    }

    /// <summary>
    /// Construction starts the threads at once. Requests are pushed with AddRequestDataObject, and
    /// WaitForCompleted then blocks until the queue is drained and no thread is busy.
    /// SetProcessorEnd followed by WaitForEnded stops the pool.
    /// </summary>
    public sealed class BackgroundProcessor
    {
        public delegate void REQUESTDATAQUEUE_PROCESS(BackgroundProcessor objProcessor);
        public REQUESTDATAQUEUE_PROCESS DataQueueFunctionProcess { get; set; }

        public delegate void USER_FUNCTION_PROCESS(WorkThreadInfo objThread, IDataProcesseRequest request);
        public USER_FUNCTION_PROCESS UserFunctionProcess { get; set; }

        public delegate void ProcessAsyncDelegate();

        public WorkThreadPerformance Performance { get; set; }

        /// <summary>
        /// Requires Performance to be non-null; the constructor always sets it.
        /// </summary>
        public double AvgTimeSpan { get { return Performance.AverageTimeSpan; } }

        public int numWorkThreadsInPool;
        /// <summary>
        /// Number of workers currently in their busy phase, changed only through Interlocked.
        /// </summary>
        public int TotalInProcess;

        public List<WorkThreadInfo> WorkThreadPool = new List<WorkThreadInfo>();

        /// <summary>
        /// Shared by all workers and producers; each enqueue and dequeue locks on the queue object
        /// itself.
        /// </summary>
        public Queue<IDataProcesseRequest> RequestDataQueue = new Queue<IDataProcesseRequest>();

        public DateTime StartTime;

        /// <summary>
        /// Serializes calls of the refill callback, since each processed request can start another
        /// asynchronous PrepareRequestDataQueue.
        /// </summary>
        private Mutex ThreadLock = new Mutex();
        /// <summary>
        /// Signalled on each new request and on SetProcessorEnd. Being auto-reset, one Set releases
        /// at most one waiting worker; the others resume when their 500 ms wait times out.
        /// </summary>
        private AutoResetEvent WorkThreadActionEvent;
        private EventWaitHandle[] WorkThreadWaitHandles;

        /// <summary>
        /// Gate for the refill callback: PrepareRequestDataQueue does nothing until this is true,
        /// and WaitForCompleted sets it.
        /// </summary>
        public bool bDataReady;

        private bool ProcessorEnd;

        /// <summary>
        /// Total requests ever added, incremented atomically; it is never decreased when requests
        /// finish.
        /// </summary>
        public long RequestCount;

        public string ProcessorName;

        /// <summary>
        /// Performance and both callbacks are assigned before CreateThreadPool because the threads
        /// start immediately and use them. A numThread of 0 or less creates no threads, and then
        /// IsEnded and IsCompleted both report true straight away.
        /// </summary>
        public BackgroundProcessor(string Name, int numThread, USER_FUNCTION_PROCESS pfnUserProcess, REQUESTDATAQUEUE_PROCESS pfnDataQueueProcess)
        {
            StartTime = DateTime.Now;
            ProcessorName = Name;

            Performance = new WorkThreadPerformance();

            UserFunctionProcess = pfnUserProcess;
            DataQueueFunctionProcess = pfnDataQueueProcess;

            numWorkThreadsInPool = numThread;

            CreateThreadPool();
        }

        /// <summary>
        /// The event is set after the enqueue, so a woken worker finds the request already queued.
        /// </summary>
        public void AddRequestDataObject(IDataProcesseRequest request)
        {
            System.Threading.Interlocked.Increment(ref RequestCount);

            lock (RequestDataQueue)
            {
                RequestDataQueue.Enqueue(request);
            }

            WorkThreadActionEvent.Set();
        }

        /// <summary>
        /// Workers leave their loop at the next check of ProcessorEnd. The Set wakes one waiting
        /// worker early, and the rest notice within their 500 ms wait.
        /// </summary>
        public void SetProcessorEnd()
        {
            this.ProcessorEnd = true;
            this.WorkThreadActionEvent.Set();
        }
        
        /// <summary>
        /// Polls every 500 ms, blocking the calling thread with no timeout.
        /// </summary>
        public void WaitForCompleted()
        {
            bDataReady = true;

            do
            {
                Thread.Sleep(500);
            } while (IsCompleted() == false);
        }
        
        public void WaitForEnded()
        {
            do
            {
                Thread.Sleep(500);
            } while (IsEnded() == false);
        }

        /// <summary>
        /// True when no worker is Busy and either the queue is empty or every worker has ended, so
        /// requests left after shutdown do not block completion. The queue count and statuses are
        /// read without locking, so the result is a snapshot.
        /// </summary>
        public bool IsCompleted()
        {
            if (RequestDataQueue.Count > 0 && !IsEnded())
            {
                return false;
            }

            foreach (var thread in WorkThreadPool)
            {
                if (thread.Status == THREADSTATUS.Busy)
                {
                    return false;
                }
            }

            return true;
        }
        
        /// <summary>
        /// True when every worker's status is Ended; an empty pool counts as ended.
        /// </summary>
        public bool IsEnded()
        {
            foreach (var thread in WorkThreadPool)
            {
                if (thread.Status != THREADSTATUS.Ended)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Runs on a thread started by BeginInvoke. Exceptions from the callback are swallowed, and
        /// the mutex is released in finally so a failing callback does not block later refills.
        /// </summary>
        private void PrepareRequestDataQueue()
        {
            if (bDataReady == false || DataQueueFunctionProcess == null)
            {
                return;
            }

            ThreadLock.WaitOne();
            try
            {
                DataQueueFunctionProcess(this);
            }
            catch (System.Exception ex)
            { }
            finally
            {
                ThreadLock.ReleaseMutex();
            }
        }
        
        /// <summary>
        /// Worker loop: mark Busy, drain the queue one request at a time, go Idle, then wait up to
        /// 500 ms for a signal before checking again. The loop ends once ShutdownService or
        /// ProcessorEnd is set, after which the status becomes Ended.
        /// </summary>
        private void WorkProcessorThread(object obj)
        {
            var objThread = (WorkThreadInfo)obj;

            while (!WorkThreadInfo.ShutdownService && !ProcessorEnd)
            {
                objThread.Status = THREADSTATUS.Busy;

                Interlocked.Increment(ref TotalInProcess);

                try
                {
                    // Count is checked again under the lock because another worker may take the
                    // last request between the two checks.
                    while (RequestDataQueue.Count > 0)
                    {
                        IDataProcesseRequest request;
                        lock (RequestDataQueue)
                        {
                            if (RequestDataQueue.Count == 0)
                            {
                                break;
                            }

                            request = RequestDataQueue.Dequeue();
                        }

                        if (request == null)
                        {
                            continue;
                        }

                        // Starts a refill attempt for each request so the producer callback can
                        // top up the queue while this request is processed; the returned handle is
                        // not awaited.
                        IAsyncResult r = (new ProcessAsyncDelegate(this.PrepareRequestDataQueue)).BeginInvoke(null, null);

                        var tstart = DateTime.Now;
                        try
                        {
                            UserFunctionProcess(objThread, request);

                            // Durations are recorded only for requests that complete without an
                            // exception; failures are logged and the loop moves on.
                            var timespan = (int)(DateTime.Now - tstart).TotalMilliseconds;
                            objThread.AddMeasureVolume(timespan);
                            Performance.AddMeasureVolume(timespan);
                        }
                        catch (System.Exception ex)
                        {
                            RuntimeInfoWriter.RuntimeReport("-- §§BACKGROUNDPROCESSOR§§ Thread ({0}) request process error: {1}", objThread.ThreadName, ex.Message);
                        }
                    }

                    // Prepare request data for next loop

                    IAsyncResult rr = (new ProcessAsyncDelegate(this.PrepareRequestDataQueue)).BeginInvoke(null, null);
                }
                catch (System.Exception ex)
                { }

                Interlocked.Decrement(ref TotalInProcess);

                // Clears any signal that arrived while busy. A request added just before this line
                // is still picked up once the 500 ms wait below times out.
                WorkThreadActionEvent.Reset();
                objThread.Status = THREADSTATUS.Idle;

                // On service shutdown the thread exits without waiting.
                if (WorkThreadInfo.ShutdownService) break;

                WaitHandle.WaitAny(this.WorkThreadWaitHandles, 500, false);   
            }

            objThread.Status = THREADSTATUS.Ended;
            objThread.RuntimeInfo = DateTime.Now.ToString();

            RequestHistory.RuntimeLogging("-- §§BACKGROUNDPROCESSOR§§ Thread ({0}) End!", objThread.ThreadName);
        }


        /// <summary>
        /// Threads are created as foreground threads, so they keep the process alive until their
        /// loops exit. Each thread is started before its info object joins WorkThreadPool, so the
        /// pool list can briefly miss a running thread.
        /// </summary>
        public void CreateThreadPool()
        {
            WorkThreadActionEvent = new AutoResetEvent(false);

            WorkThreadWaitHandles = new EventWaitHandle[1];
            WorkThreadWaitHandles[0] = this.WorkThreadActionEvent;

            for (int i = 0; i < numWorkThreadsInPool; i++)
            {
                var t = new Thread(new ParameterizedThreadStart(WorkProcessorThread));
                // Each name combines the processor name with the thread object's hash code.
                t.Name = this.ProcessorName + "-" + t.GetHashCode().ToString();
            
                var obj = new WorkThreadInfo(t.Name);

                t.Start(obj);
                WorkThreadPool.Add(obj);

                RuntimeInfoWriter.RuntimeReport("++ §§BACKGROUNDPROCESSOR§§ Thread ({0}) Start", obj.ThreadName);
            }
            
            RuntimeInfoWriter.RuntimeReport("§§BACKGROUNDPROCESSOR§§ CreateThreadPool, numWorkThreadsInPool: {0}", numWorkThreadsInPool);
        }
        
        /// <summary>
        /// Builds an XML-like summary of pool size, queue length, start time, uptime and request
        /// count, then appends each thread's own entry. If an exception occurs, the text built so
        /// far is returned.
        /// </summary>
        public string ServiceInfo
        {
            get
            {
                var sb = new StringBuilder();

                try
                {
                    sb.AppendFormat("<WorkThreadPool Size=\"{0}\" RequestQueue=\"{1}\" StartTime=\"{2}\" Elapsed=\"{3}\" RequestCount=\"{4}\" >", 
                        WorkThreadPool.Count,
                        RequestDataQueue.Count, 
                        StartTime,
                        (DateTime.Now - StartTime).ToString(),
                        RequestCount);

                    foreach (var thread in WorkThreadPool)
                    {
                        thread.BuildRuntimeInfo(sb);
                    }

                    sb.Append("</WorkThreadPool>");
                }
                catch (System.Exception ex)
                { }

                return sb.ToString();
            }
        }
    }

#region SwitchControl
    /// <summary>
    /// Alternates between on and off phases of configurable length, calling the handler with the
    /// new state at each change.
    /// </summary>
    [Serializable]
    [System.Diagnostics.DebuggerDisplay("Time={Time}, Elapsed={Elapsed.ToString()}")]
    public class SwitchControl
    {
        public delegate void SwitchControlEventHandler(bool on);
        private SwitchControlEventHandler SwithchChanged;

        private System.Timers.Timer m_ClockTimer;

        /// <summary>
        /// Phase lengths in milliseconds; System.Timers.Timer requires them to be positive.
        /// </summary>
        private int IntervalON;
        private int IntervalOFF;

        private bool SwitchState;

        /// <summary>
        /// The timer is only created here; nothing fires until StartOn or StartOff is called.
        /// </summary>
        public SwitchControl(int MillisecondsOn, int MillisecondsOff, SwitchControlEventHandler process)
        {
            IntervalON = MillisecondsOn;
            IntervalOFF = MillisecondsOff;
            SwithchChanged = process;

            m_ClockTimer = new System.Timers.Timer();
            m_ClockTimer.Elapsed += OnTimerEvent;
        }

        /// <summary>
        /// Begins in the on phase: the handler is called at once with true, and the first toggle
        /// comes after IntervalON. Handler exceptions are swallowed.
        /// </summary>
        public void StartOn()
        {
            SwitchState = true;
            m_ClockTimer.Interval = IntervalON;
            m_ClockTimer.AutoReset = true;
            m_ClockTimer.Enabled = true;

            try
            {
                SwithchChanged.Invoke(SwitchState);
            }
            catch
            { }
        }
        
        /// <summary>
        /// Mirror of StartOn that begins in the off phase: the handler gets false immediately, and
        /// the first toggle comes after IntervalOFF.
        /// </summary>
        public void StartOff()
        {
            SwitchState = false;
            m_ClockTimer.Interval = IntervalOFF;
            m_ClockTimer.AutoReset = true;
            m_ClockTimer.Enabled = true;

            try
            {
                SwithchChanged.Invoke(SwitchState);
            }
            catch
            { }
        }

        /// <summary>
        /// Flips the state and sets the interval for the new phase, then disables the timer while
        /// the handler runs and re-enables it afterwards, so the next phase is timed from the
        /// handler's return. Example: with 1000 on and 4000 off after StartOn, the handler sees
        /// true, then false about 1 s later, then true about 4 s after that, plus handler run time.
        /// </summary>
        void OnTimerEvent(object o, ElapsedEventArgs e)
        {
            var t = (System.Timers.Timer)o;

            if (SwitchState)
            {
                SwitchState = false;
                t.Interval = IntervalOFF;
            }
            else
            {
                SwitchState = true;
                t.Interval = IntervalON;
            }

            m_ClockTimer.Enabled = false;
            try
            {
                SwithchChanged.Invoke(SwitchState);
            }
            catch
            { }
            m_ClockTimer.Enabled = true;
        }
    }
#endregion

#region AlarmTimer
    /// <summary>
    /// Fires a handler on a fixed minute interval, with the first tick aligned to a multiple of
    /// that interval counted from the start of the current hour.
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("Name={AlarmName}, NextTime={m_NextTime}")]
    public class AlarmTimer : System.IDisposable
    {
        public delegate void UseEventHandler(ProcessTracker Tracker);

        public string AlarmName;
        private DateTime m_NextTime;

        private System.Timers.Timer m_ClockTimer;

        private UseEventHandler UserProcessor;

        public int ObjectID { get; set; }
        private int SecondsInterval;

        /// <summary>
        /// Number of handler runs so far, passed to each ProcessTracker.
        /// </summary>
        private int m_EventCount;
        
        /// <summary>
        /// Registry of live alarms used by ShutdownAllService; instances leave it in Dispose.
        /// </summary>
        private static List<AlarmTimer> allAlarmList = new List<AlarmTimer>();
        
        /// <summary>
        /// Seed for ObjectID. Each constructor increments it atomically, so the first alarm gets
        /// DataProcessorsBase.InstanceID + 2.
        /// </summary>
        private static int ObjectCounter = DataProcessorsBase.InstanceID + 1;

        /// <summary>
        /// 0 when idle; nonzero while the handler runs or after Close.
        /// </summary>
        private int m_InCalled;
        
        /// <summary>
        /// Minute must be positive, since zero makes the modulo below throw DivideByZeroException.
        /// </summary>
        public AlarmTimer(string Name, UseEventHandler process, int Minute)
        {
            ObjectID = System.Threading.Interlocked.Increment(ref ObjectCounter);

            AlarmName = Name;
            UserProcessor = process;
            SecondsInterval = Minute * 60;

            m_ClockTimer = new System.Timers.Timer();
            m_ClockTimer.Elapsed += OnTimerEvent;

            m_NextTime = DateTime.Now;

            // Seconds elapsed in the current hour. Example: Minute 15 at 10:07:30 gives 450, and
            // 900 - 450 % 900 = 450, so the first tick comes 450000 ms later at 10:15:00. Only the
            // first tick is aligned; later ones add whole intervals to m_NextTime.
            var TotalSeconds = m_NextTime.Minute * 60 + DateTime.Now.Second;

            var FirstTimeInterval = (int)((SecondsInterval - TotalSeconds % SecondsInterval) * 1000);

            m_ClockTimer.Interval = FirstTimeInterval;
            m_ClockTimer.AutoReset = true;
            m_ClockTimer.Enabled = true;

            var t = TimeSpan.FromMilliseconds(FirstTimeInterval);

            m_NextTime += t;

            RuntimeInfoWriter.RuntimeReport("-- AlarmTimer {0} ({1}) Start! FirstTimeInterval: {2},  NextTime: {3}", AlarmName, ObjectID.ToString("X"), t.ToString(), m_NextTime);

            allAlarmList.Add(this);
        }

        private void OnTimerEvent(object o, ElapsedEventArgs e)
        {
            try
            {
                System.Timers.Timer t = (System.Timers.Timer)o;

                // After a service shutdown the timer is closed and the handler no longer runs, but
                // the alarm stays in allAlarmList.
                if (WorkThreadInfo.ShutdownService)
                {
                    RuntimeInfoWriter.RuntimeReport("-- AlarmTimer {0} ({1}) Stop!", AlarmName, ObjectID.ToString("X"));

                    t.Close();

                    return;
                }

                var timeout = (m_NextTime - DateTime.Now).TotalMilliseconds;

                // Advances m_NextTime by whole intervals until it is at least one second ahead, so
                // a late tick reschedules to the next slot instead of firing repeatedly. Example:
                // with a 900 s interval and m_NextTime 0.2 s in the past, one step gives a timeout
                // of 899800 ms.
                while (timeout < 1000) // Max checkmessage frequency
                {
                    m_NextTime = m_NextTime.AddSeconds(SecondsInterval);
                    timeout = (m_NextTime - DateTime.Now).TotalMilliseconds;
                }
                
                var tt = TimeSpan.FromMilliseconds(timeout);

                // The timer is rescheduled before the handler runs, so the next slot stays on time
                // even if the handler is slow.
                t.Interval = timeout;

                // Atomically claims the running flag. A tick arriving while a handler call is
                // still running, or after Close, finds the flag nonzero and returns without
                // calling the handler.
                if (Interlocked.Exchange(ref m_InCalled, 1) != 0)
                {
                    return; // on nested call
                }

                var tracker = new ProcessTracker(AlarmName + "-" + ObjectID.ToString("X"));
                tracker.ProcesedCount = ++m_EventCount;

                // Handler exceptions are swallowed so the flag below is always cleared.
                try
                {
                    UserProcessor(tracker);
                }
                catch (Exception ex)
                { }

                tracker.ProcessEnd();

                Interlocked.Exchange(ref m_InCalled, 0);
            }
            catch (System.Exception ex)
            { }
        }
        
#region IDisposable

        protected virtual void Dispose(bool disposing)
        {
            if (!disposing)
                return;

            m_ClockTimer.Dispose();
        }

        /// <summary>
        /// Raises m_InCalled first so that ticks already queued skip the handler, then closes the
        /// timer and disposes.
        /// </summary>
        public void Close()
        {
            System.Threading.Interlocked.Increment(ref m_InCalled);
            m_ClockTimer.Close();
            Dispose();
        }

        /// <summary>
        /// Logs, unregisters the alarm and releases the timer. Exceptions are swallowed, and
        /// finalization is suppressed in every case.
        /// </summary>
        public void Dispose()
        {
            try
            {
                RuntimeInfoWriter.RuntimeReport("-- AlarmTimer {0} ({1}) Close!", AlarmName, ObjectID.ToString("X"));

                allAlarmList.Remove(this);
                Dispose(true);
            }
            catch
            { }

            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Closes alarms from a snapshot array because each Close removes the alarm from
        /// allAlarmList, which would break a loop over the live list.
        /// </summary>
        public static void ShutdownAllService()
        {
            try
            {
                var t = allAlarmList.ToArray();

                RuntimeInfoWriter.RuntimeReport("Close all AlarmTimer Total: {0}", t.Length);

                foreach (AlarmTimer i in t)
                {
                    i.Close();
                }
            }
            catch (Exception ex)
            { }
        }

#endregion //IDisposable
    }
#endregion

#region Other common tools

    /// <summary>
    /// Runs an action once after a delay on a thread-pool thread; the object returned by Start
    /// offers no way to cancel.
    /// </summary>
    public class OneShotTimer
    {
        private volatile System.Action _callback;

        private OneShotTimer(System.Action callback, long msTime)
        {
            _callback = callback;

            // With the single-argument constructor the timer passes itself as state, which
            // TimerProc uses to dispose it. A period of -1 makes the callback fire only once, and
            // the due time must be -1 or non-negative.
            System.Threading.Timer t = new System.Threading.Timer(TimerProc);
            t.Change(msTime, -1);
        }

        private void TimerProc(object state)
        {
            try
            {
                ((System.Threading.Timer)state).Dispose();
                // Exceptions from the callback are swallowed.
                _callback();
            }
            catch (Exception ex)
            { }
        }

        /// <summary>
        /// Milliseconds are rounded by Convert.ToInt64; for example, 250.4 ms becomes 250.
        /// </summary>
        public static OneShotTimer Start(System.Action callback, TimeSpan time)
        {
            return new OneShotTimer(callback, System.Convert.ToInt64(time.TotalMilliseconds));
        }

        public static OneShotTimer Start(System.Action callback, long msTime)
        {
            return new OneShotTimer(callback, msTime);
        }
    }
#endregion

}
