/*
 * Renders HTML for pages by writing strings straight to Response or by building them in
 * StringBuilders. OutputStandardPage and ShowCommonPage drive a page through header, content
 * preparation, an access check, content and footnote, calling overridable hooks such as
 * PageContentPrerendering, IsCacheServiceAvailable and PlayPageVoiceFile. Boxed tables come from
 * pairing BuildTableBoxTop with BuildTableBoxBottom, and their images live in an
 * Images/BOX<colour> folder that BuildImages creates by recolouring grey base GIFs. ButtonBuilder,
 * BuildSwitchButton and BigButtonBuilder share one rule: a url containing ')' is emitted as
 * script, and any other url is wrapped in a window.location.href assignment.
 */
using System;
using System.Web;
using System.Drawing;
using System.IO;
using System.Text;
using System.Web.UI;

namespace MelraBex
{
	public partial class WebPageLib : System.Web.UI.Page
	{
		#region Message
		/// <summary>
		/// Shows a messge box.
		/// </summary>
		/// <param name="errormsg">Message content.</param>
		/// <param name="errorcode">Message code.</param>
		public void DispalyMesssage(string errormsg, int errorcode)
		{
			// Writes a one-cell, full-width table straight to the response, so the message appears
			// wherever the page output currently stands.
			Response.Write( "<table  border=\"0\" cellpadding=\"2\" cellspacing=\"0\" width=\"100%\">\n");
			Response.Write( "<tr>\n");
			Response.Write( "<td class='ErrorMsg' align='center'>&nbsp;\n");
			Response.Write(errormsg);
			// The numeric code is appended only when the debug-info system flag is on and the code
			// is nonzero, so a code of 0 never shows.
			if (ActiveUserList.SYSFLAG_SHOWDEBUGINFO && errorcode != 0)
			{
				Response.Write( "&nbsp;&nbsp;&nbsp;");
				Response.Write( ConstLabel.GetLabel(ConstLabel.LABEL.CL_识别代码));
				Response.Write( " = ");
				Response.Write(errorcode);
			}
			Response.Write( "</td>\n");
			Response.Write( "</tr>\n");
			Response.Write("</table>\n");
		}
		#endregion

		#region Html Header
        public void PageSimpleHeader()
		{
			// Configure header of each page
			Response.Expires=0; 
			// Together with Expires=0, an expiry date two days in the past makes the response
			// already stale, which keeps browsers from serving a cached copy.
			Response.Cache.SetExpires(DateTime.Now.AddDays(-2)); 
			
			Response.Write( "<html>\n");
			Response.Write( "<head>\n");
			// Get a page ID
			string PageIdString = GetPageId();
			// The page id is written as an HTML comment twice, once inside head and once just
			// after body opens, and only when GetPageId returns a non-empty string.
			if (!String.IsNullOrEmpty(PageIdString))
			{
				Response.Output.Write("<!-- PAGEID: {0} -->\n", PageIdString);
			}

			MetaData();
			Response.Write( "</head>\n");
			// The body tag is left open, so the caller must later write the closing body and html
			// tags. The onload handler expects an OnStartThisPage script function to exist on the
			// page.
			Response.Write( "<body topmargin=0 leftmargin=0 onload=\"");
			Response.Write("javascript:OnStartThisPage()");
			Response.Write("\">\n");
			if (!String.IsNullOrEmpty(PageIdString))
			{
				Response.Output.Write("<!-- PAGEID: {0} -->\n", PageIdString);
			}
		}

		#endregion

		#region Page Content Production
		/// <summary>
		/// Prepare content.
		/// </summary>
		/// <returns>True when content preparation succeed, false otherwise.</returns>
		public virtual bool PageContentPrerendering() { return true; }

		//! Plays voice file.
		public virtual void PlayPageVoiceFile() 
		{
			// The base implementation plays nothing and only clears the user's pending voice file;
			// overrides can play it first.
			m_CurrentUser.m_VoiceFile = null;
		  } 


		/// <summary>
		/// Outputs the page content.
		/// </summary>
		public void OutputStandardPage()
		{
            // Each step updates the request status and m_RenderingStatus before it runs, so both
            // record which phase (header, content, footnote) was in progress if an exception
            // occurs.
            try
            {
                // When PredisplayProcess returns false the method returns early; finally still
                // runs CloseQuery, but the PlayPageVoiceFile call after the try block is skipped.
                if (!PredisplayProcess())
                    return;

                // Framed pages and pages that hide the menu take a separate path without the
                // header and footnote. PlayPageVoiceFile is called here because the return skips
                // the call at the end; CloseQuery still runs in finally.
                if (m_Inframe || this.HidePageMenu)
                {
                    OutputStandardFramePage();

                    PlayPageVoiceFile();
                    return;
                }

                // Display page header
                m_ProcessHandle.m_RequestInfo.UpdateStatus("DisplayHeader");
                m_RenderingStatus = PAGERENDERINGSTATUS.HEADERRENDERING;
                Header();

                // An "add" job must start from RecordID 0. A leftover id is logged and reset so
                // that the content is rendered for a new record.
                if (this.IsJob("add") && this.RecordID != 0)
                {
                    PrintError("RecordID is not 0 when the page is on add mode");

                    RecordID = 0;
                }

                PageTimeSpan.AddCheckPoint("Before DisplayPageContent");

                // Create data preparation
                if (IsCacheServiceAvailable() && PageContentPrerendering())
                {
                    m_ProcessHandle.m_RequestInfo.UpdateStatus("DisplayPageContent");
                    m_RenderingStatus = PAGERENDERINGSTATUS.CONTENTRENDERING;

                    // A user needs either the view right or the operation right. With neither,
                    // AccessDenial(0) is shown instead of the content.
                    if (!CANUSERDOVIEW && !CANUSERDOOPERATION)
                    {
                        AccessDenial(0);
                    }
                    else
                    {
                        DisplayPageContent();
                    }
                }

                PageTimeSpan.AddCheckPoint("After DisplayPageContent");

                // Display foot note
                m_ProcessHandle.m_RequestInfo.UpdateStatus("DisplayFootNote");
                m_RenderingStatus = PAGERENDERINGSTATUS.FOOTNOTERENDERING;
                FootNote();

            }
            catch (System.Threading.ThreadAbortException)
            {
            }
            catch (Exception e)
            {
                DumpError(e, GetPageDebugInfo());
            }
            finally
            {
                // CloseQuery runs on every exit from the try block, including the early returns.
                CloseQuery();
            }

			PlayPageVoiceFile();

		}

