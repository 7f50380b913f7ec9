/*
 * Emits HTML fragments for the page: spacer rows, label and list cells, link CSS, post forms,
 * grids, a directory listing, image lookups and menus. Each is written straight to Response,
 * returned as a string, or appended to a caller's StringBuilder. Form building sets m_HasForm so
 * the end call closes only a form it opened, and it stamps a fresh submit signature on the current
 * user. Image lookups probe SiteAccessControl's shared cache first and fall back to
 * CreateImageCacheItem, which picks table and connection string by image type. Second-level menus
 * recurse through the application's menu table and return a cell count used for colspans, while
 * virtual hooks let subclasses change menu text, URLs, status and directory columns.
 */
using System;
using System.IO;
using System.Text;
using System.Data ;
using System.Data.SqlClient ;
using System.Data.OracleClient ;
using System.Web;
using System.Web.UI;
using System.Security.Cryptography;
using System.Drawing;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;


using System.ServiceProcess;

using ICSharpCode.SharpZipLib.Zip;



namespace MelraBex {
	public partial class WebPageLib : System.Web.UI.Page
   {
      /// <summary>
      /// Writes a full-width one-row table whose single cell is height pixels tall, giving vertical
      /// spacing; the 1x1 pixel image keeps the cell from collapsing. Nothing is written when
      /// m_Styleless is set. A null color leaves bgColor out, but an empty string still writes
      /// bgColor=''.
      /// </summary>
      public void ShowLineSpace(int height, string color)
      {
         if (m_Styleless) return;
          
         Response.Write("<table cellpadding=\"0\" cellspacing=\"0\" width=\"100%\" border=\"0\">\n");
         Response.Write("<tr><td height='");
         Response.Write(height);
         if (color != null)
         {
            Response.Write("' bgColor='");
            Response.Write(color);
         }
         Response.Write("'><img src='images/pixel.gif' WIDTH='1' HEIGHT='1'></td></tr>\n");
         Response.Write("</table>\n");
      }

      /// <summary>
      /// Returns the same markup as ShowLineSpace(int, string) instead of writing it, and "" when
      /// m_Styleless is set, so callers can concatenate the result without checking first.
      /// </summary>
      public string BuildLineSpace(int height, string color)
      {
         if (m_Styleless) return "";

         StringBuilder a = new StringBuilder("");
         a.Append("<table cellpadding=\"0\" cellspacing=\"0\" width=\"100%\" border=\"0\">\n");
         a.Append("<tr><td height='");
         a.Append(height);
         if (color != null)
         {
            a.Append("' bgColor='");
            a.Append(color);
         }
         a.Append("'><img src='images/pixel.gif' WIDTH='1' HEIGHT='1'></td></tr>\n");
         a.Append("</table>\n");

         return a.ToString();
      }

      /// <summary>
      /// Static overload that appends the spacer table to HTMLString; unlike the instance forms
      /// that write to Response, it ignores m_Styleless. Example: height 4 and color "#fff" give
      /// &lt;td height='4' bgColor='#fff'&gt;.
      /// </summary>
      public static void ShowLineSpace(StringBuilder HTMLString, int height, string color)
		{
         HTMLString.Append("<table cellpadding=\"0\" cellspacing=\"0\" width=\"100%\" border=\"0\">\n");
         HTMLString.Append("<tr><td height='");
         HTMLString.Append(height);
         if (color != null)
         {
            HTMLString.Append("' bgColor='");
            HTMLString.Append(color);
         }
         HTMLString.Append("'><img src='images/pixel.gif' WIDTH='1' HEIGHT='1'></td></tr>\n");
         HTMLString.Append("</table>\n");
      }
      
      /// <summary>
      /// Appends only a row, not a table, so the caller must already have a table open. The colspan
      /// attribute is written only when the value is above 1, since 1 is the HTML default. There is
      /// no m_Styleless check here.
      /// </summary>
      public void ShowLineSpace(StringBuilder HTMLString, int height, int colspan , string color)
		{
         HTMLString.Append("<tr><td height='");
         HTMLString.Append(height);
         if (colspan > 1)
         {
            HTMLString.Append("' colspan='");
            HTMLString.Append(colspan);
         }
         if (color != null)
         {
            HTMLString.Append("' bgColor='");
            HTMLString.Append(color);
         }
         HTMLString.Append("'><img src='images/pixel.gif' WIDTH='1' HEIGHT='1'></td></tr>\n");
      }
      
      /// <summary>
      /// Produces the same output as the static ShowLineSpace(StringBuilder, int, string), as an
      /// instance method; m_Styleless is not checked.
      /// </summary>
      public void BuildLineSpace(StringBuilder HTMLString, int height, string color)
		{
         HTMLString.Append("<table cellpadding=\"0\" cellspacing=\"0\" width=\"100%\" border=\"0\">\n");
         HTMLString.Append("<tr><td height='");
         HTMLString.Append(height);
         if (color != null)
         {
            HTMLString.Append("' bgColor='");
            HTMLString.Append(color);
         }
         HTMLString.Append("'><img src='images/pixel.gif' WIDTH='1' HEIGHT='1'></td></tr>\n");
         HTMLString.Append("</table>\n");
      }
      
      /// <summary>
      /// Row-only builder with the same output as ShowLineSpace(StringBuilder, int, int, string);
      /// the caller supplies the surrounding table.
      /// </summary>
      public void BuildLineSpace(StringBuilder HTMLString, int height, int colspan , string color)
		{
         HTMLString.Append("<tr><td height='");
         HTMLString.Append(height);
         if (colspan > 1)
         {
            HTMLString.Append("' colspan='");
            HTMLString.Append(colspan);
         }
         if (color != null)
         {
            HTMLString.Append("' bgColor='");
            HTMLString.Append(color);
         }
         HTMLString.Append("'><img src='images/pixel.gif' WIDTH='1' HEIGHT='1'></td></tr>\n");
      }

      /// <summary>
      /// Writes a row-only spacer to Response inside a table the caller opened, and is skipped when
      /// m_Styleless is set. Unlike the other overloads, an empty color is treated like null and
      /// bgColor is omitted. Example: height 2, colspan 3 and color "" give &lt;td height='2'
      /// colspan='3'&gt;.
      /// </summary>
      public void ShowLineSpace(int height, int colspan , string color)
		{
         if (m_Styleless) return;

         Response.Write("<tr><td height='");
         Response.Write(height);
         if (colspan > 1)
         {
            Response.Write("' colspan='");
            Response.Write(colspan);
         }
         if (!String.IsNullOrEmpty(color))
         {
            Response.Write("' bgColor='");
            Response.Write(color);
         }
         Response.Write("'><img src='images/pixel.gif' WIDTH='1' HEIGHT='1'></td></tr>\n");
      }
      
