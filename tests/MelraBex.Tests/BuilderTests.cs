using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using MelraBex;
using Xunit;

namespace MelraBex.Tests
{
    // lists and forms, reports, charts and banner images, article display marker
    [Collection("Application")]
    public class BuilderTests
    {
        public BuilderTests(AppFixture fixture)
        {
        }

        [Fact]
        public void ListAndEditTableHtmlFromRows()
        {
            WebPageLib page = FormTests.NewPage();
            ListBuilder list = new ListBuilder(page, 300, "ListHeader1", "ListContent1");
            list.BuildListTable(null, null, page.CSLNPageState);
            list.BuildListTH("IPADDRESS", 120);
            list.BuildListTH("CONTROL", 100);
            foreach (string[] row in new[] { new[] { "10.0.0.1", "50" }, new[] { "10.0.0.2", "1" } })
            {
                list.NewLine();
                list.BuildListTD(row[0], "Management.aspx?job=selectipaddr&ipaddr=" + row[0]);
                list.BuildListTD(row[1]);
            }
            list.BuildListTD("借书证", null);
            string html = list.GetHTMLString();
            Assert.Contains("nowrap>借书证&nbsp;</td>", html);
            Assert.Contains("class=\"ListHeader1\" >&nbsp;CONTROL</td>", html);
            Assert.Contains("<tr height=25 bgcolor='#DFF0EF'>\n<td valign='top' class=\"ListContent1\" nowrap><a  class='ItemSel' href=\"Management.aspx?job=selectipaddr&ipaddr=10.0.0.2\">", html);

            page.m_Styleless = true;                            // AJAX pages: header cells in a <thead>
            list = new ListBuilder(page, 300, null, null);
            list.BuildListTable(null, null, null);
            list.BuildListTH("IPADDRESS", 120);
            list.NewLine();
            list.BuildListTD("10.0.0.1");
            Assert.Matches("<thead>\\s*<tr>\\s*<th>IPADDRESS</th></tr>\\s*</thead>\\s*<tbody>.*<td>10.0.0.1</td>", list.GetHTMLString().Replace("\n", ""));

            page.m_Styleless = false;
            page.m_QueryRS.AddItem("IPADDRESS", "10.0.0.9");
            page.EditMode = true;
            TableBuilder form = new TableBuilder(page, 200, 0, "TableTitle1", "TableContent1");
            form.BuildEditTable("Purple", "saveip", true, page.CSLNPageState.BuildObjectID(FORMID.IPARDEDIT));
            form.BuildTableItem("IP ADDRESS", 0, page.TextField("IPADDRESS", 20));
            form.BuildSaveButton(true);
            html = form.GetHTMLString();
            Assert.Contains("<form action=\"?Job=saveip\" method=\"post\"", html);
            Assert.Contains("<td class=\"TableContent1\" valign='top'>&nbsp;<input type='text' size='20' maxlength='20' id='IPADDRESS' name='IPADDRESS' value=\"10.0.0.9\"></td>", html);
            Assert.Contains("OnClickSave(null);", html);
            Assert.Contains("</form>", html);
        }

        // on the shipped site/, a rounded-corner table makes the box images of its colour from Images\BaseImages, whose
        // grey palette entries (DEDEDE) become the colour; the style names them under images/ (site/Images is site/images)
        [Fact]
        public void RoundedCornerTableGetsTheBoxImagesOfItsColour()
        {
            ActiveUserList app = ActiveUserList.m_Application;
            string root = app.m_RootDir;
            app.m_RootDir = StartTests.SiteFolder + "/";
            try
            {
                WebPageLib page = FormTests.NewPage();
                TableBuilder table = new TableBuilder(page, 300, 0, "TableTitle1", "TableContent1");
                table.SetTableStyle(TABLESTYLE.ROUNDEDCORNERS);
                table.BuildDisplayTable(null);
                table.BuildTableItem("IP ADDRESS", 0, "10.0.0.9");
                Assert.Contains("background-image: url(images/BOXFFFFE6/table-heading-bg.gif);", table.GetHTMLString());
                Assert.Equal(14, Directory.GetFiles(app.m_RootDir + "Images/BOXFFFFE6", "*.gif").Length);

                page.BuildImages("3366CC");
                Assert.Equal(new byte[] { 0x33, 0x66, 0xCC }, File.ReadAllBytes(app.m_RootDir + "images/BOX3366CC/table-top-bg.gif").Skip(13).Take(3));
            }
            finally
            {
                app.m_RootDir = root;
            }
        }

