/*
 * Builds HTML tables, optionally wrapped in an edit form, by buffering each row as a list of cell
 * strings and flushing whole sub-tables into the inherited output buffer. Callers open a sub-table
 * (BuildEditTable, BuildDisplayTable or StartNewSubTable), add cells with the BuildTable and Build
 * button methods, which start rows on demand, and finish with GetHTMLString. GetHTMLString closes
 * the last sub-table and wraps everything in the form that StartUserInputForm began. EditorBuilder
 * drives the same path from a module's input controls: it fills defaults, marks hidden items, then
 * lays each control out as a title/content pair, wrapping to a new row when the column budget is
 * exceeded. Two rendering modes run side by side, chosen by the inherited m_Styleless flag: a
 * styled mode with inline table attributes, and a styleless mode that emits CSS classes and Ajax
 * buttons.
 */
using System;
using System.Text;
namespace MelraBex
{
	///	<summary>
	///	TableBuilder 表格生成器
	///	</summary>
	public class TableBuilder : HTMLBuilderBase
	{
        /// <summary>
        /// Module whose input controls EditorBuilder, CreateInputItem and the hide/default scans
        /// walk; its m_HasSubtable flag also makes BuildEditTable and GetHTMLString add an outer
        /// wrapper table. EditorBuilder and CreateInputItem(string) stop early when it is null, but
        /// SetDefaultValue, ReSetDefaultValue and ScanHiddenItems index it directly.
        /// </summary>
        public GMSModule		m_InputCtrlSets;

        /// <summary>
        /// Box title used in rounded-corner mode: BuildSubHeader captures the first header text
        /// here instead of emitting a row, CloseSubTable passes it to the box, and StartNewSubTable
        /// clears it only after closing the previous sub-table.
        /// </summary>
        public string			m_SubTableTitle;	
        /// <summary>
        /// Style text for the rounded-corner box of the current sub-table; StartNewSubTable stores
        /// its styleinfo here only in rounded mode, otherwise that text goes straight onto the
        /// table tag.
        /// </summary>
        public string			m_SubTableStyle;
        /// <summary>
        /// Extra class written before m_TableStyle on styleless tables that are neither edit tables
        /// nor given an explicit class; when empty only m_TableStyle is used.
        /// </summary>
        public string			m_TableStyleClass = "table-view";
	    /// <summary>
	    /// Script URL used for Modify and Delete links in styled mode; TableInit copies it from the
	    /// page unless the builder is styleless.
	    /// </summary>
	    public string			m_ScriptName;
		/// <summary>
		/// Form name and id: styled mode takes the page's screen name in TableInit, styleless mode
		/// falls back to AjaxForm_ plus the form id in StartUserInputForm. It also forms the id of
		/// the visibility DIV.
		/// </summary>
		public string			m_FormName;
		/// <summary>
		/// Prefix placed before generated element ids and substituted for {$} in control scripts,
		/// so several builders on one page produce distinct ids.
		/// </summary>
		public string			m_IDPrefix;
		/// <summary>
		/// When false, content cells get the nowrap attribute. EditorBuilder turns it off, and
		/// CreateInputItem turns it on only while a TEXTBOX control is being built.
		/// </summary>
		public bool				m_ContentAllowMultiLine = true;
		/// <summary>
		/// Adds an id attribute, derived from the item name, to content cells built by
		/// BuildTableItem.
		/// </summary>
		public bool				m_EnableTagID;
		/// <summary>
		/// Set by EditorBuilder when a SUBTABLE control declares its own column count, cleared when
		/// it uses the table's count.
		/// </summary>
		public bool				m_InSubTable;
		/// <summary>
		/// Nesting depth of table groups opened by EditorBuilder: incremented at each group start
		/// and decremented at each group end.
		/// </summary>
		public int				m_InTableGroup;
		/// <summary>
		/// Per-column title width hint computed by SetMaxColumn; ApplyCellStyle writes values below
		/// 100 as percentages and larger ones as pixels.
		/// </summary>
		public int				m_TitleCellWidth;
		/// <summary>
		/// Per-column content width hint; ApplyContentCellStyle multiplies it by the cell's
		/// colspan.
		/// </summary>
		public int				m_ContentCellWidth;
		/// <summary>
		/// Counts page breaks inserted for PAGEDIVIDER items while printing.
		/// </summary>
		public int				m_PageCount;
		/// <summary>
		/// Number of controls built while in edit mode.
		/// </summary>
		public int				m_EditItemCount;
		/// <summary>
		/// Set once StartUserInputForm has actually begun a form, which happens only in edit mode.
		/// </summary>
		public bool				m_StartEditForm;
		/// <summary>
		/// Lets StartTableGroup show a collapse bar for visible groups outside edit mode.
		/// </summary>
		public bool				m_GroupVisibility;
		/// <summary>
		/// Makes BuildEditTable and BuildDisplayTable open a collapsible DIV, which GetHTMLString
		/// closes.
		/// </summary>
		public bool				m_HasVisibilityBar;
		/// <summary>
		/// When true, CloseRow pads short rows to m_MaxColumn with one spanning empty cell.
		/// EditorBuilder turns it off once an item spans rows, and StartNewSubTable and
		/// StartTableGroup turn it back on.
		/// </summary>
		public bool				m_AutoFill	= true;
		/// <summary>
		/// In view mode, replaces each control's normal trailing display text with a link that
		/// calls OnPageItemSelected with the item's unique id.
		/// </summary>
		public bool				m_ItemSelectionOn;
		/// <summary>
		/// Right-aligns title cells built by BuildTableItem.
		/// </summary>
		public bool				m_ItemNameRightAlign;
		/// <summary>
		/// True between StartCommandLine and the next CloseSubTable that has rows to write; that
		/// call then writes the command row plainly even in rounded-corner mode.
		/// </summary>
		public bool				m_InCommandLine;
		/// <summary>
		/// Set while walking items inside a non-editable table group; GetReadOnlyCondition then
		/// makes every control read-only and SetDefaultValue skips them.
		/// </summary>
		public bool				m_GroupDisable;
		/// <summary>
		/// Set inside a hidden table group; EditorBuilder then skips data items and SetDefaultValue
		/// skips defaults.
		/// </summary>
		public bool				m_GroupNoneVisible;
		/// <summary>
		/// Adds an onKeyPress handler calling OnFormSubmitEvent to the styled form.
		/// </summary>
		public bool				m_PassEnterfoeSubmit;
		/// <summary>
		/// Border passed to sub-tables opened during layout; in styled mode a positive value
		/// without a table style produces a borderbox table.
		/// </summary>
		public int				m_InteriorBorder = 1;
		/// <summary>
		/// Form number passed to SubmitAjaxForm by the styleless Save button from
		/// ModifyOrSave(bool, ...).
		/// </summary>
		public int				m_FormSubmitId;
		/// <summary>
		/// Each constructor ends in TableInit; unspecified width, height and styles are zero or
		/// null. A width up to 100 is later written as a percentage and a larger one as pixels.
		/// </summary>
		public TableBuilder(WebPageLib page) : base(page)
		{
			TableInit(page, 0, 0, null, null);
		}
		public TableBuilder(WebPageLib page, int width) : base(page) 
		{
			TableInit(page, width, 0, null, null);
		}

		/// <summary>
		/// The visibility flags are set before TableInit, which does not touch them.
		/// </summary>
		public TableBuilder(WebPageLib page, int width, int height, string stytitle, string stycontent, bool tableVisibility, bool groupvisibility) : base(page) 
		{
			m_HasVisibilityBar = tableVisibility;
			m_GroupVisibility = groupvisibility;
			TableInit(page, width, height, stytitle, stycontent);
		}

		public TableBuilder(WebPageLib page, int width, int height, string stytitle, string stycontent, bool tableVisibility) : base(page) 
		{
			m_HasVisibilityBar = tableVisibility;
			TableInit(page, width, height, stytitle, stycontent);
		}

		public TableBuilder(WebPageLib page, int width, int height, string stytitle, string stycontent) : base(page) 
		{
			TableInit(page, width, height, stytitle, stycontent);
		}

		/// <summary>
		/// Ajax variant: marks the builder styleless before TableInit, so the style fields are
		/// cleared and the page's script and screen names aren't copied, then applies FormName
		/// afterwards.
		/// </summary>
		public TableBuilder(WebPageLib page, AjaxAgrs ajaxAgr, string styleclass, string FormName) : base(page) 
		{
			m_ajaxAgr		= ajaxAgr;
			m_Styleless		= true;
			TableInit(page, 0, 0, null, null);
			m_FormName = FormName;
		}

		/// <summary>
		/// Resets per-builder state from the page. The styleless flag must already be set, because
		/// it decides whether the page's script name and screen name are copied or the styles
		/// cleared. The row buffer is sized with the inherited m_MaxColumn as it stands at this
		/// point.
		/// </summary>
		void TableInit(WebPageLib page, int width, int height, string stytitle, string stycontent) 
		{
			m_IDPrefix = "";
			m_ThisPage = page;
			m_Width = width;
			m_Height = height;
			if (!m_Styleless)  
			{
				m_ScriptName = m_ThisPage.ScriptName;
				m_StyleTitle = stytitle;
				m_StyleContent = stycontent;
				m_FormName = m_ThisPage.ScreenName;
			} 
			else 
			{
				m_Styleless = true; 
				m_StyleTitle = "";
				m_StyleContent = "";
			}

			m_LineObjectList = new CustomStyleTable(m_MaxColumn);
		}

		/// <summary>
		/// Writes the page's checkbox-bit markup for the field straight into the output buffer,
		/// outside any buffered row; StartUserInputForm uses it for the Options field.
		/// </summary>
		public void InitCheckBoxBit(string FieldName)
		{
			m_HTMLString.Append(m_ThisPage.InitCheckBoxBit(FieldName));
		}
		/// <summary>
		/// Returns null for display-only item types and for items with no expression, so callers
		/// must check the result. Otherwise the current data set resolves the properties, such as
		/// the lookup name and window size that CreateInputItem reads.
		/// </summary>
		public DataContainer GetCtrlItemProperties(InputControl theCtrlItem)
		{
			if (theCtrlItem.m_ItemType == CTRLITEMTYPE.EXPRESSION
				|| theCtrlItem.m_ItemType == CTRLITEMTYPE.PREEXPRESSION
				|| theCtrlItem.m_ItemType == CTRLITEMTYPE.READONLY
				|| theCtrlItem.m_ItemType == CTRLITEMTYPE.TEMPLATE)
				return null;
			if (theCtrlItem.m_Expression.Length == 0)
				return null;
			return CurrentDataSet.GetCtrlItemProperties(theCtrlItem);
		}
		/// <summary>
		/// Read-only mode is a plain flag toggle, not a stack: EndReadOnlyMode always clears it, so
		/// it also ends a read-only state set by an outer caller.
		/// </summary>
		public void BeginReadOnlyMode()
		{
			SetDisableEditMode(true);
		}
		public void EndReadOnlyMode()
		{
			SetDisableEditMode(false);
		}
        /// <summary>
        /// The BuildEditTable overloads all end in the four-argument form; this one supplies no
        /// control set.
        /// </summary>
        public void BuildEditTable(string tablestyle, string job, bool error, PageAttribute PageState)
        {
            BuildEditTable(tablestyle, job, null, error, PageState);
        }
        /// <summary>
        /// Writes a one-row error table directly to the output. The numeric code is appended only
        /// when the debug setting is 9 or higher. Width follows the usual rule: 80 gives
        /// width="80%" and 600 gives width="600".
        /// </summary>
        public void ShowErrorMessage(string ErrorMsg, ACTIONERRORCODE ErrorCode)
        {
            m_HTMLString.Append("<table  border=\"0\" cellpadding=\"2\" cellspacing=\"0\" width=\"");
            m_HTMLString.Append(m_Width);
            if (m_Width <= 100)
                m_HTMLString.Append("%");
            m_HTMLString.Append("\">\n");
            m_HTMLString.Append("<tr>\n");
            m_HTMLString.Append("<td class='ErrorMsg' align='center'>&nbsp;\n");
            m_HTMLString.Append(ErrorMsg);
            if (ActiveUserList.m_DebugSetting >= 9)
            {
                m_HTMLString.Append("&nbsp;&nbsp;&nbsp;");
                m_HTMLString.Append(ConstLabel.GetLabel(ConstLabel.LABEL.CL_识别代码));
                m_HTMLString.Append(" = ");
                m_HTMLString.Append((int)ErrorCode);
            }
            m_HTMLString.Append("</td>\n");
            m_HTMLString.Append("</tr>\n");
            m_HTMLString.Append("</table>\n");

        }
        /// <summary>
        /// Shows the page's pending error above the table only when error is true, the code isn't
        /// NONE and the code is below 30000; codes at or above 30000 are not shown here.
        /// </summary>
        public void BuildEditTable(string tablestyle, string job, GMSModule thectrlsets, bool error, PageAttribute PageState)
        {
            if (error && m_ThisPage.ErrorCode != ACTIONERRORCODE.NONE
                && (int)m_ThisPage.ErrorCode < 30000)
            {
                ShowErrorMessage(m_ThisPage.ErrorMessage, m_ThisPage.ErrorCode);
            }

            BuildEditTable(tablestyle, job, PageState, thectrlsets);

        }

        /// <summary>
        /// Uses the page's own state attribute and no control set.
        /// </summary>
        public void BuildEditTable(string tablestyle, string job)
        {
            BuildEditTable(tablestyle, job, m_ThisPage.CSLNPageState, null);
        }
        public void BuildEditTable(string tablestyle, string job, PageAttribute PageState)
        {
            BuildEditTable(tablestyle, job, PageState, null);
 
        }
		/// <summary>
		/// Starts an editing layout. The page gets this builder as its table style, the form is
		/// opened (edit mode only), the control set is adopted, then any visibility DIV and outer
		/// wrapper are written before the first sub-table opens. GetHTMLString closes these in
		/// reverse order.
		/// </summary>
		public void BuildEditTable(string tablestyle, string job, PageAttribute PageState, GMSModule thectrlsets)
		{
			if (m_ThisPage != null)
                m_ThisPage.SetTableStyle(this);

            StartUserInputForm(m_ThisPage, job, PageState, null);
			if (thectrlsets != null)
				m_InputCtrlSets	= thectrlsets;

			if (m_HasVisibilityBar) 
				DisplayVisibilityBar(m_Width, m_FormName + "_Div", true);

            // Styled rounded-corner tables drop the class so the box supplies the look; styleless
            // mode always keeps the given class.
            if (m_Styleless)
                m_TableStyle = tablestyle;
            else if (m_DisplayStyle == TABLESTYLE.ROUNDEDCORNERS)
                m_TableStyle = null;
            else
                m_TableStyle = tablestyle;

            // Modules with sub-tables get an outer single-cell table. After it is written the
            // width is forced to 100, so every inner sub-table fills that cell at 100%.
            if (m_InputCtrlSets != null && m_InputCtrlSets.m_HasSubtable)
			{
				m_HTMLString.Append("<table");
                if (m_TableStyle != null)
                {
                    m_HTMLString.Append(" class=\"");
                    m_HTMLString.Append(m_TableStyle);
                    m_HTMLString.Append("\" border=\"0\"");
                }
                else
                    m_HTMLString.Append(" class=\"borderlessbox\"");

				m_HTMLString.Append(" cellpadding=\"0\" cellspacing=\"0\" width=\"");
				m_HTMLString.Append(m_Width);
				if (m_Width <= 100)
					m_HTMLString.Append("%");
				m_HTMLString.Append("\">\n");
				m_HTMLString.Append("<tr><td>\n");
				
				m_Width = 100;
			}

            // In rounded mode the style block and box top are written now, and GetHTMLString
            // writes the matching bottom.
            if (m_DisplayStyle == TABLESTYLE.ROUNDEDCORNERS)
            {
                m_HTMLString.Append(m_ThisPage.BuildStyleHTML(m_BaseColor, m_OddColor));
                m_ThisPage.BuildTableBoxTop(m_HTMLString, m_TableTitle, m_BaseColor, m_Width, null);
            }
            // Opens the first buffered sub-table with the current column count and interior
            // border.
            StartNewSubTable(m_MaxColumn, null, m_InteriorBorder, null, null);
		}

