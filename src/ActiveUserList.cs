/*
 * Holds application-wide settings, option codes, static system flags and references to background
 * workers and caches for a web application. Configuration is read from XML files: relative paths
 * are resolved against a root directory, elements are found case-insensitively, and "include"
 * elements are followed into other files. The system flags are saved to and loaded from the
 * syssetting table as a 512-character string of '0' and '1'. Start-up runs InitializeAppSetting
 * first, which creates the collections, and FinalizeSetting last, which builds the connection
 * string, chooses the menus and checks menu items against page properties. Many virtual members
 * return neutral defaults for derived applications to override.
 */
using System;
using System.ServiceModel;
using System.Reflection;
using System.Data.SqlClient;
using System.Xml;
using System.Collections;
using System.Collections.Generic;
using System.Web;
using System.Web.SessionState;

namespace MelraBex
{
	public partial class ActiveUserList : DataProcessorsBase
	{
		/// <summary>
		/// Application ID codes; LoadSystemFlags passes APPLICATIONID_MARCXML to
		/// ReloadSystemSetting after it applies the flags.
		/// </summary>
		public const int APPLICATIONID_MARCXML = 3000;
		public const int APPLICATIONID_WGMS = 6000;
		public const int APPLICATIONID_BBS = 810;
		/// <summary>
		/// Numeric encoding selectors, kept as plain ints rather than an enum.
		/// </summary>
		public const int ENCODING_DEFAULTUT = 0;
		public const int ENCODING_UTF8 = 1;
		public const int ENCODING_GB2312 = 2;
		/// <summary>
		/// Integer menu option codes. Menu items compare these by value, so a new code needs a
		/// value that no existing meaning already uses.
		/// </summary>
		public const int MENUOPTION_SUPPORTGMS = 32;
		public const int MENUOPTION_SUPPORTSUBLIBRARY = 33;
		public const int MENUOPTION_SUPPORTRATING = 34;
		public const int MENUOPTION_ISDOWNENABLE = 35;
		public const int MENUOPTION_ISMEMBER = 36;
		public const int MENUOPTION_ISNOTMEMBER = 37;
		public const int MENUOPTION_MODULEDESIGN = 38;
		public const int MENUOPTION_ISSCHOOL = 39;
		public const int MENUOPTION_SUPPORTWECHAT = 40;
		public const int MENUOPTION_SHOPPINGCART = 41;
		public const int MENUOPTION_MULTILINE = 42;
		public const int MENUOPTION_DOMAINCHECK = 43;
		public const int MENUOPTION_TEST = 44;
		public const int MENUOPTION_DEBUG = 45;
		public const int MENUOPTION_DEMO = 46;
		public const int MENUOPTION_ISDEVELOPER = 47;
		public const int MENUOPTION_OFFSET = 48;
		public const int MENUOPTION_RECORDID = 49;
		public const int MENUOPTION_GROUPID = 50;
		public const int MENUOPTION_HASRECORD = 52;
		public const int MENUOPTION_ISNOTGUEST = 33;
		public const int MENUOPTION_ISCONTROLLER = 54;
		public const int MENUOPTION_ISADMIN = 55;
		public const int MENUOPTION_ISOPERATOR = 56;
		public const int MENUOPTION_ISNOTOPERATOR = 57;
		public const int MENUOPTION_ISUSER = 58;
		public const int MENUOPTION_ISGUEST = 59;
		public const int MENUOPTION_DISABLE = 60;
		public const int MENUOPTION_NEWWINDOW = 61;
		public const int MENUOPTION_REPLACE = 62;
		public const int MENUOPTION_INCLUDE = 63;
		public const int MENUOPTION_ISNOTSCHOOL = 68;
		public const int MENUOPTION_ISPUBLICLIBRARY = 69;
		public const int MENUOPTION_ISCAMPUSON = 70;
		/// <summary>
		/// Short codes for what a menu entry displays and for navigation-style menu URLs.
		/// </summary>
		public const short MENUDISPLAY_USERNAME = 1;
		public const short MENUDISPLAY_MESSAGEINFO = 2;
		public const short MENUURL_NEXT = 1;
		public const short MENUURL_PREVIOUS = 2;
		public const short MENUURL_FIRST = 3;
		public const short MENUURL_LAST = 4;
		public const short MENUURL_BIGDATA = 80;
		public const short MENUURL_PAGEHELP = 99;
		/// <summary>
		/// 64-bit input option masks; a field's options can be combined with | and tested with
		/// &amp;.
		/// </summary>
		public const UInt64 INPUTOPTION_DISABLE                 = 0x1000000000000000; //bit 60
		public const UInt64 INPUTOPTION_INVISIBLE               = 0x1000000000000001; //bit 60
		public const UInt64 INPUTOPTION_PRIMARY                 = 0x0100000000000100; //bit 56
		public const UInt64 INPUTOPTION_UNIQUE                  = 0x0000000000000200; //bit 9
		public const UInt64 INPUTOPTION_INDEX                   = 0x0000000000000400; //bit 10
		public const UInt64 INPUTOPTION_READONLY                = 0x0000000000001000; //bit 12
		public const UInt64 INPUTOPTION_DONOTMODIFY             = 0x0000000000002000; //bit 13
		public const UInt64 INPUTOPTION_IMPORTONLY              = 0x0000000000004000; //bit 14
		public const UInt64 INPUTOPTION_PROTECTED               = 0x0000000000010000; //bit 16
		public const UInt64 INPUTOPTION_LISTITEM                = 0x0000000000020000; //bit 17
		public const UInt64 INPUTOPTION_SYSTEMDATA              = 0x0000000000100000; //bit 20
		public const UInt64 INPUTOPTION_ADMINDATA               = 0x0000000000200000; //bit 21
		
