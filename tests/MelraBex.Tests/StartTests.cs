using System;
using System.Collections.Generic;
using System.CodeDom.Compiler;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Web.UI;
using MelraBex;
using Microsoft.CSharp;
using Xunit;

namespace MelraBex.Tests
{
    // the start as site/Global.asax runs it, on the shipped site/ files, with the site's database on the SQL Server stand-in
    [Collection("SqlServer")]
    public class StartTests : IDisposable
    {
        readonly string root = Path.Combine(Path.GetTempPath(), "melrabex-site-" + Guid.NewGuid().ToString("N")) + "/";
        readonly string siteLogs = DataProcessorsBase._staticWorkingDir;
        readonly object appVPath = AppDomain.CurrentDomain.GetData(".appVPath"), appPath = AppDomain.CurrentDomain.GetData(".appPath");
        readonly bool resume = ActiveUserList.SYSFLAG_SESSIONRESUME;
        readonly string updateLogs = DataProcessorsBase.m_UpdateLogsConnection;
        readonly SqlServerFixture sql;
        readonly string site = SiteFolder, settings;
        ActiveUserList app;
        Assembly pages;

        // the shipped site/ folder of the repository
        internal static readonly string SiteFolder = FindSiteFolder(Path.GetDirectoryName(typeof(StartTests).Assembly.Location));

        static string FindSiteFolder(string dir)
        {
            return Directory.Exists(Path.Combine(dir, "site")) ? Path.Combine(dir, "site") : FindSiteFolder(Path.GetDirectoryName(dir));
        }

        // a site's application object: it gives the group a page asks for through the site's users, the site's modules
        // being the group's, with their items in the dictionary
        public class SiteApp : ActiveUserList
        {
            public override GroupProfile GetGroupProfile(int groupid)
            {
                GroupProfile group = new GroupProfile(groupid) { m_LocalModuleCtrlList = m_GlobalModuleList };
                BuildLocalItemDictionary(group);
                return group;
            }
            public override UserSessionBase CreateNewUser(UserSessionData session, string folder) { return new SiteUser(session, folder); }
        }

        public class SiteUser : UserSessionBase
        {
            public SiteUser(UserSessionData session, string folder) : base(session, folder) { }
            public override GroupProfile GetGroupProfile() { return ActiveUserList.m_Application.GetGroupProfile(GroupID); }
        }

        // a site page: the posted person becomes the current one
        public class ReaderPage : WebPageLib
        {
            public override void SetCurrentPerson(int id) { CurrentWGMSRecord.PersonID = id; }
        }

        public StartTests(SqlServerFixture sql)
        {
            this.sql = sql;
            // the site's own files; the settings name the stand-in's port, as site/start.sh sets it
            Directory.CreateDirectory(root + "setting");
            Directory.CreateDirectory(root + "Data");
            Directory.CreateDirectory(root + "LogFiles");
            File.Copy(Path.Combine(site, "Data", "dictionary.xml"), root + "Data/dictionary.xml");
            settings = System.Text.RegularExpressions.Regex.Replace(
                File.ReadAllText(Path.Combine(site, "setting", "AppCfg.dat")), @"127\.0\.0\.1,\d+", "127.0.0.1," + sql.Port);
            Settings("^$", "");         // the shipped settings
        }

        // the settings file with one part of the shipped one replaced
        void Settings(string pattern, string replacement)
        {
            File.WriteAllText(root + "setting/AppCfg.dat", System.Text.RegularExpressions.Regex.Replace(settings, pattern, replacement));
        }

