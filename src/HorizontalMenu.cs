/*
 * Menu entry data with an Ajax index and a name, plus a list of entries that also remembers the
 * last item added through AddHistory.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace MelraBex
{
    [Serializable]
    [DebuggerDisplay("AjaxIndex={m_AjaxIndex}, Name={m_Name}")]
    public class CustomMenu
    {
        public int m_AjaxIndex { get; set; }
        public String m_Name { get; set; }
        public CustomMenu()
        {
        }
    }
    public class CustomMenuContainer : List<CustomMenu>
    {
        public bool Empty { get; set; }
        public CustomMenu LastAction { get; set; }
        public CustomMenuContainer()
            : base()
        {
            // Empty is a separate flag set at construction. Add and AddHistory do not change it,
            // so it does not follow Count.
            Empty = true;
        }
        /// <summary>
        /// Only this method updates LastAction; calling List.Add directly appends the item without
        /// changing it.
        /// </summary>
        public void AddHistory(CustomMenu item)
        {
            LastAction = item;
            this.Add(item);
        }
    }
}
