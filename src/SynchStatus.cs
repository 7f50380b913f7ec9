/*
 * Tracks the progress of a named sync job and saves it as serialized text in the StateData table
 * under the key "SYNC_" plus Name, with LibraryID 0. SyncStart loads the saved values if Time is
 * unset and opens a run by stamping StartTime. SyncEnd moves that start time into Time, clears
 * StartTime and saves, so Time holds when the last finished run began. Update(DateTime) also
 * saves, and RestoreObject reloads the values on demand.
 */
using System;
using System.Diagnostics;
using System.Xml.Serialization;

namespace MelraBex
{
    [Serializable()]
    [DebuggerDisplay("Time={Time}, Elapsed={Elapsed}, StartID={StartID}")]
    public class SynchStatus : ObjectAging
    {
        public int StartID { get; set; }
        public DateTime StartTime { get; set; }
        public string Name { get; set; }
        public int Counter { get; set; }

        public SynchStatus() {}

        public static implicit operator SynchStatus(DateTime value)
        {
            // The converted object has an empty Name, so a save from it goes under the key
            // "SYNC_".
            return new SynchStatus("") { Time = value };
        }

        public static implicit operator DateTime(SynchStatus value)
        {
            return value.Time;
        }

        public SynchStatus(string DataName)
        {
            // Resetting to year 1 undoes the base constructor's now, so the first SyncStart finds
            // Time unset and loads from the database.
            Time = new DateTime();
            this.Name = DataName;
        }

        public void SyncEnd()
        {
            // Calling the base Update skips the saving override, so the single save below happens
            // after StartTime is cleared.
            base.Update(StartTime);
            StartTime = new DateTime();
            BackupObject();
        }

        public override void Update(DateTime dt)
        {
            base.Update(dt);
            BackupObject();
        }

        public void RestoreObject()
        {
            string cmdText = "SELECT TOP 1 StateData FROM StateData WITH(NOLOCK) WHERE StateKey=N'SYNC_" + (Name ?? "").Replace("'", "''") + "' AND LibraryID=0";

            SynchStatus val = null;
            using (BzObject bzDB = new BzObject())
            {
                val = Create(bzDB.SingleStringValue(cmdText));
            }

            // A missing row or unreadable text gives null and leaves the fields as they were; Name
            // is never copied.
            if (val != null)
            {
                Time = val.Time;
                StartID = val.StartID;
                StartTime = val.StartTime;
                Counter = val.Counter;
            }
        }

        public void SyncStart()
        {
            if (Time.Year < 1900)
            {
                string cmdText = "SELECT TOP 1 StateData FROM StateData WITH(NOLOCK) WHERE StateKey=N'SYNC_" + (Name ?? "").Replace("'", "''") + "' AND LibraryID=0";

                SynchStatus val = null;
                using (BzObject bzDB = new BzObject())
                {
                    val = Create(bzDB.SingleStringValue(cmdText));
                }

                if (val != null)
                {
                    Time = val.Time;
                    StartID = val.StartID;
                    StartTime = val.StartTime;
                    Counter = val.Counter;
                }
            }

            // A StartTime loaded from a save made mid-run is kept along with its StartID and
            // Counter; the three fields restart only when no run is open.
            if (StartTime.Year < 1900)
            {
                StartTime = DateTime.Now;
                StartID = 0;
                Counter = 0;
            }
        }

        public void BackupObject()
        {
            try
            {
                string cmdText = "SELECT RecordID FROM StateData WITH(NOLOCK) WHERE StateKey=N'SYNC_" + (Name ?? "").Replace("'", "''") + "' AND LibraryID=0";

                using (BzObject bzDB = new BzObject())
                {
                    // A RecordID above zero updates that row; otherwise a new row is inserted. Any
                    // exception is swallowed, so a failed save gives the caller no error.
                    int RecordID = bzDB.SingleIntValue(cmdText);

                    bzDB.AddItem("LibraryID", 0);
                    bzDB.AddItem("StateKey", "SYNC_" + Name);
                    bzDB.AddItem("StateData", GetBackupString());
                    bzDB.AddDateTimeItem("SaveTime", DateTime.Now);

                    if (RecordID > 0)
                    {
                        bzDB.Update("StateData", RecordID);
                    }
                    else
                    {
                        bzDB.Insert("StateData");
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        public string GetBackupString()
        {
            return Utils.SerializeObject(this);
        }

        public static SynchStatus Create(string strXML)
        {
            try
            {
                // Any deserialization failure, including empty text, returns null.
                return Utils.DeserializeObject<SynchStatus>(strXML);
            }
            catch
            {
            }

            return null;
        }

        /// <summary>
        /// Unlike the base ToString, this prints even when Time is unset.
        /// </summary>
        public new string ToString()
        {
            return string.Format("Time: {0}, Elapsed: {1}, StartID: {2}, StartTime: {3}", Time.ToString(), Elapsed.ToString(), StartID, StartTime);
        }
    }
}
