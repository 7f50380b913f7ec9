/*
 * Splits text at its first dash: "A-B-C" gives FristPart "A" and SecondPart "B-C", text without a
 * dash leaves SecondPart null, and null text throws.
 */
using System;
using System.Diagnostics;

namespace MelraBex
{
    [Serializable()]
    [DebuggerDisplay("FristPart={FristPart}, SecondPart={SecondPart}")]
    public class SplitString
    {
        public string FristPart { get; set; }
        public string SecondPart { get; set; }

        public SplitString(string txt)
        {
            int p = txt.IndexOf("-");
            if (p < 0)
            {
                FristPart = txt;
                return;
            }

            FristPart = txt.Substring(0, p);
            SecondPart = txt.Substring(p + 1);
        }
    }
}