        public void BuildDisplayTable(string tablestyle)
        {
            BuildDisplayTable(tablestyle, null);
        }
        /// <summary>
        /// Display counterpart of BuildEditTable: no form is started, and ClassName, when given,
        /// goes onto a styleless table tag. Unlike the edit path, the table style is taken only in
        /// styleless mode.
        /// </summary>
        public void BuildDisplayTable(string tablestyle, string ClassName)
        {
            if (m_HasVisibilityBar)
                DisplayVisibilityBar(m_Width, m_FormName + "_Div", true);
            if (m_DisplayStyle == TABLESTYLE.ROUNDEDCORNERS)
            {
                m_HTMLString.Append(m_ThisPage.BuildStyleHTML(m_BaseColor, m_OddColor));
                m_ThisPage.BuildTableBoxTop(m_HTMLString, m_TableTitle, m_BaseColor, m_Width, null);
            }

            if (m_Styleless)
                m_TableStyle = tablestyle;

            StartNewSubTable(m_MaxColumn, null, m_InteriorBorder, null, ClassName);
        }

        /// <summary>
        /// Number of entries in the open row, or -1 when no row is open. Spanning cells add empty
        /// placeholder entries, so this counts occupied column slots: a title cell plus a content
        /// cell with colspan 3 counts 4.
        /// </summary>
        int ColumnIndex
        {
            get
            {
                if (m_CurrentLine == null)
                    return -1;
                return m_CurrentLine.Count;
            }
        }
		/// <summary>
		/// Commits the open row to the sub-table buffer and drops empty rows. With AutoFill the row
		/// is padded first, and if no column count is set yet, the first committed row's width
		/// becomes m_MaxColumn.
		/// </summary>
		public void CloseRow()
		{
			if (m_CurrentLine != null && m_CurrentLine.Count > 0)
			{
				if (m_AutoFill)
					FillRow();
				if (m_MaxColumn == 0)
					m_MaxColumn = ColumnIndex;

				m_LineObjectList.Add(m_CurrentLine);
			}
			m_CurrentLine = null;
		}
        /// <summary>
        /// Ends the current row and opens a fresh, empty one; an empty row left open is later
        /// dropped by CloseRow.
        /// </summary>
        public void NewLine()
        {
            CloseRow();
            StartNewLine();
        }

        /// <summary>
        /// Rows started so far, used to alternate the row classes: the first row (0) is even, the
        /// second odd.
        /// </summary>
        int m_ContentLineCount = 0;
		/// <summary>
		/// Opens a new row. In styleless mode, while thead is open, starting a row closes it and
		/// opens tbody, so only the first row sits in the header. In styled mode the tr tag carries
		/// the even/odd class when m_OddColor is set and a height when m_Height is non-zero.
		/// </summary>
		public void StartNewLine()
		{
			if (m_HeaderStatus == OPENCLOSE.OPEN && m_Styleless)
			{
				m_HeaderStatus = OPENCLOSE.CLOSE;
				m_HTMLString.Append("</thead>\n");
                m_HTMLString.Append("<tbody>\n");
			}
			StringBuilder linestring = new StringBuilder();
            
            if (m_Styleless)
            {
                linestring.Append(@"<tr>");
            }
            else
            {
                linestring.Append(@"<tr");
                if (m_OddColor != null)
                {
                    if (m_ContentLineCount % 2 == 0)
                        linestring.Append(" class=' table-row-even'");
                    else
                        linestring.Append(" class=' table-row-odd'");
                }
                if (m_Height != 0)
                {
                    linestring.Append(" height=");
                    linestring.Append(m_Height);
                }
                linestring.Append(">\n");
            }
            m_ContentLineCount++;

			// Commits a row that still holds cells before replacing it, so those cells are kept.
			if (CurrentRowCellCount > 0)
				CloseRow();

			m_CurrentLine = new TDList(linestring.ToString());
		}
		
		/// <summary>
		/// Styled-only spacer: ends the buffered sub-table, writes a separate one-cell table of the
		/// given height, then reopens a sub-table; passing 0 columns keeps the current m_MaxColumn.
		/// </summary>
		public void ShowLineSpace(int height, string color)
		{
			if (m_Styleless)
				return;

			CloseSubTable();

			m_HTMLString.Append("<table cellpadding=\"0\" cellspacing=\"0\" width=\"100%\" border=\"0\">\n");
			m_HTMLString.Append(@"<tr><td height='");
			m_HTMLString.Append(height);
			if (color != null)
			{
				m_HTMLString.Append(@"' bgColor='");
				m_HTMLString.Append(color);
			}
			m_HTMLString.Append("'><img src='images/pixel.gif' WIDTH='1' HEIGHT='1'></td></tr>\n");
			m_HTMLString.Append("</table>\n");
			StartNewSubTable(0, null, m_InteriorBorder, null, null);

		}

		/// <summary>
		/// Styled-only spacer row inside the current sub-table; colspan 0 means full width, and a
		/// span of 1 omits the attribute.
		/// </summary>
		public void ShowLineSpace(int height, int colspan, string color)
		{
			if (m_Styleless)
				return;
			CloseRow();
			if (colspan == 0) colspan = m_MaxColumn;

			StringBuilder linestring = new StringBuilder();

			linestring.Append(@"<tr><td height='");
			linestring.Append(height);
			if (colspan > 1)
			{
				linestring.Append(@"' colspan='");
				linestring.Append(colspan);
			}
			if (color != null)
			{
				linestring.Append(@"' bgColor='");
				linestring.Append(color);
			}
			linestring.Append("'><img src='images/pixel.gif' WIDTH='1' HEIGHT='1'></td></tr>\n");
			m_LineObjectList.AddLineObject(linestring);
		}
        /// <summary>
        /// Adds a full-width free-text row. It is stored as a finished line object rather than a
        /// row of cells, so it bypasses AutoFill and column counting.
        /// </summary>
        public void BuildNotes(string txt, int height, string color, string align)
        {
            CloseRow();

            StringBuilder linestring = new StringBuilder();
            linestring.Append("<tr><td height='");
            linestring.Append(height);
            if (m_MaxColumn > 1)
            {
                linestring.Append(@"' colspan='");
                linestring.Append(m_MaxColumn);
            }
            if (color != null)
            {
                linestring.Append(@"' bgColor='");
                linestring.Append(color);
            }
            linestring.Append(@"' align='");
            linestring.Append(align);
            linestring.Append(@"'>");
            linestring.Append(txt);
            linestring.Append("</td></tr>\n");
            m_LineObjectList.AddLineObject(linestring);

        }
		/// <summary>
		/// In rounded-corner mode, the first sub-header of a sub-table becomes its box title and
		/// emits no row. Later ones, and all of them in other modes, become a full-width SubHeader1
		/// row.
		/// </summary>
		public void BuildSubHeader(string txt, int height, string align)
		{
            if (m_DisplayStyle == TABLESTYLE.ROUNDEDCORNERS && m_SubTableTitle == null)
            {
                m_SubTableTitle = txt;
                return;
            }
			CloseRow();

			StringBuilder linestring = new StringBuilder();
			linestring.Append(@"<tr><td class=""SubHeader1"" height='");
			linestring.Append(height);
			if (m_MaxColumn > 1)
			{
				linestring.Append(@"' colspan='");
				linestring.Append(m_MaxColumn);
			}
			linestring.Append(@"' align='");
			linestring.Append(align);
			linestring.Append(@"'>");
			linestring.Append(txt);
			linestring.Append("</td></tr>\n");
			m_LineObjectList.AddLineObject(linestring);
		}
		/// <summary>
		/// Variant with an optional background colour and no rounded-corner capture.
		/// </summary>
		public void BuildSubHeader(string txt, int height, string color, string align)
		{
			CloseRow();

			StringBuilder linestring = new StringBuilder();
			linestring.Append(@"<tr><td height='");
			linestring.Append(height);
			if (m_MaxColumn > 1)
			{
				linestring.Append(@"' colspan='");
				linestring.Append(m_MaxColumn);
			}
			if (color != null)
			{
				linestring.Append(@"' bgColor='");
				linestring.Append(color);
			}
			linestring.Append(@"' align='");
			linestring.Append(align);
			linestring.Append(@"'>");
			linestring.Append(txt);
			linestring.Append("</td></tr>\n");
			m_LineObjectList.AddLineObject(linestring);
		}
		/// <summary>
		/// Formats the content with string.Format before building a title/content pair.
		/// </summary>
		public void FormatTableItem(string name, int colspan, string format, params object[] args)
		{
			BuildTableItem(name, colspan, string.Format(format, args), null);
		}
		public void BuildTableItem(string name, int colspan, string item)
		{
			BuildTableItem(name, colspan, item, null);
		}

