/*
 * Holds report definitions and the row and column types used to build and show reports.
 * ReportInfoCollection follows link-key columns from one ReportInfo to others. It either flattens
 * every reachable column into one ReportInfo or collects every reachable table into a new
 * collection. ReportSetting is a list of ColumnSetting entries whose option bits are tested by
 * IsOptionOn. NumberReportLine, TextReportLine and ReportLine store one row's cells in double,
 * string or object arrays indexed by ColumnDefine.m_ColumnNumber, so SetMaxColumns (or the int
 * constructor) must run before any cell is read or written. SQLColumn parses one SQL fragment into
 * a table and column, an aggregate kind, an alias token, a sort direction or a literal value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace MelraBex
{
    /// <summary>
    /// Indexed set of report definitions. Its string indexer is treated as returning null for an
    /// unknown item ID, and the lookups and walks below rely on that.
    /// </summary>
    public class ReportInfoCollection : ObjectIndexContainer<ReportInfo>
    {
        /// <summary>
        /// Bit masks tested with ReportColumn.IsOptionOn. GetReportItemList checks them in the
        /// fixed order SQLRETURN, SQLFOREIGNKEY, USERCODE, DYNAMIC, SQLLINKKEY.
        /// </summary>
        private const ulong SQLRETURN = 1;
        private const ulong SQLFOREIGNKEY = 2;
        private const ulong SQLLINKKEY = 4;
        private const ulong DYNAMIC = 8;
        private const ulong USERCODE = 32;

        /// <summary>
        /// Linear scan that returns the m_ForeignKey of the first definition whose m_ItemID equals
        /// idname exactly (case-sensitive), or null when none matches.
        /// </summary>
        public string FineForeignKey(string idname)
        {
            for (int ii = 0; ii < Count; ++ii)
            {
                if (this[ii].m_ItemID == idname)
                    return this[ii].m_ForeignKey;
            }
            return null;
        }

        /// <summary>
        /// Reverse of FineForeignKey: returns the m_ItemID of the first definition whose
        /// m_ForeignKey equals idname. Callers pass a lowercased column name, so only foreign keys
        /// stored in lowercase can match them.
        /// </summary>
        public string FineTableItemID(string idname)
        {
            for (int ii = 0; ii < Count; ++ii)
            {
                if (this[ii].m_ForeignKey == idname)
                    return this[ii].m_ItemID;
            }
            return null;
        }

        /// <summary>
        /// Reports whether reportlist already holds a SQLRETURN column from table itemid.
        /// GetReportItemList uses it to skip a linked table whose returned columns were already
        /// gathered. Only reportlist is searched, not this collection.
        /// </summary>
        public bool IsTableExist(ReportInfo reportlist, string itemid)
        {
            for (int ii = 0; ii < reportlist.Count; ++ii)
            {
                ReportColumn item = reportlist[ii];
                if (item.IsOptionOn(SQLRETURN) && item.m_Table == itemid)
                {
                    return true;
                }
            }

            return false;
        }

        // recursively get all tables and columns
        public void GetReportItemList(ReportInfo reportlist, ReportInfo list, ReportInfo parent, short level)
        {
            // Default query settings from every visited table are appended in visit order. The
            // target list is created on first need, so it stays null when no visited table has
            // any.
            if (list.m_DefaultQueryList != null)
            {
                if (reportlist.m_DefaultQueryList == null)
                    reportlist.m_DefaultQueryList = new List<ColumnSetting>();

                for (int ii = 0; ii < list.m_DefaultQueryList.Count; ++ii)
                {
                    reportlist.m_DefaultQueryList.Add(list.m_DefaultQueryList[ii]);
                }
            }

            // Only the first matching flag in the chain decides what happens. For example, a
            // column with options 5 (SQLRETURN | SQLLINKKEY) is added as a returned column, and
            // its link is never followed.
            for (int ii = 0; ii < list.Count; ++ii)
            {
                ReportColumn item = list[ii];
                if (item.IsOptionOn(SQLRETURN))
                {
                    reportlist.Add(item.Clone(parent, level));
                }
                else if (item.IsOptionOn(SQLFOREIGNKEY))
                {
                    reportlist.Add(item.Clone(parent, level));
                }
                else if (item.IsOptionOn(USERCODE))
                {
                    reportlist.Add(item.Clone(parent, level));
                }
                else if (item.IsOptionOn(DYNAMIC))
                {
                    // A DYNAMIC column named "@" is kept only at level 0, so the root table
                    // contributes it and linked tables do not.
                    if (item.m_Column == "@" && level > 0)
                        continue;

                    reportlist.Add(item.Clone(parent, level));
                }
                else if (item.IsOptionOn(SQLLINKKEY))
                {
                    // The linked table comes from m_LinkKey. When that is empty, it is found by
                    // reverse foreign-key lookup on the lowercased column name.
                    string tableid = item.m_LinkKey;
                    if (tableid == null || tableid.Length == 0)
                        tableid = FineTableItemID(item.m_Column.ToLower());

                    // A link back to the table being walked is ignored, and a table whose returned
                    // columns are already present is not walked again.
                    if (tableid != null && tableid != list.m_ItemID)
                    {
                        if (IsTableExist(reportlist, tableid))
                            continue;

                        ReportInfo link = this[tableid];
                        if (link != null)
                        {
                            // Depth-first recursion. The linked table's columns are appended where
                            // the link column sits, with the current table as their parent and the
                            // level one deeper.
                            GetReportItemList(reportlist, link, list, (short)(level + 1));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Entry point for the column walk. It returns an empty ReportInfo, never null, when itemid
        /// is unknown.
        /// </summary>
        public ReportInfo GetReportItemList(string itemid)
        {
            ReportInfo reportlist = new ReportInfo();
            ReportInfo list = this[itemid];
            if (list != null)
            {
                GetReportItemList(reportlist, list, null, 0);
            }
            return reportlist;
        }

        /// <summary>
        /// Builds the set of tables reachable through SQLLINKKEY columns. Each table is added at
        /// most once, keyed by m_ItemID, and that check also ends cycles.
        /// </summary>
        public void GetReportTableList(ReportInfoCollection tablelist, ReportInfo list, ReportInfo parent, short level)
        {
            if (tablelist[list.m_ItemID] != null)
                return;

            // The clone is added before its links are walked, so it is already present if a cycle
            // returns to this table. It is passed as the parent of its linked tables, so parents
            // refer to entries in tablelist.
            ReportInfo r = list.Clone(parent);
            tablelist.Add(r);

            for (int ii = 0; ii < list.Count; ++ii)
            {
                ReportColumn item = list[ii];
                if (item.IsOptionOn(SQLLINKKEY))
                {
                    // The link target is chosen as in GetReportItemList: m_LinkKey first, then a
                    // reverse foreign-key lookup on the lowercased column name. Self-links need no
                    // separate check because the duplicate test at entry stops them.
                    string tableid = item.m_LinkKey;
                    if (tableid == null || tableid.Length == 0)
                        tableid = FineTableItemID(item.m_Column.ToLower());

                    if (tableid != null)
                    {
                        ReportInfo link = this[tableid];
                        if (link != null)
                        {
                            GetReportTableList(tablelist, link, r, (short)(level + 1));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Entry point for the table walk. It returns an empty collection when itemid is unknown.
        /// </summary>
        public ReportInfoCollection GetReportTableList(string itemid)
        {
            ReportInfoCollection tablelist = new ReportInfoCollection();
            ReportInfo list = this[itemid];
            if (list != null)
            {
                GetReportTableList(tablelist, list, null, 0);
            }
            return tablelist;
        }

        /// <summary>
        /// Returns "" instead of null for an unknown report type ID.
        /// </summary>
        public string GetReportName(string reporttpeid)
        {
            if (this[reporttpeid] == null)
                return "";

            return this[reporttpeid].m_Name;
        }
    }

    /// <summary>
    /// Display and query settings for one report column. m_Setting points to the source
    /// ReportColumn.
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("Title={m_Title}, Expression={m_Expression}}")]
    public class ColumnSetting
    {
        public short m_Width;
        public short m_Align;
        public short m_MaxLength;
        public MATCHOPERATES m_QueryType;
        public ReportColumn m_Setting;
        public UInt32 m_Options;
        public string m_Title;
        public string m_Condition;
        public string m_Expression;

        /// <summary>
        /// True when any bit of flage is set in m_Options. For m_Options 6, flag 2 gives true and
        /// flag 1 gives false.
        /// </summary>
        public bool IsOptionOn(UInt64 flage)
        {
            if ((m_Options & flage) == 0)
                return false;

            return true;
        }

        /// <summary>
        /// The enum's value goes through Convert.ToInt16 before widening to int, so it must fit the
        /// Int16 range.
        /// </summary>
        public int QueryTypeValue { get { return Convert.ToInt16(m_QueryType); } }
    }

    /// <summary>
    /// Column list for one report, with report-wide layout and query fields, usable as a cache
    /// entry keyed by int.
    /// </summary>
    public class ReportSetting : List<ColumnSetting>, IExpirableCache<int, ReportSetting>
    {
        private const ulong ROWTOTAL = 1;
        public const ulong PRTHEAD = 2;

        public UInt32 m_Options;
        public int m_MaxLine;
        public bool m_ShowHeader = true;
        public short m_SearchCount;
        public short m_Fontsize;
        public short m_LineHeight;
        public short m_TitleFontSize;
        public short m_NoteFontSize;
        public string m_Title;
        public string m_Sortby;
        public string m_OutputList;
        public string m_QueryText;
        public string m_Condition;
        public string m_ItemID;
        public DateTime m_LastQueryUpdate;

        /// <summary>
        /// A setting never reports itself expired.
        /// </summary>
        public bool IsExpired { get { return false; } }
        public void CacheInit(int Key)
        {
            this.ObjectKey = Key;
        }

        public bool IsOptionOn(UInt64 flage)
        {
            if ((m_Options & flage) == 0)
                return false;

            return true;
        }

        /// <summary>
        /// Each instance takes its OrdinalID from OrdinalCache when it is constructed.
        /// </summary>
        public ReportSetting()
        {
            this.OrdinalID = OrdinalCache.GetObjectGlobalOrdinalID();
        }
        /// <summary>
        /// Removes the column settings only; titles, options and the other fields keep their
        /// values.
        /// </summary>
        public void Init()
        {
            this.Clear();
        }

        /// <summary>
        /// Suffix match on each column's m_Setting.m_ItemID. Every entry must have m_Setting set.
        /// For example, an entry "order.amount" matches itemid "amount".
        /// </summary>
        public bool IsItemExist(string itemid)
        {
            for (int ii = 0; ii < Count; ++ii)
            {
                if (this[ii].m_Setting.m_ItemID.EndsWith(itemid))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// The returned index counts only columns without the ROWTOTAL bit, so it matches positions
        /// in output that leaves row-total columns out. With entries [A, total(ROWTOTAL), B], B
        /// gives 1. A match that is itself a ROWTOTAL entry is skipped, and the result is -1 when
        /// nothing else matches.
        /// </summary>
        public int GetItemIDColmunIndex(string ItemID)
        {
            int ii = 0;
            foreach (ColumnSetting it in this)
            {
                if (!it.IsOptionOn(ROWTOTAL))
                {
                    if (it.m_Setting.m_ItemID == ItemID)
                        return ii;

                    ii++;
                }
            }

            return -1;
        }


        #region IExpirableCache<int,ReportSetting> Members

        public UInt32 OrdinalID { get; set; }
        public int ObjectKey { get; set; }

        public void UpdateCacheData(ReportSetting rhs)
        {
        }

        public string GetCacheChangeLog(ReportSetting olditem)
        {
            return "";
        }

        public string GetObjectDebugInfo()
        {
            return "";
        }

        #endregion
    }

    /// <summary>
    /// A report row whose cells are doubles. m_TextLine holds optional per-column summary text.
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("Header={m_Header}, LineID={m_LineID}")]
    public class NumberReportLine : IReportLine<NumberReportLine>, IComparable<NumberReportLine>, IKeyObject
    {
        public int m_LineRecordID { get; set; }
        public string m_LineID { get; set; }
        public string m_Header { get; set; }
        public string m_SubHeader { get; set; }
        public string m_InlineNotes { get; set; }
        public string m_Link { get; set; }
        public double[] m_ItemList { get; set; }
        public string[] m_TextLine { get; set; }
        public double m_Total { get; set; }

        public string Key { get { return m_LineID; } }

        public NumberReportLine()
        {
        }

        public NumberReportLine(int maxcol)
        {
            SetMaxColumns(maxcol);
        }

        /// <summary>
        /// Sums every cell into m_Total, leaving 0 when the cell array was never allocated.
        /// </summary>
        public void CalculateSummery()
        {
            m_Total = 0;

            if (m_ItemList == null)
                return;

            for (int ii = 0; ii < m_ItemList.Length; ++ii)
            {
                m_Total += m_ItemList[ii];
            }
        }

        #region IComparable<NumberReportLine> Members

        /// <summary>
        /// Orders rows by ordinal comparison of m_LineID. A null argument sorts before this row.
        /// </summary>
        public int CompareTo(NumberReportLine obj)
        {
            if (obj == null)
                return 1;
            return string.CompareOrdinal(this.m_LineID, obj.m_LineID);
        }

        #endregion

        public void SetMaxColumns(int maxcols)
        {
            this.m_ItemList = new double[maxcols];
        }

        public double GetColumnCalculateValue(ColumnDefine Coldef)
        {
            return m_ItemList[Coldef.m_ColumnNumber];
        }

        public string GetColumnLink(ColumnDefine Coldef)
        {
            return null;
        }

        /// <summary>
        /// With no format, money columns use "###.00" (1234.5 gives "1234.50", 0.5 gives ".50") and
        /// other columns use the default double text. The "%" format gives two decimals plus " %",
        /// so 12.5 gives "12.50 %". Any other format string is passed straight to double.ToString.
        /// </summary>
        public string GetColumnText(ColumnDefine Coldef)
        {
            if (string.IsNullOrEmpty(Coldef.m_Format))
            {
                if (Coldef.m_Type == FormDataType.__MONEY)
                    return m_ItemList[Coldef.m_ColumnNumber].ToString("###.00");
                else
                    return m_ItemList[Coldef.m_ColumnNumber].ToString();
            }
            else if (Coldef.m_Format == "%")
            {
                return m_ItemList[Coldef.m_ColumnNumber].ToString("###.00") + " %";
            }
            else
            {
                return m_ItemList[Coldef.m_ColumnNumber].ToString(Coldef.m_Format);
            }
        }
        /// <summary>
        /// A null SortBy sorts by header text (ordinal). Otherwise the numeric values in the sort
        /// column are compared.
        /// </summary>
        public int GetCompare(ColumnDefine SortBy, NumberReportLine Second)
        {
            if (SortBy == null)
                return string.CompareOrdinal(this.m_Header, Second.m_Header);

            return m_ItemList[SortBy.m_ColumnNumber].CompareTo(Second.m_ItemList[SortBy.m_ColumnNumber]);
        }

        /// <summary>
        /// Unboxes CellData directly, so it must be a boxed double; a boxed int throws
        /// InvalidCastException. The link argument is not stored for numeric rows.
        /// </summary>
        public void SetColumnData(ColumnDefine Coldef, object CellData, string CellLink)
        {
            m_ItemList[Coldef.m_ColumnNumber] = (double)CellData;
        }

        /// <summary>
        /// Writes incol as a percentage of basevalue into outcol. With incol 25 and basevalue 200,
        /// outcol becomes 12.5. A base of zero or below gives 0 instead of dividing.
        /// </summary>
        public void CalculatePercentage(double basevalue, int incol, int outcol)
        {
            if (basevalue > 0)
                m_ItemList[outcol] = m_ItemList[incol] * 100 / basevalue;
            else
                m_ItemList[outcol] = 0;
        }

        /// <summary>
        /// The text array is created on first use with the same length as m_ItemList, so
        /// SetMaxColumns must have run.
        /// </summary>
        public void SetSummeryText(int Col, string text)
        {
            if (m_TextLine == null)
                m_TextLine = new string[m_ItemList.Length];

            m_TextLine[Col] = text;
        }

        /// <summary>
        /// Returns null when no summary text was ever set or Col is past the end of the array.
        /// </summary>
        public string GetSummeryText(int Col)
        {
            if (m_TextLine == null || Col >= m_TextLine.Length)
                return null;

            return m_TextLine[Col];
        }


    }

    /// <summary>
    /// A report row whose cells are strings, with a parallel array of per-cell links.
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("Header={m_Header}, LineID={m_LineID}")]
    public class TextReportLine : IReportLine<TextReportLine>, IComparable<TextReportLine>, IKeyObject
    {
        public int m_LineRecordID { get; set; }
        public string m_LineID { get; set; }
        public string m_Header { get; set; }
        public string m_SubHeader { get; set; }
        public string m_InlineNotes { get; set; }
        public string m_Link { get; set; }
        public string[] m_ItemList { get; set; }
        public string[] m_LinkList { get; set; }
        public double m_Total { get; set; }

        public string Key { get { return m_LineID; } }

        public TextReportLine()
        {
        }

        public TextReportLine(int maxcol)
        {
            SetMaxColumns(maxcol);
        }

        /// <summary>
        /// Each cell is converted by Utils.GetObjectFloatValue before being added into m_Total.
        /// </summary>
        public void CalculateSummery()
        {
            m_Total = 0;

            if (m_ItemList == null)
                return;

            for (int ii = 0; ii < m_ItemList.Length; ++ii)
            {
                m_Total += Utils.GetObjectFloatValue(m_ItemList[ii]);
            }
        }

        #region IComparable<TextReportLine> Members

        public int CompareTo(TextReportLine obj)
        {
            if (obj == null)
                return 1;
            return string.CompareOrdinal(this.m_LineID, obj.m_LineID);
        }

        #endregion

        /// <summary>
        /// Both arrays are reallocated together so that cell and link indexes stay aligned.
        /// </summary>
        public void SetMaxColumns(int maxcols)
        {
            m_ItemList = new string[maxcols];
            m_LinkList = new string[maxcols];
        }
        public double GetColumnCalculateValue(ColumnDefine Coldef)
        {
            return Utils.GetObjectFloatValue(m_ItemList[Coldef.m_ColumnNumber]);
        }

        public string GetColumnLink(ColumnDefine Coldef)
        {
            if (m_LinkList == null)
                return null;
            return m_LinkList[Coldef.m_ColumnNumber];
        }

        /// <summary>
        /// An out-of-range column number raises an explicit exception naming the index and array
        /// length. Without a format the raw string is returned. With a format, the text is first
        /// converted to a number and then formatted.
        /// </summary>
        public string GetColumnText(ColumnDefine Coldef)
        {
            if (Coldef.m_ColumnNumber >= m_ItemList.Length)
                throw new Exception(String.Format("Invalid Array Index at:{0} for {1}", Coldef.m_ColumnNumber, m_ItemList.Length));

            if (string.IsNullOrEmpty(Coldef.m_Format))
                return m_ItemList[Coldef.m_ColumnNumber];
            else
                return Utils.GetObjectFloatValue(m_ItemList[Coldef.m_ColumnNumber]).ToString(Coldef.m_Format);
        }

        /// <summary>
        /// A column with a format is sorted numerically; one without a format is sorted by ordinal
        /// comparison of its text.
        /// </summary>
        public int GetCompare(ColumnDefine SortBy, TextReportLine Second)
        {
            if (SortBy == null)
                return string.CompareOrdinal(this.m_Header, Second.m_Header);

            if (!string.IsNullOrEmpty(SortBy.m_Format))
                return GetColumnCalculateValue(SortBy).CompareTo(Second.GetColumnCalculateValue(SortBy));

            return string.CompareOrdinal(GetColumnText(SortBy), Second.GetColumnText(SortBy));
        }

        /// <summary>
        /// CellData must not be null, because ToString is called on it. The link is stored at the
        /// same index as the text.
        /// </summary>
        public void SetColumnData(ColumnDefine Coldef, object CellData, string CellLink)
        {
            m_ItemList[Coldef.m_ColumnNumber] = CellData.ToString();
            m_LinkList[Coldef.m_ColumnNumber] = CellLink;
        }

        /// <summary>
        /// Percentages are not computed for text rows; the output column is left as it was.
        /// </summary>
        public void CalculatePercentage(double basevalue, int incol, int outcol)
        {
        }
    }

    /// <summary>
    /// Pairs a cell value with a link. ReportLine stores cells of link columns in this form.
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("Data={ToString()}, Link={Link}")]
    public class ReportCell
    {
        public Object Data;
        public string Link;

        public ReportCell(Object txet, string link)
        {
            Data = txet;
            Link = link;
        }
        /// <summary>
        /// Produces "value(type)", so Data 5 gives "5(System.Int32)". Data must be non-null.
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0}({1})", Data.ToString(), Data.GetType().ToString());
        }
    }

    /// <summary>
    /// A report row whose cells are arbitrary objects. Cells of link columns hold a ReportCell
    /// wrapper, and all other cells hold the raw value.
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("Header={m_Header}, LineID={m_LineID}")]
    public class ReportLine : IReportLine<ReportLine>, IComparable<ReportLine>, IKeyObject
    {
        public int m_LineRecordID { get; set; }
        public string m_LineID { get; set; }
        public string m_Header { get; set; }
        public string m_SubHeader { get; set; }
        public string m_InlineNotes { get; set; }
        public string m_Link { get; set; }
        public object[] m_ItemList { get; set; }
        public double m_Total { get; set; }

        public string Key { get { return m_LineID; } }

        public ReportLine()
        {
        }

        public ReportLine(int maxcol)
        {
            SetMaxColumns(maxcol);
        }

        /// <summary>
        /// Each cell is converted by Utils.GetObjectFloatValue and added into m_Total. A null array
        /// leaves the total at 0.
        /// </summary>
        public void CalculateSummery()
        {
            m_Total = 0;

            if (m_ItemList == null)
                return;

            for (int ii = 0; ii < m_ItemList.Length; ++ii)
            {
                m_Total += Utils.GetObjectFloatValue(m_ItemList[ii]);
            }
        }

        #region IComparable<ReportLine> Members

        public int CompareTo(ReportLine obj)
        {
            if (obj == null)
                return 1;
            return string.CompareOrdinal(this.m_LineID, obj.m_LineID);
        }

        #endregion

        public void SetMaxColumns(int maxcols)
        {
            this.m_ItemList = new object[maxcols];
        }

        /// <summary>
        /// The column definition decides whether the value is wrapped together with its link or
        /// stored bare. Readers check the same IsLinkColumn flag to unwrap it.
        /// </summary>
        public void SetColumnData(ColumnDefine Coldef, object CellData, string CellLink)
        {
            if (Coldef.IsLinkColumn)
                m_ItemList[Coldef.m_ColumnNumber] = new ReportCell(CellData, CellLink);
            else
                m_ItemList[Coldef.m_ColumnNumber] = CellData;
        }

        public double GetColumnCalculateValue(ColumnDefine Coldef)
        {
            return Utils.GetObjectFloatValue(m_ItemList[Coldef.m_ColumnNumber]);
        }

        /// <summary>
        /// A link is returned only for a link column whose cell actually holds a ReportCell. Empty
        /// cells and bare values give null.
        /// </summary>
        public string GetColumnLink(ColumnDefine Coldef)
        {
            if (!Coldef.IsLinkColumn)
                return null;

            if (m_ItemList[Coldef.m_ColumnNumber] == null)
                return null;

            if (m_ItemList[Coldef.m_ColumnNumber] is ReportCell)
            {
                return ((ReportCell)m_ItemList[Coldef.m_ColumnNumber]).Link;

            }

            return null;
        }

        /// <summary>
        /// Empty cells give null. A ReportCell is unwrapped so that only its Data is passed to
        /// Coldef.Display.
        /// </summary>
        public string GetColumnText(ColumnDefine Coldef)
        {
            if (m_ItemList[Coldef.m_ColumnNumber] == null)
                return null;

            if (Coldef.IsLinkColumn && m_ItemList[Coldef.m_ColumnNumber] is ReportCell)
            {
                return Coldef.Display(((ReportCell)m_ItemList[Coldef.m_ColumnNumber]).Data);
            }
            else
            {
                return Coldef.Display(m_ItemList[Coldef.m_ColumnNumber]);
            }
        }

        /// <summary>
        /// Wrapped cells in link columns are compared by their Data. Comparison then follows the
        /// column type.
        /// </summary>
        public int GetCompare(ColumnDefine SortBy, ReportLine Second)
        {
            if (SortBy == null)
                return string.CompareOrdinal(this.m_Header, Second.m_Header);

            Object first, second;

            if (SortBy.IsLinkColumn)
            {
                first = m_ItemList[SortBy.m_ColumnNumber] is ReportCell ? ((ReportCell)m_ItemList[SortBy.m_ColumnNumber]).Data : m_ItemList[SortBy.m_ColumnNumber];
                second = Second.m_ItemList[SortBy.m_ColumnNumber] is ReportCell ? ((ReportCell)Second.m_ItemList[SortBy.m_ColumnNumber]).Data : Second.m_ItemList[SortBy.m_ColumnNumber];
            }
            else
            {
                first = m_ItemList[SortBy.m_ColumnNumber];
                second = Second.m_ItemList[SortBy.m_ColumnNumber];
            }

            // Empty date cells become DateTime.MinValue, so they sort before any real date. Int
            // and money columns unbox directly, so each cell must hold exactly a boxed int or
            // double respectively, with empty cells taken as 0.
            if (SortBy.m_Type == FormDataType.__DATETIME || SortBy.m_Type == FormDataType.__DATE)
            {
                if (first == null) first = new DateTime();
                if (second == null) second = new DateTime();

                DateTime fi = (DateTime)first;
                return fi.CompareTo((DateTime)second);
            }
            else if (SortBy.m_Type == FormDataType.__INT)
            {
                if (first == null) first = 0;
                if (second == null) second = 0;

                return ((int)first).CompareTo((int)second);
            }
            else if (SortBy.m_Type == FormDataType.__MONEY)
            {
                if (first == null) first = 0d;
                if (second == null) second = 0d;

                return ((double)first).CompareTo((double)second);
            }

            // Other types fall back to a culture-sensitive string comparison, unlike the ordinal
            // comparison used for headers.
            if (first == null) first = "";
            if (second == null) second = "";

            return string.Compare(first.ToString(), second.ToString());
        }

        public void CalculatePercentage(double basevalue, int incol, int outcol)
        {
        }
    }

    /// <summary>
    /// One parsed SQL fragment. It stores the source table and column, an aggregate or function
    /// kind, an alias token, a literal value and the sort direction, plus source and target type
    /// descriptions filled in elsewhere.
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("{Type}, {DEBUG1()}, Source={DEBUG2()}, {Aggregate}, ({DEBUG3()})")]
    public class SQLColumn
    {
        /// <summary>
        /// Renders every parsed field as an HTML table for diagnostic output. Null source or target
        /// types show as empty cells.
        /// </summary>
        public string DebugInfo()
        {
            System.Text.StringBuilder sb = new StringBuilder();
            sb.Append("<table width=\"100%\" border=1 bordercolor=\"#D0D0D0D\" cellspacing=\"0\" cellpadding=\"2\">");
            sb.Append("<tr>");
            sb.AppendFormat("<td class='TitleCell'>Type</td><td class='ContentCell'>{0}</td>", Type.ToString());
            sb.AppendFormat("<td class='TitleCell'>TableIdx</td><td class='ContentCell'>{0}</td>", TableIdx);
            sb.AppendFormat("<td class='TitleCell'>Table</td><td class='ContentCell'>{0}</td>", Table);
            sb.AppendFormat("</tr>");

            sb.AppendFormat("<tr>");
            sb.AppendFormat("<td class='TitleCell'>Token</td><td class='ContentCell'><font color=red>{0}</font></td>", Token);
            sb.AppendFormat("<td class='TitleCell'>Source</td><td class='ContentCell'><font color=red>{0}</font></td>", Source);
            sb.AppendFormat("<td class='TitleCell'>Value</td><td class='ContentCell'>{0}</td>", Value);
            sb.AppendFormat("</tr>");

            sb.AppendFormat("<tr>");
            sb.AppendFormat("<td class='TitleCell'>SecondOption</td><td class='ContentCell'>{0}</td>", SecondOption);
            sb.AppendFormat("<td class='TitleCell'>ConvertLength</td><td class='ContentCell'>{0}</td>", ConvertLength);
            sb.AppendFormat("<td class='TitleCell'>QueryData</td><td class='ContentCell'><font color=blue>{0}</font></td>", QueryData);
            sb.AppendFormat("</tr>");

            sb.AppendFormat("<tr>");
            sb.AppendFormat("<td class='TitleCell'>Aggregate</td><td class='ContentCell'>{0}</td>", Aggregate.ToString());
            sb.AppendFormat("<td class='TitleCell'>Distinct</td><td class='ContentCell'>{0}</td>", Distinct);
            sb.AppendFormat("<td class='TitleCell'>Desc</td><td class='ContentCell'>{0}</td>", Desc);
            sb.AppendFormat("</tr>");

            sb.AppendFormat("<tr>");
            sb.AppendFormat("<td class='TitleCell'>SourceType Name</td><td class='ContentCell'>{0}</td>", SourceType == null ? "" : SourceType.Name);
            sb.AppendFormat("<td class='TitleCell'>SourceType Index</td><td class='ContentCell'>{0}</td>", SourceType == null ? "" : SourceType.Index.ToString());
            sb.AppendFormat("<td class='TitleCell'>SourceType Type</td><td class='ContentCell'>{0}</td>", SourceType == null ? "" : SourceType.Type.ToString());
            sb.AppendFormat("</tr>");

            sb.AppendFormat("<tr>");
            sb.AppendFormat("<td class='TitleCell'>TargetType Name</td><td class='ContentCell'>{0}</td>", TargetType == null ? "" : TargetType.Name);
            sb.AppendFormat("<td class='TitleCell'>TargetType Index</td><td class='ContentCell'><font color=red>{0}</font></td>", TargetType == null ? "" : TargetType.Index.ToString());
            sb.AppendFormat("<td class='TitleCell'>TargetType Type</td><td class='ContentCell'>{0}</td>", TargetType == null ? "" : TargetType.Type.ToString());
            sb.AppendFormat("</tr>");

            sb.AppendFormat("</table>");

            return sb.ToString();
        }

        /// <summary>
        /// Short text pieces used by the DebuggerDisplay attribute on this class.
        /// </summary>
        public string DEBUG3() { return string.Format("{0}=>{1},[{2}]", (SourceType == null ? "" : SourceType.Index.ToString()), (TargetType == null ? "" : TargetType.Index.ToString()), QueryData); }
        public string DEBUG2() { return string.Format("[{0}{1}].{2}", TableIdx, (Table == null ? "" : "(" + Table + ")"), Source); }
        public string DEBUG1() { if (Token == null) return string.Format("Value={0}", Value); else return string.Format("Token={0}", Token); }

        /// <summary>
        /// -1 is the default table index, marked in the parsing constructor as the form table.
        /// </summary>
        public int TableIdx = -1;

        public COLUMNTYPE Type;
        public string Table; // table name
        public string Token; // result name
        public object Value;
        public bool Distinct;
        public bool Desc;

        public string Source;// database column name
        public FormDataColumn SourceType;
        public FormDataColumn TargetType;
        public AGGREGATETYPE Aggregate;
        public int ConvertLength;
        public int SecondOption;

        public object LastValue;
        public string QueryData;

        public SQLColumn(COLUMNTYPE t)
        {
            Type = t;
        }

        /// <summary>
        /// Copies the parse result and last value. Value, TargetType and SecondOption are not
        /// copied and keep their defaults in the new column.
        /// </summary>
        public SQLColumn(SQLColumn rhs)
        {
            Type = rhs.Type;
            TableIdx = rhs.TableIdx;
            Table = rhs.Table;
            Token = rhs.Token;
            Source = rhs.Source;
            Aggregate = rhs.Aggregate;
            ConvertLength = rhs.ConvertLength;
            SourceType = rhs.SourceType;
            LastValue = rhs.LastValue;
            QueryData = rhs.QueryData;
            Distinct = rhs.Distinct;
            Desc = rhs.Desc;
        }

        /// <summary>
        /// QueryData keeps the text as given, and parsing works on a trimmed copy. The prefix tests
        /// are case-sensitive, so only lowercase function names reach their branches; anything else
        /// goes to the general handling at the end.
        /// </summary>
        public SQLColumn(string text, COLUMNTYPE t)
        {
            this.QueryData = text;
            this.Type = t;
            this.TableIdx = -1;  // FORM TABLE
            text = text.Trim();
            if (text.Length == 0)
                return;

            // The closing quote is searched for from index 3, so "n'abc'" gives Value "abc". In
            // "n''" no closing quote is found, and Value stays null.
            if (text.StartsWith("n'"))
            {
                //MicroSoft SQL < 2008 cannot process varchar type >8000 characters. Thus we add n'xxxxxxx' as nvarchar
                int n = text.IndexOf('\'', 3);
                if (n > 0)
                    Value = text.Substring(2, n - 2);
                return;
            }
            else if (text.StartsWith("convert("))
            {
                Aggregate = AGGREGATETYPE.CONVERT;
                int n = text.LastIndexOf(")");
                Source = text.Substring(0, n);
                Token = text.Substring(n + 1).Trim();
                var items = Source.Split(',');      // remember that char() contains a comma like
                if (items.Length > 1)               //  convert(char(5), (runningyear - year(table.datin)) / 3 + 1, 0
                    SetColumnSource(items[1]);      //convert from one data type to another
                else
                    SetColumnSource(Source);

                // The length is read by Utils.GetNextNumber from the text that follows "char(", up
                // to ')'.
                ConvertLength = Utils.GetNextNumber(text, "char(", new char[] { ')' });
                return;
            }
            else if (text.StartsWith("distinct "))
            {
                Aggregate = AGGREGATETYPE.DISTINCT;
                Source = text.Substring(9).Trim();
                var items = Source.Split(' ');
                SetColumnSource(items[0]);

                if (items.Length > 1)
                    Token = items[1];
                else
                    Token = Source;
                return;
            }
            else if (text.StartsWith("datediff("))
            {
                Aggregate = AGGREGATETYPE.DATEDIFF;
                int n = text.LastIndexOf(")");
                Source = text.Substring(0, n);
                Token = text.Substring(n + 1).Trim();
                var items = Source.Split(',');
                if (items.Length > 1)
                    SetColumnSource(items[1]);
                else
                    SetColumnSource(Source);
                // The third part becomes Value after stripping a surrounding n'…' or '…', so
                // n'abc' gives "abc".
                if (items.Length > 2)
                {
                    string units = items[2].Trim();
                    if (units.StartsWith("n'") && units[units.Length - 1] == '\'')
                        units = units.Substring(2, units.Length - 3);
                    if (units[0] == '\'' && units[units.Length - 1] == '\'')
                        units = units.Substring(1, units.Length - 2);

                    Value = units;
                }
                return;
            }
            else if (text.StartsWith("count("))
            {
                int nLen = 6;
                string item = Utils.GetNextPhrase(text, new char[] { ')' }, ref nLen);
                if (item.StartsWith("distinct "))
                {
                    Aggregate = AGGREGATETYPE.COUNTDISTINCT;
                    SetColumnSource(item.Substring(9).Trim());
                    Token = text.Substring(nLen).Trim();
                }
                else
                {
                    Aggregate = AGGREGATETYPE.COUNT;
                    SetColumnSource(item.Trim());
                    Token = text.Substring(nLen).Trim();
                    // In an ORDER column, a trailing "desc" is a sort direction rather than an
                    // alias, so Token is cleared.
                    if (Type == COLUMNTYPE.ORDER && Token == "desc")
                    {
                        Desc = true;
                        Token = null;
                    }
                }
                return;
            }
            else if (text.StartsWith("substring("))
            {
                Aggregate = AGGREGATETYPE.SUBSTRING;
                int n = text.LastIndexOf(")");
                Source = text.Substring(10, n - 10);
                Token = text.Substring(n + 1).Trim();
                var items = Source.Split(',');
                if (items.Length == 3)
                {
                    SetColumnSource(items[0]);
                    SecondOption = Utils.GetObjectIntegerValue(items[1]) - 1;
                    ConvertLength = Utils.GetObjectIntegerValue(items[2]);
                }
                return;
            }
            else if (text.StartsWith("sum("))
            {
                Aggregate = AGGREGATETYPE.SUM;
                int nLen = 4;
                string item = Utils.GetNextPhrase(text, new char[] { ')' }, ref nLen);
                SetColumnSource(item.Trim());
                Token = text.Substring(nLen).Trim();
                return;
            }
            else if (text.StartsWith("avg("))
            {
                Aggregate = AGGREGATETYPE.AVG;
                int nLen = 4;
                string item = Utils.GetNextPhrase(text, new char[] { ')' }, ref nLen);
                SetColumnSource(item.Trim());
                Token = text.Substring(nLen).Trim();
                return;
            }
            else if (text.StartsWith("max("))
            {
                Aggregate = AGGREGATETYPE.MAX;
                int nLen = 4;
                string item = Utils.GetNextPhrase(text, new char[] { ')' }, ref nLen);
                SetColumnSource(item.Trim());
                Token = text.Substring(nLen).Trim();
                return;
            }
            else if (text.StartsWith("fn_fiveclass("))
            {
                Aggregate = AGGREGATETYPE.FIVECLASS;
                int nLen = 13;
                string item = Utils.GetNextPhrase(text, new char[] { ')' }, ref nLen);
                SetColumnSource(item.Trim());
                Token = text.Substring(nLen).Trim();
                // Unlike count, a descending fn_fiveclass in an ORDER column keeps the column name
                // as its Token.
                if (Token == "desc" && Type == COLUMNTYPE.ORDER)
                {
                    Desc = true;
                    Token = Source;
                }
                return;
            }
            else if (text.StartsWith("len("))
            {
                Aggregate = AGGREGATETYPE.LEN;
                int nLen = 4;
                text = Utils.GetNextPhrase(text, new char[] { ')' }, ref nLen);
            }

            // A quoted literal's closing quote is searched for from index 2, so "'a'" gives "a".
            // "''" finds no closing quote and leaves Value null.
            if (text[0] == '\'')
            {
                int n = text.IndexOf('\'', 2);
                if (n > 0)
                    Value = text.Substring(1, n - 1);
            }
            else
            {
                // Parentheses are removed before the number test. A number containing '.' becomes
                // a decimal Value and any other number an integer Value.
                text = text.Replace("(", "").Replace(")", "");
                if (Utils.IsNumber(text))
                {
                    if (text.Contains("."))
                        Value = Utils.GetObjectDecimalValue(text);
                    else
                        Value = Utils.GetObjectIntegerValue(text);
                }
                else
                {
                    // With two or more words, an ORDER column reads "t.amount desc" as a
                    // descending sort on amount and leaves Token null. Other column types read
                    // "t.amount total" as column amount with alias "total". A single word becomes
                    // both the source and the token.
                    var items = text.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    if (items.Length > 1)
                    {
                        if (Type == COLUMNTYPE.ORDER)
                        {
                            SetColumnSource(items[0]);
                            if (items[1] == "desc")
                            {
                                Desc = true;
                            }
                        }
                        else
                        {
                            Token = items[1].Trim();
                            SetColumnSource(items[0]);
                        }
                    }
                    else
                    {
                        SetColumnSource(items[0]);
                        Token = Source;
                    }
                }
            }
        }

        /// <summary>
        /// Only the first two dot-separated parts are used, so "a.b.c" gives Table "a" and Source
        /// "b". Without a dot, Table keeps its earlier value.
        /// </summary>
        public void SetColumnSource(string text) //TABLE.COLUMN format
        {
            string[] s = text.Split('.');
            if (s.Length > 1)
            {
                this.Table = s[0];
                this.Source = s[1];
            }
            else
            {
                this.Source = s[0];
            }
        }

        public bool IsToken { get { return !string.IsNullOrEmpty(Token); } }

        /// <summary>
        /// Declared without override, so it applies only when called on an SQLColumn-typed
        /// reference. A null Value gives "".
        /// </summary>
        public string ToString()
        {
            try
            {
                return Convert.ToString(Value);
            }
            catch (Exception)
            {
            }

            return "";
        }

        /// <summary>
        /// The numeric conversions return 0 when Value cannot be converted, instead of throwing.
        /// </summary>
        public double ToDouble()
        {
            try
            {
                return Convert.ToDouble(Value);
            }
            catch (Exception)
            {
            }
            return 0;
        }

        public decimal ToDecimal()
        {
            try
            {
                return Convert.ToDecimal(Value);
            }
            catch (Exception)
            {
            }
            return 0;
        }

        public int ToInteger()
        {
            try
            {
                return Convert.ToInt32(Value);
            }
            catch (Exception)
            {
            }
            return 0;
        }

        public long ToLong()
        {
            try
            {
                return Convert.ToInt64(Value);
            }
            catch (Exception)
            {
            }
            return 0;
        }

        /// <summary>
        /// Parses the text of Value. A null Value or an unparsable string is reported through
        /// DumpError and gives FormDataList.INVALIDDATETIME.
        /// </summary>
        public DateTime ToDateTime()
        {
            try
            {
                return (DateTime.Parse(Value.ToString()));
            }
            catch (Exception ee)
            {
                DataProcessorsBase.DumpError(ee);
            }
            return FormDataList.INVALIDDATETIME;
        }

        /// <summary>
        /// Case-insensitive comparison with "TRUE" on the value's text; IsFalse works the same way
        /// with "FALSE".
        /// </summary>
        public bool IsTrue()
        {
            if (ToString().ToUpper() == "TRUE") return true;
            return false;
        }

        public bool IsFalse()
        {
            if (ToString().ToUpper() == "FALSE") return true;

            return false;
        }

        public static bool IsTrue(System.Object val)
        {
            if (val == null) return false;
            if (val.ToString().ToUpper() == "TRUE") return true;

            return false;
        }

        public bool IsEmpty() { return IsEmpty(Value); }
        /// <summary>
        /// Null is empty. A value that parses as a date is empty only when its year lies outside
        /// 1900 to 2050, and it is never checked against "NULL". Other values are empty when their
        /// text is "" or exactly "NULL" (case-sensitive).
        /// </summary>
        public static bool IsEmpty(System.Object val)
        {
            if (val == null)
                return true;

            try
            {
                DateTime d = DateTime.Parse(val.ToString());
                if (d.Year < 1900 || d.Year > 2050)
                    return true;
                return false;
            }
            catch (Exception)
            {
            }

            string x = val.ToString();
            if (x.Length == 0 || x == "NULL")
                return true;

            return false;
        }

        /// <summary>
        /// Uses the same year window as the object overload, so a default DateTime (year 1) counts
        /// as empty.
        /// </summary>
        public static bool IsEmpty(System.DateTime val)
        {
            try
            {
                if (val.Year < 1900 || val.Year > 2050)
                    return true;
                return false;
            }
            catch (Exception)
            {
            }

            return false;
        }

        /// <summary>
        /// Case-insensitive text equality. A null on either side gives false.
        /// </summary>
        public static bool IsObjectMatched(System.Object result, string val)
        {
            try
            {
                if (result == null || val == null)
                    return false;

                if (string.Compare(result.ToString(), val, true) == 0)
                    return true;

            }
            catch (Exception)
            {
            }

            return false;
        }

        /// <summary>
        /// TargetType must already be assigned. LEN results are typed as int and CONVERT results as
        /// string, and all other aggregates keep the type they had.
        /// </summary>
        public void SetDataType()
        {
            if (Aggregate == AGGREGATETYPE.LEN)
            {
                TargetType.Type = FormDataType.__INT;
            }
            else if (Aggregate == AGGREGATETYPE.CONVERT)
            {
                TargetType.Type = FormDataType.__STRING;
            }
        }

        /// <summary>
        /// The LastValue accessors turn null or an unconvertible value into 0, INVALIDDATETIME or
        /// "" instead of throwing.
        /// </summary>
        public int IntLastValue()
        {
            if (LastValue == null)
                return 0;

            try
            {
                return Convert.ToInt32(LastValue);
            }
            catch (Exception)
            {
                return 0;
            }
        }
        public decimal DecimalLastValue()
        {
            if (LastValue == null)
                return 0;

            try
            {
                return Convert.ToDecimal(LastValue);
            }
            catch (Exception)
            {
                return 0;
            }
        }

        public DateTime DateTimeLastValue()
        {
            if (LastValue == null)
                return FormDataList.INVALIDDATETIME;

            try
            {
                return Convert.ToDateTime(LastValue);
            }
            catch (Exception)
            {
                return FormDataList.INVALIDDATETIME;
            }

        }
        public string StringLastValue()
        {
            if (LastValue == null)
                return "";

            try
            {
                return Convert.ToString(LastValue);
            }
            catch (Exception)
            {
                return "";
            }

        }
    }
}
