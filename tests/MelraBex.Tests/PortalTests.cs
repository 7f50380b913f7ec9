using System;
using System.IO;
using MelraBex;
using Xunit;

namespace MelraBex.Tests
{
    // portal page layout: rows/columns/content boxes -> HTML table, binary persistence, layout editing
    [Collection("Application")]
    public class PortalTests
    {
        public PortalTests(AppFixture fixture)
        {
        }

        // a site page: the content behind the boxes comes from the page's overrides
        class PortalPage : WebPageLib
        {
            public string SiteName { get { return "Reading Room"; } }

            public override string GetPageCurrentText(int contentid)
            {
                if (contentid == 99) throw new InvalidOperationException("no such text");
                return "Text " + contentid + " of <%=SiteName%>";
            }

            public override DocumentsObjectList GetTopicDocumentsObjectList(int contentid)
            {
                DocumentsObjectList docs = new DocumentsObjectList();
                docs.Add(new DocumentsObject(CONTENTFORMAT.TEXT, "First", 11) { PostDate = new DateTime(2020, 5, 6, 10, 30, 0) });
                docs.Add(new DocumentsObject(CONTENTFORMAT.TEXT, "Undated", 12));
                docs.Add(new DocumentsObject(CONTENTFORMAT.TEXT, "Third", 13));
                return docs;
            }

            public override HtmlElement GetBuildinObjectTable(PageContentObject ObjectInfo)
            {
                return new TDText("[" + ObjectInfo.ContentKey + "]");
            }
        }

        // as FormTests.NewPage() sets a page up
        static PortalPage NewPage()
        {
            PortalPage page = new PortalPage();
            page.m_WebUserSession = new UserSessionData();
            page.m_CurrentUser = page.m_WebUserSession.GetUserSession("/");
            page.m_QueryRS = page.CreatePageDataSet();
            page.CSLNPageState = PageAttribute.FromURL("/Management.aspx");
            return page;
        }

        static PageBodyColumn Column(string width, params PageContentObject[] boxes)
        {
            PageBodyColumn col = new PageBodyColumn();
            col.Width = width;
            col.ColumnName = "col " + width;
            col.ContentObjectList.AddRange(boxes);
            return col;
        }

        static PageBodyRow Row(string name, params PageBodyColumn[] cols)
        {
            PageBodyRow row = new PageBodyRow();
            row.RowName = name;
            row.BodyColumnList.AddRange(cols);
            return row;
        }

        static string Build(PageProperty layout)
        {
            PageBuilder builder = new PageBuilder(NewPage());
            Assert.True(builder.BuildPage(layout));
            return builder.Builder.ToString();
        }

        static byte[] Save(PageProperty layout)
        {
            SerializationWriter sw = SerializationWriter.GetWriter();
            layout.SerializationWrite(sw);
            sw.Flush();
            return ((MemoryStream)sw.BaseStream).ToArray();
        }

        [Fact]
        public void PortalLayoutBuildsItsTableAndReadsBackTheSame()
        {
            PageProperty layout = new PageProperty { ItemKey = "P3", StyleTitle = "Title", Width = "760" };
            PageContentObject divider = new PageContentObject { ContentKey = "DIVIDER", Height = "4", BgColor = "#cccccc" };
            PageContentObject doc = new PageContentObject
            {
                ContentKey = "文章:7", ContentID = 7, Header = "Welcome", ShowHeader = true, HerderHTML = "<b><%=Header%></b>",
                Height = "120", Border = 1, BgColor = "#ffffee", Align = "center", DocKey = "D7", ContentName = "welcome"
            };
            layout.BodyRowList.Add(Row("top",
                Column("200", divider),
                Column("60%", doc),
                Column("150", new PageContentObject { Header = "not chosen yet" })));          // box without content
            layout.BodyRowList.Add(Row("unused", Column("333", new PageContentObject { ContentKey = "" })));

            string html = Build(layout);

            // one page row (plus the divider's cell): the empty column and the empty row are left out
            Assert.Equal(2, Count(html, "<TD align=\"center\"><TABLE"));
            Assert.Contains("<TD Width=\"200\" align=\"center\" valign=\"top\">", html);
            Assert.Contains("<TD Width=\"60%\" align=\"center\" valign=\"top\">", html);
            Assert.DoesNotContain("Width=\"150\"", html);
            Assert.DoesNotContain("Width=\"333\"", html);
            Assert.True(html.IndexOf("Width=\"200\"") < html.IndexOf("Width=\"60%\""));
            // divider, then the document box: header script run on the box, text script run on the page
            Assert.Contains("<TD Height=\"4\" bgcolor=\"#cccccc\"><img src='", html);
            Assert.Contains("<TD class=\"TextContent\" Height=\"120\" align=\"center\" valign=\"top\" bgcolor=\"#ffffee\"><TABLE border=\"1\"", html);
            Assert.Contains("<TD class=\"TextHeader\" Height=\"32\" align=\"center\" nowrap><b>Welcome</b></TD>", html);
            Assert.Contains(">Text 7 of Reading Room</TD>", html);
            Assert.Contains(" width=\"100%\" id=\"top\">", html);     // the row's table is named after the row

            byte[] saved = Save(layout);
            PageProperty back = new PageProperty();
            back.SerializationRead(new SerializationReader(new MemoryStream(saved)));

            Assert.Equal(html, Build(back));
            Assert.Equal(saved, Save(back));                 // every field read into the one it was written from
            Assert.Equal("top", back.BodyRowList[0].RowName);
            Assert.Equal(doc.ItemID, back.BodyRowList[0].BodyColumnList[1].ContentObjectList[0].ItemID);
        }

