/*
 * Holds one postal code record: a record ID, the code itself in m_Name, and its city, region and
 * province. It is marked with the two cache-object interfaces it implements.
 */
using System;
using System.ServiceProcess;
using System.Diagnostics;
using System.Xml.Serialization;
using Newtonsoft.Json;

namespace MelraBex
{
    [Serializable, DebuggerDisplay("ZipCode={m_Name}, Province={m_Province}, City={m_City}")]
    public class ZipCodeInfo : INameCacheObject, IIDCacheObject
    {
        public int m_RecordID { get; set; }
        public string m_Name { get; set; }                  // Key 无重复的邮政编码，在Berkerly数据中存在重复
        public string m_City { get; set; }
        public string m_Region { get; set; }
        public string m_Province { get; set; }
    }
}