        public void Dispose()
        {
            DataProcessorsBase.ShutdownAllService();
            System.Web.HttpContext.Current = null;
            app?.SetAppValue("logfilespath", siteLogs);
            AppDomain.CurrentDomain.SetData(".appVPath", appVPath);
            AppDomain.CurrentDomain.SetData(".appPath", appPath);
            ActiveUserList.SYSFLAG_SESSIONRESUME = resume;
            DataProcessorsBase.m_UpdateLogsConnection = updateLogs;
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

        // Application_Start of site/Global.asax with its new ActiveUserList, inside the site's first request
        void Start(ActiveUserList site)
        {
            app = site;
            WorkThreadInfo.ShutdownService = false;
            AjaxFunction.Buildins = null;      // built once per process
            app.m_RootDir = root;              // HttpRuntime.AppDomainAppPath of the site
            app.SetAppValue("logfilespath", root + "LogFiles/");
            pages = pages ?? CompilePages();
            System.Web.HttpContext.Current = new System.Web.HttpContext(new System.Web.Hosting.SimpleWorkerRequest("/", root, "HomePage.aspx", "", TextWriter.Null));
            app.SystemInitialize("MelraBex", 1, "MelraBex", "MelraBex.", pages);
            app.ScanCurrentAssembly(pages);
            app.CheckRuntimePersistentObjects();
            System.Web.HttpContext.Current = null;
        }

        [Fact]
        public void GlobalAsaxStartLoadsTheShippedSettings()
        {
            Start(new ActiveUserList());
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

        // the shipped settings name the database by keys; the start builds the connection that reads and writes rows
        [Fact]
        public void SettingsKeysNameTheDatabase()
        {
            Start(new ActiveUserList());
            ActiveUserList.SaveStateData(7, "StartKeys", "on");
            Assert.Equal("on", app.GetSingleColumnDataString("SELECT StateData FROM StateData WITH(NOLOCK) WHERE StateKey='StartKeys'"));
        }

        // the start gives the settings file's MAINMENU as the main menu, and lists for the top and bottom menus it lacks
        [Fact]
        public void StartGivesTheNamedMenus()
        {
            Start(new ActiveUserList());
            Assert.Same(app.m_WebMenuList["mainmenu"], app.MainMenu);
            Assert.Equal("homepage.aspx", app.MainMenu[0].m_ScriptName);
            Assert.Equal("topmenu", app.TopMenu.m_MenuName);
            Assert.Empty(app.BottomMenu);
        }

        // the start points the update-log connection at the site's server; detail logs of catalogue updates
        // (only those) go to SQLUpdateLogs' LogsInsert procedure
        [Fact]
        public void CatalogueUpdateLogsGoToTheUpdateLogsDatabase()
        {
            Start(new ActiveUserList());
            Assert.Contains("database=SQLUpdateLogs;", DataProcessorsBase.m_UpdateLogsConnection);
            Assert.Contains("server=127.0.0.1," + sql.Port + ";", DataProcessorsBase.m_UpdateLogsConnection);
            string update = "UPDATE LibraryCatalog SET Title=N'Dune' WHERE RecordID=" + Environment.TickCount;
            DataProcessorsBase.SaveSQLDetailLogs(update, "10.0.0.5");
            DataProcessorsBase.SaveSQLDetailLogs(update + "1", "10.0.0.6");
            DataProcessorsBase.SaveSQLDetailLogs("UPDATE StateData SET StateData='x'", "10.0.0.5");      // not a catalogue update
            using (BzObject bz = new BzObject(new ProcessHandle(null, sql.ConnectionTo("SQLUpdateLogs"))))
            {
                Assert.True(bz.OpenQuery("SELECT TOP 2 IPAddress, Info FROM UpdateLogs WITH(NOLOCK) ORDER BY RecordID DESC"));
                Assert.Equal(update + "1", bz.ValueString("Info"));
                bz.MoveNext();
                Assert.Equal("10.0.0.5", bz.ValueString("IPAddress"));
                Assert.Equal(update, bz.ValueString("Info"));
                bz.CloseQuery();
            }
        }

        // a batch on the site's database, with its values as @p0, @p1 ...
        void Execute(string query, params object[] values)
        {
            using (SqlConnection conn = new SqlConnection(sql.ConnectionString))
            using (SqlCommand cmd = new SqlCommand(query, conn))
            {
                for (int i = 0; i < values.Length; i++)
                    cmd.Parameters.AddWithValue("@p" + i, values[i]);
                conn.Open();
                cmd.ExecuteNonQuery();
            }
        }

        // the SQL detail log flag saved with SaveSystemFlags (syssetting of the site's AppID) is on after the next start
        [Fact]
        public void SavedSystemFlagIsOnAfterTheNextStart()
        {
            try
            {
                Start(new ActiveUserList());
                ActiveUserList.SYSFLAG_GENERATEDETAILLOG = true;
                app.SaveSystemFlags();
                ActiveUserList.SYSFLAG_GENERATEDETAILLOG = false;
                DataProcessorsBase.ShutdownAllService();
                Start(new ActiveUserList());
                Assert.True(ActiveUserList.SYSFLAG_GENERATEDETAILLOG);
            }
            finally
            {
                ActiveUserList.SYSFLAG_GENERATEDETAILLOG = false;
                Execute("UPDATE syssetting SET SystemFlage=NULL");
            }
        }

        // sessions resumed by the login cookie are saved at the stop (Application_End) and loaded by the next start, one with
        // the user and Login flag the site's login keeps in it, one without session data
        [Fact]
        public void LoggedInSessionsAreSavedAtTheStopAndLoadedByTheNextStart()
        {
            Settings("</APPSETTING>", "<APPCONTROL sessionresume='on'/></APPSETTING>");
            Start(new ActiveUserList());
            string kept = Guid.NewGuid().ToString("N"), bare = Guid.NewGuid().ToString("N");
            string login = app.m_AppName + "=" + new UserAccessKey(UserSessionBase.GetLoginIDFromUserID(31).ToString(), "", DateTime.Now.AddHours(1)).AccessKey;
            AppDomain.CurrentDomain.SetData(".appVPath", "/");     // the site root, for the web.config look-ups of HttpCookie
            AppDomain.CurrentDomain.SetData(".appPath", root);
            UserSessionData session = SessionTests.Request(kept, login).m_WebUserSession;
            SessionTests.Request(bare, login);
            session.MasterUserID = 31;                      // the site's login form keeps its user and Login flag in the session
            session.SessionUserData = new FormDataList();
            session.SessionUserData.AddItem("Login", true);
            DataProcessorsBase.ShutdownAllService();        // Application_End
            ActiveUserConnections.Cache.RemoveCache(kept);  // a new process has none in memory
            ActiveUserConnections.Cache.RemoveCache(bare);

            Start(new ActiveUserList());
            Assert.Equal(31, ActiveUserConnections.Cache.GetExistingCacheObject(kept).MasterUserID);
            Assert.NotNull(ActiveUserConnections.Cache.GetExistingCacheObject(bare));
            Assert.True(SessionTests.Request(kept, login).m_CurrentUser.m_Login);
        }

        // the site's module 612 and a person of its UserProfile
        int StartWithPerson()
        {
            Settings("</APPSETTING>", "<INPUTCTRL name='Reader' moduleid='612' onetomany='true'><ITEM Name='name' ItemType='KEYIN' datatype='nvarchar' Length='20'/>" +
                "<ITEM Name='age' ItemType='KEYIN' datatype='int'/></INPUTCTRL></APPSETTING>");
            Start(new SiteApp());
            using (BzObject bz = new BzObject(new ProcessHandle(null, sql.ConnectionString)))
            {
                bz.AddItem("FullName", "O'Neil");
                return bz.Insert("UserProfile");
            }
        }

        // the person's record of module 612 submitted through a page; in re-entry mode when the query names ReEnterRecID,
        // as a site page takes it from the links WebPageLib.SubModulesAndScripts.cs builds
        ReaderPage Submit(int person, string query, string age)
        {
            ReaderPage page = PageFormTests.Request(() => new ReaderPage(), 31, UserSessionBase.LEVEL_NORMALUSER, query,
                "_1PersonID", person.ToString(), "_1ModuleID", "612", "name", "O'Neil", "_1age", age, "_9job", "save");
            page.m_ReEnterRecID = page.CommandInt("ReEnterRecID");
            PageFormTests.TakeUserInput(page);
            Assert.True(page.SaveWGMSRecordEditForm());
            return page;
        }

        // a module of the settings file is found by its moduleid after the start; a person record of it posted to a
        // page is saved by SaveWGMSRecordEditForm and loads back by that id, the person's UserProfile gets its LastUpdate
        // and the record is added to the re-entry buffer (BACKUPGMS); the person, of library A and given library B by an
        // AccessRights row, loads with both as owner groups and the profile through the site's module 个人信息
        [Fact]
        public void SettingsModuleIsFoundByIdAndItsPersonRecordSavedThroughAPage()
        {
            int person = StartWithPerson();
            int a = CacheTests.Insert("LibraryProfile", "Library", "东区分馆"), b = CacheTests.Insert("LibraryProfile", "Library", "西区分馆");
            Execute("UPDATE UserProfile SET LibraryID=" + a + " WHERE RecordID=" + person);
            CacheTests.Insert("AccessRights", "TargetID", b, "TargetType", 10, "Status", 0, "AccessID", person);
            Assert.Same(app.m_GlobalModuleList["reader"], GMSModuleCollection.GetModuleInfoByModuleID(612));
            ReaderPage page = Submit(person, "", "12");
            PageDataSet back = page.CurrentWGMSRecord.LoadWGMSRecordModule(page.CurrentUserGroup, person, 612);
            Assert.Equal("O'Neil", back.ItemString("name"));
            Assert.Equal(12, back.ValueInt("age"));
            int reentry = page.CurrentWGMSRecord.GetVerificationRecordID(page.RecordID);
            Assert.True(reentry > 0);
            Assert.Equal(page.RecordID, page.CurrentWGMSRecord.GetVerificationMasterRecordID(reentry));
            Assert.InRange(app.GetSingleColumnDataDateTime("SELECT LastUpdate FROM UserProfile WHERE RecordID=" + person),
                DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
            WGMSRecord loaded = new WGMSRecord(DATABASETYPE.PRODUCTION, 0, person, true);
            Assert.Equal(new[] { "东区分馆", "西区分馆" }, loaded.RecordOwnerList.ConvertAll(group => group.Title).OrderBy(name => name));
            Assert.Equal("O'Neil", loaded.UserProfile.ItemString("fullname"));
            string errors = File.ReadAllText(root + "LogFiles/" + DataProcessorsBase._ErrorLogFile);
            Assert.DoesNotContain("'UserProfile'", errors);
            Assert.DoesNotContain("BACKUPGMS", errors);
            Assert.DoesNotContain("XML文档复录", errors);
            Assert.DoesNotContain("Invalid object name", errors);
            Assert.DoesNotContain("Invalid column name", errors);
        }

        // the person's basic record saved again keeps the time it was created
        [Fact]
        public void BasicRecordKeepsItsCreateTimeWhenSavedAgain()
        {
            int person = StartWithPerson();
            ReaderPage page = Submit(person, "", "12");
            WGMSRecord record = page.CurrentWGMSRecord;
            Assert.True(record.BasicRecordID > 0);
            Execute("UPDATE XMLMasterTable SET CreateTime=@p0 WHERE RecordID=@p1", new DateTime(2020, 1, 2), record.BasicRecordID);
            record.SaveWGMSRecordBasic(page.CurrentUserGroup, 31, false, 0, "again");
            Assert.Equal(new DateTime(2020, 1, 2), app.GetSingleColumnDataDateTime("SELECT CreateTime FROM XMLMasterTable WHERE RecordID=" + record.BasicRecordID));
        }

        // a page in re-entry mode saves the record into XML文档复录; the two entries compare the same, then differ
        [Fact]
        public void ReEnteredRecordIsComparedWithTheFirstEntry()
        {
            int person = StartWithPerson();
            ReaderPage page = Submit(person, "", "12");
            int master = page.RecordID, reentry = page.CurrentWGMSRecord.GetVerificationRecordID(master);
            string query = "RecordID=" + reentry + "&ReEnterRecID=" + master;

            ReaderPage same = Submit(person, query, "12");
            Assert.Equal(reentry, same.RecordID);
            Assert.Equal(1, same.CheckReEnterDataIdentical(person, 612, master));

            ReaderPage other = Submit(person, query, "13");
            Assert.Equal(13, other.CurrentWGMSRecord.LoadWGMSRecordModule(other.CurrentUserGroup, person, 612).ValueInt("age"));
            Assert.Equal(-1, other.CheckReEnterDataIdentical(person, 612, master));
            Assert.Equal(12, page.CurrentWGMSRecord.LoadWGMSRecordModule(page.CurrentUserGroup, person, 612).ValueInt("age"));
        }

        // a form script run in submit mode for a person of the project's group puts the person in the project group
        // with the fewest members and reads that group back until CLEANPROJECTGROUP; GETDEPARTMENTNAME reads Department
        [Fact]
        public void ScriptAssignsThePersonToTheSmallestProjectGroup()
        {
            int person = StartWithPerson();
            Execute("UPDATE UserProfile SET LibraryID=8801 WHERE RecordID=" + person);
            int project = CacheTests.Insert("ResearchProject", "GroupID", 8801, "Title", "阅读推广");
            int full = CacheTests.Insert("课题组信息", "ProjectID", project, "Title", "一组", "CtrlData", "<A/>");
            int empty = CacheTests.Insert("课题组信息", "ProjectID", project, "Title", "二组", "CtrlData", "<B/>");
            CacheTests.Insert("课题组成员", "ProjectID", project, "ProjectGroupID", full, "PersonID", person + 1000);
            int department = CacheTests.Insert("Department", "Name", "少儿部");
            ReaderPage page = Submit(person, "", "12");
            // the person's module data on the submitting page, as WebPageLib.SubModulesAndScripts.cs builds a sub-module's
            PageDataSet data = new PageDataSet(page.m_ProcessHandle, page.PageModuleInfo, page.CurrentWGMSRecord, page.CurrentUserGroup);
            Func<string, string> run = script => data.ScriptExecute("return " + script).ToString();

            Assert.Equal("阅读推广/二组", run("RANDOMASSIGNPROJECTGROUP(\"大随机\", " + project + ")"));
            Assert.Equal(empty.ToString(), run("GETPROJECTGROUPID(" + project + ")"));
            Assert.Equal("阅读推广", run("GETPROJECTTITLE(" + project + ")"));
            Assert.Equal("二组", run("GETPROJECTGROUPTITLE(" + project + ")"));
            Assert.Equal("<B/>", run("GETPROJECTGROUPCTRLDATA(" + project + ")"));
            run("CLEANPROJECTGROUP(" + project + ")");
            Assert.Equal("0", run("GETPROJECTGROUPID(" + project + ")"));
            Assert.Equal("少儿部", run("GETDEPARTMENTNAME(" + department + ")"));
            Assert.Equal("", run("GETDEPARTMENTNAME(0)"));
        }

        // module rights (Category 0) and project rights (Category 1) of AccessRights rows are read back as rights XML;
        // removing the user's rights deletes the module row
        [Fact]
        public void AccessRightsRowsAreReadBackAndRemoved()
        {
            Start(new ActiveUserList());
            CacheTests.Insert("AccessRights", "GroupID", 8802, "TargetID", 61, "AccessID", 31, "TargetType", 1, "Category", 0, "AccessRights", "<ACCESSRIGHTS books='5'/>");
            CacheTests.Insert("AccessRights", "GroupID", 8802, "TargetID", 61, "AccessID", 31, "TargetType", 1, "Category", 1, "AccessRights", "<ACCESSRIGHTS books='7'/>");
            ObjectIndexContainer<AccessRights> list = app.GetModuleAccessRightsList(8802, 61, ACCESSRIGHTSTYPE.OPERATOR);
            Assert.Equal(5u, list["31"].GetAccessRights("books", 0));
            Assert.Equal(5u, app.GetModuleAccessRights(8802, 61, ACCESSRIGHTSTYPE.OPERATOR, 31).GetAccessRights("books", 0));
            Assert.Equal(7u, app.GetProjectAccessRights(8802, 61, ACCESSRIGHTSTYPE.OPERATOR, 31).GetAccessRights("books", 0));
            app.RemoveUserAcessRights(8802, 61, 31, ACCESSRIGHTSTYPE.OPERATOR);
            Assert.Empty(app.GetModuleAccessRightsList(8802, 61, ACCESSRIGHTSTYPE.OPERATOR));
            Assert.Equal(7u, app.GetProjectAccessRights(8802, 61, ACCESSRIGHTSTYPE.OPERATOR, 31).GetAccessRights("books", 0));
        }

        // with the user's flag on, an item whose value differs in the record's submitted versions (XMLMasterTableSubmited)
        // is flagged, an item with the same value is not, nothing on a record without versions; a record of the site's
        // 电子病历 table loads as a data set of its module, and one item's value
        [Fact]
        public void SubmittedVersionsFlagChangedItemsAndModuleRecordsLoad()
        {
            int person = StartWithPerson();
            ReaderPage none = Submit(person, "", "12");
            none.m_CurrentUser.m_ShowModifiedFlag = true;
            Assert.False(none.ShowPopupLink(none.PageModuleInfo["age"]));

            ReaderPage page = Submit(person, "", "12");
            string[] versions = { "<reader><name>O'Neil</name><age>12</age></reader>", "<reader><name>O'Neil</name><age>13</age></reader>" };
            foreach (string version in versions)
                CacheTests.Insert("XMLMasterTableSubmited", "EMRID", page.RecordID, "XMLText", version);
            page.m_CurrentUser.m_ShowModifiedFlag = true;
            Assert.True(page.ShowPopupLink(page.PageModuleInfo["age"]));
            Assert.False(page.ShowPopupLink(page.PageModuleInfo["name"]));

            int id = CacheTests.Insert("电子病历", "UserID", person, "ModuleID", 612, "XMLText", versions[1]);
            PageDataSet data = app.GetModuleDataObject(612, id);
            Assert.Equal(id, data.RecordID);
            Assert.Equal("O'Neil", data.ItemString("name"));
            Assert.Equal("13", app.GetModuleItemValue(612, id, "age"));
        }

        // a document lists its volunteers (志愿者登记), newest first, with the name, phone and gender of their UserProfile,
        // and counts its posts (Blogs), not another document's
        [Fact]
        public void DocumentListsItsVolunteersAndCountsItsPosts()
        {
            Start(new ActiveUserList());
            int doc = CacheTests.Insert("Documents", "LibraryID", 31, "Title", "Book fair");
            int li = CacheTests.Insert("UserProfile", "FullName", "Li Lei", "Mobile", "13800000001", "Gender", "1");
            int han = CacheTests.Insert("UserProfile", "FullName", "Han Meimei", "Mobile", "13800000002", "Gender", "2");
            DateTime signed = new DateTime(2024, 5, 6, 9, 30, 0);
            foreach (int volunteer in new[] { li, han })
                CacheTests.Insert("志愿者登记", "DocId", doc, "PatronID", volunteer, "CreateTime", signed);
            foreach (int post in new[] { doc, doc, doc + 1 })
                CacheTests.Insert("Blogs", "DocID", post);

            DocumentsObject document = SearchableContent.GlobalDocumentsObject(doc);
            List<FormDataList> rows = document.GetVolunteerReport().CacheData;
            Assert.Equal(new[] { han, li }, rows.Select(r => r.RecordID));
            Assert.Equal(new[] { "Han Meimei|13800000002|女", "Li Lei|13800000001|男" },
                rows.Select(r => r.ItemString("报名者") + "|" + r.ItemString("电话") + "|" + r.ItemString("性别")));
            Assert.Equal(signed, rows[0].ValueDateTime("报名时间"));
            Assert.Equal(2, document.PostCount);
        }

        // a type-8 image of cslninformation is served with its bytes by the page's image cache and the group's image utility
        [Fact]
        public void Type8ImageIsServedFromCslninformation()
        {
            Start(new ActiveUserList());
            byte[] picture = { 71, 73, 70, 56, 57, 97, 1, 0 };
            int id = CacheTests.Insert("cslninformation", "ImageSize", picture.Length);
            Execute("UPDATE cslninformation SET Bitmap=@p0 WHERE RecordID=" + id, picture);
            Assert.Equal(picture, new ReaderPage().GetImageCacheItem(8, id, 31).Content);
            Assert.Equal(picture, new ImageUtility(new GroupProfile(31), app.GetConnectionString(), "images").GetImageCacheItem(8, id).Content);
        }

        // a page without a "tno" cookie registers its terminal (TerminalRegister: the page's group and the address) and sets
        // the cookie to the new id
        [Fact]
        public void PageWithoutTerminalCookieRegistersItsTerminal()
        {
            Start(new ActiveUserList());
            AppDomain.CurrentDomain.SetData(".appVPath", "/");     // the site root, for the web.config look-ups of HttpCookie
            AppDomain.CurrentDomain.SetData(".appPath", root);
            WebPageLib page = SessionTests.Request(Guid.NewGuid().ToString("N"), null, "10.9.8.7");
            page.ThisGroupID = 31;                                  // the group a site's login leaves on the page
            int id = page.TerminalID;
            Assert.Equal(id.ToString(), page.Response.Cookies["tno"].Value);
            Assert.Equal("10.9.8.7", app.GetSingleColumnDataString("SELECT IPAddr FROM TerminalRegister WHERE GroupID=31 AND RecordID=" + id));
        }
    }
}