		/// <summary>
		/// Backing field for the read-only SystemExpires property; nothing in this class assigns
		/// it.
		/// </summary>
		private bool m_SystemExpires;
		/// <summary>
		/// Backing field for LicenseVerified; like m_SystemExpires, only its getter is defined
		/// here.
		/// </summary>
		private bool m_LicenseVerified;
		/// <summary>
		/// Three states: null means not yet decided, while true or false records a choice once one
		/// is made.
		/// </summary>
		public bool? m_CreateSiteStatisticsRecord = null;
		public bool m_RestrictionMode;
		public bool m_AppExit;
		public int m_SecondLocation;
		public int m_ModifyTimeout;
		public int m_SQLProcessCount;
		public int m_SQLBlockCount;
		public int m_ProcessQueueCount;
		public int m_SystemHealthErrorReportCount;
		public int m_DownloadRestriction;
		public bool m_CenterSystem;
		public int m_VersionCheckCount;
		public TimeSpan m_MaintenanceHour;
		public TimeSpan m_SynchronizeHour;
		public string m_ServiceConnectionKey;
		public bool m_ReadOnlyMode;
		public bool m_AccessLog;
		public int m_ErrorCount;
		public int m_ErrorCode;
		public int m_Initialize;
		public bool m_SystemInstall;
		public string m_AppTitle;
		public string m_UserTitle;
		public int m_ClientRecordID;
		public DateTime m_LastGetRegistration;
		public string m_WebSiteName;
		public string m_SiteHomeURL;
		public string m_WeChatStartURL;
		public string m_PhotoURL;
		public uint m_AppStyle;
		public int m_RedMessage;
		public int m_SysFlage;
		public int m_FunctionFlage;
		public bool m_LoadSystemFlage;
		public string m_ExtenalDataPath;
		public string m_ImportDataPath;
		public string m_ServerIPAddress;
		public string m_ServerName;
		public int m_RefreshState;
		public bool m_SelfUpdateable;
		public string m_MasterDomain;
		public int m_CachedSmallFileOnly;
		public bool m_UseDefaultUser;
		public bool m_IsSyncStandbyServer;
		public bool m_LogfileTransfer;
		public string m_AccessLogConnection;
		public string m_IPDBConnection;
		public Int16 m_RefuseAccessFrom;
		public Int16 m_RefuseAccessTo;
		public int m_RestrictionCount;
		public int m_RestrictionTotal;
		public int m_VisitCount;
		public DateTime m_SystemInstallTime;
		public TaskStatus m_AppStartTime;
		public TaskStatus m_LastBackgroundSacnTime;
		public TaskStatus m_LastScanProcessQueueTime;
		public TaskStatus m_StatisticsScanTime;
		public TaskStatus m_LastMaintenanceTime;
		public int m_NextCheckMinute;
		public UInt64 m_LastUpdatePagesCount;
		/// <summary>
		/// Static, so this counter is shared by every instance rather than kept per application
		/// object.
		/// </summary>
		public static int m_PageNotFoundErrorCount;
		public static int m_IlegalRequestCount;
		public string m_GeneralAnnounce;
		public string m_GeneralNotifyText;
		public string m_AnnounceText;
		public string m_RebootNotifyText;
		public int m_AnnounceOn;
		public string m_CodeBasePath;
		public string m_CodeBaseName;
		public bool m_HasGetTableIdentityStoredProcedure;
		public SysSetting m_SysSetting;
		public UserRirgtsItem[] m_UserRights;
		public WebMenuCollection m_WebMenuList;
		public GroupProfile m_SystemGroupProfile;
		public GMSModuleCollection m_GlobalModuleList;
		public ItemDictionary m_GlobalItemDictionary;
		public ReportInfoCollection m_ReportTypeList;
		public ApplicationPages m_ApplicationPages;
		public DataCenterConfig m_DataCenterConfig;
		public DomainTypeList m_DomainTypeList;
		public BusinessTypeList m_BusinessTypeList;
		public NameValueDictionary<Int16> m_ReportOptionTokenList;
		public NameValueDictionary<int> m_MenuOptionTokenList;
		public NameValueDictionary<UInt64> m_InputOptionTokenList;
		public NameValueDictionary<Int16> m_MenuURLTokenList;
		public NameValueDictionary<Int16> m_MenuCategoryTokenList;
		public NameValueDictionary<Int16> m_MenuTextTokenList;
		public NameValueDictionary<int> m_SystemTokenList;
		public WebMenuItemList m_MainMenuList;
		public WebMenuItemList m_TopMenuList;
		public WebMenuItemList m_BottomMenuList;
		public RemoteCommand m_RegistrationInfo;
		public ArrayList m_EmoticonList;
		/// <summary>
		/// Returned by GetDefaultProcessHandle and used by SaveSystemFlags to build its database
		/// object; it stays null until something assigns it.
		/// </summary>
		public ProcessHandle m_ProcessHandle = null;
		public BGProcessThread m_ProcessQueueThread = null;
		public BGProcessThread m_MaintenanceProcessThread = null;
		public BGProcessThread m_DBMaintenanceProcessThread = null;
		public BGProcessThread m_SynchronizeProcessThread = null;
		protected ProcessTriggers m_JobProcessThread = null;
		int m_FiveMinuteEventCount = 0;
		public string m_BackgroundProcessFileName;
		public int m_BackgroundProcessGroupID;
		public int m_BackgroundProcessUserID;
		public int m_BackgroundProcessStatus;
		public bool m_BackgroundProcessStop;
		public int m_BackgroundProcessEnd;
		public int m_ProcessQueueCurrentRecord;
		public bool m_BackupInProcess;
		public DateTime m_BackupStartTime;
		public AlarmTimer m_FiveMinuteAlarmClock;
		public AlarmTimer m_ThirtyMinuteAlarmClock;
		public AlarmTimer m_TenMinutesEvery;
		public AlarmTimer m_CSLNLiteAlarmClock;

		/// <summary>
		/// Separate thread-pool queues for different kinds of system jobs, so slow work in one
		/// queue does not hold up jobs in another.
		/// </summary>
		public ProcessThreadPool<SystemJob> m_JobProcessQueue;
		public ProcessThreadPool<SystemJob> m_PriorityJobProcessQueue;
		public ProcessThreadPool<SystemJob> m_LogDataJobProcessQueue;
		public ProcessThreadPool<SystemJob> m_SingletonJobProcessQueue;
		public ProcessThreadPool<SystemJob> m_CirculationJobProcessQueue;
		public ProcessThreadPool<PageCleanupRequest> m_PageCleanupRequestQueue;
		/// <summary>
		/// Page content cache keyed by string, with entries that expire.
		/// </summary>
		public ExpirableCacheContainer<string, PageContentData> m_PageContentCache;

