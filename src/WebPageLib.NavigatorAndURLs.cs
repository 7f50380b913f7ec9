/*
 * Renders navigation, paging and page-frame markup for a WebForms page, either writing HTML
 * straight to Response or returning it as strings for callers to place. The URLBuilder overloads
 * start from a script URL and add a _9code value built from the current user's menu IDs. After
 * that come the optional job, record id and Inframe parts, then AdditionalInfo, so links keep the
 * menu context between requests. Paging helpers turn the current Offset and a page length into
 * numbered bars, arrow links or AJAXLoader calls. OutputStandardFramePage and OutputSimplePage fix
 * the render order: header, content, closing tags, query cleanup and then the access log.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Text;
using System.Threading;

using System.Security;

using System.Xml;
using System.Web.Configuration;
using System.Reflection;

namespace MelraBex
{
	public partial class WebPageLib : Page
	{
		/// <summary>
		/// Writes a centred table with one row per child of the XML section: a row with a button
		/// and a description, or, for title "--", a full-width header row. The table is closed on
		/// every path (no section, normal end, or exception), so the caller's layout stays
		/// balanced.
		/// </summary>
		public void ShowDemoSelection( string xmlfile, string section )
		{
			Response.Write("<div align='center'>");
			Response.Write("<table  border=\"0\" cellpadding=\"0\" cellspacing=\"0\" width=\"95%\">\n");

			try
			{
				// A null result means the file or section was not found; the early return still
				// closes the table and div opened above.
				XmlNode DemoRoot = ActiveUserList.m_Application.GetXmlNode(xmlfile, section ) ;
				if (DemoRoot == null)
				{
					Response.Write("</table>\n");
					Response.Write("</div>");
					return;
				}

				for(XmlNode DemoNode = DemoRoot.FirstChild; DemoNode != null; DemoNode = DemoNode.NextSibling)
				{
					int size = 0;
					string title = "";
					string url = "";
					string description = "";

					// Only element nodes have attributes, so text and comment children come back
					// with null Attributes and are skipped here.
					if( DemoNode.Attributes == null ) continue;

					foreach( XmlAttribute att in DemoNode.Attributes )
					{
						// Attribute names are lower-cased, so "URL" and "url" are read alike;
						// unknown attributes are ignored and missing ones keep the empty or zero
						// defaults.
						string name = att.Name.ToLower() ;
						if (name == "title")				title = att.Value;
						else if (name == "size")		size = ConvertToInt32( att.Value );
						else if (name == "url")			url = att.Value.Replace( "|", "&" );
						else if (name == "description")	description = att.Value;
					}

					// A title of "--" marks a separator: it gets a styled header from its
					// description, or a non-breaking space when the description is empty.
					if( title == "--" )
					{
						Response.Write("<tr>") ;
						Response.Write("<td colspan=3>") ;
						if( description.Length > 0 )
							Response.Write( Header1001Builder( description, "SectionHeader", "center" ) );
						else 
							Response.Write( "&nbsp" );
						Response.Write("</td>\n") ;
						Response.Write("</tr>\n") ;
					}
					else
					{
						Response.Write("<tr height=40>") ;
						Response.Write("<td align='left'>\n");
						// The url attribute is relative to HomeURL; each "|" in it has already
						// become "&", so a value like "page.aspx?a=1|b=2" links to
						// "page.aspx?a=1&b=2".
						YellowButton( HomeURL + url, title, size );
						Response.Write("</td>");
						Response.Write("<td width='20'>&nbsp;</td>\n") ;
						Response.Write("<td>&nbsp;") ;
						Response.Write( description );
						Response.Write("</td>\n") ;
						Response.Write("</tr>\n") ;
					}
				}
			}
			catch( System.Exception ee )
			{
				// The error is reported, then the code below still closes the table.
				DumpError( ee );
			}
			Response.Write("</table>\n");
			Response.Write("</div>");
		}

		/// <summary>
		/// Formats the label with nCount as its argument and passes everything else through
		/// unchanged to the string overload.
		/// </summary>
		public virtual string BuildNavigatorBar( ConstLabel.LABEL idx, string _linkstr, int nCount, int pagelength, bool bnext, string CacheKey )
		{
			return BuildNavigatorBar( ConstLabel.GetLabel( idx, new string[] { nCount.ToString() } ), _linkstr, nCount, pagelength, bnext, CacheKey );
		}

		/// <summary>
		/// Returns a one-cell table with the label and, when nCount spans more than one page, page
		/// links built from Offset. Every link is linkstr plus "&amp;off=" and the first row of the
		/// target page. A linkstr starting with "xmlhttprequest" gets javascript AJAXLoader links
		/// instead of plain hrefs.
		/// </summary>
		public string BuildNavigatorBar( string Label, string _linkstr, int nCount, int pagelength, bool bnext, string CacheKey )
		{
			string linkstr = _linkstr;

			// The _9code position is added only when the caller's link does not already carry one,
			// using "?" or "&" depending on whether a query string exists.
			if( linkstr.IndexOf( "_9code" ) < 0 )
			{
				if( linkstr.IndexOf( "?" ) < 0 )
					linkstr += "?_9code=";
				else
					linkstr += "&_9code=";

				linkstr += this.PositionBuild();
			}

			if( !String.IsNullOrEmpty( CacheKey ) )
				linkstr += "&CacheKey=" + CacheKey;

			StringBuilder url = new StringBuilder();

			url.Append( "<table border=0 width='90%'>\n" );

			url.Append( "<tr><td class='ListLight' align='center' width='100%' nowrap>\n" );
			url.Append( Label );

			// With nCount not above pagelength everything fits on one page, so only the label is
			// written.
			if( nCount > pagelength )
			{
				url.Append( "," );
				url.Append( ConstLabel.GetLabel( ConstLabel.LABEL.CL_查询结果页码 ) );

				int CurrentPage;
				// Rounds up: nCount 250 and pagelength 10 give 25 pages, and 251 gives 26.
				int nPageCount = ( nCount + pagelength-1 ) / pagelength;
				// Offset is a row number, so Offset 120 with pagelength 10 is page index 12 (shown
				// as page 13).
				int PageIndex = Offset / pagelength;

				if( bnext )
				{
					// The "<<<" link is written only when bnext is set and the current page is not
					// the first; it targets the start row of the previous page.
					if( PageIndex > 0 )
					{
						if( linkstr.StartsWith( "xmlhttprequest" ) )
						{
							url.Append( "&nbsp;&nbsp;&nbsp;<a class='PageSel' href=\"javascript:AJAXLoader('" );
							url.Append( linkstr );
							url.Append( "&off=" );
							url.Append( ( ( PageIndex - 1 ) * pagelength ).ToString() );
							url.Append( "', '')\" Target='_self'>&lt;&lt;&lt;</a>&nbsp;&nbsp;" );
						}
						else
						{
							url.Append( "&nbsp;&nbsp;&nbsp;<a class='PageSel' href='" );
							url.Append( linkstr );
							url.Append( "&off=" );
							url.Append( ( ( PageIndex - 1 ) * pagelength ).ToString() );
							url.Append( "' Target='_self'>&lt;&lt;&lt;</a>&nbsp;&nbsp;" );
						}
					}
				}

				// Below 20 pages every page number is listed; from 20 on the bar is thinned out
				// below.
				if( nPageCount < 20 )
				{
					for( CurrentPage = 0; CurrentPage < nPageCount; CurrentPage ++ )
						this.BuildPageLine( url, linkstr, PageIndex, CurrentPage, pagelength );
				}
				else
				{
					int nEquality;

					// nEquality is the step for the sparse leading pages, raised to at least 3
					// when positive. Example: PageIndex 12 gives (12-5)/5 = 1, raised to 3;
					// PageIndex 2 gives -3/5 = 0, so no leading section.
					nEquality = ( PageIndex - 5 ) / 5;
					if( nEquality > 0 && nEquality < 3 ) nEquality = 3;

					int nEquality2;
					// Same step for the pages after the window. With 25 pages and PageIndex 12:
					// (25-12-5)/5 = 1, raised to 3.
					nEquality2 = ( nPageCount - PageIndex - 5 ) / 5;
					if( nEquality2 > 0 && nEquality2 < 3 ) nEquality2 = 3;

					if( nEquality > 0)
					{
						// Leading pages stop before the window starts. With step 3 and PageIndex
						// 12 this emits indexes 0 and 3 (labels 1 and 4), then "..".
						for( CurrentPage = 0; CurrentPage + nEquality < PageIndex - 5; CurrentPage += nEquality )
						{
							this.BuildPageLine( url, linkstr, PageIndex, CurrentPage, pagelength );
						}
						url.Append( "&nbsp;..&nbsp;" );
					}

					// The window runs from four pages before the current one to four after it,
					// clamped to the valid range. For PageIndex 12 that is indexes 8 to 16 (labels
					// 9 to 17), with 13 as unlinked text.
					CurrentPage = PageIndex  - 4;
					if( CurrentPage < 0 ) CurrentPage = 0;
					for( ; CurrentPage < PageIndex + 5
						&& CurrentPage < nPageCount
						; CurrentPage ++ )
					{
						this.BuildPageLine( url, linkstr, PageIndex, CurrentPage, pagelength );
					}

					// CurrentPage is just past the window here (17 in the example), so adding the
					// step gives the first trailing page: 20, then 23, shown as 21 and 24.
					CurrentPage += nEquality2;
					if( nEquality2 > 0)
					{
						url.Append( "&nbsp;..&nbsp;" );
						for( ; CurrentPage < nPageCount; CurrentPage += nEquality2)
						{
							this.BuildPageLine( url, linkstr, PageIndex, CurrentPage, pagelength );
						}
					}

				}

				// The ">>>" link appears only when bnext is set and a later page exists; it
				// targets the start row of the next page.
				if( bnext && nPageCount > 1 && PageIndex + 1 < nPageCount )
				{
					if( linkstr.StartsWith( "xmlhttprequest" ) )
					{
						url.Append( "&nbsp;&nbsp;&nbsp;&nbsp;<a class='PageSel' href=\"javascript:AJAXLoader('" );
						url.Append( linkstr );
						url.Append( "&off=" );
						url.Append( ( ( PageIndex + 1 ) * pagelength ).ToString() );
						url.Append( "', '');\" Target='_self'>&gt;&gt;&gt;</a>" );
					}
					else
					{
						url.Append( "&nbsp;&nbsp;&nbsp;&nbsp;<a class='PageSel' href='" );
						url.Append( linkstr );
						url.Append( "&off=" );
						url.Append( ( ( PageIndex + 1 ) * pagelength ).ToString() );
						url.Append( "' Target='_self'>&gt;&gt;&gt;</a>" );
					}
				}
			}

			url.Append( "</td></tr></table>\n\n" );
			return url.ToString();
		}

		/// <summary>
		/// Appends one page entry to HTMLString. The third argument is the page being viewed and
		/// the fourth the page to render: when they match, only the 1-based number is written
		/// without a link. Otherwise the link offset is PageCnt * pagelength, so page index 3 with
		/// length 10 links to "&amp;off=30" and shows "4".
		/// </summary>
		public virtual void BuildPageLine( StringBuilder HTMLString, string linkstr, int CurrentPage, int PageCnt, int pagelength )
		{
			if( CurrentPage == PageCnt )
			{
				HTMLString.Append( "&nbsp;" );
				HTMLString.Append( (PageCnt + 1).ToString() );
			}
			else if( linkstr.StartsWith( "xmlhttprequest" ) )
			{
				HTMLString.Append( "&nbsp;<a class='PageSel' href=\"javascript:AJAXLoader('" );
				HTMLString.Append( linkstr );
				HTMLString.Append( "&off=" );
				HTMLString.Append( ( PageCnt * pagelength ).ToString() );
				HTMLString.Append( "', '');\" Target='_self'>" );
				HTMLString.Append( (PageCnt+1).ToString() );
				HTMLString.Append( "</a>");
			}
			else
			{
				HTMLString.Append( "&nbsp;<a class='PageSel' href='" );
				HTMLString.Append( linkstr );
				HTMLString.Append( "&off=" );
				HTMLString.Append( ( PageCnt * pagelength ).ToString() );
				HTMLString.Append( "' Target='_self'>" );
				HTMLString.Append( (PageCnt+1).ToString() );
				HTMLString.Append( "</a>");
			}
		}



		/// <summary>
		/// Plays a prompt from the Voice folder only when the voice prompt system flag is on;
		/// otherwise nothing is written.
		/// </summary>
		public virtual void PlayVoicePrompt( string voicefile )
		{
			if( ActiveUserList.SYSFLAG_VOICEPROMPT )
			{
				PlaySoundFile("Voice/" + voicefile);
			}
		}

		/// <summary>
		/// Writes a BGSOUND tag that plays once, URL-encoding the path, and logs the raw path as
		/// debug info.
		/// </summary>
		public void PlaySoundFile( string voicefile )
		{
			Response.Write("<BGSOUND SRC=\"");
			Response.Write(UrlEncode(voicefile));
			Response.Write("\" LOOP=\"1\" />");

			DumpDebugInfo(	"BGSOUND=" + voicefile );
		}

		/// <summary>
		/// Defines a CSS class "breakhere" so that any P with that class starts on a new printed
		/// page.
		/// </summary>
		public void PageBreakStyleNew()
		{
			Response.Write("<STYLE TYPE=\"text/css\">\n");
			Response.Write("P.breakhere {page-break-before: always}\n");
			Response.Write("</STYLE>\n");
		}

		/// <summary>
		/// Print-only styles: A4 page size in millimetres with no margin, header and footer classes
		/// hidden, and every P element starting a new page without breaking inside.
		/// </summary>
		public void PageBreakStyle()
		{
			Response.Write("<STYLE TYPE=\"text/css\">\n");
			Response.Write("@media print\n");
			Response.Write("{\n");
			Response.Write("\t@page {size 210mm 297mm; margin: 0cm}\n");
			Response.Write("\t.header {display: none;}\n");  
			Response.Write("\t.footer {display: none;}\n");
			Response.Write("\tP\n");
			Response.Write("\t{\n");
			Response.Write("\t\tpage-break-before: always;\n");
			Response.Write("\t\tpage-break-inside: avoid;\n");
			Response.Write("\t}\n");
			Response.Write("}\n");
			Response.Write("</STYLE>\n");
		
		}

		/// <summary>
		/// Writes bare JavaScript statements with no script tag, so the caller must already be
		/// inside a script block or function. A null formname targets document.forms[0]. The field
		/// is focused and its text selected only if a form exists and the field is found.
		/// </summary>
		public void PrintJaveScriptSetFocus(String inputname, String formname)
		{
			Response.Write("\tif (document.forms.length>0 && ");
			if( formname==null )
				Response.Write("document.forms[0]");
			else
				Response.Write(formname);
			Response.Write(".");
			Response.Write(inputname);
			Response.Write("!=null)\n");
			Response.Write("\t{\n");
			Response.Write("\t\t");
			if( formname==null )
				Response.Write("document.forms[0]");
			else
				Response.Write(formname);
			Response.Write(".");
			Response.Write(inputname);
			Response.Write(".focus();\n");
			if( formname==null )
				Response.Write("\t\tdocument.forms[0]");
			else
				Response.Write(formname);
			Response.Write(".");
			Response.Write(inputname);
			Response.Write(".select();\n");
			Response.Write("\t}\n");
		}


		/// <summary>
		/// Builds the password change form; the field names currentpw, Password and pwverify are
		/// the ones SavePasswordChange reads back, so they must stay in step.
		/// </summary>
		public void ShowPasswordChangingForm()
		{
			SimpleInputWindow window = new SimpleInputWindow( this, 600, null, "pwchange" );
			window.BuildTableItem( ConstLabel.GetLabel(ConstLabel.LABEL.CURRENTPASSWORD), 0, this.ProtectedPWField("currentpw", 20 )  );
			window.BuildTableItem( ConstLabel.GetLabel(ConstLabel.LABEL.NEWPASSWORD), 0, this.ProtectedPWField("Password", 20 ) );
			window.BuildTableItem( ConstLabel.GetLabel(ConstLabel.LABEL.PASSWORDVERIFY), 0, this.ProtectedPWField("pwverify", 20  ) );

			Response.Write( window.GetHTMLString() );
			Response.Write( "<br>" );
		}

		/// <summary>
		/// Checks the posted password form and returns the new password, or "" after setting an
		/// error message. Because a new password shorter than 3 characters is rejected, a non-empty
		/// result always means success.
		/// </summary>
		public string SavePasswordChange(string currentpw)
		{
			string input = ValueString("currentpw" );

			// The current password must match, unless CheckDefaultSecurityKey returns 2 for the
			// typed value, in which case the comparison is skipped.
			if( Utils.CheckDefaultSecurityKey( input ) != 2 && currentpw != input )
			{
				this.SetErrorMessage( ACTIONERRORCODE.当前密码不正确, "当前密码不正确" );
				return "";
			}

			if( ValueString("Password").Length < 3 )
			{
				this.SetErrorMessage( ACTIONERRORCODE.密码长度太短, "密码长度太短" );
				return "";
			}

			if( ValueString("pwverify") != ValueString("Password") )
			{
				this.SetErrorMessage( ACTIONERRORCODE.密码不匹配, "密码与校验密码不匹配" );
				return "";
			}

			// Returns the new password as typed; storing it is left to the caller.
			return ValueString("Password");
		}

		/// <summary>
		/// Passes the address straight to the application object.
		/// </summary>
		public void DeleteIPAddress( string ipaddr )
		{
			ActiveUserList.m_Application.DeleteIPAddress(ipaddr);
		}

		/// <summary>
		/// Does nothing unless the request is a form submission. GetUserInput must run first
		/// because the new record's IPAddress and AccessCtrl values are read from m_QueryRS, which
		/// it fills. Any failure is only reported through DumpError.
		/// </summary>
		public void SaveIPForm()
		{
			try
			{
				if( this.SubmitMode )
				{
					GetUserInput(Request.Form);
					ActiveUserList.m_Application.CreateIPDBRecord( m_QueryRS.ValueString("IPAddress"), m_QueryRS.ValueInt("AccessCtrl"), null );
				}
			}
			catch( System.Exception ee )
			{
				DumpError( ee );
			}
		}


		/// <summary>
		/// Shortcut that uses the current ScriptName as the base URL.
		/// </summary>
		public string URLBuilder( string job )
		{
			return URLBuilder( null, job );
		}

		/// <summary>
		/// The menu code is the second menu ID, then the first, each as at least two decimal
		/// digits, then the left menu ID as at least two hex digits. For IDs 3, 12 and 26 that
		/// gives "03121A". The job is appended right after the code with no separator, so it must
		/// begin with "&amp;" to become its own parameter.
		/// </summary>
		public virtual string URLBuilder( string url, string job )
		{
			if( url == null ) url = ScriptName;

			StringBuilder type = new StringBuilder( url );

			// A base URL that already has a query string gets "&" so the code is added as another
			// parameter.
			if( url.IndexOf( "?" ) > 0 ) type.Append( "&_9code=" );
			else type.Append( "?_9code=" );

			type.Append( m_CurrentUser.m_SecondMenuID.ToString("D2") );
			type.Append( m_CurrentUser.m_FirstMenuID.ToString("D2") );
			type.Append( m_CurrentUser.m_LeftMenuID.ToString("X2") );

			if( job != null )
				type.Append( job );

			// Inframe and AdditionalInfo come last, so whatever AdditionalInfo adds follows every
			// parameter built here.
			if( m_Inframe ) type.Append( "&Inframe=yes" );
			AdditionalInfo( type );

			return type.ToString();
		}

		public string URLBuilder( int Recordid )
		{
			return URLBuilder( this.ScriptName, Recordid );
		}

		/// <summary>
		/// Same as the job overload, but adds "&amp;recordid=" with the given id (even zero or
		/// negative) instead of a job.
		/// </summary>
		public string URLBuilder( string url, int Recordid )
		{
			if( url == null ) url = ScriptName;

			StringBuilder type = new StringBuilder( url );

			if( url.IndexOf( "?" ) > 0 ) type.Append( "&_9code=" );
			else type.Append( "?_9code=" );

			type.Append( m_CurrentUser.m_SecondMenuID.ToString("D2") );
			type.Append( m_CurrentUser.m_FirstMenuID.ToString("D2") );
			type.Append( m_CurrentUser.m_LeftMenuID.ToString("X2") );

			type.Append ( "&recordid=" );
			type.Append( Recordid );

			if( m_Inframe ) type.Append( "&Inframe=yes" );
			AdditionalInfo( type );

			return type.ToString();
		}

		/// <summary>
		/// Job first, then recordid, then Inframe and AdditionalInfo, so a job that sets recordid
		/// itself yields two recordid parameters.
		/// </summary>
		public string URLBuilder( string url, string job, int Recordid )
		{
			if( url == null ) url = ScriptName;

			StringBuilder type = new StringBuilder( url );

			if( url.IndexOf( "?" ) > 0 ) type.Append( "&_9code=" );
			else type.Append ( "?_9code=" );

			type.Append( m_CurrentUser.m_SecondMenuID.ToString("D2") );
			type.Append( m_CurrentUser.m_FirstMenuID.ToString("D2") );
			type.Append( m_CurrentUser.m_LeftMenuID.ToString("X2") );

			if( job != null ) type.Append( job );

			type.Append ( "&recordid=" );
			type.Append( Recordid );

			if( m_Inframe ) type.Append( "&Inframe=yes" );
			AdditionalInfo( type );

			return type.ToString();
		}

		/// <summary>
		/// The adds string is placed after AdditionalInfo and joined with "&amp;", so it should not
		/// start with "&amp;" itself.
		/// </summary>
		public string URLBuilder( string url, string job, string adds )
		{
			if( url == null ) url = ScriptName;

			StringBuilder type = new StringBuilder( url );

			if( url.IndexOf( "?" ) > 0 ) type.Append( "&_9code=" );
			else type.Append ( "?_9code=" );

			type.Append( m_CurrentUser.m_SecondMenuID.ToString("D2") );
			type.Append( m_CurrentUser.m_FirstMenuID.ToString("D2") );
			type.Append( m_CurrentUser.m_LeftMenuID.ToString("X2") );

			if( job != null ) type.Append( job );

			if( m_Inframe ) type.Append( "&Inframe=yes" );
			AdditionalInfo( type );

			if( adds != null ) 
			{
				type.Append( "&" );
				type.Append( adds );
			}

			return type.ToString();
		}

		/// <summary>
		/// A positive sid replaces the user's second menu ID in the code, and recordid is added
		/// only when Recordid is positive. Unlike the overload above, Inframe is written before
		/// recordid.
		/// </summary>
		public string URLBuilder( string url, string job, int sid, int Recordid, string adds )
		{
			if( url == null ) url = ScriptName;

			StringBuilder type = new StringBuilder( url );

			if( url.IndexOf( "?" ) > 0 ) type.Append( "&_9code=" );
			else type.Append ( "?_9code=" );

			if( sid > 0 )
				type.Append( sid.ToString("D2") );
			else
				type.Append( m_CurrentUser.m_SecondMenuID.ToString("D2") );

			type.Append( m_CurrentUser.m_FirstMenuID.ToString("D2") );
			type.Append( m_CurrentUser.m_LeftMenuID.ToString("X2") );

			if( job != null ) type.Append( job );

			if( m_Inframe ) type.Append( "&Inframe=yes" );
			if( Recordid > 0 )
			{
				type.Append ( "&recordid=" );
				type.Append( Recordid );
			}
			AdditionalInfo( type );

			if( adds != null ) 
			{
				type.Append( "&" );
				type.Append( adds );
			}

			return type.ToString();
		}

		/// <summary>
		/// Writes one access log record, but only when logging is enabled for the user and a log
		/// connection exists. Any exception is passed to DataProcessorsBase.DumpError together with
		/// this method, so a logging failure never stops the page.
		/// </summary>
		public void CreateAccessLogDirect( string appname, string type )
		{
			try 
			{
				if( !m_CurrentUser.m_DisableLog && ActiveUserList.m_Application.m_AccessLogConnection != null )
				{
					WebAccessLog AccessLog = new WebAccessLog( ActiveUserList.m_Application.m_AccessLogConnection );
					AccessLog.IPAddress = m_CurrentUser.m_IPAddress;

					// The logged command is the script plus the raw query string, with "->" and
					// LogInfo added when any page-specific info was collected.
					if( this.LogInfo.Length > 0 )
						AccessLog.Command = ScriptName + "?" + Request.ServerVariables.Get("QUERY_STRING") + "->" + this.LogInfo;
					else
						AccessLog.Command = ScriptName + "?" + Request.ServerVariables.Get("QUERY_STRING");

					AccessLog.Cookie = m_CurrentUser.m_FullName;
					AccessLog.Site = appname;
					AccessLog.Type = type;
					AccessLog.RefUrl = Request.ServerVariables.Get("HTTP_REFERER");
					AccessLog.CreateAccessLog();
					// LogInfo is cleared only after a successful write, so it is not repeated in
					// the next record.
					this.LogInfo = "";
				}
			}
			catch( System.Exception ee )
			{
				DataProcessorsBase.DumpError( ee, System.Reflection.MethodBase.GetCurrentMethod(), ActiveUserList.m_Application.GetDefaultProcessHandle() );
			}
		}

		/// <summary>
		/// Uses the page's own query result as the record set.
		/// </summary>
		public string NextAndPreviousPageEx( int pagelen )
		{
			return NextAndPreviousPageEx( (BzObject)this.m_QueryRS, pagelen );
		}

		/// <summary>
		/// Returns arrow images that call the client GotoPage function with Offset minus or plus
		/// pagelen. The back arrow is live only when Offset is above zero. The forward arrow is
		/// live only when the record set exists and is not at EOF; otherwise plain images are
		/// shown.
		/// </summary>
		public string NextAndPreviousPageEx( BzObject curentDBObj, int pagelen )
		{
			string pageset = "";
			if (this.Offset > 0)
			{
				pageset = pageset + "<a HREF='Javascript:GotoPage(" + (this.Offset - pagelen).ToString() + ")'><img border='0' src='images/PrevE.gif'></a>&nbsp;";
			}
			else
			{
				pageset = pageset + "<img border='0' src='images/Prev.gif'>&nbsp;";
			}
			if ((curentDBObj != null) && !curentDBObj.EOF)
			{
				pageset = pageset + "<a HREF='Javascript:GotoPage(" + (this.Offset + pagelen).ToString() + ")'><img border='0' src='images/NextE.gif'></a>&nbsp;";
			}
			else
			{
				pageset = pageset + "<img border='0' src='images/Next.gif'>&nbsp;";
			}
			return pageset;
		}

		/// <summary>
		/// Same arrows as the Ex version, but as real links built by PreviousPageURL and
		/// NextPageURL, carrying SourceName and PageInfo so the next request reopens the same
		/// source.
		/// </summary>
		public string NextAndPreviousPage( int pagelen )
		{
			string pageset = "";
			if (this.Offset > 0)
			{
				pageset = pageset + "<a HREF='" + this.PreviousPageURL(pagelen) + "&source=" + this.SourceName + "&" + this.PageInfo + "'><img border='0' src='images/PrevE.gif'></a>&nbsp;";
			}
			else
			{
				pageset = pageset + "<img border='0' src='images/Prev.gif'>&nbsp;";
			}
			if ((this.m_QueryRS != null) && !this.m_QueryRS.EOF)
			{
				pageset = pageset + "<a HREF='" + this.NextPageURL(pagelen) + "&source=" + this.SourceName + "&" + this.PageInfo + "'><img border='0' src='images/NextE.gif'></a>&nbsp;";
			}
			else
			{
				pageset = pageset + "<img border='0' src='images/Next.gif'>&nbsp;";
			}
			return pageset;
		}

		public string NextPageURL( int pagelen )
		{
			return NextPageURL( pagelen, this.Offset );
		}

		/// <summary>
		/// Puts "?_9code=" straight after ScriptName, so ScriptName must have no query string of
		/// its own. With off 20 and pagelen 10 the link ends in "&amp;off=30".
		/// </summary>
		public string NextPageURL( int pagelen, int off )
		{
			StringBuilder type = new StringBuilder();
			type.Append( this.ScriptName );
			type.Append( "?_9code=" );

			type.Append( this.PositionBuild() );
			AdditionalInfo( type );
			type.Append( "&off=" );
			type.Append( (off + pagelen).ToString() );

			return type.ToString();
		}

		public string PreviousPageURL( int pagelen )
		{
			return PreviousPageURL( pagelen, Offset );
		}

		/// <summary>
		/// Mirror of NextPageURL; off 20 with pagelen 10 gives "&amp;off=10".
		/// </summary>
		public string PreviousPageURL( int pagelen, int off )
		{
			StringBuilder type = new StringBuilder();
			type.Append( ScriptName );
			type.Append( "?_9code=" );

			type.Append( PositionBuild() );
			AdditionalInfo( type );
			type.Append( "&off=" );
			type.Append( (off - pagelen).ToString() );

			return type.ToString();
		}

		/// <summary>
		/// Builds a javascript AJAXLoader call; command goes right after the position code, so it
		/// should begin with "&amp;". Index is used as the raw row offset, not a page number.
		/// </summary>
		public string AJAXPageJnmperURL( string command, int index )
		{
			StringBuilder type = new StringBuilder();
			type.Append( "javascript:AJAXLoader('" );
			type.Append( ScriptName );
			type.Append( "?_9code=" );

			type.Append( PositionBuild() );
			type.Append( command );
			AdditionalInfo( type );
			type.Append( "&off=" );
			type.Append( index.ToString() );
			type.Append( "', '');" );

			return type.ToString();
		}


		/// <summary>
		/// Same output as NextAndPreviousPage(int), with the forward arrow decided by the record
		/// set passed in.
		/// </summary>
		public string NextAndPreviousPage( BzObject curentDBObj, int pagelen )
		{
			string pageset ="";
			if( Offset > 0 )
			{
				pageset +="<a HREF='"+ PreviousPageURL( pagelen) + "&source=" + SourceName + "&" + this.PageInfo
					+"'><img border='0' src='images/PrevE.gif'></a>&nbsp;";
			}
			else
				pageset +="<img border='0' src='images/Prev.gif'>&nbsp;";
			
			if( curentDBObj != null && !curentDBObj.EOF )
			{
				pageset +="<a HREF='"+ NextPageURL( pagelen ) + "&source=" + SourceName + "&" + this.PageInfo
					+"'><img border='0' src='images/NextE.gif'></a>&nbsp;";
			}
			else pageset +="<img border='0' src='images/Next.gif'>&nbsp;";
			return pageset;
		}


		/// <summary>
		/// In edit mode returns only a save image button, and nothing at all for demo pages.
		/// Otherwise it returns Add and Edit links for the current RecordID, then closes the cell
		/// and opens a right-aligned one for record navigation. The caller must therefore be inside
		/// a table row.
		/// </summary>
		public string AddAndModify( string dbname )
		{
			string pageset = "";
			if( IsEditMode() )
			{
				if( !this.IsDemo() )
					pageset = "<input type='image' src='images/BtnSave.gif' value='   Save   ' name='_9Save'>";
			}
			else
			{
				pageset +="<a HREF='"+ ScriptName + "?job=Add";
				pageset +="'><img src='images/BtnAddNew.gif' border='0'></a>&nbsp;&nbsp;&nbsp;&nbsp;";

				pageset +="<a HREF='"+ ScriptName + "?job=Edit&RecordID=" + this.RecordID.ToString();
				pageset +="'><img src='images/BtnModify.gif' border='0'></a>&nbsp;&nbsp;&nbsp;&nbsp;";

				pageset += "</td><td align='right'>" + NextAndPrevious( dbname ) + "&nbsp;&nbsp;&nbsp;&nbsp;";
			}
			return pageset;
		}

		/// <summary>
		/// Same buttons as above, without closing the cell or adding record navigation.
		/// </summary>
		public string AddAndModify( string name, string dbname )
		{
			string pageset = "";
			if( IsEditMode() )
			{
				if( !this.IsDemo() )
					pageset = "<input type='image' src='images/BtnSave.gif' value='   Save   ' name='_9Save'>";
			}
			else
			{
				pageset +="<a HREF='"+ ScriptName + "?job=Add";
				pageset +="'><img src='images/BtnAddNew.gif' border='0'></a>&nbsp;&nbsp;&nbsp;&nbsp;";
				pageset +="<a HREF='"+ ScriptName + "?job=Edit&RecordID=" + this.RecordID.ToString();
				pageset +="'><img src='images/BtnModify.gif' border='0'></a>&nbsp;&nbsp;&nbsp;&nbsp;";
			}
			return pageset;
		}

		/// <summary>
		/// Save button in edit mode (none on demo pages), otherwise just the Edit link for
		/// RecordID.
		/// </summary>
		public string ModifyOrSave()
		{
			string pageset = "";
			if( IsEditMode() )
			{
				if( !this.IsDemo() )
					pageset = "<input type='image' src='images/BtnSave.gif' value='   Save   ' name='_9Save'>";
			}
			else
			{
				pageset +="<a HREF='"+ ScriptName + "?job=Edit&RecordID=" + this.RecordID.ToString();
				pageset +="'><img src='images/BtnModify.gif' border='0'></a>&nbsp;&nbsp;&nbsp;&nbsp;";
			}
			return pageset;
		}

		/// <summary>
		/// Builds two arrow links to neighbouring records of dbname, each keeping SQLConditions so
		/// the same filter applies on the target page. A result of zero or below shows a plain
		/// image instead.
		/// </summary>
		public string NextAndPrevious( string dbname )
		{
			string pageset ="";

			// The looked-up id is also stored in m_NextRecordID, so other members can read it
			// after this call.
			m_NextRecordID = NextRecordID( dbname, RecordID );
			if( m_NextRecordID>0 )
			{
				string url = ScriptName + "?RecordID=" + m_NextRecordID.ToString() ;
				if( SQLConditions.Length>0 ) url += "&" + SQLConditions ;
				pageset +="<a HREF='" +url + "'><img border='0' src='images/PrevE.gif'></a>&nbsp;&nbsp;";
			}
			else pageset +="<img border='0' src='images/Prev.gif'>&nbsp;&nbsp;";
            
			int	previous = PreviourRecordID( dbname, RecordID );
			if( previous > 0 )
			{
				string url = ScriptName + "?RecordID=" + previous.ToString() ;
				if( SQLConditions.Length>0 ) url += "&" + SQLConditions ;
				pageset +="<a HREF='"+ url + "'><img border='0' src='images/NextE.gif'></a>&nbsp;&nbsp;";
			}
			else pageset +="<img border='0' src='images/Next.gif'>&nbsp;&nbsp;";

			return pageset;
		}

		/// <summary>
		/// Hook for subclasses to add page-specific diagnostics to PrintAppInfo's output.
		/// </summary>
		public virtual void PrintPageInfo( StringBuilder PageInfoText )
		{
		}

		public virtual void PrintOnlineUserInfo( StringBuilder PageInfoText )
		{
		}

		/// <summary>
		/// Writes session, user, security and path details, then the hook output and page timing.
		/// If anything throws, the message is added to the buffer, and whatever the buffer holds is
		/// still written.
		/// </summary>
		public virtual void PrintAppInfo()
		{
			StringBuilder PageInfoText = new StringBuilder();
			try
			{
				Response.Write("------- <br>" );
				Response.Write("SessionCreateTime="+ m_CurrentUser.m_CreateTime.ToString() +"<br>" );
				Response.Write("ScreenWidth="+ m_WebUserSession.ScreenWidth.ToString() +"<br>" );
				Response.Write("USERID="+ m_CurrentUser.USERID.ToString() +"<br>" );
				Response.Write("FullName="+ m_CurrentUser.m_FullName +"<br>" );
				Response.Write("UserLevel="+ m_CurrentUser.m_UserLevel.ToString() +"<br>" );
				// The rights table is indexed by the page's category number, and the current
				// security mask is shown in hex.
				Response.Write("PageSecuritySetting="+ ActiveUserList.m_Application.m_UserRights[(int)m_CurrentPageProperties.m_Category].m_Name 
					+ "/" + m_CurrentPageProperties.m_Category.ToString() + "/[" + m_CurrentSecurity.ToString("X") + "]<br>" );
				Response.Write("CurrentSecurity="+ m_CurrentSecurity.ToString("X") +"<br>" );
				Response.Write("Database="+ ActiveUserList.m_Application.m_Database +"<br>");
				Response.Write("HomeURL="+ HomeURL +"<br>" );
				Response.Write("LocalURL="+ m_CurrentUser.GetLocalURL() +"<br>" );
				Response.Write("Folder="+ m_CurrentUser.Folder +"<br>" );
				Response.Write("------- <br>" );

				PageInfoText.Append("<br> ------- PrintOnlineUserInfo ------ <br>" );
				this.PrintOnlineUserInfo( PageInfoText );
				PageInfoText.Append( Utils.FormatXML(PageTimeSpan.ToXML(0)) );
				PageInfoText.Append("<br> ------- PrintPageInfo ------ <br>" );
				this.PrintPageInfo( PageInfoText );
			}
			catch( System.Exception ee )
			{
				PageInfoText.AppendFormat(" Exception at: WebPageLib:PrintAppInfo(), {0}", ee.Message );
			}
			Response.Write( PageInfoText.ToString() );
		}

		/// <summary>
		/// Returns every request cookie as Cookies[name]='value' pairs joined with no separator; a
		/// null value shows as "NULL".
		/// </summary>
		public string GetAllCookies()
		{
			StringBuilder sb = new StringBuilder();

			try
			{
				for( int i=0; i< this.Request.Cookies.Count; i ++ )
				{
					HttpCookie header = this.Request.Cookies[i];
					sb.AppendFormat("Cookies[{0}]='{1}'", header.Name,  header.Value == null ? "NULL" : header.Value.ToString() );
				}
			}
			catch( System.Exception ee )
			{
				sb.Append("??? Error found at: WebPageLib:PrintSessions():" + ee.Message );
			}
			return sb.ToString();
		}

		/// <summary>
		/// Writes the session key and each cookie, HTML-encoding names and values, then the
		/// application info block.
		/// </summary>
		public void PrintSessions()
		{
			try
			{
				Response.Write("Session='" + this.m_WebUserSession.ObjectKey + "'<br>" );
				for( int i=0; i< this.Request.Cookies.Count; i ++ )
				{
					HttpCookie header = this.Request.Cookies[i];
					if( header == null || header.Value == null)
						Response.Write("Cookies[" + HttpUtility.HtmlEncode( header.Name ) + "]='NULL'<br>" );
					else
						Response.Write("Cookies[" + HttpUtility.HtmlEncode( header.Name ) + "]='"  + HttpUtility.HtmlEncode( header.Value.ToString() ) + "'<br>" );
				}

				this.PrintAppInfo();
			}
			catch( System.Exception ee )
			{
				Response.Write("??? Error found at: WebPageLib:PrintSessions():" + ee.Message );
			}
		}


		/// <summary>
		/// Fixed render order for a framed page: header, error text, content, closing body, extra
		/// script, page ending, closing html. The redirect count is then reset and the page moves
		/// to cleanup. CloseQuery runs both in the try and in finally, so a second call must do no
		/// harm.
		/// </summary>
		public void OutputStandardFramePage()
		{
			try
			{
				PageSimpleHeader();
				ShowErrorMesssage();
				DisplayPageContent();

				Response.Write("</body>\n");
				AdditionalScript();
				BuildPageEndingHTML();
				Response.Write("</html>\n");
				m_CurrentUser.m_RedirectedCount = 0;
				m_RenderingStatus = PAGERENDERINGSTATUS.CLEANUP;
				this.CloseQuery();
			}
			catch ( System.Threading.ThreadAbortException )
			{
			}
			catch( System.Exception ee )
			{
				DumpError( ee );
			}
			finally
			{
				this.CloseQuery();
			}
			// A ThreadAbortException, which ASP.NET raises when a response is ended, is raised
			// again by the runtime at the end of its catch block, so this log call is skipped in
			// that case.
			CreateAccessLog();
		}


		public virtual void SimplePageContent()
		{
		}

		/// <summary>
		/// Like OutputStandardFramePage, but with SimplePageContent, no error or extra script, and
		/// the page ending only when a terminal is attached to the session.
		/// </summary>
		public void OutputSimplePage()
		{
			try
			{
				PageSimpleHeader();
				SimplePageContent();

				Response.Write("</body>\n");
				if( m_WebUserSession.Terminal != null )
					BuildPageEndingHTML();
				Response.Write("</html>\n");
				m_CurrentUser.m_RedirectedCount = 0;
				m_RenderingStatus = PAGERENDERINGSTATUS.CLEANUP;
				this.CloseQuery();
			}
			catch ( System.Threading.ThreadAbortException )
			{
			}
			catch( System.Exception ee )
			{
				DumpError( ee );
			}
			finally
			{
				this.CloseQuery();
			}
			CreateAccessLog();
		}

		public virtual void LeftContent()
		{
		}

		public virtual void ShowPageInfomation()
		{
		}

		public virtual void TopContent()
		{
		}

		public virtual void RightContent()
		{
		}

		public virtual void ShowErrorMesssage()
		{
		}

		public virtual void DisplayPageRightContent()
		{
		}

		/// <summary>
		/// Default width from the application-wide constant; subclasses may override it.
		/// </summary>
		public virtual string GetContentWidth()
		{
			return ActiveUserList.CONTENTWIDTH.ToString();
		}

		public virtual void MetaData()
		{
			DefaultPageMetaData();
		}

		/// <summary>
		/// Null means the page has no id unless a subclass supplies one.
		/// </summary>
		public virtual string GetPageId()
		{
			return null;
		}

		/// <summary>
		/// Writes the head contents: title, meta tags, style sheets and the inline script that
		/// defines OnStartThisPage and OnPageResize. Subclasses add their own parts through the
		/// virtual hooks it calls.
		/// </summary>
		public void DefaultPageMetaData()
		{
			// The zero expiry plus an expiry date two days in the past make browsers and proxies
			// treat the page as stale at once.
			Response.Expires=0 ;
			Response.Cache.SetExpires(DateTime.Now.AddDays( -2 ));  

			Response.Write("<title>" );
			Response.Write( PageTitle()  );
			Response.Write("</title>\n" );

			// The Client meta value tells whether the page menu is hidden.
			if( HidePageMenu ) Response.Write("<meta name=\"Client\" Content=\"CSLNBROWSER\">\n" );
			else Response.Write("<meta name=\"Client\" Content=\"BROWSER*\">\n" );
			if( m_WebUserSession.Terminal == null )
			{
				Response.Write("<meta http-equiv=\"X-UA-Compatible\" content=\"IE=edge,chrome=1\" />\n" );
				
			}
			else
			{
				Response.Write("<meta http-equiv=\"X-UA-Compatible\" content=\"IE=edge\" />\n" );
			}
			AdditionalMeta();

			Response.Write("<meta http-equiv=\"pragma\" content=\"no-cache\">\n" );

			CommonJavaScripts();

			Response.Write("<link rel=\"stylesheet\" type=\"text/css\" href=\"stylesheet.css\" />\n" );
			Response.Write("<link rel=\"stylesheet\" type=\"text/css\" href=\""+ HomeURL +"css/BookNavigator.css\" />\n" );
			if( IsEditMode() )
			{
				Response.Write("<link rel=\"stylesheet\" type=\"text/css\" href=\""+ HomeURL +"css/ComboBox.css\" />\n" );
			}

			Response.Write("\n\n<script language=\"JAVASCRIPT\">\n\n" );
			Response.Write("GroupURLBase = \"" + CurrentPath() + "\";\n" );
			// While the screen width is still unknown, PageInit is called when the script loads,
			// but only for a user's first 100 pages. Errors it throws are swallowed so the rest of
			// the script still runs.
			if( m_WebUserSession.ScreenWidth == 0 )
			{
				if( m_CurrentUser.m_PagesCount<100 )
				{
					Response.Write("  try\n" );
					Response.Write("  {\n" );
					Response.Write("    PageInit();\n" );
					Response.Write("  } catch( myError )\n" );
					Response.Write("  {\n" );
					Response.Write("  }\n" );
				}
			}

			DefaultJavaScripts();

			Response.Write("function OnStartThisPage()\n" );
			Response.Write("{\n" );
			Response.Write("  try\n" );
			Response.Write("  {\n" );
			// The dialog hook is written only for group 1002 outside the development site, inside
			// the same try block as the page start script.
			if( ThisGroupID == 1002 && Utils.IsDevelopmentSite == false )
			{
				this.AutoOpenDialog();
			}
			this.OutputPageStartJavascript();
			Response.Write("  } catch( myError )\n" );
			Response.Write("  {\n" );
			Response.Write("  }\n" );
			Response.Write("}\n" );

			Response.Write("function OnPageResize()\n" );
			Response.Write("{\n" );
			this.OutputOnPageResizeJavascript();
			Response.Write("}\n" );

			OutputPageJavascript();
			Response.Write("\n</script>\n\n\n");
		}

		/// <summary>
		/// Empty by default; subclasses write JavaScript here that runs inside OnStartThisPage.
		/// </summary>
		public virtual void AutoOpenDialog()
		{}
	}


}
