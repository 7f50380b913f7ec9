/*
 * Builds and runs paged SQL searches, and keeps their results in memory so they can be read again
 * and re-sorted. SQLQueryBase assembles a SELECT from overridable pieces (select list, table,
 * joins, condition and sort) and passes it to OpenQuery. BzObjectCache instead serves rows from a
 * DataObjectContainer that FillCacheList loads once, mapping an absolute line index onto the
 * cached rows through Offset. DataObjectContainer stores each row as a DataObjectList whose values
 * pair with a FormData template by column position, and it sorts rows by the column's type.
 * IndexName and IndexNameList read searchable-index definitions, with option and match bit flags,
 * from XML, while DataAccess, DBParameter and DataObject supply a no-op data-access base,
 * stored-procedure parameters and null-tolerant value conversion.
 */
using System;
using System.Web;
using System.Web.SessionState;
using System.Web.UI.HtmlControls;
using System.Web.Security;
using System.Web.UI.WebControls;
using System.Web.UI;
using System.Collections;
using System.Data;
using System.Collections.Generic;
using System.Data.SqlClient ;
using System.Text;

namespace MelraBex
{
    /// <summary>
    /// Search query base: subclasses override GetSelectList, AppendJoinTable, GetConditionString,
    /// SearchInitialize and the other virtuals, and Search combines them into one SQL statement
    /// that OpenQuery runs from the given offset.
    /// </summary>
    public class SQLQueryBase : BzObject
    {
        /// <summary>
        /// GetBaseResultCount sets this to 0 while it calls GetConditionString and restores the old
        /// value afterwards, so an override that reads it builds the count condition as if no
        /// scroll were in effect.
        /// </summary>
        public int m_Scroll;

        public int m_NextRecordID;
        public int m_PreviousRecordID;

        /// <summary>
        /// The base GetConditionString resets this to 0 each time it runs.
        /// </summary>
        public int m_ConditionCount;        

        /// <summary>
        /// Table or view name written verbatim after FROM, in both the search query and the count
        /// query.
        /// </summary>
        public  string m_DBName;

        public string m_ErrorMsg;
        public int m_ErrorCode;        

        /// <summary>
        /// Reads and writes go through m_BaseQueryInfo, so using this property while that field is
        /// null raises a NullReferenceException; Dispose checks the field first for this reason.
        /// </summary>
        public List<string> m_RowList
        {
            get { return m_BaseQueryInfo.m_RowList; }
            set { m_BaseQueryInfo.m_RowList = value; }
        }
        
        public SQLQueryInfo m_BaseQueryInfo;
        public const int m_PoolSize = 20;
        /// <summary>
        /// Starts at 20, and Search replaces it with max when it builds its own SQL; a value of 0
        /// or less leaves TOP out of the statement.
        /// </summary>
        public int m_PageLength = 20;

        public string m_ScrollTerm = "";

        public SQLQueryBase(SQLQueryInfo info, ProcessHandle ph)
            : base(ph)
        {
            m_BaseQueryInfo = info;
        }

        /// <summary>
        /// Calls the base MoveNext repeatedly; the loop ends as soon as the base returns true or
        /// IsCurrentRecordMatch returns true for the record now current, and the last base result
        /// is returned. With the base IsCurrentRecordMatch, which always returns true, this is a
        /// single base call.
        /// </summary>
        public override bool MoveNext()
        {
            bool result;
            do
            {
                result = base.MoveNext();
            } while (!result && !IsCurrentRecordMatch());
            return result;
        }

        /// <summary>
        /// to be override
        /// </summary>
        /// <returns></returns>
        public virtual bool IsCurrentRecordMatch()
        {
            return true;
        }
        #region "Close Query Free Result"
        /// <summary>
        /// The row list is cleared before m_BaseQueryInfo is set to null, because m_RowList reaches
        /// the list through that field. Any exception, including one from base.Dispose, is
        /// swallowed.
        /// </summary>
        public override void Dispose()
        {
            try
            {
                m_ScrollTerm = null;
                m_DBName = null;
                m_ErrorMsg = null;
                if (m_BaseQueryInfo != null && m_RowList != null)
                {
                    m_RowList.Clear();
                    m_RowList = null;
                }
                m_BaseQueryInfo = null;
                base.Dispose();
            }
            catch { }
        }
        #endregion

        /// <summary>
        /// Forwards to SeekTo; with the base SeekTo the result is always 0.
        /// </summary>
        public int GetRecordID(int count)
        {
            return SeekTo(count);
        }
        #region "Virtual Function"
        public virtual void AppendJoinTable(StringBuilder SQLStringBuilder) { }