		/// <summary>
		/// Base hook that always reports the service as available; an override returning false
		/// suppresses the page content but not the header or footnote.
		/// </summary>
		public virtual bool IsCacheServiceAvailable()
		{
			return true;
		}

		#endregion

		/// <summary>
		/// Shows common frame style page. Display page body.
		/// </summary>
		public void ShowCommonFramePage()
		{
			// Writes a complete document with 5-pixel margins and no header, access check or error
			// handling around DisplayPageContent.
			Response.Write( "<html>\n");
			Response.Write( "<head>\n");
            MetaData();
			Response.Write( "</head>\n");
			Response.Write( "<body topmargin=5 leftmargin=5 onload=\"");
			Response.Write("javascript:OnStartThisPage()");
			Response.Write("\">\n");
			DisplayPageContent();
			Response.Write("</body></html>");
		}

		/// <summary>
		/// Outputs a page in C/S/LN style. Display header, left content, right content, body content, header messages.
		/// </summary>
		public void ShowCommonPage()
		{
            // The page is built in five separately guarded sections, so an exception in one
            // section is logged through DumpError while the later sections and the footnote are
            // still written.
            try
            {
                Header();

                PageDataPreparation();

                // Same add-mode rule as in OutputStandardPage: a nonzero RecordID on an "add" job
                // is logged and reset to 0.
                if (IsJob("add") && this.RecordID != 0)
                {
                    PrintError("RecordID is not 0 when the page is on edit mode");

                    RecordID = 0;
                }

                ShowCurrentOptions();
                // Private messages are shown only when the user's message list exists and is
                // non-empty, with a blank-line spacer before them.
                if (m_CurrentUser.m_Mesage != null && m_CurrentUser.m_Mesage.Count > 0)
                {
                    ShowLineSpace(4, null);
                    ShowPrivateMessage();
                }

            }
            catch (System.Threading.ThreadAbortException)
            {
            }
            catch (Exception e)
            {
                DumpError(e);
            }

            // This outer table is opened here and closed in the last section, with its row closed
            // in the content section; LeftContent is expected to write its own cells into the open
            // row.
            Response.Write("<table border=\"0\" width=\"" + ActiveUserList.SIZE_MENU + "\" cellspacing=\"0\" cellpadding=\"0\" bgcolor=\"#ffffff\">\n");
            Response.Write("<tr>\n");

            try
            {
                LeftContent();
            }
            catch (System.Threading.ThreadAbortException)
            {
            }
            catch (Exception e)
            {
                DumpError(e, "LeftContent");
            }


            try
            {
                Response.Write("<td width=\"" + ActiveUserList.SIZE_MENU + "\" align=\"left\" valign=\"top\">\n");

                ShowPageInfomation();

                // The general notice box is shown only while the user has viewed fewer than 15
                // pages, has not dismissed it, and the system flag is on. Its button goes to
                // Public.aspx with job closenotify and the current script name as source.
                if (m_CurrentUser.m_PagesCount < 15 && !m_CurrentUser.m_CloseNotify && ActiveUserList.SYSFLAG_GENERALNOTIFY)
                {
                    Response.Write("<div align=center><table border=\"0\" width=\"660\" cellspacing=\"0\" cellpadding=\"14\" bgcolor=\"#ffffff\">\n");
                    Response.Write("<tr><td height=32 align=center>");
                    Response.Write(Box2004Builder("系统通知", null, ActiveUserList.m_Application.m_GeneralNotifyText, null, null));
                    Response.Write("</td></tr></table></div>\n");
                    Response.Write("<div align='center'>");
                    SmallTableButton(URLBuilder("Public.aspx", "closenotify", "source=" + this.ScriptName), "我知道了", 60);
                    Response.Write("</div><br>\n");
                }

                // When the lock-system-update flag is set, a red full-width banner with a fixed
                // label is written above the top content.
                if (ActiveUserList.SYSFLAG_LOCKSYSTEMUPDATE)
                {
                    Response.Write("<table border=\"0\" width=\"" + ActiveUserList.SIZE_MENU + "\" cellspacing=\"0\" cellpadding=\"0\" bgcolor=\"#ffffff\">\n");
                    Response.Write("<tr><td height=40 align=center><font size=4 color=\"red\">\n");
                    Response.Write(ConstLabel.GetLabel(ConstLabel.LABEL.CL_系统正受到攻击));
                    Response.Write("</font></td></tr></table>\n");
                }

                TopContent();
                ShowErrorMesssage();

                // Opens a 98% wide table whose first cell width comes from GetContentWidth. The
                // content section below writes into this cell and closes it.
                Response.Write("<table border=\"0\" width=\"98%\" cellspacing=\"0\" cellpadding=\"0\" bgcolor=\"#ffffff\">\n");
                Response.Write("<tr><td width=\"");
                Response.Write(GetContentWidth());
                Response.Write("\" valign='top'>\n");
            }
            catch (System.Threading.ThreadAbortException)
            {
            }
            catch (Exception e)
            {
                DumpError(e, "TopContent");
            }

            try
            {
                Response.Write("<table border=\"0\" width=\"100%\" cellspacing=\"0\" cellpadding=\"0\">\n");

                Response.Write("<tr><td>");

                // A page with m_DisableEditMode set is forced back to view mode before the content
                // is prepared.
                if (IsEditMode() && m_DisableEditMode)
                    EditMode = false;		// always in view mode

                // Same gate as in OutputStandardPage, but without the cache-service check: the
                // content needs successful preparation and either the view or the operation right.
                if (PageContentPrerendering())
                {
                    if (!CANUSERDOVIEW && !CANUSERDOOPERATION)
                    {
                        AccessDenial(0);
                    }
                    else
                    {
                        DisplayPageContent();
                    }
                }

                Response.Write("</td></tr></table>\n");

                // Page Body

                Response.Write("</td>\n");
                // The right-hand content goes into the same row after the content cell, before the
                // inner table is closed; RightContent then adds to the outer row.
                DisplayPageRightContent();
                Response.Write("</tr></table>\n");
                Response.Write("</td>\n");

                RightContent();



                Response.Write("</tr>\n");
            }
            catch (System.Threading.ThreadAbortException)
            {
            }
            catch (Exception e)
            {
                DumpError(e, "DisplayPageContent");
            }

            try
            {
                DisplayPageNotes();
            
                Response.Write("</table>\n");
                Response.Write("<br>\n");
                // On pages that wrote no form, the end script disables the submit check.
                if (!m_HasForm)
                    AddEndScript("SupressSubmitCheck=true;");

                FootNote();
            }
            catch (System.Threading.ThreadAbortException)
            {
            }
            catch (Exception e)
            {
                DumpError(e);
            }

		}

