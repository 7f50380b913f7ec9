/*
 * Defines two exception types and a filter model that tests column values against typed
 * conditions. WebPageException collects source texts and builds its message from them on every
 * read. CacheNotReadyException writes its code and text through SerializationWriter and reads them
 * back in the same order in its deserializing constructor. A Filters instance holds one value,
 * whose data type is fixed by the constructor overload used, and one comparison operator, and
 * IsMathed tests a value against it. ColumnFilter requires every Filters in it to pass for one
 * column, and CacheSearFilter is a list of such column filters.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
namespace MelraBex
{
    /// <summary>
    /// Carries an error code, a text and an optional list of source texts, and overrides Message so
    /// that all of them appear in what is shown.
    /// </summary>
    public class WebPageException : Exception
    {
        public ExceptionErrorCode m_ErrorCode;
        /// <summary>
        /// Stays null until SetErrorSource receives non-null text, and both formatting methods skip
        /// the Script section while it is null.
        /// </summary>
        public StringCollection m_ErrorSource;
        public string m_ErrorMsg;
        /// <summary>
        /// Counts calls to either formatting method, including every read of Message, because
        /// Message calls GetExceptionMessage.
        /// </summary>
        public int m_RetriveCount = 0;

        /// <summary>
        /// The text goes only into m_ErrorMsg, and the parameterless base constructor runs, so
        /// base.Message holds Exception's default text.
        /// </summary>
        public WebPageException(string text, ExceptionErrorCode code)
        {
            m_ErrorMsg = text;
            m_ErrorCode = code;
        }

        /// <summary>
        /// The source goes through SetErrorSource, so a null source leaves m_ErrorSource null.
        /// </summary>
        public WebPageException(string text, string source, ExceptionErrorCode code)
        {
            m_ErrorMsg = text;
            m_ErrorCode = code;
            SetErrorSource(source);
        }


        /// <summary>
        /// Each read rebuilds the string and increments m_RetriveCount, so the result reflects any
        /// source added after construction.
        /// </summary>
        public override string Message
        {
            get
            {
                return this.GetExceptionMessage();
            }
        }



        /// <summary>
        /// Null text is ignored and duplicates are kept. Each call adds one entry, so the "(i):"
        /// numbers in the messages follow the order of the calls.
        /// </summary>
        public void SetErrorSource(string text)
        {
            if (text == null)
                return;

            if (m_ErrorSource == null)
                m_ErrorSource = new StringCollection();

            m_ErrorSource.Add(text);

        }

        /// <summary>
        /// Builds "baseMessage:" plus the base text, then " | " and m_ErrorMsg, then ",
        /// \r\nScript:" and one "(i):text\r\n" per source. For example, sources "a" and "b" give
        /// "Script:(0):a\r\n(1):b\r\n".
        /// </summary>
        public string GetExceptionMessage()
        {
            m_RetriveCount++;
            StringBuilder sb = new StringBuilder();

            sb.Append("baseMessage:");
            // Uses base.Message rather than this.Message, because the overridden property calls
            // back into this method and would recurse without end.
            sb.Append(base.Message);

            sb.Append(" | ");
            sb.Append(this.m_ErrorMsg);
            if (m_ErrorSource != null)
            {
                sb.Append(", \r\nScript:");

                for (int i = 0; i < m_ErrorSource.Count; i++)
                {
                    sb.Append("(");
                    sb.Append(i);
                    sb.Append("):");
                    sb.Append(m_ErrorSource[i]);
                    sb.Append("\r\n");
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Leaves out the base message and instead appends the inner exception's text and the stack
        /// trace in brackets. A null inner exception or stack trace appends nothing, which gives
        /// "[]" for an exception that was never thrown.
        /// </summary>
        public string GetExceptionMessageDetail()
        {
            m_RetriveCount++;
            StringBuilder sb = new StringBuilder();
            sb.Append(this.m_ErrorMsg);
            sb.Append(", ");
            sb.Append(this.InnerException);
            sb.Append("[");
            sb.Append(this.StackTrace);
            sb.Append("]");

            if (m_ErrorSource != null)
            {
                sb.Append(", \r\nScript:");

                for (int i = 0; i < m_ErrorSource.Count; i++)
                {
                    sb.Append("(");
                    sb.Append(i);
                    sb.Append("):");
                    sb.Append(m_ErrorSource[i]);
                    sb.Append("\r\n");
                }
            }
            return sb.ToString();
        }
    }




    /// <summary>
    /// Serializes only its error code and text through the custom writer and reader pair.
    /// </summary>
    [Serializable]
    public class CacheNotReadyException : System.Exception, ISerializable
    {
        public ExceptionErrorCode m_ErrorCode;
        public string m_ErrorMsg;

        public CacheNotReadyException(string text, ExceptionErrorCode code)
        {
            m_ErrorMsg = text;
            m_ErrorCode = code;
        }




        // This method is called when the object is serialized.
        public override void GetObjectData(SerializationInfo info,
            StreamingContext ctxt)
        {
            // Writes the code as an int and then the message, and the deserializing constructor
            // must read the same types in the same order.
            SerializationWriter writer = SerializationWriter.GetWriter();

            writer.Write((int)m_ErrorCode);
            writer.Write(m_ErrorMsg);

            writer.AddToInfo(info);
        }



        // The special constructor is used to deserialize values.
        public CacheNotReadyException(SerializationInfo info,
            StreamingContext ctxt)
        {
            // Restores only the two fields written by GetObjectData, reading the int code before
            // the string in the order they were written.
            SerializationReader reader = SerializationReader.GetReader(info);

            // Use the reader object to set your class fields.
            this.m_ErrorCode = (ExceptionErrorCode)reader.ReadInt32();
            this.m_ErrorMsg = reader.ReadString();
        }

    }







    /// <summary>
    /// One condition on a column, made of a value, the type of that value and an operator, tested
    /// by the two IsMathed overloads.
    /// </summary>
    [Serializable]
    public class Filters
    {
        ///搜索列的具体数值
        public object Value { get; set; }

        ///标记Value是数字类型还是时间类
        public MATCHDATATYPE DataType { get; set; }


        ///标记Value同目标比较的方式：＝,>,<,>=,<=
        public MATCHOPERATES Match { get; set; }



        /// <summary>
        /// Each constructor sets DataType to match the boxed type of Value, so the casts in
        /// IsMathed unbox to the right type. A DateTime filter, for instance, stores DATETIME and a
        /// boxed DateTime.
        /// </summary>
        public Filters(MATCHOPERATES m, DateTime v)
        {
            Match = m;
            DataType = MATCHDATATYPE.DATETIME;
            Value = v;
        }

        public Filters(MATCHOPERATES m, decimal v)
        {
            Match = m;
            DataType = MATCHDATATYPE.DECIMAL;
            Value = v;
        }
        public Filters(MATCHOPERATES m, string v)
        {
            Match = m;
            DataType = MATCHDATATYPE.TEXT;
            Value = v;
        }
        public Filters(MATCHOPERATES m, int v)
        {
            Match = m;
            DataType = MATCHDATATYPE.INTEGER;
            Value = v;
        }


        /// <summary>
        /// Converts the column value with the Utils helper that matches DataType and returns false
        /// as soon as the condition fails. It returns true otherwise, which includes any Match
        /// value that has no case here.
        /// </summary>
        public bool IsMathed(Object ColumnValue, ColumnDefine Coldef)
        {
            switch (Match)
            {
                case MATCHOPERATES.EQUAL:
                    if (DataType == MATCHDATATYPE.DATETIME)
                    {
                        DateTime objsourcecomparer = Utils.GetObjectDateTimeValue(ColumnValue);
                        // A date whose year is below 1900, on either side, makes the filter fail,
                        // so such dates never match under any operator. For example, a column
                        // value that converts to year 1 fails against a filter of 2020-01-01.
                        if (((DateTime)Value).Year < 1900 || objsourcecomparer.Year < 1900 || objsourcecomparer != (DateTime)Value)
                        {
                            return false;
                        }
                    }
                    else if (DataType == MATCHDATATYPE.INTEGER)
                    {
                        if (Utils.GetObjectIntegerValue(ColumnValue) != (int)Value)
                        {
                            return false;
                        }
                    }
                    else if (DataType == MATCHDATATYPE.DECIMAL)
                    {
                        if (Utils.GetObjectDecimalValue(ColumnValue) != (decimal)Value)
                        {
                            return false;
                        }
                    }
                    else
                    {
                        // TEXT comparisons are ordinal and case-sensitive by UTF-16 code unit, so
                        // "B" sorts before "a".
                        if (string.CompareOrdinal(ColumnValue.ToString(), (string)Value) != 0)
                            return false;
                    }
                    break;
                case MATCHOPERATES.GREAT:
                    if (DataType == MATCHDATATYPE.DATETIME)
                    {
                        DateTime objsourcecomparer = Utils.GetObjectDateTimeValue(ColumnValue);
                        if (((DateTime)Value).Year < 1900 || objsourcecomparer.Year < 1900 || objsourcecomparer <= (DateTime)Value)
                            return false;
                    }
                    else if (DataType == MATCHDATATYPE.INTEGER)
                    {
                        if (Utils.GetObjectIntegerValue(ColumnValue) <= (int)Value)
                            return false;
                    }
                    else if (DataType == MATCHDATATYPE.DECIMAL)
                    {
                        if (Utils.GetObjectDecimalValue(ColumnValue) <= (decimal)Value)
                            return false;
                    }
                    else
                    {
                        if (string.CompareOrdinal(ColumnValue.ToString(), (string)Value) <= 0)
                            return false;
                    }
                    break;
                case MATCHOPERATES.GREATorEQUAL:
                    if (DataType == MATCHDATATYPE.DATETIME)
                    {
                        DateTime objsourcecomparer = Utils.GetObjectDateTimeValue(ColumnValue);
                        if (((DateTime)Value).Year < 1900 || objsourcecomparer.Year < 1900 || objsourcecomparer < (DateTime)Value)
                            return false;
                    }
                    else if (DataType == MATCHDATATYPE.INTEGER)
                    {
                        if (Utils.GetObjectIntegerValue(ColumnValue) < (int)Value)
                            return false;
                    }
                    else if (DataType == MATCHDATATYPE.DECIMAL)
                    {
                        if (Utils.GetObjectDecimalValue(ColumnValue) < (decimal)Value)
                            return false;
                    }
                    else
                    {
                        if (string.CompareOrdinal(ColumnValue.ToString(), (string)Value) < 0)
                            return false;
                    }
                    break;
                // Fails only when the column value is greater than Value, so an equal value passes
                // this case.
                case MATCHOPERATES.LESS:
                    if (DataType == MATCHDATATYPE.DATETIME)
                    {
                        DateTime objsourcecomparer = Utils.GetObjectDateTimeValue(ColumnValue);
                        if (((DateTime)Value).Year < 1900 || objsourcecomparer.Year < 1900 || objsourcecomparer > (DateTime)Value)
                            return false;
                    }
                    else if (DataType == MATCHDATATYPE.INTEGER)
                    {
                        if (Utils.GetObjectIntegerValue(ColumnValue) > (int)Value)
                            return false;
                    }
                    else if (DataType == MATCHDATATYPE.DECIMAL)
                    {
                        if (Utils.GetObjectDecimalValue(ColumnValue) > (decimal)Value)
                            return false;
                    }
                    else
                    {
                        if (string.CompareOrdinal(ColumnValue.ToString(), (string)Value) > 0)
                            return false;
                    }
                    break;
                // The pattern cases from PREFIX to ISNULL ignore DataType and compare text,
                // casting Value to string, so they need a filter built with the string constructor
                // or the cast throws.
                case MATCHOPERATES.PREFIX:
                    if (!(ColumnValue).ToString().StartsWith((string)Value))
                        return false;
                    break;
                case MATCHOPERATES.SUFFIX:
                    if (!(ColumnValue).ToString().EndsWith((string)Value))
                        return false;
                    break;
                case MATCHOPERATES.MIDDLE:
                    if (!(ColumnValue).ToString().Contains((string)Value))
                        return false;
                    break;
                case MATCHOPERATES.NOTEQUAL:
                    if (string.CompareOrdinal((ColumnValue).ToString(), (string)Value) == 0)
                        return false;
                    break;
                // The test is reversed here: the column text must appear inside the filter's
                // Value. With a Value of "A,B,C", a column value of "B" passes, and an empty
                // column text passes too because every string contains "".
                case MATCHOPERATES.INCLUDE:
                    if (!((string)Value).Contains((ColumnValue).ToString()))
                        return false;
                    break;
                case MATCHOPERATES.EXCLUDE:
                    if (((string)Value).Contains((ColumnValue).ToString()))
                        return false;
                    break;
                // Passes when the column value's ToString gives an empty string.
                case MATCHOPERATES.ISNULL:
                    if (!String.IsNullOrEmpty((ColumnValue).ToString()))
                        return false;
                    break;
            }
            return true;
        }



        /// <summary>
        /// Works on text that is already a string. Only the EQUAL case has an INTEGER branch, while
        /// GREAT, GREATorEQUAL and LESS give DATETIME and DECIMAL their own comparison and send
        /// everything else to an ordinal string comparison with Value cast to string.
        /// </summary>
        public bool IsMathed(string ColumnValue)
        {
            switch (Match)
            {
                case MATCHOPERATES.EQUAL:
                    if (DataType == MATCHDATATYPE.DATETIME)
                    {
                        DateTime objsourcecomparer = Utils.GetObjectDateTimeValue(ColumnValue);
                        if (((DateTime)Value).Year < 1900 || objsourcecomparer.Year < 1900 || objsourcecomparer != (DateTime)Value)
                            return false;
                    }
                    else if (DataType == MATCHDATATYPE.DECIMAL)
                    {
                        if (Utils.GetObjectDecimalValue(ColumnValue) != (decimal)Value)
                            return false;
                    }
                    else if (DataType == MATCHDATATYPE.INTEGER)
                    {
                        if (Utils.GetObjectIntegerValue(ColumnValue) != (int)Value)
                            return false;
                    }
                    else
                    {
                        if (string.CompareOrdinal(ColumnValue, (string)Value) != 0)
                            return false;
                    }
                    break;
                case MATCHOPERATES.GREAT:
                    if (DataType == MATCHDATATYPE.DATETIME)
                    {
                        DateTime objsourcecomparer = Utils.GetObjectDateTimeValue(ColumnValue);
                        if (((DateTime)Value).Year < 1900 || objsourcecomparer.Year < 1900 || objsourcecomparer <= (DateTime)Value)
                            return false;
                    }
                    else if (DataType == MATCHDATATYPE.DECIMAL)
                    {
                        if (Utils.GetObjectDecimalValue(ColumnValue) <= (decimal)Value)
                            return false;
                    }
                    else
                    {
                        if (string.CompareOrdinal(ColumnValue, (string)Value) <= 0)
                            return false;
                    }
                    break;
                case MATCHOPERATES.GREATorEQUAL:
                    if (DataType == MATCHDATATYPE.DATETIME)
                    {
                        DateTime objsourcecomparer = Utils.GetObjectDateTimeValue(ColumnValue);
                        if (((DateTime)Value).Year < 1900 || objsourcecomparer.Year < 1900 || objsourcecomparer < (DateTime)Value)
                            return false;
                    }
                    else if (DataType == MATCHDATATYPE.DECIMAL)
                    {
                        if (Utils.GetObjectDecimalValue(ColumnValue) < (decimal)Value)
                            return false;
                    }
                    else
                    {
                        if (string.CompareOrdinal(ColumnValue, (string)Value) < 0)
                            return false;
                    }
                    break;
                case MATCHOPERATES.LESS:
                    if (DataType == MATCHDATATYPE.DATETIME)
                    {
                        DateTime objsourcecomparer = Utils.GetObjectDateTimeValue(ColumnValue);
                        if (((DateTime)Value).Year < 1900 || objsourcecomparer.Year < 1900 || objsourcecomparer > (DateTime)Value)
                            return false;
                    }
                    else if (DataType == MATCHDATATYPE.DECIMAL)
                    {
                        if (Utils.GetObjectDecimalValue(ColumnValue) > (decimal)Value)
                            return false;
                    }
                    else
                    {
                        if (string.CompareOrdinal(ColumnValue, (string)Value) > 0)
                            return false;
                    }
                    break;
                case MATCHOPERATES.PREFIX:
                    if (!(ColumnValue).StartsWith((string)Value))
                        return false;
                    break;
                case MATCHOPERATES.SUFFIX:
                    if (!(ColumnValue).EndsWith((string)Value))
                        return false;
                    break;
                case MATCHOPERATES.MIDDLE:
                    if (!(ColumnValue).Contains((string)Value))
                        return false;
                    break;
                case MATCHOPERATES.NOTEQUAL:
                    if (string.CompareOrdinal(ColumnValue, (string)Value) == 0)
                        return false;
                    break;
                case MATCHOPERATES.INCLUDE:
                    if (!((string)Value).Contains((ColumnValue)))
                        return false;
                    break;
                case MATCHOPERATES.EXCLUDE:
                    if (((string)Value).Contains((ColumnValue)))
                        return false;
                    break;
                case MATCHOPERATES.ISNULL:
                    if (!String.IsNullOrEmpty((ColumnValue)))
                        return false;
                    break;

            }
            return true;
        }
    }








    /// <summary>
    /// Holds the conditions for one column and combines them with AND. An empty list matches
    /// everything, because neither loop finds a failing filter.
    /// </summary>
    public class ColumnFilter : List<Filters>
    {
        public ColumnDefine m_ColumnDefine { get; set; }



        /// <summary>
        /// Calls the string overload of each filter and stops at the first one that fails.
        /// </summary>
        public bool IsMathed(string ColumnValue)
        {
            foreach (var item in this)
            {
                if (!item.IsMathed(ColumnValue))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Picks the cell at m_ColumnDefine.m_ColumnNumber from the row, so m_ColumnDefine must be
        /// set first and that index must lie inside itemArray.
        /// </summary>
        public bool IsMathed(Object[] itemArray)
        {

            foreach (var item in this)
            {
                if (!item.IsMathed(itemArray[m_ColumnDefine.m_ColumnNumber], this.m_ColumnDefine))
                    return false;
            }
            return true;
        }
    }





    /// <summary>
    /// A list of per-column filters that adds no members of its own.
    /// </summary>
    public class CacheSearFilter:List<ColumnFilter>
    {

    }



}
