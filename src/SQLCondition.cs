/*
 * Turns condition text from SQL clauses into SQLCondition objects and checks two rows against such
 * a list. ParseConditionClause splits a clause on and/or and passes each piece to AddCondition.
 * AddCondition classifies the piece by operator, stores the connective on the preceding condition
 * and records a recordid value in RecordID. IsMathch then evaluates the list over two FormDataRow
 * objects. ColumnCollection finds a column's target type by source, aggregate and table index, and
 * QueryTable holds one joined table with an HTML dump of its join conditions.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.ServiceModel;
using System.Collections.Generic;
using System.Text;
using System.Diagnostics;
using Newtonsoft.Json.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Web.Configuration;

namespace MelraBex
{
    [DebuggerDisplay("Name={Left.Token}, Expres={Expres}, {Right.Value}, {Operator}")]
    public class SQLCondition
    {
        /// <summary>
        /// Connective to the next condition in the list, not the previous one: AddCondition writes
        /// it when the following piece arrives.
        /// </summary>
        public SQLOperator Operator;
        public SQLColumn Left;
        public SQLColumn Right;
        public SQLExpres Expres;
        /// <summary>
        /// Piece text as received, before any parenthesis or collate stripping.
        /// </summary>
        public string QueryData;
        public SQLCondition()
        {
        }

        /// <summary>
        /// True only for an EQUAL condition whose left token equals name exactly, case included; a
        /// missing left side gives false.
        /// </summary>
        public bool ColumnCompare(string name)
        {
            if (this.Left == null || this.Left.Token == null)
                return false;

            if (this.Expres != SQLExpres.EQUAL)
                return false;

            return this.Left.Token == name;
        }

    }

    public class ColumnCollection : List<SQLColumn>
    {
        /// <summary>
        /// Returns the TargetType of the first column whose Source matches pColumn's, ignoring
        /// case, and whose TargetType is set. A column qualifies when it is DISTINCT or has the
        /// same aggregate. Its table index must also match, but only when pColumn's TableIdx is
        /// zero or more. Returns null when nothing matches.
        /// </summary>
        public FormDataColumn FindColumn(SQLColumn pColumn)
        {
            foreach (SQLColumn col in this)
            {
                if (col.Aggregate == AGGREGATETYPE.DISTINCT || pColumn.Aggregate == col.Aggregate)
                {
                    if (pColumn.TableIdx >= 0 && col.TableIdx != pColumn.TableIdx)
                        continue;

                    if (string.Compare(col.Source, pColumn.Source, true) == 0 && col.TargetType != null)
                        return col.TargetType;
                }
            }
            return null;
        }

        /// <summary>
        /// Calls callback with each index and column in order and stops at the first false; an
        /// exception from the callback is ignored and the loop moves on.
        /// </summary>
        public void NavigatorObjects(SQLColumnLoopCallbak callback)
        {
            for (int n = 0; n < Count; n++)
            {
                var col = this[n];
                try
                {
                    if (callback(n, col) == false)
                        break;
                }
                catch (Exception)
                {
                }
            }
        }
    }

    public class ConditionCollection : List<SQLCondition>
    {
        /// <summary>
        /// Stays -1 until a recordid equality whose right side has no token is parsed.
        /// </summary>
        public int RecordID = -1;
        /// <summary>
        /// Lets AddCondition recognise the piece that follows a between, which holds its second
        /// bound.
        /// </summary>
        public bool IsLastConditionBetween()
        {
            if (this.Count < 1)
                return false;
            return this[this.Count - 1].Expres == SQLExpres.BETWEEN_A;
        }

        public bool IsLastConditionOR()
        {
            if (this.Count < 1)
                return false;
            return this[this.Count - 1].Operator == SQLOperator.OR;
        }
        
        /// <summary>
        /// Strips one pair of enclosing parentheses, splits on and/or and adds one condition per
        /// piece, with the split keyword deciding the connective. Keywords are recognised only in
        /// lower case. When more than one condition results, any that reference libraryid on either
        /// side are removed; a lone condition is kept. Errors go to DumpError and leave whatever
        /// was already added.
        /// </summary>
        public void ParseConditionClause(COLUMNTYPE t, string strLine)
        {
            try
            {
                if (strLine[0] == '(' && strLine[strLine.Length - 1] == ')')
                    strLine = strLine.Substring(1, strLine.Length - 2);

                DataPair[] vec = Utils.Split(strLine, new string[] { "and", "or" });
                foreach (DataPair n in vec)
                {
                    if (n.Key == null)
                        AddCondition(t, n.Value, SQLOperator.NONE);
                    else if (n.Key == "and")
                        AddCondition(t, n.Value, SQLOperator.AND);
                    else if (n.Key == "or")
                        AddCondition(t, n.Value, SQLOperator.OR);
                }
                if (this.Count > 1)
                {
                    // Runs backwards so RemoveAt does not shift items not yet visited.
                    for (int i = this.Count - 1; i >= 0; i--)
                    {
                        if (this[i].Left.Token == "libraryid" || this[i].Right.Token == "libraryid")
                        {
                            this.RemoveAt(i);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DataProcessorsBase.DumpError(ex);
            }
        }

        /// <summary>
        /// First sets op on the previous condition, so for a=1 or b=2 the a=1 condition ends up
        /// holding OR. It then strips one leading parenthesis and any collate suffix. The piece is
        /// classified as a second between bound, a between, or the first =, &gt;, &lt;, in, like or
        /// is found scanning left to right. A piece with no recognised operator adds nothing,
        /// though the previous condition's connective has already been set.
        /// </summary>
        public void AddCondition(COLUMNTYPE t, string txt, SQLOperator op)
        {
            SQLCondition objItem = new SQLCondition();
            objItem.QueryData = txt;
            if (Count > 0)
                this[Count - 1].Operator = op;
            if (txt[0] == '(')
                txt = txt.Substring(1);
            int i = txt.IndexOf("collate");
            if (i > 0)
                txt = txt.Substring(0, i).Trim();

            // If the pieces are a between 1 and then 5, this piece becomes BETWEEN_B on the same
            // table and token, following the BETWEEN_A for 1.
            if (IsLastConditionBetween())
            {
                objItem.Operator = SQLOperator.AND;
                objItem.Left = new SQLColumn(t);
                objItem.Left.Table = this[Count - 1].Left.Table;
                objItem.Left.Token = this[Count - 1].Left.Token;

                objItem.Expres = SQLExpres.BETWEEN_B;
                objItem.Right = new SQLColumn(txt, t);
                this.Add(objItem);
                return;
            }

            i = txt.IndexOf("between");
            if (i > 0)
            {
                objItem.Operator = SQLOperator.AND;
                // Drops the character before between, and the right side starts eight characters
                // on, past between and one more: a between 1 gives left a and right 1.
                string leftstr = txt.Substring(0, i - 1).Trim();
                objItem.Left = new SQLColumn(leftstr, t);

                objItem.Expres = SQLExpres.BETWEEN_A;
                objItem.Right = new SQLColumn(txt.Substring(i + 8), t);
                this.Add(objItem);
                return;
            }


            // Stopping one short of the end keeps the one-character lookahead after =, > and <
            // inside the string, and means the last character is never taken as an operator.
            int shuick = txt.Length - 1;
            i = 0;

            while (i < shuick)
            {
                char c = txt[i++];
                if (c == '=')
                { // =
                    objItem.Left = new SQLColumn(txt.Substring(0, i - 1).Trim(), t);

                    objItem.Expres = SQLExpres.EQUAL;
                    objItem.Right = new SQLColumn(txt.Substring(i).Trim(), t);
                    this.Add(objItem);

                    // Only a right side with no token sets RecordID, which takes that side's
                    // integer value.
                    if (objItem.Left.Token == "recordid" && string.IsNullOrEmpty(objItem.Right.Token))

                        RecordID = objItem.Right.ToInteger();
                    return;
                }
                // The first operator character found wins, so in a>=b this branch sees = next and
                // records GREAT_EQUAL.
                if (c == '>')
                { // >
                    objItem.Left = new SQLColumn(txt.Substring(0, i - 1).Trim(), t);
                    if (txt[i] == '=')
                    { // >=
                        objItem.Expres = SQLExpres.GREAT_EQUAL;
                        i++;
                    }
                    else
                        objItem.Expres = SQLExpres.GREAT;

                    objItem.Right = new SQLColumn(txt.Substring(i).Trim(), t);
                    this.Add(objItem);
                    return;
                }
                if (c == '<')
                {
                    objItem.Left = new SQLColumn(txt.Substring(0, i - 1).Trim(), t);

                    if (txt[i] == '>')
                    { // <>
                        objItem.Expres = SQLExpres.NOTEQUAL;
                        i++;
                    }
                    else if (txt[i] == '=')
                    { // <=
                        objItem.Expres = SQLExpres.LESS_EQUAL;
                        i++;
                    }
                    else
                    {
                        objItem.Expres = SQLExpres.LESS;
                    }
                    objItem.Right = new SQLColumn(txt.Substring(i).Trim(), t);

                    this.Add(objItem);
                    return;
                }
                // Matches in with a space on each side. The left side is the text before the i,
                // and the right side is everything after the n, such as a parenthesised list.
                if (i > 4 && c == 'i' && txt[i] == 'n' && txt[i - 2] == ' ' && txt[i + 1] == ' ')
                {
                    objItem.Left = new SQLColumn(txt.Substring(0, i - 1).Trim(), t);

                    objItem.Expres = SQLExpres.CONTAIN;
                    i++;
                    string righttxt = txt.Substring(i).Trim();
                    objItem.Right = new SQLColumn(righttxt, t);
                    this.Add(objItem);
                    return;
                }
                // Matches like with a space on each side. After the keyword is skipped, the value
                // is taken out of '...' or n'...' quotes, and its % wildcards set SecondOption.
                if (i > 4 && c == 'l' && txt[i] == 'i' && txt[i + 1] == 'k' && txt[i + 2] == 'e' && txt[i - 2] == ' ' && txt[i + 3] == ' ')
                {
                    objItem.Left = new SQLColumn(txt.Substring(0, i - 1).Trim(), t);

                    objItem.Expres = SQLExpres.LIKE;
                    i++;
                    string righttxt = txt.Substring(i + 2).Trim();
                    if (righttxt[0] == 'n' && righttxt[1] == '\'')
                    {
                        int j = righttxt.IndexOf('\'', 3);
                        if (j > 0)
                            righttxt = righttxt.Substring(2, j - 2);
                    }
                    else if (righttxt[0] == '\'')
                    {
                        int j = righttxt.IndexOf('\'', 2);
                        if (j > 0)
                            righttxt = righttxt.Substring(1, j - 1);
                    }
                    objItem.Right = new SQLColumn("", t);
                    // Wildcards map to SecondOption: %abc% gives abc with 2 and %abc gives abc
                    // with 1. Otherwise the last character is dropped, so abc% gives abc with 0.
                    if (righttxt[0] == '%' && righttxt[righttxt.Length - 1] == '%')
                    {
                        righttxt = righttxt.Substring(1, righttxt.Length - 2);
                        objItem.Right.SecondOption = 2;
                    }
                    else if (righttxt[0] == '%')
                    {
                        righttxt = righttxt.Substring(1);
                        objItem.Right.SecondOption = 1;
                    }
                    else
                    {
                        righttxt = righttxt.Substring(0, righttxt.Length - 1);
                        objItem.Right.SecondOption = 0;
                    }
                    objItem.Right.Value = righttxt;
                    this.Add(objItem);
                    return;
                }
                // Matches is with a space on each side. Exactly null after it gives ISNULL, and
                // anything else, such as not null, gives ISNOTNULL. The right side is an empty
                // column.
                if (i > 4 && c == 'i' && txt[i] == 's' && txt[i - 2] == ' ' && txt[i + 1] == ' ')
                {
                    objItem.Left = new SQLColumn(txt.Substring(0, i - 1).Trim(), t);

                    i++;
                    string righttxt = txt.Substring(i).Trim();
                    if (righttxt == "null")
                        objItem.Expres = SQLExpres.ISNULL;
                    else
                        objItem.Expres = SQLExpres.ISNOTNULL;
                    objItem.Right = new SQLColumn("", t);

                    this.Add(objItem);
                    return;
                }
            }

        }


        /// <summary>
        /// Returns the first condition whose right side has a non-empty token, or null when none
        /// has.
        /// </summary>
        public SQLCondition GeMasterCondition()
        {
            foreach (SQLCondition cond in this)
            {
                if (!string.IsNullOrEmpty(cond.Right.Token))
                    return cond;

            }
            return null;
        }

        /// <summary>
        /// Checks rowA against rowB one condition at a time, resolving left tokens in rowA's define
        /// and right tokens in rowB's. A failed condition returns false unless its Operator is OR,
        /// in which case the next condition is tried. Once an OR-marked condition succeeds, later
        /// OR-marked ones are skipped. Conditions are passed over when their columns cannot be
        /// resolved, their left token is LIBRARYID or GROUPID, or their expression is not EQUAL,
        /// NOTEQUAL, ISNULL or ISNOTNULL. A list with none left to check returns true.
        /// </summary>
        public bool IsMathch(FormDataRow objRowA, FormDataRow objRowB)
        {
            bool HasOR = false;
            foreach (SQLCondition cond in this)
            {
                if (HasOR && cond.Operator == SQLOperator.OR)
                    continue;
                if (cond.Left.Token == "LIBRARYID" || cond.Left.Token == "GROUPID")
                    continue;

                FormDataColumn L = objRowA.Define.GetColumnDefine(cond.Left.Token);
                if (L != null)
                {
                    FormDataColumn R = objRowB.Define.GetColumnDefine(cond.Right.Token);
                    // R may be null only for the null tests, which read rowA alone.
                    if (R != null || cond.Expres == SQLExpres.ISNULL || cond.Expres == SQLExpres.ISNOTNULL)
                    {
                        if (cond.Expres == SQLExpres.EQUAL)
                        {
                            // Typed comparison happens only when both sides share a type; any
                            // other pairing falls through to the string comparison below.
                            if (L.Type == FormDataType.__INT && R.Type == FormDataType.__INT)
                            {
                                if (objRowA.IntValue(L.Index) != objRowB.IntValue(R.Index))
                                { if (cond.Operator != SQLOperator.OR) return false; continue; }
                                if (cond.Operator == SQLOperator.OR)
                                    HasOR = true;
                                continue;
                            }
                            if (L.Type == FormDataType.__MONEY && R.Type == FormDataType.__MONEY)
                            {
                                if (objRowA.DecimalValue(L.Index) != objRowB.DecimalValue(R.Index))
                                { if (cond.Operator != SQLOperator.OR) return false; continue; }
                                if (cond.Operator == SQLOperator.OR)
                                    HasOR = true;
                                continue;
                            }
                            if (L.Type == FormDataType.__DATETIME && R.Type == FormDataType.__DATETIME)
                            {
                                if (objRowA.DateTimeValue(L.Index).CompareTo(objRowB.DateTimeValue(R.Index)) != 0)
                                { if (cond.Operator != SQLOperator.OR) return false; continue; }
                                if (cond.Operator == SQLOperator.OR)
                                    HasOR = true;
                                continue;
                            }
                            else
                            {
                                string rt = cond.Right.ToString();
                                if (objRowA.StringValue(L.Index).CompareTo(objRowB.StringValue(R.Index)) != 0)
                                { if (cond.Operator != SQLOperator.OR) return false; continue; }
                                if (cond.Operator == SQLOperator.OR)
                                    HasOR = true;
                                continue;
                            }
                        }
                        else if (cond.Expres == SQLExpres.NOTEQUAL)
                        {
                            if (L.Type == FormDataType.__INT && R.Type == FormDataType.__INT)
                            {
                                if (objRowA.IntValue(L.Index) == objRowB.IntValue(R.Index))
                                { if (cond.Operator != SQLOperator.OR) return false; continue; }
                                if (cond.Operator == SQLOperator.OR)
                                    HasOR = true;
                                continue;
                            }
                            if (L.Type == FormDataType.__MONEY && R.Type == FormDataType.__MONEY)
                            {
                                if (objRowA.DecimalValue(L.Index) == objRowB.DecimalValue(R.Index))
                                { if (cond.Operator != SQLOperator.OR) return false; continue; }
                                if (cond.Operator == SQLOperator.OR)
                                    HasOR = true;
                                continue;
                            }
                            if (L.Type == FormDataType.__DATETIME && R.Type == FormDataType.__DATETIME)
                            {
                                if (objRowA.DateTimeValue(L.Index).CompareTo(objRowB.DateTimeValue(R.Index)) == 0)
                                { if (cond.Operator != SQLOperator.OR) return false; continue; }
                                if (cond.Operator == SQLOperator.OR)
                                    HasOR = true;
                                continue;
                            }
                            else
                            {
                                string rt = cond.Right.ToString();
                                if (objRowA.StringValue(L.Index).CompareTo(objRowB.StringValue(R.Index)) == 0)
                                { if (cond.Operator != SQLOperator.OR) return false; continue; }
                                if (cond.Operator == SQLOperator.OR)
                                    HasOR = true;
                                continue;
                            }
                        }
                        else if (cond.Expres == SQLExpres.ISNULL)
                        {
                            if (objRowA.IsNull(L.Index) == false)
                            { if (cond.Operator != SQLOperator.OR) return false; continue; }
                            if (cond.Operator == SQLOperator.OR)
                                HasOR = true;
                            continue;
                        }
                        else if (cond.Expres == SQLExpres.ISNOTNULL)
                        {
                            if (objRowA.IsNotNull(L.Index) == false)
                            { if (cond.Operator != SQLOperator.OR) return false; continue; }
                            if (cond.Operator == SQLOperator.OR)
                                HasOR = true;
                            continue;
                        }
                    }
                }
            }
            return true;
        }
    }

    /// <summary>
    /// One table in a query: its name and alias, join type, cached rows, join conditions, and an
    /// index and master condition for it.
    /// </summary>
    [DebuggerDisplay("Name={Name}, Join={Join}")]
    public class QueryTable
    {
        public string AltName { get; set; }

        public string Name { get; set; }

        public JOINTYPE Join { get; set; }

        public FormDataSets CacheTable { get; set; }

        public ConditionCollection JoinOn { get; set; }

        public IntCacheIndexing<FormDataRow> RightSiteIndex { get; set; }

        public SQLCondition MasterCondition { get; set; }

        /// <summary>
        /// Renders Name, AltName and Join as one HTML row, then three rows per join condition.
        /// These show the connective and expression, then Left and Right from their own DebugInfo,
        /// left blank when absent.
        /// </summary>
        public string DebugInfo()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("<table width=\"100%\" border=1 bordercolor=\"#CDCDCD\" cellspacing=\"0\" cellpadding=\"2\">");
            sb.Append("<tr>");
            sb.AppendFormat("<td class='TitleCell'>Name</td><td class='ContentCell'>{0}</td>", this.Name);
            sb.AppendFormat("<td class='TitleCell'>AltName</td><td class='ContentCell'>{0}</td>", this.AltName);
            sb.AppendFormat("<td class='TitleCell'>Join</td><td class='ContentCell'>{0}</td>", this.Join.ToString());
            
            sb.Append("</tr>");
            if (JoinOn != null)
            {
                foreach (SQLCondition cond in JoinOn)
                {
                    sb.Append("<tr>");
                    sb.AppendFormat("<td class='TitleCell'>Operator</td><td class='ContentCell'>{0}</td>", cond.Operator.ToString());
                    sb.AppendFormat("<td class='TitleCell'>Expres</td><td class='ContentCell'>{0}</td>", cond.Expres.ToString());
                    sb.AppendFormat("<td class='TitleCell'>.</td><td class='ContentCell'>.</td>");
                    sb.Append("</tr>");
                    sb.Append("<tr>");
                    sb.AppendFormat("<td>Left</td><td colspan=5>{0}</td>", cond.Left == null ? "" : cond.Left.DebugInfo());
                    sb.Append("</tr>");
                    sb.Append("<tr>");
                    sb.AppendFormat("<td>Right</td><td colspan=5>{0}</td>", cond.Right == null ? "" : cond.Right.DebugInfo());
                    sb.Append("</tr>");
                }
            }
            sb.Append("</table>");
            return sb.ToString();
        }

    }
}
