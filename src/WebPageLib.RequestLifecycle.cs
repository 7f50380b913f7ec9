/*
 * Runs one page request from start to end and holds the helpers the page calls along the way.
 * OnInit counts the request and recognises "PELNEDOROne" clients from the user agent. It then
 * reads page state from the URL, gets the cached session object and starts a request record. Next
 * it refuses the request in several cases, restores a saved login if it can, creates the page data
 * set and reads the query string. ProceduresInit then verifies the user and picks the submit,
 * delete, edit, print or download path, and OnUnload closes the request record and queues cleanup.
 * Many virtual members only return defaults, so derived pages can supply the real work.
 */
using System;
using System.Data;
using System.Web;
using System.Web.UI;
using System.Text;
using System.Threading;
using System.IO;

namespace MelraBex
{
    public partial class WebPageLib : System.Web.UI.Page
    {
        protected override void OnInit(EventArgs e)
        {
            try
            {
                // Counts the request before any refusal below, so refused requests are counted
                // too; OnUnload raises the matching response counter.
                Interlocked.Increment(ref RequestInfo.m_RequestCount) ;

                if (Request.UserAgent != null)
                {
                    // The marker is accepted at the start of the agent or as the 11 characters at
                    // offset 59. The Length > 70 guard keeps Substring(59, 11) in range. For
                    // example, a 71-character agent is tested on characters 59 to 69.
                    if (Request.UserAgent.StartsWith("PELNEDOROne"))
                    {
                        m_FromCSLNOne = true;
                    }
                    else if (Request.UserAgent.Length > 70 && Request.UserAgent.Substring(59, 11) == "PELNEDOROne")
                    {
                        m_FromCSLNOne = true;
                    }
                }

                // URL 分析页面功能和语言、风格
                CSLNPageState = PageAttribute.FromURL(Request.RawUrl);

                // UserSessionID builds its id on first read, and which cookie it uses depends on
                // m_FromCSLNOne, so the user agent check above must run first.
                m_WebUserSession = ActiveUserConnections.Cache.CreateCacheObject(UserSessionID);

                // The request record is kept on m_ProcessHandle. It is marked Completed either in
                // OnUnload or early in the long-URL branch below.
                m_ProcessHandle.m_RequestInfo = RequestInfo.RequestStart(Request, m_WebUserSession);

                base.OnInit(e);

                // 初始化用户，检查用户是否能访问该页面(访问权限)
                // 进入这个页面之前, main.aspx 应该检查过用户的IP, 登陆状态, 应用程序状态

                InitPagePersistentObject();

                // InitPagePersistentObject is expected to set m_CurrentUser. When it did not, the
                // denial text shows the session's error code and IP, or the raw host address if
                // there is no session object.
                if (m_CurrentUser == null)
                {
                    if (m_WebUserSession != null)
                    {
                        Response.Write("Access Denied!! --- 谢绝访问! ERRORCODE: " + m_WebUserSession.m_ErrorCode + ", IP:" + m_WebUserSession.IPAddress);
                    }
                    else
                    {
                        Response.Write("Access Denied!! --- 谢绝访问! ERRORCODE: NONE, IP:" + Request.UserHostAddress );
                    }
                    // Response.End ends the request by raising ThreadAbortException, which the
                    // outer catch swallows; the return keeps later steps from running if End comes
                    // back.
                    Response.End();
                    return;
                }

                // A session flagged Denied (CheckBadRequestCount sets it after more than 20 bad
                // requests) is refused, except for users with a non-empty OpenID.
                if (m_WebUserSession.Denied && string.IsNullOrEmpty(m_CurrentUser.OpenID))
                {
                    Response.Write("Access Denied!! --- 谢绝访问来之该, ERRORCODE: " + m_WebUserSession.m_ErrorCode + ", IP:" + m_WebUserSession.IPAddress);
                    Response.End();
                    return;
                }

                // Control pages and consoler requests add to m_CtrlPagesCount instead of the
                // normal page counter.
                if (!IsPageType(SECURITYTYPE_CONTROL) && !IsConsoler())
                {
                    DoPageCount();    // 统计访问页面次数
                }
                else
                {
                    m_CtrlPagesCount++;
                }

                // Load shedding: with 21 or more pending requests, a content page is dropped. At
                // 20 pending it goes on.
                if (RequestInfo.PendingRequest > 20 && IsContentPage)
                {
                    try
                    {
                        // Appends one line of time, IP and raw URL to IgnoreRequests.log in the
                        // working directory. Any logging error is swallowed so the request is
                        // still dropped.
                        FileStream fs = new FileStream(DataProcessorsBase._staticWorkingDir + "IgnoreRequests.log", FileMode.Append, FileAccess.Write);
                        StreamWriter s1 = new StreamWriter(fs);
                        s1.Write(DateTime.Now.ToString());
                        s1.Write(" ");
                        s1.Write(m_WebUserSession.IPAddress);
                        s1.Write(" ");
                        s1.WriteLine(Request.RawUrl);
                        s1.Flush();
                        s1.Close();
                        fs.Close();
                    }
                    catch
                    {
                    }

                    Response.End();
                    return;
                }

                // Put user code to initialize the page here...
                m_CurrentUser.SetLastAccess();

                // The URL is lowercased, so the "declare" test below matches any letter case, such
                // as "DECLARE".
                CurrentPage = Request.RawUrl.ToLower();

                // A URL over 500 characters that contains "declare" is refused. The page is kept
                // out of the counts, and the record is completed here with Out set to the byte
                // size of the denial text in the response encoding.
                if (CurrentPage.Length > 500)
                {
                    if (CurrentPage.Contains("declare"))
                    {
                        bPageNotCount = true;
                        m_ProcessHandle.m_RequestInfo.Completed();

                        string denied = "Access Denied!! --- 谢绝访问来之该(Code:500), IP:" + m_WebUserSession.IPAddress;
                        Response.Write(denied);
                        m_ProcessHandle.m_RequestInfo.Out = Response.ContentEncoding.GetByteCount(denied);
                        Response.End();
                        return;

                    }
                }


                // The script name is resolved once. Its application page entry then gets a visit
                // added, and its category is copied onto the request record.
                if (ScreenName == null)
                {
                    SetScriptName();

                    m_CurrentPageProperties = ActiveUserList.m_Application.m_ApplicationPages[ScreenName];
                    m_CurrentPageProperties.m_VisitCount++;

                    m_ProcessHandle.m_RequestInfo.Category = m_CurrentPageProperties.m_Category;
                }


                // 验证是否为提交
                if (Request.Form.Count > 0)
                {
                    // Any posted form field marks the request as a submission. ProceduresInit and
                    // GetQueryStringValue both branch on this flag.
                    SubmitMode = true;
                }
                else
                {
                    SubmitMode = false;
                }
                m_ProcessHandle.m_RequestInfo.Submit = SubmitMode;
                // The record also notes the user's login flag under Admin.
                m_ProcessHandle.m_RequestInfo.Admin = m_CurrentUser.m_Login;

                // This whole block runs only while the user id is still negative, meaning no user
                // record has been loaded yet for this page.
                if (m_CurrentUser.m_USERID < 0)                     // 验证是否已经登录
                {
                    // IsCompatable stays without a value until checked, so the browser check runs
                    // once per session object, not on every request.
                    if (!m_WebUserSession.IsCompatable.HasValue)
                    {
                        CheckCompatibility();                   // 验证通过，判断浏览器版本是否兼容
                    }
                    // A user id of -90 (set by the query string checks and by
                    // CheckBadRequestCount) ends the response without text, after a runtime report
                    // and an activity log entry.
                    if (m_CurrentUser.m_USERID == -90)
                    {
                        RuntimeInfoWriter.RuntimeReport("Access Denied!! (m_USERID == -90) {0}", new object[] { m_CurrentUser.m_IPAddress });
                        Utils.UserActivityLog("Access Denied!! (m_USERID == -90) {0}, URL:{1}", new Object[]{m_CurrentUser.m_IPAddress, Request.RawUrl}) ;
                        Response.End();
                        return;
                    }
                    // A user id of -99 logs the user out and abandons the ASP.NET session before
                    // writing the denial.
                    if (m_CurrentUser.m_USERID == -99)
                    {
                        UserLogout();
                        Session.Abandon();
                        if (m_WebUserSession != null)
                        {
                            Response.Write("Access Denied!! --- 谢绝访问! Error Code: " + m_WebUserSession.m_ErrorCode + ", IP:" + m_WebUserSession.IPAddress);
                        }
                        else
                        {
                            Response.Write("Access Denied!! --- 谢绝访问! Error Code: NONE, IP:" + m_CurrentUser.m_IPAddress);
                        }

                        RuntimeInfoWriter.RuntimeReport("Access Denied!! {0}", new object[] {m_CurrentUser.m_IPAddress});
                        Response.End();
                        return;
                    }
                    SetHomeURL(m_CurrentUser.m_StartURL);
                    // When the application has not been initialized, PageNoavailable writes its
                    // text and ends the response.
                    if (ActiveUserList.m_Application.m_Initialize == 0)
                    {
                        RuntimeInfoWriter.RuntimeReport("系统未初始化, 无法继续");
                        PageNoavailable();
                        return;
                    }

                    SetAdministratorUser();
                    // The restore may load a user and so raise m_USERID. InitializeUser runs only
                    // if the id is still negative afterwards.
                    RestorePreviouSsession();        // 是否存在上次保存下来的Session 记录
                    PageTimeSpan.AddCheckPoint("RestorePreviouSsession");

                    if (m_CurrentUser.m_USERID < 0)
                    {
                        InitializeUser();
                        PageTimeSpan.AddCheckPoint("InitializeUser");
                    }

                    PageTimeSpan.AddCheckPoint("OnInit");
                }

                // An expired system stops here, before CreatePageDataSet, so m_QueryRS stays null;
                // PageCleanup checks for that.
                if (ActiveUserList.m_Application.SystemExpires)
                {
                    SetErrorMessage(ACTIONERRORCODE.SYSTEMERROR, "System Error! (Code: 7902)");    // 不让继续访问！
                    return;
                }

                // 创建全局的 DataBase 对象
                m_QueryRS = CreatePageDataSet();

                // 初始化变量
                GetQueryStringValue();

                // A positive AjaxIndex creates AjaxContent. Later ProceduresInit sees it, runs
                // ProcessAjaxRequest instead of normal processing, and returns false.
                if (CSLNPageState.AjaxIndex > 0)
                {
                    AjaxContent = new AjaxContentBuiler(this);
                    m_Styleless = true;
                }
            }
            catch (System.Threading.ThreadAbortException)
            {
            }
            catch (Exception ex)
            {
                // Other errors are dumped and page processing goes on; the ThreadAbortException
                // from Response.End is ignored.
                DumpError(ex);
            }

        }

