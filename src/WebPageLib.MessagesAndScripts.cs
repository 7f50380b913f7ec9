/*
 * Builds the HTML and JavaScript for the shared page base class, either writing it straight to
 * Response or returning it as strings for callers to embed. It covers select lists for report
 * types, columns and option lists, message boxes wrapped in sized tables, page notes read from
 * data files, a paged scroll bar, delete and confirm links, and the client scripts written into
 * the page head and tail. In edit mode (IsEditMode) the list builders produce a select element;
 * otherwise they produce plain text. Many members are empty virtual hooks that derived pages
 * override, and helpers such as PageSchemaNotDfine call them in a fixed order. Output depends on
 * shared page state such as m_CurrentUser, m_WebUserSession, m_Inframe, m_HasForm, m_EndScript and
 * HidePageMenu.
 */
using System;
using System.Data.SqlClient;
using System.Text;
using System.Security.Cryptography;
using System.ServiceModel;
using System.Web;
using System.Web.UI;
using System.Web.SessionState;
using System.Net.Mail;
using System.Web.Configuration;
using System.Xml;
using System.Xml.Serialization;
using System.IO.Compression;

using System.ServiceModel.Description;
using System.ServiceProcess;

using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

using MelraBex;

namespace MelraBex
{
    public partial class WebPageLib : System.Web.UI.Page
    {
        /// <summary>
        /// In edit mode returns a select named after the field, listing the application-wide report
        /// types; outside edit mode returns only the report name for the field's current value,
        /// padded with non-breaking spaces.
        /// </summary>
        public string ReportTypeListBox(string name, string onchange, ushort business)
        {
            string value = ValueString(name);

            if (IsEditMode())
            {
                StringBuilder builder = new StringBuilder("&nbsp;<select name='");
                builder.Append(name);
                builder.Append("' size='1' width='100' ");
                // The onchange text is appended raw inside the tag, so callers pass the whole
                // attribute, such as "onchange='f()'"; the trailing space written on the line
                // before keeps it apart from width.
                if (onchange != null && onchange.Length > 0)
                {
                    builder.Append(onchange);
                }
                builder.Append(">");

                for (int i = 0; i < ActiveUserList.m_Application.m_ReportTypeList.Count; i++)
                {
                    ReportInfo rt = ActiveUserList.m_Application.m_ReportTypeList[i];

                    // A report type is listed only when its option 2 is off and its business flags
                    // match the caller's business; the entry whose id equals the field's current
                    // value is marked selected.
                    if (!rt.IsOptionOn(2) && rt.IsBusinessOn(business))
                    {
                        builder.Append("<option value='");
                        builder.Append(rt.m_ItemID);
                        builder.Append("'");
                        if (rt.m_ItemID == value)
                        {
                            builder.Append(" selected");
                        }
                        builder.Append(">");
                        builder.Append(rt.m_Name);
                        builder.Append("</option>\n");
                    }
                }
                builder.Append("</select>\n");
                return builder.ToString();
            }
            else
            {
                return "&nbsp;" + ActiveUserList.m_Application.m_ReportTypeList.GetReportName(value) + "&nbsp;";
            }
        }

        /// <summary>
        /// Same layout as ReportTypeListBox, but lists every column of the report info that
        /// GetReportItemList returns for the given report type id, with no filtering.
        /// </summary>
        public string ReportColumnListBox(string name, string reporttpeid , string onchange)
        {
            ReportInfo reportinfo = ActiveUserList.m_Application.m_ReportTypeList.GetReportItemList(reporttpeid);
            string value = ValueString(name);

            // The report info is fetched before the branch because both the select list and the
            // read-only text need it.
            if (IsEditMode())
            {
                StringBuilder builder = new StringBuilder("&nbsp;<select name='");
                builder.Append(name);
                builder.Append("' size='1' width='100' ");
                if (onchange != null && onchange.Length > 0)
                {
                    builder.Append(onchange);
                }
                builder.Append(">");

                for (int i = 0; i < reportinfo.Count; i++)
                {
                    ReportColumn ri = reportinfo[i];
                    builder.Append("<option value='");
                    builder.Append(ri.m_ItemID);
                    builder.Append("'");
                    if (ri.m_ItemID == value)
                    {
                        builder.Append(" selected");
                    }
                    builder.Append(">");
                    builder.Append(ri.m_Name);
                    builder.Append("</option>\n");
                }
                builder.Append("</select>\n");
                return builder.ToString();
            }
            else
            {
                // The read-only view looks the column up by the field's current value through the
                // report info's string indexer and shows only its name.
                ReportColumn ri = reportinfo[value];
                return "&nbsp;" + ri.m_Name + "&nbsp;";
            }
        }

        /// <summary>
        /// Writes an error page for a page whose table is not defined, then ends the response so no
        /// further page output follows.
        /// </summary>
        public void PageSchemaNotDfine()
        {
            // Header is written only when rendering has not yet reached
            // SCRIPT_PRESENTATION_STARTED, so a page that already emitted its head does not get a
            // second one.
            if (m_RenderingStatus < PAGERENDERINGSTATUS.SCRIPT_PRESENTATION_STARTED)
            {
                Header();
            }

            // The message names m_TableName in quotation marks, so the user sees which table lacks
            // a definition.
            SetErrorMessage(ACTIONERRORCODE.标识没有定义, "“" + m_CurrentPageProperties.m_TableName + "“没有定义！");
            ShowPageMessage();
            FootNote();

            Response.End();
        }

        /// <summary>
        /// The base version writes nothing, so messages set with SetErrorMessage appear only on
        /// pages that override this hook.
        /// </summary>
        public virtual void ShowPageMessage()
        {
        }

        /// <summary>
        /// Writes an exception box 600 pixels wide, then closes the query and writes the access log
        /// before Response.End, because End stops the request and any steps after it would not run.
        /// </summary>
        public void ShowEndofPage(string text)
        {
            ShowExceptionMessage(text, 600);

            CloseQuery();
            CreateAccessLog();
            Response.End();
        }

