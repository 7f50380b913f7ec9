/*
 * Sets up the application-wide singleton that other code reaches through the static m_Application.
 * It holds default setting fields, a constructor that registers the instance, and
 * SystemInitialize, which creates the thread pools, caches and token tables.
 * CheckRuntimePersistentObjects guards a one-time start-up sequence with an interlocked flag, and
 * BuildRuntimePersistentObjects is the first step of that sequence. The remaining methods are
 * database helpers built on BzObject: saving keyed state values and user sessions, filling report
 * settings and template lists as cache builders, and running formatted queries. Most of these
 * helpers log errors and return an empty result rather than throw. SystemInitialize must run
 * before any cache or queue is used, since it is what creates them.
 */
using Microsoft.VisualBasic;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Web.SessionState;
using System.Web.UI;
using System.Web;


namespace MelraBex
{
    public partial class ActiveUserList : DataProcessorsBase
    {
        /// <summary>
        /// Lock object for dictionary loading; nothing in this file locks on it.
        /// </summary>
        private object m_LockerLoadDictionary = new object();
        private object m_LockerLoadSchema = new object();
        /// <summary>
        /// Default setting values. They stay in effect unless configuration loading, such as
        /// LoadSystemSetting, replaces them.
        /// </summary>
        public int m_PageLength = 20;
        public int m_SignupRights = 11;
        public int m_DeveloperUserID = -1;
        public int m_MaxIPSession = 5;
        public int m_MaxReportLine = 500;
        public int m_MaxDownloadLine = 500;
        public int m_CacheLifeTime = 60;
        public int m_VersionInfo = -1;
        public DateTime m_VersionExpiresDate = new DateTime(2021, 6, 1);
        public bool m_ErrorReport = true;
        public bool m_ConnectToPELNEDORService = true;
        public string m_FeedbackEmail = "feedback@support.example";
        public string m_DefaultPage = "default.aspx";
        public string m_PortalUrl = "portal/2020/";
        public string m_ClientSystemID = "";
        public string m_GetRegistrationStatus = "";
        public string m_ConsoleSystemID = "system";
        public int m_ConsoleRecordID = 1002;
        public int m_EmailEncoding = 1;
        public string m_EmailSMTPServer = "localhost";
        public string m_RemoteServer = "http://remote.example/";
        public string m_ReomteSessionCookie = "";
        public string m_MonitorURL = "";
        public bool m_EnableSyn = true;
        public string m_MasterServer = "http://central.example/";
        public string m_ResourcePath = "PELNEDORCommon.ResourcePELNEDOR.";
        public string m_WorkingFolderList = "";
        public int m_DiskFileKeepDays = 10;
        public string m_DBArchived = @"C:\LogFiles\";
        public string m_ARAProgramPath = @"C:\Program Files\WinRAR\Rar.exe";
        public string m_MailConnection = "";
        public int m_CheckMinuteFrequency = 5;
        public int m_PortalDomainID = 1001;
        public string m_PortalDomainName = "system";
        /// <summary>
        /// Shared monitor for background process threads, created once per instance.
        /// </summary>
        public AsyncThreadMonitor m_BGProcessThreadList = new AsyncThreadMonitor();
        /// <summary>
        /// Named singleton lockers for hourly processing and queue processing. The string passed in
        /// is the locker's name.
        /// </summary>
        protected SingletonProcessorLocker HourlyProcessLock = new SingletonProcessorLocker("HourlyProcessLock");
        protected SingletonProcessorLocker m_LockerProcessQueue = new SingletonProcessorLocker("LockerProcessQueue");
        /// <summary>
        /// Cache of text file contents keyed by string. A plain Dictionary has no internal locking,
        /// so concurrent writers must coordinate.
        /// </summary>
        public Dictionary<string, string> m_TextFileCache = new Dictionary<string, string>();
        public string m_MonitorIPAddr = "203.0.113.10";
        /// <summary>
        /// Static debug switch. BuildRuntimePersistentObjects writes its value into the start-up
        /// completion log line.
        /// </summary>
        public static bool SYSFLAG_RUNTIMEDEBUGINFO = false;
        public string m_cfgXmlFile = @"setting\AppCfg.dat";
        public string m_BannerFile = "";
        public string m_VideoURL = "mms://203.0.113.20/videoarchive/";
        public string m_MailDomain = "central.example";
        public string m_SystemUserModuleNme = "学生基本信息";
        public string m_UserProfileModuleNme = "学生基本信息";
        public string m_OrganizationModuleNme = "单位信息";
        /// <summary>
        /// Set in SystemInitialize to the encoding for code page 28591. It stays null until that
        /// method runs.
        /// </summary>
        public static System.Text.Encoding DefaultEncoder;
        /// <summary>
        /// Set to the application name in SystemInitialize, so it is null before that call.
        /// </summary>
        public static string SESSIONKEY = null;
        /// <summary>
        /// Registers this instance as the shared static m_Application and marks the server type as
        /// master. If several instances are constructed, the last one becomes the shared instance.
        /// </summary>
        public ActiveUserList()
        {
            m_Application = (ActiveUserList)this;
            m_ServerType = SERVERTYPE.MASTER;
        }

