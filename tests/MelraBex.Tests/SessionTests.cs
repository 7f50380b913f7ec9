using System;
using System.Data.SqlClient;
using System.IO;
using System.Reflection;
using System.Web;
using System.Web.Hosting;
using System.Web.SessionState;
using MelraBex;
using Xunit;

namespace MelraBex.Tests
{
    // login, session resume, logout; online users and sessions: ActiveUserConnections (the cache of UserSessionData by
    // session id), UserSessionData (a UserSessionBase per folder), the login cookie <AppName>, the UserSessionId cookie,
    // Session_End of Global.asax, and table UserSessionData on the SQL Server stand-in
    [Collection("SqlServer")]
    public class SessionTests : SiteDatabaseTests, IClassFixture<AppFixture>
    {
        // a site page: its user profile hook knows reader 31; a saved-session hook may name a user
        public class LoginPage : WebPageLib
        {
            public UserSession Saved;
            public void Init() { OnInit(EventArgs.Empty); }
            public override UserSession GetUserPreviouSession() { return Saved; }
            public override bool GetUserProfileInfo(int id, bool verify)
            {
                if (id != 31) return false;
                m_CurrentUser.m_USERID = id;
                m_CurrentUser.m_FullName = verify ? "Reader 31" : "Reader 31 (saved)";
                return true;
            }
        }

        // a browser: its address and its cookies
        class Browser : SimpleWorkerRequest
        {
            readonly string cookies, address;
            public Browser(string page, string query, string cookies, string address)
                : base(page, query, TextWriter.Null)     // in the site root (.appVPath/.appPath)
            {
                this.cookies = cookies;
                this.address = address;
            }
            public override string GetRemoteAddress() { return address; }
            public override string GetKnownRequestHeader(int index)
            {
                return index == HeaderCookie ? cookies : base.GetKnownRequestHeader(index);
            }
        }

        private readonly SqlServerFixture Sql;
        private readonly string ipdb, siteLogs, logs = Path.Combine(Path.GetTempPath(), "melrabex-session-" + Guid.NewGuid().ToString("N")) + "/";
        private readonly bool permanent = ActiveUserList.SYSFLAG_PERMANENTSESSION, resume = ActiveUserList.SYSFLAG_SESSIONRESUME;
        private readonly int initialize;
        private readonly object appVPath = AppDomain.CurrentDomain.GetData(".appVPath"), appPath = AppDomain.CurrentDomain.GetData(".appPath");
        private readonly DateTime initialized;

        public SessionTests(AppFixture app, SqlServerFixture sql) : base(app, sql)
        {
            Sql = sql;
            ipdb = App.m_IPDBConnection;
            siteLogs = DataProcessorsBase._staticWorkingDir;
            Directory.CreateDirectory(logs);
            Assert.True(App.SetAppValue("logfilespath", logs));
            // what CheckRuntimePersistentObjects leaves once the start has run (its threads are not needed here)
            initialize = App.m_Initialize;
            initialized = App.Initialized;
            App.m_Initialize = 1;
            App.Initialized = DateTime.Now;
            AppDomain.CurrentDomain.SetData(".appVPath", "/");     // the site root, for the web.config look-ups of HttpCookie
            AppDomain.CurrentDomain.SetData(".appPath", logs);
        }

        public override void Dispose()
        {
            HttpContext.Current = null;
            App.m_Initialize = initialize;
            App.Initialized = initialized;
            AppDomain.CurrentDomain.SetData(".appVPath", appVPath);
            AppDomain.CurrentDomain.SetData(".appPath", appPath);
            ActiveUserList.SYSFLAG_PERMANENTSESSION = permanent;
            ActiveUserList.SYSFLAG_SESSIONRESUME = resume;
            App.m_IPDBConnection = ipdb;
            base.Dispose();
            App.SetAppValue("logfilespath", siteLogs);
            Directory.Delete(logs, true);
        }

        static string NewId() { return "s" + Guid.NewGuid().ToString("N").Substring(0, 23); }

        static HttpContext Context(string sessionId, string cookies, string address = "10.9.8.7", string query = "")
        {
            HttpContext context = new HttpContext(new Browser("Session.aspx", query, cookies, address));
            SessionStateUtility.AddHttpSessionStateToContext(context, new HttpSessionStateContainer(sessionId,
                new SessionStateItemCollection(), new HttpStaticObjectsCollection(), 20, true, HttpCookieMode.UseCookies, SessionStateMode.InProc, false));
            return context;
        }

