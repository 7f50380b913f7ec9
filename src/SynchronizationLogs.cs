/*
 * Gives static entry points that all forward to one shared writer for SynchronizationLogs.log,
 * which is created when the class is first used; the base class does the writing itself.
 */
using System;
using System.Threading;
using System.Reflection;
using System.Diagnostics;

namespace MelraBex
{
    public class SynchronizationLogs : RuntimeInfoWriterBase
    {
        static SynchronizationLogs LogWriter = new SynchronizationLogs("SynchronizationLogs.log");

        public SynchronizationLogs(string LogFile)
            : base(LogFile)
        {
        }

        public static void RuntimeReport(Exception ex)
        {
            // Thread aborts are dropped without being logged.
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
            string stackTrace = GetStackTraceWithMethods(new StackTrace(true), 2);
            // Frame 0 is this method and frame 1 is its caller, so frame 2 is the method that
            // called the caller.
            MethodBase method = new StackTrace().GetFrame(2).GetMethod();
            LogWriter.SaveRuntimeMessage(stackTrace, method, null, string.Format(fmt, val));
        }
    }
}