      /// <summary>
      /// Writes a label cell followed by a value cell; the caller supplies the surrounding tr. Both
      /// name and item are written unchanged, so any markup in them is rendered as HTML. The
      /// colspan applies only to the value cell, and only when it is above 1.
      /// </summary>
      public void PrintTableTD(String name, int colspan, String item)
      { 
         Response.Write("<td class=\"TableTitle\" nowrap>&nbsp;");
         Response.Write(name);
         Response.Write("&nbsp;</td>\n");
                       
         Response.Write("<td class=\"TableContent\"");
         if (colspan > 1)
         {
            Response.Write(" colspan=\"");
            Response.Write(colspan);
            Response.Write("\"");
         }
         Response.Write(" nowrap>");
         Response.Write(item);
         Response.Write("&nbsp;</td>\n");
      }
      
      /// <summary>
      /// Writes the same label/value pair as PrintTableTD(name, colspan, item), but also sets a
      /// width attribute on the label cell.
      /// </summary>
      public void PrintTableTD(String name, int width, int colspan, String item)
      {
         Response.Write("<td class=\"TableTitle\"");
         Response.Write("width=\"");
         Response.Write(width);
         Response.Write("\" nowrap>&nbsp;");
         Response.Write(name);
         Response.Write("&nbsp;</td>\n");

         Response.Write("<td class=\"TableContent\"");
         if (colspan > 1)
         {
            Response.Write(" colspan=\"");
            Response.Write(colspan);
            Response.Write("\"");
         }
         Response.Write(" nowrap>");
         Response.Write(item);
         Response.Write("&nbsp;</td>\n");
      }

      /// <summary>
      /// Writes a plain list cell with a leading non-breaking space and no trailing one, unlike the
      /// PrintTableTD value cells.
      /// </summary>
      public void PrintListTD(string txt)
      {
         Response.Write("<td class=\"ListLight\" nowrap>&nbsp;");
         Response.Write(txt);
         Response.Write("</td>\n");
      }

      /// <summary>
      /// Writes a list cell whose text is a link. The link goes into a double-quoted href
      /// unchanged, so any encoding is up to the caller.
      /// </summary>
      public void PrintListTD(string txt, string link)
      {
         Response.Write("<td class=\"ListLight\" nowrap>&nbsp;<a class='ItemSel' href=\"");
         Response.Write(link);
         Response.Write("\">");
         Response.Write(txt);
         Response.Write("</a></td>\n");
      }
      
      /// <summary>
      /// Writes a header cell with its width given in pixels.
      /// </summary>
      public void PrintListTH(string txt, int width)
      {
         Response.Write("<td align=\"left\" width=\"");
         Response.Write(width);
         Response.Write("\" nowrap class=\"ListHeader\">&nbsp;");
         Response.Write(txt);
         Response.Write("</td>\n");
      }

      /// <summary>
      /// Writes a header cell whose width string is written as given, so values such as "20%" work.
      /// </summary>
      public void PrintListTH(string txt, string width)
      {
         Response.Write("<td align=\"left\" width=\"");
         Response.Write(width);
         Response.Write("\" nowrap class=\"ListHeader\">&nbsp;");
         Response.Write(txt);
         Response.Write("</td>\n");
      }

      /// <summary>
      /// Shortcut that posts back to ScriptName in the same window.
      /// </summary>
      public void StartUserInputForm(string job, string query)
      {
         StartUserInputForm(ScriptName, job, query, false);
      }

      /// <summary>
      /// Writes the form opening tag and its hidden state fields; nothing is written outside edit
      /// mode.
      /// </summary>
      public void StartUserInputForm(string action, string job, string query, bool newwin)
      {
         Response.Write(BuildUserInputForm(action, job, query, newwin));      
      }

      public string BuildUserInputForm(string job, string query)
      {
         return BuildUserInputForm(ScriptName, job, query, false);      
      }

      /// <summary>
      /// Returns "" unless IsEditMode() is true, and in that case m_HasForm stays unchanged, so
      /// BuildEndUserInputForm emits no closing tag. The action always gets "?". When job is given,
      /// "Job=" comes first and query follows after "&amp;". Without a job, whether "&amp;"
      /// precedes query depends on JobName, not on what was appended. Example: action "a.aspx", job
      /// "Save" and query "id=3" give a.aspx?Job=Save&amp;id=3; a null job with JobName "X" gives
      /// a.aspx?&amp;id=3.
      /// </summary>
      public string BuildUserInputForm(string action, string job, string query, bool newwin)
      {
         if (!IsEditMode()) return "";
                           
         // Marks that a form was opened so BuildEndUserInputForm knows to close it.
         m_HasForm = true;

         StringBuilder HTMLString = new StringBuilder();

         HTMLString.Append("<form action=\"");
         HTMLString.Append(action);
         HTMLString.Append("?");
         if (job != null && job.Length > 0)
         {
            HTMLString.Append("Job=");
            HTMLString.Append(job);
            if (query != null && query.Length > 0)
            {
                HTMLString.Append("&");
                HTMLString.Append(query);
            }
         }
         else
         {
            if (query != null && query.Length > 0)
            {
               if (JobName != null && JobName.Length > 0)
               {
                 HTMLString.Append("&");
               }
               HTMLString.Append(query);
            }
         }
         // The form's name attribute is ScreenName, so client script can address the form by that
         // name.
         HTMLString.Append("\" method=\"post\" name=\"");
         HTMLString.Append(ScreenName);
         HTMLString.Append("\"");
         if (newwin)
         {
            // With newwin, the form targets a window named _new instead of the current frame.
            HTMLString.Append("  target=\"_new\"");
         }
         HTMLString.Append(">\n");

         // These hidden fields send the page state GUID, record, offset, source, user ID, submit
         // signature and position code back on post. Whatever reads them on the server side must
         // use these same field names.
         BuildHiddenField(HTMLString,"_9state",CSLNPageState.PageGUID);
         BuildHiddenField(HTMLString,"RecordID",RecordID);
         BuildHiddenField(HTMLString,"_9off",Offset);
         BuildHiddenField(HTMLString,"_9source",SourceName);
         BuildHiddenField(HTMLString,"_9ReLoginID",m_CurrentUser.m_USERID);
         // Each call replaces the user's stored signature, so only the most recently rendered form
         // carries the current value.
         BuildHiddenField(HTMLString,"_9Signature",GetSubmitSignature());
         BuildHiddenField(HTMLString,"_9code",PositionBuild());
			// The frame marker is added only when the page runs inside a frame.
			if (m_Inframe)
         {
            BuildHiddenField(HTMLString,"_9Inframe","yes");
         }

         return HTMLString.ToString();
      }
      