        /// <summary>
        /// Uses the same "Exception" box style as BuildExceptionMessage, but the table has no
        /// width, so it sizes to its content.
        /// </summary>
        public virtual void ShowNotifyMessage(string text)
        {
            Response.Write("<div align=center><table border=\"0\" cellpadding=\"2\" cellspacing=\"0\">\n");
            Response.Write("<tr><td>");
            Response.Write(Box1001Builder(text, "Exception", "center"));
            Response.Write("</td></tr>\n");
            Response.Write("</table></div>\n");
        }

        /// <summary>
        /// Writes a full-width table with a large red notice taken from ConstLabel, used as
        /// placeholder page content.
        /// </summary>
        public void ThisFunctionIsNorReady()
        {
            Response.Write("<table  border=\"0\" cellpadding=\"2\" cellspacing=\"0\" width=\"100%\">\n");
            Response.Write("<tr>\n");
            Response.Write("<td height=60 align='center'>&nbsp;\n");
            Response.Write("<font size=5 color='red'>");
            Response.Write(ConstLabel.GetLabel(ConstLabel.LABEL.CL_该功能正在设计中));
            Response.Write("</font>\n");
            Response.Write("</td>\n");
            Response.Write("</tr>\n");
            Response.Write("</table>\n");
        }

        /// <summary>
        /// Shorthand for a waiting message without a progress bar.
        /// </summary>
        public void ShowWaitingMessage(string text, int size)
        {
            ShowWaitingMessage(text, size, false, 0);
        }

        /// <summary>
        /// A size below 100 is treated as a percentage and anything else as pixels: 80 gives
        /// width="80%", while 600 gives width="600".
        /// </summary>
        public void ShowWaitingMessage(string text, int size, bool Progressbar, int percent)
        {
            Response.Write("<div align=center><table width=\"");
            Response.Write(size);
            if (size < 100)
            {
                Response.Write("%");
            }
            Response.Write("\" border=\"0\" cellpadding=\"2\" cellspacing=\"0\">\n");
            Response.Write("<tr><td height=40>");
            Response.Write(Box1001Builder(text, "WaitingMsg", "center", 100));
            Response.Write("</td></tr>\n");
            // When requested, a second row holds the progress window for the "UTILITY" job at the
            // given percent.
            if (Progressbar)
            {
                Response.Write("<tr><td width='100%'>");
                ShowProgressWindow("UTILITY", percent);
                Response.Write("</td></tr>\n");
            }
            Response.Write("</table></div>\n");
        }

        public void ShowExceptionMessage(string text, int size)
        {
            Response.Write(BuildExceptionMessage(text, size));
        }

        /// <summary>
        /// Returns the markup instead of writing it so it can be embedded elsewhere;
        /// ShowExceptionMessage is the writing form. Width uses the same percentage rule as
        /// ShowWaitingMessage.
        /// </summary>
        public string BuildExceptionMessage(string text, int size)
        {
            StringBuilder builder = new StringBuilder();
            builder.Append("<div align=center><table width=\"");
            builder.Append(size);
            if (size < 100)
            {
                builder.Append("%");
            }
            builder.Append("\" border=\"0\" cellpadding=\"2\" cellspacing=\"0\">\n");
            builder.Append("<tr><td>");
            builder.Append(Box1001Builder(text, "Exception", "center"));
            builder.Append("</td></tr>\n");
            builder.Append("</table></div>\n");
            return builder.ToString();
        }

        /// <summary>
        /// Left-aligned variant that passes a title and body to Box2004Builder with the "Message"
        /// style; width follows the same percentage rule.
        /// </summary>
        public void ShowProcessingMessage(string title, string text, int size)
        {
            Response.Write("<div align=left><table width=\"");
            Response.Write(size);
            if (size < 100)
            {
                Response.Write("%");
            }
            Response.Write("\" border=\"0\" cellpadding=\"2\" cellspacing=\"0\">\n");
            Response.Write("<tr><td>");
            Response.Write(Box2004Builder(title, "left", text, "Message", "left"));
            Response.Write("</td></tr>\n");
            Response.Write("</table></div>\n");
        }

        /// <summary>
        /// Derives the notes file from the screen name; for example, screen "Orders" reads
        /// Data\Orders.txt under the application root.
        /// </summary>
        public void ShowPageNotes()
        {
            ShowPageNotes(ScreenName + ".txt");
        }

        public void ShowPageNotes(string file)
        {
            // Pages with the menu hidden show no notes at all.
            if (HidePageMenu)
            {
                return;
            }

            // The path is built by plain concatenation, so m_RootDir must end with a directory
            // separator for the file to resolve inside it.
            string DocPath = ActiveUserList.m_Application.m_RootDir + "Data\\" + file;
            // The loaded text goes to ShowFormatNotes, which returns early on null or empty text,
            // so a missing notes file renders nothing.
            string PageData = ActiveUserList.m_Application.LoadDataFileCache(DocPath);
            ShowFormatNotes(PageData);
        }

