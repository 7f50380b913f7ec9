/*
 * Keeps a set of serial keys as a list of SerialKeyObject runs, each covering consecutive keys
 * with one ID per key, so a block of numbered keys costs one entry. The list is ordered by key
 * width and then FirstKey. Lookups build a one-key probe run and binary-search the list with
 * SearchComparerContainMatch to find the run holding a key. AddSerialKey and RemoveKey extend,
 * merge, shrink or split runs under a lock, while BuildContainer appends keys in call order.
 * Serialization writes every run inline after the build time and ready flag.
 */
using System;
using System.Collections.Generic;

namespace MelraBex
{
    /// <summary>
    /// 对SerialKeyObject<T>的容器管理
    /// 连续编号的一类编号，用范围代表
    /// </summary>
    [Serializable]
    [System.Diagnostics.DebuggerDisplayAttribute("Count={Count}, Flag={_FlagOptions}, BuiltTime={BuiltTime}")]
    public class SerialKeyObjectContainer<T> : IDCacheObject, System.Runtime.Serialization.ISerializable
    {
        public int GetTotalKeyCount()
        {
            // Counts individual keys across all runs, whereas Count counts runs.
            var n = 0;
            foreach (var key in SerialKeyList)
            {
                n += key.Count;
            }
            return n;
        }

        public int Count
        {
            get
            {
                return SerialKeyList.Count;
            }
        }
        /// <summary>
        /// 构造SerialKeyObjectContainer的时间
        /// </summary>
        public DateTime BuiltTime
        {
            get;
            set;
        }
        public string BuildInfo
        {
            get;
            set;
        }
        /// <summary>
        /// 所有的SerialKeyObject列表
        /// </summary>
        public List<SerialKeyObject<T>> SerialKeyList
        {
            get;
            set;
        }
        /// <summary>
        /// 当前正在构造的SerialKeyObject
        /// </summary>
        public SerialKeyObject<T> CurrentKey
        {
            get;
            set;
        }

        public bool IsReady
        {
            get;
            set;
        }

        /// <summary>
        /// Held only inside AddSerialKey and RemoveKey; the other methods read and change
        /// SerialKeyList without it.
        /// </summary>
        object LockCtrl = new object();

        public SerialKeyObjectContainer()
        {
            BuildInfo = "";
            SerialKeyList = new List<SerialKeyObject<T>>();
        }

        public void Sort()
        {
            // Restores the width-then-FirstKey order that every BinarySearch here depends on.
            SerialKeyList.Sort(new SortComparer());
        }

        public List<SerialKeyObject<T>> ToOrderArray()
        {
            // Returns the live list itself, so changes made through it affect the container.
            return SerialKeyList;
        }

        public void BuildContainer(string newKey, T id)
        {
            // Extends CurrentKey when newKey has the same width and is exactly its NextKey;
            // otherwise it opens a new run at the end without sorting. Feeding A001, A002, A004
            // gives runs A001-A002 and A004, so keys must arrive in order, or Sort must follow,
            // for the searches to work.
            if (CurrentKey == null || CurrentKey.Length != newKey.Length || CurrentKey.NextKey != newKey)
            {
                CurrentKey = new SerialKeyObject<T>(newKey, id);
                SerialKeyList.Add(CurrentKey);
            }
            else
            {
                CurrentKey.SetLastKey(newKey, id);
            }
        }

