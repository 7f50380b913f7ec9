using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.Hosting;
using MelraBex;
using Xunit;

namespace MelraBex.Tests
{
    // text templates (TemplateSets), ASPX page pieces (AspxPageData), script lines (ScriptText)
    [Collection("Application")]
    public class TemplateTests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), "tpl-" + Guid.NewGuid().ToString("N"));

        public TemplateTests(AppFixture fixture)
        {
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        string WriteFile(string name, string text)
        {
            string path = Path.Combine(dir, name);
            File.WriteAllText(path, text);
            return path;
        }

        static string Pieces(TemplateSets template)
        {
            return string.Join("|", template.Components.DataList.Select(e => e.Type == PAGEELEMENTTYPE.模板 ? "{" + e.Text + "}" : e.Text));
        }

        static string Pieces(AspxPageData page)
        {
            return string.Join("|", page.DataList.Select(e => e.Type + ":" + e.Text));
        }

        // each line in [..], each block of an if/while in (..), an else block headed by its own line
        static string Lines(ScriptLineList list)
        {
            StringBuilder text = new StringBuilder();
            foreach (ScriptText line in list)
            {
                text.Append("[" + line.m_ScriptText.Replace("  ", " ") + "]");
                if (line.m_LineList != null)
                {
                    foreach (ScriptLineList block in line.m_LineList)
                    {
                        text.Append("(" + (block.m_ScriptText == null ? "" : block.m_ScriptText.m_ScriptText.Replace("  ", " ") + ":") + Lines(block) + ")");
                    }
                }
            }
            return text.ToString();
        }

        static ScriptLineList Build(string script)
        {
            ScriptLineList list = new ScriptLineList();
            new ScriptText(script).BuildScriptLineList(list, 0);
            return list;
        }

        static void OnServer(SERVERTYPE type, Action action)
        {
            SERVERTYPE was = DataProcessorsBase.BaseInstance.m_ServerType;
            DataProcessorsBase.BaseInstance.m_ServerType = type;
            try
            {
                action();
            }
            finally
            {
                DataProcessorsBase.BaseInstance.m_ServerType = was;
            }
        }

        // a list template file with its header, filled from a record as FormDataList.Rendering does it
        [Fact]
        public void TemplateFileRendersRecordValuesIntoPlaceholders()
        {
            string path = WriteFile("NewsList.HTML", "{CONTENTID:12, VIEWER:News.aspx, CLASS:hot, AUTOLIST:off}\r\n" +
                "<li class=\"x\">{title:L5} - {author:N}</li>\n<p>{notes}</p>\n");
            TemplateSets template = TemplateSets.GetTemplateInfo(path);     // mixed-case name: no lower-casing on the way
            Assert.Equal("12", template.ContentID);
            Assert.Equal("News.aspx", template.Viewer);
            Assert.Equal("hot", template.ClassName);
            Assert.False(template.自动生成列表);
            TemplateItem author = template.Components.DataList[3].Template;
            Assert.True(author.DisableLink);
            Assert.Equal(0, author.MaxLength);

            FormDataList record = new FormDataList("doc");
            record.AddItem("title", "Hello World");
            record.AddItem("author", "Ann");
            PageItemBuiler html = new PageItemBuiler(null);
            record.Rendering(html, null, null, template, (page, row, item) => "?" + item.Name, null);
            Assert.Equal("<li class=\"x\">Hello-Ann</li>\n<p>?notes</p>", html.ToString());

            // the key/value list fills the same template; no :L means no cut
            DataPairList pairs = new DataPairList();
            pairs.Add("title", "Hello World");
            pairs.Add("author", "Ann");
            html = new PageItemBuiler(null);
            pairs.Rendering(html, 1, template, null);
            Assert.Equal("<li class=\"x\">Hello-Ann</li>\n<p></p>", html.ToString());

            // a Chinese label names its column: 上月借阅数 is last month's loans
            FormDataList loans = new FormDataList("doc");
            loans.AddItem("lastyear", 40);
            loans.AddItem("lastmonth", 3);
            html = new PageItemBuiler(null);
            loans.Rendering(html, null, null, TemplateSets.FromText("{上月借阅数}"), null, null);
            Assert.Equal("3", html.ToString());
        }

        [Fact]
        public void TemplateHeaderAndBracesAreReadByTheirRules()
        {
            TemplateSets template = TemplateSets.FromText("{CONTENTID:7,最新,VIEWER:}{title}<br>");
            Assert.Equal("{title}|<br>", Pieces(template));              // the body may follow the header at once
            Assert.Equal("7", template.ContentID);
            Assert.Equal(内容选择.最新, template.内容选择);
            Assert.Null(template.Viewer);                                // an empty value is skipped
            Assert.False(template.自动生成列表);                          // FromText: no automatic list

            template = new TemplateSets();
            template.ParseTemplate("  <b>{CONTENTID:7}</b>");
            Assert.True(template.自动生成列表);
            Assert.Null(template.ContentID);                             // only a header at the start counts
            Assert.Equal("<b>|{CONTENTID}|</b>", Pieces(template));

            template = TemplateSets.FromText("a {x:N:L3} b");
            Assert.Equal("a|{x}|b", Pieces(template));                   // spaces around a placeholder drop
            Assert.Equal(3, template.Components.DataList[1].Template.MaxLength);
            Assert.True(template.Components.DataList[1].Template.DisableLink);
            Assert.Equal("abc|{x", Pieces(TemplateSets.FromText("abc {x")));   // an unclosed brace stays text, once
        }

        [Fact]
        public void TemplateFileIsCachedOnlyOnProductionServers()
        {
            string path = WriteFile("Cached.txt", "<i>{name}</i>");
            TemplateSets first = TemplateSets.GetTemplateInfo(path);         // PRODUCTION is the default server type
            File.WriteAllText(path, "<b>{other}</b>");
            TemplateSets again = TemplateSets.GetTemplateInfo(path);
            Assert.Same(first, again);
            Assert.Equal(1, again.RunCount);
            Assert.Same(first, TemplateSets.Cache[path]);

            OnServer(SERVERTYPE.TEST, () =>
            {
                TemplateSets fresh = TemplateSets.GetTemplateInfo(path);
                Assert.NotSame(first, fresh);
                Assert.Equal("<b>|{other}|</b>", Pieces(fresh));
            });
            Assert.Empty(TemplateSets.GetTemplateInfo(Path.Combine(dir, "missing.txt")).Components.DataList);
        }

        // an aspx page split into text, calls, templates, include and body tags
        [Fact]
        public void AspxPageSplitsIntoTextCallsTemplatesAndBody()
        {
            WriteFile("menu.inc", "<ul><%=Menu(1)%></ul>\n");
            string path = WriteFile("Default.aspx", "<%@ Page Language=\"C#\" %>\n" +
                "<html><head><script src=\"js/jquery-1.8.js\"></script></head>\n" +
                "<body class=\"home\">\n<h1><%=GetTitle(\"News\", 3)%></h1>\n<!-- a comment -->\n" +
                "<!--{ {CONTENTID:5}\n<li>{title}</li>}-->\n<!-- #include file=\"menu.inc\" -->\n" +
                "<%=GetEndingScripts()%>\n</body>\n</html>\n");
            AspxPageData page;
            object appVPath = AppDomain.CurrentDomain.GetData(".appVPath"), appPath = AppDomain.CurrentDomain.GetData(".appPath");
            AppDomain.CurrentDomain.SetData(".appVPath", "/");                 // the site root, for Server.MapPath
            AppDomain.CurrentDomain.SetData(".appPath", dir + "/");
            HttpContext.Current = new HttpContext(new SimpleWorkerRequest("Default.aspx", "", TextWriter.Null));
            try
            {
                page = AspxPageData.GetAspxPageData("Default", path);
            }
            finally
            {
                HttpContext.Current = null;
                AppDomain.CurrentDomain.SetData(".appVPath", appVPath);
                AppDomain.CurrentDomain.SetData(".appPath", appPath);
            }

            Assert.Equal("文章:<html><head><script src=\"js/jquery-1.8.js\"></script></head>\n|开始:<body class=\"home\">|文章:<h1>|" +
                "函数:GetTitle(\"News\", 3)|文章:</h1>\n|模板:{CONTENTID:5}\n<li>{title}</li>|文章:<ul>|函数:Menu(1)|文章:</ul>|" +
                "结束:</body>|文章:</html>", Pieces(page));
            Assert.True(page.JQuery);
            PELNEDORMethod call = page.DataList[3].Method;
            Assert.Equal("GetTitle", call.MethodName);
            Assert.Equal("News", call.GetString(0));
            Assert.Equal(3, call.GetInt(1));
            TemplateSets list = page.DataList[5].Template;
            Assert.Equal("5", list.ContentID);
            Assert.Equal("<li>|{title}|</li>", Pieces(list));
        }

        [Fact]
        public void AspxPage2KeepsOnlyTheCenterContent()
        {
            string path = WriteFile("Center.aspx", "<html><body><div class=\"center-content\"><p><%=Show(\"x\")%></p>\n" +
                "<!-- #include file=\"footer.inc\" --></div></body></html>");
            AspxPageData page = AspxPageData.GetAspxPageData2("Center", path);
            Assert.Equal("文章:<p>|函数:Show(\"x\")|文章:</p>", Pieces(page));
            Assert.Same(page, AspxPageData.GetAspxPageData2("Center", path));    // cached on production

            OnServer(SERVERTYPE.TEST, () =>
            {
                string whole = WriteFile("Whole.aspx", "<body>\n<p>a</p></body>");   // no marker: the whole page
                Assert.Equal("开始:<body>|文章:<p>a</p>|结束:</body>", Pieces(AspxPageData.GetAspxPageData2("Whole", whole)));
                Assert.False(AspxPageData.Cache.ContainsKey(whole));
            });
        }

        // a form script as PageDataSet.ScriptExecute runs it through the line list
        [Fact]
        public void ScriptRunsElseIfChainsUnbracedBodiesAndComments()
        {
            PageDataSet data = new PageDataSet(new ProcessHandle((WebPageLib)null), null);
            object result = data.ScriptExecute("var a = 2 // two\n" +
                "var b = 0\n" +
                "if a == 1 { b = 10 } else if a == 2 { b = 20 } else { b = 30 }\n" +
                "// b is 20 now\n" +
                "if b > 5\n  if a > 1\n    b = b + 1\n" +
                "return b");
            Assert.Equal(21, Utils.GetObjectIntegerValue(result));
        }

        [Fact]
        public void ScriptLinesNestIntoBlocks()
        {
            Assert.Equal("[var a = 1][if a > 1]([b = 2])(elseif a == 1:[b = 3])(else:[b = 4])" +
                "[while a < 3]([a = a + 1])[if a > 0]([if b > 0]([c = 1]))[d = \"x; y // z\"]",
                Lines(Build("var a = 1 // first\n\tif a > 1 { b = 2 } else if a == 1 { b = 3 }\nelse\n{ b = 4 }\n" +
                "while a < 3 {\n a = a + 1; }\nif a > 0\n  if b > 0\n    c = 1\nd = \"x; y // z\"  // q")));
            Assert.Equal("[if a > 1]([b = 2])(else:[b = 3])[c = 4]", Lines(Build("if a > 1\n b = 2\nelse\n b = 3\nc = 4")));
        }

        [Fact]
        public void ScriptSyntaxErrorsThrowOnlyOnBetaServers()
        {
            OnServer(SERVERTYPE.BETA, () =>
            {
                Assert.Throws<ScriptException>(() => Build("a = 1\n{ b = 2 }"));
                Assert.Throws<ScriptException>(() => Build("while a < 3 { }"));
            });
            OnServer(SERVERTYPE.TEST, () =>
            {
                Assert.Equal("[a = 1][b = 2]", Lines(Build("a = 1\n{ b = 2 }")));      // logged, and the lines kept
                Assert.Equal("[while a < 3]()", Lines(Build("while a < 3 { }")));
            });
            Assert.Throws<ScriptException>(() => Build("a = \"open\nb = 1"));         // a string ends on its line
        }
    }
}
