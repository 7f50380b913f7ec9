/*
 * AJAXCommon builds the reply to an XMLHTTP request in a StringBuilder. It then sends the reply as
 * a UTF-8 XML document wrapped in an <AJAX> element and ends the response. Atom holds one named,
 * typed value. SyncFormData holds a list of Atoms with a record ID and a name, and implements
 * binary serialization through SerializationWriter and SerializationReader. The item count comes
 * first, followed by the type, name and value of each item.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Text;
using System.Runtime.Serialization;
using System.Diagnostics;

namespace MelraBex
{
    public class AJAXCommon
    {
        public WebPageLib m_BzPage;
        private StringBuilder XMLHTTPRequestString;
        public AJAXCommon(WebPageLib p)
        {
            m_BzPage = p;
            XMLHTTPRequestString = new StringBuilder();
        }
        /// <summary>
        /// Appends ",name=value", so the finished text begins with a comma. The name goes through
        /// WebPageLib.RemovePunctuationAndSpace and the value is HTML-encoded; for example the
        /// value "x&lt;y" is written as "x&amp;lt;y".
        /// </summary>
        public void BuildAJAXCommand(string itemName, string itemValue)
        {
            XMLHTTPRequestString.Append(",");
            XMLHTTPRequestString.Append(WebPageLib.RemovePunctuationAndSpace(itemName));
            XMLHTTPRequestString.Append("=");
            XMLHTTPRequestString.Append(HttpUtility.HtmlEncode(itemValue));
        }
        public void BuildFormItemUpdateCommand(string itemName, string itemValue)
        {
            XMLHTTPRequestString.Append("<COMMAND>\n");
            XMLHTTPRequestString.Append("document.forms[0].");
            XMLHTTPRequestString.Append(itemName);
            XMLHTTPRequestString.Append(".value=\"");
            XMLHTTPRequestString.Append(HttpUtility.JavaScriptStringEncode(itemValue).Replace("&", "\\u0026"));
            XMLHTTPRequestString.Append("\";");
            XMLHTTPRequestString.Append("</COMMAND>\n");
        }

        /// <summary>
        /// Clear discards anything already buffered, and the Expires settings plus an expiry date
        /// in the past keep the reply from being cached. Response.End stops the request; in ASP.NET
        /// it raises ThreadAbortException, which RuntimeError.DumpError ignores. Call this last,
        /// because commands built afterwards are never sent.
        /// </summary>
        public void AjaxXMLOutput()
        {
            m_BzPage.Response.Clear();
            m_BzPage.Response.Buffer = true;

            m_BzPage.Response.ContentType = "text/xml";
            m_BzPage.Response.ContentEncoding = Encoding.UTF8;
            m_BzPage.Response.Expires = 0;
            m_BzPage.Response.Cache.SetExpires(DateTime.Now.AddDays(-2));
            m_BzPage.Response.Write("<?xml version=\"1.0\" encoding=\"utf-8\"?><AJAX>");
            m_BzPage.Response.Write(XMLHTTPRequestString.ToString());
            m_BzPage.Response.Write("</AJAX>");
            m_BzPage.Response.End();
        }
    }

    /// <summary>
    /// 这是SyncFormData.DataList中的一个节点，DataList中的一笔记录表示在HTML页面中发现ID+特定名称一致的HTML元件
    /// 虽然叫FormData但实际上想要同步不仅只是Form，另外像是Table等HTML元件也需要一起同步更新，因为我们计划不只把
    /// 所有HTML元件的属性值更新， 我们计划要运用XMLHTTP传回的信息架构一份DataListNode的C#节点list，也就是FormData
    /// 既然是要代表HTML元件，我们还需要属性也可以动态的建立或删除。DataListNode中的Val可以为值类型或引用类型
    /// 但实际上就是存储该HTML元件对应的属性值
    /// </summary>
    [Serializable]
    [DebuggerDisplay("Key={Name}, Type={Type}, Value={Value}")]
    public class Atom
    {
        public string Name { get; set; }
        public object Value { get; set; }
        public FormDataType Type { get; set; }
        public Atom()
        {
        }
        public Atom(string name, FormDataType type, object val)
        {
            Name = name;
            Value = val;
            Type = type;
        }
        public Atom(FormData obj)
        {
            Name = obj.Name;
            Value = obj.Val;
            Type = obj.Type;
        }
    }

    /// <summary>
    /// 这是SyncFormData类，用来代表特定属性值的HTML元件类，FormData代表DataList中的一笔记录，典型的属性值类型
    /// 有RecordID与DataList，RecordID是指表格的ID，如果在一个页面中如果有多个表格组合，则各个表格还是会有自己
    /// 的ID如果是子表单就等于那笔母表单中的RecordID，依此类推。DataList就是在HTML页面中发现的ID+特定名称一致的
    /// HTML元件以及它的属性值
    /// </summary>
    [Serializable]
    [DebuggerDisplay("RecordID={RecordID}, Count={DataList.Count}")]
    public class SyncFormData : ISerializable
    {
        /// <summary>
        /// Left null by the parameterless constructor and by deserialization with a negative count.
        /// Set it before enumerating, serializing or calling ToString.
        /// </summary>
        public List<Atom> DataList { get; set; }
        public int RecordID { get; set; }
        public string DataName { get; set; }

        public System.Collections.IEnumerator GetEnumerator()
        {
            return DataList.GetEnumerator();
        }

        /// <summary>
        /// Returns the same list instance, so changes made through the result also change this
        /// object.
        /// </summary>
        public static implicit operator List<Atom>(SyncFormData rhs)
        {
            return rhs.DataList;
        }

        public SyncFormData()
        {
        }

        public SyncFormData(List<Atom> list)
        {
            DataList = list;
        }

        public string ToString()
        {
            return string.Format("RecordID: {0}, Count: {1}", RecordID, DataList.Count);
        }

        #region ISerializable 成员
        /// <summary>
        /// Write order: RecordID, DataName, count, then for each Atom its Type as one byte, its
        /// Name, and its Value through WriteObject. The deserializing constructor below must read
        /// in exactly this order. FormDataType values must fit in a byte.
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext ctxt)
        {
            SerializationWriter writer = SerializationWriter.GetWriter();
            writer.Write(RecordID);
            writer.Write(DataName);
            writer.Write(DataList.Count);
            foreach (var item in DataList)
            {
                writer.Write((byte)item.Type);
                writer.Write(item.Name);
                
                // it may be any kind of variable.
                writer.WriteObject(item.Value);
            }
            writer.AddToInfo(info);
        }

        /// <summary>
        /// Reads the fields in the order GetObjectData writes them. A negative count stops reading
        /// and leaves DataList null.
        /// </summary>
        public SyncFormData(SerializationInfo info, StreamingContext ctxt)
        {
            SerializationReader reader = SerializationReader.GetReader(info);
            RecordID = reader.ReadInt32();
            DataName = reader.ReadString();

            int Count = reader.ReadInt32();
            if (Count < 0)
            {
                return;
            }
            DataList = new List<Atom>();
            for (int x = 0; x < Count; ++x)
            {
                Atom atom = new Atom();
                atom.Type = (FormDataType)reader.ReadByte();
                atom.Name = reader.ReadString();
                atom.Value = reader.ReadObject();
                DataList.Add(atom);
            }
        }
        #endregion
    }
}