		/// <summary>
		/// Two-cell row: a header cell and a content cell spanning the remaining columns, so
		/// m_MaxColumn 4 gives colspan 3. The class defaults to DataNote.
		/// </summary>
		public void BuildTableRow(string header, string item, string Classname)
		{
            if (string.IsNullOrEmpty(Classname))
                Classname = "DataNote";
            CloseRow();

			m_LineObjectList.AddLineObject("<tr><td>&nbsp;" + header + @"</td><td class=""" + Classname + @""" colspan='" 
				+ (m_MaxColumn - 1).ToString() + @"'>" + item + @"</td></tr>");
		}
        /// <summary>
        /// Single cell spanning all m_MaxColumn columns, with the class defaulting to DataNote.
        /// </summary>
        public void BuildTableRow(string item, string Classname)
        {
            if (string.IsNullOrEmpty(Classname))
                Classname = "DataNote";
            CloseRow();
            m_LineObjectList.AddLineObject(@"<tr><td class=""" + Classname + @""" colspan='" + m_MaxColumn.ToString() + @"'>" + item + @"</td></tr>");
        }
		/// <summary>
		/// Adds a pre-built row string to the sub-table buffer; the caller supplies the full tr
		/// markup.
		/// </summary>
		public void AddLineObject(string item)
		{
			m_LineObjectList.AddLineObject(item);
		}

		/// <summary>
		/// Uses the m_StyleCtrl entry for the current column when there is one, otherwise the
		/// content width times colspan. With 4 columns the content width is 35, so colspan 2 gives
		/// 70 (written as 70%) and colspan 3 gives 105 (written as 105px).
		/// </summary>
		void ApplyContentCellStyle(StringBuilder HTMLString, int colspan)
		{
			if (m_StyleCtrl != null && ColumnIndex >= 0 && m_StyleCtrl.Length > ColumnIndex)
				ApplyCellStyle(HTMLString, m_StyleCtrl[ColumnIndex]);
			else
				ApplyCellStyle(HTMLString, m_ContentCellWidth * colspan);
		}
		/// <summary>
		/// Same selection for title cells, falling back to m_TitleCellWidth.
		/// </summary>
		void ApplyTitleCellStyle(StringBuilder HTMLString)
		{
			if (m_StyleCtrl != null && ColumnIndex >= 0 && m_StyleCtrl.Length > ColumnIndex)
				ApplyCellStyle(HTMLString, m_StyleCtrl[ColumnIndex]);
			else
				ApplyCellStyle(HTMLString, m_TitleCellWidth);
		}
		/// <summary>
		/// A style entry with % after its first character becomes an HTML width attribute ("30%"
		/// gives width="30%"). Anything else is treated as a pixel count, so "120" becomes WIDTH:
		/// 120px.
		/// </summary>
		void ApplyCellStyle(StringBuilder HTMLString, string styletext)
		{
			if (styletext.IndexOf("%") > 0)
			{
				HTMLString.Append(" width=\"");
				HTMLString.Append(styletext);
				HTMLString.Append('\"');
			}
			else
			{
				HTMLString.Append(" style=\"WIDTH: ");
				HTMLString.Append(styletext);
				HTMLString.Append("px;\"");
			}
		}
		/// <summary>
		/// Zero means no width. Values below 100 are percentages and 100 or more are pixels, so 15
		/// gives width="15%" and 150 gives WIDTH: 150px.
		/// </summary>
		void ApplyCellStyle(StringBuilder HTMLString, int width)
		{
			if (width == 0)
				return;
			if (width < 100)
			{
				HTMLString.Append(" width=\"");
				HTMLString.Append(width);
				HTMLString.Append('%');
				HTMLString.Append('\"');
			}
			else
			{
				if (width > 0)
				{
					HTMLString.Append(" style=\"WIDTH: ");
					HTMLString.Append(width);
					HTMLString.Append("px;\"");
				}
			}
		}

        /// <summary>
        /// Default title/content pair that follows the builder's multi-line setting.
        /// </summary>
        public void BuildTableItem(string name, int colspan, string item, string align)
        {
            BuildTableItem(name, colspan, item, align, null, this.m_ContentAllowMultiLine);
        }
        /// <summary>
        /// Description text in a desctext cell that never wraps.
        /// </summary>
        public void BuildTableDescText(string name, int colspan, string item)
        {
            BuildTableItem(name, colspan, item, null, "desctext", false);
        }
		/// <summary>
		/// Core title/content builder. It adds the title cell, then the content cell, then
		/// colspan-1 empty placeholders so ColumnIndex stays in step with the columns covered. The
		/// title style is chosen before the title is added and the content style after, so each
		/// picks its own m_StyleCtrl entry.
		/// </summary>
		public void BuildTableItem(string name, int colspan, string item, string align, string cellcalss, bool multiline)
		{
			if (m_CurrentLine == null)
				StartNewLine();

			StringBuilder linestring = new StringBuilder();
			linestring.Append("<td");
			if (!string.IsNullOrEmpty(m_StyleTitle))
			{
				linestring.Append(" class=\"");
				linestring.Append(m_StyleTitle);
				linestring.Append("\"");
			}
			ApplyTitleCellStyle(linestring);
			if (m_ItemNameRightAlign)
				linestring.Append(" align=\"Right\"");
			linestring.Append(m_Nowrap);
			linestring.Append(">&nbsp;");
			linestring.Append(name);
			linestring.Append("</td>\n");
			m_CurrentLine.Add(linestring.ToString());
			linestring.Length = 0;

            // The content class comes from the explicit cell class first, then m_StyleContent.
            linestring.Append("<td");
            if (!string.IsNullOrEmpty(cellcalss))
            {
                linestring.AppendFormat(" class=\"{0}\"", cellcalss);
            }
            else if (!string.IsNullOrEmpty(m_StyleContent))
            {
                linestring.AppendFormat(" class=\"{0}\"", m_StyleContent);
            }

            if (colspan > 1)
			{
				linestring.AppendFormat(" colspan=\"{0}\"",colspan);
			}
			ApplyContentCellStyle(linestring, colspan);
			if (!string.IsNullOrEmpty(align))
			{
                linestring.AppendFormat(" align=\"{0}\"", align);
			}
			if (!multiline)
				linestring.Append(this.m_Nowrap);

			// The id is m_IDPrefix plus the item name with punctuation and spaces removed by
			// WebPageLib.
			if (m_EnableTagID)
			{
				linestring.Append(" id=\"");
				linestring.Append(m_IDPrefix);
				linestring.Append(WebPageLib.RemovePunctuationAndSpace(name));
				linestring.Append('\"');
			}
			linestring.Append(m_DefaultValign);
			linestring.Append(">");
            // Plain text gets a trailing &nbsp;, markup (anything containing '<') is left as is,
            // and null becomes &nbsp;.
            if (item!=null)
                {
                    linestring.Append(item);
                    if (item.IndexOf("<") < 0)
                    linestring.Append("&nbsp;");
               }
            else
                linestring.Append("&nbsp;");


			linestring.Append("</td>\n");

			m_CurrentLine.Add(linestring.ToString());

			for (; colspan > 1; colspan--)
				m_CurrentLine.Add("");
		}
		/// <summary>
		/// The shorter BuildTableTD overloads pass null or zero for class, spans, width and
		/// alignment, which the main overload treats as absent.
		/// </summary>
		public void FormatTableTD(string fmt, params object[] val)
		{
			BuildTableTD(null, 0,0,0, null, string.Format(fmt, val), null);
		}
		public void BuildTableTD(string item)
		{
			BuildTableTD(null, 0,0,0,null,item, null);
		}
		public void BuildTableTD(string stylename, int colspan, string align, string item)
		{
			BuildTableTD(stylename, colspan,0, 0, align, item, null);
		}

		public void BuildTableTD(string stylename, int colspan, int width, string align, string item)
		{
			if (ColumnIndex<0)
				StartNewLine();
			BuildTableTD(stylename, colspan,0, width, align, item, null);
		}
		/// <summary>
		/// Same as the main overload with no vertical alignment.
		/// </summary>
		public void BuildTableTD(string stylename, int colspan, int rowspan, int width, string align, string item, string styleinfo)
		{
            BuildTableTD(stylename, colspan, rowspan, width, align, null, item, styleinfo);
		}

        /// <summary>
        /// Builds one general cell. Spans of 1 or less add no attribute, and width goes through the
        /// per-column style when the current column has one. styleinfo is appended raw;
        /// EditorBuilder uses it for id and display strings. Empty or null content becomes
        /// &amp;nbsp;, and colspan placeholders follow as in BuildTableItem.
        /// </summary>
        public void BuildTableTD(string stylename, int colspan, int rowspan, int width, string align, string valign, string item, string styleinfo)
        {
            if (m_CurrentLine == null)
                StartNewLine();

            StringBuilder linestring = new StringBuilder();
            linestring.Append("<td");
            if (!string.IsNullOrEmpty(stylename))
            {
                linestring.Append(" class=\"");
                linestring.Append(stylename);
                linestring.Append('\"');
            }

            if (colspan > 1)
            {
                linestring.Append(" colspan=\"");
                linestring.Append(colspan);
                linestring.Append('\"');
            }
            if (rowspan > 1)
            {
                linestring.Append(" rowspan=\"");
                linestring.Append(rowspan);
                linestring.Append('\"');
            }

            if (m_StyleCtrl != null && ColumnIndex >= 0 && m_StyleCtrl.Length > ColumnIndex)
                ApplyCellStyle(linestring, m_StyleCtrl[ColumnIndex]);
            else
                ApplyCellStyle(linestring, width);


            if (align != null)
            {
                linestring.Append(" align=\"");
                linestring.Append(align);
                linestring.Append('\"');
            }
            if (valign != null)
            {
                linestring.Append(" valign=\"");
                linestring.Append(valign);
                linestring.Append('\"');
            }
            // Unlike BuildTableItem, wrapping here follows only m_ContentAllowMultiLine.
            if (!m_ContentAllowMultiLine)
                linestring.Append(m_Nowrap);
            if (styleinfo != null)
            {
                linestring.Append(' ');
                linestring.Append(styleinfo);
            }

            linestring.Append(">");

            if (item == null || item.Length == 0)
                linestring.Append("&nbsp;");
            else
                linestring.Append(item);

            linestring.Append("</td>\n");

            m_CurrentLine.Add(linestring.ToString());
            for (; colspan > 1; colspan--)
                m_CurrentLine.Add("");
        }
        /// <summary>
        /// Cell with a background colour; the content is appended as given, with no &amp;nbsp; for
        /// empty content.
        /// </summary>
        public void BuildTableColorTD(string color, int colspan, string align, string item)
		{
			if (m_CurrentLine == null)
				StartNewLine();

			StringBuilder linestring = new StringBuilder();
			linestring.Append("<td bgcolor=\"");
			linestring.Append(color);
			linestring.Append('\"');

			if (colspan > 1)
			{
				linestring.Append(" colspan=\"");
				linestring.Append(colspan);
				linestring.Append('\"');
			}
			if (align != null)
			{
				linestring.Append(" align=\"");
				linestring.Append(align);
				linestring.Append('\"');
			}
			linestring.Append(">");

			linestring.Append(item);


			linestring.Append("</td>\n");
			m_CurrentLine.Add(linestring.ToString());
			for (; colspan > 1; colspan--)
				m_CurrentLine.Add("");
		}
		/// <summary>
		/// Pads the open row to m_MaxColumn with one spanning empty cell plus placeholders. With 8
		/// columns and 5 used, len is 3: one td with colspan="3" and two placeholders bring the
		/// count to 8. Full or over-full rows are left alone.
		/// </summary>
		public void FillRow()
		{
			if (m_CurrentLine == null)
				return;

			int len = m_MaxColumn - ColumnIndex;
			if (len < 1)
				return;

			StringBuilder linestring = new StringBuilder();
			linestring.Append("<td");

			if (!string.IsNullOrEmpty(m_StyleContent))
			{
				linestring.Append(" class=\"");
				linestring.Append(m_StyleContent);
				linestring.Append("\"");
			}
			if (len > 0)
			{
				linestring.Append(" colspan=\"");
				linestring.Append(len);
				linestring.Append("\"");
			}

			linestring.Append(">&nbsp;</td>\n");
			m_CurrentLine.Add(linestring.ToString());
			for (; len > 1; len--)
				m_CurrentLine.Add("");
		}
		/// <summary>
		/// Empty title/content pair without a span.
		/// </summary>
		public void BuildEmptyCell()
		{
			BuildEmptyCell(0);
		}
		/// <summary>
		/// The title and content cells are added as one list entry, so the pair advances
		/// ColumnIndex by one plus colspan-1 placeholders, whereas BuildTableItem counts them as
		/// two.
		/// </summary>
		public void BuildEmptyCell(int colspan)
		{
			if (m_CurrentLine == null)
				StartNewLine();

			StringBuilder linestring = new StringBuilder();

			linestring.Append("<td");
			if (!this.m_Styleless && !string.IsNullOrEmpty(m_StyleTitle))
			{
				linestring.Append(" class=\"");
				linestring.Append(m_StyleTitle);
				linestring.Append("\"");
			}
			linestring.Append(">&nbsp;</td>\n");

			linestring.Append("<td");
			if (!string.IsNullOrEmpty(m_StyleContent))
			{
				linestring.Append(" class=\"");
				linestring.Append(m_StyleContent);
				linestring.Append("\"");
			}

			if (colspan > 1)
			{
				linestring.Append(" colspan=\"");
				linestring.Append(colspan);
				linestring.Append("\"");
			}

			linestring.Append(">&nbsp;</td>\n");
			m_CurrentLine.Add(linestring.ToString());
			for (; colspan > 1; colspan--)
				m_CurrentLine.Add("");
		}
		/// <summary>
		/// Title/content pair with an explicit title width. As in BuildEmptyCell, the pair is
		/// stored as one entry, and the width is written as given, without the percent or pixel
		/// rule.
		/// </summary>
		public void BuildTableItem(string name, int width, int colspan, string item)
		{
			if (m_CurrentLine == null)
				StartNewLine();

			StringBuilder linestring = new StringBuilder();

			linestring.Append("<td");
			if (!this.m_Styleless && !string.IsNullOrEmpty(m_StyleTitle))
			{
				linestring.Append(" class=\"");
				linestring.Append(m_StyleTitle);
				linestring.Append("\"");
			}
			linestring.Append(" width=\"");
			linestring.Append(width);
			linestring.AppendFormat(@""" {0}>&nbsp;", this.m_Nowrap);
			linestring.Append(name);
			linestring.Append("&nbsp;</td>\n");

			linestring.Append("<td");
			if (!this.m_Styleless && !string.IsNullOrEmpty(m_StyleContent))
			{
				linestring.Append(" class=\"");
				linestring.Append(m_StyleContent);
				linestring.Append("\"");
			}

			if (colspan > 1)
			{
				linestring.Append(" colspan=\"");
				linestring.Append(colspan);
				linestring.Append("\"");
			}

			linestring.Append(">");
			linestring.Append(item);
			linestring.Append("&nbsp;</td>\n");
			m_CurrentLine.Add(linestring.ToString());
			for (; colspan > 1; colspan--)
				m_CurrentLine.Add("");
		}

		/// <summary>
		/// Begins the edit form in a separate buffer, m_FormString, which GetHTMLString later wraps
		/// around all table output. Outside edit mode it returns at once and no form is produced.
		/// </summary>
		public void StartUserInputForm(WebPageLib page, string job, PageAttribute PageState, string query)
		{
			if (!IsEditMode())
				return;

			page.m_HasForm = true;
			m_StartEditForm = true;
			m_FormString = new StringBuilder();

			// Styleless forms post to the page GUID and carry the Ajax job as hidden fields. The
			// form id defaults to AjaxForm_ plus the form id and is recorded as the page's last
			// form.
			if (m_Styleless)
			{
				if (string.IsNullOrEmpty(m_FormName))
					m_FormName = "AjaxForm_" + PageState.FormID.ToString();
				m_FormString.AppendFormat("\n<form id=\"{0}\" method=\"post\" action=\"{1}\">\n", m_FormName, PageState.PageGUID);
				if (m_ajaxAgr != null)
				{
					this.ShowHiddenField("_9JobID", (int)m_ajaxAgr.AjaxJob);
					if (m_ThisPage.AjaxContent != null)
						this.ShowHiddenField("_9OriginalAjaxIndex", m_ThisPage.AjaxContent.OriginalAjaxIndex);
				}

				if (!string.IsNullOrEmpty(job))
					ShowHiddenField("_9job", job);
				m_ThisPage.LastFormId = m_FormName;
			}
			else
			{
				// Styled forms post to the script with the job and query in the URL: script
				// page.aspx, job Save and query a=1 give page.aspx?Job=Save&a=1, and with no job
				// the query follows ? directly.
				m_FormString.Append("\n<form action=\"");
				m_FormString.Append(page.ScriptName);
				m_FormString.Append("?");
				if (!string.IsNullOrEmpty(job))
				{
					m_FormString.Append("Job=");
					m_FormString.Append(job);
					if (!string.IsNullOrEmpty(query))
					{
						m_FormString.Append("&");
						m_FormString.Append(query);
					}
				}
				else if (!string.IsNullOrEmpty(query))
				{
					if (!string.IsNullOrEmpty(job))
						m_FormString.Append("&");
					m_FormString.Append(query);
				}

				m_FormString.AppendFormat("\" method=\"post\" name=\"{0}\"", m_FormName);
				m_FormString.Append(@"onsubmit=""return SubmitValidation(this);""");
				if (m_PassEnterfoeSubmit)
					m_FormString.Append(@" onKeyPress=""return OnFormSubmitEvent(event);""");
				m_FormString.Append(" id=\"AjaxForm\">\n");

				// The page state is tied to the current record before its GUID is written as
				// _9State.
				PageState.ObjectID = CurrentDataSet.RecordID;
				m_FormString.AppendFormat("<input type=\"hidden\" name=\"_9State\"   value=\"{0}\">\n", PageState.PageGUID);
			}
			// Fields common to both modes: record id, page offset and, when a module is set, its
			// name and id.
			m_FormString.AppendFormat("<input type=\"hidden\" name=\"RecordID\"     value=\"{0}\">\n", CurrentDataSet.RecordID);
			m_FormString.AppendFormat("<input type=\"hidden\" name=\"_9off\"     value=\"{0}\">\n", page.Offset);
			if (m_InputCtrlSets != null)
			{
				m_FormString.AppendFormat("<input type=\"hidden\" name=\"_9InputCtrl\"     value=\"{0}\">\n", m_InputCtrlSets.ModuleName);
				m_FormString.AppendFormat("<input type=\"hidden\" name=\"ModuleID\"     value=\"{0}\">\n", m_InputCtrlSets.m_ModuleID);
			}

			// Styleless forms add library, holder and flag fields, plus checkbox bits for Options
			// when the query contains it. Styled forms add submit, source, user, position,
			// signature, in-frame and form-id fields.
			if (m_Styleless)
			{
				this.ShowHiddenField("LibraryID", page.GetCurrentLibraryID());
				this.ShowHiddenField("_9Holder", page.GetHTMLHolder());
				this.ShowHiddenField("_9Flags", page.GetPageFlags());
				if (m_ThisPage.m_QueryRS.ItemExist("Options"))
					InitCheckBoxBit("Options");
			}
			else
			{
				ShowHiddenField("_9SubmitID", m_ThisPage.SubmitID);

				m_FormString.AppendFormat("<input type=\"hidden\" name=\"_9source\"     value=\"{0}\">\n", page.SourceName);
				m_FormString.AppendFormat("<input type=\"hidden\" name=\"_9ReLoginID\"  value=\"{0}\">\n", page.m_CurrentUser.m_USERID);
				m_FormString.AppendFormat("<input type=\"hidden\" name=\"_9code\"       value=\"{0}\">\n", page.PositionBuild());
				m_FormString.AppendFormat("<input type=\"hidden\" name=\"_9Signature\"  value=\"{0}\">\n", page.GetSubmitSignature());

				if (page.m_Inframe)
					m_FormString.Append("<input type=\"hidden\" name=\"_9Inframe\"\t  value=\"yes\">\n");
				if (PageState.FormID > 0)
					ShowHiddenField("_9FormID", (int)PageState.FormID);
			}
		}
		/// <summary>
		/// Adds a formatted raw string to the open row. Unlike the other builders it does not start
		/// a row, so one must already be open.
		/// </summary>
		public void FormatTD(string format, params object[] args)
		{
			m_CurrentLine.Add(string.Format(format, args));
		}
		public void BuildButton(string txt, string link, string align)
		{
			BuildButton(txt, 0, link, align);
		}
		/// <summary>
		/// Buttons go into the command panel, which the first call opens. Styleless buttons are
		/// button elements whose onclick is the link; styled ones come from
		/// WebPageLib.ButtonBuilder with the given size.
		/// </summary>
		public void BuildButton(string text, int size, string link, string align)
		{
			if (!m_HasSrartCommandLine) 
				StartCommandLine();
			if (m_CurrentLine == null)
				StartNewLine();

			if (m_Styleless)
			{
				if (string.IsNullOrEmpty(align))
					m_CurrentLine.Add(string.Format("<td><button type=\"button\" class=\"button-normal\" onclick=\"{0}\">{1}</button></td>\n", link, text));
				else
					m_CurrentLine.Add(string.Format("<td align=\"{2}\"><button type=\"button\" class=\"button-normal\" onclick=\"{0}\">{1}</button></td>\n", link, text, align));
				return;
			}

			StringBuilder linestring = new StringBuilder();
			linestring.Append(@"<td");
			if (align != null)
			{
				linestring.Append(" align=\"");
				linestring.Append(align);
				linestring.Append('\"');
			}
			linestring.Append(m_DefaultNowrap);
			linestring.Append(">");
			linestring.Append(WebPageLib.ButtonBuilder(link, text, size));
			linestring.Append("</td>\n");
			m_CurrentLine.Add(linestring.ToString());
		}
		/// <summary>
		/// Image link cell; the image name is a path under images/.
		/// </summary>
		public void BuildImageCommand(string imagename, string link, string align)
		{
			if (m_CurrentLine == null)
				StartNewLine();

			StringBuilder linestring = new StringBuilder();
			linestring.Append(@"<td");
			if (align != null)
			{
				linestring.Append(" align=\"");
				linestring.Append(align);
				linestring.Append('\"');
			}
			linestring.Append(m_DefaultNowrap);
			linestring.Append(@"><a HREF=""");
			linestring.Append(link);
			linestring.Append(@"""><img src='images/");
			linestring.Append(imagename);
			linestring.Append("' border='0'></a>\n");

			linestring.Append("</td>\n");
			m_CurrentLine.Add(linestring.ToString());
		}
		/// <summary>
		/// Command cell: plain text when no link is given, otherwise an anchor followed by
		/// &amp;nbsp;.
		/// </summary>
		public void BuildCommand(string txt, string link, string align)
		{
			if (m_CurrentLine == null)
				StartNewLine();

			StringBuilder linestring = new StringBuilder();
			linestring.Append(@"<td");
			if (align != null)
			{
				linestring.Append(" align=\"");
				linestring.Append(align);
				linestring.Append('\"');
			}
			linestring.Append(m_DefaultNowrap);
			linestring.Append(">");

			if (string.IsNullOrEmpty(link))
			{
				linestring.Append(txt);
			}
			else
			{
				linestring.Append(@"<a HREF=""");
				linestring.Append(link);
				linestring.Append("\">");
				linestring.Append(txt);
				linestring.Append("</a>&nbsp;\n");
			}

			linestring.Append("</td>\n");
			m_CurrentLine.Add(linestring.ToString());
		}
		/// <summary>
		/// Plain submit input inside a cell.
		/// </summary>
		public void BuildSubmitButton(string name, string txt, string align)
		{
			if (m_CurrentLine == null)
				StartNewLine();

			StringBuilder linestring = new StringBuilder();
			linestring.Append(@"<td");
			if (align != null)
			{
				linestring.Append(" align=\"");
				linestring.Append(align);
				linestring.Append('\"');
			}
			linestring.Append(m_DefaultNowrap);
			linestring.Append(@">&nbsp;<input type='submit' name='");
			linestring.Append(name);
			linestring.Append(@"' value='");
			linestring.Append(txt);
			linestring.Append("'></td>\n");
			m_CurrentLine.Add(linestring.ToString());
		}
		/// <summary>
		/// Button input that runs the given JavaScript; a size above 0 sets a pixel width.
		/// </summary>
		public void BuildSubmitButton(string name, string txt, int colspan, string align, string javafun, int size)
		{
			if (m_CurrentLine == null)
				StartNewLine();

			StringBuilder linestring = new StringBuilder();

			linestring.Append("<td");
			if (colspan > 1)
			{
				linestring.Append(" colspan=\"");
				linestring.Append(colspan);
				linestring.Append('\"');
			}
			if (align != null)
			{
				linestring.Append(" align=\"");
				linestring.Append(align);
				linestring.Append('\"');
			}
			linestring.Append(m_DefaultNowrap);
			linestring.Append(@"><input type=""button"" name=""");
			linestring.Append(name);
			linestring.Append(@""" value=""");
			linestring.Append(txt);
			linestring.Append(@""" onclick=""javascript:");
			linestring.Append(javafun);
			linestring.Append('\"');
			if (size > 0)
			{
				linestring.Append(" style=\"WIDTH: ");
				linestring.Append(size);
				linestring.Append("px;\"");
			}

			linestring.Append("></td>\n");
			m_CurrentLine.Add(linestring.ToString());
			for (; colspan > 1; colspan--)
				m_CurrentLine.Add("");
		}
		/// <summary>
		/// Save or Modify button depending on edit mode.
		/// </summary>
		public void BuildSaveButton()
		{
			BuildSaveButton(IsEditMode());
		}
		/// <summary>
		/// Opens the one-column commandpanel sub-table once; the started flag isn't cleared here,
		/// so later calls return immediately. m_InCommandLine stays set until CloseSubTable writes
		/// that panel.
		/// </summary>
		public void StartCommandLine()
		{
			if (m_HasSrartCommandLine)
				return;
			m_HasSrartCommandLine = true;
			StartNewSubTable(1, null, 0, null, "commandpanel");
			m_InCommandLine = true;
		}
		/// <summary>
		/// Save/Modify cell whose Modify link carries strCommand instead of the record id.
		/// </summary>
		public void BuildSaveButton(bool button, string ModifyURL, string strCommand)
		{
			if (!m_HasSrartCommandLine) 
				StartCommandLine();
			if (m_CurrentLine == null)
				StartNewLine();

			StringBuilder linestring = new StringBuilder();
			linestring.Append("<td align=\"left\" valign='top'>\n");
			if (button)
				ModifyOrSave(linestring, ModifyURL, strCommand);
			else
				linestring.Append("&nbsp;");
			linestring.Append("</td>\n");
			m_CurrentLine.Add(linestring.ToString());
		}
		public void BuildSaveButton(bool button)
		{
			BuildSaveButton(button, IsEditMode(), m_ScriptName);
		}
		/// <summary>
		/// Save/Modify cell; when button is false the cell holds only &amp;nbsp;.
		/// </summary>
		public void BuildSaveButton(bool button, bool bEdit, string ModifyURL)
		{
			if (!m_HasSrartCommandLine) 
				StartCommandLine();
			if (m_CurrentLine == null)
				StartNewLine();

			StringBuilder linestring = new StringBuilder();
            if (m_Styleless)
            {
                linestring.Append("<td>\n");

            }
            else
            {
                linestring.Append("<td align=\"left\" valign='top'>\n");
            }
			if (button)
				ModifyOrSave(bEdit, linestring, ModifyURL);
			else
			   {
                linestring.Append("&nbsp;");
            }
			linestring.Append("</td>\n");
			m_CurrentLine.Add(linestring.ToString());
		}
		/// <summary>
		/// Delete cell. Styleless mode renders a button with the page's delete link for the current
		/// record; styled mode renders a DeleteRecord JavaScript link to the script with Job=Delete
		/// and the record id.
		/// </summary>
		public void BuildDeleteButton(bool button)
		{
			StartCommandLine();
			if (m_CurrentLine == null)
				StartNewLine();

			StringBuilder linestring = new StringBuilder();
			linestring.Append("<td align=\"left\" valign='top'>\n");
			if (button)
			{
				if (m_Styleless)
				{
                    linestring.AppendFormat("<button type=\"button\" class=\"button-normal\" onclick=\"{0}\">删除</button>",
                        m_ThisPage.BuildDeleteLink("要删除该记录吗?", m_ThisPage.RecordID));
				}
				else
				{
					linestring.Append(@"<a href=""JavaScript:DeleteRecord('");
					linestring.Append(m_ScriptName);
					linestring.Append(@"?Job=Delete&DelRecordID=");
					linestring.Append(m_ThisPage.RecordID);
					linestring.Append(@"','");
					linestring.Append("要删除该记录吗?");
					linestring.Append(@"')""><img border=0 src='images/BtnDelete.gif' border='0'></a>&nbsp;&nbsp;&nbsp;&nbsp;");
				}
			}
			linestring.Append("</td>\n");
			m_CurrentLine.Add(linestring.ToString());
		}
        /// <summary>
        /// Opens a new commandpanel sub-table on every call (0 columns keeps the current count) and
        /// adds one button cell.
        /// </summary>
        public void BuildCommandButton(bool button, string url, string text, int len)
        {

            StartNewSubTable(0, null, 0, null, "commandpanel");
            if (m_CurrentLine == null)
                StartNewLine();

            StringBuilder linestring = new StringBuilder();
            linestring.Append("<td align=\"left\" valign='top'>\n");
            if (button)
                linestring.Append(WebPageLib.ButtonBuilder(url, text, len));

            else
                linestring.Append("&nbsp;");

            linestring.Append("</td>\n");
            m_CurrentLine.Add(linestring.ToString());
        }
		/// <summary>
		/// Flushes the buffered sub-table into HTMLString: stored table info, buffered lines, then
		/// closing tags. An empty buffer writes nothing, not even the stored table tag, so a styled
		/// sub-table with no rows leaves no markup. m_TotalLine accumulates the line count.
		/// </summary>
		public void BuildHTML(StringBuilder HTMLString)
		{
			int cnt = m_LineObjectList.GetLineCount();
			if (cnt == 0)
				return;
			m_TotalLine += cnt;
			HTMLString.Append(m_LineObjectList.m_TableInfo);
			m_LineObjectList.BuildHTML(HTMLString);
			if (m_Styleless)
				HTMLString.Append("</tbody>\n");
			HTMLString.Append("</table>\n");
			HTMLString.Append("\n");
		}
		/// <summary>
		/// Renders the current sub-table buffer into a new string instead of the main output.
		/// </summary>
		public string GetCurrentHTML()
		{
			StringBuilder HTMLString = new StringBuilder();
			BuildHTML(HTMLString);
			return HTMLString.ToString();
		}
		/// <summary>
		/// Ends the open row and writes the sub-table. In rounded mode, outside the command panel,
		/// it is rendered to a temporary buffer and wrapped in a box using m_SubTableTitle and
		/// m_SubTableStyle; StartNewSubTable clears those only after calling this.
		/// </summary>
		public void CloseSubTable()
		{
			CloseRow();
			if (m_LineObjectList.Count == 0)
				return;
			
			if (m_InCommandLine)
				BuildHTML(m_HTMLString);
            else if (m_DisplayStyle == TABLESTYLE.ROUNDEDCORNERS)
            {
                StringBuilder HTMLString = new StringBuilder();
                BuildHTML(HTMLString);
                if (HTMLString.Length > 0)
                    m_HTMLString.Append(m_ThisPage.BuildTableBoxHTML(m_SubTableTitle, HTMLString.ToString(), null, m_BaseColor, 100, m_SubTableStyle));
            }
			else
				BuildHTML(m_HTMLString);
			m_InCommandLine = false;
		}
		/// <summary>
		/// Closes the previous sub-table, then prepares the next. Styled mode stores the opening
		/// table tag, with txt before it, in the row buffer, so it is only written if rows follow.
		/// Styleless mode writes the table tag and thead or tbody at once. maxcol 0 keeps the
		/// current column count.
		/// </summary>
		public void StartNewSubTable(int maxcol, string txt, int border, string styleinfo, string ClassName)
		{
			CloseSubTable();

			StringBuilder tableinfo = new StringBuilder();
			if (txt != null)
				tableinfo.Append(txt);

            // Class order: an explicit ClassName, then table-editor in edit mode, then
            // m_TableStyleClass with m_TableStyle. Widths over 100 add a divW class carrying the
            // index DivWUtils returns for the width.
            if (m_Styleless)
            {
                if (!string.IsNullOrEmpty(ClassName))
                {
                    if (m_Width > 100)
                    {
                        int widx = DivWUtils.FindIndexLowerBound(m_Width);
                        m_HTMLString.AppendFormat("<table class=\"{0} divW{1}\">\n", ClassName, widx);
                    }
                    else
                    {
                        m_HTMLString.AppendFormat("<table class=\"{0}\">\n", ClassName);
                    }                    
                }
                else if (this.IsEditMode())
                {
                    if (m_Width > 100)
                    {
                        int widx = DivWUtils.FindIndexLowerBound(m_Width);
                        m_HTMLString.AppendFormat("<table class=\"table-editor {0} divW{1}\">\n", m_TableStyle, widx);
                    }
                    else
                    {
                        m_HTMLString.AppendFormat("<table class=\"table-editor {0}\">\n", m_TableStyle);
                    }
                }
                else
                {
                    if (m_Width > 100)
                    {
                        int widx = DivWUtils.FindIndexLowerBound(m_Width);
                        if (string.IsNullOrEmpty(m_TableStyleClass))
                        {
                            m_HTMLString.AppendFormat("<table class=\"{0} divW{1}\">\n", m_TableStyle, widx);
                        }
                        else
                        {
                            m_HTMLString.AppendFormat("<table class=\"{0} {1} divW{2}\">\n", m_TableStyleClass, m_TableStyle, widx);
                        }
                    }
                    else
                    {
                        if (string.IsNullOrEmpty(m_TableStyleClass))
                        {
                            m_HTMLString.AppendFormat("<table class=\"{0}\">\n", m_TableStyle);
                        }
                        else
                        {
                            m_HTMLString.AppendFormat("<table class=\"{0} {1}\">\n", m_TableStyleClass, m_TableStyle);
                        }
                    }
                }

                // While the header status is CLOSED the table opens thead; StartNewLine later sets
                // it to CLOSE, a different state, so later sub-tables open tbody.
                if (m_HeaderStatus == OPENCLOSE.CLOSED)
                {
                    m_HTMLString.Append("<thead>\n");
                    m_HeaderStatus = OPENCLOSE.OPEN;
                }
                else
                {
                    m_HTMLString.Append("<tbody>\n");
                }
            }
            else
            {

                tableinfo.Append(@"<table");
                if (m_TableStyle != null)
                {
                    tableinfo.Append(" class=\"");
                    tableinfo.Append(m_TableStyle);
                    tableinfo.Append("\"");
                    tableinfo.Append(" border=\"");
                    tableinfo.Append(border);
                    tableinfo.Append("\" bordercolor=\"#CDCDCD\" cellpadding=\"");
                }
                else if (border > 0)
                    tableinfo.AppendFormat(" class=\"borderbox\" border=\"{0}\" cellpadding=\"", border);
                else
                    tableinfo.Append(" class=\"borderlessbox\" border=\"0\" cellpadding=\"");

                // Rounded-corner boxes use cell padding 0 and other tables 2.
                if (m_DisplayStyle == TABLESTYLE.ROUNDEDCORNERS)
                    tableinfo.Append("0");
                else
                    tableinfo.Append("2");
                tableinfo.Append("\" cellspacing=\"0\" width=\"");
                tableinfo.Append(m_Width);
                if (m_Width <= 100)
                    tableinfo.Append(@"%");
                tableinfo.Append("\"");
                m_SubTableStyle = null;
                if (styleinfo != null)
                {
                    if (m_DisplayStyle == TABLESTYLE.ROUNDEDCORNERS)
                        m_SubTableStyle = styleinfo;
                    else
                    {
                        tableinfo.Append(" ");
                        tableinfo.Append(styleinfo);
                    }
                }

                tableinfo.Append(">\n");
            }
			m_LineObjectList.m_TableInfo = tableinfo.ToString();

			SetMaxColumn(maxcol);

			m_AutoFill	= true;
            m_SubTableTitle = null;
		}
        /// <summary>
        /// Finishes the output in reverse order of opening: last sub-table, rounded box bottom,
        /// outer wrapper, read-only reset, visibility DIV, and finally the form, which is placed
        /// around everything else.
        /// </summary>
        public override string GetHTMLString()
		{
			CloseSubTable();

            if (m_DisplayStyle == TABLESTYLE.ROUNDEDCORNERS)
                m_ThisPage.BuildTableBoxBottomS(m_HTMLString, null, this.m_BaseColor);

            if (m_InputCtrlSets != null && m_InputCtrlSets.m_HasSubtable)
			{
				m_HTMLString.Append("</td></tr>\n");
				if (m_Styleless)
					m_HTMLString.Append("</tbody>\n");
				m_HTMLString.Append("</table>\n");
				m_HTMLString.Append("\n");
			}
			EndReadOnlyMode();
			if (m_HasVisibilityBar)
				m_HTMLString.Append("</DIV>\n");

			if (m_FormString != null)
			{
				m_FormString.Append(m_HTMLString.ToString());
				m_FormString.Append("\n</form>\n\n");
				return m_FormString.ToString();
			}
			return m_HTMLString.ToString();
		}
		/// <summary>
		/// Writes the collapse bar (skipped when printing) and always opens the DIV it toggles,
		/// with id m_IDPrefix plus idtext and display:none when bshow is false. The caller must
		/// close the DIV; the bar's width comes from m_Width.
		/// </summary>
		public void DisplayVisibilityBar(int width, string idtext, bool bshow)
		{
			if (!m_ToPrinter)
			{
				m_HTMLString.Append(@"<table border=""0"" cellpadding=""0"" cellspacing=""0"" width=""");
				m_HTMLString.Append(m_Width);
				if (m_Width <= 100)
					m_HTMLString.Append(@"%");
				m_HTMLString.Append("\" bgcolor='#e0e0e0'>\n");

				m_HTMLString.Append("<tr>");
				m_HTMLString.Append("<td align='right'>");
				m_HTMLString.Append(@"<a href=""JavaScript:GroupCollapsing('");
				m_HTMLString.Append(m_IDPrefix);
				m_HTMLString.Append(idtext);
				m_HTMLString.Append(@"')"">");
				m_HTMLString.Append(@"<img id=""expand_");
				m_HTMLString.Append(m_IDPrefix);
				m_HTMLString.Append(idtext);
				m_HTMLString.Append(@""" border=""0"" src=""images/");
				if (!bshow)
					m_HTMLString.Append("plus");
				else
					m_HTMLString.Append("minus");
				m_HTMLString.Append("-expand.gif\">\n");
				m_HTMLString.Append("</a>\n");
				m_HTMLString.Append("</td>\n");
				m_HTMLString.Append("<td width=10>&nbsp;</td>\n");

				m_HTMLString.Append("</tr>");

				m_HTMLString.Append("</table>\n");
			}
			m_HTMLString.Append("<DIV id=");
			m_HTMLString.Append(m_IDPrefix);
			m_HTMLString.Append(idtext);
			m_HTMLString.Append("  style=display:");
			if (!bshow)
				m_HTMLString.Append("none");
			m_HTMLString.Append(">\n");
		}
		/// <summary>
		/// Starts a table group. A visible group (no :none in its style) in view mode with
		/// m_GroupVisibility gets a collapse bar; every other group gets a plain DIV carrying the
		/// style text. styleinfo must not be null.
		/// </summary>
		public void StartTableGroup(int maxcol, string idtext, string styleinfo)
		{
			CloseSubTable();
			if (styleinfo.IndexOf(":none") < 0 
				&& m_GroupVisibility 
				&& !IsEditMode())
				DisplayVisibilityBar(m_Width, idtext, true);
			else
			{
				m_HTMLString.Append("<DIV ");
				m_HTMLString.Append(styleinfo);
				m_HTMLString.Append(">\n");
			}

			StartNewSubTable(maxcol, null, m_InteriorBorder, null, null);

			SetMaxColumn(maxcol);
			m_AutoFill	= true;
		}
		/// <summary>
		/// Closes the group's sub-table and DIV, then opens a new sub-table with maxcol, where 0
		/// keeps the current count.
		/// </summary>
		public void EndingTableGroup(int maxcol)
		{
			CloseSubTable();
			m_HTMLString.Append("</DIV>\n\n");
			StartNewSubTable(maxcol, null, m_InteriorBorder, null, null);
		}
		public void ModifyOrSave(StringBuilder HTMLString)
		{
			ModifyOrSave(IsEditMode(), HTMLString, m_ScriptName);
		}
		/// <summary>
		/// Emits Save in edit mode and Modify otherwise. Styleless Save submits through
		/// SubmitAjaxForm with m_FormSubmitId, and Modify runs the page's Ajax edit command for the
		/// current record. Styled mode uses a submit button or a link to ModifyURL with the Edit
		/// job and record id.
		/// </summary>
		public void ModifyOrSave(bool bEdit, StringBuilder HTMLString, string ModifyURL)
		{
			if (m_Styleless)
			{
				if (bEdit)
                    HTMLString.AppendFormat("<button type=\"button\" class=\"button-normal\" onclick=\"javascript:SubmitAjaxForm(event, {0})\">保存</button>", m_FormSubmitId);
				else
					HTMLString.AppendFormat(@"<button type=""button"" class=""button-normal"" onclick=""{0}"">修改</button>", 
						m_ThisPage.AjaxContent.AjaxCmdUser(AJAXJOB.JobIDEdit, m_ThisPage.RecordID));
				return;
			}
			if (bEdit)
				HTMLString.Append(WebPageLib.SubmitButtonBuilder(null, m_ThisPage.PageLabelSave, 0, null));
			else
			{
				HTMLString.Append(WebPageLib.ButtonBuilder(
					m_ThisPage.URLBuilder(ModifyURL, "Edit", m_ThisPage.RecordID), m_ThisPage.PageLabelModify, 0));
			}
		}
		/// <summary>
		/// Centered submit cell in the command panel; styleless mode submits form 0 through
		/// SubmitAjaxForm.
		/// </summary>
		public void BuildSubmitButton(string buttontext)
		{
			if (!m_HasSrartCommandLine) 
				StartCommandLine();
			if (m_CurrentLine == null)
				StartNewLine();

			StringBuilder linestring = new StringBuilder();
			linestring.Append("<td align=\"center\" valign='top'>\n");
			if (this.m_Styleless)
				linestring.AppendFormat(@"<button type=""button"" class=""button-normal"" onclick=""javascript:SubmitAjaxForm(event,0);"">{0}</button>", buttontext);
			else
				linestring.Append(WebPageLib.SubmitButtonBuilder(null, buttontext, 0, null));
			linestring.Append("</td>\n");
			m_CurrentLine.Add(linestring.ToString());
		}
		/// <summary>
		/// Same as above, but the button runs the given command.
		/// </summary>
		public void BuildSubmitButton(string buttontext, string command)
		{
			if (!m_HasSrartCommandLine) 
				StartCommandLine();
			if (m_CurrentLine == null)
				StartNewLine();

			StringBuilder linestring = new StringBuilder();
			linestring.Append("<td align=\"center\" valign='top'>\n");
			if (this.m_Styleless)
				linestring.AppendFormat(@"<button type=""button"" class=""button-normal"" onclick=""{0}"">{1}</button>", command, buttontext);
			else
				linestring.Append(WebPageLib.SubmitButtonBuilder(null, buttontext, 0, command));
			linestring.Append("</td>\n");
			m_CurrentLine.Add(linestring.ToString());
		}
		/// <summary>
		/// Like the bool overload, but it reads edit mode itself and builds the Modify link with
		/// strCommand.
		/// </summary>
		public void ModifyOrSave(StringBuilder HTMLString, string ModifyURL, string strCommand)
		{
			if (m_Styleless)
			{
				if (IsEditMode())
					HTMLString.Append(@"<button type=""button"" class=""button-normal"" onclick=""javascript:SubmitAjaxForm(event,0);"">保存</button>");
				else
					HTMLString.AppendFormat(@"<button type=""button"" class=""button-normal"" onclick=""{0}"">修改</button>", 
						m_ThisPage.AjaxContent.AjaxCmdUser(AJAXJOB.JobIDEdit, m_ThisPage.RecordID));
				return;
			}

			if (IsEditMode())
				HTMLString.Append(WebPageLib.SubmitButtonBuilder(null, m_ThisPage.PageLabelSave,0, null));
			else
				HTMLString.Append(WebPageLib.ButtonBuilder(
					m_ThisPage.URLBuilder(ModifyURL, "Edit", strCommand)
					, m_ThisPage.PageLabelModify, 0));
		}
        /// <summary>
        /// Right-aligned Delete button whose link the page builds from actionurl and msg.
        /// </summary>
        public void BuildDeleteButton(string actionurl, string msg)
        {
            BuildButton(m_ThisPage.PageLabelDelete,
            m_ThisPage.BuildDeleteLink(actionurl, msg), "right");
        }

		/// <summary>
		/// Styleless mode adds a delete-button cell directly and needs an open row; its Ajax
		/// command carries the record id and holder, with a default prompt when msg is null. Styled
		/// mode goes through BuildButton.
		/// </summary>
		public void BuildDeleteLink(string msg, int recid)
		{
			if (m_Styleless)
				m_CurrentLine.Add(string.Format("<td><button type=\"button\" class=\"button-delete\" onclick=\"{0}\"></button><td>\n", 
					m_ThisPage.AjaxContent.AjaxCmdUserDelete(msg == null ? "要删除该记录吗?" : msg, 
					"RecordID={0}|Holder={1}", recid, m_ThisPage.GetHTMLHolder())));
			else
			{
				this.BuildButton(m_ThisPage.PageLabelDelete, m_ThisPage.BuildDeleteLink(msg, recid), "right");
			}
		}

		/// <summary>
		/// As BuildDeleteLink, but for the page's current record and with a labelled button.
		/// </summary>
		public void BuildDeleteButton(string msg)
		{
			if (m_Styleless)
				m_CurrentLine.Add(string.Format("<td><button type=\"button\" class=\"button-normal\" onclick=\"{0}\">删除</button><td>\n", 
					m_ThisPage.AjaxContent.AjaxCmdUserDelete(msg == null ? "要删除该记录吗?" : msg, 
						"RecordID={0}|Holder={1}", m_ThisPage.RecordID, m_ThisPage.GetHTMLHolder())));
			else
				this.BuildButton(m_ThisPage.PageLabelDelete, m_ThisPage.BuildDeleteLink(msg, m_ThisPage.RecordID), "right");
		}
		///	<summary>
		///	Generates a New Button for Ajax
		///	</summary>
		/// <param name="txt">标题文字 Title text</param>
		/// <remarks>
		/// 建立新记录 Add new record
		/// </remarks>
		public void ButtonAddNew(string txt)
        {
            // Only styleless mode adds a button, and it needs an open row; styled mode adds
            // nothing.
            if (m_Styleless)
            {
                m_CurrentLine.Add(string.Format("<td><button type=\"button\" class=\"button-normal\" onclick=\"{0}\">{1}</button><td>\n",
                    m_ThisPage.AjaxContent.AjaxCmdAddNew(), txt));

            }
        }
		/// <summary>
		/// Delete button built by the page's submit-delete helper for the current record.
		/// </summary>
		public void BuildSubmitDeleteButton(string msg)
		{
			BuildButton(m_ThisPage.PageLabelDelete, m_ThisPage.BuildSubmitDeleteButton(msg, m_ThisPage.RecordID), "right");
		}
		/// <summary>
		/// A span of -1 means use the control's own cell span.
		/// </summary>
		public void CreateInputItem(string ctrlname)
		{
			CreateInputItem(ctrlname, -1);
		}
		/// <summary>
		/// Unknown names still get a plain text field of length 10, titled with the name.
		/// </summary>
		public void CreateInputItem(string ctrlname, int span)
		{
			if (m_InputCtrlSets == null)
				return;

			InputControl theCtrlItem = m_InputCtrlSets[ctrlname];
			if (theCtrlItem == null)
			{
				BuildTableItem(ctrlname, span, m_ThisPage.TextField(ctrlname, 10));
				return;
			}
			CreateInputItem(theCtrlItem, span);
		}	
		/// <summary>
		/// Compares the item's current value with valueset. expr 3 hides when the number is less
		/// than valueset (value 5 with valueset 10 gives true), expr 2 when greater, expr 0 when
		/// the text equals any comma-separated entry, and any other expr when it equals none. The
		/// numeric cases compare against the whole valueset.
		/// </summary>
		public bool GetItemNeedToHideCondition(string name, int expr, string valueset)
		{
			bool bismatched;
			string itemvalue	= m_ThisPage.ValueString(name);
			string[] valarray	= valueset.Split(',');
			if (expr == 3)
			{
				double theitemvalue	= FormDataList.ConvertDouble(itemvalue);
				double thevalue		= FormDataList.ConvertDouble(valueset);
				bismatched = false;
				if (theitemvalue < thevalue)
					bismatched = true;
			}
			else if (expr == 2)
			{
				double theitemvalue	= FormDataList.ConvertDouble(itemvalue);
				double thevalue		= FormDataList.ConvertDouble(valueset);
				bismatched = false;
				if (theitemvalue > thevalue)
					bismatched = true;
			}
			else if (expr == 0)
			{
				bismatched = false;
				for (int j=0; j<valarray.Length; j++)
				{
					if (itemvalue == valarray[j]) bismatched = true;
				}
			}
			else
			{
				bismatched = true;
				for (int j=0; j<valarray.Length; j++)
				{
					if (itemvalue == valarray[j]) bismatched = false;
				}
			}
			return bismatched;
		}
		/// <summary>
		/// Checkbox rule used with operator 0: valueset "False" hides when the box is off (empty, 0
		/// or false, case-insensitive); any other valueset hides when it is on (1 or true).
		/// </summary>
		public bool GetItemNeedToHideCondition10009(string name, string valueset)
		{
			string valtext = m_ThisPage.ValueString(name).ToLower();
			if (valueset == "False")
			{
				if (valtext.Length == 0 || valtext == "0" || valtext == "false")
				{
					return true;
				}
				return false;
			}
			if (valtext == "1" || valtext == "true")
			{
				return true;
			}
			return false;
		}
		/// <summary>
		/// Checkbox rule for other operators: valueset "True" hides when the box is off; any other
		/// valueset hides when it is on.
		/// </summary>
		public bool GetItemNeedToHideCondition10008(string name, string valueset)
		{
			string valtext = m_ThisPage.ValueString(name).ToLower();
			if (valueset == "True")
			{
				if (valtext.Length == 0 || valtext == "0" || valtext == "false")
				{
					return true;
				}
				return false;
			}
			if (valtext == "1" || valtext == "true")
			{
				return true;
			}
			return false;
		}
		/// <summary>
		/// True when valtext equals any comma-separated entry of valueset, compared exactly.
		/// </summary>
		public bool ScanMathItem(string valtext, string valueset)
		{
			string[] valarray	= valueset.Split(',');
			for (int j=0; j<valarray.Length; j++)
			{
				if (valtext == valarray[j]) return true;
			}
			return false;
		}
		/// <summary>
		/// Multi-select rule: hides when any configured value appears among the item's selected
		/// values; selected "A,C" against valueset "B,C" matches on C.
		/// </summary>
		public bool GetItemNeedToHideCondition10007(string name, string valueset)
		{
			bool bismatched = false;
			string valtext		= m_ThisPage.ValueString(name);
			string[] valArray	= valueset.Split(',');

			for (int j=0; j<valArray.Length; j++)
			{
				if (ScanMathItem(valArray[j], valtext))
				{
					bismatched = true;
					break;
				}
			}

			return bismatched;
		}
		/// <summary>
		/// Inverse of the rule above: hides when none of the configured values is selected.
		/// </summary>
		public bool GetItemNeedToHideCondition10006(string name, string valueset)
		{
			bool bismatched = true;
			string valtext		= m_ThisPage.ValueString(name);
			string[] valArray	= valueset.Split(',');

			for (int j=0; j<valArray.Length; j++)
			{
				if (ScanMathItem(valArray[j], valtext))
				{
					bismatched = false;
					break;
				}
			}

			return bismatched;
		}
		/// <summary>
		/// Decides read-only per control, in order: instant debug never locks, and a disabled group
		/// always does. For an existing record, items that can't be modified or are marked
		/// non-editable lock, except one named item whose value starts with a fixed prefix. Then
		/// read-only items, option bit 4096, and protection above 61 without access right 3 lock.
		/// </summary>
		public bool GetReadOnlyCondition(InputControl theCtrlItem)
		{
			if (m_ThisPage.m_InstantDebug)
				return false;

			if (m_GroupDisable)
				return true;
			if (!m_ThisPage.IsRecordBranknew())
			{
				if (theCtrlItem.m_Name == "身份证号" && m_ThisPage.ValueString(theCtrlItem.m_Name).ToUpper().StartsWith("CCVD0"))
					return false;

				if (!theCtrlItem.CanItemModify)
					return true;
				if (!IsEditable(theCtrlItem.m_Name))
					return true;
			}

			if (theCtrlItem.IsReadOnlyItem
				|| theCtrlItem.IsOptionOn(4096ul))
				return true;
			if (theCtrlItem.m_Protected > 61 && !m_ThisPage.HasAccessRights(theCtrlItem.m_Protected, 3))
				return true;
			return false;
		}
		/// <summary>
		/// Builds one control as a title/content pair. It derives the script attribute, properties
		/// and value set, enters read-only mode when needed, and picks an editor or display string
		/// by type. It then appends unit and display text, lays out the cells, and always leaves
		/// read-only mode at the end.
		/// </summary>
		public void CreateInputItem(InputControl theCtrlItem, int span)
		{
			string attr = "";
			// {$} in the control's script is replaced by m_IDPrefix, so with prefix Sub1_ the text
			// {$}Amount becomes Sub1_Amount.
			if (theCtrlItem.m_JavaScript.Length > 0)
				attr = theCtrlItem.m_JavaScript.ToString().Replace("{$}", m_IDPrefix);
            if (span == -1)
                span = theCtrlItem.m_CellSpan;
            DataContainer properties = this.GetCtrlItemProperties(theCtrlItem);

			string valueset = GetLookupValueSet(theCtrlItem);
			if (valueset == null)
				valueset = "";

			if (GetReadOnlyCondition(theCtrlItem))
				BeginReadOnlyMode();

			StringBuilder editorstring = new StringBuilder();
            // Items with option bit 65536 show **** when the page doesn't allow editing protected
            // items.
            if(theCtrlItem.IsOptionOn(65536ul) && !m_ThisPage.CanEditProtectedItem())
			{
				editorstring.Append("****");
			}
			else if (theCtrlItem.m_DataType == 101)
			{
				editorstring.Append(m_ThisPage.RangerNumberField(theCtrlItem.m_Name, theCtrlItem.m_Length, attr));
			}
			else if (theCtrlItem.m_DataType == 102)
			{
				editorstring.Append(m_ThisPage.RangerDateField(theCtrlItem.m_Name, theCtrlItem.m_Length));
			}
			else if (theCtrlItem.m_ItemType == CTRLITEMTYPE.TEXTBOX)
			{
				// Allows wrapping for text boxes; it is set back to false after the cells are
				// built.
				m_ContentAllowMultiLine = true;
				editorstring.Append(m_ThisPage.TextBox(theCtrlItem.m_Name, theCtrlItem.m_Length, theCtrlItem.m_Lines));
			}
			else if (theCtrlItem.m_ItemType == CTRLITEMTYPE.CHECKBOX)
			{
				editorstring.Append(m_ThisPage.CheckBoxField(theCtrlItem.m_Name, attr));
			}
			else if (theCtrlItem.m_ItemType == CTRLITEMTYPE.OPTION)
			{
				editorstring.Append(m_ThisPage.OptionField(theCtrlItem.m_Name, attr));
			}
			else if (theCtrlItem.m_ItemType == CTRLITEMTYPE.PASSWORD)
			{
				editorstring.Append(m_ThisPage.PasswordField(theCtrlItem.m_Name, theCtrlItem.m_Length));
			}
			else if (theCtrlItem.m_ItemType == CTRLITEMTYPE.HYBRIDITEM)
			{
                // Hybrid items show text in view mode. In edit mode they open a lookup dialog or
                // popup menu according to the properties' container type, and get no editor when
                // there are no properties.
                if (!IsEditMode())
                {
                    GetHybridItemDisplayText(theCtrlItem, editorstring);
                }
                else
                {
                    HybridItem item = new HybridItem(m_ThisPage.ItemString(theCtrlItem.m_Name));

                    string itemvalue = GetHybridItemDisplayText(theCtrlItem, item);
                    if (properties != null)
                    {
                        string lookupname = properties.m_Properties.ItemString("Lookupname");
                        int dialogheight = properties.m_Properties.ValueInt("WindowHeight");
                        // Window sizes under 100 fall back to 300 high and 520 wide.
                        if (dialogheight < 100) dialogheight = 300;
                        int dialogwidth = properties.m_Properties.ValueInt("WindowWidth");
                        if (dialogwidth < 100) dialogwidth = 520;

                        if (properties.IsType(DATACONTAINERTYPE.LOOKUPDIALOG))
                        {
                            editorstring.Append(m_ThisPage.OpenModuleLookupDialog(theCtrlItem.m_Name, itemvalue,
                                (int)item.ItemDataID, theCtrlItem.m_Length, lookupname, dialogwidth, dialogheight));
                        }
                        else if (properties.IsType(DATACONTAINERTYPE.POPUPMENU))
                        {
                            StringBuilder URLQuery = new StringBuilder();
                            URLQuery.Append(@"XMLHTTPRequest.aspx?job=modulemenu&");
                            URLQuery.Append("PersonID=");
                            URLQuery.Append(0);
                            URLQuery.Append("&ModuleID=");
                            URLQuery.Append(0);
                            URLQuery.Append("&ItemID=");
                            URLQuery.Append(theCtrlItem.ItemUniqueID);
                            URLQuery.Append("&Lookupname=");
                            URLQuery.Append(System.Web.HttpUtility.UrlEncode(lookupname));

                            editorstring.Append(m_ThisPage.OpenModulePopupMenu(theCtrlItem.m_Name, itemvalue,
                                (int)item.ItemDataID, theCtrlItem.m_Length, URLQuery.ToString(), dialogwidth, dialogheight));
                        }

                    }
                }
			}
			else if (theCtrlItem.m_ItemType == CTRLITEMTYPE.LOOKUP)
			{
				if (!IsEditMode())
				{
					if (theCtrlItem.m_Format.Length > 0)
						GetItemDisplayFormatText(theCtrlItem, editorstring);
					else
						GetItemDisplayText(theCtrlItem, editorstring);

				}
				else
				{
					// Expressions shorter than 20 characters use a table lookup field; longer ones
					// need properties and open a dialog, with the same 300 by 520 fallback.
					if (theCtrlItem.m_Expression.Length < 20)
					{
						editorstring.Append(m_ThisPage.TableLookupField(theCtrlItem.m_Name, theCtrlItem.m_Length, theCtrlItem.m_Expression));
					}
					else if (properties != null)
					{
						string lookupname = properties.m_Properties.ItemString("Lookupname");
						int dialogheight = properties.m_Properties.ValueInt("WindowHeight");
						if (dialogheight < 100) dialogheight = 300;
						int dialogwidth = properties.m_Properties.ValueInt("WindowWidth");
						if (dialogwidth < 100) dialogwidth = 520;

						editorstring.Append(m_ThisPage.OpenLookupDialog(theCtrlItem.m_Name, theCtrlItem.m_Length, lookupname, dialogwidth, dialogheight));
					}
				}	
			}
			else if (theCtrlItem.m_ItemType == CTRLITEMTYPE.PICKUP)
			{
				// Pick lists: a '|' in the value set means a multi-field list; otherwise data type
				// 1 gives a constant list, types below 15 a numeric list and the rest a fixed
				// list. With a script attribute it is passed along and the fixed list uses its
				// Active variant.
				if (theCtrlItem.m_JavaScript.Length > 0)
				{
					if (valueset.IndexOf("|") >= 0)
					{
						editorstring.Append(this.m_ThisPage.ConstantMultiFielsListBoxField(theCtrlItem.m_DataType < 15, theCtrlItem.m_Name, valueset, 0, 0, attr));
					}
					else if (theCtrlItem.m_DataType == 1)
						editorstring.Append(m_ThisPage.ConstantListBoxField(theCtrlItem.m_Name, valueset, 0, 0, attr));
					else if (theCtrlItem.m_DataType < 15)
						editorstring.Append(m_ThisPage.ConstantListBoxNumberField(theCtrlItem.m_Name, valueset, 0,0, attr));
					else
						editorstring.Append(m_ThisPage.ActiveFixedListBoxField(theCtrlItem.m_Name, valueset, 0, attr));

				}
				else
				{
					if (valueset.IndexOf("|") >= 0)
					{
						editorstring.Append(this.m_ThisPage.ConstantMultiFielsListBoxField(theCtrlItem.m_DataType < 15, theCtrlItem.m_Name, valueset, 0, 0, ""));
					}
					else if (theCtrlItem.m_DataType == 1)
						editorstring.Append(m_ThisPage.ConstantListBoxField(theCtrlItem.m_Name, valueset, 0, 0));
					else if (theCtrlItem.m_DataType < 15)
						editorstring.Append(m_ThisPage.ConstantListBoxNumberField(theCtrlItem.m_Name, valueset, 0,0, ""));
					else
						editorstring.Append(m_ThisPage.FixedListBoxField(theCtrlItem.m_Name, valueset, 0));
				}
			}
			else if (theCtrlItem.m_ItemType == CTRLITEMTYPE.RADIOITEM)
			{
				// Radio and checkbox groups also switch on '|': multi-field constant lists versus
				// the Active helpers, with a boolean argument separating the ITEM and LIST forms.
				if (valueset.IndexOf("|") >= 0)
				{
					editorstring.Append(m_ThisPage.ConstantMultiFielsRadioBoxField(theCtrlItem.m_DataType < 15, false, theCtrlItem.m_Name, valueset, 0, 0, attr));
				}
				else
				{
					editorstring.Append(m_ThisPage.ActiveFixedRadioBoxField(false, theCtrlItem.m_Name, valueset, 0, attr));
				}
			}
			else if (theCtrlItem.m_ItemType == CTRLITEMTYPE.RADIOLIST)
			{
				if (valueset.IndexOf("|") >= 0)
				{
					editorstring.Append(m_ThisPage.ConstantMultiFielsRadioBoxField(theCtrlItem.m_DataType < 15, true, theCtrlItem.m_Name, valueset, 0, 0, attr));
				}
				else
				{
					editorstring.Append(m_ThisPage.ActiveFixedRadioBoxField(true, theCtrlItem.m_Name, valueset, 0, attr));
				}
			}
			else if (theCtrlItem.m_ItemType == CTRLITEMTYPE.SELECTITEM)
			{
				if (valueset.IndexOf("|") >= 0)
				{
					editorstring.Append(m_ThisPage.ConstantMultiFielsCheckBoxField(false, theCtrlItem.m_Name, valueset, 0, 0, attr));
				}
				else
				{
					editorstring.Append(m_ThisPage.ActiveMultiFielsCheckBoxField(false, false, theCtrlItem.m_Name, valueset, 0, attr));
				}
			}
			else if (theCtrlItem.m_ItemType == CTRLITEMTYPE.SELECTLIST)
			{
				if (valueset.IndexOf("|") >= 0)
				{
					editorstring.Append(m_ThisPage.ConstantMultiFielsCheckBoxField(true, theCtrlItem.m_Name, valueset, 0, 0, attr));
				}
				else
				{
					editorstring.Append(m_ThisPage.ActiveMultiFielsCheckBoxField(true, false, theCtrlItem.m_Name, valueset, 0, attr));
				}
			}
			else if (theCtrlItem.m_ItemType == CTRLITEMTYPE.DATETIME)
			{
				editorstring.Append("&nbsp;");
				editorstring.Append(m_ThisPage.DateTimeSelectField(theCtrlItem.m_Name, theCtrlItem.m_Length, attr));
			}
			else if (theCtrlItem.m_ItemType == CTRLITEMTYPE.EXPRESSION
				|| theCtrlItem.m_ItemType == CTRLITEMTYPE.PREEXPRESSION
				|| theCtrlItem.m_ItemType == CTRLITEMTYPE.READONLY
				|| theCtrlItem.m_ItemType == CTRLITEMTYPE.TEMPLATE)
			{
				// Display-only types show the label from the value set when there is one,
				// otherwise formatted or plain text. Items with search index type 2 also post
				// their stored value as a hidden field; in instant-debug mode they are instead
				// shown with editing disabled when displayed as plain text.
				editorstring.Append("&nbsp;");
				if (valueset.Length > 0)
				{
					if (valueset.IndexOf("|") >= 0)
						editorstring.Append(m_ThisPage.GetSelectedIndexValue(theCtrlItem.m_Name, valueset));
					else
						editorstring.Append(m_ThisPage.GetSelectedValue(theCtrlItem.m_Name, valueset));
				}
				else
				{
					if (!IsEditMode() && theCtrlItem.m_Format.Length > 0)
						GetItemDisplayFormatText(theCtrlItem, editorstring);
					else
					{
						if (m_ThisPage.m_InstantDebug)
						{
							if (theCtrlItem.m_SearchIndexType == 2)
								SetDisableEditMode(true);
						}

						GetItemDisplayText(theCtrlItem, editorstring);
					}
				}

			
				if (!m_ThisPage.m_InstantDebug
					&& theCtrlItem.m_SearchIndexType == 2)
				{
					ShowHiddenField(theCtrlItem.m_Name, 
                        this.CurrentDataSet.ItemString(theCtrlItem.m_Name));
				}
			}
			else if (theCtrlItem.m_ItemType == CTRLITEMTYPE.ITEMLIST)
			{
				editorstring.Append(m_ThisPage.ControlItemListBox(theCtrlItem.m_Name, CurrentDataSet.m_DateSourceControlList));
			}
			else if (theCtrlItem.m_ItemType == CTRLITEMTYPE.MODULELIST)
			{
				editorstring.Append(m_ThisPage.ModuleNameListBox(theCtrlItem.m_Name, null));
			}
			else if (theCtrlItem.m_ItemType == CTRLITEMTYPE.NUMBERFORMAT)
			{
				GetNumberFormatText(theCtrlItem, editorstring);
			}
			else if (theCtrlItem.m_ItemType == CTRLITEMTYPE.PROJECTLIST)
			{
				editorstring.Append(m_ThisPage.ProjectNameListBox(theCtrlItem.m_Name, null));
			}
			else if (theCtrlItem.m_ItemType == CTRLITEMTYPE.DEPARTMENTLIST)
			{
				editorstring.Append(m_ThisPage.DepartmentNameListBox(theCtrlItem.m_Name, null));
			}
			else 
			{
				if (!IsEditMode() && theCtrlItem.m_Format.Length > 0)
					GetItemDisplayFormatText(theCtrlItem, editorstring);
				else
					GetItemDisplayText(theCtrlItem, editorstring);
			}

			// A non-empty unit is appended after the editor.
			if (theCtrlItem.m_Unit != null && theCtrlItem.m_Unit.Length > 0)
			{
				editorstring.Append("&nbsp;");
				editorstring.Append(theCtrlItem.m_Unit);
			}

			if (!IsEditMode())
			{
				if (m_ItemSelectionOn)
				{
										
					editorstring.Append("&nbsp;");
					editorstring.Append("<a href='javascript:OnPageItemSelected(");
					editorstring.Append(theCtrlItem.ItemUniqueID);
					editorstring.Append(@");'><img border=0 src='images/itemerror.gif'></a>");
				}
				else
                    m_ThisPage.BuildItemDisplayText(theCtrlItem, editorstring);
			}
			else
                m_ThisPage.BuildItemDisplayText(theCtrlItem, editorstring);

			// A spanning title or a shown id puts the title and content in separate cells with ids
			// name$A and name$B. A hidden item has its value reset and both cells get
			// display:none. Otherwise a normal pair is built, with data types 20 and 21 kept on
			// one line.
			if (theCtrlItem.m_TitleSpan > 1
				|| theCtrlItem.m_ShowID)
			{
				StringBuilder idstr = new StringBuilder();
				StringBuilder idstr2 = new StringBuilder();
				if (theCtrlItem.m_ShowID)
				{
					idstr.Append("id=");
					idstr.Append(m_IDPrefix);
					idstr.Append(theCtrlItem.m_Name);
					idstr.Append("$A style=display:");

					idstr2.Append("id=");
					idstr2.Append(m_IDPrefix);
					idstr2.Append(theCtrlItem.m_Name);
					idstr2.Append("$B style=display:");

					if (!IsVisible(theCtrlItem.m_Name))
					{
						ResetItemValue(theCtrlItem);
						idstr.Append("none");
						idstr2.Append("none");
					}
				}
				if (!theCtrlItem.m_HideTitle)
					BuildTableTD(m_StyleTitle, theCtrlItem.m_TitleSpan, theCtrlItem.GetRowSpan(), m_TitleCellWidth, null, GetItemTileLable(theCtrlItem), idstr.ToString());
				BuildTableTD(m_StyleContent, theCtrlItem.GetCellSpan(), theCtrlItem.GetRowSpan(), m_ContentCellWidth, theCtrlItem.OutputAlign, editorstring.ToString(), idstr2.ToString());
			}
			else
			{
				if (theCtrlItem.m_HideTitle)
					this.BuildTableTD(m_StyleContent, theCtrlItem.GetCellSpan(), theCtrlItem.GetRowSpan(), m_ContentCellWidth, theCtrlItem.OutputAlign, editorstring.ToString(), null);
                else if (theCtrlItem.m_DataType == 20
                    || theCtrlItem.m_DataType == 21)
                    this.BuildTableItem(GetItemTileLable(theCtrlItem), span, editorstring.ToString(), theCtrlItem.OutputAlign, null, false);
				else
                    this.BuildTableItem(GetItemTileLable(theCtrlItem), span, editorstring.ToString(), theCtrlItem.OutputAlign);
			}
			// Text boxes set wrapping back to false, whatever it was before the call.
			if (theCtrlItem.m_ItemType == CTRLITEMTYPE.TEXTBOX)
				m_ContentAllowMultiLine = false;
			if (IsEditMode())
				m_EditItemCount++;
			EndReadOnlyMode();
		}
		/// <summary>
		/// A label override from the data set wins over the control's own title.
		/// </summary>
		public string GetItemTileLable(InputControl theCtrlItem)
		{
			string overridedlabel = CurrentDataSet.GetCustomLabel(theCtrlItem.m_Name);
			if (overridedlabel != null)
				return overridedlabel;
			return theCtrlItem.GetItemTitle();
		}

		/// <summary>
		/// Virtual, so a subclass can override it. A lookup method name, upper-cased, is resolved
		/// by the page; value sets mentioning GETSYSTEMMODULEDATALIST run as script, with null
		/// giving an empty set. Errors are logged and the raw value set is returned.
		/// </summary>
		public virtual string GetLookupValueSet(InputControl theCtrlItem)
		{
			try
			{
				if (!string.IsNullOrEmpty(theCtrlItem.m_LookupMethod))
				{
					return m_ThisPage.GetLookupValueSet(theCtrlItem.m_LookupMethod.ToUpper());
				}
				if (theCtrlItem.m_ValueSets.IndexOf("GETSYSTEMMODULEDATALIST", StringComparison.OrdinalIgnoreCase)>=0)
				{
					object valueset = CurrentDataSet.ScriptExecute(theCtrlItem.m_ValueSets); 
					if ( valueset == null)
						return "";
					return valueset.ToString();
				}
			}
			catch(Exception e)
			{
				DataProcessorsBase.DumpError(e); 
			}
			return theCtrlItem.m_ValueSets;

		}
		/// <summary>
		/// Picks the field helper by data type: 21, 1, 6, 20 and 19 each have their own, and all
		/// others get a text field with the control's script attribute.
		/// </summary>
		public void GetItemDisplayText(InputControl theCtrlItem, StringBuilder TDString)
		{

            if (theCtrlItem.m_DataType == 21)
            {
                TDString.Append(m_ThisPage.DateTimeField(theCtrlItem.m_Name, theCtrlItem.m_Length));
                return;
            }
			if (theCtrlItem.m_DataType == 1)
			{
				TDString.Append(m_ThisPage.IntField(theCtrlItem.m_Name, theCtrlItem.m_Length));
				return;
			}
			if (theCtrlItem.m_DataType == 6)
			{
				TDString.Append(m_ThisPage.NumberField(theCtrlItem.m_Name, theCtrlItem.m_Length));
				return;
			}
			if (theCtrlItem.m_DataType == 20)
			{
				TDString.Append(m_ThisPage.DateField(theCtrlItem.m_Name, theCtrlItem.m_Length));
				return;
			}
			if (theCtrlItem.m_DataType == 19)
			{
                TDString.Append(m_ThisPage.YearMonthField(theCtrlItem.m_Name, theCtrlItem.m_Length));
                return; 
			}
			

			string attr = "";
			if (theCtrlItem.m_JavaScript.Length>0)
				attr = theCtrlItem.m_JavaScript.ToString().Replace("{$}", m_IDPrefix);
			TDString.Append(m_ThisPage.TextField(theCtrlItem.m_Name, theCtrlItem.m_Length, attr));
		}


		/// <summary>
		/// Builds a numeric input whose key handler gets a digit limit and a decimal count. Lengths
		/// outside 2 to 10 become 10, and the decimals are the characters after the first '.' in
		/// the format, so #,##0.00 gives 2. The field is sized one wider than the length.
		/// </summary>
		public void GetNumberFormatText(InputControl theCtrlItem, StringBuilder TDString)
		{
			// decimalplace control
			int i = theCtrlItem.m_Length;
			if (i < 2 || i > 10)
				i = 10;
			int j = 0;
			if (theCtrlItem.m_Format.IndexOf('.') >= 0)
			{
				j = theCtrlItem.m_Format.Length - theCtrlItem.m_Format.IndexOf('.') - 1;
				if (j < 0)
					j = 0;
			}

			StringBuilder Attr = new StringBuilder();
			Attr.Append("style=\"ime-mode: disabled ;\" onKeyPress=\"javascript:return GoNumberControl(this, event, ");
			Attr.Append(i);
			Attr.Append(", ");
			Attr.Append(j);
			Attr.Append(");\" ");

			if (theCtrlItem.m_JavaScript.Length>0)
				Attr.Append(theCtrlItem.m_JavaScript.ToString().Replace("{$}", m_IDPrefix));

			TDString.Append(m_ThisPage.NumberFormatField(theCtrlItem.m_Name, theCtrlItem.m_Format, theCtrlItem.m_Length+1, Attr.ToString()));
			
		}
		/// <summary>
		/// Wraps the hybrid item's display text in &amp;nbsp; padding.
		/// </summary>
		public void GetHybridItemDisplayText(InputControl theCtrlItem, StringBuilder TDString)
		{
			HybridItem item = new HybridItem(m_ThisPage.ItemString(theCtrlItem.m_Name));
			TDString.Append("&nbsp;");
			TDString.Append(GetHybridItemDisplayText( theCtrlItem, item));
			TDString.Append("&nbsp;");
		}
		/// <summary>
		/// Formats by data type: date types use the control format or the default ToString, but an
		/// invalid date falls through to the item's raw text. Integers and doubles use the format
		/// when one is given, and other types return the text.
		/// </summary>
		public string GetHybridItemDisplayText(InputControl theCtrlItem, HybridItem theHybridItem)
		{
            if (theCtrlItem.m_DataType == 21
                || theCtrlItem.m_DataType == 19
                || theCtrlItem.m_DataType == 20)
			{
				DateTime themarch	= theHybridItem.ToDateTime();
				if (themarch != FormDataList.INVALIDDATETIME)
				{
					if (theCtrlItem.m_Format.Length > 0)
						return themarch.ToString(theCtrlItem.m_Format);
					else
						return themarch.ToString();
				}
			}
			else if (theCtrlItem.m_DataType == 1)
			{
				int tmpnumber = theHybridItem.ToInteger() ;
				if (theCtrlItem.m_Format.Length > 0)
					return tmpnumber.ToString(theCtrlItem.m_Format);
				else
					return tmpnumber.ToString();
			}
			else if (theCtrlItem.m_DataType == 6)
			{
				double tmpnumber = theHybridItem.ToDouble() ;
				if (theCtrlItem.m_Format.Length > 0)
					return tmpnumber.ToString(theCtrlItem.m_Format);
				else
					return tmpnumber.ToString();
			}
			return theHybridItem.Text;

		}
		/// <summary>
		/// View-mode formatting with the control's format. An invalid date writes nothing between
		/// the padding, and types that aren't dates or integers are read and formatted as
		/// floating-point.
		/// </summary>
		public void GetItemDisplayFormatText(InputControl theCtrlItem, StringBuilder TDString)
		{
			TDString.Append("&nbsp;");
			if (theCtrlItem.m_DataType == 21 
                || theCtrlItem.m_DataType == 19
                || theCtrlItem.m_DataType == 20)
			{
				DateTime themarch	= m_ThisPage.ValueDateTime(theCtrlItem.m_Name);
				if (themarch != FormDataList.INVALIDDATETIME)
					TDString.Append(themarch.ToString(theCtrlItem.m_Format));
			}
			else if (theCtrlItem.m_DataType == 1)
			{
				int tmpnumber = m_ThisPage.ValueInt(theCtrlItem.m_Name);
				TDString.Append(tmpnumber.ToString(theCtrlItem.m_Format));
			}
			else if (theCtrlItem.m_DataType == 6)
			{
				Double tmpnumber = m_ThisPage.ValueFloat(theCtrlItem.m_Name);
				TDString.Append(tmpnumber.ToString(theCtrlItem.m_Format));
			}
			else
			{
				double tmpnumber = m_ThisPage.ValueFloat(theCtrlItem.m_Name);
				TDString.Append(tmpnumber.ToString(theCtrlItem.m_Format));
			}
			TDString.Append("&nbsp;");
		}
		/// <summary>
		/// Clears an item in the data set by type: an invalid date for date types, 0 for types 1
		/// and 6, empty text otherwise. EditorBuilder calls it for hidden items and groups.
		/// </summary>
		public void ResetItemValue(InputControl Item)
		{
			if (Item.m_DataType == 21
                || Item.m_DataType == 19
                || Item.m_DataType == 20)
			{
				CurrentDataSet.AddItem(new FormData(Item.m_Name, FormDataType.__DATETIME, FormDataList.INVALIDDATETIME));
			}
			else if (Item.m_DataType == 1)
			{
				CurrentDataSet.AddItem(Item.m_Name, 0);
			}
			else if (Item.m_DataType == 6)
			{
				CurrentDataSet.AddItem(Item.m_Name, 0);
			}
			else
			{
				CurrentDataSet.AddItem(Item.m_Name, "");
			}
		}
		/// <summary>
		/// Fills defaults for a new record. A group start sets the disable and hide flags for the
		/// items up to its group end, and those items are skipped. Only editable, visible items not
		/// already in the data set are filled. Each item is guarded so one failing script doesn't
		/// stop the rest, and the shared group flags are cleared at the end.
		/// </summary>
		public void SetDefaultValue()
		{
			m_GroupNoneVisible	= false;
			m_GroupDisable		= false;
			for (int i=0; i<m_InputCtrlSets.Count; i++)
			{
				try
				{
					InputControl theCtrlItem = m_InputCtrlSets[i];
					bool	bEditable = IsEditable(theCtrlItem.m_Name);
					bool	bVisible  = IsVisible(theCtrlItem.m_Name);

					if (theCtrlItem.m_ItemType == CTRLITEMTYPE.TABLEGROUPSTART)
					{
						if (! bEditable) 
							m_GroupDisable = true;
						if (! bVisible)
							m_GroupNoneVisible = true;
						continue;
					}
					else if (theCtrlItem.m_ItemType == CTRLITEMTYPE.TABLEGROUPEND)
					{
						m_GroupDisable = false;
						m_GroupNoneVisible = false;
					}
					else if (m_GroupDisable || m_GroupNoneVisible)
						continue;

					if (! bEditable || ! bVisible)
						continue;

					if (CurrentDataSet.ItemExist(theCtrlItem.m_Name))
						continue;

					string resultvalue = theCtrlItem.m_DefaultValue;
					// GETDATE() becomes the current time in the edit format label; any other
					// non-empty default runs as script, keeping the raw text when the script
					// returns null.
					if (resultvalue == "GETDATE()")
					{
						resultvalue = DateTime.Now.ToString(ConstLabel.GetLabel(ConstLabel.LABEL.DATETIMEEDITFMT));
					}
					else if (resultvalue != null && resultvalue.Length > 0)
					{
						object objectvalue = CurrentDataSet.ScriptExecute(theCtrlItem, resultvalue);
						if (objectvalue != null)
							resultvalue = objectvalue.ToString();
					}
					else if (theCtrlItem.IsKeyinItem)
					{
						if ((resultvalue == null || resultvalue.Length == 0) 
							&& theCtrlItem.m_Expression != null && theCtrlItem.m_Expression.Length > 0)
						{
							object objectvalue = CurrentDataSet.ScriptExecute(theCtrlItem, theCtrlItem.m_Expression);
							if (objectvalue != null)
								resultvalue = objectvalue.ToString();
						}
					}
					else
					{
						if (resultvalue != null && resultvalue.Length > 0)
							CurrentDataSet.AddItem(theCtrlItem.m_Name, resultvalue);
						continue;
					}

					if (resultvalue != null)
						CurrentDataSet.AddItem(theCtrlItem.m_Name, resultvalue);
				}
				catch(Exception e)
				{
					DataProcessorsBase.DumpError(e);
				}
			}
			m_GroupDisable		= false;
			m_GroupNoneVisible	= false;
		}
		/// <summary>
		/// For existing records, items with search index type 4 recompute an empty value from their
		/// expression, and the value is written back even when it stays empty.
		/// </summary>
		public void ReSetDefaultValue()
		{
			foreach (InputControl theCtrlItem in m_InputCtrlSets.m_SearchIndexList)
			{
				if (theCtrlItem.m_SearchIndexType == 4)
				{
					string resultvalue	= CurrentDataSet.ItemString(theCtrlItem.m_Name);
					if (resultvalue.Length == 0 && theCtrlItem.m_Expression.Length > 0)
					{
						object objectvalue = CurrentDataSet.ScriptExecute(theCtrlItem, theCtrlItem.m_Expression);
						if (objectvalue != null)
							resultvalue = objectvalue.ToString();
					}
					CurrentDataSet.AddItem(theCtrlItem.m_Name, resultvalue);
				}
			}
		}
		
		/// <summary>
		/// Marks items hidden for the current values. Two rules run for each control: its
		/// m_HideItems list is hidden when its own value meets m_Result, and the control itself is
		/// hidden when its source item (m_ExpreSouce) meets the operator and value. The source name
		/// must exist in the module.
		/// </summary>
		public void ScanHiddenItems()
		{
			for (int i=0; i<m_InputCtrlSets.Count; i++)
			{
				InputControl theCtrlItem = m_InputCtrlSets[i];

				// hide items
				if (theCtrlItem.m_HideItems.Length > 0)
				{
					bool	 bneedtohide;
					// Checkboxes use the checkbox rule, multi-selects the any-match rule, and
					// other types the equals-any rule.
					if (theCtrlItem.m_ItemType == CTRLITEMTYPE.CHECKBOX
						|| theCtrlItem.m_ItemType == CTRLITEMTYPE.OPTION)
					{
						bneedtohide = GetItemNeedToHideCondition10009(theCtrlItem.m_Name, theCtrlItem.m_Result);
					}
					else if (theCtrlItem.m_ItemType == CTRLITEMTYPE.SELECTITEM
						|| theCtrlItem.m_ItemType == CTRLITEMTYPE.SELECTLIST)
					{
						bneedtohide = GetItemNeedToHideCondition10007(theCtrlItem.m_Name, theCtrlItem.m_Result);
					}
					else
					{
						bneedtohide = GetItemNeedToHideCondition(theCtrlItem.m_Name, 0, theCtrlItem.m_Result);
					}
					foreach(string hideitem in theCtrlItem.m_HideItems.Split(','))
					{
						if (bneedtohide)
							AddHiddenItem(hideitem);
					}
				}
				if (theCtrlItem.m_ExpreSouce.Length>0)
				{
					InputControl thesource = m_InputCtrlSets[theCtrlItem.m_ExpreSouce];
					bool	 bneedtohide;
					// For a checkbox source, operator 0 selects the 10009 rule and others the
					// 10008 rule. For multi-select sources, operator 30 hides on any match and
					// others on no match. Other sources use the general comparison with the
					// operator as its code.
					if (thesource.m_ItemType == CTRLITEMTYPE.CHECKBOX
						|| thesource.m_ItemType == CTRLITEMTYPE.OPTION)
					{
						if (theCtrlItem.m_ExpreOperator == 0)
							bneedtohide = GetItemNeedToHideCondition10009(thesource.m_Name, theCtrlItem.m_ExpreValue);
						else
							bneedtohide = GetItemNeedToHideCondition10008(thesource.m_Name, theCtrlItem.m_ExpreValue);
					}
					else if (thesource.m_ItemType == CTRLITEMTYPE.SELECTITEM
						|| thesource.m_ItemType == CTRLITEMTYPE.SELECTLIST)
					{
						if (theCtrlItem.m_ExpreOperator == 30)
							bneedtohide = GetItemNeedToHideCondition10007(thesource.m_Name, theCtrlItem.m_ExpreValue);
						else
							bneedtohide = GetItemNeedToHideCondition10006(thesource.m_Name, theCtrlItem.m_ExpreValue);
					}
					else
					{
						bneedtohide = GetItemNeedToHideCondition(thesource.m_Name, theCtrlItem.m_ExpreOperator, theCtrlItem.m_ExpreValue);
					}
					if (bneedtohide)
						AddHiddenItem(theCtrlItem.m_Name);
				}
			}
		}
		
		/// <summary>
		/// Sets the column count and derives the width hints; 0 leaves everything unchanged. With 4
		/// columns, integer division gives title 60/4 = 15 and content 140/4 = 35, so a title cell
		/// is 15% wide; 8 columns give 7 and 17.
		/// </summary>
		public void SetMaxColumn(int maxcol)
		{
			if (maxcol == 0)
				return;

			m_MaxColumn = maxcol;
			if (m_MaxColumn > 0)
			{
				m_TitleCellWidth	= 60 / m_MaxColumn;
				m_ContentCellWidth	= 140 / m_MaxColumn;
			}
		}
		/// <summary>
		/// Per-column width entries set by SUBTABLE controls and indexed by ColumnIndex; null means
		/// the computed widths are used.
		/// </summary>
		string[] m_StyleCtrl;
		/// <summary>
		/// Normalizes the style list: full-width ％ becomes %, px is removed, then the text is split
		/// on commas, so "20%,30％,120px" gives 20%, 30% and 120. Empty input clears the list.
		/// </summary>
		public void SetStyleCtrl(string stinfo)
		{
			if (stinfo == null || stinfo.Length == 0)
			{
				m_StyleCtrl = null;
				return;
			}
			string steltext = stinfo.Replace("％", "%");
			steltext = steltext.Replace("px", "");
			m_StyleCtrl = steltext.Split(',');
			if (m_StyleCtrl.Length == 0)
			{
				m_StyleCtrl = null;
				return;
			}
		}
		/// <summary>
		/// Writes two divider rows directly to the output, not to the buffered sub-table, so they
		/// land before any rows still buffered. Styleless mode writes nothing.
		/// </summary>
		public void BuildDivider()
		{
			if(m_Styleless)
				return;
			m_HTMLString.Append(@"<tr><td colspan=""");
			m_HTMLString.Append(m_MaxColumn);
			m_HTMLString.Append("\" height=\"2\" align=\"left\" width=\"100%\" bgcolor=\"dddddd\"><img src=\"images/pixel.gif\"></td></tr>\n");
			m_HTMLString.Append(@"<tr><td colspan=""");
			m_HTMLString.Append(m_MaxColumn);
			m_HTMLString.Append("\" height=\"5\" align=\"left\" width=\"100%\"><img src=\"images/pixel.gif\"></td></tr>\n");
		}
		/// <summary>
		/// Lays out the whole module.
		/// </summary>
		public void EditorBuilder()
		{
			EditorBuilder(0);
		}
		/// <summary>
		/// An item is editable unless display option bit 8192 is set for it in the data set.
		/// </summary>
		public bool IsEditable(string itemname)
		{
			return !CurrentDataSet.IsItemDisplayOptionOn(itemname, 8192ul);
		}
		/// <summary>
		/// Visibility uses a separate display-option mask, the same one AddHiddenItem sets.
		/// </summary>
		public bool IsVisible(string itemname)
		{
			return !CurrentDataSet.IsItemDisplayOptionOn(itemname, 1152921504606846977ul);
		}
		public void AddHiddenItem(string itemname)
		{
			CurrentDataSet.AddItemDisplayOption(itemname, 1152921504606846977ul);
		}
		/// <summary>
		/// Lays out the module's controls, or one section when sectionrecordid is positive. Columns
		/// are items per row times two (title plus content), or 8 when unset, so 3 per row gives 6.
		/// In edit mode outside submission, new records get defaults and existing ones recompute
		/// derived values; hidden items are scanned before the loop.
		/// </summary>
		public void EditorBuilder(int sectionrecordid)
		{
			if (m_InputCtrlSets == null)
            {
                this.ShowErrorMessage("无效模块!", ACTIONERRORCODE.无效模块);
				return;
            }
			m_ContentAllowMultiLine = false;
				int _PerRow = m_InputCtrlSets.m_ItemPerRow;
				if (m_InputCtrlSets.m_ItemPerRow == 0)
					SetMaxColumn(8);
				else
					SetMaxColumn(_PerRow * 2);
			if (IsEditMode() && !m_ThisPage.SubmitMode)
			{
				if (m_ThisPage.IsRecordBranknew())
					SetDefaultValue();
				else
					ReSetDefaultValue();
			}

			ScanHiddenItems();
			bool bInsideSection = false;
			for (int i=0; i<m_InputCtrlSets.Count; i++)
			{
				bool needtohide		= false;
				InputControl theCtrlItem = m_InputCtrlSets[i];
				// In view mode, a hide condition that evaluates to True hides the item.
				if (!IsEditMode() && theCtrlItem.m_HideResultCondition.Length > 0 && ExpressionItem.IsObjectMatched(CurrentDataSet.RenderingExpression(theCtrlItem.m_HideResultCondition), "True"))
				{
					needtohide		= true;
				}


				// A section starts at the item whose record id matches and ends at the next
				// SUBTABLE, which stops the loop; the section's own SUBTABLE passes the check
				// before the flag is set.
				if (sectionrecordid > 0)
				{
					if (theCtrlItem.m_ItemType == CTRLITEMTYPE.SUBTABLE)
					{
						if (bInsideSection)
						{
							bInsideSection = false;
							break;
						}
					}
				    if (theCtrlItem.m_RecordID == sectionrecordid)
						bInsideSection = true;
					if (!bInsideSection)
					{
						continue;
					}
				}

				// Permission filters: option bit 1048576 needs a system manager and an open
				// record, 2097152 an admin and an open record, and protection above 61 needs
				// access right 0.
				if (theCtrlItem.IsOptionOn(1048576ul) && (!m_ThisPage.IsSystemManager() || !m_ThisPage.HasRecorcdOpen()))
					continue;
				else if (theCtrlItem.IsOptionOn(2097152ul) && (!m_ThisPage.IsAdmin() || !m_ThisPage.HasRecorcdOpen()))
					continue;
				else if (theCtrlItem.m_Protected > 61 && !m_ThisPage.HasAccessRights(theCtrlItem.m_Protected, 0))
				    continue;

				// Row-spanning items turn off row padding for the rest of this sub-table.
				if (theCtrlItem.GetRowSpan() > 1)
					m_AutoFill = false;


				// VARIABLE items become hidden fields unless the page is view-only.
				if (theCtrlItem.m_ItemType == CTRLITEMTYPE.VARIABLE)
				{
                    if (!IsViewOnlyMode())
					    ShowHiddenField(theCtrlItem.m_Name, CurrentDataSet.ItemString(theCtrlItem.m_Name));
				}
				else if (theCtrlItem.IsDataItem)
				{
					if (needtohide || m_GroupNoneVisible)
					{
					}
					else
					{
						// Wraps when the item asks for a new line or wouldn't fit: with 8 columns
						// and 6 used, an item needing 4 cells gives 10 > 8. With no open row
						// ColumnIndex is -1, and the cell builders start a row themselves.
						if (theCtrlItem.m_StartNewLine || ColumnIndex + theCtrlItem.GetNumberOfCell() > m_MaxColumn)
							NewLine();
						CreateInputItem(theCtrlItem, -1);
					}
				}
				else
				{
					if (theCtrlItem.m_ItemType == CTRLITEMTYPE.TABLEGROUPSTART)
					{
						// Group starts always get an id string.
						theCtrlItem.m_ShowID  = true;
					}
					
					StringBuilder idstr = new StringBuilder();
					// Builds the element's id string, adding display:none and resetting the value
					// when the item is hidden.
					if (theCtrlItem.m_ShowID || needtohide)
					{
						idstr.Append("id=");
						idstr.Append(m_IDPrefix);
						idstr.Append(theCtrlItem.m_Name);
						idstr.Append(" style=display:");
						if (needtohide || !IsVisible(theCtrlItem.m_Name))
						{
							ResetItemValue(theCtrlItem);
							idstr.Append("none");
						}
					}

					// A group start opens the group, raises the depth and locks or hides its items
					// according to the group's own options; a group end reverses this.
					if (theCtrlItem.m_ItemType == CTRLITEMTYPE.TABLEGROUPSTART)
					{
						StartTableGroup(theCtrlItem.m_SubTableColumns, theCtrlItem.m_Name, idstr.ToString());
						m_InTableGroup++;
						if (!IsEditable(theCtrlItem.m_Name))
							m_GroupDisable		= true;
						if (!IsVisible(theCtrlItem.m_Name))
							m_GroupNoneVisible	= true;
					}
					else if (theCtrlItem.m_ItemType == CTRLITEMTYPE.TABLEGROUPEND)
					{
						EndingTableGroup(theCtrlItem.m_SubTableColumns);
						m_InTableGroup--;
						m_GroupDisable		= false;
						m_GroupNoneVisible	= false;
					}
					else if (theCtrlItem.m_ItemType == CTRLITEMTYPE.SUBTABLE)
					{
						if (theCtrlItem.m_SubTableColumns > 0)
						{
							StartNewSubTable(theCtrlItem.m_SubTableColumns, null, m_InteriorBorder, idstr.ToString(), null);

							m_InSubTable = true;
							SetStyleCtrl(theCtrlItem.m_StyleCtrl);
						}
						else
						{
							StartNewSubTable(m_MaxColumn, null, m_InteriorBorder, idstr.ToString(), null);
							m_InSubTable = false;
							SetStyleCtrl(theCtrlItem.m_StyleCtrl);
						}
						if (! theCtrlItem.m_HideTitle)
							BuildSubHeader("&nbsp;" + theCtrlItem.m_Text, 30, theCtrlItem.OutputAlign);
					}
					else if (theCtrlItem.m_ItemType == CTRLITEMTYPE.HEADER1)
					{
						NewLine();
						BuildSubHeader("&nbsp;" + theCtrlItem.m_Text, 30, theCtrlItem.OutputAlign);
					}
					else if (theCtrlItem.m_ItemType == CTRLITEMTYPE.DIVIDER)
					{
						// Divider items become a white 5-pixel spacer row.
						ShowLineSpace(5, 0, "#ffffff");
					}
					else if (theCtrlItem.m_ItemType == CTRLITEMTYPE.NOTES)
					{
						if (theCtrlItem.m_StartNewLine || ColumnIndex + theCtrlItem.GetNumberOfCell() > m_MaxColumn)
							NewLine();
						BuildTableTD(m_StyleTitle, theCtrlItem.GetCellSpan(), theCtrlItem.GetRowSpan(), m_ContentCellWidth, theCtrlItem.OutputAlign, "&nbsp;"+ GetItemTileLable(theCtrlItem), idstr.ToString());
					}
					else if (theCtrlItem.m_ItemType == CTRLITEMTYPE.EMPTY)
					{
						if (theCtrlItem.m_StartNewLine || ColumnIndex + theCtrlItem.GetNumberOfCell() > m_MaxColumn)
							NewLine();
						BuildTableTD(m_StyleTitle, theCtrlItem.GetCellSpan(), theCtrlItem.GetRowSpan(), m_ContentCellWidth, theCtrlItem.OutputAlign, "&nbsp;", idstr.ToString());
					}
					else if (theCtrlItem.m_ItemType == CTRLITEMTYPE.SUBMODULE)
					{
						if (theCtrlItem.m_StartNewLine || ColumnIndex + theCtrlItem.GetNumberOfCell() > m_MaxColumn)
							NewLine();
						ShowSubModuleTable(theCtrlItem);
					}
					else if (theCtrlItem.m_ItemType == CTRLITEMTYPE.GRAPHICCHART)
					{
						if (theCtrlItem.m_StartNewLine || ColumnIndex + theCtrlItem.GetNumberOfCell() > m_MaxColumn)
							NewLine();
						if (!IsEditMode())
							ShowGraphicChartImage(theCtrlItem);
					}
					else if (theCtrlItem.m_ItemType == CTRLITEMTYPE.IMAGE)
					{
						if (theCtrlItem.m_Expression.Length > 0)
							ShowSharedImage(theCtrlItem);
						else if (IsEditMode())
							ShowImageEditList(theCtrlItem);
						else
							ShowImageList(theCtrlItem);
					}
					else if (theCtrlItem.m_ItemType == CTRLITEMTYPE.PAGEDIVIDER  && m_ToPrinter)
					{
						// When printing, a page divider closes the table, inserts a page-break
						// paragraph and passes a new table tag as leading text of the next
						// sub-table's stored table info.
						StringBuilder tableinfo = new StringBuilder();
						tableinfo.Append("</table>\n");
						tableinfo.Append("\n\n<P CLASS=\"breakhere\">\n");
                        tableinfo.Append(@"<table");

                        if (m_TableStyle!=null)
                        {
                            tableinfo.Append(" class=\"");
                            tableinfo.Append(m_TableStyle);
                            tableinfo.Append('\"');
                        }
                        tableinfo.Append(@" border=""0"" cellpadding=""0"" cellspacing=""0"" width=""");
						tableinfo.Append(m_Width);
						if (m_Width <= 100)
							tableinfo.Append(@"%");
						tableinfo.Append("\">\n");
						StartNewSubTable(m_MaxColumn, tableinfo.ToString(),  m_InteriorBorder, null, null);
						m_PageCount++;
					}

				}
			}
			// Commits the last row; NewLine leaves an empty row open, which later closes to
			// nothing.
			if (ColumnIndex > 0)
				NewLine();
		}
		/// <summary>
		/// Runs the item's expression first, then asks the page for the sub-module contents with
		/// the parent item id added to the properties; without properties the cell is empty. The
		/// cell's id string has an empty display value.
		/// </summary>
		public void ShowSubModuleTable(InputControl theCtrlItem)
		{
			string theModuleTable = "";
			CurrentDataSet.ScriptExecute(theCtrlItem.m_Expression); 
			DataContainer properties = this.GetCtrlItemProperties(theCtrlItem);
			if (properties != null)
			{
				properties.m_Properties.AddItem("ParentItemID", theCtrlItem.ItemUniqueID);
				theModuleTable = m_ThisPage.GetSubModuleContents(properties);
			}

			StringBuilder idstr = new StringBuilder();
			idstr.Append("id=");
			idstr.Append(m_IDPrefix);
			idstr.Append(theCtrlItem.m_Name);
			idstr.Append(" style=display:");
			BuildTableTD(m_StyleContent, theCtrlItem.GetCellSpan(), theCtrlItem.GetRowSpan(), 0, theCtrlItem.OutputAlign, theModuleTable, idstr.ToString());

		}
		/// <summary>
		/// Chart image whose URL carries the record, group, module, control id and width.
		/// </summary>
		public void ShowGraphicChartImage(InputControl theCtrlItem)
		{
			StringBuilder ImageUrl = new StringBuilder();
			ImageUrl.Append("<img border=\"0\" src=\"ChartComposer.aspx?type=405&recordid=");
			ImageUrl.Append(m_ThisPage.RecordID);
			ImageUrl.Append("&groupid=");
			ImageUrl.Append(m_ThisPage.m_CurrentUser.GroupID);
			ImageUrl.Append("&ModuleID=");
			ImageUrl.Append(m_InputCtrlSets.m_ModuleID);
			ImageUrl.Append("&CtrlItemID=");
			ImageUrl.Append(theCtrlItem.ItemUniqueID);
			ImageUrl.Append("&width=");
			ImageUrl.Append(theCtrlItem.m_Length);
			ImageUrl.Append("\">\n");

			BuildTableTD(m_StyleContent, theCtrlItem.GetCellSpan(), theCtrlItem.GetRowSpan(), 0, theCtrlItem.OutputAlign, 
				ImageUrl.ToString(), null);
		}
		
