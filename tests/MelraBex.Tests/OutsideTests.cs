using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Web;
using MelraBex;
using Newtonsoft.Json.Linq;
using Xunit;

namespace MelraBex.Tests
{
    // Runs the stand-in of stubs/outside (WeChat, SMS gateway, barcode API, SMTP; tests/run.sh builds it) on free
    // loopback ports and points the web.config settings at it, as a site's web.config would.
    public class OutsideFixture : IDisposable
    {
        public readonly string Data = Path.Combine(Path.GetTempPath(), "melrabex-outside-" + Guid.NewGuid().ToString("N"));
        readonly Process stub;
        static readonly string[] Keys = { "WeChatApiURL", "SMSGatewayURL", "BarcodeApiURL", "MerchandiseDataPath", "SMTPPort" };

        public OutsideFixture()
        {
            int http = CentralFixture.FreePort(), smtp = CentralFixture.FreePort();
            string root = Path.GetDirectoryName(typeof(OutsideFixture).Assembly.Location);
            while (!Directory.Exists(Path.Combine(root, "stubs")))
                root = Path.GetDirectoryName(root) ?? throw new DirectoryNotFoundException("no stubs/ above the test assembly");
            string exe = Path.Combine(root, "stubs", "outside", "bin", "Debug", "net48", "OutsideStub.exe");
            stub = Process.Start(new ProcessStartInfo("mono", string.Format("\"{0}\" {1} {2} \"{3}\"", exe, http, smtp, Data))
            { UseShellExecute = false, RedirectStandardOutput = true });
            Assert.Equal("ready", stub.StandardOutput.ReadLine());
            Directory.CreateDirectory(Path.Combine(Data, "merchandise"));
            string url = "http://127.0.0.1:" + http;
            string[] values = { url, url + "/sms/", url, Path.Combine(Data, "merchandise") + "/", smtp.ToString() };
            for (int i = 0; i < Keys.Length; i++)
                Settings[Keys[i]] = values[i];
        }

        public void Dispose()
        {
            foreach (string key in Keys)
                Settings.Remove(key);
            stub.Kill();
            stub.WaitForExit(5000);
            Directory.Delete(Data, true);
        }

        // web.config appSettings as a site reads them: once System.Web is up, ConfigurationManager serves one
        // collection through the web configuration system; it is opened here for the test's values
        static NameValueCollection Settings
        {
            get
            {
                Assert.NotNull(HttpRuntime.Cache);
                NameValueCollection settings = ConfigurationManager.AppSettings;
                typeof(NameObjectCollectionBase).GetField("_readOnly", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(settings, false);
                return settings;
            }
        }

        // what the stand-in received for a service (wechat, sms, barcode), one object a request
        public List<JObject> Received(string service)
        {
            string file = Path.Combine(Data, service + ".jsonl");
            return File.Exists(file) ? File.ReadAllLines(file).Select(JObject.Parse).ToList() : new List<JObject>();
        }
    }

    // WeChat, SMS, barcode, feedback mail; their history rows go to the site's database on the stand-in
    [Collection("SqlServer")]
    public class OutsideTests : SiteDatabaseTests, IClassFixture<AppFixture>, IClassFixture<OutsideFixture>
    {
        private readonly OutsideFixture Outside;
        private readonly SqlServerFixture Sql;

        public OutsideTests(AppFixture app, OutsideFixture outside, SqlServerFixture sql) : base(app, sql)
        {
            Outside = outside;
            Sql = sql;
        }

        private List<JObject> WeChatCalls(string path, string appid = null)
        {
            return Outside.Received("wechat").Where(r => (string)r["path"] == path && (appid == null || (string)r["query"]["appid"] == appid)).ToList();
        }

