/*
 * Pairs a record id with an integer value and collects such pairs in an ArrayList. AddUpdateInfo
 * wraps each pair in a new UpdateInfo; the indexer returns null for an out-of-range read, while an
 * out-of-range write throws as ArrayList does.
 */
using System;

namespace MelraBex
{
    public class UpdateInfo
    {
        public int m_RecordID;
        public int m_Value;
        public UpdateInfo(int recordid, int val)
        {
            m_RecordID = recordid;
            m_Value = val;
        }
    }
    public class UpdateInfoList : System.Collections.ArrayList
    {
        public UpdateInfo this[int idx]
        {
            get
            {
                if (idx < 0 || idx >= this.Count)
                {
                    return null;
                }
                return (UpdateInfo)base[idx];
            }
            set
            {
                base[idx] = value;
            }
        }
        public void AddUpdateInfo(int recordid, int val)
        {
            // Adding the same record id twice keeps both entries; nothing merges them.
            this.Add(new UpdateInfo(recordid, val));
        }
    }
}
