using System;
using System.CodeDom.Compiler;
using System.IO;
using System.Reflection;
using System.Web.UI;
using MelraBex;
using Microsoft.CSharp;
using Xunit;

namespace MelraBex.Tests
{
    // W1 the start as site/Global.asax runs it, on the shipped site/ files, with the site's database on the SQL Server stand-in
    [Collection("SqlServer")]
    public class StartTests : IDisposable
    {
        readonly string root = Path.Combine(Path.GetTempPath(), "melrabex-site-" + Guid.NewGuid().ToString("N")) + "/";
        readonly string siteLogs = DataProcessorsBase._staticWorkingDir;
        readonly ActiveUserList app;
        readonly string site;

        public StartTests(SqlServerFixture sql)
        {
            site = Path.GetDirectoryName(typeof(StartTests).Assembly.Location);
            while (!Directory.Exists(Path.Combine(site, "site")))
                site = Path.GetDirectoryName(site);
            site = Path.Combine(site, "site");
            // the site's own files; the settings name the stand-in's port, as site/start.sh sets it
            Directory.CreateDirectory(root + "setting");
            Directory.CreateDirectory(root + "Data");
            Directory.CreateDirectory(root + "LogFiles");
            File.Copy(Path.Combine(site, "Data", "dictionary.xml"), root + "Data/dictionary.xml");
            File.WriteAllText(root + "setting/AppCfg.dat", System.Text.RegularExpressions.Regex.Replace(
                File.ReadAllText(Path.Combine(site, "setting", "AppCfg.dat")), @"127\.0\.0\.1,\d+", "127.0.0.1," + sql.Port));

            WorkThreadInfo.ShutdownService = false;
            AjaxFunction.Buildins = null;      // built once per process
            app = new ActiveUserList();
            app.m_RootDir = root;              // HttpRuntime.AppDomainAppPath of the site
            app.SetAppValue("logfilespath", root + "LogFiles/");
        }

        public void Dispose()
        {
            DataProcessorsBase.ShutdownAllService();
            app.SetAppValue("logfilespath", siteLogs);
            try { Directory.Delete(root, true); } catch (IOException) { }   // background threads may still be writing a log file there
        }

        // the site's App_Code as ASP.NET compiles it: the page classes of namespace www.marcxml.com
        Assembly CompilePages()
        {
            CompilerParameters options = new CompilerParameters(new[] { "System.dll", "System.Web.dll", typeof(ActiveUserList).Assembly.Location },
                root + "App_Code.dll");
            CompilerResults result = new CSharpCodeProvider().CompileAssemblyFromFile(options, Directory.GetFiles(Path.Combine(site, "App_Code"), "*.cs"));
            Assert.Empty(result.Errors);
            return result.CompiledAssembly;
        }

        [Fact]
        public void GlobalAsaxStartLoadsTheShippedSettings()
        {
            Assembly pages = CompilePages();
            // Application_Start runs inside the site's first request
            System.Web.HttpContext.Current = new System.Web.HttpContext(new System.Web.Hosting.SimpleWorkerRequest("/", root, "HomePage.aspx", "", TextWriter.Null));
            app.SystemInitialize("MelraBex", 1, "MelraBex", "MelraBex.", pages);
            app.ScanCurrentAssembly(pages);
            app.CheckRuntimePersistentObjects();
            System.Web.HttpContext.Current = null;

            Assert.Same(app, ActiveUserList.m_Application);
            Assert.True(app.IsInitialized);
            Assert.True(app.SystemExpires);    // the expiry check stays in force
            Assert.Equal("homepage", app.m_ApplicationPages["HomePage"].m_FileName);
            Assert.Equal("homepage.aspx", app.m_WebMenuList["mainmenu"][0].m_ScriptName);
            Assert.Equal(1, AjaxFunction.HomePageIdx);
            Assert.NotNull(app.m_GlobalModuleList["UserProfile"]);

            // DirectPageHandler's lookup finds the home page class in the scanned assembly
            Page page = SiteAccessControl.GetPageObject("homepage");
            Assert.Equal("www.marcxml.com.HomePage", page?.GetType().FullName);
        }
    }
}
