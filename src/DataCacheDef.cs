/*
 * Holds an unbalanced binary search tree, BinaryTree<T>, and the cache and index types built on
 * it. The tree uses each item's own CompareTo for insertion, removal and exact lookup. Its search
 * and range methods take an IComparer instead, which may treat many items as equal, such as every
 * keyword with a given prefix. CacheObjectTreedIndex<T> is a tree of TreeIndexEntry<T> keyed by
 * keyword, and each entry holds its own tree of records. A sorted list can be loaded with
 * BuildTree, and Rebalancing relinks the existing nodes into a balanced shape. The remaining
 * classes are record containers, ID and flag bases, and hand-written serialization of keyword
 * lists.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Text;
using System.Diagnostics;
using System.Runtime.Serialization;
using System.Threading;
namespace MelraBex
{
    /// <summary>
    /// Nodes link through TreeNode references, with smaller items on the Left. AddNode keeps items
    /// distinct by CompareTo, so Count is the number of distinct items. Only AddNode, RemoveNode,
    /// ToOrderArray and Rebalancing take LockCtrl; the lookups and traversals read the links
    /// without it.
    /// </summary>
    [DebuggerDisplay("Root={Root.Data.ToString()}, Count={Count}}")]
	/// <summary>
    /// 二分查找树，在操作期间不能够稀疏，必须先排序
    /// 非线程安全，必须在这个基础上面加入读写控制
	/// </summary>
	public class BinaryTree<T> where T:IComparable<T>
	{
        public bool Desorder { set; get; }
        /// <summary>
        /// Kept in step by AddNode, RemoveNode, Clear and the build methods. Rebalancing leaves it
        /// unchanged and reads it to skip small trees.
        /// </summary>
        public int Count { set; get; }
        /// <summary>
        /// Private lock object held by the mutating methods, so two writers cannot relink nodes at
        /// the same time. The read methods do not take it.
        /// </summary>
        private object LockCtrl = new object();
        /// <summary>
        /// constructor
        /// </summary>
        public BinaryTree()
        {
			Root=null;
		}
		/// <summary>
		/// clear term
		/// </summary>
		public virtual void Clear()
        {
			// Dropping the root detaches every node at once, and Count is reset to match the empty
			// tree.
			Root = null;
			Count = 0;
		}
		/// <summary>
		/// current root
		/// </summary>
        public TreeNode Root { get; set; }
		/// <summary>
		/// find the term
		/// </summary>
		/// <param name="data"></param>
		/// <returns></returns>
		public T Find(T data)
		{
			// Descends from the root using the stored item's CompareTo: a node greater than data
			// sends the search left, a smaller one sends it right. Returns the stored item, which
			// may be a different object that only compares equal to data. Returns default(T) when
			// nothing matches or the tree is empty.
			TreeNode current=Root;
            int comp;
            T ret;
			while(current!=null)
			{
                ret = current.Data;
                comp = ret.CompareTo(data);
                if (comp == 0)//Compare implements
                {
                    return current.Data;
                }
                else if (comp > 0)
                {
					current=current.Left;
				}
                else if (comp<0)
                {
					current=current.Right;
				}
			}
			return default(T);//null term
		}


        /// <summary>
        /// find the term
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public T Find(T data, IComparer<T>comparer)
        {
            // Same descent, ordered by comparer and called as Compare(node, data). The descent
            // reaches matches only if the comparer agrees with the tree's own order. When the
            // comparer reports many nodes equal, the first one met on the path is returned, which
            // is not necessarily the smallest.
            TreeNode current = Root;
            while (current != null)
            {
                int comp = comparer.Compare(current.Data, data);
                if (comp == 0)//Compare implements
                {
                    return current.Data;
                }
                else if (comp > 0)
                {
                    current = current.Left;
                }
                else if (comp < 0)
                {
                    current = current.Right;
                }
            }
            return default(T);//null term
        }

        /// <summary>
        /// find item using comparer
        /// </summary>
        /// <param name="Criteria"></param>
        /// <param name="comparer"></param>
        /// <returns></returns>
        public TreeNode FindNode(T Criteria, IComparer<T> comparer)
        {
            // Returns the node itself rather than its data, so callers can start a subtree walk
            // from it, as ForEachFound and FindRange do.
            return FindSubNode(Root, Criteria, comparer);
        }

        /// <summary>
        /// find item using comparer
        /// </summary>
        /// <param name="Criteria"></param>
        /// <param name="comparer"></param>
        /// <returns></returns>
        public TreeNode FindSubNode(TreeNode Parent, T Criteria, IComparer<T> comparer)
        {
            // Searching from Parent instead of Root limits the result to that subtree. A null
            // Parent returns null at once.
            TreeNode current = Parent;
            while (current != null)
            {
                int comp = comparer.Compare(current.Data, Criteria);
                if (comp == 0)//Compare implements
                {
                    return current;
                }
                else if (comp > 0)
                {
                    current = current.Left;
                }
                else if (comp < 0)
                {
                    current = current.Right;
                }
            }
            return null;//null term
        }
        /// <summary>
        /// callback foreach, return false to terminiate
        /// </summary>
        /// <param name="callbak"></param>
        public void ForEachObject(Predicate<T> callbak)
        {
            // Iterative in-order walk: push the path down the left spine, then pop a node, visit
            // it and continue in its right subtree. Items are visited in ascending order, and the
            // explicit stack avoids deep recursion on a tree that has degenerated into a chain.
            Stack<TreeNode> stack = new Stack<TreeNode>();
            TreeNode temp = Root;
            while (stack.Count != 0 || temp != null)
            {
                if (temp != null)
                {
                    stack.Push(temp);
                    temp = temp.Left;
                }
                else
                {
                    temp = stack.Pop();
                    // An exception thrown by the callback is swallowed and the walk goes on with
                    // the next item. Only a false return stops the walk.
                    try
                    {
                        if (!callbak(temp.Data))
                            break;
                    }
                    catch (Exception) { }
                    temp = temp.Right;
                }
            }
        }
        /// <summary>
        /// 顺序查询所有记录，将找到的记录拼凑成列表
        /// </summary>
        /// <param name="Criteria"></param>
        /// <param name="comparer"></param>
        /// <returns></returns>
        public List<T> SequentialScan(T Criteria, IComparer<T> comparer, int MaxResults)
        {
            // Visits every node in order and tests each one with comparer, so it also finds
            // matches that a tree descent would skip, at the cost of a full pass. The resulting
            // list is in ascending order.
            List<T> list = new List<T>();

            Stack<TreeNode> stack = new Stack<TreeNode>();
            TreeNode temp = Root;
            while (stack.Count != 0 || temp != null)
            {
                if (temp != null)
                {
                    stack.Push(temp);
                    temp = temp.Left;
                }
                else
                {
                    temp = stack.Pop();
                    if (comparer.Compare(temp.Data, Criteria) == 0)
                    {
                        list.Add(temp.Data);
                        // MaxResults of zero or less means no limit. A positive value counts down
                        // once per match, so with MaxResults 2 the walk stops right after the
                        // second match.
                        if (MaxResults > 0)
                        {
                            MaxResults--;
                            if (MaxResults == 0)
                                break;
                        }
                    }
                    temp = temp.Right;
                }
            }

            return list;
        }
        /// <summary>
        /// Finds one matching node and walks only that node's subtree in order, calling callbak on
        /// each node the comparer reports equal to Criteria. As in ForEachObject, an exception from
        /// the callback is swallowed and a false return stops the walk.
        /// </summary>
        public void ForEachFound(T Criteria, IComparer<T> comparer, Predicate<T> callbak)
        {
            TreeNode node = FindNode(Criteria, comparer);
            if (node == null)
                return;

            Stack<TreeNode> stack = new Stack<TreeNode>();
            TreeNode temp = node;
            while (stack.Count != 0 || temp != null)
            {
                if (temp != null)
                {
                    stack.Push(temp);
                    // The left subtree can hold matches only when this node is at or above
                    // Criteria. Otherwise the node stays pushed and falls through to be popped at
                    // once, so its right subtree is tried next.
                    if (comparer.Compare(temp.Data, Criteria) >= 0)
                    {
                        temp = temp.Left;
                        continue;
                    }
                }

                temp = stack.Pop();
                int comp=comparer.Compare(temp.Data, Criteria);
                if (comp == 0)
                {
                    try
                    {
                        if (!callbak(temp.Data))
                            break;
                    }
                    catch (Exception) { }
                }

                // A node above Criteria has nothing matching to its right, so the walk goes back
                // to the stack. A node at or below Criteria may still have matches in its right
                // subtree.
                if (comp <= 0)
                {
                    temp = temp.Right;
                }
                else
                {
                    temp = null;
                }
            }
        }
        /// <summary>
        /// 查询节点的范围列表
        /// </summary>
        /// <param name="Criteria"></param>
        /// <param name="comparer"></param>
        /// <returns></returns>
        public List<T> FindRange(T Criteria, IComparer<T> comparer)
        {
            List<T> result = new List<T>();
            // Same pruned in-order walk as ForEachFound, collecting matches in ascending order. An
            // empty list comes back when FindNode finds no match.
            TreeNode pivot = FindNode(Criteria, comparer);
            if (pivot == null)
                return result;


            Stack<TreeNode> stack = new Stack<TreeNode>();
            TreeNode temp = pivot;
            // Worked case with IndexCompareStartMatch and criteria "ap": the tree is rooted at
            // "apple", with left child "ant" and right child "apply". The pivot "apple" compares
            // 0, so the walk goes left to "ant". "ant" compares below, so it is popped and its
            // right side is tried. Then "apple" is added, the walk moves right, and "apply" is
            // added. The result is apple, apply.
            while (stack.Count != 0 || temp != null)
            {
                if (temp != null)
                {
                    stack.Push(temp);
                    if (comparer.Compare(temp.Data, Criteria) >= 0)
                    {
                        temp = temp.Left;
                        continue;
                    }
                }

                temp = stack.Pop();
                int comp = comparer.Compare(temp.Data, Criteria);
                if (comp == 0)
                    result.Add(temp.Data);

                if (comp <= 0)
                {
                    temp = temp.Right;
                }
                else
                {
                    temp = null;
                }
            }



            return result;
        }
        /// <summary>
        /// 查询节点的范围列表
        /// </summary>
        /// <param name="Criteria"></param>
        /// <param name="comparer"></param>
        /// <returns></returns>
        public List<T> FindRangNew(T Criteria, IComparer<T> comparer)
        {
            // Recursive form of the pruned walk. It starts from Root rather than from a found
            // node, so the pruning rules alone decide which subtrees are explored.
            List<T> result = new List<T>();
            FindRange(result,Root, Criteria, comparer);
            return result;

        }
        public void FindRange(List<T> resultsList, TreeNode Parent, T Criteria, IComparer<T> comparer)
        {
            // Left is explored only when Parent is at or above Criteria, and right only when it is
            // at or below. Parent is added between the two, which keeps the results in ascending
            // order. Recursion depth equals the tree height.
            if (Parent == null)
                return;
            int comp = comparer.Compare(Parent.Data, Criteria);
            if (comp >= 0)
                FindRange(resultsList, Parent.Left, Criteria, comparer);
            if (comp == 0)
                resultsList.Add(Parent.Data);
            if (comp <= 0)
                FindRange(resultsList, Parent.Right, Criteria, comparer);
        }

        /// <summary>
        /// 查询节点的范围列表
        /// </summary>
        /// <param name="Criteria"></param>
        /// <param name="comparer"></param>
        /// <returns></returns>
        public List<T> FindRange100(T Criteria, IComparer<T> comparer)
        {
            // Collects matches with a stack of nodes instead of an in-order walk. Null children
            // are pushed as well and are skipped when popped.
            List<T> result = new List<T>();
            TreeNode pivot = FindNode(Criteria, comparer);
            if (pivot == null)
                return result;


            Stack<TreeNode> stack = new Stack<TreeNode>();
            for (TreeNode temp = pivot; stack.Count != 0 || temp != null; temp = stack.Pop())
            {
                if (temp != null)
                {
                    int comp = comparer.Compare(temp.Data, Criteria);
                    if (comp == 0)
                        result.Add(temp.Data);
                    // Left is pushed before Right, so the right subtree is popped first and
                    // results come out in visit order, not sorted order. For a matching pivot with
                    // matching children L and R, the list holds the pivot, then R and its subtree,
                    // then L.
                    if (comp >= 0)
                        stack.Push(temp.Left);
                    if (comp <= 0)
                        stack.Push(temp.Right);
                }
            }



            return result;
        }

        /// <summary>
        /// find
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public TreeNode FindCloserNode(T data)
		{
			// Returns the matching node, or else the last node visited, which is the node under
			// which data would be attached. Returns null only when the tree is empty.
			TreeNode current=Root;
            TreeNode parent = Root;
			while(current!=null)
			{
				parent=current;
				int comp=current.Data.CompareTo(data);
                if (comp == 0)//Compare implements
                {
                    return current;
                }
                else if (comp > 0)
                {
					current=current.Left;
				}
                else if (comp< 0)
                {
					current=current.Right;
				}
			}
			// The loop ended after following an empty link, so parent holds the last real node on
			// the path.
			return parent;
		}
		/// <summary>
		/// whether to contain a term
		/// </summary>
		/// <param name="data"></param>
		/// <returns></returns>
		public bool Contains(T data)
		{
			// Same descent as Find but returns a bool, which stays unambiguous even when
			// default(T) could itself be a stored item.
			TreeNode current=Root;
			while(current!=null)
			{
				int comp=current.Data.CompareTo(data);
				if(comp==0)
					return true;
                else if (comp > 0)
                {
					current=current.Left;
				}
                else if (comp < 0)
                {
					current=current.Right;
				}
			}
			return false;
		}
		/// <summary>
		/// add a term
		/// </summary>
		/// <param name="data"></param>
		/// <returns> </returns>
        public TreeNode AddNode(T data)
        {
            lock (LockCtrl)
            {
                // The new node is built first. It is discarded if a node comparing equal already
                // exists; in that case the existing node is returned and Count is unchanged.
                // CacheObjectTreedIndex.AddIndexEntry relies on this to reach an existing entry.
                TreeNode added = new TreeNode(data);
                if (Root == null)//1st node
                {
                    Root = added;
                    Count = 1;
                    return added;
                }

                int comp;
                TreeNode current = Root;
                while (current != null)
                {
                    // New items go left of larger nodes and right of smaller ones, and nothing
                    // rebalances here. Inserting data that is already sorted therefore builds a
                    // chain as deep as Count.
                    comp = current.Data.CompareTo(data);
                    if (comp == 0)
                    {
                        //term has existed
                        return current;
                    }
                    else if (comp > 0)
                    {
                        //value smaller than current node, move to left
                        if (current.Left == null)
                        {
                            current.Left = added;
                            Count++;
                            return added;
                        }
                        current = current.Left;
                    }
                    else if (comp < 0)
                    {
                        if (current.Right == null)
                        {
                            current.Right = added;
                            Count++;
                            return added;
                        }
                        //value bigger than current node, move to right
                        current = current.Right;
                    }
                }
                return null;//add failed
            }
		}

        /// <summary>
        /// preorder traversal
        /// </summary>
        /// <param name="current"></param>
        /// <param name="list"></param>
        private void PreorderTraversal(TreeNode current, List<T> list)
        {
            // Node first, then the left and right subtrees, appended recursively into the caller's
            // list.
            if (current != null)
            {
                list.Add(current.Data);
                PreorderTraversal(current.Left, list);
                PreorderTraversal(current.Right, list);
            }
        }

        /// <summary>
        ///inorder traversal
        /// </summary>
        /// <param name="current"></param>
        /// <param name="list"></param>
        private void InorderTraversal(TreeNode current, List<T> list)
        {
            // Left subtree, node, right subtree: appends the items in ascending order.
            // ToOrderArray uses it.
            if (current != null)
            {
                InorderTraversal(current.Left, list);
                list.Add(current.Data);
                InorderTraversal(current.Right, list);
            }
        }

        /// <summary>
        /// to ordered array
        /// </summary>
        /// <returns></returns>
        public List<T> ToOrderArray()
        {
            // Unlike GetListInOrder, this takes LockCtrl, so the snapshot does not interleave with
            // AddNode, RemoveNode or Rebalancing. The recursion is as deep as the tree.
            lock (LockCtrl)
            {
                List<T> list = new List<T>();
                InorderTraversal(Root, list);
                return list;
            }
        }

        public T GetLast()
        {
            // Follows Right links to the rightmost node, which holds the largest item. Returns
            // default(T) for an empty tree.
            TreeNode parent = Root;

            for (TreeNode node = Root; node != null; node = parent.Right)
            {
                parent = node;
                if (node.Right == null)
                {
                    return parent.Data;
                }
            }
            return default(T);

        }
        /// <summary>
        /// Mirror of GetLast along Left links, returning the smallest item.
        /// </summary>
        public T GetFirst()
        {
            TreeNode parent = Root;
            for (TreeNode node = Root; node != null; node = parent.Left)
            {
                parent = node;
                if (node.Left == null)
                {
                    return parent.Data;
                }
            }
            return default(T);
        }

        /// <summary>
        /// 树结构前序遍历
        /// </summary>
        public List<T> Traverse()
        {
            // Preorder walk with an explicit stack: Right is pushed before Left, so the left
            // subtree is popped and listed first.
            List<T> arrayList = new List<T>();
            Stack<TreeNode> stack = new Stack<TreeNode>();

            if (Root != null)
                stack.Push(Root);
            while (stack.Count > 0)
            {
                TreeNode temp = stack.Pop();
                arrayList.Add(temp.Data);
                if (temp.Right != null)
                {
                    stack.Push(temp.Right);
                }
                if (temp.Left != null)
                {
                    stack.Push(temp.Left);
                }
            }

            return arrayList;
        }


        /// <summary>
        /// list in order
        /// </summary>
        /// <returns></returns>
        public List<T> GetListInOrder()
        {
            // Same iterative in-order walk as ForEachObject, without locking. CheckOrder and
            // CacheObjectTreedIndex.Find read through it.
            List<T> list = new List<T>();
            Stack<TreeNode> stack = new Stack<TreeNode>();
            TreeNode temp = Root;

            while (stack.Count != 0 || temp != null)
            {
                if (temp != null)
                {
                    stack.Push(temp);
                    temp = temp.Left;
                }
                else
                {
                    temp = stack.Pop();
                    list.Add(temp.Data);
                    temp = temp.Right;
                }
            }
            return list;
        }

        /// <summary>
        /// enumerate
        /// </summary>
        /// <returns></returns>
        public IEnumerable<T> Enumerator()
        {
            // Lazy in-order iterator: the stack lives in the iterator state, so each step resumes
            // the walk where it stopped. Nodes added or removed between steps are not detected and
            // can change what gets visited.
            Stack<TreeNode> stack = new Stack<TreeNode>();
            TreeNode temp = Root;

            while (stack.Count != 0 || temp != null)
            {
                if (temp != null)
                {
                    stack.Push(temp);
                    temp = temp.Left;
                }
                else
                {
                    temp = stack.Pop();
                    // Execution pauses here until the caller asks for the next item.
                    yield return temp.Data;
                    temp = temp.Right;
                }
            }
        }

        /// <summary>
        /// enumerate
        /// </summary>
        /// <returns></returns>
        public IEnumerable<T> PreOrderEnumerator()
        {
            // Lazy form of Traverse, yielding items in the same preorder.
            Stack<TreeNode> tree = new Stack<TreeNode>();
            if (Root != null)
                tree.Push(Root);

            while (tree.Count > 0)
            {
                TreeNode temp = tree.Pop();
                yield return temp.Data;
                if (temp.Right != null)
                {
                    tree.Push(temp.Right);
                }
                if (temp.Left != null)
                {
                    tree.Push(temp.Left);
                }
            }
        }


        #region << 删除节点 >>

        /// <summary>
        /// 查找最左节点
        /// </summary>
        /// <param name="start"></param>
        /// <returns></returns>
        private TreeNode FindMostLeft(TreeNode start)
        {
            // Returns the smallest node of the subtree at start. start must not be null, because
            // its Left is read before any check.
            TreeNode farLeft = start;
            while (true)
            {
                if (farLeft.Left == null)
                {
                    break;
                }
                else
                {
                    farLeft = farLeft.Left;
                }
            }

            return farLeft;
        }

        /// <summary>
        /// 删除节点: 有两个子节点时以右子树的最左节点取代
        /// </summary>
        /// <param name="data"></param>
        /// <returns>是否找到并删除</returns>
        public bool RemoveNode(T data)
        {
            lock (LockCtrl)
            {
                TreeNode parent = null;
                TreeNode current = Root;
                int comp;
                // Descends to the node equal to data while tracking its parent; parent stays null
                // if the match is the root. Returns false when no node matches.
                while (current != null && (comp = current.Data.CompareTo(data)) != 0)
                {
                    parent = current;
                    current = comp > 0 ? current.Left : current.Right;
                }
                if (current == null)
                    return false;

                // A node with two children keeps its place in the tree. It takes the data of its
                // in-order successor, the leftmost node of its right subtree, and that successor,
                // which has no left child, is unlinked instead. Example: removing 50 with children
                // 30 and 70, where 70 has left child 60, copies 60 into the 50 node and then sets
                // 70's Left to 60's Right.
                if (current.Left != null && current.Right != null)
                {
                    parent = current;
                    TreeNode farLeft = current.Right;
                    while (farLeft.Left != null)
                    {
                        parent = farLeft;
                        farLeft = farLeft.Left;
                    }
                    // Because data moves between nodes, a TreeNode reference obtained earlier from
                    // AddNode or FindNode may afterwards hold a different item.
                    current.Data = farLeft.Data;
                    current = farLeft;
                }

                // At most one child remains at this point, and it takes the removed node's slot in
                // the parent. When the successor is the direct Right child, parent is the node
                // whose data was replaced, and the else branch relinks its Right.
                TreeNode child = current.Left ?? current.Right;
                if (parent == null)
                    Root = child;
                else if (parent.Left == current)
                    parent.Left = child;
                else
                    parent.Right = child;
                Count--;
                return true;
            }
        }

        #endregion


        /// <summary>
        /// 用顺序列表建立树
        /// </summary>
        /// <param name="source"></param>
        public void BuildTree(List<T> source)
        {
            // Loads a list assumed to be sorted by CompareTo into a balanced tree, replacing the
            // current contents. An empty or null list leaves the tree as it was. Items are not
            // checked for order or duplicates.
            if (source == null || source.Count == 0)
                return;
            if (source == null || source.Count == 1)
            {
                Root = new TreeNode(source[0]);
                this.Count = 1;
                return;
            }

            // Each stack entry pairs a pre-allocated empty node with the index range it must
            // cover. The midpoint item becomes that node's data, and the two halves become child
            // entries. For five items, indices 0..4 put item 2 at the root; 0..1 yields item 0
            // with item 1 on its right, and 3..4 yields item 3 with item 4 on its right.
            Stack<TreeNodeBuildPoint> stack = new Stack<TreeNodeBuildPoint>();
            Root = new TreeNode();
            this.Count = 0;
            var m = new TreeNodeBuildPoint(Root, 0, source.Count - 1);
            stack.Push(m);

            while (stack.Count > 0)
            {
                TreeNodeBuildPoint pivot = stack.Pop();
                // Setting Data writes through to the pre-allocated node that the parent already
                // links to. Count rises once per filled node and ends at source.Count.
                pivot.Data = source[pivot.Mid];
                Count++;

                // Each half excludes the midpoint. An empty half, where End is below Start, gets
                // no node, so that child link stays null.
                var p1 = new TreeNodeBuildPoint(pivot.Start, pivot.Mid - 1);
                if (p1.End >= p1.Start)
                {
                    p1.Node = new TreeNode();
                    pivot.Left = p1.Node;
                    stack.Push(p1);
                }
                var p2 = new TreeNodeBuildPoint(pivot.Mid + 1, pivot.End);
                if (p2.End >= p2.Start)
                {
                    p2.Node = new TreeNode();
                    pivot.Right = p2.Node;
                    stack.Push(p2);
                }
            }
            return;
        }

        /// <summary>
        /// Work item for BuildTree and Rebalancing: a node plus the inclusive index range
        /// Start..End it stands for.
        /// </summary>
        [DebuggerDisplay("Mid={Mid}, Start={Start}, End={End}, Data={Data.ToString()}")]
        public class TreeNodeBuildPoint
        {
            public TreeNodeBuildPoint(TreeNode n, int s, int e)
            {
                this.Node = n;
                this.Start = s;
                this.End = e;
            }
            /// <summary>
            /// Leaves Node null. Node must be assigned before Data, Left or Right are used, since
            /// all three pass through it.
            /// </summary>
            public TreeNodeBuildPoint(int s, int e)
            {
                this.Start = s;
                this.End = e;
            }
            public TreeNode Node { set; get; }
            public T Data
            {
                get
                {
                    return Node.Data;
                }
                set
                {
                    Node.Data = value;
                }
            }
            public TreeNode Left
            {
                get
                {
                    return Node.Left;
                }
                set
                {
                    Node.Left = value;
                }
            }
            public TreeNode Right
            {
                get
                {
                    return Node.Right;
                }
                set
                {
                    Node.Right = value;
                }
            }
            public int Start { set; get; }
            public int End { set; get; }
            public int Mid
            {
                get
                {
                    // Written as Start+(End-Start)/2 so that Start+End cannot overflow. It rounds
                    // toward the lower half, so 3..4 gives 3.
                    return Start+(End-Start)/2;
                }
            }

        }


        /// <summary>
        /// 使用递归方式构造，但是可能会导致大量的对象创建
        /// </summary>
        /// <param name="source"></param>
        public void BuildSmallTreeUsingRecursive(List<T> source)
        {
            // Recursive counterpart of BuildTree that produces the same balanced shape. Recursion
            // depth is about log2 of the list size. An empty list leaves Root null and Count 0.
            this.Count = 0;
            Root = this.sortedArrayToBST(source, 0, source.Count - 1);
            return;
        }

        private TreeNode sortedArrayToBST(List<T> source, int start, int end)
        {
            if (start > end)// important checking point
                return null;
            int mid = start + (end - start) / 2;//通过这种方式计算中间值来避免整数溢出
            TreeNode node = new TreeNode(source[mid]);
            // Count advances as each node is created, so it ends equal to the number of items.
            this.Count++;
            node.Left = sortedArrayToBST(source, start, mid - 1);
            node.Right = sortedArrayToBST(source, mid + 1, end);
            return node;
        }


        /// <summary>
        /// 判断树是否有序
        /// </summary>
        /// <returns></returns>
        public string CheckOrder()
        {
            // Returns null when the in-order sequence never decreases; equal neighbours pass.
            // Otherwise it returns text showing the first adjacent pair out of order, formatted as
            // "[previous] -- [next]". Fewer than two nodes, or any exception during the walk or
            // ToString, also yield null.
            try
            {
                if (this.Root == null || this.Count < 2)
                {
                    return null;
                }

                List<T> data = GetListInOrder();

                T preData = data[0];
                for (int ix=1; ix < data.Count; ix++ )
                {
                    T newData = data[ix];
                    if (newData.CompareTo(preData) < 0)
                    {
                        return string.Format("[{0}] -- [{1}]", preData.ToString(), newData.ToString());
                    }
                    preData = newData;
                }
            }
            catch (System.Exception)
            { 
            }

            return null;
        }

        /// <summary>
        /// 创建节点列表
        /// </summary>
        /// <returns></returns>
        private List<TreeNode> GetNodeList()
        {
            // In-order list of the node objects themselves rather than their data, so Rebalancing
            // can relink them.
            List<TreeNode> nodeList = new List<TreeNode>();
            Stack<TreeNode> stack = new Stack<TreeNode>();
            TreeNode temp = Root;

            while (stack.Count != 0 || temp != null)
            {
                if (temp != null)
                {
                    stack.Push(temp);
                    temp = temp.Left;
                }
                else
                {
                    temp = stack.Pop();
                    nodeList.Add(temp);
                    temp = temp.Right;
                }
            }
            return nodeList;
        }


        /// <summary>
        /// 重建二叉树
        /// </summary>
        public void Rebalancing()
        {
            // Trees with fewer than five items are left as they are. Larger ones are rebuilt into
            // a balanced shape from the same node objects, so each node keeps its data and Count
            // is unchanged.
            if (this.Count < 5)
                return;
            try
            {
                lock (LockCtrl)
                {
                    List<TreeNode> nodeList = GetNodeList();
                    Stack<TreeNodeBuildPoint> stack = new Stack<TreeNodeBuildPoint>();

                    var rootpiv = new TreeNodeBuildPoint(0, nodeList.Count-1);

                    // Each node's old links are cleared when it is placed, because its previous
                    // children would otherwise stay attached. A node that receives no children
                    // ends as a leaf. For seven nodes, index 3 becomes the root, with indices 1
                    // and 5 as its children.
                    rootpiv.Node = nodeList[rootpiv.Mid];
                    rootpiv.Node.Left = null;
                    rootpiv.Node.Right = null;
                    Root = rootpiv.Node;
                    stack.Push(rootpiv);

                    while (stack.Count > 0)
                    {
                        TreeNodeBuildPoint pivot = stack.Pop();


                        // Same halving as BuildTree, except the child is an existing node taken
                        // from nodeList at the half's midpoint instead of a new one.
                        var p1 = new TreeNodeBuildPoint(pivot.Start, pivot.Mid - 1);
                        if (p1.End >= p1.Start)
                        {
                            p1.Node = nodeList[p1.Mid];
                            p1.Node.Left = null;
                            p1.Node.Right = null;
                            pivot.Left = p1.Node;
                            stack.Push(p1);
                        }
                        var p2 = new TreeNodeBuildPoint(pivot.Mid + 1, pivot.End);
                        if (p2.End >= p2.Start)
                        {
                            p2.Node = nodeList[p2.Mid];
                            p2.Node.Left = null;
                            p2.Node.Right = null;
                            pivot.Right = p2.Node;
                            stack.Push(p2);
                        }
                    }
                }
            }
            catch(Exception){}
        }
		/// <summary>
		/// Plain node holding one item and its two child links. All ordering is maintained by
		/// BinaryTree.
		/// </summary>
		[DebuggerDisplay("Data={DebugView}")]
        /// <summary>
        /// nested class, defining a term
        /// </summary>
        public class TreeNode
		{
			/// <summary>
			/// Text shown by the debugger: the item followed by the items of its children, left
			/// blank for a missing child.
			/// </summary>
			public string DebugView
			{
				get
				{
					StringBuilder sb=new StringBuilder();
					sb.Append(Data.ToString());
					sb.Append(", Left=");
					if(Left!=null)
						sb.Append(Left.Data.ToString());
					sb.Append(", Right=");
					if(Right!=null)
						sb.Append(Right.Data.ToString());
					return sb.ToString();
				}
			}
			/// <summary>
			/// construct function
			/// </summary>
			public TreeNode() { }
			public TreeNode(T data) { this.Data = data; }
			public TreeNode(T data, TreeNode left, TreeNode right)
			{
				this.Data = data;
				this.Left = left;
				this.Right = right;
			}
			public T Data { set; get; }
			public TreeNode Left { set; get; }
			public TreeNode Right { set; get; }
		}
	}

    /// <summary>
    /// Pairs a record ID with the text to be searched for that record.
    /// </summary>
    [Serializable]
    [DebuggerDisplay("RecordID={RecordID}, Contents={Contents}}")]
    /// <summary>
    /// 将字符串分割成小段搜索的时候的结果容器
    /// </summary>
    public class ContentIndex
    {
        /// <summary>
        /// 记录ID
        /// </summary>
        public int RecordID;

        /// <summary>
        /// 要搜索的文本内容
        /// </summary>
        public string Contents;

        public ContentIndex()
        { 
        }
    }

    /// <summary>
    /// Holds ContentIndex items and serializes them by hand through SerializationWriter and
    /// SerializationReader.
    /// </summary>
    [Serializable]
    [DebuggerDisplay("Key={List.Count}")]
    /// <summary>
    /// 数据库记录的Byte值和记录的ID索引链接
    /// </summary>
    public class ContentList : ISerializable
    {
        public List<ContentIndex> List;

        public ContentList()
        {
            this.List = new List<ContentIndex>();
        }

        #region ISerializable 成员
        /// <summary>
        /// Writes the count, then RecordID and Contents for each item. The deserializing
        /// constructor reads them back in exactly this order, so both must change together.
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext ctxt)
        {
            SerializationWriter writer = SerializationWriter.GetWriter();
            writer.Write(this.List.Count);
            foreach (var item in this.List)
            {
                writer.Write(item.RecordID);
                writer.Write(item.Contents);
            }
            writer.AddToInfo(info);
        }
        public ContentList(SerializationInfo info, StreamingContext ctxt)
        {
            SerializationReader reader = SerializationReader.GetReader(info);
            int count = reader.ReadInt32();
            // A negative count returns early without creating List. List then stays null, because
            // this constructor does not chain to the default one.
            if (count < 0)
                return;
            this.List = new List<ContentIndex>(count);
            for (int i = 0; i < count; i++)
            {
                ContentIndex obj = new ContentIndex();
                obj.RecordID = reader.ReadInt32();
                obj.Contents = reader.ReadString();
                this.List.Add(obj); 
            }
        }
        #endregion
    }

    /// <summary>
    /// File entry parsed from one line of a directory listing: date text, size and name.
    /// </summary>
    [Serializable]
    [DebuggerDisplay("FileName={FileName}, Size={Size}}")]
    /// <summary>
    /// 目录缓存内容
    /// </summary>
    public class FileInfoCache
    {
        public string FileName { set; get; }
        public DateTime CreateTime { set; get; }
        public long Size { set; get; }
        public CacheAging LastUpdated { set; get; }
        public FileInfoCache()
        { 
        }
        /// <summary>
        /// 解析dir行
        /// </summary>
        /// <param name="dirLine"></param>
        public void Parse(string dirLine)
        {
            try
            {
                // The first 20 characters are read as the date. The rest is split at the first run
                // of spaces into size and file name. A remainder such as "1,234 my report.txt"
                // gives size text "1234" once commas are removed, and FileName "my report.txt"
                // with its inner space kept.
                this.CreateTime = Utils.GetObjectDateTimeValue(dirLine.Substring(0, 20));
                dirLine = dirLine.Substring(20);
                string[] values = dirLine.Split(new char[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
                // With fewer than two parts, only CreateTime has been set; FileName, Size and
                // LastUpdated keep their earlier values. A line shorter than 20 characters throws
                // in Substring, and the exception is swallowed below, so nothing changes.
                if (values.Length < 2)
                    return;

                FileName = values[1].Trim();
                Size = Utils.GetObjectlongValue(values[0].Replace(",", ""));
                // Stamped with the parse time through the explicit conversion from DateTime to
                // CacheAging.
                LastUpdated = (CacheAging)DateTime.Now;
            }
            catch (System.Exception) 
            { 
            
            }
        }
        /// <summary>
        /// 从字符串解析内容
        /// </summary>
        /// <param name="dirLine"></param>
        /// <returns></returns>
        public static FileInfoCache FromString(string dirLine)
        { 
            // Always returns an object, even when the line could not be parsed; in that case its
            // properties keep their defaults, or only CreateTime is set.
            FileInfoCache info=new FileInfoCache();
            info.Parse(dirLine);
            return info;
        }



    }


    /// <summary>
    /// One keyword of an index together with the tree of records filed under it. Entries order by
    /// ordinal comparison of Keyword, which lets a CacheObjectTreedIndex search them by word.
    /// </summary>
    [Serializable]
    [DebuggerDisplay("Keyword={Keyword}, Count={Count}")]
    /// <summary>
    /// 表格索引的节点内容
    /// </summary>
    public class TreeIndexEntry<T> : IComparable<TreeIndexEntry<T>> where T : IComparable<T>, ISearchComparable<T>
    {
        /// <summary>
        /// the keyword
        /// </summary>
        public string Keyword;
        /// <summary>
        /// Records under this keyword, kept distinct and ordered by T's CompareTo.
        /// </summary>
        public BinaryTree<T> IDList;

        /// <summary>
        /// construct a new index entry
        /// </summary>
        public TreeIndexEntry() { Keyword = ""; IDList = new BinaryTree<T>(); }
        /// <summary>
        /// construct a new index entry
        /// </summary>
        /// <param name="word">the keyword</param>
        public TreeIndexEntry(string word) { Keyword = word; IDList = new BinaryTree<T>(); }
        /// <summary>
        /// construct a new index entry
        /// </summary>
        /// <param name="word">the keyword</param>
        /// <param name="index">the record</param>
        public TreeIndexEntry(string word, T index) : this(word) { Keyword = word; IDList.AddNode(index); }

        public override string ToString()
        {
            return this.Keyword;
        }

        /// <summary>
        /// 获得记录的累计计数
        /// </summary>
        public int Count { get { return this.IDList.Count; } }
        /// <summary>
        /// 添加一个记录的引用
        /// </summary>
        /// <param name="index"></param>
        public void AddIndex(T index)
        {
            // A record already present by CompareTo is not added a second time.
            IDList.AddNode(index);
        }

        public void AddIndex(List<T> list)
        {
            // Locking the IDList object keeps this batch from interleaving with other code that
            // locks the same tree. Each AddNode still takes the tree's own LockCtrl as well.
            lock (this.IDList)
            {
                foreach (var index in list)
                {
                    IDList.AddNode(index);
                }
            }
        }
        /// <summary>
        /// Turns each run of punctuation into one space and collapses repeated spaces, so "a,,b  c"
        /// becomes "a b c". previsAction remembers the last character written. It starts as a
        /// non-space, so a single leading space is kept. Only the space character counts as a space
        /// here, not tabs or other whitespace.
        /// </summary>
        public static string RemovePunctuation(string str)
        {
            StringBuilder sb = new StringBuilder();
            char previsAction = 'A';
            foreach (var item in str)
            {
                if (System.Char.IsPunctuation(item))
                {
                    // Punctuation that follows a space or another punctuation mark writes nothing,
                    // because previsAction is already a space.
                    if (previsAction != ' ')
                    {
                        previsAction = ' ';
                        sb.Append(previsAction);
                    }
                }
                else if (item != ' ' || previsAction != ' ')
                {
                    sb.Append(item);
                    previsAction = item;
                }
            }
            return sb.ToString();
        }
        /// <summary>
        /// 移除一个节点
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public int RemoveEntry(T index)
        {
            // Returns the number of records left under this keyword, so a caller can tell when the
            // entry has become empty. Removing an absent record returns the unchanged count.
            IDList.RemoveNode(index);
            return IDList.Count;
        }
        /// <summary>
        /// IComparable 的实现
        /// </summary>
        /// <param name="objB"></param>
        /// <returns></returns>
        public int CompareTo(TreeIndexEntry<T> objB)
        {
            // Ordinal, case-sensitive keyword order; the records in IDList play no part.
            return String.CompareOrdinal(this.Keyword, objB.Keyword);
        }

        public MemoryCacheList<T> GetObjectList()
        {
            // Copies the records into a MemoryCacheList in ascending order, using the same
            // iterative in-order walk as BinaryTree.
            MemoryCacheList<T> redlist = new MemoryCacheList<T>();
            Stack<BinaryTree<T>.TreeNode> stack = new Stack<BinaryTree<T>.TreeNode>();
            BinaryTree<T>.TreeNode temp = IDList.Root;
            while (stack.Count != 0 || temp != null)
            {
                if (temp != null)
                {
                    stack.Push(temp);
                    temp = temp.Left;
                }
                else
                {
                    temp = stack.Pop();
                    redlist.Add(temp.Data);
                    temp = temp.Right;
                }
            }
            return redlist;
        }

    }
    /// <summary>
    /// Keyword index: a BinaryTree of TreeIndexEntry&lt;T&gt; ordered by keyword, where each entry
    /// holds the records filed under that word. The nested comparers let FindNode, FindRange and
    /// SequentialScan match whole words, prefixes or substrings.
    /// </summary>
    [Serializable]
    [DebuggerDisplay("IndexName={IndexName}, Count={Count}")]
    /// <summary>
    /// 表格的搜索列表
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class CacheObjectTreedIndex<T> : BinaryTree<TreeIndexEntry<T>> where T : IComparable<T>, ISearchComparable<T>
    {
        public CacheObjectTreedIndex()
        {
            this.IndexName = "";

        }
        public CacheObjectTreedIndex(string name)
        {
            IndexName = name;
        }
        public string IndexName { set; get; }
        public DateTime BuiltTime { get; set; }
        public DateTime BackupTime { get; set; }
        /// <summary>
        /// An empty or null keyword is ignored. When an entry with the same keyword already exists,
        /// AddNode returns it, so the fresh entry is dropped and item joins the existing entry's
        /// records. Otherwise the new entry is inserted and receives item.
        /// </summary>
        public void AddIndexEntry(string keyword, T item)
        {

            if (string.IsNullOrEmpty(keyword))
                return;
            TreeNode node = AddNode(new TreeIndexEntry<T>(keyword));
            if (node == null)
                return;
            node.Data.AddIndex(item);
        }
        /// <summary>
        /// 查找列表
        /// </summary>
        /// <param name="keyword"></param>
        /// <returns></returns>
        public List<T> Find(string keyword)
        {
            // An empty keyword gives an empty list, while a keyword with no entry gives null, so
            // callers must handle both.
            if (string.IsNullOrEmpty(keyword))
                return new List<T>();

            TreeIndexEntry<T> entry = new TreeIndexEntry<T>(keyword);

            // This call resolves to the inherited Find(T) rather than this string overload,
            // because the argument is an entry. That Find compares entries by Keyword alone.
            entry = this.Find(entry);
            if (entry == null)
                return null;
            // Returns a new list of the entry's records in ascending order.
            return entry.IDList.GetListInOrder();

        }
        public TreeIndexEntry<T> GetIndexEntry(string word)
        {
            // Returns the stored entry itself, so changes to its IDList change the index. Returns
            // null when the word is absent.
            TreeIndexEntry<T> entry = new TreeIndexEntry<T>(word);
            entry = this.Find(entry);
            return entry;
        }
        /// <summary>
        /// 完全匹配
        /// </summary>
        public class IndexCompareExactMatch : IComparer<TreeIndexEntry<T>>
        {
            #region IComparer 成员

            /// <summary>
            /// Same order as TreeIndexEntry.CompareTo. BinaryTree calls it with the tree node as
            /// objA and the criteria as objB.
            /// </summary>
            public int Compare(TreeIndexEntry<T> objA, TreeIndexEntry<T> objB)
            {

                return String.CompareOrdinal(objA.Keyword, objB.Keyword);
            }

            #endregion
        }

        /// <summary>
        /// 前缀匹配
        /// </summary>
        public class IndexCompareStartMatch : IComparer<TreeIndexEntry<T>>
        {
            #region IComparer 成员

            public int Compare(TreeIndexEntry<T> objA, TreeIndexEntry<T> objB)
            {
                // A node counts as equal when its keyword begins with the criteria keyword;
                // otherwise ordinal order applies. With criteria "ap", the nodes "apple" and
                // "apply" match, "ant" sorts below and "banana" sorts above.
                if (objA.Keyword.StartsWith(objB.Keyword))
                    return 0;

                return String.CompareOrdinal(objA.Keyword, objB.Keyword);
            }

            #endregion
        }

        /// <summary>
        /// 部分匹配
        /// </summary>
        public class IndexComparePartialMatch : IComparer<TreeIndexEntry<T>>
        {
            #region IComparer 成员

            public int Compare(TreeIndexEntry<T> objA, TreeIndexEntry<T> objB)
            {
                // A node counts as equal when its keyword contains the criteria keyword; otherwise
                // the result is always 1, marking the node as larger. A tree descent with this
                // comparer therefore only moves left. SequentialScan, which tests every node,
                // visits all substring matches.
                if (objA.Keyword.Contains(objB.Keyword))
                    return 0;

                return 1;
            }

            #endregion
        }



    }

    #region 缓存数据基础类

    /// <summary>
    /// 创建记录的编号，以及反序列化时能够直接访问到正确的对象解决和远程对象调用交互时候的关联
    /// </summary>
    public abstract class OrdinalCache
    {
        /// <summary>
        /// Process-wide counter shared through GetObjectGlobalOrdinalID by OrdinalCache,
        /// IDCacheObject and KeyCacheObject. It starts at 0, so the first ID handed out is 1.
        /// </summary>
        private static int ObjectGlobalOrdinalID = 0;//第一条记录需要对应全局信息
        private UInt32 _OrdinalID;
        public UInt32 OrdinalID
        {
            get
            {
                return _OrdinalID;
            }
            set
            {
                _OrdinalID = value;
            }
        }

        /// <summary>
        /// 获得全局唯一编号
        /// </summary>
        /// <returns></returns>
        public static UInt32 GetLastObjectGlobalOrdinalID()
        {
            // Reads the latest ID handed out without advancing the counter. Returns 0 before any
            // object has been created.
            return (UInt32)ObjectGlobalOrdinalID;
        }
        /// <summary>
        /// 获得全局唯一编号
        /// </summary>
        /// <returns></returns>
        public static UInt32 GetObjectGlobalOrdinalID()
        {
            // Interlocked.Increment gives concurrent callers distinct values; the int result is
            // cast to UInt32.
            return (UInt32)Interlocked.Increment(ref ObjectGlobalOrdinalID);
        }

        public OrdinalCache()
        {
            OrdinalID = OrdinalCache.GetObjectGlobalOrdinalID();//放在前面，防止反序列化对象调用OrdinalCache.GetObjectGlobalOrdinalID导致重复
        }
        /// <summary>
        /// 获得对象的调试信息，方便在线查看内存调式
        /// </summary>
        /// <returns></returns>
        public virtual string GetObjectDebugInfo()
        {
            return Utils.GetObjectDebugInfo(this, 0);
        }
    }
    /// <summary>
    /// 基于ID的缓存对象，需要序列化，支持ID查询搜索
    /// </summary>
    [Serializable]
    [DebuggerDisplay("RecordID={RecordID}}")]
    //可以反序列化类
    public abstract class IDCacheObject : IIDMemoryCache, IRecordID, IIDCacheObject, IInProcessCache<IDCacheObject>
    {
        /// <summary>
        /// These are bit positions for IsFlagSet, SetFlag and CleanFlag, not masks: BITINDEX_DELETE
        /// is 2, which selects mask 4.
        /// </summary>
        public const int BITINDEX_RELOAD = 0; //是否重新缓冲
        public const int BITINDEX_SAVE = 1; //是否重新保存
        public const int BITINDEX_DELETE = 2; //是否删除

        public UInt32 OrdinalID { set; get; }
        public int RecordID { set; get; }
        public DateTime LastUpdated { set; get; }

        public IDCacheObject()
        {
            this.OrdinalID = OrdinalCache.GetObjectGlobalOrdinalID();//放在前面，防止反序列化对象调用OrdinalCache.GetObjectGlobalOrdinalID导致重复
        }
        #region IIDMemoryCache接口实现
        /// <summary>
        /// Second name for RecordID; reading or writing either one touches the same value.
        /// </summary>
        public int m_RecordID
        {
            get { return RecordID; }
            set{RecordID=value;}
        } //记录ID
        #endregion
        #region IMemoryCache 接口实现
        /// <summary>
        /// Built from the ordinal, so it is unique per instance within the process, not per record.
        /// Two objects for the same RecordID get different values.
        /// </summary>
        public string CacheUID {        get{ return "§" + OrdinalID.ToString();}}
        public virtual string GetCacheKey() { return null; }
        /// <summary>
        /// Only RecordID is copied here. Other state is copied only by overrides.
        /// </summary>
        public virtual void UpdateCacheData(IDCacheObject rhs)
        {
            this.RecordID = rhs.RecordID;
        }
        #endregion
        #region 功能标示函数
        /// <summary>
        /// Bit set indexed by the BITINDEX_ constants; all bits start clear.
        /// </summary>
        int _FlagOptions = 0;//用于记录功能判断的时候的设置
        /// <summary>
        /// 检查标志位
        /// </summary>
        /// <param name="BitIdx"></param>
        /// <returns></returns>
        public bool IsFlagSet(int BitIdx)
        {
            // With flags 0b101 (reload and delete set), IsFlagSet(BITINDEX_SAVE) tests mask 2 and
            // returns false.
            int v = 1 << BitIdx;
            if ((_FlagOptions & v) > 0)
                return true;
            else
                return false;
        }
        /// <summary>
        /// 设置标志位
        /// </summary>
        /// <param name="BitIdx"></param>
        public void SetFlag(int BitIdx)
        {
            // OR sets this bit and leaves the others alone. Setting a bit that is already set
            // changes nothing.
            int v = 1 << BitIdx;
            _FlagOptions = _FlagOptions | v;
        }
        /// <summary>
        /// 清理标志位
        /// </summary>
        /// <param name="BitIdx"></param>
        public void CleanFlag(int BitIdx)
        {
            int v = 1 << BitIdx;
            // AND with the inverted mask clears only this bit: CleanFlag(BITINDEX_RELOAD) on 0b101
            // leaves 0b100.
            _FlagOptions = _FlagOptions & ~v;
        }
        #endregion
        /// <summary>
        /// 获得对象的调试信息，方便在线查看内存调式
        /// </summary>
        /// <returns></returns>
        public virtual string GetObjectDebugInfo()
        {
            return Utils.GetObjectDebugInfo(this, 0);
        }

        public string GetCacheChangeLog(IDCacheObject olditem) { return null; }
    }
    /// <summary>
    /// 缓存对象
    /// </summary>
    [Serializable]
    public abstract class KeyCacheObject : IKeyMemoryCache, IInProcessCache<KeyCacheObject>
    {
        /// <summary>
        /// Same bit positions as the IDCacheObject constants.
        /// </summary>
        public const int BITINDEX_RELOAD = 0; //是否重新缓冲
        public const int BITINDEX_SAVE = 1; //是否重新保存
        public const int BITINDEX_DELETE = 2; //是否删除

        private String _RecordKey;

        public UInt32 OrdinalID { set; get; }
        /// <summary>
        /// 构造内存缓存对象
        /// </summary>
        public KeyCacheObject()
        {
            // Draws from the same global counter as IDCacheObject and OrdinalCache.
            OrdinalID = OrdinalCache.GetObjectGlobalOrdinalID();
        }

        public String RecordKey
        {
            // Keys are stored in upper case, and ToUpper uses the current culture. "abc" and "ABC"
            // therefore become the same key and compare equal in CompareTo. A null key stays null.
            set { _RecordKey = value == null ? null : value.ToUpper(); }
            get { return _RecordKey; }
        }
        #region 功能标示函数
        /// <summary>
        /// Flag bits for this object, handled exactly as in IDCacheObject.
        /// </summary>
        int _FlagOptions = 0;//用于记录功能判断的时候的设置
        /// <summary>
        /// 检查标志位
        /// </summary>
        /// <param name="BitIdx"></param>
        /// <returns></returns>
        public bool IsFlagSet(int BitIdx)
        {
            int v = 1 << BitIdx;
            if ((_FlagOptions & v) > 0)
                return true;
            else
                return false;
        }
        /// <summary>
        /// 设置标志位
        /// </summary>
        /// <param name="BitIdx"></param>
        public void SetFlag(int BitIdx)
        {
            int v = 1 << BitIdx;
            _FlagOptions = _FlagOptions | v;
        }
        /// <summary>
        /// 清理标志位
        /// </summary>
        /// <param name="BitIdx"></param>
        public void CleanFlag(int BitIdx)
        {
            int v = 1 << BitIdx;
            _FlagOptions = _FlagOptions & ~v;
        }
        #endregion

        #region IComparable 接口实现
        public int CompareTo(KeyCacheObject obj)
        {
            // Ordinal comparison of the upper-cased keys; String.CompareOrdinal sorts a null key
            // before any non-null key.
            return String.CompareOrdinal(RecordKey, obj.RecordKey);
        }
        #endregion
        #region IMemoryCache 接口实现
        public virtual void UpdateCacheData(KeyCacheObject rhs)
        {
            // Only the key is copied here, and assigning through RecordKey keeps it upper case.
            this.RecordKey = rhs.RecordKey;
        }
        #endregion
        /// <summary>
        /// 获得对象的调试信息，方便在线查看内存调式
        /// </summary>
        /// <returns></returns>
        public virtual string GetObjectDebugInfo()
        {
            return Utils.GetObjectDebugInfo(this, 0);
        }

        public string GetCacheChangeLog(KeyCacheObject olditem) { return null; }

        public string GetCacheKey()
        {
            return null;
        }
    }






    #endregion
    /// <summary>
    /// 索引元素
    /// </summary>
    /// <typeparam name="T"></typeparam>
    [Serializable]
    [DebuggerDisplay("Key={Keyword}, ID={Cache.RecordID}")]
    public class CacheIndexElement<T> : IComparable<CacheIndexElement<T>> where T : IIDMemoryCache
    {
        public string Keyword;
        public T Cache;
        /// <summary>
        /// Trims keyword, so " abc " and "abc" compare equal under the ordinal CompareTo. A null
        /// keyword throws NullReferenceException from Trim.
        /// </summary>
        public CacheIndexElement(string keyword, T cache)
        {
            Keyword = keyword.Trim();
            Cache = cache;
        }
        public int CompareTo(CacheIndexElement<T> obj)
        {
            return String.CompareOrdinal(Keyword, obj.Keyword);
        }
    }
    /// <summary>
    /// 构建器集合
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class CacheIndexBuilderList<T> : System.Collections.Generic.List<T> where T : ICacheBuilder
    {
        /// <summary>
        /// 是否完成
        /// </summary>
        /// <returns></returns>
        public bool IsCompleted()
        {
            // True only when every builder reports IsCompleted; the loop stops at the first one
            // that does not. An empty list counts as completed.
            for (int i = 0; i < this.Count; i++)
            {
                if (!this[i].IsCompleted)
                    return false;
            }
            return true;
        }

    }
}