        [Fact]
        public void OptionListStartsNewRowAtLayoutEntry()
        {
            string html = FormTests.NewPage().ConstantMultiFielsStringRadioList("男|M,女|F,<br>,未知|U", "F");
            Assert.Equal("<table border='0' width='100%'><tr><td nowrap><img border='0' src='images/Radio.gif'>&nbsp;男&nbsp;&nbsp;" +
                "</td><td nowrap><img border='0' src='images/Radio_s.gif'>&nbsp;女&nbsp;&nbsp;</td></tr>" +
                "<tr><td nowrap><img border='0' src='images/Radio.gif'>&nbsp;未知&nbsp;&nbsp;</td></tr></table>", html);
        }

        [Fact]
        public void ReportGridIsSortedSummedAndWrittenAsCsv()
        {
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            try
            {
                WebPageLib page = FormTests.NewPage();
                ReportDataGridCache grid = new ReportDataGridCache(7);
                grid.AddColumn(FormDataType.__INT, "借书", null, null, 1, "right");
                grid.AddColumn(FormDataType.__MONEY, "罚款", null, null, 2, "right");
                foreach (object[] row in new[] { new object[] { "张三", 3, 1.5 }, new object[] { "李四", 12, 4.0 }, new object[] { "王五", 7, 2.25 } })
                {
                    FormDataList rs = new FormDataList();
                    rs.AddItem("loans", (int)row[1]);
                    rs.AddItem("fine", (double)row[2]);
                    grid.CreateNewLine().m_Header = (string)row[0];
                    grid.BuildReportCell(0, rs, "loans", null);
                    grid.BuildReportCell(1, rs, "fine", null);
                }
                grid.SetSortOrder(1, true);                      // column 1 (借书), descending
                grid.CalculateSummery();
                Assert.Equal(new[] { "李四", "王五", "张三" }, grid.Select(line => line.m_Header));
                Assert.Equal(new[] { 22, 7.75 }, grid.m_Summery.m_ItemList);
                Assert.Equal(29.75, grid.m_Summery.m_Total);

                ReportViewer<ReportLine> viewer = new ReportViewer<ReportLine>(page, grid, 100, false, OUTPUTMODE.SCREEN);
                viewer.SetOutputOption(WebReportBuilder.OO_RSUMMERY | WebReportBuilder.OO_BSUMMERY);
                Assert.True(viewer.BuildReportHTML(page.CSLNPageState, 0, 50, "借阅"));
                Assert.Matches("李四</td>.*>&nbsp;12</td>.*>&nbsp;16.00</td>.*王五.*张三.*合计</td>.*>&nbsp;22</td>.*>&nbsp;7.75</td>.*>&nbsp;29.75</td>",
                    viewer.GetHTMLString().Replace("\n", ""));

                ReportViewer<ReportLine> csv = new ReportViewer<ReportLine>(page, grid, 100, false, OUTPUTMODE.DOWNLOAD);
                csv.SetOutputOption(WebReportBuilder.OO_BSUMMERY);
                Assert.True(csv.BuildDownloadData(2));          // two lines at most, then the total
                Assert.Equal(",借书,罚款,\r\n李四,12,4.00,\r\n王五,7,2.25,\r\n合计,22,7.75,\r\n", csv.Builder.ToString());
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;   // the sort switches the thread culture
            }
        }

        // DisplayItemGrid: a row without the sort column sorts first instead of failing the sort
        [Fact]
        public void DisplayItemGridSortsRowsMissingTheColumn()
        {
            DisplayItemGrid grid = new DisplayItemGrid();
            grid.Add(new DisplayItemCollection("王五|7"));
            grid.Add(new DisplayItemCollection("张三"));
            grid.Add(new DisplayItemCollection("李四|12"));
            grid.Sort(1, SortItemDataTypeEnum.Number, SortOrderEnum.Ascending);
            Assert.Equal(new[] { "张三", "王五", "李四" }, grid.Cast<DisplayItemCollection>().Select(r => r[0]));
        }