        public bool RemoveKey(string key)
        {
            lock (LockCtrl)
            {
                // The probe holds only key, so the contain-match comparer finds the run whose
                // range includes key, or gives a negative index when none does.
                var sko = new SerialKeyObject<T>(key);
                var index = SerialKeyList.BinarySearch(sko, new SearchComparerContainMatch());
                if (index < 0)
                {
                    return false;
                }
                sko = SerialKeyList[index];
                // A one-key run is removed outright instead of being shrunk to nothing.
                if (sko.Count < 2)
                {
                    SerialKeyList.RemoveAt(index);
                    return true;
                }
                if (sko.FirstKey == key)
                {
                    sko.RemoveFirstKey();
                    return true;
                }
                else if (sko.LastKey == key)
                {
                    sko.RemoveLastKey();
                    return true;
                }
                // Key lies strictly inside the run, so the run is split. Removing A003 from
                // A001-A005 copies the tail A004-A005 into a new run, truncates the old run to
                // A001-A002 and inserts the tail right after it. CurrentKey is left pointing at
                // the tail.
                CurrentKey = new SerialKeyObject<T>("");
                CurrentKey.Copy(sko, SerialKeyObject<T>.GetNextSerialString(key));
                sko.Truncate(key);
                SerialKeyList.Insert(index + 1, CurrentKey);
            }
            return true;
        }
        /// <summary>
        /// 查找可以使用的Serial字符串
        /// </summary>
        public string FindAvailiableSerialKey(string key)
        {
            // An empty key gives the key after the first run. Otherwise a key in no run is
            // returned as is, and a used key yields the NextKey of the run holding it.
            if (string.IsNullOrEmpty(key))
                return SerialKeyList[0].NextKey;

            var sko = new SerialKeyObject<T>(key);
            var index = SerialKeyList.BinarySearch(sko, new SearchComparerContainMatch());
            if (index < 0)
            {
                return key;
            }
            sko = SerialKeyList[index];
            return sko.NextKey;
        }
        /// <summary>
        /// 查找某个数值的Serial
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public SerialKeyObject<T> FindSerialKey(string key)
        {
            // Returns the run containing key, the first run for an empty key, or null.
            if (string.IsNullOrEmpty(key))
                return SerialKeyList[0];

            var sko = new SerialKeyObject<T>(key);
            var index = SerialKeyList.BinarySearch(sko, new SearchComparerContainMatch());
            if (index < 0)
            {
                return null;
            }
            sko = SerialKeyList[index];
            return sko;
        }


        /// <summary>
        /// 查找最接近某个数值的Serial
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public SerialKeyObject<T> FindClosestSerialKey(string key)
        {
            if(string.IsNullOrEmpty(key))
                return SerialKeyList[0];

            var sko = new SerialKeyObject<T>(key);
            var index = SerialKeyList.BinarySearch(sko, new SearchComparerContainMatch());
            // When no run contains key, FindIndexLowerBound picks the nearest run starting below
            // it. If key sorts after every run, the last run is returned when key is ordinally
            // past its LastKey, and the first run otherwise.
            if (index < 0)
            {
                index = FindIndexLowerBound(sko);
                if (index < 0)
                {
                    if (SerialKeyList.Count == 0)
                    {
                        return null;
                    }
                    sko = SerialKeyList[SerialKeyList.Count - 1];
                    if (string.CompareOrdinal(key, sko.LastKey) > 0)
                    {
                        return sko;
                    }
                    return SerialKeyList[0];
                }
            }
            sko = SerialKeyList[index];
            return sko;
        }

        /// <summary>
        /// Binary search by CompareTo, i.e. width, then FirstKey, that returns the last run
        /// starting before the probe. For runs starting A001, A010 and A020 and probe A015: pivot
        /// A010 compares less, so low moves up; pivot A020 compares greater and A015 is above A010,
        /// so index 1 is returned. A probe below every run gives 0; an empty list, or a probe above
        /// every run, gives -1.
        /// </summary>
        public int FindIndexLowerBound(SerialKeyObject<T> searchCriteria)
        {
            var low = 0;
            var high = Count - 1;
            while (low <= high)
            {
                int pivot = (low + high) / 2;
                var cmp = searchCriteria.CompareTo(SerialKeyList[pivot]);
                if (cmp < 0)                    // it's in the lower half.
                {
                    if (pivot <= 0)
                    {
                        return pivot;
                    }
                    if (searchCriteria.CompareTo(SerialKeyList[pivot - 1]) > 0)
                    {
                        return pivot - 1;
                    }
                    high = pivot - 1;           // search lower half.
                }
                else if (cmp > 0)               // it's in the upper half.
                {
                    low = pivot + 1;            // search upper half.
                }
                else
                {
                    return pivot;               // got it!
                }
            }
            return -1;                          // didn't find it.
        }