        /// <summary>
        /// Stores a number by converting it with ToString. ToString uses the current culture, so
        /// the stored text can differ between machines with different culture settings.
        /// </summary>
        public static void SaveStateData(int GroupID, string StateKey, double val)
        {
            SaveStateData(GroupID, StateKey, val.ToString());
        }

        /// <summary>
        /// Upserts one keyed value into the StateData table. Rows are keyed by StateKey together
        /// with LibraryID, which takes GroupID. Being static, it goes through m_Application, so an
        /// instance must have been constructed first. Any failure is logged and swallowed, and the
        /// caller gets no signal.
        /// </summary>
        public static void SaveStateData(int GroupID, string StateKey, string StateData)
        {
            try
            {
                // In the lookup a null key becomes an empty string, and each single quote is
                // doubled so the literal stays well formed; for example a'b becomes N'a''b'. The
                // insert below still receives the original StateKey value.
                string msgfmt = "SELECT RecordID FROM StateData WITH(NOLOCK) WHERE StateKey=N'" + (StateKey ?? "").Replace("'", "''") + "' AND LibraryID=" + GroupID.ToString();
                int exist = m_Application.GetSingleColumnDataInt(msgfmt);
                using (var var = new BzObject(m_Application.GetDefaultProcessHandle()))
                {
                    var.AddItem("LibraryID", GroupID);
                    var.AddItem("StateKey", StateKey);
                    var.AddItem("StateData", StateData);
                    var.AddDateTimeItem("SaveTime", DateTime.Now);
                    // A RecordID greater than zero means a row for this key already exists, so
                    // that row is updated in place. Otherwise a new row is inserted, which keeps
                    // one row per key and group.
                    if (exist > 0)
                    {
                        var.Update("StateData", exist);
                    }
                    else
                    {
                        var.Insert("StateData");
                    }
                }
            }
            catch (Exception e)
            {
                DumpError(e);
            }

        }

