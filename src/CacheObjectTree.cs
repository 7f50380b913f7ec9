/*
 * Keeps a generic tree of titled nodes in two views at once: the parent/child links of
 * CacheTreeNode, and a dictionary in CacheObjectTree that maps each registered ID to its node for
 * direct lookup. Nodes enter the dictionary through the tree's Add methods or through BuildTree,
 * which walks the linked structure from Root, renumbers levels and registers every descendant.
 * Both views share the Disable flag: bulk and per-subtree methods set it, and the JSON export and
 * ID-list methods leave disabled nodes out. Expiry checks go to a replaceable IExpirableProperty,
 * and chapter/section paging reads the first two levels below Root.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace MelraBex
{
    /// <summary>
    /// A node holding a payload, a back link to its parent and a child list that stays null until
    /// the first child is added, which is why Count and HasChild test for null.
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("ID={ID}, Title={Title}, Disable={Disable}, Count={Count}")]
    public class CacheTreeNode<T> 
    {
        public int ID { get; set; }
        public int Level { get; set; }
        public bool Disable { get; set; }
        public string Title { get; set; }
        public T Data { get; set; }
        public CacheTreeNode<T> Parent { get; set; }
        public List<CacheTreeNode<T>> Children { get; set; }
        public int Count {
            get
            {
                if (Children == null) return 0;
                return Children.Count;
            }
        }
        public bool HasChild
        {
            get
            {
                if (Children == null || Children.Count <= 0) return false;
                return true;
            }
        }
        public CacheTreeNode(CacheTreeNode<T> p, int id, string t)
        {
            Parent = p;
            ID = id;
            Title = t;
        }
        public CacheTreeNode(CacheTreeNode<T> p, int id, string t, T obj)
        {
            Parent = p;
            ID = id;
            Title = t;
            Data = obj;
        }
        /// <summary>
        /// Attaches the node as given: unlike the other overload, it sets neither its Parent nor
        /// its Level.
        /// </summary>
        public void Add(CacheTreeNode<T> newNode)
        {
            if (Children == null) Children = new List<CacheTreeNode<T>>();
            Children.Add(newNode);
        }
        /// <summary>
        /// Creates the child with this node as parent, one level deeper, so a child of a level-0
        /// root gets Level 1.
        /// </summary>
        public CacheTreeNode<T> Add(int id, string t, T obj)
        {
            if (Children == null) Children = new List<CacheTreeNode<T>>();
            var newNode = new CacheTreeNode<T>(this, id, t, obj);
            newNode.Level = Level + 1;
            Children.Add(newNode);
            return newNode;
        }
        /// <summary>
        /// Writes this node and its enabled descendants as a nested JSON object; the node the call
        /// starts on is written even when it is itself disabled, since only children are filtered.
        /// </summary>
        public void BuildTreeJson(StringBuilder JsonBuilder,bool tooltip)
        {
            try
            {
                // Backslashes are dropped before quotes are escaped, so the escaping backslash
                // added next survives; braces, line breaks and '#' are stripped so the title fits
                // inside a quoted JSON string.
                var newTitle = (Title ?? "").Replace("\\", "");
                newTitle = newTitle.Replace("\"", "\\\"");
                newTitle = newTitle.Replace("{", "");
                newTitle = newTitle.Replace("}", "");
                newTitle = newTitle.Replace("\n", "");
                newTitle = newTitle.Replace("\r", "");
                newTitle = newTitle.Replace("#", "");

                JsonBuilder.Append("{");
                JsonBuilder.AppendFormat("\"id\":\"{0}\"", ID);
                if (tooltip)
                {
                    // With tooltips the title splits at its first space: "Intro Chapter one" gives
                    // text "Intro" and title "Chapter one"; no space, or a leading space (index
                    // 0), keeps the whole title as text.
                    var index = newTitle.IndexOf(' ');
                    if (index > 0)
                    {
                        JsonBuilder.AppendFormat(",\"text\":\"{0}\"", newTitle.Substring(0,index));
                        JsonBuilder.AppendFormat(",\"title\":\"{0}\"", newTitle.Substring(index + 1));
                    }
                    else
                    {
                        JsonBuilder.AppendFormat(",\"text\":\"{0}\"", newTitle);
                    }
                }
                else
                {
                    JsonBuilder.AppendFormat(",\"text\":\"{0}\"", newTitle);
                }
                // The array opens whenever any children exist, so a node whose children are all
                // disabled still gets an empty children array.
                if (Children != null && Children.Count > 0)
                {
                    JsonBuilder.Append(",\"children\":[\r\n");
                    int c = 0;
                    foreach (CacheTreeNode<T> n in Children)
                    {
                        if (!n.Disable)
                        {
                            // c counts only written children, so a separator precedes every
                            // enabled child but the first, whatever disabled ones lie between.
                            if (c > 0) JsonBuilder.Append(",\r\n");
                            n.BuildTreeJson(JsonBuilder, tooltip);
                            c++;
                        }
                    }
                    JsonBuilder.Append("\r\n]");
                }
                JsonBuilder.Append("}");
            }
            catch(Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Total 0 means from start through the last child.
        /// </summary>
        public int NavigatorObjects(Predicate<CacheTreeNode<T>> callback)
        {
            return NavigatorObjects(0, 0, callback);
        }
        /// <summary>
        /// Visits direct children only, in index order from start; end is start+total capped at the
        /// child count. With 10 children, start 2 and total 3 visits indexes 2 to 4, and total 0
        /// visits 2 to 9. Returns how many were visited, counting the one whose callback returned
        /// false and any whose callback threw, since exceptions are swallowed and the loop goes on.
        /// </summary>
        public int NavigatorObjects(int start, int total, Predicate<CacheTreeNode<T>> callback)
        {
            if (this.Children == null) return 0;
            int x = 0;
            int end = start + total;
            List<CacheTreeNode<T>> Data = this.Children;
            if (total == 0 || end > Data.Count)
                end = Data.Count;
            
            for (int i = start; i < end; i++)
            {
                x++;
                try
                {
                    if (!callback.Invoke(Data[i])) break;
                }
                catch (Exception)
                {
                }
            }
            return x;
        }
        public int NavigatorObjectsReverse(Predicate<CacheTreeNode<T>> callback)
        {
            return NavigatorObjectsReverse(0, 0, callback);
        }
        /// <summary>
        /// Same window as the forward version, walked from end-1 down to start: 10 children, start
        /// 2, total 3 visits 4, 3, 2.
        /// </summary>
        public int NavigatorObjectsReverse(int start, int total, Predicate<CacheTreeNode<T>> callback)
        {
            if (this.Children == null) return 0;
            int x = 0;
            int end = start + total;
            List<CacheTreeNode<T>> Data = this.Children;
            if (total == 0 || end > Data.Count)
                end = Data.Count;

            for (int i = end-1; i >= start ; i--)
            {
                x++;
                try
                {
                    if (!callback.Invoke(Data[i])) break;
                }
                catch (Exception)
                {
                }
            }
            return x;
        }
    }

    /// <summary>
    /// CacheList is the ID index; Count reports registered nodes, which can differ from the number
    /// of nodes linked under Root.
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("ID={Root.ID}, Title={Root.Title}, Count={Count}")]
    public class CacheObjectTree<T> : IRuntimeCache, IExpirableProperty
    {
        /// <summary>
        /// Expiry source behind IsExpired; SetCacheValidity swaps it for another implementation.
        /// </summary>
        IExpirableProperty 有效期 = new DataValidity();
        public bool IsExpired { get { return 有效期.IsExpired; } }
        public UInt32 OrdinalID { get; set; }
        public DOCTYPE CacheType { get; set; }
        public string Signature { get; set; }
        public CacheTreeNode<T> SelectNode { get; set; }
        public List<CacheTreeNode<T>> Children { get { return Root.Children; } }
        public CacheTreeNode<T> Root { get; set; }
        public Dictionary<int, CacheTreeNode<T>> CacheList { get; set; }
        public int Count { get { return CacheList.Count; } }
        public CacheObjectTree()
        {
            CacheList = new Dictionary<int, CacheTreeNode<T>>();
            // Each instance takes its own ordinal from OrdinalCache; this constructor leaves Root
            // null until a caller assigns it.
            OrdinalID = OrdinalCache.GetObjectGlobalOrdinalID();
        }
        public CacheObjectTree(int id, string t)
        {
            Root = new CacheTreeNode<T>(null, id, t);
            CacheList = new Dictionary<int, CacheTreeNode<T>>();
            // The root is indexed only for a positive id; with id 0 it stays out of CacheList,
            // while GetChildren(0) still reaches it through Root.
            if(id > 0) CacheList.Add(id, Root);
            OrdinalID = OrdinalCache.GetObjectGlobalOrdinalID();
        }
        public void SetCacheValidity(IExpirableProperty m)
        {
            有效期 = m;
        }
        #region Import & Expoert
        public delegate bool BuilderCallBack(CacheTreeNode<T> Parent);
        
        /// <summary>
        /// Resets every indexed node to enabled with a default payload; links and index stay as
        /// they are.
        /// </summary>
        public void Clear()
        {
            foreach (CacheTreeNode<T> node in CacheList.Values)
            {
                node.Disable = false;
                node.Data = default(T);
            }
        }
        public void DiableAll()
        {
            foreach (CacheTreeNode<T> node in CacheList.Values)
                node.Disable = true;
        }
        public void EnableAll()
        {
            foreach (CacheTreeNode<T> node in CacheList.Values)
                node.Disable = false;
        }

        /// <summary>
        /// Enables every descendant recursively; callers check Children for null first because the
        /// loop reads it directly.
        /// </summary>
        private void EnableNode(CacheTreeNode<T> node)
        {
            foreach(CacheTreeNode<T> n in node.Children)
            {
                n.Disable = false;
                if (n.Children != null) EnableNode(n);
            }
        }
        /// <summary>
        /// Enables this node and its whole subtree but not its ancestors, so a node under a
        /// disabled parent still stays out of the JSON export.
        /// </summary>
        public void EnableNode(int id)
        {
            CacheTreeNode<T> node = GetTreeNode(id);
            if (node == null) return;
            node.Disable = false;
            if (node.Children == null) return;
            EnableNode(node);
        }
        /// <summary>
        /// Links the new child under parent in every case but indexes it only for a new ID; on a
        /// duplicate, the dictionary keeps pointing to the earlier node.
        /// </summary>
        public CacheTreeNode<T> Add(CacheTreeNode<T> parent,int id, string t, T obj)
        {
            var newNode = parent.Add(id, t, obj);
            if (!CacheList.ContainsKey(id))
                CacheList.Add(id, newNode);

            return newNode;
        }
        /// <summary>
        /// Indexes an existing node without linking it; a node whose ID is already present is
        /// ignored.
        /// </summary>
        public void Add(CacheTreeNode<T> newNode)
        {
            if(!CacheList.ContainsKey(newNode.ID))
                CacheList.Add(newNode.ID, newNode);
        }
        /// <summary>
        /// Reads or writes the payload by ID; an unknown ID reads as default(T), and a write to it
        /// is dropped.
        /// </summary>
        public T this[int id]
        {
            get
            {
                CacheTreeNode<T> node = null;
                if(CacheList.TryGetValue(id,out node))return node.Data;
                return default(T);
            }
            set
            {
                CacheTreeNode<T> node = null;
                if(CacheList.TryGetValue(id,out node))node.Data = value;
            }
        }
        /// <summary>
        /// Scans a copy of the index values, so the callback can change CacheList without breaking
        /// the loop; null payloads are skipped and the first match in dictionary order wins.
        /// </summary>
        public T Find(Predicate<T> callback)
        {
            var valueList = CacheList.Values.ToList();
            foreach (CacheTreeNode<T> node in valueList)
            {
                if (node.Data == null) continue;
                if (callback.Invoke(node.Data)) return node.Data;
            }
            return default(T);
        }
        public CacheTreeNode<T> FindTreeNode(Predicate<CacheTreeNode<T>>  callback)
        {
            var valueList = CacheList.Values.ToList();
            foreach (CacheTreeNode<T> node in valueList)
            {
                if (node == null) continue;
                if (callback.Invoke(node)) return node;
            }
            return null;
        }
        /// <summary>
        /// Enabled nodes that have a child list, deepest level first, which lets a caller total
        /// children before their parents.
        /// </summary>
        public List<CacheTreeNode<T>> GetListWithoutLeaves()
        {
            var findlist = (from ls in CacheList.Values where !ls.Disable && ls.Children != null select ls).ToList();
            findlist.Sort((objA, objB) => objB.Level - objA.Level);
            return findlist;
        }
        public CacheTreeNode<T> GetTreeNode(int id)
        {
            CacheTreeNode<T> node = null;
            CacheList.TryGetValue(id, out node);
            return node;
        }
        /// <summary>
        /// Comma-joined IDs of enabled nodes; with LeavesOnly, just those whose child list is null,
        /// so a node with an empty but non-null list counts as a branch.
        /// </summary>
        public string GetIDString(bool LeavesOnly)
        {
            if (LeavesOnly)
            {
                var id_array = (from ls in CacheList.Values where !ls.Disable && ls.Children == null select ls.ID).ToList();
                return String.Join(",", id_array);
            }
            var id_full_array = (from ls in CacheList.Values where !ls.Disable select ls.ID).ToList();
            return String.Join(",", id_full_array);
        }
        /// <summary>
        /// Wraps the root object in a JSON array; returns an empty string when there is no Root.
        /// </summary>
        public string ToTreeJson(bool tooltip)
        {
            if (Root == null) return "";
            StringBuilder JsonBuilder = new StringBuilder();
            JsonBuilder.AppendFormat("[\r\n");
            Root.BuildTreeJson(JsonBuilder, tooltip);
            JsonBuilder.Append("\r\n]");
            return JsonBuilder.ToString();
        }
        public void BuildTree(Predicate<CacheTreeNode<T>> callback)
        {
            BuildTree(Root, callback, 0);
        }
        /// <summary>
        /// Runs the callback on each node before its children, ignoring its result, then stamps
        /// each child's Level from its parent's and indexes it. Root itself is not indexed here,
        /// and its children always get Level 1.
        /// </summary>
        private void BuildTree(CacheTreeNode<T> treeNode, Predicate<CacheTreeNode<T>> callback, int level)
        {
            callback.Invoke(treeNode);
            if (treeNode.Children == null || treeNode.Children.Count == 0) return;
            foreach (CacheTreeNode<T> n in treeNode.Children)
            {
                n.Level = level + 1;
                Add(n);
                BuildTree(n, callback, n.Level);
            }
        }
        /// <summary>
        /// ID 0 selects Root directly; the list holds the children's payloads in order, default
        /// ones included.
        /// </summary>
        public List<T> GetChildren(int id)
        {
            CacheTreeNode<T> node;
            if (id == 0)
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
        public int NavigatorObjects(Predicate<CacheTreeNode<T>> callback)
        {
            return NavigatorObjects(0, 0, callback);
        }
        /// <summary>
        /// Same windowed walk as on a node, but over a snapshot of all indexed nodes in dictionary
        /// order rather than tree order.
        /// </summary>
        public int NavigatorObjects(int start, int total, Predicate<CacheTreeNode<T>> callback)
        {
            var valueList = CacheList.Values.ToList();
            int x = 0;
            int end = start + total;
            if (total == 0 || end > valueList.Count)
                end = valueList.Count;

            for (int i = start; i < end; i++)
            {
                x++;
                try
                {
                    if (!callback.Invoke(valueList[i])) break;
                }
                catch (Exception)
                {
                }
            }
            return x;
        }
        /// <summary>
        /// ChapterNumber indexes Root.Children and SectionNumber indexes that chapter's children.
        /// It steps back one section; at section 0 it moves to the last section of the previous
        /// chapter, so chapter 2 section 0, with chapter 1 holding 4 sections, gives chapter 1
        /// section 3. Returns null at chapter 0 section 0, when Root has no children, or when the
        /// previous chapter is empty.
        /// </summary>
        public PageAttribute GetPreviousObjectID(PageAttribute thePageID)
        {
            if (thePageID.ChapterNumber == 0 && thePageID.SectionNumber == 0) return null;
            if (Root.Children == null) return null;
            var Chap = Root.Children[thePageID.ChapterNumber];
            if (thePageID.SectionNumber > 0)
            {
                var Obj = Chap.Children[thePageID.SectionNumber - 1];
                return new PageAttribute(thePageID) { ObjectID = Obj.ID, ChapterNumber = thePageID.ChapterNumber, SectionNumber = thePageID.SectionNumber - 1 };
            }
            else
            {
                Chap = Root.Children[thePageID.ChapterNumber - 1];
                if (Chap.Children == null || Chap.Children.Count == 0) return null;
                var Obj = Chap.Children[Chap.Children.Count - 1];
                return new PageAttribute(thePageID) { ObjectID = Obj.ID, ChapterNumber = thePageID.ChapterNumber - 1, SectionNumber = Chap.Children.Count - 1 };
            }
        }
        /// <summary>
        /// Steps forward one section, or to section 0 of the next chapter after a chapter's last
        /// section: chapter 1 section 4 in a 5-section chapter gives chapter 2 section 0. Returns
        /// null past the last section of the last chapter, for an empty current chapter, or when
        /// the next chapter has no child list.
        /// </summary>
        public PageAttribute GetNextObjectID(PageAttribute thePageID)
        {
            if (Root.Children == null) return null;
            var Chap = Root.Children[thePageID.ChapterNumber];
            if (Chap.Count == 0) return null;
            if (thePageID.ChapterNumber >= Root.Count - 1 && thePageID.SectionNumber >= Chap.Count - 1) return null;
            if (thePageID.SectionNumber >= Chap.Count - 1)
            {
                Chap = Root.Children[thePageID.ChapterNumber + 1];
                if (Chap.Children == null) return null;
                var Obj = Chap.Children[0];
                return new PageAttribute(thePageID) { ObjectID = Obj.ID, ChapterNumber = thePageID.ChapterNumber + 1, SectionNumber = 0 };
            }
            else
            {
                var Obj = Chap.Children[thePageID.SectionNumber + 1];
                return new PageAttribute(thePageID) { ObjectID = Obj.ID, ChapterNumber = thePageID.ChapterNumber, SectionNumber = thePageID.SectionNumber + 1 };
            }
        }
        /// <summary>
        /// Depth-first, each child before its own children, starting below node. A false return
        /// skips that child's subtree and its remaining siblings, while the levels above carry on
        /// with theirs; each level catches exceptions, which ends the loop at that level only.
        /// </summary>
        public void NavigatorNode(CacheTreeNode<T> node, Predicate<CacheTreeNode<T>> callback)
        {
            try
            {
                if (node.Children == null || node.Children.Count == 0) return;
                foreach (CacheTreeNode<T> n in node.Children)
                {
                    if (!callback.Invoke(n)) break;
                    NavigatorNode(n, callback);
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// The new tree shares the node objects instead of copying them, so flags and payloads
        /// changed through one tree show in the other; its index holds node and every descendant,
        /// and node keeps its Parent link.
        /// </summary>
        public CacheObjectTree<T> BuildSubTree(CacheTreeNode<T> node)
        {
            var Catalog = new CacheObjectTree<T>();
            Catalog.Root = node;
            Catalog.CacheList.Add(node.ID, node);
            NavigatorNode(node, (CacheTreeNode<T> objNode) =>
            {
                Catalog.CacheList.Add(objNode.ID, objNode);
                return true;
            });
            return Catalog;
        }
        #endregion
    }
}
