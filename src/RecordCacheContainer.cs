/*
 * An int-keyed cache of objects identified by m_RecordID, with no build status: nothing is loaded
 * automatically. Entries arrive through Add, Append, the indexer setter, GetCacheObject or
 * BuildCache. Values and the enumerator hand out copied lists, so callers can remove entries while
 * iterating over them. Only Add, GetCacheObject and BuildCache take the dictionary lock.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace MelraBex
{
    [System.Diagnostics.DebuggerDisplay("Count={Count}")]
    public class RecordCacheContainer<T> where T : IIDCacheObject, new()
    {
        Dictionary<int, T> ObjList;

        public RecordCacheContainer()
        {
            ObjList = new Dictionary<int, T>();
        }

        public int Count
        {
            get
            {
                return ObjList.Count;
            }
        }

        public List<T> Values
        {
            get
            {
               // Each call copies every value into a new list, so the cost grows with Count.
               return ObjList.Values.ToList();
            }
        }

        public bool TryGetValue(int key, out T value)
        {
            return ObjList.TryGetValue(key, out value);
        }

        public T TryGetCacheObject(int key)
        {
            T value = default(T);
            if (ObjList.TryGetValue(key, out value))
            {
                return value;
            }
            return default(T);
        }

        public T GetCacheObject(int key, Predicate<T> callback)
        {
            try
            {
                lock (ObjList)
                {
                    T value = default(T);
                    if (ObjList.TryGetValue(key, out value))
                    {
                        // An entry stored under a key other than its own m_RecordID, as BuildCache
                        // and the indexer setter allow, gets the key as its ID and is refreshed
                        // through the callback. The callback's result is ignored here.
                        if (value.m_RecordID != key && callback != null)
                        {
                            value.m_RecordID = key;
                            callback(value);
                        }
                        return value;
                    }

                    value = new T();
                    // The new object gets the key as its ID before the callback runs, so the
                    // callback can load by that ID. With no callback the bare object is stored. A
                    // false result discards it.
                    value.m_RecordID = key;
                    if (callback == null){
                        ObjList.Add(key, value);
                        return value;
                    }
                     
                    if (callback(value) == false)
                        return default(T);

                    ObjList.Add(key, value);
                    return value;
                }
            }
            catch (Exception ex)
            {
                DataProcessorsBase.DumpError(ex);
            }

            return default(T);
        }

        public T First
        {
            get
            {
                if (ObjList.Count == 0)
                {
                    return default(T);
                }
                // Which item comes first depends on the dictionary's enumeration order, which Sort
                // rearranges.
                return ObjList.Values.ElementAt<T>(0);
            }
        }

        public T this[int key]
        {
            get
            {
                T value;
                if (ObjList.TryGetValue(key, out value))
                {
                    return value;
                }
                return default(T);
            }

            set
            {
                // Replaces an existing entry, then calls Add, which is skipped when
                // value.m_RecordID already exists. For a new key, the value is stored under its
                // own m_RecordID, not under key.
                if (ObjList.ContainsKey(key))
                {
                    ObjList[key] = value;
                }

                Add(value);
            }
        }

        public void Add(T item)
        {
            try
            {
                lock (ObjList)
                {
                    // A duplicate m_RecordID is ignored, so the first object added keeps the slot.
                    if (ObjList.ContainsKey(item.m_RecordID))
                    {
                        return;
                    }

                    ObjList.Add(item.m_RecordID, item);
                }
            }
            catch (Exception ex)
            {
            }
        }

        public void Append(List<T> list)
        {
            foreach (T item in list)
            {
                Add(item);
            }
        }
        
        public IEnumerator GetEnumerator()
        {
            List<T> temp = this.Values;
            foreach (T value in temp)
            {
                yield return value;
            }
        }

        /// <summary>
        /// A virtual hook that is empty here, and nothing in this class calls it.
        /// </summary>
        public virtual void ClearCache()
        {
        }
 
        public bool ContainsKey(int key)
        {
            return ObjList.ContainsKey(key);
        }

        public bool ContainsValue(T key)
        {
            return ObjList.ContainsValue(key);
        }

        public void Sort(Comparison<T> comparison)
        {
            try
            {
                // Rebuilds the dictionary by adding the entries back in sorted order, which
                // changes only the enumeration order seen by Values and First.
                List<KeyValuePair<int, T>> cache = ObjList.ToList();
                cache.Sort((objA, objB) => comparison(objA.Value, objB.Value));
                ObjList.Clear();
                foreach (var obj in cache)
                {
                    ObjList.Add(obj.Key, obj.Value);
                }
            }
            catch (Exception ex)
            {
            }
        }

        public List<T> FindObjects(Predicate<T> callback)
        {
            List<T> result = new List<T>();
            try
            {
                foreach (var obj in Values)
                {
                    if (callback(obj))
                    {
                        result.Add(obj);
                    }
                }
            }
            catch (Exception ex)
            {
            }

            return result;
        }

        public int RemoveObjects(Predicate<T> callback)
        {
            int total = 0;
            try
            {
                // Values is a copy, so removing from the dictionary in the loop is allowed. The
                // count of removals is returned, and a callback exception stops the walk without
                // undoing earlier removals.
                foreach (var obj in Values)
                {
                    if (callback(obj))
                    {
                        ObjList.Remove(obj.m_RecordID);
                        total++;
                    }
                }
            }
            catch (Exception ex)
            {
            }

            return total;
        }

        public int NavigatorObjects(Predicate<T> callback)
        {
            return NavigatorObjects(0, 0, callback);
        }

        public int NavigatorObjects(int start, int total, Predicate<T> callback)
        {
             // With start 1 and total 2 on five entries, the second and third entries are visited
             // and 2 is returned. An item is counted before its callback, so one that returns
             // false or throws still counts.
             int index = 0;
            foreach (var obj in Values.Skip(start))
            {
                if (total > 0 && index >= total)
                    break;
                index++;
                try
                {
                    if (callback(obj) == false)
                        break;

                }
                catch (Exception ex)
                {
                }
            }
            return index;
        }

        public T BuildCache(int key, Predicate<T> callback)
        {
            T value;
            lock (ObjList)
            if (ObjList.TryGetValue(key, out value) == false)
            {
                 // Unlike GetCacheObject, m_RecordID is not set to key. The object is stored
                 // before the callback runs and is kept whatever the callback returns, and the
                 // callback runs inside the lock.
                 value = new T();
                ObjList.Add(key, value);
                callback(value);
            }

            return value;
        }
    }
}