        /// <summary>
        /// Builds the in-memory runtime structures. m_AppID and m_AppName are only filled when they
        /// are still unset, so values that a subclass assigns earlier are kept. The order of the
        /// steps matters: the token dictionaries are created before BuildMenuOptionSyntax fills
        /// them. All caches and queues that other methods use are created here.
        /// </summary>
        public virtual void SystemInitialize(string appname, int appid, string title, string Resource, System.Reflection.Assembly currentAssembly)
        {
            m_SysSetting = new SysSetting();
            if (m_AppID == 0)
            {
                m_AppID = appid;
            }

            if (string.IsNullOrEmpty(m_AppName))
            {
                m_AppName = appname;
            }

            // The session key and the static app name both come from the final m_AppName, so they
            // reflect any preset name and not just the appname argument.
            SESSIONKEY = m_AppName;
            _staticAppName = m_AppName;
            m_ResourcePath = Resource;
            m_ProcessHandle = new ProcessHandle(null);
            RuntimeInfoWriterBase.AppName = _staticAppName;
            ExecutingAssembly = currentAssembly;
            DefaultEncoder = System.Text.Encoding.GetEncoding(28591);
            m_AppStartTime = new TaskStatus();
            m_LastMaintenanceTime = new TaskStatus();
            m_NextCheckMinute = DateTime.Now.Minute;
            // Seeds the last background scan time seven minutes in the past, so a check that
            // compares against it sees the scan as already overdue.
            m_LastBackgroundSacnTime = new TaskStatus(DateTime.Now.AddMinutes(-7.0));
            // m_RootDir must already be set, because the data and import paths are derived from
            // it.
            m_ExtenalDataPath = m_RootDir + @"Data\";
            m_ImportDataPath = m_ExtenalDataPath;
            m_CachedSmallFileOnly = WebPageLib.GetConfigurationInteger("CachedSmallFileOnly", 100000);

            InitConstLabel();
            SystemPerformance.AddCheckPoint("InitConstLabel");
            AppDictionary.BuildAppDictionary();
            SystemPerformance.AddCheckPoint("BuildAppDictionary");
            // Marks the system as expired once today's date is later than
            // WebPageLib.CookiesExpires.
            if (DateTime.Today > WebPageLib.CookiesExpires)
            {
                m_SystemExpires = true;
            }

            m_UserTitle = "";
            m_AppTitle = title;
            m_SiteHomeURL = "";
            m_PhotoURL = "";
            m_WebSiteName = appname;
            m_AppStyle = 0U;
            m_RedMessage = 0;
            WebPageLib.m_TotalPagesCount = 0UL;
            m_RestrictionCount = 0;
            m_RestrictionTotal = 0;
            m_MaintenanceHour = new TimeSpan(0, 0, 0, 0, 0);
            m_SynchronizeHour = new TimeSpan(0, 0, 0, 0, 0);
            m_EmoticonList = new ArrayList();
            // Sizes the worker queues by environment. A development site gets 2 threads for each
            // queue. Otherwise the job queue gets 4 threads. On a center system the priority and
            // circulation queues get 4 each; on other systems they get 40 and 30. The page cleanup
            // queue gets 20.
            if (Utils.IsDevelopmentSite)
            {
                m_JobProcessQueue = new ProcessThreadPool<SystemJob>("JobProcessQueue", 2, new ProcessThreadPool<SystemJob>.USER_FUNCTION_PROCESS(SystemJobHandler));
                m_PriorityJobProcessQueue = new ProcessThreadPool<SystemJob>("PriorityJobProcessQueue", 2, new ProcessThreadPool<SystemJob>.USER_FUNCTION_PROCESS(SystemJobHandler));
                m_PageCleanupRequestQueue = new ProcessThreadPool<PageCleanupRequest>("PageCleanupRequestQueue", 2, new ProcessThreadPool<PageCleanupRequest>.USER_FUNCTION_PROCESS(PageCleanupRequestQueueHandler));
                m_CirculationJobProcessQueue = new ProcessThreadPool<SystemJob>("PriorityJobProcessQueue", 2, new ProcessThreadPool<SystemJob>.USER_FUNCTION_PROCESS(SystemJobHandler));
            }
            else
            {
                m_JobProcessQueue = new ProcessThreadPool<SystemJob>("JobProcessQueue", 4, new ProcessThreadPool<SystemJob>.USER_FUNCTION_PROCESS(SystemJobHandler));
                if (IsCenterSystem())
                {
                    m_PriorityJobProcessQueue = new ProcessThreadPool<SystemJob>("PriorityJobProcessQueue", 4, new ProcessThreadPool<SystemJob>.USER_FUNCTION_PROCESS(SystemJobHandler));
                    m_CirculationJobProcessQueue = new ProcessThreadPool<SystemJob>("PriorityJobProcessQueue", 4, new ProcessThreadPool<SystemJob>.USER_FUNCTION_PROCESS(SystemJobHandler));
                }
                else
                {
                    m_PriorityJobProcessQueue = new ProcessThreadPool<SystemJob>("PriorityJobProcessQueue", 40, new ProcessThreadPool<SystemJob>.USER_FUNCTION_PROCESS(SystemJobHandler));
                    m_CirculationJobProcessQueue = new ProcessThreadPool<SystemJob>("PriorityJobProcessQueue", 30, new ProcessThreadPool<SystemJob>.USER_FUNCTION_PROCESS(SystemJobHandler));
                }
                m_PageCleanupRequestQueue = new ProcessThreadPool<PageCleanupRequest>("PageCleanupRequestQueue", 20, new ProcessThreadPool<PageCleanupRequest>.USER_FUNCTION_PROCESS(PageCleanupRequestQueueHandler));
            }
            // The log data queue and the singleton queue each have a single thread, so jobs placed
            // on them run one after another.
            m_LogDataJobProcessQueue = new ProcessThreadPool<SystemJob>("LogDataJobProcessQueue", 1, new ProcessThreadPool<SystemJob>.USER_FUNCTION_PROCESS(SystemJobHandler));
            m_SingletonJobProcessQueue = new ProcessThreadPool<SystemJob>("SingletonJobProcessQueue", 1, new ProcessThreadPool<SystemJob>.USER_FUNCTION_PROCESS(SystemJobHandler));
            // The page content and report caches build missing entries through
            // PageContentCacheBuilder and ActivedReportSettingBuilder. The template cache is
            // filled by BuildSystemTemplateCache.
            m_PageContentCache = new ExpirableCacheContainer<string, PageContentData>("PageContent", 30, 5, new Predicate<PageContentData>(this.PageContentCacheBuilder));
            m_ActivedReportSetting = new ExpirableCacheContainer<int, ReportSetting>("ReportCache", new Predicate<ReportSetting>(this.ActivedReportSettingBuilder));
            m_TemplateCache = new CommonCacheContainer<int, IDNames<string>>(false, BuildSystemTemplateCache);
            m_ReportTypeList = new ReportInfoCollection();
            m_DataCenterConfig = new DataCenterConfig();
            m_DomainTypeList = new DomainTypeList();
            m_BusinessTypeList = new BusinessTypeList();
            m_ReportOptionTokenList = new NameValueDictionary<short>();
            m_MenuOptionTokenList = new NameValueDictionary<int>();
            m_InputOptionTokenList = new NameValueDictionary<UInt64>();
            m_MenuURLTokenList = new NameValueDictionary<short>();
            m_MenuCategoryTokenList = new NameValueDictionary<short>();
            m_MenuTextTokenList = new NameValueDictionary<short>();
            m_SystemTokenList = new NameValueDictionary<int>();
            m_WebMenuList = new WebMenuCollection();
            m_GlobalModuleList = new GMSModuleCollection();
            m_GlobalItemDictionary = new ItemDictionary();
            m_SystemModuleCached = new NameObjectCounter();
            m_HelpFileList = new Dictionary<string, string>();
            m_IPAddressList = new Dictionary<string, IPAccessCtrl>();
            m_ApplicationPages = new ApplicationPages();
            // Must run after the token dictionaries above exist, because it adds entries to them.
            BuildMenuOptionSyntax();
            SystemPerformance.AddCheckPoint("BuildMenuOptionSyntax");
            // Registers a default PageProperties entry in the application page list.
            PageProperties pobj = new PageProperties();
            m_ApplicationPages.Add(pobj);
        }
        /// <summary>
        /// Runs the system start step and records when initialization finished. It sets
        /// m_Initialize to 1 first, so a direct call also counts as initialized for
        /// CheckRuntimePersistentObjects.
        /// </summary>
        public void BuildRuntimePersistentObjects()
        {
            m_Initialize = 1;
            RuntimeInfoWriter.RuntimeReport(" --  ☆☆☆ BuildRuntimePersistentObjects Start ☆☆☆");
            SystemPerformance.AddCheckPoint("BuildRegistryList");
            SystemStart(false);

            SystemPerformance.AddCheckPoint("SystemStart");
            // LiveTime is printed as the time taken so far, together with the debug flag.
            RuntimeInfoWriter.RuntimeReport("System Initialize Completed, Duration: {0}, DEVSHOWRUNTIMEINFO: {1}", Utils.TimeSpanToString(this.LiveTime), SYSFLAG_RUNTIMEDEBUGINFO);
            Initialized = DateTime.Now;
            RuntimeInfoWriter.RuntimeReport(" --  ☆☆☆ BuildRuntimePersistentObjects End ☆☆☆    (Elapsed: {0})", Utils.TimeSpanToString(this.LiveTime));
        }


