/*
 * Runs work on background threads and measures how long it takes. BGProcessThread starts one
 * dedicated thread per call to run a single user delegate. ProcessThreadPool<T> feeds queued
 * requests to a fixed set of worker threads, which wake on an event or every five seconds.
 * ProcessTriggers calls one method repeatedly on its own thread, waiting a set interval or until
 * signalled between runs. WorkThreadInfo holds each thread's status, progress counters and
 * WorkThreadPerformance object, while ProcessTimeSpan records elapsed-time checkpoints and a
 * shared per-title history. The pool, trigger and wait loops check the static
 * WorkThreadInfo.ShutdownService flag, which StopAllRunningThreads sets to true to make them stop.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Diagnostics;
using System.Threading;

namespace MelraBex
{
    #region ThreadDecl
    /// <summary>
    /// The StartProcessThread overloads build an instance, assign its delegate and tracker, and
    /// then start its thread. The constructors alone create no thread, so an instance made with
    /// them stays with IsAlive false.
    /// </summary>
    [DebuggerDisplay("Name={m_TimeSpan.m_Title}, Alive={IsAlive}")]
    public class BGProcessThread : WorkThreadInfo
    {
        /// <summary>
        /// This delegate receives the ProcessTracker that was handed to StartProcessThread, which
        /// may be null.
        /// </summary>
        public delegate void ThreadStartMethod(ProcessTracker Tracker);
        /// <summary>
        /// This delegate receives the BGProcessThread itself, so the work can set ProcessTotal and
        /// ProcesedCount and have ProgressMessage report them.
        /// </summary>
        public delegate void ThreadStartMethodWithThreadInfo(WorkThreadInfo ThreadInfo);
        /// <summary>
        /// The two fields are alternatives. Each StartProcessThread overload sets one of them, and
        /// CallMethod runs the WithThreadInfo delegate whenever it is non-null.
        /// </summary>
        private ThreadStartMethod ThreadDelegate;
        private ThreadStartMethodWithThreadInfo ThreadDelegateWithThreadInfo;

        public int m_GroupID;
        public ProcessTimeSpan m_TimeSpan;
        public bool m_IsBusy;
        public string m_Title;
        public DateTime StartTime { get { return m_TimeSpan.m_StartTime; } }
        private ProcessTracker objTracker;

        /// <summary>
        /// With gid 7, ThreadName becomes "BP GID:7" and the time span is titled "Background
        /// ProcessThread gid:7". m_Title stays null with this constructor.
        /// </summary>
        public BGProcessThread(int gid) : base("BP GID:" + gid.ToString())
        {
            this.m_TimeSpan = new ProcessTimeSpan("Background ProcessThread gid:" + gid.ToString());
            this.m_GroupID = gid;
        }

        /// <summary>
        /// The one title is used as the ThreadName, the time span title and m_Title.
        /// </summary>
        public BGProcessThread(int gid, string title) : base(title)
        {
            this.m_TimeSpan = new ProcessTimeSpan(title);
            this.m_GroupID = gid;
            this.m_Title = title;
        }
        /// <summary>
        /// This is the thread entry point. It counts itself in the shared counter, marks itself
        /// busy, resets its progress fields, runs the delegate and reports any exception rather
        /// than rethrowing it, so the thread always ends normally. The finally block clears
        /// m_IsBusy and decrements the counter even when the delegate fails.
        /// </summary>
        private void CallMethod()
        {
            Interlocked.Increment(ref WorkThreadInfo.ProcessThreadCounter);
            m_IsBusy = true;
            this.ProcessStart = DateTime.Now;
            // With ProcessTotal 0 and ProcesedCount 0, ProgressMessage reads "Procesed: 0,
            // Elapsed: n" until the delegate sets a total.
            this.ProcessTotal = 0;
            this.ProcesedCount = 0;

            try
            {
                // If the caller passed a null delegate, neither field is set, the call below
                // throws, and the catch reports it.
                if (this.ThreadDelegateWithThreadInfo != null)
                {
                    this.ThreadDelegateWithThreadInfo(this);
                }
                else
                {
                    this.ThreadDelegate(objTracker);
                }
            }
            catch (Exception ex)
            {
                RuntimeInfoWriter.RuntimeReport("-- BGProcessThread({0}) Exception: {1}", this.ThreadName, ex.Message);
            }
            finally
            {
                m_IsBusy = false;
                // Interlocked is needed because every running BGProcessThread updates the same
                // static counter from its own thread.
                Interlocked.Decrement(ref WorkThreadInfo.ProcessThreadCounter);
            }
        }


        /// <summary>
        /// A null title makes the other overload pick the gid-only constructor.
        /// </summary>
        public static BGProcessThread StartProcessThread(int gid, ProcessTracker Tracker, ThreadStartMethod threadDelegate)
        {
            return StartProcessThread(gid, Tracker, threadDelegate, null);
        }

        public static BGProcessThread StartProcessThread(int gid, ProcessTracker Tracker, ThreadStartMethod threadDelegate, string title)
        {
            BGProcessThread obj;

            if (title == null)
            {
                obj = new BGProcessThread(gid);
            }
            else
            {
                obj = new BGProcessThread(gid, title);
            }

            // The delegate and tracker are assigned before Start, so CallMethod already sees them
            // when the new thread runs it.
            obj.ThreadDelegate = threadDelegate;
            obj.objTracker = Tracker;
            // WordThread is stored so that IsAlive can follow the thread. A new Thread is a
            // foreground thread by default, so it keeps the process running until the delegate
            // returns.
            obj.WordThread = new Thread(obj.CallMethod);
            obj.WordThread.Start();
            return obj;
        }

        public static BGProcessThread StartProcessThread(int gid, ProcessTracker Tracker, ThreadStartMethodWithThreadInfo threadDelegate)
        {
            return StartProcessThread(gid, Tracker, threadDelegate, null);
        }

        /// <summary>
        /// This mirrors the overload above but stores the delegate that receives the thread object.
        /// CallMethod runs that delegate ahead of the tracker-based one.
        /// </summary>
        public static BGProcessThread StartProcessThread(int gid, ProcessTracker Tracker, ThreadStartMethodWithThreadInfo threadDelegate, string title)
        {
            BGProcessThread obj;

            if (title == null)
            {
                obj = new BGProcessThread(gid);
            }
            else
            {
                obj = new BGProcessThread(gid, title);
            }

            obj.ThreadDelegateWithThreadInfo = threadDelegate;
            obj.objTracker = Tracker;
            obj.WordThread = new Thread(obj.CallMethod);
            obj.WordThread.Start();
            return obj;
        }
    }

    /// <summary>
    /// This is a plain request type for ProcessThreadPool. It records its creation time, and the
    /// pool stores the processing time through SetProcessCompleted.
    /// </summary>
    [Serializable]
    [DebuggerDisplay("CreateTime={CreateTime}")]
    public class ProcesseRequest : IProcesseRequest<ProcesseRequest>
    {
        #region IProcesseRequest
        public DateTime CreateTime { get; set; }
        public int TimeSpan { get; set; }
        /// <summary>
        /// The pool fills this in milliseconds after each run, and the pool then feeds this value
        /// into its performance totals.
        /// </summary>
        public int ProcessTime { get; set; }

        public ProcesseRequest()
        {
            this.CreateTime = DateTime.Now;
        }

        public void SetProcessCompleted(int processtime)
        {
            this.ProcessTime = processtime;
        }

        public void SetRequestCompleted()
        {
            // If created at 10:00:00.000 and completed at 10:00:01.250, TimeSpan becomes 1250.
            // Fractions of a millisecond are dropped by the int cast.
            this.TimeSpan = (int)(DateTime.Now - this.CreateTime).TotalMilliseconds;
        }

        public void ProcessRequest(WorkThreadInfo objThread)
        {
        }

        #endregion
    }


    /// <summary>
    /// This class holds the state shared between a running thread and the code that reports on it.
    /// It serves both as the base of BGProcessThread and as the per-worker record of
    /// ProcessThreadPool.
    /// </summary>
    [DebuggerDisplay("Name={ThreadName}, Count={ProcessCount} [{RuntimeInfo}]")]
    public class WorkThreadInfo
    {
        /// <summary>
        /// This counts the BGProcessThreads currently inside CallMethod, which changes it only
        /// through Interlocked.
        /// </summary>
        public static int ProcessThreadCounter = 0;
        /// <summary>
        /// Each instance made with the name constructor takes the next ThreadID from this counter,
        /// starting at 1.
        /// </summary>
        private static int ObjectCounter = 0;

        public WorkThreadInfo(string name)
        {
            this.ThreadID = Interlocked.Increment(ref ObjectCounter);
            this.Performance = new WorkThreadPerformance();
            this.ThreadName = name;
            this.Status = THREADSTATUS.Idle;
        }

        /// <summary>
        /// This constructor leaves ThreadID at 0 and ThreadName null, and it does not set Status.
        /// </summary>
        public WorkThreadInfo(ProcessTracker tracker)
        {
            this.Tracker = tracker;
            this.Performance = new WorkThreadPerformance();
        }

        /// <summary>
        /// Once set to true, this makes the pool workers and trigger loops leave their loops. No
        /// shown code sets it back to false.
        /// </summary>
        public static bool ShutdownService = false;

        #region Thread
        /// <summary>
        /// This returns false until WordThread is assigned. The pool constructor never assigns
        /// WordThread to its workers, so their IsAlive stays false.
        /// </summary>
        public bool IsAlive
        {
            get
            {
                if (WordThread == null)
                {
                    return false;
                }
                return WordThread.IsAlive;
            }
        }
        public int ThreadID { get; set; }
        public Thread WordThread { get; set; }
        public string ThreadName { get; set; }
        public string RuntimeInfo { get; set; }
        public DateTime ProcessStart { get; set; }
        public WorkThreadPerformance Performance { get; set; }
        public THREADSTATUS Status { get; set; }
        public ProcessTracker Tracker { get; set; }
        public int ProcessTotal { get; set; }
        public int ProcesedCount { get; set; }
        /// <summary>
        /// Only the first call logs and sets the flag; later calls do nothing.
        /// </summary>
        public static void StopAllRunningThreads()
        {
            if (ShutdownService == false)
            {
                RuntimeInfoWriter.RuntimeReport("-- Stop All Running Threads");
                ShutdownService = true;
            }
        }

        public int ProcessCount { get { return Performance.TotalProcessCount; } }
        public int AvgTimeSpan { get { return Performance.AverageTimeSpan; } }
        public TimeSpan LiveTime { get { return Performance.LiveTime; } }
        /// <summary>
        /// This measures from ProcessStart, which the pool resets before each request and
        /// CallMethod sets once. Before either sets it, ProcessStart holds DateTime.MinValue.
        /// </summary>
        public TimeSpan ProcessElapsed { get { return DateTime.Now - ProcessStart; } }
        public string MeasurePeriod { get { return Performance.MeasurePeriod; } }
        public float IdleRate { get { return Performance.IdleRate; } }

        /// <summary>
        /// This appends one self-closing WorkThread element. The ◢ and ◣ marks are turned into &lt;
        /// and &gt; only in GetThreadPoolInfoDetailView, after Utils.FormatXML has run.
        /// ProcessThreadPool.ThreadPoolInfo calls this method without that replacement.
        /// </summary>
        public void BuildRuntimeInfo(System.Text.StringBuilder strInfo)
        {
            strInfo.Append("<WorkThread");
            // {0} appears twice, so ThreadName fills both the tpoolid query value and the
            // attribute value.
            strInfo.AppendFormat(" ◢a href='default.aspx?tpoolid={0}'◣ThreadName◢/a◣=\"{0}\"", ThreadName);
            strInfo.AppendFormat(" Status=\"{0}\"", Status.ToString());
            strInfo.AppendFormat(" Elapsed=\"{0}\"", Utils.TimeSpanToString(ProcessElapsed));
            strInfo.AppendFormat(" TotalProcessCount=\"{0}\"", Performance.TotalProcessCount);
            strInfo.AppendFormat(" MeasurePeriod=\"{0}\"", MeasurePeriod);
            strInfo.AppendFormat(" CurrentPeriodProcessCount=\"{0}\"", Performance.CurrentPeriodProcessCount);
            strInfo.AppendFormat(" AvgTimeSpan=\"{0}\"",  AvgTimeSpan);
            // The N format uses the current culture's number format, so an IdleRate of 12.5 can
            // appear as "12.50%".
            strInfo.AppendFormat(" IdleRate=\"{0:N}%\"", IdleRate);
            strInfo.AppendFormat(" RuntimeInfo=\"{0}\"", RuntimeInfo);
            strInfo.Append(" />");
        }

        public void AddMeasureVolume(double Milliseconds)
        {
            Performance.AddMeasureVolume(Milliseconds);
        }

        public void PerformanceReset()
        {
            Performance.Reset();
        }

        #endregion

        /// <summary>
        /// The text depends on the counters. With ProcessTotal 0 and ProcesedCount -1 it reads
        /// "Elapsed: 42". With ProcessTotal 0 and a count of 5 it reads "Procesed: 5, Elapsed: 42".
        /// With a total of 10 and a count of 3 it reads "Progress: 3 / 10, Elapsed: 42". Seconds
        /// are truncated.
        /// </summary>
        public string ProgressMessage
        {
            get
            {
                if (ProcessTotal == 0)
                {
                    if (ProcesedCount < 0)
                    {
                        return string.Format("Elapsed: {0}", (int)((DateTime.Now - ProcessStart).TotalSeconds));
                    }
                    return string.Format("Procesed: {0}, Elapsed: {1}", ProcesedCount, (int)((DateTime.Now - ProcessStart).TotalSeconds));
                }
                return string.Format("Progress: {0} / {1}, Elapsed: {2}", ProcesedCount, ProcessTotal, (int)((DateTime.Now - ProcessStart).TotalSeconds));
            }
        }

        /// <summary>
        /// This combines the thread's element with the tracker's TimeSpan.ToXML(1) output when a
        /// tracker is set. It then formats the result and swaps in the angle brackets for the
        /// anchor.
        /// </summary>
        public string GetThreadPoolInfoDetailView()
        {
            System.Text.StringBuilder strInfo = new StringBuilder();
            BuildRuntimeInfo(strInfo);
            if (this.Tracker != null) strInfo.Append(this.Tracker.TimeSpan.ToXML(1));
            return Utils.FormatXML(strInfo.ToString()).Replace("◢", "<").Replace("◣", ">");
        }
    }

    /// <summary>
    /// The constructor creates and starts a fixed set of workers. AddRequestObject queues requests
    /// and wakes the workers. Each request goes to UserProcessFunction when one is set, and
    /// otherwise to its own ProcessRequest. Its elapsed milliseconds are then stored on the request
    /// and added to both the worker's and the pool's performance.
    /// </summary>
    public sealed class ProcessThreadPool<T> where T : IProcesseRequest<T>, new()
    {
        public delegate void USER_FUNCTION_PROCESS(WorkThreadInfo objThread, T request);
        public USER_FUNCTION_PROCESS UserProcessFunction { get; set; }
        public string ProcessorName;
        public int numWorkThreadsInPool;
        /// <summary>
        /// This counts workers that are inside a drain pass, not queued requests. It changes only
        /// through Interlocked, and IsCompleted depends on it.
        /// </summary>
        public int TotalInProcess = 0;
        public DateTime StartTime;

        /// <summary>
        /// Enqueue and Dequeue happen under a lock on the queue itself. Count is also read outside
        /// that lock as a quick check, and the dequeue path checks it again inside the lock.
        /// </summary>
        public Queue<T> RequestQueue = new Queue<T>();
        /// <summary>
        /// This event uses manual reset, so one Set releases every waiting worker until a worker
        /// calls Reset.
        /// </summary>
        private EventWaitHandle WorkThreadWaitHandles;
        public List<WorkThreadInfo> WorkThreadPool = new List<WorkThreadInfo>();

        //------------------Performance Info-------------------
        public int Count { get { return RequestQueue.Count; } }
        public double AverageTimeSpan { get { return ThreadPoolPerformance.AverageTimeSpan; } }
        public double CurrentPeriodAverageTimeSpan { get { return ThreadPoolPerformance.CurrentPeriodAverageTimeSpan; } }

        public int RequestCount { get { return ThreadPoolPerformance.TotalProcessCount; } }
        public int TimeoutCount { get { return ThreadPoolPerformance.TimeoutCount; } }

        public WorkThreadPerformance ThreadPoolPerformance;
        public double TimeoutLimit
        {
            get { return ThreadPoolPerformance.TimeoutLimit; }
            set { ThreadPoolPerformance.TimeoutLimit = value; }
        }

        public double AverageTraffic { get { return ThreadPoolPerformance.AverageTraffic; } }
        public double CurrentTraffic { get { return ThreadPoolPerformance.CurrentPeriodAccessTraffic; } }
        public double AccessTrafficAverage { get { return ThreadPoolPerformance.CurrentPeriodAccessTrafficAverage; } }

        /// <summary>
        /// The workers start before the constructor returns, so the pool is live at once. With
        /// numThread zero or less, no worker is created and queued requests are never taken.
        /// </summary>
        public ProcessThreadPool(string Name, int numThread, USER_FUNCTION_PROCESS pfnUserProcess)
        {
            this.StartTime = DateTime.Now;
            this.ProcessorName = Name;
            this.ThreadPoolPerformance = new WorkThreadPerformance();
            this.UserProcessFunction = pfnUserProcess;
            this.numWorkThreadsInPool = numThread;
            this.WorkThreadWaitHandles = new EventWaitHandle(false, EventResetMode.ManualReset);

            for (int i = 0; i < numWorkThreadsInPool; i++)
            {
                Thread pWorkThread = new Thread(WorkProcessorThread);
                pWorkThread.Name = "ProcessPool " + pWorkThread.GetHashCode().ToString();

                WorkThreadInfo thread = new WorkThreadInfo(pWorkThread.Name);
                // Start runs before Add, so a worker can already be running before it appears in
                // WorkThreadPool.
                pWorkThread.Start(thread);
                WorkThreadPool.Add(thread);
            }
        }

        /// <summary>
        /// Each pass marks the worker Busy and counts it in TotalInProcess. It then drains the
        /// queue, returns the worker to Idle and, if the queue is empty, waits up to five seconds.
        /// When the shutdown flag is seen, the worker is marked Ended.
        /// </summary>
        private void WorkProcessorThread(object obj)
        {
            WorkThreadInfo objThread = (WorkThreadInfo)obj;

            while (!WorkThreadInfo.ShutdownService)
            {
                objThread.Status = THREADSTATUS.Busy;
                Interlocked.Increment(ref TotalInProcess);
                try
                {
                    while (RequestQueue.Count > 0)
                    {
                        T request;
                        lock (RequestQueue)
                        {
                            // Another worker may take the last item between the outer Count check
                            // and this lock. This check prevents Dequeue on an empty queue, and
                            // the break ends the drain loop.
                            if (RequestQueue.Count == 0)
                            {
                                break;
                            }
                            request = RequestQueue.Dequeue();
                        }

                        // A null request is skipped and gets no timing.
                        if (request != null)
                        {
                            // This resets ProcessStart for each request, so ProcessElapsed below
                            // covers this request only.
                            objThread.ProcessStart = DateTime.Now;

                            try
                            {
                                if (UserProcessFunction != null)
                                {
                                    UserProcessFunction(objThread, request);
                                }
                                else
                                {
                                    request.ProcessRequest(objThread);
                                }
                            }
                            catch (Exception ex)
                            {
                                // A failing request is logged and still timed below, and the
                                // worker moves on to the next request.
                                RuntimeInfoWriter.RuntimeReport("-- ProcessThreadPool({0}) Request Exception: {1}", objThread.ThreadName, ex.Message);
                            }

                            // A request that ran for 350.7 ms gets ProcessTime 350, and that value
                            // is fed to both the worker's and the pool's performance.
                            TimeSpan progressTime = objThread.ProcessElapsed;

                            request.SetProcessCompleted((int)progressTime.TotalMilliseconds);
                            objThread.AddMeasureVolume(request.ProcessTime);
                            this.ThreadPoolPerformance.AddMeasureVolume(request.ProcessTime);
                        }
                    }
                }
                catch (Exception)
                {
                }

                // The decrement runs only after the drain, so IsCompleted sees zero only when no
                // worker is partway through a pass.
                Interlocked.Decrement(ref TotalInProcess);
                objThread.Status = THREADSTATUS.Idle;
                // Checking here lets a worker exit at once on shutdown instead of waiting up to
                // five seconds first.
                if (WorkThreadInfo.ShutdownService)
                {
                    break;
                }

                // The event is reset before the queue is checked. A Set that comes after the Reset
                // still ends the wait, and a request queued before it is caught by the Count
                // check. The 5000 ms timeout makes the loop check the queue and shutdown flag
                // again anyway.
                this.WorkThreadWaitHandles.Reset();
                if (RequestQueue.Count == 0)
                {
                    this.WorkThreadWaitHandles.WaitOne(5000, true);
                }
            }
            objThread.Status = THREADSTATUS.Ended;
            RuntimeInfoWriter.RuntimeReport("-- ProcessThreadPool({0}) Thread End!", objThread.ThreadName);
        }

        /// <summary>
        /// Set wakes every waiting worker because the event uses manual reset. Workers that find
        /// the queue already empty go back to waiting.
        /// </summary>
        public void AddRequestObject(T request)
        {
            lock (RequestQueue)
            {
                RequestQueue.Enqueue(request);
            }
            this.WorkThreadWaitHandles.Set();
        }

        /// <summary>
        /// This polls every 500 ms, so it waits at least 500 ms even when the pool is idle. It
        /// returns only when IsCompleted is true at one of the checks.
        /// </summary>
        public void WaitForCompleted()
        {
            while (true)
            {
                Thread.Sleep(500);
                if (IsCompleted())
                {
                    break;
                }
            }
        }

        public bool IsCompleted()
        {
            // A request that has been dequeued but is still running keeps TotalInProcess above
            // zero, so an empty queue alone is not enough.
            return this.TotalInProcess == 0 && RequestQueue.Count == 0;
        }

        /// <summary>
        /// Only workers marked Idle are counted; Busy and Ended workers are not.
        /// </summary>
        public int IdleCount
        {
            get
            {
                int count = 0;
                foreach (WorkThreadInfo objThread in this.WorkThreadPool)
                {
                    if (objThread.Status == THREADSTATUS.Idle)
                    {
                        count++;
                    }
                }
                return count;
            }
        }
        /// <summary>
        /// This averages the workers' idle rates and raises a negative result to 0. Workers at 40
        /// and 60 give 50.
        /// </summary>
        public float IdleRate
        {
            get
            {
                Double total = 0;
                foreach (WorkThreadInfo objThread in this.WorkThreadPool)
                {
                    total += objThread.IdleRate;
                }

                double rate = total / this.WorkThreadPool.Count;
                if (rate < 0)
                {
                    rate = 0;
                }
                return (float)rate;
            }
        }

        /// <summary>
        /// This returns an attribute fragment rather than a whole element. Period is written as
        /// minutes:seconds of CurrentPeriod, so 2 minutes 5 seconds shows as "02:05" and any hours
        /// are left out. The last Traffic placeholder is filled with an empty string.
        /// </summary>
        public string RuntimeInfo
        {
            get
            {
                System.Text.StringBuilder strInfo = new StringBuilder();
                strInfo.AppendFormat(" Today RequestCount=\"{0}\"", RequestCount);
                strInfo.AppendFormat(" AverageTraffic=\"{0:N}\"", AverageTraffic);
                strInfo.AppendFormat(" AverageTimeSpan=\"{0}\"", AverageTimeSpan);
                strInfo.AppendFormat(" TimeoutCount=\"{0}\"\n", TimeoutCount);
                strInfo.AppendFormat(" Period=\"{0:D2}:{1:D2}\"", this.ThreadPoolPerformance.CurrentPeriod.Minutes, this.ThreadPoolPerformance.CurrentPeriod.Seconds);
                strInfo.AppendFormat(" TimeSpan=\"{0}\"", CurrentPeriodAverageTimeSpan);
                strInfo.AppendFormat(" RequestQueue=\"{0}\"", RequestQueue.Count);
                strInfo.AppendFormat(" IdleCount=\"{0}\"", IdleCount);
                strInfo.AppendFormat(" IdleRate=\"{0:N}%\"", IdleRate);
                strInfo.AppendFormat(" Traffic=\"{0:N}({1:N})/Second => {2}\"", CurrentTraffic, AccessTrafficAverage, "");

                return strInfo.ToString();
            }
        }

        /// <summary>
        /// This wraps each worker's BuildRuntimeInfo output in one WorkThreadPool element. If an
        /// exception occurs, it returns whatever text was built up to that point.
        /// </summary>
        public string ThreadPoolInfo
        {
            get
            {
                StringBuilder strInfo = new StringBuilder();

                try
                {
                    strInfo.AppendFormat("<WorkThreadPool Size=\"{0}\" Idle=\"{1}\" RequestQueue=\"{2}\" StartTime=\"{3}\" Elapsed=\"{4}\" RequestCount=\"{5}\" TotalInProcess=\"{6}\" >",
                        this.WorkThreadPool.Count, IdleCount, RequestQueue.Count, StartTime, (DateTime.Now - StartTime).ToString(), RequestCount, TotalInProcess);
                    foreach (WorkThreadInfo objThread in this.WorkThreadPool)
                    {
                        objThread.BuildRuntimeInfo(strInfo);
                    }
                    strInfo.Append("</WorkThreadPool>");
                }
                catch (Exception)
                {
                }
                return strInfo.ToString();
            }
        }

        /// <summary>
        /// The pool's totals are reset before each worker's. An exception stops the remaining
        /// resets without any report.
        /// </summary>
        public void PerformanceReset()
        {
            try
            {
                this.ThreadPoolPerformance.Reset();
                foreach (WorkThreadInfo objThread in this.WorkThreadPool)
                {
                    objThread.PerformanceReset();
                }
            }
            catch (Exception)
            {
            }
        }
    }

    #endregion

    #region ProcessTimeSpan
    /// <summary>
    /// This keeps at most the first 100 sample values for one title, while TotalTimeSpan and
    /// TotalCount keep growing with every sample.
    /// </summary>
    public class PerformanceCheckPoint : List<double>
    {
        public string Title;
        public double TotalTimeSpan;
        public int TotalCount;

        public PerformanceCheckPoint(string t)
        {
            Title = t;
        }
    }

    /// <summary>
    /// This holds a checkpoint's title, its milliseconds since the ProcessTimeSpan started, and its
    /// milliseconds since the previous checkpoint.
    /// </summary>
    public class CheckPoint
    {
        public string Title;
        public long TotalTimeSpan;
        public int TimeSpan;
        public CheckPoint(string t, int tts, int ts)
        {
            Title = t;
            TotalTimeSpan = tts;
            TimeSpan = ts;
        }

        public System.TimeSpan Elapsed
        {
            get { return System.TimeSpan.FromMilliseconds(TotalTimeSpan); }
        }

        public System.TimeSpan CheckPointTimeSpan
        {
            get { return System.TimeSpan.FromMilliseconds(TimeSpan); }
        }
    }

    /// <summary>
    /// Timing starts at construction. AddCheckPoint and ReportTimeSpan measure against
    /// m_LastTimeSpan, which starts at 0. PerformanceHist is one static dictionary shared by every
    /// instance and keyed by title.
    /// </summary>
    public class ProcessTimeSpan
    {
        static int ObjectCounter = 0;
        public DateTime m_StartTime;
        public int m_ProcessID;
        public int m_ObjectID;
        public int m_LastTimeSpan;
        public string m_Title;
        public List<CheckPoint> m_CheckPoint;
        /// <summary>
        /// SavePerformanceHist takes a lock on this dictionary while it adds entries and updates
        /// them.
        /// </summary>
        public static Dictionary<string, PerformanceCheckPoint> PerformanceHist = new Dictionary<string, PerformanceCheckPoint>();
        public int ProcesedCount { get; set; }

        public ProcessTimeSpan(string title)
        {
            // ToXML writes this -1 out unless a caller changes it.
            ProcesedCount = -1;
            m_CheckPoint = new List<CheckPoint>();
            this.m_StartTime = DateTime.Now;
            Process p = System.Diagnostics.Process.GetCurrentProcess();
            m_ProcessID = p.Id;
            // This sequential id tells apart the lines that different instances write through
            // ReportTimeSpan.
            m_ObjectID = Interlocked.Increment(ref ObjectCounter);
            m_Title = title;
        }

        public ProcessTimeSpan()
            : this("")
        {
        }

        public TimeSpan Elapsed
        {
            get { return DateTime.Now - m_StartTime; }
        }

        public int TotalSeconds
        {
            get { return (int)Elapsed.TotalSeconds; }
        }
        public int TotalMinutes
        {
            get { return (int)Elapsed.TotalMinutes; }
        }
        public int TotalHours
        {
            get { return (int)Elapsed.TotalHours; }
        }

        public int TotalMilliseconds
        {
            get { return (int)Elapsed.TotalMilliseconds; }
        }

        /// <summary>
        /// If the first checkpoint comes at 120 ms, it stores 120/120. A second one at 300 ms
        /// stores 300/180 and returns 180, because each span is measured from m_LastTimeSpan.
        /// </summary>
        public int AddCheckPoint(string fmt, params object[] val)
        {
            string title = String.Format(fmt, val);
            int totalTimeSpan = TotalMilliseconds;
            int timeSpan = totalTimeSpan - this.m_LastTimeSpan;

            m_CheckPoint.Add(new CheckPoint(title, totalTimeSpan, timeSpan));
            this.m_LastTimeSpan = totalTimeSpan;

            return timeSpan;
        }

        /// <summary>
        /// The first call for a title creates its entry. Every call adds to the total and the
        /// count, but only the first 100 values are kept as samples.
        /// </summary>
        public void SavePerformanceHist(string Title, int value)
        {
            lock (PerformanceHist)
            {
                PerformanceCheckPoint pchk;
                if (false == PerformanceHist.TryGetValue(Title, out pchk))
                {
                    pchk = new PerformanceCheckPoint(Title);
                    ProcessTimeSpan.PerformanceHist.Add(Title, pchk);
                }
                pchk.TotalTimeSpan += value;
                pchk.TotalCount++;
                if (pchk.Count < 100)
                {
                    pchk.Add(value);
                }
            }
        }

        /// <summary>
        /// This returns without logging when Handle is null or CurrentGroupID is 0. With
        /// NormalValue 500, a total of 420 ms is only saved to the history, while 900 ms is logged
        /// with every checkpoint before being saved. Exceptions are swallowed.
        /// </summary>
        public void ReportTimeSpan(ProcessHandle Handle, string Title, int NormalValue)
        {
            try
            {
                if (Handle == null) return;

                int GroupID = Handle.CurrentGroupID;
                if (GroupID == 0)
                {
                    return;
                }

                int totalTimeSpan = TotalMilliseconds;
                // These three spaces indent the title in the logged header line.
                string spaceTitle = "   ";
                if (totalTimeSpan <= NormalValue)
                {
                    SavePerformanceHist(Title, totalTimeSpan);
                    return;
                }

                DataProcessorsBase.RuntimeDebugInfo("TIMESPAN: {0}: {1}{2}/{3}, {4}/{5}, RecordID:{6}, UserID:{7}/{8}",
                    m_ObjectID.ToString(), spaceTitle, totalTimeSpan.ToString(),
                    (totalTimeSpan - this.m_LastTimeSpan).ToString(), Title, Handle.ScriptName,
                    Handle.CurrentRecordID.ToString(), GroupID.ToString(), Handle.CurrentUserID.ToString());

                foreach (CheckPoint pt in this.m_CheckPoint)
                {
                    DataProcessorsBase.RuntimeDebugInfo("{0}:    {1}/{2},     {3}",
                        m_ObjectID.ToString(), pt.TotalTimeSpan.ToString(), pt.TimeSpan.ToString(), pt.Title);
                }
                // After a logged report, later spans are measured from this point.
                this.m_LastTimeSpan = totalTimeSpan;
                SavePerformanceHist(Title, totalTimeSpan);
            }
            catch
            {
            }
        }

        /// <summary>
        /// This uses the layout of the ReportTimeSpan log but shows the process id instead of the
        /// object id. It returns the text and leaves m_LastTimeSpan unchanged.
        /// </summary>
        public string GetReport(string Title)
        {
            StringBuilder strInfo = new StringBuilder();
            try
            {
                int totalTimeSpan = TotalMilliseconds;
                strInfo.AppendFormat("TIMESPAN: {0}: {1} {2}/{3}\r\n",
                                m_ProcessID.ToString(), Title, totalTimeSpan.ToString(),
                                 (totalTimeSpan - this.m_LastTimeSpan).ToString());

                foreach (CheckPoint pt in this.m_CheckPoint)
                {
                    strInfo.AppendFormat("{0}:    {1}/{2},     {3}\r\n", m_ProcessID, pt.TotalTimeSpan, pt.TimeSpan, pt.Title);
                }
            }
            catch
            {
            }
            return strInfo.ToString();
        }

        /// <summary>
        /// A timeunit of 1 writes whole seconds, 2 writes Utils.TimeSpanToString of Elapsed, and
        /// any other value writes milliseconds. The TimeSpan attribute is always milliseconds since
        /// m_LastTimeSpan, and the closing tag is added even after an exception.
        /// </summary>
        public string ToXML(int timeunit = 0)
        {
            StringBuilder strInfo = new StringBuilder();
            strInfo.AppendFormat("<PERFORMANCE Title=\"{0}\"", m_Title);
            strInfo.AppendFormat(" TIME=\"{0}\"", this.m_StartTime);
            strInfo.AppendFormat(" ProcesedCount=\"{0}\"", ProcesedCount);
            strInfo.AppendFormat(" Status=\"{0}\">", Utils.MemoryStatus);

            try
            {
                int totalTimeSpan = TotalMilliseconds;
                if (timeunit == 1)
                {
                    strInfo.AppendFormat("<TIMESPAN TotalTimeSpan=\"{0} Seconds\" TimeSpan=\"{1}\" />", TotalSeconds.ToString(), (totalTimeSpan - this.m_LastTimeSpan).ToString());
                }
                else if (timeunit == 2)
                {
                    strInfo.AppendFormat("<TIMESPAN TotalTimeSpan=\"{0}\" TimeSpan=\"{1}\" />", Utils.TimeSpanToString(Elapsed), (totalTimeSpan - this.m_LastTimeSpan).ToString());
                }
                else
                {
                    strInfo.AppendFormat("<TIMESPAN TotalTimeSpan=\"{0} Milliseconds\" TimeSpan=\"{1}\" />", totalTimeSpan.ToString(), (totalTimeSpan - this.m_LastTimeSpan).ToString());
                }

                foreach (CheckPoint pt in this.m_CheckPoint)
                {
                    strInfo.AppendFormat("<CHECKPOINT TotalTimeSpan=\"{0}\" TimeSpan=\"{1}\" Title=\"{2}\" />", Utils.TimeSpanToString(pt.TotalTimeSpan), Utils.TimeSpanToString((long)pt.TimeSpan), pt.Title);
                }
            }
            catch
            {
            }
            strInfo.Append("</PERFORMANCE>");
            return strInfo.ToString();
        }

        /// <summary>
        /// This variant always uses milliseconds and adds line breaks. It leaves out the
        /// ProcesedCount and Status attributes.
        /// </summary>
        public string ToXMLLine()
        {
            StringBuilder strInfo = new StringBuilder("\r\n<PERFORMANCE Title=\"");
            strInfo.Append(m_Title);
            strInfo.Append("\" TIME=\"");
            strInfo.Append(m_StartTime.ToString());
            strInfo.Append("\">\r\n");

            try
            {
                int totalTimeSpan = TotalMilliseconds;
                strInfo.AppendFormat("<TIMESPAN TotalTimeSpan=\"{0} Milliseconds\" TimeSpan=\"{1}\" />\r\n",
                                     totalTimeSpan.ToString(), (totalTimeSpan - this.m_LastTimeSpan).ToString());

                foreach (CheckPoint pt in this.m_CheckPoint)
                {
                    strInfo.AppendFormat("<CHECKPOINT TotalTimeSpan=\"{0}\" TimeSpan=\"{1}\" Title=\"{2}\" />\r\n",
                                          Utils.TimeSpanToString(pt.TotalTimeSpan), Utils.TimeSpanToString((long)pt.TimeSpan), pt.Title);
                }
            }
            catch
            {
            }
            strInfo.Append("</PERFORMANCE>\r\n\r\n");
            return strInfo.ToString();
        }


        /// <summary>
        /// Each title lists its stored samples as comma-separated values with a break after every
        /// 17. The count is checked only after being incremented, so a break comes when it passes
        /// 15. The average is truncated: a total of 1050 over 4 samples shows 262.
        /// </summary>
        public static string GetPerformanceHist()
        {
            StringBuilder strInfo = new StringBuilder();
            foreach (PerformanceCheckPoint ptx in PerformanceHist.Values)
            {
                strInfo.Append(ptx.Title);
                strInfo.Append(":<br>");
                int cnt = 0;
                foreach (double pt in ptx)
                {
                    strInfo.Append(pt);
                    if (cnt++ > 15)
                    {
                        cnt = 0;
                        strInfo.Append("<br>");
                    }
                    else
                    {
                        strInfo.Append(",");
                    }
                }
                // The summary line is skipped for an entry whose count is zero.
                if (ptx.TotalCount > 00)
                {
                    strInfo.AppendFormat("<br>Total Count:{0}, TimeSpan:{1}, Agv:{2}", ptx.TotalCount.ToString(), ptx.TotalTimeSpan.ToString(), (int)(ptx.TotalTimeSpan / ptx.TotalCount));
                }

                strInfo.Append("<br><br>");
            }
            return strInfo.ToString();
        }
    }
    #endregion

    #region ProcessTriggers
    /// <summary>
    /// The constructor starts the loop thread at once. It runs the method immediately and then
    /// again after each interval, or earlier when SetEvent is called.
    /// </summary>
    public class ProcessTriggers
    {
        private EventWaitHandle _ActionEvent = new AutoResetEvent(false);
        private BackgroundProcessMethod BackgroundThread;
        private Thread _ScanThread = null;
        private int ScanInterval;
        private int EventCount;
        private string TriggersName;
        public DateTime m_ProcessTime;

        public ProcessTriggers(string name, int interval, BackgroundProcessMethod ProcessHandle)
        {
            this.ScanInterval = interval;
            this.TriggersName = name;
            this.BackgroundThread = ProcessHandle;
            _ScanThread = new Thread(BaseBackgroundProcessor);
            _ScanThread.Start();
        }

        private void BaseBackgroundProcessor()
        {
            EventWaitHandle[] handle = new EventWaitHandle[1];
            handle[0] = _ActionEvent;

            Utils.SystemMessage("※ BACKGROUNDPROCESSOR ({0}, Interval {1:N0} START) ※", TriggersName, ScanInterval);

            RuntimeInfoWriter.RuntimeReport("※ BACKGROUNDPROCESSOR ({0} Interval {1:N0}) START ※", TriggersName, ScanInterval);
            while (!WorkThreadInfo.ShutdownService)
            {
                try
                {
                    this.m_ProcessTime = DateTime.Now;
                    ProcessTracker ProcessTrack = new ProcessTracker(TriggersName);
                    // Pre-increment numbers the first run 1.
                    ProcessTrack.ProcesedCount = ++this.EventCount;
                    ProcessTrack.ProcessInterval = ScanInterval;
                    try
                    {
                        BackgroundThread(ProcessTrack);
                    }
                    finally
                    {
                        // ProcessEnd runs even when the method throws. The outer catch then
                        // reports the error and the loop goes on.
                        ProcessTrack.ProcessEnd();
                    }
                }
                catch (Exception ex)
                {
                    RuntimeInfoWriter.RuntimeReport("-- ※ BACKGROUNDPROCESSOR ({0}) Exception: {1}", TriggersName, ex.Message);
                }
                // Reset drops any SetEvent that came while the method was running. The wait then
                // ends early only for a signal that arrives during the wait, or else after
                // ScanInterval milliseconds.
                _ActionEvent.Reset();
                _ActionEvent.WaitOne(ScanInterval, false);
            }
            RuntimeInfoWriter.RuntimeReport("-- ※ BACKGROUNDPROCESSOR ({0}) END  ※", TriggersName);
        }

        /// <summary>
        /// This wakes the loop early. A call made while the method is running is cleared by the
        /// Reset before the next wait.
        /// </summary>
        public void SetEvent()
        {
            _ActionEvent.Set();
        }
    }

    /// <summary>
    /// Properties are matched by exact name only. A type mismatch or a read-only target property
    /// makes SetValue throw, which ends the copy and returns false, and properties copied before
    /// that keep their new values.
    /// </summary>
    public class ObjectMapping<TT, ST>
    {
        // Copies the values of same-named properties by reflection
        public bool ObjectCopy(TT target, ST source)
        {

            try
            {
                // Get the type of each object
                System.Reflection.PropertyInfo[] tProperties = typeof(TT).GetProperties();
                // The lookup uses the static type ST, so properties that exist only on the
                // source's runtime type are not found.
                System.Type sType = typeof(ST);

                // Loop through the target properties
                foreach (System.Reflection.PropertyInfo tProperty in tProperties)
                {

                    // Get the matching property in the source object
                    System.Reflection.PropertyInfo sProperty = sType.GetProperty(tProperty.Name);

                    // If there is none, skip
                    if (sProperty == null)
                        continue;

                    // Get the value of the source object's property
                    object objTemp = null;
                    // This will throw an non-existent Index error if you try to access nonexistent parameter in a property array
                    // so we need some error handling.

                    objTemp = sProperty.GetValue(source, null);
                    // Set the target object's property to the value of the source object's property
                    tProperty.SetValue(target, objTemp, null);

                }
                // True means every property matched by name was copied.
                return true;
            }
            catch (Exception)
            {
            }
            // This is reached only after an exception, and no rollback happens.
            return false;
        }
    }
    #endregion
}
