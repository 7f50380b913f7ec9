using System;
using System.Collections;
using System.Collections.Generic;

namespace MelraBex2
{
    public class Tree<TreeNode> : IEnumerable<TreeNode> 
        where TreeNode : IComparable<TreeNode>
    {
        // The constructor sets NodeData to a supplied value and sets the
        // branches to Nothing in preparation for later adding leaves.
        public Tree(TreeNode nodeValue)
        {
            this.NodeData = nodeValue;
            LeftTree = null;
            RightTree = null;
        }

        // This method takes a new item and searches for the proper place to
        // insert it in the tree.
        public void Insert(TreeNode newItem)
        {
            if (this.NodeData.CompareTo(newItem) > 0)
            {
                if (this.LeftTree == null)
                {
                    this.LeftTree = new Tree<TreeNode>(newItem);
                }
                else
                {
                    this.LeftTree.Insert(newItem);
                }
            }
            else
            {
                if (this.RightTree == null)
                {
                    this.RightTree = new Tree<TreeNode>(newItem);
                }
                else
                {
                    this.RightTree.Insert(newItem);
                }
            }
        }

        // This method performs an in-order walk of the tree, the preferred
        // method to use when visiting the nodes in a specified order.
        public void WalkTree()
        {
            if (this.LeftTree != null)
            {
                this.LeftTree.WalkTree();
            }
            Console.WriteLine(this.NodeData.ToString());
            if (this.RightTree != null)
            {
                this.RightTree.WalkTree();
            }
        }


        public TreeNode NodeData { get; set; }
        public Tree<TreeNode> LeftTree {get;set;}
        public Tree<TreeNode> RightTree {get;set;}

        IEnumerator<TreeNode> IEnumerable<TreeNode>.GetEnumerator()
        {
            if (this.LeftTree != null)
            {
                foreach (TreeNode treeItem in this.LeftTree)
                {
                    yield return treeItem;
                }
            }
            yield return NodeData;
            if (RightTree != null)
            {
                foreach (TreeNode treeItem in this.RightTree)
                {
                    yield return treeItem;
                }
            }

        }
        IEnumerator IEnumerable.GetEnumerator()
        {
            return ((IEnumerable<TreeNode>)this).GetEnumerator();
        }
    }
}