		/// <summary>
		/// Image list from the comma-separated expression result; entries of three characters or
		/// fewer are skipped. A new row starts once the summed m_Length of images exceeds 1024.
		/// Positive ids with a stored image use getimage, others a placeholder, and a null result
		/// adds no cell.
		/// </summary>
		public void ShowSharedImage(InputControl theCtrlItem)
		{
			string imagename;
			StringBuilder strbuilder = new StringBuilder();
			object imagelist	= CurrentDataSet.ScriptExecute(theCtrlItem.m_Expression);
			if (imagelist == null) 
				return;

			strbuilder.Append("<table cellpadding=\"0\" cellspacing=\"0\" width=\"100%\" border=\"0\">\n");
			strbuilder.Append("<tr>");
			int RowCount = 0;
			foreach (string p in imagelist.ToString().Split(','))
			{
				imagename	= p;
				if (imagename.Length > 3)
				{
					if (RowCount > 1024)
					{
						strbuilder.Append("</tr><tr>");
						RowCount = 0;
					}

					strbuilder.Append("<td align='left'>");
					strbuilder.Append(m_DefaultNowrap);
					strbuilder.Append(@">");

					int themaximageid = WebPageLib.ConvertToInt32(imagename);
					if (themaximageid > 0 && m_ThisPage.HasImage(1, themaximageid))
					{
						strbuilder.Append("<img src=\"getimage.aspx?type=1&imageid=");
						strbuilder.Append(System.Web.HttpUtility.HtmlAttributeEncode(imagename));
						strbuilder.Append("\">\n");
					}
					else
					{
						strbuilder.Append("<img src=\"images/pic0.jpg\">");
					}


					strbuilder.Append("</td>\n");
					RowCount += theCtrlItem.m_Length;
				}
			}
			strbuilder.Append("</tr>");
			strbuilder.Append("</table>\n");


			BuildTableTD(m_StyleContent, theCtrlItem.GetCellSpan(), theCtrlItem.GetRowSpan(), 0, theCtrlItem.OutputAlign, strbuilder.ToString(), null);
			
		}
		