      /// <summary>
      /// Stores the current DateTime tick count on the current user and returns it as text; every
      /// call overwrites the previous value.
      /// </summary>
      public String GetSubmitSignature()
      {
          m_CurrentUser.m_SubmitSignature = DateTime.Now.Ticks;

          return m_CurrentUser.m_SubmitSignature.ToString();
      }

      /// <summary>
      /// Query-string fragment that links append so the in-frame flag survives navigation.
      /// </summary>
      public string InFrameCtrl
      {
         get
         {
            // Returns "" outside a frame, so callers can append the result unconditionally.
            if (m_Inframe) return "&Inframe=yes";
            return "";
         }
      }

      /// <summary>
      /// Returns the closing tag only when BuildUserInputForm opened a form on this page.
      /// </summary>
      public string BuildEndUserInputForm()
      {
         if (!m_HasForm) return "";
         return "</form>\n";
      }

      public void EndUserInputForm()
      {
         Response.Write(BuildEndUserInputForm());
      }
      
      /// <summary>
      /// Uses "normal" as the font weight.
      /// </summary>
      public static string BuildLinkStyle(string name, int size, string color1, string color2)
		{
         return BuildLinkStyle(name, size, "normal", color1, color2);
      }
      
      /// <summary>
      /// Returns a complete style block holding one rule for the selector name. Font size here is
      /// in pt, unlike the px used by BuildLinkStyle, and a null bgcolor omits background-color.
      /// Example: ".x", 9, "bold", null, "red" give .x {font-family :Verdana, Arial; font-size
      /// :9pt; color :red; font-weight :bold; text-decoration: none;}.
      /// </summary>
      public static string StyleBuilder(string name, int textsize, string fweight, string bgcolor, string color)
		{
         StringBuilder HTMLString = new StringBuilder();

         HTMLString.Append("<style TYPE=\"text/css\">\n");
         HTMLString.Append(name);
         HTMLString.Append(" {font-family :Verdana, Arial; font-size :");
         HTMLString.Append(textsize);
         HTMLString.Append("pt; color :");
         HTMLString.Append(color);
         if (bgcolor != null)
         {
            HTMLString.Append("; background-color:");
            HTMLString.Append(bgcolor);
         }
         HTMLString.Append("; font-weight :");
         HTMLString.Append(fweight);
         HTMLString.Append("; text-decoration: none;}\n");
            
         HTMLString.Append("</style>\n");
            
         return HTMLString.ToString();
      }
      
      /// <summary>
      /// Returns bare CSS rules, with no style tag, for anchors of class name. The Link and Visited
      /// rules share color1, and a Hover rule in color2 is added only when color2 is not null. The
      /// caller must place the result inside a style element.
      /// </summary>
      public static string BuildLinkStyle(string name, int size, string fweight, string color1, string color2)
		{
         StringBuilder HTMLString = new StringBuilder();

         HTMLString.Append("A.");
         HTMLString.Append(name);
         HTMLString.Append(":Link {font-family :Verdana, Arial; font-size :");
         HTMLString.Append(size);
         HTMLString.Append("px; color :");
         HTMLString.Append(color1);
         HTMLString.Append("; font-weight :");
         HTMLString.Append(fweight);
         HTMLString.Append("; text-decoration: none;}\n");
            
         HTMLString.Append("A.");
         HTMLString.Append(name);
         HTMLString.Append(":Visited {font-family :Verdana, Arial; font-size :");
         HTMLString.Append(size);
         HTMLString.Append("px; color :");
         HTMLString.Append(color1);
         HTMLString.Append("; font-weight :");
         HTMLString.Append(fweight);
         HTMLString.Append("; text-decoration: none;}\n");
        
            
         if (color2 != null)
         {
            HTMLString.Append("A.");
            HTMLString.Append(name);
            HTMLString.Append(":Hover {font-family :Verdana, Arial; font-size :");
            HTMLString.Append(size);
            HTMLString.Append("px; color :");
            HTMLString.Append(color2);
            HTMLString.Append("; font-weight :");
            HTMLString.Append(fweight);
            HTMLString.Append("; text-decoration: none;}\n");
         }
            
         return HTMLString.ToString();
      }
      
      /// <summary>
      /// Uses "normal" as the font weight.
      /// </summary>
      public void PrintLinkStyle(string name, int size, string color1, string color2)
		{
         PrintLinkStyle(name, size, "normal", color1, color2);
      }
      
      /// <summary>
      /// Writes the same rules as BuildLinkStyle to Response; the caller must already have a style
      /// element open.
      /// </summary>
      public void PrintLinkStyle(string name, int size, string fweight, string color1, string color2)
		{
         Response.Write("A.");
         Response.Write(name);
         Response.Write(":Link {font-family :Verdana, Arial; font-size :");
         Response.Write(size);
         Response.Write("px; color :");
         Response.Write(color1);
         Response.Write("; font-weight :");
         Response.Write(fweight);
         Response.Write("; text-decoration: none;}\n");
            
         Response.Write("A.");
         Response.Write(name);
         Response.Write(":Visited {font-family :Verdana, Arial; font-size :");
         Response.Write(size);
         Response.Write("px; color :");
         Response.Write(color1);
         Response.Write("; font-weight :");
         Response.Write(fweight);
         Response.Write("; text-decoration: none;}\n");
        
            
         if (color2 != null)
         {
            Response.Write("A.");
            Response.Write(name);
            Response.Write(":Hover {font-family :Verdana, Arial; font-size :");
            Response.Write(size);
            Response.Write("px; color :");
            Response.Write(color2);
            Response.Write("; font-weight :");
            Response.Write(fweight);
            Response.Write("; text-decoration: none;}\n");
         }
      }

		/// <summary>
		/// Every grid overload ends in the DataTable overload with defaults for the parameters it
		/// omits: null width, link column 0, no hyperlink, no line numbers and no time span
		/// conversion.
		/// </summary>
		public string GetGridViewHTML(DataTable ds)
		{
			return GetGridViewHTML(ds, null, 0, null, false, false);
		}

