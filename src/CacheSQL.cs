using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;

namespace MelraBex
{
    /// <summary>
    /// Runs the SQL of the offline (CSLN files) mode over the in-memory tables of
    /// CSLNFilesDataAccess: SELECT [TOP n] columns FROM table [WHERE ...] [ORDER BY ...],
    /// INSERT INTO table (columns) VALUES (values) and UPDATE table SET ... [WHERE ...].
    /// One table per statement; the clauses are parsed by SQLColumn and ConditionCollection,
    /// which expect lower-case keywords, so the text is lower-cased outside its quoted values.
    /// </summary>
    [DebuggerDisplay("{QueryType} {TableName}, Columns={Columns.Count}, Max={MaxResults}")]
    public class CacheSQL
    {
        public QUERYTYPE QueryType;
        public string TableName;
        public string QueryString;
        public int MaxResults;
        public ColumnCollection Columns = new ColumnCollection();   // INSERT: each column with its Value
        private ConditionCollection Conditions = new ConditionCollection();
        public ConditionCollection Updates = new ConditionCollection();
        public List<SQLColumn> Orderbys = new List<SQLColumn>();

        public CacheSQL(string sql)
        {
            QueryString = sql;
            string text = Normalize(sql).Trim().TrimEnd(';').Trim();
            if (text.StartsWith("select "))
            {
                QueryType = QUERYTYPE.SELECT;
                text = text.Substring(7).Trim();
                if (text.StartsWith("top ") || text.StartsWith("top("))
                {
                    text = text.Substring(3).TrimStart('(', ' ');
                    int n = 0;
                    while (n < text.Length && char.IsDigit(text[n]))
                        n++;
                    MaxResults = Convert.ToInt32(text.Substring(0, n));
                    text = text.Substring(n).TrimStart(')', ' ');
                }
                int from = FindKeyword(text, " from ");
                foreach (string item in SplitList(from >= 0 ? text.Substring(0, from) : text))
                    Columns.Add(new SQLColumn(item, COLUMNTYPE._NVARCHAR));
                if (from < 0)
                    return;
                text = text.Substring(from + 6);
                int order = FindKeyword(text, " order by ");
                if (order >= 0)
                {
                    foreach (string item in SplitList(text.Substring(order + 10)))
                        Orderbys.Add(new SQLColumn(item, COLUMNTYPE.ORDER));
                    text = text.Substring(0, order);
                }
                SetTableAndWhere(text);
            }
            else if (text.StartsWith("insert "))
            {
                QueryType = QUERYTYPE.INSERT;
                text = text.Substring(7).Trim();
                if (text.StartsWith("into "))
                    text = text.Substring(5).Trim();
                int open = text.IndexOf('(');
                SetTableName(text.Substring(0, open));
                int values = FindKeyword(text, "values");
                List<string> names = SplitList(text.Substring(open + 1, text.LastIndexOf(')', values) - open - 1));
                text = text.Substring(values + 6).Trim();
                List<string> vals = SplitList(text.Substring(1, text.LastIndexOf(')') - 1));
                for (int i = 0; i < names.Count && i < vals.Count; i++)
                {
                    SQLColumn col = new SQLColumn(names[i], COLUMNTYPE._NVARCHAR);
                    col.Value = ValueOf(vals[i]);
                    Columns.Add(col);
                }
            }
            else if (text.StartsWith("update "))
            {
                QueryType = QUERYTYPE.UPDATE;
                text = text.Substring(7).Trim();
                int set = FindKeyword(text, " set ");
                SetTableName(text.Substring(0, set));
                text = text.Substring(set + 5);
                int where = FindKeyword(text, " where ");
                foreach (string item in SplitList(where >= 0 ? text.Substring(0, where) : text))
                    Updates.AddCondition(COLUMNTYPE._NVARCHAR, item, SQLOperator.NONE);
                if (where >= 0)
                    Conditions.ParseConditionClause(COLUMNTYPE._NVARCHAR, text.Substring(where + 7).Trim());
            }
            else if (text.StartsWith("exec"))
            {
                QueryType = QUERYTYPE.STOREDPROCEDURE;
            }
        }

        public FormDataSets ExecuteQuery()
        {
            return ExecuteQuery(CSLNFilesDataAccess.GetCSLNFileCache(TableName));
        }

        /// <summary>
        /// Rows of table that meet the WHERE clause, in ORDER BY order, cut to MaxResults and to the
        /// selected columns (all of them for *).
        /// </summary>
        public FormDataSets ExecuteQuery(FormDataSets table)
        {
            if (table == null)
                return null;
            FormDataSets results = table.FindAll(IsMatch);
            foreach (SQLColumn col in Orderbys)
                col.TargetType = table.DataDefine.GetColumnDefine(col.Source ?? col.Token);
            results.SortResults(this);
            if (!Columns.Exists(col => col.Source == "*" && col.Aggregate == AGGREGATETYPE.NONE))
                results = results.CreateSubSets(Columns, MaxResults);
            if (MaxResults > 0 && results.Count > MaxResults)
                results = results.GetTopRecords(MaxResults);
            return results;
        }

        public int ExecuteInsert()
        {
            return ExecuteInsert(CSLNFilesDataAccess.GetCSLNFileCache(TableName));
        }

        /// <summary>
        /// Adds one row; its RecordID is the one given, or the next identity. Returns the RecordID.
        /// </summary>
        public int ExecuteInsert(FormDataSets table)
        {
            if (table == null)
                return -1;
            FormDataRow row = table.CreateRow();
            row.RecordID = table.GetNextIdentity();
            foreach (SQLColumn col in Columns)
            {
                if (string.Compare(col.Source, FormDataList.IdentityName, true) == 0)
                    row.RecordID = col.ToInteger();
                else
                    row.UpdateFormDataType(col.Source, col.Value);
            }
            row.UpdateFormDataType(FormDataList.IdentityName, row.RecordID);
            table.AddRow(row);
            table.SetDirty();
            return row.RecordID;
        }