		public void ShowProgressWindow(string name, int percent)
		{
			// Writes the progress bar markup straight to the response.
			Response.Write(BuildProgressWindow(name, percent));
		}

		/// <summary>
		/// Builds two cells whose widths are percent% and (100-percent)%, where the name becomes
		/// part of the element ids (PROGRESBAR_&lt;name&gt;, _LEFT, _RIGHT) so that script can find
		/// them. With percent 30 the blue left cell is 30% wide and shows "30 %", and the grey
		/// right cell is 70%. The percent value is not clamped.
		/// </summary>
		public string BuildProgressWindow(string name, int percent)
		{
			StringBuilder Htmlstring = new StringBuilder();
			Htmlstring.Append("<table id='PROGRESBAR_");
			Htmlstring.Append(name);
			Htmlstring.Append("' cellpadding='0' cellspacing='0' width='100%' border=2 ");
			Htmlstring.Append("style='border-collapse: collapse; padding: 0; border-left-style:solid; border-left-width:0'");
			Htmlstring.Append(">");
			Htmlstring.Append("<tr><td width='95%'>");
			Htmlstring.Append("<table cellpadding='0' cellspacing='0' width='100%' border=0>");
			Htmlstring.Append("<tr>");

			Htmlstring.Append("<td id='PROGRESBAR_" + name + "_LEFT' bgcolor='blue' width='" + percent + "%' style='font-size:11px;font-family:Arial;color:#FFFFFF;' align='center'>&nbsp;");
			// The label goes in the blue cell once there is any progress. With 0 the blue cell has
			// no width, so the label is placed in the grey cell at 357 instead.
			if (percent > 0)
			{
				Htmlstring.Append(percent);
				Htmlstring.Append("&nbsp;%&nbsp;");
			}
			Htmlstring.Append("</td>");
			Htmlstring.Append("<td id='PROGRESBAR_" + name + "_RIGHT' bgcolor='Gainsboro' width='" + (100-percent) + "%' style='font-size:11px;font-family:Arial;color:#000000;' align='center'>&nbsp;");
			if (percent == 0)
			{
				Htmlstring.Append(percent);
				Htmlstring.Append("&nbsp;%&nbsp;");
			}
			Htmlstring.Append("</td>");
			Htmlstring.Append("</tr>");
			Htmlstring.Append("</table>");
			Htmlstring.Append("</td>");
			Htmlstring.Append("</tr>");
			Htmlstring.Append("</table>");
			return Htmlstring.ToString();
		}

		/// <summary>
		/// Checks if current user has rights to do some function.
		/// </summary>
		/// <param name="func">Function to do.</param>
		/// <param name="oper">Operation to perfrom.</param>
		public virtual bool HasAccessRights(int func, int oper)
		{
			// Base implementation grants every function and operation; derived pages override it
			// to restrict access.
			return true;
		}

		/// <summary>
		/// Returns false when there is no module info, when the user has the modified-flag display
		/// turned off, or when the module type is 100 or more. Otherwise it reports whether this
		/// control has a modified entry for the current record.
		/// </summary>
		public virtual bool ShowPopupLink(InputControl theCtrlItem)
		{
			if (PageModuleInfo == null)
				return false;

			if (m_CurrentUser.m_ShowModifiedFlag == false || PageModuleInfo.m_Type >= 100)
				return false;

			if (ModifiedItemList == null)
			{
				// The modified-item list is built lazily on the first call and then reused for
				// later controls on the same page.
				BuildModifiedItemList();
			}

			// The lookup key is the control name followed directly by the record id, for example
			// "Title" and record 42 give "Title42".
			return ModifiedItemList.ItemExist(theCtrlItem.m_Name+CurrentModuleData.RecordID);
		}