        // sorting: numbers less than a hundredth apart are ordered; a link column sorts by the values its cells hold
        [Fact]
        public void ReportGridSortsCloseNumbersAndLinkColumns()
        {
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            try
            {
                ReportDataGrid<NumberReportLine> rates = new ReportDataGrid<NumberReportLine>(8);
                rates.AddColumn(FormDataType.__MONEY, "比率", null, 1);
                rates.CreateNewLine("甲").m_ItemList[0] = 2.004;
                rates.CreateNewLine("乙").m_ItemList[0] = 2.001;
                rates.SetSortOrder(1, false);
                Assert.Equal(new[] { "乙", "甲" }, rates.Select(line => line.m_Header));

                ReportDataGridCache grid = new ReportDataGridCache(9);
                grid.AddColumn(FormDataType.__INT, "借书", "right", true);      // a link column
                foreach (object[] row in new[] { new object[] { "张三", 3 }, new object[] { "李四", 12 }, new object[] { "王五", 7 } })
                {
                    FormDataList rs = new FormDataList();
                    rs.AddItem("loans", (int)row[1]);
                    grid.CreateNewLine().m_Header = (string)row[0];
                    grid.BuildReportCell(0, rs, "loans", null);
                }
                grid.SetSortOrder(1, true);
                Assert.Equal(new[] { "李四", "王五", "张三" }, grid.Select(line => line.m_Header));
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;   // the sort switches the thread culture
            }
        }

        // a summary text with braces is written as it is; a comma in a sub-header stays in its CSV cell
        [Fact]
        public void ReportSummaryTextAndSubHeaderWrittenAsTheyAre()
        {
            WebPageLib page = FormTests.NewPage();
            ReportDataGridCache grid = new ReportDataGridCache(7);
            grid.AddColumn(FormDataType.__INT, "借书", null, null, 1, "right");
            FormDataList rs = new FormDataList();
            rs.AddItem("loans", 3);
            ReportLine line = grid.CreateNewLine();
            line.m_Header = "张三";
            line.m_SubHeader = "一年级,二班";
            grid.BuildReportCell(0, rs, "loans", null);
            grid.m_SummaryText = "单位 {册}";
            ReportViewer<ReportLine> viewer = new ReportViewer<ReportLine>(page, grid, 100, false, OUTPUTMODE.SCREEN);
            Assert.True(viewer.BuildReportHTML(page.CSLNPageState, 0, 50, "借阅"));
            Assert.Contains("单位 {册}", viewer.GetHTMLString());

            grid.m_SubHeader = "班级";
            ReportViewer<ReportLine> csv = new ReportViewer<ReportLine>(page, grid, 100, false, OUTPUTMODE.DOWNLOAD);
            Assert.True(csv.BuildDownloadData(10));
            Assert.Contains("\r\n张三,\"一年级,二班\",3,\r\n", csv.Builder.ToString());
        }

        static int Count(Bitmap image, Func<Color, bool> match)
        {
            int count = 0;
            for (int x = 0; x < image.Width; x++)
            {
                for (int y = 0; y < image.Height; y++)
                {
                    if (match(image.GetPixel(x, y))) count++;
                }
            }
            return count;
        }

