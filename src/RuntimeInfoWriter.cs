/*
 * Static logging entry points that send exceptions, messages and traces to one shared writer per
 * class, each bound to its own log file. The file also has a helper that stores a performance
 * history row in the database. Every static call in a class goes through the same static instance,
 * which is created when the class is first used, so all callers append to one file.
 * RuntimeMethodMonitor repeats the RuntimeInfoWriter reporting methods against a separate file, so
 * method-level monitoring stays apart from general runtime reports.
 */
using System;
using System.Diagnostics;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Reflection;
using System.Threading;

namespace MelraBex
{
    public static class RegHive
    {
        public static UIntPtr HKEY_LOCAL_MACHINE = new UIntPtr(0x80000002u);
        public static UIntPtr HKEY_CURRENT_USER = new UIntPtr(0x80000001);
    }
    public class RuntimeInfoWriter : RuntimeInfoWriterBase
    {
        static RuntimeInfoWriter LogWriter = new RuntimeInfoWriter("RuntimeReport.log");

        public RuntimeInfoWriter(string LogFile) : base(LogFile)
        {
        }
        public static void RuntimeReport(Exception ex)
        {
            // Thread aborts are dropped rather than logged, so stopping a worker with Thread.Abort
            // does not fill the log with errors.
            if (ex is ThreadAbortException)
            {
                return;
            }
            LogWriter.RuntimeLogging(ex);
        }
        public static void RuntimeReport(string message)
        {
            LogWriter.RuntimeLogging(message);
        }
        public static void RuntimeReport(string fmt, params object[] val)
        {
            LogWriter.RuntimeLogging(fmt, val);
        }
        public static void RuntimeReport(ProcessHandle ph, string fmt, params object[] val)
        {
            LogWriter.RuntimeLogging(ph, fmt, val);
        }
        public static void RuntimeTrace(string fmt, params object[] val)
        {
            string st = RuntimeInfoWriterBase.GetStackTraceWithMethods(new StackTrace(true), 2);
            // Frame 0 is RuntimeTrace itself and frame 1 is its caller, so GetFrame(2) records the
            // method one level further up, the caller's caller.
            var frame = new StackTrace().GetFrame(2);
            var mi = frame.GetMethod();
            LogWriter.SaveRuntimeMessage(st, mi, null, string.Format(fmt, val));
        }

        public static void CreatePerformanceHistory(string Name, DateTime StartTime, int ProcessCnt, string fmt, params object[] val)
        {
            CreatePerformanceHistory(Name, StartTime, ProcessCnt, string.Format(fmt, val));
        }
        public static void CreatePerformanceHistory(string Name, DateTime StartTime, int ProcessCnt, string Notes)
        {
            var bzo = new BzObject { CommandTimeout = 10800 };
            // Database failures go to DataProcessorsBase.DumpError and are not rethrown, so a
            // caller recording history never gets an exception from this method; the BzObject is
            // disposed in every case.
            try
            {
                // LibraryID and StoredProcedure are always sent as 0; only the name, start time,
                // count and notes change from call to call.
                bzo.AddInputParameter("@LibraryID", 0);
                bzo.AddInputParameter("@Name", Name, 100);
                bzo.AddInputParameter("@StartTime", StartTime);
                bzo.AddInputParameter("@StoredProcedure", 0);
                bzo.AddInputParameter("@ProcessCnt", ProcessCnt);
                bzo.AddInputParameter("@Notes", Notes, 200);
                bzo.ExecuteStoreProcedure("CreatePerformanceHistory");
            }
            catch (Exception ex)
            {
                DataProcessorsBase.DumpError(ex);
            }
            finally
            {
                bzo.Dispose();
            }
        }
    }
    public class RuntimeMethodMonitor : RuntimeInfoWriterBase
    {
        /// <summary>
        /// This is separate from RuntimeInfoWriter's writer, so reports made through this class go
        /// only to MethodMonitor.log.
        /// </summary>
        static RuntimeMethodMonitor LogWriter = new RuntimeMethodMonitor("MethodMonitor.log");

        public RuntimeMethodMonitor(string LogFile) : base(LogFile)
        {
        }
        public static void RuntimeReport(Exception ex)
        {
            if (ex is ThreadAbortException)
            {
                return;
            }
            LogWriter.RuntimeLogging(ex);
        }
        public static void RuntimeReport(string message)
        {
            LogWriter.RuntimeLogging(message);
        }
        public static void RuntimeReport(string fmt, params object[] val)
        {
            LogWriter.RuntimeLogging(fmt, val);
        }
        public static void RuntimeReport(ProcessHandle ph, string fmt, params object[] val)
        {
            LogWriter.RuntimeLogging(ph, fmt, val);
        }
        public static void RuntimeTrace(string fmt, params object[] val)
        {
            string st = RuntimeInfoWriterBase.GetStackTraceWithMethods(new StackTrace(true), 2);
            var frame = new StackTrace().GetFrame(2);
            var mi = frame.GetMethod();
            LogWriter.SaveRuntimeMessage(st, mi, null, string.Format(fmt, val));
        }
    }
}
