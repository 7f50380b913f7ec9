/*
 * Describes one form input field: its item type, data type code, layout spans, option bits,
 * visibility expressions and display format. The data type code chooses the field's initial value,
 * its SQL column type and how a value is shown as text. Ranges of item type codes sort fields into
 * key-in, editable, input, data and read-only kinds. InputItemBaseList holds these fields, finds
 * them by name or record ID, and merges other lists into itself.
 */
namespace MelraBex
{
    using System;
    using System.Text;
    using System.Diagnostics;
    using System.Data.SqlClient;
    using System.Web;

    [DebuggerDisplay("Name={m_Name}, Type={m_ItemType}")]
    public class InputControl : IComparable, IKeyObject
    {
        /// <summary>
        /// The item type's numeric value is compared against the thresholds 51, 500, 700 and 1000
        /// by the Is... properties below.
        /// </summary>
        public CTRLITEMTYPE m_ItemType;
        public int m_RecordID;
        /// <summary>
        /// Set by the copy constructor to the source's record ID; ItemUniqueID and GetItemByItemID
        /// use it when m_RecordID is zero.
        /// </summary>
        public int m_RefRecordID;
        public int m_MasterID;

        public int m_Sequence;             //序列号（位置）
        public int m_Protected;
        public int m_SearchIndexType;      //生成检索方式

        public string m_Name;              // Item Key
        public string m_Text;              //文字标注
        public string m_ExportName;        //导出数据标题
        public short m_DataType;           // Item value type
        public short m_SubTableColumns;    //子表栏数
        public short m_Length;             //数据长度
        public short m_Lines;              //文字域行示器

        public short m_Align;              //排列方式
        /// <summary>
        /// Bit flags tested by IsOptionOn; bit 8192 marks an item that may not be modified.
        /// </summary>
        public ulong m_Options;             //输出控制选项
        /// <summary>
        /// Zero means no restriction in IsSecurity; otherwise a request passes only if it shares a
        /// bit with this value.
        /// </summary>
        public byte m_AccessRight;          // 访问保护控制位
        public string m_Unit;              //单位

        public string m_DefaultValue;       //缺省值
        public short m_TitleSpan;           //标题的SPAN值
        public short m_CellSpan;            //Cell的SPAN值
        public short m_RowSpan;             //Row的SPAN值, Row类型时 有效
        public string m_InTable;            //The input in what table
        public bool m_SearchAble;
        public bool m_HideTitle;
        public bool m_StartNewLine;

        public string m_ValueSets;
        public string m_LookupMethod;
        public string m_Expression;         //Calc 表达式集
        public string m_Result;             //能见结果集
        public string m_HideItems;          //对其他Item的影响
        public string m_HideCondition;      //能见状态选择表达式集
        public string m_ExpreSouce;
        public short m_ExpreOperator;
        public string m_ExpreValue;
        public string m_HideResultCondition;
        public string m_StyleCtrl;          //HTML控件定义串

        public string m_Format;             //数字显示格式
        public bool m_Lock;                  //自动生成锁定
        public bool m_Require;
        public bool m_ShowID;                //Show ID 

        public double m_MinValue;
        public double m_MaxValue;           //数据有效性控制参数
        public string m_Anotation;          //备注

        public string m_Validation;          //数据有效性处理 
        public string m_LookupID;

        public string m_SQLQuery;

        public int m_Type;
        public bool m_DeleteFalg;
        public bool m_SelectionListItem;
        /// <summary>
        /// Always created fresh by init; the copy constructor does not copy it.
        /// </summary>
        public StringBuilder m_JavaScript;
        public string Key
        {
            get
            {
                return m_Name;
            }
        }
        public InputControl()
        {
            init();
        }