		/// <summary>
		/// Base list-box builders return an empty string; derived pages supply the markup.
		/// </summary>
		public virtual string ControlItemListBox(string name, GMSModule moduleinfo) { return ""; } 
		public virtual string ModuleNameListBox(string name, GMSModuleCollection ModuleList) { return "";} 
		public virtual string ProjectNameListBox(string name, ProjectProfileList ProjectList) { return ""; }
		public virtual string DepartmentNameListBox(string name, GroupProfile pGroup) { return ""; }


		/// <summary>
		/// Regenerates the 14 box images listed here for one colour, each written into the
		/// Images/BOX&lt;colour&gt; folder by the overload below.
		/// </summary>
		public void BuildImages(string NewBgColor)
		{
			BuildImages("table-bottom-bgs.gif", NewBgColor);
			BuildImages("table-right-bgs.gif", NewBgColor);
			BuildImages("table-right-bottoms.gif", NewBgColor);
			BuildImages("table-bottom-bg.gif", NewBgColor);
			BuildImages("table-heading-bg.gif", NewBgColor);
			BuildImages("table-heading-left.gif", NewBgColor);
			BuildImages("table-heading-right.gif", NewBgColor);
			BuildImages("table-left-bg.gif", NewBgColor);
			BuildImages("table-left-bottom.gif", NewBgColor);
			BuildImages("table-left-top.gif", NewBgColor);
			BuildImages("table-right-bg.gif", NewBgColor);
			BuildImages("table-right-bottom.gif", NewBgColor);
			BuildImages("table-right-top.gif", NewBgColor);
			BuildImages("table-top-bg.gif", NewBgColor);
		}



		/// <summary>
		/// Subtracts d from c and clamps the result to 0..255. For example 222 minus a gap of -20
		/// gives 242, and 10 minus a gap of 50 would be -40 and becomes 0.
		/// </summary>
		public byte GetNewByte(byte c, int d)
		{
			int i = c-d;
			if (i < 0)
				i = 0;
			if (i > 255)
				i = 255;
			return (byte)i;
		}


		public void BuildImages(string filename, string baseColor)
		{
			// Each channel gap is the distance from grey level 222 to the target colour. For a
			// target red of 200, rgap is 22, so a grey palette byte of 222 becomes exactly 200,
			// and lighter or darker greys keep their offset from it.
			Color aColorObj = BannerImage.GetColorFromRGBString(baseColor);

			int rgap = 222-aColorObj.R;
			int ggap = 222-aColorObj.G;
			int bgap = 222-aColorObj.B;

			// check if target diretory exists
			string dirname = "BOX"+baseColor;
			string filepath = Path.Combine(ActiveUserList.m_Application.m_RootDir, "Images", dirname);
			// CreateDirectory does nothing if the folder already exists, so repeated calls for the
			// same colour just overwrite the files.
			System.IO.Directory.CreateDirectory(filepath);


			// open input file

			filepath = Path.Combine(filepath, filename);

			// The source path is built by string concatenation, unlike the target path, so
			// m_RootDir has to end with a directory separator for it to resolve under the root.
			FileStream FS = File.OpenRead(ActiveUserList.m_Application.m_RootDir+"Images\\BaseImages\\"+filename);
			BinaryReader BR = new BinaryReader(FS);

			byte[] buf = new byte[FS.Length];
			BR.Read(buf, 0, (int)FS.Length);

			// replace pattern
			for (int i = 13; i < 256; i+=3)
			{
				if (buf[i] == 0 ||
					buf[i] != buf[i+1] ||
					buf[i] != buf[i+2])
					break;
				// Only grey entries reach this point, so the single value stands for all three
				// channels and each channel is shifted by its own gap.
				byte red = buf[i];


				buf[i] = GetNewByte(red, rgap);
				buf[i+1] = GetNewByte(red, ggap);
				buf[i+2] = GetNewByte(red, bgap);
			}
			FS.Close();

			// build new items

			FileStream FS2 = new FileStream(filepath, FileMode.Create);
			BinaryWriter BW = new BinaryWriter(FS2);
			BW.Write(buf, 0, buf.Length);
			FS2.Close();

		}

