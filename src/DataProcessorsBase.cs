/*
 * Serves as the abstract base for a web application's service object, holding its connection
 * settings, performance counters, background queues and the first-constructed instance in a static
 * slot. Static helpers use that slot and a shared working directory. The constructor resolves the
 * log directory first, because every file logger returns early while that directory is empty.
 * Connection strings come from the provider settings and also set the static provider kind that
 * BzObject uses. Database helpers build SQL text and run it through a short-lived BzObject,
 * honouring a global save switch. The rest covers rotating plain-text log files, error dumping,
 * queued runtime-event inserts, site settings stored in SiteSetting, remote calls to CSLNService,
 * and clean-up of logs and uploaded script files.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Data.OleDb;
using System.Data.OracleClient;
using System.Web;
using System.Web.SessionState;
using System.Web.Hosting;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using System.Net;
using System.Diagnostics;
using System.Threading;
using System.Reflection;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.Runtime.Serialization.Formatters.Binary;
using System.Runtime.Remoting;
using System.Management;
using System.ServiceModel;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Http;
using MelraBex.CSLNService;

namespace MelraBex
{
	/// <summary>
	/// Derived classes supply the real startup, initialization, cache and maintenance work through
	/// the virtual hooks. This base does the shared plumbing, and the constructor fills most of the
	/// fields below.
	/// </summary>
	public abstract class DataProcessorsBase
	{
		/// <summary>
		/// Filled only when LOGFILESPATH is not configured; it is the base directory whose drive
		/// letter picks the default log folder.
		/// </summary>
		public static string _staticRunningDirectory;
		/// <summary>
		/// Connection used for request logs by SvaeRequestLogs and, by default, for runtime events;
		/// when it is empty both are skipped.
		/// </summary>
		public static string m_PageLogConnectionString;
		public int m_AppID;
		/// <summary>
		/// Log directory, always ending in a backslash once set by the constructor. Every static
		/// file logger returns without writing while it is null or empty.
		/// </summary>
		public static string _staticWorkingDir;
		public static string _staticAppName;
        public string m_AppName;

        /// <summary>
        /// Set in the constructor from ServiceLocationInfo; it is an empty string if that lookup
        /// fails.
        /// </summary>
        public static string MyServiceID;
		public string m_RootDir;
		public SERVERTYPE m_ServerType;
		public string m_ConnectionString;
		/// <summary>
		/// When empty, CreateLoginHistory does nothing and SaveRequestsHistory falls back to the
		/// main connection string.
		/// </summary>
		public string m_LogDBConnection ="";
		public string m_DataConnection ="";
		public string m_Database;
		public string m_DataProvider;

		public int m_CurrentProcessID;
		public string m_CacheImagePath;
		/// <summary>
		/// Defaults that GenerateConnectionString reads for the server, database user and pooling
		/// unless they are changed before the first connection string is built.
		/// </summary>
		public string m_UserDB = "WebSrv";
		public string m_SQLServer = "(local)";
		public string m_ConnectUID = "sa";
		public string m_ConnectPWD = "";
		public bool m_Pooling = true;
        public static bool ServerDebug;

        public int m_DailyCacheRebuildHour;
        public int m_DailyMaintenancHour;

        public bool m_ShowSessioDebug;

        public PerformanceAnalysis AppPerformance;
        public PerformanceAnalysis ReportPerformance;
        public PerformanceAnalysis DBPerformance;
        public bool m_IsLastBackupSuccessfull;

        public string ServiceHealthMessage;
		/// <summary>
		/// Global switch: while true, the update, delete, execute and insert helpers return at once
		/// without touching the database.
		/// </summary>
		public static bool SYSFLAG_DISABLESAVE = false;

        /// <summary>
        /// When set, SaveSQLDetailLogs stores filtered SQL in the database through
        /// DirectSQLDOperations instead of in SQLDetailLogs.log.
        /// </summary>
        public static string m_UpdateLogsConnection = "";
        /// <summary>
        /// Builds a label such as "Lib/opac-177000" from the IIS site name (left out for "Default
        /// Web Site"), the virtual path without its leading slash, and InstanceID in hex. The
        /// result is computed once, trimmed of a leading or trailing slash, cached, and copied to
        /// RuntimeInfoWriterBase.
        /// </summary>
        public static string ServiceLocationInfo
        {
            get
            {
                if (!string.IsNullOrEmpty(_serviceLocationInfo))
                {
                    return _serviceLocationInfo;
                }
                StringBuilder theName = new StringBuilder();
                // If a hosting call throws, whatever was appended so far is kept, and the slash
                // trimming below still runs.
                try
                {
                    if(HostingEnvironment.SiteName != "Default Web Site")
                       theName.Append(HostingEnvironment.SiteName);
                    if (HostingEnvironment.ApplicationVirtualPath != "/")
                    {
                        theName.Append("/");
                        if (HostingEnvironment.ApplicationVirtualPath.StartsWith("/"))
                            theName.Append(HostingEnvironment.ApplicationVirtualPath.Substring(1));
                        else
                            theName.Append(HostingEnvironment.ApplicationVirtualPath);
                    }
                    theName.Append("-");
                    theName.Append(InstanceID.ToString("X"));
                }
                catch (Exception)
                {
                }

                // An empty result is not cached, so the next read tries again. For example,
                // "Default Web Site" with virtual path "/" yields "-" plus the hex id.
                _serviceLocationInfo = theName.ToString();
                if(_serviceLocationInfo.EndsWith("/"))
                {
                    _serviceLocationInfo = _serviceLocationInfo.Substring(0, _serviceLocationInfo.Length-1);
                }
                if (_serviceLocationInfo.StartsWith("/"))
                {
                    _serviceLocationInfo = _serviceLocationInfo.Substring(1);
                }
                RuntimeInfoWriterBase.ServiceLocationInfo = _serviceLocationInfo;
                return _serviceLocationInfo;
            }
        }
        private static string _serviceLocationInfo;
        public DateTime VersionBuiltTime{get;set;}
        public DateTime StartTime{get;set;}
        public DateTime Initialized{get;set;}
        public DateTime SecondInitialized{get;set;}
        /// <summary>
        /// DateTime defaults to year 1, so this stays false until something assigns Initialized a
        /// real time.
        /// </summary>
        public bool IsInitialized
        {
            get { return Initialized.Year > 1900; }
        }
		/// <summary>
		/// Elapsed wall-clock time since the constructor set StartTime.
		/// </summary>
		public TimeSpan LiveTime
		{
			get { return DateTime.Now - StartTime; }
        }
        public int ReportMinTimeSpan { get; set; }
        /// <summary>
        /// Worker pool fed by CreateRuntimeEvent and drained by RuntimeEventHandler. It stays null
        /// if the constructor's try block fails before creating it.
        /// </summary>
        public ProcessThreadPool<RuntimeEvent> m_RuntimeEventRequestQueue;
        public SingletonSimpleThreadPool<NotifyHistory> m_NotifyHistoryWriter;
        /// <summary>
        /// Registry values from HKLM\Software\DBSetting, keyed by the value name wrapped in braces,
        /// for example "{Server}".
        /// </summary>
        public Dictionary<string, DataPair> m_RegistryValues;
        public bool UsingCSLNRemoteDatabase{get;set;}
        public CacheStatue MasterCacheStatus { get; set; }
        public ProcessTimeSpan SystemPerformance;

        public FormDataList RuntimeStatusValues { get; set; }
        protected SingletonProcessorLocker SystemStartupLocker;
        public delegate void GeneralAsyncDelegate();
        public delegate void ProcessAsyncDelegate();
        public delegate void ProcessAsyncDelegateEx(string str);
        /// <summary>
        /// Signature used by AsyncSaveSQLDetailLogs to run SaveSQLDetailLogs through BeginInvoke.
        /// </summary>
        public delegate void SaveLogsAsyncDelegate(string text, string IPAddress);

        /// <summary>
        /// Creates a "SystemMessage" request history and seeds it with one start entry before
        /// returning it.
        /// </summary>
        public static RequestHistory CreateSystemMessage()
        {
            RequestHistory history = new RequestHistory("SystemMessage", 1000, 1000);
            history.BuildRequestHistory(0, "Start System Message");
            return history;
        }

        /// <summary>
        /// Writes back every cached user session flagged as updated, and only after that stops the
        /// worker threads. This order lets the saves finish while the rest of the service is still
        /// running.
        /// </summary>
        public static void ShutdownAllService()
        {
            foreach (UserSessionData session in ActiveUserConnections.Cache.CacheList)
                if (session.Updated) ActiveUserList.m_Application.SaveUserSessionDataToDatabase(session);
            WorkThreadInfo.StopAllRunningThreads();
        }
        /// <summary>
        /// Holds the first instance ever constructed; later instances never replace it.
        /// </summary>
        private static DataProcessorsBase _baseinstance = null;
        public static DataProcessorsBase BaseInstance
        {
            get { return _baseinstance; }
        }
        /// <summary>
        /// The finalizer shuts everything down only if no shutdown has been flagged yet, so an
        /// orderly stop is not repeated.
        /// </summary>
        ~DataProcessorsBase()
        {
            if (!WorkThreadInfo.ShutdownService)
            {
                RuntimeInfoWriter.RuntimeReport("◢ ~DataProcessorsBase ShutdownService ◣");
                ShutdownAllService();
            }
        }

		/// <summary>
		/// Construction order matters. The log directory is resolved and handed to
		/// RuntimeInfoWriterBase before the first RuntimeReport. The virtual SetRuntingEnvironment
		/// is called here, so a derived override runs before the derived constructor's own body.
		/// </summary>
		public DataProcessorsBase()
		{
			StartTime = DateTime.Now;
			// Only the first object becomes BaseInstance; the static helpers use that object's
			// connection settings.
			if(_baseinstance == null)
			{
				_baseinstance = this;
			}
            SystemStartupLocker = new SingletonProcessorLocker("SystemStartupLocker");
            
            m_RootDir = System.Web.HttpRuntime.AppDomainAppPath;
            
            m_CacheImagePath = Utils.GetConfiguration("CacheImagePath");
            if (string.IsNullOrEmpty(m_CacheImagePath))
            {
                // Fallback used when CacheImagePath is not configured: Data\XMLFiles\ under the
                // application base directory.
                m_CacheImagePath = AppDomain.CurrentDomain.BaseDirectory + @"Data\XMLFiles\";
            }

            ReportMinTimeSpan = 4000;
            MyServiceID = GetServiceID();
            _staticWorkingDir = GetLogfilesPathSetting();
            RuntimeInfoWriterBase.LoggingBasePath = _staticWorkingDir;
            MasterCacheStatus = new CacheStatue();
            AppPerformance = new PerformanceAnalysis(false, 0);
            DBPerformance = new PerformanceAnalysis(true, 0);
            ReportPerformance = new PerformanceAnalysis(false, 0);
            SystemPerformance = new ProcessTimeSpan("SYSTEM");
            

            // Every failure from here on is swallowed, so fields set inside this block, such as
            // the two queues, may remain null.
            try
			{
				SetRuntingEnvironment(); 

				int ThreadID = AppDomain.GetCurrentThreadId(); 
				int CurrentThread = System.Threading.Thread.CurrentThread.ManagedThreadId;
				Process pp = System.Diagnostics.Process.GetCurrentProcess();
				m_CurrentProcessID = pp.Id;

				RuntimeInfoWriter.RuntimeReport("【Service Start】id:{0}/{1}, CurrentProcessID: {2}", ThreadID, CurrentThread, m_CurrentProcessID);
                RuntimeInfoWriter.RuntimeReport("RELEASE MODE，Is64BitsMode={0}", Utils.Is64BitsMode);
                CultureInfo usCltr = CultureInfo.CreateSpecificCulture("zh-CHS");
                // The runtime event queue is created with the argument 1 and RuntimeEventHandler
                // as the handler that stores each event.
                m_RuntimeEventRequestQueue = new ProcessThreadPool<RuntimeEvent>("RuntimeEvent", 1, RuntimeEventHandler);
                m_NotifyHistoryWriter = new SingletonSimpleThreadPool<NotifyHistory>(NotifyHistoryWriterHandler);
                // Ensures a SQLUpdate subfolder exists under the log directory.
                string SQLUpdate = _staticWorkingDir + "SQLUpdate";
                if (!Directory.Exists(SQLUpdate))
                {
                    Directory.CreateDirectory(SQLUpdate.Replace('\\', Path.DirectorySeparatorChar));
                }
            }
			catch
			{
			}
		}

		public virtual void StartService()
		{

		}
        
		/// <summary>
		/// Rebuilds m_RegistryValues from the DBSetting registry key and skips values that are
		/// empty. A value that is not a string makes the cast throw; that error is dumped and the
		/// rest of the values are not read. The dictionary must already exist, which
		/// SetRuntingEnvironment ensures.
		/// </summary>
		public void BuildRegistryList()
		{
            try
            {
                m_RegistryValues.Clear();
                Microsoft.Win32.RegistryKey root = Microsoft.Win32.Registry.LocalMachine;

                root = root.OpenSubKey("Software\\DBSetting"); 
                if (root != null && root.ValueCount > 0)
                {
                    string[] names = root.GetValueNames(); 
                    foreach (string name in names)
                    {

                        string vallile = (string)root.GetValue(name);
                        if (vallile != null && vallile.Length > 0)
                        {
                            DataPair pair = new DataPair("{" + name + "}", vallile);
                            m_RegistryValues.Add(pair.Key, pair);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DumpError(ex);
            }
		}

        /// <summary>
        /// Creates a fresh dictionary and loads the registry values into it. Overrides that add
        /// their own setup should keep this call.
        /// </summary>
        public virtual void SetRuntingEnvironment()
        {
            m_RegistryValues = new Dictionary<string, DataPair>();
            BuildRegistryList();
        }

		/// <summary>
		/// Uses LOGFILESPATH when it is configured, adding a trailing backslash if it lacks one.
		/// Otherwise it picks LogFiles on the drive of the base directory, for example "D:\site\"
		/// gives "D:\LogFiles\". A base path with no drive letter, such as a UNC share, falls back
		/// to "E:\LogFiles\".
		/// </summary>
		private static string GetLogfilesPathSetting()
		{
			string filePath = Utils.GetConfiguration("LOGFILESPATH");
			if(string.IsNullOrEmpty(filePath))
			{
				_staticRunningDirectory = AppDomain.CurrentDomain.BaseDirectory;
				if(_staticRunningDirectory[1] == ':')
				{
					filePath = _staticRunningDirectory.Substring(0, 1) + @":\LogFiles\";
				}
				else
				{
					filePath = @"E:\LogFiles\";
				}
			}
			else
			{
				if(!filePath.EndsWith(@"\"))
					filePath += @"\";
			}
			Utils.SystemMessage("DataProcessorsBase, Set _staticWorkingDir to: {0}", filePath);
			return filePath;
		}

		/// <summary>
		/// Wraps ServiceLocationInfo so a failure while building it yields an empty string and no
		/// exception.
		/// </summary>
		public static string GetServiceID()
		{
			try
			{
				return ServiceLocationInfo;
			}
			catch (Exception)
			{
			}
			
			return "";
		}

		/// <summary>
		/// Builds the string once, on first call, from m_Database and caches it. Changing
		/// m_Database later has no effect unless m_ConnectionString is cleared.
		/// </summary>
		public string GetConnectionString()
		{
			if(string.IsNullOrEmpty(m_ConnectionString))
				m_ConnectionString = GenerateConnectionString(m_Database);
			return m_ConnectionString;
		}

        /// <summary>
        /// Returns -1 in the base class; derived classes may override it to report a real count.
        /// </summary>
        public virtual int GetAllLiveObjectCount()
        {
            return -1;
        }

		/// <summary>
		/// Chooses a connection-string format from a case-insensitive substring match on
		/// m_DataProvider, and as a side effect sets the static BzObject.m_DataProvider that all
		/// data access then follows. For "remotedb" it returns dbname unchanged. For "cslnfiles" it
		/// first makes sure the file data cache exists. A null provider yields a SqlClient string
		/// that honours m_Pooling.
		/// </summary>
		public string GenerateConnectionString(string dbname)
		{
			StringBuilder sb = new StringBuilder();
			if(m_DataProvider != null)
			{
                string dataProvider = m_DataProvider.ToLower();
                if (dataProvider.IndexOf("remotedb") >= 0)
                {
                    BzObject.m_DataProvider = DATAPROVIDER.REMOTEDB;
                    return dbname;
                }
                else if (dataProvider.IndexOf("sqloledb") >= 0)
                {
                    BzObject.m_DataProvider = DATAPROVIDER.MSSQLDB;
                }
                else if (dataProvider.IndexOf("cslnfiles") >= 0)
                {
                    BzObject.m_DataProvider = DATAPROVIDER.CSLNFILES;
                    if (CSLNFilesDataAccess.FileDataCache == null)
                        CSLNFilesDataAccess.CreateCSLNDataFiles();
                    // The cslnfiles form always sets Pooling=true, whatever m_Pooling says, and
                    // returns before the OLE DB-style building below.
                    sb.Append("user id=");
                    sb.Append(m_ConnectUID);
                    sb.Append(";password=");
                    sb.Append(m_ConnectPWD);
                    sb.Append(";database=");
                    sb.Append(dbname);
                    sb.Append(";Pooling=");
                    sb.Append("true");
                    sb.Append(";server=");
                    sb.Append(m_SQLServer);
                    sb.Append(";Max Pool Size=200;Connection Timeout=1000");
                    return sb.ToString();
                }
                else if (dataProvider.IndexOf("msdaora") >= 0)
                {
                    BzObject.m_DataProvider = DATAPROVIDER.ORACLEDB;
                }
                else
                {
                    BzObject.m_DataProvider = DATAPROVIDER.OLEDB;
                }
                if (BzObject.m_DataProvider != DATAPROVIDER.MSSQLDB)     // SqlClient takes no Provider=
                {
                    sb.Append("Provider=");
                    sb.Append(m_DataProvider);
                }
                // Example for provider "SQLOLEDB", password "p", user "u", database "Lib" and
                // server "(local)": ";password=p;Persist Security Info=True;User ID=u;Initial
                // Catalog=Lib;Data Source=(local)". Other providers get "Provider=..." first and
                // no Initial Catalog.
                sb.Append(";password=");
                sb.Append(m_ConnectPWD);
                sb.Append(";Persist Security Info=True");
				sb.Append(";User ID=");
				sb.Append(m_ConnectUID);
				if(BzObject.m_DataProvider == DATAPROVIDER.MSSQLDB)
				{
					sb.Append(";Initial Catalog=");
					sb.Append(dbname);
				}
                sb.Append(";Data Source=");
                sb.Append(m_SQLServer);

			}
			else
			{
				BzObject.m_DataProvider = DATAPROVIDER.MSSQLDB;
				sb.Append("user id=");
				sb.Append(m_ConnectUID);
				sb.Append(";password=");
				sb.Append(m_ConnectPWD);
				sb.Append(";database=");
				sb.Append(dbname);
				sb.Append(";Pooling=");
				if(m_Pooling)
					sb.Append("true");
				else
					sb.Append("false");
				sb.Append(";server=");
				sb.Append(m_SQLServer);
                sb.Append(";Max Pool Size=200;Connection Timeout=1000");
			}
			return sb.ToString();
		}

		public virtual void ResetMessage()
		{
			Utils.Global_CriticalMessage.CleanHistory();
		}

		public virtual void ResetPerformanceCounter()
		{
			AppPerformance.Reset();
			DBPerformance.Reset();
			ReportPerformance.Reset();
		}

        /// <summary>
        /// Uses m_ConnectionString as it currently stands rather than GetConnectionString, so it
        /// carries whatever value has been assigned or cached so far.
        /// </summary>
        public virtual ProcessHandle GetDefaultProcessHandle()
        {
            return new ProcessHandle(null, m_ConnectionString);
        }

		public virtual void ProcessorsInitialize(ProcessTracker Tracker)
		{
		}

		/// <summary>
		/// Runs the initialization on the caller's thread: it goes through ProcessorsInitializeBase
		/// straight to the virtual ProcessorsInitialize.
		/// </summary>
		public void AsyncInitialize()
		{
			ProcessorsInitializeBase();
		}

        /// <summary>
        /// Creates a tracker named "InitializeBase" and passes it to the overridable
        /// ProcessorsInitialize.
        /// </summary>
        public virtual void ProcessorsInitializeBase()
        {
            ProcessTracker tracker = new ProcessTracker("InitializeBase");
            ProcessorsInitialize(tracker);
        }

		/// <summary>
		/// Sends one message to three places: the critical message list, the service history and
		/// the error log. Inside PrintError this method is the frame recorded as the error's
		/// source.
		/// </summary>
		public void ReportCriticalError(string msgfmt, params object[] msgval)
		{
			Utils.CriticalMessage(msgfmt, msgval);
			Utils.ServiceHistory(0, msgfmt, msgval);
			PrintError(msgfmt, msgval);
		}

		/// <summary>
		/// Returns the largest value of Column as a string. For ("Orders","RecordID","Status=1") it
		/// runs "SELECT TOP 1 RecordID FROM Orders WITH(NOLOCK) WHERE Status=1 ORDER BY RecordID
		/// DESC". The NOLOCK hint is added only when a condition is given.
		/// </summary>
		public string GetGreartestColumnData(string table, string Column, string condition)
		{
			string sql = "SELECT TOP 1 " + Column + " FROM " + table;
			if(condition != null && condition.Length>0)
			{
				sql += " WITH(NOLOCK) WHERE " + condition;
			}
			sql += " ORDER BY " + Column + " DESC";
			return GetSingleColumnDataString(sql);
		}

        /// <summary>
        /// IDENT_CURRENT returns the last identity value generated for the table, taken here as an
        /// int.
        /// </summary>
        public int GetLastIdentity(string table)
        {
            string sql = "SELECT IDENT_CURRENT('" + table + "')";
            return GetSingleColumnDataInt(sql);
        }

		/// <summary>
		/// MAX and MIN both add WITH(NOLOCK) only together with a WHERE clause; with no condition
		/// the query has no hint.
		/// </summary>
		public int GetMaxColumnData(string table, string Column, string condition)
		{
			string sql = "SELECT MAX(" + Column + ") FROM " + table;
			if(condition != null && condition.Length>0)
			{
				sql += " WITH(NOLOCK) WHERE " + condition;
			}
			return GetSingleColumnDataInt(sql);
		}

		public int GetMinColumnData(string table, string Column, string condition)
		{
			string sql = "SELECT MIN(" + Column + ") FROM " + table;
			if(condition != null && condition.Length>0)
			{
				sql += " WITH(NOLOCK) WHERE " + condition;
			}
			return GetSingleColumnDataInt(sql);
		}

        /// <summary>
        /// All UpdateTableField overloads follow one pattern: do nothing while saving is disabled,
        /// otherwise open a BzObject on the default handle for this one call and dispose it
        /// afterwards.
        /// </summary>
        public void UpdateTableField(int recordid, string table, string fieldname, string strVal)
        {
            if (SYSFLAG_DISABLESAVE)
                return;
            using (BzObject pObject = new BzObject(GetDefaultProcessHandle()))
            {
                pObject.UpdateTableField(recordid, table, fieldname, strVal);
            }
            return;
        }

        public void UpdateTableField(int recordid, string table, string fieldname, DateTime dateVal)
        {
            if (SYSFLAG_DISABLESAVE)
                return;
            using (BzObject pObject = new BzObject(GetDefaultProcessHandle()))
            {
                pObject.UpdateTableField(recordid, table, fieldname, dateVal);
            }
        }

        public void UpdateTableField(int recordid, string table, string fieldname, int intVal)
        {
            if (SYSFLAG_DISABLESAVE)
                return;
            using (BzObject pObject = new BzObject(GetDefaultProcessHandle()))
            {
                pObject.UpdateTableField(recordid, table, fieldname, intVal);
            }
        }

        public void UpdateTableField(int recordid, string table, string fieldname, double fVal)
        {
            if (SYSFLAG_DISABLESAVE)
                return;
            using (BzObject pObject = new BzObject(GetDefaultProcessHandle()))
            {
                pObject.UpdateTableField(recordid, table, fieldname, fVal);
            }
        }

        public void EmptyTableField(int recordid, string table, string fieldname)
        {
            if (SYSFLAG_DISABLESAVE)
                return;
            using (BzObject pObject = new BzObject(GetDefaultProcessHandle()))
            {
                pObject.EmptyTableField(recordid, table, fieldname);
            }
        }

        /// <summary>
        /// Formats the SQL with string.Format, so literal braces in the format must be doubled. It
        /// returns true both when saving is disabled and after running, so the result does not say
        /// whether any rows changed.
        /// </summary>
        public bool DirectExecute(string msgfmt, params object[] msgval)
        {
            if (SYSFLAG_DISABLESAVE)
                return true;
            using (BzObject pObject = new BzObject(GetDefaultProcessHandle()))
            {
                string sqlstring = string.Format(msgfmt, msgval);
                pObject.DirectExecute(sqlstring);
            }
            return true;
        }
        public bool DirectExecute(string sqlstring)
        {
            if (SYSFLAG_DISABLESAVE)
                return true;
            using (BzObject pObject = new BzObject(GetDefaultProcessHandle()))
            {
                pObject.DirectExecute(sqlstring);
            }
            return true;
        }

        /// <summary>
        /// Returns whatever BzObject.DirectInsert yields, or 0 while saving is disabled.
        /// </summary>
        public int DirectInsert(string sqlstring)
        {
            if (SYSFLAG_DISABLESAVE)
                return 0;
            using (BzObject pObject = new BzObject(GetDefaultProcessHandle()))
            {
                return pObject.DirectInsert(sqlstring);
            }
        }

        /// <summary>
        /// Like DirectInsert, but calls BzObject's trigger-aware insert; it also returns 0 while
        /// saving is disabled.
        /// </summary>
        public int ExecuteInsertWithTrigger(string sqlstring)
        {
            if (SYSFLAG_DISABLESAVE)
                return 0;
            using (BzObject pObject = new BzObject(GetDefaultProcessHandle()))
            {
                return pObject.ExecuteInsertWithTrigger(sqlstring);
            }
        }

        /// <summary>
        /// The form builds the INSERT text for the given table; the disabled-save check happens
        /// inside DirectInsert.
        /// </summary>
        public int DirectInsert(string dnname, FormDataList theform)
        {
            string strCommand = theform.GetSQLInserString(dnname);
            return DirectInsert(strCommand);
        }

        public bool DirectUpdate(string dnname, int recid, FormDataList theform)
        {
            string strCommand = theform.GetSQLUpdateString(dnname, recid);
            return DirectExecute(strCommand);
        }


        /// <summary>
        /// Returns the smallest RecordID that matches the condition. The condition is required,
        /// because WHERE is always appended.
        /// </summary>
        public int GetTableRecordID(string table, string condition)
        {
            string sql = "SELECT TOP 1 RecordID from " + table + " WITH(NOLOCK) WHERE " + condition + " ORDER BY recordid";
            return GetSingleColumnDataInt(sql);
        }

        /// <summary>
        /// COUNT(*) with WITH(NOLOCK), adding a WHERE clause only for a non-empty condition.
        /// </summary>
        public int GetRecordCount(string table, string condition)
        {
            string sql = "SELECT COUNT(*) FROM " + table + " WITH(NOLOCK)";
            if (!string.IsNullOrEmpty(condition))
                sql += (" WHERE " + condition);
            return GetSingleColumnDataInt(sql);
        }

        /// <summary>
        /// The formatted condition is always placed after WHERE, so it must not be empty.
        /// </summary>
        public int GetRecordCount(string table, string msgfmt, params object[] msgval)
        {
            string sql = "SELECT COUNT(*) FROM " + table + " WITH(NOLOCK)  WHERE " + string.Format(msgfmt, msgval);
            return GetSingleColumnDataInt(sql);
        }
        #region Get Data Value
        public int GetSingleColumnDataInt(string table, string Column, string condition)
        {
            string sql = "SELECT " + Column + " FROM " + table + " WITH(NOLOCK) WHERE " + condition;
            return GetSingleColumnDataInt(sql);
        }

        /// <summary>
        /// The single-value readers below each run their query on a new BzObject that is disposed
        /// at once; the conversion of the first value is done by BzObject.
        /// </summary>
        public int GetSingleColumnDataInt(string query)
        {
            using (BzObject pObject = new BzObject(GetDefaultProcessHandle()))
            {
                return pObject.SingleIntValue(query);
            }
        }
        public decimal GetSingleColumnDataDecimal(string query)
        {
            using (BzObject pObject = new BzObject(GetDefaultProcessHandle()))
            {
                return pObject.SingleDecimalValue(query);
            }
        }
        public double GetSingleColumnDataFloat(string query)
        {
            using (BzObject pObject = new BzObject(GetDefaultProcessHandle()))
            {
                return pObject.SingleFloatValue(query);
            }
        }

        public DateTime GetSingleColumnDataDateTime(string query)
        {
            using (BzObject pObject = new BzObject(GetDefaultProcessHandle()))
            {
                return pObject.SingleDateTimeValue(query);
            }
        }

        public DateTime GetSingleColumnDataDate(string query)
        {
            using (BzObject pObject = new BzObject(GetDefaultProcessHandle()))
            {
                return pObject.SingleDateValue(query);
            }
        }

        public string GetSingleColumnDataString(string query)
        {
            using (BzObject pObject = new BzObject(GetDefaultProcessHandle()))
            {
                return pObject.SingleStringValue(query);
            }
        }

        public bool GetSingleColumnDataBool(string query)
        {
            using (BzObject pObject = new BzObject(GetDefaultProcessHandle()))
            {
                return pObject.SingleBoolValue(query);
            }
        }

        public FormDataList GetQueryFirstResult(string query)
        {
            using (BzObject pObject = new BzObject(GetDefaultProcessHandle()))
            {
                return pObject.GetQueryFirstResult(query);
            }
        }


        public string GetSingleColumnDataString(string table, string Column, string condition)
        {
            string sql = "SELECT " + Column + " FROM " + table + " WITH(NOLOCK) WHERE " + condition;
            return GetSingleColumnDataString(sql);
        }

        public int GetLastRecordID(string table)
        {
            string sql = "SELECT MAX(RecordID) FROM " + table + " WITH(NOLOCK)";
            return GetSingleColumnDataInt(sql);
        }
        #endregion
        /// <summary>
        /// A recid below 1 is refused without querying. Otherwise the extra condition is ANDed with
        /// the RecordID match.
        /// </summary>
        public bool DeleteRecordExt(string dbname, int recid, string condition)
        {
            if (recid < 1)
                return false;
            string strCommand = "DELETE FROM " + dbname + " where RecordID=" + recid.ToString() + " and " + condition;
            return DirectExecute(strCommand);
        }

        /// <summary>
        /// An empty condition returns false so the statement never turns into a DELETE of the whole
        /// table; a null condition throws at the Length check.
        /// </summary>
        public bool DeleteRecord(string dbname, string condition)
        {
            if (condition.Length < 1)
                return false;
            string strCommand = "DELETE FROM " + dbname + " WHERE " + condition;
            return DirectExecute(strCommand);
        }

        public bool DeleteRecord(string dbname, int recid)
        {
            if (recid < 1)
                return false;
            string strCommand = "DELETE FROM " + dbname + " where RecordID=" + recid.ToString();
            return DirectExecute(strCommand);
        }

        #region Save SpecialRequests and IlegalRequests
        /// <summary>
        /// Appends one line "app:time:ip:text" to SpecialRequests.log; any I/O error is swallowed.
        /// </summary>
        public static void SaveSpecialRequests(string text, string IPAddress)
        {
            if (string.IsNullOrEmpty(_staticWorkingDir))
            {
                return;
            }

            try
            {
                DateTime tt = DateTime.Now;

                StreamWriter writer = new StreamWriter(new FileStream(_staticWorkingDir + "SpecialRequests.log", FileMode.Append, FileAccess.Write));
                writer.Write(_staticAppName);
                writer.Write(":");
                writer.Write(tt.ToString());
                writer.Write(":");
                writer.Write(IPAddress);
                writer.Write(":");
                writer.WriteLine(text);
                writer.Flush();
                writer.Close();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// The counter goes up even when logging is off, so it counts every illegal request,
        /// written to the log or not.
        /// </summary>
        public static void SaveIlegalRequests(string text, string pagename, string IPAddress)
        {
            ActiveUserList.m_IlegalRequestCount++;
            if (string.IsNullOrEmpty(_staticWorkingDir))
            {
                return;
            }

            try
            {
                DateTime tt = DateTime.Now;

                StreamWriter writer = new StreamWriter(new FileStream(_staticWorkingDir + "IlegalRequests.log", FileMode.Append, FileAccess.Write));
                writer.Write(_staticAppName);
                writer.Write(":");
                writer.Write(tt.ToString());
                writer.Write(":");
                writer.Write(IPAddress);
                writer.Write(":");
                writer.Write(pagename);
                writer.Write(":");
                writer.WriteLine(text);
                writer.Flush();
                writer.Close();
            }
            catch (Exception)
            {
            }
        }
        #endregion

        /// <summary>
        /// Stops and unregisters every remoting channel named "http"; a failure is only written to
        /// the system message log.
        /// </summary>
        public void CloseChannels()
        {
            try
            {
                foreach (IChannel channel in ChannelServices.RegisteredChannels)
                {
                    if (channel.ChannelName == "http")
                    {
                        HttpChannel httpChannel = (HttpChannel)channel;
                        httpChannel.StopListening(null);
                        ChannelServices.UnregisterChannel(httpChannel);
                        Utils.SystemMessage("UnregisterChannel: ChannelName:{0}", httpChannel.ChannelName);
                    }
                }
            }
            catch (Exception ex)
            {
                Utils.SystemMessage("??? CloseChannels UnregisterChannel Exception:{0}", ex.Message);
            }
        }

		/// <summary>
		/// Output of the overridable GetSytemStatistics followed by two HTML line breaks.
		/// </summary>
		public string SytemRuntimeInfo
		{
			get
			{
				StringBuilder text = new StringBuilder();
                text.Append(GetSytemStatistics());
				text.Append("<br><br>");
				return text.ToString();
			}
		}



        /// <summary>
        /// Produces one self-closing Service element with host, start time, uptime, CPU and memory
        /// status, thread count and current time. If anything throws, the text built so far is
        /// returned.
        /// </summary>
        public string GetInstanceStatus()
        {
            StringBuilder html = new StringBuilder();
            try
            {
                string hostname = Dns.GetHostName();
                html.AppendFormat("<Service HostNamee=\"{0}\"", hostname);
                html.AppendFormat(" StartTime=\"{0}\"", StartTime.ToString());
                html.AppendFormat(" Duration=\"{0}\"", Utils.TimeSpanToString(LiveTime));
                html.AppendFormat(" Status=\"{0}{1}\"", Utils.CPUUsage, Utils.MemoryStatus);
                html.AppendFormat(" ThreadCount=\"{0}\"", Process.GetCurrentProcess().Threads.Count.ToString());
                html.AppendFormat(" CurrentTime=\"{0}\"", DateTime.Now.ToString());
                html.Append(" />");
            }
            catch (Exception)
            {
            }

            return html.ToString();
        }

		/// <summary>
		/// Builds an HTML status page with thread pool limits, culture, directories, bitness, the
		/// server type of BaseInstance, SQL server and database, and the connection string with its
		/// password masked. An exception stops the report at that point and returns what was
		/// already written.
		/// </summary>
		public string GetThreadPoolStatus()
		{
			StringBuilder html = new StringBuilder();
			try
			{
				int WorkerThreads;
				int CompletionPortThreads;
				int availableThreads;
				int availablePortThreads;
				ThreadPool.GetAvailableThreads(out availableThreads, out availablePortThreads);
				ThreadPool.GetMaxThreads(out WorkerThreads,out CompletionPortThreads);
				
				html.Append("<br>ThreadPool Status<br>");
				html.AppendFormat("--Available Worker Threads: {0} <br>",availableThreads.ToString());
				html.AppendFormat("--Maximum Worker Threads: {0} <br>",WorkerThreads.ToString());
				html.AppendFormat("--Available Completion Port Threads:  {0} <br>",availablePortThreads.ToString());
				html.AppendFormat("--Maximum Completion Port Threads: {0} <br>",CompletionPortThreads);
				html.AppendFormat("CurrentCulture: {0} <br>",Thread.CurrentThread.CurrentCulture.DisplayName);
				
				html.Append("<br>");
				html.AppendFormat("运行根目录={0}<br>",AppDomain.CurrentDomain.BaseDirectory);
				html.AppendFormat("日志目录={0}<br>",_staticWorkingDir);
                html.AppendFormat("MachineName={0}<br>", Environment.MachineName);
                html.AppendFormat("Is64bitOS={0}<br>", Utils.Is64bitOS);
                html.AppendFormat("Is64BitsMode={0}<br>", Utils.Is64BitsMode);
                html.AppendFormat("ServerType={0}<br>", BaseInstance.m_ServerType);
                html.AppendFormat("BaseInstance={0}<br>", BaseInstance.GetType().ToString());
				html.Append("<br>RELEASE MODE ");
                html.Append("<br>SQL: ");
                html.Append(m_SQLServer);
				html.Append(" \\ ");
				html.Append(m_Database);
                html.Append("<br>ConnectionString:");
                html.Append(MaskConnectionPassword(BaseInstance.m_ConnectionString));
                if (UsingCSLNRemoteDatabase)
                {
                    html.Append("<br>UsingCSLNRemoteDatabase");
                }
                html.Append("<br>Built At: ");
                // The build time is looked up only on the first call and then kept in
                // VersionBuiltTime.
                if (VersionBuiltTime.Year < 1900)
                {
                    VersionBuiltTime = Utils.RetrievAssemblyBuildTime();
                }
                html.Append(VersionBuiltTime.ToString("MM/dd/yyyy HH:mm"));
				html.Append("<br>");
				html.Append("<br>");

            }
			catch (Exception)
			{
			}
			
			return html.ToString();
		}

        public void RecycleCurrentAppPool()
        {
            Utils.RecycleAppPool();
        }

        /// <summary>
        /// WaitForPendingFinalizers runs after Collect so memory freed by finalizers is part of the
        /// status written to both logs.
        /// </summary>
        public void StartGarbageCollection()
        {
            System.GC.Collect();
            System.GC.WaitForPendingFinalizers();
            Utils.ServiceHistory(0, " ***** StartGarbageCollection {0}, {1}", Utils.MemoryStatus, GetMemeryLeakCheck());
            RuntimeInfoWriter.RuntimeReport(" ***** StartGarbageCollection {0}, {1}", Utils.MemoryStatus, GetMemeryLeakCheck());
        }

		public virtual void ApplicationEnd()
        {
            RuntimeInfoWriter.RuntimeReport("-- §§§§§ ApplicationEnd §§§§§ --");
        }

		/// <summary>
		/// Stops the timer services first and then calls ShutdownAllService, which saves updated
		/// sessions and stops the threads.
		/// </summary>
		public virtual void CloseAll()
		{
			RuntimeInfoWriter.RuntimeReport("◢ -- Application Stop at:{0},  CurrentProcessID: {1} -- ◣", System.DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss"), m_CurrentProcessID);
			AlarmTimer.ShutdownAllService();
			ShutdownAllService();
		}

		/// <summary>
		/// Both Daily...Async methods queue the matching virtual method on AsyncThreadQueue; the
		/// base versions do nothing.
		/// </summary>
		public void DailyMaintenanceProcessAsync()
		{
			AsyncThreadQueue.StartAsynchronousMethod(new AsynchronousMethod(DailyMaintenanceProcess));
		}

		public void DailyPrepareProcessAsync()
		{
			AsyncThreadQueue.StartAsynchronousMethod(new AsynchronousMethod(DailyPrepareProcess));
		}

		public virtual void DailyPrepareProcess()
		{
		}

		public virtual void DailyMaintenanceProcess()
		{
		}
        
        /// <summary>
        /// Always uses SqlClient with m_ConnectionString, whatever provider is configured. Text
        /// that starts with "SELECT" (case-sensitive) runs as a query, anything else as a stored
        /// procedure name, with an 1800-second timeout. It returns the first result table, or null
        /// when there is none or any error occurs.
        /// </summary>
        public DataTable GetDataTable(string StoredProcedure)
        {
            try
            {
                using(SqlConnection conn = new SqlConnection(m_ConnectionString))
                {
                    conn.Open();
                    SqlCommand cmd = new SqlCommand(StoredProcedure, conn);
                    cmd.CommandTimeout = 1800;
                    if(StoredProcedure.StartsWith("SELECT"))
                    {
                        cmd.CommandType = CommandType.Text;
                    }
                    else
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                    }
                    cmd.Parameters.Clear();

                    SqlDataAdapter adapter = new SqlDataAdapter(cmd);
                    DataSet dataSet = new DataSet();
                    adapter.Fill(dataSet);
                    if(dataSet == null || dataSet.Tables.Count ==0)
                        return null;
                    return dataSet.Tables[0];
                }
            }
            catch (Exception)
            {
            }
            return null;
        }

        public virtual void GlobalCacheRefresh(ProcessTracker Tracker)
        {
        }

        /// <summary>
        /// Asks CSLNService to register the external system. On success it fills the static
        /// CSLNClientInfo.Cache, creating it if needed, with library id, library name, domain and
        /// user. It returns false if the service returns null or throws.
        /// </summary>
        public bool ExternalAppRegistration(string SystemID, string UserName, string Password)
        {
            try
            {
                CSLNService.CSLNService service = new CSLNService.CSLNService();
                ExternalRegistrationInfo info = service.ExternalAppRegistration(Utils.ServicePassword, SystemID, UserName, Password);
                if (info != null)
                {
                    if (CSLNClientInfo.Cache == null)
                    {
                        CSLNClientInfo.Cache = new CSLNClientInfo();
                    }
                    CSLNClientInfo.Cache.LibraryId = info.LibraryId;
                    CSLNClientInfo.Cache.LibraryName = info.LibraryName;
                    CSLNClientInfo.Cache.DomainName = info.SystemID;
                    CSLNClientInfo.Cache.UserName = UserName;
                    return true;
                }
            }
            catch (Exception ex)
            {
                DumpError(ex);
            }
            return false;
        }

        /// <summary>
        /// Needs CSLNClientInfo.Cache to be filled, normally by ExternalAppRegistration; otherwise
        /// the access throws and false is returned. The system id sent is "CSLN_" followed by the
        /// library id.
        /// </summary>
        public bool UploadHistorylogs(byte[] UploadBuffer)
        {
            try
            {
                CSLNService.CSLNService service = new CSLNService.CSLNService();
                if (service.UploadHistorylogs("CSLN_" + CSLNClientInfo.Cache.LibraryId.ToString(), Utils.ServicePassword, UploadBuffer))
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                DumpError(ex);
            }
            return false;
        }

        /// <summary>
        /// Registers the machine with CSLNService under "CSLN_" plus libID and returns the
        /// LocalSystem flag of the reply; any error gives false.
        /// </summary>
        public bool IsLocalSystemEnable(int libID)
        {
            try
            {
                CSLNService.CSLNService service = new CSLNService.CSLNService();
                return service.CSLNOneRegister("CSLN_" + libID.ToString(), Utils.ServicePassword, "", Environment.MachineName, "", "2019.06.08", "Internal", "").LocalSystem;
            }
            catch (Exception ex)
            {
                DumpError(ex);
            }
            return false;
        }

        /// <summary>
        /// Serializes the whole collection with BinaryFormatter into one byte array and uploads it.
        /// Any failure, in serializing or in the call, is dumped and returns false.
        /// </summary>
        public bool UploadSynchronizationData(int libID, FormDataSetsCollections UpdateDataList)
        {
            try
            {
                using (MemoryStream stream = new MemoryStream())
                {
                    BinaryFormatter formatter = new BinaryFormatter();
                    formatter.Serialize(stream, UpdateDataList);
                    byte[] buffer = stream.ToArray();
                    CSLNService.CSLNService service = new CSLNService.CSLNService();
                    return service.UploadDatasets("CSLN_" + libID.ToString(), Utils.ServicePassword, buffer);
                }
            }
            catch (Exception ex)
            {
                DumpError(ex);
            }
            return false;
        }

        /// <summary>
        /// The end point of the DumpError chain. During installation every message is written
        /// without the page name. Otherwise "Collection was modified" errors, in English or in the
        /// localized form, are dropped, and the rest get the current page name and the stack from
        /// two frames up before going to RuntimeError.log.
        /// </summary>
        public static void DumpError(string StackTrace, MethodBase method, ProcessHandle ph, string message)
        {
            if (ActiveUserList.m_SystemNeedInstall)
            {
                SaveRuntimeMessage(_ErrorLogFile, DataProcessorsBase.GetStackTraceWithMethods(2) + StackTrace, method, ph, message);
                return;
            }

            if (message.Contains("Collection was modified") || message.Contains("集合已修改"))
                return;
            SaveRuntimeMessage(_ErrorLogFile, Utils.GetCurrentPageName() + DataProcessorsBase.GetStackTraceWithMethods(2) + StackTrace, method, ph, message);
        }

        /// <summary>
        /// Runs SaveSQLDetailLogs on a thread-pool thread through the delegate's BeginInvoke and
        /// returns at once; nothing waits for the result.
        /// </summary>
        public static void AsyncSaveSQLDetailLogs(string text, string IPAddress)
        {
            SaveLogsAsyncDelegate d = new SaveLogsAsyncDelegate(MelraBex.DataProcessorsBase.SaveSQLDetailLogs);
            d.BeginInvoke(text, IPAddress, null, null);
        }

        /// <summary>
        /// Every call appends to SQLBibliographic.log with only a month-day stamp. Refcount updates
        /// and "insert into bib" statements stop there. Other statements that mention localbibview
        /// or librarycatalog are also copied, with a full timestamp, to SQLTracing.log.
        /// </summary>
        public static void SaveSQLTracingLogs(string text, string IPAddress)
        {
            if (string.IsNullOrEmpty(_staticWorkingDir))
            {
                return;
            }

            try
            {
                DateTime tt = DateTime.Now;
                
                FileStream writerstream = new FileStream(_staticWorkingDir + "SQLBibliographic.log", FileMode.Append, FileAccess.Write);
                StreamWriter writer = new StreamWriter(writerstream);
                writer.Write(_staticAppName);
                writer.Write(":");
                writer.Write(tt.ToString("MM-dd"));
                writer.Write(":");
                if (IPAddress != null && IPAddress.Length > 0)
                {
                    writer.Write(IPAddress);
                    writer.Write(":");
                }
                writer.WriteLine(text);
                writer.Flush();
                writer.Close();
                writerstream.Close();

                string lowMsg = text.ToLower();
                if (lowMsg.StartsWith("update bibliographics set refcount"))
                    return;
                if (lowMsg.StartsWith("insert into bib"))
                    return;
                if (lowMsg.Contains("localbibview") || lowMsg.Contains("librarycatalog"))
                {
                    FileStream writerstreamEx = new FileStream(_staticWorkingDir + "SQLTracing.log", FileMode.Append, FileAccess.Write);
                    writer = new StreamWriter(writerstreamEx);
                    writer.Write(_staticAppName);
                    writer.Write(":");
                    writer.Write(tt.ToString());
                    writer.Write(":");
                    if (IPAddress != null && IPAddress.Length > 0)
                    {
                        writer.Write(IPAddress);
                        writer.Write(":");
                    }
                    writer.WriteLine(text);
                    writer.Flush();
                    writer.Close();
                    writerstreamEx.Close();
                }
            }
            catch (Exception)
            {
            }
        }

		/// <summary>
		/// Two filters apply. The first drops statements by case-sensitive prefix, such as history,
		/// profile and setting writes. The second keeps only text that mentions bibliographics,
		/// localbibview or librarycatalog in any case. For example "UPDATE Bibliographics SET
		/// Title='x'" passes both, is logged, and is then passed to SaveSQLTracingLogs.
		/// </summary>
		public static void SaveSQLDetailLogs(string text, string IPAddress)
		{
            if (string.IsNullOrEmpty(_staticWorkingDir))
            {
                return;
            }

			if(text.StartsWith("UPDATE DataCollection"))
				return;
			else if(text.StartsWith("IF EXISTS"))
				return;
			else if(text.StartsWith("UPDATE syssetting"))
				return;
			else if(text.StartsWith("INSERT INTO LoginHistory"))
                return;
            else if (text.StartsWith("DELETE From ViewHistory"))
                return;
            else if (text.StartsWith("INSERT INTO ViewHistory"))
                return;
			else if(text.StartsWith("INSERT INTO History"))
				return;
			else if(text.StartsWith("INSERT INTO Transacations"))
				return;
            else if (text.StartsWith("UPDATE SearchHistory"))
                return;
            else if (text.StartsWith("INSERT into SearchHistory"))
                return;
            else if (text.StartsWith("UPDATE LibraryProfile"))
                return;
            else if (text.StartsWith("UPDATE UserProfile"))
                return;

			string lowMsg = text.ToLower();
            if (!lowMsg.Contains("bibliographics") && !lowMsg.Contains("localbibview") && !lowMsg.Contains("librarycatalog"))
				return;
            try
            {
                DateTime tt = DateTime.Now;
                // With a log connection configured, the statement goes to the database; otherwise
                // it is appended to SQLDetailLogs.log together with the service label.
                if (!string.IsNullOrEmpty(m_UpdateLogsConnection))
                {
                    DirectSQLDOperations op = new DirectSQLDOperations(m_UpdateLogsConnection);
                    op.SaveSQLLogDetail(0, IPAddress, "", tt, 0, text);
                }
                else
                {
                    FileStream writerstream = new FileStream(_staticWorkingDir + "SQLDetailLogs.log", FileMode.Append, FileAccess.Write);
                    StreamWriter writer = new StreamWriter(writerstream);
                    writer.Write("[");
                    writer.Write(ServiceLocationInfo);
                    writer.Write("]  ");
                    writer.Write(DateTime.Now.ToString("MM/dd HH:mm:ss "));
                    if (IPAddress != null && IPAddress.Length > 0)
                    {
                        writer.Write(IPAddress);
                        writer.Write(":");
                    }
                    writer.WriteLine(text);
                    writer.Flush();
                    writer.Close();
                    writerstream.Close();
                }
				if(lowMsg.Contains("bib_") || lowMsg.Contains("bibliographics") || lowMsg.Contains("localbibview") || lowMsg.Contains("librarycatalog"))
					SaveSQLTracingLogs(text, IPAddress);
            }
            catch (Exception)
            {
            }
		}

		/// <summary>
		/// Writes every statement without filtering; only text that contains librarycatalog is also
		/// sent to the tracing logs.
		/// </summary>
		public static void SaveSQLDetailLogs(string text)
		{
            if (string.IsNullOrEmpty(_staticWorkingDir))
            {
                return;
            }

            try
            {
                string lowMsg = text.ToLower();
                FileStream writerstream = new FileStream(_staticWorkingDir + "SQLDetailLogs.log", FileMode.Append, FileAccess.Write);
                StreamWriter writer = new StreamWriter(writerstream);
                writer.Write("[");
                writer.Write(ServiceLocationInfo);
                writer.Write("]  ");
                writer.Write(DateTime.Now.ToString("MM/dd HH:mm:ss "));
                writer.WriteLine(text);
                writer.Flush();
                writer.Close();
                writerstream.Close();

                if (lowMsg.Contains("librarycatalog"))
                    SaveSQLTracingLogs(text, null);
            }
            catch (Exception)
            {
            }
		}

        /// <summary>
        /// Appends the text with the service label and a timestamp to SQLSlowQuery.log.
        /// </summary>
        public static void SaveSQLSlowQuery(string text)
        {
            if (string.IsNullOrEmpty(_staticWorkingDir))
            {
                return;
            }

            try
            {
                FileStream writerstream = new FileStream(_staticWorkingDir + "SQLSlowQuery.log", FileMode.Append, FileAccess.Write);
                StreamWriter writer = new StreamWriter(writerstream);
                writer.Write("[");
                writer.Write(ServiceLocationInfo);
                writer.Write("]  ");
                writer.Write(DateTime.Now.ToString("MM/dd HH:mm:ss "));
                writer.WriteLine(text);
                writer.Flush();
                writer.Close();
                writerstream.Close();
            }
            catch (Exception)
            {
            }
        }

		public static void SaveServicesLogs(string text)
		{
            if (string.IsNullOrEmpty(_staticWorkingDir))
            {
                return;
            }

            try
            {
                DateTime tt = DateTime.Now;

                // One file per month, named ServicesCall_ followed by the yyyyMM of today.
                FileStream writerstream = new FileStream(_staticWorkingDir+ "ServicesCall_" + DateTime.Today.ToString("yyyyMM") + ".log", FileMode.Append, FileAccess.Write);
                StreamWriter writer = new StreamWriter(writerstream);
                writer.Write("[");
                writer.Write(ServiceLocationInfo);
                writer.Write("]  ");
                writer.Write(DateTime.Now.ToString("MM/dd HH:mm:ss "));
                writer.WriteLine(text);
                writer.Flush();
                writer.Close();
                writerstream.Close();
            }
            catch (Exception)
            {
            }
		}

        /// <summary>
        /// Same monthly layout as SaveServicesLogs, but the line is built with composite
        /// formatting, so stray braces in fmt raise a FormatException that the catch discards.
        /// </summary>
        public static void SaveTCPServicesLogs(string fmt, params object[] val )
        {
            if (string.IsNullOrEmpty(_staticWorkingDir))
            {
                return;
            }

            try
            {
                DateTime tt = DateTime.Now;
                
                FileStream writerstream = new FileStream(_staticWorkingDir + "TCPServices_" + DateTime.Today.ToString("yyyyMM") + ".log", FileMode.Append, FileAccess.Write);
                StreamWriter writer = new StreamWriter(writerstream);
                writer.Write("[");
                writer.Write(ServiceLocationInfo);
                writer.Write("]  ");
                writer.Write(DateTime.Now.ToString("MM/dd HH:mm:ss "));
                writer.WriteLine(fmt, val);
                writer.Flush();
                writer.Close();
                writerstream.Close();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Adds one LicenseLog row. Expires is written only when it holds a real date, meaning a
        /// year after 1900; failures are ignored.
        /// </summary>
        public void CreateLicenseLog(UserAccessKey theAccessKey, string key, string ipaddr)
        {
            try
            {
                BzObject pObject = new BzObject(GetDefaultProcessHandle());
                pObject.AddItem("IPAddress", ipaddr);
                pObject.AddItem("LicenseKey", key);
                pObject.AddItem("Password", theAccessKey.Password);
                if (theAccessKey.Expires.Year > 1900)
                {
                    pObject.AddDateTimeItem("Expires", theAccessKey.Expires);
                }
                pObject.AddDateTimeItem("Createtime", DateTime.Now);
                pObject.Insert("LicenseLog");
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// This overload stores machine in the LicenseKey column and key in the Password column.
        /// </summary>
        public void CreateLicenseLog(string machine, string key, string ipaddr)
        {
            try
            {
                BzObject pObject = new BzObject(GetDefaultProcessHandle());
                pObject.AddItem("IPAddress", ipaddr);
                pObject.AddItem("LicenseKey", machine);
                pObject.AddItem("Password", key);
                pObject.AddDateTimeItem("Createtime", DateTime.Now);
                pObject.Insert("LicenseLog");
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Builds an object from XML: the root element name picks a type in the MelraBex namespace,
        /// and each child node sets the public property of the same name to its text. For example,
        /// a root element Foo with a child Name holding "a" gives a Foo whose Name is "a". The
        /// properties must accept strings; any unknown type, missing property or type mismatch
        /// makes the whole call return null.
        /// </summary>
        public static object CreateObject(string xmltext)
        {
            object retObj = null;
            try
            {
                XmlDocument doc = new XmlDocument();
                // A null XmlResolver stops LoadXml from resolving external entities or DTDs.
                doc.XmlResolver = null;
                doc.LoadXml(xmltext);
                string className = doc.DocumentElement.Name;
                Type recvType = Type.GetType("MelraBex." + className, true);
                retObj = Activator.CreateInstance(recvType);

                for(int i=0; i<=doc.DocumentElement.ChildNodes.Count-1; i++)
                {
                    XmlNode item = doc.DocumentElement.ChildNodes[i];
                    string property = item.Name;
                    recvType.GetProperty(property).SetValue(retObj, item.InnerText, null);
                }
            }
            catch (Exception)
            {
                retObj = null;
            }
            return retObj;
        }

        public static string _ErrorLogFile = "RuntimeError.log";
        /// <summary>
        /// Day of month times 100000 plus the seconds since midnight (at most 86399), so the two
        /// parts never overlap. On day 15 at 10:00:00 this gives 1536000, shown as 177000 in hex in
        /// ServiceLocationInfo.
        /// </summary>
        public static int InstanceID = (DateTime.Now.Day*100000) + (int)DateTime.Now.TimeOfDay.TotalSeconds;
		/// <summary>
		/// Rotates the file once it reaches 1,000,000 bytes, then appends one formatted entry. If
		/// rotation fails, writing continues on the same file, and any write error is dropped.
		/// </summary>
		public static void SaveRuntimeMessage(string LogFile, string StackTrace, MethodBase method, ProcessHandle ph, string message)
		{
            if (string.IsNullOrEmpty(_staticWorkingDir))
            {
                return;
            }
            try
            {
                string filename = _staticWorkingDir + LogFile;
                CheckLogFileSize(filename, 1000000);
                FileStream writerstream = new FileStream(filename, FileMode.Append, FileAccess.Write);
                StreamWriter writer = new StreamWriter(writerstream);
                writer.WriteLine(RuntimeInfoWriterBase.BuildRuntimeMessage(StackTrace, method, ph, message));
                writer.Flush();
                writer.Close();
                writerstream.Close();
            }
			catch (Exception)
			{
			}
		}

        public static string GetStackTraceWithMethods(int start)
        {
            StackTrace trace = new StackTrace(true);
            return RuntimeInfoWriterBase.GetStackTraceWithMethods(trace, start);
        }

        /// <summary>
        /// Joins the text of each frame from index start onward; start 0 includes the frame of this
        /// method's caller.
        /// </summary>
        public static string GetStackTrace(StackTrace trace, int start)
        {
            StringBuilder MethodCallValues = new StringBuilder();
            int sFrames = trace.FrameCount;
            for (int i = start; i < sFrames; i++)
            {
                StackFrame frame = trace.GetFrame(i);
                MethodCallValues.Append(frame.ToString());
            }
            return MethodCallValues.ToString();
        }

        #region Carousel Cache
        public void LoadSearchResultRecordKeyPool(SystemJob job)
        {
        }
        #endregion

		/// <summary>
		/// Writes lines of the form "[label]  time ip,script:message" to AccessReport.log,
		/// formatting the message with fmt and val.
		/// </summary>
		public static void AccessReport(string ScriptName, string ipadr, string fmt, params object[] val)
		{
            if (string.IsNullOrEmpty(_staticWorkingDir))
            {
                return;
            }
            try
            {
                FileStream writerstream = new FileStream(_staticWorkingDir + "AccessReport.log", FileMode.Append, FileAccess.Write);
                StreamWriter writer = new StreamWriter(writerstream);
                writer.Write("[");
                writer.Write(ServiceLocationInfo);
                writer.Write("]  ");
                writer.Write(DateTime.Now.ToString("MM/dd HH:mm:ss "));
                writer.Write(ipadr);
                writer.Write(",");
                writer.Write(ScriptName);
                writer.Write(":");
                writer.WriteLine(fmt, val);
                writer.Flush();
                writer.Close();
                writerstream.Close();
            }
            catch (Exception)
            {
            }
		}
		public static void SaveRuntimeMessage(string LogFile, ProcessHandle ph, string message)
		{
            SaveRuntimeMessage(LogFile, null, null, ph, message);
        }

        /// <summary>
        /// Before any instance exists, it returns a handle built from null, so the early logging
        /// calls still have a handle to pass.
        /// </summary>
        public static ProcessHandle GetApplicationDefaultProcessHandle()
        {
            if (_baseinstance == null)
            {
                return new ProcessHandle(null);
            }
            return _baseinstance.GetDefaultProcessHandle();
        }

        /// <summary>
        /// The following helpers each format the message and route it through SaveRuntimeMessage to
        /// a fixed file name, so they share its rotation and its silent failure.
        /// </summary>
        public static void SQLQueryReport(ProcessHandle ph, string fmt, params object[] val)
        {
            SaveRuntimeMessage( "SQLQueryReport.log", ph, string.Format(fmt, val));
        }
        public static void RuntimeLogging(string fmt, params object[] val)
        {
            SaveRuntimeMessage("RuntimeLogging.log", GetApplicationDefaultProcessHandle(), string.Format(fmt, val));
        }

		public static void RuntimeDebugInfo(string fmt, params object[] val)
		{
			SaveRuntimeMessage("DebugInfo.log", GetApplicationDefaultProcessHandle(), string.Format(fmt, val));
		}

        public static void RuntimeDebugInfo(ProcessHandle ph, string fmt, params object[] val)
        {
            SaveRuntimeMessage("DebugInfo.log", ph, string.Format(fmt, val));
        }

		public static void PrintHistoryLogs(string fmt, params object[] val)
		{
			SaveRuntimeMessage("HistoryLogs.log", GetApplicationDefaultProcessHandle(), string.Format(fmt, val));
		}

        public static void PrintHistoryLogs(ProcessHandle ph, string fmt, params object[] val)
        {
            SaveRuntimeMessage("HistoryLogs.log", ph, string.Format(fmt, val));
        }

        public static void ScriptDebugOutput(string fmt, params object[] val)
        {
            SaveRuntimeMessage("ScriptDebug.log", GetApplicationDefaultProcessHandle(), string.Format(fmt, val));
        }

		public static void PerformanceTracking(string fmt, params object[] val)
		{
			SaveRuntimeMessage("PerformanceTracking.log", GetApplicationDefaultProcessHandle(), string.Format(fmt, val));
		}

        /// <summary>
        /// Frame 1 of a new stack trace is the method that called PrintError, and that method is
        /// recorded as the source. The stack text itself skips PrintError's own frame.
        /// </summary>
        public static void PrintError(string fmt, params object[] val)
        {
            StackTrace trace = new StackTrace(true);
            string stackTrace = RuntimeInfoWriterBase.GetStackTraceWithMethods(trace, 1);
            StackFrame frame = new StackTrace().GetFrame(1);
            MethodBase method = frame.GetMethod();
            PrintError(stackTrace, method, GetApplicationDefaultProcessHandle(), fmt, val);
        }

        public static void PrintError(string StackTrace, MethodBase method, ProcessHandle ph, string fmt, params object[] val)
        {
            DumpError(StackTrace, method, ph, string.Format(fmt, val));
        }

        /// <summary>
        /// Thread aborts are ignored in every DumpError overload. Frame 1 here names the method
        /// that called DumpError, and that method is logged as the source.
        /// </summary>
        public static void DumpError(Exception ex, ProcessHandle ph)
        {
            if (ex is ThreadAbortException)
                return;
            StackFrame frame = new StackTrace().GetFrame(1);
            MethodBase method = frame.GetMethod();
            DumpError(ex, method, ph);
        }
        public static void DumpError(Exception ex)
        {
            if (ex is ThreadAbortException)
                return;
            StackFrame frame = new StackTrace().GetFrame(1);
            MethodBase method = frame.GetMethod();
            DumpError(ex, method, GetApplicationDefaultProcessHandle());
        }

        public static void DumpError(Exception ex, string message)
        {
            if (ex is ThreadAbortException)
                return;
            StackFrame frame = new StackTrace().GetFrame(1);
            MethodBase method = frame.GetMethod();
            DumpError(ex, method, GetApplicationDefaultProcessHandle(), message);
        }

        public static void DumpError(Exception ex, string fmt, params object[] val)
        {
            if (ex is ThreadAbortException)
                return;
            DumpError(ex, string.Format(fmt, val));
        }

        /// <summary>
        /// The message reads as the exception text, then the type name in brackets, then the extra
        /// text. For example "Timeout[InvalidOperationException] load". It also checks whether the
        /// type points at a connection problem.
        /// </summary>
        public static void DumpError(Exception ex, MethodBase method, ProcessHandle ph, string message)
        {
            if (ex is ThreadAbortException)
                return;
			CheckDBConnectionProblem(ex.GetType().Name);
            DumpError(ex.StackTrace, method, ph, ex.Message + "[" + ex.GetType().Name + "] " + message);
        }

		public static void DumpError(Exception ex, MethodBase method, ProcessHandle ph)
		{
            if (ex is ThreadAbortException)
                return;
			CheckDBConnectionProblem(ex.GetType().Name);
			DumpError(ex.StackTrace, method, ph, ex.Message + "[" + ex.GetType().Name + "] ");
		}

        /// <summary>
        /// Acts only on an exception type named exactly InvalidOperationException. It then dumps
        /// ConnectionObj's open-connection log to a monthly InvalidOperationException_yyyyMM.log.
        /// </summary>
        public static void CheckDBConnectionProblem(string ExceptionTypeName)
        {
            try
            {
                if (ExceptionTypeName != "InvalidOperationException")
                    return;
                DateTime tt = DateTime.Now;

                FileStream writerstream = new FileStream(_staticWorkingDir + "InvalidOperationException_" + DateTime.Today.ToString("yyyyMM") + ".log", FileMode.Append, FileAccess.Write);
                StreamWriter writer = new StreamWriter(writerstream);
                writer.Write(_staticAppName);
                writer.Write(":");
                writer.WriteLine(ConnectionObj.GetOpenConnectionLogs());
                writer.Flush();
                writer.Close();
                writerstream.Close();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Working set of the current process in bytes.
        /// </summary>
        public static long GetMemoryUsage()
        {
            Process curP = Process.GetCurrentProcess();
            return curP.WorkingSet64;
        }

        /// <summary>
        /// Replaces the value of any password or pwd key, in any case, up to the next semicolon.
        /// "user id=a;Password = x;server=s" becomes "user id=a;Password=******;server=s", because
        /// the spaces before the equals sign are dropped.
        /// </summary>
        public static string MaskConnectionPassword(string connStr)
        {
            if (string.IsNullOrEmpty(connStr))
                return connStr;
            return Regex.Replace(connStr, @"(?i)\b(password|pwd)\s*=[^;]*", "$1=******");
        }

        /// <summary>
        /// Doubles single quotes so the value can sit inside a quoted T-SQL literal; null stays
        /// null.
        /// </summary>
        private static string EscapeSqlLiteral(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Reads one SiteSetting value using the lazily built main connection string; it returns an
        /// empty string on any error.
        /// </summary>
        public string GetSystemSetting(int appid, string SettingKey)
        {
            try
            {
                using (BzObject pObject = new BzObject(new ProcessHandle(null, GetConnectionString())))
                {
                    string query = string.Format("select SettingValue from SiteSetting where appid={0} and SettingKey='{1}'", appid, EscapeSqlLiteral(SettingKey));
                    return pObject.SingleStringValue(query);
                }
            }
            catch (Exception)
            {
            }
            return "";
        }

        /// <summary>
        /// Checks for the key first and then either inserts or updates. The value is stored as an
        /// N'' Unicode literal, and the key and value have their quotes doubled; errors are
        /// swallowed.
        /// </summary>
        public void UpdateSystemSetting(int appid, string SettingKey, string SettingValue)
        {
                try
                {
                    using (BzObject pObject = new BzObject(new ProcessHandle(null, GetConnectionString())))
                    {
                        string safeKey = EscapeSqlLiteral(SettingKey);
                        string safeValue = EscapeSqlLiteral(SettingValue);
                        string query = string.Format("select SettingKey from SiteSetting where appid={0} and SettingKey='{1}'", appid, safeKey);
                        if (string.IsNullOrEmpty(pObject.SingleStringValue(query)))
                        {
                            query = string.Format("INSERT INTO SiteSetting (AppID, SettingKey, SettingValue) VALUES({0}, '{1}', N'{2}')", appid, safeKey, safeValue);
                        }
                        else
                        {
							query = string.Format("UPDATE SiteSetting set SettingValue=N'{0}' where AppID={1} and SettingKey='{2}'", safeValue, appid, safeKey);
                        }
                        pObject.DirectExecute(query);
                    }
                }
                catch (Exception)
                {
                }
        }

        /// <summary>
        /// Applies one setting to the running state. Keys must be upper case, as
        /// ReloadSystemSetting supplies them. Unknown keys are ignored, and several recognised
        /// keys, such as MINBIBQUALITY and DEBUGMODE, have no effect in this base. Derived classes
        /// can override it to handle more keys.
        /// </summary>
        public virtual void UpdateSystemSetting(string SettingKey, string SettingValue)
        {
            if (SettingKey == "MINBIBQUALITY")
            {
                return;
            }
            else if (SettingKey == "SHOWSESSIODEBUG")
            {
                m_ShowSessioDebug = Utils.GetObjectStringBooleanValue(SettingValue);
            }
            else if (SettingKey == "SLOWQUERYTIMESPAN")
            {
                BzObject.StaticSlowQueryTimeSpan = Utils.GetObjectIntegerValue(SettingValue);
            }
            else if (SettingKey == "COMMANDTIMEOUT")
            {
                BzObject.StaticCommandTimeout = Utils.GetObjectIntegerValue(SettingValue);
            }
            else if (SettingKey == "SQLMAXRETY")
            {
                BzObject.StaticMaxRety = Utils.GetObjectIntegerValue(SettingValue);
            }
            else if (SettingKey == "DAILYMAINTENANCHOUR")
            {
                m_DailyMaintenancHour = Utils.GetObjectIntegerValue(SettingValue);
            }
            else if (SettingKey == "DAILYCACHEREBUILDHOUR")
            {
                m_DailyCacheRebuildHour = Utils.GetObjectIntegerValue(SettingValue);
            }
            else if (SettingKey == "DEBUGMODE")
            {
            }
            else if (SettingKey == "REQUESTLOGS")
            {
            }
            else if (SettingKey == "REQUESTHISTORYASYNCHRONOUSMODE")
            {
            }
            else if (SettingKey == "ENABLESQLTRACKING")
            {
                ConnectionObj.SYSFLAG_ENABLESQLTRACKING = Utils.GetObjectStringBooleanValue(SettingValue);
            }
        }

        /// <summary>
        /// Reads every SiteSetting row for the app, upper-cases the key and applies it. An error
        /// stops the loop silently and keeps the settings already applied.
        /// </summary>
        public virtual void ReloadSystemSetting(int appid)
        {
            try
            {
                using (BzObject pObject = new BzObject(new ProcessHandle(null, GetConnectionString())))
                {
                    pObject.OpenQuery("select * from SiteSetting where appid=" + appid.ToString());
                    while (!pObject.EOF)
                    {
                        string key = pObject.ValueString("SettingKey").ToUpper();
                        string val = pObject.ValueString("SettingValue");
                        UpdateSystemSetting(key, val);
                        pObject.MoveNext();
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Renames a log file that has reached MaxLength bytes so the next append starts a new
        /// file. With no siblings, RuntimeError.log becomes RuntimeError_001.log. Otherwise the
        /// name that sorts highest is passed to WebPageLib.GetNextSerialString to get the new name.
        /// </summary>
        public static void CheckLogFileSize(string FileFullPath, int MaxLength)
        {
            try
            {
                FileInfo newFile = new FileInfo(FileFullPath);
                if (!newFile.Exists)
                    return;
                if (newFile.Length < MaxLength)
                    return;
                string ext = Path.GetExtension(FileFullPath);
                string logName = Path.GetFileNameWithoutExtension(FileFullPath);
                string path = Path.GetDirectoryName(FileFullPath);

                string strFileName = Path.GetFileName(logName);
                DirectoryInfo directoryFiles = new DirectoryInfo(path);
                FileInfo[] files = directoryFiles.GetFiles(strFileName + "_*" + ext);
                if (files.Length == 0)
                {
                    string newName = path + @"\" + strFileName + "_001" + ext;
                    File.Move(FileFullPath, newName);
                    return;
                }
                // Sorting by name relies on zero-padded serial numbers, so _010 sorts after _009.
                List<string> sss = files.OrderByDescending(array => array.Name).Select(array => array.Name).ToList();
                string latestName = sss[0];
                latestName = Path.GetFileNameWithoutExtension(latestName);
                latestName = WebPageLib.GetNextSerialString(latestName);

                string newFileName = path + @"\" + latestName + ext;
                File.Move(FileFullPath, newFileName);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// File.Delete does not throw for a missing file, so either log may already be gone.
        /// </summary>
        public void DeleteLogFiles(string strPath)
        {
            File.Delete(strPath + "RuntimeError.log");
            File.Delete(strPath + "RuntimeReport.log");
        }

        /// <summary>
        /// Returns up to 200,000 UTF-8 characters from the start of the file inside a pre element,
        /// with &lt; and &gt; escaped. A missing file yields just the file name; other errors add
        /// their message in place of the content.
        /// </summary>
        public string FileViewer(string FileName)
        {
            StringBuilder outbuff = new StringBuilder();
            try
            {
                outbuff.Append("<pre>");
                outbuff.Append(FileName);
                outbuff.Append("\r\n");
                FileStream file = File.OpenRead(FileName);
                StreamReader reader = new StreamReader(file, Encoding.UTF8);
                reader.BaseStream.Seek(0, SeekOrigin.Begin);
                char[] chars = new char[200000];
                int ret = reader.Read(chars, 0, 200000);
                reader.Close();
                string text = new string(chars, 0, ret);

                text = text.Replace("<", "&lt;");
                text = text.Replace(">", "&gt;");
                outbuff.Append(text);
            }
            catch (FileNotFoundException)
            {
            }
            catch (Exception ex)
            {
                outbuff.Append(ex.Message);
            }
            outbuff.Append("</pre>");
            return outbuff.ToString();
        }

        public virtual string GetSytemStatistics()
        {
            return "";
        }
        public virtual string GetMemeryLeakCheck()
        {
            return "";
        }

        /// <summary>
        /// Writes the process id, memory status and leak-check text as one runtime report line.
        /// </summary>
        public virtual void SaveMemoryUsageStatus()
        {
            StringBuilder memusage = new StringBuilder();
            memusage.AppendFormat("☆ProcessID=\"{0}\"", m_CurrentProcessID);
            memusage.AppendFormat(" Memory=\"{0}\"", Utils.MemoryStatus);
            memusage.AppendFormat(" LeakCheck=\"{0}\"", GetMemeryLeakCheck());
            RuntimeInfoWriter.RuntimeReport(memusage.ToString());
        }

        /// <summary>
        /// Does nothing without a page-log connection. The client IP and user agent are read on the
        /// request thread, because HttpContext.Current is unavailable on the background thread. The
        /// insert into RequestLogs is then queued, and any failure is swallowed.
        /// </summary>
        public void SvaeRequestLogs(int LibraryID, int UserId, int DataID, string Notes, string Request, string Response)
        {
            if (string.IsNullOrEmpty(m_PageLogConnectionString))
            {
                return;
            }
            try
            {
                HttpRequest req = HttpContext.Current.Request;
                string IPAddress = HttpContext.Current.Request.ServerVariables["REMOTE_ADDR"];
                string ClientData = HttpContext.Current.Request.ServerVariables["HTTP_USER_AGENT"];
                
                AsyncThreadQueue.StartAsynchronousMethod(new AsynchronousMethod(delegate
                {
                    try
                    {
                        using (BzObject pObject = new BzObject(new ProcessHandle(null, m_PageLogConnectionString)))
                        {
                            pObject.AddItem("UserId", UserId);
                            pObject.AddItem("LibraryID", LibraryID);
                            pObject.AddItem("DataID", DataID);
                            pObject.AddItem("Notes", Notes);
                            pObject.AddItem("Request", Request);
                            pObject.AddItem("Response", Response);
                            pObject.AddItem("IPAddress", IPAddress);
                            pObject.AddItem("ClientData", ClientData);
                            pObject.Insert("RequestLogs");
                        }
                    }
                    catch
                    { 
                    }
                }));
            }
            catch
            {
            }
        }

        /// <summary>
        /// Deletes files whose last-write date is before OldFileToDel, or every file matched when
        /// it equals INVALIDDATETIME. mintokeep only acts as a threshold: with that many files or
        /// fewer, nothing is removed. With more, every old file goes, even if fewer than mintokeep
        /// remain. Paths shorter than two characters are ignored.
        /// </summary>
        public void DeleteFolderFiles(string path, string pattern, DateTime OldFileToDel, int mintokeep)
        {
            try
            {
                if (path == null || path.Length < 2)
                {
                    return;
                }
                if (!path.EndsWith("\\"))
                {
                    path = path + @"\";
                }
                if (!Directory.Exists(path))
                {
                    return;
                }
                DirectoryInfo dir = new DirectoryInfo(path);
                FileInfo[] files;
                if (string.IsNullOrEmpty(pattern))
                {
                    files = dir.GetFiles();
                }
                else
                {
                    files = dir.GetFiles(pattern);
                }
                if (mintokeep > 0 && files.Length <= mintokeep)
                {
                    return;
                }

                foreach (FileInfo fi in files)
                {
                    if (fi.LastWriteTime.Date < OldFileToDel || OldFileToDel == FormDataList.INVALIDDATETIME)
                    {
                        if ((fi.Attributes & FileAttributes.Directory) > 0)
                        {
                            continue;
                        }
                        else
                        {
                            File.Delete(fi.FullName);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DumpError(ex, MethodBase.GetCurrentMethod(), GetDefaultProcessHandle());
            }
        }

        public virtual void CleanUnusedDataObject()
        {
        }

        /// <summary>
        /// Same as the four-argument overload, but with no pattern, so all files in the folder are
        /// considered.
        /// </summary>
        public void DeleteFolderFiles(string path, DateTime OldFileToDel, int mintokeep)
        {
            DeleteFolderFiles(path, null, OldFileToDel, mintokeep);
        }

        /// <summary>
        /// Clears the log directory. Files with "Requests.log" in their path are kept. CSLNLog_ and
        /// SQLUpdate_ files are kept while the date in the second part of their name is within the
        /// last seven days. Every other file is deleted; a failure stops the loop and is dumped.
        /// </summary>
        public void DeleteAllLogFiles()
        {
            try
            {
                string path = _staticWorkingDir;
                if (!path.EndsWith("\\"))
                {
                    path = path + @"\";
                }
                if (!Directory.Exists(path))
                {
                    return;
                }
                DirectoryInfo dir = new DirectoryInfo(path);
                FileInfo[] files = dir.GetFiles();
                foreach (FileInfo fi in files)
                {
                    if ((fi.Attributes & FileAttributes.Directory) > 0 || fi.FullName.Contains("Requests.log"))
                    {
                        continue;
                    }
                    else if (fi.FullName.Contains("CSLNLog_"))
                    {
                        // Splitting on underscore and dot gives parts such as prefix, date and
                        // extension, so part 1 is the date text.
                        string[] fparts = fi.Name.Split(new char[] { '_', '.' });
                        if (fparts.Length > 1)
                        {
                            if (Utils.GetObjectDateTimeValue(fparts[1]) > System.DateTime.Today.AddDays(-7))
                            { 
                                continue; 
                            }
                        }
                        File.Delete(fi.FullName);
                    }
                    else if (fi.FullName.Contains("SQLUpdate_"))
                    {
                        string[] fparts = fi.Name.Split(new char[] { '_', '.' });
                        if (fparts.Length > 1)
                        {
                            if (Utils.GetObjectDateTimeValue(fparts[1]) > System.DateTime.Today.AddDays(-7))
                            { 
                                continue; 
                            }
                        }
                        File.Delete(fi.FullName);
                    }
                    else
                    {
                        File.Delete(fi.FullName);
                    }
                }
            }
            catch (Exception ex)
            {
                DumpError(ex, MethodBase.GetCurrentMethod(), GetDefaultProcessHandle());
            }
        }

        /// <summary>
        /// Overridable source of the runtime-event connection; the base uses the page-log
        /// connection.
        /// </summary>
        public virtual string GetRuntimeEventConnectionString()
        {
            return m_PageLogConnectionString;
        }

        private void NotifyHistoryWriterHandler(WorkThreadInfo objThread, NotifyHistory Request)
        {
			if(string.IsNullOrEmpty(GetRuntimeEventConnectionString()))
				return;
        }

        /// <summary>
        /// Runs on the runtime event queue's worker. It skips events during installation or without
        /// a connection, cuts URL to 200 characters and Keywords to 48, and inserts one
        /// RuntimeEvent row; failures go to the error log.
        /// </summary>
        private void RuntimeEventHandler(WorkThreadInfo objThread, RuntimeEvent Request)
        {
            if (ActiveUserList.m_SystemNeedInstall)
            {
                return;
            }
            string connstr = GetRuntimeEventConnectionString();
            if (string.IsNullOrEmpty(connstr))
            {
                return;
            }
            if (Request.URL != null && Request.URL.Length > 200)
                Request.URL = Request.URL.Substring(0, 200);
            try
            {
                using (BzObject pObject = new BzObject(new ProcessHandle(null, connstr)))
                {
                    if (!pObject.IsValid())
                        return;
                    pObject.AddItem("AppName", _staticAppName);
                    pObject.AddDateTimeItem("CreateTime", Request.CreateTime);
                    pObject.AddItem("Category", Request.Category);
                    pObject.AddItem("GroupID", Request.GroupID);
                    pObject.AddItem("Keywords", Request.Keywords);
                    pObject.AddItem("IPAddress", Request.IPAddress);
                    pObject.AddItem("SessionId", Request.SessionId);
                    pObject.AddItem("MethodName", Request.MethodName);
                    pObject.AddItem("ScriptName", Request.ScriptName);
                    pObject.AddItem("Message", Request.Message);
                    pObject.AddItem("StackTrace", Request.StackTrace);
                    pObject.AddItem("TimeSpan", Request.TimeSpan);
                    pObject.AddItem("URL", Request.URL);

                    pObject.Truncate("Keywords", 48);
                    pObject.Insert("RuntimeEvent");
                }
            }
            catch (Exception ex)
            {
                DumpError(ex);
            }
        }

        /// <summary>
        /// Does nothing if the queue was never created; otherwise it builds the event from the
        /// handle and queues it for RuntimeEventHandler.
        /// </summary>
        public void CreateRuntimeEvent(ProcessHandle ph, EVENTCATEGORY Category, string Method, string StackTrace, string fmt, params object[] val)
        {
            if (m_RuntimeEventRequestQueue == null)
            {
                return; 
            }
            RuntimeEvent objEvent = RuntimeEvent.CreateRuntimeEvent(ph, Category, Method, StackTrace, string.Format(fmt, val));
            m_RuntimeEventRequestQueue.AddRequestObject(objEvent);
        }

        /// <summary>
        /// Fills the event fields directly, stamping the current time and the client IP, before
        /// queueing it.
        /// </summary>
        public void CreateRuntimeEvent(EVENTCATEGORY Category, string Method, int GroupID, string Keywords, string fmt, params object[] val)
        {
            if (m_RuntimeEventRequestQueue == null)
            {
                return;
            }
            RuntimeEvent objEvent = new RuntimeEvent();
            objEvent.CreateTime = DateTime.Now;
            objEvent.Category = (int)Category;
            objEvent.MethodName = Method;
            objEvent.GroupID = GroupID;
            objEvent.Keywords = Keywords;
            objEvent.IPAddress = Utils.GetClientIPAddress();
            objEvent.Message = string.Format(fmt, val);
            m_RuntimeEventRequestQueue.AddRequestObject(objEvent);
        }

        /// <summary>
        /// Overwrites the event's time and IP with the current values before queueing it.
        /// </summary>
        public void CreateRuntimeEvent(RuntimeEvent objEvent)
        {
            objEvent.CreateTime = DateTime.Now;
            objEvent.IPAddress = Utils.GetClientIPAddress();
            m_RuntimeEventRequestQueue.AddRequestObject(objEvent);
        }

        /// <summary>
        /// Inserts a LoginHistory row through m_LogDBConnection. The text columns are truncated,
        /// FATime and LATime to 20, LoginName to 20 and CookiesName to 50, before the insert.
        /// </summary>
        public void CreateLoginHistory(UserSessionBase pUser, int lgtype)
        {
            if (string.IsNullOrEmpty(m_LogDBConnection))
            {
                return;
            }

            try
            {
                using (BzObject pObject = new BzObject())
                {
                pObject.SetConnectionString(m_LogDBConnection);
                pObject.AddItem("IPAddress", pUser.m_IPAddress);
                pObject.AddItem("Site", m_AppID);
                pObject.AddItem("LoginType", lgtype);
                pObject.AddItem("GroupID", pUser.GroupID);
                pObject.AddItem("userid", pUser.m_USERID);
                pObject.AddItem("SessionId", pUser.m_SessionId);
                pObject.AddItem("CookiesUID", pUser.m_AccessControl);
                pObject.AddItem("LoginName", pUser.m_FullName);
                pObject.AddItem("CookiesName", pUser.m_USERID);
                pObject.AddItem("FATime", pUser.m_FATime);
                pObject.AddItem("LATime", pUser.m_FATime);
                pObject.AddDateTimeItem("CreateTime", DateTime.Now);
                pObject.Truncate("FATime", 20);
                pObject.Truncate("LATime", 20);
                pObject.Truncate("LoginName", 20);
                pObject.Truncate("CookiesName", 50);
                pObject.Insert("LoginHistory");
                }
            }
            catch (Exception ex)
            {
                DumpError(ex, MethodBase.GetCurrentMethod(), GetDefaultProcessHandle());
            }
        }

        /// <summary>
        /// Calls the SaveRequestsHistory stored procedure, using the main connection when no log
        /// connection is set. The parameter size limits are 20 for the IP, 20000 each for request
        /// and response, and 500 for notes. The object is disposed in finally even when the call
        /// fails.
        /// </summary>
        public void SaveRequestsHistory(string IPAddress, int LibraryID, string Request, string Response, string Notes)
        {
			string connstr = m_LogDBConnection;

			connstr = m_LogDBConnection;
			if(string.IsNullOrEmpty(m_LogDBConnection))
			{
				connstr = GetConnectionString();
			}

            BzObject pObject = new BzObject();
            pObject.SetConnectionString(connstr);
            try
            {
                pObject.AddInputParameter("@IPAddress", IPAddress, 20);
                pObject.AddInputParameter("@LibraryID", LibraryID);
                pObject.AddInputParameter("@Request", Request, 20000);
                pObject.AddInputParameter("@Response", Response, 20000);
                pObject.AddInputParameter("@Notes", Notes, 500);
                pObject.ExecuteStoreProcedure("SaveRequestsHistory");
            }
            catch (Exception ex)
            {
                DumpError(ex);
            }
            finally
            {
                pObject.Dispose();
            }
        }

        public virtual void SaveDataUpdataLogs(string update, string results)
        {
        }

        #region Clean Uplaoded File when system is initialized
        /// <summary>
        /// Deletes html, aspx, asp and js files anywhere under the upload folder. Each delete is
        /// attempted separately, so one locked file does not stop the rest. A missing upload folder
        /// throws on the first search and is dumped.
        /// </summary>
        public void RemoveFiles()
        {
            try
            {
                string RootPath = m_RootDir;
                string[] fi = Directory.GetFiles(RootPath + @"upload", "*.html", System.IO.SearchOption.AllDirectories);
                foreach (string fname in fi)
                {
                    try
                    {
                        RuntimeInfoWriter.RuntimeReport("DELETE FILE " + fname);
                        File.Delete(fname);
                    }
                    catch (Exception)
                    { 
                    }
                }
                fi = Directory.GetFiles(RootPath + @"upload", "*.aspx", System.IO.SearchOption.AllDirectories);
                foreach (string fname in fi)
                {
                    try
                    {
                        RuntimeInfoWriter.RuntimeReport("DELETE FILE " + fname);
                        File.Delete(fname);
                    }
                    catch (Exception)
                    {
                    }
                }
                // Because the pattern has a three-character extension, Directory.GetFiles also
                // matches longer extensions that begin with .asp; any aspx files left from the
                // previous pass are returned again.
                fi = Directory.GetFiles(RootPath + @"upload", "*.asp", System.IO.SearchOption.AllDirectories);
                foreach (string fname in fi)
                {
                    try
                    {
                        RuntimeInfoWriter.RuntimeReport("DELETE FILE " + fname);
                        File.Delete(fname);
                    }
                    catch (Exception)
                    {
                    }
                }
                fi = Directory.GetFiles(RootPath + @"upload", "*.js", System.IO.SearchOption.AllDirectories);
                foreach (string fname in fi)
                {
                    try
                    {
                        RuntimeInfoWriter.RuntimeReport("DELETE FILE " + fname);
                        File.Delete(fname);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            catch (Exception ex)
            {
                DumpError(ex);
            }

        }
        #endregion

	}
}
