/*
 * Holds a value and an optional ID in a binary tree node, and finds the path from this node down
 * to a leaf whose data matches a given node's data. Traverse recurses through the children and
 * extends its own copy of the path list at each step. It returns the first matching path,
 * searching left before right, or null when nothing matches.
 */
using System;
using System.Collections.Generic;

namespace MelraBex2
{
    public class BinaryNode<T>: IBinaryNode<T>
    {
        public int? ID { get; private set; }
        public T Data { get; set; }

        public IBinaryNode<T> RightChild { get; set; }
        public IBinaryNode<T> LeftChild { get; set; }

        public BinaryNode() : this(default(T)) { }
        public BinaryNode(T data) : this(data, null) { }
        /// <summary>
        /// Both shorter constructors chain here, so a node built without an id has a null ID.
        /// </summary>
        public BinaryNode(T data, int? id)
        {
            this.Data = data;
            this.ID = id;
        }

        /// <summary>
        /// Returns recursionData extended by each child on the way down to a matching leaf, or
        /// null. Only leaves are compared, so an interior node with equal data is passed over. The
        /// node Traverse is first called on is in the path only if the caller put it in
        /// recursionData.
        /// </summary>
        public IEnumerable<IBinaryNode<T>> Traverse(IBinaryNode<T> current, IEnumerable<IBinaryNode<T>> recursionData)
        {
            if (this.RightChild == null && this.LeftChild == null)
            {
                if (current.Data.Equals(Data))
                {
                    return recursionData;
                }
                else
                {
                    return null;
                }
            }

            IEnumerable<IBinaryNode<T>> leftRecursion = null;
            IEnumerable<IBinaryNode<T>> rightRecursion = null;
            if (this.LeftChild != null)
            {
                // Each branch copies the path before adding its child, so the two searches never
                // share a list. For a path [A] and children B and C, the left call sees [A, B] and
                // the right call sees [A, C].
                var lrecArray = new List<IBinaryNode<T>>();
                lrecArray.AddRange(recursionData);
                lrecArray.Add(this.LeftChild);
                leftRecursion = this.LeftChild.Traverse(current, lrecArray);
            }
            if (this.RightChild != null)
            {
                var rrecArray = new List<IBinaryNode<T>>();
                rrecArray.AddRange(recursionData);
                rrecArray.Add(this.RightChild);
                rightRecursion = this.RightChild.Traverse(current, rrecArray);
            }

            //if leftRecursion isn't null the first condition will be true and it will be returned.
            //If it is null then the second condition will be checked, if rightRecursion is null then null will be returned.
            return (leftRecursion == null) ? rightRecursion : leftRecursion;
        }
    }
}
