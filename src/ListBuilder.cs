/*
 * Builds the HTML for a list page as one growing string in m_HTMLString. The usual order is
 * BuildListTable to open the table, header cells, then NewLine and cell builders for each row,
 * then command buttons, and finally GetHTMLString. Two renderings run side by side. When
 * m_Styleless is set the methods write bare table, thead and tbody markup with class names;
 * otherwise they write tables styled by attributes, with widths, colours and spacer rows. Counters
 * such as m_ColumnCount, ColumnIndex, m_LineCount and m_ButtonCnt carry layout state between
 * calls. Colspans written before the column count is known hold a {CCOUNT} placeholder that is
 * replaced later.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using System.Resources;
using System.Data;
using System.Reflection;
using System.Web.Management;

namespace MelraBex
{
	/// <summary>
	/// The public fields below are read and set by callers between calls. Each builder holds one
	/// list, followed by at most one open command table at a time.
	/// </summary>
	public class ListBuilder : HTMLBuilderBase 
	{
		/// <summary>
		/// When true, styleless rows opened by the four-argument NewLine get an id made of TableID,
		/// an underscore and the row's record id.
		/// </summary>
		public bool m_LineSelectAble;
		public string m_UploadIPAddress;
		public DateTime m_UploadTime;
		public int m_LibRecordType;
		/// <summary>
		/// When true, styled tables get a white border style, rows get hover handlers in place of a
		/// background colour, and CloseList ends the table without the bottom rule rows.
		/// </summary>
		public bool m_MenuStyle;
		/// <summary>
		/// Chooses borderbox or borderlessbox for the inner table in bordered mode. When false,
		/// grey one-pixel rule rows are also added after the titles and before the first data row.
		/// </summary>
		public bool m_InsideBorder;
		/// <summary>
		/// Columns counted by the header builders, or set directly by SetMaxColumn. Colspans and
		/// the {CCOUNT} replacement use this value.
		/// </summary>
		public int m_ColumnCount = 0;
		/// <summary>
		/// Data rows opened so far. Zero triggers the first-row {CCOUNT} replacement, and the
		/// value's parity picks the even or odd background.
		/// </summary>
		public int m_LineCount = 0;
		/// <summary>
		/// Cells in the current command row. Zero means the next command call must open a new
		/// command table first.
		/// </summary>
		public int m_ButtonCnt = 0;
		/// <summary>
		/// Cells written in the current row. CloseRow pads the row up to m_MaxColumn and then
		/// resets this to zero.
		/// </summary>
		public int ColumnIndex = 0;
		public OUTPUTMODE m_OutputMode;
		/// <summary>
		/// Starts true so that CloseList writes nothing until BuildListTable has opened a table.
		/// </summary>
		public bool m_Closed = true;
		/// <summary>
		/// Set only in styleless mode when a PageState is given, as "tab_" plus the instance id.
		/// </summary>
		public string TableID = "";
		public string tableClass = "table-normal";
		/// <summary>
		/// Row backgrounds for the styled mode: even rows, odd rows, and rows passed as selected to
		/// NewLine.
		/// </summary>
		public string m_BkColorEven = "#FFFFFF";
		public string m_BkColorODD = "#DFF0EF";
		public string m_BkColorHighLine = "#ADEDE9";
		/// <summary>
		/// Colour picked by the latest NewLine call.
		/// </summary>
		string m_BkColor = "";

		/// <summary>
		/// A width of 100 or less is later written as a percentage, a larger one as pixels. The
		/// border flag selects the nested bordered layout in BuildListTable.
		/// </summary>
		public ListBuilder(WebPageLib page,int width, string titlestyle, string contentstyle, bool border = false) : base(page)
		{
			m_Width = width;
			m_StyleTitle = titlestyle;
			m_StyleContent = contentstyle;
			m_Border = border;
		}

		/// <summary>
		/// Empty hook. Subclasses may override it.
		/// </summary>
		public virtual void BuildHeader(string title, bool multi)
		{
		}

		/// <summary>
		/// Appends an opening table tag. In styleless mode it writes class names, plus id,
		/// data-state and data-flags when a PageState is given, and border has no effect there. It
		/// then opens thead only while m_HeaderStatus is NOTYET, so the first row becomes the
		/// header; any later table gets tbody. In styled mode it writes the border, width and
		/// optional menu style attributes.
		/// </summary>
		public void StartNewTable(int border, string calssname,PageAttribute PageState)
		{
			if (m_Styleless)
			{
				if (PageState == null)
				{
					m_HTMLString.AppendFormat("\n<table class=\"{0} {1}\">\n", tableClass, calssname);
				}
				else
				{
					// For example, an InstanceID of 7 gives "tab_7", which the row ids built later
					// in NewLine reuse.
					TableID = "tab_" + PageState.InstanceID.ToString();
					m_HTMLString.AppendFormat("\n<table class=\"{0} {1}\" id=\"{2}\" data-state=\"{3}\" data-flags=\"{4}\">\n", tableClass, calssname, TableID, PageState.PageGUID, m_ThisPage.PageFlags);
				}
				
				if (m_HeaderStatus == OPENCLOSE.NOTYET)
				{
					m_HTMLString.Append("<thead>\n");
					m_HeaderStatus = OPENCLOSE.OPEN;
				}
				else 
				{
					m_HTMLString.Append("<tbody>\n");
				}
				m_TableStart = true;
				return;
			}
			// Tells NewCommandLine that a table is open and must be closed before another is
			// started.
			m_TableStart = true;

			if (border > 0)
				m_HTMLString.Append("<table class=\"borderbox\" border=\"");
			else
				m_HTMLString.Append("<table class=\"borderlessbox\" border=\"");

			m_HTMLString.Append(border);
			m_HTMLString.Append("\" cellpadding=\"0\" cellspacing=\"0\" width=\"");
			m_HTMLString.Append(m_Width);
			// For example, 80 gives width="80%" and 600 gives width="600".
			if (m_Width <= 100)
				m_HTMLString.Append("%");
			m_HTMLString.Append("\"");
			if (m_MenuStyle)
			{
				m_HTMLString.Append(" bordercolor='White' style='color:Black;background-color:White;border-color:White;border-width:1px;border-style:solid;font-family:Verdana;font-size:9pt;'");
			}
			if (PageState != null)
			{
				m_HTMLString.AppendFormat(" data-PageState=\"{0}\"", PageState.PageGUID);
			}
			m_HTMLString.Append(">\n");
		}

		/// <summary>
		/// Forwards with no subtitle and no page state.
		/// </summary>
		public void BuildListTable(string title, string style)
		{
			BuildListTable(title, style, null, null, null);
		}
		/// <summary>
		/// Forwards with no subtitle.
		/// </summary>
		public void BuildListTable(string title, string style, PageAttribute PageState)
		{
			BuildListTable(title, style, null, null, PageState);
		}
		/// <summary>
		/// Opens the list. In styleless mode it opens the table and the first row, which is meant
		/// to take the header cells, and returns without resetting the counters. Otherwise it
		/// resets the counters and writes title and subtitle rows. Bordered mode puts these in an
		/// outer table and nests an inner 100% wide table for the rows. Borderless mode writes them
		/// as rows spanning {CCOUNT} columns.
		/// </summary>
		public void BuildListTable(string title, string style,string subtitle, string subtitlestyle, PageAttribute PageState)
		{
			if (m_ThisPage != null)
			{
				// The page receives this builder before any markup is written.
				m_ThisPage.SetTableStyle(this);
			}

			m_TableTitle = title;
			m_TableStyle = style;
			if (m_Styleless)
			{
				StartNewTable(1, m_TableStyle, PageState);
				m_HTMLString.Append("<tr>\n");
				m_Closed = false;
				return;
			}

			// The rounded-corner style drops the title here because GetHTMLString writes
			// m_TableTitle into the top of the surrounding box instead.
			if (m_DisplayStyle == TABLESTYLE.ROUNDEDCORNERS)
				title = null;

			m_ColumnCount = 0;
			m_LineCount = 0;
			m_ButtonCnt = 0;
			if (m_Border)
			{
				// The outer table holds the title, the subtitle and one cell wrapping the inner
				// table. CloseList later closes the row, the inner table, that cell and the outer
				// table, in that order.
				StartNewTable(1, null, PageState);
				if (title != null && title.Length > 0)
				{
					m_HTMLString.Append("<tr height=25><td align='center'");
					if (style != null && style.Length > 0)
					{
						m_HTMLString.Append(" class='");
						m_HTMLString.Append(style);
						m_HTMLString.Append("'");
					}
					m_HTMLString.Append(">&nbsp;<b>");			
					m_HTMLString.Append(title);
					m_HTMLString.Append("</b>");
					m_HTMLString.Append("</td></tr>\n");			
				}

				if (subtitle != null && subtitle.Length > 0)
				{
					m_HTMLString.Append("<tr><td align='center'");
					if (subtitlestyle != null && subtitlestyle.Length > 0)
					{
						m_HTMLString.Append(" class='");
						m_HTMLString.Append(subtitlestyle);
						m_HTMLString.Append("'");
					}
					m_HTMLString.Append(">&nbsp;");
					m_HTMLString.Append(subtitle);
					m_HTMLString.Append("</td></tr>\n");			
				}

				m_HTMLString.Append("<tr><td>\n");
				if (m_InsideBorder)
				{
					m_HTMLString.Append("<table  class=\"borderbox\" cellpadding=\"0\" cellspacing=\"0\" width=\"100%\"");
				}
				else
				{
					m_HTMLString.Append("<table  class=\"borderlessbox\" cellpadding=\"0\" cellspacing=\"0\" width=\"100%\"");
				}
				m_HTMLString.Append(">\n");			
			}
			else 
			{
				StartNewTable(0, null, PageState);
				if (title != null && title.Length > 0)
				{
					// The colspan is still unknown because no header cells exist yet. The {CCOUNT}
					// placeholder is replaced at the first NewLine, in CloseList when no rows were
					// added, or in GetHTMLString.
					m_HTMLString.Append("<tr height=70><td colspan=\"{CCOUNT}\"  align='center'");
					if (style != null && style.Length > 0)
					{
						m_HTMLString.Append(" class='");
						m_HTMLString.Append(style);
						m_HTMLString.Append("'");
					}
					m_HTMLString.Append(">&nbsp;<b>");			
					m_HTMLString.Append(title);
					m_HTMLString.Append("</b>");
					m_HTMLString.Append("</td></tr>\n");			
				}
				if (subtitle != null && subtitle.Length > 0)
				{
					m_HTMLString.Append("<tr><td colspan=\"{CCOUNT}\"  align='center'");
					if (subtitlestyle != null && subtitlestyle.Length > 0)
					{
						m_HTMLString.Append(" class='");
						m_HTMLString.Append(subtitlestyle);
						m_HTMLString.Append("'");
					}
					m_HTMLString.Append(">&nbsp;");
					m_HTMLString.Append(subtitle);
					m_HTMLString.Append("</td></tr>\n");			
				}
			
				// Printed output gets a horizontal rule under the titles.
				if (m_ToPrinter)
				{
					m_HTMLString.Append("<tr><td colspan=\"{CCOUNT}\"><hr></td></tr>\n");			
				}
			}
				// Runs in both the bordered and the borderless layout. When m_InsideBorder is
				// false it adds a grey rule and opens the row that the header cells are written
				// into.
				if (!m_InsideBorder)
				{
					m_HTMLString.Append("<tr><td colspan=\"{CCOUNT}\" height=\"1\" align=\"left\" width=\"100%\" bgcolor=\"dddddd\"><img src=\"images/pixel.gif\"></td></tr>\n");			
					m_HTMLString.Append("<tr>\n");
				}
				// Enables CloseList to write the closing markup.
				m_Closed = false;


		}


		/// <summary>
		/// Closes the current row, if any cell was written. It first pads the row with empty cells
		/// up to m_MaxColumn; for example, m_MaxColumn 5 and ColumnIndex 3 add two cells. The first
		/// row closed is the header row. In styleless mode, closing it ends thead and opens tbody,
		/// with class autoBottom when m_AutoBottom is set. Both modes then mark the header as
		/// closed.
		/// </summary>
		public void CloseRow()
		{
			if (ColumnIndex > 0)
			{
				while (ColumnIndex < m_MaxColumn)
				{
					if (m_Styleless)
					{
						m_HTMLString.Append("<td></td>");
					}
					else 
					{
						m_HTMLString.Append("<td>&nbsp;</td>");
					}
					ColumnIndex++;
				}
				m_HTMLString.Append("</tr>\n");
			}
			if (m_HeaderStatus == OPENCLOSE.OPEN)
			{
				if (m_Styleless)
				{
					m_HTMLString.Append("</thead>\n");
					if (m_AutoBottom)
					{
						m_HTMLString.Append("<tbody class=\"autoBottom\">\n");
					}
					else
					{
						m_HTMLString.Append("<tbody>\n");
					}
				}
				m_HeaderStatus = OPENCLOSE.CLOSE;
			}
			ColumnIndex = 0;
		}

		/// <summary>
		/// Passing null binds to the string overload, because null cannot be an int or a bool. The
		/// call ends in the four-argument form with no selection, no click handler, no class and
		/// record id 0.
		/// </summary>
		public void NewLine()
		{
			NewLine(null);
		}

		/// <summary>
		/// In styleless mode this writes a row with id RecordID_ followed by the id, for example
		/// RecordID_42, and counts it. The first-row {CCOUNT} replacement and row colours do not
		/// apply on that path. Otherwise it falls through to the standard row.
		/// </summary>
		public void NewLine(int recordid)
		{
			CloseRow();
			if (m_Styleless)
			{
				m_HTMLString.AppendFormat("<tr class=\"recordrow\" id=\"RecordID_{0}\">", recordid);
				++m_LineCount;
				return;
			}
			NewLine(false, null, null);
		}

		public void NewLine(bool selected)
		{
			NewLine(selected, null, null);
		}

		public void NewLine(string strOnClick)
		{
			NewLine(false, strOnClick, null);
		}

		/// <summary>
		/// Replaces text across everything built so far, including earlier tables and command rows.
		/// </summary>
		public void Replace(string idstr, string val)
		{
			m_HTMLString.Replace(idstr,val);
		}

		public void NewLine(bool selected, string strOnClick, string classname)
		{
			NewLine(selected, strOnClick, classname, 0);
		}

		/// <summary>
		/// Closes the previous row, which on the first call is the header row, and opens a data
		/// row. The colour is chosen by m_LineCount before it is incremented: the first data row
		/// (count 0) gets the even colour and the second gets the odd colour. A selected row always
		/// gets the highlight colour. For the first data row, {CCOUNT} is filled when the columns
		/// are known, and the styled mode adds a grey rule and a 5-pixel spacer row.
		/// </summary>
		public void NewLine(bool selected,string strOnClick, string classname, int lineRecID)
		{
			CloseRow();
			if ( selected )
				m_BkColor = m_BkColorHighLine;
			else if ( (m_LineCount % 2) == 0 )
                m_BkColor = m_BkColorEven;
			else
				m_BkColor = m_BkColorODD;		
			
			if ( m_LineCount == 0 )
			{
				if (m_ColumnCount > 0)
				{
					m_HTMLString.Replace("{CCOUNT}", m_ColumnCount.ToString());
				}
				if ( !m_InsideBorder && !m_Styleless)
				{
					m_HTMLString.Append("<tr><td colspan=\"");
					m_HTMLString.Append(m_ColumnCount);
					m_HTMLString.Append("\" height=\"1\" align=\"left\" width=\"100%\" bgcolor=\"dddddd\"><img src=\"images/pixel.gif\"></td></tr>\n");			
					m_HTMLString.Append("<tr><td colspan=\"");
					m_HTMLString.Append(m_ColumnCount);
					m_HTMLString.Append("\" height=\"5\" align=\"left\" width=\"100%\"><img src=\"images/pixel.gif\"></td></tr>\n");			
				}
			}
			++m_LineCount;
			if (m_Styleless)
			{
				m_HTMLString.Append("<tr");
				if (!string.IsNullOrEmpty(strOnClick))
				{
					m_HTMLString.AppendFormat(" onclick=\"{0}\"", strOnClick);
				}
				if (!string.IsNullOrEmpty(classname))
				{
					m_HTMLString.AppendFormat(" class=\"{0}\"", classname);
				}
				// For example, TableID "tab_7" and lineRecID 42 give id="tab_7_42". With no page
				// state, TableID is "" and the id becomes "_42".
				if (m_LineSelectAble)
				{
					m_HTMLString.AppendFormat(" id=\"{0}_{1}\"", TableID, lineRecID);
				}
				m_HTMLString.Append(">\n");
				return;
			}
			// The height comes from m_LineHeight, which SetLineHeight sets.
			m_HTMLString.Append("<tr height=");
			m_HTMLString.Append(m_LineHeight);
			if (m_MenuStyle)
			{
				m_HTMLString.Append(" onmouseover=\"parent.TrMenuOnmouseOver(this);\" onmouseout=\"parent.TrMenuOnMouseOut(this);\"  style=\"cursor:hand;\"");
			}
			else
			{
				m_HTMLString.Append(" bgcolor='");
				m_HTMLString.Append(m_BkColor);
				m_HTMLString.Append("'");
			}
			if (!string.IsNullOrEmpty(strOnClick))
			{
				m_HTMLString.Append(" onclick=\"");
				m_HTMLString.Append(strOnClick);
				m_HTMLString.Append("\"");
			}
			m_HTMLString.Append(">\n");
		}

        /// <summary>
        /// The form id is "id" plus FormID as an integer, for example id="id3". The action is the
        /// page GUID.
        /// </summary>
        public void StartUserInputForm(PageAttribute tempPageId, string PageFlags)
        {
            m_HTMLString.AppendFormat("\n<form id=\"id{0}\" method=\"post\" action=\"{1}\" data-flags=\"{2}\">\n", (int)tempPageId.FormID, tempPageId.PageGUID, PageFlags);
        }
		/// <summary>
		/// The action is the script name, "?", and then Job=job, joined with query by "&amp;" when
		/// both are given. With no job the query alone follows "?", and with neither the action
		/// ends at "?". The hidden inputs that follow are posted with the form and carry the page
		/// GUID, record id, offset, source name, current user id and the PositionBuild value.
		/// </summary>
		public void StartUserInputForm(WebPageLib page,string job, string query)
		{
			m_HTMLString.Append("<form action=\"");
			m_HTMLString.Append(page.ScriptName);
			m_HTMLString.Append("?");
			if (job != null && job.Length > 0)
			{
				m_HTMLString.Append("Job=");
				m_HTMLString.Append(job);
				if (query != null && query.Length > 0)
				{
					m_HTMLString.Append("&");
					m_HTMLString.Append(query);
				}
			}
			else if (query != null && query.Length > 0)
			{
				if (job != null && job.Length > 0)
					m_HTMLString.Append("&");
				m_HTMLString.Append(query);
			}
			m_HTMLString.Append("\" method=\"post\" name=\"");
			m_HTMLString.Append(page.ScreenName);
			m_HTMLString.Append("\">\n");

			m_HTMLString.Append("<input type=\"hidden\" name=\"_1SubmitID\"\t  value=\"0\">\n");
			m_HTMLString.Append("<input type=\"hidden\" name=\"_9state\" value=\"");
			m_HTMLString.Append(page.CSLNPageState.PageGUID);
			m_HTMLString.Append("\">\n");
			m_HTMLString.Append("<input type=\"hidden\" name=\"RecordID\"     value=\"");
			m_HTMLString.Append(page.RecordID);
			m_HTMLString.Append("\">\n");
			m_HTMLString.Append("<input type=\"hidden\" name=\"_9off\"        value=\"");
			m_HTMLString.Append(page.Offset);
			m_HTMLString.Append("\">\n");
			m_HTMLString.Append("<input type=\"hidden\" name=\"_9source\"     value=\"");
			m_HTMLString.Append(page.SourceName);
			m_HTMLString.Append("\">\n");
			m_HTMLString.Append("<input type=\"hidden\" name=\"_9ReLoginID\"  value=\"");
			m_HTMLString.Append(page.m_CurrentUser.m_USERID);
			m_HTMLString.Append("\">\n");
			m_HTMLString.Append("<input type=\"hidden\" name=\"_9code\"\t\t  value=\"");
			m_HTMLString.Append(page.PositionBuild());
			m_HTMLString.Append("\">\n");
		}

		/// <summary>
		/// Closes the form opened by either StartUserInputForm overload.
		/// </summary>
		public void EndUserInputForm()
		{
			m_HTMLString.Append("</form>\n");
		}

		/// <summary>
		/// Writes a text input cell in the same way in both modes. txt goes into the value
		/// attribute as given. onchange is inserted as raw attribute text, so the caller passes the
		/// whole attribute, such as onchange="f()".
		/// </summary>
		public void BuildEditTD(string name, string txt, int txtlen, string align, string onchange)
		{
			++ColumnIndex;
			m_HTMLString.Append("<td");
			m_HTMLString.Append(m_DefaultValign);
			if (!string.IsNullOrEmpty(m_StyleContent))
			{
				m_HTMLString.Append(" class=\"");
				m_HTMLString.Append(m_StyleContent);
				m_HTMLString.Append("\" ");
			}
			if (align != null)
			{
				m_HTMLString.Append(" align=\"");
				m_HTMLString.Append(align);
				m_HTMLString.Append("\" ");
			}
			m_HTMLString.Append(">&nbsp;");
			m_HTMLString.Append("<input type='text' size='");
			m_HTMLString.Append(txtlen.ToString());
			m_HTMLString.Append("' name='");
			m_HTMLString.Append(name);
			m_HTMLString.Append("' value=\"");
			m_HTMLString.Append(txt);
			m_HTMLString.Append("\"");
			if (onchange != null)
			{
				m_HTMLString.Append(" ");
				m_HTMLString.Append(onchange);
			}
			m_HTMLString.Append(">");
			m_HTMLString.Append("</td>\n");
		}
		/// <summary>
		/// Formats the text with string.Format and writes it as a plain cell.
		/// </summary>
		public void FormatListTD(string format, params object[] args)
		{
			BuildListTD(string.Format(format, args));
		}

		/// <summary>
		/// txt is appended as is and is treated as markup. FillListData HTML-encodes values before
		/// passing them here.
		/// </summary>
		public void BuildListTD(string txt)
		{
			++ColumnIndex;
			if (m_Styleless)
			{
				m_HTMLString.AppendFormat("<td>{0}</td>", txt);
				return;
			}
			m_HTMLString.Append("<td");
			m_HTMLString.Append(m_DefaultValign);
			if (!string.IsNullOrEmpty(m_StyleContent))
			{
				m_HTMLString.Append(" class=\"");
				m_HTMLString.Append(m_StyleContent);
				m_HTMLString.Append("\"");
			}
			m_HTMLString.Append(m_Nowrap);
			m_HTMLString.Append(">&nbsp;");
			m_HTMLString.Append(txt);
			m_HTMLString.Append("</td>\n");
		}

		/// <summary>
		/// In styleless mode this writes an inline delete button whose onclick comes from
		/// AjaxCmdUserDelete with a "RecordID={0}" template and recid. Otherwise it goes through
		/// BuildButton, which calls CloseList first, so the control lands in the command table
		/// rather than the current row.
		/// </summary>
		public void BuildDeleteLink(string msg, int recid)
		{
			++ColumnIndex;
			if (m_Styleless)
			{
				m_HTMLString.AppendFormat("<td><button type=\"button\" class=\"button-delete\" onclick=\"{0}\"></button></td>\n", m_ThisPage.AjaxContent.AjaxCmdUserDelete(msg, "RecordID={0}", recid));
				return;
			}
			BuildButton(m_ThisPage.PageLabelDelete, m_ThisPage.BuildDeleteLink(msg, recid), "right");
		}
		/// <summary>
		/// The link is built from format and args, then written as a linked cell.
		/// </summary>
		public void BuildListLinkTD(string txt, string format, params object[] args)
		{
			BuildListTD(txt, string.Format(format, args));
		}

		/// <summary>
		/// Uses m_StyleContent as the cell class.
		/// </summary>
		public void BuildListTD(string txt, string link )
		{
			BuildListClassTD(txt, link, m_StyleContent);
		}

		/// <summary>
		/// In styleless mode a non-empty link becomes the cell's onclick. In styled mode a link
		/// starting with "javascript:" becomes an onclick on a hand-cursor cell, and empty text
		/// shows iconopen.png from the site home URL. Any other link becomes an anchor with
		/// m_LinkStyle. Printed output and a null link give plain text.
		/// </summary>
		public void BuildListClassTD(string txt, string link, string calssname)
		{
			++ColumnIndex;		
			if (m_Styleless)
			{
				m_HTMLString.Append("<td");
				if (!string.IsNullOrEmpty(calssname))
				{
					m_HTMLString.AppendFormat(" class=\"{0}\"", calssname);
				}
				if (!string.IsNullOrEmpty(link))
				{
					m_HTMLString.AppendFormat(" onclick=\"{0}\">{1}</td>", link, txt);
					return;
				}
				m_HTMLString.AppendFormat(">{0}</td>", txt);
				return;
			}
			m_HTMLString.Append("<td");
			m_HTMLString.Append(m_DefaultValign);
			if (!string.IsNullOrEmpty(calssname))
			{
				m_HTMLString.Append(" class=\"");
				m_HTMLString.Append(calssname);
				m_HTMLString.Append("\"");
			}
			m_HTMLString.Append(m_Nowrap);
			if (!m_ToPrinter && link != null)
			{
				if (link.StartsWith("javascript:") )
				{
					m_HTMLString.AppendFormat(" style=cursor:hand onclick=\"{0}\"",link);
					
					m_HTMLString.Append(">");
					if (string.IsNullOrEmpty(txt))
					{
						m_HTMLString.AppendFormat("<img src=\"{0}images/iconopen.png\">", ActiveUserList.m_Application.m_SiteHomeURL);
					}
					else
					{
						m_HTMLString.Append(txt);
					}
					m_HTMLString.Append("&nbsp;</td>\n");
					return;
				}
				m_HTMLString.Append(">");
				m_HTMLString.Append("<a ");
                if (!string.IsNullOrEmpty(m_LinkStyle))
                {
                    m_HTMLString.Append(" class='");
                    m_HTMLString.Append(m_LinkStyle);
                    m_HTMLString.Append("' ");
                }
				m_HTMLString.Append("href=\"");
				m_HTMLString.Append(link);
				m_HTMLString.Append("\">");
				m_HTMLString.Append(txt);
				m_HTMLString.Append("</a></td>\n");
				return;
			}
			m_HTMLString.Append(">");
			m_HTMLString.Append(txt);
			m_HTMLString.Append("&nbsp;</td>\n");
		}

		/// <summary>
		/// Writes a nowrap cell holding a SmallTableButton of size 0. It has no styleless branch.
		/// </summary>
		public void BuildListButtonTD(string txt, string link )
		{
			++ColumnIndex;
			m_HTMLString.Append("<td");
			m_HTMLString.Append(m_DefaultValign);
			if (!string.IsNullOrEmpty(m_StyleContent))
			{
				m_HTMLString.Append(" class=\"");
				m_HTMLString.Append(m_StyleContent);
				m_HTMLString.Append("\" ");
			}
			m_HTMLString.Append(" nowrap>");
			SmallTableButton(link, txt,0);
			m_HTMLString.Append("</td>\n");
		}

		/// <summary>
		/// A spacer column of the given width and colour. Only the styled path adds it to
		/// m_ColumnCount, because the styleless path returns first.
		/// </summary>
		public void BuildVerticalHeader(int width, string color)
		{
			++ColumnIndex;
			if (m_Styleless)
			{
				m_HTMLString.Append("<td></td>");
				return;
			}
			m_HTMLString.Append("<td width='");
			m_HTMLString.Append(width);
			m_HTMLString.Append("' ");
			if (color != null)
			{
				m_HTMLString.Append("bgColor='");
				m_HTMLString.Append(color);
				m_HTMLString.Append("'");
			}
			m_HTMLString.Append("><img src='images/pixel.gif' WIDTH='1' HEIGHT='1'></td>");
			++m_ColumnCount;
		}

		/// <summary>
		/// Header cell. It advances both counters, so the later colspans cover it. A width over 10
		/// adds a leading space, while 10 or less adds a 1-pixel image so that narrow columns are
		/// not widened by text padding.
		/// </summary>
		public void BuildListTH(string txt, int width)
		{
			++ColumnIndex;
			++m_ColumnCount;
			if (m_Styleless)
			{
				m_HTMLString.AppendFormat("<th>{0}</th>", txt);
				return;
			}
			m_HTMLString.Append("<td align=\"left\" width=\"");
			m_HTMLString.Append(width);
			m_HTMLString.Append("\" nowrap ");
            if (!string.IsNullOrEmpty(m_StyleTitle))
			{
				m_HTMLString.Append(" class=\"");
				m_HTMLString.Append(m_StyleTitle);
				m_HTMLString.Append("\" ");
			}
			m_HTMLString.Append(">");
			if (width > 10 ) 
				m_HTMLString.Append("&nbsp;");
			else
				m_HTMLString.Append("<img src='images/pixel.gif' WIDTH='1' HEIGHT='1'>");
			m_HTMLString.Append(txt);
			m_HTMLString.Append("</td>\n");
		}

		/// <summary>
		/// Same as the two-argument BuildListTH, but centred.
		/// </summary>
		public void BuildListHeader(string txt, int width)
		{
			++ColumnIndex; ++m_ColumnCount;
			if (m_Styleless)
			{
				m_HTMLString.AppendFormat("<th>{0}</th>", txt);
				return;
			}
			m_HTMLString.Append("<td align=\"center\" width=\"");
			m_HTMLString.Append(width);
			m_HTMLString.Append("\" nowrap ");
            if (!string.IsNullOrEmpty(m_StyleTitle))
			{
				m_HTMLString.Append(" class=\"");
				m_HTMLString.Append(m_StyleTitle);
				m_HTMLString.Append("\" ");
			}
			m_HTMLString.Append(">");
			if (width > 10 ) 
				m_HTMLString.Append("&nbsp;");
			else
				m_HTMLString.Append("<img src='images/pixel.gif' WIDTH='1' HEIGHT='1'>");
			m_HTMLString.Append(txt);
			m_HTMLString.Append("</td>\n");
		}

		/// <summary>
		/// Writes a th in both modes. The link wraps the text unless the output is for printing.
		/// </summary>
		public void BuildTableHeader(string txt, string link=null)
		{
			++ColumnIndex;
			++m_ColumnCount;
			m_HTMLString.Append("<th>");
			if (link != null && !m_ToPrinter)
			{
				m_HTMLString.Append("<a ");
                if (!string.IsNullOrEmpty(m_LinkStyle))
                {
                    m_HTMLString.Append(" class='");
                    m_HTMLString.Append(m_LinkStyle);
                    m_HTMLString.Append("' ");
                }
				m_HTMLString.Append("href=\"");
				m_HTMLString.Append(link);
				m_HTMLString.Append("\">");
			}
			m_HTMLString.Append(txt);
			if (link != null && !m_ToPrinter)
			{
				m_HTMLString.Append("</a>");
			}
			m_HTMLString.Append("</th>\n");
		}

		/// <summary>
		/// In styled mode the link becomes an ItemSel anchor unless the output is for printing. The
		/// styleless path always writes an anchor around txt.
		/// </summary>
		public void BuildListTH(string txt, int width, string link, string align = null)
		{
			++ColumnIndex;
			++m_ColumnCount;
			if (m_Styleless)
			{
				m_HTMLString.AppendFormat("<th><a href=\"{0}\">{1}</a></th>", link, txt);
				return;
			}
			m_HTMLString.Append("<td");
            if (!string.IsNullOrEmpty(m_StyleTitle))
			{
				m_HTMLString.Append(" class=\"");
				m_HTMLString.Append(m_StyleTitle);
				m_HTMLString.Append("\"");
			}
			m_HTMLString.Append(m_Nowrap);
			if (align != null)
			{
				m_HTMLString.Append(" align=\"");
				m_HTMLString.Append(align);
				m_HTMLString.Append("\" ");
			}
			m_HTMLString.Append(">&nbsp;");
			if (link != null && !m_ToPrinter)
			{
				m_HTMLString.Append("<a class='ItemSel' href=\"");
				m_HTMLString.Append(link);
				m_HTMLString.Append("\">");
			}
			m_HTMLString.Append(txt);
			if (link != null && !m_ToPrinter)
			{
				m_HTMLString.Append("</a>");
			}
			m_HTMLString.Append("&nbsp;</td>\n");
		}

		/// <summary>
		/// Writes a header spanning span columns. Only ColumnIndex advances; m_ColumnCount is
		/// unchanged whatever span is.
		/// </summary>
		public void BuildListWidthTH(string txt, int span)
		{
			++ColumnIndex;
			if (m_Styleless)
			{
				m_HTMLString.AppendFormat("<th colspan=\"{0}\">{1}</th>", span, txt);
				return;
			}
			m_HTMLString.Append("<td align=\"center\" nowrap");
            if (!string.IsNullOrEmpty(m_StyleTitle))
			{
				m_HTMLString.Append(" class=\"");
				m_HTMLString.Append(m_StyleTitle);
				m_HTMLString.Append("\" ");
			}
			m_HTMLString.Append(" colspan=\"");
			m_HTMLString.Append(span);
			m_HTMLString.Append("\">&nbsp;");
			m_HTMLString.Append(txt);
			m_HTMLString.Append("</td>\n");
		}

		/// <summary>
		/// Text starting with "style=" is appended as raw attribute text. Anything else is used as
		/// the width value, so "30%" gives width="30%".
		/// </summary>
		public void BuildListTH(string txt, string styletext)
		{
			++ColumnIndex;
			++m_ColumnCount;
			if (m_Styleless)
			{
				m_HTMLString.AppendFormat( "<th>{0}</th>", txt);
				return;
			}
			m_HTMLString.Append("<td align=\"left\" ");
            if (!string.IsNullOrEmpty(m_StyleTitle))
			{
				m_HTMLString.Append(" class=\"");
				m_HTMLString.Append(m_StyleTitle);
				m_HTMLString.Append("\" ");
			}
			if (styletext.StartsWith("style=") == false)
			{
				m_HTMLString.Append( "width=\"");
				m_HTMLString.Append( styletext);
				m_HTMLString.Append("\" ");
			}
			else
			{
				m_HTMLString.Append( styletext);
			}
			m_HTMLString.Append(  " nowrap>&nbsp;");
			m_HTMLString.Append(txt);
			m_HTMLString.Append("</td>\n");
		}

		/// <summary>
		/// Centred header with a width given as text. It has no styleless branch.
		/// </summary>
		public void BuildListHeader(string txt, string width)
		{
			++ColumnIndex; ++m_ColumnCount;
			m_HTMLString.Append("<td align=\"center\" width=\"");
			m_HTMLString.Append(width);
			m_HTMLString.Append("\" nowrap");
            if (!string.IsNullOrEmpty(m_StyleTitle))
			{
				m_HTMLString.Append(" class=\"");
				m_HTMLString.Append(m_StyleTitle);
				m_HTMLString.Append("\" ");
			}
			m_HTMLString.Append(">&nbsp;");
			m_HTMLString.Append(txt);
			m_HTMLString.Append("</td>\n");
		}

		/// <summary>
		/// Row height used by the styled NewLine.
		/// </summary>
		public void SetLineHeight(int h)
		{ 
			m_LineHeight = h;
		}

		/// <summary>
		/// Sets m_ColumnCount, which colspans and {CCOUNT} use. CloseRow pads against m_MaxColumn
		/// instead.
		/// </summary>
		public void SetMaxColumn(int col)
		{
			m_ColumnCount = col;
		}

		/// <summary>
		/// A colspan of 1 or less falls back to the current column count.
		/// </summary>
		public void ShowLineSpace(int height, int colspan,string color)
		{
			if (colspan > 1)
				BuildTableLineSpace(height, colspan,color);
			else	
				BuildTableLineSpace(height, m_ColumnCount,color);
		}
		/// <summary>
		/// Spacer of the given height and colour, written through BuildLineSpace.
		/// </summary>
		public void ShowLineSpace(int height,string color)
		{
			BuildLineSpace(height,color);
		}

		/// <summary>
		/// Left-aligned notes row.
		/// </summary>
		public void BuildNotes(string txt)
		{
			BuildNotes(txt, "left");
		}

		/// <summary>
		/// Starts a new row with one cell spanning m_ColumnCount. Setting ColumnIndex to 1 makes
		/// the next CloseRow close this row.
		/// </summary>
		public void BuildNotes(string txt, string align)
		{
			NewLine();
			++ColumnIndex;
			m_HTMLString.Append("<td colspan=\"");
			m_HTMLString.Append(m_ColumnCount);
			m_HTMLString.Append("\" align=\"");
			m_HTMLString.Append(align);
			m_HTMLString.Append("\" height=\"24\" width=\"100%\">");
			m_HTMLString.Append(txt);
			m_HTMLString.Append("</td>");
		}

		/// <summary>
		/// Left-aligned footnote row.
		/// </summary>
		public void BuildFootNotes(string txt)
		{
			BuildFootNotes(txt, "left");
		}

		/// <summary>
		/// Same as BuildNotes, but the cell gets the ListFootnote class.
		/// </summary>
		public void BuildFootNotes(string txt, string align)
		{
			NewLine();
			++ColumnIndex;
			m_HTMLString.Append("<td colspan=\"");
			m_HTMLString.Append(m_ColumnCount);
			m_HTMLString.Append("\" class=\"ListFootnote\" align=\"");
			m_HTMLString.Append(align);
			m_HTMLString.Append("\" height=\"24\" width=\"100%\">");
			m_HTMLString.Append(txt);
			m_HTMLString.Append("</td>");
		}

		/// <summary>
		/// Printed output skips buttons entirely.
		/// </summary>
		public void BuildButton(string txt, string link, string align)
		{
			if (!m_ToPrinter)
				BuildButton(txt,link,align,0);
		}

		/// <summary>
		/// Closes the list, then adds a button cell to the command row. The first button opens the
		/// command table and its row: a command-group table with tbody in styleless mode, or
		/// StartNewTable with m_TableStyle otherwise. Later buttons add cells to the same row.
		/// GetHTMLString or NewPage close that row and table.
		/// </summary>
		public void BuildButton(string txt, string link, string align, int btsize)
		{
			CloseList();
			if (m_ButtonCnt == 0)
			{
				if (m_Styleless)
				{
					m_HTMLString.AppendFormat("\n<table class=\"command-group\">\n");
					m_HTMLString.Append("<tbody>\n");
					m_TableStart = true;
				}
				else
				{
					StartNewTable(0, m_TableStyle, null);
				}
				m_HTMLString.Append("<tr>\n");
			}
			++ColumnIndex;
			m_HTMLString.Append("<td");
			if (align != null && !m_Styleless)
			{
				m_HTMLString.Append(" align=\"");
				m_HTMLString.Append(align);
				m_HTMLString.Append("\"");
			}
			m_HTMLString.Append(m_DefaultNowrap);
			m_HTMLString.Append(">");
			if (m_Styleless)
			{
                m_HTMLString.AppendFormat("<button type=\"button\" class=\"button-normal\" onclick=\"{0}\">{1}</button>", link, txt);
			}
			else
			{
				SmallTableButton(link, txt, btsize);
			}
			m_HTMLString.Append("</td>\n");
			++m_ButtonCnt;
		}
		/// <summary>
		/// Divider spanning the current column count.
		/// </summary>
		public void BuildDivider()
		{
			BuildDivider(m_ColumnCount);
		}

		/// <summary>
		/// Ends the open command table and starts another "Command" table with a new row. With
		/// separate set in styled mode and buttons present, it adds a 2-pixel rule and a 5-pixel
		/// spacer spanning m_ButtonCnt. m_ButtonCnt is left unchanged, so later command calls add
		/// cells to the new row.
		/// </summary>
		public void NewCommandLine(bool separate)
		{
			if (m_TableStart == true)
			{
				m_HTMLString.Append("</tr>\n");
				if (!m_Styleless & separate && m_ButtonCnt > 0)
				{
					m_HTMLString.Append("<tr><td colspan=\"");
					m_HTMLString.Append(m_ButtonCnt);
					m_HTMLString.Append("\" height=\"2\" align=\"left\" width=\"100%\" bgcolor=\"dddddd\"><img src=\"images/pixel.gif\"></td></tr>\n");			
					m_HTMLString.Append("<tr><td colspan=\"");
					m_HTMLString.Append(m_ButtonCnt);
					m_HTMLString.Append("\" height=\"5\" align=\"left\" width=\"100%\"><img src=\"images/pixel.gif\"></td></tr>\n");
				}
				if (m_Styleless)
				{
					m_HTMLString.Append( "</tbody>\n" );
				}
				m_HTMLString.Append("</table>\n");
				m_TableStart = false;
			}

			StartNewTable(0,"Command",null);
			m_HTMLString.Append("<tr>\n");
		}
		/// <summary>
		/// Opens a command row directly. Setting m_ButtonCnt to 1 makes the following command calls
		/// add cells to this row instead of opening another table.
		/// </summary>
		public void BuildCommand()
		{
			CloseList();
			StartNewTable(0,"Command",null);
			m_HTMLString.Append("<tr>\n");
			m_ButtonCnt = 1;
		}

		/// <summary>
		/// An empty link writes txt as plain text. Otherwise txt is wrapped in an anchor.
		/// </summary>
		public void BuildCommand(string txt,string link, string align)
		{
			CloseList();
			if (m_ButtonCnt == 0)
			{
				StartNewTable(0,"Command",null);
				m_HTMLString.Append("<tr>\n");
			}
			m_HTMLString.Append("<td");
			if (align != null)
			{
				m_HTMLString.Append(" align=\"");
				m_HTMLString.Append(align);
				m_HTMLString.Append("\"");
			}
			m_HTMLString.Append(m_DefaultNowrap);
			m_HTMLString.Append(">");
			if (string.IsNullOrEmpty(link))
			{
				m_HTMLString.Append(txt);
			}
			else
			{
				m_HTMLString.Append("<a HREF=\"");
				m_HTMLString.Append(link);
				m_HTMLString.Append("\">");
				m_HTMLString.Append(txt);
				m_HTMLString.Append("</a>&nbsp;\n");
			}
			m_HTMLString.Append("</td>\n");
			++m_ButtonCnt;
		}
		/// <summary>
		/// The image is loaded from the images folder and wrapped in a link.
		/// </summary>
		public void BuildImageCommand(string imagename, string link, string align )
		{
			CloseList();
			if (m_ButtonCnt == 0)
			{
				StartNewTable(0,"Command",null);
				m_HTMLString.Append("<tr>\n");
			}
			m_HTMLString.Append("<td");
			if (align != null)
			{
				m_HTMLString.Append(" align=\"");
				m_HTMLString.Append(align);
				m_HTMLString.Append("\"");
			}
			m_HTMLString.Append(m_DefaultNowrap);
			m_HTMLString.Append(">");
			m_HTMLString.Append("<a href=\"");
			m_HTMLString.Append(link);
			m_HTMLString.Append("\"><img src='images/");
			m_HTMLString.Append(imagename);
			m_HTMLString.Append("' border='0'></a>\n");
			m_HTMLString.Append("</td>\n");
			++m_ButtonCnt;
		}

		/// <summary>
		/// Appends the given markup as is after closing the list.
		/// </summary>
		public void BuildNavigatorBar(string link)
		{
			CloseList();
			m_HTMLString.Append(link);
		}

		/// <summary>
		/// Closes the current row and writes a full-width row spanning m_ColumnCount. No row is
		/// left open, so following cells need a NewLine first.
		/// </summary>
		public void BuildLine(string text)
		{
			CloseRow();
			m_HTMLString.AppendFormat("<tr><td colspan=\"{0}\">{1}</td></tr>\n", m_ColumnCount, text);
		}
		/// <summary>
		/// The link is ready-made markup placed inside the cell. DisplayCurrentPage passes its
		/// navigator bar this way.
		/// </summary>
		public void BuildCommand(string link, string align)
		{
			CloseList();
			if (m_ButtonCnt == 0)
			{
				StartNewTable(0,"Command",null);
				m_HTMLString.Append("<tr>\n");
			}
			m_HTMLString.Append("<td");
			if (align != null)
			{
				m_HTMLString.Append(" align=\"");
				m_HTMLString.Append(align);
				m_HTMLString.Append("\"");
			}
			m_HTMLString.Append(m_DefaultNowrap);
			m_HTMLString.Append(">");
			m_HTMLString.Append(link);
			m_HTMLString.Append("</td>\n");
			++m_ButtonCnt;
		}

		/// <summary>
		/// Ends the data table. Calling it more than once is harmless because m_Closed is checked.
		/// With no data rows, {CCOUNT} is filled here. Closing tags are written only while no
		/// command cell exists. Styleless mode closes thead if the header is still open, else
		/// tbody. Bordered mode closes both nested tables, menu mode closes its row and table, and
		/// the default mode adds rule rows on screen output.
		/// </summary>
		public void CloseList()
		{
			if (m_Closed)
				return;
			if ( m_LineCount == 0 )
				m_HTMLString.Replace( "{CCOUNT}",m_ColumnCount.ToString() );
			if (m_ButtonCnt == 0)
			{
				if (m_Styleless)
				{
					if (m_HeaderStatus == OPENCLOSE.OPEN)
					{
						m_HTMLString.Append("\n</thead>\n");
					}
					else
					{
						m_HTMLString.Append("\n</tbody>\n");
					}
					m_HTMLString.Append("</table>\n");
					m_HeaderStatus = OPENCLOSE.CLOSE;
				}
				else if (m_Border)
				{
					m_HTMLString.Append("</tr>\n");
					m_HTMLString.Append("</table>\n");
					m_HTMLString.Append("</td></tr>\n");
					m_HTMLString.Append("</table>\n");
					ShowLineSpace(5,null);
				}
				else if (m_MenuStyle)
				{
					m_HTMLString.Append("</tr>\n");
					m_HTMLString.Append("</table>\n");
				}
				else
				{
					m_HTMLString.Append("</tr>\n");
					if (m_OutputMode == OUTPUTMODE.SCREEN)
					{
						m_HTMLString.Append("<tr><td colspan=\"");
						m_HTMLString.Append(m_ColumnCount);
						m_HTMLString.Append("\" height=\"2\" align=\"left\" width=\"100%\" bgcolor=\"dddddd\"><img src=\"images/pixel.gif\"></td></tr>\n");			
						m_HTMLString.Append("<tr><td colspan=\"");
						m_HTMLString.Append(m_ColumnCount);
						m_HTMLString.Append("\" height=\"5\" align=\"left\" width=\"100%\"><img src=\"images/pixel.gif\"></td></tr>\n");			
					}
					m_HTMLString.Append("</table>\n");
					ShowLineSpace(5,null);
				}
			}

			m_TableStart = false;
			m_Closed = true;
		}

		/// <summary>
		/// Closes the list and any open command row and table, runs SetAdditionLine, fills any
		/// remaining {CCOUNT} with the final count, and adds an end marker. In the rounded-corner
		/// style the result is wrapped in the page's style markup, two box tops (the outer one
		/// carrying the title and width), and two box bottoms.
		/// </summary>
		public override string GetHTMLString()
		{
			CloseList();
			if (m_ButtonCnt > 0)
			{
				m_HTMLString.Append( "</tr>\n");
				if (m_Styleless)
				{
					m_HTMLString.Append("</tbody>\n");
				}
				m_HTMLString.Append( "</table>\n\n\n\n");
				m_ButtonCnt = 0;
			}
			SetAdditionLine();
			m_HTMLString.Replace( "{CCOUNT}",m_ColumnCount.ToString() );
			m_HTMLString.Append("<!--END-->\n");

			if (m_DisplayStyle == TABLESTYLE.ROUNDEDCORNERS)
			{
				StringBuilder strbuld = new StringBuilder();
				strbuld.Append(m_ThisPage.BuildStyleHTML(m_BaseColor, m_OddColor));
				m_ThisPage.BuildTableBoxTop(strbuld, m_TableTitle, m_BaseColor, m_Width, null);
				m_ThisPage.BuildTableBoxTop(strbuld,null, m_BaseColor,100,null);
				strbuld.Append(m_HTMLString.ToString());
				m_ThisPage.BuildTableBoxBottom(strbuld,null, m_BaseColor);
				m_ThisPage.BuildTableBoxBottomS(strbuld,null, m_BaseColor);
				return strbuld.ToString();
			}
			else
			{
				return m_HTMLString.ToString();
			}

		}

		/// <summary>
		/// Empty hook that runs after the tables are closed and before the final {CCOUNT}
		/// replacement.
		/// </summary>
		public virtual void SetAdditionLine()
		{
		}
		 
		/// <summary>
		/// Closes the list and any command table so that the builder can start another list.
		/// </summary>
		public void NewPage()
		{
			CloseList();
			if (m_ButtonCnt > 0)
			{
				m_HTMLString.Append( "</tr>\n");
				m_HTMLString.Append( "</table>\n");
				m_ButtonCnt =0;
			}
		}

		/// <summary>
		/// Builds a complete list from a DataTable: one width-20 header per column, then one row
		/// per DataRow, with names and values HTML-encoded. Any exception ends the filling
		/// silently, keeping whatever markup was already appended.
		/// </summary>
		public void FillListData(DataTable table)
		{
			try
			{
				this.BuildListTable(null, null,m_ThisPage.CSLNPageState);
				foreach (DataColumn col in table.Columns)
	            {
					this.BuildListTH(HttpUtility.HtmlEncode(col.ColumnName), 20);
	            }

				foreach (DataRow row in table.Rows)
				{
					this.NewLine();
					foreach (object value in row.ItemArray)
		            {
						this.BuildListTD(HttpUtility.HtmlEncode(value.ToString()));
		            }
				}
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Builds a list from objects. Only properties typed exactly string, int, short, decimal,
		/// DateTime or bool become columns, so nullable types such as int? are skipped. A null
		/// value gives an empty cell, and any exception stops filling silently.
		/// </summary>
		public void FillListData<T>(List<T> objList)
		{
			try
			{
				BuildListTable(null, null, m_ThisPage.CSLNPageState);
				// GetProperties returns public properties in no guaranteed order, so the column
				// order follows whatever it returns.
				PropertyInfo[] props = typeof(T).GetProperties();
				List<PropertyInfo> propList = new List<PropertyInfo>();
				foreach (PropertyInfo pi in props)
				{
					if (pi.PropertyType == typeof(string))
					{
						this.BuildListTH(pi.Name, 20);
						propList.Add(pi);
					}
					else if (pi.PropertyType == typeof(int))
					{
						this.BuildListTH(pi.Name, 20);
						propList.Add(pi);
					}
					else if (pi.PropertyType == typeof(short))
					{
						this.BuildListTH(pi.Name, 20);
						propList.Add(pi);
					}
					else if (pi.PropertyType == typeof(decimal))
					{
						this.BuildListTH(pi.Name, 20);
						propList.Add(pi);
					}
					else if (pi.PropertyType == typeof(DateTime))
					{
						this.BuildListTH(pi.Name, 20);
						propList.Add(pi);
					}
					else if (pi.PropertyType == typeof(bool))
					{
						this.BuildListTH(pi.Name, 20);
						propList.Add(pi);
					}
				}

				foreach (T row in objList)
				{
					NewLine();
					foreach (PropertyInfo col in propList)
					{
						object val = null;
						val = col.GetValue(row, null);
						BuildListTD(val == null ? "" : HttpUtility.HtmlEncode(val.ToString()));
					}
				}
			}
			catch
			{ }
		}

		/// <summary>
		/// Called once per shown item with its position on the page. Returning false stops the
		/// loop.
		/// </summary>
		public delegate bool BuilderCallbak<T>(T Object, int LineNo);
		/// <summary>
		/// Shows one page of items, starting at the page's Offset. For example, offset 20, PageSize
		/// 10 and 25 items give callbacks for items 20 to 24 with LineNo 0 to 4. The loop then
		/// stops, because 25 is not below the count. A PageSize of 0 or less shows up to 1000 items
		/// and adds no navigator. A null or empty list returns before anything is built.
		/// </summary>
		public void DisplayCurrentPage<T>(List<T> objList, int PageSize, BuilderCallbak<T> callbak)
		{
			int offset = m_ThisPage.Offset;
			int pagesize = PageSize > 0 ? PageSize : 1000;
			if (objList == null || objList.Count == 0)
				return;
			for (int index = 0; index < pagesize; index++)
			{
				if ((index + offset) >= objList.Count)
					break;
				if (!callbak(objList[index + offset], index))
					break;
			}
			if (PageSize > 0)
			{
				// The navigator bar is built from a label constant, the URL for the current job
				// and page info, the total count and the page size. It is then written as a
				// centred command, and NewCommandLine starts a fresh command row.
				string navbar = m_ThisPage.BuildNavigatorBar(ConstLabel.LABEL.CL_共有记录, m_ThisPage.URLBuilder(null, m_ThisPage.JobName, m_ThisPage.PageInfo), objList.Count, pagesize, true, null);
				BuildCommand(navbar, "center");
				NewCommandLine(true);
			}
		}

		/// <summary>
		/// Adds the markup from NextAndPreviousPage as one command cell.
		/// </summary>
		public void BuildNextAndPreviousPageCommand(int PageLength, string align)
		{
			string Command = NextAndPreviousPage(PageLength);
			BuildCommand(Command, align);
		}
	}
}
