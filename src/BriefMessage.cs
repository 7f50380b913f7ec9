/*
 * Holds a compact message record (ids, writer, title, creation time, level, poll and style) and an
 * ArrayList of such records that also carries an owner id and a topic style. The list's indexer
 * returns null for an out-of-range read rather than throwing.
 */
using System;

namespace MelraBex
{
    public class BriefMessage
    {
        public int m_Style;
        public int m_Level;
        public int m_Poll;
        public int m_RecordID;
        public int m_ReplyID;
        public int m_Msgid;
        public int m_Userid;
        public string m_Writer;
        public string m_Title;
        public DateTime m_CreateTime;
        /// <summary>
        /// Only the record id and level come from the caller; the other ids, poll and style start
        /// at zero, and writer, title and time keep their defaults until assigned directly.
        /// </summary>
        public BriefMessage(int recid, int L)
        {
            m_RecordID = recid;
            m_Msgid = 0;
            m_Userid = 0;
            m_Level = L;
            m_Poll = 0;
            m_Style = 0;
        }
    }
    public class BriefMessageList : System.Collections.ArrayList
    {
        public int m_OwnerID;
        public int m_TopicStyle;
        public BriefMessageList()
        {
            m_OwnerID = 0;
            m_TopicStyle = 0;
        }
        public BriefMessage this[int idx]
        {
            get
            {
                // Reading index -1 or Count gives null, so callers must check for null; the setter
                // has no guard and throws on a bad index as ArrayList does.
                if (idx < 0 || idx >= this.Count)
                {
                    return null;
                }
                return (BriefMessage)base[idx];
            }
            set
            {
                base[idx] = value;
            }
        }
    }
}