        /// <summary>
        /// True when the key was stored; false when it was already present or an exception
        /// occurred.
        /// </summary>
        public bool AddSerialKey(string newKey, T id)
        {
            lock (LockCtrl)
            {
                try
                {
                    var sko = new SerialKeyObject<T>(newKey, id);
                    // SearchComparerMatchNext finds the run whose NextKey equals newKey, the run
                    // newKey would extend.
                    var index = SerialKeyList.BinarySearch(sko, new SearchComparerMatchNext());
                    if (index >= 0)
                    {
                        sko = SerialKeyList[index];
                        // A key at or before LastKey is already inside the run.
                        if (string.CompareOrdinal(newKey, sko.LastKey) <= 0)
                        {
                            return false;
                        }
                        sko.SetLastKey(newKey, id);
                        if (index >= SerialKeyList.Count - 1)
                        {
                            return true;
                        }
                        // If newKey's successor starts the next run, the two runs now touch and
                        // are merged: with A001-A003 and A005-A007, adding A004 gives A001-A007.
                        var next = SerialKeyObject<T>.GetNextSerialString(newKey);
                        var nextsko = SerialKeyList[index + 1];
                        if (next != nextsko.FirstKey)
                        {
                            return true;
                        }
                        sko.Combine(nextsko);
                        SerialKeyList.RemoveAt(index + 1);
                        return true;
                    }
                    // No run ends right before newKey; a run that contains it means a duplicate.
                    index = SerialKeyList.BinarySearch(sko, new SearchComparerContainMatch());
                    if (index >= 0)
                    {
                        return false;
                    }
                    // Since newKey is in no run, a run holding its successor starts at that
                    // successor and newKey is prepended to it; with no such run, a new one-key run
                    // is added and the list re-sorted.
                    var first = new SerialKeyObject<T>(SerialKeyObject<T>.GetNextSerialString(newKey));
                    index = SerialKeyList.BinarySearch(first, new SearchComparerContainMatch());
                    if (index < 0)
                    {
                        CurrentKey = new SerialKeyObject<T>(newKey, id);
                        SerialKeyList.Add(CurrentKey);
                        Sort();
                        return true;
                    }
                    first = SerialKeyList[index];
                    first.SetFirstKey(newKey, id);
                    return true;
                }
                catch (Exception ex)
                {
                }
                return false;
            }
        }

        /// <summary>
        /// 设置序列串
        /// </summary>
        /// <param name="strStartCode"></param>
        /// <param name="strEndCode"></param>
        /// <param name="IdList"></param>
        public void SetSerialKey(string strStartCode, string strEndCode, List<T> IdList)
        {

            // An empty IdList removes only strStartCode. Otherwise consecutive keys from
            // strStartCode get one ID each; keys already present keep their IDs, because
            // AddSerialKey returns false for them and the result is not checked.
            if (IdList.Count == 0)
            {
                RemoveKey(strStartCode);
                return;
            }
            var newKey = strStartCode;
            AddSerialKey(newKey, IdList[0]);
            for (var i = 1; i < IdList.Count; i++)
            {
                newKey = SerialKeyObject<T>.GetNextSerialString(newKey);
                AddSerialKey(newKey, IdList[i]);
            }
        }

        /// <summary>
        /// 更新KEY并返回当前区域对应的值
        /// </summary>
        /// <param name="strOldCode"></param>
        /// <param name="strNewCode"></param>
        /// <returns>旧值</returns>
        public T UpdateSerialKey(string strOldCode, string strNewCode)
        {
            // Moves an ID to a new key: the ID under strOldCode is read, that key is removed, and
            // the same ID is added under strNewCode and returned. Equal codes give default(T) with
            // no change; an empty old code adds strNewCode with default(T).
            if (strOldCode == strNewCode)
            {
                return default(T);
            }
            var oldid = default(T);
            if (!string.IsNullOrEmpty(strOldCode))
            {
                oldid = FindSerialKeyObject(strOldCode);
                RemoveKey(strOldCode);
            }
            if (!string.IsNullOrEmpty(strNewCode))
            {
                AddSerialKey(strNewCode, oldid);
            }
            return oldid;
        }

        public void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext ctxt)
        {
            // Runs are written in the same layout SerialKeyObject.GetObjectData uses, after
            // BuiltTime, IsReady and the run count; BuildInfo and CurrentKey are not stored.
            SerializationWriter sw = SerializationWriter.GetWriter();
            sw.Write(BuiltTime);
            sw.Write(IsReady);
            sw.Write(SerialKeyList.Count);
            foreach (var ii in this.SerialKeyList)
            {
                sw.Write(ii.Length);
                sw.Write(ii.FirstKey);
                sw.Write(ii.LastKey);
                sw.Write(ii.IDList.Count);
                foreach (var obj in ii.IDList)
                {
                    sw.WriteObject(obj);
                }
            }
            sw.AddToInfo(info);
        }