		public ExpirableCacheContainer<int, ReportSetting> m_ActivedReportSetting;
		public TimePeriod m_SystemRushHourAM;
		public TimePeriod m_SystemRushHourPM;

		public string[] m_DomainType;
		public NameObjectCounter m_SystemModuleCached;
		public Dictionary<string, string> m_HelpFileList;
		public Dictionary<string, IPAccessCtrl> m_IPAddressList;
		public CommonCacheContainer<int, IDNames<string>> m_TemplateCache;

		public System.Reflection.Assembly ExecutingAssembly;


		/// <summary>
		/// Defaults to true; FinalizeSetting sets it false on every server type except BETA.
		/// </summary>
		static public bool SYSFLAG_AUTOBACKUPSQL = true;
		static public bool m_DeveloperSite = false;
		/// <summary>
		/// Layout defaults; SetDefaultValue can replace these three when their key names arrive.
		/// </summary>
		public static string SIZE_CONTENT = "800";
		public static int CONTENTWIDTH = 800;
		public static int RIGHTADWIDTH = 200;
		/// <summary>
		/// Static handle to the running application; GetXmlDocument reads m_RootDir through it, so
		/// it must be set before any relative path is loaded.
		/// </summary>
		public static ActiveUserList m_Application = null;
		// System flags: slots of the syssetting SystemFlage string (SetSystemFlageboolstream), or set by AppCfg keys
		public static bool SYSFLAG_NONE, SYSFLAG_SYSTEM, SYSFLAG_DEBUGINFOTOFILE, SYSFLAG_SAVEALLSUBMITS, SYSFLAG_JUSTINTIME, SYSFLAG_MOREDEBUGINFO;
		public static bool SYSFLAG_ENABLESTATISTICS, SYSFLAG_DISABLENEWFUNCTION, SYSFLAG_DISABLEDEVELOPING, SYSFLAG_SHOWDEBUGINFO;
		public static bool SYSFLAG_ENABLERIDENCRYPTION, SYSFLAG_GENERATEDETAILLOG, SYSFLAG_SQLUPDATELOG, SYSFLAG_ENABLEGCCOLLECT;
		public static bool SYSFLAG_USESMALLDATETIME = true;
		public static bool SYSFLAG_CHINESE, SYSFLAG_TOPMENU, SYSFLAG_BOTTOMMENU, SYSFLAG_HOMEPAGE, SYSFLAG_HIDEDISABLEDMENU, SYSFLAG_VOICEPROMPT;
		public static bool SYSFLAG_ALINK, SYSFLAG_LOCALTIME, SYSFLAG_ALUMNISITE, SYSFLAG_USERSINUP, SYSFLAG_SIGNUPEMAIL, SYSFLAG_USERVERIFY, SYSFLAG_PRIMARYADDR;
		public static bool SYSFLAG_AUTOREPLY, SYSFLAG_EMAILPASSWORD, SYSFLAG_REMEMBERUSERNAME, SYSFLAG_AUTOEMAIL;
		public static bool SYSFLAG_RESUME, SYSFLAG_FULLNAME, SYSFLAG_SELECTIONPAGE, SYSFLAG_NAMEALLOWDUPLICATE, SYSFLAG_USERCONTROL;
		public static bool SYSFLAG_ACCESSDENIED, SYSFLAG_ANNOUNCEON, SYSFLAG_IPCONTROL, SYSFLAG_DISABLEIPCONTROL, SYSFLAG_GENERALNOTIFY, SYSFLAG_GENERALANNOUNCE;
		public static bool SYSFLAG_SESSIONRESUME, SYSFLAG_AUTOREFRESH, SYSFLAG_POPUPOFF, SYSFLAG_VERIFYSESSION;
		public static bool SYSFLAG_WEBSITLIVE, SYSFLAG_NOSTRANGER, SYSFLAG_NOOUTSIZELINK, SYSFLAG_SECURITYCTRL, SYSFLAG_EXTERNALREQUEST;
		public static bool SYSFLAG_AUTOSTARTUNTILITY, SYSFLAG_SAVEPAGEPERFORMANCE, SYSFLAG_INTERNALCACHE, SYSFLAG_INTERNALHOLDINGCACHE, SYSFLAG_PERMANENTSESSION, SYSFLAG_SAVEURL;
		public static bool SYSFLAG_ENABLERUSHHOUR, SYSFLAG_GENERATETESTDATA, SYSFLAG_BBSMESSAGEENABLE, SYSFLAG_SHOWADS, SYSFLAG_SAVEURLLOG, SYSFLAG_STOPEXPIRING;
		public static bool SYSFLAG_LOCKSYSTEMUPDATE, SYSFLAG_STOPRECORDVIEW, SYSFLAG_STOPDEMORECORDVIEW, SYSFLAG_REBOOTNOTIFY, SYSFLAG_PROCESSDOWNLOAD, SYSFLAG_PROCESSDBUPDATE;
		public static bool SYSFLAG_CACHECONTENTIMAGE, SYSFLAG_CACHEPAGEIMAGE, SYSFLAG_ENABLEPAGECACHE, SYSFLAG_CACHESERVICE;
		public static bool REDMESSAGE_NEWPOST, REDMESSAGE_AMESSAGE, REDMESSAGE_BMESSAGE;
		public static bool m_7902Site, m_SystemDebug, m_SystemNeedInstall, m_InstallAble;
		/// <summary>
		/// Static, so one debug setting applies to the whole process.
		/// </summary>
		public static int m_DebugSetting = 0;
		public static int MAXUNFINISHEDREQUESTED = 100;
		public static int BIGFONTWIDTH = 7;
		public static int SMALLFONTWIDTH = 6;
		public static string SIZE_MENU = "100%";
		public static string SIZE_PAGE = "100%";
		public static string SIZE_SCR = "100%";
		public static string _copyrights = null;
		public static string _homeCopyrights = null;
		public static string AppIntenalName = "";
		// Addresses of outside servers (documentation range, never this machine)
		public const string CSLNIPADDRESS = "203.0.113.1";
		public const string CCVDIPADDRESS = "203.0.113.3";
		public const string TARGETSERVERIPADDR = "203.0.113.5";
		public const string DEVELOPERIPADDRESS = "203.0.113.";
		public static string DEVELOPERIPADDRESS2 = "203.0.113.2";
		public bool m_ChineseOS;
		public string m_AnotationbgColor;

		
		/// <summary>
		/// Gives the shared process handle to code that needs a database connection; it may be null
		/// before start-up assigns it.
		/// </summary>
		public override ProcessHandle GetDefaultProcessHandle()
		{
			return m_ProcessHandle;
		}