        /// <summary>
        /// Empty hook that derived classes can override.
        /// </summary>
        public virtual void ScanApplicationAssembly()
        {
        }

        /// <summary>
        /// Runs the start-up sequence at most once while it succeeds. Interlocked.Exchange sets the
        /// flag to 1 and returns the old value. If the old value was already nonzero, the method
        /// returns true at once, including for a caller that arrives while another thread is still
        /// building. The order is fixed: build runtime objects, initialize the application, check
        /// the registry, then activate process events.
        /// </summary>
        public bool CheckRuntimePersistentObjects()
        {
            int num;
            try
            {
                num = System.Threading.Interlocked.Exchange(ref m_Initialize, 1);
                if (num != 0)
                {
                    return true;
                }
                RuntimeInfoWriter.RuntimeReport("CheckApplicationRuntimePersistentObjects (m_Initialize==false) Need to rebuild");
                BuildRuntimePersistentObjects();
                InitializeApplication();
                CheckRegistry();
                ActiveProcessEvent();
            }
            catch (Exception ex)
            {
                // Resets the flag to 0 after a failure, so the next call tries the whole sequence
                // again. The method returns false so the caller knows start-up failed.
                System.Threading.Interlocked.Exchange(ref m_Initialize, 0);
                DumpError(ex);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Fills the URL, text, menu option and input option token tables that map keywords to
        /// numeric codes. It calls the virtual BuildMenuOptionTokenList first, so an override that
        /// adds report tokens runs before the built-in entries.
        /// </summary>
        public void BuildMenuOptionSyntax()
        {
            BuildMenuOptionTokenList();
            m_MenuURLTokenList.Add("NEXT", 1);
            m_MenuURLTokenList.Add("PREVIOUS", 2);
            m_MenuURLTokenList.Add("FIRST", 3);
            m_MenuURLTokenList.Add("LAST", 4);
            m_MenuURLTokenList.Add("PAGEHELP", 99);
            m_MenuURLTokenList.Add("BIGDATA", 80);
            m_MenuTextTokenList.Add("USERNAME", 1);
            m_MenuTextTokenList.Add("MESSAGEINFO", 2);
            m_MenuOptionTokenList.Add("TEST", 44);
            m_MenuOptionTokenList.Add("DEBUG", 45);
            m_MenuOptionTokenList.Add("DEMO", 46);
            m_MenuOptionTokenList.Add("NEW", 61);
            m_MenuOptionTokenList.Add("DISABLE", 60);
            m_MenuOptionTokenList.Add("OFFSET", 48);
            m_MenuOptionTokenList.Add("HASRECORD", 52);
            m_MenuOptionTokenList.Add("RECORDID", 49);
            m_MenuOptionTokenList.Add("GROUPID", 50);
            m_MenuOptionTokenList.Add("INCLUDE", 63);
            m_MenuOptionTokenList.Add("REPLACE", 62);
            m_MenuOptionTokenList.Add("ISADMIN", 55);
            m_MenuOptionTokenList.Add("ISCONTROLLER", 54);
            m_MenuOptionTokenList.Add("ISNOTOPERATOR", 57);
            m_MenuOptionTokenList.Add("ISOPERATOR", 56);
            m_MenuOptionTokenList.Add("ISMEMBER", 36);
            m_MenuOptionTokenList.Add("ISNOTMEMBER", 37);
            m_MenuOptionTokenList.Add("MODULEDESIGN", 38);
            m_MenuOptionTokenList.Add("ISGUEST", 59);
            m_MenuOptionTokenList.Add("ISNOTGUEST", 33);
            m_MenuOptionTokenList.Add("ISUSER", 58);
            m_MenuOptionTokenList.Add("DOMAINCHECK", 43);
            m_MenuOptionTokenList.Add("MULTILINE", 42);
            m_MenuOptionTokenList.Add("SHOPPINGCART", 41);
            m_MenuOptionTokenList.Add("SUPPORTGMS", 32);
            m_MenuOptionTokenList.Add("SUPPORTRATING", 34);
            m_MenuOptionTokenList.Add("SUPPORTWECHAT", 40);
            m_MenuOptionTokenList.Add("ISSCHOOL", 39);
            m_MenuOptionTokenList.Add("ISNOTSCHOOL", 68);
            m_MenuOptionTokenList.Add("ISPUBLICLIBRARY", 69);
            m_MenuOptionTokenList.Add("SUPPORTSUBLIBRARY", 33);
            // Input option codes are mostly single bits; PRIMARY's value sets more than one bit.
            // Because of this, several options can be combined in one UInt64 mask.
            m_InputOptionTokenList.Add("SYSTEMDATA", 1048576UL);
            m_InputOptionTokenList.Add("ADMINDATA", 2097152UL);
            m_InputOptionTokenList.Add("LISTITEM", 131072UL);
            m_InputOptionTokenList.Add("PROTECTED", 65536UL);
            m_InputOptionTokenList.Add("DISABLE", 1152921504606846976UL);
            m_InputOptionTokenList.Add("INDEX", 1024UL);
            m_InputOptionTokenList.Add("UNIQUE", 512UL);
            m_InputOptionTokenList.Add("PRIMARY", 72057594037928192UL);
            m_InputOptionTokenList.Add("READONLY", 4096UL);
            m_InputOptionTokenList.Add("DONOTMODIFY", 8192UL);
            m_InputOptionTokenList.Add("IMPORTONLY", 16384UL);
        }

        /// <summary>
        /// Maps report data-type keywords to numeric codes in m_ReportOptionTokenList. Overrides
        /// can add entries or replace this list.
        /// </summary>
        public virtual void BuildMenuOptionTokenList()
        {
            m_ReportOptionTokenList.Add("DATATYPE_INT", 1);
            m_ReportOptionTokenList.Add("DATATYPE_CHAR", 23);
            m_ReportOptionTokenList.Add("DATATYPE_SMALLINT", 2);
            m_ReportOptionTokenList.Add("DATATYPE_SMALLMONEY", 4);
            m_ReportOptionTokenList.Add("DATATYPE_DATETIME", 21);
            m_ReportOptionTokenList.Add("DATATYPE_DATE", 20);
            m_ReportOptionTokenList.Add("DATATYPE_NVARCHAR", 31);
            m_ReportOptionTokenList.Add("DATATYPE_VARCHAR", 24);
            m_ReportOptionTokenList.Add("DATATYPE_TINYINT", 3);
            m_ReportOptionTokenList.Add("DATATYPE_NCHAR", 32);
            m_ReportOptionTokenList.Add("DATATYPE_FLOAT", 5);
            m_ReportOptionTokenList.Add("DATATYPE_MONEY", 6);
            m_ReportOptionTokenList.Add("DATATYPE_SMALLDATETIME", 22);
            m_ReportOptionTokenList.Add("DATATYPE_NUMBER", 7);
        }

        /// <summary>
        /// Reads the configuration file whose path comes from GetCfgFile applied to m_cfgXmlFile,
        /// which defaults to a relative path under the setting folder.
        /// </summary>
        public virtual void LoadSystemSetting()
        {
            GetAppSettingXML(GetCfgFile(m_cfgXmlFile));
        }

        /// <summary>
        /// Stores the connection string built from Conn as the application default. It then tests
        /// connectivity through a separate connection string built for the "Master" database by
        /// counting user tables in dbo.sysobjects. The result is false if the query reports an
        /// error message or throws; otherwise it is true. The probe object is disposed in finally
        /// whatever the outcome.
        /// </summary>
        public bool CheckDataBaseAccess(ConnectionInfo Conn)
        {
            m_ConnectionString = Conn.BuildConnectionString();
            SetConnectionString(m_ConnectionString);
            SetConnectionString(m_ConnectionString);
            string ConnStr = Conn.BuildConnectionString("Master");
            bool bResult = true;
            var var = new BzObject(new ProcessHandle(null, ConnStr));
            try
            {
                var.OpenQuery("select count(*) from dbo.sysobjects where type='u' and status>0");
                var.QueryIntValue(0);
                var.CloseQuery();
                if (var.m_ErrorMessage != null && var.m_ErrorMessage.Length > 0)
                {
                    bResult = false;
                }
            }
            catch (Exception)
            {
                bResult = false;
            }
            finally
            {
                var.Dispose();
            }
            return bResult;
        }

        /// <summary>
        /// Stores the cache key on the process handle's request info before the lookup, so code
        /// running during the build can read it. On a miss the builder writes the key object onto
        /// the new page data and then calls PageContentCacheBuilder, which then knows which content
        /// to produce. The method returns the ContentData of the cached or newly built entry.
        /// </summary>
        public string GetCacheContentData(ContentCacheKey objCacheKey, USECACHE option)
        {
            m_ProcessHandle.m_RequestInfo.CacheKey = objCacheKey.GetCacheKey();
            return m_PageContentCache.GetCacheObject(objCacheKey.GetCacheKey(), option, (PageContentData objPage) =>
            {
                objPage.CacheKey = objCacheKey;
                return m_Application.PageContentCacheBuilder(objPage);
            }).ContentData;
        }

        /// <summary>
        /// Cache builder that fills a ReportSetting from its ReportInfo row, whose record ID is
        /// ObjectKey, and then from its ReportItem rows. It returns true once filled and false if
        /// any step throws, after logging the report ID.
        /// </summary>
        private bool ActivedReportSettingBuilder(ReportSetting ThisReport)
        {
            try
            {
                ThisReport.Init();
                using (var var = new BzObject(GetDefaultProcessHandle()))
                {
                    string msgfmt = "SELECT * FROM ReportInfo WITH(NOLOCK) WHERE recordid=" + ThisReport.ObjectKey.ToString();
                    var.LoadData(msgfmt);
                    ThisReport.m_Options = (uint)var.ValueInt("Options");
                    ThisReport.m_Title = var.ItemString("Title");
                    ThisReport.m_Sortby = var.ItemString("Sortby");
                    ThisReport.m_OutputList = var.ItemString("OutputList");
                    ThisReport.m_QueryText = var.ItemString("QueryText");
                    ThisReport.m_ItemID = var.ItemString("itemid");
                    ThisReport.m_SearchCount = (short)var.ValueInt("Search");
                    ThisReport.m_MaxLine = (short)var.ValueInt("MaxLine");
                    ThisReport.m_Fontsize = (short)var.ValueInt("Fontsize");
                    ThisReport.m_LineHeight = (short)var.ValueInt("LineHeight");
                    ThisReport.m_TitleFontSize = (short)var.ValueInt("TitleFontSize");
                    ThisReport.m_NoteFontSize = (short)var.ValueInt("NoteFontSize");
                    ThisReport.m_LastQueryUpdate = var.ValueDateTime("LastQueryUpdate");
                    // Clamps display sizes read from the row. Font, title and note sizes below 9
                    // become 9. A line height below 10 becomes 18, not 10; for example a stored 8
                    // turns into 18 and a stored 12 is kept.
                    if (ThisReport.m_Fontsize < 9)
                    {
                        ThisReport.m_Fontsize = 9;
                    }
                    if (ThisReport.m_LineHeight < 10)
                    {
                        ThisReport.m_LineHeight = 18;
                    }
                    if (ThisReport.m_TitleFontSize < 9)
                    {
                        ThisReport.m_TitleFontSize = 9;
                    }
                    if (ThisReport.m_NoteFontSize < 9)
                    {
                        ThisReport.m_NoteFontSize = 9;
                    }
                    var.CloseQuery();
                    // The item definitions come from the report type list, keyed by the report's
                    // itemid. Each column is matched against this list.
                    ReportInfo reportInfo = m_Application.m_ReportTypeList.GetReportItemList(ThisReport.m_ItemID);
                    msgfmt = "SELECT * from ReportItem WITH(NOLOCK) WHERE ReportID=" + ThisReport.ObjectKey.ToString() + " ORDER BY colno";
                    var.OpenQuery(msgfmt);
                    // Columns are read in colno order. A column whose ItemID has no matching
                    // definition is logged and left out, so the report keeps only columns with a
                    // known definition.
                    while (!var.EOF)
                    {
                        ColumnSetting column = new ColumnSetting();
                        string itemId = var.ItemString("ItemID");
                        column.m_Condition = var.ItemString("condition");
                        column.m_Expression = var.ItemString("expression");
                        column.m_Align = (short)var.ValueInt("align");
                        column.m_MaxLength = (short)var.ValueInt("MaxLength");
                        column.m_Options = (uint)var.ValueInt("options");
                        column.m_Width = (short)var.ValueInt("width");
                        column.m_QueryType = (MATCHOPERATES)var.ValueInt("QueryType");
                        column.m_Title = var.ItemString("Title");
                        column.m_Setting = reportInfo[itemId];
                        if (column.m_Setting == null)
                        {
                            RuntimeInfoWriter.RuntimeReport("Report Item not found:{0}", itemId);
                        }
                        else
                        {
                            // A query type above zero on a field that has a lookup is forced to
                            // ABSOLUTE matching.
                            if (column.m_QueryType > 0 && column.m_Setting.m_LookUp > 0)
                            {
                                column.m_QueryType = MATCHOPERATES.ABSOLUTE;
                            }
                            ThisReport.Add(column);
                        }
                        var.MoveNext();
                    }
                    // Default query entries from the report type are appended after the stored
                    // columns.
                    if (reportInfo.m_DefaultQueryList != null)
                    {
                        for (int ri = 0; ri < reportInfo.m_DefaultQueryList.Count; ri++)
                        {
                            ThisReport.Add(reportInfo.m_DefaultQueryList[ri]);
                        }
                    }
                    return true;
                }
            }
            catch (Exception e)
            {
                DataProcessorsBase.DumpError(e, "ActivedReportSettingBuilder ReportID: {0}", ThisReport.ObjectKey);
            }
            return false;
        }

        public void SaveUserSessionDataToDatabase(UserSessionData objSession)
        {
            BzObject var = new BzObject(GetDefaultProcessHandle());
            try
            {
                // An AccessTime whose year is below 1900, such as the default DateTime value in
                // year 1, is replaced with the current time before saving.
                if (objSession.AccessTime.Year < 1900)
                {
                    objSession.AccessTime = DateTime.Now;
                }
                var.AddInputParameter("@AccessTime", objSession.AccessTime);
                var.AddInputParameter("@ExpiresTime", objSession.ExpiresTime);
                var.AddInputParameter("@IPAddress", objSession.IPAddress, 20);
                var.AddInputParameter("@SessionID", objSession.ObjectKey, 50);
                var.AddInputParameter("@UserID", objSession.MasterUserID);
                var.AddInputParameter("@GroupID", objSession.MasterGroupID);
                var.AddInputParameter("@TypeID", objSession.TypeID);
                // Sessions flagged with m_Dev are stored with status 99 instead of their own
                // status.
                if (objSession.m_Dev)
                {
                    var.AddInputParameter("@Status", 99);
                }
                else
                {
                    var.AddInputParameter("@Status", objSession.Status);
                }

                // If SessionUserData is null, UserData is null and a null parameter value is
                // passed to the procedure.
                string UserData = objSession.SessionUserData?.ToXML("UserData");

                var.AddInputParameter("@UserData", MENUOPTION_NEWWINDOW, 0, UserData);
                DBParameter dbparam = var.AddOutputParameter("@ReturnID", 24, 50);
                var.ExecuteStoreProcedure("SaveUserSessionData");
                objSession.ObjectKey = dbparam.GetValueString();
            }
            catch (Exception e)
            {
                DataProcessorsBase.DumpError(e);
            }
            finally
            {
                var.Dispose();
            }
        }

        /// <summary>
        /// The arguments are substituted into msgfmt with string.Format and the query runs with the
        /// default process handle. It returns the cached rows, or an empty list after logging if
        /// anything fails.
        /// </summary>
        public List<FormDataList> GetQueryResults(string msgfmt, params object[] msgval)
        {
            try
            {
                using (BzObject var = new BzObject(GetDefaultProcessHandle()))
                {
                    return var.GetQueryResults(string.Format(msgfmt, msgval)).CacheData;
                }
            }
            catch (Exception e)
            {
                DataProcessorsBase.DumpError(e);
            }
            return new List<FormDataList>();
        }

        /// <summary>
        /// Loads only the first row of the formatted query. If there are no rows or an error
        /// occurs, the caller gets an empty FormDataList, never null.
        /// </summary>
        public FormDataList GetFormDataList(string msgfmt, params object[] msgval)
        {
            FormDataList FormData = new FormDataList();
            try
            {
                using (BzObject var = new BzObject(GetDefaultProcessHandle()))
                {
                    var.OpenQueryFormat(msgfmt, msgval);
                    if (!var.EOF)
                    {
                        var.LoadRecord(FormData);
                    }
                }
            }
            catch (Exception e)
            {
                DataProcessorsBase.DumpError(e);
            }
            return FormData;
        }

        /// <summary>
        /// Builds name and value pairs from every row. Column 0 is converted to a string for the
        /// name and column 1 to an integer for the value, so the query must return at least two
        /// columns.
        /// </summary>
        public NameValuePairCache GetDataPairList(string msgfmt, params object[] msgval)
        {
            NameValuePairCache KeyValList = new NameValuePairCache();
            try
            {
                using (BzObject var = new BzObject(GetDefaultProcessHandle()))
                {
                    var.OpenQueryFormat(msgfmt, msgval);
                    while (!var.EOF)
                    {
                        NameValuePair ObjData = new NameValuePair();
                        // If column 0 is a database null, the name is taken from that object's
                        // ToString result.
                        ObjData.m_Name = var.DBObject(0).ToString();
                        ObjData.m_Value = Utils.GetObjectIntegerValue(var.DBObject(1));

                        KeyValList.Add(ObjData);
                        var.MoveNext();
                    }
                }
            }
            catch (Exception e)
            {
                DataProcessorsBase.DumpError(e);
            }
            return KeyValList;
        }


        /// <summary>
        /// Builder delegate for m_TemplateCache. It reads the template rows for LibraryID 1002 and
        /// DataType 101 and keys each one by its RecordID. It locks on m_TemplateCache while
        /// filling, so other code that locks on the same object is excluded during the load. Errors
        /// are logged together with the method and process handle.
        /// </summary>
        public void BuildSystemTemplateCache(CommonCacheContainer<int, IDNames<string>> cache, bool rebuild)
        {
            try
            {
                lock (m_TemplateCache)
                {
                    using (BzObject var = new BzObject(GetDefaultProcessHandle()))
                    {
                        var.OpenQueryFormat("SELECT RecordId, DataName from SystemData WHERE LibraryID={0} AND DataType={1}", 1002, 101);

                        while (!var.EOF)
                        {
                            IDNames<string> obj = new IDNames<string>();
                            obj.DataName = var.ValueString("DataName");
                            obj.DataID = var.RecordID;
                            m_TemplateCache.Add(obj.DataID, obj);
                            var.MoveNext();
                        }
                    }
                }
            }
            catch (Exception e)
            {
                DataProcessorsBase.DumpError(e, System.Reflection.MethodBase.GetCurrentMethod(), GetDefaultProcessHandle());
            }
        }

        /// <summary>
        /// Inserts one TerminalRegister row and returns the ID that Insert yields. Unlike the
        /// helpers above it has no catch, so database errors reach the caller.
        /// </summary>
        public int CreateTerminalRegister(int GroupID, string IPAddr)
        {
            using (var var = new BzObject())
            {
                var.AddItem("GroupID", GroupID);
                var.AddItem("IPAddr", IPAddr);
                int id = var.Insert("TerminalRegister");
                return id;
            }
        }
    }
}
