using System;
using System.Collections.Generic;
using System.Text;

namespace MelraBex
{
    /// <summary>
    /// URL-safe text forms of the packed page tokens. An int is written 5 bits a character, low
    /// bits first, with a URL-safe 64-character alphabet: 0-31 ends the number, 32-63 means more
    /// follows, so zero costs one character. A string is its UTF-8 bytes in base64url ended by '!'.
    /// </summary>
    public static class ByteHelper
    {
        private const string Digits = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz-_";

        public static int[] IntArrayCopy(int[] src)
        {
            return src == null ? null : (int[])src.Clone();
        }

        public static void IntArrayCopy(int[] src, int[] dst, int count)
        {
            Array.Copy(src, dst, Math.Min(count, Math.Min(src.Length, dst.Length)));
        }

        public static string IntArrayEncode(int[] data)
        {
            StringBuilder sb = new StringBuilder();
            foreach (int n in data)
            {
                uint v = (uint)n;
                while (v >= 32)
                {
                    sb.Append(Digits[32 + (int)(v & 31)]);
                    v >>= 5;
                }
                sb.Append(Digits[(int)v]);
            }
            return sb.ToString();
        }

        public static int[] IntArrayDecode(string text, int size)
        {
            int[] data = new int[size];
            int pos = 0;
            for (int i = 0; i < size && pos < text.Length; i++)
            {
                uint v = 0;
                int shift = 0;
                int d;
                do
                {
                    d = Digits.IndexOf(text[pos++]);
                    if (d < 0)
                    {
                        throw new FormatException("IntArrayDecode: " + text);
                    }
                    v |= (uint)(d & 31) << shift;
                    shift += 5;
                }
                while (d >= 32 && pos < text.Length);
                data[i] = (int)v;
            }
            return data;
        }

        public static string StringArrayEncoder(List<string> list)
        {
            StringBuilder sb = new StringBuilder();
            foreach (string s in list)
            {
                sb.Append(Convert.ToBase64String(Encoding.UTF8.GetBytes(s ?? "")).TrimEnd('=').Replace('+', '-').Replace('/', '_'));
                sb.Append('!');
            }
            return sb.ToString();
        }

        public static List<string> StringArrayDecoder(string text)
        {
            List<string> list = new List<string>();
            string[] parts = text.Split('!');
            for (int i = 0; i < parts.Length - 1; i++)
            {
                string b64 = parts[i].Replace('-', '+').Replace('_', '/');
                b64 = b64.PadRight(b64.Length + (4 - b64.Length % 4) % 4, '=');
                list.Add(Encoding.UTF8.GetString(Convert.FromBase64String(b64)));
            }
            return list;
        }
    }
}
