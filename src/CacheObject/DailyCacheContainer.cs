/*
 * Holds one IDailyCache item per calendar day, from a start date to an end date, in a list. An
 * item for a date is found by that date's day offset from the first item. InitContainer fills the
 * list in date order. The date indexer, GetOffset, StartDate and EndDate all depend on that order:
 * index 0 is the first day and each next slot is one day later.
 */
using System;
using System.Collections.Generic;

namespace MelraBex.CacheObject
{
    [Serializable]
    public class DailyCacheContainer<T> where T : MelraBex.CacheObject.IDailyCache<T>, new()
    {
        public List<T> objList { get; set; }

        public int Count
        {
            get
            {
                if (this.objList == null || this.objList.Count == 0)
                    return 0;
                return objList.Count;
            }
        }
        public DateTime StartDate
        {
            get
            {
                if (this.objList == null || this.objList.Count == 0)
                    return new DateTime();
                return objList[0].Date;
            }
        }
        public DateTime EndDate
        {
            get
            {
                if (this.objList == null || this.objList.Count == 0)
                    return new DateTime();
                return objList[this.Count - 1].Date;
            }
        }
        public T this[int idx]
        {
            get
            {
                if (idx < 0 || idx >= objList.Count)
                    return default(T);
                return objList[idx];
            }
        }
        public T this[DateTime date]
        {
            get
            {
                // Only whole days count, truncated toward zero. With StartDate at 1 March 00:00, a
                // date of 3 March 18:00 gives 2, the third slot. A date less than a day before
                // StartDate still gives 0, and only a full day or more before it gives a negative
                // index and default(T).
                int idx = (date - StartDate).Days;
                if (idx < 0 || idx >= objList.Count)
                    return default(T);
                return objList[idx];
            }
        }

        public DailyCacheContainer(DateTime startDate, DateTime endDate)
        {
            InitContainer(startDate, endDate);
        }
        public void InitContainer(DateTime startDate, DateTime endDate)
        {
            objList = new List<T>();
            // An end date a full day or more before the start date makes days zero or less, which
            // leaves the list empty. Equal dates give one item.
            double days = 1 + (endDate - startDate).Days;
            DateTime tmp = startDate;
            for (int i = 0; i < days; i++)
            {
                objList.Add(new T() { Date = tmp });
                tmp = tmp.AddDays(1);
            }
        }
        public DailyCacheContainer<T> Clone()
        {
            // The constructor builds a one-day list that is cleared at once. The loop then refills
            // it with each item's own Clone, so the copy keeps the same count and dates.
            DailyCacheContainer<T> mapData2 = new DailyCacheContainer<T>(this.StartDate, this.StartDate);
            mapData2.objList.Clear();
            foreach (T obj in this.objList)
            {
                mapData2.objList.Add(obj.Clone());
            }
            return mapData2;
        }
        public int GetOffset(DateTime date)
        {
            int idx = (date - StartDate).Days;
            return idx;
        }
    }
}
