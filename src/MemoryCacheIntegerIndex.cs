/*
 * Keeps in-memory keyword indexes. An IntegerIndexItem ties one int keyword to a MemoryCacheList
 * of items, and MemoryCacheIntegerIndex keeps those entries in a list ordered by keyword so that
 * lookups can binary search it. Entries appended with AddItem must be put in keyword order, with
 * equal keywords merged, by SortAndDeduce or GetSortAndDeduce before any search or range query.
 * After that, UpdateItem adds items while keeping the order, and parks the first new item for an
 * unknown keyword in a side dictionary until a second one arrives. MemoryCacheList and MatchedList
 * provide sorted-merge intersection, union and difference operators for result lists, and the
 * nested debug-view classes show list contents in the debugger.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Collections;
using System.Diagnostics;

namespace MelraBex
{
    /// <summary>
    /// One posting entry: an int keyword and the items filed under it. Ordering and CompareTo look
    /// only at the keyword, so two entries with the same keyword compare equal whatever their lists
    /// hold.
    /// </summary>
    [DebuggerDisplay("Keyword={Keyword}, Count={Count}")]
    public class IntegerIndexItem<T> : IComparable<IntegerIndexItem<T>>
            where T : ISearchComparable<T>
    {
        #region Constructor

        /// <summary>
        /// Starts with an empty item list. The search methods of MemoryCacheIntegerIndex build
        /// these keyword-only probes for their binary searches.
        /// </summary>
        public IntegerIndexItem(int word)
        {
            this.Keyword = word;
            this.IDList = new MemoryCacheList<T>();
        }

        /// <summary>
        /// Chains to the keyword-only constructor, so IDList exists before the first item is added
        /// to it.
        /// </summary>
        public IntegerIndexItem(int word, T index)
            : this(word)
        {
            this.Keyword = word;
            IDList.Add(index);
        }

        #endregion

        #region Property
        public int Keyword { get; set; } // T.CompareTo(T)
        public MemoryCacheList<T> IDList { get; set; }

        /// <summary>
        /// Number of items filed under the keyword, read live from IDList.
        /// </summary>
        public int Count
        {
            get { return this.IDList.Count; }
        }

        #endregion

        #region Method

        public void AddIndex(T index)
        {
            IDList.Add(index);
        }

        /// <summary>
        /// Appends every element of list in its given order. IDList is not re-sorted, so SortIndex
        /// has to run when order matters.
        /// </summary>
        public void AddIndex(List<T> list)
        {
            foreach (T item in list)
            {
                IDList.Add(item);
            }
        }

        /// <summary>
        /// Add 效率得考虑，cust 库，最长列表超过 20万.
        /// 下一步改 基逻辑模型.
        /// 基本思想先插入中间的值，再排序。
        /// </summary>
        public void SortIndex()
        {
            // MemoryCacheList.Sort orders by CompareTo(other, 0) and returns at once for fewer
            // than two items. It does not set the Sorted flag.
            IDList.Sort(); // all list has the property.
        }

        /// <summary>
        /// Orders entries by keyword alone. This is also what the default comparer uses when
        /// List.Sort or BinarySearch runs without an explicit comparer.
        /// </summary>
        public int CompareTo(IntegerIndexItem<T> obj)
        {
            return Keyword.CompareTo(obj.Keyword);
        }

        /// <summary>
        /// only for test performance.
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static string RemovePunctuation(string str)
        {
            // Collapses each run of punctuation and spaces into one space and keeps every other
            // character. old holds the last emitted character and starts as a non-space, so a
            // leading mark or space still yields one space. For example, "a,, b!" becomes "a b ".
            StringBuilder SB = new StringBuilder();
            char old = 'A';
            foreach (char c in str)
            {
                // A punctuation mark becomes a space only when the previous output was not already
                // a space.
                if (Char.IsPunctuation(c))
                {
                    if (old != ' ')
                    {
                        old = ' ';
                        SB.Append(old);
                    }
                    continue;
                }
                // A real space right after an emitted space is dropped, so punctuation followed by
                // spaces still collapses to a single space.
                if (c == ' ' && old == ' ')
                    continue;

                SB.Append(c);
                old = c;
            }
            return SB.ToString();
        }

        /// <summary>
        /// 可以考虑 不移除。改 SearchID>0.
        /// remove one match.
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public int RemoveEntry(T index)
        {
            // Scans from the end and removes only the last item whose CompareTo(index, 0) is zero,
            // leaving any earlier equal items. If nothing matches, the list is unchanged.
            try
            {
                // Locks on the IDList instance, so removals from the same entry are serialised.
                // AddIndex and SortIndex take no lock.
                lock (this.IDList)
                {
                    for (int n = IDList.Count - 1; n >= 0; n--)
                    { 
                        if (IDList[n].CompareTo(index, 0) == 0)
                        {
                            IDList.RemoveAt(n);
                            break;
                        }
                    }
                }
            }
            catch (Exception e)
            {
            }
   
            // Returns the remaining item count, so a caller can tell when the keyword has no items
            // left. An exception inside the loop is swallowed and the count is still returned.
            return IDList.Count;
        }

        #endregion
    }

    /// <summary>
    /// Same shape as IntegerIndexItem but keyed by a K value. The byte IndexID is stored with the
    /// entry and used to render the keyword for the debugger label.
    /// </summary>
    [DebuggerDisplay("Keyword={Text()}, Count={Count}")]
    public class MemoryCacheIndexEntry<K, T>
            where K : ISearchComparable<K>
            where T : ISearchComparable<T>
    {
        #region Constructor

        public MemoryCacheIndexEntry(K word)
        {
            this.Keyword = word;
            this.IDList = new MemoryCacheList<T>();
        }

        /// <summary>
        /// Records the byte id used by Text() and stores the first item. The keyword-only
        /// constructor leaves IndexID at zero.
        /// </summary>
        public MemoryCacheIndexEntry(K word, T index, byte id)
            : this(word)
        {
            IndexID = id;
            IDList.Add(index);
        }

        #endregion

        #region Property
        public byte IndexID { get; set; }
        public K Keyword { get; set; } // T.CompareTo(V)
        public MemoryCacheList<T> IDList { get; set; }

        /// <summary>
        /// Renders the keyword through K.GetText with this entry's IndexID. The DebuggerDisplay on
        /// the class calls it.
        /// </summary>
        public string Text()
        {
            return Keyword.GetText(IndexID);
        }

        /// <summary>
        /// The first stored item. With an empty IDList the List indexer throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public T First
        {
            get
            {
                return this.IDList[0];
            }
        }

        public int Count
        {
            get { return this.IDList.Count; }
        }

        #endregion

        #region Method

        public void AddIndex(T index)
        {
            IDList.Add(index);
        }

        public void AddIndex(MemoryCacheList<T> list)
        {
            foreach (T item in list)
            {
                IDList.Add(item);
            }
        }

        /// <summary>
        /// The byte parameter, not the IndexID property, is handed to K.CompareTo, so each caller
        /// chooses the comparison mode per call.
        /// </summary>
        public int CompareTo(MemoryCacheIndexEntry<K, T> obj, byte IndexID)
        {
            return Keyword.CompareTo(obj.Keyword, IndexID);
        }

        /// <summary>
        /// remove one match.
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public int RemoveEntry(T index)
        {
            // Same removal as IntegerIndexItem.RemoveEntry: the last item matching by
            // CompareTo(index, 0) is removed, errors are swallowed, and the remaining count is
            // returned.
            try
            {
                lock (this.IDList)
                {
                    for (int n = IDList.Count - 1; n >= 0; n--)
                    {
                        if (IDList[n].CompareTo(index, 0) == 0)
                        {
                            IDList.RemoveAt(n);
                            break;
                        }
                    }
                }
            }
            catch (Exception e)
            {
            }

            return IDList.Count;
        }

        #endregion
    }

    /// <summary>
    /// A List&lt;T&gt; of search items with sorted-merge set operators. Sorted is a flag kept by
    /// callers: the operators sort an operand only while its flag is false and afterwards set the
    /// left operand's flag to true. Sort itself leaves the flag alone.
    /// </summary>
    public class MemoryCacheList<T> : List<T>
            where T : ISearchComparable<T>
    {
        #region Property
        /// <summary>
        /// True means the list is taken as already ascending. While it is true the operators skip
        /// sorting and merge the contents as they stand, even if items were added since.
        /// </summary>
        public Boolean Sorted { get; set; }

        #endregion

        #region Method

        public MemoryCacheList()
            : base()
        {
        }

        /// <summary>
        /// Hides List&lt;T&gt;.Sort(), so a call through a List&lt;T&gt; reference reaches the base
        /// method instead. Lists of zero or one item return at once.
        /// </summary>
        public void Sort()
        {
            if (this.Count < 2)
                return;

            // Orders by T.CompareTo(other, 0) through MatchedSortCompare, while the merge
            // operators compare with the one-argument CompareTo. The two comparisons must agree
            // for the merges to give correct results.
            Sort(new MatchedSortCompare(0));
        }

        /// <summary>
        /// Sorts this list in place, then copies it into a new list, keeping only the first of each
        /// run of items whose one-argument CompareTo is zero. For example, [3, 1, 3] gives [1, 3]
        /// and leaves this list as [1, 3, 3].
        /// </summary>
        public virtual MemoryCacheList<T> GetSortAndDeduce()
        {
            MemoryCacheList<T> newList = new MemoryCacheList<T>();
            try
            {
                // With zero or one item nothing is sorted, and the result is an empty list or a
                // one-item copy.
                if (this.Count < 2)
                {
                    if (this.Count > 0)
                        newList.Add(this[0]);

                    return newList;
                }
                Sort();
                int n = 1;
                T showSame = this[0];
                newList.Add(showSame);
                while (n < this.Count)
                {
                    T value = this[n++];
                    // Each value is compared with the last kept value, so only duplicates that sit
                    // next to each other after the sort are dropped.
                    if (value.CompareTo(showSame) != 0)
                    {
                        showSame = value;
                        newList.Add(showSame);
                    }
                }
            }
            catch (Exception e)
            {
            }
            // After an exception the partly filled list is returned as it is.
            return newList;
        }

        /// <summary>
        /// 交集
        /// </summary>
        /// <param name="aList"></param>
        /// <param name="bList"></param>
        /// <returns></returns>
        public static MemoryCacheList<T> operator &(
                MemoryCacheList<T> aList, List<int> bList)
        {
            // Intersects with an ascending list of ints by a two-pointer walk, comparing each T
            // item with the int through T's CompareTo. bList is never sorted here, so it must
            // already be ascending. Each step moves past the smaller side, and an equal pair emits
            // the T item once. For example, a = [2, 4, 6] against [4, 5, 6] yields [4, 6].
            MemoryCacheList<T> newList = new MemoryCacheList<T>();

            try
            {
                if (!aList.Sorted)
                {
                    aList.Sort();
                }

                int n = 0, m = 0;
                while (n < aList.Count && m < bList.Count)
                {
                    T aValue = aList[n];
                    int result = aValue.CompareTo(bList[m]);
                    if (result == 0)
                    {
                        newList.Add(aValue);
                        n++;
                        m++;
                    }
                    else if (result < 0)
                    {
                        n++;
                    }
                    else
                    {
                        m++;
                    }
                }
            }
            catch (Exception e)
            {
            }

            // Sits outside the try, so the left operand is flagged as sorted even when an
            // exception cut the work short.
            aList.Sorted = true;
            return newList;
        }
        /// <summary>
        /// 交集
        /// </summary>
        /// <param name="aList"></param>
        /// <param name="bList"></param>
        /// <returns></returns>
        public static MemoryCacheList<T> operator &(
                MemoryCacheList<T> aList, MemoryCacheList<T> bList)
        {
            // Sorted-merge intersection: each list is sorted first if it is not flagged, then both
            // are walked in one pass of at most aList.Count + bList.Count steps. A matched pair
            // emits aList's item, and repeated values pair off one by one, so a = [1, 1, 2] with b
            // = [1, 2] gives [1, 2].
            MemoryCacheList<T> newList = new MemoryCacheList<T>();

            try
            {
                if (!aList.Sorted)
                {
                    aList.Sort();
                }
                if (!bList.Sorted)
                {
                    bList.Sort();
                }

                int n = 0, m = 0;
                while (n < aList.Count && m < bList.Count)
                {
                    T aValue = aList[n];
                    T bValue = bList[m];
                    int result = aValue.CompareTo(bValue);
                    if (result == 0)
                    {
                        newList.Add(aValue);
                        n++;
                        m++;
                    }
                    else if (result < 0)
                    {
                        n++;
                    }
                    else
                    {
                        m++;
                    }
                }
            }
            catch (Exception e)
            {
            }

            // Only aList is flagged. bList keeps its previous flag even if it was just sorted, so
            // it will be sorted again on its next use as an operand.
            aList.Sorted = true;
            return newList;
        }

        /// <summary>
        /// 差集
        /// </summary>
        /// <param name="aList"></param>
        /// <param name="bList"></param>
        /// <returns></returns>
        public static MemoryCacheList<T> operator ^(
                MemoryCacheList<T> aList, MemoryCacheList<T> bList)
        {
            // Keeps the items of aList that bList leaves unmatched, in aList's order: matched
            // pairs are skipped, a smaller a item is kept and a smaller b item is passed over. For
            // a = [1, 2, 3] and b = [2, 4], 1 is kept, 2 pairs off and 3 is kept against 4, giving
            // [1, 3].
            MemoryCacheList<T> newList = new MemoryCacheList<T>();

            try
            {
                if (!aList.Sorted)
                {
                    aList.Sort();
                }
                if (!bList.Sorted)
                {
                    bList.Sort();
                }

                int n = 0, m = 0;
                while (n < aList.Count && m < bList.Count)
                {
                    T aValue = aList[n];
                    T bValue = bList[m];

                    int result = aValue.CompareTo(bValue);
                    if (result == 0)
                    {
                        n++;
                        m++;
                    }
                    else if (result < 0)
                    {
                        newList.Add(aValue);
                        n++;
                    }
                    else
                    {
                        m++;
                    }
                }
                // Once bList runs out, every remaining aList item has nothing left to match and is
                // copied.
                while (n < aList.Count)
                {
                    newList.Add(aList[n++]);
                }
            }
            catch (Exception e)
            {
            }
            aList.Sorted = true;
            return newList;
        }
        
        /// <summary>
        /// 去重的并集
        /// </summary>
        /// <param name="aList"></param>
        /// <param name="bList"></param>
        /// <returns></returns>
        public static MemoryCacheList<T> operator |(
                MemoryCacheList<T> aList, MemoryCacheList<T> bList)
        {
            // Merges two ascending lists into one ascending result, writing each equal pair once
            // from aList, so a = [1, 3] and b = [2, 3] give [1, 2, 3]. Repeats inside one list are
            // kept, because only pairs across the two lists collapse: a = [1, 1] with b = [1]
            // gives [1, 1].
            MemoryCacheList<T> newList = new MemoryCacheList<T>();

            try
            {
                if (!aList.Sorted)
                {
                    aList.Sort();
                }
                if (!bList.Sorted)
                {
                    bList.Sort();
                }

                int n = 0, m = 0;

                while (n < aList.Count && m < bList.Count)
                {
                    T aValue = aList[n];
                    T bValue = bList[m];
                    int result = aValue.CompareTo(bValue);
                    if (result == 0)
                    {
                        newList.Add(aValue);
                        n++;
                        m++;
                    }
                    else if (result < 0)
                    {
                        newList.Add(aValue);
                        n++;
                    }
                    else
                    {
                        newList.Add(bValue);
                        m++;
                    }
                }
                // Once one side is exhausted, the other side's remainder is appended. At most one
                // of these two loops adds anything.
                while (n < aList.Count)
                {
                    newList.Add(aList[n++]);
                }
                while (m < bList.Count)
                {
                    newList.Add(bList[m++]);
                }

            }
            catch (Exception e)
            {
            }

            aList.Sorted = true;
            return newList;
        }

        /// <summary>
        /// Copies the elements into a plain List&lt;T&gt;, which has no Sorted flag or set
        /// operators. The elements are not cloned.
        /// </summary>
        public List<T> GetList()
        {
            List<T> list = new List<T>();
            foreach (T item in this)
            {
                list.Add(item);
            }
            return list;
        }

        #endregion

        #region DebugView

        /// <summary>
        /// IComparer adapter that forwards to T.CompareTo(other, IndexID), letting List.Sort order
        /// by a chosen byte mode. MemoryCacheList.Sort always builds it with zero.
        /// </summary>
        public class MatchedSortCompare : IComparer<T>
        {
            #region Property
            public byte IndexID { get; set; }

            #endregion
            public MatchedSortCompare(byte id)
            {
                IndexID = id;
            }

            /// <summary>
            /// The IComparer<T> object to use for comparing pairs of 
            /// objects of type T for the Compare method.
            /// </summary>
            /// <param name="objA"></param>
            /// <param name="objB"></param>
            /// <returns></returns>
            public int Compare(T objA, T objB)
            {
                return objA.CompareTo(objB, IndexID);
            }
        }
 
        /// <summary>
        /// Debugger view that shows a list as an array of DebugInfo built from each item's
        /// GetDebugInfo. RootHidden makes the debugger show the array's elements directly instead
        /// of a Keys node.
        /// </summary>
        internal sealed class MyCollectionDebugView<M> where M : ISearchComparable<M>
        {
            private MemoryCacheList<M> _collection;

            public MyCollectionDebugView(MemoryCacheList<M> collection)
            {
                // Rejects null up front, so the Keys getter always has a list to read.
                if (collection == null)
                {
                    throw new ArgumentNullException("collection");
                }

                _collection = collection;
            }

            [DebuggerBrowsable(DebuggerBrowsableState.RootHidden)]
            public DebugInfo[] Keys
            {
                get
                {
                    // The array is sized from Count before the loop fills it one slot per item.
                    DebugInfo[] items = new DebugInfo[_collection.Count];
                    int index = 0;

                    foreach (M item in _collection)
                    {
                        items[index] = new DebugInfo(item.GetDebugInfo());
                        index++;
                    }

                    return items;
                }
            }
        }

        /// <summary>
        /// Same debugger display as MyCollectionDebugView, but over any List&lt;T&gt; of the outer
        /// item type and with no null check on the list.
        /// </summary>
        internal class CacheListDebugView
        {
            public const string TestString = "MemoryCacheList";

            /// <summary>
            /// Constructor
            /// </summary>
            /// <param name="list"></param>
            public CacheListDebugView(List<T> list)
            {
                ViewList = list;
            }

            /// <summary>
            /// ViewList
            /// </summary>
            private List<T> ViewList;

            /// <summary>
            /// Keys
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.RootHidden)]
            public DebugInfo[] Keys
            {
                get
                {
                    DebugInfo[] items = new DebugInfo[ViewList.Count];
                    int index = 0;

                    foreach (T item in ViewList)
                    {
                        items[index] = new DebugInfo(item.GetDebugInfo());
                        index++;
                    }

                    return items;
                }
            }
        }

        #endregion
    }

    /// <summary>
    /// A List&lt;T&gt; of plain IComparable items with the same merge operators. Unlike
    /// MemoryCacheList, its Sort sets Sorted to true. Adding items does not clear the flag, so a
    /// list changed after sorting is merged as it stands.
    /// </summary>
    public class MatchedList<T> : List<T> where T : IComparable<T>
    {
        private const string PREFIX = "System.Collections.Generic.Mscorlib_";
        private const string SUFFIX = ",mscorlib,Version=2.0.0.0,Culture=neutral,PublicKeyToken=b77a5c561934e089";

        #region Property
        public Boolean Sorted { get; set; }

        #endregion
   
        #region Method

        /// <summary>
        /// Sorts with the one-argument CompareTo and records the fact in Sorted.
        /// </summary>
        public void Sort()
        {
            base.Sort(new MatchedSortCompare());
            Sorted = true;
        }

        #region Sort Compare

        // The IComparer<T> object to use for comparing pairs of 
        // objects of type T for the Compare method.
        public class MatchedSortCompare : IComparer<T>
        {
            public int Compare(T objA, T objB)
            {
                return objA.CompareTo(objB);
            }
        }

        #endregion

        #region Sum

        /// <summary>
        /// 交集
        /// </summary>
        /// <param name="aList"></param>
        /// <param name="bList"></param>
        /// <returns></returns>
        public static MatchedList<T> operator &(
                MatchedList<T> aList, MatchedList<T> bList)
        {
            // Two-pointer intersection as in MemoryCacheList: an equal pair emits aList's item
            // once, and otherwise the smaller side advances.
            MatchedList<T> newList = new MatchedList<T>();

            try
            {
                if (!aList.Sorted)
                {
                    aList.Sort();
                }
                if (!bList.Sorted)
                {
                    bList.Sort();
                }

                int n = 0, m = 0;
                while (n < aList.Count && m < bList.Count)
                {
                    T aValue = aList[n];
                    T bValue = bList[m];
                    int result = aValue.CompareTo(bValue);
                    if (result == 0)
                    {
                        newList.Add(aValue);
                        n++;
                        m++;
                    }
                    else if (result < 0)
                    {
                        n++;
                    }
                    else
                    {
                        m++;
                    }
                }
            }
            catch (Exception e)
            {
            }

            aList.Sorted = true;
            return newList;
        }
        /// <summary>
        /// 并集
        /// </summary>
        /// <param name="aList"></param>
        /// <param name="bList"></param>
        /// <returns></returns>
        public static MatchedList<T> operator |(
                MatchedList<T> aList, MatchedList<T> bList)
        {
            // Union by merge: each pair that compares equal is written once, every other item is
            // written in ascending order, and the leftover tail of whichever list is longer
            // follows.
            MatchedList<T> newList = new MatchedList<T>();

            try
            {
                if (!aList.Sorted)
                {
                    aList.Sort();
                }
                if (!bList.Sorted)
                {
                    bList.Sort();
                }

                int n = 0, m = 0;
                while (n < aList.Count && m < bList.Count)
                {
                    T aValue = aList[n];
                    T bValue = bList[m];
                    int result = aValue.CompareTo(bValue);
                    if (result == 0)
                    {
                        newList.Add(aValue);
                        n++;
                        m++;
                    }
                    else if (result < 0)
                    {
                        newList.Add(aValue);
                        n++;
                    }
                    else
                    {
                        newList.Add(bValue);
                        m++;
                    }
                }
                while (n < aList.Count)
                {
                    newList.Add(aList[n++]);
                }
                while (m < bList.Count)
                {
                    newList.Add(bList[m++]);
                }

            }
            catch (Exception e)
            {
            }

            aList.Sorted = true;
            return newList;
        }

        /// <summary>
        /// 需移除相同的，去重。
        /// </summary>
        public void RemoveDuplicate()
        {
            try
            {
                // Lists of zero or one item have nothing to remove and are left unsorted.
                if (this.Count < 2)
                {
                    return;
                }
                // Sorting first brings equal items together, so comparing each item with the last
                // kept one finds every duplicate. For example, [2, 1, 2, 2] sorts to [1, 2, 2, 2]
                // and ends as [1, 2].
                Sort();
                int n = 1;
                T showSame = this[0];
                while (n < this.Count)
                {
                    T value = this[n];
                    if (value.CompareTo(showSame) == 0)
                    {
                        // RemoveAt shifts later items down, so n stays where it is and the same
                        // position is checked again.
                        RemoveAt(n);
                    }
                    else
                    {
                        showSame = value;
                        n++;
                    }
                }
            }
            catch (Exception e)
            {
            }
        }

        #endregion

        #endregion

    }

    /// <summary>
    /// Keyword index kept as a List of IntegerIndexItem ordered by keyword. Every search uses
    /// binary search, so results are correct only once the list is sorted with each keyword
    /// appearing once. The dictionary field holds keywords that have exactly one pending item and
    /// no entry in the list yet.
    /// </summary>
    public class MemoryCacheIntegerIndex<T> : List<IntegerIndexItem<T>> 
            where T : ISearchComparable<T> 
    {
        #region Property

        /// <summary>
        /// Pending items by keyword. UpdateItem creates it on first use and CombinUpdateItem and
        /// RemoveEntry read it. A key leaves it when a second item turns it into a real list entry.
        /// </summary>
        private Dictionary<int, T> m_NewUpdateItems = null;

        public string IndexName { get; set; }

        #region Sort

        /// <summary>
        /// Orders entries by keyword alone. GetIndexEntry, IsExactMatch and LoadObjectList pass it
        /// to BinarySearch.
        /// </summary>
        public class IndexCompareExactMatch<M> : IComparer<IntegerIndexItem<M>>
            where M : ISearchComparable<M>
        {
            public int Compare(IntegerIndexItem<M> objA, IntegerIndexItem<M> objB)
            {
                return objA.Keyword.CompareTo(objB.Keyword);
            }
        }

        /// <summary>
        /// Compares exactly like IndexCompareExactMatch, by equal keyword, so IsBeginningMatch
        /// gives the same answers as IsExactMatch.
        /// </summary>
        public class IndexCompareStartMatch<M> : IComparer<IntegerIndexItem<M>>
            where M : ISearchComparable<M>
        {
            public int Compare(IntegerIndexItem<M> objA, IntegerIndexItem<M> objB)
            {
                return objA.Keyword.CompareTo(objB.Keyword);
            }
        }

        #endregion

        #endregion


        #region Constructor

        public MemoryCacheIntegerIndex()
            : base()
        {
            // Name used when none is given. GetSortAndDeduce copies the name onto its result.
            this.IndexName = "UNKNOW";
        }

        public MemoryCacheIntegerIndex(string name)
            : base()
        {
            this.IndexName = name;
        }
        #endregion

        #region Method
        /// <summary>
        /// BinarySearch with the default comparer goes through IntegerIndexItem.CompareTo and so
        /// compares keywords. It returns the index when the keyword is found, or the bitwise
        /// complement of the insertion point when it is not; UpdateItem relies on that complement.
        /// </summary>
        public virtual int FindKeyword(int word)
        {
            IntegerIndexItem<T> searchCriteria
                = new IntegerIndexItem<T>(word);

            return BinarySearch(searchCriteria);
        }

        /// <summary>
        /// Virtual hook. In this class it is the beginning-match search, which here is the same
        /// equal-keyword search.
        /// </summary>
        public virtual bool IsMatch(int word)
        {
            return IsBeginningMatch(word);
        }

        public bool IsBeginningMatch(int word)
        {
            IntegerIndexItem<T> searchCriteria
                = new IntegerIndexItem<T>(word);

            int index = BinarySearch(searchCriteria,
                new IndexCompareStartMatch<T>());

            if (index < 0)
                return false;

            return true;
        }

        /// <summary>
        /// Returns the stored entry itself, not a copy, so callers such as UpdateItem change the
        /// index through it. Returns null when the keyword has no entry.
        /// </summary>
        public IntegerIndexItem<T> GetIndexEntry(int word)
        {
            IntegerIndexItem<T> searchCriteria 
                = new IntegerIndexItem<T>(word);

            int index = BinarySearch(searchCriteria, 
                new IndexCompareExactMatch<T>());

            if (index < 0)
                return null;

            return this[index];
        }

        public bool IsExactMatch(int word)
        {
            IntegerIndexItem<T> searchCriteria 
                = new IntegerIndexItem<T>(word);

            int index = BinarySearch(searchCriteria, 
                new IndexCompareExactMatch<T>());
            if (index < 0)
                return false;

            return true;
        }

        /// <summary>
        /// Appends without keeping order or merging into an existing keyword. SortAndDeduce or
        /// GetSortAndDeduce must run before the searches give correct answers.
        /// </summary>
        public virtual void AddItem(int word, T index)
        {
            this.Add(new IntegerIndexItem<T>(word, index));
        }

        /// <summary>
        /// Sorts this list in place by keyword, then builds a new index with one fresh entry per
        /// keyword, whose IDList joins the lists of all entries with that keyword. For keywords [5,
        /// 2, 5] holding [a], [b] and [c], the result has 2 with [b] and 5 with a and c. List.Sort
        /// is not stable, so the order of a and c may vary, and merged lists are not re-sorted.
        /// </summary>
        public virtual MemoryCacheIntegerIndex<T> GetSortAndDeduce()
        {
            MemoryCacheIntegerIndex<T> newList 
                = new MemoryCacheIntegerIndex<T>(this.IndexName);
            try
            {
                // With fewer than two entries, the original entry object, not a copy, is placed in
                // the new index.
                if (this.Count < 2)
                {
                    if (this.Count > 0)
                        newList.Add(this[0]);

                    return newList;
                }
                Sort();
                int n = 1;
                // A new entry is built for each keyword, so the source entries' lists stay
                // unchanged.
                IntegerIndexItem<T> showSame = new IntegerIndexItem<T>(this[0].Keyword);
                showSame.AddIndex(this[0].IDList);
                newList.Add(showSame);
                while (n < this.Count)
                {
                    IntegerIndexItem<T> value = this[n++];
                    if (value.CompareTo(showSame) == 0)
                    {
                        showSame.AddIndex(value.IDList);
                    }
                    else
                    {
                        showSame = new IntegerIndexItem<T>(value.Keyword);
                        showSame.AddIndex(value.IDList);
                        newList.Add(showSame);
                    }
                }
            }
            catch (Exception e)
            {
            }

            return newList;
        }

        /// <summary>
        /// In-place form: after sorting, each entry takes in the lists of the following entries
        /// with the same keyword, and those entries are removed. This leaves the keywords unique,
        /// which the binary searches and range methods need. Merged lists are not re-sorted.
        /// </summary>
        public virtual void SortAndDeduce()
        {
            try
            {
                if (this.Count < 2)
                {
                    return;
                }
                Sort();
                int n = 1;
                IntegerIndexItem<T> showSame = this[0];
                while (n < this.Count)
                {
                    IntegerIndexItem<T> value = this[n];
                    if (value.CompareTo(showSame) == 0)
                    {
                        showSame.AddIndex(value.IDList);
                        
                        // The next entry slides into position n when one is removed.
                        RemoveAt(n);// NO n++
                    }
                    else
                    {
                        showSame = value;
                        n++;
                    }
                }
            }
            catch (Exception e)
            {
            }
        }
        #endregion

        #region Move Result

        /// <summary>
        /// Appends every item of the entry to listA and returns how many were appended, which
        /// callers add to their totals.
        /// </summary>
        public static int CombinObjectList(MemoryCacheList<T> listA,
            IntegerIndexItem<T> indexitem)
        {
            foreach (T item in indexitem.IDList)
            {
                listA.Add(item);
            }
            return indexitem.Count;
        }
 
        /// <summary>
        /// Gathers into one list, keyword by keyword, each stored entry's items and any pending
        /// item. Items found under several keywords appear once per keyword. matchtype is passed on
        /// but does not change the lookup in this class.
        /// </summary>
        public MemoryCacheList<T> GetObjectList(List<int> ketwordlist,
            int matchtype)
        {
            MemoryCacheList<T> matchedSerialList = new MemoryCacheList<T>();
            foreach (int keyword in ketwordlist)
            {
                LoadObjectList(matchedSerialList, keyword,
                    matchtype);
            }
            return matchedSerialList;
        }

        public MemoryCacheList<T> GetObjectList(int strKey,
            int matchtype)
        {
            MemoryCacheList<T> matchedSerialList = new MemoryCacheList<T>();
            LoadObjectList(matchedSerialList, strKey,
                matchtype);

            return matchedSerialList;
        }

        /// <summary>
        /// Exact keyword lookup: adds the stored entry's items when the keyword exists, then any
        /// pending item for it. The return value counts only the stored entry's items, so a keyword
        /// with only a pending item returns 0 even though one item was added.
        /// </summary>
        public int LoadObjectList(MemoryCacheList<T> list, int strKey,
            int matchtype)
        {
            int iStart = 0;
            int idx;
            IntegerIndexItem<T> searchCriteria = new IntegerIndexItem<T>(strKey);
            idx = this.BinarySearch(searchCriteria,
                new IndexCompareExactMatch<T>());
            if (idx >= 0)
            {
                iStart += CombinObjectList(list, this[idx]);
            }

            CombinUpdateItem(list, strKey, matchtype);
            return iStart;
        }

        /// <summary>
        /// Adds the pending item, if any, for each keyword in keyList, in list order.
        /// </summary>
        public virtual void CombinUpdateItem(MemoryCacheList<T> list,
            List<int> keyList, int matchtype)
        {
            foreach (int item in keyList)
            {
                CombinUpdateItem(list, item, matchtype);
            }
        }

        public virtual void CombinUpdateItem(MemoryCacheList<T> list,
            int strKey, int matchtype)
        {
            // Nothing is pending until UpdateItem first creates the dictionary.
            if (m_NewUpdateItems == null || m_NewUpdateItems.Count == 0)
                return;

            T idxItem;
            if (m_NewUpdateItems.TryGetValue(strKey, out idxItem))
            {
                list.Add(idxItem);
            }
        }

        /// <summary>
        /// Adds one item under a keyword while keeping the index ordered. An existing entry takes
        /// the item and re-sorts its list. Otherwise the first item for a new keyword waits in the
        /// pending dictionary, and a second item moves both into a new entry. For key 7 absent from
        /// the index, the first call stores 7 with a, and the second creates entry 7 holding a and
        /// b. Exceptions are swallowed.
        /// </summary>
        public virtual void UpdateItem(int newKey, T index)
        {
            try
            {
                IntegerIndexItem<T> indexEntry = GetIndexEntry(newKey);
                if (indexEntry != null)
                {
                    indexEntry.AddIndex(index);
                    indexEntry.SortIndex();
                    return;
                }

                if (m_NewUpdateItems == null)
                    m_NewUpdateItems = new Dictionary<int, T>();

                T pending;
                if (m_NewUpdateItems.TryGetValue(newKey, out pending))
                {
                    IntegerIndexItem<T> newEntry = new IntegerIndexItem<T>(newKey, pending);
                    newEntry.AddIndex(index);
                    newEntry.SortIndex();
                    // GetIndexEntry has just found no entry, so FindKeyword returns a negative
                    // value whose complement is the insertion point that keeps keywords ascending.
                    Insert(~FindKeyword(newKey), newEntry);
                    m_NewUpdateItems.Remove(newKey);
                    return;
                }

                // Dictionary.Add throws on an existing key, but this line is reached only after
                // TryGetValue found none.
                m_NewUpdateItems.Add(newKey, index);
            }
            catch (Exception ex)
            {
            }
        }        

        /// <summary>
        /// Removes one matching item from the stored entry, which stays in the index even when its
        /// list becomes empty. The pending item for the keyword is dropped only when
        /// CompareTo(index, 0) reports it equal to index.
        /// </summary>
        public virtual void RemoveEntry(int oldKey, T index)
        {
            IntegerIndexItem<T> indexEntry = GetIndexEntry(oldKey);
            if (indexEntry != null)
            {
                indexEntry.RemoveEntry(index);
            }

            T pending;
            if (m_NewUpdateItems != null && m_NewUpdateItems.TryGetValue(oldKey, out pending)
                && pending.CompareTo(index, 0) == 0)
                m_NewUpdateItems.Remove(oldKey);
        }

        #endregion

        /// <summary>
        /// Checks whether the keyword range from..to meets the range the index covers, using only
        /// the first and last entries, so the list must be sorted. With keywords 10 to 50, from =
        /// 60 fails the first test and to = 5 fails the second, while from = 20 and to = 70
        /// overlap.
        /// </summary>
        public bool IsOverlay(IntegerIndexItem<T> from, IntegerIndexItem<T> to)
        {
            if (this.Count < 1)
                return false;

            if (this[this.Count-1].CompareTo(from) < 0)
               return false;

            if (this[0].CompareTo(to) > 0)
                return false;

            return true;
        }

        /// <summary>
        /// 获得"重叠范围的总个数".
        /// 不重叠时，返回值 0.
        ///  end.
        /// </summary>
        /// <param name="from"></param>
        /// <param name="to"></param>
        /// <returns></returns>
        public int GetDistance(IntegerIndexItem<T> from,
               IntegerIndexItem<T> to)
        {
            // Counts the entries whose keywords fall between the two bounds. For keywords [10, 20,
            // 30, 40], from = 15 and to = 35 give a lower bound of 1 and an upper bound of 2, so
            // the count is 2.
            if (!IsOverlay(from, to))
                return 0;

            int iCount = 0;
            int iStartIndex = FindIndexLowerBound(from);
            // When no lower bound is found, the range starts at the first entry.
            if (iStartIndex < 0)
                iStartIndex = 0;

            int iEndIndex = FindIndexUpperBound(to);
            // When no upper bound is found, the range ends at the last entry.
            if (iEndIndex < 0)
                iEndIndex = Count - 1;

            iCount = iEndIndex - iStartIndex + 1;
            // Catches bounds that cross when from is above to. For [10, 20, 30, 40], from = 35 and
            // to = 15 pass IsOverlay but give bounds 3 and 0, a count of -2 that becomes 0.
            if (iCount < 0)
               iCount = 0;

            return iCount;
        }

        /// <summary>
        /// Returns the items of every entry in the range, collected into a new list.
        /// </summary>
        public MemoryCacheList<T> GetMatchedRange(
             IntegerIndexItem<T> from, IntegerIndexItem<T> to)
        {
            MemoryCacheList<T> intersectList = new MemoryCacheList<T>();
            GetMatchedRange(intersectList, from, to);
            return intersectList;
        }

        /// <summary>
        /// 获得 在keyword 范围内，所有entry.
        /// 没有重叠，iCount =0.
        /// </summary>
        /// <param name="list"></param>
        /// <param name="from"></param>
        /// <param name="to"></param>
        /// <returns></returns>
        public int GetMatchedRange(MemoryCacheList<T> list,
               IntegerIndexItem<T> from, IntegerIndexItem<T> to)
        {
            // Finds the same bounds as GetDistance, then appends the items of each entry from the
            // lower to the upper bound. It returns the item total, not the entry count. Pending
            // items are not included, and when from is above to the loop does not run and 0 is
            // returned.
            if (!IsOverlay(from, to))
                return 0;

            int iCount = 0;
            int iStartIndex = FindIndexLowerBound(from);
            if (iStartIndex < 0)
                iStartIndex = 0;

            int iEndIndex = FindIndexUpperBound(to);
            if (iEndIndex < 0)
                iEndIndex = Count - 1;

            while (iStartIndex <= iEndIndex)
            {
                iCount += CombinObjectList(list, this[iStartIndex++]);
            }
            return iCount;
        }

        /// <summary>
        /// Plain binary search for an equal keyword. It returns -1, not a complement, when none is
        /// found.
        /// </summary>
        public int FindIndex(IntegerIndexItem<T> searchCriteria)
        {
            int beginIndex = 0, endIndex = this.Count - 1;

            while (beginIndex <= endIndex)
            {
                int middleIndex = (beginIndex + endIndex) / 2;
                int result = searchCriteria.CompareTo(this[middleIndex]);
                if (result < 0)
                {
                    endIndex = middleIndex - 1;
                }
                else if (result > 0)
                {
                    beginIndex = middleIndex + 1;
                }
                else
                {
                    return middleIndex;
                }
            }

            return -1;
        }

        /// <summary>
        /// Returns the position of an equal keyword, or else of the first keyword greater than the
        /// search value: when the probe is below the middle entry but above the one before it, the
        /// middle is that first greater entry. Returns -1 when the value exceeds every keyword.
        /// With repeated keywords, an equal hit may land on any of them.
        /// </summary>
        public int FindIndexLowerBound(IntegerIndexItem<T> searchCriteria)
        {
            int beginIndex = 0, endIndex = this.Count - 1;

            while (beginIndex <= endIndex)
            {
                int middleIndex = (beginIndex + endIndex) / 2;
                int result = searchCriteria.CompareTo(this[middleIndex]);
                if (result < 0)
                {
                    // Position 0 has no earlier entry, so a value below the first keyword maps to
                    // 0.
                    if (middleIndex<=0)
                        return middleIndex;

                    if (searchCriteria.CompareTo(this[middleIndex - 1]) > 0)
                        return middleIndex;

                    endIndex = middleIndex - 1;
                }
                else if (result > 0)
                {
                    beginIndex = middleIndex + 1;
                }
                else
                {
                    return middleIndex;
                }
            }

            return -1;
        }

        /// <summary>
        /// Mirror of the lower bound. It returns an equal keyword's position, or else the last
        /// keyword smaller than the value. It returns Count - 1 when the value exceeds every
        /// keyword and -1 when the value is below them all.
        /// </summary>
        public int FindIndexUpperBound(IntegerIndexItem<T> searchCriteria)
        {
            int beginIndex = 0, endIndex = this.Count - 1;

            while (beginIndex <= endIndex)
            {
                int middleIndex = (beginIndex + endIndex) / 2;
                int result = searchCriteria.CompareTo(this[middleIndex]);
                if (result < 0)
                {
                    endIndex = middleIndex - 1;
                }
                else if (result > 0)
                {
                    // The middle is the last entry and the value is above it, so the last entry is
                    // the upper bound.
                    if (middleIndex >= this.Count-1)
                        return this.Count-1;

                    if (searchCriteria.CompareTo(this[middleIndex + 1]) < 0)
                        return middleIndex;

                    beginIndex = middleIndex + 1;
                }
                else
                {
                    return middleIndex;
                }
            }

            return -1;
        }
    }
}
