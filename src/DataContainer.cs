/*
 * Holds query and form results. A DataContainer keeps properties, items and numeric data, and can
 * fan each added value out to a list of child result containers. ModuleDataItem is a name and
 * value pair with lenient numeric conversion, kept in a ModuleDataItemList. ItemProfile collects
 * the error and warning text for a single item.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
namespace MelraBex
{
    [Serializable(), DebuggerDisplay("Name={m_Name}, Type={m_Type}")]
    public class DataContainer : IKeyObject
    {
        
        public DATACONTAINERTYPE m_Type;
        public string m_Name;
        public FormDataList m_Properties;
        public FormDataList m_ItemList;
        public ModuleDataItemList m_DataList;
        public bool m_Finalize;
        /// <summary>
        /// When this is set, every item or data value added here is also copied into each result
        /// container's properties.
        /// </summary>
        public DataContainerList m_ResultList;

        public string Key
        {            
            get { return m_Name; }
        }

        public DataContainer(String name, DATACONTAINERTYPE t)
        {
            m_Type = t;            
            m_Name = name;
            m_Properties = new FormDataList();
            m_ItemList = new FormDataList();
            m_DataList = new ModuleDataItemList();
        }
        
        /// <summary>
        /// Adds to the item list, and also to every result container that exists at the time of the
        /// call.
        /// </summary>
        public void AddItem(FormData item)
        {
            m_ItemList.AddItem(item);
            if (m_ResultList != null)
            {
                for (int i = 0; i < m_ResultList.Count; i++)
                {
                    m_ResultList[i].m_Properties.AddItem(item);
                }
            }
        }

        /// <summary>
        /// A FormDataList is not stored here. Each of its entries goes to the result container
        /// named by that entry, and missing QUERYRESULT containers are created, under the property
        /// theKey. For example, theKey "total" with entries A=1 and B=2 sets total=1 on A and
        /// total=2 on B. Without a result list, the FormDataList is dropped.
        /// </summary>
        public void AddItem(String theKey, Object temobj)
        {            
            if (temobj is FormDataList)            
            {
                if (m_ResultList != null)
                {
                    DataContainer container;
                    foreach (FormData item in ((FormDataList)temobj).Values)
                    {
                        container = (DataContainer)m_ResultList[item.Name];
                        if (container == null)
                        {
                            container = new DataContainer(item.Name, DATACONTAINERTYPE.QUERYRESULT);
                            m_ResultList.Add(container);
                        }
                        container.m_Properties.AddItem(theKey, item.Val);
                    }
                }
                return;
            }
            m_ItemList.AddItem(theKey, temobj);
            if (m_ResultList != null)
            {
                for (int i = 0; i < m_ResultList.Count; i++)
                {
                    m_ResultList[i].m_Properties.AddItem(theKey, temobj);
                }
            }

            
        }

        /// <summary>
        /// Numeric data goes into the data list and into every result container's properties.
        /// </summary>
        public void AddData(String name, double val)
        {
            m_DataList.Add(name, val);
            if (m_ResultList != null)
            {
                for (int i = 0; i < m_ResultList.Count; i++)
                {
                    m_ResultList[i].m_Properties.AddItem(name, val);
                }
            }
        }

        public bool IsType(DATACONTAINERTYPE t)
        {
            if (m_Type == t) return true;
            return false;
        }

        /// <summary>
        /// The text form is the "return" property, or "" if reading it throws.
        /// </summary>
        public override string ToString()
        {
            try
            {
                return m_Properties.ItemString("return");
            }
            catch (Exception)
            {
            }
            return "";
        }

        /// <summary>
        /// Returns the property only if it is a DataContainer, and null otherwise.
        /// </summary>
        public DataContainer GetDataContainer(String itemname)
        {
            Object temobj = m_Properties.GetObject(itemname);
            if ( temobj != null && temobj is DataContainer)
            {
                return (DataContainer)temobj;
            }
            return  null;
        }

        public DataContainer GetRecordFilter()
        {
            return GetDataContainer("recordfilter");
        }
    }

    [Serializable]
    public class DataContainerList : ObjectIndexContainer<DataContainer>
    {
    }

    [Serializable]
    public class ModuleDataItem : IComparable
    {
        public String m_ItemName;
        public Object m_ItemData;

        public ModuleDataItem()
        { 
        }

        public ModuleDataItem(ModuleDataItem rhs)
        {
            m_ItemName = rhs.m_ItemName;
            m_ItemData = rhs.m_ItemData;
        }

        /// <summary>
        /// Orders by name with an ordinal comparison, so uppercase names sort before lowercase
        /// ones. Passing an object that is not a ModuleDataItem throws.
        /// </summary>
        public int CompareTo(Object obj)
        {
            ModuleDataItem rhs = (ModuleDataItem)obj;            
            return String.CompareOrdinal(m_ItemName, rhs.m_ItemName);
        }

        /// <summary>
        /// Any value that cannot be converted gives 0.0 instead of an exception.
        /// </summary>
        public double ToFloat()
        {
            try
            {
                return Convert.ToDouble(m_ItemData);
            }
            catch (Exception)
            {
                return 0.0;
            }
        }

        /// <summary>
        /// Doubles are rounded to the nearest integer, with halves going to the even number (2.5
        /// gives 2). Values that cannot be converted give 0.
        /// </summary>
        public int ToInt()
        {
            try
            {
                return Convert.ToInt32(m_ItemData);
            }
            catch (Exception)
            {
                return 0;
            }
        }

        public override String ToString()
        {
            try
            {
                return Convert.ToString(m_ItemData);
            }
            catch (Exception)
            {
                return "";
            }
        }

    }

    [Serializable]
    public class ModuleDataItemList : ArrayList
    {
        public ModuleDataItem this[int idx]
        {
            get
            {
                if (idx < 0 || idx >= Count) return null;
                return (ModuleDataItem)base[idx];
            }
        }

        public void Add(string name, double val)
        {
            ModuleDataItem tmpitem = new ModuleDataItem();
            tmpitem.m_ItemName = name;
            tmpitem.m_ItemData = val;
            base.Add(tmpitem);
        }

        public void Add(string name, string val)
        {
            ModuleDataItem tmpitem = new ModuleDataItem();
            tmpitem.m_ItemName = name;
            tmpitem.m_ItemData = val;
            base.Add(tmpitem);

        }

        /// <summary>
        /// Appends copies of the items, but each copy still refers to the same value object. A
        /// failure stops the append, and the items already copied stay in the list.
        /// </summary>
        public void AppendArray(ModuleDataItemList List)
        {
            try
            {
                foreach (ModuleDataItem item in List)
                {
                    Add(new ModuleDataItem(item));
                }
            }
            catch (Exception)
            { 
            }
        }

    }

    [DebuggerDisplay("name={m_Name}")]
    public class ItemProfile : IKeyObject
    {
        public string m_Name;
        public string m_Data;
        public String Key
        {
            get
            {
                return m_Name;
            }
        }

        public String m_ErrorMessage = "";
        public String m_WarningMessage = "";

        public ItemProfile(string name)
        {
            m_Name = name;
        }

        /// <summary>
        /// Joins repeated messages with ", ". For example, "missing" then "too long" gives
        /// "missing, too long".
        /// </summary>
        public void AppendErrorMessage(string text, int level)
        {
            if (m_ErrorMessage.Length > 0)
            {
                m_ErrorMessage += ", ";
            }
            m_ErrorMessage += text;
        }
        public void AppendWarningMessage(string text, int level)
        {
            if (m_WarningMessage.Length > 0)
            {
                m_WarningMessage += ", ";
            }
            m_WarningMessage += text;
        }

        /// <summary>
        /// The message must be longer than one character to count, so a one-character message is
        /// not an error.
        /// </summary>
        public Boolean IsError
        {
            get
            {
                if (m_ErrorMessage.Length > 1) return true;
                return false;
            }
        }

        /// <summary>
        /// As with IsError, a warning needs more than one character.
        /// </summary>
        public Boolean IsWarning
        {
            get
            {
                if (m_WarningMessage.Length > 1) return true;
                return false;
            }
        }

    }
}
