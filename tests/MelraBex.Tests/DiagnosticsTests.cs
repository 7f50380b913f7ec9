using System;
using System.IO;
using System.Reflection;
using System.Web;
using System.Web.Hosting;
using System.Web.SessionState;
using MelraBex;
using Xunit;

namespace MelraBex.Tests
{
    // diagnostics and logging: request tracking (RequestInfo ring, health check), error and runtime logs,
    // the admin console text, request histories. The log folder is the site's logfilespath setting.
    [Collection("SqlServer")]
    public class DiagnosticsTests : SiteDatabaseTests, IClassFixture<AppFixture>
    {
        // a page as the site derives it; the test enters through the page events ASP.NET calls
        public class TrackedPage : WebPageLib
        {
            public void Init() { OnInit(EventArgs.Empty); }
            public void Unload() { OnUnload(EventArgs.Empty); }
        }

        private readonly string siteLogs, logs = Path.Combine(Path.GetTempPath(), "melrabex-diag-" + Guid.NewGuid().ToString("N")) + "/";
        private readonly int maxUnfinished = ActiveUserList.MAXUNFINISHEDREQUESTED;

        public DiagnosticsTests(AppFixture app, SqlServerFixture sql) : base(app, sql)
        {
            siteLogs = DataProcessorsBase._staticWorkingDir;
            Directory.CreateDirectory(logs);
            Assert.True(App.SetAppValue("logfilespath", logs));
        }

        public override void Dispose()
        {
            HttpContext.Current = null;
            ActiveUserList.MAXUNFINISHEDREQUESTED = maxUnfinished;
            base.Dispose();
            App.SetAppValue("logfilespath", siteLogs);
            Directory.Delete(logs, true);
        }

