using System;
using System.Configuration;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Linq;
using System.Text;
using System.Threading;
using MelraBex;
using Xunit;

namespace MelraBex.Tests
{
    // The application, the central server's stand-in (stubs/central on its SQL Server stand-in database) on loopback,
    // the proxy's URL setting pointed at it, and the offline mode started as the "cslnfiles" data provider starts it.
    public class CentralFixture : AppFixture, IDisposable
    {
        static readonly string Stubs = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(typeof(CentralFixture).Assembly.Location), "..", "..", "..", "..", "..", "stubs"));
        readonly string data = Path.Combine(Path.GetTempPath(), "melrabex-central-" + Guid.NewGuid().ToString("N"));
        readonly Process sql, central;
        public readonly string Connection;
        static readonly ApplicationSettingsBase Settings = (ApplicationSettingsBase)typeof(DownloadFormData).Assembly
            .GetType("MelraBex.Properties.Settings").GetProperty("Default").GetValue(null);
        readonly object oldUrl = Settings["_7902Lib30_CSLNService_CSLNService"];
        readonly string oldWorkingDir = DataProcessorsBase._staticWorkingDir;
        readonly bool oldNeedInstall = ActiveUserList.m_SystemNeedInstall;

        public CentralFixture()
        {
            try
            {
                int sqlPort = FreePort(), httpPort = FreePort();
                sql = Start(Path.Combine(Stubs, "sqlserver", "bin", "Debug", "net48", "SqlServerStub.exe"),
                    string.Format("{0} \"{1}\" \"{2}\" sa central", sqlPort, Path.Combine(Stubs, "central", "central.sql"), data));
                Assert.StartsWith("SQL Server stand-in", sql.StandardOutput.ReadLine());
                central = Start(Path.Combine(Stubs, "central", "bin", "CentralStub.exe"), httpPort.ToString(),
                    Connection = "Data Source=127.0.0.1," + sqlPort + ";Initial Catalog=CSLNCentral;User ID=sa;Password=central");
                Assert.Equal("ready", central.StandardOutput.ReadLine());

                Settings["_7902Lib30_CSLNService_CSLNService"] = "http://127.0.0.1:" + httpPort + "/central/CSLNService.asmx";
                App.SetAppValue("dataprovider", "cslnfiles");
                App.GenerateConnectionString(App.m_Database);
            }
            catch
            {
                Dispose();
                throw;
            }
        }

        public new void Dispose()
        {
            App.m_DataProvider = null;
            BzObject.m_DataProvider = DATAPROVIDER.MSSQLDB;
            CSLNFilesDataAccess.FileDataCache = null;
            CSLNClientInfo.Cache = null;
            ActiveUserList.m_SystemNeedInstall = oldNeedInstall;
            DataProcessorsBase._staticWorkingDir = RuntimeInfoWriterBase.LoggingBasePath = oldWorkingDir;
            Settings["_7902Lib30_CSLNService_CSLNService"] = oldUrl;
            foreach (Process p in new[] { central, sql })
            {
                if (p != null && !p.HasExited)
                    p.Kill();
            }
            if (Directory.Exists(data))
                Directory.Delete(data, true);
            base.Dispose();
        }

        static Process Start(string exe, string args, string connection = null)
        {
            ProcessStartInfo info = new ProcessStartInfo("mono", string.Format("\"{0}\" {1}", exe, args))
            { UseShellExecute = false, RedirectStandardOutput = true };
            if (connection != null)
                info.EnvironmentVariables["CENTRAL_CONNECTION"] = connection;
            return Process.Start(info);
        }

        internal static int FreePort()
        {
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }
    }

    // central SOAP service, offline "CSLN files" mode
    public class CentralTests : IClassFixture<CentralFixture>
    {
        private readonly ActiveUserList App;
        private readonly CentralFixture Central;

        public CentralTests(CentralFixture fixture)
        {
            App = fixture.App;
            Central = fixture;
        }

        // a log upload is stored by the central server and read back through its download page;
        // registration and the local-system licence are refused, so the client stays unregistered
        [Fact]
        public void UploadIsStoredAndRegistrationRefused()
        {
            byte[] logs = Encoding.UTF8.GetBytes("2024-03-01 08:00 借书 A0001");
            Assert.True(App.UploadHistorylogs(logs));

            FormDataSets uploads = new DownloadFormData().GetRemoteFormDataSets(null, "SELECT AccountID, Kind, Data FROM Uploads WHERE Kind='Historylogs'");
            Assert.Equal(1, uploads.Count);
            Assert.Equal("CSLN_0", uploads[0].ValueString("AccountID"));
            Assert.Equal(logs, (byte[])uploads[0].Data[2]);

            Assert.False(App.ExternalAppRegistration("CSLN-SYS", "admin", "secret"));
            Assert.False(App.IsLocalSystemEnable(1002));
            Assert.False(CSLNClientInfo.IsValid());
        }

        // unregistered, the offline tables answer nothing; behind that gate a table downloaded from the
        // central server (kept in its .cache file) answers a query through CacheSQL
        [Fact]
        public void OfflineQueryIsAnsweredFromDownloadedData()
        {
            Assert.Equal(DATAPROVIDER.CSLNFILES, BzObject.m_DataProvider);
            Assert.True(ActiveUserList.m_SystemNeedInstall);
            Assert.Null(CSLNFilesDataAccess.GetCSLNFileCache("LOCATION"));

            DownloadFormData download = new DownloadFormData();
            Assert.Equal(3, download.GetRemoteFormDataSets("LOCATION", "SELECT * FROM Location WITH(NOLOCK) WHERE LibraryID=1002").Count);
            string file = CSLNFilesDataAccess.GetFileName("LOCATION");
            FormDataSets table = CSLNFilesDataAccess.LoadCSLNFileCache("LOCATION");
            File.Delete(file);

            FormDataSets rows = new CacheSQL("SELECT TOP 1 Name FROM Location WHERE Shelves>=8 ORDER BY Shelves DESC").ExecuteQuery(table);
            Assert.Equal(1, rows.Count);
            Assert.Equal("期刊阅览室", rows[0].ValueString("Name"));
            rows = new CacheSQL("SELECT Name FROM Location WHERE LibraryID=1002 ORDER BY Shelves DESC, Name").ExecuteQuery(table);
            Assert.Equal(new[] { "期刊阅览室", "少儿阅览室", "总服务台" }, rows.Select(row => row.ValueString("Name")));

            // the libraries the locations belong to, numbered from the central table's IDENTITY(1001,1), by the same downloader
            table = download.GetRemoteFormDataSets(null, "SELECT RecordID, LibraryName FROM LibraryProfile WITH(NOLOCK)");
            Assert.Equal("第一分馆", new CacheSQL("SELECT LibraryName FROM LibraryProfile WHERE RecordID=1002").ExecuteQuery(table)[0].ValueString("LibraryName"));

            // the rows changed since a date, asked for under a day-first culture
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            try
            {
                Thread.CurrentThread.CurrentCulture = new CultureInfo("fr-FR");
                Assert.Equal(1, download.GetSynchronizationData("Location", new DateTime(2024, 2, 13), DateTime.MinValue).Total);
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        // the library SystemID lookup, built on the central server from its LibraryProfile
        [Fact]
        public void SystemIDContainerIsBuiltFromLibraryProfile()
        {
            string site = App.m_ConnectionString;
            BzObject.m_DataProvider = DATAPROVIDER.MSSQLDB;
            App.SetConnectionString(Central.Connection);
            try
            {
                SystemIDContainer ids = new SystemIDContainer();
                ids.BuildContainer();
                Assert.Equal(2, ids.Count);
                Assert.Equal(1, ids["CSLN-CENTRAL"].Status);
                Assert.Equal(1, ids["CSLN-BRANCH1"].RecordType);
            }
            finally
            {
                BzObject.m_DataProvider = DATAPROVIDER.CSLNFILES;
                App.SetConnectionString(site);
            }
        }
    }
}
