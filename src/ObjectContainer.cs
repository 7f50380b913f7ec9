/*
 * Keeps records in insertion order and finds them by RecordID, either through an optional
 * id-to-position dictionary or, while that dictionary is null, by a linear scan. The dictionary
 * exists only after CreateIndex runs. Add keeps it in step, and removals rebuild it because later
 * positions shift. Clear drops it, so lookups scan again. Enumeration skips null entries, though
 * Count, Values and the position-based methods still include them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

// ReSharper disable once CheckNamespace
namespace MelraBex
{
    [Serializable]
    [DebuggerDisplay("Count={" + nameof(Count) + "}}")]
    public class ObjectContainer<T> : IEnumerable<T> where T : IRecordID
    {
        //保证列表在排序的情况下仍能正常工作
        protected Dictionary<int, int> ObjecIndex;

        protected List<T> Container;

        public ObjectContainer()
        {
            Container = new List<T>();
        }

        //从对象
        protected void InternalSetContainer(ObjectContainer<T> rhs)
        {
            // Assigns the other container's list and dictionary references rather than copying
            // them, so later changes through either container show in both.
            Container = rhs.Container;
            ObjecIndex = rhs.ObjecIndex;
        }

        public List<int> RecordIDs
        {
            get { return Container.Select(s => s.RecordID).ToList(); }
        }

        public List<T> Values
        {
            get { return Container; }
        }

        public int Count => Container.Count;

        public T Last
        {
            get
            {
                if (Container.Count < 1) return default(T);
                return Container[Container.Count - 1];
            }
        }

        /// <summary>
        /// Unknown ids give default(T) instead of throwing, and the setter adds the value at the
        /// end when the id is absent.
        /// </summary>
        public T this[int id]
        {
            get
            {
                int idx = GetObjectIndex(id);
                if (idx < 0 || idx >= Container.Count) return default(T);
                return Container[idx];
            }

            set { UpdateItem(id, value); }
        }

        public int GetObjectIndex(int id)
        {
            int v;
            if (ObjecIndex == null) {
                v=Container.FindIndex(item => item.RecordID == id);
                return v;
            }
            if (ObjecIndex.TryGetValue(id, out v)) {
                return v;
            }
            return -1;
        }

        public void Append(List<T> objList)
        {
            foreach (T x in objList) Add(x);
        }

        public void UpdateFormDataList(List<T> objList)
        {
            try {
                // A null list is replaced by the given one, otherwise the items are added; in both
                // cases the dictionary is then rebuilt, and any exception is discarded.
                if (Container == null) {
                    Container = objList;
                }
                else {
                    Append(objList);
                }

                CreateIndex();
            }
            catch (Exception) { }
        }

        //使用不同对象容器直接替换内部数据
        //只用于本地之间数据转移
        public void SetContainer(ObjectContainer<T> list)
        {
            // A null or empty source empties this container and drops its dictionary; otherwise
            // items are copied into the existing list, and the dictionary is rebuilt only if one
            // already existed.
            if (list.Container == null || list.Container.Count == 0) {
                Clear();
                return;
            }

            Container.Clear();
            Container.AddRange(list.Container);
            if (ObjecIndex != null) CreateIndex();
        }

        public void SetContainer(List<T> list)
        {
            //空列表不允许设置
            if (list == null) {
                Clear();
            }
            else {
                // The given list itself becomes the storage, so the caller's later changes to it
                // affect this container.
                Container = list;
                if (ObjecIndex != null) CreateIndex();
            }
        }

        //建立索引
        public void CreateIndex()
        {
            try {
                var nidx = new Dictionary<int, int>();
                for (int i = 0; i < Container.Count; i++) {
                    int id = Container[i].RecordID;

                    // Duplicate ids are reported and skipped, so ids 7, 9, 7 at positions 0, 1, 2
                    // give a dictionary of 7 to 0 and 9 to 1.
                    if (nidx.ContainsKey(id)) {
                        DataProcessorsBase.PrintError("CreateIndex 已添加了具有相同键的项 {0}", id);
                        continue;
                    }

                    nidx.Add(id, i);
                }

                // Replaces the old dictionary only after the whole loop succeeds; on an exception
                // the previous one stays.
                ObjecIndex = nidx;
            }
            catch (Exception Err) {
                DataProcessorsBase.DumpError(Err, new ProcessHandle((WebPageLib)null));
            }
        }

        //添加缓存索引项
        public virtual void AddIndex(T value)
        {
        }

        public void Append(T value)
        {
            // Adds without touching the dictionary, so when one exists, id lookups miss this item
            // until CreateIndex runs.
            Container.Add(value);
        }

        public int Add(T value)
        {
            int nid = Container.Count;
            Container.Add(value);
            // A null value or an id already indexed is stored in the list but not indexed; the
            // return value is the new item's position.
            if (ObjecIndex != null && value != null && !ObjecIndex.ContainsKey(value.RecordID)) ObjecIndex.Add(value.RecordID, nid);
            return nid;
        }

        public void UpdateItem(int id, T value)
        {
            int idx = GetObjectIndex(id);

            if (idx < 0) {
                Add(value);
            }
            else {
                Container[idx] = value;
            }
        }

        public void Remove(int id)
        {
            int idx = GetObjectIndex(id);
            if (idx < 0 || idx >= Container.Count) return;
            Container.RemoveAt(idx);
            // Positions after the removed item move down by one, so the dictionary is rebuilt
            // rather than edited.
            if (ObjecIndex != null) CreateIndex();
        }

        public void RemoveAt(int index)
        {
            Container.RemoveAt(index);
            if (ObjecIndex != null) CreateIndex();
        }

        public void Clear()
        {
            Container.Clear();
            ObjecIndex = null;
        }

        public virtual bool ItemExist(int id)
        {
            int idx = GetObjectIndex(id);
            return (idx < 0 || idx >= Container.Count) ? false : true;
        }

        public void Invalidate()
        {
            Clear();
        }

        public T[] GetAllValues()
        {
            return Container.ToArray();
        }

        public IEnumerator<T> GetEnumerator()
        {
            foreach (var item in Container) {
                if (item != null) {
                    yield return item;
                }
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        //附加条件查找
        public T Find(Predicate<T> match)
        {
            return Container.Find(match);
        }

        public List<T> FindTop(int Max, Predicate<T> callback)
        {
            List<T> result = new List<T>();
            try {
                foreach (var item in Container) {
                    if (callback(item)) result.Add(item);
                    // The limit is checked after each item, so Max 3 stops at the third match, and
                    // Max of 0 or less stops after the first item whether it matched or not.
                    if (result.Count >= Max) break;
                }
            }
            catch (Exception) { throw; }
            return result;
        }

        public List<T> FindAll(Predicate<T> callback)
        {
            List<T> result = new List<T>();
            try {
                foreach (var item in Container) {
                    if (callback(item)) result.Add(item);
                }
            }
            catch (Exception) { throw; }
            return result;
        }

        //按记录 ID 查找对象
        public T FindObjects(int ID)
        {
            return Container.Find(x => x.RecordID == ID);
        }

        //遍历
        public int NavigatorObjects(Predicate<T> callback)
        {
            return NavigatorObjects(0, 0, callback);
        }

        //遍历所有
        public int NavigatorObjects(int start, int total, Predicate<T> callback)
        {
            int counts = 0;
            int end = start + total;
            // A total of 0 means run to the end, and the end is clamped to Count: start 2, total 5
            // with 4 items gives end 4 and visits positions 2 and 3.
            if (total == 0 || end > Count) end = Count;

            for (int i = start; i < end; i++) {
                // Negative positions pass default(T) to the callback instead of reading the list.
                var item = i >= 0 ? Container[i] : default(T);
                // Counted before the callback runs, so the item for which it returns false is
                // included; a callback exception is ignored and the loop continues.
                counts++;
                try {
                    if (!callback(item)) break;
                }
                catch (Exception) { }
            }

            return counts;
        }
    }
}
