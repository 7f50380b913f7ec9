/*
 * Mirrors the integer-keyed tree with string node IDs: CacheTreeNodeEx links parents and children,
 * and CacheObjectTreeEx indexes nodes by NodeID for lookup, enabling and export. The constructor
 * that takes a name always indexes the root, and BuildTree registers descendants while stamping
 * their levels. Unlike the integer version, child creation leaves Level unset until BuildTree
 * runs, JSON export has no tooltip split, and there are no paging or windowed traversal methods.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace MelraBex
{
    /// <summary>
    /// Node with a string ID; Children stays null until the first child is added.
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("ID={NodeID}, Title={Title}, Disable={Disable}, Count={Count}")]
    public class CacheTreeNodeEx<T>
    {
        public string NodeID { get; set; }
        public int Level { get; set; }
        public bool Disable { get; set; }
        public string Title { get; set; }
        public T Data { get; set; }
        public CacheTreeNodeEx<T> Parent { get; set; }
        public List<CacheTreeNodeEx<T>> Children { get; set; }
        public int Count
        {
            get
            {
                if (Children == null) return 0;
                return Children.Count;
            }
        }
        public CacheTreeNodeEx(CacheTreeNodeEx<T> p, string id, string t)
        {
            Parent = p;
            NodeID = id;
            Title = t;
        }
        public CacheTreeNodeEx(CacheTreeNodeEx<T> p, string id, string t, T obj)
        {
            Parent = p;
            NodeID = id;
            Title = t;
            Data = obj;
        }
        /// <summary>
        /// Attaches the node without setting its Parent or Level.
        /// </summary>
        public void Add(CacheTreeNodeEx<T> newNode)
        {
            if (Children == null) Children = new List<CacheTreeNodeEx<T>>();
            Children.Add(newNode);
        }
        /// <summary>
        /// Sets Parent to this node but not Level, which stays 0 until BuildTree assigns it.
        /// </summary>
        public CacheTreeNodeEx<T> Add(string id, string t, T obj)
        {
            if (Children == null) Children = new List<CacheTreeNodeEx<T>>();
            var newNode = new CacheTreeNodeEx<T>(this, id, t, obj);
            Children.Add(newNode);
            return newNode;
        }
        /// <summary>
        /// Writes this node and its enabled descendants as nested JSON; disabled children and their
        /// subtrees are skipped, and an exception is swallowed, leaving whatever was already
        /// appended in the builder.
        /// </summary>
        public void BuildTreeJson(StringBuilder JsonBuilder)
        {
            try
            {
                // Backslashes are removed before quotes are escaped, so the added escape survives;
                // braces, line breaks and '#' are dropped.
                var newTitle = (Title ?? "").Replace("\\", "");
                newTitle = newTitle.Replace("\"", "\\\"");
                newTitle = newTitle.Replace("{", "");
                newTitle = newTitle.Replace("}", "");
                newTitle = newTitle.Replace("\n", "");
                newTitle = newTitle.Replace("\r", "");
                newTitle = newTitle.Replace("#", "");

                JsonBuilder.Append("{");
                JsonBuilder.AppendFormat("\"id\":\"{0}\"", NodeID);
                JsonBuilder.AppendFormat(",\"text\":\"{0}\"", newTitle);
                // A child list whose members are all disabled still produces an empty children
                // array.
                if (Children != null && Children.Count > 0)
                {
                    JsonBuilder.Append(",\"children\":[\r\n");
                    int c = 0;
                    foreach (CacheTreeNodeEx<T> n in Children)
                    {
                        if (!n.Disable)
                        {
                            // c counts written children, so commas fall only between them.
                            if (c > 0) JsonBuilder.Append(",\r\n");
                            n.BuildTreeJson(JsonBuilder);
                            c++;
                        }
                    }
                    JsonBuilder.Append("\r\n]");
                }
                JsonBuilder.Append("}");
            }
            catch (Exception)
            {
            }
        }
    }

    [System.Diagnostics.DebuggerDisplay("Title={Root.Title}, Count={Count}")]
    public class CacheObjectTreeEx<T> : IRuntimeCache, IExpirableProperty
    {
        /// <summary>
        /// Replaceable expiry source for IsExpired, set through SetCacheValidity.
        /// </summary>
        IExpirableProperty 有效期 = new DataValidity();
        public bool IsExpired { get { return 有效期.IsExpired; } }
        public UInt32 OrdinalID { get; set; }
        public DOCTYPE CacheType { get; set; }
        public string Signature { get; set; }

        public CacheTreeNodeEx<T> Root { get; set; }
        public Dictionary<string, CacheTreeNodeEx<T>> CacheList { get; set; }
        public int Count { get { return CacheList.Count; } }
        public CacheObjectTreeEx()
        {
            CacheList = new Dictionary<string, CacheTreeNodeEx<T>>();
            OrdinalID = OrdinalCache.GetObjectGlobalOrdinalID();
        }
        public CacheObjectTreeEx(string id, string t) 
        {
            // The root is indexed under id at once; Dictionary.Add throws for a null id.
            Root = new CacheTreeNodeEx<T>(null, id, t);
            CacheList = new Dictionary<string, CacheTreeNodeEx<T>>();
            OrdinalID = OrdinalCache.GetObjectGlobalOrdinalID();
            CacheList.Add(id, Root);
        }
        public void SetCacheValidity(IExpirableProperty m)
        {
            有效期 = m;
        }
        #region Import & Expoert
        public delegate bool BuilderCallBack(CacheTreeNodeEx<T> Parent);
        
        /// <summary>
        /// Re-enables every indexed node and resets its payload, keeping links and index.
        /// </summary>
        public void Clear()
        {
            foreach (CacheTreeNodeEx<T> node in CacheList.Values)
            {
                node.Disable = false;
                node.Data = default(T);
            }
        }
        public void DiableAll()
        {
            foreach (CacheTreeNodeEx<T> node in CacheList.Values)
                node.Disable = true;
        }
        public void EnableAll()
        {
            foreach (CacheTreeNodeEx<T> node in CacheList.Values)
                node.Disable = false;
        }

        /// <summary>
        /// Enables all descendants; the caller checks Children for null before calling.
        /// </summary>
        private void EnableNode(CacheTreeNodeEx<T> node)
        {
            foreach (CacheTreeNodeEx<T> n in node.Children)
            {
                n.Disable = false;
                if (n.Children != null) EnableNode(n);
            }
        }
        /// <summary>
        /// Enables the node and its subtree but not its ancestors, so under a disabled parent it
        /// still stays out of the JSON.
        /// </summary>
        public void EnableNode(string id)
        {
            CacheTreeNodeEx<T> node = GetTreeNode(id);
            if (node == null) return;
            node.Disable = false;
            if (node.Children == null) return;
            EnableNode(node);
        }
        /// <summary>
        /// Indexes an existing node without linking it, keeping the first entry for a repeated
        /// NodeID; it is virtual, so an override also changes how BuildTree registers nodes.
        /// </summary>
        public virtual void Add(CacheTreeNodeEx<T> newNode)
        {
            if (!CacheList.ContainsKey(newNode.NodeID))
                CacheList.Add(newNode.NodeID, newNode);
        }
        /// <summary>
        /// Unknown IDs read as default(T), and writes to them are dropped.
        /// </summary>
        public T this[string id]
        {
            get
            {
                CacheTreeNodeEx<T> node = null;
                if(CacheList.TryGetValue(id,out node))return node.Data;
                return default(T);
            }
            set
            {
                CacheTreeNodeEx<T> node = null;
                if(CacheList.TryGetValue(id,out node))node.Data = value;
            }
        }
        /// <summary>
        /// Works on a snapshot of the index, skipping null payloads and returning the first match
        /// in dictionary order.
        /// </summary>
        public T Find(Predicate<T> callback)
        {
            var valueList = CacheList.Values.ToList();
            foreach (CacheTreeNodeEx<T> node in valueList)
            {
                if (node.Data == null) continue;
                if (callback.Invoke(node.Data)) return node.Data;
            }
            return default(T);
        }
        /// <summary>
        /// Like Find but returns the node; the predicate still sees only the payload.
        /// </summary>
        public CacheTreeNodeEx<T> FindTreeNode(Predicate<T> callback)
        {
            var valueList = CacheList.Values.ToList();
            foreach (CacheTreeNodeEx<T> node in valueList)
            {
                if (node.Data == null) continue;
                if (callback.Invoke(node.Data)) return node;
            }
            return null;
        }
        /// <summary>
        /// Enabled nodes with a child list, deepest first; the levels come from BuildTree, since
        /// Add does not set them.
        /// </summary>
        public List<CacheTreeNodeEx<T>> GetListWithoutLeaves()
        {
            var findlist = (from ls in CacheList.Values where !ls.Disable && ls.Children != null select ls).ToList();
            findlist.Sort((objA, objB) => objB.Level - objA.Level);
            return findlist;
        }
        public CacheTreeNodeEx<T> GetTreeNode(string id)
        {
            CacheTreeNodeEx<T> node = null;
            CacheList.TryGetValue(id, out node);
            return node;
        }
        /// <summary>
        /// Leaves are nodes whose child list is null; an empty list counts as a branch.
        /// </summary>
        public string GetIDString(bool LeavesOnly)
        {
            if (LeavesOnly)
            {
                var id_array = (from ls in CacheList.Values where !ls.Disable && ls.Children == null select ls.NodeID).ToList();
                return String.Join(",", id_array);
            }
            var id_full_array = (from ls in CacheList.Values where !ls.Disable select ls.NodeID).ToList();
            return String.Join(",", id_full_array);
        }
        public string ToTreeJson()
        {
            StringBuilder JsonBuilder = new StringBuilder();
            JsonBuilder.AppendFormat("[\r\n");
            Root.BuildTreeJson(JsonBuilder);
            JsonBuilder.Append("\r\n]");
            return JsonBuilder.ToString();
        }
        public void BuildTree(Predicate<CacheTreeNodeEx<T>> callback)
        {
            BuildTree(Root, callback, 0);
        }
        /// <summary>
        /// Runs the callback on each node before its children, ignoring the result, then sets each
        /// child's Level from its parent's and indexes it through the virtual Add.
        /// </summary>
        private void BuildTree(CacheTreeNodeEx<T> treeNode, Predicate<CacheTreeNodeEx<T>> callback, int level)
        {
            callback.Invoke(treeNode);
            if (treeNode.Children == null || treeNode.Children.Count == 0) return;
            foreach (CacheTreeNodeEx<T> n in treeNode.Children)
            {
                n.Level = level + 1;
                Add(n);
                BuildTree(n, callback, n.Level);
            }
        }
        /// <summary>
        /// A null id selects Root; an unknown id gives an empty list.
        /// </summary>
        public List<T> GetChildren(string id)
        {
            CacheTreeNodeEx<T> node;
            if (id == null)
            {
                node = Root;
            }
            else
            {
                if (!CacheList.TryGetValue(id, out node)) return new List<T>();
            }
            if (node.Children == null) return new List<T>();
            return (from ls in node.Children select ls.Data).ToList();
        }
        #endregion
    }
}
