/*
 * Holds one token of an expression (its type, name, a loosely typed value and a priority) with
 * conversions that turn the value into text, numbers, booleans or dates. Each conversion catches
 * its own failure and returns a fallback instead: an empty string, 0, or
 * FormDataList.INVALIDDATETIME. The static IsTrue, IsEmpty and IsObjectMatched apply the same
 * tests to arbitrary objects.
 */
using System;
using System.Diagnostics;

namespace MelraBex
{
    [DebuggerDisplay("Name={m_TokenName}, Value={m_TokenValue}")]
    public class ExpressionItem
    {
        public TOKENTYPE m_TokenType;
        public string m_TokenName;
        /// <summary>
        /// 이건 string 일 수도 컬렉션일 수도 boolean 일 수도 datetime 일 수도 틀림
        /// </summary>
        public object m_TokenValue;
        public int m_Priority;

        public ExpressionItem() { }

        /// <summary>
        /// True only for the five arithmetic tokens PLUS, SUBTRACT, MULTIPLICATION, DIVISION and
        /// REMAINDER.
        /// </summary>
        public bool IsOperators
        {
            get
            {
                if (m_TokenType == TOKENTYPE.PLUS ||
                    m_TokenType == TOKENTYPE.SUBTRACT ||
                    m_TokenType == TOKENTYPE.MULTIPLICATION ||
                    m_TokenType == TOKENTYPE.DIVISION ||
                    m_TokenType == TOKENTYPE.REMAINDER)
                    return true;

                return false;
            }
        }

        /// <summary>
        /// Convert.ToString turns a null value into an empty string. This text feeds IsTrue,
        /// IsFalse, ToDateTime and FuncName.
        /// </summary>
        public string ToString()
        {
            try
            {
                return (string)Convert.ToString(m_TokenValue);
            }
            catch (Exception e)
            {
                return "";
            }
        }

        public double ToDouble()
        {
            try
            {
                return Convert.ToDouble(m_TokenValue);
            }
            catch (Exception e)
            {
                return 0f;
            }
        }

        public int CInt()
        {
            try
            {
                return Convert.ToInt32(ToDouble());
            }
            catch (Exception e)
            {
                return 0;
            }
        }

        /// <summary>
        /// Converts directly, so the string "3.7" fails and yields 0, unlike CInt.
        /// </summary>
        public int ToInteger()
        {
            try
            {
                return Convert.ToInt32(m_TokenValue);
            }
            catch (Exception e)
            {
                return 0;
            }
        }

        public long ToLong()
        {
            try
            {
                return Convert.ToInt64(m_TokenValue);
            }
            catch (Exception e)
            {
                return 0;
            }
        }

        /// <summary>
        /// Matches the text case-insensitively, so a boolean true, whose text is "True", counts.
        /// </summary>
        public bool IsTrue()
        {
            if (ToString().ToUpper() == "TRUE")
                return true;
            return false;
        }

        public bool IsFalse()
        {
            if (ToString().ToUpper() == "FALSE")
                return true;
            return false;
        }

        public bool IsEmpty()
        {
            return IsEmpty(m_TokenValue);
        }

        public static bool IsTrue(object val)
        {
            if (val == null)
                return false;

            if (val.ToString().ToUpper() == "TRUE")
                return true;

            return false;
        }

        /// <summary>
        /// Text that parses as a date is empty only when its year lies outside 1900–2050, as with
        /// "1899-12-31". Text that does not parse is empty only when it is "" or exactly "NULL", so
        /// "null" is not empty.
        /// </summary>
        public static bool IsEmpty(object val)
        {
            if (val == null)
                return true;

            try
            {
                DateTime res = DateTime.Parse(val.ToString());
                if (res.Year < 1900 ||
                    res.Year > 2050)
                    return true;
                return false;
            }
            catch (Exception e)
            {
            }

            string s = val.ToString();
            if (s.Length == 0 ||
                s == "NULL")
                return true;

            return false;
        }

        public static bool IsEmpty(DateTime val)
        {
            try
            {
                if (val.Year < 1900 ||
                    val.Year > 2050)
                    return true;
                return false;
            }
            catch (Exception e)
            {
            }
            return false;
        }


        /// <summary>
        /// Null on either side never matches. Otherwise the value's text is compared with val,
        /// ignoring case.
        /// </summary>
        public static bool IsObjectMatched(object result, string val)
        {
            try
            {

                if (result == null || val == null)
                    return false;

                if (string.Compare(result.ToString(), val,true) == 0)
                    return true;
            }
            catch (Exception e)
            {
            }
            return false;
        }

        public DateTime ToDateTime()
        {
            try
            {
                DateTime dataVal = DateTime.Parse(ToString());
                return dataVal;
            }
            catch (Exception e)
            {
                return FormDataList.INVALIDDATETIME;
            }
        }

        /// <summary>
        /// The value's text in upper case, so function names compare case-insensitively.
        /// </summary>
        public string FuncName
        {
            get
            {
                return ToString().ToUpper();
            }
        }
    }
}