		/// <summary>
		/// Same row layout built from the item's own value, each image rendered by the page at
		/// m_Length.
		/// </summary>
		public void ShowImageList(InputControl theCtrlItem)
		{
			string imagename;
			StringBuilder strbuilder = new StringBuilder();
			string imagelist		= m_ThisPage.ValueString(theCtrlItem.m_Name);
			strbuilder.Append("<table cellpadding=\"0\" cellspacing=\"0\" width=\"100%\" border=\"0\">\n");
			strbuilder.Append("<tr>");
			int RowCount = 0;
			foreach (string p in imagelist.Split(','))
			{
				imagename	= p;
				if (imagename.Length > 3)
				{
					if (RowCount > 1024)
					{
						strbuilder.Append("</tr><tr>");
						RowCount = 0;
					}
					strbuilder.Append("<td align='left' valign='top' nowrap>");
                    strbuilder.Append(m_ThisPage.ShowRecordImage(imagename, theCtrlItem.m_Length, true));
					strbuilder.Append("</td>\n");
					RowCount += theCtrlItem.m_Length;
				}
			}
			strbuilder.Append("</tr>");
			strbuilder.Append("</table>\n");

			BuildTableTD(m_StyleContent, theCtrlItem.GetCellSpan(), theCtrlItem.GetRowSpan(), 0, theCtrlItem.OutputAlign, strbuilder.ToString(), null);
			
		}
		