		public string GetGridViewHTML(DataTable ds, string width, bool ShowLineNumber)
		{
			return GetGridViewHTML(ds, width, 0, null, ShowLineNumber, false);
		}
		
		/// <summary>
		/// The DataSet overloads render only Tables[0], so a DataSet with no tables throws here.
		/// </summary>
		public string GetGridViewHTML(DataSet ds, string width, int linkcolumn, string strHyperLink, bool ShowLineNumber, bool ConverTimeSpan)
		{
			return GetGridViewHTML(ds.Tables[0], width, linkcolumn, strHyperLink, ShowLineNumber, ConverTimeSpan);
		}

		public string GetGridViewHTML(DataSet ds)
		{
			return GetGridViewHTML(ds.Tables[0], null, 0, null, false, false);
		}

		public string GetGridViewHTML(DataSet ds, bool ConverTimeSpan)
		{
			return GetGridViewHTML(ds.Tables[0], null, 0, null, false, ConverTimeSpan);
		}

		public string GetGridViewHTML(DataSet ds, string width, bool ShowLineNumber)
		{
			return GetGridViewHTML(ds.Tables[0], width, 0, null, ShowLineNumber, false);
		}

		/// <summary>
		/// Rendering is delegated to InlineGridView.GetCacheGridView, which receives the fixed name
		/// "GridView" together with all the options.
		/// </summary>
		public string GetGridViewHTML(DataTable ds, string width, int linkcolumn, string strHyperLink, bool ShowLineNumber, bool ConverTimeSpan)
		{
			return InlineGridView.GetCacheGridView("GridView", ds, width, linkcolumn, strHyperLink, ShowLineNumber, ConverTimeSpan);
		}

      /// <summary>
      /// Empty hook that subclasses override to restyle the directory list; DirectoryBrowser calls
      /// it with 14 and 14.
      /// </summary>
      public virtual void SetListBuilderStyle(ListBuilder OutputList, int titlefontsise, int contentfontsise)
      {
      }

      /// <summary>
      /// Empty hook called after every row DirectoryBrowser builds, including the header, drive and
      /// parent rows, but not the "More" row. filename is "" except on file rows, where it is the
      /// full path. Columns stay aligned only if each call adds the same number of cells.
      /// </summary>
      public virtual void DirectoryBrowserCustomColums(ListBuilder OutputList, int option, string url, string filename)
      {
      }

      /// <summary>
      /// Browses without the drive list or the parent link.
      /// </summary>
      public void DirectoryBrowser(string url, string path, string searchPattern, int option) 
      {
         DirectoryBrowser(url, path, searchPattern, option, false);
      }

      /// <summary>
      /// Builds the listing in a ListBuilder and writes it once at the end; a null path or one
      /// shorter than 2 characters produces no output. Folder links return with job=dirselected
      /// plus the pattern and fullexplorer values, so the next request can call this method again.
      /// File links use job=fileselected.
      /// </summary>
      public void DirectoryBrowser(string url, string path, string searchPattern, int option, bool fullexplorer) 
      {
          if (path == null || path.Length < 2) return;

         // pattern and fullexplorer are added here unencoded; only the path values appended later
         // go through UrlEncode.
         string pathurl = url + "&job=dirselected&pattern=" + searchPattern + "&fullexplorer=" + fullexplorer.ToString() + "&path=";
            
         ListBuilder OutputList = new ListBuilder(this, 400, "ListHeader1", "ListContent1", false);
         SetListBuilderStyle(OutputList, 14, 14);
         OutputList.BuildListTable(null, null, CSLNPageState);
 
         string curlink;
         int itemcount = 1;

         try
         {
            // With fullexplorer and a path of at most 3 characters, such as "C:\", every logical
            // drive is listed as its own row ahead of the header row.
            if (fullexplorer && path.Length <= 3)
            {
               foreach (string driver in System.Environment.GetLogicalDrives())
               {
                  curlink = pathurl + UrlEncode(driver.ToString());
                  OutputList.NewLine();
                  OutputList.BuildListTD("");
                  OutputList.BuildListTD("<img border='0' src='images/folderclose.gif'>", curlink);
                  OutputList.BuildListTD(driver.ToString());
                  OutputList.BuildListTD("");
                  DirectoryBrowserCustomColums(OutputList, option, url, "");
               }
            }
         }
         catch (Exception ex)
         {
         }

         // The header row has five fixed-width columns, with the current path in the third.
         OutputList.NewLine();
         OutputList.BuildListTH("", 40);
         OutputList.BuildListTH("", 20);
         OutputList.BuildListTH(path, 260);
         OutputList.BuildListTH("", 200);
         OutputList.BuildListTH("", 90);
         DirectoryBrowserCustomColums(OutputList, option, url, "");

         // An exception while listing, for example a missing folder or denied access, ends this
         // block. The rows built so far are still written.
         try
         {
            if (fullexplorer && path.Length > 3)
            {
               string ppath;

               // The trailing backslash is dropped first so LastIndexOf finds the parent
               // separator. Example: "C:\data\logs\" becomes "C:\data\logs", which is cut after
               // its last backslash to "C:\data\".
               if (path.EndsWith("\\"))
               {
                  ppath = path.Substring(0, path.Length-1);
               }
               else
               {
                  ppath = path;
               }
               int pos = ppath.LastIndexOf("\\");
               ppath = ppath.Substring(0, pos + 1);
  
               curlink = pathurl + UrlEncode(ppath);
               OutputList.NewLine();
               OutputList.BuildListTD("");
               OutputList.BuildListTD("<img border='0' src='images/folderclose.gif'>", curlink);
               // The parent entry is labelled "." and gets no item number.
               OutputList.BuildListTD(".");
               OutputList.BuildListTD("");
               OutputList.BuildListTD("");
               DirectoryBrowserCustomColums(OutputList, option, url, "");
            }

            DirectoryInfo dir = new DirectoryInfo(path);

            foreach (DirectoryInfo d in dir.GetDirectories())
            {
               // Folders whose name starts with '$' are skipped.
               if (d.Name[0] == '$') continue;
               curlink = pathurl + UrlEncode(d.FullName);
               OutputList.NewLine();
               OutputList.BuildListTD(itemcount.ToString());
               OutputList.BuildListTD("<img border='0' src='images/folderclose.gif'>", curlink);
               OutputList.BuildListTD(d.Name);
               OutputList.BuildListTD("");
               OutputList.BuildListTD("");
               DirectoryBrowserCustomColums(OutputList, option, url, "");
               itemcount++;
            }

            // searchPattern holds several masks separated by '|', such as "*.txt|*.log", and
            // GetFiles runs once per mask. A file that matches two masks is therefore listed
            // twice.
            string[] myfiles = searchPattern.Split('|');
            bool more = false;

            for (int i = 0; i < myfiles.Length && !more; i++)
            {
               foreach (FileInfo f in dir.GetFiles(myfiles[i]))
               {
                  curlink = url + "&job=fileselected&file=" + UrlEncode(f.FullName);
                  OutputList.NewLine();
                  OutputList.BuildListTD(itemcount.ToString());
                  OutputList.BuildListTD("<img src='images/file.gif'>");
                  OutputList.BuildListTD(f.Name, curlink);
                  OutputList.BuildListTD(f.LastWriteTime.ToString("MM/dd/yyyy HH:mm:ss"));
                  OutputList.BuildListTD(f.Length.ToString("N0"), null, "right");
                  DirectoryBrowserCustomColums(OutputList, option, url, f.FullName);
                  // itemcount is shared with the folder rows and is compared before it is
                  // incremented. With no folders, files numbered 1 to 401 are listed, then the
                  // "More ..." row. more also stops the loop over the remaining masks. If the
                  // folders alone pass 400, the cut-off follows the first file.
                  if (itemcount++ > 400) 
                  {
                     OutputList.NewLine();
                     OutputList.BuildListTD("");
                     OutputList.BuildListTD("");
                     OutputList.BuildListTD("More ... ");
                     more = true;
                     break;
                  }
               }
            }
         }
         catch(Exception ex)
         {
         }
         Response.Write(OutputList.GetHTMLString());
      }

