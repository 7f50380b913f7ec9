/*
 * A request record that carries the requested library number and error details, and passes all
 * timing to its ProcessTimeSpan; the constructor always creates that object, so the forwarding
 * members never see a null Progress.
 */
using System;
using System.Diagnostics;
using System.Data.SqlClient;

namespace MelraBex
{
    [Serializable, DebuggerDisplay("LibraryID={RequestedLibrary}, ErrorCode={ErrorCode}, Message={Message}")]
    public class ServiceRequestHandle
    {
        public int RequestedLibrary { get; set; }
        public ProcessTimeSpan Progress { get; set; }
        public int ErrorCode { get; set; }
        public string Description { get; set; }
        public string Message { get; set; }
        public int SearchTypeCode { get; set; }

        public ServiceRequestHandle(int libid)
        {
            Progress = new ProcessTimeSpan();
            RequestedLibrary = libid;
        }
        public string ToXML(int timeunit = 0)
        {
            return Progress.ToXML(timeunit);
        }
        public int TotalMilliseconds
        {
            get
            {
                return Progress.TotalMilliseconds;
            }
        }

        public int AddCheckPoint(string fmt, params object[] val)
        {
            return Progress.AddCheckPoint(fmt, val);
        }
        public void SetHeader(string txt)
        {
            // Stores the header on Progress, in its m_Title field, rather than on this handle.
            Progress.m_Title = txt;
        }
    }
}
