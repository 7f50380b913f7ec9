using System;
using System.Text.RegularExpressions;
using System.Xml;
using MelraBex;
using Xunit;

namespace MelraBex.Tests
{
    // form-field HTML and page chrome: menus, URLs, navigator
    [Collection("Application")]
    public class ChromeTests
    {
        private readonly ActiveUserList App;

        public ChromeTests(AppFixture fixture)
        {
            App = fixture.App;
        }

        // a page of Reader.aspx, at second menu 2, main menu 1, left menu 11
        static WebPageLib ReaderPage()
        {
            WebPageLib page = FormTests.NewPage();
            page.ScriptName = "Reader.aspx";
            page.ScreenName = "Reader";
            page.m_CurrentUser.m_SecondMenuID = 2;
            page.m_CurrentUser.m_FirstMenuID = 1;
            page.m_CurrentUser.m_LeftMenuID = 11;
            page.m_WebUserSession.IsCompatable = false;       // no browser check (it reads the request)
            return page;
        }

        const string Name = "O&#39;Neil &amp; &lt;Co&gt;";

        [Fact]
        public void InputFormShowsQueryValuesInEditCarriedAndViewModes()
        {
            WebPageLib page = ReaderPage();
            page.m_QueryRS.AddItem("name", "O'Neil & <Co>");
            page.m_QueryRS.AddItem("fee", 12.5);
            page.m_QueryRS.AddDateTimeItem("due", new DateTime(2024, 3, 5, 14, 30, 0));
            page.m_QueryRS.AddItem("grade", "B");

            page.EditMode = true;
            string form = page.BuildUserInputForm("save", "id=3");
            Assert.StartsWith("<form action=\"Reader.aspx?Job=save&id=3\" method=\"post\" name=\"Reader\">\n", form);
            Assert.Contains("<input type=\"hidden\" name=\"_9state\" value=\"" + page.CSLNPageState.PageGUID + "\">", form);
            Assert.Contains("<input type=\"hidden\" name=\"_9code\" value=\"02010B\">", form);
            Assert.Equal("</form>\n", page.BuildEndUserInputForm());
            Assert.Equal("&nbsp;<input type='text' size='20' maxlength='20' id='name' name='name' value=\"" + Name + "\">", page.TextField("name", 20));
            Assert.Equal("&nbsp;<input type='password' size='8' maxlength='8' name='name' value=\"" + Name + "\">&nbsp;", page.PasswordField("name", 8));
            Assert.Equal("&nbsp;<input type='text' size='8' id='fee' name='_5fee' value='12.50'>&nbsp;", page.MoneyField("fee", 8));
            Assert.Equal("&nbsp;<input type='text' size='10' id='due' name='_3due' value='2024-03-05'>&nbsp;", page.DateField("due", 10));
            Assert.Equal("&nbsp;<select name=\"grade\" size=\"1\" width=\"100\"><option value=\"A\">A<option value=\"B\" selected>B</select>",
                page.FixedListBoxField("grade", "A,B", 0));

            page.SetDisableEditMode(true);                  // edit switched off: no form, values carried in hidden fields
            Assert.Equal("", page.BuildUserInputForm("save", null));
            Assert.Equal("&nbsp;<input type='hidden' name='name' value=\"" + Name + "\">" + Name + "&nbsp;", page.TextField("name", 20));
            Assert.Equal("<input type='hidden' name='_5fee' value='12.50'>&nbsp;12.50&nbsp;", page.MoneyField("fee", 8));

            page.SetDisableEditMode(false);
            page.EditMode = false;                          // view only: text alone, cut to the field length
            Assert.Equal("&nbsp;O&#39;Nei&nbsp;", page.TextField("name", 5));
            Assert.Equal("&nbsp;2024-03-05&nbsp;", page.DateField("due", 10));
            Assert.Equal("&nbsp;B&nbsp;", page.FixedListBoxField("grade", "A,B", 0));
        }

        // a message shown with its tags escaped (a text box in view mode, a builder's FormatMessage) keeps a
        // link's address and text, encoded, and no other attribute or markup; a script address, an icon token
        // or a web address with a quote in it ends no attribute
        [Fact]
        public void MessagesWithoutTagsKeepOnlyTheAddressAndTextOfALink()
        {
            WebPageLib page = ReaderPage();
            page.m_QueryRS.AddItem("notes", "See <a href='List.aspx' onmouseover='x()'>list</a> {a'onload=y} <a href=\"javascript:z()\">go</a>");
            Assert.Contains("See <a href='List.aspx'>list</a> {a'onload=y} <a href=''>go</a>", page.TextBox("notes", 40, 3));
            Assert.Equal("<a href='http://x.example/'>http://x.example/</a>'onmouseover='y()",
                page.FormatMessage("http://x.example/'onmouseover='y()", true, false, false));

            ListBuilder list = new ListBuilder(page, 300, null, null);
            Assert.Equal("<a href='List.aspx'>list&lt;b&gt;</a>x&lt;/b&gt;&lt;/a&gt;",
                list.FormatMessage("<a href='List.aspx' onmouseover='x()'>list<b>x</b></a>", false, false));
        }