        /// <summary>
        /// Renders note text, which may begin with a &lt;meta .../&gt; tag setting its layout.
        /// Without one, the table is 80 percent wide, the div has no align attribute and the text
        /// is centred.
        /// </summary>
        public void ShowFormatNotes(string fmtData)
        {
            if (HidePageMenu)
            {
                return;
            }

            if (fmtData == null || fmtData.Length == 0)
            {
                return;
            }

            int tablesize = 80;
            string tableAlign = null;
            string textalign = "center";
            // Only a tag matched at position 0 is treated as layout settings; "<meta" elsewhere in
            // the text stays part of the note.
            if ( Utils.LeftCompare(fmtData, 0, "<meta") )
            {
                // The tag runs to the first '>' and is parsed as an XML document, so it must be
                // self-closing, for example <meta size="60" align="left" talign="left"/>; any
                // parse error is swallowed and the defaults are kept.
                int posn=  fmtData.IndexOf(">");
                if (posn>0)
                {
                    string meta = fmtData.Substring(0, posn+1);
                    try
                    {
                        XmlDocument xmldoc = new XmlDocument();
                        xmldoc.LoadXml(meta);
                        foreach (XmlAttribute node in xmldoc.DocumentElement.Attributes)
                        {
                            // Recognised attributes are size (table width), align and talign; any
                            // other attribute is ignored.
                            if (node.Name == "size")
                                tablesize = ConvertToInt16(node.Value);
                            else if (node.Name == "align")
                                tableAlign = node.Value;
                            else if (node.Name == "talign")
                                textalign = node.Value;
                        }
                    }
                    catch (System.Exception )
                    {
                    }
                }                        
                // The tag is cut off whether or not it parsed; if no '>' exists, posn is -1 and
                // Substring(0) keeps the whole text.
                fmtData = fmtData.Substring(posn+1);
            }

            // Carriage returns are removed before FormatMessage. textalign fills the TableAlign
            // parameter (the div's align) and tableAlign fills AlignStr (the box's alignment).
            ShowPageNotes(tablesize, textalign, tableAlign, FormatMessage(fmtData.Replace("\r", ""), false, true, false));
        }

        /// <summary>
        /// Writes the formatted notes inside a "PageNotes" box in a table whose width follows the
        /// under-100-means-percent rule.
        /// </summary>
        public void ShowPageNotes(int TableSize, string TableAlign, string AlignStr, string Text)
        {
            // In styleless mode the notes go through AjaxContent.AjaxFormat as a single PageNotes
            // div, and no table markup is written.
            if (m_Styleless)
            {
                AjaxContent.AjaxFormat("<div class=\"PageNotes\">{0}</div>", Text);
                return;
            }

            Response.Write("<div align=\"");
            Response.Write(TableAlign);
            Response.Write("\"><table width=\"");
            Response.Write(TableSize);
            if (TableSize < 100)
            {
                Response.Write("%");
            }
            Response.Write("\" border=\"0\" cellpadding=\"2\" cellspacing=\"0\">\n");
            Response.Write("<tr><td>");

            Response.Write(Box1001Builder(Text, "PageNotes", AlignStr));
            Response.Write("\n</td></tr>\n");
            Response.Write("</table></div>\n");
        }

        /// <summary>
        /// Writes a title bar: the title as a link when url is non-empty, a triangle image, and a
        /// filler cell, then a one-pixel yellow rule below them.
        /// </summary>
        public void ShowCurrentObjectTitle(string title, string url)
        {
            Response.Write("<table border='0' width='" + ActiveUserList.SIZE_SCR + "' cellspacing='0' cellpadding='0'><tr>\n");
            Response.Write("<tr height=20>\n");
            Response.Write("<td class=\"TitleLink\" bgcolor=\"#FDE458\" align=\"left\" nowrap>\n&nbsp;&nbsp;");
            if (url != null && url.Length > 0)
            {
                Response.Write("<a class=\"TitleLink\" href='");
                Response.Write(url);
                Response.Write("'>");
                Response.Write(title);
                Response.Write("</a>\n");
            }
            else
            {
                Response.Write(title);
            }
            Response.Write("&nbsp;&nbsp;<td  valign=\"bottom\">\n");
            Response.Write("<img src=\"images/tri.gif\"></td>\n");
            // The rule row spans three columns to match the three cells of the title row.
            String columnspan = "3";
            Response.Write("<td class=\"TitleLink\" width=\"95%\" align=\"center\">\n");
            Response.Write("&nbsp;&nbsp;\n");

            Response.Write("</td></tr>\n");
            Response.Write("<TR>\n");
            Response.Write("<TD bgcolor=\"#FDE458\" colspan=\"");
            Response.Write(columnspan);
            Response.Write("\"><img src=\"images/pixel.gif\" height=\"1\"></TD>\n");
            Response.Write("</TR>\n");
            Response.Write("</table>\n");
        }

        public string PositionBuild()
        {
            // Concatenates the second and first menu ids as two-digit decimals and the left menu
            // id as two-digit hex; for example 3, 12 and 26 give "03121A". Values above 99, or
            // above 0xFF for the hex part, produce longer strings.
            return m_CurrentUser.m_SecondMenuID.ToString("D2") + m_CurrentUser.m_FirstMenuID.ToString("D2") + m_CurrentUser.m_LeftMenuID.ToString("X2");
        }

        public string PositionBuild(int sid)
        {
            // Same code, but the caller's sid takes the place of the current user's second menu
            // id.
            return sid.ToString("D2") + m_CurrentUser.m_FirstMenuID.ToString("D2") + m_CurrentUser.m_LeftMenuID.ToString("X2");
        }

        public virtual void AdditionalContents()
        {
        }

        public virtual void BuildPageEndingHTML()
        {
        }

        /// <summary>
        /// When the page has no form of its own, writes a hidden "command" form that posts to
        /// ScriptName with a submit id, a delete record id and the signature from
        /// GetSubmitSignature; it then emits any accumulated m_EndScript.
        /// </summary>
        public virtual void AdditionalScript()
        {
            if (!m_HasForm)
            {
                Response.Write("<form name=\"command\" action='");
                Response.Write(ScriptName);
                Response.Write("' method=POST>\n");
                Response.Write("<input type=\"hidden\" name=\"_9SubmitID\"  value=\"0\">\n");
                Response.Write("<input type=\"hidden\" name=\"DelRecordId\" value=\"0\">\n");
                Response.Write("<input type=\"hidden\" name=\"_9Signature\" value=\"" + GetSubmitSignature() + "\">\n");
                Response.Write("</form>\n");
            }

            if (m_EndScript != null)
            {
                Response.Write("<script language=\"javascript\">\n");
                Response.Write("\n");
                // SupressSubmitCheck is set to true only when the fallback form was generated
                // here.
                if ( !m_HasForm )
                {
                    Response.Write("SupressSubmitCheck=true;\n");
                }
                Response.Write(m_EndScript.ToString());
                Response.Write("</script>\n");
            }
        }