        // a browser's GET of the page, with a session
        static TrackedPage Open(string page, string query)
        {
            HttpContext.Current = null;     // Page's constructor reads web.config for the current request
            TrackedPage p = new TrackedPage();
            HttpContext context = new HttpContext(new SimpleWorkerRequest("/", Path.GetTempPath(), page, query, TextWriter.Null));
            SessionStateUtility.AddHttpSessionStateToContext(context, new HttpSessionStateContainer("diag-" + Guid.NewGuid().ToString("N"),
                new SessionStateItemCollection(), new HttpStaticObjectsCollection(), 20, true, HttpCookieMode.UseCookies, SessionStateMode.InProc, false));
            HttpContext.Current = context;
            typeof(System.Web.UI.Page).GetMethod("SetContext", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(p, new object[] { context });
            return p;
        }

        string Log(string name)
        {
            return File.Exists(logs + name) ? File.ReadAllText(logs + name) : "";
        }

        // the request ring as OnInit/OnUnload use it: the request enters the ring at OnInit, is listed by the health check
        // while it is unfinished, and drops out of the list once OnUnload completes it
        [Fact]
        public void RequestIsTrackedFromOnInitToOnUnload()
        {
            int requests = RequestInfo.m_RequestCount, responses = RequestInfo.m_ResponseCount;
            TrackedPage page = Open("Diag.aspx", "trace=" + Guid.NewGuid().ToString("N"));
            page.Init();
            RequestInfo r = page.m_ProcessHandle.m_RequestInfo;
            Assert.Same(r, RequestInfo.RquestList[r.Index]);
            Assert.Equal(page.Request.RawUrl, r.URL);
            Assert.Equal(page.Session.SessionID, r.SessionID);
            Assert.Equal(requests + 1, RequestInfo.m_RequestCount);
            Assert.Equal(DateTime.MinValue, r.End);

            // more unfinished requests than allowed: the health check lists the unfinished ones in DebugInfo.log
            ActiveUserList.MAXUNFINISHEDREQUESTED = RequestInfo.PendingRequest - 1;
            App.m_SystemHealthErrorReportCount = 0;
            App.SystemHealthCheck();
            Assert.Contains("URL: " + r.URL + ", Elapsed:", Log("DebugInfo.log"));

            page.Unload();
            Assert.Equal(responses + 1, RequestInfo.m_ResponseCount);
            Assert.Contains("-END", r.Status);   // the page-cleanup queue may add ",PageCompleted" after it
            Assert.True(r.TimeSpan >= 0);
            Assert.NotEqual(DateTime.MinValue, r.End);

            // at most five reports in a row; a healthy check starts the count again
            File.Delete(logs + "DebugInfo.log");
            ActiveUserList.MAXUNFINISHEDREQUESTED = RequestInfo.PendingRequest - 1;
            App.m_SystemHealthErrorReportCount = 0;
            App.SystemHealthCheck();
            Assert.DoesNotContain(r.URL, Log("DebugInfo.log"));
            for (int i = 0; i < 6; i++)
                App.SystemHealthCheck();
            Assert.Equal(5, App.m_SystemHealthErrorReportCount);
            ActiveUserList.MAXUNFINISHEDREQUESTED = RequestInfo.PendingRequest;
            App.SystemHealthCheck();
            Assert.Equal(0, App.m_SystemHealthErrorReportCount);
        }

        // the ring of 10,000: the index wraps to 0, a slot whose request is unfinished is passed over (and
        // counted as an overlap), a finished one is taken again
        [Fact]
        public void RingWrapsAndPassesOverUnfinishedSlots()
        {
            RequestInfo[] saved = { RequestInfo.RquestList[9999], RequestInfo.RquestList[0], RequestInfo.RquestList[1], RequestInfo.RquestList[2] };
            int index = RequestInfo.RequestIndex;
            try
            {
                RequestInfo unfinished = new RequestInfo("/busy.aspx");
                RequestInfo finished = new RequestInfo("/done.aspx");
                finished.Completed();
                RequestInfo.RquestList[0] = unfinished;
                RequestInfo.RquestList[1] = finished;
                RequestInfo.RquestList[9999] = null;
                int overlaps = RequestInfo.OverlapCount;

                RequestInfo.RequestIndex = 9998;
                Assert.Equal(9999, RequestInfo.RequestStart("/a.aspx").Index);
                RequestInfo b = RequestInfo.RequestStart("/b.aspx");
                Assert.Equal(1, b.Index);
                Assert.Same(b, RequestInfo.RquestList[1]);
                Assert.Same(unfinished, RequestInfo.RquestList[0]);
                Assert.Equal(overlaps + 1, RequestInfo.OverlapCount);
            }
            finally
            {
                RequestInfo.RequestIndex = index;
                RequestInfo.RquestList[9999] = saved[0];
                RequestInfo.RquestList[0] = saved[1];
                RequestInfo.RquestList[1] = saved[2];
                RequestInfo.RquestList[2] = saved[3];
            }
        }

        // a page's DumpError goes to RuntimeError.log with the exception, its type and the page's URL;
        // "Collection was modified" errors are dropped; RuntimeReport goes to RuntimeReport.log; a performance history
        // is a row of the stored procedure CreatePerformanceHistory
        [Fact]
        public void PageErrorsAndReportsGoToTheirLogs()
        {
            TrackedPage page = Open("Diag.aspx", "err=1");
            page.Init();
            page.DumpError(new ApplicationException("diag failure"));
            string errors = Log("RuntimeError.log");
            Assert.Contains("diag failure[ApplicationException]", errors);
            Assert.Contains("/Diag.aspx?err=1", errors);

            page.DumpError(new InvalidOperationException("Collection was modified; enumeration operation may not execute."), "diag");
            Assert.DoesNotContain("Collection was modified", Log("RuntimeError.log"));

            page.RuntimeReport("diag report {0}", 42);
            Assert.Contains("diag report 42", Log("RuntimeReport.log"));
            page.Unload();

            RuntimeInfoWriter.CreatePerformanceHistory("Reindex", new DateTime(2024, 5, 6, 7, 8, 9), 12, "{0} rows", 12);
            Assert.Equal("12 rows", BzObject.SQLGetStringValue("SELECT Notes FROM PerformanceHistory WITH(NOLOCK) WHERE Name=N'Reindex' AND ProcessCnt=12 AND StartTime='2024-05-06 07:08:09'"));
            // a data-layer error (an offline download from a server that is not there) goes to the same folder
            HttpContext.Current = null;     // the download's SOAP proxy reads the configuration of the current request
            Assert.Null(new DownloadFormData { LogServer = "http://127.0.0.1:1/LogFilesTransfer.aspx?date=" }.GetRemoteFormDataSets(null, "SELECT 1"));
            Assert.Contains("[WebException]", Log("RuntimeError.log"));
        }

        // the admin console: the system info shows the request ring, the log folder, the expiry state and the session,
        // and the connection strings without their passwords
        [Fact]
        public void AdminConsoleShowsTheSystemAndTheSession()
        {
            TrackedPage page = Open("Diag.aspx", "");
            page.Init();
            page.m_QueryRS = page.CreatePageDataSet();     // OnInit stops before this (uninitialised app, expiry gate)
            string mail = App.m_MailConnection;
            App.m_MailConnection = "Data Source=db1;User ID=sa;Password=s3cret";
            string info = page.GetCurrentSystemInternalInfo();
            App.m_MailConnection = mail;
            Assert.Contains("m_MailConnection=Data Source=db1;User ID=sa;Password=******<br>", info);
            Assert.DoesNotContain("s3cret", info);
            Assert.Contains(string.Format("REQUESTINFO RequestIndex={0}, OverlapCount={1}<br>", RequestInfo.RequestIndex, RequestInfo.OverlapCount), info);
            Assert.Contains("日志目录=" + logs + "<br>", info);
            Assert.Contains("SYSTEMEXPIRES=" + (ActiveUserList.m_Application.SystemExpires ? "YES" : "NO") + "<br>", info);
            Assert.Contains("SessionID=" + page.Session.SessionID + "<br>", info);

            page.Unload();
        }

        // histories: a RequestHistory keeps its last `maxstore` entries (trimmed once a quarter more have come)
        // and shows the newest `maxdisplay`, newest first
        [Fact]
        public void RequestHistoryKeepsAndShowsOnlyItsLimits()
        {
            RequestHistory history = new RequestHistory("diag", 4, 2);
            for (int i = 1; i <= 4; i++)
                history.BuildRequestHistory(100 + i, "entry-{0}", i);
            Assert.Equal(4, history.Count);
            history.BuildRequestHistory(105, "entry-{0}", 5);
            Assert.Equal(4, history.Count);
            string shown = history.History;
            Assert.Contains("RID: 105): ", shown);
            Assert.DoesNotContain("entry-1", shown);
            Assert.DoesNotContain("entry-3", shown);
            Assert.True(shown.IndexOf("entry-5") < shown.IndexOf("entry-4"));
        }
    }
}
