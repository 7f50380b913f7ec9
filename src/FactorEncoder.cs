/*
 * Packs a fixed number of 32-bit ints into a short text code and back. Subclasses can treat each
 * int as a whole value, as two 16-bit halves, as four bytes or as 32 flag bits. The constructors
 * size _data from the virtual IDSize, and C# dispatches that call to the subclass override even
 * during base construction, so each subclass sets its own slot count. GetCode writes a header of
 * "!" or "!-", a length character and an IDSize character, then ByteHelper's encoding of the ints;
 * GetIntArray checks that header against the text length before decoding.
 */
using System;

namespace MelraBex
{
    public abstract class FactorEncoder
    {
        /// <summary>
        /// SetCode swaps in a whole new array, so any reference to the old array stops tracking
        /// this object.
        /// </summary>
        protected int[] _data;
        protected virtual int IDSize {
            get { return 12; }
        }
        /// <summary>
        /// Half 0 is the low 16 bits and half 1 the high 16 bits; any larger index reads as 0. E.g.
        /// a slot holding 0x00050003 gives 3 for half 0 and 5 for half 1.
        /// </summary>
        protected ushort GetUshort(int ArryIdx, int bytIdx)
        {
            if (bytIdx == 0) return (ushort)(_data[ArryIdx] & 0xFFFF);
            if (bytIdx > 1) return 0;
            int s = bytIdx * 16;
            return (ushort)((_data[ArryIdx] >> s) & 0xFFFF);
        }

        /// <summary>
        /// Clears the chosen half with the mask, then ORs in val, so the other half is kept.
        /// Indexes above 1 are ignored.
        /// </summary>
        protected void SetUshort(int ArryIdx, int bytIdx, ushort val)
        {
            if (bytIdx > 1) return;
            int s = bytIdx * 16;
            int mask = 0xFFFF << s;
            int c = _data[ArryIdx] & ~mask;
            int v = val << s;
            _data[ArryIdx] = c | v;
        }

        /// <summary>
        /// Same halves as GetUshort, but the cast to short makes the result signed, so 0xFFFE reads
        /// as -2.
        /// </summary>
        protected short GetInt16(int ArryIdx, int bytIdx)
        {
            if (bytIdx == 0) return (short)(_data[ArryIdx] & 0xFFFF);
            if (bytIdx > 1) return 0;
            int s = bytIdx * 16;
            return (short)((_data[ArryIdx] >> s) & 0xFFFF);
        }

        protected void SetInt16(int ArryIdx, int bytIdx, short val)
        {
            if (bytIdx > 1) return;
            int s = bytIdx * 16;
            int mask = 0xFFFF << s;
            int c = _data[ArryIdx] & ~mask;
            // The 0xFFFF mask stops sign extension. Without it, a negative val such as -1
            // (0xFFFFFFFF) written to half 0 would also overwrite half 1.
            int v = (val & 0xFFFF) << s;
            _data[ArryIdx] = c | v;
        }

        /// <summary>
        /// Byte 0 is the lowest 8 bits and byte 3 the highest; indexes above 3 are ignored.
        /// </summary>
        protected void SetByte(int ArryIdx, int bytIdx, byte val)
        {
            if (bytIdx > 3) return;
            int s = bytIdx * 8;
            int mask = 0xFF << s;
            int c = _data[ArryIdx] & ~mask;
            int v = val << s;
            _data[ArryIdx] = c | v;
        }

        protected byte GetByte(int ArryIdx, int bytIdx)
        {
            if (bytIdx == 0) return (byte)(_data[ArryIdx] & 0xFF);
            if (bytIdx > 3) return 0;
            int s = bytIdx * 8;
            return (byte)((_data[ArryIdx] >> s) & 0xFF);
        }

 		protected bool GetFlag(int ArryIdx, int BitIdx)
        {
            if(BitIdx > 31) return false;
            int v = _data[ArryIdx];
            return ((v >> BitIdx) & 0x01) != 0;
        }

        protected void SetFlag(int ArryIdx, int BitIdx, bool val)
        {
            if(BitIdx > 31) return;
            // Works in uint so that bit 31 becomes 0x80000000 without a signed shift. The cast
            // back to int keeps the same bits.
            uint mask = ((uint)1 << BitIdx);
            uint v = (uint)_data[ArryIdx];
            if(val)
                v |= mask;
            else
                v &= ~mask;

            _data[ArryIdx] = (int)v;
        }


        public FactorEncoder()
        {
            _data = new int[IDSize];
        }

        /// <summary>
        /// The slots come from rhs through ByteHelper.IntArrayCopy, not from IDSize.
        /// </summary>
        public FactorEncoder(FactorEncoder rhs) {
            _data = ByteHelper.IntArrayCopy(rhs._data);
        }

        /// <summary>
        /// If txt doesn't decode, the zeroed IDSize-long array allocated first stays in place.
        /// </summary>
        public FactorEncoder(string txt) {
            _data = new int[IDSize];
            SetCode(txt);
        }

        /// <summary>
        /// On failure, _data is left as it was and false is returned.
        /// </summary>
        public bool SetCode(string text) {
            int[] data = GetIntArray(text);
            if (data == null) return false;
            _data = data;
            return true;
        }

        public int[] GetIntArray(string text)
        {
            try
            {
                if (text == null || text.Length < 3) return null;
                // Long form: '!-', then a character whose value plus 62 equals the text length,
                // then the IDSize character, with data from index 4. Short form: '!', a character
                // equal to the whole length, the IDSize character, and data from index 3. Anything
                // else returns null.
                if (text[0] == '!' && text[1] == '-' &&
                    62 + Utils.FromCSLNBase64(text[2]) == text.Length)
                {
                    Utils.FromCSLNBase64(text[3]);
                    return ByteHelper.IntArrayDecode(text.Substring(4), IDSize);
                }
                else if(text[0] == '!' &&
                    Utils.FromCSLNBase64(text[1]) == text.Length) 
                {
                    Utils.FromCSLNBase64(text[2]);
                    return ByteHelper.IntArrayDecode(text.Substring(3), IDSize);
                }
            }
            catch (Exception err)
            {
                DataProcessorsBase.DumpError(err, text);
            }
            return null;
        }

        public string GetCode()
        {
            try
            {
                string data = ByteHelper.IntArrayEncode(_data);
                // The header takes three characters. E.g. 40 encoded characters give len1 = 43,
                // which is written as is. 100 characters give 103, which is over 62, so the '-'
                // adds one to make 104, and 104 − 62 = 42 is stored; this matches the check in
                // GetIntArray.
                int len1 = data.Length + 3;
                if (len1 > 62)
                {
                    len1++;
                    return "!-" + Utils.ToCSLNBase64(len1 - 62) + 
                           Utils.ToCSLNBase64(IDSize) + data;
                }
                else return "!" + Utils.ToCSLNBase64(len1) +
                    Utils.ToCSLNBase64(IDSize) + data;
            }
            catch (Exception err)
            {
                DataProcessorsBase.DumpError(err);
            }
            // An empty string marks a failed encode after the error has been logged.
            return "";
        }

        public virtual string PageGUID
        {
            get { return GetCode(); }
            set { SetCode(value); }
        }
    }
}