        public virtual void ResetPageDataSet()
        {
            m_QueryRS.Reset();
        }

        /// <summary>
        /// The default lets every library be accessed; derived pages may restrict it.
        /// </summary>
        public virtual bool CheckLibraryAccessable()
        {
            return true;
        }

        public virtual void PageNoavailable()
        {
            Response.Write("PageNoavailable");
            Response.End();
        }

        /// <summary>
        /// Writes the message, a "&lt;br&gt;Error Code:" label and the code, then ends. For
        /// example, ("Bad input", "42") gives "Bad input&lt;br&gt;Error Code:42".
        /// </summary>
        public void PageEnd(string ErrorMessage, string ErrorCode)
        {
            Response.Write(ErrorMessage);
            Response.Write("<br>Error Code:");
            Response.Write(ErrorCode);
            Response.End();
        }

        protected override void OnUnload(EventArgs e)
        {
            // The record is null when OnInit failed before RequestStart. Otherwise it gets the
            // final user and group ids and is closed.
            if (m_ProcessHandle.m_RequestInfo != null) 
            {
                m_ProcessHandle.m_RequestInfo.UserID = CurrentUserID;
                m_ProcessHandle.m_RequestInfo.GroupID = ThisGroupID;
                m_ProcessHandle.m_RequestInfo.Completed();
            }

            // Counted for every unloaded page, matching the request counter raised at the start of
            // OnInit.
            Interlocked.Increment(ref RequestInfo.m_ResponseCount);

            PageCleanup();
        }

        // 在页处理完毕后，生成清理任务，后台执行
        // 如果在此释放资源，会导致在页输出时引用已经释放的资源

