using System;
using System.Data.SqlClient;
using System.IO;
using System.Reflection;
using System.Text;
using System.Web;
using System.Web.Hosting;
using MelraBex;
using Xunit;

namespace MelraBex.Tests
{
    // A message page of the site: a submit saves the form into TopicsMessage, a delete removes a message of its topic.
    public class MessagePage : WebPageLib
    {
        public int TopicsID;

        public override bool OnUserSubmit()
        {
            return SaveForm("TopicsMessage") > 0;
        }

        public override bool OnDeleteRecord(int DelRecordId)
        {
            return DeleteRecord("TopicsMessage", DelRecordId, "TopicsID=" + TopicsID);
        }
    }

    // the same page on a site that checks the signature its forms carry
    public class SignedMessagePage : MessagePage
    {
        public override bool VerifySubmitSignature(long Signature)
        {
            return Signature != 0 && Signature == m_CurrentUser.m_SubmitSignature;
        }
    }

    // form submit and record edits through a page: posted form -> m_QueryRS -> SaveForm/InsertRecord/DeleteRecord,
    // DirectInsert/DirectUpdate, NextRecordID/PreviourRecordID, on the SQL Server stand-in (table TopicsMessage)
    [Collection("SqlServer")]
    public class PageFormTests : SiteDatabaseTests, IClassFixture<AppFixture>
    {
        private readonly SqlServerFixture Sql;
        private readonly string siteLogs, logs = Path.Combine(Path.GetTempPath(), "melrabex-pageform-" + Guid.NewGuid().ToString("N")) + "/";

        public PageFormTests(AppFixture app, SqlServerFixture sql) : base(app, sql)
        {
            Sql = sql;
            siteLogs = DataProcessorsBase._staticWorkingDir;
            Directory.CreateDirectory(logs);
            Assert.True(App.SetAppValue("logfilespath", logs));
        }

        public override void Dispose()
        {
            HttpContext.Current = null;
            base.Dispose();
            App.SetAppValue("logfilespath", siteLogs);
            Directory.Delete(logs, true);
        }

        // a browser's request: a POST of an url-encoded form, or a GET when there is no form
        class BrowserRequest : SimpleWorkerRequest
        {
            readonly byte[] body;

            public BrowserRequest(string page, string query, string form)
                : base("/", Path.GetTempPath(), page, query, TextWriter.Null)
            {
                body = Encoding.UTF8.GetBytes(form);
            }

            public override string GetHttpVerbName() { return body.Length > 0 ? "POST" : "GET"; }
            public override string GetKnownRequestHeader(int index)
            {
                if (body.Length > 0 && index == HeaderContentType) return "application/x-www-form-urlencoded; charset=utf-8";
                if (body.Length > 0 && index == HeaderContentLength) return body.Length.ToString();
                return base.GetKnownRequestHeader(index);
            }
            public override byte[] GetPreloadedEntityBody() { return body; }
            public override int GetPreloadedEntityBodyLength() { return body.Length; }
            public override int GetTotalEntityBodyLength() { return body.Length; }
            public override bool IsEntireEntityBodyIsPreloaded() { return true; }
        }

        // a page as OnInit leaves it for a posted form past the expiry gate: user of the folder, page state,
        // data set, the query values and the submit mode
        static MessagePage Post(int topic, int userId, int level, params string[] form)
        {
            return Request(topic, userId, level, "", form);
        }

        static MessagePage Request(int topic, int userId, int level, string query, params string[] form)
        {
            return Request(() => new MessagePage { TopicsID = topic }, userId, level, query, form);
        }