        /// <summary>
        /// True only when the session has no Terminal and CheckCompatibility passes; this selects
        /// the newer script set in CommonJavaScripts and JavaScripts.
        /// </summary>
        public virtual bool UsingNewVersion
        {
            get
            {
                return (m_WebUserSession.Terminal == null && CheckCompatibility());
            }
        }

        /// <summary>
        /// Writes the script includes in a fixed order: jQuery, its md5 plugin, CommonJavaScripts,
        /// optional version scripts, and finally ProjectJavaScripts. The order matters because the
        /// plugin attaches to jQuery, and later files can use or replace what earlier ones define.
        /// </summary>
        public virtual void CommonJavaScripts()
        {
            // The newer version loads jQuery 3.0.0, plus ComboBox.js in edit mode only; the older
            // version loads jQuery 1.9.1.
            if (UsingNewVersion)
            {
                Response.Write("<script type=\"text/javascript\" src=\"");
                Response.Write(HomeURL);
                Response.Write("js/jquery-3.0.0.min.js\"></script>\n");
                if (IsEditMode())
                {
                    Response.Write("<script type=\"text/javascript\" src=\"");
                    Response.Write(HomeURL);
                    Response.Write("js/ComboBox.js\"></script>\n");
                }
            }
            else
            {
                Response.Write("<script type=\"text/javascript\" src=\"");
                Response.Write(HomeURL);
                Response.Write("js/jquery-1.9.1.min.js\"></script>\n");
            }
            Response.Write("<script type=\"text/javascript\" src=\"");
            Response.Write(HomeURL);
            Response.Write("js/jquery.md5.js\"></script>\n");
            Response.Write("<script type=\"text/javascript\" src=\"");
            Response.Write(HomeURL);
            Response.Write("data/CommonJavaScripts.js\"></script>\n");

            if (UsingNewVersion)
            {
                Response.Write("<script type=\"text/javascript\" src=\"");
                Response.Write(HomeURL);
                Response.Write("js/NewVersion.js\"></script>\n");
            }
            // BookNavigator depends only on CheckCompatibility, so it is loaded even when a
            // Terminal is set.
            if (CheckCompatibility())
            {
                Response.Write("<script type=\"text/javascript\" src=\"");
                Response.Write(HomeURL);
                Response.Write("js/BookNavigator.js\"></script>\n");
            }

            Response.Write("<script type=\"text/javascript\" src=\"");
            Response.Write(HomeURL);
            Response.Write("data/ProjectJavaScripts.js\"></script>\n");
       }

        /// <summary>
        /// Writes bare JavaScript statements with no script tags, so the caller must already be
        /// inside a script block; what is emitted depends on the session's JavaScriptVer.
        /// </summary>
        public void DefaultJavaScripts()
        {
            // Versions below 4 get the globals UpdateFrequency, AutoUpdateStatus, SubmitedCount
            // and SupressSubmitCheck, which OutputPageStartJavascript and the submit functions
            // rely on, plus two navigation functions aimed at the ExternalPostback URL for the
            // current RecordID.
            if (m_WebUserSession.JavaScriptVer < 4)
            {
                Response.Write("var UpdateFrequency = 2000;\n");
                Response.Write("var AutoUpdateStatus = false;\n");
                Response.Write("var SubmitedCount = 0;\n");
                Response.Write("var SupressSubmitCheck = false;\n");
                Response.Write("\n");

                Response.Write("function ExternalRefresh(strURL)\n");
                Response.Write("{\n");
                Response.Write("    location.href='");
                Response.Write(URLBuilder(null, "ExternalPostback", RecordID));
                Response.Write("';\n}\n");

                Response.Write("function ExternalPostback()\n");
                Response.Write("{\n");
                Response.Write("    location.href='");
                Response.Write(URLBuilder(null, "ExternalPostback", RecordID));
                Response.Write("';\n}\n");
            }

            // SubmitValidation is always emitted: it increments the counter and then runs the body
            // that the overridable OutputSubmitValidationJavascript writes.
            Response.Write("function SubmitValidation(thefrom)\n");
            Response.Write("{\n");
            Response.Write("    SubmitedCount=SubmitedCount+1;\n");
            OutputSubmitValidationJavascript();
            Response.Write("}\n");

            // Versions below 3 also get inline save, Enter-key, submit and postback helpers that
            // act on the first form of the document.
            if (m_WebUserSession.JavaScriptVer<3)
            {
                Response.Write("function OnClickSave(thefrom)\n");
                Response.Write("{\n");
                Response.Write("    SubmitedCount=SubmitedCount+1;\n");
                Response.Write("    if (SubmitedCount>1)\n");
                Response.Write("    {\n");
                Response.Write("\t    alert(\"You already submit this form\");\n");
                Response.Write("\t    return false;\n");
                Response.Write("    }\n");
                Response.Write("\tSupressSubmitCheck=true;\n");
                Response.Write("\tdocument.forms[0].submit();\n");
                Response.Write("}\n");

                Response.Write("function OnFormSubmitEvent(evt)\n");
                Response.Write("{\n");
                Response.Write("\tvar charcode = (window.event)?window.event.keyCode:evt.which;\n");
                Response.Write("\tif (charcode==13)\n");
                Response.Write("\t{\n");
                Response.Write("\t    document.forms[0].submit();\n");
                Response.Write("\t}\n");
                Response.Write("}\n");

                Response.Write("function OnClickSubmit(id) \n");
                Response.Write("{\n");
                Response.Write("\tSupressSubmitCheck=true;\n");
                Response.Write("\tdocument.forms[0]._1SubmitID.value = id;\n");
                Response.Write("\tdocument.forms[0].submit();\n");
                Response.Write("}\n");

                Response.Write("function PostBack(id) \n");
                Response.Write("{\n");
                Response.Write("\tdocument.forms[0]._1SubmitID.value = id;\n");
                Response.Write("\tdocument.forms[0].submit();\n");
                Response.Write("}\n");
            }

            // The popup window's name is "n" plus SESSIONKEY, so within one session repeated calls
            // reuse the same window instead of opening new ones.
            Response.Write("function OpenNameSelection(source, fieldname)\n");
            Response.Write("{\n");
            Response.Write("\tvar command=\"SelectionPage.aspx?source=\" + source + \"&formname=\" + fieldname;\n");
            Response.Write("\tvar myWindow = window.open(command, \"n");
            Response.Write(ActiveUserList.SESSIONKEY);
            Response.Write("\", \"resizable=no,scrollbars=yes,width=516,height=400\");\n");
            Response.Write("}\n\n");
        }

