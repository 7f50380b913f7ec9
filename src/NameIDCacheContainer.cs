/*
 * Keeps a list of name/ID objects sorted by ObjectId, so ID lookups can binary-search it while
 * name lookups scan it from the start. BuilCacheContainer fills or merges the list from a
 * DataTable, creating one new T per row and filling it with FillCaheData. BackupCache and
 * RestoreCache move the whole container through a file via Utils. The lookups and the build share
 * the Locker object; SortIndex, Clear and the Container setter do not take it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;

namespace MelraBex
{
    [Serializable]
    [System.Diagnostics.DebuggerDisplay("Count={Count}, LastUpdate={LastUpdateDate}, Built={BuiltTime}}")]
    public class NameIDCacheContainer<T> where T : INameIDCache , new ()
    {
        /// <summary>
        /// Compares by subtracting IDs: comparing 5 with 9 gives -4, so lower IDs sort first.
        /// BinarySearch and Sort use only the sign of the result.
        /// </summary>
        public class IDSearchComparer : System.Collections.Generic.IComparer<T>
        {
            public int Compare(T objA, T objB)
            {
                return objA.ObjectId - objB.ObjectId;
            }
        }

        public List<T> Container { get; set; }
        public DateTime LastUpdateDate { get; set; }
        public DateTime BuiltTime { get; set; }
        /// <summary>
        /// Set to true at the start of every build, even when the table is empty or the build
        /// fails.
        /// </summary>
        public bool IsBuilded = false;

        public int Count
        {
            get
            {
                return Container.Count;
            }
        }

        /// <summary>
        /// Gives the ID of the last element, which is the largest ID only while the list is sorted.
        /// An empty list gives 0.
        /// </summary>
        public int LastObjectId
        {
            get
            {
                if (Container.Count <= 0)
                    return 0;

                return Container[Container.Count - 1].ObjectId;
            }
        }

        public T this[string Name]
        {
            get
            {
                // Scans under the lock and returns the first element whose Name matches exactly,
                // or default(T) when none does.
                lock (Locker)
                foreach (var element in this.Container)
                {
                    if (element.Name == Name)
                        return element;
                }
                return default(T);
            }
        }

        public T this[int ID]
        {
            get
            {
                // A probe T that carries only the ID lets BinarySearch, which compares whole T
                // values, use the ID comparer.
                T compareItem = new T();
                compareItem.ObjectId = ID;
                lock (Locker)
                {
                    int fndidx = Container.BinarySearch(compareItem, new IDSearchComparer());
                    // A negative result from BinarySearch means the ID is not in the list.
                    if (fndidx < 0)
                        return default(T);

                    return Container[fndidx];
                }
            }
        }

        public string GetObjectName(int id)
        {
            T obj = this[id];
            // An ID that is not found maps to an empty string.
            if (obj == null)
                return "";

            return obj.Name;
        }

        public int GetObjectID(string Name)
        {
            T obj = this[Name];
            // A name that is not found maps to 0.
            if (obj == null)
                return 0;

            return obj.ObjectId;
        }

        object Locker = new object();
        public NameIDCacheContainer()
        {
            BuiltTime = DateTime.Now;
            Container = new List<T>();
        }


        public void BuilCacheContainer(DataTable objDataTable)
        {
            try
            {

                List<T> UnSortedItems = new List<T>();
                lock (Locker)
                {
                    IsBuilded = true;
                    // Decides between a merge and a full build. On an empty container every row
                    // goes to UnSortedItems and is sorted once at the end.
                    bool NotFirstTime = Container.Count > 0;

                    for (int i = 0; i < objDataTable.Rows.Count; i++)
                    {
                        var row = objDataTable.Rows[i];
                        T item = new T();
                        // Rows that FillCaheData rejects are skipped.
                        if ( item.FillCaheData(row) == false)
                            continue;

                        if (NotFirstTime)
                        {
                            // In a merge, a row whose ID already exists replaces the old item at
                            // the same position, so the order is kept.
                            int fndidx = Container.BinarySearch(item, new IDSearchComparer());
                            if (fndidx >= 0)
                            {
                                Container[fndidx] = item;
                                continue;
                            }

                            // An ID above the current last one is appended, and the list stays
                            // sorted. LastObjectId is read again for each row. For example, with
                            // IDs 1, 5 and 9, a row with 12 is appended, and a later row with 10
                            // goes to UnSortedItems.
                            if (item.ObjectId > LastObjectId)
                            {
                                Container.Add(item);
                                continue;
                            }
                        }

                        UnSortedItems.Add(item);
                    }

                    // Any leftover rows force a full sort. In a merge, the current items are first
                    // added to the leftovers, and the sorted list then replaces Container as a new
                    // list. An exception partway through is swallowed, and items already replaced
                    // or appended stay in place.
                    if (UnSortedItems.Count > 0)
                    {

                        if (NotFirstTime)
                        {
                            UnSortedItems.AddRange(Container);
                        }

                        UnSortedItems.Sort(new IDSearchComparer());
                        Container = UnSortedItems;
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }

        public bool BackupCache(string filename)
        {
            try
            {
                // Serializes the whole container, and returns false if anything throws.
                Utils.SerializedObjectToFile(filename, this, typeof(NameIDCacheContainer<T>));
                return true;
            }
            catch (Exception ex)
            {
            }
            return false;
        }

        public bool RestoreCache(string RestoreFile)
        {
            PerformanceTimer perf = new PerformanceTimer();
            try
            {
                // Only Container, LastUpdateDate and BuiltTime are copied from the restored
                // object, so IsBuilded keeps its current value. A null result returns false
                // without logging; only the exception path writes a log line.
                NameIDCacheContainer<T> ob = Utils.RestoreCache<NameIDCacheContainer<T>>(RestoreFile);
                if (ob != null)
                {
                    this.Container = ob.Container;
                    this.LastUpdateDate = ob.LastUpdateDate;
                    this.BuiltTime = ob.BuiltTime;
                    RequestHistory.BuildTransactionHistory("<span style=\"color: #000000;\">Successfully RestoreCache Total Cache Object: {0}, TimeSpan: {1} Seconds</span> [{2}]", Container.Count, perf.TotalSeconds, RestoreFile);
                    return true;
                }
            }
            catch (Exception ex)
            {

                RequestHistory.BuildTransactionHistory("<span style=\"color: #ff4040;\">??? RestoreCache Fatal!  [{0}] </span> ",  RestoreFile);
            }
            return false;
        }

        public void SortIndex()
        {
            // Needed after Container is assigned or changed from outside, because the ID indexer
            // and the merge both assume the list is in ID order.
            Container.Sort(new IDSearchComparer());
        }

        public void Clear( )
        {
            Container.Clear();
        }
    }
}