		/// <summary>
		/// Fills ConstLabel.LabelNameList with one entry for each LABEL enum value, keyed by the
		/// enum name. Calling it again overwrites the same keys and adds no duplicates.
		/// </summary>
		public virtual void InitConstLabel()
		{
			foreach (ConstLabel.LABEL label in Enum.GetValues(typeof(ConstLabel.LABEL)))
				ConstLabel.LabelNameList[label.ToString()] = ConstLabel.GetLabel(label);
		}
		
		/// <summary>
		/// The base class is never a center system; derived applications override this, and several
		/// checks below depend on it.
		/// </summary>
		public virtual bool IsCenterSystem()
		{
			return false;
		}

		/// <summary>
		/// Returns false in the base class.
		/// </summary>
		public virtual bool IsCSLNLiteSystem()
		{
			return false;
		}

		/// <summary>
		/// A center system answers false without touching m_DataCenterConfig. Other systems need
		/// m_DataCenterConfig, which InitializeAppSetting creates.
		/// </summary>
		public virtual bool IsDataCenter()
		{
			if ( IsCenterSystem() ) return false;
			return m_DataCenterConfig.IsDataCenter();
		}

		/// <summary>
		/// Follows the same pattern: false for a center system, otherwise the answer comes from the
		/// data center configuration.
		/// </summary>
		public virtual bool UsingControlCenter()
		{
			if ( IsCenterSystem() ) return false;
			return m_DataCenterConfig.UsingControlCenter();
		}

		/// <summary>
		/// Also short-circuits to false on a center system before asking the configuration.
		/// </summary>
		public virtual bool IsControlCenter()
		{
			if ( IsCenterSystem() ) return false;
			return m_DataCenterConfig.IsControlCenter();
		}
		/// <summary>
		/// ID of the data center currently selected in the configuration; needs CurrentDataCenter
		/// to be set.
		/// </summary>
		public int DataCenterRecordID
		{
			get{
				return m_DataCenterConfig.CurrentDataCenter.DataCenterID;
			}
		}

		/// <summary>
		/// Key of the currently selected data center.
		/// </summary>
		public string DataCenterKey
		{
			get{
					return m_DataCenterConfig.CurrentDataCenter.DataCenterKey;
			}
		}

		/// <summary>
		/// Builds the lookup key as console ID, a hyphen, then the given ID: console 5 and id 12
		/// give "5-12".
		/// </summary>
		public DataCenterInfo GetDataCenterInfo( int id )
		{
			string key = string.Format("{0}-{1}", m_ConsoleRecordID, id);
			return m_DataCenterConfig.GetDataCenter(key);
		}

		/// <summary>
		/// Writes all flags as one fixed-length string. GetSystemFlageboolstream fills a 512-slot
		/// array, each slot becomes '1' or '0', and the string goes into the SystemFlage column of
		/// the syssetting row for m_AppID.
		/// </summary>
		public void SaveSystemFlags()
		{
			bool[] SystemFlageboolstream = new bool[512];
			// Clears every slot first, so any slot the getter leaves alone is saved as '0'.
			for ( int i=0; i<512; i++ ) SystemFlageboolstream[i] = false;
			GetSystemFlageboolstream( SystemFlageboolstream );
			char[] chars = new char[512];
			for ( int i=0; i<512; i++ )
			{
				if ( SystemFlageboolstream[i] ) chars[i] = '1'; else chars[i] = '0';
			}
			string SystemFlage = new string( chars );

			string query = "UPDATE syssetting set SystemFlage='" + SystemFlage + "' WHERE AppID=" + m_AppID.ToString();
			BzObject syssetting = new BzObject( GetDefaultProcessHandle() );
			try
			{
				// The finally block disposes the database object even when this update throws.
				syssetting.DirectExecuteForce( query );
			}
			finally
			{
				syssetting.Dispose();
			}
		}

		/// <summary>
		/// Does the reverse of SaveSystemFlags: slot i is true only when character i of the stored
		/// string is '1'. A shorter string leaves the remaining slots false, and characters past
		/// 512 are ignored. For example, "0101" sets only slots 1 and 3.
		/// </summary>
		public virtual void LoadSystemFlags()
		{
			string query = "SELECT SystemFlage from syssetting WITH(NOLOCK) WHERE AppID=" + m_AppID.ToString();
			string SystemFlage = GetSingleColumnDataString( query );
			bool[] SystemFlageboolstream = new bool[512];
			for ( int i=0; i<512; i++ ) 
			{
				if ( i < SystemFlage.Length && SystemFlage[i] == '1' ) SystemFlageboolstream[i] = true; else SystemFlageboolstream[i] = false;
			}
			// The flags must be applied before the reload on the next line, so that the combined
			// settings read the new values.
			SetSystemFlageboolstream( SystemFlageboolstream );

			// The accociate combined s2ettings need to reload
			ReloadSystemSetting(APPLICATIONID_MARCXML);	//	MAX USES SYSTEM FLAGS
		}

		/// <summary>
		/// The base application has no WeChat settings and returns null for every library ID.
		/// </summary>
		public virtual WechatSetting GetWechatSetting( int libid )
		{
			return null;
		}
		
		/// <summary>
		/// Read-only view of m_SystemExpires.
		/// </summary>
		public bool SystemExpires
		{
			get{ return m_SystemExpires; }
		}

		/// <summary>
		/// Read-only view of m_LicenseVerified.
		/// </summary>
		public bool LicenseVerified
		{
			get { return m_LicenseVerified; }
		}

