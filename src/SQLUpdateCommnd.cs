/*
 * Queues SQL update statements and, on one background thread, appends those that pass a filter to
 * a daily log file. SingletonSimpleThreadPool<T> is a generic queue drained by a single worker
 * thread, which sleeps on a manual-reset event between rounds. AddRequestObject enqueues under a
 * lock on RequestQueue and then sets that event. SQLUpdateCommnd derives from it with
 * SQLUpdateDetail as the item type. Its static SaveSQLUpdateCommnd overloads wrap their arguments
 * and enqueue them on the one static instance. Its overridden ProcessRequest, running on the
 * worker, drops statements that match a fixed list of patterns and writes the rest as
 * length-prefixed lines.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;
using System.Data;
using System.Security.Cryptography;

namespace MelraBex
{
    /// <summary>
    /// Each constructor calls StartWorkThread once, so an instance has exactly one worker, and
    /// requests are taken in queue order.
    /// </summary>
    public class SingletonSimpleThreadPool<T>
    {
        /// <summary>
        /// Callback used by the default ProcessRequest; a subclass that overrides ProcessRequest
        /// can leave it unset.
        /// </summary>
        public delegate void USER_FUNCTION_PROCESS(WorkThreadInfo objThread, T request);

        /// <summary>
        /// The worker increments this at the start of each round and decrements it at the end, so
        /// it is non-zero while the queue is being drained; IsCompleted reads it.
        /// </summary>
        public int TotalInProcess;
        public DateTime StartTime;
        /// <summary>
        /// Manual-reset event the worker sleeps on; AddRequestObject and CleanQueue set it to wake
        /// the worker early.
        /// </summary>
        private EventWaitHandle WorkThreadWaitHandles;

        public USER_FUNCTION_PROCESS UserProcessFunction { get; set; }

        public int Count
        {
            // Read without taking the RequestQueue lock.
            get { return RequestQueue.Count; }
        }

        public Queue<T> RequestQueue = new Queue<T>();
        public List<WorkThreadInfo> WorkThreadPool = new List<WorkThreadInfo>();

        public SingletonSimpleThreadPool(USER_FUNCTION_PROCESS pfnUserProcess)
        {
            StartTime = DateTime.Now;
            UserProcessFunction = pfnUserProcess;
            StartWorkThread();
        }

        public SingletonSimpleThreadPool()
        {
            StartTime = DateTime.Now;
            StartWorkThread();
        }

        private void StartWorkThread()
        {
            // Created unsignalled, so the first sleep after an empty round lasts until a request
            // arrives or 5 seconds pass.
            WorkThreadWaitHandles = new EventWaitHandle(false, EventResetMode.ManualReset);

            Thread myThread = new Thread(new ParameterizedThreadStart(WorkProcessorThread));
            // The name embeds the thread's hash code and is reused as the WorkThreadInfo
            // identifier.
            myThread.Name = "ProcessPool " + myThread.GetHashCode().ToString();

            WorkThreadInfo objWPInf = new WorkThreadInfo(myThread.Name);
            myThread.Start(objWPInf);
            WorkThreadPool.Add(objWPInf);
        }

        private void WorkProcessorThread(object obj)
        {
            WorkThreadInfo objThread = (WorkThreadInfo)obj;

            // Runs until the static WorkThreadInfo.ShutdownService flag is set; the flag is
            // checked at the top of each round and again before sleeping.
            while (!WorkThreadInfo.ShutdownService)
            {
                objThread.Status = THREADSTATUS.Busy;
                Interlocked.Increment(ref TotalInProcess);

                try
                {
                    int processed = 0;
                    // Count is read outside the lock and checked again inside it, because
                    // CleanQueue or another dequeue can empty the queue in between.
                    while (RequestQueue.Count > 0)
                    {
                        T request;
                        lock (RequestQueue)
                        {
                            if (RequestQueue.Count == 0)
                                break;
                            request = RequestQueue.Dequeue();
                        }

                        // Null items, which can occur when T is a reference type, are skipped and
                        // are not counted as processed.
                        if (request == null)
                            continue;

                        objThread.ProcessStart = DateTime.Now;
                        try
                        {
                            ProcessRequest(objThread, request);
                            processed++;
                        }
                        catch (Exception ex)
                        {
                            // A failing request is logged, and the loop moves on to the next one.
                            DataProcessorsBase.DumpError(ex);
                        }
                    }

                    // FinalizeRequest runs once per round, after the queue is drained, and only if
                    // at least one request succeeded.
                    if (processed > 0)
                        FinalizeRequest(objThread);
                }
                catch (Exception)
                {
                }

                Interlocked.Decrement(ref TotalInProcess);
                objThread.Status = THREADSTATUS.Idle;

                if (WorkThreadInfo.ShutdownService)
                    break;

                // A Set that arrives after the drain but before this Reset is cleared, and its
                // request then waits for the timeout; WaitOne returns on a Set or after 5000 ms.
                WorkThreadWaitHandles.Reset();
                WorkThreadWaitHandles.WaitOne(5000, false);
            }

            objThread.Status = THREADSTATUS.Ended;
        }

        public virtual void ProcessRequest(WorkThreadInfo objThread, T request)
        {
            // With no callback and no override, this throws; the worker catches and logs the
            // exception.
            UserProcessFunction(objThread, request);
        }

        public virtual void FinalizeRequest(WorkThreadInfo objThread)
        {
        }

        /// <summary>
        /// Drops pending requests; a request already dequeued still completes.
        /// </summary>
        public void CleanQueue()
        {
            lock (RequestQueue)
            {
                RequestQueue.Clear();
            }
            WorkThreadWaitHandles.Set();
        }

        public void AddRequestObject(T request)
        {
            lock (RequestQueue)
            {
                RequestQueue.Enqueue(request);
            }
            WorkThreadWaitHandles.Set();
        }

        /// <summary>
        /// Polls every 500 ms and sleeps at least once, even when the queue is already idle.
        /// </summary>
        public void WaitForCompleted()
        {
            do
            {
                Thread.Sleep(500);
            }
            while (!IsCompleted());
        }

        public bool IsCompleted()
        {
            lock (RequestQueue)
            {
                // An empty queue alone is not enough, because the worker may still be running the
                // last dequeued request while TotalInProcess is 1.
                return TotalInProcess == 0 && RequestQueue.Count == 0;
            }
        }
    }

    /// <summary>
    /// One queued statement: the SQL text, either a connection string or a server number, and a
    /// free-form result string that is written into the log.
    /// </summary>
    public class SQLUpdateDetail
    {
        public string SQLString { get; set; }
        public string Results { get; set; }
        public string Connection { get; set; }
        public int ServerID { get; set; }

        public SQLUpdateDetail()
        {
        }

        public SQLUpdateDetail(string connection, string query)
        {
            this.Connection = connection;
            this.SQLString = query;
        }
        public SQLUpdateDetail(string connection, string query, string r)
        {
            this.Connection = connection;
            this.SQLString = query;
            this.Results = r;
        }
        public SQLUpdateDetail(string connection, string query, int recordid)
        {
            this.Connection = connection;
            this.SQLString = query;
            // The record id is stored as decimal text in Results.
            this.Results = recordid.ToString();
        }
        public SQLUpdateDetail(int Server, string query, string r)
        {
            // A null Connection makes ProcessRequest skip its connection-string check.
            this.Connection = null;
            this.ServerID = Server;
            this.SQLString = query;
            this.Results = r;
        }

    }


    public class SQLUpdateCommnd : SingletonSimpleThreadPool<SQLUpdateDetail>
    {
        /// <summary>
        /// These are fields rather than locals, but only the single worker thread uses them; they
        /// are opened for each logged request and closed at its end.
        /// </summary>
        private FileStream OutputFileStream;
        private StreamWriter LogWriter;

        /// <summary>
        /// Created when the class is first used; its base constructor starts the one worker thread,
        /// and every static member enqueues onto it.
        /// </summary>
        static readonly SQLUpdateCommnd _instance = new SQLUpdateCommnd();

        public static int UnProcessUpdate
        {
            get { return _instance.Count; }
        }

        public SQLUpdateCommnd()
        {
        }


        public override void ProcessRequest(WorkThreadInfo objThread, SQLUpdateDetail updateInfo)
        {
            try
            {
                // A statement with a connection string is logged only if that string contains
                // "=PELNEDOR;"; server-number entries have no connection string and skip this
                // test.
                if (updateInfo.Connection != null)
                {
                    if (!updateInfo.Connection.Contains("=PELNEDOR;"))
                    {
                        return;
                    }
                }

                // Statements that start with IF, or contain any of the fragments below, are
                // dropped without logging; the matching is case-sensitive, and Contains matches
                // anywhere in the text.
                if (updateInfo.SQLString.StartsWith("IF"))
                {
                    return;
                }
                if (updateInfo.SQLString.Contains("EXEC CreatePerformanceHistory"))
                {
                    return;
                }
                if (updateInfo.SQLString.Contains("EXEC CreateProcessQueue"))
                {
                    return;
                }
                if (updateInfo.SQLString.Contains("UPDATE XMLTextData"))
                {
                    return;
                }
                if (updateInfo.SQLString.Contains("UPDATE PELNEDOROneReg"))
                {
                    return;
                }
                if (updateInfo.SQLString.Contains("UPDATE UserSessionData"))
                {
                    return;
                }
                if (updateInfo.SQLString.Contains("EXEC SaveUserSessionData"))
                {
                    return;
                }
                if (updateInfo.SQLString.Contains("INSERT INTO LoginHistory"))
                {
                    return;
                }
                if (updateInfo.SQLString.Contains("UPDATE XMLRankingData"))
                {
                    return;
                }
                if (updateInfo.SQLString.Contains("EXEC GetPatronCheckinDayCount"))
                {
                    return;
                }
                if (updateInfo.SQLString.Contains("UPDATE ProcessQueue"))
                {
                    return;
                }
                if (updateInfo.SQLString.Contains("UPDATE LibraryProfile SET XMLData=N'<ASSETS"))
                {
                    return;
                }
                if (updateInfo.SQLString.Contains("UPDATE LibraryProfile SET UpdateFlage"))
                {
                    return;
                }
                if (updateInfo.SQLString.Contains("UPDATE LibraryProfile set Info='<Statist"))
                {
                    return;
                }
                if (updateInfo.SQLString.Contains("UPDATE LibraryProfile set LastAccess='"))
                {
                    return;
                }
                if (updateInfo.SQLString.Contains("UPDATE SearchHistory"))
                {
                    return;
                }
                if (updateInfo.SQLString.Contains("INSERT INTO History2"))
                {
                    return;
                }

                // INTRANET servers also drop DocType updates and XMLData createtime updates.
                if (DataProcessorsBase.BaseInstance.m_ServerType == SERVERTYPE.INTRANET)
                {
                    if (updateInfo.SQLString.Contains("UPDATE DocType"))
                    {
                        return;
                    }
                    if (updateInfo.SQLString.Contains("UPDATE XMLData SET createtime"))
                    {
                        return;
                    }
                }

                // Servers other than PROD and DEV also pass each statement to SaveDataUpdataLogs
                // before the file is written.
                if (DataProcessorsBase.BaseInstance.m_ServerType != SERVERTYPE.PROD
                     && DataProcessorsBase.BaseInstance.m_ServerType != SERVERTYPE.DEV)
                {
                    DataProcessorsBase.BaseInstance.SaveDataUpdataLogs(updateInfo.SQLString, updateInfo.Results);
                }
                // One file per day in the SQLUpdate folder under the working directory, named by
                // the local date; FileShare.ReadWrite lets other handles keep the file open during
                // the append.
                string logFilename = DataProcessorsBase._staticWorkingDir + "SQLUpdate\\SQLUpdate_" + DateTime.Today.ToString("yyyy-MM-dd") + ".log";

                OutputFileStream = new FileStream(logFilename, System.IO.FileMode.Append, System.IO.FileAccess.Write, FileShare.ReadWrite);
                LogWriter = new StreamWriter(OutputFileStream, System.Text.Encoding.UTF8);

                System.Text.StringBuilder strLogs = new System.Text.StringBuilder();
                strLogs.Append(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                // No separator is written between the timestamp and "A ", so an entry reads:
                // timestamp, "A ", ServerID, the Results text in braces, then the SQL.
                strLogs.Append("A ");
                strLogs.Append(updateInfo.ServerID);
                strLogs.Append(" {");
                strLogs.Append(updateInfo.Results);
                strLogs.Append("} ");
                strLogs.Append(updateInfo.SQLString);

                byte[] line = Encoding.UTF8.GetBytes(strLogs.ToString());
                // The prefix is the UTF-8 byte count of the entry plus 2, written as five
                // uppercase hex digits: a 30-byte entry gets the prefix 00020.
                LogWriter.Write((2 + line.Length).ToString("X5"));
                LogWriter.WriteLine(strLogs.ToString());
                LogWriter.Flush();
                // Closing the writer also closes OutputFileStream.
                LogWriter.Close();
            }
            catch (Exception ex)
            {
                // Errors, including I/O failures on the log file, are logged, and the request is
                // dropped.
                DataProcessorsBase.DumpError(ex);
            }
        }

        /// <summary>
        /// Only enqueues; filtering and writing happen later on the worker thread.
        /// </summary>
        public static void SaveSQLUpdateCommnd(string Connection, string text)
        {
            try
            {
                _instance.AddRequestObject(new SQLUpdateDetail(Connection, text));
            }
            catch (Exception ex)
            {
                DataProcessorsBase.DumpError(ex);
            }
        }

        public static void SaveSQLUpdateCommnd(string Connection, string text, string results)
        {
            try
            {
                _instance.AddRequestObject(new SQLUpdateDetail(Connection, text, results));
            }
            catch (Exception ex)
            {
                DataProcessorsBase.DumpError(ex);
            }
        }
        public static void SaveSQLUpdateCommnd(string Connection, string text, int recid)
        {
            try
            {
                _instance.AddRequestObject(new SQLUpdateDetail(Connection, text, recid));
            }
            catch (Exception ex)
            {
                DataProcessorsBase.DumpError(ex);
            }
        }

        /// <summary>
        /// Sets ServerID instead of Connection, which bypasses the connection-string filter.
        /// </summary>
        public static void SaveSQLUpdateCommnd(int ServeriD, string text, string results)
        {
            try
            {
                _instance.AddRequestObject(new SQLUpdateDetail(ServeriD, text, results));
            }
            catch (Exception ex)
            {
                DataProcessorsBase.DumpError(ex);
            }
        }
        /// <summary>
        /// ReOpen and Close do nothing, since ProcessRequest opens and closes the log file for each
        /// request.
        /// </summary>
        public static void ReOpen()
        {
        }
        public static void Close()
        {
        }
    }
}