      /// <summary>
      /// Types 401, 402 and 410 use the application's second connection string and all other types
      /// use the main one. CreateImageCacheItem tests the same three types to pick the
      /// ImagesLibrary table, so the two checks must change together. The caller disposes the
      /// returned object, as CreateImageCacheItem does.
      /// </summary>
      public static BzObject GetImageBzObject(int type)
      {
         if (type == 401 || type == 402 || type == 410)
         {
            return new BzObject(new ProcessHandle(null, ActiveUserList.m_Application.GetSecondConnectionString()));
         }

         return new BzObject(new ProcessHandle(null, ActiveUserList.m_Application.GetConnectionString()));
      }

		/// <summary>
		/// These defaults return no text, no document list and no table; subclasses override them
		/// to provide content.
		/// </summary>
		public virtual string GetPageCurrentText(int contentid)
		{
			return "";
		}

		public virtual DocumentsObjectList GetTopicDocumentsObjectList(int contentid)
		{
			return null;
		}

		public virtual HtmlElement GetBuildinObjectTable(PageContentObject ObjectInfo)
		{
			return null;
		}
		
		/// <summary>
		/// The cache key is "$" + key + "-" + type + "-" + group; for example, key "logo", type 405
		/// and group 2 give "$logo-405-2". A cached item is reused only when its LastWriteTime year
		/// is after 1900. Otherwise the image is reloaded and either added as a new entry or copied
		/// into the existing cached object through SetNewData. A failed load still caches an empty
		/// FileCacheItem under the key.
		/// </summary>
		public FileCacheItem GetImageCacheItem(int type, string ImageKey, int GroupID)
      {
         string cachekey = "$" + ImageKey + "-" + type.ToString() + "-" + GroupID.ToString();
			FileCacheItem theItem = SiteAccessControl.GetCachedObject(cachekey);
			if (theItem != null && theItem.LastWriteTime.Year > 1900)
			{
				return theItem;
			}

         // imageid and recordid are passed as 0, so the lookup goes by imagekey, except for type
         // 8, which reads recordid 0.
         FileCacheItem newFile = CreateImageCacheItem(type, 0, 0, GroupID, ImageKey);

         if (newFile == null)
         {
            newFile = new FileCacheItem();
            newFile.CacheKey = cachekey; 
         }
         else
         {
            // ContentID is set from the page's RecordID, not from the image.
            newFile.ContentID = RecordID.ToString();
            newFile.CacheKey = cachekey;
         }
         if (theItem == null)
         {
            theItem = newFile;
            theItem.CacheKey = cachekey; 
            try
            {
               // Any exception from Add is ignored, and the item is still returned even if it was
               // not stored.
               lock (SiteAccessControl.CachedObjectList)
                  SiteAccessControl.CachedObjectList.Add(cachekey, theItem);
            }
            catch
            {
            }
         }
         else
         {
            theItem.SetNewData(newFile);
         }
         return theItem;
      }
      
      /// <summary>
      /// Follows the same flow as the key-based overload, keyed by a numeric imageid, and can be
      /// overridden. Here the whole store step, including SetNewData, runs inside the try block.
      /// </summary>
      public virtual FileCacheItem GetImageCacheItem(int type, int imageid, int GroupID)
      {
         string cachekey = "$" + imageid.ToString() + "-" + type.ToString() + "-" + GroupID.ToString();
			FileCacheItem theItem = SiteAccessControl.GetCachedObject(cachekey);
			if (theItem != null && theItem.LastWriteTime.Year > 1900)
			{
				return theItem;
			}

         // With recordid 0 and no imagekey, the query filters by imageid and type, except for type
         // 8.
         FileCacheItem newFile = CreateImageCacheItem(type, imageid, 0, GroupID, null);

         if ( newFile == null)
         {
            newFile = new FileCacheItem();
            newFile.CacheKey = cachekey; 
         }
         else
         {
            newFile.ContentID = RecordID.ToString();
            newFile.CacheKey = cachekey;
         }
         try
         {
           if (theItem == null)
            {
               theItem = newFile;
               theItem.CacheKey = cachekey; 
               lock (SiteAccessControl.CachedObjectList)
                  SiteAccessControl.CachedObjectList.Add(cachekey, theItem);
            }
            else
            {
               theItem.SetNewData(newFile);
            }
         }
         catch(Exception ex)
         {
         }
         
         return theItem;
      }

