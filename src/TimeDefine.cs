/*
 * Packs small time and count values into single integers so each can be stored and compared as one
 * field. HourAndMinute keeps a time of day as hours × 100 + minutes in a short. HourAndMinuteRef
 * reads and writes the same encoding inside one 16-bit half of a shared int array. SmallValuePair
 * and 进度值 pack two signed 16-bit values into the high and low halves of a UInt32. SamllDateTime
 * stores a date as whole days after its DATE2000_01_01 base, in a ushort.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using Newtonsoft.Json;

namespace MelraBex
{
    /// <summary>
    /// 小时和分钟结合,放在一个字段中
    /// </summary>
    [Serializable]
    [DebuggerDisplay("{ToString()}")]
    public struct HourAndMinute : IComparer<HourAndMinute>
    {
        /// <summary>
        /// 9:05 is stored as 905 and 14:30 as 1430. Because minutes stay below 100, the numeric
        /// order of m_Data matches the order of times within a day.
        /// </summary>
        private short m_Data;

        #region 比较操作符,用于比较的IComparer,IComparable的接口操作
        /// <summary>
        /// Returns the difference of the encoded values, so the sign gives the order: 1430 against
        /// 905 gives 525.
        /// </summary>
        public int Compare(HourAndMinute objA, HourAndMinute objB)
        {
            return (int)objA.Value - (int)objB.Value;
        }
        public int CompareTo(HourAndMinute objA)
        {
            return (int)Value - (int)objA.Value;
        }

        #endregion
        #region 转换操作符,用于从字符串,24小时小时值,DateTime转换用
        /// <summary>
        /// 用HH:mm格式描述的句子构造此对象，只能用HH:mm格式，这里不检测出错，外面调用的地方检测
        /// </summary>
        /// <param name="value"></param>
        public HourAndMinute(String value)
        {
            // "09:05" splits into "09" and "05". The minutes, 5, are stored first, then 100 × 9 is
            // added to give 905. A string without a colon is read as whole hours, so "7" becomes
            // 700.
            String[] Ref = value.Split(':');
            if (Ref.Length > 1)
                m_Data = (short)Utils.GetObjectIntegerValue(Ref[1]);
            else
                m_Data = 0;
            m_Data = (short)(100 * Utils.GetObjectIntegerValue(Ref[0]) + m_Data);
        }
        /// <summary>
        /// 源格式再这里是数字,物理修改,改为short,为了String构造函数使用
        /// </summary>
        /// <param name="value"></param>
        public HourAndMinute(int value)
        {
            // The int is taken as an already encoded value, so 1430 means 14:30, not 1430 minutes.
            // Values outside the short range wrap when cast.
            this.m_Data = (short)value;
        }
        public HourAndMinute(short value)
        {
            this.m_Data = value;

        }
        public HourAndMinute(short h, short m)
        {
            // h = 8 and m = 45 store 845.
            this.m_Data = (short)(100 * h + m);
        }
        /// <summary>
        /// 用DateTime的小时和分钟构造此对象
        /// </summary>
        /// <param name="value"></param>
        public HourAndMinute(DateTime value)
        {
            this.m_Data = (short)(100 * value.Hour + value.Minute);
        }

        #endregion

        #region 属性
        [JsonIgnore]
        public short Hours
        {
            get
            {
                return (short)(this.m_Data / 100);
            }
            set
            {
                // Keeps the current minutes: with 905 stored, setting Hours to 14 gives 1400 + 5 =
                // 1405.
                this.m_Data = (short)(100 * value + this.m_Data % 100);
            }
        }
        [JsonIgnore]
        public short Minutes
        {
            get
            {
                return (short)(this.m_Data % 100);
            }
            set
            {
                // Keeps the current hours: with 905 stored, setting Minutes to 30 gives 30 + 900 =
                // 930.
                m_Data = (short)(value + (this.m_Data / 100) * 100);
            }
        }
        public short Value
        {
            get
            {
                return this.m_Data;
            }
            set
            {
                this.m_Data = value;
            }
        }
        [JsonIgnore]
        public DateTime DateTime
        {
            get
            {
                // Builds the time on today's date by adding hours and then minutes to midnight, so
                // an hour value of 24 lands on the next day.
                DateTime TempTime = DateTime.Today;
                TempTime = TempTime.AddHours((double)this.Hours);
                TempTime = TempTime.AddMinutes((double)this.Minutes);
                return TempTime;
            }

        }
        #endregion

        #region 公开的方法

        /// <summary>
        /// Accepts hours up to and including 24 and minutes from 0 to 59, and rejects negative
        /// encodings first.
        /// </summary>
        public bool IsValid() { return m_Data >= 0 && Hours <= 24 && Minutes < 60; }
        public DateTime GetDateTime(DateTime dt)
        {
            // Adds to dt including any time it already holds: dt at 10:00 plus a stored 02:30
            // gives 12:30.
            return dt.AddHours((double)this.Hours).AddMinutes((double)this.Minutes);
        }

        #endregion

        #region 比较运算符
        public static bool operator <(HourAndMinute objA, HourAndMinute objB)
        {
            return (objA.Value < objB.Value);
        }
        public static bool operator >(HourAndMinute objA, HourAndMinute objB)
        {
            return (objA.Value > objB.Value);
        }

        /// <summary>
        /// Mixed comparisons with a DateTime look only at its Hour and Minute, ignoring the date
        /// and seconds. So 08:59:59 is earlier than a stored 09:00, while 09:00:30 is neither &lt;
        /// nor &gt; it.
        /// </summary>
        public static bool operator <(DateTime objA, HourAndMinute objB)
        {
            if (objA.Hour < objB.Hours) return true;
            if (objA.Hour == objB.Hours && objA.Minute < objB.Minutes) return true;
            return false;
        }
        public static bool operator >(DateTime objA, HourAndMinute objB)
        {
            if (objA.Hour > objB.Hours) return true;
            if (objA.Hour == objB.Hours && objA.Minute > objB.Minutes) return true;
            return false;
        }
        public static bool operator <(HourAndMinute objA, DateTime objB)
        {
            if (objA.Hours < objB.Hour) return true;
            if (objA.Hours == objB.Hour && objA.Minutes < objB.Minute) return true;
            return false;
        }
        /// <summary>
        /// &lt;= and &gt;= exist only with the HourAndMinute on the left. With 09:00 stored, a
        /// DateTime at 09:00 satisfies both.
        /// </summary>
        public static bool operator <=(HourAndMinute objA, DateTime objB)
        {
            if (objA.Hours < objB.Hour) return true;

            return ((objA.Hours == objB.Hour) && (objA.Minutes <= objB.Minute));
        }
        public static bool operator >(HourAndMinute objA, DateTime objB)
        {
            if (objA.Hours > objB.Hour) return true;
            if (objA.Hours == objB.Hour && objA.Minutes > objB.Minute) return true;
            return false;
        }
        public static bool operator >=(HourAndMinute objA, DateTime objB)
        {
            if (objA.Hours > objB.Hour) return true;
            return ((objA.Hours == objB.Hour) && (objA.Minutes >= objB.Minute));
        }
        #endregion
        #region 其他操作符的重载
        /// <summary>
        /// 将此HourAndMinute对象格式化为Hours : minus
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Invalid encodings, such as 1275 or any negative value, format as an empty string
            // instead of throwing.
            if (this.IsValid())
                return this.Hours.ToString("D2") + ":" + this.Minutes.ToString("D2");
            return "";
        }

        public static implicit operator HourAndMinute(int value)
        {
            // Lets an encoded number such as 1430 be assigned directly where a HourAndMinute is
            // expected; the value is cast to short first.
            return new HourAndMinute((short)value);
        }
        public static implicit operator HourAndMinute(short value)
        {
            return new HourAndMinute(value);
        }
        public static implicit operator HourAndMinute(DateTime value)
        {
            return new HourAndMinute(value);
        }
        #endregion
    }

    [Serializable]
    [DebuggerDisplay("{ToString()}")]
    public class HourAndMinuteRef : IComparer<HourAndMinuteRef>
    {
        /// <summary>
        /// Each int holds two 16-bit time encodings. Several HourAndMinuteRef objects can point at
        /// the same array with different Index values, so a write through one is seen by the
        /// others.
        /// </summary>
        protected int[] _data;
        protected int Index;
        /// <summary>
        /// 得到指定数组的指定二个byte转化后的Int16
        /// </summary>
        /// <param name="ArryIdx">数组索引</param>
        /// <param name="bytIdx">字节索引  0  0</param>
        /// <returns></returns>
        protected Int16 GetInt16(int ArryIdx, int bytIdx)
        {
            // Half 0 is the low 16 bits and half 1 the high 16 bits; any other half reads as 0.
            // For example, for 0x05960385, half 0 is 0x0385 (901, 09:01) and half 1 is 0x0596
            // (1430, 14:30).
            if (bytIdx == 0)
                return (Int16)(_data[ArryIdx] & 0xffff);
            if (bytIdx > 1) return 0;
            int Move = bytIdx * sizeof(Int16) * 8;//其实是16
            return (Int16)((_data[ArryIdx] >> Move) & 0xFFFF);
        }
        /// <summary>
        /// 设置指定数组的指定二个byte转化后的Int16
        /// </summary>
        /// <param name="ArryIdx">数组索引</param>
        /// <param name="bytIdx">字节索引      0      0</param>
        protected void SetInt16(int ArryIdx, int bytIdx, Int16 val)
        {
            if (bytIdx > 1) return;
            int Move = bytIdx * sizeof(Int16) * 8;
            // Clears the target half with the mask, then ORs in val shifted into place, leaving
            // the other half as it was. A half index above 1 writes nothing.
            Int32 mask = (0xffff) << Move;
            Int32 lowTemp = _data[ArryIdx] & (~mask);
            Int32 hightTemp = val << Move;
            _data[ArryIdx] = lowTemp | hightTemp;
        }
        /// <summary>
        /// 得到指定的在以16个Int16作为一个数组单位的单个Int16值
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        private Int16 GetShort(int index)
        {
            // Logical index 4 maps to the low half of _data[2], and index 5 to its high half.
            int ArryIdx = index / 2, ByteIdx;
            if (index % 2 == 0) ByteIdx = 0;
            else ByteIdx = 1;
            return GetInt16(ArryIdx, ByteIdx);
        }
        private void Puthort(int index, Int16 value)
        {
            int ArryIdx = index / 2, ByteIdx;
            if (index % 2 == 0) ByteIdx = 0;
            else ByteIdx = 1;
            SetInt16(ArryIdx, ByteIdx, value);
        }
        /// <summary>
        /// Every read and write goes straight to the shared array; this object keeps no copy of the
        /// time.
        /// </summary>
        private Int16 m_Data
        {
            get { return GetShort(this.Index); }
            set { Puthort(this.Index, value); }
        }
        public int Compare(HourAndMinuteRef objA, HourAndMinuteRef objB)
        {
            return (int)objA.Value - (int)objB.Value;
        }
        public HourAndMinuteRef(int[] data, int index)
        {
            this._data = data;
            this.Index = index;
        }

        public Int16 Hours
        {
            get
            {
                return (Int16)(this.m_Data / 100);
            }
            set
            {
                // Reads the current minutes from the array, combines them with the new hours and
                // writes the result back into the same half, as HourAndMinute does with its own
                // field.
                this.m_Data = (Int16)(100 * value + this.m_Data % 100);
            }
        }
        public Int16 Minutes
        {
            get
            {
                return (Int16)(this.m_Data % 100);
            }
            set
            {
                m_Data = (Int16)(value + (this.m_Data / 100) * 100);
            }
        }
        public Int16 Value
        {
            get
            {
                return this.m_Data;
            }
            set
            {
                this.m_Data = value;
            }
        }
        public DateTime DateTime
        {
            get
            {
                DateTime TempTime = DateTime.Today;
                TempTime = TempTime.AddHours((double)this.Hours);
                TempTime = TempTime.AddMinutes((double)this.Minutes);
                return TempTime;
            }
        }
        public DateTime GetDateTime(DateTime dt)
        {
            return dt.AddHours((double)this.Hours).AddMinutes((double)this.Minutes);
        }
        #region 比较运算符
        public static bool operator <(HourAndMinuteRef objA, HourAndMinuteRef objB)
        {
            return (objA.Value < objB.Value);
        }
        public static bool operator >(HourAndMinuteRef objA, HourAndMinuteRef objB)
        {
            return (objA.Value > objB.Value);
        }
        public static bool operator <(DateTime objA, HourAndMinuteRef objB)
        {
            if (objA.Hour < objB.Hours) return true;
            if (objA.Hour == objB.Hours && objA.Minute < objB.Minutes) return true;
            return false;
        }
        public static bool operator >(DateTime objA, HourAndMinuteRef objB)
        {
            if (objA.Hour > objB.Hours) return true;
            if (objA.Hour == objB.Hours && objA.Minute > objB.Minutes) return true;
            return false;
        }
        public static bool operator <(HourAndMinuteRef objA, DateTime objB)
        {
            if (objA.Hours < objB.Hour) return true;
            if (objA.Hours == objB.Hour && objA.Minutes < objB.Minute) return true;
            return false;
        }
        public static bool operator <=(HourAndMinuteRef objA, DateTime objB)
        {
            if (objA.Hours < objB.Hour) return true;

            return ((objA.Hours == objB.Hour) && (objA.Minutes <= objB.Minute));
        }
        public static bool operator >(HourAndMinuteRef objA, DateTime objB)
        {
            if (objA.Hours > objB.Hour) return true;
            if (objA.Hours == objB.Hour && objA.Minutes > objB.Minute) return true;
            return false;
        }
        public static bool operator >=(HourAndMinuteRef objA, DateTime objB)
        {
            if (objA.Hours > objB.Hour) return true;
            return ((objA.Hours == objB.Hour) && (objA.Minutes >= objB.Minute));
        }
        #endregion
        #region 其他操作符的重载
        /// <summary>
        /// 将此HourAndMinute对象格式化为Hours : minus
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // No validity check is made here, so an encoding such as 1275 prints as 12:75.
            return this.Hours.ToString("D2") + ":" + this.Minutes.ToString("D2");
        }
        #endregion
    }
    /// <summary>
    /// 两个小数放在一个字段中,XX:YY,XX最大为999,YY的最大为99
    /// </summary>
    [Serializable]
    [DebuggerDisplay("{ToString()}")]
    public struct SmallValuePair
    {
        /// <summary>
        /// The high 16 bits hold ValueA and the low 16 bits hold ValueB. Both read back as signed
        /// shorts, so 0xFFFF in a half reads as -1.
        /// </summary>
        private UInt32 m_Data;
        public int ValueA
        {
            get
            {
                return (short)(this.m_Data >> 16);
            }
            set
            {
                // Keeps ValueB and shifts the new value into the top half; bits of value above the
                // lowest 16 are shifted out of the 32-bit result.
                m_Data = (m_Data & 0xFFFF) | (UInt32)(value << 16);
            }
        }
        public int ValueB
        {
            get
            {
                return (short)(this.m_Data & 0xFFFF);
            }
            set
            {
                this.m_Data = (this.m_Data & 0xFFFF0000) | (UInt32)((int)value & 0xFFFF);
            }
        }

        public SmallValuePair(String value)
        {
            // "12:34" gives ValueA 12 and ValueB 34, stored as 12 × 65536 + 34 = 786466. A missing
            // second part leaves ValueB at 0.
            String[] Ref = value.Split(':');
            Int16 miute;
            if (Ref.Length > 1)
                miute = (Int16)Utils.GetObjectIntegerValue(Ref[1]);
            else
                miute = 0;
            Int16 hour = (Int16)Utils.GetObjectIntegerValue(Ref[0]);
            m_Data = (UInt32)((hour << 16) | (miute & 0xFFFF));
        }
        public SmallValuePair(UInt32 value)
        {
            m_Data = value;
        }
        public SmallValuePair(Int32 A, Int32 B)
        {
            Int16 a = (Int16)A;
            Int16 b = (Int16)B;
            m_Data = (UInt32)((a << 16) | (b & 0xFFFF));
        }
        public static implicit operator SmallValuePair(UInt32 value) { return new SmallValuePair(value); }
        public UInt32 Value
        {
            get
            {
                return this.m_Data;
            }
            set
            {
                this.m_Data = value;
            }
        }
        #region 比较运算符
        /// <summary>
        /// Compares the raw UInt32, so when both halves are non-negative, order is by ValueA first
        /// and then by ValueB.
        /// </summary>
        public static bool operator <(SmallValuePair objA, SmallValuePair objB)
        {
            return (objA.Value < objB.Value);
        }
        public static bool operator >(SmallValuePair objA, SmallValuePair objB)
        {
            return (objA.Value > objB.Value);
        }
        #endregion
        #region 其他操作符的重载
        /// <summary>
        /// 将此对象格式化为ValueA : ValueB
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // D2 pads to at least two digits, so ValueA 5 and ValueB 7 print as 05:07; larger
            // numbers print in full.
            return ValueA.ToString("D2") + ":" + ValueB.ToString("D2");
        }
        #endregion
    }
    [Serializable]
    [DebuggerDisplay("{ToString()}, 进度={进度}")]
    public struct 进度值
    {
        /// <summary>
        /// Same layout as SmallValuePair: 须完成 in the high 16 bits and 已完成 in the low 16 bits, each
        /// read as a signed short.
        /// </summary>
        private UInt32 m_Data;
        public int 须完成
        {
            get
            {
                return (short)(this.m_Data >> 16);
            }
            set
            {
                m_Data = (m_Data & 0xFFFF) | (UInt32)(value << 16);
            }
        }
        public int 已完成
        {
            get
            {
                return (short)(this.m_Data & 0xFFFF);
            }
            set
            {
                this.m_Data = (this.m_Data & 0xFFFF0000) | (UInt32)((int)value & 0xFFFF);
            }
        }

        /// <summary>
        /// Parses "须完成:已完成", so "10:3" means 10 required and 3 done.
        /// </summary>
        public 进度值(String value)
        {
            String[] Ref = value.Split(':');
            Int16 miute;
            if (Ref.Length > 1)
                miute = (Int16)Utils.GetObjectIntegerValue(Ref[1]);
            else
                miute = 0;
            Int16 hour = (Int16)Utils.GetObjectIntegerValue(Ref[0]);
            m_Data = (UInt32)((hour << 16) | (miute & 0xFFFF));
        }
        public 进度值(UInt32 value)
        {
            m_Data = value;
        }
        public 进度值(Int32 A, Int32 B)
        {
            Int16 a = (Int16)A;
            Int16 b = (Int16)B;
            m_Data = (UInt32)((a << 16) | (b & 0xFFFF));
        }
        /// <summary>
        /// 得到未完成的数字
        /// </summary>
        public int 未完成
        {
            get
            {
                // If more is recorded as done than required, this getter also lowers 已完成 to 须完成
                // before returning 0. With 10 required and 12 done, it stores 10 done.
                var val = 须完成 - 已完成;
                if (val < 0) { 已完成 = 须完成; return 0; }
                return 须完成 - 已完成;
            }
        }
        /// <summary>
        /// 得到进度百分比
        /// </summary>
        public decimal 进度
        {
            get
            {
                // Nothing required counts as complete. Otherwise 1 of 3 done gives 33.33, rounded
                // to two decimals.
                if (须完成 == 0) return 100;
                return Math.Round((Decimal)已完成 * 100 / 须完成, 2);
            }
            set
            {
                // Turns a percentage back into a done count, truncating. 50 with 须完成 8 sets 已完成 to
                // 4, while 33.33 with 3 sets 0, since 0.9999 truncates to 0.
                已完成 = (int)((value * 须完成) / 100);
            }
        }
        public static implicit operator 进度值(UInt32 value) { return new 进度值(value); }
        public UInt32 Value
        {
            get
            {
                return this.m_Data;
            }
            set
            {
                this.m_Data = value;
            }
        }
        #region 比较运算符
        public static bool operator <(进度值 objA, 进度值 objB)
        {
            return (objA.Value < objB.Value);
        }
        public static bool operator >(进度值 objA, 进度值 objB)
        {
            return (objA.Value > objB.Value);
        }
        #endregion
        #region 其他操作符的重载
        /// <summary>
        /// 将此对象格式化为须完成 : 已完成
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return 须完成.ToString("D2") + ":" + 已完成.ToString("D2");
        }
        #endregion
    }

    [Serializable]
    [DebuggerDisplay("{DateTime.ToString()}")]
    public struct SamllDateTime : IComparer<SamllDateTime>
    {
        /// <summary>
        /// Day zero of the stored day count; every stored value is a whole number of days after
        /// this base.
        /// </summary>
        static public readonly DateTime DATE2000_01_01 = new DateTime(2000, 1, 1, 0, 0, 0);
        static public readonly DateTime DATE1900_01_01 = new DateTime(1900, 1, 1, 0, 0, 0);
        /// <summary>
        /// Whole days after DATE2000_01_01; no time of day is kept.
        /// </summary>
        ushort m_Data;
        static public readonly SamllDateTime MinValue = new SamllDateTime(new DateTime(2000, 1, 1, 0, 0, 0));
        /// <summary>
        /// MaxValue is built from a value with 23:59, but only the day is stored, so converting it
        /// back gives that day at midnight.
        /// </summary>
        static public readonly SamllDateTime MaxValue = new SamllDateTime(new DateTime(2079, 6, 6, 23, 59, 0));
        #region 比较运算符
        /// <summary>
        /// Difference of the two day counts, so the sign orders the dates: 10 and 3 give 7.
        /// </summary>
        public int Compare(SamllDateTime objA, SamllDateTime objB)
        {
            return (int)objA.Value - (int)objB.Value;
        }
        public int CompareTo(SamllDateTime objA)
        {
            return (int)Value - (int)objA.Value;
        }
        #endregion
        #region 转换函数


        public SamllDateTime(ushort dt)
        {
            this.m_Data = dt;
        }
        /// <summary>
        /// 有时间数据构造时间,可以比较的字段型
        /// </summary>
        /// <param name="dt"></param>
        public SamllDateTime(DateTime dt)
        {
            this.m_Data = SamllDateTime.DateTimeToInt(dt);
        }
        /// <summary>
        /// 从短日期得到DateTime
        /// </summary>
        public DateTime DateTime
        {
            get { return SamllDateTime.IntToDateTime(this.m_Data); }
            set { m_Data = DateTimeToInt(value); }
        }
        /// <summary>
        /// 短日期的实际数据
        /// </summary>
        public ushort Value
        {
            get { return m_Data; }
            set { m_Data = value; }
        }

        public string ToString(string fmt) { return DateTime.ToString(fmt); }
        public static ushort DateTimeToInt(DateTime dt)
        {
            // TotalDays is fractional and the cast truncates it, so the time of day is dropped: a
            // moment one and a half days after the base stores 1. Earlier dates are clamped to 0
            // by Math.Max.
            return (ushort)Math.Max(0, (dt - SamllDateTime.DATE2000_01_01).TotalDays);
        }
        public static DateTime IntToDateTime(ushort v)
        {
            DateTime tm = SamllDateTime.DATE2000_01_01;
            // Starts from the midnight base and adds v whole days, so the result is always at
            // midnight.
            tm = new DateTime(tm.Ticks);
            tm = tm.AddDays(v);
            return tm;
        }
        /// <summary>
        /// An int or short is taken as a raw day count, not a date; negative values wrap when cast
        /// to ushort.
        /// </summary>
        public static implicit operator SamllDateTime(int value) { return new SamllDateTime((ushort)value); }
        public static implicit operator SamllDateTime(short value) { return new SamllDateTime((ushort)value); }
        public static implicit operator DateTime(SamllDateTime value) { return value.DateTime; }
        public static implicit operator SamllDateTime(DateTime value) { return new SamllDateTime(value); }
        public static SamllDateTime Today
        {
            // Today's date as a day count, built through the DateTime constructor, so it is
            // clamped to 0 if the clock is earlier than the base.
            get { return new SamllDateTime(DateTime.Today); }
        }
        public static SamllDateTime FromDateTime(DateTime dt)
        {
            return new SamllDateTime(dt);
        }
        #endregion

    }
}
