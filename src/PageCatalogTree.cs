/*
 * Builds a PageCatalog from one data row and attaches it under the cached node keyed by its
 * ParentID. A row whose parent is not cached yet returns null and is not added, and an unreadable
 * DocType leaves the default value.
 */
namespace MelraBex
{
    public class PageCatalogTree : CacheObjectTree<PageCatalog>
    {
        public CacheTreeNode<PageCatalog> BuildPageCatalogTreeNode(BzObject sqlreader)
        {
            var n = new PageCatalog();
            n.RecordID = sqlreader.RecordID;
            n.ParentID = sqlreader.ValueInt("ParentID");
            n.Title = sqlreader.ValueString("Title");
            try
            {
                n.DocType = (DOCTYPE)sqlreader.ValueInt("DocType");
            }
            catch
            { }

            CacheTreeNode<PageCatalog> root;
            if (CacheList.TryGetValue(n.ParentID, out root))
               return Add(root, n.RecordID,n.Title, n);

            return null;
        }
    }
}
