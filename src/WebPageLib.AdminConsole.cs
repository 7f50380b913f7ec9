/*
 * Adds admin-console helpers to the partial WebPageLib page. CSLNUserLoginVerify is a
 * development-site login shortcut driven by query commands, and guard methods end the response
 * unless the caller is the center system, a system manager or a developer or local address. Other
 * helpers write XML replies and download headers. Most remaining methods render diagnostic tables
 * straight into Response: registered pages, license logs, remote data objects, live sessions
 * filtered several ways, blocked IPs and the IP access list, built with ListBuilder, TableBuilder
 * or InlineGridView. Shared state comes from ActiveUserList.m_Application and
 * ActiveUserConnections.Cache, and per-request state from m_CurrentUser and m_WebUserSession.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Data.OleDb;
using System.Linq;
using System.Text;
using System.Web;
using System.Net;
using System.Net.Sockets;
using System.Net.NetworkInformation;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Security.Cryptography;
using System.Management;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Web.UI.HtmlControls;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using System.ComponentModel;
using System.Web.SessionState;
using System.Dynamic;

using MelraBex;
using System.Drawing.Text;
using Microsoft.VisualBasic;
using ICSharpCode.SharpZipLib.Zip;

namespace MelraBex
{
    public partial class WebPageLib : System.Web.UI.Page
    {
        /// <summary>
        /// Returns true once it has logged the request in through one of two development-only
        /// branches, and false when neither applies or the admin account can't be entered. Requests
        /// flagged m_FromCSLNOne never get the shortcut. Both branches need the "debug" job or
        /// debug=devtester. The first also needs CanAutoLogin and folder 1002. The second accepts
        /// any positive folder.
        /// </summary>
        public bool CSLNUserLoginVerify(int LibrarySubFolderID)
        {

            if (m_FromCSLNOne) return false;

            if (CanAutoLogin() && LibrarySubFolderID == 1002 && Utils.IsDevelopmentSite)
            {
                // Instant login with admin acount
                if (IsJob("debug") || CommandString("debug") == "devtester")
                {
                    // Clearing Terminal puts this session in ShowAdminUserUserSession's list,
                    // which keeps logged-in sessions whose Terminal is null, rather than in
                    // ShowCSLNOneUserUserSession's list.
                    m_WebUserSession.Terminal = null;
                    m_CurrentUser.m_RedirectPage = EnterSystemAdminAccount();
                    m_CurrentUser.m_Login = true;
                    // Runs after m_Login is set, so the stored session data is saved with the
                    // logged-in flag.
                    SaveUserLoginSessionData();
                    // ver=new opens AjaxPanel.aspx under the user's current path; any other value
                    // goes to the Management page.
                    if (CommandString("ver") == "new")
                    {
                        PageRedirect(m_CurrentUser.CurrentPath() + "AjaxPanel.aspx");
                    }
                    else
                    {
                        PageRedirect("Management.aspx?_9code=002000");
                    }
                    return true;
                }
            }

            if (LibrarySubFolderID > 0 && Utils.IsDevelopmentSite)
            {
                if (IsJob("debug") || CommandString("debug") == "devtester")
                {
                    // A patron name switches to that user's account and returns at once, without
                    // setting m_Login or saving session data here.
                    string username = CommandString("patron");
                    if (!string.IsNullOrEmpty(username))
                    {
                        EnterUserAccount(username);
                        return true;
                    }

                    if (EnterAdminAccount(LibrarySubFolderID))
                    {
                        m_CurrentUser.m_Login = true;
                        SaveUserLoginSessionData();

                        // Redirects only from the login screen; on any other screen the request
                        // keeps rendering under the newly entered account.
                        if (ScreenName == "login")
                        {
                            if (CommandString("ver") == "old")
                            {
                                PageRedirect(m_CurrentUser.GetStartPage(true));
                                return true;
                            }
                            // No return follows this redirect, so the console check below still
                            // runs after it unless PageRedirect ends the request itself.
                            if (CommandString("ver") == "new")
                            {
                                PageRedirect(m_CurrentUser.CurrentPath() + "AjaxPanel.aspx");
                            }

                            // On a non-lite system, the folder equal to m_ConsoleRecordID goes to
                            // the Management page; any other folder goes to the user's start page.
                            if (ActiveUserList.m_Application.IsCSLNLiteSystem() == false
                                && LibrarySubFolderID == ActiveUserList.m_Application.m_ConsoleRecordID)
                            {
                                PageRedirect("Management.aspx?_9code=002000");
                                return true;
                            }
                            PageRedirect(m_CurrentUser.GetStartPage(false));
                        }
                        return true;
                    }
                    else
                    {
                        // Clears JobName when the admin account can't be entered, so the debug job
                        // name is not left set for the rest of this request.
                        JobName = "";
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// True for IPv4 or IPv6 loopback, addresses starting with DEVELOPERIPADDRESS (a prefix
        /// match), an exact match of DEVELOPERIPADDRESS2, or the server's own address. m_IPAddress
        /// must not be null, because StartsWith is called on it.
        /// </summary>
        public bool IsAccessFromWebServerMachine()
        {
            if (m_CurrentUser.m_IPAddress == "127.0.0.1"
                || m_CurrentUser.m_IPAddress.StartsWith(ActiveUserList.DEVELOPERIPADDRESS)
                || m_CurrentUser.m_IPAddress == ActiveUserList.DEVELOPERIPADDRESS2
                || m_CurrentUser.m_IPAddress == "::1")
                return true;

            if (ActiveUserList.m_Application.m_ServerIPAddress == m_CurrentUser.m_IPAddress)
                return true;

            return false;
        }


        /// <summary>
        /// The base page reports 0; derived pages can override it.
        /// </summary>
        public virtual int GetCurrentLibraryID()
        {
            return 0;
        }

        public virtual bool IsCenterSystem()
        {
            if (ActiveUserList.m_Application.m_CenterSystem)
                return true;
            return false;
        }
        /// <summary>
        /// The base version is the exact negation of IsCenterSystem. Both are virtual, so an
        /// override of one does not change the other.
        /// </summary>
        public virtual bool IsClientSystem()
        {
            if (ActiveUserList.m_Application.m_CenterSystem)
                return false;
            return true;
        }
        /// <summary>
        /// Wraps xmltext in an XML declaration and an &lt;AJAX&gt; root element. The text is
        /// written unescaped, so the caller must pass a well-formed fragment. Response.End stops
        /// the request, so nothing after a call to this method runs.
        /// </summary>
        public void AjaxXMLOutput(string xmltext)
        {
            Response.Clear();
            Response.Buffer = true;
            Response.ContentType = "text/xml";
            Response.ContentEncoding = Encoding.UTF8;
            Response.Expires = 0;
            // An expiry two days in the past keeps browsers and proxies from reusing a cached
            // reply.
            Response.Cache.SetExpires(DateTime.Now.AddDays(-2));

            Response.Write("<?xml version=\"1.0\" encoding=\"utf-8\"?><AJAX>");
            Response.Write(xmltext);
            Response.Write("</AJAX>");
            Response.End();
        }

        /// <summary>
        /// Only clears the content and sets headers; the caller writes the body afterwards.
        /// outputname goes into the Content-Disposition header as given, without quoting.
        /// </summary>
        public void OutputDownloadHerder(string outputname)
        {
            Response.ClearContent();
            Response.Charset = "iso-8859-1";
            Response.ContentType = "Text";
            Response.ContentEncoding = Encoding.UTF8;
            // add this line of text because the exception of  “cannot find the file specified” in the browser
            Response.AddHeader("Content-Disposition", "attachment; filename=" + outputname);

        }
        /// <summary>
        /// Binary variant of the header helper: octet-stream content type and no ContentEncoding
        /// change.
        /// </summary>
        public void OutputBinDownloadHerder(string outputname)
        {
            Response.ClearContent();
            Response.Charset = "iso-8859-1";
            Response.ContentType = "application/octet-stream";
            // add this line of text because the exception of  “cannot find the file specified” in the browser
            Response.AddHeader("Content-Disposition", "attachment; filename=" + outputname);

        }

        /// <summary>
        /// Returns silently when the page may be shown. Otherwise it writes a not-found message and
        /// ends the response. Allowed callers are the center system, dev sessions and the two
        /// developer addresses. Unlike IsAccessFromWebServerMachine, loopback and the server's own
        /// address are not accepted here.
        /// </summary>
        public void CenterSystemOnly()
        {
            if (IsCenterSystem())
                return;
            if (m_WebUserSession.m_Dev)
                return;

            if (m_CurrentUser.m_IPAddress.StartsWith(ActiveUserList.DEVELOPERIPADDRESS))
                return;
            if (m_CurrentUser.m_IPAddress == ActiveUserList.DEVELOPERIPADDRESS2)
                return;

            Response.Write("该页面不存在!");
            Response.End();
        }
        /// <summary>
        /// Same guard as CenterSystemOnly, but the only test is IsSystemManager.
        /// </summary>
        public void SystemManagerOnly()
        {
            if (IsSystemManager())
                return;

            Response.Write("该页面不存在!");
            Response.End();
        }

        public string GetPageHelpFile()
        {
            return GetPageHelpFile(ScreenName, JobName);
        }
        /// <summary>
        /// Tries the job-specific help page first, then the page-wide one, and returns null when
        /// neither is in m_HelpFileList. For example, page "Management" with job "ShowIP" checks
        /// "management_showip.html" and then "management.html". Both names are lowercased before
        /// lookup, and pagename must not be null.
        /// </summary>
        public string GetPageHelpFile(string pagename, string job)
        {
            string helpfilename;

            if (job != null && job.Length > 0)
            {
                helpfilename = pagename.ToLower() + "_" + job.ToLower() + ".html";
                if (ActiveUserList.m_Application.m_HelpFileList.ContainsKey(helpfilename))
                    return helpfilename;
            }
            helpfilename = pagename.ToLower() + ".html";
            if (ActiveUserList.m_Application.m_HelpFileList.ContainsKey(helpfilename))
                return helpfilename;

            return null;
        }

        public void ShowPageList()
        {
            // Projects each registered page with its menu IDs and visit count, sorted by file
            // name.
            var ls = ActiveUserList.m_Application.m_ApplicationPages.OrderBy(g => g.m_FileName)
                .Select(g => new { FileName = g.m_FileName, Category = g.m_Category, FirstMenuID = g.m_FirstMenuID, SecondMenuID = g.m_SecondMenuID, VisitCount = g.m_VisitCount});


            Response.Write(InlineGridView.GetCacheGridView("ContentCache", ls, null, 0, null, true));
        }
        public void ShowLicenseLogs()
        {
            try
            {
                // Without an IP database connection the method writes nothing.
                if (ActiveUserList.m_Application.m_IPDBConnection == null)
                    return;
                BzObject Db = new BzObject(new ProcessHandle(this, ActiveUserList.m_Application.m_IPDBConnection));

                string SQLstr = "SELECT * FROM LicenseLog ORDER BY Createtime DESC";


                // Rows are read newest first, starting at the paging Offset.
                Db.OpenQuery(SQLstr, Offset);

                ListBuilder ListTable = new ListBuilder(this, 300, "ListHeader1", "ListContent1", false);

                ListTable.BuildListTable(null, null, CSLNPageState);

                ListTable.BuildListTH("Password", 80);
                ListTable.BuildListTH("LicenseKey", 80);
                ListTable.BuildListTH("Expires", 100);
                ListTable.BuildListTH("IPAddress", 80);
                ListTable.BuildListTH("Createtime", 80);
                // Shows at most 50 rows per page. NextAndPreviousPage receives the reader position
                // and the line count to build the paging links.
                while (!Db.EOF && ListTable.m_LineCount < 50)
                {
                    ListTable.NewLine();
                    ListTable.BuildListTD(Db.ValueString("Password"));
                    ListTable.BuildListTD(Db.ValueString("LicenseKey"));
                    ListTable.BuildListTD(Db.ValueString("Expires"));
                    ListTable.BuildListTD(Db.ValueString("IPAddress"));
                    ListTable.BuildListTD(Db.ValueString("CreateTime"));

                    Db.MoveNext();
                }
                ListTable.BuildCommand(NextAndPreviousPage(Db, ListTable.m_LineCount), "right");
                Response.Write(ListTable.GetHTMLString());
                Db.Dispose();
            }
            catch (Exception ex)
            {
                // Any failure is dumped and no table is written, because the HTML is only sent
                // after the loop finishes.
                DumpError(ex);
            }
        }
        public void ShowRemoteDataObject()
        {
            ListBuilder ListTable = new ListBuilder(this, 98, "ListHeader1", "ListContent1");

            ListTable.BuildListTable(null, null, CSLNPageState);
            ListTable.BuildListTH("Key", 40);
            ListTable.BuildListTH("CreateTim", 100);
            ListTable.BuildListTH("IPAddress", 100);
            ListTable.BuildListTH("Open", 40);
            ListTable.BuildListTH("Query", 800);
            // Lists every entry in RemoteDataObject.ActiveDBList, with whether its connection is
            // open and the last query it ran.
            for (int i = 0; i < RemoteDataObject.ActiveDBList.Count; i++)
            {
                SQLRemotingDataAccess DB = RemoteDataObject.ActiveDBList[i];
                ListTable.NewLine();
                ListTable.BuildListTD(DB.m_ObjectIdentity.ToString());
                ListTable.BuildListTD(DB.m_CreateTime.ToString());
                ListTable.BuildListTD(DB.m_IPAddress);
                ListTable.BuildListTD(DB.IsConnectionOpen().ToString());
                ListTable.BuildListTD(DB.LastQueryString);
            }
            Response.Write(ListTable.GetHTMLString());
        }

        public void ShowSearchEngineUserUserSession(string link)
        {
            // Candidate sessions are outside the portal domain, have a user level of at least 100,
            // have viewed fewer than 3 pages, have a real IP and have USERID above 0. The list is
            // materialized because the grouping below enumerates it more than once.
            var users = ActiveUserConnections.Cache.ActiveUsers.Where(s => s.GroupID != ActiveUserList.m_Application.m_PortalDomainID && s.m_UserLevel >= 100 && s.m_PagesCount < 3 && s.m_IPAddress != "0.0.0.0" && s.m_USERID > 0).ToList();

            // Counts sessions per distinct (IP, group) pair.
            var countIP = users.GroupBy(b => new { b.m_IPAddress, b.GroupID })
                .Select(List => new { IPAddress = List.Key.m_IPAddress, GroupID = List.Key.GroupID, Count = List.Count() });

            // An IP is listed when it appears in more than two groups. For example, one address
            // seen in groups 5, 7 and 9 gives three pairs and is flagged, while two groups are not
            // enough.
            var trouble = countIP.GroupBy(b => b.IPAddress).Where(List => List.Count() > 2).Select(List => List.Key).ToList();

            // Joins the candidate sessions back to the flagged addresses, so only sessions from
            // those IPs are listed, ordered by IP.
            var UserSessionList3 = users.Join(trouble, ls => ls.m_IPAddress, addr => addr, (ls, addr) => new { ls, addr })
                                     .OrderBy(a => a.ls.m_IPAddress)
                        .Select(a => new { ACCESSID = a.ls.ACCESSID, GroupID = a.ls.GroupID, USERID = a.ls.USERID, m_FullName = a.ls.m_FullName, m_IPAddress = a.ls.m_IPAddress, m_Live = a.ls.m_Live.Time, m_PagesCount = a.ls.m_PagesCount, m_RestrictionCount = a.ls.m_RestrictionCount, BrowserID = a.ls.BrowserID, m_SessionId = a.ls.m_SessionId, m_StartURL = a.ls.m_StartURL, m_BrowserAgent = a.ls.m_BrowserAgent });

            Response.Write(InlineGridView.GetCacheGridView("SessionList", UserSessionList3, link + "&accessid="));

            var countIP2 = countIP.OrderBy(b => b.IPAddress);
            // The second grid shows the per-pair counts. The row handler turns the text of cell 1
            // into a link to ShowSessionbyIPaddr; once a control is added, the cell renders the
            // link instead of its plain Text.
            Response.Write(InlineGridView.GetCacheGridView("IPAddress", countIP2, 1, null, delegate (System.Object sender, System.Web.UI.WebControls.GridViewRowEventArgs e)
            {
                var a = e.Row.DataItem;
                var recordid = e.Row.Cells[1].Text;

                HyperLink hLink = new HyperLink();
                hLink.Text = recordid;
                hLink.NavigateUrl = "Management.aspx?job=ShowSessionbyIPaddr&ipaddr=" + recordid;
                e.Row.Cells[1].Controls.Add(hLink);
            }));
        }
        public void ShowAllLiveUserUserSession(string link)
        {
            var accesslink = link + "accessid=";
            // Lists every cached user, ordered by IP and then session ID, with the session count
            // taken from the web session.
            var sessions = ActiveUserConnections.Cache.GetAllUsers().OrderBy(ls => ls.m_IPAddress).ThenBy(ls => ls.m_SessionId)
                .Select(ls => new { ls.ACCESSID, ls.GroupID, ls.Folder, ls.m_SessionId, ls.m_IPAddress, ls.USERID, ls.m_FullName, LastAccess = ls.m_Live.Time, ls.m_PagesCount, ls.m_RestrictionCount , ls.BrowserID , SessionCount=ls.m_WebUserSession.SessionCount, ls.m_Login});
                
            // The cutoff is computed once, so every row is compared with the same time. Rendering
            // at 10:00 gives 9:30, and a row last accessed at 9:20 is shaded.
            var CheckTime = DateTime.Now.AddMinutes(-30);

            Response.Write(InlineGridView.GetCacheGridView("SessionViewer", sessions, 1, accesslink,
                delegate (System.Object sender, System.Web.UI.WebControls.GridViewRowEventArgs e)
                {
                    var row = e.Row.DataItem;
                    // The link passes the text of cell 4 as SessionID, so reordering the
                    // anonymous-type properties changes which value lands there.
                    var recordid = e.Row.Cells[4].Text;
                    HyperLink hLink = new HyperLink();
                    hLink.Text = recordid;
                    hLink.NavigateUrl = "Management.aspx?job=ShowSessionRequestInfo&SessionID=" + recordid;
                    e.Row.Cells[4].Controls.Add(hLink);

                    // LastAccess is read by property name, so the projected property must keep
                    // that name. Rows whose value can't be read stay unshaded.
                    var LastAccess = Utils.GetObjectPropertyValue<DateTime?>(row, "LastAccess");
                    if (LastAccess.HasValue)
                    {
                        if (LastAccess.Value < CheckTime) e.Row.BackColor = Color.NavajoWhite;
                    }
                }));
        }

        public void ShowAllLiveUserUserSessionByIPAddr(string IPAddr, string link)
        {

            var accesslink = link + "accessid=";
            // Same view as ShowAllLiveUserUserSession, limited to sessions whose IP string equals
            // IPAddr exactly.
            var sessions = ActiveUserConnections.Cache.GetAllUsers().Where(ls => ls.m_IPAddress == IPAddr).OrderBy(ls => ls.m_IPAddress).ThenBy(ls => ls.m_SessionId)
                .Select(ls => new { ls.ACCESSID, ls.GroupID, ls.Folder, ls.m_SessionId, ls.m_IPAddress, ls.USERID, ls.m_FullName, LastAccess = ls.m_Live.Time, ls.m_PagesCount, ls.m_RestrictionCount, ls.BrowserID , SessionCount=ls.m_WebUserSession.SessionCount, ls.m_Login });
            var CheckTime = DateTime.Now.AddMinutes(-30);

            Response.Write(InlineGridView.GetCacheGridView("SessionViewer", sessions, 1, accesslink,
                delegate (System.Object sender, System.Web.UI.WebControls.GridViewRowEventArgs e)
                {
                    var row = e.Row.DataItem;
                    var recordid = e.Row.Cells[4].Text;
                    HyperLink hLink = new HyperLink();
                    hLink.Text = recordid;
                    hLink.NavigateUrl = "Management.aspx?job=ShowSessionRequestInfo&SessionID=" + recordid;
                    e.Row.Cells[4].Controls.Add(hLink);

                    var LastAccess = Utils.GetObjectPropertyValue<DateTime?>(row, "LastAccess");
                    if (LastAccess.HasValue)
                    {
                        if (LastAccess.Value < CheckTime) e.Row.BackColor = Color.NavajoWhite;
                    }
                }));
        }

        public void ShowAdminUserUserSession(string link)
        {
            var accesslink = link + "accessid=";
            // Only logged-in sessions without a Terminal are listed, most recently active first.
            // This includes sessions entered through the development shortcut, which clears
            // Terminal.
            var sessions = ActiveUserConnections.Cache.GetAllUsers().Where(ls => ls.m_Login && ls.m_WebUserSession.Terminal == null).OrderByDescending(ls => ls.m_Live.Time)
                .Select(ls => new { LastAccess = ls.m_Live.Time, ls.ACCESSID, ls.GroupLabel, ls.Folder, ls.m_SessionId, ls.m_IPAddress, ls.USERID, ls.m_FullName, ls.m_PagesCount });

            var CheckTime = DateTime.Now.AddMinutes(-30);
            Response.Write(InlineGridView.GetCacheGridView("SessionViewer", sessions, 1, accesslink,
                delegate (System.Object sender, System.Web.UI.WebControls.GridViewRowEventArgs e)
                {
                    var row = e.Row.DataItem;
                    // In this projection LastAccess comes first, so cell 4 holds a different
                    // property than in ShowAllLiveUserUserSession, and its text is still what the
                    // link sends.
                    var recordid = e.Row.Cells[4].Text;
                    HyperLink hLink = new HyperLink();
                    hLink.Text = recordid;
                    hLink.NavigateUrl = "Management.aspx?job=ShowSessionRequestInfo&SessionID=" + recordid;
                    e.Row.Cells[4].Controls.Add(hLink);

                    var LastAccess = Utils.GetObjectPropertyValue<DateTime?>(row, "LastAccess");
                    if (LastAccess.HasValue)
                    {
                        if (LastAccess.Value < CheckTime) e.Row.BackColor = Color.NavajoWhite;
                    }
                }));
        }
        public void ShowCSLNOneUserUserSession(string link)
        {
            var accesslink = link + "accessid=";
            // Complement of the admin list: sessions that have a Terminal, of any login state,
            // with their TerminalMode.
            var sessions = ActiveUserConnections.Cache.GetAllUsers().Where(ls => ls.m_WebUserSession.Terminal != null).OrderByDescending(ls => ls.m_Live.Time)
                .Select(ls => new { LastAccess = ls.m_Live.Time, ls.ACCESSID, ls.GroupLabel, ls.Folder, ls.m_SessionId, ls.m_IPAddress, ls.USERID, ls.m_FullName, ls.m_PagesCount, TerminalMode=ls.TerminalMode });

            var CheckTime = DateTime.Now.AddMinutes(-30);
            Response.Write(InlineGridView.GetCacheGridView("SessionViewer", sessions, 1, accesslink,
                delegate (System.Object sender, System.Web.UI.WebControls.GridViewRowEventArgs e)
                {
                    var row = e.Row.DataItem;
                    var recordid = e.Row.Cells[4].Text;
                    HyperLink hLink = new HyperLink();
                    hLink.Text = recordid;
                    hLink.NavigateUrl = "Management.aspx?job=ShowSessionRequestInfo&SessionID=" + recordid;
                    e.Row.Cells[4].Controls.Add(hLink);

                    var LastAccess = Utils.GetObjectPropertyValue<DateTime?>(row, "LastAccess");
                    if (LastAccess.HasValue)
                    {
                        if (LastAccess.Value < CheckTime) e.Row.BackColor = Color.NavajoWhite;
                    }
                }));
        }
        public void ShowBlockIPList()
        {
            ListBuilder ListTable = new ListBuilder(this, 300, "ListHeader1", "ListContent1");
            ListTable.BuildListTable(null, null, CSLNPageState);
            ListTable.BuildListTH("黑名单", 100);
            ListTable.BuildListTH("NOTE", 400);

            // Lists each restricted address with its note. The button below points to the
            // cleanblockip job.
            foreach (var IPAddress in ActiveUserConnections.Cache.m_RestrictionIPAddr.Keys)
            {
                ListTable.NewLine();
                ListTable.BuildListTD(IPAddress);
                ListTable.BuildListTD(ActiveUserConnections.Cache.m_RestrictionIPAddr[IPAddress]);
            }
            Response.Write(ListTable.GetHTMLString());
            SmallTableButton("Management.aspx?Job=cleanblockip", "清楚黑名单", 100);
        }
        public void ShowIPDBList(string sortby)
        {
            if (ActiveUserList.m_Application.m_IPDBConnection == null)
                return;

            // Builds the list from the in-memory m_IPAddressList rather than querying the IP
            // database, although the method still returns early when no connection is configured.
            var ipList = ActiveUserList.m_Application.m_IPAddressList.Values.ToList();

            ShowIPDBList(ipList);

            SmallTableButton(URLBuilder("addipaddress"), "ADD IP", 50);
        }
        /// <summary>
        /// One row per entry. The address links to selectipaddr, and a DELETE link points to
        /// delipaddr with the same address. The HTML is written only at the end, so a failure dumps
        /// the error and writes no partial table.
        /// </summary>
        public void ShowIPDBList(List<IPAccessCtrl> IpList)
        {
            try
            {
                ListBuilder ListTable = new ListBuilder(this, 300, "ListHeader1", "ListContent1", false);
                ListTable.BuildListTable(null, null, CSLNPageState);
                ListTable.BuildListTH("IPADDRESS ", 120);
                ListTable.BuildListTH("CONTROL ", 100);
                ListTable.BuildListTH("CREATETIME ", 200);
                ListTable.BuildListTH("ACCESSCNT ", 120);
                ListTable.BuildListTH("", 80);
                foreach (var ipaccess in IpList)
                {
                    ListTable.NewLine();
                    ListTable.BuildListTD(ipaccess.IPAddr, ScriptName + "?job=selectipaddr&ipaddr=" + ipaccess.IPAddr);
                    ListTable.BuildListTD(ipaccess.AccessCtrl.ToString());
                    // Creation times use the shared FormDataList.DATETIMEFORMAT so they match
                    // other listings.
                    ListTable.BuildListTD(ipaccess.CreateTime.ToString(FormDataList.DATETIMEFORMAT));
                    ListTable.BuildListTD(ipaccess.AccessCount.ToString());
                    ListTable.BuildListTD("DELETE", ScriptName + "?job=delipaddr&ipaddr=" + ipaccess.IPAddr);
                }
                Response.Write(ListTable.GetHTMLString());
            }
            catch (Exception ex)
            {
                DumpError(ex);
            }
        }
        public void ShowIPEditForm(string ipaddr)
        {
            // Db is disposed in the finally block, even when ipaddr is null and no query runs.
            BzObject Db = new BzObject(new ProcessHandle(this, ActiveUserList.m_Application.m_IPDBConnection));
            try
            {

            if (ipaddr != null)
            {
                m_QueryRS.AddItem("IPADDRESS", ipaddr);
                // Single quotes in the address are doubled before it is embedded in the SQL text.
                var sqlStr = "SELECT * From IPDB Where IPAddress='" + ipaddr.Replace("'", "''") + "'";
                Db.OpenQuery(sqlStr, 0);
                if (Db.EOF)
                {
                    // An address not yet in IPDB gets AccessCtrl 50. An existing row sets RecordID
                    // and its stored value, so the save edits that record.
                    m_QueryRS.AddItem("AccessCtrl", 50);
                }
                else
                {
                    RecordID = Db.RecordID;
                    m_QueryRS.AddItem("AccessCtrl", Db.ValueInt("AccessCtrl"));
                }
            }
            else
            {
                // With no address the form opens empty except for AccessCtrl 1.
                m_QueryRS.AddItem("AccessCtrl", 1);
            }

            // EditMode is set before the fields are built. The form posts the saveip job.
            EditMode = true;
            TableBuilder tableTable = new TableBuilder(this, 200, 0, "TableTitle1", "TableContent1");

            tableTable.BuildStyle("TD.TableTitle1", 14, "D0E3DC", "000000");
            tableTable.BuildStyle("TD.TableContent1", 14, "FFFFE6", "000000");


            tableTable.BuildEditTable("Purple", "saveip", true, CSLNPageState.BuildObjectID(FORMID.IPARDEDIT));

            tableTable.BuildTableItem("IP ADDRESS", 0, TextField("IPADDRESS", 20));
            tableTable.BuildTableItem("ACCESSCTRL", 0, TextField("AccessCtrl", 2));
            tableTable.BuildSaveButton(true);
            Response.Write(tableTable.GetHTMLString());
            }
            finally
            {
                Db.Dispose();
            }
        }

        /// <summary>
        /// Returns false when more than count distinct login names came from this IP in the last
        /// four hours, and true otherwise. It also returns true when m_7902Site is off or an error
        /// occurs. Past count+1 names, it also marks the user with ACCESSCTRL_WARNING and records
        /// the IP. With count 3, four names give false only, and five names give the warning and
        /// false.
        /// </summary>
        public virtual bool ScanUserLoginHistory(string ipaddress, int count)
        {
            try
            {
                if (ActiveUserList.m_7902Site == false) return true;
                var acctable = new System.Collections.Specialized.NameValueCollection();

                var timelimit = DateTime.Now.AddHours(-4);
                // A null address is treated as empty. The cutoff is formatted with DateTime's
                // default culture-dependent ToString.
                string sqlStr = "SELECT * from LoginHistory where IPAddress='" + (ipaddress ?? "").Replace("'", "''") + "' AND CreateTime > '" + timelimit + "'";

                BzObject Db = new BzObject(this);
                try
                {

                Db.OpenQuery(sqlStr, 0);

                while (!Db.EOF)
                {
                    string loginname = Db.ItemString("LoginName").ToString().TrimEnd();
                    // Keeps one entry per trimmed login name, with the first CookiesUID seen.
                    // NameValueCollection compares keys case-insensitively by default, so "Ann"
                    // and "ann" count once.
                    if (acctable[loginname] == null)
                    {
                        acctable.Add(loginname, Db.ItemString("CookiesUID").ToString());
                    }
                    Db.MoveNext();
                }
                }
                finally
                {
                    Db.Dispose();
                }
               
                if (acctable.Count > (count + 1))
                {
                    m_CurrentUser.m_AccessControl = ACCESSCTRL_WARNING;

                    InsertNewIPAddress(m_CurrentUser.m_FullName, m_CurrentUser, m_CurrentUser.m_AccessControl);
                }

                if (acctable.Count > count) return false;
            }
            catch (Exception ex)
            {
                // On failure the error is recorded and the method still returns true, so the login
                // is not blocked.
                SetErrorMessage(ACTIONERRORCODE.SCANUSERLOGINHISTORY, null);
                DumpError(ex);
            }
            return true;
        }
        /// <summary>
        /// Appends the caller's text, then the elapsed milliseconds of m_CurrentUser.m_Live with
        /// two decimals, then a unit label and HTML spaces. "Load" with 12.3456 ms gives
        /// "Load12.35" plus the label, so the caller supplies any separator.
        /// </summary>
        public  void GenerateTimeSpandInfo(string text)
        {
            ProcessInfo += text;
            ProcessInfo += m_CurrentUser.m_Live.Elapsed.TotalMilliseconds.ToString("0.00");
            ProcessInfo += "&nbsp;毫秒&nbsp;&nbsp;&nbsp;";
        }
        /// <summary>
        /// Creates the builder on first use, and ends each appended line with CRLF.
        /// </summary>
        public void AddEndScript(string textline)
        {
            if (m_EndScript == null)
                m_EndScript = new StringBuilder();
            m_EndScript.Append(textline);
            m_EndScript.Append("\r\n");
        }
		/// <summary>
		/// Writes nothing unless the session is a dev session and SYSFLAG_RUNTIMEDEBUGINFO is on.
		/// Control-type pages are skipped.
		/// </summary>
		public  void DebugOutput()
		{
			if (!m_WebUserSession.m_Dev) return;
			
            if (ActiveUserList.SYSFLAG_RUNTIMEDEBUGINFO)
            {
                if (IsPageType(SECURITYTYPE_CONTROL))
                    return;

                Response.Write("<br><div align='left'>");

                Response.Write("<table border=0 width=800><tr><td><font face='Arial' size='2'>\n");
                if (m_CurrentUser.DebugText != null)
                {
                    foreach(string line in m_CurrentUser.DebugText )
                    {
                        Response.Write("\n<br>");
                        // Only '<' is escaped and newlines become <br>.
                        Response.Write(line.Replace("<", "&lt;").Replace("\n", "<br>"));
                    }
                    // The collected lines are cleared after printing, so each appears once.
                    m_CurrentUser.DebugText.Clear ();
                }

                Response.Write("</font><pre>");
                if (HasErrorMessage)
                {
                    Response.Write("ErrorMsg=" + ErrorMessage + "\n");
                }

                Response.Write("\n\n");
                // The session dump is written inside the <pre> block opened above.
                PrintSessions();

                Response.Write("</pre></td></tr></table>");
                Response.Write("</div><br>\n");
            }
		}

        public string DefaultHomeUPage
        {
            get
            {
                return ActiveUserList.m_Application.DefaultHomePage;
            }
        }

        public string HomeURL
        {
            get
            {
                // Returns an empty string when there is no current user; m_StartURL itself can
                // still be null.
                if (m_CurrentUser == null) return "";
                return m_CurrentUser.m_StartURL;
            }
        }
    }
}