        [Fact]
        public void ContentBoxesListBuiltinAndFailingBox()
        {
            PageContentObject list = new PageContentObject
            {
                ContentKey = "目录:5", ContentID = 5, MaxLineCount = 2, ShowPostDate = true,
                ShowHeader = true, Header = "News", ShowHeaderBackground = true, HeaderBackground = "images/h.gif"
            };
            PageContentObject broken = new PageContentObject { ContentKey = "文章:99", ContentID = 99 };
            PageContentObject builtin = new PageContentObject { ContentKey = "NEWS", Align = "right" };
            PageProperty layout = new PageProperty();
            layout.BodyRowList.Add(Row("main", Column("100%", list, broken, builtin)));
            PortalPage page = NewPage();

            string html = Build(layout);

            // header: background image under the home URL, the header text
            Assert.Contains(" background=\"" + page.HomeURL + "images/h.gif\">News&nbsp;</TD>", html);
            // at most MaxLineCount titles, then a "more" link to the topic
            Assert.Contains("href=\"Index.aspx?contentid=11\">First</a></TD>\n<TD class=\"TextContent\" align=\"right\" nowrap>2020-05-06 10:30</TD>", html);
            Assert.Contains("href=\"Index.aspx?contentid=12\">Undated</a></TD>\n<TD class=\"TextContent\" align=\"right\" nowrap>&nbsp;</TD>", html);
            Assert.DoesNotContain("contentid=13", html);
            Assert.Contains("href=\"Index.aspx?contenttype=10&contentid=5\"> 更多 .. </a>", html);
            // the box whose text fails is left out, the boxes around it stay
            Assert.DoesNotContain("Text 99", html);
            Assert.Contains("<TD align=\"right\"><TABLE", html);
            Assert.Contains("[NEWS]", html);
            Assert.True(html.IndexOf("更多") < html.IndexOf("[NEWS]"));

            list.MaxLineCount = 0;                            // no limit: every title, no "more" link
            string all = Build(layout);
            Assert.Contains("contentid=13\">Third</a>", all);
            Assert.DoesNotContain("更多", all);
        }

        // the box of a new layout row is keyed by that row's index
        [Fact]
        public void NewLayoutRowKeyNamesItsRow()
        {
            PageProperty layout = new PageProperty();
            Assert.Equal("INDEX-R0?", layout.GetPageBodyRow("INDEX-R?", true).ItemKey);
            Assert.Equal("INDEX-R1?", layout.GetPageBodyRow("INDEX-R?", true).ItemKey);
        }

        [Fact]
        public void LayoutEditingKeysAndColumnWidths()
        {
            PageProperty layout = new PageProperty();       // three columns a new row
            PageContentObject first = layout.GetPageBodyRow("INDEX-R?", true);
            PageBodyRow row = layout.BodyRowList[0];
            Assert.Equal(new[] { "200", "80%", "200" }, row.BodyColumnList.ConvertAll(c => c.Width).ToArray());
            Assert.Same(first, row.BodyColumnList[0].ContentObjectList[0]);
            Assert.Equal("[新标题]", first.Header);
            Assert.Equal(first.ItemID, layout.RecordID);
            Assert.Same(first, layout.GetPageBodyRow("INDEX-R0", false));

            // a new box in a column; asked again while unsaved ("?") the same box comes back
            PageContentObject added = layout.GetPageContentObject("INDEX-R0-C1-W?", true);
            Assert.Equal("INDEX-R0-C1-W0?", added.ItemKey);
            Assert.Same(added, layout.GetPageContentObject("INDEX-R0-C1-W?", true));
            Assert.Same(added, layout.GetPageContentObject("INDEX-R0-C1-W0", false));
            Assert.Single(row.BodyColumnList[1].ContentObjectList);
            Assert.Null(layout.GetPageContentObject("INDEX-R0-C1", false));
            Assert.Equal("INDEX-R0", layout.GetTreeNodeList("INDEX-")[0].ItemKey);   // the editor's tree names rows and columns
            row.GetTreeNodeList("INDEX-R0-");
            PageBodyColumn newcol = layout.GetPageBodyColumn("INDEX-R0-C?", true);
            Assert.Equal("INDEX-R0-C3?", newcol.ItemKey);
            Assert.Equal("栏 4", newcol.ColumnName);
            Assert.Same(row.BodyColumnList[2], layout.GetPageBodyColumn("INDEX-R0-C2", false));

            Assert.True(layout.DeleteContentObjectByItemID(added.ItemID));
            Assert.Null(layout.GetPageContentObjectItemID(added.ItemID));
            Assert.Same(first, layout.GetPageContentObjectItemID(first.ItemID));

            // widths: a column takes its widest fixed-width box, percentages count for nothing
            first.Width = "180";
            row.BodyColumnList[0].ContentObjectList.Add(new PageContentObject { Width = "250" });
            row.BodyColumnList[1].ContentObjectList.Add(new PageContentObject { Width = "50%" });
            row.BodyColumnList.RemoveAt(3);
            layout.UpdatePgaeSetting();
            Assert.Equal("250", row.BodyColumnList[0].Width);
            Assert.Equal("80%", row.BodyColumnList[1].Width);
            Assert.Equal(450, row.Width);
            Assert.Equal("450", layout.Width);

            PageProperty narrow = new PageProperty();
            narrow.BodyRowList.Add(Row("r", Column("30%"), Column("20")));
            narrow.UpdatePgaeSetting();
            Assert.Equal("100%", narrow.Width);

            ContentItemKey key = new ContentItemKey("P12-R0-C1-W0");
            Assert.Equal(12, key.PageID);
            Assert.Equal(4, key.FieldsList.Length);
        }

        static int Count(string text, string part)
        {
            int n = 0;
            for (int i = text.IndexOf(part); i >= 0; i = text.IndexOf(part, i + 1)) n++;
            return n;
        }
    }
}