        public void PageCleanup()
        {
            // Disposes the data set and process handle, then queues this page with the user's live
            // time in milliseconds. Any exception goes to DumpError and the steps after it are
            // skipped.
            try
            {
                if (m_QueryRS != null)
                {
                    m_QueryRS.Dispose();
                }
                m_ProcessHandle.Dispose();      // 对象在 PageCleanupRequest 后线程里处理
                ActiveUserList.m_Application.m_PageCleanupRequestQueue.AddRequestObject(new PageCleanupRequest(this, (int)m_CurrentUser.m_Live.ElapsedMilliseconds));
            }
            catch (System.Exception ex)
            {
                DumpError(ex);
            }
        }

        public void PageFinalize()
        {
            // Clearing the redirect counter here means only redirects within one request chain are
            // counted.
            m_CurrentUser.m_RedirectedCount = 0;    // reset redirect counter
            m_RenderingStatus = PAGERENDERINGSTATUS.CLEANUP;
            DebugOutput();                          // 调试信息输出
            CreateAccessLog();                      // 访问日志，缺省在一定的时间内不返回(幸存)
        }

        /// <summary>
        /// Gives an empty string when no user was loaded, for example on the early refusal paths.
        /// </summary>
        public string UserIPAddress { 
            get 
            {
                if (m_CurrentUser == null)
                {
                    return "";
                }
                return m_CurrentUser.m_IPAddress;
            } 
        }

        public string PageFlags 
        {
            get
            {
                // Without AjaxContent, meaning not an Ajax request, there are no page flags.
                if (AjaxContent == null)
                {
                    return "" ;
                }
                return AjaxContent.PageFlags;
            }
        }

        /// <summary>
        /// The id comes from one of three sources. Marker clients use the "PELNEDOROneId" cookie,
        /// which expires at CookiesExpires. With the permanent session flag set, the
        /// "UserSessionId" cookie is sent as a browser session cookie. Otherwise the ASP.NET
        /// session id is used. In both cookie cases a missing cookie is seeded from the ASP.NET
        /// session id.
        /// </summary>
        public virtual void BuildUserSessionID()
        {
            if (m_FromCSLNOne)
            {
                m_UserSessionID = GetUserCookie("PELNEDOROneId");
                if (string.IsNullOrEmpty(m_UserSessionID))
                {
                    m_UserSessionID = HttpContext.Current.Session.SessionID;
                    SetCookies("PELNEDOROneId", m_UserSessionID);
                }
            }
            else if (ActiveUserList.SYSFLAG_PERMANENTSESSION)
            {
                m_UserSessionID = GetUserCookie("UserSessionId");
                if (string.IsNullOrEmpty(m_UserSessionID))
                {
                    m_UserSessionID = HttpContext.Current.Session.SessionID;
                    SetSessionCookies("UserSessionId", m_UserSessionID);
                }
            }
            else
            {
                m_UserSessionID = HttpContext.Current.Session.SessionID;
            }
        }

        // 关键函数，如何处理 Session ID
        public string UserSessionID
        {
            get
            {
                // Built once per page object and then reused from m_UserSessionID.
                if (m_UserSessionID == null)
                {
                    BuildUserSessionID();
                }
                return m_UserSessionID;
            }
        }

        /// <summary>
        /// Gives 0 for a missing cookie, a null value or any conversion error.
        /// </summary>
        public int GetUserCookieInt(string CookieName)
        {
            try
            {
                HttpCookie cookie = Request.Cookies[CookieName];
                if ((cookie != null) && (cookie.Value != null))
                {
                    return Utils.GetObjectIntegerValue(cookie.Value);
                }
            }
            catch (System.Exception ex)
            {
                DumpError(ex);
            }
            return 0;
        }

        /// <summary>
        /// Gives an empty string for a missing cookie, a null value or an error. For example, a
        /// 45-character value with a quote at index 10 is logged as an illegal request and read as
        /// empty.
        /// </summary>
        public string GetUserCookie(string CookieName)
        {
            try
            {
                HttpCookie cookie = Request.Cookies[CookieName];
                if ((cookie != null) && (cookie.Value != null))
                {
                    string cookiesvalue = cookie.Value;
                    if (cookiesvalue.Length > 40)
                    {
                        if (cookiesvalue.IndexOfAny(new char[] { '"', '\'' }) > 0)
                        {
                            DataProcessorsBase.SaveIlegalRequests("Cookies:" + cookiesvalue, ScriptName, m_CurrentUser.m_IPAddress);
                            return "";
                        }
                    }
                    return cookiesvalue;
                }
            }
            catch (System.Exception ex)
            {
                DumpError(ex);
            }
            return "";
        }



        public string GetSsessionExpiresInfo()
        {
            // Looks up the access key for the current application name; with no key the expiry
            // text is empty.
            UserAccessKey m_AccessKey = GetUserAccessKey(ActiveUserList.m_Application.m_AppName);
            if (m_AccessKey == null)
            {
                return "";
            }
            return m_AccessKey.Expires.ToString();
        }

        /// <summary>
        /// Gives the key's UserRecordID while the key has not expired, or at any time on a
        /// development site. An expired key logs the user out, and then the debug report and the 0
        /// result follow.
        /// </summary>
        public int GetPreviouSsessionLoginID(string appname)
        {
            try
            {
                UserAccessKey m_AccessKey = GetUserAccessKey(appname);
                if (m_AccessKey != null)
                {
                    if (Utils.IsDevelopmentSite || m_AccessKey.Expires >= DateTime.Now)
                    {
                        return m_AccessKey.UserRecordID;
                    }
                    else
                    {
                        UserLogout();
                    }

                }

                if (ActiveUserList.m_Application.m_ShowSessioDebug)
                {
                    RuntimeInfoWriter.RuntimeReport("Session Resume error:  AccessKey.Expires={0}, AccessKey.Userid={1}", new object[] { m_AccessKey == null ? (object)"NULL" : m_AccessKey.Expires, m_AccessKey == null ? (object)"NULL" : m_AccessKey.Userid });
                }
            }
            catch (System.Exception ex)
            {
                DumpError(ex);
            }
            return 0;
        }

        public virtual UserAccessKey GetSQLUserAccessKey(string appname)
        {
            return null;
        }