        /// <summary>
        /// The copy gets record ID 0 and keeps the source's record ID as its reference, so its
        /// ItemUniqueID equals the source's. Fields not assigned here, such as m_AccessRight,
        /// m_ShowID, m_SQLQuery, m_Type and m_DeleteFalg, keep the values init or the runtime gives
        /// them.
        /// </summary>
        public InputControl(InputControl rhs)
        {
            init();
            m_RecordID = 0;
            m_RefRecordID = rhs.m_RecordID;
            m_MasterID = rhs.m_MasterID;
            m_Protected = rhs.m_Protected;
            m_SearchIndexType = rhs.m_SearchIndexType;
            m_ItemType = rhs.m_ItemType;
            m_Sequence = rhs.m_Sequence;

            m_Name = rhs.m_Name;
            m_Text = rhs.m_Text;
            m_ExportName = rhs.m_ExportName;
            m_DataType = rhs.m_DataType;
            m_Length = rhs.m_Length;
            m_Lines = rhs.m_Lines;

            m_SubTableColumns = rhs.m_SubTableColumns;			//子表控件表格数
            m_Align = rhs.m_Align;
            m_TitleSpan = rhs.m_TitleSpan;
            m_CellSpan = rhs.m_CellSpan;
            m_RowSpan = rhs.m_RowSpan;
            m_Options = rhs.m_Options;
            m_ValueSets = rhs.m_ValueSets;
            m_LookupMethod = rhs.m_LookupMethod;

            m_Result = rhs.m_Result;					//此项显示和输出依赖的条件
            m_HideItems = rhs.m_HideItems;
            m_HideCondition = rhs.m_HideCondition;
            m_ExpreSouce = rhs.m_ExpreSouce;          	//条件源地址
            m_ExpreOperator = rhs.m_ExpreOperator;		//条件比较符
            m_ExpreValue = rhs.m_ExpreValue;			//条件值
            m_HideResultCondition = rhs.m_HideResultCondition;		//此项显示和输出依赖的条件
            m_StyleCtrl = rhs.m_StyleCtrl;

            m_Format = rhs.m_Format;
            m_Expression = rhs.m_Expression;
            m_Unit = rhs.m_Unit;
            m_DefaultValue = rhs.m_DefaultValue;
            m_Validation = rhs.m_Validation;
            m_InTable = rhs.m_InTable;
            m_SearchAble = rhs.m_SearchAble;
            m_HideTitle = rhs.m_HideTitle;
            m_StartNewLine = rhs.m_StartNewLine;

            m_Lock = rhs.m_Lock;
            m_Require = rhs.m_Require;
            m_MinValue = rhs.m_MinValue;
            m_MaxValue = rhs.m_MaxValue;
            m_ValueSets = rhs.m_ValueSets;
            m_LookupMethod = rhs.m_LookupMethod;
            m_Anotation = rhs.m_Anotation;
            m_LookupID = rhs.m_LookupID;
            m_SelectionListItem = rhs.m_SelectionListItem;
        }


        /// <summary>
        /// Sets most string fields to empty so that later Length checks on them, for example in
        /// GetItemTitle and Display, see an empty string rather than null. The length defaults to
        /// 10 and the line count to 4.
        /// </summary>
        public void init()
        {
            m_ItemType = CTRLITEMTYPE.KEYIN;
            m_Name = "";
            m_Text = "";
            m_ValueSets = "";
            m_LookupMethod = "";
            m_Result = "";					//此项显示和输出依赖的条件
            m_HideItems = "";
            m_HideCondition = "";			//条件集
            m_ExpreSouce = "";
            m_ExpreOperator = 0;
            m_ExpreValue = "";
            m_HideResultCondition = "";		//此项显示和输出依赖的条件

            m_Anotation = "";
            m_StyleCtrl = "";
            m_Format = "";
            m_DataType = 0;
            m_Length = 10;
            m_Lines = 4;
            m_Options = 0;
            m_LookupID = null;
            m_JavaScript = new StringBuilder();
        }

        public int LinkID
        {
            get
            {
                // A field that belongs to a master links through the master's ID; otherwise it
                // uses its own record ID.
                if (m_MasterID > 0)
                    return m_MasterID;

                return m_RecordID;
            }
        }

        public bool IsOptionOn(ulong flage)
        {
            // True when any bit of flage is set in m_Options. With options 8200 (8192+8), flag
            // 8192 gives true and flag 16 gives false.
            if ((m_Options & flage) == 0)
                return false;

            return true;
        }

        /// <summary>
        /// Gives a zero or empty value whose CLR type matches the data type code. Codes 1, 4, 5, 6
        /// and 7 give a boxed int 0, code 2 gives a short and code 3 gives a byte. Codes 20, 21 and
        /// 22 give INVALIDDATETIME. The string codes and any unknown code give "".
        /// </summary>
        public object GetInitDataObject()
        {
            if (m_DataType == 1)
                return 0;
            if (m_DataType == 23)
                return "";
            if (m_DataType == 2)
                return (short)0;
            if (m_DataType == 4)
                return 0;
            if (m_DataType == 21)
                return FormDataList.INVALIDDATETIME;
            if (m_DataType == 20)
                return FormDataList.INVALIDDATETIME;
            if (m_DataType == 31)
                return "";
            if (m_DataType == 24)
                return "";
            if (m_DataType == 3)
                return (byte)0;
            if (m_DataType == 5)
                return 0;
            if (m_DataType == 32)
                return "";
            if (m_DataType == 6)
                return 0;
            if (m_DataType == 22)
                return FormDataList.INVALIDDATETIME;
            if (m_DataType == 7)
                return 0;
            return "";
        }