        public SerialKeyObjectContainer(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext ctxt)
        {
            var sr = SerializationReader.GetReader(info);
            // A width-0 placeholder, so the next BuildContainer call with a non-empty key starts a
            // fresh run instead of extending a restored one.
            CurrentKey = new SerialKeyObject<T>("");
            SerialKeyList = new List<SerialKeyObject<T>>();
            this.BuiltTime = sr.ReadDateTime();
            IsReady = sr.ReadBoolean();
            var slcount = sr.ReadInt32();
#pragma warning disable 0612
#pragma warning disable 0618
            if (slcount < 0)
            {
                return;
            }
            int len, count;
            string ff, lk;
            for (var i = 0; i < slcount; i++)
#pragma warning restore 0612
#pragma warning restore 0618
            {
                len = sr.ReadInt32();
                ff = sr.ReadString();
                lk = sr.ReadString();
                count = sr.ReadInt32();
                // The internal constructor presets Count to the stored ID count, and the loop
                // below fills IDList to match; a negative count stops reading after adding this
                // run.
                var sko = new SerialKeyObject<T>(ff, lk, len, count);
                SerialKeyList.Add(sko);
                if (count < 0)
                {
                    return;
                }
                for (var j = 0; j < count; j++)
                {
                    var id = (T)sr.ReadObject();
                    sko.IDList.Add(id);
                }
            }
        }

        /// <summary>
        /// 根据Key查找ID
        /// </summary>
        /// <returns></returns>
        public T FindSerialKeyObject(string strKey)
        {
            // Finds the run holding strKey, then the ID at strKey's offset in it; default(T) if
            // either step misses.
            var tmp = FindSerialKey(strKey);
            if (tmp == null)
            {
                return default(T);
            }
            return tmp.GetSerialKeyObject(strKey);
        }

        /// <summary>
        /// 检查Order顺序,验证连续性Key的正确性
        /// </summary>
        /// <returns></returns>
        public string CheckOrder()
        {
            try
            {
                // Returns text naming the first adjacent pair in reversed CompareTo order, or null
                // when the list is empty, in order, or an exception occurs.
                if (SerialKeyList == null || SerialKeyList.Count == 0)
                {
                    return null;
                }
                SerialKeyObject<T> sko = SerialKeyList[0];
                SerialKeyObject<T> sko1;
                for (var i = 1; i < SerialKeyList.Count; i++)
                {
                    sko1 = SerialKeyList[i];
                    if (sko1.CompareTo(sko) < 0)
                    {
                        return string.Format("[{0}] -- [{1}]", sko.ToString(), sko1.ToString());
                    }
                    sko = sko1;
                }
            }
            catch (Exception ex)
            {
            }
            return null;
        }

        public class SortComparer : IComparer<SerialKeyObject<T>>
        {
            #region IComparer Members

            public int Compare(SerialKeyObject<T> objA, SerialKeyObject<T> objB)
            {
                // Same order as SerialKeyObject.CompareTo: width first, then ordinal FirstKey.
                if (objA.Length != objB.Length)
                {
                    return objA.Length - objB.Length;
                }
                return string.CompareOrdinal(objA.FirstKey, objB.FirstKey);
            }

            #endregion
        }

        public class SearchComparerMatchNext : IComparer<SerialKeyObject<T>>
        {
            #region IComparer Members

            public int Compare(SerialKeyObject<T> objA, SerialKeyObject<T> objB)
            {
                // List.BinarySearch passes the list element as objA and the probe as objB. It
                // returns 0 when the element's NextKey equals the probe's key; otherwise the sign
                // shows whether NextKey falls before or after it, and an element starting after
                // the probe compares greater.
                if (objA.Length != objB.Length)
                {
                    return objA.Length - objB.Length;
                }
                var n = string.CompareOrdinal(objA.FirstKey, objB.FirstKey);
                if (n <= 0)
                {
                    n = string.CompareOrdinal(objA.NextKey, objB.FirstKey);
                }
                return n;
            }

            #endregion

        }

        public class SearchComparerContainMatch : IComparer<SerialKeyObject<T>>
        {
            #region IComparer Members

            public int Compare(SerialKeyObject<T> objA, SerialKeyObject<T> objB)
            {
                // Returns 0 when the probe's key lies in the element's FirstKey to LastKey range:
                // for element A001-A005 and probe A003, A001 is below A003 and A005 is not, so 0.
                // An element ending before the key compares less, and one starting after it
                // compares greater.
                if (objA.Length != objB.Length)
                {
                    return objA.Length - objB.Length;
                }
                var n = string.CompareOrdinal(objA.FirstKey, objB.FirstKey);
                if (n <= 0)
                {
                    n = string.CompareOrdinal(objA.LastKey, objB.FirstKey);
                    if (n >= 0)
                    {
                        return 0;
                    }
                }
                return n;
            }

            #endregion

        }

    }
}