        /// <summary>
        /// The access key is read from a cookie named after the application. An empty cookie falls
        /// back to GetSQLUserAccessKey, which gives null unless overridden. Any parse error gives
        /// null after DumpError. Requests from the monitor IP are traced.
        /// </summary>
        public virtual UserAccessKey GetUserAccessKey(string appname)
        {
            UserAccessKey m_AccessKey = null;

            try
            {
                string Value = GetUserCookie(appname);
                string UserAddr = Request.ServerVariables["REMOTE_ADDR"];
                if (ActiveUserList.m_Application.m_MonitorIPAddr == UserAddr)
                {
                    RuntimeDebugInfo("Internal Trace: Cookies={0}", new object[] { Value });
                }

                if (Value.Length == 0)
                {
                    m_AccessKey = GetSQLUserAccessKey(appname);
                    if (ActiveUserList.m_Application.m_MonitorIPAddr == UserAddr)
                    {
                        RuntimeDebugInfo("Internal Trace: SQLSession={0}", new object[] { m_AccessKey == null ? "NULL"  : m_AccessKey.Expires.ToString()});
                    }
                    return m_AccessKey;
                }
                m_AccessKey = new UserAccessKey(Value);

                return m_AccessKey;
            }
            catch (System.Exception ex)
            {
                DumpError(ex);
            }

            return null;
        }

        public virtual UserSession GetUserPreviouSession()
        {
            return null;
        }

        /// <summary>
        /// Two ways to restore a user. First, the session from GetUserPreviouSession is loaded
        /// without verification. If that fails, and session resume is enabled and the user id is
        /// not -2, the login id from the access key cookie is loaded with verification.
        /// </summary>
        public virtual void RestorePreviouSsession()
        {
            UserSession sess = GetUserPreviouSession();
            if (sess != null)
            {
                if (GetUserProfileInfo(sess.UserID, false))
                {
                    m_CurrentUser.m_NeedPassword = false;
                    return;
                }   
            }

            if (ActiveUserList.SYSFLAG_SESSIONRESUME && m_CurrentUser.m_USERID != -2)
            {
                int LoginID = GetPreviouSsessionLoginID(ActiveUserList.m_Application.m_AppName);
                // GetPreviouSsessionLoginID gives 0 when there is no usable key, so any id below 1
                // means there is nothing to resume.
                if (LoginID < 1)
                {
                    return;
                }
                if (GetUserProfileInfo(LoginID, true))
                {
                    if (m_WebUserSession.SessionUserData != null)
                    {
                        m_CurrentUser.m_Login = m_WebUserSession.SessionUserData.ValueBool("Login");
                    }

                    IPAccessCtrl AccessCtrl;
                    // A resumed user whose IP is denied at an access level of 50 or more is
                    // reported and given user id -99 instead of being resumed.
                    if (ActiveUserList.m_Application.AccessDenied(m_WebUserSession.IPAddress, out AccessCtrl) && AccessCtrl.AccessCtrl >= 50)
                    {
                        AccessReport("RestorePreviouSsession", new object[] { m_WebUserSession.IPAddress, "拒绝访问({0}), {1}", m_CurrentUser.m_Folder, m_CurrentUser.GroupLabel });
                        m_CurrentUser.m_USERID = -99;
                        return;
                    }

                    m_CurrentUser.m_NeedPassword = false;
                    if (ActiveUserList.m_Application.m_ShowSessioDebug)
                    {
                        RuntimeInfoWriter.RuntimeReport("Session Resume ok UserLoginID:{0}, GroupID={1}, UserName={2}, ASPSessionId={3}"
                            , new object[] { LoginID.ToString(), m_CurrentUser.GroupID.ToString(), m_CurrentUser.m_FullName, UserSessionID });
                    }
                    m_WebUserSession.FullName = m_CurrentUser.m_FullName;
                    // The shared session record takes the user's name, an expiry of now plus
                    // MaxUserSessionTimeout hours, an update flag and the user object.
                    m_WebUserSession.ExpiresTime = DateTime.Now.AddHours(UserSessionData.MaxUserSessionTimeout);
                    m_WebUserSession.Updated = true;
                    m_WebUserSession.CurrentSession = m_CurrentUser;
                }
            }

        }

        // 创建页面的数据访问对象
        public virtual PageDataSet CreatePageDataSet()
        {
            // Derived pages can override this to supply their own data set; the base one is tied
            // to this request's process handle.
            return new PageDataSet(m_ProcessHandle, null);
        }

        /// <summary>
        /// The page argument is ignored; the shared application object is returned.
        /// </summary>
        public static ActiveUserList GetActiveUserList(Page _page)
        {
            return ActiveUserList.m_Application;
        }

        public ActiveUserList GetActiveUserList()
        {
            return ActiveUserList.m_Application;
        }

        /// <summary>
        /// Drops the leading "~/" and keeps the first path segment. For example,
        /// "~/admin/list.aspx" gives "admin" and "~/main.aspx" gives "main.aspx". Any error gives
        /// an empty string.
        /// </summary>
        public static string GetRequestFolderName(HttpRequest request)
        {
            try
            {
                string vspath = request.AppRelativeCurrentExecutionFilePath.Substring(2);
                string foldername;
                int idx = vspath.IndexOf("/");
                if (idx < 0)
                {
                    foldername = vspath;
                }
                else
                {
                    foldername = vspath.Substring(0, idx);
                }
                return foldername;
            }
            catch (System.Exception ex)
            {
                DataProcessorsBase.DumpError(ex);
            }
            return "";
        }

        public UserSessionBase GetCurrentUserSession()
        {
            // Sets FolderName on this page as a side effect before looking up the folder's
            // session.
            FolderName = GetCurrentFolderName(this);

            return m_WebUserSession.GetUserSession(FolderName);
        }

        public static UserSessionBase GetCurrentUserSession(Page _page)
        {
            // For this page class the loaded user is returned directly; other pages look it up by
            // folder through ActiveUserConnections.
            if (_page is WebPageLib)
            {
                return ((WebPageLib)_page).m_CurrentUser;
            }

            string FolderName;

            FolderName = GetCurrentFolderName(_page);

            return ActiveUserConnections.GetCurrentUserSession(_page, FolderName);
        }

