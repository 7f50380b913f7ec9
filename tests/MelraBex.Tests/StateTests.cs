using System;
using System.Collections.Generic;
using System.IO;
using MelraBex;
using Xunit;

namespace MelraBex.Tests
{
    // small persisted state and blobs: StateData keys, TaskStatus, XMLTextData, SaveTableData, one record to/from an XML file,
    // DataTableCache and its file image, ProcessLogs, the site's small query helpers
    [Collection("SqlServer")]
    public class StateTests : SiteDatabaseTests, IClassFixture<AppFixture>
    {
        private readonly SqlServerFixture Sql;
        private readonly string siteRoot, dir = Path.Combine(Path.GetTempPath(), "melrabex-state-" + Guid.NewGuid().ToString("N")) + "/";

        public StateTests(AppFixture app, SqlServerFixture sql) : base(app, sql)
        {
            Sql = sql;
            siteRoot = App.m_RootDir;
            Directory.CreateDirectory(dir);
        }

        public override void Dispose()
        {
            base.Dispose();
            App.m_RootDir = siteRoot;
            Directory.Delete(dir, true);
        }

        // ActiveUserList.Set/GetMaxUnfinishedRequested: one StateData row per key and group, overwritten in place; a missing key reads ""
        [Fact]
        public void StateDataKeepsOneRowPerKeyAndGroup()
        {
            int max = ActiveUserList.MAXUNFINISHEDREQUESTED;
            try
            {
                App.SetMaxUnfinishedRequested(7);
                App.SetMaxUnfinishedRequested(9);
                ActiveUserList.MAXUNFINISHEDREQUESTED = 100;
                App.GetMaxUnfinishedRequested();
                Assert.Equal(9, ActiveUserList.MAXUNFINISHEDREQUESTED);
                Assert.Equal(1, BzObject.SQLGetIntValue("SELECT COUNT(*) FROM StateData WITH(NOLOCK) WHERE StateKey=N'MaxUnfinishedRequested'"));

                Assert.Equal("", ActiveUserList.ReadStateData(5, "MaxUnfinishedRequested"));
                ActiveUserList.SaveStateData(5, "MaxUnfinishedRequested", "O'Neil");
                Assert.Equal("O'Neil", ActiveUserList.ReadStateData(5, "MaxUnfinishedRequested"));
                Assert.Equal("9", ActiveUserList.ReadStateData(0, "MaxUnfinishedRequested"));

                ActiveUserList.SaveStateData(0, "MaxUnfinishedRequested", 2);     // below 3 is not taken at start-up
                App.GetMaxUnfinishedRequested();
                Assert.Equal(9, ActiveUserList.MAXUNFINISHEDREQUESTED);
            }
            finally
            {
                ActiveUserList.MAXUNFINISHEDREQUESTED = max;
            }
        }

        // TaskStatus: a named task backs itself up on Start/Stop and the next one of that name restores it; an old plain date gives the start
        [Fact]
        public void NamedTaskStatusIsRestoredFromItsBackup()
        {
            TaskStatus run = new TaskStatus("Reindex");
            run.Start();
            run.Count = 5;
            run.Stop();

            TaskStatus next = new TaskStatus("Reindex");
            Assert.Equal(run.StartTime, next.StartTime);
            Assert.Equal(run.StopTime, next.StopTime);
            Assert.Equal(5, next.Count);
            Assert.True(next.IsStop());

            next.Start();
            Assert.False(new TaskStatus("Reindex").IsStop());
            Assert.Equal(1, BzObject.SQLGetIntValue("SELECT COUNT(*) FROM StateData WITH(NOLOCK) WHERE StateKey=N'TASK_Reindex'"));

            ActiveUserList.SaveStateData(0, "TASK_Old", "2024-03-04 05:06:07");
            TaskStatus old = new TaskStatus("Old");
            Assert.Equal(new DateTime(2024, 3, 4, 5, 6, 7), old.StartTime);
            Assert.False(old.RestoreObject("TASK_Old"));
        }

