/*
 * Holds IIDCache objects in a list kept sorted by ObjectId, so lookups can binary-search on the
 * ID. BuilCacheContainer fills the list from a DataTable and merges the rows into any existing
 * content. BackupCache and RestoreCache write the whole container to a file and read it back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;

namespace MelraBex
{
    [Serializable]
    [DebuggerDisplay("Count={Count}, LastUpdate={LastUpdateDate}, Built={BuiltTime}}")]
    public class IDCacheContainer<T> where T : IIDCache, new()
    {
        public bool IsBuilded = false;
        public List<T> Container { get; set; }
        public DateTime LastUpdateDate { get; set; }
        public DateTime BuiltTime { get; set; }
        public int Count
        {
            get
            {
                return this.Container.Count;
            }
        }
        /// <summary>
        /// Relies on the list being sorted, so the last element has the highest ObjectId; an empty
        /// list gives 0.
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
        object Locker = new object();
        public IDCacheContainer()
        {
            BuiltTime = DateTime.Now;
            Container = new List<T>();
        }
        /// <summary>
        /// Builds a throwaway T carrying only the ID as the search probe, and returns default when
        /// the ID is absent.
        /// </summary>
        public T this[int ID]
        {
            get
            {
                T key = new T();
                key.ObjectId = ID;
                int idx = this.Container.BinarySearch(key, new CachSearchComparer());
                if (idx < 0)
                    return default(T);
                return Container[idx];
            }
        }

        public class CachSearchComparer : IComparer<T>
        {
            #region IComparer<T> Members
            /// <summary>
            /// Orders by ObjectId alone, by subtracting the two IDs.
            /// </summary>
            public int Compare(T objA, T objB)
            {
                return objA.ObjectId - objB.ObjectId;
            }
            #endregion
        }
        /// <summary>
        /// Turns each row that FillCaheData accepts into a T. If the list already held entries, a
        /// row with a known ID replaces that entry in place, and an ID above the current last is
        /// appended. Any other row is collected separately, then merged with the old list and
        /// sorted. For example, old IDs [2, 5, 9] with rows 5, 12 and 7 become [2, 5, 9, 12] first,
        /// then [2, 5, 7, 9, 12].
        /// </summary>
        public void BuilCacheContainer(System.Data.DataTable objDataTable)
        {
            try
            {
                List<T> newCacheContainer = new List<T>();
                lock (Locker)
                {
                    IsBuilded = true;
                    bool b_previousExists = (Container.Count > 0) ? true : false;
                    foreach (System.Data.DataRow objDataRow in objDataTable.Rows)
                    {
                        T objCacheData = new T();
                        if (objCacheData.FillCaheData(objDataRow))
                        {
                            if (b_previousExists)
                            {
                                int idx = Container.BinarySearch(objCacheData, new CachSearchComparer());
                                if (idx >= 0)
                                {
                                    Container[idx] = objCacheData;
                                    continue;
                                }
                                else if (objCacheData.ObjectId > LastObjectId)
                                {
                                    // Appending keeps the list sorted, and LastObjectId now
                                    // returns this ID for the rows that follow.
                                    Container.Add(objCacheData);
                                    continue;
                                }
                            }
                            newCacheContainer.Add(objCacheData);
                        }
                    }
                    if (newCacheContainer.Count > 0)
                    {
                        // On a first build the new list is sorted on its own. Otherwise the old
                        // entries are added first, so the sort covers both.
                        if(b_previousExists)
                            newCacheContainer.AddRange(Container);
                        newCacheContainer.Sort(new CachSearchComparer());
                        this.Container = newCacheContainer;
                    }
                }
            }
            catch (Exception ex)
            {
                RequestHistory.BuildTransactionHistory("<span style=\"color: #ff4040;\">??? BuilCacheContainer Fatal!  [{0}] </span> ", ex.Message);
            }
        }
        /// <summary>
        /// Serializes this whole container to filename and returns false if writing throws.
        /// </summary>
        public bool BackupCache(string filename)
        {
            try
            {
                Utils.SerializedObjectToFile(filename, this, typeof(IDCacheContainer<T>));
                return true;
            }
            catch (Exception ex)
            {
            }
            return false;
        }
        /// <summary>
        /// Copies only Container, LastUpdateDate and BuiltTime from the file's container; IsBuilded
        /// keeps its current value. Returns false when the restore returns null or throws.
        /// </summary>
        public bool RestoreCache(string RestoreFile)
        {
            PerformanceTimer p = new PerformanceTimer();
            try
            {
                IDCacheContainer<T> objCacheContainer = Utils.RestoreCache<IDCacheContainer<T>>(RestoreFile);
                if (objCacheContainer != null)
                {
                    this.Container = objCacheContainer.Container;
                    this.LastUpdateDate = objCacheContainer.LastUpdateDate;
                    this.BuiltTime = objCacheContainer.BuiltTime;
                    RequestHistory.BuildTransactionHistory("<span style=\"color: #000000;\">Successfully RestoreCache Total Cache Object: {0}, TimeSpan: {1} Seconds</span> [{2}]",
                        this.Container.Count, p.TotalSeconds, RestoreFile);
                    return true;
                }
            }
            catch (Exception ex)
            {
                RequestHistory.BuildTransactionHistory("<span style=\"color: #ff4040;\">??? RestoreCache Fatal!  [{0}] </span> ", RestoreFile);
            }
            return false;
        }
        /// <summary>
        /// Re-sorts by ObjectId, which the indexer and BuilCacheContainer need after the list has
        /// been changed directly.
        /// </summary>
        public void SortIndex()
        {
            Container.Sort(new CachSearchComparer());
        }
    }
}
