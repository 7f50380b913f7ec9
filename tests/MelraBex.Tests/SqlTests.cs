using System;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using MelraBex;
using Xunit;

namespace MelraBex.Tests
{
    // Runs the SQL Server stand-in of stubs/sqlserver (tests/run.sh builds it) with the shipped schema
    // src/Schema/MelraBex.sql and the central server's stubs/central/central.sql on a free loopback port; stopped when
    // the collection is done.
    public class SqlServerFixture : IDisposable
    {
        public readonly int Port;
        public readonly string ConnectionString;
        readonly string data = Path.Combine(Path.GetTempPath(), "melrabex-sql-" + Guid.NewGuid().ToString("N"));
        readonly Process server;

        public SqlServerFixture()
        {
            string root = Path.GetDirectoryName(typeof(SqlServerFixture).Assembly.Location);
            while (!Directory.Exists(Path.Combine(root, "stubs")))
                root = Path.GetDirectoryName(root) ?? throw new DirectoryNotFoundException("no stubs/ above the test assembly");
            string exe = Path.Combine(root, "stubs", "sqlserver", "bin", "Debug", "net48", "SqlServerStub.exe");
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            // the site's schema and the central server's, one after the other as site/start.sh loads them
            string schema = data + ".sql";
            File.WriteAllText(schema, File.ReadAllText(Path.Combine(root, "src", "Schema", "MelraBex.sql")) +
                File.ReadAllText(Path.Combine(root, "stubs", "central", "central.sql")));
            server = Process.Start(new ProcessStartInfo("mono", string.Format("\"{0}\" {1} \"{2}\" \"{3}\"", exe, Port,
                schema, data)) { UseShellExecute = false, RedirectStandardOutput = true });
            string ready = server.StandardOutput.ReadLine();
            if (ready == null || !ready.StartsWith("SQL Server stand-in on"))
                throw new InvalidOperationException("SQL Server stand-in did not start: " + ready);
            ConnectionString = ConnectionTo("WebSrv");
        }

        public string ConnectionTo(string database)
        {
            return "Data Source=127.0.0.1," + Port + ";Initial Catalog=" + database + ";User ID=sa;Password=";
        }

        public void Dispose()
        {
            SqlConnection.ClearAllPools();
            if (!server.HasExited)
                server.Kill();
            server.WaitForExit(5000);
            server.Dispose();
            Directory.Delete(data, true);
            File.Delete(data + ".sql");
        }
    }

    [CollectionDefinition("SqlServer")]
    public class SqlServerCollection : ICollectionFixture<SqlServerFixture>
    {
    }

    // a test class that works on the site's database on the stand-in: the application's connection points at it, and back
    public abstract class SiteDatabaseTests : IDisposable
    {
        protected readonly ActiveUserList App;
        private readonly string siteConnection;

        protected SiteDatabaseTests(AppFixture app, SqlServerFixture sql)
        {
            App = app.App;
            siteConnection = App.m_ConnectionString;
            App.SetConnectionString(sql.ConnectionString);
        }

        public virtual void Dispose()
        {
            App.SetConnectionString(siteConnection);
        }
    }

    // rows and stored procedures through BzObject, SQL errors and logs, small state, the system job queue
    [Collection("SqlServer")]
    public class SqlTests : SiteDatabaseTests, IClassFixture<AppFixture>
    {
        private readonly SqlServerFixture Sql;
        private readonly string siteLogs, logs = Path.Combine(Path.GetTempPath(), "melrabex-sqllogs-" + Guid.NewGuid().ToString("N")) + "/";

        public SqlTests(AppFixture app, SqlServerFixture sql) : base(app, sql)
        {
            Sql = sql;
            siteLogs = DataProcessorsBase._staticWorkingDir;
            // the site's database and log folder, as its settings give them
            Directory.CreateDirectory(logs);
            Assert.True(App.SetAppValue("logfilespath", logs));
        }

        public override void Dispose()
        {
            base.Dispose();
            App.SetAppValue("logfilespath", siteLogs);
            Directory.Delete(logs, true);
        }