        internal static T Request<T>(Func<T> create, int userId, int level, string query, params string[] form) where T : WebPageLib
        {
            StringBuilder body = new StringBuilder();
            for (int i = 0; i < form.Length; i += 2)
                body.Append(i == 0 ? "" : "&").Append(HttpUtility.UrlEncode(form[i])).Append('=').Append(HttpUtility.UrlEncode(form[i + 1]));
            HttpContext.Current = null;     // Page's constructor reads web.config for the current request
            T page = create();
            HttpContext context = new HttpContext(new BrowserRequest("Message.aspx", query, body.ToString()));
            HttpContext.Current = context;
            typeof(System.Web.UI.Page).GetMethod("SetContext", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(page, new object[] { context });
            page.CSLNPageState = PageAttribute.FromURL(page.Request.RawUrl);
            page.m_WebUserSession = new UserSessionData("pageform-" + userId);
            UserSessionBase user = page.m_WebUserSession.GetUserSession(WebPageLib.GetCurrentFolderName(page));
            user.m_USERID = userId;
            user.m_UserLevel = level;
            page.InitPagePersistentObject();
            page.SubmitMode = page.Request.Form.Count > 0;
            page.m_QueryRS = page.CreatePageDataSet();
            page.GetQueryStringValue();
            return page;
        }

        // GetUserInput holds at the expiry gate (in force); this is the loop it runs past the gate (WebPageLib.InputAndTextConversion.cs)
        internal static void TakeUserInput(WebPageLib page)
        {
            int before = page.m_QueryRS.Count;
            page.GetUserInput(page.Request.Form);
            Assert.Equal(before, page.m_QueryRS.Count);
            foreach (string key in page.Request.Form.Keys)
                page.m_QueryRS.AddUserInput(page, key.ToLower(), page.Request.Form[key].Trim(), 10);
        }

        // the row as the database holds it: TopicsID|UserID|Title|Message, null when there is none
        string Row(int id)
        {
            using (SqlConnection conn = new SqlConnection(Sql.ConnectionString))
            using (SqlCommand cmd = new SqlCommand("SELECT TopicsID, UserID, Title, Message FROM TopicsMessage WHERE RecordID=@id", conn))
            {
                cmd.Parameters.AddWithValue("@id", id);
                conn.Open();
                using (SqlDataReader r = cmd.ExecuteReader())
                    return r.Read() ? string.Format("{0}|{1}|{2}|{3}", r[0], r[1], r[2], r[3]) : null;
            }
        }

        int Count(int topic)
        {
            using (SqlConnection conn = new SqlConnection(Sql.ConnectionString))
            using (SqlCommand cmd = new SqlCommand("SELECT COUNT(*) FROM TopicsMessage WHERE TopicsID=@t", conn))
            {
                cmd.Parameters.AddWithValue("@t", topic);
                conn.Open();
                return Convert.ToInt32(cmd.ExecuteScalar());
            }
        }

        static string[] Message(int topic, string title, string message, params string[] more)
        {
            string[] form = { "_1TopicsID", topic.ToString(), "_1TopicsType", "2", "_1LibraryID", " 7 ", "_1UserID", "31",
                "Title", " " + title + " ", "Message", message, "_9job", "save", "_9submit", "保存" };
            string[] all = new string[form.Length + more.Length];
            form.CopyTo(all, 0);
            more.CopyTo(all, form.Length);
            return all;
        }

        // a posted form is saved as a new row, posted again with its RecordID it updates that row, and a
        // delete submit (_9SubmitID=99) through ProceduresInit removes it
        [Fact]
        public void PostedFormIsInsertedUpdatedAndDeletedThroughThePage()
        {
            const int topic = 8101;
            MessagePage page = Post(topic, 31, UserSessionBase.LEVEL_NORMALUSER, Message(topic, "O'Neil 读书", "第一章 -- 'quoted'"));
            TakeUserInput(page);
            Assert.Equal("save", page.JobName);
            Assert.True(page.OnUserSubmit());
            int id = page.SaveID;
            Assert.True(id > 0);
            Assert.Equal(topic + "|31|O'Neil 读书|第一章 -- 'quoted'", Row(id));

            page = Post(topic, 31, UserSessionBase.LEVEL_NORMALUSER, Message(topic, "改了", "second", "RecordID", id.ToString()));
            Assert.Equal(id, page.RecordID);
            TakeUserInput(page);
            Assert.Equal(id, page.SaveForm("TopicsMessage"));
            Assert.Equal(topic + "|31|改了|second", Row(id));
            Assert.Equal(1, Count(topic));

            page = Post(topic, 1, UserSessionBase.LEVEL_ADMINSTRATOR, "_9SubmitID", "99", "DelRecordId", id.ToString());
            Assert.True(page.ProceduresInit(0));
            Assert.Null(Row(id));
        }

        static FormDataList Fields(int topic, int user, string title)
        {
            FormDataList form = new FormDataList();
            form.AddItem("TopicsID", topic);
            form.AddItem("TopicsType", 2);
            form.AddItem("LibraryID", 7);
            form.AddItem("UserID", user);
            form.AddItem("Title", title);
            return form;
        }

        // insert vs update: InsertRecord adds a row even for a form posted with a RecordID, DirectUpdate writes only
        // its row, and a form the table cannot take saves nothing and gives no id
        [Fact]
        public void OnlySaveFormUpdatesByRecordIDAndAFailedSaveGivesNoID()
        {
            const int topic = 8102;
            MessagePage page = Post(topic, 31, UserSessionBase.LEVEL_NORMALUSER);
            int first = page.DirectInsert("TopicsMessage", Fields(topic, 31, "first"));
            int other = page.DirectInsert("TopicsMessage", Fields(topic, 32, "other"));
            Assert.Equal(first + 1, other);

            page = Post(topic, 31, UserSessionBase.LEVEL_NORMALUSER, Message(topic, "copy", "kept", "RecordID", first.ToString()));
            TakeUserInput(page);
            int copy = page.InsertRecord("TopicsMessage");
            Assert.True(copy > other);
            Assert.Equal(copy, page.SaveID);
            Assert.Equal(topic + "|31|first|", Row(first));
            Assert.Equal(topic + "|31|copy|kept", Row(copy));

            Assert.True(page.DirectUpdate("TopicsMessage", other, Fields(topic, 33, "moved")));
            Assert.Equal(topic + "|33|moved|", Row(other));
            Assert.Equal(topic + "|31|first|", Row(first));

            page = Post(topic, 31, UserSessionBase.LEVEL_NORMALUSER, Message(topic, "lost", "", "Nickname", "no such column"));
            TakeUserInput(page);
            Assert.Equal(0, page.SaveForm("TopicsMessage"));
            Assert.Equal(0, page.SaveID);
            Assert.Equal(3, Count(topic));
        }

        // delete: only an administrator's delete submit runs, only within the page's condition; a GET with
        // Job=Delete does the same; a record id below 1 or a short condition deletes nothing; a missing record
        // leaves the table as it was
        [Fact]
        public void DeleteNeedsAnAdminAnIdAndTheConditionOfThePage()
        {
            const int topic = 8103;
            MessagePage page = Post(topic, 31, UserSessionBase.LEVEL_NORMALUSER);
            int mine = page.DirectInsert("TopicsMessage", Fields(topic, 31, "mine"));
            int foreign = page.DirectInsert("TopicsMessage", Fields(topic + 1, 31, "foreign"));

            page = Post(topic, 31, UserSessionBase.LEVEL_OPERATOR, "_9SubmitID", "99", "DelRecordId", mine.ToString());
            Assert.True(page.ProceduresInit(0));
            Assert.NotNull(Row(mine));

            page = Post(topic, 1, UserSessionBase.LEVEL_ADMINSTRATOR, "_9SubmitID", "99", "DelRecordId", foreign.ToString());
            Assert.True(page.ProceduresInit(0));
            Assert.NotNull(Row(foreign));

            // where the site checks signatures, a delete submit without the form's signature deletes nothing
            page = Request(() => new SignedMessagePage { TopicsID = topic }, 1, UserSessionBase.LEVEL_ADMINSTRATOR, "", "_9SubmitID", "99", "DelRecordId", mine.ToString());
            page.ProceduresInit(0);
            Assert.NotNull(Row(mine));
            page = Request(() => new SignedMessagePage { TopicsID = topic }, 1, UserSessionBase.LEVEL_ADMINSTRATOR, "", "_9SubmitID", "99", "DelRecordId", mine.ToString(), "_9Signature", "42");
            page.m_CurrentUser.m_SubmitSignature = 42;
            Assert.True(page.ProceduresInit(0));
            Assert.Null(Row(mine));
            mine = page.DirectInsert("TopicsMessage", Fields(topic, 31, "mine"));

            page = Request(topic, 1, UserSessionBase.LEVEL_ADMINSTRATOR, "Job=Delete&DelRecordId=" + mine);
            Assert.False(page.SubmitMode);
            Assert.True(page.ProceduresInit(0));
            Assert.Null(Row(mine));

            Assert.False(page.DeleteRecord("TopicsMessage", 0));
            Assert.False(page.DeleteRecord("TopicsMessage", -1, "TopicsID=" + (topic + 1)));
            Assert.False(page.DeleteRecord("TopicsMessage", "1=1"));
            Assert.True(page.DeleteRecord("TopicsMessage", mine));
            Assert.Equal(1, Count(topic + 1));
            Assert.True(page.DeleteRecord("TopicsMessage", "TopicsID=" + (topic + 1)));
            Assert.Null(Row(foreign));
        }

        // next/previous record: the nearest id in order inside SQLConditions, only the user's own rows when
        // m_UserFlage is on, 0 past either end
        [Fact]
        public void NextAndPreviousRecordStayInTheConditionsAndTheUser()
        {
            const int topic = 8105;
            MessagePage page = Post(topic, 31, UserSessionBase.LEVEL_NORMALUSER);
            int a = page.DirectInsert("TopicsMessage", Fields(topic, 31, "a"));
            page.DirectInsert("TopicsMessage", Fields(topic + 1, 31, "elsewhere"));
            int b = page.DirectInsert("TopicsMessage", Fields(topic, 32, "b"));
            int c = page.DirectInsert("TopicsMessage", Fields(topic, 31, "c"));
            page.SQLConditions = "TopicsID=" + topic;

            Assert.Equal(b, page.NextRecordID("TopicsMessage", a));
            Assert.Equal(b, page.PreviourRecordID("TopicsMessage", c));
            Assert.Equal(0, page.NextRecordID("TopicsMessage", c));
            Assert.Equal(0, page.PreviourRecordID("TopicsMessage", a));

            page.m_UserFlage = true;
            Assert.Equal(c, page.NextRecordID("TopicsMessage", a));
            Assert.Equal(a, page.PreviourRecordID("TopicsMessage", c));
        }
    }
}