        public int ExecuteUpdate()
        {
            return ExecuteUpdate(CSLNFilesDataAccess.GetCSLNFileCache(TableName));
        }

        /// <summary>
        /// Sets the SET values in every row that meets the WHERE clause; returns the number of rows.
        /// </summary>
        public int ExecuteUpdate(FormDataSets table)
        {
            if (table == null)
                return -1;
            FormDataSets rows = table.FindAll(IsMatch);
            foreach (FormDataRow row in rows.Container)
            {
                foreach (SQLCondition update in Updates)
                    row.UpdateFormDataType(update.Left.Token, ValueOf(update.Right.QueryData));
            }
            if (rows.Count > 0)
                table.SetDirty();
            return rows.Count;
        }

        /// <summary>
        /// The WHERE clause: AND binds before OR; each condition's Operator joins it to the next.
        /// </summary>
        public bool IsMatch(FormDataRow row)
        {
            bool result = Conditions.Count == 0, group = true;
            for (int i = 0; i < Conditions.Count; i++)
            {
                group = group && MatchCondition(row, Conditions[i]);
                if (Conditions[i].Operator == SQLOperator.OR || i == Conditions.Count - 1)
                {
                    result = result || group;
                    group = true;
                }
            }
            return result;
        }

        /// <summary>
        /// LIKE, IN and IS [NOT] NULL here; the comparisons in FormDataRow.IsMatch.
        /// </summary>
        private static bool MatchCondition(FormDataRow row, SQLCondition cond)
        {
            FormDataColumn fd = row.Define.GetColumnDefine(cond.Left.Token);
            if (fd == null)
                return false;
            string val = row.StringValue(fd.Index);
            switch (cond.Expres)
            {
                case SQLExpres.ISNULL:
                    return row.IsNull(fd.Index);
                case SQLExpres.ISNOTNULL:
                    return row.IsNotNull(fd.Index);
                case SQLExpres.LIKE:
                    string pattern = cond.Right.ToString();
                    if (cond.Right.SecondOption == 2)
                        return val.IndexOf(pattern, StringComparison.OrdinalIgnoreCase) >= 0;
                    if (cond.Right.SecondOption == 1)
                        return val.EndsWith(pattern, StringComparison.OrdinalIgnoreCase);
                    return val.StartsWith(pattern, StringComparison.OrdinalIgnoreCase);
                case SQLExpres.CONTAIN:
                    foreach (string item in SplitList(cond.Right.QueryData.Trim().TrimStart('(').TrimEnd(')')))
                    {
                        if (string.Compare(new SQLColumn(item, COLUMNTYPE._NVARCHAR).ToString(), val, true) == 0)
                            return true;
                    }
                    return false;
            }
            return row.IsMatch(cond);
        }

        private void SetTableAndWhere(string text)
        {
            int where = FindKeyword(text, " where ");
            SetTableName(where >= 0 ? text.Substring(0, where) : text);
            if (where >= 0)
                Conditions.ParseConditionClause(COLUMNTYPE._NVARCHAR, text.Substring(where + 7).Trim());
        }

        // "dbo.name alias with(nolock)" -> NAME
        private void SetTableName(string text)
        {
            string name = text.Trim().Split(' ', '(')[0];
            TableName = name.Substring(name.LastIndexOf('.') + 1).ToUpper();
        }

        /// <summary>
        /// Lower case, brackets dropped and white space made blanks, all outside '...' values.
        /// </summary>
        private static string Normalize(string sql)
        {
            StringBuilder sb = new StringBuilder(sql.Length);
            bool quoted = false;
            foreach (char c in sql)
            {
                if (c == '\'')
                    quoted = !quoted;
                if (quoted || c == '\'')
                    sb.Append(c);
                else if (c == '[' || c == ']')
                    continue;
                else
                    sb.Append(char.IsWhiteSpace(c) ? ' ' : char.ToLower(c));
            }
            return sb.ToString();
        }

        // a quoted value ('..' or n'..') with '' read as one quote; other values as SQLColumn reads them
        private static object ValueOf(string text)
        {
            text = text.Trim();
            int start = text.StartsWith("n'") ? 2 : text.StartsWith("'") ? 1 : 0;
            if (start > 0 && text.Length > start && text.EndsWith("'"))
                return text.Substring(start, text.Length - start - 1).Replace("''", "'");
            return new SQLColumn(text, COLUMNTYPE._NVARCHAR).Value;
        }

        // position of keyword outside quoted values, or -1
        private static int FindKeyword(string text, string keyword)
        {
            bool quoted = false;
            for (int i = 0; i <= text.Length - keyword.Length; i++)
            {
                if (text[i] == '\'')
                    quoted = !quoted;
                else if (!quoted && string.CompareOrdinal(text, i, keyword, 0, keyword.Length) == 0)
                    return i;
            }
            return -1;
        }

        // splits at the commas outside quotes and parentheses
        private static List<string> SplitList(string text)
        {
            List<string> items = new List<string>();
            bool quoted = false;
            int depth = 0, start = 0;
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                if (c == '\'')
                    quoted = !quoted;
                else if (!quoted && c == '(')
                    depth++;
                else if (!quoted && c == ')')
                    depth--;
                else if (!quoted && depth == 0 && c == ',')
                {
                    items.Add(text.Substring(start, i - start).Trim());
                    start = i + 1;
                }
            }
            items.Add(text.Substring(start).Trim());
            return items;
        }
    }
}