        [Fact]
        public void OptionListsMarkTheSelectedValue()
        {
            WebPageLib page = ReaderPage();
            // plain lists: case-insensitive, trailing blanks ignored; a value not listed is added selected, "0" is not
            Assert.Equal("<option value=\"A\">A<option value=\"B\" selected>B", page.OptionListBoxString("A,B", "b ", 0));
            Assert.Equal("<option value=\"A\">A<option value=\"B\">B<option value=\"c\" selected>c", page.OptionListBoxString("A,B", "c", 0));
            Assert.Equal("<option value=\"A\">A<option value=\"B\">B", page.OptionListBoxString("A,B", "0", 0));
            // text,value pairs; start skips pairs
            Assert.Equal("<option value=\"2\" selected>Two\n<option value=\"3\">Three\n", page.OptionListBoxString("One,1,Two,2,Three,3", 2, 1));

            page.m_QueryRS.AddItem("sex", "m");
            page.m_QueryRS.AddItem("level", 3);
            page.m_QueryRS.AddItem("tags", "b,c");
            page.EditMode = true;
            Assert.Equal("&nbsp;<select name='sex' size='1' width='100'><option value=\"F\">女\n<option value=\"M\" selected>男\n</select>",
                page.ConstantListBoxField("sex", "女,F,男,M", 0, 0));
            Assert.Equal("<select name=\"level\" id=\"level\"  size=\"1\" width=\"100\" onchange=\"go()\">\n<option value=\"1\">低\n<option value=\"3\" selected>高\n</select>",
                page.FixedListBoxFieldWithTrigger("level", "低,1,高,3", 0, "go()"));
            string checks = page.ConstantMultiFielsCheckBoxField(false, "tags", "甲|a,乙|b,丙|c", 0, 2, null);
            Assert.Contains("value=\"b\" checked", checks);
            Assert.Contains("value=\"a\" >", checks);
            Assert.DoesNotContain("丙", checks);             // count stops after two boxes

            page.SetDisableEditMode(true);                  // shown as the option text, value carried
            Assert.Equal("<input type='hidden' name='level' value=\"3\">&nbsp;高&nbsp;", page.FixedListBoxFieldWithTrigger("level", "低,1,高,3", 0, "go()"));
            Assert.Equal("<input type='hidden' name='tags' value=\"b,c\">&nbsp;乙,&nbsp;丙&nbsp;", page.ConstantMultiFielsCheckBoxField(false, "tags", "甲|a,乙|b,丙|c", 0, 0, null));
            Assert.Equal("未知", WebPageLib.ConstantMultiFielsNumberValue("未知|null,一|1,二|2", ""));
            Assert.Equal("二", WebPageLib.ConstantMultiFielsNumberValue("未知|null,一|1,二|2", "2.0"));
        }

        [Fact]
        public void MoneyDateAndRecordIdFormats()
        {
            WebPageLib page = ReaderPage();
            page.EditMode = true;
            page.SetDisableEditMode(true);
            Assert.Equal("<input type='hidden' name='_5fee' value='-1234.50'>&nbsp;-1234.50&nbsp;", page.MoneyField("fee", -1234.5, 8));
            Assert.Equal("<input type='hidden' name='_5fee' value='7.13'>&nbsp;7.13&nbsp;", page.MoneyField("fee", 7.125001, 8));
            // dates: the "no date" values show empty, date-times keep the time
            page.m_QueryRS.AddDateTimeItem("due", FormDataList.INVALIDDATETIME);
            Assert.Equal("&nbsp;&nbsp;", page.DateField("due", 10));
            page.SetDisableEditMode(false);
            Assert.Contains("value=''", page.DateField("due", FormDataList.DATE1900_01_01));
            Assert.Equal("&nbsp;<input type='text' size='19' maxlength='19' id='at' name='_4at' value=\"2024-03-05 14:30:00\">&nbsp;",
                page.DateTimeField("at", new DateTime(2024, 3, 5, 14, 30, 0), 19));
            Assert.Equal("&nbsp;000042&nbsp;", page.RecordIDField(42));
            Assert.Equal("&nbsp;(000042)&nbsp;", page.RecordIDField(-42));
            Assert.Equal("&nbsp;*****&nbsp;", page.RecordIDField(0));
        }