        //返回Item控件占据的列数
        public int GetNumberOfCell()
        {
            // Counts the field's own cells plus one title column or TitleSpan columns, unless the
            // title is hidden or the item is NOTES. With CellSpan 0 and TitleSpan 0 the result is
            // 1+1=2; with CellSpan 3 and TitleSpan 2 it is 5.
            int count = this.m_CellSpan;
            if (count == 0)
                count = 1;

            if (m_HideTitle == false
                && m_ItemType != CTRLITEMTYPE.NOTES)
            {
                if (m_TitleSpan > 0)
                    count = count + m_TitleSpan;
                else
                    count = count + 1;
            }

            return count;
        }

        public int GetCellSpan()
        {
            // A span of zero or less is treated as a single cell; GetRowSpan applies the same
            // rule.
            if (m_CellSpan < 1)
                return 1;

            return m_CellSpan;
        }

        public int GetRowSpan()
        {
            if (m_RowSpan < 1)
                return 1;

            return m_RowSpan;
        }

        //获取本项输出AliagnMethod描述符
        public string OutputAlign
        {
            get
            {
                // Align code 2 gives center and 1 gives right; any other value, including 0, gives
                // left.
                if (m_Align == 2)
                    return "center";
                else if (m_Align == 1)
                    return "right";
                else
                    return "left";
            }
        }

        /*根据m_ItemType 确定本项的类型 */
        public bool IsKeyinItem
        {
            get
            {
                // The item type ranges nest: below 51 is key-in, below 500 editable, below 700
                // input and below 1000 data. At 500 and above the item is read-only, so every
                // key-in item is also editable, input and data.
                if ((int)m_ItemType < 51)         //数据输入方式
                    return true;
                else
                    return false;
            }
        }

        public bool IsEditItem
        {
            get
            {
                if ((int)m_ItemType < 500)         //数据输入方式
                    return true;
                else
                    return false;
            }
        }


        public bool IsInputeItem
        {
            get
            {
                if ((int)m_ItemType < 700)         //数据输入方式
                    return true;
                else
                    return false;
            }
        }

        public bool IsDataItem
        {
            get
            {
                if ((int)m_ItemType < 1000)         //数据输入方式
                    return true;
                else
                    return false;
            }
        }

        /// <summary>
        /// Static form of IsDataItem for a raw item type number, such as one read before an
        /// InputControl exists.
        /// </summary>
        public static bool IsDataItemType(int ItemType)
        {
            if (ItemType < 1000)         //数据输入方式
                return true;
            else
                return false;
        }

        public bool CanItemModify
        {
            get
            {
                // Modifiable only when the type is below 500 and option bit 8192 is clear;
                // IsItemDoNotModify checks that bit alone.
                if (this.IsReadOnlyItem)
                    return false;

                if (this.IsOptionOn(8192ul))
                    return false;

                return true;
            }
        }

        public bool IsItemDoNotModify
        {
            get
            {
                if (this.IsOptionOn(8192ul))
                    return true;

                return false;
            }
        }

        public bool IsReadOnlyItem
        {
            get
            {
                if ((int)m_ItemType >= 500)         //数据输入方式
                    return true;
                else
                    return false;
            }
        }

        public bool IsDictionaryItem
        {
            get
            {
                // Covers every data item type plus four non-data kinds (sub-module, image, chart
                // and notes) that also take part in the dictionary.
                if ((int)m_ItemType < 1000)         //数据输入方式
                    return true;
                if (m_ItemType == CTRLITEMTYPE.SUBMODULE)
                    return true;

                if (m_ItemType == CTRLITEMTYPE.IMAGE)
                    return true;

                if (m_ItemType == CTRLITEMTYPE.GRAPHICCHART)
                    return true;

                if (m_ItemType == CTRLITEMTYPE.NOTES)
                    return true;

                return false;
            }
        }

        public bool IsSecurity(byte flage)
        {
            // With no access bits set, every request passes. With rights 0x05, flag 0x04 passes
            // and flag 0x02 fails.
            if (m_AccessRight == 0)
                return true;

            if ((m_AccessRight & flage) == 0)
                return false;
            else
                return true;
        }