		public string BuildStyleHTML(string BgColor, string OddColor)			
		{
			// The style block is emitted at most once: after the first call sets m_StyleExist,
			// later calls return an empty string.
			if (m_StyleExist)
				return "";

			m_StyleExist = true;

			// Colours must be exactly six characters, or the defaults are used. The same defaults
			// appear in the box builders, so the class names and image folders stay consistent.
			if (BgColor == null || BgColor.Length != 6)
				BgColor = "FFFFE6";

			if (OddColor == null || OddColor.Length != 6)
				OddColor = "FFFAF4";

			string dirname = "BOX"+BgColor;

			FileInfo fi = new FileInfo(ActiveUserList.m_Application.m_RootDir+"Images\\"+dirname+"\\table-bottom-bg.gif");

			// The box images for a colour are generated on demand the first time
			// table-bottom-bg.gif is missing from its folder.
			if (!fi.Exists)
				BuildImages(BgColor);


			StringBuilder Htmlstring = new StringBuilder();

			Htmlstring.Append("<style type=\"text/css\">\n");

			Htmlstring.Append(" .table-head \n");
			Htmlstring.Append(" {\n");
			Htmlstring.Append("\tfont-family: Verdana, Arial, Helvetica, sans-serif;\n");
			Htmlstring.Append("\tfont-size: 8pt;\n");
			Htmlstring.Append("\tfont-weight: bold;\n");
			Htmlstring.Append("\tcolor: #FFFFFF;\n");
			// The CSS url points at the same BOX<colour> folder that BuildImages fills.
			Htmlstring.Append("\tbackground-image: url(images/");
			Htmlstring.Append(dirname);
			Htmlstring.Append("/table-heading-bg.gif);\n");
			Htmlstring.Append("}\n");


			Htmlstring.Append(".head-blue-bg \n");
			Htmlstring.Append("{\n");
			Htmlstring.Append("\tbackground-image: url(images/");
			Htmlstring.Append(dirname);
			Htmlstring.Append("/table-top-bg.gif);\n");
			Htmlstring.Append("}\n");


			Htmlstring.Append(".body-bgColor \n");
			Htmlstring.Append("{\n");
			Htmlstring.Append("\tbackground-color: #");
			Htmlstring.Append(BgColor);
			Htmlstring.Append(";\n");
			Htmlstring.Append("}\n");

			Htmlstring.Append(".table-row-even \n");
			Htmlstring.Append("{\n");
			Htmlstring.Append("\tpadding-right: 3px;\n");
			Htmlstring.Append("\tpadding-left: 3px;\n");
			Htmlstring.Append("\tfont-weight: normal;\n");
			Htmlstring.Append("\tfont-size: 8pt;\n");
			Htmlstring.Append("\tvertical-align: top;\n");
			Htmlstring.Append("\tcolor: Black;\n");
			Htmlstring.Append("\tfont-family:  Verdana, Arial, Helvetica, sans-serif;\n");
			Htmlstring.Append("\tbackground-color: #FFFFFF;\n");
			Htmlstring.Append("}\n");

			Htmlstring.Append(".table-row-odd \n");
			Htmlstring.Append("{\n");
			Htmlstring.Append("\tfont-family: Verdana, Arial, Helvetica, sans-serif;\n");
			Htmlstring.Append("\tfont-size: 8pt;\n");
			Htmlstring.Append("\tfont-weight: normal;\n");
			Htmlstring.Append("\tbackground-color: #");
			Htmlstring.Append(OddColor);
			Htmlstring.Append(";\n");
			Htmlstring.Append("\tcolor: Black;\n");
			Htmlstring.Append("\tpadding-left: 3px;\n");
			Htmlstring.Append("\tpadding-right: 3px;\n");
			Htmlstring.Append("\tvertical-align: top;\n");
			Htmlstring.Append("}\n");

			Htmlstring.Append("</style>\n");

			return Htmlstring.ToString();

		}

		public void BuildTableBoxTop(StringBuilder HTMLString, string title, string BgColor, int Width, string styleinfo)
		{
			// Opens the box table and leaves its middle content cell open. BuildTableBoxBottom or
			// BuildTableBoxBottomS must be appended afterwards with the same colour to close the
			// cell, the row and the table.
			if (BgColor == null || BgColor.Length != 6)
				BgColor = "FFFFE6";

			string dirname = "BOX"+BgColor;

			HTMLString.Append("<TABLE class=\"TableBox\" cellSpacing='0' cellPadding='0' width='");
			HTMLString.Append(Width);
			// Widths of 100 or less are written as percentages and larger values as pixels, so 80
			// gives width='80%' and 600 gives width='600'.
			if (Width <= 100)
				HTMLString.Append("%");
			HTMLString.Append("' border='0'");
			if (styleinfo != null)
			{
				HTMLString.Append(" ");
				HTMLString.Append(styleinfo);
			}
			HTMLString.Append(">");

            HTMLString.Append("\t<TR height='20'>");
			HTMLString.Append("\t\t<TD><IMG height='20' src='images/");
			HTMLString.Append(dirname);
			HTMLString.Append("/table-left-top.gif' width='12'></TD>");
			HTMLString.Append("\t\t<TD class='head-blue-bg'>");

			// With a null or empty title the heading strip shows only a non-breaking space instead
			// of the titled heading table.
			if (title != null && title.Length > 0)
			{

				HTMLString.Append("\t\t\t<TABLE cellSpacing='0' cellPadding='0' border='0'>");
				HTMLString.Append("\t\t\t\t<TR>");
				HTMLString.Append("\t\t\t\t\t<TD><IMG height='20' src='images/");
				HTMLString.Append(dirname);
				HTMLString.Append("/table-heading-left.gif' width='9'></TD>");
				HTMLString.Append("\t\t\t\t\t<TD class='table-head'>");
				HTMLString.Append(title);
                HTMLString.Append("</TD>");
				HTMLString.Append("\t\t\t\t\t<TD><IMG height='20' src='images/");
				HTMLString.Append(dirname);
				HTMLString.Append("/table-heading-right.gif' width='10'></TD>");
				HTMLString.Append("\t\t\t\t</TR>");
				HTMLString.Append("\t\t\t</TABLE>");
			}
			else
				HTMLString.Append("&nbsp;");
			HTMLString.Append("</TD>");
			HTMLString.Append("\t\t<TD><IMG height='20' src='images/");
			HTMLString.Append(dirname);
			HTMLString.Append("/table-right-top.gif' width='12'></TD>");
			HTMLString.Append("\t</TR>");
            HTMLString.Append("\t<TR height='20'>");
			HTMLString.Append("\t\t<TD background='images/");
			HTMLString.Append(dirname);
			HTMLString.Append("/table-left-bg.gif'><IMG height='2' src='images/");
			HTMLString.Append(dirname);
			HTMLString.Append("/table-left-bg.gif' width='12'></TD>");
			HTMLString.Append("\t\t<TD class='body-bgColor' width='100%' align='center'>");

		}

