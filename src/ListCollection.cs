/*
 * Describes the columns of a list view. ListItemDefine parses a column text such as "<ctrl
 * width='80'/>Name as Patient" into a script, a title and optional style attributes.
 * ListCollection is an ArrayList of these definitions, together with the current sort column and
 * order.
 */
using System;
using System.Collections;
using System.Web.UI;
using System.Data.OleDb;
using System.Xml;

namespace MelraBex
{
    public class ListItemDefine
    {
        public String m_ScriptText;
        public String m_Title;
        public String m_Width;
        public String m_Format;
        public bool m_Sortable;
        public SortOrderEnum m_SortOrder;
        public SortItemDataTypeEnum m_DataType;

        /// <summary>
        /// Handles tags first, recursively. The first "&lt;...&gt;" tag is cut out and applied
        /// through SetStyleInfo, then the remaining text is parsed again. For example, "&lt;ctrl
        /// width='80'/&gt;Name as Patient" sets width 80, script "Name" and title "Patient".
        /// Because the text is parsed after the tag, it overwrites any script or title attribute
        /// from the tag.
        /// </summary>
        public void SetProperities(String text)
        {
            int stylebegin = text.IndexOf("<");
            if (stylebegin >= 0)
            {
                int styleend = text.IndexOf(">", stylebegin);
                if (styleend >= 0)
                {
                    String xmlstyle = text.Substring(stylebegin, styleend - stylebegin + 1);
                    String leftstr = text.Substring(0, stylebegin) + text.Substring(styleend + 1);
                    SetStyleInfo(xmlstyle);
                    SetProperities(leftstr);
                    return;
                }
            }
            m_ScriptText = text;
            // Splits at the first " as " found after position 0; the title is the trimmed text after
            // it. Text with no such match uses the whole text as both the script and the title.
            int idx = text.IndexOf(" as ");

            if (idx > 0)
            {
                m_Title = text.Substring(idx + 3).Trim();
                m_ScriptText = text.Substring(0, idx);
            }
            else
            {
                m_Title = m_ScriptText;
            }
            m_ScriptText = m_ScriptText.Trim();
        }

        /// <summary>
        /// Parses a single tag as an XML document, so it must be well formed, for example "&lt;ctrl
        /// width='80'/&gt;". It applies attributes only when the root element is ctrl. Returns
        /// false when the parse fails, and true otherwise, even if nothing was applied.
        /// </summary>
        public bool SetStyleInfo(String xmltext)
        {

            try
            {
                System.Xml.XmlDocument xmlDom = new System.Xml.XmlDocument();
                xmlDom.XmlResolver = null;
                xmlDom.LoadXml(xmltext);
                System.Xml.XmlNode node = xmlDom.FirstChild;
                if (node.Name.ToLower() == "ctrl")
                {
                    System.Xml.XmlAttributeCollection attrs = node.Attributes; 
                    
                    foreach (XmlAttribute attr in attrs)
                    {
                        string attrname = attr.Name.ToLower();
                        string val = (string)attr.Value;
                        if (attrname == "width")
                        {
                            m_Width = val;
                        }
                        else if (attrname == "format")
                        {
                            m_Format = val;
                        }
                        else if (attrname == "script")
                        {
                            m_ScriptText = val;
                        }
                        else if (attrname == "title")
                        {
                            m_Title = val;
                        }
                        else if (attrname == "datatype")
                        {
                            // Any data type other than number or datetime, case ignored, sorts as
                            // text.
                            String strval = val.ToLower();
                            if (strval == "number")
                            {
                                m_DataType = SortItemDataTypeEnum.Number;
                            }
                            else if (strval == "datetime")
                            {
                                m_DataType = SortItemDataTypeEnum.DateTime;
                            }
                            else
                            {
                                m_DataType = SortItemDataTypeEnum.Text;
                            }
                        }
                        else if (attrname == "sort")
                        {
                            m_Sortable = ActiveUserList.IsSetToOn(val);
                        }
                        else if (attrname == "sortdesc" && ActiveUserList.IsSetToOn(val))
                        {
                            m_SortOrder = SortOrderEnum.Descending;
                        }
                    }               
                }            
                return true;            
            }
            catch (Exception)
            {
                
            }
            return false;
        }

    }

    public class ListCollection : ArrayList
    {
		public SortOrderEnum m_SortOrder;
        public SortItemDataTypeEnum m_SortItemDataType;
		/// <summary>
		/// Starts at -1, outside the valid column indexes.
		/// </summary>
		public int m_SortColumn = -1;

        public ListCollection()            
        {
        }

        public ListItemDefine this[int idx]
        {
            get
            {
                // Returns null for an index out of range instead of throwing.
                if (idx < 0 || idx >= Count) return null;
                return (ListItemDefine)base[idx];
            }
        }
    }

}
