using System;
using System.Text;
namespace MelraBex
{
    /// <summary>
    /// Query builder helper class for creating SQL through codebehind.
    /// </summary>
    public class QueryBuilder
    {
        private int ItemCnt;
        private StringBuilder _sqlstring;

        public QueryBuilder()
        {
            _sqlstring = new StringBuilder();
        }

        public new string ToString()
        {
            return _sqlstring.ToString();
        }

        public static implicit operator string(QueryBuilder value)
        {
            return value.ToString();
        }

        /// <summary>
        /// Appends a format string to the current StringBuilder object, using the specified array of objects to provide formatting information.
        /// </summary>
        /// <param name="format">A composite format string (as described in System.Text.StringBuilder).</param>
        /// <param name="arg0">An object to format.</param>
        public void Format(string format, object arg0)
        {
            _sqlstring.AppendFormat(format, arg0);
        }

        /// <summary>
        /// Appends a format string to the current StringBuilder object, using the specified array of objects to provide formatting information.
        /// </summary>
        /// <param name="format">A composite format string (as described in System.Text.StringBuilder).</param>
        /// <param name="arg0">An object to format.</param>
        /// <param name="arg1">An object to format.</param>
        public void Format(string format, object arg0, object arg1)
        {
            _sqlstring.AppendFormat(format, arg0, arg1);
        }

        /// <summary>
        /// Appends a format string to the current StringBuilder object, using the specified array of objects to provide formatting information.
        /// </summary>
        /// <param name="format">A composite format string (as described in System.Text.StringBuilder).</param>
        /// <param name="arg0">An object to format.</param>
        /// <param name="arg1">An object to format.</param>
        /// <param name="arg2">An object to format.</param>
        public void Format(string format, object arg0, object arg1, object arg2)
        {
            _sqlstring.AppendFormat(format, arg0, arg1, arg2);
        }

        /// <summary>
        /// Appends a format string to the current StringBuilder object, using the specified array of objects to provide formatting information.
        /// </summary>
        /// <param name="format">A composite format string (as described in System.Text.StringBuilder).</param>
        /// <param name="args">An array of objects to format.</param>
        public void Format(string format, params object[] args)
        {
            _sqlstring.AppendFormat(format, args);
        }

        public void Condition(string ItemName, DateTime DateFrom, DateTime DateTo)
        {
            if (DateFrom.Year > 1900)
            {
                if (ItemCnt > 0) _sqlstring.Append(" AND"); else _sqlstring.Append(" WHERE");
                _sqlstring.AppendFormat(" {0}>='{1}' ", ItemName, DateFrom.ToString());
                ItemCnt++;
            }

            if (DateTo.Year > 1900)
            {
                if (ItemCnt > 0) _sqlstring.Append(" AND"); else _sqlstring.Append(" WHERE");
                if (DateTo.Hour == 0)
                    _sqlstring.AppendFormat(" {0}<'{1}' ", ItemName, DateTo.AddDays(1).ToString());
                else
                    _sqlstring.AppendFormat(" {0}<'{1}' ", ItemName, DateTo.ToString());
                ItemCnt++;
            }
        }

        public void Condition(string ItemName, DateTime DateFrom)
        {
            if (DateFrom.Year > 1900)
            {
                if (ItemCnt > 0)
                    _sqlstring.Append(" AND");
                else
                    _sqlstring.Append(" WHERE");
                _sqlstring.AppendFormat(" {0}>'{1}' ", ItemName, DateFrom.ToString());
                ItemCnt++;
            }
        }

        public void Condition(string ItemName, decimal value)
        {
            if (ItemCnt > 0) _sqlstring.Append(" AND"); else _sqlstring.Append(" WHERE");
            _sqlstring.AppendFormat(" {0}={1} ", ItemName, value.ToString());
            ItemCnt++;
        }

        public void Condition(string ItemName, float value)
        {
            if (ItemCnt > 0) _sqlstring.Append(" AND"); else _sqlstring.Append(" WHERE");
            _sqlstring.AppendFormat(" {0}={1} ", ItemName, value.ToString());
            ItemCnt++;
        }

        public void Condition(string ItemName, double value)
        {
            if (ItemCnt > 0) _sqlstring.Append(" AND"); else _sqlstring.Append(" WHERE");
            _sqlstring.AppendFormat(" {0}={1} ", ItemName, value.ToString());
            ItemCnt++;
        }

        public void Condition(string ItemName, long value)
        {
            if (ItemCnt > 0) _sqlstring.Append(" AND"); else _sqlstring.Append(" WHERE");
            _sqlstring.AppendFormat(" {0}={1} ", ItemName, value.ToString());
            ItemCnt++;
        }

        public void Condition(string ItemName, int value)
        {
            if (ItemCnt > 0) _sqlstring.Append(" AND"); else _sqlstring.Append(" WHERE");
            _sqlstring.AppendFormat(" {0}={1} ", ItemName, value.ToString());
            ItemCnt++;
        }

        public void Condition(string ItemName, string value)
        {
            if (ItemCnt > 0) _sqlstring.Append(" AND"); else _sqlstring.Append(" WHERE");
            _sqlstring.AppendFormat(" {0}='{1}' ", ItemName, value == null ? null : value.Replace("'", "''"));
            ItemCnt++;
        }

        public void Condition(string Condition)
        {
            if (ItemCnt > 0) _sqlstring.Append(" AND "); else _sqlstring.Append(" WHERE ");
            _sqlstring.Append(Condition);
            ItemCnt++;
        }
    }
}