		public void BuildTableBoxBottom(StringBuilder HTMLString, string notes, string BgColor)
		{
			if (BgColor == null || BgColor.Length != 6)
				BgColor = "FFFFE6";

			string dirname = "BOX"+BgColor;

			// Closes the content cell left open by BuildTableBoxTop, then adds the right border
			// and the bottom row of corner and edge images.
			HTMLString.Append("</TD>");
			HTMLString.Append("\t\t<TD background='images/");
			HTMLString.Append(dirname);
			HTMLString.Append("/table-right-bg.gif'><IMG height='1' src='images/");
			HTMLString.Append(dirname);
			HTMLString.Append("/table-right-bg.gif' width='12'></TD>");
			HTMLString.Append("\t</TR>");
			HTMLString.Append("\t<TR>");
			HTMLString.Append("\t\t<TD style='HEIGHT: 5px'><IMG height='20' src='images/");
			HTMLString.Append(dirname);
			HTMLString.Append("/table-left-bottom.gif' width='12'></TD>");
			HTMLString.Append("\t\t<TD background='images/");
			HTMLString.Append(dirname);
			HTMLString.Append("/table-bottom-bg.gif'>&nbsp;</TD>");
			HTMLString.Append("\t\t<TD style='HEIGHT: 5px'><IMG height='20' src='images/");
			HTMLString.Append(dirname);
			HTMLString.Append("/table-right-bottom.gif' width='12'></TD>");
			HTMLString.Append("\t</TR>");
			

			// The optional notes go in an extra centred row spanning all three columns.
			if (notes != null && notes.Length > 0)
			{
				HTMLString.Append("\t<tr>");
				HTMLString.Append("\t\t<td align='center' colSpan='3'>");
				HTMLString.Append(notes);
				HTMLString.Append("\t\t</td>");
				HTMLString.Append("\t</tr>");
			}
		
			HTMLString.Append("</TABLE>");
		}


        // take a mix of background & border similar to top
        public void BuildTableBoxBottomS(StringBuilder HTMLString, string notes, string BgColor)
        {
            // Same closing sequence as BuildTableBoxBottom, but it uses the S-suffixed right-edge
            // and bottom images with the widths given here.
            if (BgColor == null || BgColor.Length != 6)
                BgColor = "FFFFE6";

            string dirname = "BOX" + BgColor;

            HTMLString.Append("</TD>");
            HTMLString.Append("\t\t<TD background='images/");
            HTMLString.Append(dirname);
            HTMLString.Append("/table-right-bgS.gif'><IMG height='1' src='images/");
            HTMLString.Append(dirname);
            HTMLString.Append("/table-right-bgS.gif' width='16'></TD>");
            HTMLString.Append("\t</TR>");
            HTMLString.Append("\t<TR>");
            HTMLString.Append("\t\t<TD style='HEIGHT: 5px'><IMG height='20' src='images/");
            HTMLString.Append(dirname);
            HTMLString.Append("/table-left-bottom.gif' width='12'></TD>");
            HTMLString.Append("\t\t<TD background='images/");
            HTMLString.Append(dirname);
            HTMLString.Append("/table-bottom-bgs.gif'>&nbsp;</TD>");
            HTMLString.Append("\t\t<TD style='HEIGHT: 5px'><IMG height='20' src='images/");
            HTMLString.Append(dirname);
            HTMLString.Append("/table-right-bottomS.gif' width='14'></TD>");
            HTMLString.Append("\t</TR>");


            if (notes != null && notes.Length > 0)
            {
                HTMLString.Append("\t<tr>");
                HTMLString.Append("\t\t<td align='center' colSpan='3'>");
                HTMLString.Append(notes);
                HTMLString.Append("\t\t</td>");
                HTMLString.Append("\t</tr>");
            }

            HTMLString.Append("</TABLE>");
        }

		/// <summary>
		/// Wraps contxt between a matching top and bottom built with the same colour, so the open
		/// cell is always closed.
		/// </summary>
		public string BuildTableBoxHTML(string title, string contxt, string notes, string BgColor, int Width, string styleinfo)
		{
			StringBuilder HTMLString = new StringBuilder();

			BuildTableBoxTop(HTMLString, title, BgColor,Width, styleinfo);

			HTMLString.Append(contxt);

			BuildTableBoxBottom(HTMLString, notes, BgColor);

			return HTMLString.ToString();
		}

		public string BuildTableHTMLSample(string title, string contxt, string BgColor, string OddColor, int width)
		{
			if (BgColor == null || BgColor.Length != 6)
				BgColor = "FFFFE6";

			if (OddColor == null || OddColor.Length != 6)
				OddColor = "FFFAF4";

			StringBuilder Htmlstring = new StringBuilder();
			// The style block comes first, but it is empty if styles were already emitted on this
			// page.
			Htmlstring.Append(BuildStyleHTML(BgColor,OddColor));
			StringBuilder buff = new StringBuilder();
			// The content is nested in an untitled inner box at 100% width, which then becomes the
			// body of the titled outer box at the requested width.
			buff.Append(BuildTableBoxHTML(null, contxt, null, BgColor, 100, null));
			Htmlstring.Append(BuildTableBoxHTML(title, buff.ToString(), null, BgColor, width, null));

			return Htmlstring.ToString();
		}



