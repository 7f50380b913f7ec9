/*
 * Appends error records to a log file in a directory chosen once when the type initializes. Every
 * DumpError and PrintError overload ends in DumpError(string, MethodBase, ProcessHandle, string).
 * That method drops "collection was modified" messages outside install mode, echoes the message to
 * the console, and calls SaveRuntimeMessage. SaveRuntimeMessage opens the file in append mode on
 * every call and swallows any error. The Exception overloads ignore ThreadAbortException, and most
 * of them take the reported method from the stack frame just above them.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Diagnostics;
using System.Text;
using System.IO;
using System.Reflection;

namespace MelraBex
{
    public class RuntimeError
    {
        /// <summary>
        /// Set only when LOGFILESPATH is not configured.
        /// </summary>
        public static string _staticRunningDirectory;
        /// <summary>
        /// 对于在线运行反馈触角监控的系统进行记录
        /// </summary>
        public static void DumpError(string StackTrace, System.Reflection.MethodBase method, ProcessHandle ph, string message)
        {
            // In install mode every message is logged, the collection-modified ones included. It
            // is logged without the current page name and without console output.
            if (ActiveUserList.m_SystemNeedInstall == true)
            {
                SaveRuntimeMessage(_ErrorLogFile, GetStackTraceWithMethods(2) + StackTrace, method, ph, message);

                return;
            }

            // Matches both the English text and a localized form of the collection-modified
            // message.
            if (message.Contains("Collection was modified") || message.Contains("集合已修改"))
            {
                return;
            }

            Console.WriteLine(message);
            SaveRuntimeMessage(_ErrorLogFile, Utils.GetCurrentPageName() + GetStackTraceWithMethods(2) + StackTrace, method, ph, message);
        }

        public delegate void SaveLogsAsyncDelegate(string text, string IPAddress);

        /// <summary>
        /// Computed once per AppDomain by the static initializer, so later configuration changes
        /// have no effect.
        /// </summary>
        public static string _staticWorkingDir = GetLogfilesPathSetting();
        public static string _ErrorLogFile = "RuntimeError.log";

        /// <summary>
        /// A configured "D:\logs" becomes "D:\logs\". When nothing is configured, a base directory
        /// of "C:\inetpub\site\" gives "C:\LogFiles\". A base directory whose second character is
        /// not ':' gets the fixed E:\LogFiles\ path. The directory is not created here.
        /// </summary>
        private static string GetLogfilesPathSetting()
        {
            string ret = Utils.GetConfiguration("LOGFILESPATH");
            if (string.IsNullOrEmpty(ret) == true)
            {
                _staticRunningDirectory = AppDomain.CurrentDomain.BaseDirectory;
                if (_staticRunningDirectory[1] == ':')
                    ret = _staticRunningDirectory.Substring(0, 1) + @":\LogFiles\";
                else
                    ret = @"E:\LogFiles\";
            }
            else
            {
                if (ret.EndsWith(@"\") == false)
                    ret = ret + @"\";
            }

            Utils.SystemMessage("DataProcessorsBase, Set _staticWorkingDir to: {0}", ret);
            return ret;
        }

        /// <summary>
        /// Returns silently when no working directory is set. A new FileStream is opened per
        /// message, and any exception from opening or writing is swallowed, so a failure to log is
        /// not reported.
        /// </summary>
        public static void SaveRuntimeMessage(string LogFile, string StackTrace, System.Reflection.MethodBase method, ProcessHandle ph, string message)
        {
            if (string.IsNullOrEmpty(_staticWorkingDir) == true)
            {
                return;
            }
            try
            {
                var runtimeerrors = new StreamWriter(new FileStream(_staticWorkingDir + LogFile, FileMode.Append, FileAccess.Write));
                runtimeerrors.WriteLine(RuntimeInfoWriterBase.BuildRuntimeMessage(StackTrace, method, ph, message));
                runtimeerrors.Flush();
                runtimeerrors.Close();
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// The trace is taken inside this method, so this method and DumpError are its first two
        /// frames. A start of 2 (as used by DumpError) is passed on to RuntimeInfoWriterBase with
        /// that trace.
        /// </summary>
        public static string GetStackTraceWithMethods(int start)
        {
            return RuntimeInfoWriterBase.GetStackTraceWithMethods(new StackTrace(true), start);
        }
        /// <summary>
        /// Without a base instance, returns a handle wrapping a null page, so callers still receive
        /// a handle.
        /// </summary>
        public static ProcessHandle GetApplicationDefaultProcessHandle()
        {
            if (DataProcessorsBase.BaseInstance == null)
            {
                return new ProcessHandle((WebPageLib)null);
            }
            return DataProcessorsBase.BaseInstance.GetDefaultProcessHandle();
        }
        /// <summary>
        /// Concatenates the StackFrame.ToString text of the frames from index start to the end,
        /// with no separator added between them.
        /// </summary>
        public static string GetStackTrace(StackTrace trace, int start)
        {
            StringBuilder builder = new StringBuilder();
            int FrameCount = trace.FrameCount;

            for (int Index = start; Index < FrameCount; Index++)
            {
                StackFrame sf = trace.GetFrame(Index);
                builder.Append(sf.ToString());
            }
            return builder.ToString();
        }

        /// <summary>
        /// Frame 1 of a new StackTrace is the caller of PrintError, and that caller is recorded as
        /// the method. The message goes through string.Format, so literal braces in fmt must be
        /// escaped.
        /// </summary>
        public static void PrintError(string fmt, params object[] val)
        {
            string StackTrace = RuntimeInfoWriterBase.GetStackTraceWithMethods(new StackTrace(true), 1);
            var method = new StackTrace().GetFrame(1).GetMethod();
            RuntimeError.DumpError(StackTrace, method, RuntimeError.GetApplicationDefaultProcessHandle(), string.Format(fmt, val));
        }

        public static void PrintError(string StackTrace, System.Reflection.MethodBase method, ProcessHandle ph, string fmt, params object[] val)
        {
            DumpError(StackTrace, method, ph, string.Format(fmt, val));
        }
        /// <summary>
        /// Frame 1 is the method that called this overload. It is passed down explicitly so that
        /// the deeper overloads do not change it.
        /// </summary>
        public static void DumpError(Exception ex)
        {
            if (ex is System.Threading.ThreadAbortException)
            {
                return;
            }
            var method = new StackTrace().GetFrame(1).GetMethod();

            DumpError(ex, method, RuntimeError.GetApplicationDefaultProcessHandle());
        }

        /// <summary>
        /// The logged message is the exception message followed by the exception type name in
        /// brackets. The exception's own StackTrace is used as the trace.
        /// </summary>
        public static void DumpError(Exception ex, MethodBase method, ProcessHandle ph)
        {
            if (ex is System.Threading.ThreadAbortException)
            {
                return;
            }
            DumpError(ex.StackTrace, method, ph, ex.Message + "[" + ex.GetType().Name + "] ");
        }
        public static void DumpError(Exception ex, string message)
        {
            if (ex is System.Threading.ThreadAbortException)
            {
                return;
            }
            var method = new StackTrace().GetFrame(1).GetMethod();
            DumpError(ex, method, RuntimeError.GetApplicationDefaultProcessHandle(), message);
        }
        public static void DumpError(Exception ex, MethodBase method, ProcessHandle ph, string message)
        {
            if (ex is System.Threading.ThreadAbortException)
            {
                return;
            }
            string names = ex.Message + "[" + ex.GetType().Name + "] " + message;
            DumpError(ex.StackTrace, method, ph, names);
        }
        public static void DumpError(Exception ex, string fmt, params object[] val)
        {
            if (ex is System.Threading.ThreadAbortException)
            {
                return;
            }
            DumpError(ex, string.Format(fmt, val));
        }
    }
}