        public bool HasDefaultValue
        {
            get
            {
                // Only key-in items can have a default. Either a non-empty default string or a
                // non-empty calculation expression counts as one.
                if (!IsKeyinItem)
                    return false;

                if (m_DefaultValue != null && m_DefaultValue.Length > 0)
                    return true;

                if (m_Expression != null && m_Expression.Length > 0)
                    return true;

                return false;
            }
        }

        public String GetSQLDataType()
        {
            // String types take their size from m_Length, so code 31 with length 50 gives
            // "nvarchar (50)". Any code not listed falls back to char, which with init's length
            // gives "char (10)".
            if (m_DataType == 1)
                return "int";
            if (m_DataType == 23)
                return "char (" + m_Length.ToString() + ")";
            if (m_DataType == 2)
                return "smallint";
            if (m_DataType == 4)
                return "smallmoney";
            if (m_DataType == 21)
                return "datetime";
            if (m_DataType == 20)
                return "datetime";
            if (m_DataType == 31)
                return "nvarchar (" + m_Length.ToString() + ")";
            if (m_DataType == 24)
                return "varchar (" + m_Length.ToString() + ")";
            if (m_DataType == 3)
                return "tinyint";
            if (m_DataType == 5)
                return "float";
            if (m_DataType == 32)
                return "nchar (" + m_Length.ToString() + ")";
            if (m_DataType == 6)
                return "money";
            if (m_DataType == 22)
                return "smalldatetime";
            if (m_DataType == 7)
                return "bigint";
            return "char (" + m_Length.ToString() + ")";
        }

        public int CompareTo(object obj)
        {
            // Ordinal comparison by name gives a culture-independent sort. A null argument sorts
            // before this item, and an argument that is not an InputControl throws
            // InvalidCastException.
            if (obj == null)
                return 1;

            InputControl rhs = (InputControl)obj;
            return String.CompareOrdinal(m_Name, rhs.m_Name);
        }

        public string GetItemTitle()
        {
            // Without an annotation the title is just the text after a non-breaking space. With
            // one, the text becomes a link whose click passes the HTML-encoded annotation to
            // OpenAnotationWindow.
            if (m_Anotation.Length == 0)
                return "&nbsp;" + m_Text;

            StringBuilder buf = new StringBuilder("&nbsp;");
            buf.Append("<a class='Anotation' href='javascript:;' onclick='OpenAnotationWindow(\"");
            buf.Append(HttpUtility.HtmlEncode(m_Anotation));
            buf.Append("\");'>");
            buf.Append(m_Text);
            buf.Append("</a>&nbsp;");
            return buf.ToString();
        }

        //HTML输出控制属性
        public int ItemUniqueID
        {
            get
            {
                // A copy with record ID 0 is identified by the record it was copied from;
                // ItemUniqueKey and PrefixKey are this number as text.
                if (m_RecordID == 0)
                    return m_RefRecordID;

                return m_RecordID;
            }
        }

        public string ItemUniqueKey
        {
            get
            {
                return ItemUniqueID.ToString();
            }
        }

        public string PrefixKey
        {
            get
            {
                return ItemUniqueID.ToString();
            }
        }
        public int JavaScriptOnChangeType
        {
            get
            {
                // Returns 1 for checkbox, option, radio and select controls, whose change is a
                // choice among values; all other controls return 0.
                if (m_ItemType == CTRLITEMTYPE.CHECKBOX)
                    return 1;
                if (m_ItemType == CTRLITEMTYPE.OPTION)
                    return 1;
                if (m_ItemType == CTRLITEMTYPE.RADIOITEM)
                    return 1;
                if (m_ItemType == CTRLITEMTYPE.RADIOLIST)
                    return 1;
                if (m_ItemType == CTRLITEMTYPE.SELECTITEM)
                    return 1;
                if (m_ItemType == CTRLITEMTYPE.SELECTLIST)
                    return 1;

                return 0;
            }

        }
        public string Display(Object result)
        {
            // The path depends on the field. With a value set containing "|", a multi-field lookup
            // is used, treating codes below 15 as numeric and the rest as strings. Any other value
            // set looks up a list name, passing the value as text for code 1 and as an int for
            // other codes below 15; codes 15 and up return the raw value. Otherwise m_Format
            // selects WebPageLib's formatter, and failing that FormDataList's item display. Any
            // exception, for example from a null result, gives "".
            try
            {
                if (m_ValueSets.Length > 0)
                {
                    if (m_ValueSets.IndexOf("|") >= 0)
                    {
                        if (m_DataType < 15)
                            return WebPageLib.ConstantMultiFielsNumberValue(m_ValueSets, result.ToString());
                        else
                            return WebPageLib.ConstantMultiFielsStringValue(m_ValueSets, result.ToString());
                    }

                    if (m_DataType == 1)
                        return Utils.ConstantListName(m_ValueSets, result.ToString());
                    else if (m_DataType < 15)
                        return Utils.ConstantListName(m_ValueSets, Convert.ToInt32(result));

                    return result.ToString();                    
                }
                else if (m_Format.Length > 0)
                    return WebPageLib.GetItemDisplayFormatText(this, result);
                else
                {
                    return FormDataList.CreateItem(m_DataType, "display", result.ToString()).Display();
                }
            }
            catch (Exception)
            {
            }
            return "";
        }

