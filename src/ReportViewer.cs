/*
 * Renders a ReportDataGrid<T> through the WebReportBuilder base, either as HTML table rows or as
 * CSV text, both appended to m_HTMLString. BuildReportHTML is the screen and printer entry point.
 * It merges the grid's output options and writes the title table, an optional spanned group-header
 * row and the column header, which appears once on screen and once per printed page. It then
 * writes one row per line through BuildReportLine, followed by the summary line, notes, summary
 * text and finally a record count or navigator bar. BuildDownloadData follows the same order for
 * CSV through the BuildCSVLine overloads.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace MelraBex
{
    /// <summary>
    /// Report Viewer, using ReportDataset data set as support data
    /// </summary>
    public class ReportViewer<T> : WebReportBuilder where T : IKeyObject, IReportLine<T>, IComparable<T>, new()
    {
        /// <summary>
        /// The grid being rendered, set from the constructor argument; its flags (line number, line
        /// header, subheader, paging) decide which cells each row gets.
        /// </summary>
        public ReportDataGrid<T> objDataset { get; set; }


        /// <summary>
        /// Passes the grid's m_ReportID to the base as the report id, so datagrid is dereferenced
        /// here and must not be null.
        /// </summary>
        public ReportViewer(WebPageLib page,
                            ReportDataGrid<T> datagrid,
                            int width,
                            bool border,
                            OUTPUTMODE outmode)
            : base(page, datagrid.m_ReportID, width, border, outmode)
        {
            objDataset = datagrid;
        }

        /// <summary>
        /// Writes the grand-total row from objDataset.m_Summery; BuildReportHTML calls it only when
        /// OO_BSUMMERY is on and m_Summery exists. For each column the first matching case wins: a
        /// blank cell if the column suppresses summaries, "-" if the column has a setting with
        /// option 4 off, else the summary's own text for that column number, falling back to its
        /// ordinary column text when that is null.
        /// </summary>
        public void BuildReportSummeryLine()
        {
            List<ColumnDefine> Headers = objDataset.m_ColumnHeader;
            NewLine();
            if (objDataset.m_ShowLineNumber)
            {
                // Blank placeholder under the line-number column, since the summary row has no
                // line number.
                BuildListTD("&nbsp;", null, null);
            }

            if (objDataset.m_ShowLineHeader)
            {
                if (objDataset.m_Summery.m_Link != null)
                {
                    BuildListTD(objDataset.m_Summery.m_Header, objDataset.m_Summery.m_Link);
                }
                else
                {
                    BuildListTD(objDataset.m_Summery.m_Header);
                }
            }
            if (objDataset.m_SubHeader != null)
            {
                // Holds the subheader position, since the summary has no subheader text of its
                // own.
                BuildListTD(" ");    // Blank column for subheader
            }

            foreach (ColumnDefine theCol in Headers)
            {
                if (theCol.m_SuppressSummary)
                {
                    BuildListTD(" ");
                    continue;
                }
                // A column's own alignment wins and an empty one falls back to the grid-wide
                // m_CellAlign; BuildNumberReportLine and BuildReportLine use the same rule, while
                // header cells use m_Align without the fallback.
                string cellalgn = theCol.m_Align;
                if (string.IsNullOrEmpty(cellalgn))
                {
                    cellalgn = objDataset.m_CellAlign;
                }
                if (theCol.m_ColSetting != null && !theCol.m_ColSetting.IsOptionOn(4))
                {
                    BuildListTD("-", null, cellalgn);
                    continue;
                }
                string display = objDataset.m_Summery.GetSummeryText(theCol.m_ColumnNumber);
                if (display == null)
                {
                    display = objDataset.m_Summery.GetColumnText(theCol);
                }
                BuildListTD(display, null, cellalgn);
            }
            // The right-hand total cell exists only under OO_RSUMMERY; an empty m_SummaryFormat
            // uses the default ToString, otherwise the total is formatted with that format string,
            // as in the other row builders.
            if (IsOptionOn(OO_RSUMMERY))
            {
                if (string.IsNullOrEmpty(m_SummaryFormat))
                {
                    BuildListTD(objDataset.m_Summery.m_Total.ToString(),
                                      null, objDataset.m_SummerAlign);
                }
                else
                {
                    BuildListTD(objDataset.m_Summery.m_Total.ToString(m_SummaryFormat),
                                     null, objDataset.m_SummerAlign);
                }
            }
        }

        /// <summary>
        /// Writes one HTML row for a NumberReportLine; unlike BuildReportLine it never writes a
        /// line-number cell and applies no length limit to cell text. When viewlink is given, every
        /// data cell links to viewlink plus the line and column ids instead of the line's own
        /// per-column links; otherwise each cell uses GetColumnLink.
        /// </summary>
        public void BuildNumberReportLine(NumberReportLine objLine, string viewlink)
        {
            List<ColumnDefine> Headers = objDataset.m_ColumnHeader;
            NewLine();

            if (objDataset.m_ShowLineHeader)
            {
                if (objLine.m_Link != null)
                {
                    BuildListTD(objLine.m_Header, objLine.m_Link);
                }
                else
                {
                    BuildListTD(objLine.m_Header);
                }
            }

            if (objDataset.m_SubHeader != null)
            {
                BuildListTD(objLine.m_SubHeader);
            }
            foreach (ColumnDefine theCol in Headers)
            {
                string cellalgn = theCol.m_Align;
                if (string.IsNullOrEmpty(cellalgn))
                {
                    cellalgn = objDataset.m_CellAlign;
                }
                if (viewlink != null)
                {
                    // Example: viewlink "r.aspx?id=5", m_LineID 12 and column number 3 give
                    // "r.aspx?id=5&line=12&col=3"; since only "&" is appended, viewlink is
                    // expected to already carry a query string.
                    StringBuilder str = new StringBuilder(viewlink);
                    str.Append("&line=");
                    str.Append(objLine.m_LineID);
                    str.Append("&col=");
                    str.Append(theCol.m_ColumnNumber);

                    string alllinktext = objLine.GetColumnText(theCol);
                    BuildListTD(alllinktext, str.ToString(), cellalgn);
                    continue;
                }
                string fl = objLine.GetColumnText(theCol);
                BuildListTD(fl, objLine.GetColumnLink(theCol), cellalgn);
            }
            if (IsOptionOn(OO_RSUMMERY))
            {
                if (string.IsNullOrEmpty(m_SummaryFormat))
                {
                    BuildListTD(objLine.m_Total.ToString(),
                                      null, objDataset.m_SummerAlign);
                }
                else
                {
                    BuildListTD(objLine.m_Total.ToString(m_SummaryFormat),
                                     null, objDataset.m_SummerAlign);
                }
            }
        }

        /// <summary>
        /// Writes one data row. LineNo is shown as given, and the row is opened with the line's
        /// link and record id. For each column the first matching case decides the cell: an
        /// AJAX-command column on screen keeps its own column link; otherwise a non-null ViewLink
        /// makes a cross-link with line and column ids; otherwise the column's own link is used.
        /// Cell text goes through Utils.GetDisplayTitle with m_MaxLength only on screen and only
        /// when that length is positive.
        /// </summary>
        public void BuildReportLine(int LineNo, T objLine, string ViewLink)
        {
            List<ColumnDefine> Headers = objDataset.m_ColumnHeader;
            NewLine(false, objLine.m_Link, null, objLine.m_LineRecordID);
            if (objDataset.m_ShowLineNumber)
            {
                BuildListTD(LineNo.ToString());
            }

            if (objDataset.m_ShowLineHeader)
            {
                if (objLine.m_Link != null)
                {
                    BuildListTD(objLine.m_Header, objLine.m_Link);
                }
                else
                {
                    BuildListTD(objLine.m_Header);
                }
            }

            if (objDataset.m_SubHeader != null)
            {
                BuildListTD(objLine.m_SubHeader);
            }

            foreach (ColumnDefine theCol in Headers)
            {
                string cellalgn = theCol.m_Align;
                if (string.IsNullOrEmpty(cellalgn))
                {
                    cellalgn = objDataset.m_CellAlign;
                }

                // Checked before ViewLink, so on screen an AJAX column keeps its own link even
                // when cross-links are on; when printing, this branch is skipped and ViewLink
                // applies.
                if (!m_ToPrinter && theCol.m_AjaxCmd != AJAXJOB.NONE)    // Old Interface
                {
                    string fl = objLine.GetColumnText(theCol);
                    if (theCol.m_MaxLength > 0)
                    {
                        fl = Utils.GetDisplayTitle(fl, theCol.m_MaxLength);
                    }
                    string linkstr = objLine.GetColumnLink(theCol);
                    BuildListTD(fl, linkstr, cellalgn);
                    continue;
                }
                if (ViewLink != null)
                {
                    StringBuilder str = new StringBuilder(ViewLink);
                    str.Append("&line=");
                    str.Append(objLine.m_LineID);
                    str.Append("&col=");
                    str.Append(theCol.m_ColumnNumber);

                    string alllinktext = objLine.GetColumnText(theCol);
                    if (!m_ToPrinter && theCol.m_MaxLength > 0)
                    {
                        alllinktext = Utils.GetDisplayTitle(alllinktext, theCol.m_MaxLength);
                    }

                    BuildListTD(alllinktext, str.ToString(), cellalgn);
                }
                else
                {
                    string fl = objLine.GetColumnText(theCol);
                    if (!m_ToPrinter && theCol.m_MaxLength > 0)
                    {
                        fl = Utils.GetDisplayTitle(fl, theCol.m_MaxLength);
                    }
                    BuildListTD(fl, objLine.GetColumnLink(theCol), cellalgn);
                    continue;
                }
            }
            if (IsOptionOn(OO_RSUMMERY))
            {
                if (string.IsNullOrEmpty(m_SummaryFormat))
                {
                    BuildListTD(objLine.m_Total.ToString(),
                                      null, objDataset.m_SummerAlign);
                }
                else
                {
                    BuildListTD(objLine.m_Total.ToString(m_SummaryFormat),
                                     null, objDataset.m_SummerAlign);
                }
            }
        }

        /// <summary>
        /// Writes the column-title cells and stores their count in m_ColumnCount; it does not call
        /// NewLine itself. The line-header and subheader titles become sort links when their sort
        /// flags are set, and data column titles use each column's m_HeaderLink with its own
        /// alignment.
        /// </summary>
        public void BuildReportHeader()
        {
            if (objDataset.m_ShowLineNumber)
            {
                BuildListTD("&nbsp;", null, null);
            }
            // TotalCount counts the line-header, inline-notes, per-column and total cells; the
            // line-number and subheader cells are not added to it.
            int TotalCount = 0;
            if (objDataset.m_ShowLineHeader)
            {
                TotalCount++;
                if (objDataset.m_LineHeaderSort)
                {
                    // The link reloads this script through AJAXLoader with the report id, the
                    // current job and sortby=-1; the subheader link below uses sortby=-2.
                    string jslink = string.Format("javascript:AJAXLoader('{0}?recordid={1}&job={2}&sortby=-1', '');",
                        m_ThisPage.ScriptName, m_ReportID, m_ThisPage.JobName);
                    BuildListTD(objDataset.m_LineHeaderTitle, jslink, null);
                }
                else
                {
                    BuildListTD(objDataset.m_LineHeaderTitle, null, null);
                }
            }

            if (objDataset.m_SubHeader != null)
            {
                if (objDataset.m_LineSubheaderSort)
                {
                    string jslink = string.Format("javascript:AJAXLoader('{0}?recordid={1}&job={2}&sortby=-2', '');",
                        m_ThisPage.ScriptName, m_ReportID, m_ThisPage.JobName);
                    BuildListTD(objDataset.m_SubHeader, jslink, null);
                }
                else
                {
                    BuildListTD(objDataset.m_SubHeader);
                }
            }
            if (objDataset.m_ShowInlineNotes)
            {
                TotalCount++;
                BuildListTD("&nbsp;", null, null);
            }
            for (int i = 0; i < objDataset.m_ColumnHeader.Count; i++)
            {
                string alignment = objDataset.m_ColumnHeader[i].m_Align;
                BuildListTD(objDataset.m_ColumnHeader[i].m_Header, objDataset.m_ColumnHeader[i].m_HeaderLink, alignment);
                TotalCount++;
            }
            if (IsOptionOn(OO_RSUMMERY))
            {
                TotalCount++;
                // Title of the total column that the row builders fill when OO_RSUMMERY is on.
                BuildListTD("合计", null, null);
            }
            m_ColumnCount = TotalCount;
        }

        /// <summary>
        /// Convenience overload using the grid's m_Title as the report title; a null grid returns
        /// false without building anything.
        /// </summary>
        public bool BuildReportHTML(PageAttribute PageStat, int offset, int pagelength)
        {
            if (objDataset == null)
            {
                return false;
            }
            return BuildReportHTML(PageStat, offset, pagelength, objDataset.m_Title);
        }

        /// <summary>
        /// Hook for subclasses, called by BuildReportHTML only in SCREEN output mode and before the
        /// title table is written; it does nothing here.
        /// </summary>
        public virtual void BuildReportStyle()
        {
        }

        /// <summary>
        /// Builds the HTML for lines from offset onward and returns true on success. It returns
        /// false with no output for a null grid, a zero pagelength (the printer path takes a
        /// remainder by it) or a grid that is already being built. IsBuilding guards against
        /// re-entry and is cleared in the finally block. Any exception is logged with the current
        /// row index and also gives false.
        /// </summary>
        public bool BuildReportHTML(PageAttribute PageState, int offset, int pagelength, string title)
        {
            if (objDataset == null || pagelength == 0)
            {
                return false;
            }
            if (objDataset.IsBuilding)
            {
                return false;
            }
            objDataset.IsBuilding = true;
            int i = 0;
            try
            {
                if (m_ThisPage != null)
                {
                    m_ThisPage.SetTableStyle(this);
                }
                // Options are ORed together, so options set on the viewer and on the grid both
                // apply.
                m_OutputOption = m_OutputOption | objDataset.m_OutputOption;

                m_SummaryFormat = objDataset.m_SummaryFormat;

                m_LineSelectAble = objDataset.m_LineSelectAble;
                // This changes the grid's own flag, so the line header stays hidden for later
                // renderings of the same grid.
                if (IsOptionOn(OO_HIDELEFTHEADER))
                {
                    objDataset.m_ShowLineHeader = false;
                }
                // Printer mode sets m_ToPrinter, which switches to per-page output, skips cell
                // length limits and AJAX links, and ends the method before any navigator bar.
                if (m_OutputMode == OUTPUTMODE.PRINTER)
                {
                    m_ToPrinter = true;
                }
                if (m_ScriptName == null)
                {
                    m_ScriptName = m_ThisPage.ScriptName;
                }
                if (m_OutputMode == OUTPUTMODE.SCREEN)
                {
                    BuildReportStyle();
                }

                #region Build Report

                // The opening title table; in printer mode each page later writes its own title
                // table inside the loop.
                BuildListTable(title, "rpttitle", PageState);

                int y;
                string printTitle = null;

                m_PageCount = 0;

                // Printer styling comes from the grid's ReportSetting: line height and font sizes
                // for head, content, title and note cells, all in black. printTitle is the user's
                // group title followed by the setting's title, used by the per-page header below.
                if (m_ToPrinter && objDataset.m_ReportSetting != null)
                {
                    SetLineHeight(objDataset.m_ReportSetting.m_LineHeight);

                    BuildStyle("TD.rpthead", objDataset.m_ReportSetting.m_Fontsize,
                                null, "#000000");
                    BuildStyle("TD.rptcontent", objDataset.m_ReportSetting.m_Fontsize,
                                null, "#000000");
                    BuildStyle("TD.rpttitle", objDataset.m_ReportSetting.m_TitleFontSize,
                                null, "#000000");
                    BuildStyle("TD.rptnote", objDataset.m_ReportSetting.m_NoteFontSize,
                                null, "#000000");

                    StringBuilder header = new StringBuilder();
                    header.Append(m_ThisPage.m_CurrentUser.GetGroupTitle());
                    header.Append(objDataset.m_ReportSetting.m_Title);
                    printTitle = header.ToString();
                }

                // Optional group-header row, where each ColumnData spans m_Span columns; an extra
                // blank cell sits over the line-number column when that column is shown.
                if (objDataset.m_ColumnDataList != null &&
                    objDataset.m_ColumnDataList.Count > 0)
                {
                    //
                    // print table head
                    //
                    if (objDataset.m_ShowLineNumber)
                    {
                        BuildListWidthTH("&nbsp;", 0);
                    }
                    for (y = 0; y < objDataset.m_ColumnDataList.Count; y++)
                    {
                        ColumnData _coldata = objDataset.m_ColumnDataList[y];
                        BuildListWidthTH(_coldata.m_Text, _coldata.m_Span);
                    }
                    NewLine();
                }
                //
                // Print Page Header
                //
                if (!m_ToPrinter)
                {
                    // On screen the column header is written once here, while the printer path
                    // writes it per page inside the loop.
                    BuildReportHeader();
                }
                string viewlink = null;
                // Under OO_LINK every data cell links to the page's "crosslink" URL, to which
                // BuildReportLine adds the line and column ids.
                if (IsOptionOn(OO_LINK))
                {
                    viewlink = m_ThisPage.URLBuilder("crosslink");
                }
                // Iterates from offset to the end of the grid. On screen it stops at pagelength
                // lines only when the grid has paging; without paging, all remaining lines are
                // written.
                for (i = offset; i < objDataset.Count; i++)
                {
                    if (!m_ToPrinter)
                    {
                        if (objDataset.m_HasPaging && m_LineCount >= pagelength)
                        {
                            break;
                        }
                    }
                    else
                    {
                        // A printed page starts whenever m_LineCount is a multiple of pagelength.
                        // Example with pagelength 30: at 0 the first page gets its title table and
                        // header with no break; at 30 NewPage is called and a "breakhere"
                        // paragraph opens; at 60 the previous paragraph is closed first, because
                        // only pages after the first open one.
                        if ((m_LineCount % pagelength) == 0)
                        {
                            if (m_PageCount > 0)
                            {
                                NewPage();
                                if (m_PageCount > 1)
                                {
                                    m_HTMLString.Append("\n</P>\n");
                                }
                                m_HTMLString.Append("\n\n\n\n\n\n\n<P CLASS=\"breakhere\">\n");
                            }
                            if (objDataset.m_ReportSetting != null &&
                                objDataset.m_ReportSetting.IsOptionOn(ReportSetting.PRTHEAD))
                            {
                                // With PRTHEAD the page title is printTitle, with today's date in
                                // parentheses formatted by the DATETIMEEDITFMT label; otherwise
                                // the title table is written without text.
                                StringBuilder _header = new StringBuilder("(");
                                _header.Append(DateTime.Today.ToString(ConstLabel.GetLabel(ConstLabel.LABEL.DATETIMEEDITFMT)));
                                _header.Append(")");

                                BuildListTable(printTitle,
                                                "rpttitle",
                                                _header.ToString(),
                                                "rptnote",
                                                m_ThisPage.CSLNPageState);

                            }
                            else
                            {
                                BuildListTable(null, "rpttitle", null, "rptnote", m_ThisPage.CSLNPageState);
                            }
                            m_PageCount++;
                            BuildReportHeader();
                        }
                    }
                    T theLine = objDataset[i];
                    // i + 1 is the 1-based position in the whole grid, so numbering continues
                    // across pages: with offset 20 the first row is numbered 21.
                    BuildReportLine(i + 1, theLine, viewlink);
                }

                // Prin Page Summary
                //
                if (IsOptionOn(OO_BSUMMERY) && objDataset.m_Summery != null)
                {
                    // A missing summary header is filled with the default label on the grid
                    // itself, so the label stays set for later calls.
                    if (objDataset.m_Summery.m_Header == null)
                    {
                        objDataset.m_Summery.m_Header = ConstLabel.GetLabel(ConstLabel.LABEL.CL_合计);
                    }
                    BuildReportSummeryLine();
                }
                //
                // Print Page Notes
                //
                if (objDataset.m_NoteDataList.Count > 0)
                {
                    // Notes form one extra row, with one cell per ColumnData in its own alignment,
                    // after a blank line-number cell when that column is shown.
                    NewLine();
                    if (objDataset.m_ShowLineNumber)
                    {
                        BuildListTD("&nbsp;", null, null);
                    }
                    for (y = 0; y < objDataset.m_NoteDataList.Count; y++)
                    {
                        ColumnData _coldata = objDataset.m_NoteDataList[y];
                        BuildListTD(_coldata.m_Text, null, _coldata.AlignString);
                    }
                }
                //
                // Print Reort Summary
                //
                if (!string.IsNullOrEmpty(objDataset.m_SummaryText) || !string.IsNullOrEmpty(objDataset.m_SummaryLink))
                {
                    NewLine();
                    if (objDataset.m_ShowLineNumber)
                    {
                        BuildListTD("&nbsp;", null, null);
                    }
                    // The summary row is raw HTML: a left cell spanning two columns with
                    // m_SummaryLink, a right cell spanning TotalColumns - 3 with m_SummaryText,
                    // and one trailing cell; with TotalColumns 10 the spans are 2 + 7 + 1 = 10.
                    m_HTMLString.Append("<tr height=25><td colspan=2 align=left>");
                    m_HTMLString.Append(objDataset.m_SummaryLink);
                    m_HTMLString.AppendFormat("&nbsp;</td><td colspan={0} align=right>\n", objDataset.TotalColumns - 3);
                    m_HTMLString.Append(objDataset.m_SummaryText);
                    m_HTMLString.Append("</td><td>&nbsp;\n");
                    m_HTMLString.Append("</td></tr>\n");
                }
                if (m_ToPrinter)
                {
                    // Printed output has no record count and no navigator bar.
                    return true;
                }
                // Paging controls are written only for non-MODULE output of a paged grid without
                // OO_NAVIGATORBAROFF.
                if (m_OutputMode != OUTPUTMODE.MODULE && objDataset.m_HasPaging && !IsOptionOn(OO_NAVIGATORBAROFF))
                {
                    if (m_Styleless)
                    {
                        // In styleless output the list is closed before the navigator bar is
                        // added; with OO_NAVPAGELINE_STYLELESS set, nothing is written here.
                        if (!IsOptionOn(OO_NAVPAGELINE_STYLELESS))
                        {
                            CloseList();
                            string refrshlink = string.Format("{0}?recordid={1}&job={2}",
                                m_ThisPage.ScriptName, m_ReportID, m_ThisPage.JobName);
                            BuildCommand(m_ThisPage.BuildNavigatorBar(ConstLabel.LABEL.CL_共有记录, refrshlink,
                                                                        objDataset.m_TotalReults, pagelength, true, objDataset.ObjectKey), "center");
                        }
                    }
                    else if (pagelength > objDataset.Count)
                    {
                        // When pagelength exceeds the grid's line count, only a total-records line
                        // is shown instead of a navigator bar.
                        m_HTMLString.Append("<table border=0 width='90%'>\n");
                        m_HTMLString.Append("<tr><td class='ListLight' align='center' width='100%' nowrap>\n");
                        m_HTMLString.Append(ConstLabel.GetLabel(ConstLabel.LABEL.CL_共有记录, objDataset.m_TotalReults.ToString()));
                        m_HTMLString.Append("</td></tr></table>\n\n");
                    }
                    else
                    {
                        // The refresh link reloads this script with the report id and job; the
                        // navigator bar also receives the total result count, the page length and
                        // the grid's ObjectKey.
                        string refrshlink = string.Format("{0}?recordid={1}&job={2}",
                            m_ThisPage.ScriptName, m_ReportID, m_ThisPage.JobName);
                        BuildCommand(m_ThisPage.BuildNavigatorBar(ConstLabel.LABEL.CL_共有记录, refrshlink,
                                                                    objDataset.m_TotalReults, pagelength, true, objDataset.ObjectKey), "center");
                    }
                }
                else
                {
                    // Without paging controls, styleless output still writes a NavigatorBar
                    // element, carrying the grid's ObjectKey as data-CacheKey when one exists, and
                    // logs the group id and key.
                    if (m_Styleless && !IsOptionOn(OO_NAVPAGELINE_STYLELESS))
                    {
                        m_HTMLString.Append("<table>");
                        m_HTMLString.Append("<tr><td>\n");
                        if (string.IsNullOrEmpty(objDataset.ObjectKey))
                        {
                            m_HTMLString.AppendFormat("<table class=\"NavigatorBar\" id=\"NavigatorBar\">\n");
                        }
                        else
                        {
                            m_HTMLString.AppendFormat("<span class=\"NavigatorBar\" id=\"NavigatorBar\" data-CacheKey=\"{0}\">", objDataset.ObjectKey);
                        }
                        DataProcessorsBase.RuntimeDebugInfo("BuildReportHTML GroupID:{0} data-CacheKey={1}",
                            m_ThisPage.ThisGroupID, objDataset.ObjectKey);
                        m_HTMLString.Append("</td></tr></table>\n\n");
                    }
                }
                #endregion
                return true;
            }
            catch (Exception e)
            {
                // Logs the group id, ObjectKey, column total and the row index reached, then falls
                // through to return false after the finally block resets IsBuilding.
                DataProcessorsBase.DumpError(e, "???? GroupID: {0}, ObjectKey: {1}, MaxColumns: {2}, RowIndex: {3}",
                    m_ThisPage.ThisGroupID, objDataset.ObjectKey, objDataset.TotalColumns, i);
            }
            finally
            {
                objDataset.IsBuilding = false;
            }
            return false;
        }

        /// <summary>
        /// Writes a CSV row for a NumberReportLine: line header, subheader and data columns, each
        /// followed by a comma, then CRLF. Settings come from the grid passed in, which shadows the
        /// objDataset property. This overload writes no total column and strips no font tags.
        /// </summary>
        public void BuildCSVLine(ReportDataGrid<T> objDataset, NumberReportLine theLine)
        {
            List<ColumnDefine> Headers = objDataset.m_ColumnHeader;
            if (objDataset.m_ShowLineHeader)
            {
                m_HTMLString.Append(Utils.FormatCSVText(theLine.m_Header));
                m_HTMLString.Append(",");
            }

            if (objDataset.m_SubHeader != null)
            {
                m_HTMLString.Append(Utils.FormatCSVText(theLine.m_SubHeader));
                m_HTMLString.Append(",");
            }
            for (int d = 0; d < Headers.Count; d++)
            {
                string fl = theLine.GetColumnText(Headers[d]);
                m_HTMLString.Append(Utils.FormatCSVText(fl));
                m_HTMLString.Append(",");
            }
            m_HTMLString.Append("\r\n");
        }

        /// <summary>
        /// Writes a CSV row for a data line. Every field is followed by a comma, so a row ends with
        /// a trailing comma before CRLF, and empty column text leaves an empty field. Text starting
        /// with "&lt;font" goes through Utils.RemoveFont before CSV formatting. Under OO_RSUMMERY
        /// the total is appended last, formatted as in the HTML rows.
        /// </summary>
        public void BuildCSVLine(ReportDataGrid<T> objDataset, T theLine)
        {
            List<ColumnDefine> Headers = objDataset.m_ColumnHeader;
            if (objDataset.m_ShowLineHeader)
            {
                m_HTMLString.Append(Utils.FormatCSVText(theLine.m_Header));
                m_HTMLString.Append(",");
            }

            if (objDataset.m_SubHeader != null)
            {
                m_HTMLString.Append(Utils.FormatCSVText(theLine.m_SubHeader));
                m_HTMLString.Append(",");
            }
            for (int d = 0; d < Headers.Count; d++)
            {
                string fl = theLine.GetColumnText(Headers[d]);
                if (!string.IsNullOrEmpty(fl))
                {
                    if (fl.StartsWith("<font"))
                    {
                        fl = Utils.RemoveFont(fl);
                    }
                    m_HTMLString.Append(Utils.FormatCSVText(fl));
                }
                m_HTMLString.Append(",");
            }
            if (IsOptionOn(OO_RSUMMERY))
            {
                if (string.IsNullOrEmpty(m_SummaryFormat))
                {
                    m_HTMLString.Append(Utils.FormatCSVText(theLine.m_Total.ToString()));
                }
                else
                {
                    m_HTMLString.Append(Utils.FormatCSVText(theLine.m_Total.ToString(m_SummaryFormat)));
                }
            }
            m_HTMLString.Append("\r\n");
        }

        /// <summary>
        /// Writes the whole grid as CSV into m_HTMLString and always returns true. The order is:
        /// optional group-header row, column-title row, up to maxline data rows, the summary row
        /// under OO_BSUMMERY, a notes row, and the summary text.
        /// </summary>
        public bool BuildDownloadData(int maxline)
        {
            m_OutputOption = m_OutputOption | objDataset.m_OutputOption;
            int i;
            if (objDataset.m_ColumnDataList.Count > 0)
            {
                for (i = 0; i < objDataset.m_ColumnDataList.Count; i++)
                {
                    ColumnData _coldata = objDataset.m_ColumnDataList[i];
                    m_HTMLString.Append(Utils.FormatCSVText(_coldata.m_Text));
                    m_HTMLString.Append(",");
                    // Pads a group title to its span: m_Span 3 gives the text plus three commas,
                    // so the next title starts three fields later.
                    for (int y = 1; y < _coldata.m_Span; y++)
                    {
                        m_HTMLString.Append(",");
                    }
                }
                m_HTMLString.Append("\r\n");
            }
            // Empty fields stand for the line-header and subheader columns, matching the fields
            // BuildCSVLine writes before the data columns.
            if (objDataset.m_ShowLineHeader)
            {
                m_HTMLString.Append(",");
            }
            if (objDataset.m_SubHeader != null)
            {
                m_HTMLString.Append(",");
            }
            for (i = 0; i < objDataset.m_ColumnHeader.Count; i++)
            {
                m_HTMLString.Append(Utils.FormatCSVText(objDataset.m_ColumnHeader[i].m_Header));
                m_HTMLString.Append(",");
            }
            if (IsOptionOn(OO_RSUMMERY))
            {
                m_HTMLString.Append("合计");
            }
            m_HTMLString.Append("\r\n");
            for (i = 0; i < objDataset.Count; i++)
            {
                // Stops once m_LineCount reaches maxline; the loop increments it for each CSV row
                // written.
                if (m_LineCount >= maxline)
                {
                    break;
                }
                T theLine = objDataset[i];
                BuildCSVLine(objDataset, theLine);
                m_LineCount++;
            }

            // Prin Page Summary
            //
            if (IsOptionOn(OO_BSUMMERY) && objDataset.m_Summery != null)
            {
                if (objDataset.m_Summery.m_Header == null)
                {
                    objDataset.m_Summery.m_Header = ConstLabel.GetLabel(ConstLabel.LABEL.CL_合计);
                }
                // The summary row reuses BuildCSVLine, after the same default header is applied as
                // in the HTML path.
                BuildCSVLine(objDataset, objDataset.m_Summery);
            }
            if (objDataset.m_NoteDataList.Count > 0)
            {
                for (i = 0; i < objDataset.m_NoteDataList.Count; i++)
                {
                    ColumnData _coldata = objDataset.m_NoteDataList[i];
                    m_HTMLString.Append(Utils.FormatCSVText(_coldata.m_Text));
                    m_HTMLString.Append(",");
                }
                m_HTMLString.Append("\r\n");
            }
            if (!string.IsNullOrEmpty(objDataset.m_SummaryText))
            {
                // Summary text is written raw, without CSV formatting.
                m_HTMLString.Append(objDataset.m_SummaryText);
                m_HTMLString.Append("\r\n");
            }
            return true;
        }

    }

}
