/*
 * Fixed-slot parameter set over ParameterEncoder's lists: three integer slots and five string
 * slots, each property reading and writing its slot by direct index.
 */
using System.Collections.Generic;

namespace MelraBex
{
    public class LoadHTMLParameter : ParameterEncoder
    {
        /// <summary>
        /// Preallocates 3 zeros and 5 empty strings so every property index exists before any value
        /// is set.
        /// </summary>
        public LoadHTMLParameter()
        {
            _IntArry = new List<int>();
            for (int idx = 0; idx < 3; idx++) _IntArry.Add(0);
            _data = new List<string>();
            for (int idx = 0; idx < 5; idx++) _data.Add("");
        }

        public int Offset
        {
            get { return _IntArry[0]; }
            set { _IntArry[0] = value; }
        }

        public int PageLength
        {
            get { return _IntArry[1]; }
            set { _IntArry[1] = value; }
        }

        /// <summary>
        /// Stored as 1 or 0, and only exactly 1 reads back true, so a decoded 2 reads as false.
        /// </summary>
        public bool KeepTag
        {
            get { return _IntArry[2] == 1; }
            set { _IntArry[2] = value ? 1 : 0; }
        }

        public string PageID
        {
            get { return _data[0]; }
            set { _data[0] = value; }
        }

        public string Holder
        {
            get { return _data[1]; }
            set { _data[1] = value; }
        }

        public string Template
        {
            get { return _data[2]; }
            set { _data[2] = value; }
        }

        public string Target
        {
            get { return _data[3]; }
            set { _data[3] = value; }
        }

        public string TargetTemplate
        {
            get { return _data[4]; }
            set { _data[4] = value; }
        }
    }
}