		public string BuildSwitchBox(string TextList, string current, int winsize, int switchsize, string javascript)
		{
			StringBuilder Htmlstring = new StringBuilder();

			Htmlstring.Append("<table border=\"0\" width=\"");
			Htmlstring.Append(winsize);
			if (winsize <= 100)
				Htmlstring.Append("%");

			Htmlstring.Append("\" cellpadding=\"0\">\n");
			Htmlstring.Append("<tr>\n");

			// TextList holds alternating label and value items, for example "Day,1,Week,2". An odd
			// trailing item is ignored because only list.Length/2 pairs are read.
			string[] list = TextList.Split(',');
			bool status;
			for (int i = 0; i < list.Length/2; i++)
			{
				Htmlstring.Append("<td>");

				// The button whose value equals current is rendered in the on state.
				if (list[i*2+1] == current)
					status = true;
				else
					status = false;

				// With javascript "go" and value 1 the url is "javascript:go(1)". Because it
				// contains ')', BuildSwitchButton emits it as an onclick script.
				Htmlstring.Append(BuildSwitchButton("javascript:"+javascript+"("+list[i*2+1]+")",list[i*2],status,switchsize));
				Htmlstring.Append("</td>\n");
			}

			Htmlstring.Append("</tr>\n");
			Htmlstring.Append("</table>\n");

			return Htmlstring.ToString();
		}


        public void BuleButton(string url, string text, int len)
        {
            // A disabled button keeps its look but links to an empty script.
            if (m_ButtonDisable)
            {
                url = "javascript:;"; // redirect to void
            }


            // Only Chinese-language sessions get the image button; all others fall back to the
            // styled small button.
            if (!IsChinese())
            {
                SmallTableButton(url, text, len);
                return;
            }

            // A zero length is replaced by the measured display width of the text. The table adds
            // 16 pixels for the two 8-pixel end images.
            if (len == 0)
            {
                len = GetStringDisplayLength(text, ActiveUserList.BIGFONTWIDTH);
            }

            Response.Write("<table width='");
            Response.Write(len + 16);
            Response.Write("' border='0' cellspacing='0' cellpadding='0'>\n");
            Response.Write("<tr> \n");
            Response.Write("<td width='8'><img src='images/BigButtonLeft.gif' width='8' height='28'></td>\n");
            Response.Write("<td align='center' width='");
            Response.Write(len);
            Response.Write("' background='images/BigButtonmiddle.gif' nowrap>");
            Response.Write("<a class='BigButton' href='");
            Response.Write(url);
            Response.Write("'>");
            Response.Write(text);
            Response.Write("</a></td>\n");
            Response.Write("<td width='8'><img src='images/BigButtonright.gif' width='8' height='28'></td>\n");
            Response.Write("</tr>\n");
            Response.Write("</table>\n");
        }

		public void SimpleTableButton(string url, string text, int len)
		{
			Response.Write(ButtonSimpleBuilder(url, text, len));
		}

		public string TableSyleButton(string url, string text, int len)
		{
            // In styleless mode url is placed into onclick as written, without the location
            // wrapping, and len is ignored.
            if (m_Styleless)
            {
                return String.Format("<button type=\"button\" class=\"button-normal\" onclick=\"{0}\">{1}</button>", url, text);
            }

            return ButtonBuilder(url, text, len);
		}

		public void SmallTableButton(string url, string text, int len)
		{
			Response.Write(TableSyleButton(url, text, len));
		}

		public void YellowButton(string url, string text, int len)
		{
			Response.Write(TableSyleButton(url, text, len));
		}



		/// <summary>
		/// A zero length is replaced by the measured text width. Clicking the middle cell calls
		/// submit on the form named by formname, so that name must resolve to a form object in the
		/// page script.
		/// </summary>
		public void SubmitButton(string formname, string text, int len)
		{
			if (len == 0)
			{
				len = GetStringDisplayLength(text, ActiveUserList.BIGFONTWIDTH);
			}

            Response.Write("<table class=\"ImgButton\" style=\"cursor: pionter; cursor: hand\" width='");
            Response.Write(len + 40);
			Response.Write("' border='0' cellspacing='0' cellpadding='0'>\n");
			Response.Write("<tr> \n");
			Response.Write("<td width='30'><img src='images/submitbtnleft.gif' width='40' height='32'></td>\n");
			
			Response.Write("<td class='BigButton' align='center' width='");
			Response.Write(len);
			Response.Write("' background='images/submitbtnmiddle.gif' nowrap onclick=\"javascript:"+formname+".submit();\">");
			Response.Write(text);
			Response.Write("</td><td width='8'><img src='images/submitbtnright.gif' width='8' height='32'></td>\n");
			Response.Write("</tr>\n");
			Response.Write("</table>\n");
		}

		public void SwitchButton(string url, string text, bool status, int len)
		{
			// A disabled switch keeps its on or off look but links to an empty script.
			if (m_ButtonDisable)
			{
				url = "javascript:;"; // redirect to void
			}

			Response.Write(BuildSwitchButton(url, text, status, len));
		}