      /// <summary>
      /// Returns null when no row is found or when any exception occurs; both GetImageCacheItem
      /// overloads turn null into an empty cached entry. Type 8 reads the Bitmap column of
      /// cslninformation through a parameterized command on the main connection, and a row with an
      /// empty ImageSize yields null. Other types query ImagesLibrary or images, filtering by the
      /// first applicable of recordid above 0, a non-empty imagekey, or imageid with type, and add
      /// groupid when it is above 0.
      /// </summary>
      public virtual FileCacheItem CreateImageCacheItem(int type, int imageid, int recordid, int groupid, string imagekey)
		{
			FileCacheItem theItem = null;
			try
			{
				StringBuilder Query = new StringBuilder();
            if (type == 8)
            {
               SqlConnection theConnection = new SqlConnection(ActiveUserList.m_Application.GetConnectionString());
               SqlDataReader theReader = null;
               try
               {
                  SqlCommand theCommand = new SqlCommand("SELECT * FROM cslninformation WITH(NOLOCK) WHERE recordid = @picID", theConnection);
                  theCommand.Parameters.Add ("@picID", System.Data.SqlDbType.Int);
                  theCommand.Parameters["@picID"].Value = imageid;
                  theConnection.Open ();
                  
                  theReader = theCommand.ExecuteReader ();
                  if (theReader.HasRows)
                  {
                     theReader.Read();
                     if (theReader["ImageSize"].ToString() != "")
                     {
                        theItem = new FileCacheItem((byte[])theReader["Bitmap"]);
                     }
                  }
               }
               finally
               {
                  // Runs even when the read or the byte[] cast throws, so the reader and
                  // connection are always closed.
                  if (theReader != null) theReader.Close();
                  theConnection.Close();
               }
            }
            else
            {
               Query.Append("SELECT recordid,Ext,CreateTime,Bitmap FROM ");
				   if (type == 401 || type == 402 || type == 410)
				   {
					   Query.Append("ImagesLibrary");
				   }
				   else
				   {
					   Query.Append("images");
				   }
               Query.Append(" WHERE ");

               if (recordid > 0)
               {
					   Query.Append("recordid=");
					   Query.Append(recordid);
					   if (groupid > 0)
					   {
						   Query.Append(" AND groupid=");
						   Query.Append(groupid);
					   }
               }
               else if (imagekey != null && imagekey.Length > 0)
               {
                  Query.Append("imagekey=N'");
                  // Single quotes are doubled inside the N'' literal; for example, "o'k" becomes
                  // imagekey=N'o''k'.
                  Query.Append(imagekey.Replace("'", "''"));
                  Query.Append("'");
               }
				   else
				   {
					   // Example: imageid 5, type 3 and groupid 2 give SELECT
					   // recordid,Ext,CreateTime,Bitmap FROM images WHERE imageid=5 AND type=3 AND
					   // groupid=2.
					   Query.Append("imageid=");
					   Query.Append(imageid);
					   Query.Append(" AND type=");
					   Query.Append(type);
      
					   if (groupid > 0)
					   {
						   Query.Append(" AND groupid=");
						   Query.Append(groupid);
					   }
				   }

               // The finally block disposes dbio whether or not the query throws.
               BzObject dbio = GetImageBzObject(type);
               try
               {
				      theItem = dbio.GetFileCacheItem(Query.ToString());
               }
               finally
               {
                  dbio.Dispose();
               }
            }
			}
			catch(Exception ex)
			{
			}
			return theItem;
		}

      public virtual string GetWeChatTitle()
      {
			return "";
      }

      /// <summary>
      /// Returns CurrentPath() followed by the PageGUID of a PageAttribute built from the page
      /// state. The attribute carries the image ID, this page's group, the upload type, the
      /// response kind 处理分类.图像 and the current time.
      /// </summary>
      public string BuildImageURL(UPLOADTYPE type, int imageid)
      {
         PageAttribute Attribute = new PageAttribute(CSLNPageState);
         Attribute.ObjectID = imageid;
         Attribute.LibraryID = ThisGroupID;
         Attribute.ImageType = type;
         Attribute.ResponeType = 处理分类.图像;
         Attribute.TimeStamp = DateTime.Now;
			return String.Format("{0}{1}", CurrentPath(), Attribute.PageGUID);
      }
      
      /// <summary>
      /// Looks in ImagesLibrary on the second connection for a record with this key in the user's
      /// group, and returns "" when SingleIntValue is below 1. Otherwise it returns a bordered
      /// one-cell table whose image comes from getimage.aspx with type 405, recordid 0, the group,
      /// the key and width. With lvlink, the image is wrapped in a link that opens the same image
      /// through OpenNewWindow at 400 by 400. imagekey goes into both URLs unencoded.
      /// </summary>
      public string ShowRecordImage(string imagekey, int width, bool lvlink)
      {
         BzObject myBzObject = new BzObject(new ProcessHandle(null, ActiveUserList.m_Application.GetSecondConnectionString()));

         string SQL = "SELECT RecordID FROM ImagesLibrary WITH(NOLOCK) Where imagekey='" + (imagekey ?? "").Replace("'", "''") +"' AND GroupID=" + m_CurrentUser.GroupID.ToString();

         if (myBzObject.SingleIntValue(SQL) < 1) return "";

         StringBuilder HTMLString = new StringBuilder();

         HTMLString.Append("<table border=\"1\" bordercolor=\"#CDCDCD\" cellspacing=0 cellpadding=\"5\">\n");
         HTMLString.Append("<tr><td align='center'>");

		   if (lvlink)
		   {
			   HTMLString.Append("<a href=\"JAVASCRIPT:OpenNewWindow('getimage.aspx?type=405&recordid=0&groupid=");
			   HTMLString.Append(m_CurrentUser.GroupID);
			   HTMLString.Append("&imagekey=");
			   HTMLString.Append(imagekey);
			   HTMLString.Append("', 400, 400);\">");
		   }
		   
         HTMLString.Append("<img border=\"0\" src=\"getimage.aspx?type=405&recordid=");
         HTMLString.Append(0);
         HTMLString.Append("&groupid=");
         HTMLString.Append(m_CurrentUser.GroupID);
         HTMLString.Append("&imagekey=");
         HTMLString.Append(imagekey);
         HTMLString.Append("&width=");
         HTMLString.Append(width);
         HTMLString.Append("\">\n");
		   
		   if (lvlink)
		   {
			   HTMLString.Append("</a>");
		   }

         HTMLString.Append("</td></tr>\n");
         HTMLString.Append("</table>\n");

         return HTMLString.ToString();
      }