        public virtual void AdditionalMeta()
        {
        }

        public virtual void AdditionalInfo(StringBuilder URLStr)
        {
        }

        public void PrintStyle(string name, int textsize, string bgcolor, string color)
        {
            Response.Write(BuildStyle(name, textsize, bgcolor, color));
        }

        /// <summary>
        /// Returns one CSS rule for the selector in name, using Verdana/Arial, a point size and a
        /// colour; background-color is added only when bgcolor is non-null. For example, ("TD", 10,
        /// null, "#000") yields "TD {font-family :Verdana, Arial; font-size :10pt; color :#000;
        /// font-weight :normal; text-decoration: none;}".
        /// </summary>
        public string BuildStyle(string name, int textsize, string bgcolor, string color)
        {
            StringBuilder builder = new StringBuilder();
            builder.Append("\n<style TYPE=\"text/css\">\n");
            builder.Append(name);
            builder.Append(" {font-family :Verdana, Arial; font-size :");
            builder.Append(textsize);
            builder.Append("pt; color :");
            builder.Append(color);
            if ( bgcolor !=null )
            {
                builder.Append("; background-color:");
                builder.Append(bgcolor);
            }
            builder.Append("; font-weight :normal; text-decoration: none;}\n");
            builder.Append("</style>\n");

            return builder.ToString();
        }

        public virtual void Copyrights()
        {
            if (ActiveUserList._copyrights != null)
            {
                Response.Write("<table width=\"" + ActiveUserList.SIZE_MENU + "\" cellpadding=0 cellspacing=0 border=0>\n");
                Response.Write("<tr><td align=\"center\"><br>\n");
                Response.Write("<FONT FACE=\"Verdana, Arial, Helvetica\" SIZE=2>");
                Response.Write(ActiveUserList._copyrights);
                Response.Write("</FONT>\n");
                Response.Write("</td></tr>\n");
                Response.Write("</table><br>\n");
            }
        }
        public virtual void OutputPageJavascript()
        {
        }

        public virtual void OutputKeyPressJavascript()
        {
        }

        /// <summary>
        /// Default body for SubmitValidation: the wrapper has already incremented SubmitedCount, so
        /// the first submit sees 1 and returns true, while a second sees 2, alerts and returns
        /// false.
        /// </summary>
        public virtual void OutputSubmitValidationJavascript()
        {
            Response.Write("    if (SubmitedCount>1)\n");
            Response.Write("    {\n");
            Response.Write("\t    alert(\"You already submit this form\");\n");
            Response.Write("\t    return false;\n");
            Response.Write("    }\n");
            Response.Write("    else\n");
            Response.Write("    {\n");
            Response.Write("\t    return true;\n");
            Response.Write("    }\n");
        }

        public virtual void OutputPageExitJavascript()
        {
        }

        public virtual void OutputOnPageResizeJavascript()
        {
        }

        /// <summary>
        /// Emits a client-side start of polling: while AutoUpdateStatus is true, StartAutoUpdate
        /// calls XMLHTTPRequest.aspx with the user id, this script name and the client variable
        /// UpdateJobName, every UpdateFrequency milliseconds.
        /// </summary>
        public virtual void OutputPageStartJavascript()
        {
            Response.Write("    if (AutoUpdateStatus)\n");
            Response.Write("\t    StartAutoUpdate(\"XMLHTTPRequest.aspx?CurrentUserID=" + CurrentUserID.ToString() + "&source=" + ScriptName + "&job=\" + UpdateJobName, UpdateFrequency);\n");
        }

        public virtual void FootNote()
        {
        }

        public virtual void PageBanner()
        {
        }

        public virtual void Header()
        {
        }

        public virtual void EndOfPage()
        {
        }

        public virtual void PageDataPreparation()
        {
        }

        public virtual void ShowCurrentOptions()
        {
        }

        public virtual void DisplayPageNotes()
        {
        }

        /// <summary>
        /// The base version always allows display to go ahead; overrides return false to stop it.
        /// </summary>
        public virtual bool PredisplayProcess()
        {
            return true;
        }

        public virtual void DisplayPageContent()
        {
        }

        public virtual string PageTitle()
        {
            return m_PageTitle;
        }