        public virtual void GetQueryStringValue()
        {
            // The debug switch is honoured only for sessions marked m_Dev and only with the value
            // "on".
            if (m_WebUserSession.m_Dev)
            {
                if (Request["debug"] != null && CommandString("debug") == "on")
                {
                    m_InstantDebug = true;
                }
            }

            // When both are present, "off" wins because it is read second. A negative result is
            // clamped to 0 below.
            if (Request["_9off"] != null) Offset = CommandInt("_9off");
            if (Request["off"] != null) Offset = CommandInt("off");
            // "_9SubmitID" takes precedence over "_1SubmitID".
            if (Request["_9SubmitID"] != null)
            {
                SubmitID = CommandInt("_9SubmitID");
            }
            else if (Request["_1SubmitID"] != null)
            {
                SubmitID = CommandInt("_1SubmitID");
            }

            if (Offset < 0) Offset = 0;

            if (Request["seek"] != null)
            {
                SeekCount = CommandInt("seek");
            }

            // 如果已经登录，则应用程序默认 " .aspx?sid=0000000a "
            if (Request["RecordID"] != null) RecordID = CommandInt("RecordID");

            string temp;
            // "Source" takes precedence over "_9source"; either one is lowercased.
            if ((temp = Request["Source"]) != null)
            {
                SourceName = temp.ToLower();
            }
            else if ((temp = Request["_9source"]) != null)
            {
                SourceName = temp.ToLower();
            }

            if ((SourceName != null) && (SourceName.Length > 20))
            {
                // A source name over 20 characters with a space, quote, '<' or '(' after its first
                // character blocks the IP, sets user id -90 and ends the response.
                if (SourceName.IndexOfAny(new char[] { ' ', '\'', '<', '(' }) > 0)
                {
                    ActiveUserConnections.Cache.AddRestrictionIPAddr(m_CurrentUser.m_IPAddress, "_9code too long Set USERID=-90");
                    m_CurrentUser.m_USERID = -90;
                    Response.End();
                }
            }

            if ((temp = Request["Job"]) != null)
            {
                JobName = temp.ToLower();
                // Job names of 36 or more characters are saved as illegal requests and blocked
                // when also over 100 characters or flagged invalid. Either way the job is cleared
                // and the method returns early, so the parameters after this one are not read.
                if (JobName.Length > 35)
                {
                    DataProcessorsBase.SaveIlegalRequests(JobName, ScriptName, m_CurrentUser.m_IPAddress);
                    if (JobName.Length > 100 || Utils.IsInvalidData(JobName))
                    {
                        ActiveUserConnections.Cache.AddRestrictionIPAddr(m_CurrentUser.m_IPAddress, "Set USERID=-90");
                        m_CurrentUser.m_USERID = -90;
                        Response.End();
                    }
                    JobName = null;
                    return;
                }
                else if (JobName.Length > 20)
                {
                    // Job names of 21 to 35 characters are kept unless flagged invalid, which
                    // blocks the IP.
                    if (JobName.Length > 100 || Utils.IsInvalidData(JobName))
                    {
                        ActiveUserConnections.Cache.AddRestrictionIPAddr(m_CurrentUser.m_IPAddress, "Set USERID=-90");
                        m_CurrentUser.m_USERID = -90;
                        Response.End();
                    }
                }

                // EditMode is reset only when a Job parameter is present; "add" and "edit" turn it
                // on.
                EditMode = false;
                if (JobName != null)
                {
                    if ((JobName == "add") || (JobName == "edit"))
                    {
                        EditMode = true;
                    }
                }
            }

            if (Request["Inframe"] != null)
            {
                m_Inframe = true;
            }
            else if (Request["_9Inframe"] != null)
            {
                m_Inframe = true;
            }

            if ((temp = Request["setorderby"]) != null)
            {
                // The sort request is lowercased before the handler sees it.
                OnSortOrderChange(temp.ToLower());
            }

            // 指定窗口的菜单位置会影响下一个页面显示的菜单位置
            if ((temp = Request["_9code"]) != null)
            {
                // A "_9code" over 50 characters is logged and the method returns early. When IP
                // control is enabled, one over 100 characters or matching the tag pattern also
                // blocks the IP. Shorter codes set the menu position with handlers notified.
                if (temp.Length > 50)
                {
                    DataProcessorsBase.SaveIlegalRequests(temp, ScriptName, m_CurrentUser.m_IPAddress);
                    if (!ActiveUserList.SYSFLAG_DISABLEIPCONTROL)
                    {
                        if (temp.Length > 100 || Utils.RegexTags.IsMatch(temp))
                        {
                            ActiveUserConnections.Cache.AddRestrictionIPAddr(m_CurrentUser.m_IPAddress, "_9code too long Set USERID=-90");
                            m_CurrentUser.m_USERID = -90;
                            Response.End();
                        }
                    }
                    JobName = null;
                    return;
                }
                SetMenuPosition(temp, true);
            }
            else if ((temp = Request["_9Click"]) != null)
            {
                // The click code is split the same way as in SetMenuPosition. For example,
                // "030512edit" gives "03" for the second menu, "05" for the first menu, "12" for
                // the left menu through ConvertHexToInt64, and "edit" as the job.
                if (temp.Length >= 6)        // 只有同时发送 fid 和 sid
                {
                    HasPosition = true;
                    int i;
                    int j;

                    i = m_CurrentUser.m_FirstMenuID;
                    j = ConvertToInt32(temp.Substring(0, 2));
                    // Unlike SetMenuPosition, the first menu id is assigned even when it parses to
                    // 0 or less.
                    m_CurrentUser.m_FirstMenuID = ConvertToInt32(temp.Substring(2, 2));
                    if (m_CurrentUser.m_FirstMenuID > 0)
                    {
                        // The first-menu handler runs when the first menu changed, or when no
                        // second menu was sent.
                        if ((i != m_CurrentUser.m_FirstMenuID) || (j == 0))
                        {
                            OnClickFirstMenu();     // 参数有机会在 OnClickFirstMenu 里修正， 但 FirstMenuID 比较稳定
                        }
                    }

                    // OnChangeSecondMenu runs before the new second menu id is stored, so it still
                    // sees the old id in m_CurrentUser.
                    if (j != m_CurrentUser.m_SecondMenuID)
                    {
                        OnChangeSecondMenu();
                    }

                    // Only ids from 1 to 98 are taken from the code; otherwise the page's default
                    // second menu is used when it has one.
                    if ((j > 0) && (j < 99))
                    {
                        m_CurrentUser.m_SecondMenuID = j;
                        if (m_CurrentUser.m_SecondMenuID > 0)
                        {
                            OnClickSecondMenu();
                        }
                    }
                    else if (m_CurrentPageProperties.m_SecondMenuID > 0)
                    {
                        m_CurrentUser.m_SecondMenuID = m_CurrentPageProperties.m_SecondMenuID;
                        OnClickSecondMenu();
                    }

                    i = ConvertHexToInt64(temp.Substring(4, 2));
                    if (i > 0)
                    {
                        m_CurrentUser.m_LeftMenuID = i;
                    }

                    if (temp.Length > 6)
                    {
                        JobName = temp.Substring(6).ToLower();
                        // A job tail over 35 characters is logged, may block the IP on a tag
                        // match, and ends the reading of parameters early.
                        if (JobName.Length > 100 || JobName.Length > 35)
                        {
                            DataProcessorsBase.SaveIlegalRequests(JobName, ScriptName, m_CurrentUser.m_IPAddress);
                            if (!ActiveUserList.SYSFLAG_DISABLEIPCONTROL)
                            {
                                if (Utils.RegexTags.IsMatch(JobName))
                                {
                                    ActiveUserConnections.Cache.AddRestrictionIPAddr(m_CurrentUser.m_IPAddress, "CodeStr to long Set USERID=-90");
                                    m_CurrentUser.m_USERID = -90;
                                    Response.End();
                                }
                            }
                            JobName = null;
                            return;
                        }
                        if (JobName != null)
                        {
                            if ((JobName == "add") || (JobName == "edit"))
                            {
                                EditMode = true;
                            }
                            else
                            {
                                EditMode = false;
                            }
                        }                        
                    }
                }
            }
            else
            {
                // Without a code string, plain "sid" and "fid" parameters set the menus, and the
                // handlers are skipped on submissions.
                if (Request["sid"] != null)
                {
                    HasPosition = true;
                    m_CurrentUser.m_SecondMenuID = CommandInt("sid");
                    if (!SubmitMode && (m_CurrentUser.m_SecondMenuID > 0))
                    {
                        OnClickSecondMenu();
                    }
                }
                if (Request["fid"] != null)
                {
                    m_CurrentUser.m_FirstMenuID = CommandInt("fid");
                    if (!SubmitMode)
                    {
                        OnClickFirstMenu();
                    }
                }
            }

            if (m_CurrentPageProperties != null)
            {
                // The page's own default first menu applies only when the request gave no menu
                // position.
                if (!HasPosition)        // 当前页面检查的菜单位置优先
                {
                    if (m_CurrentPageProperties.m_FirstMenuID > 0)
                    {
                        m_CurrentUser.m_FirstMenuID = m_CurrentPageProperties.m_FirstMenuID;
                    }
                }
                // The default second menu also fills in when a position was given but left the
                // second menu unset.
                if (!HasPosition || m_CurrentUser.m_SecondMenuID < 1)
                {
                    if (m_CurrentPageProperties.m_SecondMenuID > 0)
                    {
                        m_CurrentUser.m_SecondMenuID = m_CurrentPageProperties.m_SecondMenuID;
                    }
                }
            }

            // 查询是否有当前上下文指向的数据模块
            if ((temp = Request["_9InputCtrl"]) != null)
            {
                // "_9InputCtrl" names the control module that the data set should work against.
                m_QueryRS.m_GMSModule = CurrentCtrlList[temp];
            }

            // A submission with no record id is treated as creating a new record.
            if (RecordID == 0 && SubmitMode)
            {
                AddNewRecord = true;
            }

            if (JobName == "refresh")
            {
                m_RefreshFlage = true;
            }
        }

