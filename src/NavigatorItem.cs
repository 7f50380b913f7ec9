/*
 * A plain node of a navigation tree: an ID, a parent ID, display and link data, and child items in
 * SubItems, which starts null until it is assigned.
 */
using System.Collections.Generic;

namespace MelraBex
{
    public class NavigatorItem
    {
        public int RecordID { get; set; }
        public int PrentId { get; set; }
        public string Title { get; set; }
        public string Style { get; set; }
        public string Scripts { get; set; }
        public string URL { get; set; }
        public List<NavigatorItem> SubItems { get; set; }
    }
}