        /// <summary>
        /// Writes head scripts only for the newer version: jQuery 3.0.0 from the scripts folder and
        /// NewVersion.js, plus OpenPopupDialog for script versions below 4.
        /// </summary>
        public virtual void JavaScripts()
        {
            if (UsingNewVersion)
            {
                Response.Write("<script type=\"text/javascript\" src=\"");
                Response.Write(HomeURL);
                Response.Write("scripts/jquery-3.0.0.min.js\"></script>\n");

                Response.Write("<script type=\"text/javascript\" src=\"");
                Response.Write(HomeURL);
                Response.Write("js/NewVersion.js\"></script>\n");

                if (m_WebUserSession.JavaScriptVer < 4)
                {
                    Response.Write("\n\n<script language=\"JAVASCRIPT\">\n\n");
                    Response.Write("function OpenPopupDialog(query, w, h) {\n");
                    // OpenPopupDialog puts an iframe loading AjaxPanel.aspx with the given query,
                    // width and height into #PopupContent, then shows #PopupLayer and centres it
                    // with a center() method defined outside this block.
                    Response.Write("    var TempParam = \"<div><iframe name='AjaxLayer' src='" + CurrentPath() + "AjaxPanel.aspx?\" + query + \"' width='\" + w + \"' height='\" + h + \"' frameborder=no border=0 scrolling=no align=center></iframe></div>\";\n");
                    Response.Write("    $(\"#PopupContent\").html(TempParam);\n");
                    Response.Write("    $(\"#PopupLayer\").show();\n");
                    Response.Write("    $('#PopupLayer').center();\n");
                    Response.Write("}\n");
                    Response.Write("\n</script>\n\n\n");
                }
            }
        }

        /// <summary>
        /// Builds an HTML mail body from the posted fields and sends it to the application's
        /// feedback address, then records an "EMAIL" access log entry.
        /// </summary>
        public void SendFeedBackMail()
        {
            string body = "<html><body>";

            // When a Comments field is posted, the body gets a header with the application title
            // and the sender's name, phone and email; otherwise it holds only the Message field.
            // Field values are HTML-encoded before being placed in the body.
            if (ItemExist("Comments"))
            {
                body += "Comments for <b>" + ActiveUserList.m_Application.m_AppTitle + "</b><br>\r\n";
                body += "-------------------------<br>\r\n";
                body += "From: " + HttpUtility.HtmlEncode(ItemString("Sender")) + "<br>\r\n";
                body += "Phone: " + HttpUtility.HtmlEncode(ItemString("Phone")) + "<br>\r\n";
                body += "Email: " + HttpUtility.HtmlEncode(ItemString("SenderEmail")) + "<br>\r\n";
                body += "-------------------------<br><br>\r\n\r\n";
                body += HttpUtility.HtmlEncode(ItemString("Comments"));
            }
            else
            {
                body += HttpUtility.HtmlEncode(ItemString("Message"));
            }
            body += "</body></html>";
            // Sender and subject come straight from the posted EmailFrom and Subject fields; no CC
            // is given.
            SendMail(ItemString("EmailFrom"), ActiveUserList.m_Application.m_FeedbackEmail, null, ItemString("Subject"), body);
            LogInfo = "Send FeedBack from " + ItemString("Sender");
            CreateAccessLog("EMAIL");
        }

        public void SendMail(string mailfrom, string mailto, string mailcc, string subject, string body, params string[] attachmentlist)
        {
            // All mail goes through TransactionBase.SendMail; any attachment paths pass along
            // unchanged.
            TransactionBase.SendMail(mailfrom, mailto, mailcc, subject, body, attachmentlist);
        }

        /// <summary>
        /// Inserts the posted feedback into the FeedBack table with SiteID and UserID fixed at 0
        /// and the server's local time as CreateTime.
        /// </summary>
        public void CreateFeedBack()
        {
            FormDataList form = new FormDataList();
            form.AddItem("SiteID", 0);
            form.AddItem("SiteName", ActiveUserList.m_Application.m_AppName);
            form.AddItem("UserID", 0);
            form.AddItem("Subject", ItemString("Subject"));
            form.AddItem("Comments", ItemString("Comments"));
            form.AddItem("Writer", ItemString("Sender"));
            form.AddItem("Email", ItemString("EmailFrom"));
            form.AddItem("CreateTime", DateTime.Now);
            DirectInsert("FeedBack", form);
        }
 
        public string DBScrollBar(string dbname, int pagelen, int pos, bool backward, string link)
        {
            // Uses the table's last record id both as the record count and as the display length,
            // which treats ids as running from 1 without gaps.
            int length = GetLastRecordID(dbname);
            return ScrollBar(length, length, pagelen, pos, backward, link);
        }

        /// <summary>
        /// Returns an empty string when everything fits on one page; otherwise builds a row of a
        /// left arrow, 17 dots and a right arrow. The link is a URL prefix to which a position
        /// number is appended.
        /// </summary>
        public string ScrollBar(int Display, int length, int pagelen, int pos, bool backward, string link)
        {
            if (length <= pagelen)
            {
                return "";
            }

            StringBuilder builder = new StringBuilder();

            builder.Append("<table border=\"0\" width=\"100%\" cellspacing=\"0\" cellpadding=\"0\">\n<tr><td align='center'>");

            // The scrollable range length - pagelen is split into 20 steps of at least 1; for
            // example, length 1000 and pagelen 50 give a step of 950/20 = 47.
            int smallsteppos = (length - pagelen) / 20;
            if (smallsteppos < 1)
            {
                smallsteppos = 1;
            }

            // The display step uses Display instead of length and only sets the dots' tooltip
            // numbers, not their link targets.
            int smallstep = (Display - pagelen) / 20;
            if (smallstep < 1)
            {
                smallstep = 1;
            }

            // The left arrow stays inactive while pos is within the first step; otherwise it links
            // to position 0.
            if (pos < smallsteppos)
            {
                builder.Append("<img src='images/arrowLeft.GIF'>&nbsp;");
            }
            else
            {
                builder.Append("<a href='");
                builder.Append(link);
                builder.Append("0'><img src='images/arrowleft_green.gif' border=\"0\"></a>&nbsp;");
            }

            int i;
            int cur;
            int Start;
            for (i = 1; i < 18; i++)
            {
                // Dot i links to i * step. With step 47, dot 3 links to 141, and its tooltip is
                // 141 - 50 = 91, or 1000 - 91 = 909 when counting backward from a Display of 1000.
                cur = i * smallsteppos;
                Start = i * smallstep - pagelen;
                if (backward)
                {
                    Start = Display - Start;
                }
                // The dot whose range [cur, cur + step) contains pos is drawn red and without a
                // link; for example, pos 150 lights dot 3 (141 to 187).
                if (pos >= cur && pos < cur + smallsteppos)
                {
                    builder.Append("<img src='images/RedDot.GIF'>&nbsp;");
                }
                else
                {
                    builder.Append("<a href='");
                    builder.Append(link);
                    builder.Append(cur.ToString());
                    builder.Append("'><img src='images/greendot.GIF' border=\"0\" alt=\"");
                    builder.Append(Start.ToString());
                    builder.Append("\"></a>&nbsp;");
                }
            }

            // The right arrow is inactive only when pos is exactly at the last page start (length
            // - pagelen); otherwise it links there.
            if (pos == (length - pagelen))
            {
                builder.Append("<img src='images/arrowRight.GIF'>");
            }

            else
            {
                builder.Append("<a href='");
                builder.Append(link);
                builder.Append((length - pagelen).ToString());
                builder.Append("'><img src='images/arrowright_green.GIF' border=\"0\"></a>");
            }
            builder.Append("</td></tr></table>");

            return builder.ToString();
        }