        public bool HasExternalData()
        {
            // Group 1002 never takes external input; otherwise there must be at least one queued
            // external input item.
            if (ThisGroupID == 1002)
            {
                return false;
            }
            if (m_CurrentUser.m_WebUserSession.m_ExternalInput == null)
            {
                return false;
            }
            if (m_CurrentUser.m_WebUserSession.m_ExternalInput.Count == 0)
            {
                return false;
            }

            return true;
        }

        public virtual void PELNEDOROneInitial()
        {
            // 内部接口参考的函数定义
        }

        public virtual bool ProcessExternalInput()
        {
            return false;
        }

        /// <summary>
        /// The code is read as in the "_9Click" branch, but only positive first and left menu ids
        /// overwrite the user's values. The handlers run only when notify is set and the id
        /// actually changed. Codes shorter than 6 characters are ignored.
        /// </summary>
        public virtual void SetMenuPosition(string CodeStr, bool notify)
        {
            if (CodeStr.Length >= 6)        // 只有同时发送 fid 和 sid
            {
                HasPosition = true;
                int i;
                int j;
                int k;

                i = m_CurrentUser.m_FirstMenuID;
                j = ConvertToInt32(CodeStr.Substring(0, 2));
                k = ConvertToInt32(CodeStr.Substring(2, 2));
                if (k > 0)
                {
                    m_CurrentUser.m_FirstMenuID = k;
                }

                k = ConvertHexToInt64(CodeStr.Substring(4, 2));
                if (k > 0)
                {
                    m_CurrentUser.m_LeftMenuID = k;
                }

                if (notify && m_CurrentUser.m_FirstMenuID > 0)
                {
                    if ((i != m_CurrentUser.m_FirstMenuID) || (j == 0))
                    {
                        OnClickFirstMenu();     // 参数有机会在 OnClickFirstMenu 里修正， 但 FirstMenuID 比较稳定
                    }
                }

                if ((j > 0) && (j < 99))
                {
                    i = m_CurrentUser.m_SecondMenuID;
                    m_CurrentUser.m_SecondMenuID = j;
                    if (notify && (m_CurrentUser.m_SecondMenuID > 0 && i != m_CurrentUser.m_SecondMenuID))
                    {
                        OnClickSecondMenu();
                    }
                }
                else if (m_CurrentPageProperties.m_SecondMenuID > 0)
                {
                    i = m_CurrentUser.m_SecondMenuID;
                    m_CurrentUser.m_SecondMenuID = m_CurrentPageProperties.m_SecondMenuID;
                    if (notify && (m_CurrentUser.m_SecondMenuID > 0 && i != m_CurrentUser.m_SecondMenuID))
                    {
                        OnClickSecondMenu();
                    }
                }

                if (CodeStr.Length > 6)
                {
                    // Any text after the first 6 characters is the job; "add" and "edit" turn on
                    // edit mode, and any other job turns it off.
                    JobName = CodeStr.Substring(6).ToLower();
                    if (JobName != null)
                    {
                        if ((JobName == "add") || (JobName == "edit"))
                        {
                            EditMode = true;
                            return;
                        }
                    }
                    EditMode = false;
                }
            }
        }

