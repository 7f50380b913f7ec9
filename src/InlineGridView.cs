using System;
using System.Data;
using System.IO;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace MelraBex
{
    /// <summary>
    /// Renders rows (a DataTable or any sequence of objects, one column per public property) as an
    /// HTML table through a GridView. An optional line-number column comes first and counts as cell 0;
    /// LinkColumn is a cell index whose text is appended to Link to make a hyperlink.
    /// </summary>
    public class InlineGridView
    {
        public string ID;
        public bool ShowLineNumber;
        public string FontSize;
        public string Width;
        public int LinkColumn;
        public string Link;
        public bool ConvertTimeSpan;
        public GridViewRowEventHandler RowDataBound;

        public InlineGridView(string id, bool showLineNumber)
        {
            ID = id;
            ShowLineNumber = showLineNumber;
        }

        public static string GetCacheGridView(string id, object data)
        {
            return new InlineGridView(id, true).GetHTMLString(data);
        }

        public static string GetCacheGridView(string id, object data, string link)
        {
            return GetCacheGridView(id, data, 1, link, null);
        }

        public static string GetCacheGridView(string id, object data, int linkcolumn, string link, GridViewRowEventHandler rowDataBound)
        {
            InlineGridView grid = new InlineGridView(id, true);
            grid.LinkColumn = linkcolumn;
            grid.Link = link;
            grid.RowDataBound = rowDataBound;
            return grid.GetHTMLString(data);
        }

        public static string GetCacheGridView(string id, object data, string width, int linkcolumn, string link, bool showLineNumber, bool convertTimeSpan = false)
        {
            InlineGridView grid = new InlineGridView(id, showLineNumber);
            grid.Width = width;
            grid.LinkColumn = linkcolumn;
            grid.Link = link;
            grid.ConvertTimeSpan = convertTimeSpan;
            return grid.GetHTMLString(data);
        }

        public string GetHTMLString(object data)
        {
            GridView grid = new GridView();
            grid.ID = ID;
            grid.AutoGenerateColumns = true;
            grid.CellPadding = 2;
            if (!string.IsNullOrEmpty(Width))
                grid.Width = Unit.Parse(Width);
            if (!string.IsNullOrEmpty(FontSize))
                grid.Font.Size = FontUnit.Parse(FontSize);
            grid.RowCreated += OnRowCreated;
            grid.RowDataBound += OnRowDataBound;
            if (RowDataBound != null)
                grid.RowDataBound += RowDataBound;
            grid.DataSource = data;
            grid.DataBind();

            using (StringWriter writer = new StringWriter())
            {
                grid.RenderControl(new HtmlTextWriter(writer));
                return writer.ToString();
            }
        }

        private void OnRowCreated(object sender, GridViewRowEventArgs e)
        {
            if (!ShowLineNumber)
                return;
            TableCell cell = e.Row.RowType == DataControlRowType.Header ? new TableHeaderCell() : new TableCell();
            if (e.Row.RowType == DataControlRowType.DataRow)
                cell.Text = (e.Row.RowIndex + 1).ToString();
            e.Row.Cells.AddAt(0, cell);
        }

        private void OnRowDataBound(object sender, GridViewRowEventArgs e)
        {
            if (e.Row.RowType != DataControlRowType.DataRow)
                return;
            DataRowView row = e.Row.DataItem as DataRowView;
            if (ConvertTimeSpan && row != null)
            {
                // time spans are kept as milliseconds in columns named ...TimeSpan
                foreach (DataColumn col in row.Row.Table.Columns)
                {
                    long ms;
                    int i = col.Ordinal + (ShowLineNumber ? 1 : 0);
                    if (i < e.Row.Cells.Count && col.ColumnName.IndexOf("TimeSpan", StringComparison.OrdinalIgnoreCase) >= 0 && long.TryParse(e.Row.Cells[i].Text, out ms))
                        e.Row.Cells[i].Text = Utils.TimeSpanToString(TimeSpan.FromMilliseconds(ms));
                }
            }
            if (!string.IsNullOrEmpty(Link) && LinkColumn >= 0 && LinkColumn < e.Row.Cells.Count)
            {
                TableCell cell = e.Row.Cells[LinkColumn];
                cell.Text = string.Format("<a href=\"{0}{1}\">{2}</a>", Link, HttpUtility.UrlEncode(HttpUtility.HtmlDecode(cell.Text)), cell.Text);
            }
        }
    }
}