        /// <summary>
        /// Returns an anchor wrapping an image from images/ that calls the client DeleteRecord with
        /// the action URL and confirmation text. actionurl must already contain '?' because the
        /// extra parameters are appended with '&amp;'.
        /// </summary>
        public string BuildDeleteLink(string actionurl, string message, string image)
        {
            StringBuilder builder = new StringBuilder();
            builder.Append("<a href=\"JavaScript:DeleteRecord('");
            builder.Append(actionurl);
            // Pages shown in a frame add Inframe=yes so the delete request keeps that mode.
            if (m_Inframe)
            {
                builder.Append("&Inframe=yes");
            }
            builder.Append("&Job=Delete','");
            builder.Append(message);
            builder.Append("')\"><img border=0 src=\"images/");
            builder.Append(image);
            builder.Append("\"></a>");
            return builder.ToString();
        }
        
        /// <summary>
        /// Returns an href value that calls the client SubmitDeleteRecord with the message and
        /// numeric record id, with no URL involved.
        /// </summary>
        public string BuildSubmitDeleteButton(string message, int recid)
        {
            StringBuilder builder = new StringBuilder();
            builder.Append("JavaScript:SubmitDeleteRecord('");
            builder.Append(message);
			builder.Append("', ");
            builder.Append(recid);
            builder.Append(")");
            return builder.ToString();
        }

        /// <summary>
        /// Same URL as the image overload, but returns only the javascript: href text for callers
        /// to place in their own markup.
        /// </summary>
        public string BuildDeleteLink(string actionurl, string message)
        {
            StringBuilder builder = new StringBuilder();
            builder.Append("JavaScript:DeleteRecord('");
            builder.Append(actionurl);
            if (m_Inframe)
            {
                builder.Append("&Inframe=yes");
            }
            builder.Append("&Job=Delete','");
            builder.Append(message);
            builder.Append("')");
            return builder.ToString();
        }

        /// <summary>
        /// Base delete target is this page with a trailing '?', so the BuildDeleteLink overloads
        /// can append parameters directly; override it to send deletes to another page.
        /// </summary>
        public virtual string GetDeleteScript()
        {
            return ScriptName + "?";
        }

        /// <summary>
        /// Builds the delete URL from GetDeleteScript; for example, SourceName "Orders", recid 42
        /// and addinfo "p=2" give "...?source=Orders&amp;delrecordid=42&amp;p=2&amp;Job=Delete".
        /// </summary>
        public virtual string BuildDeleteLink(string message, int recid, string addinfo)
        {
            StringBuilder builder = new StringBuilder();
            builder.Append("JavaScript:DeleteRecord('");
            builder.Append(GetDeleteScript());
            builder.Append("source=");
            builder.Append(SourceName);
            builder.Append("&delrecordid=");
            builder.Append(recid);
            builder.Append("&");
            builder.Append(addinfo);            
            if (m_Inframe)
            {
                builder.Append("&Inframe=yes");
            }
            builder.Append("&Job=Delete','");
            builder.Append(message);
            builder.Append("')");
            return builder.ToString();
        }

        /// <summary>
        /// Same URL as the overload above but without the extra query text.
        /// </summary>
        public virtual string BuildDeleteLink(string message, int recid)
        {
            StringBuilder builder = new StringBuilder();
            builder.Append("JavaScript:DeleteRecord('");
            builder.Append(GetDeleteScript());
            builder.Append("source=");
            builder.Append(SourceName);
            builder.Append("&delrecordid=");
            builder.Append(recid);
            if (m_Inframe)
            {
                builder.Append("&Inframe=yes");
            }
            builder.Append("&Job=Delete','");
            builder.Append(message);
            builder.Append("')");
            return builder.ToString();
        }

        /// <summary>
        /// Returns an href that calls the client LinkConfirm with the target URL and message, so
        /// navigation waits for the user's confirmation.
        /// </summary>
        public virtual string BuildConfirmLink(string actionurl, string message)
        {
            StringBuilder builder = new StringBuilder();
            builder.Append("JavaScript:LinkConfirm('");
            builder.Append(actionurl);
            builder.Append("','");
            builder.Append(message);
            builder.Append("')");
            return builder.ToString();
        }