      /// <summary>
      /// Overridable hook; by default the item's own text is shown.
      /// </summary>
      public virtual string GetMenuText(WebMenuItem theItem, int idx)
      {
         return theItem.m_Text;
      }

      /// <summary>
      /// Overridable hook that returns the item's own URL by default; job is passed by ref so an
      /// override can set it. Every menu printer skips an item when this returns null.
      /// </summary>
      public virtual string GetMenuURL(WebMenuItem theItem, ref string job)
      {
         return theItem.m_Url;
      }

      /// <summary>
      /// Items with option 60 are skipped.
      /// </summary>
      public void PrintTopbarMenu(WebMenuItem theItem, int nloop)
      {
          if (theItem.IsOptionOn(60)) return;

          // Items whose m_Level is positive but below CurrentUserLevel() are hidden; a level of 0
          // is always shown.
          if (theItem.m_Level > 0 && theItem.m_Level < CurrentUserLevel()) return;

          string theText = GetMenuText(theItem, nloop);
          string job = null;
          string theURL = GetMenuURL(theItem, ref job);
          if (theURL == null) return;

          Response.Write("<img src=\"");
          Response.Write(HomeURL);
          Response.Write("images/angleright.gif\"><a class=\"TOPMENU\" href=\"");
          // Local links are prefixed with HomeURL and the user's local URL; client and external
          // URLs are written as given.
          if (!theItem.m_ClientURL && !theItem.m_ExternalURL)
          {
              Response.Write(HomeURL);
              Response.Write(m_CurrentUser.GetLocalURL());
          }
          Response.Write(theURL);
          Response.Write("\"");
          // Option 61 opens the link in a new window.
          if (theItem.IsOptionOn(61)) Response.Write(" Target=\"_BLANK\"");
          Response.Write(">");
          Response.Write(theText);
          Response.Write("</a>&nbsp;&nbsp;");
      }

      /// <summary>
      /// Applies the same option and level filters as PrintTopbarMenu. The URL is written without
      /// the HomeURL prefix, and option 61 targets a window named _NEW.
      /// </summary>
      public void PrintFootnoteMenu(WebMenuItem theItem, int idx)
      {
         if (theItem.IsOptionOn(60)) return;

         if (theItem.m_Level > 0 && theItem.m_Level < CurrentUserLevel()) return;

          string job = null;
          string theURL = GetMenuURL(theItem, ref job);
          if (theURL == null) return;

         Response.Write("<img src=\"");
         Response.Write(HomeURL);
         Response.Write("images/itemsign.gif\"><a class=\"FootnoteMenu\" HREF=\"");
         Response.Write(theURL);
         Response.Write("\"");
         if (theItem.IsOptionOn(61)) 
         {
            Response.Write(" Target=_NEW");
         }
         Response.Write(">");
         string theText = GetMenuText(theItem, idx);
         Response.Write(theText);
         Response.Write("</a>&nbsp;&nbsp;\n");
      }

      /// <summary>
      /// -1 hides the item and 0 renders it as a link. PrintMainMenu shows any positive value as
      /// plain text without a link, or hides it when SYSFLAG_HIDEDISABLEDMENU is set; overrides can
      /// return such values.
      /// </summary>
      public virtual int GetMenuItemStatus(WebMenuItem theItem, int index)
      {
         if (theItem.m_Level > 0 && theItem.m_Level < CurrentUserLevel()) return -1;

         return 0;
      }

      /// <summary>
      /// PrintMainMenu consults this only for items flagged m_DynamicItem.
      /// </summary>
      public virtual bool IsMainMenuAccessable(WebMenuItem theItem, int index)
      {
         return true;
      }

      /// <summary>
      /// A "|" separator is written when Count is above 0, so the caller passes 0 for the first
      /// item printed.
      /// </summary>
      public void PrintMainMenu(WebMenuItem theItem, int Count, int index)
      {
         if(theItem.m_DynamicItem) 
         {
            if (!IsMainMenuAccessable(theItem, index)) return;
         }

         if (theItem.IsOptionOn(60)) return;

         int menuitemstatus = GetMenuItemStatus(theItem, index);
         // A negative status always hides the item, and a positive status hides it only when the
         // global flag is set.
         if (menuitemstatus < 0 || (menuitemstatus > 0 && ActiveUserList.SYSFLAG_HIDEDISABLEDMENU)) return;

         string job = null;
         string theURL = GetMenuURL(theItem, ref job);
         if (theURL == null) return;
         
         if (Count > 0) Response.Write("|&nbsp;");
        
         if (menuitemstatus == 0) 
         {
            Response.Write("<a class=\"");
            // The item matching the user's m_FirstMenuID gets the CurMainMenu class, and its
            // m_SecurityID goes into FirstMenuName. The parameterless PrintSecondMenu uses
            // FirstMenuName, so the main menu must be printed before it.
            if (m_CurrentUser.m_FirstMenuID == theItem.m_TabID)
            {
               FirstMenuName = theItem.m_SecurityID;
               Response.Write("CurMainMenu");
            }
            else
            {
               Response.Write("MainMenu");
            }
        
            Response.Write("\" href=\"");
            Response.Write(theURL);
            // For a non-negative tab ID and a URL without "(", _9code is appended as "00", the tab
            // ID in two digits, then "00". Example: tab 7 on "main.aspx" gives
            // main.aspx?_9code=000700, and on "main.aspx?a=1" it gives
            // main.aspx?a=1&_9code=000700.
            if (theItem.m_TabID >= 0 && theURL.IndexOf("(") == -1)
            {
               if (theURL.IndexOf("?") > 0)
               {
                  Response.Write("&");
               }
               else
               {
                  Response.Write("?");
               }
               Response.Write("_9code=00");
               Response.Write(theItem.m_TabID.ToString("D2"));
               Response.Write("00");
            }

            Response.Write("\"");

            if (theItem.IsOptionOn(61)) Response.Write(" Target=_NEW");

            Response.Write(">");
         }

         // An item image replaces the text, and GetMenuText is called only when there is no image.
         if (theItem.m_Image != null)
         {
            Response.Write("<img border='0' src='");
            Response.Write(theItem.m_Image);
            Response.Write("'>");
         }
         else
         {
            string Text = GetMenuText(theItem, index);
            Response.Write(Text);
         }

         // The anchor is closed only when it was opened, that is, for status 0.
         if (menuitemstatus == 0)                  Response.Write("</a>");	

         Response.Write("&nbsp;");
      }

      public virtual void PrintSecondMenu()
      {
         PrintSecondMenu(FirstMenuName);
      }