        // insert gives the new identity, TOP/NOLOCK reads the row back, update changes only its row
        [Fact]
        public void RowsAreInsertedReadAndUpdated()
        {
            DateTime saved = new DateTime(2024, 5, 6, 7, 8, 9);
            int first, second;
            using (BzObject bz = new BzObject(new ProcessHandle(null, Sql.ConnectionString)))
            {
                bz.AddItem("LibraryID", 7);
                bz.AddItem("StateKey", "借书证");
                bz.AddItem("StateData", "O'Neil");
                bz.AddDateTimeItem("SaveTime", saved);
                first = bz.Insert("StateData");
                second = bz.Insert("StateData");
                Assert.True(first > 0);
                Assert.Equal(first + 1, second);

                Assert.True(bz.OpenQuery("SELECT TOP 1 RecordID, StateKey, StateData, SaveTime FROM StateData WITH(NOLOCK) WHERE LibraryID=7 ORDER BY RecordID DESC"));
                Assert.False(bz.EOF);
                Assert.Equal(second, bz.ValueInt("RecordID"));
                Assert.Equal("借书证", bz.ValueString("StateKey"));
                Assert.Equal("O'Neil", bz.ValueString("StateData"));
                Assert.Equal(saved, bz.ValueDateTime("SaveTime"));
                Assert.Equal(second, new ReportDataGridCache(7).BuildColumnText(bz, new ColumnDefine { DataField = "RecordID", m_Type = FormDataType.__INT }));
                bz.MoveNext();
                Assert.True(bz.EOF);
                bz.CloseQuery();
            }

            using (BzObject bz = new BzObject(new ProcessHandle(null, Sql.ConnectionString)))
            {
                bz.AddItem("StateData", "returned");
                Assert.True(bz.Update("StateData", first));
            }
            Assert.Equal("returned", BzObject.SQLGetStringValue("SELECT StateData FROM StateData WITH(NOLOCK) WHERE RecordID={0}", first));
            Assert.Equal("O'Neil", BzObject.SQLGetStringValue("SELECT StateData FROM StateData WITH(NOLOCK) WHERE RecordID={0}", second));
            FormDataSets rows = BzObject.GetQueryFormDataSets("SELECT RecordID, StateKey, SaveTime FROM StateData WITH(NOLOCK) WHERE LibraryID={0} ORDER BY RecordID", 7);
            Assert.Equal(2, rows.Count);
            Assert.Equal(saved, rows[1].ValueDateTime("SaveTime"));
        }

        // a query with no rows gives a selection list without rows
        [Fact]
        public void SelectionListOverNoRowsIsEmpty()
        {
            WebPageLib page = FormTests.NewPage();
            SimpleSelectionWindow list = new SimpleSelectionWindow(page, 300, null);
            using (BzObject bz = new BzObject(new ProcessHandle(null, Sql.ConnectionString)))
            {
                Assert.True(bz.OpenQuery("SELECT RecordID, StateKey FROM StateData WITH(NOLOCK) WHERE LibraryID=-1"));
                list.BuildList(page, bz);
            }
            Assert.Contains("bgcolor=\"dddddd\"><img src=\"images/pixel.gif\"></td></tr>\n<tr>\n</tr>\n</table>", list.GetHTMLString());
        }

        // a search result cache is read and sorted by the column names as the query spells them
        [Fact]
        public void SearchCacheIsReadAndSortedByColumnName()
        {
            using (BzObject bz = new BzObject(new ProcessHandle(null, Sql.ConnectionString)))
                Assert.True(bz.DirectExecute("INSERT INTO StateData (LibraryID, StateKey) VALUES (25, N'b'), (25, N'a')"));
            BzObjectCache cache = new BzObjectCache(new SQLQueryInfo(), new ProcessHandle(null, Sql.ConnectionString));
            Assert.True(cache.OpenQuery("SELECT RecordID, StateKey FROM StateData WITH(NOLOCK) WHERE LibraryID=25 ORDER BY RecordID", 0));
            Assert.Equal("b", cache.ItemString("StateKey"));
            System.Globalization.CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            cache.SetSortOrder("StateKey", false);      // (sets the thread's culture to zh-CHS)
            Thread.CurrentThread.CurrentCulture = culture;
            Assert.True(cache.OpenQuery(null, 0));
            Assert.Equal("a", cache.ItemString("StateKey"));
        }

        // the image store's procedure hands the new RecordID back in an output parameter; the same key updates that row
        [Fact]
        public void StoredProcedureGivesTheRecordIdInItsOutputParameter()
        {
            int id = App.WriteImages(12, 3, 0, "cover-12", "png", new byte[] { 1, 2, 0, 255 });
            Assert.True(id > 0);
            Assert.Equal(id, App.WriteImages(12, 3, 0, "cover-12", "jpg", new byte[] { 9, 8 }));
            Assert.Equal(new byte[] { 9, 8 }, App.GetIamge(3, 12, id, null, 0));
            Assert.Equal("jpg", BzObject.SQLGetStringValue("SELECT Ext FROM images WITH(NOLOCK) WHERE RecordID={0}", id));
            Assert.NotEqual(id, App.WriteImages(12, 3, 0, "cover-13", "png", new byte[] { 7 }));
        }