        public void CheckBadRequestCount()
        {
            // Users with an OpenID are never counted or blocked here.
            if (!string.IsNullOrEmpty(m_CurrentUser.OpenID))
            {
                return;
            }

            m_WebUserSession.BadRequestCount++;

            // The count is kept per session object. For example, the 11th to 20th bad request set
            // user id -90 for this request, and the 21st also sets error code "8010" and Denied,
            // which OnInit refuses on later requests.
            if (m_WebUserSession.BadRequestCount > 20)
            {
                m_WebUserSession.m_ErrorCode = "8010";
                m_WebUserSession.Denied = true;
                m_CurrentUser.m_USERID = -90;
                AccessReport("CheckBadRequestCount IPAddress:{0}, BadRequestCount:{1}", new object[] { m_WebUserSession.IPAddress, m_WebUserSession.BadRequestCount });
                return;
            }
            if (m_WebUserSession.BadRequestCount > 10)
            {
                m_CurrentUser.m_USERID = -90;
                AccessReport("CheckBadRequestCount IPAddress:{0}, BadRequestCount:{1}", new object[] { m_WebUserSession.IPAddress, m_WebUserSession.BadRequestCount });
            }
        }

        /// <summary>
        /// Runs the page's data stage after OnInit. It returns false when verification fails, an
        /// Ajax request was handled, a submit signature is rejected or a report is printed. In
        /// every other case, including caught exceptions, it returns true.
        /// </summary>
        public virtual bool ProceduresInit(int verifylevel)
        {
            try
            {
                m_ProcessHandle.m_RequestInfo.UpdateStatus("ProceduresInit");
                m_RenderingStatus = PAGERENDERINGSTATUS.SECURITYCHECK;
                if (!VerifyUser(verifylevel))    // 调用 Login Page
                {
                    return false;
                }
                
                m_RenderingStatus = PAGERENDERINGSTATUS.DATAPREPARATION;

                if (AjaxContent != null)
                {
                    ProcessAjaxRequest();
                    return false;
                }

                // "seekto" jumps to a search result and uses its record id when one is found;
                // "SeekCount" only stores the count.
                if (Request["seekto"] != null)
                {
                    SeekCount = CommandInt("seekto");
                    int SeekResult = SeekSearchResult(SeekCount);
                    if (SeekResult > 0)
                    {
                        RecordID = SeekResult;
                    }
                }
                else if (Request["SeekCount"] != null)
                {
                    SeekCount = CommandInt("SeekCount");
                }

                if (SubmitMode)
                {
                    // SubmitID 99 takes the delete path. It needs delete permission and a valid
                    // signature, and returns without reading any other form input.
                    if (SubmitID == 99)
                    {
                        if (CanThisUserDelete() && VerifySubmitSignature(CommandLong("_9Signature")))
                        {
                            int DelRecordId = CommandInt("DelRecordId");
                            if (DelRecordId > 0)
                            {
                                OnDeleteRecord(DelRecordId);
                            }
                        }
                        return true;
                    }

                    m_SubmitSignature = CommandLong("_9Signature");
                    // A rejected signature counts as a bad request, so repeated rejections lead to
                    // the blocks in CheckBadRequestCount.
                    if (!VerifySubmitSignature(m_SubmitSignature))
                    {
                        CheckBadRequestCount();
                        return false;
                    }
                    // Input is read in order: module defaults, page defaults, then the user's own
                    // values, so later readers can override earlier ones.
                    GetModuleUserInputDefaultItems(Request.Form);
                    GetUserInputDefaultItems(Request.Form);
                    GetUserInput(Request.Form);

                    m_RenderingStatus = PAGERENDERINGSTATUS.DATAUPDATING;
                    m_ProcessHandle.m_RequestInfo.UpdateStatus("U-S-B");
                    // The handler's result is kept in m_SubmissionSucess, and the status marks
                    // around it show on the request record while it runs.
                    m_SubmissionSucess = OnUserSubmit();     // 处理提交表单的函数
                    m_ProcessHandle.m_RequestInfo.UpdateStatus("U-S-E");
                    ReloadPageOnPostback();
                }
                else if (HasExternalData())
                {
                    ProcessExternalInput();
                }
                else if (CanThisUserDelete() && IsJob("Delete"))      // 作业是删除记录
                {
                    int DelRecordId = CommandInt("DelRecordId");
                    if (DelRecordId > 0)
                    {
                        OnDeleteRecord(DelRecordId);
                    }
                }
                else if (IsJob("edit"))
                {
                    if (RecordID > 0)
                    {
                        OnOpenRecord(RecordID);            // 作业是编辑修改记录	
                    }
                    EditMode = true;
                }

                // Printing ends processing with false; the download and initial jobs fall through
                // and return true.
                if (IsJob("print"))
                {
                    PrintCurrentReport();
                    return false;
                }

                if (IsJob("downloadutf8"))
                {
                    DownloadCurrentUTF8Report();
                }
                else if (IsJob("download"))
                {
                    DownloadCurrentReport();
                }
                else if (IsJob("downloadzip"))
                {
                    DownloadCurrentZipReport();
                }
                else if (IsJob("initial"))
                {
                    PELNEDOROneInitial();
                }
                else if (IsJob("add"))
                {
                    RecordID = 0 ;
                    EditMode = true;
                }
            }
            catch (ScriptException e)
            {
                RuntimeInfoWriter.RuntimeReport(e);
            }
            catch(System.Threading.ThreadAbortException)
            {
            }
            catch (System.Exception ex)
            {
                DumpError(ex);
            }
            // Every path that reaches here, including after an update or a caught exception,
            // leaves the status at data preparation.
            m_RenderingStatus = PAGERENDERINGSTATUS.DATAPREPARATION;
            return true;
        }

