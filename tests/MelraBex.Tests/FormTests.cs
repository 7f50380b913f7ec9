using System;
using System.Xml;
using MelraBex;
using Xunit;

namespace MelraBex.Tests
{
    // form definitions, person record XML, form scripts, records, data sets and request input
    [Collection("Application")]
    public class FormTests
    {
        private readonly ActiveUserList App;

        public FormTests(AppFixture fixture)
        {
            App = fixture.App;
        }

        // a page as OnInit leaves it: session, current user, data set and page state
        internal static WebPageLib NewPage()
        {
            WebPageLib page = new WebPageLib();
            page.m_WebUserSession = new UserSessionData();
            page.m_CurrentUser = page.m_WebUserSession.GetUserSession("/");
            page.m_QueryRS = page.CreatePageDataSet();
            page.CSLNPageState = PageAttribute.FromURL("/Management.aspx");
            return page;
        }

        static XmlElement Node(string xml)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xml);
            return doc.DocumentElement;
        }

        [Fact]
        public void ModuleDefinitionIsReadFromInputCtrlNode()
        {
            App.ScanXMLSettingTag(Node("<INPUTCTRL name='Reader' tablename='readers' moduleid='612' onetomany='true'>" +
                "<ITEM Name='name' Text='姓名' ItemType='KEYIN' datatype='nvarchar' Length='20' options='INDEX|UNIQUE' IndexType='1'/>" +
                "<ITEM Name='age' ItemType='1' datatype='int' MaxValue='99'/>" +
                "<ITEM Name='half' ItemType='EXPRESSION' datatype='int' Expression='..age / 2'/></INPUTCTRL>"));
            GMSModule module = App.m_GlobalModuleList["reader"];
            Assert.Equal(3, module.Count);
            Assert.Equal("readers", module.m_TableName);
            Assert.True(module.m_OneToMany);
            InputControl name = module["name"];
            Assert.Equal(CTRLITEMTYPE.KEYIN, name.m_ItemType);
            Assert.Equal(31, name.m_DataType);                  // DATATYPE_NVARCHAR
            Assert.Equal(512UL | 1024UL, name.m_Options);       // UNIQUE | INDEX
            Assert.Equal(1, module.m_SearchIndexList.Count);
            Assert.Equal(10, module["age"].m_Length);           // default length
            Assert.Equal("age / 2", module["half"].m_Expression);
            App.m_GlobalModuleList.CreateModuleIndex();
            Assert.Same(module, GMSModuleCollection.GetModuleInfoByModuleID(612));
        }

        [Fact]
        public void PersonRecordModuleRoundTripsThroughItsXml()
        {
            App.ScanXMLSettingTag(Node("<MODULEIDCATEGORY name='档案' categoryid='3'/>"));
            App.ScanXMLSettingTag(Node("<INPUTCTRL name='Health' category='档案' moduleid='614'><ITEM Name='height' ItemType='KEYIN' datatype='int'/>" +
                "<ITEM Name='weight' ItemType='KEYIN' datatype='money'/><ITEM Name='note' ItemType='KEYIN' datatype='nvarchar'/>" +
                "<ITEM Name='bmi' ItemType='EXPRESSION' datatype='money' Expression='weight * 10000 / (height * height)'/></INPUTCTRL>"));
            App.BuildItemDictionary();
            GMSModule module = GMSModuleCollection.GetModuleInfoByModuleID(614);
            WebPageLib page = NewPage();
            WGMSRecord record = new WGMSRecord(DATABASETYPE.PRODUCTION, 1, 0, true);   // a new person: nothing to load
            PageDataSet data = new PageDataSet(page.m_ProcessHandle, module, record, null);
            data.AddUserInput(page, "_1height", "180", 10);
            data.AddUserInput(page, "_5weight", "81", 10);
            data.AddUserInput(page, "note", "O'Neil", 10);
            data.ScanExpressionItem();
            PageDataSet back = record.CreateWGMSRecordModuleFromXML(null, 614, record.ToXML(data, module.Dictionary, module.ModuleName), false);
            Assert.Equal(180, back.ValueInt("height"));
            Assert.Equal(81.0, back.ValueFloat("weight"));
            Assert.Equal("O'Neil", back.ItemString("note"));
            Assert.Equal(25.0, back.ValueFloat("bmi"));
        }

        // a person's whole record read from its XML writes its treatments back, also after a section that no module defines
        [Fact]
        public void PersonRecordKeepsItsTreatmentsThroughItsXml()
        {
            WGMSRecord record = new WGMSRecord(DATABASETYPE.PRODUCTION, 1, 0, true);
            Assert.True(record.FromXML(null, "<WGMSRecord><BASICINFO/><notes/><TREATMENT><drug RecordID='5' ModuleID='9'/></TREATMENT></WGMSRecord>",
                App.m_GlobalItemDictionary));
            Assert.Contains("<drug RecordID=\"5\" ModuleID=\"9\"", record.ToXML(App.m_GlobalItemDictionary));
        }

        // a data set updated from another by a key takes the columns of the same name, and keeps its own record ids
        [Fact]
        public void DataSetUpdateKeepsItsRecordIds()
        {
            FormDataSets readers = new FormDataSets();
            readers.DataDefine.AddItem("RecordID", FormDataType.__INT);
            readers.DataDefine.AddItem("SchoolID", FormDataType.__INT);
            readers.DataDefine.AddItem("School", FormDataType.__STRING);
            readers.AddRowData(1, 20, "");
            FormDataSets schools = new FormDataSets();
            schools.DataDefine.AddItem("RecordID", FormDataType.__INT);
            schools.DataDefine.AddItem("School", FormDataType.__STRING);
            schools.AddRowData(20, "一中");
            readers.UpdateFormDataItems(schools, "RecordID", "SchoolID", null, null);
            Assert.Equal(new object[] { 1, 20, "一中" }, readers[0].Data);
        }

        const string LoanModule = "<INPUTCTRL name='Loan'>" +
            "<ITEM Name='loans' Text='借书' ItemType='KEYIN' datatype='int' Validation='if loans > 10 { return \"最多10本\" }'/>" +
            "<ITEM Name='summary' ItemType='EXPRESSION' datatype='nvarchar' Expression='var n = 0; var total = 0; " +
            "while n &lt; loans { n = n + 1; total = total + n }; " +
            "if total > 10 { var grade = SUBSTRING(\"ABCDEF\", 0, 3) } else { var grade = \"small\" }; " +
            "set total = total * 2; return grade + \"-\" + CINT(total / 4)'/></INPUTCTRL>";

        PageDataSet LoanData(int loans)
        {
            GMSModule module = new GMSModule("", 0);
            module.GetInputControlSetting(Node(LoanModule));
            PageDataSet data = new PageDataSet(new ProcessHandle((WebPageLib)null), module);
            data.AddItem("loans", loans);
            return data;
        }

        [Fact]
        public void ExpressionFieldRunsLoopBranchAndFunctions()
        {
            PageDataSet data = LoanData(12);
            data.ScanExpressionItem();
            Assert.Equal("ABC-39", data.ItemString("summary"));
            Assert.Equal(156, data.ValueInt("total"));          // 1+..+12, doubled by set
            data = LoanData(3);
            data.ScanExpressionItem();
            Assert.Equal("small-3", data.ItemString("summary"));
        }

        [Fact]
        public void ValidationScriptResultIsTheFieldError()
        {
            PageDataSet data = LoanData(12);
            data.DataSaveValidation();
            Assert.Equal("借书:最多10本<br>", data.GetValidationError());
            data = LoanData(3);
            data.DataSaveValidation();
            Assert.Null(data.GetValidationError());
        }

        [Fact]
        public void RecordRoundTripsThroughXmlInBothForms()
        {
            DateTime due = new DateTime(2024, 3, 5, 14, 30, 0);
            FormDataList record = new FormDataList("rec");
            record.AddItem("title", "O'Neil & <Co>");
            record.AddItem("count", 42);
            record.AddDateTimeItem("due", due);
            foreach (bool attributes in new[] { true, false })
            {
                FormDataList back = new FormDataList();
                Assert.True(back.FromXML(record.ToXML(null, "rec", attributes)));
                Assert.Equal("O'Neil & <Co>", back.ValueString("title"));
                Assert.Equal(42, back.ValueInt("count"));
                Assert.Equal(due, back.ValueDateTime("due"));
            }
        }

        [Fact]
        public void RequestInputIsTypedByKeyPrefix()
        {
            WebPageLib page = NewPage();
            FormDataList input = page.m_QueryRS;
            string[] form = { "_1age", "42", "_1bad", "4x2", "_2vip", "on", "_8vip", "", "_8off", "", "_6flags_3", "on",
                "_6flags_0", "on", "_5fee", "１２.５", "_3day", "2024-03-06", "_9job", "save" };
            for (int i = 0; i < form.Length; i += 2)
            {
                input.AddUserInput(page, form[i], form[i + 1], 10);
            }
            Assert.Equal(42, input["age"].Val);
            Assert.True(input.ValueBool("vip"));                // a later _8 default keeps a checked box
            Assert.False(input.ValueBool("off"));
            Assert.Equal(9UL, input.ValueUInt64("flags"));
            Assert.Equal(12.5, input["fee"].Val);
            Assert.Equal(new DateTime(2024, 3, 6), input["day"].Val);
            Assert.Equal("save", page.JobName);
            Assert.Equal(ACTIONERRORCODE.必须是数字, page.m_CurrentUser.m_ErrorCode);
            Assert.Equal("_1bad", page.ErrorField);
        }

        [Fact]
        public void DataSetJoinsSortsAndCounts()
        {
            FormDataSets readers = new FormDataSets();
            readers.DataDefine.AddItem("id", FormDataType.__INT);
            readers.DataDefine.AddItem("name", FormDataType.__STRING);
            readers.DataDefine.AddItem("loans", FormDataType.__INT);
            readers.AddRowData(1, "张三", 3);
            readers.AddRowData(2, "李四", 12);
            readers.AddRowData(3, "王五", 7);
            FormDataSets schools = new FormDataSets();
            schools.DataDefine.AddItem("rid", FormDataType.__INT);
            schools.DataDefine.AddItem("school", FormDataType.__STRING);
            schools.AddRowData(2, "一中");
            schools.AddRowData(3, "二中");
            readers.Join(schools, "id", "rid", null);
            readers.SortColumn("loans");
            Assert.Equal(new object[] { 1, "张三", 3, null, null }, readers[0].Data);
            readers.SortColumn("loans");                        // the same column again: descending
            Assert.Equal(new object[] { 2, "李四", 12, 2, "一中" }, readers[0].Data);
            Assert.Equal(2, readers.RowCount(row => (int)row.Data[2] > 5));
        }

        // a money value in cents, also above what an Int32 holds
        [Fact]
        public void MoneyValueHoldsLargeAmounts()
        {
            FormDataSets fines = new FormDataSets();
            fines.DataDefine.AddItem("id", FormDataType.__INT);
            fines.DataDefine.AddItem("fine", FormDataType.__MONEY);
            Assert.Equal(25000000.25, fines.AddRowData(1, 25000000.25m).ValueMoney("fine"));
            FormDataList rs = new FormDataList();
            rs.AddItem("fine", 25000000.25);
            Assert.Equal(25000000.25, rs.ValueMoney("fine"));
        }

    }
}
