/*
 * Assembles HTML page fragments and CSV text in StringBuilder buffers, chiefly the m_HTMLString
 * buffer owned by HTMLBuilderBase. TDList holds one table row's cells behind optional leading
 * text, and CustomStyleTable collects such rows and flushes them into a caller's builder, then
 * empties itself. HTMLBuilderBase writes styles, cells, spacers, dividers and paging links into
 * m_HTMLString, writes hidden inputs into m_FormString once that has been set, and turns user text
 * into markup through FormatMessage. Most methods read mode and paging state from the WebPageLib
 * given to the constructor, and m_Styleless switches output to plainer markup.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.ServiceModel;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Data.OracleClient;
using System.Web;
using System.Management;
using System.ServiceProcess;

namespace MelraBex
{
   public class TDList : List<string>
    {
        /// <summary>
        /// Leading text written before the cells; null means nothing is written ahead of them.
        /// </summary>
        private string m_Text;

        public TDList()
        {
            m_Text = null;
        }

        public TDList(string txt)
        {
            m_Text = txt;
        }

        /// <summary>
        /// Writes m_Text, then each cell in order, and closes with "&lt;/tr&gt;\n" only when there
        /// is at least one cell. A line holding only text gets no closing tag from here, so its row
        /// markup is whatever the text itself contains.
        /// </summary>
        public void BuildHTML(StringBuilder HTMLString)
        {
            if (m_Text != null)
            {
                HTMLString.Append(m_Text);
            }

            for (int i = 0; i < this.Count; i++)
            {
                HTMLString.Append(this[i]);
            }

            if (this.Count > 0)
            {
                HTMLString.Append("</tr>\n");
            }
        }
    }

    //==================================================================

    public class CustomStyleTable : List<TDList>
    {
        public string m_TableInfo;
        public int m_MaxColumn;

        public CustomStyleTable(int cols)
        {
            m_MaxColumn = cols;
        }

        /// <summary>
        /// Each call adds a line with text and no cells, so CustomStyleTable.BuildHTML later writes
        /// this text verbatim with no closing &lt;/tr&gt;.
        /// </summary>
        public void AddLineObject(string text)
        {
            this.Add(new TDList(text));
        }

        public void AddLineObject(StringBuilder textlist)
        {
            AddLineObject(textlist.ToString());
        }

        /// <summary>
        /// Flushes every stored line into HTMLString in insertion order, then resets m_TableInfo
        /// and clears the list, so a second call with no new lines writes nothing.
        /// </summary>
        public void BuildHTML(StringBuilder HTMLString)
        {
            for (int c = 0; c < this.Count; c++)
            {
                this[c].BuildHTML(HTMLString);
            }

            m_TableInfo = "";
            this.Clear();
        }

        public int GetLineCount()
        {
            if (this.Count == 0)
                return 0;

            return this.Count;
        }
    }

    //=================================================================================================
    //  一個Page可以分割數個區域，並且在區域中建立Table

    public class HTMLBuilderBase
    {
        // Table
        protected TABLESTYLE m_DisplayStyle;
        public CustomStyleTable m_LineObjectList;
        public string m_TableStyle;
        public string m_TableTitle;
        public string m_StyleContent;   // 若為空值，則表示不置入<td class>
        public string m_StyleTitle;     // 若為空值，則表示不置入<td class>
        public string m_OddColor;

        // HTML Style
        public string m_BaseColor;
        public int m_MaxColumn;
        public int m_LineHeight = 25;
        public int m_Width;
        public int m_Height;
        public bool m_Border;
        public bool m_AutoBottom;

        // 計算table中得row數量
        protected int m_TotalLine;

        // Package
        public WebPageLib m_ThisPage;

        // 是否輸出的內容用在ajax回傳值?
        public AjaxAgrs m_ajaxAgr;
        public bool m_HasSrartCommandLine;

        /// <summary>
        /// Copied from the page in the constructor or set by SetStyleless; when true, most Build
        /// methods write bare markup or nothing at all.
        /// </summary>
        public bool m_Styleless;
        /// <summary>
        /// Attribute fragments spliced into &lt;td&gt; tags, each with its own leading space;
        /// SetStyleless blanks them so cells carry no valign or nowrap.
        /// </summary>
        public string m_Nowrap = " nowrap";
        public string m_DefaultValign = " valign='top'";
        public string m_DefaultNowrap = " valign='top' nowrap";

        public OPENCLOSE m_HeaderStatus;
        public bool m_TableStart;
        public bool m_ToPrinter;
        /// <summary>
        /// Class put on anchors by BuildListTD; an empty value leaves the class attribute out.
        /// </summary>
        public string m_LinkStyle = "ItemSel";

        /// <summary>
        /// Target of ShowHiddenField; while it is null, hidden fields are dropped without output.
        /// </summary>
        protected StringBuilder m_FormString;
        protected StringBuilder m_HTMLString;
        /// <summary>
        /// Row being filled; CurrentRowCellCount reports its cell count, or 0 while it is null.
        /// </summary>
        protected TDList m_CurrentLine;

        // ---------------------------------------
        // 建構子
        //
        public HTMLBuilderBase(WebPageLib page)
        {
            // page may be null: IsEditMode, IsViewOnlyMode, CurrentDataSet and
            // CurrentProcessHandle fall back to defaults, while SetTableStyle, IsDebuger,
            // GetCurrentFunctionIndex and the paging methods need a page.
            m_ThisPage = page;
            // Starts with room for 20000 characters; the builder still grows past that as needed.
            m_HTMLString = new StringBuilder(20000);
            if (m_ThisPage != null)
            {
                // Without a page, m_Styleless keeps its default of false.
                m_Styleless = m_ThisPage.m_Styleless;
            }
        }

        public void SetTableStyle(TABLESTYLE s)
        {
            // Reads the page's flag rather than m_Styleless, so calling SetStyleless on this
            // builder alone does not stop the style from changing.
            if (m_ThisPage.m_Styleless)
                return;

            m_DisplayStyle = s;
        }

        public StringBuilder Builder
        {
            get { return m_HTMLString; }
        }

        public int CurrentRowCellCount
        {
			get	
			{
				if(m_CurrentLine== null)
				{
					return 0;
				}
				return m_CurrentLine.Count; 
			}
        }


        /// <summary>
        /// All AppendFormat overloads write to the same m_HTMLString buffer that Builder returns.
        /// </summary>
        public void AppendFormat(string format, params Object[] args)
        {
            Builder.AppendFormat(format, args);
        }

        // a format containing one format item.
        public void AppendFormat(string format, Object arg0)
        {
            Builder.AppendFormat(format, arg0);
        }

        // a format containing two format items.
        public void AppendFormat(string format, Object arg0, Object arg1)
        {
            Builder.AppendFormat(format, arg0, arg1);
        }

        // a format containing three format items.
        public void AppendFormat(string format, Object arg0, Object arg1, Object arg2)
        {
            Builder.AppendFormat(format, arg0, arg1, arg2);
        }

        /// <summary>
        /// With no page, a new ProcessHandle built from null is returned on each call.
        /// </summary>
        public ProcessHandle CurrentProcessHandle
        {
            get
            {
                if (m_ThisPage != null)
                    return m_ThisPage.m_ProcessHandle;

                return new ProcessHandle(null);
            }
        }

        /// <summary>
        /// Blanks class names and the valign/nowrap fragments so later cells are written without
        /// them; markup already in the buffers is left as it is.
        /// </summary>
        public void SetStyleless()
        {
            m_Styleless = true;
            m_StyleTitle = "";
            m_StyleContent = "";
            m_DefaultNowrap = "";
            m_DefaultValign = "";
            m_Nowrap = "";
            m_LinkStyle = "";
        }

        public int GetTotalLine()
        {
            return m_TotalLine;
        }
        //-------------------------------------------------------------------------------------
        // 檢查是否為Debugger
        //-------------------------------------------------------------------------------------
        public bool IsDebuger()
        {
            return m_ThisPage.IsDebuger();
        }

        /// <summary>
        /// Without a page, edit mode reports false and view-only mode reports true, so pageless
        /// builders behave as read-only.
        /// </summary>
        public bool IsEditMode()
        {
            if (m_ThisPage == null)
                return false;

            return m_ThisPage.IsEditMode();
        }

        public bool IsViewOnlyMode()
        {
            if (m_ThisPage == null)
                return true;

            return m_ThisPage.IsViewOnlyMode();
        }

        /// <summary>
        /// Ignored when there is no page.
        /// </summary>
        public void SetDisableEditMode(bool flag)
        {
            if (m_ThisPage == null)
                return;
            m_ThisPage.SetDisableEditMode(flag);
        }

        /// <summary>
        /// Without a page, each read builds a new PageDataSet on the application's default process
        /// handle with a null second argument.
        /// </summary>
        protected PageDataSet CurrentDataSet
        {
            get
            {
                if (m_ThisPage == null)
                {
                    return new PageDataSet(ActiveUserList.m_Application.GetDefaultProcessHandle(), null);
                }

                return m_ThisPage.m_QueryRS;
            }
        }


        //-------------------------------------------------------------------------------------
        // 在輸出HTML中置入網頁中顯示的格式 (文字大小, 背景顏色, 文字顏色)
        //-------------------------------------------------------------------------------------
        public void BuildStyle(string name, int textsize, string bgcolor, string color)
        {
            // Writes one <style> block for the selector name; for example ("td.x", 12, "#fff",
            // "#000") gives "td.x {font-family :Verdana, Arial; font-size :12px; color :#000;
            // background-color:#fff; ...}". Nothing is written in styleless mode.
            if(m_Styleless)
                return;

            m_HTMLString.Append("\n<style TYPE=\"text/css\">\n");
            m_HTMLString.Append(name);
            m_HTMLString.Append(" {font-family :Verdana, Arial; font-size :");
            m_HTMLString.Append(textsize);
            m_HTMLString.Append("px; color :");
            m_HTMLString.Append(color);
            m_HTMLString.Append("; background-color:");
            m_HTMLString.Append(bgcolor);
            m_HTMLString.Append("; font-weight :normal; text-decoration: none; vertical-align: middle}\n");
            m_HTMLString.Append("</style>\n");
        }

        //-------------------------------------------------------------------------------------
        // 在輸出HTML中置入隱藏的欄位值
        //-------------------------------------------------------------------------------------
        public void ShowHiddenField(string name, int val)
        {
            ShowHiddenField(name, val.ToString());
        }

        public void ShowHiddenField(string name, string val)
        {
            if (m_FormString == null)
                return;

            if (m_Styleless)
            {
                // Styleless output indents the input and adds an id equal to name; styled output
                // writes only the name and value.
                m_FormString.AppendFormat("    <input type=\"hidden\" name=\"{0}\" id=\"{0}\" value=\"{1}\">\n", name, val);
                return;
            }
            m_FormString.Append("<input type=\"hidden\" name=\"");
            m_FormString.Append(name);
            m_FormString.Append("\" value=\"");
            m_FormString.Append(val);
            m_FormString.Append("\">\n");
        }

        //-------------------------------------------------------------------------------------
        // 在筆劃出x的位置, 置入一個寬度width的顏色bar
        //-------------------------------------------------------------------------------------
        public void BuildVerticalBar(int width, string color)
        {
            // Writes a single <td> of the given width, adding bgColor only for a non-empty color;
            // styled mode fills the cell with a 1x1 pixel.gif, styleless leaves it empty.
            m_HTMLString.Append("<td width='");
            m_HTMLString.Append(width);
            if (!String.IsNullOrEmpty(color))
            {
                m_HTMLString.Append("' bgColor='");
                m_HTMLString.Append(color);
            }

            // Each branch begins with the quote that closes whichever attribute was opened last,
            // width or bgColor.
            if (m_Styleless)
            {
                m_HTMLString.Append("'></td>");
                return;
            }

            m_HTMLString.Append("'><img src='images/pixel.gif' WIDTH='1' HEIGHT='1'></td>");
        }

        //-------------------------------------------------------------------------------------
        // 置入一個含連結的欄位
        //-------------------------------------------------------------------------------------
        public void BuildListTD(string txt, string link, string align)
        {
             // Styleless cells take one of four shapes from whether link and align are empty; an
             // empty link gives a plain text cell.
             if (m_Styleless)
            {
                if(String.IsNullOrEmpty(link))
                {
                    if(!String.IsNullOrEmpty(align))
                    {
                        m_HTMLString.AppendFormat("<td align=\"{0}\">{1}</td>", align, txt);
                        return;
                    }
                    
                    m_HTMLString.AppendFormat("<td>{0}</td>", txt);
                    return;
                }

                if(!String.IsNullOrEmpty(align))
                {
                    m_HTMLString.AppendFormat("<td align=\"{0}\"><a href=\"{1}\">{2}</a></td>", align, link, txt);
                    return;
                }

                m_HTMLString.AppendFormat("<td><a href=\"{0}\">{1}</a></td>", link, txt);
                return;
            }
            // Styled attributes come in the order valign, class, nowrap, align; with defaults,
            // m_StyleContent "Cnt" and align "right" this gives <td valign='top' class="Cnt"
            // nowrap align="right" >.
            m_HTMLString.Append("<td");
            m_HTMLString.Append(m_DefaultValign);

            if (!String.IsNullOrEmpty(m_StyleContent))
            {
                m_HTMLString.Append(" class=\"");
                m_HTMLString.Append(m_StyleContent);
                m_HTMLString.Append("\"");
            }

            m_HTMLString.Append(m_Nowrap);
            if (!String.IsNullOrEmpty(align))
            {
                m_HTMLString.Append(" align=\"");
                m_HTMLString.Append(align);
                m_HTMLString.Append("\" ");
            }
            m_HTMLString.Append(">");

            // Tests link for null, not empty, so an empty string still yields an anchor in styled
            // mode; when m_ToPrinter is set the anchor is dropped and only the text is printed.
            if (link != null && !m_ToPrinter)
            {
                m_HTMLString.Append("<a ");

                    if (!String.IsNullOrEmpty(m_LinkStyle))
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

            // Unlinked styled cells get a leading &nbsp;; linked cells do not.
            m_HTMLString.Append("&nbsp;");
            m_HTMLString.Append(txt);
            m_HTMLString.Append("</td>\n");
        }

        //-------------------------------------------------------------------------------------
        // 置入分隔線
        //-------------------------------------------------------------------------------------
        public void BuildDivider(int ColumnCount)
        {
            // Writes two full-width rows spanning ColumnCount columns, a 2px grey line and then a
            // 5px gap; styleless mode writes nothing.
            if (m_Styleless)
            {
                return;
            }

            m_HTMLString.Append("<tr><td colspan=\"");
            m_HTMLString.Append(ColumnCount);
            m_HTMLString.Append("\" height=\"2\" align=\"left\" width=\"100%\" bgcolor=\"dddddd\"><img src=\"images/pixel.gif\"></td></tr>\n");
            m_HTMLString.Append("<tr><td colspan=\"");
            m_HTMLString.Append(ColumnCount);
            m_HTMLString.Append("\" height=\"5\" align=\"left\" width=\"100%\"><img src=\"images/pixel.gif\"></td></tr>\n");
        }

        //-------------------------------------------------------------------------------------
        // 置入個space空隙用以拉開欄位之間的寬度
        //-------------------------------------------------------------------------------------
        public void BuildLineSpace(int height, string color)
        {
            if (m_Styleless)
            {
                return;
            }

            // Writes a complete one-row table, unlike BuildTableLineSpace, which writes only a
            // <tr> into a table the caller has open.
            m_HTMLString.Append("<table cellpadding=\"0\" cellspacing=\"0\" width=\"100%\" border=\"0\">\n");
            m_HTMLString.Append("<tr><td height='");
            m_HTMLString.Append(height);
            if (!String.IsNullOrEmpty(color))
            {
                m_HTMLString.Append("' bgColor='");
                m_HTMLString.Append(color);
            }
            m_HTMLString.Append("'><img src='images/pixel.gif' WIDTH='1' HEIGHT='1'></td></tr>\n");
            m_HTMLString.Append("</table>\n");
        }

        //-------------------------------------------------------------------------------------
        // 置入個space空隙用以拉開欄位之間的寬度
        //-------------------------------------------------------------------------------------
        public void BuildTableLineSpace(int height, int colspan, string color)
        {
            if (m_Styleless)
            {
                return;
            }

            // Emits only a <tr>, so a table must already be open; colspan gives the number of
            // columns the spacer row spans.
            m_HTMLString.Append("<tr><td height='");
            m_HTMLString.Append(height);
            m_HTMLString.Append("' colspan='");
            m_HTMLString.Append(colspan);

            if (!String.IsNullOrEmpty(color))
            {
                m_HTMLString.Append("' bgColor='");
                m_HTMLString.Append(color);
            }
            m_HTMLString.Append("'><img src='images/pixel.gif' WIDTH='1' HEIGHT='1'></td></tr>\n");
        }

        //-------------------------------------------------------------------------------------

        public void SmallTableButton(string url, string text, int len)
        {
            m_HTMLString.Append(WebPageLib.ButtonBuilder(url, text, len));
        }

        //-------------------------------------------------------------------------------------
        // Get HTML : m_HTMLString.ToString()
        //-------------------------------------------------------------------------------------
        public virtual String GetHTMLString()
        {
            // Returns the accumulated text without clearing the buffer, so repeated calls include
            // all earlier output.
            return m_HTMLString.ToString();
        }

        //------------------------預留給寫入什麼時候有編輯功能判斷---------------------------------
        public virtual string GetImageSource(String path, bool bEdit)
        {
            // Returns the path unchanged; FormatMessage passes values here already lower-cased,
            // and an override can map them.
            return path;
        }
        //---------------------------------------------------------------

        public string FormatMessage(string strLine, bool EnableLink, bool KeepTag)
        {
            // Same as the four-argument form with bEdit false.
            return FormatMessage(strLine, EnableLink, KeepTag, false);
        }

        public virtual string FormatMessage(string strLine, bool EnableLink, bool KeepTag, bool bEdit)
        {
            // Null or empty input yields an empty string.
            if (strLine == null || strLine.Length < 1)
                return "";

            StringBuilder newLine = new StringBuilder();
            try
            {
                // TrimEnd(null) removes trailing white space only; leading spaces remain.
                strLine = strLine.TrimEnd(null); // 移除尾部的空白或分隔符號

                bool doNL2Br = true;
                // Only a "<table" at the very start of the text turns off the <br> conversion for
                // the whole text.
                if (Utils.LeftCompare(strLine, 0, "<table"))
                    doNL2Br = false;

                // The loop has no increment: every branch advances i itself, and branches ending
                // in continue skip the shared tail.
                for (int i = 0; i < strLine.Length; )
                {
                    // 若是支持a連結標籤
                    if (Utils.LeftCompare(strLine, i, "<a href"))
                    {
                        // Copies the opening tag up to '>', swapping curly double quotes for
                        // apostrophes, then copies up to the next '>' as well; for example "<a
                        // href=“x”>go</a>" becomes "<a href='x'>go</a>".
                        newLine.Append("<a href");
                        i += 7;
                        // Marks the position after "<a href", so without KeepTag only the rest of
                        // the anchor goes through Utils.EscapeLinkRest and the prefix stays
                        // literal.
                        int linkstart = newLine.Length;
                        // 將href內容原樣通過（不允許標籤時隨後只留下編碼過的地址和文字）
                        while (i < strLine.Length && strLine[i] != '>')
                        {
                            if (strLine[i] == '”' || strLine[i] == '“')
                            {
                                newLine.Append("'");
                                i++;
                            }
                            else
                            {
                                newLine.Append(strLine[i++]);
                            }
                        }
                        if (i < strLine.Length && strLine[i] == '>')
                            newLine.Append(strLine[i++]);

                        while (i < strLine.Length && strLine[i] != '>')
                            newLine.Append(strLine[i++]);

                        if (i < strLine.Length && strLine[i] == '>')
                            newLine.Append(strLine[i++]);
                        if (!KeepTag)
                        {
                            string rest = newLine.ToString(linkstart, newLine.Length - linkstart);
                            newLine.Length = linkstart;
                            newLine.Append(Utils.EscapeLinkRest(rest));
                        }
                        continue;
                    }

                    // Without KeepTag every '>' outside an anchor becomes &gt;.
                    if (strLine[i] == '>' && !KeepTag)		// 不支持任何html元件
                    {
                        newLine.Append("&gt;");
                        i++;
                    }
                    else if (strLine[i] == '<')				// 將<開頭html格式中background, href和img中的連結置換成主機相關路徑。
                    {
                        // With KeepTag, copies the tag up to but not including '>', rewriting
                        // background= and src= values; the '>' itself is copied by the default
                        // branch on the next outer pass.
                        if (KeepTag)	// (再加入判斷)若允許任何HTML元件時就不檢查模組是否存在。
                        {
                            while (i < strLine.Length && strLine[i] != '>')
                            {
                                string gap;
                                // "background-" names such as background-color fall through to the
                                // plain copy at the end of the inner loop, so only "background"
                                // itself is rewritten.
                                if (Utils.LeftCompare(strLine, i, "background-"))
                                {
                                }
                                else if (Utils.LeftCompare(strLine, i, "background"))
                                {
                                    newLine.Append("background");
                                    i += 10;
                                    while (i < strLine.Length && strLine[i] != '=' && strLine[i] != ':')
                                        newLine.Append(strLine[i++]);

                                    // At the end of the text, continue leaves the inner loop
                                    // through its condition.
                                    if (i >= strLine.Length)
                                        continue;

                                    // A CSS form like "background: url(...)" is left as is: i
                                    // stays on ':' and the next inner pass copies it unchanged.
                                    if (strLine[i] == ':')
                                        continue;

                                    // Copies '=' and any white space, drops one opening quote,
                                    // collects the value up to a quote, space or '>', skips that
                                    // one character, then writes the lower-cased value through
                                    // GetImageSource in double quotes; background='Img/A.gif'
                                    // becomes background="img/a.gif".
                                    newLine.Append(strLine[i++]);
                                    while (i < strLine.Length && strLine[i] <= ' ')
                                        newLine.Append(strLine[i++]);
                                    if (i < strLine.Length)
                                        if (strLine[i] == '"' || strLine[i] == '\'')
                                            i++;

                                    gap = "";
                                    while (i < strLine.Length && strLine[i] != '"' && strLine[i] != '\'' && strLine[i] != ' ' && strLine[i] != '>')
                                        gap += strLine[i++];

                                    if (i < strLine.Length)
                                        i++;

                                    newLine.Append("\"");
                                    newLine.Append(GetImageSource(gap.ToLower(), bEdit));
                                    newLine.Append("\"");
                                }
                                else if (Utils.LeftCompare(strLine, i, "src"))		// 將 "../images/image.gif" 格式替换成 "images/image.gif".
                                {
                                    // Same handling as background without the ':' check; in this
                                    // class the value is only lower-cased, and any path mapping
                                    // comes from a GetImageSource override.
                                    newLine.Append("src");
                                    i += 3;
                                    while (i < strLine.Length && strLine[i] != '=')
                                        newLine.Append(strLine[i++]);
                                    if (i < strLine.Length)
                                        newLine.Append(strLine[i++]);
                                    while (i < strLine.Length && strLine[i] <= ' ')
                                        newLine.Append(strLine[i++]);

                                    if (i < strLine.Length)
                                        if (strLine[i] == '"' || strLine[i] == '\'')
                                            i++;

                                    gap = "";
                                    while (i < strLine.Length && strLine[i] != '"' && strLine[i] != '\'' && strLine[i] != ' ' && strLine[i] != '>')
                                        gap += strLine[i++];

                                    if (i < strLine.Length)
                                        i++;

                                    newLine.Append("\"");
                                    newLine.Append(GetImageSource(gap.ToLower(), bEdit));
                                    newLine.Append("\"");
                                }


                                if (i < strLine.Length)
                                    newLine.Append(strLine[i++]);
                            }
                            continue;
                        }
                        // 避免使用html格式，去繳'<'字元。
                        newLine.Append("&lt;");
                        i++;
                    }
                    else if (EnableLink && Utils.LeftCompare(strLine, i, "http://"))
                    {
                        StringBuilder Links = new StringBuilder();
                        Links.Append("http://");
                        
                        i += 7;
                        while(i < strLine.Length && strLine[i] > 32 && strLine[i] <= 126 && strLine[i] != '\'' && strLine[i] != '"' && strLine[i] != '<' && strLine[i] != '>')
                            Links.Append(strLine[i++]);
                        
                        newLine.Append("<a href='");
                        newLine.Append(Links);
                        newLine.Append("'>");
                        newLine.Append(Links);
                        newLine.Append("</a>");
                        continue;
                    }
                    // 將大括號轉換成icon
                    else if (strLine[i] == '{' && i < strLine.Length - 1)
                    {
                        // The first character after '{' must lie in 65..122 ('A'..'z'); a '{' as
                        // the last character never enters this branch and is copied by the default
                        // one.
                        if (strLine[i+1] < 65 || strLine[i + 1] > 122)
                        {
                            newLine.Append(strLine[i]);
                            i++;
                        }
                        else
                        {
                            int index = strLine.IndexOf('}', i + 1);
                            // The closing '}' must come within 14 characters of the '{', so a key
                            // has at most 13 characters, and it may not contain quotes or angle
                            // brackets; "{Ok}" becomes <img border=0 src='images/Icon_Ok.gif'>.
                            if (index > 0 && index - i < 15 && strLine.IndexOfAny(new char[] { '\'', '"', '<', '>' }, i + 1, index - i - 1) < 0)
                            {
                                i++;
                                string key = strLine.Substring(i, index - i);
                                newLine.Append("<img border=0 src='images/Icon_" + key + ".gif'>");
                                i = index + 1;
                            }
                            else
                            {
                                newLine.Append(strLine[i]);
                                i++;
                            }
                            
                        }
                        
                        continue;
                    }
                    else if (strLine[i] == '"')
                    {
                        newLine.Append("&quot;");
                        i++;
                    }
                    else if (strLine[i] == '”')
                    {
                        newLine.Append("”");
                        i++;
                    }
                    else if (strLine[i] == '“')
                    {
                        newLine.Append("“");
                        i++;
                    }
                    else if (strLine[i] == '\r')
                    {
                        if (doNL2Br)
                            newLine.Append("<br>");
                        i++;
                    }
                    else
                        newLine.Append(strLine[i++]);
                }
            }
            catch (System.Exception ts)
            {
                DataProcessorsBase.DumpError(ts, strLine);
            }

            return newLine.ToString();
        }

        public int GetCurrentFunctionIndex()
        {
            return m_ThisPage.GetCurrentFunctionIndex();
        }


        /// <summary>
        /// The previous link appears when Offset is above 0, and the next link when the page's
        /// query record set exists and is not at EOF. Styleless mode writes text links from
        /// AjaxContent commands; styled mode writes image links and falls back to plain
        /// Prev.gif/Next.gif images when a direction is unavailable.
        /// </summary>
        public string NextAndPreviousPage(int pagelen)
        {
            StringBuilder newLine;
            if (m_Styleless)
            {
                newLine = new StringBuilder();
                if (m_ThisPage.Offset > 0)
                {
                   newLine.AppendFormat("<a class=\"ButtonPreviousPage\" href=\"{0}\">上一页</a>&nbsp;",
                        m_ThisPage.AjaxContent.AjaxCmdPreviousPage(null, pagelen));
                }

                if (m_ThisPage.m_QueryRS != null && !m_ThisPage.m_QueryRS.EOF)
                {
                      newLine.AppendFormat("<a class=\"ButtonNextPage\" href=\"{0}\">下一页</a>&nbsp;",
                       m_ThisPage.AjaxContent.AjaxCmdNextPage(null, pagelen));
                }

                return newLine.ToString();
            }

            string newLine1 = "";
            if (m_ThisPage.Offset > 0)
            {
                // The link adds the source name and PageInfo after the URL from PreviousPageURL.
                newLine1 += @"<a HREF='" + PreviousPageURL(pagelen) + "&source=" + m_ThisPage.SourceName + "&" + m_ThisPage.PageInfo + "'><img border='0' src='images/PrevE.gif'></a>&nbsp;";
            }
            else
            {
                newLine1 += @"<img border='0' src='images/Prev.gif'>&nbsp;";
            }
            if (m_ThisPage.m_QueryRS != null && !m_ThisPage.m_QueryRS.EOF)
            {
                newLine1 += @"<a HREF='" + NextPageURL(pagelen) + "&source=" + m_ThisPage.SourceName + "&" + m_ThisPage.PageInfo + "'><img border='0' src='images/NextE.gif'></a>&nbsp;";
            }
            else
            {
                newLine1 += @"<img border='0' src='images/Next.gif'>&nbsp;";
            }
            return newLine1;
        }


        public string NextPageURL(int pagelen)
        {
            return NextPageURL(pagelen, m_ThisPage.Offset);
        }

        /// <summary>
        /// Builds ScriptName?_9code= plus PositionBuild(), whatever AdditionalInfo appends, then
        /// &amp;off=off+pagelen; with off 20 and pagelen 10 this ends in &amp;off=30.
        /// </summary>
        public string NextPageURL(int pagelen, int off)
        {
            StringBuilder str = new StringBuilder();
            str.Append(m_ThisPage.ScriptName);
            str.Append("?_9code=");
            str.Append(m_ThisPage.PositionBuild());
            m_ThisPage.AdditionalInfo(str);
            str.Append("&off=");
            str.Append((off + pagelen).ToString());
            return str.ToString();
        }

        public string PreviousPageURL(int pagelen)
        {
            return PreviousPageURL(pagelen, m_ThisPage.Offset);
        }

        /// <summary>
        /// Mirrors NextPageURL but subtracts; off 30 with pagelen 10 ends in &amp;off=20.
        /// </summary>
        public string PreviousPageURL(int pagelen, int off)
        {
            StringBuilder str = new StringBuilder();
            str.Append(m_ThisPage.ScriptName);
            str.Append("?_9code=");
            str.Append(m_ThisPage.PositionBuild());
            m_ThisPage.AdditionalInfo(str);
            str.Append("&off=");
            str.Append((off - pagelen).ToString());
            return str.ToString();
        }

        /// <summary>
        /// Ends the current CSV record with CRLF.
        /// </summary>
        public void FormatCSVLine()
        {
            Builder.Append("\r\n");
        }

        /// <summary>
        /// Every field is followed by a comma, so each record ends in a trailing comma before the
        /// CRLF from FormatCSVLine.
        /// </summary>
        public void FormatCSVText(String data)
        {
            Builder.Append(Utils.FormatCSVText(data));
            Builder.Append(",");
        }

        // a format containing any number of format items.
        public void FormatCSV(string format, params Object[] args)
        {
            // Formats the arguments first and then writes the whole result as a single field.
            FormatCSVText(String.Format(format, args));
        }


        // a format containing two format items.
        public void FormatCSV(string format, Object arg0, Object arg1)
        {
            FormatCSVText(String.Format(format, arg0, arg1));
        }

        // a format containing three format items.
        public void FormatCSV(string format, Object arg0, Object arg1, Object arg2)
        {
            FormatCSVText(String.Format(format, arg0, arg1, arg2));
        }
    }
}