		/// <summary>
		/// Turns a user-agent string into a small numeric ID. The check is case-insensitive and the
		/// first matching substring wins, so browsers (11 to 13) are tested before crawlers (101 to
		/// 116). An agent that contains both "msie" and "msnbot" gives 11. Null, empty or unknown
		/// agents give 0.
		/// </summary>
		public static int GetBrowserID( string Agent )
		{
			if ( Agent == null || Agent.Length == 0 ) return 0;
			string s = Agent.ToLower();

			if ( s.IndexOf("msie") >= 0 ) return 11;
			if ( s.IndexOf("gold") >= 0 ) return 12;
			if ( s.IndexOf("firefox") >= 0 ) return 13;

			// Spider robots
			if ( s.IndexOf("msnbot") >= 0 ) return 101;
			if ( s.IndexOf("yahoo!") >= 0 ) return 102;
			if ( s.IndexOf("googlebot") >= 0 ) return 103;
			if ( s.IndexOf("sohu") >= 0 ) return 104;
			if ( s.IndexOf("arthur") >= 0 ) return 105;
			if ( s.IndexOf("ask jeeves") >= 0 ) return 106;
			if ( s.IndexOf("baiduspider") >= 0 ) return 107;
			if ( s.IndexOf("iaskspider") >= 0 ) return 109;
			if ( s.IndexOf("yodaobot") >= 0 ) return 110;
			if ( s.IndexOf("sogou") >= 0 ) return 111;
			if ( s.IndexOf("qqdownload") >= 0 ) return 112;
			if ( s.IndexOf("twiceler") >= 0 ) return 113;
			// Returns 114 only for agents without "googlebot", because those already returned 103
			// above.
			if ( s.IndexOf("www.google.com/bot") >= 0 ) return 114;
			if ( s.IndexOf("360spider") >= 0 ) return 115;
			if ( s.IndexOf("liebaofast") >= 0 ) return 116;
			return 0;
		}

		/// <summary>
		/// Factory hook: derived applications can return their own session subclass here.
		/// </summary>
		public virtual UserSessionBase CreateNewUser( UserSessionData objSession, string folder ) 
		{
			return new UserSessionBase( objSession, folder );
		}
		/// <summary>
		/// Closing the session is the only work done here; a derived class can add more cleanup.
		/// </summary>
		public virtual void RemoveUser( UserSessionBase rUser ) 
		{
			rUser.CloseUserSession();
		}


		/// <summary>
		/// Stores a text label. An empty value leaves the label unchanged. Values shorter than 20
		/// characters, when the key does not contain "DATETIME", get their spaces replaced with
		/// &amp;nbsp; so HTML does not wrap them; for example, "Save All" is stored as
		/// "Save&amp;nbsp;All". It always returns true.
		/// </summary>
		public virtual bool SetTextString( String keyname, String keyval )
		{
			if ( keyval.Length == 0 ) return true;
			if ( keyval.Length < 20 && keyname.IndexOf("DATETIME") < 0 ) 
			 ConstLabel.SetLabel( keyname, keyval.Replace(" ","&nbsp;") );
			else 
			 ConstLabel.SetLabel( keyname, keyval );
			return true;
		}
		/// <summary>
		/// Only the exact, case-sensitive names SIZE_CONTENT, CONTENTWIDTH and RIGHTADWIDTH change
		/// anything; other keys are ignored, and it still returns true.
		/// </summary>
		public virtual bool SetDefaultValue( String keyname, String keyval )
		{
			if ( keyname == "SIZE_CONTENT" )
				SIZE_CONTENT = keyval;
			else if ( keyname == "CONTENTWIDTH" )
				CONTENTWIDTH = WebPageLib.ConvertToInt32( keyval );
			else if ( keyname == "RIGHTADWIDTH" )
				RIGHTADWIDTH = WebPageLib.ConvertToInt32( keyval );
			return true;
		}
		/// <summary>
		/// Restart hook with no work in the base class.
		/// </summary>
		public virtual void AppRestart()
		{
		}

		/// <summary>
		/// Resolves the main configuration file named by m_cfgXmlFile.
		/// </summary>
		public String GetCfgFile()
		{
			return GetCfgFile( m_cfgXmlFile );
		}
		/// <summary>
		/// Returns the path unchanged when it is null, shorter than two characters, rooted, or has
		/// a drive colon; the length test guards the cfgFile[1] check. Otherwise m_RootDir is
		/// joined as a plain string, so it must end with a separator: "appsetting.xml" becomes
		/// m_RootDir + "appsetting.xml".
		/// </summary>
		public String GetCfgFile( String cfgFile )
		{
			if ( cfgFile == null || cfgFile.Length < 2 || System.IO.Path.IsPathRooted( cfgFile ) || cfgFile[1] == ':' ) return cfgFile;
			return m_RootDir + cfgFile;
		}

		/// <summary>
		/// Splits the element's text on commas with no trimming, so "a, b" gives "a" and " b". A
		/// missing element gives an empty list; on an exception the error is logged and whatever
		/// was collected so far is returned.
		/// </summary>
		public ArrayList GetXMLNameList( string name )
		{
			ArrayList list = new ArrayList();
			try 
			{
				XmlNode namenode = GetXmlNode(GetCfgFile(m_cfgXmlFile), name );
				if ( namenode == null ) return list;
				string[] namearray = namenode.InnerText.Split(',');
				for ( int i=0; i<namearray.Length; i++ )
				{
					list.Add( namearray[i] );
				}
			}
			catch (Exception e)
			{
				DumpError( e );
			}
			return list;
		}

		/// <summary>
		/// Factory hook for cache entries; derived classes may return a subclass.
		/// </summary>
		public virtual FileCacheItem BuildFileCacheItem( String absFilePath )
		{
			return new FileCacheItem( absFilePath );
		}
		/// <summary>
		/// The base class writes no image and just ends the response.
		/// </summary>
		public virtual void OutputVirtualImage( HttpRequest Request, HttpResponse Response, String FolderName, String category, String absFilePath )
		{
			Response.End();
		}
		
		/// <summary>
		/// Reads the text file through the data file cache, not straight from disk.
		/// </summary>
		public virtual String GetSystemTextFile( String cfgFilePath )
		{
			return LoadDataFileCache( cfgFilePath );
		}