        // a request of the browser session sessionId, with its cookies
        static T Open<T>(T page, string sessionId, string cookies, string address = "10.9.8.7", string query = "") where T : System.Web.UI.Page
        {
            HttpContext context = Context(sessionId, cookies, address, query);
            HttpContext.Current = context;
            typeof(System.Web.UI.Page).GetMethod("SetContext", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(page, new object[] { context });
            return page;
        }

        internal static LoginPage Request(string sessionId, string cookies = null, string address = "10.9.8.7")
        {
            HttpContext.Current = null;     // Page's constructor reads web.config for the current request
            LoginPage page = Open(new LoginPage(), sessionId, cookies, address);
            page.Init();
            return page;
        }

        int Rows(string sessionId)
        {
            using (SqlConnection conn = new SqlConnection(Sql.ConnectionString))
            using (SqlCommand cmd = new SqlCommand("SELECT COUNT(*) FROM UserSessionData WHERE SessionID=@s", conn))
            {
                cmd.Parameters.AddWithValue("@s", sessionId);
                conn.Open();
                return Convert.ToInt32(cmd.ExecuteScalar());
            }
        }

        // a request creates the session's UserSessionData and a guest of its folder; a login is kept by the next request
        // of the same session; a new browser session comes back by the login cookie; the session is saved, reloaded after a
        // restart, resumed with its Login flag; logout clears it and its cookies; Session_End closes its users
        [Fact]
        public void LoginIsKeptResumedSavedReloadedAndEnded()
        {
            ActiveUserList.SYSFLAG_PERMANENTSESSION = false;
            ActiveUserList.SYSFLAG_SESSIONRESUME = true;
            string first = NewId();
            LoginPage page = Request(first);
            UserSessionData data = page.m_WebUserSession;
            Assert.Same(data, ActiveUserConnections.Cache.GetExistingCacheObject(first));
            Assert.Equal("10.9.8.7", data.IPAddress);
            Assert.Equal(-1, page.m_CurrentUser.m_USERID);      // a guest: no login cookie yet

            // the site's login form takes reader 31 and saves the login cookie
            Assert.True(page.GetUserProfileInfo(31, true));
            page.m_CurrentUser.m_Login = true;
            page.SaveUserLoginSessionData();
            string key = page.Response.Cookies[App.m_AppName].Value;
            Assert.Equal(31, new UserAccessKey(key).UserRecordID);

            LoginPage next = Request(first);
            Assert.Same(data, next.m_WebUserSession);
            Assert.Same(page.m_CurrentUser, next.m_CurrentUser);
            Assert.Equal(31, next.CurrentUserID);

            // the browser comes back in a new session with the login cookie
            string second = NewId();
            LoginPage back = Request(second, App.m_AppName + "=" + key);
            UserSessionData resumed = back.m_WebUserSession;
            Assert.NotSame(data, resumed);
            Assert.Equal(31, back.m_CurrentUser.m_USERID);
            Assert.Equal("Reader 31", resumed.FullName);
            Assert.False(back.m_CurrentUser.m_NeedPassword);
            Assert.True(resumed.Updated);
            Assert.Same(back.m_CurrentUser, resumed.CurrentSession);
            Assert.True(resumed.ExpiresTime > DateTime.Now.AddHours(UserSessionData.MaxUserSessionTimeout - 1));

            // saved, and loaded again after a restart of the site
            resumed.MasterUserID = 31;
            resumed.SessionUserData = new FormDataList();
            resumed.SessionUserData.AddItem("Login", true);
            App.SaveUserSessionDataToDatabase(resumed);
            Assert.Equal(1, Rows(second));
            ActiveUserConnections.Cache.RemoveCache(second);
            Assert.Null(ActiveUserConnections.Cache.GetExistingCacheObject(second));
            ActiveUserConnections.Cache.BuildUserSessionDataList();
            UserSessionData loaded = ActiveUserConnections.Cache.GetExistingCacheObject(second);
            Assert.Equal(31, loaded.MasterUserID);
            Assert.Equal("10.9.8.7", loaded.IPAddress);

            LoginPage again = Request(second, App.m_AppName + "=" + key);
            Assert.Same(loaded, again.m_WebUserSession);
            Assert.Equal(31, again.m_CurrentUser.m_USERID);
            Assert.True(again.m_CurrentUser.m_Login);           // from the saved session data

            // logout: the session's users go, the login and UserSessionId cookies expire
            again.UserLogout();
            Assert.Equal(0, loaded.SessionCount);
            Assert.Equal(0, loaded.MasterUserID);
            Assert.True(again.Response.Cookies[App.m_AppName].Expires < DateTime.Now);
            Assert.True(again.Response.Cookies["UserSessionId"].Expires < DateTime.Now);

            // Global.asax Session_End of the first session (no request): its user is closed
            HttpContext.Current = null;
            Assert.Equal(1, data.SessionCount);
            ActiveUserConnections.Cache.IISSessionEnd(first);
            Assert.Equal(0, data.SessionCount);
        }
        // GetUserSessionID / BuildUserSessionID: with SYSFLAG_PERMANENTSESSION the UserSessionId cookie names the session
        // (set from the ASP.NET session id when missing), a long cookie with a quote is refused; without the flag the
        // cookie is ignored. GetCurrentUserSession finds the user of the request's folder in that session.
        [Fact]
        public void PermanentSessionCookieNamesTheUserSession()
        {
            string sid = NewId(), perm = NewId();
            ActiveUserList.SYSFLAG_PERMANENTSESSION = true;
            System.Web.UI.Page plain = Open(new System.Web.UI.Page(), sid, "UserSessionId=" + perm);
            HttpContext.Current.Items["FolderName"] = "Branch";
            UserSessionBase user = ActiveUserConnections.GetCurrentUserSession(plain);
            Assert.Same(ActiveUserConnections.Cache.GetExistingCacheObject(perm).GetExistingSession("branch"), user);
            Assert.Null(ActiveUserConnections.Cache.GetExistingCacheObject(sid));

            plain = Open(new System.Web.UI.Page(), sid, null);
            Assert.Equal(sid, ActiveUserConnections.GetUserSessionID(plain));
            Assert.Equal(sid, plain.Response.Cookies["UserSessionId"].Value);

            string forged = "x' or 1=1 --" + new string('a', 40);
            Assert.Equal(sid, ActiveUserConnections.GetUserSessionID(Open(new System.Web.UI.Page(), sid, "UserSessionId=" + forged)));
            Assert.Equal(sid, Request(sid, "UserSessionId=" + forged).UserSessionID);
            Assert.Equal(perm, Request(sid, "UserSessionId=" + perm).UserSessionID);

            ActiveUserList.SYSFLAG_PERMANENTSESSION = false;
            Assert.Equal(sid, ActiveUserConnections.GetUserSessionID(Open(new System.Web.UI.Page(), sid, "UserSessionId=" + perm)));
            Assert.Equal(sid, Request(sid, "UserSessionId=" + perm).UserSessionID);
        }

        // Session_End during a request (Session.Abandon): the UserSessionId cookie's user session is closed, not the one of
        // the ended ASP.NET session id; a cookie naming no session falls back to the session id
        [Fact]
        public void SessionEndClosesTheCookieSessionBeforeTheSessionId()
        {
            string sid = NewId(), perm = NewId();
            UserSessionData byId = ActiveUserConnections.Cache.CreateCacheObject(sid);
            UserSessionData byCookie = ActiveUserConnections.Cache.CreateCacheObject(perm);
            byId.GetUserSession("/");
            byCookie.GetUserSession("/");
            byCookie.GetUserSession("branch");
            int cookieCount = ActiveUserConnections.Cache.CloseUserSessionByCookie, idCount = ActiveUserConnections.Cache.CloseUserSessionByID;

            HttpContext.Current = Context(sid, "UserSessionId=" + perm);
            ActiveUserConnections.Cache.IISSessionEnd(sid);
            Assert.Equal(0, byCookie.SessionCount);
            Assert.Equal(1, byId.SessionCount);
            Assert.Equal(cookieCount + 1, ActiveUserConnections.Cache.CloseUserSessionByCookie);

            HttpContext.Current = Context(sid, "UserSessionId=" + NewId());
            ActiveUserConnections.Cache.IISSessionEnd(sid);
            Assert.Equal(0, byId.SessionCount);
            Assert.Equal(idCount + 1, ActiveUserConnections.Cache.CloseUserSessionByID);
        }

        // RestorePreviouSsession: no resume without SYSFLAG_SESSIONRESUME; an expired login cookie logs out (cookies
        // cleared); the site's saved-session hook restores without the flag; a resumed user from an address denied at
        // control 50 or more is marked -99 (denied on the next request)
        [Fact]
        public void SessionResumeNeedsTheFlagAFreshKeyAndAnAllowedAddress()
        {
            string login = App.m_AppName + "=" + new UserAccessKey(UserSessionBase.GetLoginIDFromUserID(31).ToString(), "", DateTime.Now.AddHours(1)).AccessKey;
            ActiveUserList.SYSFLAG_SESSIONRESUME = false;
            Assert.Equal(-1, Request(NewId(), login).m_CurrentUser.m_USERID);

            ActiveUserList.SYSFLAG_SESSIONRESUME = true;
            string expired = App.m_AppName + "=" + new UserAccessKey(UserSessionBase.GetLoginIDFromUserID(31).ToString(), "", DateTime.Now.AddHours(-1)).AccessKey;
            LoginPage page = Request(NewId(), expired);
            Assert.Equal(-1, page.m_CurrentUser.m_USERID);
            Assert.True(page.Response.Cookies[App.m_AppName].Expires < DateTime.Now);

            ActiveUserList.SYSFLAG_SESSIONRESUME = false;
            HttpContext.Current = null;
            page = Open(new LoginPage { Saved = new UserSession { UserID = 31 } }, NewId(), null);
            page.Init();
            Assert.Equal(31, page.m_CurrentUser.m_USERID);
            Assert.Equal("Reader 31 (saved)", page.m_CurrentUser.m_FullName);
            Assert.False(page.m_CurrentUser.m_NeedPassword);

            ActiveUserList.SYSFLAG_SESSIONRESUME = true;
            App.m_IPDBConnection = "Data Source=127.0.0.1,9;Initial Catalog=IPDB;Connect Timeout=1";
            App.m_IPAddressList["10.9.7.5"] = new IPAccessCtrl("10.9.7.5", 50);
            try
            {
                page = Request(NewId(), login, "10.9.7.5");
                Assert.Equal(-99, page.m_CurrentUser.m_USERID);
                Assert.True(page.m_CurrentUser.m_NeedPassword);
            }
            finally
            {
                App.m_IPAddressList.Remove("10.9.7.5");
            }
        }

        // SaveUserSessionDataToDatabase / BuildUserSessionDataList: a developer session is stored as Status 99 and comes back
        // as m_Dev with Status 0; a second save updates its row; the reload gives two more hours and skips expired rows
        [Fact]
        public void SavedSessionsReloadWithTheirDeveloperFlagUnlessExpired()
        {
            string dev = NewId(), old = NewId();
            UserSessionData session = new UserSessionData(dev) { IPAddress = "10.9.6.1", MasterUserID = 7, MasterGroupID = 3, TypeID = 2, Status = 5 };
            session.ExpiresTime = DateTime.Now.AddHours(1);
            session.SessionUserData = new FormDataList();
            session.SetDebugUser();
            App.SaveUserSessionDataToDatabase(session);
            session.MasterUserID = 8;
            App.SaveUserSessionDataToDatabase(session);
            Assert.Equal(1, Rows(dev));
            UserSessionData gone = new UserSessionData(old) { IPAddress = "10.9.6.2", MasterUserID = 9 };
            gone.ExpiresTime = DateTime.Now.AddHours(-1);
            gone.SessionUserData = new FormDataList();
            App.SaveUserSessionDataToDatabase(gone);
            Assert.Equal(1, Rows(old));

            ActiveUserConnections.Cache.BuildUserSessionDataList();
            UserSessionData loaded = ActiveUserConnections.Cache.GetExistingCacheObject(dev);
            Assert.NotSame(session, loaded);
            Assert.True(loaded.m_Dev);
            Assert.Equal(0, loaded.Status);
            Assert.Equal(8, loaded.MasterUserID);
            Assert.Equal(3, loaded.MasterGroupID);
            Assert.Equal(2, loaded.TypeID);
            Assert.InRange((loaded.ExpiresTime - session.ExpiresTime).TotalMinutes, 119, 121);
            Assert.Null(ActiveUserConnections.Cache.GetExistingCacheObject(old));
        }
    }
}

