/*
 * Holds items of a keyed type in insertion order and finds them by position or by case-insensitive
 * key. Lookups scan the list while it is small and switch to a lowercase-key dictionary once it
 * grows past m_MaxNoIndexItems. CreateIndex rebuilds that dictionary whenever positions shift. Add
 * both appends and replaces, keeps the dictionary in step, and stamps m_UpdateTime, which IsDirty
 * reads.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using System.Data;

using MelraBex;
using System.Linq;
using System.Diagnostics;

namespace MelraBex
{
    /// <summary>
    /// Container holds the items. ObjecIndex maps each lowercased key to its position, or is null
    /// while lookups are linear.
    /// </summary>
    [Serializable]
    [DebuggerDisplay("Type={m_ContainerType}, Count={Count}, OrdinalID={OrdinalID}}")]
    public class ObjectIndexContainer<T> : IEnumerable<T> where T : IKeyObject
    {
        protected Dictionary<string, int> ObjecIndex;
        protected List<T> Container;

        private uint _OrdinalID; 
        public uint OrdinalID { get { return _OrdinalID; } set { _OrdinalID = value; } }
        private bool _IsBuilded;
        public bool IsBuilded
        {
            get { return _IsBuilded; }
            set { _IsBuilded = value; }
        }
        protected CONTAINERTYPE m_ContainerType;

        public  CONTAINERTYPE ContainerType
        {
            get
            {
                return m_ContainerType;
            }
        }

        /// <summary>
        /// Item count above which a key dictionary is built. The parameterless and type-only
        /// constructors pass 10, so adding the 11th distinct key builds it.
        /// </summary>
        protected int m_MaxNoIndexItems = 20;
        public System.DateTime m_CreateTime = new DateTime();
        public System.DateTime m_UpdateTime = new DateTime();
        public ObjectIndexContainer(CONTAINERTYPE containertype):this(10)
        {
            m_ContainerType = containertype;
        }
        public ObjectIndexContainer():this(10)
        {
        }
        public ObjectIndexContainer(int UserIndexOn)
        {
            m_CreateTime = System.DateTime.Now;
            OrdinalID = OrdinalCache.GetObjectGlobalOrdinalID();

            Container = new List<T> ();
            m_MaxNoIndexItems = UserIndexOn;
        }

        /// <summary>
        /// Takes over rhs's list and dictionary objects themselves, so afterwards both containers
        /// share and change the same storage.
        /// </summary>
        protected void InternalSetContainer(ObjectIndexContainer<T> rhs)
        {
            this.OrdinalID = rhs.OrdinalID;
            this.Container = rhs.Container;
            this.ObjecIndex = rhs.ObjecIndex;
            this.IsBuilded = rhs.IsBuilded;
            this.m_ContainerType = rhs.m_ContainerType;
            this.m_CreateTime = rhs.m_CreateTime;
            this.m_UpdateTime = rhs.m_UpdateTime;
            this.m_MaxNoIndexItems = rhs.m_MaxNoIndexItems; 
        }

        public List<string> Keys
        {
            get
            {
                return this.Container.Select(s => {
                    T itm = s;
                    return itm.Key;
                }).ToList();
            }
        }

        public List<T> Values
        {
            get
            {
                return Container;
            }
        }

        public int Count
        {
            get
            {
                return Container.Count;
            }
        }

        /// <summary>
        /// A fresh DateTime has year 1, so the container counts as dirty only after Add, UpdateItem
        /// or SetDirty stamp the current time. ClearDirty resets it.
        /// </summary>
        public bool IsDirty
        {
            get
            {
                return m_UpdateTime.Year>1900;
            }
        }

        public T Last
        {
            get
            {
                if (Container.Count < 1) {
                    return default(T);
                }
                return Container[Container.Count - 1];
            }
        }

        /// <summary>
        /// Out-of-range positions return default(T) instead of throwing.
        /// </summary>
        public T this[int index]
        {
            get
            {
                if (index < 0 || index >= Container.Count) {
                    return default(T);
                }
                return Container[index];
            }
        }

        public T this[string key]
        {
            get
            {
                int index = GetObjectIndex(key);
                if (index < 0 || index >= Container.Count) {
                    return default(T);
                }
                return Container[index];
            }

            set
            {
                UpdateItem(key, value);
            }
        }

        public T GetBaseObject(string key)
        {
            int index = GetObjectIndex(key);
            if (index < 0 || index >= Container.Count) {
                return default(T);
            }
            return Container[index];
        }
                      
        public void SetDirty()
        {
            m_UpdateTime = DateTime.Now;
        }
        public void ClearDirty()
        {
            m_UpdateTime = new DateTime();
        }

        /// <summary>
        /// Matching ignores case. Without a dictionary, each item's key is lowercased and compared
        /// in order, and the first match's position is returned; with one, the lowercased key is
        /// looked up. Returns -1 on an empty container or no match.
        /// </summary>
        public int GetObjectIndex(string key)
        {
            if (Container.Count == 0) {
                return -1;
            }

            key = key.ToLower();
            int index;

            if (ObjecIndex == null) {
                index = Container.FindIndex(item => item.Key.ToLower() == key);
                return index;
            }

            if (ObjecIndex.TryGetValue(key, out index)) {
                return index;
            }

            return -1;
        }

        public void Append(List<T> objList)
        {
            foreach (T itm in objList) {
                Add(itm);
            }
        }

        /// <summary>
        /// Adopts objList when there is no list yet, otherwise adds each item through Add. It then
        /// always rebuilds the dictionary, and any exception is discarded.
        /// </summary>
        public void UpdateFormDataList(List<T> objList)
        {
            try {

                if (Container == null) {
                    Container = objList;
                } else {
                    Append(objList);
                }
                CreateIndex();

            } catch (Exception ) {
            }
        }

        /// <summary>
        /// Copies the other container's items into this one's own list. The dictionary is rebuilt
        /// only above the threshold and dropped otherwise, so small sets go back to linear lookup.
        /// </summary>
        public virtual void SetContainer(ObjectIndexContainer<T> list)
        {
            if (list.Container == null || list.Container.Count == 0) {
                Clear();
                return;
            }
            Container.Clear();

            Container.AddRange(list.Container);
            if (Container.Count > m_MaxNoIndexItems) {
                CreateIndex();
            } else {
                ObjecIndex = null;
            }
        }

        /// <summary>
        /// Unlike the overload above, this adopts the given list object itself rather than copying
        /// its items.
        /// </summary>
        public void SetContainer(List<T> list)
        {
            if (list == null ) {
                Clear();
                return;
            }
            Container = list;

            if (Container.Count > m_MaxNoIndexItems) {
                CreateIndex();
            } else {
                ObjecIndex = null;
            }
        }

        /// <summary>
        /// Positions come from the current list order. For a duplicate key the first position wins
        /// and the later one is reported. Building the dictionary also marks the container type as
        /// DICTIONARY.
        /// </summary>
        public void CreateIndex()
        {
            try  {
                Dictionary<string, int> tempDictionary = new Dictionary<string, int>();

                for (int i = 0; i < Container.Count; i++) {
                    string lname = Container[i].Key.ToLower();
                    if (!tempDictionary.ContainsKey(lname)) {
                        tempDictionary.Add(lname, i);
                    } else {
                        DataProcessorsBase.PrintError("CreateIndex 已添加了具有相同键的项 {0}", lname);
                    }
                }
                ObjecIndex = tempDictionary;
                m_ContainerType = CONTAINERTYPE.DICTIONARY;

            } catch (Exception ex) {
                DataProcessorsBase.DumpError(ex, new ProcessHandle((WebPageLib)null));
            }
        }

        /// <summary>
        /// Hook called after Add appends a new item, not when it replaces one; it does nothing
        /// here.
        /// </summary>
        public virtual void AddIndex(T value)
        {
        }

        /// <summary>
        /// Appends without checking for an existing key, so duplicates can remain in the list; the
        /// dictionary, if any, keeps the earlier position.
        /// </summary>
        public void Append(T value)
        {
            Container.Add(value);
            if (ObjecIndex != null && !ObjecIndex.ContainsKey(value.Key.ToLower()))
                ObjecIndex.Add(value.Key.ToLower(), Container.Count - 1);
        }

        /// <summary>
        /// A SIMPLELIST container appends anything, including null, with no key handling.
        /// Otherwise, null items and empty keys are rejected with -1. An item whose key already
        /// exists replaces the old one in place and keeps its position, and a new key is appended.
        /// The update time is stamped even for rejected items.
        /// </summary>
        public int Add(T value)
        {
            m_UpdateTime = DateTime.Now;

            int index = 0;
            if (m_ContainerType == CONTAINERTYPE.SIMPLELIST) {
                index = Container.Count;
                Container.Add(value);
                return index;
            }

            if (value == null) {
                StackTrace trace = new StackTrace(true);
                DataProcessorsBase.PrintError("NameObjectIndexContainer(Method:Add) Error Invalid value trace:{0}", trace);
                return -1;
            }

            if (string.IsNullOrEmpty(value.Key)) {
                StackTrace trace = new StackTrace(true); 
                DataProcessorsBase.PrintError("NameObjectIndexContainer(Method:Add) Error Invalid key trace:{0}", trace);
                return -1;
            }
            string strKey = value.Key;

            lock (Container) {

                try {
                    if (ObjecIndex == null) {
                        index = GetObjectIndex(strKey);
                        if (index < 0) {

                            index = Container.Count;
                            Container.Add(value);
                            // Crossing the threshold switches later calls to dictionary lookup.
                            if (Container.Count > m_MaxNoIndexItems) {
                                CreateIndex();
                            }

                            AddIndex(value);
                        } else {
                            Container[index] = value;
                        }
                        return index;
                    }

                    string lname = strKey.ToLower();
                    if (ObjecIndex.TryGetValue(lname, out index)) {
                        Container[index] = value;
                        return index;
                    }

                    index = Container.Count;
                    Container.Add(value);
                    ObjecIndex.Add(lname, index);

                    AddIndex(value);

                    return index;
                } catch (Exception ex) {
                    DataProcessorsBase.PrintError("NameObjectIndexContainer(Method:Add) Exception strKey: {0}, index: {1},  Count:{2}", strKey, index, Container.Count);
                    throw ex;
                }
            }
        }

        /// <summary>
        /// Replaces the item at key's position, or adds value when key is absent; value's own key
        /// is not checked against key.
        /// </summary>
        public void UpdateItem(string key, T value)
        {
            int index = GetObjectIndex(key);
            if (index < 0) {
                Add(value);
                return;
            }

            Container[index] = value;
            m_UpdateTime = DateTime.Now;
        }

        public void Remove(string key)
        {
            int index = GetObjectIndex(key);
            if (index < 0 || index >= Container.Count) {
                return;
            }
            // Removal shifts later items down one place, so an existing dictionary is rebuilt to
            // match.
            Container.RemoveAt(index);
            if (ObjecIndex != null) {
                CreateIndex();
            }
        }

        public void RemoveAt(int index)
        {
            Container.RemoveAt(index);
            if (ObjecIndex != null) {
                CreateIndex();
            }
        }


        public void Clear()
        {
            Container.Clear();
            ObjecIndex = null;
        }

        public virtual bool ItemExist(string key)
        {
            int index = GetObjectIndex(key);
            if (index < 0 || index >= Container.Count) {
                return false;
            }

            return true;
        }
        /// <summary>
        /// Besides clearing the items, resets IsBuilded and the creation time so the container
        /// looks as if it was never built.
        /// </summary>
        public void Invalidate()
        {
            this.Clear();
            IsBuilded = false;
            m_CreateTime = new System.DateTime();
        }


        public T[] GetAllValues()
        {
            return Container.ToArray();
        }

        /// <summary>
        /// Null entries are skipped, so fewer items than Count may be enumerated.
        /// </summary>
        public IEnumerator<T> GetEnumerator()
        {
            foreach (T obj in Container) {
                if (obj != null) {
                    yield return obj;
                }
            }
        }
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Returns the first non-null item the predicate accepts, or default(T). An exception from
        /// the predicate ends the search with default(T).
        /// </summary>
        public T FindFirstObjects(System.Predicate<T> callback)
        {
            try {
                foreach (T tempItm in Container) {
                    if (tempItm != null) {
                        if (callback(tempItm)) {
                            return tempItm;
                        }
                    }
                }
            } catch (Exception ) {
            }

            return default(T);
        }
    }
}
