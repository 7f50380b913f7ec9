/*
 * Holds a report as a list of typed lines plus column definitions, and sorts and totals those
 * lines. Callers add columns first, and each column gets the next zero-based column number. Lines
 * created or added afterwards are sized to the current column count. A lookup index by line ID is
 * built on the first lookup and kept in step by Add after that. ReportDataGridCache derives a
 * per-query grid: it shares the full grid's column definitions and settings, keeps only the lines
 * that pass filters built from the query's terms, and then records the result count and summary
 * row.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Xml.Serialization;
using System.Diagnostics;
using MelraBex;
using System.Threading;

namespace MelraBex
{
  /// <summary>
  /// T must be a keyed report line that can be created with new(); the plain List.Sort used for
  /// sort keys that are not positive numbers relies on T's own IComparable order.
  /// </summary>
  [Serializable]
  public class ReportDataGrid<T> : OrdinalCache, IEnumerable<T>
   where T : IKeyObject, IReportLine<T>, IComparable<T>, new()
  {
    /// <summary>
    /// Row storage; Clear and BuildReportByFilter replace the whole list, so a reference taken to
    /// the old list no longer tracks the grid.
    /// </summary>
    protected List<T> m_BodyLine;
    public int m_ReportID = 0;
    public ReportSetting m_ReportSetting = null;
    public ReportInfo m_ReportInfo = null;

    /// <summary>
    /// 缓存标志,用于判定不同缓存是否数据级一致
    /// 只在不同的用户查询,查询不同过滤条件却返回一致结果时使用
    /// </summary>
    public string CacheSignature { get; set; }
    /// <summary>
    /// 如系统仍存在该报表,注释可指向报表.
    /// </summary>
    public string DataTypeName { get; set; }
    /// <summary>
    /// ?这下面两个属性意义不清.
    /// </summary>
    public int ReportTypeID { get; set; }
    public int GroupID { get; set; }
    /// <summary>
    /// Delegates to 有效期, which both constructors create and SetCacheValidity replaces.
    /// </summary>
    public bool IsExpired { get { return 有效期.IsExpired; } }
    public bool IsBuilding { get; set; }

    /// <summary>
    /// Chains to ReportDataGrid(0), which already creates 有效期, stamps m_BuiltTime and calls Clear;
    /// this body then assigns both values again.
    /// </summary>
    public ReportDataGrid() : this(0) 
    {
      有效期 = new DataValidity();
      m_BuiltTime = DateTime.Now;
    }
    public OptionsSwitch m_OutputOption = 0;
    public string m_SummaryFormat = "N2";
    public string m_SummerAlign = "right";
    public string m_LineHeaderTitle = "&nbsp";
    public bool m_ShowLineHeader = true;

    /// <summary>
    /// Set to the line count by SetResultsData; BuildReportByFilter first copies the full grid's
    /// value, and SetResultsData then overwrites it with the filtered count.
    /// </summary>
    public int m_TotalReults;
    public NameValueDictionary<int> m_ColumnNameIndex;/*通过列名获得列号*/
    public List<ColumnDefine> m_ColumnHeader;/*电子表格列描述*/
    public ColumnDataList m_ColumnDataList;/*用于详细列表的列头*/
    public ColumnDataList m_NoteDataList;
    public FormDataList m_Properties;/*用于查询begind和begind - 用户真正使用的查询属性*/
    public FormDataList m_Parameter;/*用于建立检索SQL,用户看到的页面查询属性 - 用于界面交互控制*/

    public string m_SubHeader;
    public bool m_LineHeaderSort;
    public bool m_LineSubheaderSort;
    public bool m_LineSelectAble;
    public bool m_ShowLineNumber;
    public bool m_ShowInlineNotes;
    /// <summary>
    /// When either direction lock is set, SetSortOrder(string) forces that direction instead of
    /// toggling; m_DescendingOnly is checked first, so it wins if both are set.
    /// </summary>
    public bool m_DescendingOnly=false;
    public bool m_AscendingOnly = false;
    public bool m_Border = false;
    public bool m_HasPaging = false;
    public string m_CellAlign;
    public string m_CellFormat;
    public string m_Title;
    public string m_SummaryLink;
    public string m_SummaryText;
    public string m_ScriptName;
    /// <summary>
    /// Last sort key, as given by the caller; a positive numeric value is a 1-based column number.
    /// </summary>
    public string m_SortOrder;
    public bool m_Desc;
    /// <summary>
    /// Summary row; stays null until CalculateSummery, SetResultsData or BuildReportByFilter
    /// creates it, and CalculatePercentage reads it.
    /// </summary>
    public NumberReportLine m_Summery;
    public bool m_IsUnionManager;

    public ReportDataGrid(int ID)
    {
      有效期 = new DataValidity();
      m_BuiltTime = DateTime.Now;
      m_ReportID = ID;
      // Clear creates every collection, so the grid can take columns and lines as soon as it is
      // constructed.
      Clear();
    }
    /// <summary>
    /// Resets columns, lines, parameters and the line index; m_CellAlign is set only when T is
    /// NumberReportLine, and m_Properties, m_Title and the sort key are left as they were.
    /// </summary>
    public void Clear()
    {
      m_Parameter = new FormDataList();
      m_BodyLine = new List<T>();
      m_ColumnNameIndex = new NameValueDictionary<int>();
      m_ColumnHeader = new List<ColumnDefine>();
      m_ColumnDataList = new ColumnDataList();
      m_NoteDataList = new ColumnDataList();
      m_Parameter = new FormDataList();
      if (typeof(T) == typeof(NumberReportLine))
        m_CellAlign = "right";
      m_CellFormat = "0";
      m_OutputOption = 0;
      m_ShowLineHeader = true;
      // Dropping the index makes the next lookup by ID rebuild it from the new empty list.
      m_LineIndex = null;
      m_Desc = false;
    }
    public int Count
    {
      get { return m_BodyLine.Count; }
    }
    public string Name
    {
      get
      {
        if (m_ReportSetting == null)
          return "";
        if (m_ReportInfo != null)
          return m_ReportInfo.m_Name + " / " + m_ReportSetting.m_Title;
        return m_ReportSetting.m_Title;
      }
    }

    /// <summary>
    /// Picking the same key again flips the direction, so sorting by "3" twice gives ascending and
    /// then descending, while a new key starts ascending. Under a direction lock, a repeated key
    /// returns at once, and a new key goes to the two-argument overload, which sorts.
    /// </summary>
    public void SetSortOrder(string sortby)
    {
      if (m_DescendingOnly)
      {
        if (m_SortOrder == sortby)
          return;
        SetSortOrder(sortby, true);
      }
      else if (m_AscendingOnly)
      {
        if (m_SortOrder == sortby)
          return;
        SetSortOrder(sortby, false);
      }
      else if (m_SortOrder == sortby)
      {
        if (m_Desc == true)
          m_Desc = false;
        else
          m_Desc = true;
      }
      else
      {
        m_SortOrder = sortby;
        m_Desc = false;
      }
      // In the toggle branches, a key that does not parse to a positive number only records the
      // key and direction, and no sort happens here.
      int v = Utils.GetObjectIntegerValue(m_SortOrder);
      if (v > 0)
        SetSortOrder(v, m_Desc);
    }
    /// <summary>
    /// Stores the key and direction; a positive numeric key sorts by that column. Any other key
    /// falls back to T's CompareTo, and Descend has no effect on that fallback.
    /// </summary>
    public void SetSortOrder(string key, bool Descend)
    {
      m_SortOrder = key;
      m_Desc = Descend;
      int v = Utils.GetObjectIntegerValue(m_SortOrder);
      if (v > 0)
      {
        SetSortOrder(v, m_Desc);
        return;
      }
      // Assigning the thread culture makes any culture-sensitive comparison inside T use zh-CHS,
      // and the setting stays on the thread after the sort.
      Thread.CurrentThread.CurrentCulture = new CultureInfo("zh-CHS");
      m_BodyLine.Sort();
    }

    /// <summary>
    /// Column codes: -2 sorts by m_SubHeader and -1 by m_Header, both case-insensitive under
    /// zh-CHS, and descending order swaps the two arguments. A positive code is 1-based, so code 3
    /// sorts by m_ColumnHeader[2].
    /// </summary>
    public virtual void SetSortOrder(int column, bool Descend)
    {
      if (column == -2)
      {
        CultureInfo cinfo = CultureInfo.CreateSpecificCulture("zh-CHS");
        if (Descend)
        {
          m_BodyLine.Sort(delegate(T objA, T objB)
          {
            int As = String.Compare(objB.m_SubHeader, objA.m_SubHeader, true, cinfo);
            return As;
          });
        }
        else
        {
          m_BodyLine.Sort(delegate(T objA, T objB)
          {
            int As = String.Compare(objA.m_SubHeader, objB.m_SubHeader, true, cinfo);
            return As;
          });
        }
        return;
      }
      if (column == -1)
      {
        CultureInfo cinfo = CultureInfo.CreateSpecificCulture("zh-CHS");
        if (Descend)
        {
          m_BodyLine.Sort(delegate(T objA, T objB)
          {
            int A = String.Compare(objB.m_Header, objA.m_Header, true, cinfo);
            return A;
          });
        }
        else
        {
          m_BodyLine.Sort(delegate(T objA, T objB)
          {
            int A = String.Compare(objA.m_Header, objB.m_Header, true, cinfo);
            return A;
          });
        }
        return;
      }
      // A code above the column count returns without sorting.
      if (column > m_ColumnHeader.Count)
        return;
      // The zh-cn culture stays set on the thread for the rest of its work, not only for this
      // sort.
      Thread.CurrentThread.CurrentCulture = new CultureInfo("zh-cn");
      if (Descend)
      {
        // Both comparers pass the column definition to T.GetCompare, so each line decides how to
        // compare the cell values of that column.
        IComparer<T> desc = new DescendingComparer(m_ColumnHeader[column - 1]);
        m_BodyLine.Sort(desc);
      }
      else
      {
        IComparer<T> asc = new AscendingComparer(m_ColumnHeader[column - 1]);
        m_BodyLine.Sort(asc);
      }
    }

    /// <summary>
    /// The column number equals the column's position in m_ColumnHeader, and it is the index into
    /// each line's m_ItemList used by summaries and filters. When DataField contains both "+" and
    /// "-", Expression ends as "-" because the second check overwrites the first.
    /// </summary>
    public void AddColumn(ColumnDefine coldef)
    {
      coldef.m_ColumnNumber = m_ColumnHeader.Count;

      if (String.IsNullOrEmpty(coldef.m_LinkURL) == false)
        coldef.m_HasLink = true;
      if (coldef.DataField != null)
      {
        if (coldef.DataField.Contains("+"))
          coldef.Expression = "+";
        if (coldef.DataField.Contains("-"))
          coldef.Expression = "-";
      }
      m_ColumnHeader.Add(coldef);
    }
    public void AddSortColumn(string h, string f)
    {
      ColumnDefine c = new ColumnDefine(h, f);
      // Count+1 is the 1-based code SetSortOrder(int, bool) expects, read before AddColumn
      // appends; with two existing columns the link is SortColumn('3') and the new column gets
      // m_ColumnNumber 2.
      c.m_HeaderLink = "javascript:SortColumn('" + (m_ColumnHeader.Count + 1) + "')";
      AddColumn(c);
    }
    /// <summary>
    /// Each overload only builds a ColumnDefine and routes it through AddColumn(ColumnDefine), so
    /// numbering, link and expression handling apply the same way to all of them.
    /// </summary>
    public void AddColumn(string h, string align)
    {
      ColumnDefine c = new ColumnDefine(h, align);
      AddColumn(c);
    }
    public void AddColumn(string h, string f, int i)
    {
      ColumnDefine c = new ColumnDefine(h, f, i);
      AddColumn(c);
    }
    public void AddColumn(FormDataType t, string h, string f, int i)
    {
      ColumnDefine c = new ColumnDefine(t, h, f, i);
      AddColumn(c);
    }
    public void AddColumn(FormDataType t, string h, string align, bool haslink)
    {
      ColumnDefine c = new ColumnDefine(t, h, align, haslink);
      AddColumn(c);
    }
    public void AddColumn(string h, string f, string link, int i)
    {
      ColumnDefine c = new ColumnDefine(h, f, link, i);
      AddColumn(c);
    }
    public void AddColumn(FormDataType t, string h, string f, string link, int i)
    {
      ColumnDefine c = new ColumnDefine(t, h, f, link, i);
      AddColumn(c);
    }
    public void AddColumn(string h, string f, string link, int i, string align)
    {
      ColumnDefine c = new ColumnDefine(h, f, link, i, align);
      AddColumn(c);
    }
    public void AddColumn(FormDataType t, string h, string f, string link, int i, string align)
    {
      ColumnDefine c = new ColumnDefine(t, h, f, link, i, align);
      AddColumn(c);
    }
    public void AddColumn(string h, int w, string f, string link, int i, string align)
    {
      ColumnDefine c = new ColumnDefine(h, w, f, link, i, align);
      AddColumn(c);
    }
    public void AddColumn(FormDataType t, string h, int w, string f, string link, int i, string align)
    {
      ColumnDefine c = new ColumnDefine(t, h, w, f, link, i, align);
      AddColumn(c);
    }
    public void AddColumn(FormDataType t, string h, string link, string align, bool haslink)
    {
      ColumnDefine c = new ColumnDefine(t, h, link, align, haslink);
      AddColumn(c);
    }
    public void AddColumn(FormDataType t, string h, int w, string f, string link, int i, string align, bool haslink)
    {
      ColumnDefine c = new ColumnDefine(t, h, w, f, link, i, align, haslink);
      AddColumn(c);
    }
    public void AddColumn(FormDataType t, string h, int w, string f, string link, int i, string align, bool haslink, bool nosummary)
    {
      ColumnDefine c = new ColumnDefine(t, h, w, 0, f, link, i, align, haslink, nosummary);
      AddColumn(c);
    }
    public void AddColumn(ColumnSetting s, string h, int w, string f, string link, int i, string align)
    {
      ColumnDefine c = new ColumnDefine(s, h, w, f, link, i, align);
      AddColumn(c);
    }
    /// <summary>
    /// A line with no ID takes its header as its ID. The index is updated only if it already
    /// exists; otherwise it is built later from m_BodyLine on the first lookup.
    /// </summary>
    public void Add(T line)
    {
      if (line.m_LineID == null)
        line.m_LineID = line.m_Header;
      if (m_LineIndex != null)
        m_LineIndex.Add(line);
      m_BodyLine.Add(line);
    }

    /// <summary>
    /// The first lookup by ID builds the index from every current line; what a missing ID returns
    /// is up to ObjectIndexContainer.
    /// </summary>
    public T this[string lineid]
    {
      get
      {
        if (m_LineIndex==null)
          CreateLineIndex();
        return m_LineIndex[lineid];
      }
    }
    /// <summary>
    /// An exception while indexing is caught, and the index keeps whatever lines were added before
    /// it.
    /// </summary>
    private void CreateLineIndex()
    {
      try
      {
        m_LineIndex = new ObjectIndexContainer<T>();
        foreach (T o in m_BodyLine)
          m_LineIndex.Add(o);
      }
      catch
      { }
    }

    /// <summary>
    /// The first pass lets each line compute its own summary and adds each line's m_Total to the
    /// grid total. The second pass sums each non-suppressed column across lines; for example, cells
    /// 5 and 7 in column 1 give m_ItemList[1] = 12. Suppressed columns keep whatever the new
    /// NumberReportLine holds.
    /// </summary>
    public void CalculateSummery()
    {
      m_Summery = new NumberReportLine(TotalColumns);
      m_Summery.m_Total = 0;
      T Line;
      for (int i = 0; i < Count; i++)
      {
        Line = this[i];
        Line.CalculateSummery();
        m_Summery.m_Total += Line.m_Total;
      }
      foreach (ColumnDefine c in m_ColumnHeader)
      {
        if (c.m_SuppressSummary == true)
          continue;
        m_Summery.m_ItemList[c.m_ColumnNumber] = 0;
        for (int i = 0; i < Count; i++)
        {
          Line = this[i];
          m_Summery.m_ItemList[c.m_ColumnNumber] += Line.GetColumnCalculateValue(c);
        }
      }
      m_Summery.CalculateSummery();
    }
    /// <summary>
    /// Requires m_Summery from CalculateSummery; each line gets column incol's grand total and
    /// writes its share into column outcol.
    /// </summary>
    public void CalculatePercentage(int incol, int outcol)
    {
      int i = 0;
      T Line;
      for (; i < Count; i++)
      {
        Line = this[i];
        Line.CalculatePercentage(m_Summery.m_ItemList[incol], incol, outcol);
      }
    }

    /// <summary>
    /// Reading out of range returns default(T) instead of throwing; the setter indexes the list
    /// directly.
    /// </summary>
    public T this[int idx]
    {
      get
      {
        if (idx < 0 || idx >= Count)
          return default(T);
        return m_BodyLine[idx];
      }
      set
      {
        m_BodyLine[idx] = value;
      }
    }
    public int TotalColumns
    {
      get
      {
        return m_ColumnHeader.Count;
      }
    }

    public int TotalRows
    {
      get
      {
        return m_BodyLine.Count;
      }
    }

    /// <summary>
    /// Same value as Count and TotalRows; GetNewLine and CreateNewLine use it as the next line ID,
    /// so the first line gets "0".
    /// </summary>
    public int LineNumber
    {
      get
      {
        return m_BodyLine.Count;
      }
    }

    public bool IsOptionOn(uint flage)
    {
      return m_OutputOption.IsOptionOn(flage);
    }

    /// <summary>
    /// 根据查询条件建立缓存数据的列过滤条件
    /// </summary>
    public CacheSearFilter GetCacheSearFilter(SQLQueryInfo query)
    {
      // Only enabled, non-empty terms become filters. m_ReportSetting must be set, since it maps
      // each term to a column index.
      CacheSearFilter SearFilter = new CacheSearFilter();
      foreach (SQLQueryTerm q in query)
      {
        if (q.m_Disable == false 
         && q.IsTermEmpty()==false)
        {
          ColumnFilter filter = q.GetSearchFilters();
          int idx = m_ReportSetting.GetItemIDColmunIndex(q.m_Index);
          // Only indexes above zero are kept, so a term that maps to column 0 never filters.
          if (idx > 0)
          {
            filter.m_ColumnDefine = m_ColumnHeader[idx];
            SearFilter.Add(filter);
          }
        }
      }
      return SearFilter;
    }

    /// <summary>
    /// Null lines sort after non-null ones, and comparing second against first reverses the order
    /// given by GetCompare.
    /// </summary>
    private class DescendingComparer : IComparer<T>
    {
      public ColumnDefine SortBy { get; set; }
      public DescendingComparer(ColumnDefine pSortBy)
      {
        SortBy = pSortBy;
      }
      public int Compare(T first, T second)
      {
        if (first == null && second == null)
          return 0;
        if (first == null)
          return 1;
        if (second == null)
          return -1;
        return second.GetCompare(SortBy, first);
      }
    }
    /// <summary>
    /// Null lines sort before non-null ones, which mirrors DescendingComparer.
    /// </summary>
    private class AscendingComparer : IComparer<T>
    {
      public ColumnDefine SortBy { get; set; }
      public AscendingComparer(ColumnDefine pSortBy)
      {
        SortBy = pSortBy;
      }
      public int Compare(T first, T second)
      {
        if (first == null && second == null)
          return 0;
        if (first == null)
          return -1;
        if (second == null)
          return 1;
        return first.GetCompare(SortBy, second);
      }
    }

    public delegate bool ReportRowInitDelegate(FormDataList ReportRS);
    public ReportRowInitDelegate ReportRowInit{ get; set; }

    public T CurrentLine;
    /// <summary>
    /// Builds a line sized to the current column count, with ID and header equal to the current
    /// line count, but does not add it; CreateNewLine adds its line. Both set CurrentLine, which
    /// BuildReportCell writes into.
    /// </summary>
    public T GetNewLine()
    {
      CurrentLine = new T();
      CurrentLine.SetMaxColumns(TotalColumns);
      CurrentLine.m_LineID = LineNumber.ToString();
      CurrentLine.m_Header = CurrentLine.m_LineID;
      return CurrentLine;
    }
    public T CreateNewLine()
    {
      return CreateNewLine(LineNumber.ToString());
    }
    public T CreateNewLine(int recid)
    {
      return CreateNewLine(recid.ToString());
    }
    public T CreateNewLine(string lineID)
    {
      CurrentLine = new T();
      CurrentLine.SetMaxColumns(TotalColumns);
      CurrentLine.m_LineID = lineID;
      CurrentLine.m_Header = CurrentLine.m_LineID;
      Add(CurrentLine);
      return CurrentLine;
    }

    /// <summary>
    /// The field name "@" yields the current line count as a row number. Money columns read a
    /// float, date and datetime columns a DateTime, int columns an int, and every other type a
    /// string. An exception is logged, and "" is returned.
    /// </summary>
    public object BuildColumnText(BzObject ReportRS, ColumnDefine objColumnDefine)
    {
      try
      {
        if (objColumnDefine.DataField == "@")
          return LineNumber.ToString();
        if (objColumnDefine.m_Type != FormDataType.__INT)
        {
          if (objColumnDefine.m_Type == FormDataType.__MONEY)
            return ReportRS.QueryFloatValue(objColumnDefine.DataField);
          if (objColumnDefine.m_Type == FormDataType.__DATE || objColumnDefine.m_Type == FormDataType.__DATETIME)
            return ReportRS.QueryDateTimeValue(objColumnDefine.DataField);
          return ReportRS.QueryStringValue(objColumnDefine.DataField);
        }
        return ReportRS.QueryIntValue(objColumnDefine.DataField);
      }
      catch (Exception ex)
      {
        DataProcessorsBase.DumpError(ex);
      }
      return "";
    }

    public string m_UploadIPAddress;
    public DateTime m_UploadTime;
    /// <summary>
    /// Refreshed when SetResultsData completes its normal path.
    /// </summary>
    public CacheAging m_BuiltTime;

    ObjectIndexContainer<T> m_LineIndex;
    string _objectkey;
    /// <summary>
    /// For cache and other usage.
    /// </summary>
    public string ObjectKey
    {
      get
      {
        // With no explicit key, the key is CacheSignature, which BuildReportByFilter sets from the
        // query.
        if (String.IsNullOrEmpty(_objectkey))
          return CacheSignature;
        return _objectkey;
      }
      set
      {
        _objectkey = value;
      }
    }
    public void CacheInit(string Key)
    {
      ObjectKey = Key;
    }

    /// <summary>
    /// Decides IsExpired; SetCacheValidity replaces it.
    /// </summary>
    IExpirableProperty 有效期;
    public void SetCacheValidity(IExpirableProperty m)
    {
      有效期 = m;
    }

    #region IEnumerable<T> Members

    /// <summary>
    /// Both enumerators walk m_BodyLine live, so adding or removing lines during a foreach makes
    /// the List enumerator throw.
    /// </summary>
    IEnumerator<T> IEnumerable<T>.GetEnumerator()
    {
      foreach (T line in m_BodyLine)
      {
        yield return line;
      }
    }

    #endregion

    #region IEnumerable Members

    IEnumerator IEnumerable.GetEnumerator()
    {
      foreach (T line in m_BodyLine)
      {
        yield return line;
      }
    }

    #endregion
  }

  /// <summary>
  /// 统计表具体数据缓存对象，每个缓存对应于特定的统计表和查询条件
  /// 严禁直接读取Cache[..]对象中的数据，只能通过Cache[..].GetDataCacheCopy检索数据
  /// 根据查询条件中的sql signature查找相应的数据集
  /// 需要建立缓存key与SQL code的映射表
  /// </summary>
  [DebuggerDisplay("Key={ObjectKey}, Name={Name}, Count={Count}")]
  public class ReportDataGridCache : ReportDataGrid<ReportLine>, IExpirableCache<string, ReportDataGridCache>
  {
    public bool LongCache { get; set; }
    /// <summary>
    /// for Linked report use
    /// </summary>
    public ReportDataGridCache() : base(0) { }
    /// <summary>
    /// Calls the virtual SetReportID after the base constructor has already stored the ID, so an
    /// override runs with m_ReportID set.
    /// </summary>
    public ReportDataGridCache(int ID) : base(ID) { SetReportID(ID); }
    public void UpdateCacheData(ReportDataGridCache rhs) { }

    public virtual void SetReportID(int ID) { m_ReportID = ID; }
    public string GetCacheChangeLog(ReportDataGridCache olditem)
    {
      return "";
    }
    /// <summary>
    /// 记录结果行数,并在需要时计算汇总行.
    /// 没有m_ReportSetting时按输出选项汇总全部列,
    /// 否则仅在报表设置了自动汇总时按列设置计算.
    /// </summary>
    /// <param name="query"></param>
    public virtual void SetResultsData(SQLQueryInfo query)
    {
      try
      {
        if (query != null) // null for empty downloaded data
          query.m_ResultCount = this.Count;
        // Runs before any summary work, so the count is recorded even if the summary step throws.
        m_TotalReults = this.Count;
        if (m_ReportSetting == null) // may used for outline data page
        {
          //在没有报表设置的情况下计算总计行.
          //主要是下载数据页面使用.
          if (IsOptionOn(2u))
          {
            // Without a report setting, output option bit 2 sums every column over all lines, and
            // m_SuppressSummary is not consulted.
            m_Summery = new NumberReportLine(TotalColumns);
            foreach (ColumnDefine c in m_ColumnHeader)
            {
              {
                double v = 0;
                foreach (ReportLine Line in m_BodyLine)
                {
                  v += Line.GetColumnCalculateValue(c);
                }
                m_Summery.m_ItemList[c.m_ColumnNumber] = v;
              }
            }
          }
          // This return skips the m_BuiltTime refresh at the end, because that assignment comes
          // after the try block.
          return;
        }

        //补充计算统计表没有总计行数据从明细表计算的情况。
        if (m_ReportSetting.IsOptionOn(4ul))
        {
          //修改标志以避免再次累积
          this.m_OutputOption |= 2u;
          //重新计算汇总行，仅在SummaryAutoCalc在设置的情况下
          m_Summery = new NumberReportLine(TotalColumns);
          // Only columns whose own setting has option 4 are summed, and the others are set to 0.
          // Every column must have m_ColSetting, or the exception is caught and logged below.
          foreach (ColumnDefine c in m_ColumnHeader)
          {
            if (!c.m_ColSetting.IsOptionOn(4ul))
              m_Summery.m_ItemList[c.m_ColumnNumber] = 0;
            else
            {
              double v = 0;
              foreach (ReportLine Line in m_BodyLine)
              {
                v += Line.GetColumnCalculateValue(c);
              }
              m_Summery.m_ItemList[c.m_ColumnNumber] = v;
            }
          }
        }
      }
      catch (Exception ex)
      {
        // After the logged error, execution continues to the m_BuiltTime refresh.
        DataProcessorsBase.DumpError(ex, "--?? GroupID: {0}, ObjectKey: {1}", GroupID, this.ObjectKey);
      }
      this.m_BuiltTime = DateTime.Now;
    }
    /// <summary>
    /// 建立属于过滤条件的数据区域,不同过滤条件下, 
    /// 定义和汇总数据集相同,但具体报表行数据集不同.
    /// 这个数据集包含的行数据会被用户查询得到.
    /// 如果用户查询的结果与指定查询条件(SQL signature)相同,则重复利用
    ///
    /// BuildReportByFilter
    /// 在LinkedReport.GetDataCache中, 把cache中的定义和数据按照当前查询重建
    /// 返回据集.
    /// 当前查询条件是通过query.GetQuerySignature求得的,如果与现有缓存数据
    /// ifdata.CacheSignature不同,则重建数据.
    /// </summary>
    /// <param name="query"></param>
    /// <param name="FullReportData"></param>
    public bool BuildReportByFilter(SQLQueryInfo query, ReportDataGridCache FullReportData)
    {
      try
      {
        // These are reference copies, so the column list, name index, data lists and parameters
        // are shared with the full grid. The lines added below are the same objects as well, so a
        // change to either grid shows in the other.
        m_ReportID = FullReportData.m_ReportID;
        GroupID = FullReportData.GroupID;

        m_ReportSetting = FullReportData.m_ReportSetting;
        m_OutputOption = FullReportData.m_OutputOption;
        m_SummaryFormat = FullReportData.m_SummaryFormat;
        m_ShowLineHeader = FullReportData.m_ShowLineHeader;
        m_ColumnHeader = FullReportData.m_ColumnHeader;
        m_ColumnNameIndex = FullReportData.m_ColumnNameIndex;
        m_ColumnDataList = FullReportData.m_ColumnDataList;
        m_NoteDataList = FullReportData.m_NoteDataList;
        m_Properties = FullReportData.m_Properties;
        m_TotalReults = FullReportData.m_TotalReults;
        m_CellAlign = FullReportData.m_CellAlign;
        m_CellFormat = FullReportData.m_CellFormat;
        m_Title = FullReportData.m_Title;
        m_Parameter = FullReportData.m_Parameter;
        m_SortOrder = FullReportData.m_SortOrder;

        m_IsUnionManager = FullReportData.m_IsUnionManager;

        //这个函数重建报表的数据区
        m_Summery = new NumberReportLine();
        // The fresh list means lines from an earlier filter do not carry over.
        m_BodyLine = new List<ReportLine>();
        // The signature is set before filtering, and ObjectKey falls back to it.
        CacheSignature = query.GetQuerySignature();
        CacheSearFilter Filter = GetCacheSearFilter(query);
        foreach (ReportLine L in FullReportData.m_BodyLine)
        {
          if (IsLineMatched(Filter, L))
          {
            this.Add(L);
          }
        }
        // Replaces the copied m_TotalReults with the filtered count and may rebuild the summary
        // from the kept lines only.
        SetResultsData(query);
      }
      catch (Exception ex)
      {
        DataProcessorsBase.DumpError(ex);
        // On failure the grid may be left partly rebuilt, and the caller only gets false.
        return false;
      }
      return true;
    }

    /// <summary>
    /// Every filter must match, so the test is an AND; an empty filter set keeps every line.
    /// </summary>
    private bool IsLineMatched(CacheSearFilter SearFilter, ReportLine objLine)
    {
      foreach (ColumnFilter f in SearFilter)
      {
        if (!f.IsMathed(objLine.m_ItemList))
          return false;
      }
      return true;
    }

    /// <summary>
    /// Writes into CurrentLine, so GetNewLine or CreateNewLine must run first. Column types other
    /// than the four handled leave the cell unchanged.
    /// </summary>
    public void BuildReportCell(int col, FormDataList ReportRS, string ColName, string strLink)
    {
      ColumnDefine objDef = m_ColumnHeader[col];
      if (objDef.m_Type == FormDataType.__DATETIME || objDef.m_Type == FormDataType.__DATE)
        CurrentLine.m_ItemList[col] = ReportRS.ValueDateTime(ColName);
      else if (objDef.m_Type == FormDataType.__INT)
        CurrentLine.m_ItemList[col] = ReportRS.ValueInt(ColName);
      else if (objDef.m_Type == FormDataType.__MONEY)
        CurrentLine.m_ItemList[col] = ReportRS.ValueFloat(ColName);
      else if (objDef.m_Type == FormDataType.__STRING)
        CurrentLine.m_ItemList[col] = ReportRS.ValueString(ColName);
    }
  }///ReportDataGridCache

}
