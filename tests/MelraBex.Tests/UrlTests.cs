using System;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Web;
using System.Web.Hosting;
using MelraBex;
using Xunit;

namespace MelraBex.Tests
{
    // URL front controller: SiteAccessControl.ApplicationBeginRequest through URLCheckingModuleDirectPage
    [Collection("Application")]
    public class UrlTests
    {
        private readonly ActiveUserList App;

        public UrlTests(AppFixture fixture)
        {
            App = fixture.App;
        }

        // a request for a path as the web server hands it on: the whole path is the file path, with no path info
        class Get : SimpleWorkerRequest
        {
            readonly string path;
            public Get(string page) : base("/", Path.GetTempPath(), page, "", TextWriter.Null) { path = "/" + page; }
            public override string GetFilePath() { return path; }
            public override string GetUriPath() { return path; }
            public override string GetPathInfo() { return ""; }
        }

        // one request through the module as the pipeline runs it: Init hooks BeginRequest, the application raises it
        static HttpContext Send(string path)
        {
            object appVPath = AppDomain.CurrentDomain.GetData(".appVPath");
            AppDomain.CurrentDomain.SetData(".appVPath", "/");     // the site root, for the app-relative path
            HttpContext context = new HttpContext(new Get(path));
            HttpContext.Current = context;
            try
            {
                HttpApplication app = new HttpApplication();
                context.ApplicationInstance = app;
                new URLCheckingModuleDirectPage().Init(app);
                EventHandlerList events = (EventHandlerList)typeof(HttpApplication).GetProperty("Events", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(app);
                object key = typeof(HttpApplication).GetField("BeginRequestEvent", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
                typeof(HttpContext).GetMethod("BeginTimeoutPossible", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(context, null);   // so Response.End() aborts the thread
                ((EventHandler)events[key])(app, EventArgs.Empty);
            }
            finally
            {
                HttpContext.Current = null;
                AppDomain.CurrentDomain.SetData(".appVPath", appVPath);
            }
            return context;
        }

        static string Token(处理分类 type, int library)
        {
            PageAttribute page = new PageAttribute(JAAXPAGE.HOME);
            page.ObjectID = 42;
            page.LibraryID = library;
            page.ResponeType = type;
            return page.BuildPageID(AJAXJOB.JobIDEdit);
        }

        static string Where(HttpContext c)
        {
            return c.Request.Url.PathAndQuery + " [" + c.Items["FolderName"] + "] " + c.Response.RedirectLocation;
        }

        [Fact]
        public void TokenUrlsGoToThePageTheirResponseTypeNames()
        {
            string ajax = Token(0, 0), image = Token(处理分类.图像, 0), wechat = Token(处理分类.微信, 0), download = Token(处理分类.下载, 0);

            // in the site root: the page by response type; an AJAX token with a library goes to that library's folder
            Assert.Equal("/AjaxPanel.aspx [] ", Where(Send(ajax)));
            Assert.Equal("/7/AjaxPanel.aspx [7] ", Where(Send(Token(0, 7))));
            Assert.Equal("/GetImage.aspx [] ", Where(Send(image)));
            Assert.Equal("/WeChatAjax.aspx [] ", Where(Send(wechat)));
            Assert.Equal("/DownloadData.aspx?job=docsFile&PageID=" + download, Send(download).Response.RedirectLocation);

            // under a library folder: the folder is kept, the token passed on
            Assert.Equal("/AjaxPanel.aspx?" + ajax + " [lib123] ", Where(Send("lib123/" + ajax)));
            Assert.Equal("/GetImage.aspx [lib123] ", Where(Send("lib123/" + image)));
            Assert.Equal("/WeChatAjax.aspx?" + wechat + " [lib123] ", Where(Send("lib123/" + wechat)));
            Assert.Equal("/DownloadData.aspx?" + download + " [lib123] ", Where(Send("lib123/" + download)));

            // a damaged token ends the request where it is
            string damaged = ajax.Substring(0, ajax.Length - 2);
            Assert.Equal("/" + damaged + " [] ", Where(Send(damaged)));
            Assert.Equal("/lib123/" + damaged + " [] ", Where(Send("lib123/" + damaged)));
        }

        [Fact]
        public void FolderArgumentsGoToExternalRequestOrAreRedirected()
        {
            HttpContext up101 = Send("lib123/up101/R-7");
            Assert.Equal("/ExternalRequest.aspx [lib123] ", Where(up101));
            Assert.Equal("R-7", up101.Items["up101"]);
            HttpContext up102 = Send("lib123/up102/R-8");
            Assert.Equal("/ExternalRequest.aspx [lib123] ", Where(up102));
            Assert.Equal("R-8", up102.Items["up102"]);
            HttpContext gatway = Send("lib123/gatway/pay");
            Assert.Equal("/ExternalRequest.aspx [lib123] ", Where(gatway));
            Assert.Equal("pay", gatway.Items["gatway"]);

            // download links: the last segment names them
            Assert.Equal("/lib123/DownloadData.aspx?job=docsFile&PageID=K9", Send("lib123/docs/dl001_K9").Response.RedirectLocation);
            Assert.Equal("/lib123/AjaxPanel.aspx?PageID=K9", Send("lib123/docs/dl000_K9").Response.RedirectLocation);
            Assert.Equal("/lib123/Getimage.aspx?dkey=K9.jpg", Send("lib123/dl002_K9.jpg").Response.RedirectLocation);
            Assert.Equal("/lib123/default.aspx?LinkArg=news", Send("lib123/docs/news").Response.RedirectLocation);
        }

        [Fact]
        public void ASentFileOrARefusedTypeEndsTheRequest()
        {
            string root = Path.Combine(Path.GetTempPath(), "url-" + Guid.NewGuid().ToString("N")) + "/";
            Directory.CreateDirectory(root);
            File.WriteAllText(root + "ended.css", "a{}");
            string oldRoot = App.m_RootDir;
            App.m_RootDir = root;
            try
            {
                foreach (string path in new string[] { "ended.css", "data.mdb" })
                {
                    HttpContext c = Send(path);
                    Assert.Equal("/" + path + " [] ", Where(c));
                    Assert.True((bool)typeof(HttpApplication).GetField("stop_processing", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(c.ApplicationInstance));
                    Assert.False(Thread.CurrentThread.ThreadState.HasFlag(ThreadState.AbortRequested));
                }
            }
            finally
            {
                App.m_RootDir = oldRoot;
                Directory.Delete(root, true);
            }
        }

        [Fact]
        public void UnregisteredAspxRunsOnlyFromTheOpenFoldersAndWithoutSystemCalls()
        {
            string root = Path.Combine(Path.GetTempPath(), "url-" + Guid.NewGuid().ToString("N")) + "/";
            foreach (string folder in new string[] { "portal", "clients", "selfservices", "admin" })
                Directory.CreateDirectory(root + folder);
            string clean = "<%@ Page Language=\"C#\" %><html><body><%= DateTime.Now %></body></html>";
            File.WriteAllText(root + "portal/ok.aspx", clean);
            File.WriteAllText(root + "clients/ok.aspx", clean);
            File.WriteAllText(root + "selfservices/ok.aspx", clean);
            File.WriteAllText(root + "admin/ok.aspx", clean);
            File.WriteAllText(root + "portal/dll.aspx", "<script runat=server>[DllImport(\"kernel32\")] static extern void Beep();</script>");
            File.WriteAllText(root + "clients/import.aspx", "<%@ Import Namespace=\"Microsoft.Win32\" %>");
            File.WriteAllText(root + "selfservices/sys.aspx", "<% System.IO.File.Delete(\"x\"); %>");
            File.WriteAllText(root + "portal/com.aspx", "<% Server.CreateObject(\"x\"); document.createElement(\"y\"); %>");
            string oldRoot = App.m_RootDir;
            App.m_RootDir = root;
            try
            {
                Assert.Equal("/portal/ok.aspx [lib123] ", Where(Send("lib123/portal/ok.aspx")));
                Assert.Equal("/clients/ok.aspx [lib123] ", Where(Send("lib123/clients/ok.aspx")));
                Assert.Equal("/selfservices/ok.aspx [lib123] ", Where(Send("lib123/selfservices/ok.aspx")));

                // refused: another folder, a missing file, and each forbidden word
                foreach (string page in new string[] { "admin/ok.aspx", "portal/none.aspx", "portal/dll.aspx", "clients/import.aspx", "selfservices/sys.aspx", "portal/com.aspx" })
                    Assert.Equal("/lib123/" + page + " [] ", Where(Send("lib123/" + page)));
            }
            finally
            {
                App.m_RootDir = oldRoot;
                Directory.Delete(root, true);
            }
        }
    }
}