        /// <summary>
        /// SearchInitialize runs first, even when m_BaseQueryInfo is null and the method then
        /// returns false. A preset m_SearchQuery is opened as is and max is ignored. Otherwise the
        /// statement is assembled as SELECT [TOP n] list FROM table WITH(NOLOCK) joins [WHERE
        /// condition] [ORDER BY sort [DESC]] and opened at offset. Both paths return true whatever
        /// OpenQuery returns.
        /// </summary>
        public virtual bool Search(int offset, int max)
        {
            SearchInitialize();
            if (m_BaseQueryInfo == null)
                return false;
            if (m_BaseQueryInfo.m_SearchQuery != null)
            {
                OpenQuery(m_BaseQueryInfo.m_SearchQuery, offset);
            }
            else
            {
                m_PageLength = max;
                StringBuilder pStrBuilder = new StringBuilder("SELECT ");
                #region "TOP"
                // TOP asks for offset + max + 1 rows, so the result reaches one row past the
                // requested page: offset 40 and max 20 give TOP 61.
                if (m_PageLength > 0)
                    pStrBuilder.AppendFormat("TOP {0} ",(offset + max + 1).ToString());
                #endregion
                pStrBuilder.Append(GetSelectList());
                pStrBuilder.Append(" FROM ");
                pStrBuilder.Append(m_DBName);
                pStrBuilder.Append(" WITH(NOLOCK) ");

                #region "join"
                // The count query calls this hook directly after m_DBName with no separating
                // space, so an override must begin its text with whitespace for that query to stay
                // valid.
                AppendJoinTable(pStrBuilder);
                #endregion

                #region "Condition"
                // An empty string from GetConditionString means no WHERE clause is written.
                string strCondition = GetConditionString();
                if (strCondition.Length > 0)
                {
                    pStrBuilder.Append(" WHERE ");
                    pStrBuilder.Append(strCondition);
                }
                #endregion

                #region "ordered"
                // The sort text is appended verbatim; m_Desc has an effect only when a sort order
                // is present.
                if (!string.IsNullOrEmpty(m_BaseQueryInfo.m_SortOrder))
                {
                    pStrBuilder.Append(" ORDER BY ");
                    pStrBuilder.Append(m_BaseQueryInfo.m_SortOrder);
                    if (m_BaseQueryInfo.m_Desc)
                        pStrBuilder.Append(" DESC");
                }
                #endregion

                OpenQuery(pStrBuilder.ToString(), offset);
            }
            return true;
        }
        /// <summary>
        /// Counts matching rows. A preset m_CountingQuery is run as is; otherwise SELECT COUNT(*)
        /// is built over the same table, joins and condition as Search, without the NOLOCK hint,
        /// TOP or ORDER BY. Returns 0 when m_BaseQueryInfo is null.
        /// </summary>
        public int GetBaseResultCount()
        {
            if (m_BaseQueryInfo == null)
                return 0;
            if (m_BaseQueryInfo.m_CountingQuery != null)
                return SingleIntValue(m_BaseQueryInfo.m_CountingQuery);
            StringBuilder pStrBuilder = new StringBuilder();
            pStrBuilder.Append("SELECT COUNT(*) FROM ");
            pStrBuilder.Append(m_DBName);
            AppendJoinTable(pStrBuilder);
            // m_Scroll is forced to 0 only around GetConditionString, then the caller's value is
            // put back before the count query runs.
            int old = m_Scroll;
            m_Scroll = 0;
            string strCondition = GetConditionString();
            if (strCondition.Length > 0)
            {
                pStrBuilder.Append(" WHERE ");
                pStrBuilder.Append(strCondition);
            }
            m_Scroll = old;
            return SingleIntValue(pStrBuilder.ToString());
        }
        /// <summary>
        /// Overridable count; the base version delegates to GetBaseResultCount.
        /// </summary>
        public virtual int GetResultCount()
        {
            return GetBaseResultCount();
        }
        public virtual void SearchInitialize() { }
        public virtual int GetSearchResultCount()
        {
            return 0;
        }

        /// <summary>
        /// The base version resets m_ConditionCount and returns an empty condition, which makes
        /// Search and GetBaseResultCount omit WHERE.
        /// </summary>
        public virtual string GetConditionString()
        {
            m_ConditionCount = 0;
            return "";
        }

        public virtual int SeekTo(int count) { return 0; }

        public virtual string GetSelectList()
        {
            return "*";
        }
        public virtual bool IsCacheSearcheResult()
        {
            return false;
        }
        #endregion
    }


