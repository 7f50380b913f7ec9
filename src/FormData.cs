using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Xml;

namespace MelraBex
{
    /// <summary>
    /// One named, typed value of a FormDataList. Key and Name fall back to each other when only
    /// one of them is set. The name is kept in lower case, as the lookups by name (FormDataList.GetItemIndex,
    /// GetIndex, DataObjectContainer.GetItemIndex) compare it with the lower-cased name asked for.
    /// </summary>
    [Serializable]
    [DebuggerDisplay("Name={Name}, Type={Type}, Val={Val}")]
    public class FormData : IKeyObject
    {
        private string m_Name;
        private string m_Key;

        public FormDataType Type { get; set; }
        public object Val { get; set; }
        public bool Disable { get; set; }
        public DataPairList Attributes { get; set; }

        public FormData()
        {
        }

        public FormData(FormData rhs)
        {
            m_Name = rhs.m_Name;
            m_Key = rhs.m_Key;
            Type = rhs.Type;
            Val = rhs.Val;
            Disable = rhs.Disable;
            Attributes = rhs.Attributes;
        }

        public FormData(string name, FormDataType type, object val)
        {
            m_Name = name?.ToLower();
            Type = type;
            Val = val;
        }

        public string Name
        {
            get { return m_Name ?? m_Key; }
            set { m_Name = value?.ToLower(); }
        }

        public string Key
        {
            get { return m_Key ?? m_Name; }
            set { m_Key = value; }
        }

        public int ToInteger
        {
            get { return FormDataList.ConvertInt(Val); }
        }

        public double ToDouble
        {
            get { return FormDataList.ConvertDouble(Val); }
        }

        public void AddValue(int val)
        {
            Val = ToInteger + val;
        }

        public void AddValue(object val)
        {
            if (Val is double || val is double)
                Val = ToDouble + FormDataList.ConvertDouble(val);
            else
                Val = FormDataList.ConvertLong(Val) + FormDataList.ConvertLong(val);
        }

        public void CheckDateTimeValue()
        {
            if (!(Val is DateTime))
            {
                Type = FormDataType.__DATETIME;
                Val = FormDataList.INVALIDDATETIME;
            }
        }

        public void AddAttributes(XmlNode node)
        {
            if (node.Attributes == null || node.Attributes.Count == 0)
                return;
            if (Attributes == null)
                Attributes = new DataPairList();
            foreach (XmlAttribute attr in node.Attributes)
                Attributes.Add(attr.Name, attr.Value);
        }

        /// <summary>
        /// Dates as yyyy-MM-dd, date-times as yyyy-MM-dd HH:mm:ss; null and DBNull as "".
        /// </summary>
        public string Display()
        {
            if (Val == null || Val == DBNull.Value || Type == FormDataType.__DBNULL)
                return "";
            if (Val is DateTime)
                return ((DateTime)Val).ToString(Type == FormDataType.__DATE ? "yyyy-MM-dd" : "yyyy-MM-dd HH:mm:ss");
            return Val.ToString();
        }

        public string Display(string format)
        {
            if (string.IsNullOrEmpty(format) || !(Val is IFormattable) || Type == FormDataType.__DBNULL)
                return Display();
            return ((IFormattable)Val).ToString(format, null);
        }

        /// <summary>
        /// Maps an input-control data code (BZ_OBJECT_DATATYPE) to the value type, as FormDataList.CreateItem does.
        /// </summary>
        public static FormDataType GetReportDataType(short dataType)
        {
            return FormDataList.CreateItem(dataType, null, "").Type;
        }

        [Serializable]
        public class List : List<FormData>
        {
            public void AddItem(string name, int val)
            {
                Add(new FormData(name, FormDataType.__INT, val));
            }

            public void AddItem(string name, double val)
            {
                Add(new FormData(name, FormDataType.__MONEY, val));
            }

            public void AddItem(string name, string val)
            {
                Add(new FormData(name, FormDataType.__STRING, val));
            }

            public void AddDateTimeItem(string name, DateTime val)
            {
                Add(new FormData(name, FormDataType.__DATETIME, val));
            }
        }
    }
}
