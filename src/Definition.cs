/*
 * Typed in-memory collections used as cache entries. They come in several kinds: list-backed and
 * dictionary-backed collections of IDNames or IDValues items, plain value lists, and lists of
 * those lists. Each collection holds an optional IExpirableProperty and reports expired only
 * through it, so a collection that never received one never expires. SetDocType stores the DOCTYPE
 * and copies its numeric value into OrdinalID, so the two always change together. The ID-keyed
 * collections share one pattern: items match on DataID, GetNext moves to the following item, and
 * FindAll builds a new collection of the same kind.
 */
namespace MelraBex
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    [Serializable]
    [System.Diagnostics.DebuggerDisplay("CacheType={CacheType}, Count={Count}")]
    public class IDNamesList<T> : List<IDNames<T>>, IRuntimeCache, IExpirableProperty
    {
        protected IExpirableProperty 有效期;

        public bool IsExpired { get { return 有效期 != null && 有效期.IsExpired; } }
        public uint OrdinalID { get; set; }
        public DOCTYPE CacheType { get; set; }

        public void SetCacheValidity(IExpirableProperty m) { 有效期 = m; }


        public IDNamesList() { }

        public IDNamesList(DOCTYPE type) { SetDocType(type); }

        public void SetDocType(DOCTYPE type)
        {
            CacheType = type;
            OrdinalID = (uint)CacheType;
        }
        /// <summary>
        /// Given a number, return the next number and has a loop flag
        /// </summary>
        /// <param name="id">number ID of this item</param>
        /// <param name="bloop">return the first item if this is the last one</param>
        /// <returns></returns>
        public IDNames<T> GetNext(int id, bool bloop)
        {
            // Linear scan in which the first item with a matching DataID decides the result, so
            // later items with the same id are never reached. With ids [3, 7, 9], GetNext(7, …)
            // gives 9, GetNext(9, true) wraps to 3 and GetNext(9, false) gives null.
            for (int i = 0; i < Count; i++)
                if (this[i].DataID == id)
                {
                    if (i == Count - 1)
                    {
                        if (bloop)
                            return this[0];
                        else
                            return null;
                    }
                    else return this[i+1];
                }
            // Reached for an empty list or an id that is not present, whatever bloop is.
            return null;
        }
        public void AddValue(string name, int id, T v)
        {
            // Ids are not checked, so a second item with the same id is appended but stays hidden
            // behind the first one in every lookup.
            Add(new IDNames<T>(name, id, v));
        }
        public IDNames<T> GetIDValues(int id)
        {
            return Find(x => x.DataID == id);
        }
        public string GetIDName(int v)
        {
            var p = Find(x => x.DataID == v);
            // A missing id yields an empty string, the same result as an item whose DataName is
            // empty.
            if (p == null) return "";
            return p.DataName;
        }
        /// <summary>
        /// Hides List&lt;T&gt;.FindAll so callers get an IDNamesList back. The new list gets the
        /// matching items, but its CacheType, OrdinalID and validity object keep their defaults.
        /// </summary>
        public IDNamesList<T> FindAll(Predicate<IDNames<T>> match)
        {
            var ret = new IDNamesList<T>();
            try
            {
                foreach (var v in this)
                    if (match(v))
                        ret.Add(v);
            }
            catch (Exception) { throw; }
            return ret;
        }
    }
    /// <summary>
    /// Pairs an id with an int DataValue and a payload of type T. The two-argument constructor
    /// leaves DataValue at 0, and the parameterless one leaves every field at its default.
    /// </summary>
    [Serializable]
    [System.Diagnostics.DebuggerDisplay("Value={DataValue}, DataID={DataID}")]
    public class IDValues<T>
    {
        public int DataID;
        public T Values;
        public int DataValue;
        public IDValues(int n, int id, T v)
        {
            DataValue = n;
            DataID = id;
            Values = v;
        }
        public IDValues(int id, T v)
        {
            DataID = id;
            Values = v;
        }
        public IDValues()
        {

        }
    }

    /// <summary>
    /// Same lookup and navigation rules as IDNamesList, but over IDValues items, with the int
    /// DataValue in place of the name.
    /// </summary>
    [Serializable]
    [System.Diagnostics.DebuggerDisplay("CacheType={CacheType}, Count={Count}")]
    public class IDValuesList<T> : List<IDValues<T>>, IRuntimeCache, IExpirableProperty
    {
        protected IExpirableProperty 有效期;

        public bool IsExpired { get { return 有效期 != null && 有效期.IsExpired; } }
        public uint OrdinalID { get; set; }
        public DOCTYPE CacheType { get; set; }

        public void SetCacheValidity(IExpirableProperty m) { 有效期 = m; }


        public IDValuesList() { }

        public IDValuesList(DOCTYPE type) { SetDocType(type); }

        public void SetDocType(DOCTYPE type)
        {
            CacheType = type;
            OrdinalID = (uint)CacheType;
        }

        public IDValues<T> GetNext(int id, bool bloop)
        {
            for (int i = 0; i < Count; i++)
                if (this[i].DataID == id)
                {
                    if (i == Count - 1)
                    {
                        if (bloop)
                            return this[0];
                        else
                            return null;
                    }
                    else return this[i + 1];
                }
            return null;
        }

        /// <summary>
        /// Argument order is value, id, payload, the same as the three-argument IDValues
        /// constructor.
        /// </summary>
        public void AddValue(int val, int id, T obj)
        {
            Add(new IDValues<T>(val, id, obj));
        }
        public IDValues<T> GetIDValues(int id)
        {
            return Find(x => x.DataID == id);
        }
        public int GetIDName(int v)
        {
            // Returns the matching item's DataValue; a missing id yields 0, the same as an item
            // stored with DataValue 0.
            var p = Find(x => x.DataID == v);
            if (p == null) return 0;
            return p.DataValue;
        }
        public IDValuesList<T> FindAll(Predicate<IDValues<T>> match)
        {
            var ret = new IDValuesList<T>();
            try
            {
                foreach (var v in this)
                    if (match(v))
                        ret.Add(v);
            }
            catch (Exception) { throw; }
            return ret;
        }
    }

    /// <summary>
    /// Holds items in a dictionary keyed by DataID instead of a list, so each id appears at most
    /// once and lookups by id are hashed.
    /// </summary>
    [Serializable]
    [System.Diagnostics.DebuggerDisplay("CacheType={CacheType}, Count={Count}")]
    public class UniqueIDList<T> : IRuntimeCache, IExpirableProperty
    {
        protected IExpirableProperty 有效期;
        public Dictionary<int, IDValues<T>> ObjList;

        public bool IsExpired { get { return 有效期 != null && 有效期.IsExpired; } }
        public uint OrdinalID { get; set; }
        public DOCTYPE CacheType { get; set; }

        public void SetCacheValidity(IExpirableProperty m) { 有效期 = m; }

        public UniqueIDList()
        {
            ObjList = new Dictionary<int, IDValues<T>>();
        }

        public UniqueIDList(DOCTYPE type)
        {
            ObjList = new Dictionary<int, IDValues<T>>();

            SetDocType(type);
        }

        public void SetDocType(DOCTYPE type)
        {
            CacheType = type;
            OrdinalID = (uint)CacheType;
        }

        public IDValues<T> GetNext(int id, bool bloop) 
        {
            // Order comes from enumerating the dictionary's values, which the Dictionary type does
            // not promise to be insertion order. The values are copied to a new list on every
            // call.
            var olist = ObjList.Values.ToList<IDValues<T>>();
            for (int i = 0; i < olist.Count; i++)
                if (olist[i].DataID == id)
                {
                    if (i == olist.Count - 1)
                    {
                        if (bloop)
                            return olist[0];
                        else
                            return null;
                    }
                    else return olist[i + 1];
                }
            return null;
        }

        public void Add(IDValues<T> item)
        {
            // An item whose id is already present is dropped, so the first item added for an id
            // wins. AddValue goes through this too.
            if (!ObjList.ContainsKey(item.DataID))
                ObjList.Add(item.DataID, item);
        }
        public void AddValue(int val, int id, T obj)
        {
            Add(new IDValues<T>(val, id, obj));
        }
        public IDValues<T> GetIDValues(int id)
        {
            // Uses the indexer, so a missing id throws KeyNotFoundException, whereas GetIDName
            // returns 0.
            return ObjList[id];
        }
        public int GetIDName(int id)
        {
            IDValues<T> p;
            if (!ObjList.TryGetValue(id, out p) || p == null) return 0;
            return p.DataValue;
        }
        public IDValuesList<T> FindAll(Predicate<IDValues<T>> match)
        {
            var ret = new IDValuesList<T>();
            try
            {
                // Iterates a copy of the values, so match may change ObjList without breaking the
                // enumeration.
                foreach (var v in ObjList.Values.ToList<IDValues<T>>())
                    if (match(v))
                        ret.Add(v);
            }
            catch (Exception) { throw; }
            return ret;
        }
    }


    /// <summary>
    /// Plain list with a cache type and optional validity. Unlike the ID-keyed collections, it has
    /// no OrdinalID and does not implement IRuntimeCache.
    /// </summary>
    [Serializable]
    [System.Diagnostics.DebuggerDisplay("CacheType={CacheType}, Count={Count}")]
    public class ValueList<T> : List<T>, IExpirableProperty
    {
        protected IExpirableProperty 有效期;

        public bool IsExpired { get { return 有效期 != null && 有效期.IsExpired; } }
        public DOCTYPE CacheType { get; set; }

        public void SetCacheValidity(IExpirableProperty m) { 有效期 = m; }


        public ValueList() { }

        public ValueList(DOCTYPE type) { SetDocType(type); }

        public void SetDocType(DOCTYPE type)
        {
            CacheType = type;
        }
        public void AddValue(T v)
        {
            Add(v);
        }
    }

    /// <summary>
    /// List of ValueList rows, forming a two-level table. The outer IsExpired consults only its own
    /// validity object, never those of the inner lists.
    /// </summary>
    [Serializable]
    [System.Diagnostics.DebuggerDisplay("CacheType={CacheType}, Count={Count}")]
    public class ValueArray<T> : List<ValueList<T>>, IExpirableProperty
    {
        protected IExpirableProperty 有效期;

        public bool IsExpired { get { return 有效期 != null && 有效期.IsExpired; } }
        public DOCTYPE CacheType { get; set; } 
        
        public void SetCacheValidity(IExpirableProperty m) { 有效期 = m; }


        public ValueArray() { }

        public ValueArray(DOCTYPE type) { SetDocType(type); }

        public void SetDocType(DOCTYPE type)
        {
            CacheType = type;
        }
        public void AddValue(ValueList<T> v)
        {
            Add(v);
        }
    }
}
