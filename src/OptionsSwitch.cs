/*
 * Three bit-flag holders of 32, 64 and 8 bits each wrap one Options number. They let callers test
 * a mask, or read, set and clear one bit by index. Implicit conversions to and from plain integers
 * let them stand in for numbers, which is how ContentCacheKey gets an int for its key string.
 * ToString prints the value in binary for the debugger display.
 */
using System;

namespace MelraBex
{
    [Serializable]
    [System.Diagnostics.DebuggerDisplay("{ToString()}")]  
    public class  OptionsSwitch 
    {
        /// <summary>
        /// With the parameterless constructor this is 0, meaning no flags are set.
        /// </summary>
        public UInt32 Options  { get; set; }
        public OptionsSwitch(UInt32 options)
        {
            Options = options;
        }

        public OptionsSwitch(int options)
        {
            // Casting int to uint keeps the bit pattern, so -1 becomes all 32 bits set.
            Options = (uint)options;
        }

        public OptionsSwitch()
        {
        }

        /// <summary>
        /// Returns true if any bit of the mask is set, not only when all of them are. Options
        /// 0b0101 with mask 0b0110 gives true.
        /// </summary>
        public bool IsOptionOn(UInt32 flage)
        {
            if ((Options & flage) == 0)
                return false;
            return true;
        }

        public bool GetFlag(int BitIdx  )
        {
            // BitIdx counts bits from 0, so index 3 gives the mask 8. C# uses only the low five
            // bits of a 32-bit shift count, so index 33 acts as index 1.
            UInt32 flag = ((UInt32)1 << BitIdx);
            if ((Options & flag) > 0)
                return true;
            return false;
        }

        public void SetFlag(int BitIdx)
        {
            UInt32 flag = ((UInt32)1 << BitIdx);
            Options |= flag;
        }


        public void CleanFlag(int BitIdx)
        {
            UInt32 flag = ((UInt32)1 << BitIdx);
            // Clearing ANDs with the complement of the mask. Options 0b1011 with index 1 becomes
            // 0b1001.
            Options &= ~flag;
        }

        public static implicit operator OptionsSwitch(int value)
        {
            return new OptionsSwitch(value);
        }

        public static implicit operator OptionsSwitch(UInt32 value)
        {
            return new OptionsSwitch(value);
        }

        public static implicit operator UInt32(OptionsSwitch value)
        {
            return value.Options;
        }

        public static implicit operator int(OptionsSwitch value)
        {
            // The cast keeps the bits, so a value with bit 31 set reads as a negative int.
            return (int)value.Options;
        }

        public override string ToString()
        {
            // Widening to Int64 first makes bit 31 print as a digit instead of a sign. Leading
            // zeros are dropped, so 5 prints as 101.
            return Convert.ToString((Int64)Options, 2);
        }
    }

    [Serializable]
    [System.Diagnostics.DebuggerDisplay("{ToString()}}")]  
    public class OptionsSwitchEx
    {
        public UInt64 Options { get; set; }
        public OptionsSwitchEx(Int64 options)
        {
            Options = (UInt64)options;
        }

        public OptionsSwitchEx(UInt64 options)
        {
            Options = options;
        }

        public OptionsSwitchEx()
        {
        }

        public bool IsOptionOn(UInt64 flage)
        {
            if ((Options & flage) == 0)
                return false;
            return true;
        }

        public bool GetFlag(int BitIdx)
        {
            // For a 64-bit shift, C# uses the low six bits of the count, so index 64 acts as index
            // 0.
            UInt64 flag = ((UInt64)1 << BitIdx);
            if ((Options & flag) > 0)
                return true;
            return false;
        }

        public void SetFlag(int BitIdx)
        {
            UInt64 flag = ((UInt64)1 << BitIdx);
            Options |= flag;
        }


        public void CleanFlag(int BitIdx)
        {
            UInt64 flag = ((UInt64)1 << BitIdx);
            Options &= ~flag;
        }

        public static implicit operator OptionsSwitchEx(Int64 value)
        {
            return new OptionsSwitchEx(value);
        }

        public static implicit operator OptionsSwitchEx(UInt64 value)
        {
            return new OptionsSwitchEx(value);
        }

        public static implicit operator UInt64(OptionsSwitchEx value)
        {
            return value.Options;
        }

        public static implicit operator Int64(OptionsSwitchEx value)
        {
            return (Int64)value.Options;
        }

        public override string ToString()
        {
            // When bit 63 is set, the Int64 is negative, and Convert prints its 64-digit
            // two's-complement form.
            return Convert.ToString((Int64)Options, 2);
        }
    }

    [Serializable]
    [System.Diagnostics.DebuggerDisplay("{ToString()}}")]  
    public class OptionsSwitchByte 
    {
        public Byte Options { get; set; }
        public OptionsSwitchByte(Byte options)
        {
            Options = options;
        }

        public OptionsSwitchByte(int options)
        {
            Options = (byte)options;
        }

        public OptionsSwitchByte()
        {
        }

        public bool IsOptionOn(Byte flage)
        {
            if ((Options & flage) == 0)
                return false;
            return true;
        }

        public bool GetFlag(int BitIdx)
        {
            // The shifted int is truncated to a byte, so indexes 8 to 31 give the mask 0, and
            // GetFlag returns false for them.
            Byte flag = (byte) (1   << BitIdx);
            if ((Options & flag) > 0)
                return true;
            return false;
        }

        public void SetFlag(int BitIdx)
        {
            UInt32 flag =   (UInt32)1  << BitIdx;
            // The mask is built as 32 bits and then truncated, so an index above 7 leaves Options
            // unchanged here and in CleanFlag.
            Options |= (byte)flag;
        }

        public void CleanFlag(int BitIdx)
        {
            UInt32 flag =   (UInt32)1 << BitIdx;
            Options &= (byte)~flag;
        }

        public static implicit operator OptionsSwitchByte(int value)
        {
            return new OptionsSwitchByte(value);
        }

        public static implicit operator OptionsSwitchByte(Byte value)
        {
            return new OptionsSwitchByte(value);
        }

        public static implicit operator Byte(OptionsSwitchByte value)
        {
            return value.Options;
        }

        public override string ToString()
        {
            // Convert has a byte overload, so no widening is needed. The value 6 prints as 110.
            return Convert.ToString(Options, 2);
        }
    }
}
