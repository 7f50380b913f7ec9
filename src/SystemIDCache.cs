using System;
using System.Diagnostics;

namespace MelraBex
{
    /// <summary>
    /// 系統識別碼快取: systemid(大寫) + RecordID, 以 RecordKey 排序.
    /// </summary>
    [Serializable]
    [DebuggerDisplay("RecordKey={RecordKey}, RecordID={RecordID}, Status={Status}")]
    public class SystemIDCache : KeyCacheObject, IComparable<SystemIDCache>
    {
        public int RecordID { get; set; }

        public int Status { get; set; }

        public int RecordType { get; set; }

        public int CompareTo(SystemIDCache obj)
        {
            return base.CompareTo(obj);
        }
    }
}