        // SaveXMLDataset/LoadXMLDataset: one XMLTextData row per group and type, replaced on save; a missing one loads nothing
        [Fact]
        public void XmlDatasetIsReplacedAndLoadedByGroupAndType()
        {
            FormDataList items = new FormDataList();
            items.AddItem("Title", "Dune");
            App.SaveXMLDataset(items, 12, 3);
            items = new FormDataList();
            items.AddItem("Title", "O'Brien's list");
            App.SaveXMLDataset(items, 12, 3);

            FormDataList loaded = new FormDataList();
            Assert.True(App.LoadXMLDataset(loaded, 12, 3));
            Assert.Equal("O'Brien's list", loaded.ValueString("Title"));
            Assert.Equal(12, loaded.RecordID);
            Assert.Equal(1, BzObject.SQLGetIntValue("SELECT COUNT(*) FROM XMLTextData WITH(NOLOCK) WHERE GroupID=12 AND datatype=3"));
            Assert.False(App.LoadXMLDataset(new FormDataList(), 12, 4));
        }

        // SaveTableData: no row matching the condition -> the callback fills a new one; a match -> only the column is updated
        [Fact]
        public void SaveTableDataInsertsThroughTheCallbackOrUpdatesTheMatch()
        {
            int calls = 0;
            BzObject.InsertNewDelegate fill = bz => { calls++; bz.AddItem("LibraryID", 31); bz.AddItem("StateKey", "table"); };
            BzObject.SaveTableData("StateData", "StateData", "first", fill, "LibraryID={0} AND StateKey=N'{1}'", 31, "table");
            BzObject.SaveTableData("StateData", "StateData", "it's second", fill, "LibraryID={0} AND StateKey=N'{1}'", 31, "table");
            Assert.Equal(1, calls);
            Assert.Equal(1, BzObject.SQLGetIntValue("SELECT COUNT(*) FROM StateData WITH(NOLOCK) WHERE LibraryID=31"));
            Assert.Equal("it's second", ActiveUserList.ReadStateData(31, "table"));
        }

        // RecordExport/RecordImport on the shipped site/: a record goes to Data\XML\<table><id>.xml and comes back over later edits;
        // an id past the table's identity is inserted only when not update-only; a deleted record exports as <DELETED>
        [Fact]
        public void RecordIsExportedToXmlAndImportedBack()
        {
            App.m_RootDir = StartTests.SiteFolder + "/";
            string xml = App.m_RootDir + "Data/XML/";
            int id = InsertState(51, "export", "kept");
            App.RecordExport("StateData", id);
            string file = xml + "StateData" + id + ".xml";
            Assert.Contains("kept", File.ReadAllText(file));

            using (BzObject bz = new BzObject(new ProcessHandle(null, Sql.ConnectionString)))
            {
                bz.AddItem("StateData", "edited");
                Assert.True(bz.Update("StateData", id));
            }
            App.RecordImport("StateData", id);
            Assert.Equal("kept", ActiveUserList.ReadStateData(51, "export"));

            int past = BzObject.SQLGetIntValue("SELECT IDENT_CURRENT('StateData')") + 100;
            File.Copy(file, xml + "StateData" + past + ".xml");
            App.RecordImport("StateData", past);
            Assert.Equal(1, BzObject.SQLGetIntValue("SELECT COUNT(*) FROM StateData WITH(NOLOCK) WHERE LibraryID=51"));
            using (BzObject bz = new BzObject(new ProcessHandle(null, Sql.ConnectionString)))
                bz.Import(xml, "StateData", past, false);
            Assert.Equal(2, BzObject.SQLGetIntValue("SELECT COUNT(*) FROM StateData WITH(NOLOCK) WHERE LibraryID=51"));

            BzObject.SQLExecute("DELETE FROM StateData WHERE RecordID=" + id);
            App.RecordExport("StateData", id);
            Assert.Equal("<DELETED>", File.ReadAllText(file).Trim());
            App.RecordImport("StateData", id);
            Assert.Equal(0, BzObject.SQLGetIntValue("SELECT COUNT(*) FROM StateData WITH(NOLOCK) WHERE RecordID=" + id));
            File.Delete(file);
            File.Delete(xml + "StateData" + past + ".xml");
        }

