/*
 * Collects column headers and rows of ready-made cell strings, then renders the same data as
 * markup in one of four layouts: a div and ul list, a simple sample list, a table, or a grid of
 * sections. Callers add headers with BuildHerdaer, then for each record call a NewLine overload
 * followed by BuildCell calls, which always append to the row started most recently; a
 * Get...String method is called last. HeaderList and HeaderStyle are parallel lists indexed by
 * column, and the width-aware layouts match a row's cells to HeaderStyle by that same index.
 * Header and cell text goes into the markup exactly as given, so callers pass ready HTML.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Collections.Generic;
using System.Text;
namespace MelraBex
{
    public class AjaxListBuilder
    {
        /// <summary>
        /// One rendered row: its list items are the cell strings in column order, while RowID, Link
        /// and CalssName set the row element's id, onclick and extra class. A null or empty RowID
        /// makes GetListString write the row without RowCalss or an id.
        /// </summary>
        public class ListRow : List<string>
        {
            public string RowID;
            public string Link;
            public string CalssName;
            public ListRow() { }
            public ListRow(string id) { RowID = id; }
        }
        /// <summary>
        /// Optional id for the table element; only GetTableString reads it.
        /// </summary>
        public string HolderID;
        public string ListCalss = "";
        public string Height = "auto";
        public string RowCalss = "recordrow";
        public string HeaderCalss = "list-header";
        public string RowIDPrefix = "RecordID";
        /// <summary>
        /// Always the first class of the wrapper div in GetListString, and the name shown in that
        /// method's start and end comment markers and in the grid's end marker.
        /// </summary>
        public string ListClassName = "ListSelection list150";

        /// <summary>
        /// Becomes true once any width given to the two-argument BuildHerdaer starts with "colW" or
        /// "divW", and this class never resets it. While it is true, GetListString gives column i
        /// the class HeaderStyle[i], so each row must then have no more cells than there are
        /// headers.
        /// </summary>
        public bool SetCellWidth;
        public string ItemListId;
        /// <summary>
        /// Becomes the "Form_{n}" element id in GetListString and GetTableString.
        /// </summary>
        private int FormIdx;
        /// <summary>
        /// Per-column class, added in step with HeaderList so that index i of both lists describes
        /// the same column; it is null for headers added without a width.
        /// </summary>
        private List<string> HeaderStyle;
        private List<string> HeaderList;
        private List<ListRow>  ListBody;
        /// <summary>
        /// Target of every BuildCell call; it stays null until the first NewLine, so cells can only
        /// be built after a row has been started.
        /// </summary>
        private ListRow  CurrentRow;

        public int Count { get { return ListBody.Count; } }
   
        /// <summary>
        /// ItemListId comes from the index, so fidx 2 gives "ItemListId_2". A null Calss keeps the
        /// empty default, which GetListString and GetTableString treat as no extra class.
        /// </summary>
        public AjaxListBuilder(int fidx, string Calss)
        {
            FormIdx = fidx;
            if (Calss != null) ListCalss = Calss;
            ItemListId = "ItemListId_" + fidx.ToString();
            HeaderStyle = new List<string>();
            HeaderList = new List<string>();
            ListBody = new  List<ListRow>();
        }

        public void BuildHerdaer(string Title)
        {
            // The null style keeps HeaderStyle aligned with HeaderList; it renders as an empty
            // class attribute when SetCellWidth is on.
            HeaderStyle.Add(null);
            HeaderList.Add(Title);
        }

        public void BuildHerdaer(string Title, string width)
        {
            HeaderStyle.Add(width);
            HeaderList.Add(Title);
            // width must not be null here, because StartsWith is called on it. Only the colW and
            // divW prefixes switch width classes on; any other width is stored but used only if
            // another header turns the mode on.
            if (!SetCellWidth)
            {
                if (width.StartsWith("colW") || width.StartsWith("divW"))
                {
                    SetCellWidth = true;
                }
            }
        }

        /// <summary>
        /// Wraps the title in an anchor and, unlike the two-argument overload, never turns on
        /// SetCellWidth.
        /// </summary>
        public void BuildHerdaer(string Title, string width, string link)
        {
            HeaderStyle.Add(width);
            HeaderList.Add(string.Format("<a href=\"{0}\">{1}</a>", link, Title));
        }
        
        public void NewLine()
        {
            // Each NewLine appends a row and also makes it the target of the following BuildCell
            // calls, so a row's cells must be built in column order right after it.
            CurrentRow = new ListRow();
            ListBody.Add(CurrentRow);
        }
        public void NewLine(int recordid)
        {
            // The id is always set, so recordid 0 still produces an element id ending in "_0".
            CurrentRow = new ListRow(recordid.ToString());
            ListBody.Add(CurrentRow);
        }
        public void NewLine(int recordid, string strLink, string classcn)
        {
            // Here only positive ids become RowID; 0 or a negative value leaves it null, and
            // GetListString then renders a plain row without RowCalss.
            if (recordid > 0)
                CurrentRow = new ListRow(recordid.ToString());
            else
                CurrentRow = new ListRow();
            CurrentRow.Link = strLink;
            // An empty class leaves CalssName null, so no extra class is written.
            if(!string.IsNullOrEmpty(classcn))
                CurrentRow.CalssName = classcn;
            ListBody.Add(CurrentRow);
        }

        public void BuildCell(DateTime n)
        {
            // A year of 1900 or earlier counts as no date and shows a non-breaking space; this
            // covers DateTime.MinValue, whose year is 1.
            if (n.Year <= 1900)
            {
                CurrentRow.Add("&nbsp;");
            }
            else
            {
                // Shows the date to the minute and drops the seconds.
                CurrentRow.Add(n.ToString("yyyy-MM-dd HH:mm"));
            }
        }
        public void BuildCell(float n)
        {
            // ToString without a culture argument uses the current thread culture, so the decimal
            // separator depends on it.
            CurrentRow.Add(n.ToString());
        }
        public void BuildCell(int n)
        {
            CurrentRow.Add(n.ToString());
        }
        public void BuildCell(string text)
        {
            CurrentRow.Add(text);
        }


        public void BuildCell(string format, params object[] args)
        {
            // The format follows string.Format rules, so braces meant literally must be doubled.
            CurrentRow.Add(string.Format(format, args));
        }

        public string GetListString(string PageGUID, string PageFlags)
        {
            // Passes no callback, so nothing is written between the closing ul and the closing
            // div.
            return GetListString(PageGUID, PageFlags, (GenericBuilderCallBack)null);
        }

        public string GetListString(string PageGUID, string PageFlags, GenericBuilderCallBack callback)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("\n\n<!-- Starting of itemlist({0}) -->\n", ListClassName);
            if (string.IsNullOrEmpty(ListCalss))
            {
                sb.AppendFormat("<div class=\"{0}\" id =\"{1}\" >\n", ListClassName, ItemListId);
            }
            else
            {
                sb.AppendFormat("<div class=\"{0} {2}\" id =\"{1}\">\n", ListClassName, ItemListId, ListCalss);
            }
            // The ul carries the form index and the caller's page state and flags as data
            // attributes; FormIdx 2 gives id "Form_2".
            sb.AppendFormat("<ul id=\"Form_{0}\" data-state=\"{1}\" data-flags=\"{2}\">\n", FormIdx, PageGUID, PageFlags);
            sb.AppendFormat("<li class=\"{0}\">",  HeaderCalss);
            // With SetCellWidth on, each header p gets its column's style class; otherwise the
            // headers are plain p elements.
            if (SetCellWidth)
            {
                for (int hi = 0; hi < HeaderList.Count; hi++)
                {
                    sb.AppendFormat("<p class=\"{0}\">{1}</p>", HeaderStyle[hi], HeaderList[hi]);
                }
            }
            else
            {
                foreach (var s in HeaderList)
                {
                    sb.AppendFormat("<p>{0}</p>", s);
                }
            }
            sb.Append("</li>\n");

            foreach (var item in ListBody)
            {
                // There are four opening tags. Rows without a RowID get only their own class and
                // onclick. Rows with a RowID always get RowCalss, then CalssName if set, and the
                // id RowIDPrefix_RowID, for example "RecordID_42".
                if (string.IsNullOrEmpty(item.RowID))
                {
                    if (string.IsNullOrEmpty(item.CalssName))
                        if (string.IsNullOrEmpty(item.Link))
                            sb.Append("<li>");
                        else
                            sb.AppendFormat("<li onclick=\"{0}\">", item.Link);
                    else
                        if (string.IsNullOrEmpty(item.Link))
                            sb.AppendFormat("<li class=\"{0}\">\n", item.CalssName);
                        else
                            sb.AppendFormat("<li class=\"{0}\" onclick=\"{1}\">\n", item.CalssName, item.Link);
                }
                else
                {
                    if (string.IsNullOrEmpty(item.CalssName))
                        if (string.IsNullOrEmpty(item.Link))
                            sb.AppendFormat("<li class=\"{0}\" id=\"{1}_{2}\">\n", RowCalss, RowIDPrefix, item.RowID);
                        else
                            sb.AppendFormat("<li class=\"{0}\" id=\"{1}_{2}\" onclick=\"{3}\">\n", RowCalss, RowIDPrefix, item.RowID, item.Link);
                    else
                        if (string.IsNullOrEmpty(item.Link))
                            sb.AppendFormat("<li class=\"{0} {1}\" id=\"{2}_{3}\">\n", RowCalss, item.CalssName, RowIDPrefix, item.RowID);
                        else
                            sb.AppendFormat("<li class=\"{0} {1}\" id=\"{2}_{3}\" onclick=\"{4}\">\n", RowCalss, item.CalssName, RowIDPrefix, item.RowID, item.Link);
                }

                if (SetCellWidth)
                {
                    // Loops over the row's cells rather than the headers, so a short row simply
                    // leaves its trailing columns out.
                    for (int hi = 0; hi < item.Count; hi++)
                    {
                        sb.AppendFormat("<p class=\"{0}\">{1}</p>", HeaderStyle[hi], item[hi]);
                    }
                }
                else {
                    foreach (var s in item)
                    {
                        sb.AppendFormat("<p>{0}</p>", s);
                    }
                }
                sb.Append("</li>\n");
            }
            sb.Append("</ul>\n");
            // The callback gets the builder after the list has closed but while the wrapper div is
            // still open, so anything it appends stays inside the same container.
            if (callback != null) callback.Invoke(sb);
            sb.Append("</div>\n ");
            sb.AppendFormat("<!-- End of itemlist({0}) -->\n\n\n", ListClassName);
            return sb.ToString();
        }

        /// <summary>
        /// Simplified layout: header titles become spans in a div with the class "list-" plus
        /// HeaderCalss ("list-list-header" by default), and each row becomes a link-wrapped list
        /// item of spans. RowID, Link, CalssName and the column styles are not used here.
        /// </summary>
        public string GetSampleListString(string Classname)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("<div class=\"{0}\">\n",  Classname);
            sb.AppendFormat("<div class=\"list-{0}\">\n", HeaderCalss);
            foreach (var s in HeaderList)
            {
                sb.AppendFormat("<span>{0}</span>", s);
            }
            sb.Append("</div>\n");
            sb.AppendFormat("<ul>\n",  FormIdx);

            foreach (var item in ListBody)
            {
                sb.Append("<li class=\"list-item\">\n");
                sb.AppendFormat("  <a href=\"javascript:;\">\n");
                sb.Append("    <div class=\"list-top\">\n");
                foreach (var s in item)
                {
                    sb.AppendFormat("<span>{0}</span>", s);
                }
                sb.Append("</div>\n");
                sb.Append("</a>\n");
                sb.Append("</li>\n");
            }
            sb.Append("</ul>\n");
            sb.Append("</div>\n ");
            return sb.ToString();
        }

        public string GetTableString(string PageGUID, string PageFlags)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("\n\n<!-- Starting of itemlist({0}) -->\n", ItemListId);
            // The opening tag is one of four, depending on whether HolderID and ListCalss are set;
            // its class always starts with "table-selection".
            if (string.IsNullOrEmpty(HolderID))
            {
                if (string.IsNullOrEmpty(ListCalss))
                {
                    sb.AppendFormat(" <table class=\"table-selection\">\n");
                }
                else
                {
                    sb.AppendFormat(" <table class=\"table-selection {0}\">\n", ListCalss);
                }
            }
            else
            {
                if (string.IsNullOrEmpty(ListCalss))
                {
                    sb.AppendFormat(" <table ID=\"{0}\" class=\"table-selection\">\n", HolderID);
                }
                else
                {
                    sb.AppendFormat(" <table ID=\"{0}\" class=\"table-selection {1}\">\n", HolderID, ListCalss);
                }
            }
            sb.Append("         <thead>\n<tr>");
            foreach (var hi in HeaderList)
            {
                sb.AppendFormat("<th>{0}</th>", hi);
            }
            sb.Append("</tr>\n");
            sb.Append("         </thead>\n");
            // The tbody carries the same id and data attributes that GetListString puts on its ul.
            sb.AppendFormat("         <tbody id=\"Form_{0}\" data-state=\"{1}\" data-flags=\"{2}\">\n", FormIdx, PageGUID, PageFlags);


            foreach (var item in ListBody)
            {
                // A row with a Link gets only an onclick, with no class or id. A row without a
                // Link gets RowCalss and an id even when RowID is empty, which gives "RecordID_".
                if (string.IsNullOrEmpty(item.Link))
                {
                    sb.AppendFormat("<tr class=\"{0}\" id=\"{1}_{2}\">", RowCalss, RowIDPrefix, item.RowID);
                }
                else
                {
                    sb.AppendFormat("<tr onclick=\"{0}\">", item.Link);
                }
                foreach (var s in item)
                {
                    // Null or empty cells become a non-breaking space so the cell still renders.
                    if (string.IsNullOrEmpty(s))
                    {
                        sb.Append("<td>&nbsp;</td>");
                    }
                    else
                    {
                        sb.AppendFormat("<td>{0}</td>", s);
                    }
                }
                sb.Append("</tr>\n");
            }

            sb.Append("\n");
            sb.AppendFormat("         </tbody>\n");
            sb.AppendFormat("     </table>\n");
            sb.AppendFormat("<!-- End of itemlist({0}) -->\n\n\n", ItemListId);
            return sb.ToString();
        }

        /// <summary>
        /// Grid layout: one heading section with a div for each header, classed "table-" plus
        /// HeaderCalss and the column's style, then one section per row. Columns are counted from
        /// HeaderList, so every row needs at least as many cells as there are headers; extra cells
        /// are not rendered.
        /// </summary>
        public string GetGridString()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("\n\n<!-- Starting of itemlist({0}) -->\n", ItemListId);
            sb.AppendFormat("<div id=\"table-content\" class=\"container-fluid table-heading\">\n");
            sb.AppendFormat("  <section class=\"table-item sort-by-group\">\n");
            for (int hi = 0; hi < HeaderList.Count; hi++)
            {
                sb.AppendFormat("  <div class=\"table-{0} {1}\">{2}</div>\n",HeaderCalss, HeaderStyle[hi], HeaderList[hi]);
            }
            sb.AppendFormat("  </section>\n");
            sb.AppendFormat("</div>\n");
            sb.AppendFormat("<div id=\"table-content\" class=\"container-fluid\">\n");

            foreach (var item in ListBody)
            {
                sb.AppendFormat("  <section class=\"table-item\" id=\"{0}_{1}\">\n", RowIDPrefix, item.RowID);
                for (int hi = 0; hi < HeaderList.Count; hi++) {
                    sb.AppendFormat("      <div class=\"{0}\">{1}</div>\n", HeaderStyle[hi], item[hi]);
                }
                sb.AppendFormat("  </section>\n");
            }

            sb.AppendFormat("</div>\n");
            sb.AppendFormat("<!-- End of itemlist({0}) -->\n\n\n", ListClassName);
            return sb.ToString();
        }

    }
}
