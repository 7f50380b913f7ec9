using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.Serialization;

namespace MelraBex
{
    /// <summary>
    /// 有序对象列表：按 CompareTo 保持顺序，二分法查找，支持 &amp; ^ | 集合运算。
    /// </summary>
    [Serializable]
    [DebuggerDisplay("Count={Count}")]
    public class SerialObjectList<T> : ISerializable where T : IComparable<T>
    {
        public List<T> ObjList { get; set; }

        public int Count
        {
            get
            {
                return ObjList.Count;
            }
        }

        public T this[int idx]
        {
            get
            {
                return ObjList[idx];
            }
        }

        public SerialObjectList()
        {
            ObjList = new List<T>();
        }

        public static explicit operator List<T>(SerialObjectList<T> rhs)
        {
            return rhs.ObjList;
        }

        public List<T>.Enumerator GetEnumerator()
        {
            return ObjList.GetEnumerator();
        }

        public void Sort()
        {
            ObjList.Sort();
        }

        public void Clear()
        {
            ObjList.Clear();
        }

        public void RemoveAt(int idx)
        {
            ObjList.RemoveAt(idx);
        }

        public bool Remove(T item)
        {
            int idx = DirectSearch(item);
            if (idx < 0)
            {
                return false;
            }
            ObjList.RemoveAt(idx);
            return true;
        }

        public int DirectSearch(T item)
        {
            return ObjList.BinarySearch(item);
        }

        public int DirectSearch(T item, IComparer<T> comparer)
        {
            return ObjList.BinarySearch(item, comparer);
        }

        public bool IsExists(T item)
        {
            return DirectSearch(item) >= 0;
        }

        /// <summary>
        /// 找到相同的对象则返回它，否则返回 default(T)。
        /// </summary>
        public T RetrieveObject(T item)
        {
            int idx = DirectSearch(item);
            return idx < 0 ? default(T) : ObjList[idx];
        }

        /// <summary>
        /// 按顺序插入（相同的排在后面），顺序加入时直接追加。
        /// </summary>
        public void AddByOrder(T item)
        {
            ObjList.Insert(FindIndexUpperBound(item) + 1, item);
        }

        /// <summary>
        /// 不存在时按顺序插入；已存在时返回原对象，replace 为真则以新对象取代。
        /// </summary>
        public T AddInOrder(T item, bool replace)
        {
            int idx = DirectSearch(item);
            if (idx < 0)
            {
                ObjList.Insert(~idx, item);
                return item;
            }
            if (replace)
            {
                ObjList[idx] = item;
            }
            return ObjList[idx];
        }

        /// <summary>
        /// 区间 [from, to] 与列表的范围是否重叠。
        /// </summary>
        public bool IsOverlay(T from, T to)
        {
            return Count > 0 && from.CompareTo(ObjList[Count - 1]) <= 0 && to.CompareTo(ObjList[0]) >= 0;
        }

        /// <summary>
        /// 第一个不小于 item 的位置，没有则返回 -1。
        /// </summary>
        public int FindIndexLowerBound(T item)
        {
            int lo = 0, hi = Count;
            while (lo < hi)
            {
                int mid = lo + (hi - lo) / 2;
                if (ObjList[mid].CompareTo(item) < 0)
                    lo = mid + 1;
                else
                    hi = mid;
            }
            return lo < Count ? lo : -1;
        }

        /// <summary>
        /// 最后一个不大于 item 的位置，没有则返回 -1。
        /// </summary>
        public int FindIndexUpperBound(T item)
        {
            int lo = 0, hi = Count;
            while (lo < hi)
            {
                int mid = lo + (hi - lo) / 2;
                if (ObjList[mid].CompareTo(item) <= 0)
                    lo = mid + 1;
                else
                    hi = mid;
            }
            return lo - 1;
        }

        /// <summary>
        /// 交集
        /// </summary>
        public static SerialObjectList<T> operator &(SerialObjectList<T> aList, SerialObjectList<T> bList)
        {
            return Merge(aList, bList, false, true, false);
        }

        /// <summary>
        /// 异或：只在其中一个列表里的对象
        /// </summary>
        public static SerialObjectList<T> operator ^(SerialObjectList<T> aList, SerialObjectList<T> bList)
        {
            return Merge(aList, bList, true, false, true);
        }

        /// <summary>
        /// 去重的并集
        /// </summary>
        public static SerialObjectList<T> operator |(SerialObjectList<T> aList, SerialObjectList<T> bList)
        {
            return Merge(aList, bList, true, true, true);
        }

        /// <summary>
        /// 合并两个有序列表，按参数保留只在 A、两者都有、只在 B 的对象。
        /// </summary>
        private static SerialObjectList<T> Merge(SerialObjectList<T> aList, SerialObjectList<T> bList, bool onlyA, bool both, bool onlyB)
        {
            SerialObjectList<T> newList = new SerialObjectList<T>();
            int n = 0, m = 0;
            while (n < aList.Count || m < bList.Count)
            {
                int result = n == aList.Count ? 1 : (m == bList.Count ? -1 : aList[n].CompareTo(bList[m]));
                if (result < 0)
                {
                    if (onlyA) newList.ObjList.Add(aList[n]);
                    n++;
                }
                else if (result > 0)
                {
                    if (onlyB) newList.ObjList.Add(bList[m]);
                    m++;
                }
                else
                {
                    if (both) newList.ObjList.Add(aList[n]);
                    n++;
                    m++;
                }
            }
            return newList;
        }

        #region 序列化相关

        public virtual void GetObjectData(SerializationInfo info, StreamingContext ctxt)
        {
            SerializationWriter writer = SerializationWriter.GetWriter();
            writer.Write<T>(ObjList);
            writer.AddToInfo(info);
        }

        protected SerialObjectList(SerializationInfo info, StreamingContext ctxt)
        {
            IList<T> list = SerializationReader.GetReader(info).ReadList<T>();
            ObjList = list == null ? new List<T>() : new List<T>(list);
        }

        #endregion
    }
}