		/// <summary>
		/// Loads an XML file. A relative path is resolved under m_Application.m_RootDir plus
		/// "Data\\"; GetCfgFile does not add that folder. Both resolvers are set to null so
		/// external entities and DTDs are not fetched, and whitespace nodes are dropped. On any
		/// error, including a path under two characters long, it logs and returns null. The finally
		/// block always closes the reader.
		/// </summary>
		public virtual XmlDocument GetXmlDocument( String cfgFilePath )
		{
			XmlTextReader xmlReader = null;
			try {
				if ( !System.IO.Path.IsPathRooted( cfgFilePath ) && cfgFilePath[1] != ':' )  //if not absolute path
					cfgFilePath = m_Application.m_RootDir + "Data\\" + cfgFilePath;
				xmlReader = new XmlTextReader( cfgFilePath );
				xmlReader.XmlResolver = null;
				xmlReader.WhitespaceHandling = WhitespaceHandling.None;
				XmlDocument XmlDoc = new XmlDocument();
				XmlDoc.XmlResolver = null;
				XmlDoc.Load( xmlReader );
				return XmlDoc;
			}
			catch ( Exception e )
			{
				DumpError( e );
				return null;
			}
			finally
			{
				if ( xmlReader != null ) xmlReader.Close();
			}			
		}

		public XmlNode GetXmlNode( string _name )
		{
			return GetXmlNode( GetCfgFile( m_cfgXmlFile), _name );
		}
		/// <summary>
		/// Searches the direct children of the root element for a case-insensitive name match and
		/// returns the first one. An "include" child loads the named file and is searched
		/// recursively, in document order. Includes of pageslist.xml and functionlist.xml are
		/// skipped. A match earlier in the main file beats anything found in a later include.
		/// </summary>
		public XmlNode GetXmlNode( String cfgFilePath, String _name )
		{
			String name = _name.ToLower();
			try {
				XmlDocument XmlDoc = GetXmlDocument( cfgFilePath );
				for ( int i=0; i<XmlDoc.DocumentElement.ChildNodes.Count; i++ )
				{
					XmlNode node = XmlDoc.DocumentElement.ChildNodes[i];
					string value = node.Name.ToLower();
					if ( value == name )
						return node;
					if ( value == "include" && 
						string.Compare( node.InnerText, "setting\\pageslist.xml", true) != 0 &&
						string.Compare( node.InnerText, "setting\\functionlist.xml", true) != 0 )
					{
						// The include path goes through GetCfgFile, so it arrives rooted and
						// GetXmlDocument does not add "Data\\" to it.
						node = GetXmlNode( GetCfgFile( node.InnerText ), name );
						if ( node != null ) return node;
					}
				}
				// Also reached when no child matches in this file or in any of its includes.
				return null;
			}
			catch (Exception e)
			{
				// A file that fails to load gives a null document, so reading its DocumentElement
				// throws; the error lands here and the method returns null.
				DumpError( e );
				return null;
			}
		}

		/// <summary>
		/// Set by FinalizeSetting, and never null once FinalizeSetting has run.
		/// </summary>
		public WebMenuItemList TopMenu 
		{
			get { return m_TopMenuList; }
		}

		public WebMenuItemList BottomMenu 
		{
			get { return m_BottomMenuList; }
		}

		public WebMenuItemList MainMenu 
		{
			get { return m_MainMenuList; }
		}


		/// <summary>
		/// Resets settings and creates the empty collections that configuration parsing and
		/// FinalizeSetting fill. It must run before either of them, and it clears the connection
		/// strings so FinalizeSetting can rebuild them.
		/// </summary>
		public virtual void InitializeAppSetting()
		{
			BzObject.StaticCommandTimeout = 90;
			m_DataCenterConfig = new DataCenterConfig();
			m_DomainTypeList = new DomainTypeList();
			m_BusinessTypeList = new BusinessTypeList();

			m_ConnectionString = null;
			m_LogDBConnection = null;
			DataProcessorsBase.m_UpdateLogsConnection = null;
			m_PageLength = 20;
			m_SecondLocation = 0;
			m_SignupRights = 11;
			m_DeveloperUserID = -1;
			m_VersionInfo = -1;
			m_DeveloperSite = false;
			m_EmoticonList = new ArrayList();
			m_WebMenuList = new WebMenuCollection();
			m_GlobalModuleList = new GMSModuleCollection();
			m_ReportTypeList = new ReportInfoCollection();

			RuntimeInfoWriter.RuntimeReport( "InitializeAppSetting(base)" );
		}

		/// <summary>
		/// The last start-up step, and the order inside it matters. The connection string is built
		/// from m_Database only if none was set, then published as the process-wide default before
		/// the update-log connection is built. Menus are chosen next, then checked, then the module
		/// index is built, and the GetOtherSetting hook runs last.
		/// </summary>
		public virtual void FinalizeSetting()
		{
			if ( m_ServerType != SERVERTYPE.BETA ) SYSFLAG_AUTOBACKUPSQL = false;


			if ( string.IsNullOrEmpty(m_ConnectionString) )
				m_ConnectionString = GenerateConnectionString( m_Database );
			RuntimeInfoWriter.RuntimeReport( "FinalizeSetting  ConnectionString: {0}", m_ConnectionString );

			ProcessHandle.DefaultConnectionString = m_ConnectionString;
			DataProcessorsBase.m_UpdateLogsConnection = GenerateConnectionString("SQLUpdateLogs"); 
			m_MainMenuList = m_WebMenuList["mainmenu"];
			m_TopMenuList = m_WebMenuList["topmenu"];
			m_BottomMenuList = m_WebMenuList["bottommenu"];

			// Creates empty named lists for missing menus, so later code never sees null menus.
			if ( m_MainMenuList == null ) m_MainMenuList = new WebMenuItemList( "mainmenu" );	
			if ( m_TopMenuList == null ) m_TopMenuList = new WebMenuItemList( "topmenu" );
			if ( m_BottomMenuList == null ) m_BottomMenuList = new WebMenuItemList( "bottommenu" );

			// Menu items are checked against page properties only when more than the default
			// single page is defined.
			if ( m_ApplicationPages.Count > 1 )  // default(1) no need to verify
			{
				VerifyAllMenuItem();
			}

			m_GlobalModuleList.CreateModuleIndex();
			GetOtherSetting();
		}

		/// <summary>
		/// Parses one settings file. Any failure, including a null document, is logged and reported
		/// as false.
		/// </summary>
		public bool GetAppSettingXML( String cfgFilePath )
		{
			try
			{
				Utils.SystemMessage( "GetAppSettingXML: {0}", cfgFilePath );
				RuntimeInfoWriter.RuntimeReport( "GetAppSettingXML: {0}", cfgFilePath );
				XmlDocument XmlDoc = GetXmlDocument( cfgFilePath);
				AppSettingParsing( XmlDoc.DocumentElement );
			}
			catch (Exception e)
			{
				DumpError( e );
				return false;
			}
			return true;
		}