        public string GetItemDisplayFormatText(Object result)
        {
            // Dates of code 21 default to "yyyy-MM-dd HH:mm", and code 20 to "yyyy-MM-dd"; an
            // invalid date gives "" in both cases.
            if (m_DataType == 21)
            {
                DateTime time1 = Utils.GetObjectDateTimeValue(result);

                if (time1 == FormDataList.INVALIDDATETIME)
                    return "";

                if (!String.IsNullOrEmpty(m_Format))
                    return time1.ToString(m_Format);
                else
                    return time1.ToString("yyyy-MM-dd HH:mm");
            }
            else if (m_DataType == 19)
            {
                DateTime time1 = Utils.GetObjectDateTimeValue(result);
                // Code 19 shows year and month with Chinese unit characters; years before 1900
                // give "". The month is not zero-padded, so month 3 appears as "3月".
                if (time1.Year < 1900)
                    return "";

                return time1.Year.ToString() + "年" + time1.Month.ToString() + "月";
            }
            else if (m_DataType == 20)
            {
                DateTime time1 = Utils.GetObjectDateTimeValue(result);

                if (time1 == FormDataList.INVALIDDATETIME)
                    return "";

                if (!String.IsNullOrEmpty(m_Format))
                    return time1.ToString(m_Format);
                else
                    return time1.ToString("yyyy-MM-dd");
            }
            else if (m_DataType == 1)
            {
                int value = Utils.GetObjectIntegerValue(result);

                if (!String.IsNullOrEmpty(m_Format))
                    return value.ToString(m_Format);
                else
                    return value.ToString();
            }
            else if (m_DataType == 5)
            {
                double value = Utils.GetObjectFloatValue(result);

                if (!String.IsNullOrEmpty(m_Format))
                    return value.ToString(m_Format);
                else
                    return  value.ToString();
            }
            else if (m_DataType == 6)
            {
                double value = Utils.GetObjectFloatValue(result);

                if (!String.IsNullOrEmpty(m_Format))
                    return value.ToString(m_Format);
                else
                    return value.ToString("#######.00");
            }
            // Any other data type is shown with ToString, so a null result throws here.
            return result.ToString();
        }

    }

    /// <summary>
    /// A container of input fields that is indexed by name; the helpers below search it by record
    /// ID and merge other field lists into it.
    /// </summary>
    public class InputItemBaseList : ObjectIndexContainer<InputControl>
    {
        public int GetItemRecordID(string name)
        {
            // A missing name gives record ID 0 instead of throwing.
            InputControl value = this[name];
            if (value == null)
                return 0;

            return value.m_RecordID;
        }

        public InputControl GetItemByItemID(int Itemid)
        {
            // Returns the first item in list order whose own record ID matches, or a copy (record
            // ID 0) whose reference ID matches. This mirrors ItemUniqueID.
            for (int i = 0; i < Count; i++)
            {
                InputControl v = this[i];
                if (v.m_RecordID == 0 && v.m_RefRecordID == Itemid)
                    return this[i];

                if (v.m_RecordID == Itemid)
                    return this[i];
            }
            return null;
        }

        public void AddList(InputItemBaseList rhs, bool update)
        {
            for (int i = 0; i < rhs.Count; i++)
            {
                InputControl m = rhs[i];
                // With update true, same-named items are replaced; with false, only names not yet
                // present are added, so existing items win.
                if (update || !this.ItemExist(m.m_Name))
                    this.UpdateItem(m.m_Name, m);
            }
        }

        public void AddList(GMSModule rhs, bool update)
        {
            // Merges a module's fields using the same rule as the list overload above.
            for (int i = 0; i < rhs.Count; i++)
            {
                InputControl m = rhs[i];
                if (update || !this.ItemExist(m.m_Name))
                    this.UpdateItem(m.m_Name, m);
            }
        }
    }
}
