/*
 * Records cache changes as timestamped entries. UpdateCollections keeps insert, modify and delete
 * logs for one category, and MARCCacheUpdateCollections keeps logged MARC text per record. Entries
 * are appended in call order and stamped with local time when they are created. Each collection
 * can render its latest entries, newest first, as an HTML debug table. UpdateLog and
 * UpdateCollections write their fields through SerializationWriter in a fixed order that their
 * reading constructors consume in the same order, while the MARC classes rely on default
 * serialization.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.Serialization;
using System.Text;
 

namespace MelraBex
{
    /// <summary>
    /// 快取更新的一筆記錄辨別碼.
    /// </summary>
    [DebuggerDisplay("RecordID={RecordID}, Type={Type}, UpdateTime={UpdateTime}")]
    [Serializable]
    public class UpdateLog : ISerializable
    {
        public int RecordID { get; set; }
        
        public UPDATETYPE Type { get; set; }
        
        public DateTime UpdateTime { get; set; }

        public UpdateLog()
        {
            // Stamps the entry with local time at creation. The deserializing constructor and
            // UpdateCollections' reader overwrite this value.
            UpdateTime = DateTime.Now;
        }

        #region ISerializable 成員
        /// <summary>
        /// 快速序列化操作.
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext ctxt)
        {
            SerializationWriter writer;
            writer = SerializationWriter.GetWriter();

            // Fixed order: RecordID, Type as an int, then UpdateTime. The constructor below reads
            // them back in this order.
            writer.Write(RecordID);
            writer.Write((int)Type);
            writer.Write(UpdateTime);

            writer.AddToInfo(info);
        }

        /// <summary>
        /// 快速序列化操作.
        /// </summary>
        public UpdateLog(SerializationInfo info, StreamingContext ctxt)
        {
            SerializationReader reader = SerializationReader.GetReader(info);
            RecordID = reader.ReadInt32();
            // The int is cast back to UPDATETYPE unchecked, so a value with no matching name is
            // kept as it is.
            Type = (UPDATETYPE)reader.ReadInt32();
            UpdateTime = reader.ReadDateTime();
        }
        #endregion
    }


    /// <summary>
    /// MARC 資料快取的一個集合.
    /// </summary>
    [Serializable]
    [DebuggerDisplay("CategoryID={CategoryID}, Count={Count}")]
    public class UpdateCollections : ISerializable
    {
        /// <summary>
        /// 修改記錄串列.
        /// </summary>
        public List<UpdateLog> List { get; set; }

        /// <summary>
        /// 分類識別碼.
        /// </summary>
        public int CategoryID { get; set; }

        public int Count
        {
            get
            {
                return List.Count;
            }
        }

        public UpdateCollections()
        {
            List = new List<UpdateLog>();

        }

        public void Clear()
        {
            List.Clear();
        }

        #region ISerializable 成員

        /// <summary>
        /// 快速序列化操作.
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext ctxt)
        {
            SerializationWriter writer;
            writer = SerializationWriter.GetWriter();
            // Layout: CategoryID, the entry count, then RecordID, Type and UpdateTime for each
            // entry written inline, without calling UpdateLog.GetObjectData.
            writer.Write(CategoryID);
            writer.Write(List.Count);
            foreach (UpdateLog item in List)
            {
                writer.Write(item.RecordID);
                writer.Write((int)item.Type);
                writer.Write(item.UpdateTime);
            }

            writer.AddToInfo(info);
        }

        /// <summary>
        /// 快速序列化操作.
        /// </summary>
        public UpdateCollections(SerializationInfo info, StreamingContext ctxt)
        {
            SerializationReader reader = SerializationReader.GetReader(info);
            
            // The list is created before the count is checked, so a negative count leaves an empty
            // list rather than null.
            List = new List<UpdateLog>();
            CategoryID = reader.ReadInt32();
            int i = reader.ReadInt32();
            if (i < 0)
                return;
            

            for (int j = 0; j < i; j++)
            {
                // The fresh timestamp from the constructor is overwritten by the stored time on
                // the next lines.
                UpdateLog item = new UpdateLog();
                item.RecordID = reader.ReadInt32();
                item.Type = (UPDATETYPE)reader.ReadInt32();
                item.UpdateTime = reader.ReadDateTime();
                List.Add(item);
            }
        }
        #endregion

        /// <summary>
        /// 新增一筆新增記錄進集合.
        /// </summary>
        public void AddInsertLog(int recid)
        {
            // The time of each logged change is the moment this call runs, taken from UpdateLog's
            // constructor.
            UpdateLog item = new UpdateLog();
            item.RecordID = recid;
            item.Type = UPDATETYPE.INSERT;
            List.Add(item);

        }

        /// <summary>
        /// 新增一筆修改記錄進集合.
        /// </summary>
        public void AddUpdateLog(int recid)
        {
            UpdateLog item = new UpdateLog();
            item.RecordID = recid;
            item.Type = UPDATETYPE.MODIFY;
            List.Add(item);

        }

        /// <summary>
        /// 添加一筆刪除記錄到修改集合.
        /// </summary>
        public void AddDeleteLog(int recid)
        {
            UpdateLog item = new UpdateLog();
            item.RecordID = recid;
            item.Type = UPDATETYPE.DELETE;
            List.Add(item);
        }

        /// <summary>
        /// 輸出最後 n 行的偵錯資訊 (HTML 格式).
        /// </summary>
        public string GetDebugInfo(int MaLines)
        {
            // Shows the total count, then rows from newest to oldest, capped at MaLines.
            StringBuilder result = new StringBuilder();
            result.AppendFormat("Total Update Count:{0}<br>", List.Count);

            result.Append("<table border=1 bordercolor=\"#CDCDCD\" width=\"400\" cellspacing=\"0\" cellpadding=\"2\">");
            result.Append("<th>");
            result.Append("RecordID");
            result.Append("</th>");
            result.Append("<th>");
            result.Append("Type");
            result.Append("</th>");
            result.Append("<th>");
            result.Append("UpdateTime");
            result.Append("</th>");
            result.Append("</tr>");
            // Walks backwards from the last entry; with 10 entries and MaLines 3, the rows printed
            // are for indexes 9, 8 and 7.
            for (int i = List.Count - 1; i >= 0; i--)
            {
                UpdateLog item = List[i];
                result.Append("<tr>");
                result.Append("<td>");
                result.Append(item.RecordID);
                result.Append("</td>");
                result.Append("<td>");
                result.Append(item.Type);
                result.Append("</td>");
                result.Append("<td>");
                result.Append(item.UpdateTime);
                result.Append("</td>");
                result.Append("</tr>");

                // The loop stops once the counter reaches 1. A MaLines of 0 or less never reaches
                // 1 by decrementing, so every entry is printed.
                if (MaLines == 1)
                    break;
                MaLines--;
            }

            result.Append("</table>");
            return result.ToString();
        }
    }

    /// <summary>
    /// One logged MARC text for a record, stamped with local time at creation. It has no custom
    /// serialization.
    /// </summary>
    [Serializable]
    [DebuggerDisplay("RecordID={RecordID},  UpdateTime={UpdateTime}")]
    public class MARCCacheUpdateLog
    {
        public int RecordID { get; set; }

        public string MARCData { get; set; }
        
        public DateTime UpdateTime { get; set; }

        public MARCCacheUpdateLog()
        {
            UpdateTime = DateTime.Now;
        }
    }

    /// <summary>
    /// MARC 修改快取的一個連續同分類的集合.
    /// </summary>
    [Serializable]
    [DebuggerDisplay("Count={Count}")]
    public class MARCCacheUpdateCollections
    {
        public List<MARCCacheUpdateLog> List { get; set; }
         
        public int Count
        {
            get
            {
                return List.Count;
            }
        }

        public MARCCacheUpdateCollections()
        {
            List = new List<MARCCacheUpdateLog>();
        }

        public void Clear()
        {
            List.Clear();
        }

        /// <summary>
        /// 寫入一筆日誌資訊.
        /// </summary>
        public void AddLog(int recid, string Text)
        {
            // Appends the entry in call order without checking for an earlier entry for the same
            // record.
            MARCCacheUpdateLog item = new MARCCacheUpdateLog();
            item.RecordID = recid;
            item.MARCData = Text;
            List.Add(item);

        }

        /// <summary>
        /// 獲取 MaLines 個最新修改的記錄.
        /// </summary>
        public string GetDebugInfo(int MaLines)
        {
            StringBuilder result = new StringBuilder();
            result.AppendFormat("Total Update Count:{0}<br>", List.Count);

            // Rows come from ReverseEnumerator over List, limited by MaLines.
            result.Append("<table border=1 bordercolor=\"#CDCDCD\" width=\"100%\" cellspacing=\"0\" cellpadding=\"2\">");
            result.Append("<th>");
            result.Append("RecordID");
            result.Append("</th>");
            result.Append("<th>");
            result.Append("UpdateTime");
            result.Append("</th>");
            result.Append("<th>");
            result.Append("MARCData");
            result.Append("</th>");
            result.Append("</tr>");

            //顛倒 list.
            foreach (MARCCacheUpdateLog item in new ReverseEnumerator<MARCCacheUpdateLog>(List, MaLines))
            {
                result.Append("<tr>");
                result.Append("<td>");
                result.Append(item.RecordID);
                result.Append("</td>");
                result.Append("<td>");
                result.Append(item.UpdateTime);
                result.Append("</td>");
                result.Append("<td>");
                // MARCData is free text, so it is HTML-encoded before it is placed in a cell,
                // while RecordID and UpdateTime are written as they are.
                result.Append(System.Web.HttpUtility.HtmlEncode(item.MARCData)); 
                result.Append("</td>");
                result.Append("</tr>");
            }

            result.Append("</table>");
            return result.ToString();
        }
    }
}