    /// <summary>
    /// One searchable index definition parsed from XML: a code (also its Key), a display name, a
    /// data-type code and two bit sets. m_Options is built from the first group of constants and
    /// m_Match from the MATCH group. The two groups reuse the same bit values (SAMPLE and MATCH0
    /// are both 0x0001), so a constant must be tested against its own field.
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("Name={m_Name}, Code={m_Code}")]
    public class IndexName : IKeyObject
    {
        public const UInt16 SAMPLE = 0x0001;
        public const UInt16 ADVANCE = 0x0002;
        public const UInt16 QUICK = 0x0004;
        public const UInt16 RAWSEARCH = 0x0008;
        public const UInt16 URLSEARCH = 0x0010;
        /// <summary>
        /// GetOptionBit never returns DEFAULT, so parsing the options attribute cannot set this
        /// bit.
        /// </summary>
        public const UInt16 DEFAULT = 0x0080;

        public const UInt16 MATCH0 = 0x0001; // prefix match
        public const UInt16 MATCH1 = 0x0002; // suffix match
        public const UInt16 MATCH2 = 0x0004; // middle match
        public const UInt16 MATCH3 = 0x0008; // exact match
        public const UInt16 MATCH4 = 0x0010; // range
        public const UInt16 MATCH5 = 0x0020; // contains
        public const UInt16 MATCH6 = 0x0040; // does not contain

        public string m_Code;
        public string m_Name;
        public UInt16 m_Match;
        public UInt16 m_Options;
        public Int16 m_DataType;
        public string Key { get { return m_Code; } }

        public IndexName()
        {
            // 31 is the code GetDataTypeValue gives for NVARCHAR, so an index without a datatype
            // attribute carries that type.
            m_DataType = 31;
        }
        /// <summary>
        /// True when any bit of flage is set in m_Options. With m_Options 0x0005 (SAMPLE|QUICK),
        /// IsOptionOn(QUICK) masks to 0x0004 and returns true, while IsOptionOn(ADVANCE) masks to 0
        /// and returns false. A combined flag passes if any one of its bits is set.
        /// </summary>
        public bool IsOptionOn(UInt16 flage)
        {
            if ((m_Options & flage) == 0)
                return false;
            return true;
        }
        /// <summary>
        /// Same any-bit test, made against m_Match.
        /// </summary>
        public bool IsMathOn(UInt16 flage)
        {
            if ((m_Match & flage) == 0)
                return false;
            return true;
        }

    }


    /// <summary>
    /// Container of IndexName entries filled from an XML settings node; the data-type name table is
    /// static and shared by all instances.
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("Count={Count}")]
    public class IndexNameList : ObjectIndexContainer<IndexName>
    {
        /// <summary>
        /// Built on first use inside GetDataTypeValue and never rebuilt; m_TokenListLock guards
        /// both the build and every lookup.
        /// </summary>
        public static NameValueDictionary<Int16> m_ReportOptionTokenList;
        private static readonly object m_TokenListLock = new object();
        public string GetIndexName(string type)
        {
            IndexName inx = this[type];
            if (inx != null)
                return inx.m_Name;
            return "";
        }
        /// <summary>
        /// Maps a data-type name from XML to its numeric code without regard to case: "nvarchar"
        /// becomes the token DATATYPE_NVARCHAR, which yields 31. For a name not in the table, the
        /// result is whatever NameValueDictionary.GetValue returns. The lock keeps two threads from
        /// building the table at once.
        /// </summary>
        public Int16 GetDataTypeValue(string opname)
        {
            lock (m_TokenListLock)
            {
            if (m_ReportOptionTokenList == null)
            {
                m_ReportOptionTokenList = new NameValueDictionary<Int16>();
                m_ReportOptionTokenList.Add("DATATYPE_INT", 1);
                m_ReportOptionTokenList.Add("DATATYPE_CHAR", 23);
                m_ReportOptionTokenList.Add("DATATYPE_SMALLINT", 2);
                m_ReportOptionTokenList.Add("DATATYPE_SMALLMONEY", 4);
                m_ReportOptionTokenList.Add("DATATYPE_DATETIME", 21);
                m_ReportOptionTokenList.Add("DATATYPE_DATE", 20);
                m_ReportOptionTokenList.Add("DATATYPE_NVARCHAR", 31);
                m_ReportOptionTokenList.Add("DATATYPE_VARCHAR", 24);
                m_ReportOptionTokenList.Add("DATATYPE_TINYINT", 3);
                m_ReportOptionTokenList.Add("DATATYPE_NCHAR", 32);
                m_ReportOptionTokenList.Add("DATATYPE_FLOAT", 5);
                m_ReportOptionTokenList.Add("DATATYPE_MONEY", 6);
                m_ReportOptionTokenList.Add("DATATYPE_SMALLDATETIME", 22);
                m_ReportOptionTokenList.Add("DATATYPE_NUMBER", 7);
            }
            string  token = "DATATYPE_" + opname.ToUpper();
            return m_ReportOptionTokenList.GetValue(token);
            }
        }
        /// <summary>
        /// Builds one IndexName from the node's attributes, matching attribute names without regard
        /// to case and ignoring any others. If an attribute appears twice, the later value wins,
        /// because options and match are reset to 0 before each parse. The entry is added only
        /// after every attribute is read, so an exception leaves the list unchanged and is logged
        /// through DumpError.
        /// </summary>
        public void ParsingXMLNode(System.Xml.XmlNode node)
        {
            if (node == null) return;
            try
            {
                IndexName inx = new IndexName();
                foreach (System.Xml.XmlNode sub in node.Attributes)
                {
                    string key = sub.Name.ToLower();
                    if (key == "name")
                        inx.m_Name = sub.Value;
                    else if (key == "code")
                        inx.m_Code = sub.Value;
                    else if (key == "datatype")
                        inx.m_DataType = GetDataTypeValue(sub.Value);
                    else if (key == "options")
                    {
                        inx.m_Options = 0;
                        // Pieces split on '|' are OR'ed together: "sample|quick" gives 0x0001 |
                        // 0x0004 = 0x0005. Empty pieces, as in "SAMPLE||QUICK", are skipped, and
                        // unknown names add 0.
                        string[] ops = sub.Value.Split('|');
                        foreach (string op in ops)
                        {
                            string upper = op.ToUpper();
                            if (upper.Length > 0)
                                inx.m_Options |= GetOptionBit(upper);
                        }
                    }
                    else if (key == "match")
                    {
                        inx.m_Match = 0;
                        // Combined the same way through GetMatchBit, except that an unknown name
                        // adds MATCH3 rather than nothing.
                        string[] ops = sub.Value.Split('|');
                        foreach (string op in ops)
                        {
                            string upper = op.ToUpper();
                            if (upper.Length > 0)
                                inx.m_Match |= GetMatchBit(upper);
                        }
                    }
                }
                Add(inx);
            }
            catch (Exception exp)
            {
                DataProcessorsBase.DumpError(exp);
            }
        }
        /// <summary>
        /// Expects an upper-case name and returns its option bit, or 0 for any other text,
        /// including DEFAULT.
        /// </summary>
        public UInt16 GetOptionBit(string opname)
        {
            if (opname == "SAMPLE")
                return IndexName.SAMPLE;
            else if (opname == "ADVANCE")
                return IndexName.ADVANCE;
            else if (opname == "QUICK")
                return IndexName.QUICK;
            else if (opname == "URLSEARCH")
                return IndexName.URLSEARCH;
            else if (opname == "RAWSEARCH")
                return IndexName.RAWSEARCH;
            return 0;
        }
        /// <summary>
        /// Maps each of the seven literal match names, in order, to MATCH0 through MATCH6 by exact
        /// comparison; any other text falls back to MATCH3.
        /// </summary>
        public UInt16 GetMatchBit(string opname)
        {
            if (opname == "前方一致")
                return IndexName.MATCH0;
            else if (opname == "后方一致")
                return IndexName.MATCH1;
            else if (opname == "中间一致")
                return IndexName.MATCH2;
            else if (opname == "绝对一致")
                return IndexName.MATCH3;
            else if (opname == "范围")
                return IndexName.MATCH4;
            if (opname == "包含")
                return IndexName.MATCH5;
            else if (opname == "不包含")
                return IndexName.MATCH6;
            return IndexName.MATCH3;
        }
        /// <summary>
        /// Replaces the whole list: clears it, then parses each direct child whose name is INDEX in
        /// any case. Other children and deeper descendants are skipped.
        /// </summary>
        public void ParsingXMLSetting(System.Xml.XmlNode node)
        {
            Clear();
            node = node.FirstChild;
            while (node != null)
            {
                if (node.Name.ToUpper() == "INDEX")
                    ParsingXMLNode(node);
                node = node.NextSibling;
            }
        }
    }

    /// <summary>
    /// Cursor over cached query rows. OpenQuery loads or reuses the DataObjectContainer held in
    /// m_QueryInfo, and each move rebuilds CurrentRow from the cached row at m_LineIndex - Offset.
    /// Because the cache lives in the shared query info, another cursor built on the same info
    /// reads the same rows without running the query again.
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("SQLConnection={GetCurentSQLConnection()}")]
    public class BzObjectCache : BzObject
    {
        public SQLQueryInfo m_QueryInfo;
        /// <summary>
        /// Absolute row position across pages; the cached row in use is m_LineIndex -
        /// SearchResultCache.Offset.
        /// </summary>
        public int m_LineIndex;
        public DataObjectContainer SearchResultCache
        { get { return m_QueryInfo.m_DataObjectContainer; } set { m_QueryInfo.m_DataObjectContainer = value; } }

        /// <summary>
        /// Typed copy of the current cached row, rebuilt by UpdateFormDataList on every move.
        /// </summary>
        private FormData.List CurrentRow;

        public BzObjectCache(SQLQueryInfo info, ProcessHandle ph)
            : base(ph)
        {
            m_QueryInfo = info;
        }

        public override object DBObject(int index) { return CurrentRow[index].Val; }
        /// <summary>
        /// Looks the name up in the template; any failure, such as an unknown name or no current
        /// row, returns null instead of throwing.
        /// </summary>
        public override object DBObject(string name)
        {
            try
            {
                int idx = SearchResultCache.GetItemIndex(name);
                return CurrentRow[idx].Val;
            }
            catch (Exception) { }
            return null;
        }
        public FormData this[int index]
        {
            get
            {
                return CurrentRow[index];
            }
        }
        /// <summary>
        /// Unlike DBObject, this indexer lets lookup failures propagate, and its setter ignores
        /// assignments.
        /// </summary>
        public FormData this[string name]
        {
            get
            {
                int idx = SearchResultCache.GetItemIndex(name);
                return CurrentRow[idx];
            }
            set { }
        }
        /// <summary>
        /// Returns the column's display text trimmed at both ends, or "" for a null or empty name
        /// or when the lookup or display fails.
        /// </summary>
        public override string ItemString(string name)
        {
            if (name == null || name.Length == 0)
                return "";
            string strTemp = null;
            try
            {
                int idx = SearchResultCache.GetItemIndex(name);
                strTemp = CurrentRow[idx].Display();
            }
            catch (Exception) { }
            if (strTemp == null) strTemp = "";
            return strTemp.Trim();
        }
        /// <summary>
        /// The query runs only when no cache exists yet; with an existing cache SQLQuery is ignored
        /// and rows come from memory. An empty cache sets EOF and returns false. Otherwise the row
        /// at offset - Offset becomes current: with Offset 0 and offset 40, cached row 40 is
        /// loaded. The List indexer throws if offset falls outside the cached rows.
        /// </summary>
        public override bool OpenQuery(string SQLQuery, int offset)
        {
            m_LineIndex = offset;
            if (SearchResultCache == null)
            {
                SearchResultCache = new DataObjectContainer();
                SearchResultCache.FillCacheList(SQLQuery);
            }
            if (SearchResultCache.Count == 0)
            {
                m_EOF = true;
                return false;
            }

            // TotalMatched is never less than the cached row count, so m_ResultCount is at least
            // the number of rows held.
            m_QueryInfo.m_ResultCount = SearchResultCache.TotalMatched;
            UpdateFormDataList(SearchResultCache[m_LineIndex - SearchResultCache.Offset]);
            return true;
        }
        /// <summary>
        /// Closes any open query, clears EOF, then pairs template column i with cached value i,
        /// stopping at the shorter of the two, so extra values or extra template columns are
        /// dropped.
        /// </summary>
        public override void UpdateFormDataList(DataObjectList objCache)
        {
            CloseQuery();
            m_EOF = false;
            FormData.List template = SearchResultCache.Template;
            CurrentRow = new FormData.List();
            for (int i = 0; i < template.Count && i < objCache.Count; i++)
            {
                FormData obj = template[i];
                FormData odata = new FormData(obj.Name, obj.Type, objCache[i].Value);
                CurrentRow.Add(odata);
            }
            return;
        }
        public override bool MoveNext()
        {
            m_ReadCount++;
            m_SeekCount++;
            RecordID = -1;
            ++m_LineIndex;
            m_EOF = true;
            if (SearchResultCache != null && m_LineIndex < SearchResultCache.EndingIndex)
            {
                m_EOF = false;
                UpdateFormDataList(SearchResultCache[m_LineIndex - SearchResultCache.Offset]);
            }
            return m_EOF;
        }

        /// <summary>
        /// Re-sorts the cached rows in place, and does nothing when there is no cache or it has no
        /// rows. CurrentRow is a separate copy and is not reloaded.
        /// </summary>
        public void SetSortOrder(string strQuery, bool desc)
        {
            if (SearchResultCache == null || SearchResultCache.Count == 0)
                return;
            SearchResultCache.SetSortOrder(strQuery, desc);
        }
    }

    /// <summary>
    /// Base for data-access backends: each query and execute method here does nothing and returns
    /// null, false, 0 or an empty value, and a subclass supplies the real work. State is limited to
    /// the query log, the connection string and the command timeout.
    /// </summary>
    public class DataAccess
    {
        private string m_ConnectionString;
        private string m_LastQueryString = "";
        /// <summary>
        /// Defaults to 90, but the only constructor always overwrites it with its argument.
        /// </summary>
        public int m_CommandTimeout = 90;

        public DataAccess(int timeout)
        {
            m_CommandTimeout = timeout;
        }
        /// <summary>
        /// The setter appends rather than replaces, joining values with commas, and once the log
        /// reaches 2000 characters further values are dropped. The length check comes before the
        /// append, so a 1990-character log still accepts a 50-character value and ends at 2041.
        /// ClearLogs empties it.
        /// </summary>
        public string LastQueryString
        {
            get { return m_LastQueryString; }
            set
            {
                if (m_LastQueryString.Length < 2000)
                {
                    if (m_LastQueryString.Length > 0)
                        m_LastQueryString += ",";
                    m_LastQueryString += value;
                }
            }
        }
        public string ConnectionString
        {
            get { return m_ConnectionString; }
            set { m_ConnectionString = value; }
        }
        
        public virtual void OpenConnection(string txt)
        {
        }
        public virtual void CloseQuery()
        {
        }

        public virtual bool HasData()
        {
            return false;
        }
        public virtual int FieldCount()
        {
            return 0;
        }
        public virtual int GetOrdinal(string name)
        {
            return 0;
        }
        public virtual TypeCode GetTypeCode(int idx)
        {
            return TypeCode.String;
        }
        public virtual string GetName(int idx)
        {
            return "";
        }
        public virtual object DBObject(string name)
        {
            return null;
        }

        public virtual object DBObject(int idx)
        {
            return null;
        }

        public virtual object ExecuteScalar(string quertstr)
        {
            return null;
        }

        public virtual bool Execute(string text)
        {
            return false;
        }
        public virtual bool IsConnectionOpen()
        { return false; }
        public virtual void SimpleInsert(string sqlstring) { }
        public virtual int ExecuteInsert(string sqlstring) { return 0; }
        public virtual int ExecuteInsertWithTrigger(string sqlstring) { return 0; }
        public virtual FileCacheItem GetFileCacheItem(string querystring) { return null; }
        public virtual byte[] ReadImage(string querystring) { return null; }
        public virtual byte[] ReadBinaryData(string tablename, string columnname, int recordid) { return null; }
        public virtual bool WriteBinaryData(string tablename, string columnname, int recordid, byte[] binarydata) { return false; } 
        public virtual bool ReadQuery() { return false; }
        public virtual bool ReadQuery(string quertstr) { return false; }
        public virtual ConnectionObj GetNewConnection()
        {
            return null;
        }
        public virtual DataTable GetSQLDataSetTable(string query)
        {
            return null;
        }
        public virtual DataSet GetSQLDataSet(string query)
        {
            return null;
        }
        public virtual bool ExecuteQueryByStoreProcedure(string procedure, SPParameterList parameter)
        {
            return false;
        }
        public virtual object ExecuteStoreProcedure(string procedure, SPParameterList parameter)
        {
            return null;
        }
        public virtual DataSet StoreProcedureGetDataSet(string procedure, SPParameterList parameter)
        {
            return null;
        }
        /// <summary>
        /// Calls CloseQuery, so a subclass's CloseQuery override also runs on dispose.
        /// </summary>
        public virtual void Dispose()
        {
            CloseQuery();
        }
        public virtual void ClearLogs()
        {
            m_LastQueryString = "";
        }
        public virtual void BuildDataDefine(FormDataSets results)
        {
        }

        public virtual FormDataSets GetResultsFormDataSets()
        {
            return new FormDataSets();
        }
        public virtual FormDataRow GetResultsFormDataRow(FormDataSets results)
        {
            return null;
        }
    }

    /// <summary>
    /// A named stored-procedure parameter, passed in an SPParameterList; m_Type holds one of the
    /// DB_ codes. m_Direction defaults to 0, which equals InputParameter.
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("Name={m_Name}, Value={m_Value}")]
    [Serializable]
    public class DBParameter
    {
        public const int InputParameter = 0;
        // m_Type codes are the DATATYPE codes, as DataType/MSSQLDataTypes/XDbType write them; money goes as float.
        public const int DB_Number = (int)DataType.Int;
        public const int DB_Float = (int)DataType.Money;
        public const int DB_id = ReportColumn.DATATYPE_BIGINT;
        public const int DB_DateOnly = ReportColumn.DATATYPE_DATE;
        public const int DB_Date = (int)DataType.DateTime;
        public const int DB_Char = (int)DataType.Char;
        public const int DB_NVarChar = XDbType.NVARCHAR;
        public const int DB_Image = (int)DataType.Image;
        public const int DB_NText = ReportColumn.DATATYPE_TEXT;
        public const int DB_XML = ReportColumn.DATATYPE_XML;

        public String m_Name;
        public int m_Type;
        public int m_Size;
        public int m_Direction;
        public object m_Value;
        /// <summary>
        /// Null, DBNull and any value whose string form is empty all count as empty.
        /// </summary>
        public bool IsEmpty()
        {
            if (m_Value == null) return true;
            if (Convert.ToString(m_Value).Length == 0) return true;
            return false;
        }
        /// <summary>
        /// Trailing spaces are removed, so a fixed-width "AB  " becomes "AB"; null gives "".
        /// </summary>
        public string GetValueString()
        {
            if (m_Value == null) return "";
            return m_Value.ToString().TrimEnd();
        }

        /// <summary>
        /// A null value gives 0.
        /// </summary>
        public int GetValueInt()
        {
            if (m_Value == null) return 0;
            return (int)m_Value;
        }
        public override string ToString()
        {
            return String.Format("Name={0}, Value={1}", m_Name, m_Value);
        }
    }

    [Serializable]
    public class SPParameterList : List<DBParameter>
    {
    }


    /// <summary>
    /// Holds one column value of a cached row. Each accessor catches conversion failures and
    /// returns a default (an empty string, 0 or FormDataList.INVALIDDATETIME) instead of throwing.
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("Value={Value}")]
    public class DataObject
    {
        public Object Value;
        public DataObject(object obj)
        {
            Value = obj;
        }
        public string ValueString()
        {
            try
            {
                if (Value == DBNull.Value) return "";
                return Convert.ToString(Value);
            }
            catch (System.Exception ex) { }
            return "";
        }
        public double ValueDouble()
        {
            try
            {
                if (Value == null || Value == Convert.DBNull)
                    return 0;
                return Convert.ToDouble(Value);
            }
            catch (System.Exception ex) { }
            return 0;
        }
        public decimal ValueDecimal()
        {
            try
            {
                if (Value == null || Value == Convert.DBNull)
                    return 0;
                return Convert.ToDecimal(Value);
            }
            catch (System.Exception ex) { }
            return 0;
        }
        public int ValueInt()
        {
            try
            {
                if (Value == null || Value == DBNull.Value)
                    return 0;
                return Convert.ToInt32(Value);
            }
            catch (Exception ex)
            {
                return 0;
            }
        }
        /// <summary>
        /// DBNull and failed conversions both give FormDataList.INVALIDDATETIME, so time sorts
        /// place such values together at that date.
        /// </summary>
        public DateTime ValueDateTime()
        {
            try
            {
                if (Value == DBNull.Value) return FormDataList.INVALIDDATETIME;
                return Convert.ToDateTime(Value);
            }
            catch (Exception ex)
            {
            }
            return FormDataList.INVALIDDATETIME;
        }
    }


    /// <summary>
    /// One cached result row: column values in select-list order, a RecordID and flag bits
    /// addressed by the BITINDEX_ constants.
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("RecordID={RecordID}, Count={Count}")]
    [Serializable]
    public class DataObjectList : IIDMemoryCache, System.Runtime.Serialization.ISerializable
    {
        public const int BITINDEX_RELOAD = 0;
        public const int BITINDEX_SAVE = 1;
        public const int BITINDEX_DELETE = 2;

        public int RecordID
        {
            get;
            set;
        }

        int _FlagOptions;
        private List<DataObject> m_MasterList
        {
            get;
            set;
        }
        public virtual string GetCacheKey() { return null; }
        public DataObjectList()
        {
            m_MasterList = new List<DataObject>();
        }

        /// <summary>
        /// A bit index becomes a mask: SetFlag(BITINDEX_SAVE) sets 1 &lt;&lt; 1 = 0x2, CleanFlag
        /// clears only that bit, and IsFlagSet tests it alone.
        /// </summary>
        public bool IsFlagSet(int BitIdx)
        {
            int flag = 1 << BitIdx;
            if ((_FlagOptions & flag) > 0)
                return true;
            return false;
        }
        public int Count
        { get { return m_MasterList.Count; } }
        public void SetFlag(int BitIdx)
        {
            int flag = 1 << BitIdx;
            _FlagOptions |= flag;
        }
        public void CleanFlag(int BitIdx)
        {
            int flag = 1 << BitIdx;
            _FlagOptions &= ~flag;
        }
        public string GetObjectDebugInfo()
        {
            return "";
        }

        public DataObject this[int idx]
        {
            get { return m_MasterList[idx]; }
        }
        public void AddItem(object item)
        {
            m_MasterList.Add(new DataObject(item));
        }

        #region Custom Serialization

        /// <summary>
        /// Implements <see cref="ISerializable.GetObjectData"/> to take complete control
        /// over the serialization of the object.
        /// </summary>
        /// <param name="info">An instance of <see cref="SerializationInfo"/> that will receive
        /// the data.</param>
        /// <param name="ctxt">
        /// An instance of <see cref="StreamingContext"/> indiciating where the data is going.
        /// Not used in this implementation.
        /// </param>
        public virtual void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext ctxt)
        {
            // Writes the value count and then each value in order; the deserializing constructor
            // reads them back in that same order, so the two must change together.
            SerializationWriter wtr = SerializationWriter.GetWriter();
            wtr.Write(m_MasterList.Count);

            // now serialize our own members
            foreach (var item in m_MasterList)
            {
                wtr.WriteObject(item.Value);
            }
            // finally, add our data to the serialization info and exit
            wtr.AddToInfo(info);
        }

        /// <summary>
        /// Constructor used during the deserialization process.
        /// </summary>
        /// <param name="info">The serialization data to use.</param>
        /// <param name="ctxt">The streaming context to use (not used).</param>
        public DataObjectList(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext ctxt)
        {
            // Reads the count written by GetObjectData, then that many values, wrapping each in a
            // new DataObject; RecordID and the flags are not in the stream and start at their
            // defaults.
            SerializationReader rdr = SerializationReader.GetReader(info);
            int old = rdr.ReadInt32();
            m_MasterList = new List<DataObject>(old);
            if (old < 0)
                return;
            for (int i = 0; i < old; i++)
            {
                AddItem(rdr.ReadObject());
            }
        }
        #endregion

        /// <summary>
        /// Pairs each template column with the value at the same position, stopping at the shorter
        /// list; names and types come from the template and values from this row.
        /// </summary>
        public FormDataList GetFormDataList(List<FormData> Template)
        {
            FormDataList currents = new FormDataList();
            for (int i = 0; i < Template.Count && i < m_MasterList.Count; i++)
            {
                FormData obj = Template[i];
                FormData odata = new FormData(obj.Name, obj.Type, m_MasterList[i].Value);
                currents.AddItem(odata);
            }
            return currents;
        }
    }

    /// <summary>
    /// Cached result rows of a query
    /// </summary>
    [Serializable]
    public class DataObjectContainer : List<DataObjectList>, System.Runtime.Serialization.ISerializable
    {
        /// <summary>
        /// Column names and types shared by every row; a row's value at position i belongs to
        /// Template[i].
        /// </summary>
        public FormData.List Template
        { get; set; }
        public int RequestID
        {
            get;
            set;
        }
        /// <summary>
        /// Absolute index of the first cached row, so row k here is result row Offset + k. It is
        /// set by the two-argument constructor and by deserialization, and is 0 otherwise.
        /// </summary>
        public int Offset
        {
            get;
            set;
        }
        public int Maximum
        {
            get;
            set;
        }
        public int OffsetCount
        { get; set; }

        #region IRecordCache_Implementation

        /// <summary>
        /// Total reported through SetCount; it can exceed Count when only one page of rows is
        /// cached.
        /// </summary>
        private int _intTotalMatched;

        /// <summary>
        /// Never less than Count: after SetCount(100) with 20 rows it is 100, and without SetCount
        /// it is 20.
        /// </summary>
        public int TotalMatched
        {
            get
            {
                if (_intTotalMatched < (Count))
                {
                    return Count;
                }
                return _intTotalMatched;
            }
        }

        public int EndingIndex
        { get { return Count + Offset; } }

        #endregion
        #region "Sorting"
        public void SetCount(int count)
        {
            _intTotalMatched = count;
        }
        /// <summary>
        /// Column and direction of the last sort applied by SetSortOrder, kept so an identical
        /// request can be skipped; -1 means no sort yet.
        /// </summary>
        int m_Index = -1;
        bool m_Desc;

        /// <summary>
        /// Ascending string order. Values pass through ValueString, so DBNull sorts as an empty
        /// string, and CompareTo follows the current thread culture.
        /// </summary>
        public class ListSortStringCompare : IComparer<DataObjectList>
        {
            public int SortNameID;
            public ListSortStringCompare(int idx)
            {
                SortNameID = idx;
            }
            public int Compare(DataObjectList objA, DataObjectList objB)
            {
                string strA = objA[SortNameID].ValueString();
                string strB = objB[SortNameID].ValueString();
                return strA.CompareTo(strB);
            }
        }
        public class ListSortStringCompareDesc : IComparer<DataObjectList>
        {
            public int SortNameID;
            public ListSortStringCompareDesc(int idx)
            {
                SortNameID = idx;
            }
            public int Compare(DataObjectList objA, DataObjectList objB)
            {
                string strA = objA[SortNameID].ValueString();
                string strB = objB[SortNameID].ValueString();
                return strB.CompareTo(strA);
            }
        }
        /// <summary>
        /// DBNull or unconvertible values compare as FormDataList.INVALIDDATETIME.
        /// </summary>
        public class ListSortTimeCompare : IComparer<DataObjectList>
        {
            public int SortNameID;
            public ListSortTimeCompare(int idx)
            {
                SortNameID = idx;
            }
            public int Compare(DataObjectList objA, DataObjectList objB)
            {
                DateTime timA = objA[SortNameID].ValueDateTime();
                DateTime timB = objB[SortNameID].ValueDateTime();
                return timA.CompareTo(timB);
            }
        }
        public class ListSortTimeCompareDesc : IComparer<DataObjectList>
        {
            public int SortNameID;
            public ListSortTimeCompareDesc(int idx)
            {
                SortNameID = idx;
            }
            public int Compare(DataObjectList objA, DataObjectList objB)
            {
                DateTime timA = objA[SortNameID].ValueDateTime();
                DateTime timB = objB[SortNameID].ValueDateTime();
                return timB.CompareTo(timA);
            }
        }
        /// <summary>
        /// Subtracts the two ValueInt results, with null and DBNull read as 0; the Desc form
        /// subtracts in the reverse order.
        /// </summary>
        public class ListSortIntegerCompare : IComparer<DataObjectList>
        {
            public int SortNameID;
            public ListSortIntegerCompare(int idx)
            {
                SortNameID = idx;
            }
            public int Compare(DataObjectList objA, DataObjectList objB)
            {
                int inxA = objA[SortNameID].ValueInt();
                int inxB = objB[SortNameID].ValueInt();
                return (inxA - inxB);
            }
        }
        public class ListSortIntegerCompareDesc : IComparer<DataObjectList>
        {
            public int SortNameID;
            public ListSortIntegerCompareDesc(int idx)
            {
                SortNameID = idx;
            }
            public int Compare(DataObjectList objA, DataObjectList objB)
            {
                int inxA = objA[SortNameID].ValueInt();
                int inxB = objB[SortNameID].ValueInt();
                return (inxB - inxA);
            }
        }
        /// <summary>
        /// Returns -1, 0 or 1 by explicit comparison; ValueDecimal maps null, DBNull and conversion
        /// failures to 0.
        /// </summary>
        public class ListSortDecimalCompare : IComparer<DataObjectList>
        {
            public int SortNameID;
            public ListSortDecimalCompare(int idx)
            {
                SortNameID = idx;
            }
            public int Compare(DataObjectList objA, DataObjectList objB)
            {
                decimal valueA = objA[SortNameID].ValueDecimal();
                decimal valueB = objB[SortNameID].ValueDecimal();
                if (valueB > valueA)
                    return -1;
                else if (valueB < valueA)
                    return 1;
                return 0;
            }
        }
        public class ListSortDecimalCompareDesc : IComparer<DataObjectList>
        {
            public int SortNameID;
            public ListSortDecimalCompareDesc(int idx)
            {
                SortNameID = idx;
            }
            public int Compare(DataObjectList objA, DataObjectList objB)
            {
                decimal valueA = objA[SortNameID].ValueDecimal();
                decimal valueB = objB[SortNameID].ValueDecimal();
                if (valueB > valueA)
                    return 1;
                else if (valueB < valueA)
                    return -1;
                return 0;
            }
        }

        public DataObjectContainer()
        {
            this.Maximum = 0;
        }
        /// <summary>
        /// Offset and OffsetCount both start at off.
        /// </summary>
        public DataObjectContainer(int off, int max)
        {
            this.Offset = off;
            this.OffsetCount = off;
            this.Maximum = max;
        }
        #region Custom Serialization

        /// <summary>
        /// Implements <see cref="ISerializable.GetObjectData"/> to take complete control
        /// over the serialization of the object.
        /// </summary>
        /// <param name="info">An instance of <see cref="SerializationInfo"/> that will receive
        /// the data.</param>
        /// <param name="ctxt">
        /// An instance of <see cref="StreamingContext"/> indiciating where the data is going.
        /// Not used in this implementation.
        /// </param>
        public void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext ctxt)
        {
            // Fields are written in this order: RequestID, total matched, Offset, Maximum,
            // Template, row count, rows; the deserializing constructor reads them in the same
            // order. OffsetCount is not written, so it is 0 after deserialization.
            SerializationWriter wtr = SerializationWriter.GetWriter();
            wtr.Write(RequestID);
            wtr.Write(_intTotalMatched);
            wtr.Write(Offset);
            wtr.Write(Maximum);
            wtr.WriteObject(Template);
            wtr.Write(Count);
            // now serialize our own members
            foreach (DataObjectList item in this)
            {
                wtr.WriteObject(item);
            }
            // finally, add our data to the serialization info and exit
            wtr.AddToInfo(info);
        }

        /// <summary>
        /// Constructor used during the deserialization process.
        /// </summary>
        /// <param name="info">The serialization data to use.</param>
        /// <param name="ctxt">The streaming context to use (not used).</param>
        public DataObjectContainer(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext ctxt)
        {
            SerializationReader rdr = SerializationReader.GetReader(info);
            RequestID = rdr.ReadInt32();
            _intTotalMatched = rdr.ReadInt32();
            Offset = rdr.ReadInt32();
            Maximum = rdr.ReadInt32();
            Template = (FormData.List)rdr.ReadObject();
            // A negative count leaves the container with no rows.
            int old = rdr.ReadInt32();
            if (old < 0)
                return;
            for (int i = 0; i < old; i++)
            {
                DataObjectList obj = (DataObjectList)rdr.ReadObject();
                Add(obj);
            }
        }
        #endregion
        #endregion

        /// <summary>
        /// index is a position within this container, not an absolute line.
        /// </summary>
        public FormDataList GetFormDataList(int index)
        {
            return this[index].GetFormDataList(Template);
        }
        /// <summary>
        /// Runs the query at offset 0 through a new BzObject, takes the column template from it and
        /// appends every row until EOF, after any rows already present. On any exception the error
        /// is logged and all rows are removed, so the caller sees 0 rather than a partial result.
        /// The return value is Count.
        /// </summary>
        public int FillCacheList(string strQuery)
        {
            try
            {
                using (BzObject bz = new BzObject())
                {
                    bz.OpenQuery(strQuery, 0);
                    Template = bz.GetTemplate();
                    while (!bz.EOF)
                    {
                        DataObjectList list = new DataObjectList();
                        bz.LoadRecord(list);
                        Add(list);
                        bz.MoveNext();
                    }
                }
            }
            catch (Exception exp)
            {
                DataProcessorsBase.DumpError(exp);
                Clear();
            }
            return Count;
        }

        /// <summary>
        /// Prepares column indx for time sorting: DBNull and any non-DateTime value become
        /// INVALIDDATETIME in every row. An exception, such as indx being beyond a row's length,
        /// ends the pass and is swallowed, leaving earlier rows changed.
        /// </summary>
        public void CheckDateTimeValue(int indx)
        {
            try
            {
                foreach (DataObjectList list in this)
                {
                    object val = list[indx].Value;
                    if (val == DBNull.Value)
                        list[indx].Value = FormDataList.INVALIDDATETIME;
                    else if (!(val is DateTime))
                        list[indx].Value = FormDataList.INVALIDDATETIME;
                }
            }
            catch (System.Exception exp)
            {
            }
        }
        /// <summary>
        /// DBNull becomes 0; an exception stops the pass the same way.
        /// </summary>
        public void CheckIntegerValue(int indx)
        {
            try
            {
                foreach (DataObjectList list in this)
                {
                    if (list[indx].Value == DBNull.Value)
                        list[indx].Value = 0;
                }
            }
            catch (System.Exception exp)
            {
            }
        }
        /// <summary>
        /// DBNull becomes ""; an exception stops the pass the same way.
        /// </summary>
        public void CheckStringValue(int indx)
        {
            try
            {
                foreach (DataObjectList list in this)
                {
                    if (list[indx].Value == DBNull.Value)
                        list[indx].Value = "";
                }
            }
            catch (System.Exception exp)
            {
            }
        }
        /// <summary>
        /// Uses List&lt;T&gt;.Sort, which is not stable, so rows with equal keys may change
        /// relative order.
        /// </summary>
        public virtual void SortList(int idx, bool desc)
        {
            if (desc)
                Sort(new ListSortStringCompareDesc(idx));
            else
                Sort(new ListSortStringCompare(idx));
        }

        public virtual void TimeSortList(int idx, bool desc)
        {
            if (desc)
                Sort(new ListSortTimeCompareDesc(idx));
            else
                Sort(new ListSortTimeCompare(idx));
        }

        public virtual void IntegerSortList(int idx, bool desc)
        {
            if (desc)
                Sort(new ListSortIntegerCompareDesc(idx));
            else
                Sort(new ListSortIntegerCompare(idx));
        }

        public virtual void DecimalSortList(int idx, bool desc)
        {
            if (desc)
                Sort(new ListSortDecimalCompareDesc(idx));
            else
                Sort(new ListSortDecimalCompare(idx));
        }

        /// <summary>
        /// Matching uses only the part after the last dot, lower-cased, and compares it exactly
        /// with template names: "T.UserName" is looked up as "username" and finds a column only if
        /// the template stores that name in lower case. Returns -1 when nothing matches.
        /// </summary>
        public int GetItemIndex(string colunbname)
        {
            string[] names = colunbname.Split('.');
            colunbname = names[names.Length - 1].ToLower();
            for (int i = 0; i < Template.Count; i++)
            {
                if (Template[i].Name == colunbname)
                    return i;
            }
            return -1;
        }
        /// <summary>
        /// Accepts a 1-based column number or a column name: when Utils.StartWithNumeric accepts
        /// "3", the rows sort by Template[2], while a name goes through GetItemIndex. The comparer
        /// is chosen by the column's FormDataType: __INT uses integer, __MONEY decimal, __DATETIME
        /// time and anything else string order. An unknown name (-1) sorts nothing and keeps the
        /// recorded state, and any exception is swallowed.
        /// </summary>
        public void SetSortOrder(string strQuery, bool desc)
        {
            try
            {
                // Sets the calling thread's culture to zh-CHS, which then governs the string
                // comparers; the setting stays on the thread after this method returns.
                System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("zh-CHS"); 
                int nIndex;
                if (Utils.StartWithNumeric(strQuery))
                {
                    nIndex = Utils.GetObjectIntegerValue(strQuery) - 1;
                }
                else
                {
                    nIndex = GetItemIndex(strQuery);
                }
                // Direct calls to SortList or the other sort methods do not update m_Index and
                // m_Desc, so a later identical request may be skipped even though the row order
                // has changed since.
                if (m_Index == nIndex && m_Desc == desc)
                    return;
                if (nIndex >= 0)
                {
                    FormData template = Template[nIndex];
                    if (template.Type == FormDataType.__INT)
                    {
                        IntegerSortList(nIndex, desc);
                    }
                    else if (template.Type == FormDataType.__MONEY)
                    {
                        DecimalSortList(nIndex, desc);
                    }
                    else if (template.Type == FormDataType.__DATETIME)
                    {
                        TimeSortList(nIndex, desc);
                    }
                    else
                    {
                        SortList(nIndex, desc);
                    }
                    // Recorded only after a sort has completed, so a request that throws can be
                    // retried.
                    m_Index = nIndex;
                    m_Desc = desc;
                }
            }
            catch (Exception exp)
            {
            }
        }
    }
}
