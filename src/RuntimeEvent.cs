using System;
using System.Diagnostics;

namespace MelraBex
{
    /// <summary>
    /// One row of the RuntimeEvent table, queued by DataProcessorsBase.CreateRuntimeEvent.
    /// </summary>
    [DebuggerDisplay("Category={Category}, Method={MethodName}")]
    public class RuntimeEvent : ProcesseRequest, IProcesseRequest<RuntimeEvent>
    {
        public int Category { get; set; }
        public int GroupID { get; set; }
        public string Keywords { get; set; }
        public string IPAddress { get; set; }
        public string SessionId { get; set; }
        public string MethodName { get; set; }
        public string ScriptName { get; set; }
        public string Message { get; set; }
        public string StackTrace { get; set; }
        public string URL { get; set; }

        public static RuntimeEvent CreateRuntimeEvent(ProcessHandle ph, EVENTCATEGORY category, string method, string stackTrace, string message)
        {
            RuntimeEvent objEvent = new RuntimeEvent();
            objEvent.Category = (int)category;
            objEvent.MethodName = method;
            objEvent.StackTrace = stackTrace;
            objEvent.Message = message;
            if (ph != null)
            {
                objEvent.GroupID = ph.CurrentGroupID;
                objEvent.IPAddress = ph.UserIPAddress;
                objEvent.SessionId = ph.UserSessionID;
                objEvent.ScriptName = ph.ScriptName;
                objEvent.URL = ph.URL;
            }
            return objEvent;
        }
    }
}