        [Fact]
        public void ChartsFromScriptRenderToImages()
        {
            WebGraphic.SetDefaultColorSets("FF0000,00FF00,0000FF");   // config key piechartcoloe
            Func<Color, bool> red = c => c.R > 180 && c.G < 90 && c.B < 90;
            Func<Color, bool> green = c => c.G > 180 && c.R < 90 && c.B < 90;
            foreach (string kind in new[] { "BarChart", "LineChart", "PieChart" })
            {
                // the container is named after its variable, and the name picks the chart
                PageDataSet data = new PageDataSet(new ProcessHandle((WebPageLib)null), null);
                DataContainer chart = (DataContainer)data.ScriptExecute(string.Format("var {0} = CREATEOBJECT(\"{0}\"); " +
                    "{0}.Width = 200; {0}.Height = 120; {0}.Ratio = 2; {0}.SETDRAWCOLOR(\"FF0000\"); " +
                    "{0}.ADDDATA(\"Jan\", 12); {0}.ADDDATA(\"Feb\", 30); return {0}", kind));
                byte[] jpeg = new WebGraphicObject(chart).GetImageBytes();
                using (Bitmap image = new Bitmap(new MemoryStream(jpeg)))
                {
                    Assert.Equal(new Size(200, 120), image.Size);
                    int reds = Count(image, red), greens = Count(image, green);
                    if (kind == "LineChart")
                    {
                        Assert.True(reds > 20, kind);
                    }
                    else
                    {
                        Assert.True(greens > reds && reds > 100, kind);      // palette in order, Feb the larger
                    }
                }
            }

            // a new line after SETDRAWCOLOR starts again at the palette's first colour
            DataContainer lines = (DataContainer)new PageDataSet(new ProcessHandle((WebPageLib)null), null).ScriptExecute(
                "var LineChart = CREATEOBJECT(\"LineChart\"); LineChart.Width = 200; LineChart.Height = 120; LineChart.Ratio = 2; LineChart.SETDRAWCOLOR(\"00FF00\"); " +
                "LineChart.ADDDATA(\"Jan\", 12); LineChart.ADDDATA(\"Feb\", 30); LineChart.STARTNEWCHART(); LineChart.ADDDATA(\"Jan\", 30); LineChart.ADDDATA(\"Feb\", 5); return LineChart");
            using (Bitmap image = new Bitmap(new MemoryStream(new WebGraphicObject(lines).GetImageBytes())))
                Assert.True(Count(image, red) > 20 && Count(image, green) > 20);
        }

        // a page's data set as a site derives it: the module records' items are filled in elsewhere
        class ItemDataSet : PageDataSet
        {
            public string Items;
            public ItemDataSet() : base(new ProcessHandle((WebPageLib)null), null) { }
            public override void GetModuleAllRecordsItemData(ModuleDataItemList DataList, string ItemName1, string ItemName2, string formatstr)
            {
                Items = ItemName1 + "|" + ItemName2 + "|" + formatstr;
            }
        }

        // a chart's ADDDATAITEM takes the output format from its third argument
        [Fact]
        public void ChartDataItemTakesItsFormatFromTheThirdArgument()
        {
            ItemDataSet data = new ItemDataSet();
            data.ScriptExecute("var BarChart = CREATEOBJECT(\"BarChart\"); BarChart.ADDDATAITEM(\"Loans\", \"Count\", \"0.0\"); return BarChart");
            Assert.Equal("Loans|Count|0.0", data.Items);
        }

        // at the default ratio (0.01) a chart under 500 pixels high steps its left ruler by 100 pixels, so no label
        // is drawn on the baseline (120 high, 20 for the bottom labels)
        [Fact]
        public void SmallChartsDrawNoRulerLabelOnTheBaseline()
        {
            WebGraphic.SetDefaultColorSets("FF0000,00FF00,0000FF");   // config key piechartcoloe
            foreach (string kind in new[] { "BarChart", "LineChart" })
            {
                PageDataSet data = new PageDataSet(new ProcessHandle((WebPageLib)null), null);
                DataContainer chart = (DataContainer)data.ScriptExecute(string.Format("var {0} = CREATEOBJECT(\"{0}\"); " +
                    "{0}.Width = 200; {0}.Height = 120; {0}.LeftRulerWidth = 40; {0}.ADDDATA(\"Jan\", 1200); {0}.ADDDATA(\"Feb\", 3000); return {0}", kind));
                using (Bitmap image = new Bitmap(new MemoryStream(new WebGraphicObject(chart).GetImageBytes())))
                using (Bitmap ruler = image.Clone(new Rectangle(0, 90, 20, 10), image.PixelFormat))
                {
                    Assert.Equal(0, Count(ruler, c => c.R < 100 && c.G < 100 && c.B < 100));
                }
            }
        }

