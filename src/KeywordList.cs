/*
 * Collects keywords from comma-separated text or other lists and renders them as one sorted,
 * comma-joined string without repeats. Add drops null and empty entries and marks the list
 * unsorted, and ToString sorts through SortList before joining.
 */
namespace MelraBex
{
    using System;
    using System.Collections.Generic;
    using System.Text;

    public class KeywordList : List<string>
    {
        /// <summary>
        /// True only while no entry has been added since the last sort; an empty list counts as
        /// sorted.
        /// </summary>
        private bool m_Sorted = true;

        public KeywordList()
        {
        }

        public KeywordList(string text)
        {
            // Each piece is trimmed and passed through Add, so " a, ,b" keeps only "a" and "b".
            string[] keywords = text.Split(new char[] { ',' });
            for (int i = 0; i < keywords.Length; i++)
            {
                Add(keywords[i].Trim());
            }
            m_Sorted = false;
        }

        public void Combine(KeywordList list)
        {
            for (int i = 0; i < list.Count; i++)
            {
                Add(list[i]);
            }
            m_Sorted = false;
        }

        public new void Add(string text)
        {
            if ((text == null) || (text.Length == 0))
            {
                return;
            }
            base.Add(text);
            m_Sorted = false;
        }

        public new string ToString()
        {
            SortList();
            if (Count == 0)
            {
                return "";
            }
            StringBuilder sb = new StringBuilder();
            string keyword = base[0];
            sb.Append(keyword);
            string keyword1;
            // After sorting, equal keywords sit next to each other, so comparing each one with the
            // last written one drops repeats: ["b","a","b"] sorts to a,b,b and gives "a,b".
            for (int i = 1; i < Count; i++)
            {
                keyword1 = base[i];
                if (keyword1 != keyword)
                {
                    sb.Append(",");
                    sb.Append(keyword1);
                    keyword = keyword1;
                }
            }
            return sb.ToString();
        }

        public void SortList()
        {
            // Skips the sort when nothing has been added since the last one.
            if (m_Sorted)
            {
                return;
            }
            m_Sorted = true;
            Sort();
        }
    }
}