        [Fact]
        public void TemplateNoticesFetchTheTokenOnceAndSendWithIt()
        {
            WechatSetting setting = new WechatSetting { LibraryID = 7101, Domain = "lib7101", AppId = "wx7101", AppSecret = "s7101", CheckoutTemplate = "TPL_CHECKOUT" };
            ConnectWeChatService.SendBookCheckoutNotify(setting, 7101, 5, "Checkout", "oReader1", "Checked out", "Central Library", "Moby Dick", "Melville", "2024-05-01 10:00", "2024-06-01", "Please return on time", 42);
            string result = ConnectWeChatService.SendTemplateMessage(setting, 7101, 5, "Todo", "TPL_TODO", "oReader2", new { first = new TemplateDataItem("Job") }, "http://x.example/");
            Assert.Equal("0", ConnectWeChatService.GetJsonValue(result, "errcode"));

            JObject token = Assert.Single(WeChatCalls("/cgi-bin/token", "wx7101"));
            Assert.Equal("s7101", (string)token["query"]["secret"]);
            string accessToken = ConnectWeChatService.GetJsonValue((string)token["reply"], "access_token");
            List<JObject> sends = WeChatCalls("/cgi-bin/message/template/send").Where(r => (string)r["query"]["access_token"] == accessToken).ToList();
            Assert.Equal(2, sends.Count);
            JObject first = JObject.Parse((string)sends[0]["body"]);
            Assert.Equal("oReader1", (string)first["touser"]);
            Assert.Equal("TPL_CHECKOUT", (string)first["template_id"]);
            Assert.Equal("http://library-portal.example/lib7101/WeChatView.aspx?obj=Notify&recordid=42", (string)first["url"]);
            Assert.Equal("Moby Dick", (string)first["data"]["keyword2"]["value"]);
            Assert.Equal(result, BzObject.SQLGetStringValue("SELECT Result FROM WeChatNotifyHistory WITH(NOLOCK) WHERE OpenID='oReader2' AND templateId='TPL_TODO'"));
        }

        // a posted body reaches the API as UTF-8, Chinese text included
        [Fact]
        public void PostedContentsKeepTheirChineseText()
        {
            ConnectWeChatService.HTTPGetContents(ConnectWeChatService.WeChatUrl("https://api.weixin.qq.com/cgi-bin/menu/create?access_token=t7103"), "{\"name\":\"借阅\"}");
            Assert.Contains(WeChatCalls("/cgi-bin/menu/create"), r => (string)r["body"] == "{\"name\":\"借阅\"}");
        }

        [Fact]
        public void RefusedTokenIsRetriedAndNothingIsSent()
        {
            WechatSetting setting = new WechatSetting { LibraryID = 7102, Domain = "lib7102", AppId = "wx7102", AppSecret = "" };
            Assert.Null(ConnectWeChatService.SendTemplateMessage(setting, 7102, 5, "Todo", "TPL_TODO", "oReader3", new { }, "http://x.example/"));
            Assert.Equal(5, WeChatCalls("/cgi-bin/token", "wx7102").Count);
            Assert.DoesNotContain(WeChatCalls("/cgi-bin/message/template/send"), r => ((string)r["body"]).Contains("oReader3"));
        }

        // a WeChat user gets its WeChatReferring row, which the user cache reads back; its messages go to WeChatRequests
        [Fact]
        public void WeChatUserIsReferredAndItsMessagesKept()
        {
            WechatUser user = new WechatUser("oReader4") { UserID = 5, LibraryID = 7101 };
            Assert.True(user.SaveWeChatReferring(new WechatSetting { LibraryID = 7101 }, false));
            Assert.Equal(user.WeChatUserID, WechatUserContainer.Cache.GetWechatUserByOpenId("oReader4").WeChatUserID);
            int id = ConnectWeChatService.SaveWeChatRequests(user, "hello");
            Assert.Equal("hello", BzObject.SQLGetStringValue("SELECT Message FROM WeChatRequests WITH(NOLOCK) WHERE RecordID={0} AND WechatUserID={1}", id, user.WeChatUserID));
        }