        // DataTableCache: the whole table is cached, a row outside it is read from the database, and the file image
        // under CacheImagePath is what the next cache of that table starts from
        [Fact]
        public void TableCacheIsBuiltSavedToItsImageAndReloaded()
        {
            string imagePath = DataTableCache.CacheImagePath;
            try
            {
                DataTableCache.CacheImagePath = dir;
                int first = InsertXmlData(61, "<a/>"), second = InsertXmlData(62, "<b/>");
                DataTableCache cache = new DataTableCache("XMLData");
                Assert.Equal(0, cache.Count);
                cache.BuildTableCache();
                int count = cache.Count;
                Assert.True(count >= 2);
                Assert.Equal("<b/>", cache[second].ValueString("XMLData"));

                int third = InsertXmlData(63, "<c/>");
                Assert.Equal("<c/>", cache[third].ValueString("XMLData"));
                Assert.Null(cache[third + 100]);

                cache.BackupCache();
                Assert.True(File.Exists(cache.CacheFileName));
                DataTableCache reloaded = new DataTableCache("XMLData");
                Assert.Equal(count, reloaded.Count);
                Assert.Equal("<a/>", reloaded[first].ValueString("XMLData"));

                FormDataList edit = new FormDataList();
                edit.RecordID = first;
                edit.AddItem("XMLData", "<z/>");
                reloaded.UpdateDataTable(edit);
                Assert.Equal("<z/>", reloaded[first].ValueString("XMLData"));
                Assert.Equal(61, reloaded[first].ValueInt("LibraryID"));
            }
            finally
            {
                DataTableCache.CacheImagePath = imagePath;
            }
        }

        // SaveProcessLog: written to ProcessLogs of the transaction-log database, and skipped when the site has none
        [Fact]
        public void ProcessLogGoesToTheLogDatabaseOnlyWhenOneIsSet()
        {
            string logdb = App.m_LogDBConnection;
            try
            {
                App.m_LogDBConnection = "";
                App.SaveProcessLog(7, 10, 3, "Skipped", "none");
                App.m_LogDBConnection = Sql.ConnectionString;
                App.SaveProcessLog(7, 10, 3, "Reindex", "done");
            }
            finally
            {
                App.m_LogDBConnection = logdb;
            }
            Assert.Equal(0, BzObject.SQLGetIntValue("SELECT COUNT(*) FROM ProcessLogs WITH(NOLOCK) WHERE ProcessName=N'Skipped'"));
            Assert.Equal("done", BzObject.SQLGetStringValue("SELECT ProcessInfo FROM ProcessLogs WITH(NOLOCK) WHERE ProcessName=N'Reindex' AND GroupID=7 AND ItemCount=10 AND TimeSpan=3"));
        }

        // GetQueryResults/GetFormDataList/GetDataPairList: all rows, the first row (empty when none), name -> integer pairs;
        // a failing query gives an empty result
        [Fact]
        public void QueryHelpersReturnRowsFirstRowAndPairs()
        {
            InsertState(71, "a", "3");
            InsertState(71, "b", "4");
            const string sql = "SELECT StateKey, StateData FROM StateData WITH(NOLOCK) WHERE LibraryID={0} ORDER BY RecordID";

            List<FormDataList> rows = App.GetQueryResults(sql, 71);
            Assert.Equal(2, rows.Count);
            Assert.Equal("b", rows[1].ValueString("StateKey"));
            Assert.Equal("a", App.GetFormDataList(sql, 71).ValueString("StateKey"));
            Assert.Equal(0, App.GetFormDataList(sql, 72).Count);

            NameValuePairCache pairs = App.GetDataPairList(sql, 71);
            Assert.Equal(2, pairs.Count);
            Assert.Equal("b", pairs[1].m_Name);
            Assert.Equal(4, pairs[1].m_Value);

            Assert.Empty(App.GetQueryResults("SELECT nothing FROM NoSuchTable"));
            Assert.Empty(App.GetDataPairList("SELECT nothing FROM NoSuchTable"));
        }

        private int InsertState(int group, string key, string data)
        {
            using (BzObject bz = new BzObject(new ProcessHandle(null, Sql.ConnectionString)))
            {
                bz.AddItem("LibraryID", group);
                bz.AddItem("StateKey", key);
                bz.AddItem("StateData", data);
                bz.AddDateTimeItem("SaveTime", new DateTime(2024, 5, 6, 7, 8, 9));
                return bz.Insert("StateData");
            }
        }

        private int InsertXmlData(int group, string xml)
        {
            using (BzObject bz = new BzObject(new ProcessHandle(null, Sql.ConnectionString)))
            {
                bz.AddItem("LibraryID", group);
                bz.AddItem("datatype", 1);
                bz.AddItem("XMLData", xml);
                return bz.Insert("XMLData");
            }
        }
    }
}