		/// <summary>
		/// Hook called at the end of FinalizeSetting; it does nothing in the base class.
		/// </summary>
		public virtual void GetOtherSetting()
		{
		}

		/// <summary>
		/// Hook with no work in the base class.
		/// </summary>
		public virtual void UpdateRuntimeSetting()
		{
		}

		/// <summary>
		/// Keeps the instance connection string and the ProcessHandle default in step; assigning
		/// only the field would leave new handles on the old string.
		/// </summary>
		public void SetConnectionString( String txt )
		{
			m_ConnectionString = txt;
			ProcessHandle.DefaultConnectionString = m_ConnectionString;
		}

		/// <summary>
		/// For each item whose options are all on, copies options, access right, switch and
		/// category from the page that matches its URL. The page name is the lowercased URL with
		/// the query cut at '?' and only the part after the last '/' kept:
		/// "Admin/UserList.aspx?id=3" becomes "userlist.aspx".
		/// </summary>
		public void VerifyAllMenuItem()
		{		
			for ( int i=0; i<m_WebMenuList.Count; i++ )
			{
				WebMenuItemList List = m_WebMenuList[i];
				for ( int j=0; j<List.Count; j++ )
				{
					WebMenuItem item = (WebMenuItem)List[j];
					if ( item.m_Options.IsAllOn() )
					{
						String ItemName = item.m_Url.ToLower();
						int offset = ItemName.IndexOf("?");
						// Uses offset > 0, so a '?' at position 0 is not cut off.
						if ( offset > 0 ) ItemName = ItemName.Substring( 0, offset );
						offset = ItemName.LastIndexOf("/");
						if ( offset > 0 ) ItemName = ItemName.Substring(offset+1);					
						PageProperties page = m_ApplicationPages[ItemName];
						item.m_Options = page.m_Options;
						item.m_AccessRight = page.m_AccessRight;
						item.m_Switch = page.m_Switch;
						item.m_Category = page.m_Category;
					}
				}
			}
		}

		/// <summary>
		/// Returns the first item, in menu order, whose lowercased URL starts with pagefile,
		/// skipping the top, bottom and navigator menus. Only the URL side is lowercased, so
		/// pagefile should already be lowercase. Returns null when nothing matches.
		/// </summary>
		public WebMenuItem FindSecondMenuItem( String pagefile )
		{
			for ( int k=0; k<m_WebMenuList.Count; k++ )
			{
				WebMenuItemList dlist = m_WebMenuList[k];
				if ( dlist.m_MenuName == "topmenu" || dlist.m_MenuName == "bottommenu" || dlist.m_MenuName == "navigator" ) continue;
				for ( int i=0; i<dlist.Count; i++ )
				{
					WebMenuItem item = (WebMenuItem)dlist[i];
					if ( item.m_Url.ToLower().StartsWith(pagefile) ) return item;
				}
			}
			return null;
		}

		/// <summary>
		/// Works in two passes. The first pass finds the first menu list whose items include the
		/// page and takes that list's lowercased name. The second pass returns the first item in
		/// any list whose security ID equals that name, ignoring case. A page in list "reports"
		/// returns the item whose SecurityID is "Reports".
		/// </summary>
		public WebMenuItem FindFirstMenuItem( String pagefile )
		{
			String securityid = null;
			for ( int k=0; k<m_WebMenuList.Count; k++ )
			{
				WebMenuItemList dlist = m_WebMenuList[k];
				for ( int i=0; i<dlist.Count; i++ )
				{
					WebMenuItem item = (WebMenuItem)dlist[i];
					if ( item.m_Url.ToLower().StartsWith(pagefile) ) 
					{
						securityid = dlist.m_MenuName.ToLower();
						break;
					}
				}
				if ( securityid != null ) break;
			}
			if ( securityid == null ) return null;

			for ( int k=0; k<m_WebMenuList.Count; k++ )
			{
				WebMenuItemList dlist = m_WebMenuList[k];
				for ( int i=0; i<dlist.Count; i++ )
				{
					WebMenuItem item = (WebMenuItem)dlist[i];
					if ( item.m_SecurityID.ToLower() == securityid ) 
						return item;
				}
			}
			return null;
		}

		/// <summary>
		/// Reads style attributes by lowercased name and ignores unknown ones; the menu name is
		/// stored in lowercase so it matches the lookups in FinalizeSetting and FindSecondMenuItem.
		/// </summary>
		public void AppSettingSetMenuStyle( XmlNode node, WebMenuItemList mList )
		{
			if ( node == null ) return;
			foreach (XmlNode Node in node.Attributes) 
			{
				String tag = Node.Name.ToLower();
				if ( tag == "name" ) 
					mList.m_MenuName = Node.Value.ToLower();
				else if ( tag == "bgcolor" )
					mList.m_BgColor = Node.Value;
				else if ( tag == "menucolor" )
					mList.m_MenuColor = Node.Value;
				else if ( tag == "bgcolorr" )
					mList.m_BgColorRight = Node.Value;
				else if ( tag == "textcolor" )
					mList.m_TextColor = Node.Value;
				else if ( tag == "textsize" )
					mList.m_TextSize = WebPageLib.ConvertToInt32( Node.Value );
			}
		}

		/// <summary>
		/// Adds every attribute first, then every child element's text, to the list; numeric
		/// strings are stored as floats. Any exception is swallowed, so the list may be left partly
		/// filled.
		/// </summary>
		public void GenerateDefaultSetting(FormDataList list, string name)
		{
			try {
				XmlNode defaultnode = GetXmlNode(GetCfgFile(), name );
				if ( defaultnode == null ) return;
				foreach ( XmlNode Node in defaultnode.Attributes )
				{
					string val = Node.Value;
					if ( Utils.IsNumber(val) )
						list.AddItem( Node.Name, WebPageLib.ConvertToFloat(val) );
					else
						list.AddItem( Node.Name, val );
				}
				for ( XmlNode child1=defaultnode.FirstChild; child1!=null; child1=child1.NextSibling )
				{
					string val = child1.InnerText;
					if ( Utils.IsNumber(val) )
						list.AddItem( child1.Name, WebPageLib.ConvertToFloat(val) );
					else
						list.AddItem( child1.Name, val );
				}
			}
			catch ( Exception ) {}
		}