        [Fact]
        public void ExpiryNoticeReachesTheSmsGateway()
        {
            DateTime due = new DateTime(2024, 6, 1);
            string logdb = DataProcessorsBase.BaseInstance.m_LogDBConnection;     // the log database of the site's first application object
            DataProcessorsBase.BaseInstance.m_LogDBConnection = Sql.ConnectionString;
            try
            {
                SendEsms.SendExpiredNotify(3, 5, 99, "Overdue", "13800138000", "Moby Dick", due, "Central Library");
            }
            finally
            {
                DataProcessorsBase.BaseInstance.m_LogDBConnection = logdb;
            }
            JObject sms = Assert.Single(Outside.Received("sms"));
            Assert.Equal("13800138000", (string)sms["query"]["mobile"]);
            Assert.Equal("您所借文献《Moby Dick》将于 " + due.ToString(FormDataList.DATEFORMAT) + " 到期, 请从速归还! 谢谢! 【Central Library】", (string)sms["query"]["content"]);
            Assert.Contains("\"status\":0", (string)sms["reply"]);
            Assert.Equal((string)sms["reply"], BzObject.SQLGetStringValue("SELECT Result FROM SMSNotifyHistory WITH(NOLOCK) WHERE CirculationID=99 AND Phone='13800138000'"));
        }

        [Fact]
        public void BarcodeLookupFindsKnownGoodsAndCachesTheAnswer()
        {
            MerchandiseResponse known = MerchandiseResponse.GetAliMerchandise("6900000000017");
            Assert.Equal(0, known.status);
            Assert.Equal("Green Tea 500ml", known.result.goodsName);
            Assert.Equal(3.50m, known.result.price);

            MerchandiseResponse unknown = MerchandiseResponse.GetAliMerchandise("6900000000099");
            Assert.NotEqual(0, unknown.status);
            Assert.Null(unknown.result);

            // a third lookup gets through only when the earlier answers were closed
            Assert.Equal("Notebook A5", MerchandiseResponse.GetAliMerchandise("6900000000024").result.goodsName);
            Assert.Equal("Hillside", MerchandiseResponse.GetAliMerchandise("6900000000017").result.trademark);
            Assert.Equal(3, Outside.Received("barcode").Count);
            Assert.True(File.Exists(Path.Combine(Outside.Data, "merchandise", "6900000000017.text")));

            // SearchMerchandiseRecord keeps goods it had to look up in 商品信息库
            Assert.Equal("Notebook A5", MerchandiseResponse.SearchMerchandiseRecord("6900000000024").ValueString("商品名称"));
            Assert.Equal("Notebook A5", BzObject.SQLGetStringValue("SELECT 商品名称 FROM 商品信息库 WITH(NOLOCK) WHERE 商品条码='6900000000024'"));
        }

        [Fact]
        public void FeedbackMailReachesTheSmtpServer()
        {
            WebPageLib page = new WebPageLib();
            page.m_QueryRS = page.CreatePageDataSet();
            page.m_QueryRS.AddItem("Subject", "Opening hours");
            page.m_QueryRS.AddItem("EmailFrom", "site@library.example");
            page.m_QueryRS.AddItem("EmailTo", "anyone@elsewhere.example");     // the form names no recipient: feedback goes to the site's address
            page.m_QueryRS.AddItem("Sender", "Li Wei");
            page.m_QueryRS.AddItem("SenderEmail", "liwei@reader.example");
            page.m_QueryRS.AddItem("Comments", "The reading room closes too early <b>again</b>.");
            page.SendFeedBackMail();

            string mail = File.ReadAllText(Assert.Single(Directory.GetFiles(Path.Combine(Outside.Data, "mail"))));
            Assert.Contains("X-Envelope-To: <feedback@support.example>", mail);
            Assert.DoesNotContain("anyone@elsewhere.example", mail);
            Assert.Contains("Subject: Opening hours", mail);
            string[] parts = mail.Split(new[] { "\r\n\r\n" }, 2, StringSplitOptions.None);
            Assert.Contains("Content-Transfer-Encoding: base64", parts[0]);
            string body = Encoding.UTF8.GetString(Convert.FromBase64String(parts[1].Replace("\r\n", "")));
            Assert.Contains("Comments for <b>" + App.m_AppTitle + "</b>", body);
            Assert.Contains("From: Li Wei<br>", body);
            Assert.EndsWith("The reading room closes too early &lt;b&gt;again&lt;/b&gt;.</body></html>", body);

            page.m_QueryRS.AddItem("EmailFrom", "");      // a form without a sender: the mail goes from the default sender
            page.SendFeedBackMail();
            Assert.Contains(Directory.GetFiles(Path.Combine(Outside.Data, "mail")), f => File.ReadAllText(f).Contains("donotreply@mailhost.example"));
        }
    }
}
