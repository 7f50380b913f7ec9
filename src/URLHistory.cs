/*
 * Keeps a list of page actions. Two ActionHistory entries count as equal when their
 * m_PageID.AjaxIndex values match, both through IEquatable and through ActionHistoryComparer.
 * ActionHistoryContainer adds entries, remembers the latest one added through AddHistory, removes
 * entries by AjaxIndex, and finds entries by OrdinalID, with id 0 meaning the latest.
 */
#region Using directives
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Collections;
using System.Collections.Generic;
using System.Web;
using System.Web.SessionState;

#endregion
namespace MelraBex
{
    [Serializable]
    [DebuggerDisplay("RecordID={m_RecordID},Name={m_Text}")]
    public class ActionHistory : IDCacheObject, IEquatable<ActionHistory>, INameCacheObject, IIDCacheObject
    {
        public PageAttribute m_PageID { get; set; }
        public String m_Name { get; set; }
        public String m_URL { get; set; }
        public string m_Text { get; set; }
        public DateTime m_CreateTime { get; set; }
        /// <summary>
        /// Compares only m_PageID.AjaxIndex, which must be non-null on both sides.
        /// List&lt;T&gt;.Contains and Remove use this comparison.
        /// </summary>
        public bool Equals(ActionHistory other)
        {
            if (other == null)
            {
                return false;
            }
            if (this == other)
            {
                return true;
            }
            return m_PageID.AjaxIndex == other.m_PageID.AjaxIndex;
        }
    }

    public class ActionHistoryContainer
    {
        public List<ActionHistory> Container;

        /// <summary>
        /// Set only by AddHistory. Add, RemoveAt and RemoveHistory leave it alone, so it can refer
        /// to an entry no longer in Container.
        /// </summary>
        public ActionHistory LastAction;

        public int Count { get { return Container.Count; } }

        public ActionHistoryContainer()
        {
            Container = new List<ActionHistory>();
        }

        /// <summary>
        /// Unlike Add, this also makes the item the LastAction.
        /// </summary>
        public void AddHistory(ActionHistory item)
        {
            LastAction = item;
            Container.Add(item);
        }

        public void Add(ActionHistory item)
        {
            Container.Add(item);
        }

        public void RemoveAt(int index)
        {
            Container.RemoveAt(index);
        }

        /// <summary>
        /// Removal goes through ReverseEnumerator.RemoveObjects with a predicate matching on
        /// AjaxIndex, so entries equal by index are matched, not only this instance. Exceptions are
        /// logged.
        /// </summary>
        public void RemoveHistory(ActionHistory item)
        {
            try
            {
                ReverseEnumerator<ActionHistory> enu = new ReverseEnumerator<ActionHistory>(Container);
                enu.RemoveObjects(
                    delegate(ActionHistory objCache)
                    {
                        if (item.m_PageID.AjaxIndex == objCache.m_PageID.AjaxIndex)
                        {
                            return true;
                        }
                        return false;
                    }
                    );
            }
            catch (Exception ex)
            {
                DataProcessorsBase.DumpError(ex);
            }
        }

        /// <summary>
        /// A negative id gives null and 0 gives LastAction, which may itself be null. A positive id
        /// returns the first entry whose OrdinalID matches, or null when none does.
        /// </summary>
        public ActionHistory GetActionHistory(int id)
        {
            try
            {
                if (id < 0)
                {
                    return null;
                }
                if (id < 1)
                {
                    return LastAction;
                }

                foreach (ActionHistory eachObject in Container)
                {
                    if ((long)eachObject.OrdinalID == id)
                    {
                        return eachObject;
                    }
                }

            }
            catch (Exception ex)
            {
                DataProcessorsBase.DumpError(ex);
            }
            return null;
        }
    }

    public class ActionHistoryComparer : IEqualityComparer<ActionHistory>
    {
        public bool Equals(ActionHistory x, ActionHistory y)
        {
            if (y == null)
            {
                return false;
            }
            if (x == y)
            {
                return true;
            }
            return x.m_PageID.AjaxIndex == y.m_PageID.AjaxIndex;
        }

        /// <summary>
        /// The hash is AjaxIndex, which matches Equals comparing AjaxIndex, so equal entries share
        /// a hash.
        /// </summary>
        public int GetHashCode(ActionHistory obj)
        {
            return obj.m_PageID.AjaxIndex;
        }
    }
}