		/// <summary>
		/// Reads an attribute value from the settings element named by tagname.
		/// </summary>
		public String GetXMLSettingString( string tagname, string name)
		{
			return GetXMLElementValue(tagname, name );
		}
		/// <summary>
		/// Converts the same attribute value to an int.
		/// </summary>
		public int GetXMLSettingNumber( string tagname, string name)
		{
			return WebPageLib.ConvertToInt32( GetXMLElementValue(tagname, name ) );
		}
		/// <summary>
		/// Reads an attribute from the DEFAULT element.
		/// </summary>
		public String GetXMLDefaultString( string name)
		{
			return GetXMLElementValue("DEFAULT", name );
		}
		/// <summary>
		/// Converts a DEFAULT attribute value to an int.
		/// </summary>
		public int GetXMLDefaultNumber( string name)
		{
			return WebPageLib.ConvertToInt32( GetXMLElementValue("DEFAULT", name ) );
		}
		/// <summary>
		/// A center system reads appsetting.xml; every other system reads appsettinglocal.xml.
		/// </summary>
		public String GetXMLElementValue( string tagname, string name)
		{
			if ( IsCenterSystem() ) return GetXMLElementValue( "appsetting.xml", tagname, name );
			return GetXMLElementValue( "appsettinglocal.xml", tagname, name );
		}
		/// <summary>
		/// Matches the attribute name without regard to case; a missing file, element or attribute,
		/// or any exception, gives an empty string.
		/// </summary>
		public String GetXMLElementValue( string cfgFile, string tagname, string name)
		{
			try
			{
				XmlNode node = GetXmlNode(GetCfgFile(cfgFile), tagname );
				if ( node == null ) return "";
				foreach (XmlNode Node in node.Attributes) 
				{
					if ( String.Compare( Node.Name, name, true ) == 0 )
						return Node.Value;
				}
			}
			catch ( Exception ) {}
			return "";
		}

		/// <summary>
		/// Case-insensitive: CENTER gives 2, RIGHT gives 1, and anything else, including LEFT,
		/// gives 0.
		/// </summary>
		public static Int16 AlignValue( string align ){
			string temp=align.ToUpper();
			if (temp == "CENTER") return 2;
			else if (temp == "RIGHT") return 1;
			return 0;
		}
		/// <summary>
		/// Accepts "true", "on" or "yes" in any case; every other value is false.
		/// </summary>
		public static bool IsSetToOn( string tmp )
		{
			if ( tmp.ToLower() == "true" ) return true;
			if ( tmp.ToLower() == "on" ) return true;
			if ( tmp.ToLower() == "yes" ) return true;
			return false;
		}
		/// <summary>
		/// Only EMOTICON elements are used. The emoticon is added to the list before its attributes
		/// are read, so one without id or name attributes still takes a slot.
		/// </summary>
		public void AppSettingEmoticon( XmlNode node )
		{
			if ( node == null || node.Name.ToUpper() != "EMOTICON" )
					return;
			Emoticon smile = new Emoticon();
			m_EmoticonList.Add( smile );
			foreach (XmlNode Node in node.Attributes) 
			{
				String tag = Node.Name.ToLower();
				if ( tag == "id" ) 
					smile.m_ID = Node.Value;
				else if ( tag == "name" )
					smile.m_Name = Node.Value;
			}
		}

		/// <summary>
		/// Memory flush hook with no work in the base class.
		/// </summary>
		public virtual void FlashSystemMemory( ProcessTracker Tracker )
		{
		}

		/// <summary>
		/// Looks up a category by name in the global module list.
		/// </summary>
		public ModuleCategory GetModuleCategory( string name )
		{
			return m_GlobalModuleList.m_ModuleCategoryList[name];
		}

		/// <summary>
		/// Always returns a list named after the element; it stays empty when the element is
		/// missing or has no children.
		/// </summary>
		public WebMenuItemList GetMenuList( string name )
		{
			WebMenuItemList mlist = new WebMenuItemList( name );
			XmlNode node = GetXmlNode( GetCfgFile( m_cfgXmlFile), name );
			if ( node == null || node.HasChildNodes == false ) return mlist;
			mlist.GetMenuSetting( node );
			return mlist;
		}

		/// <summary>
		/// The base class defines no indicator bits and returns 0 for every name.
		/// </summary>
		public virtual UInt16 GetIndicatorBit( String opname )
		{
			return 0;
		}

		/// <summary>
		/// Delegates to the module definition lookup for the given group.
		/// </summary>
		public virtual GMSModule GetSystemDataModule( GroupProfile pUserGroup, string name )
		{
			return GetModuleDefineInfo( pUserGroup, name );
		}

		// The base class holds no module data; a business application overrides these
		public virtual DocumentsObjectDictionary GenerateModuleDataObject( GMSModule module, string idname, string valuename )
		{
			// The dictionary name joins the two names with a hyphen: "id" and "title" give
			// "id-title".
			return new DocumentsObjectDictionary( idname + "-" + valuename );
		}

		/// <summary>
		/// The cache key is the module ID as a decimal string.
		/// </summary>
		public virtual void ReleaseSystemModuleCached( int moduleid )
		{
			m_SystemModuleCached.Remove( moduleid.ToString() );
		}

		/// <summary>
		/// Profile update hook with no work in the base class.
		/// </summary>
		public virtual void UpdateUserProfileInfo( WGMSRecord record )
		{
		}

		/// <summary>
		/// Library statistics return 0 in the base class; a derived application supplies real
		/// counts.
		/// </summary>
		public virtual int GetLibraryBibCount( int libid, int docType ) { return 0; }
		public virtual int GetLibraryHoldingCount( int libid, int docType ) { return 0; }
		public virtual int GetLibraryPatronCount( int libid, int type ) { return 0; }
		public virtual int GetLibraryStudentCount( int libid, int gradeFrom, int gradeTo ) { return 0; }
		public virtual int GetSubscribingSummary( int libid, int year ) { return 0; }
		public virtual int GetLibraryLoanSummary( int libid, int type, int year ) { return 0; }
	}
}