		/// <summary>
		/// Edit list: posts the current list as a hidden field, shows each image with replace and
		/// delete buttons, then an add button for the next name. With no images that name is
		/// PrefixKey-RecordID-1, so record 42 gives the prefix followed by -42-1; otherwise it is
		/// the next serial after the last name.
		/// </summary>
		public void ShowImageEditList(InputControl theCtrlItem)
		{
			string imagename="";
			StringBuilder strbuilder = new StringBuilder();
			string imagelist		= m_ThisPage.ValueString(theCtrlItem.m_Name);
			ShowHiddenField(theCtrlItem.m_Name, imagelist);
			strbuilder.Append("<table cellpadding=\"0\" cellspacing=\"0\" width=\"100%\" border=\"0\">\n");
			foreach (string p in imagelist.Split(','))
			{
				if (p.Length > 3)
				{
					imagename	= p;
					strbuilder.Append("<tr>");
					strbuilder.Append("<td align='left' valign='top' nowrap>");
                    strbuilder.Append(m_ThisPage.ShowRecordImage(imagename, 100, false));
                    strbuilder.Append("</td>\n");

					strbuilder.Append("<td align='left' valign='bottom' nowrap>");
					strbuilder.Append(WebPageLib.ButtonBuilder("javascript:OnClickUploadImage('" + System.Web.HttpUtility.JavaScriptStringEncode(imagename) + "', " + m_InputCtrlSets.m_ModuleID.ToString() + ")", "替换图片", 0));
					strbuilder.Append("</td>\n");
					strbuilder.Append("<td align='left' valign='bottom' nowrap>");
					strbuilder.Append(WebPageLib.ButtonBuilder("javascript:OnClickDeleteImage('" + System.Web.HttpUtility.JavaScriptStringEncode(imagename) + "', " + m_InputCtrlSets.m_ModuleID.ToString() + ")", "删除图片", 0));
					strbuilder.Append("</td>\n");
					strbuilder.Append("</tr>");
				}
			}
			if (imagename.Length < 3)
				imagename  = theCtrlItem.PrefixKey + "-" + m_ThisPage.RecordID.ToString()	+ "-1";
			else
				imagename = WebPageLib.GetNextSerialString(imagename);

			strbuilder.Append(@"<tr><td align='left' height=40 valign='bottom' colspan=3 nowrap><hr></td></tr>");
			strbuilder.Append("<tr>");
			strbuilder.Append("<td align='left' valign='bottom' colspan=3 nowrap>");
			strbuilder.Append(WebPageLib.ButtonBuilder("javascript:OnClickUploadImage('" + System.Web.HttpUtility.JavaScriptStringEncode(imagename) + "', " + m_InputCtrlSets.m_ModuleID.ToString() + ")", "加入图片", 0));
			strbuilder.Append("</td>\n");
			strbuilder.Append("</tr>");
			strbuilder.Append("</table>\n");

			BuildTableTD(m_StyleContent, theCtrlItem.GetCellSpan(), theCtrlItem.GetRowSpan(), 0, theCtrlItem.OutputAlign, strbuilder.ToString(), null);
		}
	}
}
