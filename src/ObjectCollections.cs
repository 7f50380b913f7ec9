/*
 * ObjectCollections is a List<T> tagged with a key, and ObjectReference is a key-sorted dictionary
 * of such lists. AddReference groups objects by key and creates the group on first use. Both
 * classes offer NavigatorObjects, which walks a snapshot and calls a callback on each item until
 * the callback returns false.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace MelraBex
{
    [Serializable]
    [System.Diagnostics.DebuggerDisplay("Count={Count}}")]
    public class ObjectCollections<K, T> : List<T>
    {
        public K Key { get; set; }

        public int NavigatorObjects(Predicate<T> callback)
        {
            return NavigatorObjects(0, 0, callback);
        }

        public int NavigatorObjects(int start, int total, Predicate<T> callback)
        {
            int index = 0;
            // Skips start items and copies the rest, so the callback may change this list without
            // breaking the loop. A total of 0 means no limit. With start 2 and total 3 on ten
            // items, the third to fifth items are visited and 3 is returned.
            var list = this.Skip(start).ToList();
            foreach (var obj in list)
            {
                if (total > 0 && index >= total)
                    break;
                // The item is counted before the callback runs, so an item whose callback returns
                // false or throws still counts. Exceptions are swallowed and the walk continues.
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
    }

    [Serializable]
    [System.Diagnostics.DebuggerDisplay("Count={Count}}")]
    public class ObjectReference<K, T> : SortedDictionary<K, ObjectCollections<K, T>>
    {
        public ObjectCollections<K, T> AddReference(K key, T obj)
        {
            ObjectCollections<K, T> cobj = null;
            if (this.TryGetValue(key, out cobj) == false)
            {
                cobj = new ObjectCollections<K, T>();
                cobj.Key = key;
                this.Add(key, cobj);
            }

            cobj.Add(obj);
            return cobj;
        }

        public int NavigatorObjects(Predicate<ObjectCollections<K, T>> callback)
        {
            return NavigatorObjects(0, 0, callback);
        }

        public int NavigatorObjects(int start, int total, Predicate<ObjectCollections<K, T>> callback)
        {
            // This overload ignores start and total. Every group is visited in key order until the
            // callback returns false, and that last group is counted as well.
            int index = 0;
            var list = this.Values.ToList();
            foreach (var obj in list)
            {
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
    }
}
