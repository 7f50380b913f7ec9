/*
 * Records one data change or internal job as a SystemJob that can be rendered as a log line and
 * serialized. Each constructor stamps a fresh GUID string and the current local time, then fills
 * the inherited command data, user and group from whatever source it is given. ToString renders
 * the record as one LOGINFO XML line. The ISerializable pair writes and reads fields through
 * SerializationWriter and SerializationReader in one fixed sequence that both sides must keep.
 */
using System;
using System.Text;
using System.Xml.XPath;
using System.Runtime.Serialization;

namespace MelraBex
{
    [Serializable]
    public class TransactionInfo : SystemJob, ISerializable ,IProcesseRequest<TransactionInfo>
    {

        /// <summary>
        /// Update kinds stored in m_UpdateType; constructors taking a short also put the value into
        /// the job name passed to the base, for example "TransactionInfo:3" for UPDATETYPE_NEW.
        /// </summary>
        public const short UPDATETYPE_DELETE =  1;
        public const short UPDATETYPE_FULL   =  2;
        public const short UPDATETYPE_NEW    =  3;
        public const short UPDATETYPE_PARCEL =  4;
        public const short UPDATETYPE_INTERNAL =  10;
        public const short UPDATETYPE_STATUS = 20;
        public const short UPDATETYPE_SCRIPTS = 100;
    

        public int m_UpdateType;
        public DateTime m_Time;
        public FormDataList m_Info;
        public string m_IPAddress;
        public string m_OriginalData;
        /// <summary>
        /// Not serialized: every constructor, the deserializing one included, makes a new GUID, so
        /// a copy read back gets a different UniqueID.
        /// </summary>
        public string UniqueID;

        /// <summary>
        /// Leaves m_Info null, so it must be assigned before AddInfo or ToString is called.
        /// </summary>
        public TransactionInfo()
        {
        }

        public TransactionInfo(short updatetype)
            : base(30002, "", 0 , 0, "TransactionInfo:" + updatetype.ToString())
        {
            Guid uid = Guid.NewGuid();
            UniqueID = uid.ToString();
            m_Info = new FormDataList();
            m_Time = DateTime.Now;
            m_UpdateType = updatetype;
        }
        
        /// <summary>
        /// Keeps dbinfo only as its XML text in m_CommandData; m_Info starts as a new empty list,
        /// so AddInfo fills a separate list.
        /// </summary>
        public TransactionInfo(short updatetype, int groupid, int userid, string IPAddr, FormDataList dbinfo)
            : base(30002, "", 0, 0, "TransactionInfo:" + updatetype.ToString())
        {
            Guid uid = Guid.NewGuid();
            UniqueID = uid.ToString();
            m_Info = new FormDataList();
            if (dbinfo != null)
            {
                m_CommandData = dbinfo.GetInfoXMLString();
            }
            else
            {
                m_CommandData = "";
            }
            m_GroupID = groupid;
            m_UserID = userid;
            m_IPAddress = IPAddr;
            m_Time = DateTime.Now;
            m_UpdateType = updatetype;
        }

        /// <summary>
        /// Passes t, uid and gid straight to the base, fixes the type to UPDATETYPE_INTERNAL and
        /// leaves the command data empty.
        /// </summary>
        public TransactionInfo(int t, int uid, int gid)
            : base(t, "", uid, gid, "TransactionInfo uid:" + uid.ToString())
        {
            Guid guid = Guid.NewGuid();
            UniqueID = guid.ToString();
            m_CommandData = "";
            m_Time = DateTime.Now;
            m_UpdateType = TransactionInfo.UPDATETYPE_INTERNAL;
            m_Info = new FormDataList();
        }
        /// <summary>
        /// Here dbinfo serves twice, as XML text in m_CommandData and as m_Info itself, so later
        /// AddInfo calls change the caller's list. A null userinfo leaves user and group as the
        /// base set them.
        /// </summary>
        public TransactionInfo(int t, short updatetype, UserSessionBase userinfo, FormDataList dbinfo)
            : base(t, "", 0, 0, "TransactionInfo updatetype:" + updatetype.ToString())
        {
            Guid guid = Guid.NewGuid();
            UniqueID = guid.ToString();
            if (dbinfo != null)
            {
                m_CommandData = dbinfo.GetInfoXMLString();
            }
            else
            {
                m_CommandData = "";
            }
            m_Info = dbinfo ?? new FormDataList();
            if (userinfo != null)
            {
                m_GroupID = userinfo.GroupID;
                m_UserID = userinfo.m_USERID;
            }
            m_Time = DateTime.Now;
            m_UpdateType = updatetype;
        }
        
        public void AddInfo(string name, string text)
        {
            m_Info.AddItem(name, text);
        }

        public override string ToString()
        {
            // Output shape: LOGINFO with a Time attribute followed by m_Info's XML where further
            // attributes go, then a DATABASE element holding m_CommandData, an optional ORIGINAL
            // element, and a closing tag plus CRLF. Both strings are spliced in raw, so they must
            // already be valid XML fragments.
            StringBuilder sb = new StringBuilder("<LOGINFO Time=\"");
            sb.Append(m_Time.ToString("yyyy-MM-dd HH:mm:ss.ffff"));
            sb.Append("\" ");
            sb.Append(m_Info.GetInfoXMLString());
            sb.Append(">");
            sb.Append("<DATABASE ");
            sb.Append(m_CommandData);
            sb.Append(" />");
            if (m_OriginalData != null)
            {
                sb.Append("<ORIGINAL ");
                sb.Append(m_OriginalData);
                sb.Append(" />");
            }
            sb.Append("</LOGINFO>\r\n");
            return sb.ToString();
        }

        #region ISerializable 成员
        /// <summary>
        /// The write order must match the read order in the deserializing constructor field by
        /// field; changing a Write on one side only shifts every later value.
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext ctxt)
        {
            SerializationWriter sw = SerializationWriter.GetWriter();
            sw.Write(m_RequestID);
            sw.Write(m_Type);
            sw.Write(m_GroupID);
            sw.Write(m_UserID);
            sw.Write(m_RecordID);
            sw.Write(m_CommandData);
            sw.Write(m_JobTime);

            sw.Write(m_UpdateType);
            sw.Write(m_Time);
            sw.Write(m_OriginalData);
            sw.WriteObject(m_Info);
            sw.AddToInfo(info);
        }

        /// <summary>
        /// Reads the values back in the same sequence GetObjectData wrote them; m_UpdateType
        /// returns through ReadInt32 because it was written as an int.
        /// </summary>
        public TransactionInfo(SerializationInfo info, StreamingContext ctxt)
            : base(30002, "", 0 , 0, "TransactionInfo")
        {
            Guid guid = Guid.NewGuid();
            UniqueID = guid.ToString();
            SerializationReader sr = SerializationReader.GetReader( info);
            m_RequestID = sr.ReadInt32();
            m_Type = sr.ReadInt32();
            m_GroupID = sr.ReadInt32();
            m_UserID = sr.ReadInt32();
            m_RecordID = sr.ReadInt32();
            m_CommandData = sr.ReadString();
            m_JobTime = sr.ReadDateTime();

            m_UpdateType = sr.ReadInt32();
            m_Time = sr.ReadDateTime();
            m_OriginalData = sr.ReadString();
            m_Info = (FormDataList)sr.ReadObject();
        }
        #endregion
    }
}