        // a database the server lacks (4060) puts the site into install mode; other SQL errors don't, and fail quietly
        [Fact]
        public void SqlErrorsFailTheCallAndOnlyAMissingDatabaseAsksForInstall()
        {
            bool installAble = ActiveUserList.m_InstallAble, needInstall = ActiveUserList.m_SystemNeedInstall;
            try
            {
                ActiveUserList.m_InstallAble = true;
                ActiveUserList.m_SystemNeedInstall = false;
                using (BzObject bz = new BzObject(new ProcessHandle(null, Sql.ConnectionString)))
                {
                    Assert.False(bz.LoadData("SELECT TOP 1 NoSuchColumn FROM StateData WITH(NOLOCK)"));
                    Assert.False(bz.DirectExecute("UPDATE NoSuchTable SET x=1"));
                    Assert.Equal(0, bz.DirectInsert("INSERT INTO StateData (NoSuchColumn) VALUES (1)"));
                    Assert.False(ActiveUserList.m_SystemNeedInstall);
                }

                string query = "SELECT TOP 1 RecordID FROM StateData WITH(NOLOCK) WHERE StateKey=N'" + Guid.NewGuid().ToString("N") + "'";
                // (no client-side retry of the login: SqlClient waits 10 s before it retries a 4060)
                using (BzObject bz = new BzObject(new ProcessHandle(null, Sql.ConnectionTo("NoSuchDb") + ";ConnectRetryCount=0")))
                {
                    Assert.False(bz.LoadData(query));
                    Assert.False(bz.m_QuerySuccessed);
                    Assert.True(bz.EOF);
                }
                Assert.True(ActiveUserList.m_SystemNeedInstall);
                Assert.Contains(query + "), ErrorNumber=4060", File.ReadAllText(logs + DataProcessorsBase._ErrorLogFile));
            }
            finally
            {
                ActiveUserList.m_InstallAble = installAble;
                ActiveUserList.m_SystemNeedInstall = needInstall;
            }
        }

        // with detail logging on, each query becomes a system job whose handler writes the SQL detail log
        [Fact]
        public void DetailLogJobWritesTheQueryToTheLogFile()
        {
            string query = "SELECT TOP 1 RecordID FROM StateData WITH(NOLOCK) WHERE StateKey=N'" + Guid.NewGuid().ToString("N") + "'";
            string file = logs + "SQLDetailLogs.log";
            ActiveUserList.SYSFLAG_GENERATEDETAILLOG = true;
            try
            {
                using (BzObject bz = new BzObject(new ProcessHandle(null, Sql.ConnectionString)))
                    Assert.True(bz.LoadData(query));
            }
            finally
            {
                ActiveUserList.SYSFLAG_GENERATEDETAILLOG = false;
            }
            for (int i = 0; i < 100 && !(File.Exists(file) && File.ReadAllText(file).Contains(query)); i++)
                Thread.Sleep(100);
            Assert.Contains(":-.-.-.-:" + query, File.ReadAllText(file));
        }

        // a sync run's state is saved in one StateData row and loaded by the next run
        [Fact]
        public void SyncStatusIsSavedOnceAndLoadedByTheNextRun()
        {
            SynchStatus run = new SynchStatus("Holdings");
            run.SyncStart();
            run.StartID = 40;
            run.SyncEnd();
            DateTime began = run.Time;

            SynchStatus next = new SynchStatus("Holdings");
            next.SyncStart();
            Assert.Equal(began, next.Time);
            Assert.True(next.StartTime > began);
            next.Counter = 3;
            next.Update(next.StartTime);
            Assert.Equal(1, BzObject.SQLGetIntValue("SELECT COUNT(*) FROM StateData WITH(NOLOCK) WHERE StateKey=N'SYNC_Holdings' AND LibraryID=0"));

            SynchStatus restored = new SynchStatus("Holdings");
            restored.RestoreObject();
            Assert.Equal(next.StartTime, restored.Time);
            Assert.Equal(3, restored.Counter);
        }

        // backups are replaced by the procedure and read back; the staff backup lives in the Financial database
        [Fact]
        public void BackupsAreReplacedAndStaffInfoGoesToFinancial()
        {
            BzObject.SaveBackupData("Holdings", 4, new byte[] { 1, 2, 3 });
            BzObject.SaveBackupData("Holdings", 4, new byte[] { 4, 5 });
            Assert.Equal(new byte[] { 4, 5 }, BzObject.LoadBackupData("Holdings", 4));
            Assert.Null(BzObject.LoadBackupData("Holdings", 5));

            BzObject.SaveBackupData("StaffInfo", 4, new byte[] { 6 });
            Assert.Equal(new byte[] { 6 }, BzObject.LoadBackupData("StaffInfo", 4));
            Assert.Equal(0, BzObject.SQLGetIntValue("SELECT COUNT(*) FROM BackupData WITH(NOLOCK) WHERE DataType=N'StaffInfo'"));
        }

        // a statement or query that fails reports it; reading the staff backup leaves the other backups alone
        [Fact]
        public void FailuresAreReportedAndReadingABackupDeletesNothing()
        {
            Assert.False(BzObject.SQLExecute("UPDATE NoSuchTable SET x=1"));
            Assert.False(BzObject.SQLExecute("UPDATE NoSuchTable SET x={0}", 1));
            using (BzObject bz = new BzObject(new ProcessHandle(null, Sql.ConnectionString)))
                Assert.False(bz.OpenQuery("SELECT TOP 1 NoSuchColumn FROM StateData WITH(NOLOCK)"));

            Assert.True(BzObject.SQLExecute("SET IDENTITY_INSERT BackupData ON; INSERT INTO BackupData (RecordID, DataType, GroupID) VALUES (23, N'Holdings', 23); SET IDENTITY_INSERT BackupData OFF"));
            BzObject.LoadBackupData("StaffInfo", 4);
            Assert.Equal(1, BzObject.SQLGetIntValue("SELECT COUNT(*) FROM BackupData WITH(NOLOCK) WHERE RecordID=23"));
        }
    }
}
