/*
 * Holds page table rows whose cells come from '|'-separated text, and sorts them by one chosen
 * column. DisplayItemGrid.Sort first builds a sort key for every row from that column's cell, then
 * hands the list to ArrayList.Sort with a GenericComparer. The comparer either defers to the rows'
 * own CompareTo or swaps the operands for descending order. Rows only compare on the keys set by
 * the most recent Sort call.
 */
using System;
using System.Collections.Specialized;
using Newtonsoft.Json;
using System.Collections;
using System.Web.SessionState;

namespace MelraBex
{
    /// <summary>
    /// 页面显示排序表格
    /// </summary>
    public class DisplayItemCollection : IComparable
    {
        /// <summary>
        /// Cell texts in column order, filled only through AppendItems.
        /// </summary>
        StringCollection m_Itemlist;
        public DisplaySortItem m_SortKey;

        public DisplayItemCollection() {
            m_Itemlist = new StringCollection();
        }

        public DisplayItemCollection(string text) {
            m_Itemlist = new StringCollection();
            AppendItems(text);
        }
        
        /// <summary>
        /// Every '|' starts a new cell and empty cells are kept, so "a||b" adds three cells "a",
        /// "", "b". An empty string adds one empty cell, and null text throws.
        /// </summary>
        public void AppendItems(string text ) {
            string[] ls = text.Split('|');
            for (int i = 0; i < ls.Length; i++) {
                m_Itemlist.Add(ls[i]);
            }
        }

        #region IComparable 成员

        public virtual int CompareTo(object obj) {
            DisplayItemCollection friend = (DisplayItemCollection)obj;
            if (m_SortKey == null) {
                return friend.m_SortKey == null ? 0 : -1;
            }
            if (friend.m_SortKey == null) {
                return 1;
            }
            return m_SortKey.CompareTo(friend.m_SortKey);
        }

        /// <summary>
        /// A column at or past Count leaves m_SortKey as it was, so the row keeps whatever key it
        /// held before.
        /// </summary>
        public void SetSortKey(int column, SortItemDataTypeEnum datatype) {
            if (m_Itemlist != null && m_Itemlist.Count > column) {
                m_SortKey = new DisplaySortItem(m_Itemlist[column],datatype);
            }
        }
        #endregion

        /// <summary>
        /// Out-of-range indexes give an empty string rather than throwing.
        /// </summary>
        public string this[int idx] {
            get {
                if (idx < 0 || idx >= m_Itemlist.Count) {
                    return "";
                }
                return m_Itemlist[idx];
            }
        }

        public int Count {
            get { return m_Itemlist.Count; }
        }

    }
    
    /// <summary>
    /// 页面显示表格总表
    /// </summary>
    public class DisplayItemGrid : ArrayList
    {
        public DisplayItemGrid() {
        }

        /// <summary>
        /// Read-only and hides the ArrayList indexer; out-of-range indexes give null instead of
        /// throwing.
        /// </summary>
        public new DisplayItemCollection this[int idx] {
            get {
                if (idx < 0 || idx >= Count) {
                    return null;
                }
                return (DisplayItemCollection)base[idx];
            }
        }
        
        /// <summary>
        /// Keys must be refreshed on every row before sorting, because CompareTo reads only
        /// m_SortKey. ArrayList.Sort is not stable, so rows with equal keys may change order.
        /// </summary>
        public void Sort(int column, SortItemDataTypeEnum datatype, SortOrderEnum sortorder) {
            for (int i = 0; i < Count; i++) {
                this[i].SetSortKey(column, datatype);
            }
            GenericComparer comparer = new GenericComparer();
            comparer.SortOrder = sortorder;
            Sort(comparer);
        }
    }

    /// <summary>
    /// 默认两个item之间的file做为主关键ID
    /// </summary>
    public class GenericComparer: IComparer {

        SortOrderEnum _SortOrder;
        public SortOrderEnum SortOrder {
            get { return _SortOrder; }
            set { _SortOrder = value; }
        }

        #region IComparer 成员

        public int Compare(object x, object y) {
            DisplayItemCollection left = (DisplayItemCollection)x;
            DisplayItemCollection right = (DisplayItemCollection)y;

            // Any value other than Ascending sorts descending by swapping the operands.
            if (SortOrder.Equals(SortOrderEnum.Ascending)) {
                return left.CompareTo(right);
            } else {
                return right.CompareTo(left);
            }
        }

        #endregion
    }
}