        static XmlElement Node(string xml)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xml);
            return doc.DocumentElement;
        }

        [Fact]
        public void SecondMenuAndUrlsCarryTheMenuPosition()
        {
            App.ScanXMLSettingTag(Node("<WEBMENU name='ChrLib'>" +
                "<MENUTEXT tabid='1'>借阅</MENUTEXT><MENUURL job='&amp;job=loan'>Loan.aspx</MENUURL>" +
                "<MENUTEXT tabid='2'>$images/tab.gif</MENUTEXT><MENUURL>Pic.aspx?a=1</MENUURL>" +
                "<MENUTEXT tabid='3'>Help</MENUTEXT><MENUURL>javascript:help()</MENUURL>" +
                "<MENUTEXT>chrsub</MENUTEXT><MENUCONDITIONS options='INCLUDE'/></WEBMENU>"));
            App.ScanXMLSettingTag(Node("<WEBMENU name='ChrSub'><MENUTEXT tabid='7'>续借</MENUTEXT><MENUURL>Renew.aspx</MENUURL></WEBMENU>"));
            WebPageLib page = ReaderPage();
            string menu = page.BuildSecondMenu("chrlib", 1);
            Assert.StartsWith("<table id=\"smenu_chrlib\"", menu);
            Assert.Contains("<td id=\"smenu_1_A\" bgcolor='#E9B179'><img border=0 src='images/YellowTabLeft.gif'>", menu);
            Assert.Contains("HREF=\"Loan.aspx?_9Click=010100&job=loan\"><span id=\"smenu_text_1\">借阅</span>", menu);
            Assert.Equal("借阅", page.SecondMenuName);        // the current tab names the page; a tab click resets the left menu
            Assert.Contains("href=\"Pic.aspx?a=1&_9Click=020100\"><img border='0' src='images/tab.gif'>", menu);
            Assert.Contains("HREF=\"javascript:help()\">", menu);
            Assert.Contains("<td id=\"smenu_7_A\" bgcolor='#B5BCC4'><img border=0 src='images/GreyTabLeft.gif'>", menu);   // included list
            Assert.Contains("HREF=\"Renew.aspx?_9Click=070100\">", menu);
            Assert.Contains("<tr><td colspan='11' bgcolor='#888888'", menu);   // 3 + 1 + 3 + 3 cells and the filler
            Assert.Equal("", page.BuildSecondMenu("nosuchmenu", 1));
            // a button whose text names an image closes its link
            Assert.Equal("<a class='SmallButton' href='Loan.aspx'><img border='0' src='images/go.gif'></a>\n", WebPageLib.ButtonSimpleBuilder("Loan.aspx", "$images/go.gif", 0));
            Assert.Equal("<a class='BigButton' href='Loan.aspx'><img border='0' src='images/go.gif'></a>\n", WebPageLib.BigButtonBuilder("Loan.aspx", "$images/go.gif", 0));

            Assert.Equal("Reader.aspx?_9code=02010B&job=list", page.URLBuilder("&job=list"));
            Assert.Equal("Book.aspx?id=1&_9code=02010B&job=x&recordid=5", page.URLBuilder("Book.aspx?id=1", "&job=x", 5));
            page.m_Inframe = true;
            Assert.Equal("Reader.aspx?_9code=07010B&Inframe=yes&a=b", page.URLBuilder(null, null, 7, 0, "a=b"));
            Assert.Equal("Reader.aspx?_9code=02010B&Inframe=yes&recordid=9", page.URLBuilder(null, null, 0, 9, null));
        }

        static string PageLine(string html)
        {
            string text = Regex.Replace(html, "<[^>]+>", "").Replace("&nbsp;", " ").Replace("&lt;", "<").Replace("&gt;", ">");
            return Regex.Replace(text, "\\s+", " ").Trim();
        }

        [Fact]
        public void NavigatorBarPagesAtTheEdges()
        {
            WebPageLib page = ReaderPage();
            string bar = page.BuildNavigatorBar("共20条", "List.aspx", 20, 20, true, null);
            Assert.Equal("共20条", PageLine(bar));           // one full page: no page numbers

            page.Offset = 20;                               // second and last page of 21 rows
            bar = page.BuildNavigatorBar("共21条", "List.aspx?k=1", 21, 20, true, "c9");
            Assert.Equal("共21条,页码: <<< 1 2", PageLine(bar));
            Assert.Contains("href='List.aspx?k=1&_9code=02010B&CacheKey=c9&off=0' Target='_self'>&lt;&lt;&lt;</a>", bar);

            page.Offset = 150;                              // page 16 of 30: thinned links on both sides
            bar = page.BuildNavigatorBar("共300条", "xmlhttprequest.aspx?_9code=1", 300, 10, true, null);
            Assert.Equal("共300条,页码: <<< 1 4 7 .. 12 13 14 15 16 17 18 19 20 .. 24 27 30 >>>", PageLine(bar));
            Assert.Contains("href=\"javascript:AJAXLoader('xmlhttprequest.aspx?_9code=1&off=160', '');\" Target='_self'>&gt;&gt;&gt;</a>", bar);

            page.Offset = 290;                              // last page: no next link, no trailing gap
            bar = page.BuildNavigatorBar("共300条", "List.aspx", 300, 10, true, null);
            Assert.EndsWith(".. 26 27 28 29 30", PageLine(bar));
        }
    }
}