        // a bar chart's ruler labels step up from its base value as its bars do: 1000 at the baseline, then every
        // 200 at 8 pixels (ratio 0.04) over the rest of the ruler
        [Fact]
        public void BarChartRulerStepsUpFromItsBaseValue()
        {
            WebBarChart chart = new WebBarChart(200, 120, 0.04, Color.White);
            chart.RulerWidth = 40;
            chart.BaseValume = 1000;
            chart.AddData(1200, "Jan");
            chart.AddData(3000, "Feb");
            using (Bitmap image = new Bitmap(new MemoryStream(chart.GetImage())))
            using (Bitmap ruler = image.Clone(new Rectangle(0, 56, 36, 30), image.PixelFormat))
            {
                Assert.True(Count(ruler, c => c.R + c.G + c.B < 450) > 20);
            }
        }

        [Fact]
        public void BannerAndBackgroundImagesAreDrawn()
        {
            BannerImage banner = new BannerImage(300, 60, "MelraBex", Color.FromArgb(0, 0, 160));
            banner.m_Left = 10;
            banner.m_FontSize = 24;
            banner.m_FontColor = "FFFF00";
            MemoryStream stream = new MemoryStream();
            banner.ComposerImage(null, stream);
            using (Bitmap image = new Bitmap(new MemoryStream(stream.ToArray())))
            {
                Assert.Equal(new Size(300, 60), image.Size);
                Assert.True(Count(image, c => c.B > 120 && c.R < 60 && c.G < 60) > 300 * 30);   // the background colour
                Assert.True(Count(image, c => c.R > 180 && c.G > 180 && c.B < 100) > 50);       // text in the font colour
            }
            banner.m_BkName = Path.Combine(Path.GetTempPath(), "melrabex-no-background.jpg");     // a missing background is an error
            Assert.ThrowsAny<Exception>(() => banner.ComposerImage(null, new MemoryStream()));

            string file = Path.GetTempFileName();
            new BackgroundImage(40, 100, Color.FromArgb(200, 0, 0)).ComposerImage(file);
            using (Bitmap image = new Bitmap(file))
            {
                Color top = image.GetPixel(20, 1), bottom = image.GetPixel(20, 98);
                Assert.True(top.R > 230 && top.G > 230 && top.B > 230, top.ToString());              // white at the top
                Assert.True(bottom.R > 180 && bottom.G < 40 && bottom.B < 40, bottom.ToString());   // the colour at the bottom
            }
            File.Delete(file);
        }

        [Fact]
        public void ArticleDisplayMarkerIsRead()
        {
            DocumentsObject doc = new DocumentsObject();
            doc.SetContentText("<@@!@@><p>开馆</p><!--{@@ L:250, W:120, 评论:false, 点赞:on @@}-->");
            Assert.True(doc.dCtrl.KeepTag);
            Assert.Equal(250, doc.dCtrl.Length);
            Assert.Equal(120, doc.dCtrl.Width);
            Assert.True(doc.dCtrl.CommentsOff);
            Assert.False(doc.dCtrl.ApprovalOff);                // the last entry, with no comma after it
            doc.DocType = DOCTYPE.活动预告;                      // activities: a picture size at least
            doc.SetContentText("<!--{@@ W:90 @@}-->");
            Assert.Equal(1225, doc.dCtrl.Width);
            Assert.Equal(712, doc.dCtrl.Height);
        }

        // a state name to its abbreviation, from the site's StateAbbreviation.xml in the site root
        [Fact]
        public void StateAbbreviationFromSiteFile()
        {
            object appPath = AppDomain.CurrentDomain.GetData(".appPath");
            AppDomain.CurrentDomain.SetData(".appPath", StartTests.SiteFolder + "/");
            try
            {
                StateAbbreviation._objStateList = StateAbbreviation.BuildStateList();    // as at the site's first use
                Assert.Equal("NY", StateAbbreviation.GetStateAbbreviation("New York"));
            }
            finally
            {
                AppDomain.CurrentDomain.SetData(".appPath", appPath);
            }
        }
    }
}
