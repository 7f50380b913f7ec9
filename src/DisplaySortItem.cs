/*
 * Wraps a text value as a sort key whose stored type is picked at construction: Number and
 * DateTime parse the text once, any other type keeps the string. CompareTo orders by data type
 * first and compares keys only between items of the same type, so items of mixed types group by
 * enum order rather than by value. Parse failures become fixed fallbacks (zero, or
 * FormDataList.INVALIDDATETIME) instead of exceptions.
 */
using System;
using System.Web;
using System.Web.Security;

namespace MelraBex
{
    public class DisplaySortItem
    {
        /// <summary>
        /// Boxed double, DateTime or string to match m_DataType; the typed properties below unbox
        /// it and throw InvalidCastException when read as the wrong kind.
        /// </summary>
        public object m_SortKey;
        private SortItemDataTypeEnum m_DataType;

        public DateTime DateTimeValue
        {
            get { return (DateTime)m_SortKey; }
        }
        public double NumberValue
        {
            get { return (double)m_SortKey; }
        }
        public string TextValue
        {
            get { return (string)m_SortKey; }
        }
        public DisplaySortItem(string text, SortItemDataTypeEnum datatype)
        {
            m_DataType = datatype;
            if (m_DataType == SortItemDataTypeEnum.Number)
            {
                m_SortKey = DisplaySortItem.GetTextNumberValue(text);
            }
            else if (m_DataType == SortItemDataTypeEnum.DateTime)
            {
                m_SortKey = DisplaySortItem.GetTextDateTimeValue(text);
            }
            else
            {
                m_SortKey = text;
            }
        }
        /// <summary>
        /// Access text in DateTime object
        /// </summary>
        public static DateTime GetTextDateTimeValue(string text)
        {
            try
            {
                // DateTime.Parse uses the current culture, so the same text can parse differently,
                // or fail and fall back, on servers with other culture settings.
                return DateTime.Parse(text);
            }
            catch (Exception)
            {
                return FormDataList.INVALIDDATETIME;
            }
        }
        /// <summary>
        /// Access number in Text
        /// </summary>
        public static double GetTextNumberValue(string text)
        {
            try
            {
                return Convert.ToDouble(text);
            }
            catch (Exception)
            {
                return 0;
            }
        }
        public virtual int CompareTo(DisplaySortItem obj)
        {
            // A null obj throws here, because this check sits outside the try block below.
            if (m_DataType != obj.m_DataType)
            {
                // Items of different types order by the enum's underlying value, whatever their
                // keys hold.
                return m_DataType.CompareTo(obj.m_DataType);
            }
            try
            {
                if (m_DataType == SortItemDataTypeEnum.Number)
                {
                    double v = NumberValue;
                    return v.CompareTo(obj.NumberValue);
                }
                if (m_DataType == SortItemDataTypeEnum.DateTime)
                {
                    return DateTimeValue.CompareTo(obj.DateTimeValue);
                }
                // Ordinal comparison goes by UTF-16 code unit, so uppercase 'Z' (0x5A) sorts
                // before lowercase 'a' (0x61).
                return String.CompareOrdinal(this.TextValue, obj.TextValue);
            }
            catch(Exception)
            {
                // A failed cast reports the two items as equal instead of aborting the sort.
                return 0;
            }
        }
    }
}
