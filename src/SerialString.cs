/*
 * Joins values into one comma-separated string and counts how many were added.
 */
using System;
using System.Text;
using System.Diagnostics;

namespace MelraBex
{
    [Serializable()]
    [DebuggerDisplay("Length={Length}, Count={Count}")]
    public class SerialString
    {
        public int Length
        {
            get
            {
                return builder.Length;
            }
        }

        private int _count = 0;
        public int Count
        {
            get
            {
                return _count;
            }
        }

        StringBuilder builder = new StringBuilder();

        public void Add(string text)
        {
            // The comma depends on Count, so Add("") followed by Add("a")
            // gives ",a" with Count 2.
            if (_count > 0)
            {
                builder.Append(",");
            }
            builder.Append(text);
            _count++;
        }

        /// <summary>
        /// Overrides object.ToString, so a call through an object reference
        /// returns the list.
        /// </summary>
        public override string ToString()
        {
            return builder.ToString();
        }

        public void Add(int val)
        {
            Add(val.ToString());
        }

        public void Add(Int64 val)
        {
            Add(val.ToString());
        }

        public void Add(Decimal val)
        {
            Add(val.ToString());
        }

        public void Add(string fmt, params object[] val)
        {
            Add(string.Format(fmt, val));
        }
    }
}
