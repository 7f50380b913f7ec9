using System;
using System.Diagnostics;
using System.Threading;

namespace MelraBex
{
    /// <summary>
    /// A background job for the ActiveUserList job queues; m_Type selects the handler
    /// (DB_BACKGROUNDPROCESS_TYPE), m_CommandData carries its data.
    /// </summary>
    [Serializable]
    [DebuggerDisplay("Job={m_Type}, Notes={m_Notes}")]
    public class SystemJob : ProcesseRequest, IProcesseRequest<SystemJob>
    {
        private static int RequestCounter = 0;

        public int m_RequestID;
        public int m_Type;
        public int m_GroupID;
        public int m_UserID;
        public int m_RecordID;
        public string m_CommandData;
        public string m_Notes;
        public DateTime m_JobTime;

        public SystemJob()
        {
            m_RequestID = Interlocked.Increment(ref RequestCounter);
            m_JobTime = DateTime.Now;
        }

        public SystemJob(int type, string command, int userid, int groupid, string notes)
            : this()
        {
            m_Type = type;
            m_CommandData = command;
            m_UserID = userid;
            m_GroupID = groupid;
            m_Notes = notes;
        }
    }
}
