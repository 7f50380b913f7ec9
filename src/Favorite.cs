/*
 * Serializable data object holding an ID, a page attribute, a name, a URL and text, tagged with
 * the INameCacheObject and IIDCacheObject interfaces.
 */
using System;
using System.Diagnostics;

namespace MelraBex
{
    [Serializable]
    [DebuggerDisplay("RecordID={m_RecordID},Name={m_Name}")]
    public class Favorite : INameCacheObject, IIDCacheObject
    {
        public int m_RecordID { get; set; }
        public PageAttribute m_PageID { get; set; }
        public String m_Name { get; set; }
        public String m_URL { get; set; }
        public String m_Text { get; set; }

        public Favorite()
        {
        }
    }
}
