/*
 * Subject nodes form a tree through their Children lists. Every node takes its id from one static
 * counter shared by all instances, so ids are unique within the process and FindNode can locate a
 * node by id anywhere below a root. LibrarySubjectTree adds a flat NodeList beside the tree, and
 * SubjectInfoList gives typed reads over an ArrayList that tolerate a bad index.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
namespace MelraBex
{
    [Serializable]
    [DebuggerDisplay("nmae={Text}")]
    public class LibrarySubjectTree : SubjectInfo
    {
        public List<SubjectInfo> NodeList = new List<SubjectInfo>();
        public LibrarySubjectTree()
        {
        }
    }

    [DebuggerDisplay("Key={ItemKey},SubjectID={SubjectID},SearchKey={SearchKey},Text={Text}")]
    public class SubjectInfo
    {
        static int LastID = 0;

        public string ItemKey;
        public string SearchKey;

        public int SubjectID = 0;
        public int ParentID = 0;
        public int SubjectLevel = 0;

        public string Text = null;
        public string CallNumber = null;
        public int Count = 0;

        public int ItemType = 0;
        public TreeElement DataObject = null;
        public List<SubjectInfo> Children;

        public SubjectInfo()
        {
            // Interlocked keeps ids distinct when nodes are built on several threads; the first
            // node gets 1.
            SubjectID = System.Threading.Interlocked.Increment(ref LastID);
        }

        public SubjectInfo FindNode(int id)
        {
            if (SubjectID == id)
            {
                return this;
            }

            if (Children == null || Children.Count == 0)
            {
                return null;
            }

            foreach (SubjectInfo cinfo in Children)
            {
                SubjectInfo n = cinfo.FindNode(id);
                if (n != null)
                {
                    return n;
                }
            }

            return null;
        }
    }

    public class SubjectInfoList : ArrayList
    {
        public new SubjectInfo this[int idx]
        {
            // Reading outside the list returns null instead of throwing, but the setter still
            // throws for a bad index.
            get { return ((idx < 0) || (idx >= Count)) ? null : (SubjectInfo)base[idx]; }
            set { base[idx] = value; }
        }
    }

}
