/*
 * Stores a 128-bit flag set as two 64-bit halves: Low holds bit positions 0 to 63 and Hight holds
 * 64 to 127. Bits are set, cleared and tested by position, or tested against a mask given as
 * another OptionBits. A UInt64 converts to OptionBits implicitly, with its bits placed in Low.
 * Ordering treats Hight as the more significant half.
 */
using System;
using System.Diagnostics;

namespace MelraBex
{
    /// <summary>
    /// 位选项值，用于二进制位选表达，128位可以保留为配置信息
    /// </summary>
    [DebuggerDisplay("Hight={Hight},Low={Low}")]
    public class OptionBits : IComparable, IComparable<OptionBits>, IEquatable<OptionBits>
    {
        private UInt64 Hight;
        private UInt64 Low;
        public OptionBits(UInt64 value) { Low = value; Hight = 0; }
        public OptionBits(OptionBits value) { Low = value.Low; Hight = value.Hight; }
        #region 重载
        public int CompareTo(object value)
        {
            return this.Hight != ((OptionBits)value).Hight ? this.Hight.CompareTo(((OptionBits)value).Hight) : this.Low.CompareTo(((OptionBits)value).Low);
        }

        public int CompareTo(OptionBits value)
        {
            return this.Hight != value.Hight ? this.Hight.CompareTo(value.Hight) : this.Low.CompareTo(value.Low);
        }

        public override bool Equals(object obj)
        {
            // Casts without a type check, so an argument of another type throws
            // InvalidCastException, and null throws, instead of returning false.
            return this.Low == ((OptionBits)obj).Low && this.Hight == ((OptionBits)obj).Hight;
        }

        public bool Equals(OptionBits obj)
        {
            return this.Low == obj.Low && this.Hight == obj.Hight;
        }
        public override int GetHashCode()
        {
            // Only Low feeds the hash, so values that differ only in Hight share a hash code but
            // still compare unequal through Equals.
            return this.Low.GetHashCode();
        }

        public TypeCode GetTypeCode()
        {
            return this.Low.GetTypeCode();
        }

        public static implicit operator OptionBits(UInt64 value)
        {
            return new OptionBits(value);
        }
        /// <summary>
        /// True when the two sets share at least one bit; it does not require every bit of obj to
        /// be on. The &amp; operator below returns the same bool rather than a combined bit set.
        /// </summary>
        public bool IsBitOn(OptionBits obj)
        {
            return (Low & obj.Low) != 0 || (Hight & obj.Hight) != 0;
        }
        public static bool operator &(OptionBits objA, OptionBits objB)
        {
            return (objA.Low & objB.Low) != 0 || (objA.Hight & objB.Hight) != 0;
        }

        #endregion
        #region 位操作
        /// <summary>
        /// Positions below 64 clear a bit in Low. From 64 up, 64 is subtracted and the bit is
        /// cleared in Hight, so CleanBit(70) clears bit 6 of Hight. The == 0 and == 64 branches
        /// give the same result as a shift by zero.
        /// </summary>
        public void CleanBit(int bitPos)
        {
            if (bitPos == 0)
            {
                UInt64 one = 1;
                Low &= ~one;
                return;
            }
            if (bitPos < 64)
            {
                UInt64 one = 1;
                one <<= bitPos;
                Low &= ~one;
                return;
            }
            if (bitPos == 64)
            {
                UInt64 one = 1;
                Hight &= ~one;
                return;
            }
            else
            {
                bitPos -= 64;
                UInt64 one = 1;
                one <<= bitPos;
                Hight &= ~one;
            }
        }
        /// <summary>
        /// Mirrors CleanBit: SetBit(3) ORs 8 into Low, and SetBit(64) ORs 1 into Hight.
        /// </summary>
        public void SetBit(int bitPos)
        {
            if (bitPos == 0)
            {
                Low |= 1;
                return;
            }
            if (bitPos < 64)
            {
                UInt64 one = 1;
                one <<= bitPos;
                Low |= one;
                return;
            }
            if (bitPos == 64)
            {
                Hight |= 1;
                return;
            }
            else
            {
                bitPos -= 64;
                UInt64 one = 1;
                one <<= bitPos;
                Hight |= one;
            }
        }
        /// <summary>
        /// 判断位是否开启
        /// </summary>
        /// <param name="bitPos"></param>
        /// <returns></returns>
        public bool IsBitOn(int bitPos)
        {
            if (bitPos == 0)
            {
                return (Low & 0x1) != 0;

            }
            if (bitPos < 64)
            {
                UInt64 one = 1;
                one <<= bitPos;
                return ((Low & one) != 0);
            }
            if (bitPos == 64)
            {
                return ((Hight & 0x1) != 0);
            }
            // Positions of 128 or more fall through to false here.
            if (bitPos < 128)
            {
                bitPos -= 64;
                UInt64 one = 1;
                one <<= bitPos;
                return ((Hight & one) != 0);
            }
            return false;
        }
        /// <summary>
        /// 判断是否全部为关闭
        /// </summary>
        /// <returns></returns>
        public bool IsAllOff()
        {
            if (Low == 0 && Hight == 0) return true;
            return false;
        }
        /// <summary>
        /// 判断是否全部开启
        /// </summary>
        /// <returns></returns>
        public bool IsAllOn()
        {
            // Requires all 128 bits to be set. A value built from UInt64.MaxValue alone has Hight
            // zero, so it is not all on.
            if (Low == UInt64.MaxValue && Hight == UInt64.MaxValue) return true;
            return false;
        }
        #endregion
    }
}