        // Selection option list builder
        public string OptionListBoxString(string TextList, int selected, int start)
        {
            // TextList holds alternating text,value pairs, and start counts pairs, not items; the
            // value is compared as a number. For example, "Red,1,Blue,2" with selected 2 marks
            // Blue; a trailing unpaired item is dropped by Length / 2.
            StringBuilder builder = new StringBuilder();
            if (TextList == null)
            {
                TextList = "";
            }
            string[] array = TextList.Split(',');
            for (int i = start; i < (array.Length / 2); i++)
            {
                array[i * 2].ToLower();
                int n = ConvertInt(array[i * 2 + 1]);
                builder.Append("<option value=\"");
                builder.Append(array[i * 2 + 1]);
                builder.Append("\"");
                if (n == selected)
                {
                    builder.Append(" selected");
                }
                builder.Append(">");
                builder.Append(array[i * 2]);
                builder.Append("\n");
            }

            return builder.ToString();
        }

        /// <summary>
        /// Each comma-separated item is both value and text, compared case-insensitively with
        /// selected after trailing spaces are trimmed.
        /// </summary>
        public string OptionListBoxString(string TextList, string selected, int start)
        {
            StringBuilder builder = new StringBuilder();
            if (selected != null)
            {
                selected = selected.TrimEnd().ToLower();
            }
            else
            {
                selected = "";
            }

            string[] array = TextList.Split(',');
            bool sign = false;
            for (int i = start; i < array.Length; i++)
            {
                string cur = array[i].ToLower();
                builder.Append("<option value=\"");
                builder.Append(array[i]);
                builder.Append("\"");
                if (cur == selected)
                {
                    sign = true;
                    builder.Append(" selected");
                }
                builder.Append(">");
                builder.Append(array[i]);
            }
            // A selected value not found in the list is added as an extra selected option in
            // lowercase, unless it is empty, "0" or "00"; for example, "Small,Large" with "Medium
            // " adds "medium".
            if (!sign && selected.Length > 0 && selected != "0" && selected != "00")
            {
                builder.Append("<option value=\"");
                builder.Append(selected);
                builder.Append("\" selected>");
                builder.Append(selected);
            }
            return builder.ToString();
        }

        /// <summary>
        /// Array form of the string overload. Any non-empty unmatched value gets the extra option,
        /// including "0", and a null or empty array yields only that extra option.
        /// </summary>
        public string OptionListBoxString(string[] Words, string selected, int start)
        {
            StringBuilder builder = new StringBuilder();
            if (selected != null)
            {
                selected = selected.TrimEnd().ToLower();
            }
            else
            {
                selected = "";
            }

            bool sign = false;
            if (Words != null && Words.Length != 0)
            {
                for (int i = start; i < Words.Length; i++)
                {
                    string cur = Words[i].ToLower();
                    builder.Append("<option value=\"");
                    builder.Append(Words[i]);
                    builder.Append("\"");
                    if (cur == selected)
                    {
                        sign = true;
                        builder.Append(" selected");
                    }
                    builder.Append(">");
                    builder.Append(Words[i]);
                    builder.Append("\n");
                }
            }
            if ( !sign && selected.Length>0 )
            {
                builder.Append("<option value=\"");
                builder.Append(selected);
                builder.Append("\" selected>");
                builder.Append(selected);
                builder.Append("\n");
            }

            return builder.ToString();
        }

        public string GetSelectedValue(string name, string TextList)
        {
            // Reads the field as an integer and returns that zero-based item from TextList.
            return GetSelectedValue(TextList, ValueInt(name));
        }

        public string GetSelectedValue(string TextList, int selected)
        {
            if (TextList == null)
            {
                return "";
            }

            string[] array = TextList.Split(',');
            // For example, "A,B,C" with 1 returns "B", and 3 returns an empty string.
            if (selected < array.Length)
            {
                return array[selected];
            }

            return "";
        }

        public string GetSelectedIndexValue(string name, string TextList)
        {
            return GetSelectedIndexValue(TextList, ValueInt(name));
        }

        /// <summary>
        /// Items have the form text|value; returns the text of the first item whose value converts
        /// to selected. For example, "Low|1,High|5" with 5 returns "High", while items without '|'
        /// are skipped.
        /// </summary>
        public string GetSelectedIndexValue(string TextList, int selected)
        {

            if (TextList == null)
            {
                return "";
            }

            foreach (string i in TextList.Split(','))
            {
                string[] array = i.Split('|');
                if (array.Length >= 2 && ConvertToInt32(array[1]) == selected)
                {
                    return array[0];
                }
            }

            return "";
        }

        public string GetOptionValue(string TextList, int selected)
        {
            // Delegates to Utils.GetOptionValue unchanged.
            return Utils.GetOptionValue(TextList, selected);
        }

        /// <summary>
        /// Writes the user's queued short messages as red centred rows, newest first, and counts
        /// down how many more page views each one is shown for.
        /// </summary>
        public void ShowPrivateMessage()
        {
            if (m_CurrentUser.m_Mesage == null || m_CurrentUser.m_Mesage.Count == 0)
            {
                return;
            }
            try
            {
                Response.Write("<table width=\"" + ActiveUserList.SIZE_MENU + "\" cellpadding=0 cellspacing=0 border=0>\n");
                // Iterating from the end means RemoveAt(i) shifts only entries already visited, so
                // no message is skipped.
                for (int i = m_CurrentUser.m_Mesage.Count - 1; i >= 0; --i)
                {
                    ShortMessage sm = (ShortMessage)m_CurrentUser.m_Mesage[i];
                    Response.Write("  <tr>\n");
                    Response.Write("  <td align=\"center\"><font size=2 color=\"red\">\n");
                    Response.Write(sm.m_Title);
                    Response.Write("\t </font></td>\n");
                    Response.Write("\t </tr>\n");

                    // Each view decrements m_DispCount, and the message is removed once it drops
                    // below 1; a count of 2 therefore shows on two page views.
                    if (--sm.m_DispCount < 1)
                    {
                        m_CurrentUser.m_Mesage.RemoveAt(i);
                    }
                }
                Response.Write("\t</table>\n");
            }
            catch (System.Exception e)
            {
                // Failures go to DumpError instead of stopping the page.
                DumpError(e);
            }
        }
    }
}
