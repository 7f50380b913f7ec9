using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text;

namespace MelraBex
{
    /// <summary>
    /// Appends runtime messages to one log file under LoggingBasePath; each subclass keeps one
    /// static instance per file.
    /// </summary>
    public class RuntimeInfoWriterBase
    {
        public static string ServiceLocationInfo;
        public static string LoggingBasePath;
        public static string AppName;

        private string m_LogFile;

        public RuntimeInfoWriterBase(string logFile)
        {
            m_LogFile = logFile;
        }

        public void RuntimeLogging(Exception ex)
        {
            SaveRuntimeMessage(ex.StackTrace, ex.TargetSite, null, ex.Message + "[" + ex.GetType().Name + "] ");
        }

        public void RuntimeLogging(string message)
        {
            SaveRuntimeMessage(null, null, null, message);
        }

        public void RuntimeLogging(string fmt, params object[] val)
        {
            SaveRuntimeMessage(null, null, null, string.Format(fmt, val));
        }

        public void RuntimeLogging(ProcessHandle ph, string fmt, params object[] val)
        {
            SaveRuntimeMessage(null, null, ph, string.Format(fmt, val));
        }

        public void SaveRuntimeMessage(string stackTrace, MethodBase method, ProcessHandle ph, string message)
        {
            if (string.IsNullOrEmpty(LoggingBasePath))
                return;
            try
            {
                string filename = LoggingBasePath + m_LogFile;
                lock (this)
                {
                    DataProcessorsBase.CheckLogFileSize(filename, 1000000);
                    using (StreamWriter writer = new StreamWriter(new FileStream(filename, FileMode.Append, FileAccess.Write, FileShare.ReadWrite)))
                    {
                        writer.WriteLine(BuildRuntimeMessage(stackTrace, method, ph, message));
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// "[location] time app Type.Method: message", then the page of ph and the stack trace on lines of their own.
        /// </summary>
        public static string BuildRuntimeMessage(string stackTrace, MethodBase method, ProcessHandle ph, string message)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("[");
            sb.Append(ServiceLocationInfo);
            sb.Append("]  ");
            sb.Append(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss "));
            sb.Append(AppName);
            if (method != null)
            {
                sb.Append(" ");
                if (method.DeclaringType != null)
                    sb.Append(method.DeclaringType.Name).Append(".");
                sb.Append(method.Name);
            }
            sb.Append(": ");
            sb.Append(message);
            if (ph != null && ph.m_BzPage != null)
                sb.AppendFormat("\r\n  {0} {1} {2} {3}", ph.UserIPAddress, ph.UserSessionID, ph.ScriptName, ph.URL);
            if (!string.IsNullOrEmpty(stackTrace))
                sb.Append("\r\n").Append(stackTrace);
            return sb.ToString();
        }

        /// <summary>
        /// One line per frame from start on: "at Type.Method (file:line)".
        /// </summary>
        public static string GetStackTraceWithMethods(StackTrace trace, int start)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = start; i < trace.FrameCount; i++)
            {
                StackFrame frame = trace.GetFrame(i);
                MethodBase method = frame.GetMethod();
                if (method == null)
                    continue;
                sb.Append("   at ");
                if (method.DeclaringType != null)
                    sb.Append(method.DeclaringType.FullName).Append(".");
                sb.Append(method.Name);
                if (frame.GetFileName() != null)
                    sb.AppendFormat(" ({0}:{1})", frame.GetFileName(), frame.GetFileLineNumber());
                sb.Append("\r\n");
            }
            return sb.ToString();
        }
    }
}
