/*
 * Serializable data holder for a catalog entry's RecordID, Title, CatalogID, ParentID and DocType,
 * with no behaviour of its own.
 */
using System;
using System.Diagnostics;

namespace MelraBex
{
    [Serializable]
    [DebuggerDisplay("Title={Title}, ID={CatalogID}")]
    public class PageCatalog
    {
        public int RecordID { get; set; }
        public string Title { get; set; }
        public string CatalogID { get; set; }
        public int ParentID { get; set; }
        public DOCTYPE DocType { get; set; }
    }
}
