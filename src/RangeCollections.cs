/*
 * Provides a generic inclusive range over any comparable type, and a list of such ranges that
 * returns the first range containing a given value. A range whose End is null acts as a
 * single-value match on Start.
 */
using System;
using System.Collections.Generic;

namespace MelraBex
{
    [System.Diagnostics.DebuggerDisplay("Start={Start}, End={End}")]
    public class RangeBase<T> where T : IComparable<T>
    {
        public T Start
        {
            set; get;
        } 
        public T End
        {
            set; get;
        }
        /// <summary>
        /// Inclusive at both ends: with Start 5 and End 10, both 5 and 10 match, while 11 does not.
        /// A null End, possible only for reference types, makes the range match Start alone.
        /// </summary>
        public bool IsBetween(T data)
        {
            if (End == null)
            {
                if (Start.CompareTo(data) == 0)
                    return true;
                else
                    return false;
            }
            if (Start.CompareTo(data) <= 0)
            {
                if (End.CompareTo(data) >= 0)
                {
                    return true;
                }
            }
            return false;
        }
    }
    public class RangeCollections<T> where T : IComparable<T>
    {
        public List<RangeBase<T>> Container
        {
            get;
            set;
        }
        public RangeCollections()
        {
            this.Container = new List<RangeBase<T>>();
        }
        public void Add(RangeBase<T> obj)
        {
            this.Container.Add(obj);  
        }
        /// <summary>
        /// Scans linearly in insertion order, so with overlapping ranges the earliest one added
        /// wins; null means no range contains obj.
        /// </summary>
        public RangeBase<T> Search(T obj)
        {
            foreach (RangeBase<T> item  in this.Container)
            {
                if (item.IsBetween(obj))
                    return item;   
            }
            return null; 
        }
    }
}
