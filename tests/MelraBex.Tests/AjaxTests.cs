using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Web;
using System.Xml;
using MelraBex;
using Xunit;

namespace MelraBex.Tests
{
    // A page of the site with one AJAX handler, named in the function list as AJAXFUNHANDLER='Echo'.
    public class AjaxTestPage : WebPageLib
    {
        public void AJAX_Echo(AjaxAgrs args)
        {
            AjaxContent.AjaxFormat("<div id=\"{0}\">{1}</div>", AjaxContent.HTMLHolder, AjaxContent.Args);
            AjaxContent.AjaxSetText("Record", "{0}|{1}", (int)args.AjaxJob, RecordID);
            AjaxContent.FormatAjaxCmd("JSONData", new string('x', 12000));
            AjaxContent.FormatLoadContents("leftcontents");
        }

        // 35 rows, ten a page, through the library's pager
        public void AJAX_Rows(AjaxAgrs args)
        {
            AjaxContent.AjaxFormat("rows {0}-{1}\n", Offset + 1, Offset + 10);
            AjaxContent.AjaxFormat(AjaxContent.FormatNavigator("rows", Offset, 35, 10));
        }
    }

    // AJAX: the function list read at start, and an AJAX request by page token
    [Collection("Application")]
    public class AjaxTests
    {
        private readonly ActiveUserList App;

        const string FunctionList = @"<FUNCTIONLIST>
  <!-- reading room -->
  <FUNCTIONS WEBMENU='Main'>
    <!-- saved page tokens carry the index -->
    <FUNCTION NAME='HomePage' AJAXCLASS='Home' />
    <FUNCTION NAME='Echo' AJAXINDEX='7' TABID='3' AJAXFUNHANDLER='Echo' />
    <FUNCTION NAME='Rows' AJAXINDEX='5' AJAXFUNHANDLER='Rows' />
  </FUNCTIONS>
</FUNCTIONLIST>";

        public AjaxTests(AppFixture fixture)
        {
            App = fixture.App;
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(FunctionList);
            AjaxFunction.Buildins = null; // built once per process, as at a fresh start
            App.ScanXMLSettingTag(doc.DocumentElement);
        }

        // reads the answer as the client does: '@', 2-digit name length, name, value length
        // (4 digits, or '-' and 8 digits), value; what follows the commands is the holder's HTML
        static List<KeyValuePair<string, string>> ParseAnswer(string text, out string html)
        {
            List<KeyValuePair<string, string>> commands = new List<KeyValuePair<string, string>>();
            int p = 0;
            while (p < text.Length && text[p] == '@')
            {
                int n = int.Parse(text.Substring(p + 1, 2));
                string name = text.Substring(p + 3, n);
                p += 3 + n;
                int width = text[p] == '-' ? 8 : 4;
                if (width == 8) p++;
                int len = int.Parse(text.Substring(p, width));
                commands.Add(new KeyValuePair<string, string>(name, text.Substring(p + width, len)));
                p += width + len;
            }
            html = text.Substring(p);
            return commands;
        }

        [Fact]
        public void FunctionListKeepsItsIndexAndTabAndSkipsComments()
        {
            AjaxFunction echo = AjaxFunction.Buildins.GetAjaxFunctionInfo("Echo");
            Assert.Equal(7, echo.AjaxIndex);
            Assert.Equal(3, echo.TabID);
            Assert.Equal("AJAX_Echo", echo.AjaxFunHandler);
            Assert.Same(echo, AjaxFunction.Buildins.GetAjaxFunctionInfo(7));
            Assert.Equal(1, AjaxFunction.HomePageIdx); // no AJAXINDEX: the order of the file
            Assert.Null(AjaxFunction.Buildins.GetAjaxFunctionInfo(2));
        }

        [Fact]
        public void AjaxRequestRunsTheTokenFunctionAndAnswersCommandsAndHtml()
        {
            PageAttribute token = new PageAttribute(JAAXPAGE.HOME);
            token.SetAjaxIndex("Echo");
            token.JobID = AJAXJOB.JobIDEdit;
            token.ObjectID = 42;

            string html;
            List<KeyValuePair<string, string>> commands = ParseAnswer(Run(token.PageGUID + "&flags=&args=" + HttpUtility.UrlEncode("a b") + "&holder=MainContent"), out html);
            Assert.Equal(3, commands.Count);
            Assert.Equal(new KeyValuePair<string, string>("SETTEXT", "Record|21|42"), commands[0]);
            Assert.Equal("JSONData", commands[1].Key);
            Assert.Equal(12000, commands[1].Value.Length);
            Assert.Equal(new KeyValuePair<string, string>("LOADCONTENTS", "leftcontents"), commands[2]);
            Assert.Equal("<div id=\"MainContent\">a b</div>", html);
        }

        // one AJAX request to the page
        static string Run(string query)
        {
            AjaxTestPage page = new AjaxTestPage();
            StringWriter output = new StringWriter();
            HttpContext context = new HttpContext(new HttpRequest("AjaxPanel.aspx", "http://localhost/AjaxPanel.aspx", query), new HttpResponse(output));
            HttpContext.Current = context;
            try
            {
                typeof(System.Web.UI.Page).GetMethod("SetContext", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(page, new object[] { context });
                // what OnInit sets up past the expiry gate for a request with a page token
                page.CSLNPageState = PageAttribute.FromURL(page.Request.RawUrl);
                page.m_WebUserSession = new UserSessionData("ajax-test");
                page.m_CurrentUser = page.m_WebUserSession.GetUserSession("/");
                page.m_QueryRS = page.CreatePageDataSet();
                page.AjaxContent = new AjaxContentBuiler(page);

                page.ProcessAjaxRequest();
                context.Response.Flush();
            }
            finally
            {
                HttpContext.Current = null;
            }
            return output.ToString();
        }

        // the pager link of a label, as the client sends it back: token, flags, args, holder
        static Match Link(string html, string label)
        {
            return Regex.Match(html, @"AjaxRequest\('([^']*)', '([^']*)', '([^']*)', '([^']*)'\);;?"">" + label + "<");
        }

        // a pager link's token carries its offset to the page, which lists that page and links next/previous from it
        [Fact]
        public void PagerLinkTokenGivesThePageItsOffset()
        {
            PageAttribute token = new PageAttribute(JAAXPAGE.HOME);
            token.SetAjaxIndex("Rows");
            string html;
            ParseAnswer(Run(token.PageGUID + "&flags=&args=&holder=List"), out html);
            Assert.StartsWith("rows 1-10\n", html);
            Assert.Contains("共4页", html);

            Match page3 = Link(html, "3");
            ParseAnswer(Run(page3.Groups[1].Value + "&flags=" + page3.Groups[2].Value + "&args=" + HttpUtility.UrlEncode(page3.Groups[3].Value) + "&holder=" + page3.Groups[4].Value), out html);
            Assert.StartsWith("rows 21-30\n", html);
            Assert.Equal(30, PageAttribute.FromURL(Link(html, "下一页").Groups[1].Value).Offset);
            Assert.Equal(10, PageAttribute.FromURL(Link(html, "上一页").Groups[1].Value).Offset);
        }
    }
}