      /// <summary>
      /// Returns "" for a null name or a name missing from the application's menu table.
      /// </summary>
      public string BuildSecondMenu(String menuname, int currentid)
      {
          if (menuname == null) return "";

          // The menu table holds WebMenuItemList objects keyed by menu name, and the same table
          // resolves nested lists in BuildSecondMenuItemList.
          WebMenuItemList theSubmenu = (WebMenuItemList)ActiveUserList.m_Application.m_WebMenuList[menuname];

          if (theSubmenu == null) return "";

          return BuildSecondMenu(theSubmenu, currentid);
      }

      /// <summary>
      /// The user's m_SecondMenuID marks which tab is current.
      /// </summary>
      public void PrintSecondMenu(String menuname)
      {
         PrintSecondMenu(menuname, m_CurrentUser.m_SecondMenuID);
      }

      public void PrintSecondMenu(String menuname, int currentid)
      {
          if (menuname == null) return;

          WebMenuItemList theSubmenu = (WebMenuItemList)ActiveUserList.m_Application.m_WebMenuList[menuname];

          if (theSubmenu == null) return;
      
         PrintSecondMenu(theSubmenu, currentid);
      }

      public void PrintSecondMenu(WebMenuItemList theSubmenu)
      {
          Response.Write(BuildSecondMenu(theSubmenu ,m_CurrentUser.m_SecondMenuID));
      }

      public void PrintSecondMenu(WebMenuItemList theSubmenu, int currentid)
      {
          Response.Write(BuildSecondMenu(theSubmenu, currentid));
      }
      
      /// <summary>
      /// The submenu is one row of tabs followed by a gray one-pixel rule and a white four-pixel
      /// gap. A filler cell takes 95% of the width, and the rule rows span codelen+1 columns to
      /// cover the tab cells plus the filler. Example: if the tabs add up to 3, the colspan is 4.
      /// </summary>
      public string BuildSecondMenu(WebMenuItemList theSubmenu, int currentid)
      {
         StringBuilder HTMLString = new StringBuilder();
         HTMLString.Append("<table id=\"smenu_");
         HTMLString.Append(theSubmenu.m_MenuName);
         HTMLString.Append("\" border='0' width='98%' cellspacing='0' cellpadding='0'><tr>\n");

          // After the items are built, codelen holds only the columns of the current row, because
          // a wrap resets it.
          int codelen = BuildSecondMenuItemList(HTMLString, currentid, theSubmenu);

	      HTMLString.Append("<td width='95%'>&nbsp;</td></tr>\n");
	      HTMLString.Append("<tr><td colspan='" + (codelen+1).ToString()+ "' bgcolor='#888888' height=1><img src='images/pixel.gif' WIDTH='1' HEIGHT='1'></td></tr>\n");
	      HTMLString.Append("<tr><td colspan='" + (codelen + 1).ToString() + "' bgcolor='#ffffff' height=4><img src='images/pixel.gif' WIDTH='1' HEIGHT='1'></td></tr>\n");

      	HTMLString.Append("</table>\n");
          return HTMLString.ToString();
      }

      /// <summary>
      /// Appends tab cells for each item with a non-null URL and returns the sum of
      /// BuildSecondMenuTab's results, which callers use as a column count. An item with option 63
      /// is replaced by the cells of the menu named in its m_Text, built recursively with the same
      /// currentid. Menus must not name each other in a loop, since nothing here stops the
      /// recursion.
      /// </summary>
      public int BuildSecondMenuItemList(StringBuilder HTMLString, int currentid, WebMenuItemList theSubmenu)
      {
         int codelen = 0;
         int width = 0;

         for (int idx = 0; idx < theSubmenu.Count; idx++)
         {
            WebMenuItem theItem = theSubmenu[idx];
            // job starts as the item's m_JobName, or "" when that is null. GetMenuURL may change
            // it before it is passed to BuildSecondMenuTab.
            string job = "";
            if (theItem.m_JobName != null) job = theItem.m_JobName;

            string theURL = GetMenuURL(theItem, ref job);
            if (theURL != null)
            {
               if (theItem.IsOptionOn(63))
                {//submenu as menu list
                    if (theItem.m_Text.Length > 0)
                    {//theItem.m_Text = menu name of WebMenuItemList
                        WebMenuItemList thelist = (WebMenuItemList)ActiveUserList.m_Application.m_WebMenuList[theItem.m_Text];

                        if (thelist != null)
                        {
                            codelen += BuildSecondMenuItemList(HTMLString, currentid, thelist);
                        }
                    }
                }
                else
                {
                    // When the submenu has option 42 and the running width exceeds the user's
                    // SecondMenuWidth, the current row is closed with its rules and a new table
                    // starts. The width counts text length plus 4 per tab, and the check runs
                    // before each tab is added. Example: with a limit of 20 and 8-character texts,
                    // the widths run 12, then 24, so the third tab starts a new row.
                    if (width > m_CurrentUser.SecondMenuWidth && theSubmenu.IsOptionOn(42))
                    {
                        HTMLString.Append("<td width='95%'>&nbsp;</td></tr>\n");
                        HTMLString.Append("<tr><td colspan='" + (codelen + 1).ToString() + "' bgcolor='#888888' height=1><img src='images/pixel.gif' WIDTH='1' HEIGHT='1'></td></tr>\n");
                        HTMLString.Append("<tr><td colspan='" + (codelen + 1).ToString() + "' bgcolor='#ffffff' height=6><img src='images/pixel.gif' WIDTH='1' HEIGHT='1'></td></tr>\n");
                        HTMLString.Append("</table>\n");
                        // The continuation table has no id, unlike the first table, which carries
                        // smenu_ plus the menu name.
                        HTMLString.Append("<table border='0' width='98%' cellspacing='0' cellpadding='0'><tr>\n");
                        width = 0;
                        codelen = 0;
                    }
                    String theText = GetMenuText(theItem, idx);
                    if (theText != null)
                    {
                        codelen += BuildSecondMenuTab(HTMLString, currentid, (int)theItem.m_TabID, 0, theURL, job, theText, theItem.IsOptionOn(61));
                        width += theText.Length + 4;
                        // When SecondMenuName is set, m_CurrentIMenuItem ends up as the last item
                        // rendered with text.
                        if (SecondMenuName != null) m_CurrentIMenuItem = theItem;
                    }
                }
            }
         }

         return codelen;
      }
   }
}
