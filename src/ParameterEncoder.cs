/*
 * Base for parameter objects that hold all values in one string list and one integer list and pack
 * both into one text code. GetCode writes a six-character header followed by the encoded integers
 * and the encoded strings. SetCode reverses this and assigns the decoded lists only after both
 * blocks decode. Subclasses map properties to slot numbers through the Get/SetFlag helpers, which
 * return defaults for missing slots and grow the lists on write.
 */
using System;
using System.Linq;
using System.Collections.Generic;

namespace MelraBex
{
    //用于传递参数的类，所有的参数必会按指定的两个类型进行存储
    public abstract class ParameterEncoder
    {
        /// <summary>
        /// Public, so callers can index slots directly; SetCode replaces both references instead of
        /// editing the lists.
        /// </summary>
        public List<string> _data;
        public List<int> _IntArry;
        public ParameterEncoder()
        {
            _data = new List<string>();
            _IntArry = new List<int>();
        }

        public ParameterEncoder(string txt) : this()
        {
            SetCode(txt);
        }

        /// <summary>
        /// XmlSerializer skips this property, so the code text isn't written alongside the public
        /// lists.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public virtual string CodeData
        {
            get { return GetCode(); }
            set { SetCode(value); }
        }

        public string GetCode()
        {
            try
            {
                if (_IntArry.Count == 0 && _data.Count == 0) return "";//如果输入的字符串是空的直接返回
                string IntStr = ByteHelper.IntArrayEncode(_IntArry.ToArray());//对IntArry进行编码
                string FeildStr = ByteHelper.StringArrayEncoder(_data);//对Feild进行编码
                // With the 6-character header this equals the final text length; only its
                // remainder mod 50 is stored as a check.
                int CurCheckCode = IntStr.Length + FeildStr.Length + 6;//按现在外文的长度计算
                // Layout: '!', check char, integer-block length as length/64 and length%64,
                // integer count, string count, then both blocks. Example: blocks of 70 and 30
                // characters give total 106, check 6, and length chars for 1 and 6.
                return "!" + Utils.ToPELNEDORBase64(CurCheckCode % 50) + Utils.ToPELNEDORBase64(IntStr.Length / 64) + Utils.ToPELNEDORBase64(IntStr.Length % 64) + Utils.ToPELNEDORBase64(_IntArry.Count) + Utils.ToPELNEDORBase64(_data.Count) + IntStr + FeildStr;
            }
            catch (Exception exp)
            {
                // Errors are logged and "" is returned, which SetCode rejects.
                DataProcessorsBase.DumpError(exp);
            }
            return "";
        }

        /// <summary>
        /// Returns false for empty text, a missing '!', a failed length check or any exception; the
        /// current lists stay unchanged in each of these cases.
        /// </summary>
        public bool SetCode(string text)
        {
            if (string.IsNullOrEmpty(text)) return false;
            try
            {
                if (text[0] == '!' && text.Length > 3)
                {
                    int CurCheckCode = Utils.FromPELNEDORBase64(text[1]);
                    if (CurCheckCode != text.Length % 50) return false;
                    // Example: header digits 1 and 6 give an integer block of 70 characters.
                    CurCheckCode = Utils.FromPELNEDORBase64(text[2]) * 64 + Utils.FromPELNEDORBase64(text[3]);//获取Bytes的长度
                    var TempStr = Utils.FromPELNEDORBase64(text[4]); //获取IntArry的长度


                    // The integer block starts right after the 6-character header; the string
                    // block is everything after it.
                    var NewIntArry = ByteHelper.IntArrayDecode(text.Substring(6, CurCheckCode), TempStr).ToList();
                    TempStr = Utils.FromPELNEDORBase64(text[5]);
                    var NewData = ByteHelper.StringArrayDecoder(text.Substring(6 + CurCheckCode));
                    _IntArry = NewIntArry;
                    _data = NewData;
                    return true;
                }
            }
            catch (Exception exp)
            {

            }
            return false;
        }

        /// <summary>
        /// A null list or missing slot gives FormDataList.DATE1900_01_01 instead of throwing.
        /// </summary>
        protected DateTime GetFlagDateTime(int index)
        {
            if (_data != null && index < _data.Count)
                return Utils.GetObjectDateTimeValue(_data[index]);
            else
                return FormDataList.DATE1900_01_01;
        }

        /// <summary>
        /// Returns "" for a missing slot or a null entry, never null.
        /// </summary>
        protected string GetFlagString(int index)
        {
            if (_data != null && index < _data.Count)
            {
                if (_data[index] == null) return "";
                else return _data[index];
            }
            else
                return "";
        }

        protected int GetFlagInt(int index)
        {
            if (_IntArry != null && index < _IntArry.Count)
            {
                return (_IntArry[index]);
            }
            else
                return 0;
        }

        /// <summary>
        /// Any non-zero value is true; missing slots are false.
        /// </summary>
        protected bool GetFlagBool(int index)
        {
            if (_IntArry != null && index < _IntArry.Count)
            {
                return (_IntArry[index] != 0) ? true : false;
            }
            else
                return false;
        }

        protected void SetFlag(int index, bool data)
        {
            SetFlag(index, ((data == true) ? 1 : 0));
        }

        /// <summary>
        /// Dates go into the string list as DateTime.ToString text, so reading them back depends on
        /// parsing that same format.
        /// </summary>
        protected void SetFlag(int index, DateTime data)
        {
            SetFlag(index, data.ToString());
        }

        /// <summary>
        /// Pads with 0 up to index, then appends or overwrites. Example: with 2 ints, SetFlag(5, 9)
        /// adds zeros at 2, 3, 4 and then 9 at 5.
        /// </summary>
        public void SetFlag(int index, int data)
        {
            while (index > _IntArry.Count)
            {
                _IntArry.Add(0);
            }
            if (index == _IntArry.Count)
            {
                _IntArry.Add(data);
            }
            else
                _IntArry[index] = data;
        }

        /// <summary>
        /// Same growth rule as the integer version, padding with empty strings.
        /// </summary>
        public void SetFlag(int index, string data)
        {
            while (index > _data.Count)
            {
                _data.Add("");
            }
            if (index == _data.Count)
            {
                _data.Add(data);
            }
            else
                _data[index] = data;
        }

        /// <summary>
        /// The Ajax-named helpers forward unchanged to the Flag helpers.
        /// </summary>
        protected string GetAjaxFlagString(int index)
        {
            return GetFlagString(index);
        }

        protected bool GetAjaxFlagBool(int index)
        {
            return GetFlagBool(index);
        }

        protected DateTime GetAjaxFlagDateTime(int index)
        {
            return GetFlagDateTime(index);
        }

        protected int GetAjaxFlagInt(int index)
        {
            return GetFlagInt(index);
        }

        protected void SetAjaxFlag(int index, int data)
        {
            SetFlag(index, data);
        }

        protected void SetAjaxFlag(int index, bool data)
        {
            SetFlag(index, data);
        }

        protected void SetAjaxFlag(int index, DateTime data)
        {
            SetFlag(index, data);
        }

        protected void SetAjaxFlag(int index, string data)
        {
            SetFlag(index, data);
        }
    }
}
