/*
 * Tracks a long-running task's start time, stop time and a counter. When the task has a name, this
 * state is saved as XML in ActiveUserList state data under "TASK_" plus the name. The named
 * constructor restores saved state, and Start and Stop save it. IsStop and StatusInfo read
 * StopTime and treat the default value as still running.
 */
using MelraBex;
using System;
using System.Diagnostics;

namespace MelraBex
{
    /// <summary> 用于控制和监控长时间运行的任务，如 数据更新，文件上传， 记录恢复等。
    /// 
    /// </summary>
    [Serializable()]
    [DebuggerDisplay("StartTime={StartTime}, Elapsed={Elapsed}, IsStop={IsStop()}")]
    public sealed class TaskStatus
    {
        public DateTime StartTime { get; set; }
        public int Count { get; set; }
        public DateTime StopTime { get; set; }
        /// <summary>
        /// Name is kept out of the XML; the storage key already carries it.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public string Name {get;set;}
        [System.Xml.Serialization.XmlIgnore]
        public TimeSpan Elapsed { get { return DateTime.Now - StartTime; } }

        public long ElapsedMilliseconds { get { return (long)(Elapsed.TotalMilliseconds); } }

        public int ElapsedHours { get { return (int)(Elapsed.TotalHours); } }

        public int ElapsedSeconds { get { return (int)(Elapsed.TotalSeconds); } }

        public int ElapsedMinutes { get { return (int)(Elapsed.TotalMinutes); } }

        public TaskStatus(DateTime dt)
        {
            StartTime = dt;
        }

        public TaskStatus()
        {
            StartTime = DateTime.Now;
        }

        /// <summary>
        /// Restores saved state when the name is non-empty; otherwise StartTime is now and nothing
        /// is persisted.
        /// </summary>
        public TaskStatus(String Name)
        {
            this.Name = Name;
            StartTime = DateTime.Now;
            if (!String.IsNullOrEmpty(this.Name))
                RestoreObject("TASK_" + this.Name);
        }

        public override String ToString()
        {
            return Utils.TimeSpanToString(Elapsed);
        }

        /// <summary>
        /// Clears stop time and count and saves at once, so a restart survives a reload under the
        /// same name.
        /// </summary>
        public void Start()
        {
            StartTime = DateTime.Now;
            StopTime = new DateTime();
            this.Count = 0;
            if (!String.IsNullOrEmpty(this.Name))
                BackupObject("TASK_" + this.Name);
        }

        public void Stop()
        {
            StopTime = DateTime.Now;
            if (!String.IsNullOrEmpty(this.Name))
                BackupObject("TASK_" + this.Name);
        }

        public bool IsStop()
        {
            // The default StopTime (year 1) counts as running, and Start sets StopTime back to
            // that default.
            return StopTime.Year > 2010;
        }

        public string StatusInfo
        {
            get
            {
                // A running task shows start, elapsed whole minutes and count. A stopped task
                // shows start and stop, adding the stop's month and day only when its day of month
                // differs from the start's.
                if (StopTime.Year < 2010)
                    return String.Format("{0} ({1})【{2}】", StartTime, ElapsedMinutes, Count);
                if (StopTime.Day == StartTime.Day)
                    return String.Format("{0} - {1}【{2}】", StartTime, StopTime.ToString("HH:mm:ss"), Count);
                else
                    return String.Format("{0} - {1}【{2}】", StartTime, StopTime.ToString("MM/dd HH:mm:ss"), Count);
            }
        }

        public void BackupObject(String ObjectName)
        {
            ActiveUserList.SaveStateData(0, ObjectName, GetBackupString());
        }

        string GetBackupString()
        {
            string szXML = Utils.SerializeObject(this);
            return szXML;
        }

        /// <summary>
        /// Returns null on any deserialization failure so that RestoreObject can fall back.
        /// </summary>
        static TaskStatus Create(String strXML)
        {
            try
            {
                return (TaskStatus)Utils.DeserializeObject<TaskStatus>(strXML);
            }
            catch 
            {
            }

            return null;
        }

        /// <summary>
        /// Returns true only when the saved XML deserializes. If the stored value is not valid
        /// TaskStatus XML, only StartTime is taken from it through Utils.GetObjectDateTimeValue,
        /// and false is returned.
        /// </summary>
        public bool RestoreObject(String ObjectName)
        {
            string Value = ActiveUserList.ReadStateData(0, ObjectName);
            if (!String.IsNullOrEmpty(Value))
            {
                TaskStatus record = Create(Value);
                if (record != null)
                {
                    StartTime = record.StartTime;
                    StopTime = record.StopTime;
                    Count = record.Count;
                    return true;
                }
                else
                {
                    StartTime = Utils.GetObjectDateTimeValue(Value);
                }
            }
            return false;
        }
    }
}