		public static string BuildSwitchButton(string url, string text, bool status, int len)
		{
			StringBuilder sb = new StringBuilder();
			
			sb.Append("<button type=\"button\" class=\"");
			// The on and off states differ only in the CSS class CSLNbutOn or CSLNbutOff.
			if (status)
			{
				sb.Append("CSLNbutOn");
			}
			else
			{
				sb.Append("CSLNbutOff");
			}

			// A positive len adds a width class named from len plus 50, so 60 gives "divW110";
			// with 0 or less no width class is added.
			if (len > 0)
			{
				sb.Append(" divW");
				sb.Append(len + 50);
			}
			sb.Append("\" onclick=\"");
			// Any url containing ')' is treated as a script call and emitted as is. Otherwise it
			// becomes a navigation, so "Edit.aspx" yields window.location.href='Edit.aspx';.
			if (url.Contains(")"))
			{
				sb.Append(url);
				sb.Append(";");
			}
			else
			{
				sb.Append("window.location.href='");
				sb.Append(url);
				sb.Append("';");
			}
			sb.Append("\">");
			sb.Append(text);
			sb.Append("</button>");
			return sb.ToString();
		}

        public static string BigButtonBuilder(string url, string text, int len)
        {
            StringBuilder sb = new StringBuilder();

            // Text starting with '$' turns the button into a linked image whose source is the rest
            // of the text, so "$images/new.gif" uses images/new.gif, and len is not used.
            if (!String.IsNullOrEmpty(text) && text[0] == '$')
            {
                sb.Append("<a class='BigButton' href='");
                sb.Append(url);
                sb.Append("'><img border='0' src='");
                sb.Append(text.Substring(1));
                sb.Append("'></a>\n");

                return sb.ToString();
            }

            if (len == 0)
            {
                len = GetStringDisplayLength(text, ActiveUserList.BIGFONTWIDTH);
            }

            sb.Append("<table class=\"ImgButton\" style=\"cursor: pionter; cursor: hand\" width='");
            sb.Append(len + 40);

            sb.Append("' border='0' cellspacing='0' cellpadding='0' onclick=\"");
            if (url.Contains(")"))
            {
                sb.Append(url);
                sb.Append(";");
            }
            else
            {

                sb.Append("window.location.href='");
                sb.Append(url);
                sb.Append("';");
            }
            sb.Append("\">");

            sb.Append("<tr> \n");
            sb.Append("<td width='30'><img src='images/addnewbtnleft.gif' width='40' height='32'></td>\n");

            sb.Append("<td class='BigButton' align='center' width='");
            sb.Append(len);
            sb.Append("' background='images/submitbtnmiddle.gif' nowrap>\n");
            sb.Append(text);

            sb.Append("</td><td width='8'><img src='images/submitbtnright.gif' width='8' height='32'></td>\n");
            sb.Append("</tr>\n");
            sb.Append("</table>\n");

            return sb.ToString();
        }
		

		public static string SubmitButtonBuilder(string formname, string text, int len, string script)
		{
			StringBuilder sb = new StringBuilder();


			// Measures with the small font width when len is 0, so normally a divW class is added.
			if (len == 0)
			{
				len = GetStringDisplayLength(text, ActiveUserList.SMALLFONTWIDTH);
			}

            sb.Append("<button type=\"button\" class=\"CSLNbut");
            if (len > 0)
            {
                sb.Append(" divW");
                sb.Append(len + 50);
            }
            sb.Append("\" onclick=\"");
			// Without a script the click calls OnClickSave with the quoted form name, or with null
			// when no form name is given. A supplied script replaces that call completely.
			if (String.IsNullOrEmpty(script))
			{
				if (String.IsNullOrEmpty(formname))
					sb.Append("OnClickSave(null)");
				else
					sb.Append("OnClickSave('"+formname+"')");
			}
			else
			{
				sb.Append(script);
			}
			sb.Append(";\">");
			sb.Append(text);
            sb.Append("</button>");
            return sb.ToString();
		}

        /// <summary>
        /// Same class and onclick rules as BuildSwitchButton, with the plain CSLNbut class and no
        /// on or off state.
        /// </summary>
        public static string ButtonBuilder(string url, string text, int len)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("<button type=\"button\" class=\"CSLNbut");
            if (len > 0)
            {
                sb.Append(" divW");
                sb.Append(len + 50);
            }
            sb.Append("\" onclick=\"");
            if (url.Contains(")"))
            {
                sb.Append(url);
                sb.Append(";");
            }
            else
            {
                sb.Append("window.location.href='");
                sb.Append(url);
                sb.Append("';");
            }
            sb.Append("\">");
            sb.Append(text);
            sb.Append("</button>");
            return sb.ToString();
        }

		/// <summary>
		/// The whole button table is wrapped in a link that opens in a new window. len is not
		/// measured here, so 0 yields a table of only the 38 pixels of end-image space.
		/// </summary>
		public static string ExternalLinkBuilder(string url, string text, int len)
		{
			StringBuilder sb = new StringBuilder();

			sb.AppendFormat("<a href=\"{0}\" Target=\"_BLANK\">", url);

			sb.Append("<table class=\"ImgButton\" style=\"cursor: pionter; cursor: hand\" width='");
			sb.Append(len + 38);
			sb.Append("' border='0' cellspacing='0' cellpadding='0'>");
			sb.Append("<tr> \n");
			sb.Append("<td width='30'><img src='images/SamllButtonLeft.gif' width='30' height='22'></td>\n");

			sb.Append("<td align='center' class='SmallButton' width='"); 
			sb.Append(len);
			sb.Append("' background='images/SamllButtonmiddle.gif' nowrap>\n");
			sb.Append(text);

			sb.Append("</td><td width='8'><img src='images/SamllButtonright.gif' width='8' height='22'></td>\n");
			sb.Append("</tr>\n");
			sb.Append("</table>\n");

			sb.Append("</a>\n");

			return sb.ToString();
		}
	}



}