        public virtual void ReloadPageOnPostback()
        {
            // 继承类实现, 目的是为提交处理后重新读取更新的数据
        }

        public virtual bool VerifySubmitSignature(long Signature)
        {
            // The default accepts every signature; derived pages supply the real check.
            return true;
        }

        public virtual void PrintCurrentReport()
        {
        }

        public virtual void DownloadCurrentReport()
        {
        }

        public virtual void DownloadCurrentUTF8Report()
        {
        }

        public virtual void DownloadCurrentZipReport()
        {
        }


        public string PageURL
        {
            get
            {
                return Request.Url.Scheme + "://" + Request.Url.Host + Request.RawUrl;
            }
        }

        public void ProceduresInit()
        {
            ProceduresInit(0);
        }

        public void SetSessionCookies(string name, string val)
        {
            // No expiry is set, so the browser keeps this cookie only for its session.
            HttpCookie cookie = new HttpCookie(name, val);
            Response.Cookies.Add(cookie);
        }

        public void SetCookies(string name, string val)
        {
            HttpCookie cookie = new HttpCookie(name, val);
            // An empty value gets yesterday's expiry, which makes the browser delete the cookie;
            // any other value expires at CookiesExpires.
            if (string.IsNullOrEmpty(val))
            {
                cookie.Expires = DateTime.Now.AddDays(-1);
            }
            else
            {
                cookie.Expires = WebPageLib.CookiesExpires;
            }
            Response.Cookies.Add(cookie);
        }

        public void SetPageSize(int size, int menuwidth)
        {
            // Writes static fields shared by all pages. Sizes up to 100 become percentages, such
            // as 80 giving "80%", and leave SIZE_PAGE unchanged; for example, 1000 with a 200 menu
            // gives "1000" and "800".
            if (size <= 100)
            {
                ActiveUserList.SIZE_SCR = size.ToString() + "%";
            }
            else
            {
                ActiveUserList.SIZE_SCR = size.ToString() ;
                ActiveUserList.SIZE_PAGE = (size - menuwidth).ToString();
            }
        }

        #region 变量设置
        public virtual bool CheckReferer()
        {
            // The default accepts every referer.
            return true;
        }

        public virtual void ClearList()
        {
            m_QueryRS.Clear();
        }

        public virtual void GetPersonalSetting()
        {
        }

        public virtual bool GetUserProfileInfo(int id, bool verify)
        {
            return false;
        }

        public virtual void InitializeUser()
        {

        }

        public int CurrentFolderID
        {
            get
            {
                try
                {
                    // The id is looked up once while m_FolderID is negative; the base GetFolderID
                    // gives 0, which is then cached. An exception gives 0 without caching.
                    if (m_FolderID < 0)
                    {
                        m_FolderID = GetFolderID(GetSubFolder());
                    }
                    return m_FolderID;
                }
                catch (System.Exception ex)
                {
                    DumpError(ex);
                }
                return 0;
            }
        }

        public virtual int GetFolderID(string name)
        {
            return 0;
        }


        #endregion

        #region 应用函数
        public string PostDateTime(DateTime post)
        {
            System.Text.StringBuilder t = new System.Text.StringBuilder();
            t.Append(post.ToString(ConstLabel.GetLabel(ConstLabel.LABEL.SHORTDATETIMEFMT)));
            // When a second location is set, the ChinaDateTime conversion of the time is added in
            // parentheses in the simple format.
            if (ActiveUserList.m_Application.m_SecondLocation != 0)
            {
                DateTime elibjapantime;
                elibjapantime = ChinaDateTime(post);
                t.Append(" (");
                t.Append(elibjapantime.ToString(ConstLabel.GetLabel(ConstLabel.LABEL.SIMPLEDATETIMEFMT)));
                t.Append(")");
            }
            return t.ToString();
        }

        public DateTime GetRecordCreateTime(String table, int recordid)
        {
            // The table name and record id are placed straight into the SQL text, and the single
            // CreateTime value is read through the application.
            System.Text.StringBuilder commandstr = new System.Text.StringBuilder("SELECT CreateTime FROM ");
            commandstr.Append(table);
            commandstr.Append(" WHERE RecordID=");
            commandstr.Append(recordid);

            return ActiveUserList.m_Application.GetSingleColumnDataDateTime(commandstr.ToString());
        }

        public bool VerifyDomainName(String Domain)
        {
            // Names under 4 characters are refused. With no domain type list, or one of fewer than
            // 2 entries, any longer name is accepted.
            if (Domain.Length < 4)    // 1.cn
            {
                return false;
            }          
            if (ActiveUserList.m_Application.m_DomainType == null || ActiveUserList.m_Application.m_DomainType.Length < 2)
            {
                return true; 
            }
            {
                // Any dot-separated label may match, not only the last one. For example, with "cn"
                // in the list, "mail.example.cn" passes and "mail.example.org" fails.
                string[] parts = Domain.Split(new Char[] { '.' });
                if (parts.Length < 2)
                {
                    return false;
                }
                for (int i = 0; i < parts.Length; i++)
                {
                    string temp = parts[i].ToLower();
                    for (int j = 0; j < ActiveUserList.m_Application.m_DomainType.Length; j++)
                    {
                        if (ActiveUserList.m_Application.m_DomainType[j] == temp)
                        {
                            return true;
                        }
                    }
                }
       
                return false;
            }
        }

        public virtual bool VerifyEmailAddr(string EmailAddr)
        {
            if (EmailAddr.Length < 5)    // x@a.cn
            {
                return false;
            }

            // Several addresses may be separated by ';', and one bad entry rejects the whole
            // string. A trailing ';' leaves an empty entry, which fails the '@' check.
            string[] addrarray = EmailAddr.Split(new Char[] { ';' });
            if (addrarray.Length < 1)
            {
                return false;
            }
            for (int k = 0; k < addrarray.Length; k++ )
            {
                string[] parts = addrarray[k].Split(new Char[] { '@' });
                if (parts.Length != 2)
                {
                    return false;
                }

                string uid = parts[0];
                string domain = parts[1];
                if (uid.Length < 1)
                {
                    return false;
                }
                if (domain.Length < 5)
                {
                    return false;
                }
                if (!VerifyDomainName(domain))
                {
                    return false;
                }
            }
            return true;
        }
        #endregion

    }


}
