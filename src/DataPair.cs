/*
 * A serializable pair of key and value strings, with a parser that splits text at the first
 * separator character after any leading whitespace.
 */
using System;
using System.Web;

namespace MelraBex
{
    [Serializable()]
    [System.Diagnostics.DebuggerDisplay("Key={Key}, Value={Value}")]
    public class DataPair
    {
        public DataPair(string k, string v)
        {
            Key = k;
            Value = v;
        }
        public DataPair()
        {
        }
        public string  Key { get; set; }
        public string  Value { get; set; }

        public override string ToString()
        {
            if (Value != null)
                return  Value;
            return "";
        }
        /// <summary>
        /// Skips leading characters up to space, splits at the first c, and trims the ends of both
        /// parts. Example: "  name = value " with '=' gives Key "name" and Value "value". If the
        /// separator is at index 0, or absent, the trimmed text becomes the Key and the Value is
        /// empty.
        /// </summary>
        static public DataPair Parse(string text, char c)
        {
            DataPair dp = new DataPair();
            int pos = 0;
            for (; pos < text.Length && text[pos] <= ' ';pos++)
            {
            }
            int spos = text.IndexOf(c, pos);
            if (spos > 0)
            {
                dp.Key = text.Substring(pos, spos - pos).TrimEnd();
                spos++;
                for (; spos < text.Length && text[spos] <= ' '; spos++)
                {
                }
                dp.Value = text.Substring(spos).TrimEnd();
            }
            else
            {
                dp.Key = text.Trim();
                dp.Value = "";
            }

            return dp;
        }
    }
}
