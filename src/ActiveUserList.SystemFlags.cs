/*
 * Holds the portal's runtime settings on the shared settings object and fills them from three
 * sources: a packed bool array of option switches, configuration key/value pairs, and the Help
 * folder and IP table on disk and in the database. SetSystemFlageboolstream and
 * GetSystemFlageboolstream are inverse mappings between named flags and fixed array slots, so a
 * flag must use the same index in both. InitializeSystemFlags sets the baseline before stored
 * values or configuration keys overwrite it. SetAppValue is called once per configuration key, and
 * later keys can override earlier ones. ScanHelpFile and BuildIPAddressList fill lookup
 * dictionaries that other request handling reads.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.IO;

namespace MelraBex
{
#region User Object : ActiveUserList

public partial class ActiveUserList : DataProcessorsBase
{
	/// <summary>
	/// Unpacks stored switches from fixed slots, so the array must hold at least 163 entries
	/// because index 162 is read, or an IndexOutOfRangeException is thrown. Slots that no flag uses
	/// are ignored. The block guarded by m_LoadSystemFlage is applied only when that field is true;
	/// otherwise those flags keep their current values, for example from configuration keys.
	/// </summary>
	public virtual void SetSystemFlageboolstream(bool[] boolstream)
	{
		SYSFLAG_NONE = boolstream[0];
		SYSFLAG_SYSTEM = boolstream[1];
		SYSFLAG_DEBUGINFOTOFILE = boolstream[2];
		// Reading slot 3 only when the flag is still false means a runtime-debug setting already
		// turned on, for example by the showruntimeinfo key, is never turned off by the stored
		// array.
		if(!SYSFLAG_RUNTIMEDEBUGINFO) SYSFLAG_RUNTIMEDEBUGINFO = boolstream[3];
		SYSFLAG_MOREDEBUGINFO = boolstream[6];
		SYSFLAG_SAVEALLSUBMITS = boolstream[4];
		SYSFLAG_JUSTINTIME = boolstream[5];
		SYSFLAG_DISABLENEWFUNCTION = boolstream[8];
		SYSFLAG_ENABLERIDENCRYPTION = boolstream[15];
		SYSFLAG_GENERATEDETAILLOG = boolstream[16];
		SYSFLAG_SQLUPDATELOG = boolstream[17];
		SYSFLAG_DISABLEIPCONTROL = boolstream[74];
		SYSFLAG_DISABLEDEVELOPING = boolstream[11];
		SYSFLAG_AUTOSTARTUNTILITY = boolstream[97];

		// This switch lives on ConnectionObj rather than on this object, and both directions of
		// the mapping use slot 18.
		ConnectionObj.SYSFLAG_ENABLESQLTRACKING = boolstream[18];
		SYSFLAG_ENABLEGCCOLLECT = boolstream[19];
		SYSFLAG_SAVEURL = boolstream[102];
		SYSFLAG_SAVEPAGEPERFORMANCE = boolstream[98];
		SYSFLAG_INTERNALCACHE = boolstream[99];
		SYSFLAG_INTERNALHOLDINGCACHE = boolstream[100];
		SYSFLAG_PERMANENTSESSION = boolstream[101];
		SYSFLAG_BBSMESSAGEENABLE = boolstream[159];
		SYSFLAG_SHOWADS = boolstream[160];
		SYSFLAG_SAVEURLLOG = boolstream[161];
		SYSFLAG_STOPEXPIRING = boolstream[162];

		// Display, sign-up, session and messaging options below are taken from the array only when
		// loading of system flags is enabled.
		if (m_LoadSystemFlage)
		{
			SYSFLAG_ENABLESTATISTICS = boolstream[7];
			SYSFLAG_SHOWDEBUGINFO = boolstream[12];
			SYSFLAG_USESMALLDATETIME = boolstream[13];
			SYSFLAG_AUTOBACKUPSQL = boolstream[10];
			SYSFLAG_CHINESE = boolstream[20];
			SYSFLAG_TOPMENU = boolstream[21];
			SYSFLAG_BOTTOMMENU = boolstream[22];
			SYSFLAG_HOMEPAGE = boolstream[23];
			SYSFLAG_HIDEDISABLEDMENU = boolstream[24];
			SYSFLAG_VOICEPROMPT = boolstream[25];
			SYSFLAG_ALINK = boolstream[30];
			SYSFLAG_LOCALTIME = boolstream[31];
			SYSFLAG_ALUMNISITE = boolstream[35];
			SYSFLAG_USERSINUP = boolstream[36];
			SYSFLAG_SIGNUPEMAIL = boolstream[37];
			SYSFLAG_USERVERIFY = boolstream[38];
			SYSFLAG_PRIMARYADDR = boolstream[39];
			SYSFLAG_AUTOEMAIL = boolstream[55];
			SYSFLAG_RESUME = boolstream[60];
			SYSFLAG_FULLNAME = boolstream[61];
			SYSFLAG_SELECTIONPAGE = boolstream[62];
			SYSFLAG_NAMEALLOWDUPLICATE = boolstream[63];
			SYSFLAG_USERCONTROL = boolstream[64];
			SYSFLAG_ACCESSDENIED = boolstream[71];
			SYSFLAG_IPCONTROL = boolstream[73];
			SYSFLAG_SESSIONRESUME = boolstream[80];
			SYSFLAG_AUTOREFRESH = boolstream[81];
			SYSFLAG_POPUPOFF = boolstream[82];
			SYSFLAG_VERIFYSESSION = boolstream[83];
			SYSFLAG_WEBSITLIVE = boolstream[90];
			SYSFLAG_EXTERNALREQUEST = boolstream[94];
			REDMESSAGE_NEWPOST = boolstream[110];
			REDMESSAGE_AMESSAGE = boolstream[111];
			REDMESSAGE_BMESSAGE = boolstream[112];
			SYSFLAG_EMAILPASSWORD = boolstream[53];
			SYSFLAG_REMEMBERUSERNAME = boolstream[54];
		}
		// These switches are applied whatever m_LoadSystemFlage says, even though several sit
		// between slots that the guarded block handles.
		SYSFLAG_AUTOREPLY = boolstream[51];
		SYSFLAG_ANNOUNCEON = boolstream[72];
		SYSFLAG_NOSTRANGER = boolstream[91];
		SYSFLAG_NOOUTSIZELINK = boolstream[92];
		SYSFLAG_SECURITYCTRL = boolstream[93];
		SYSFLAG_GENERALNOTIFY = boolstream[76];
		SYSFLAG_GENERALANNOUNCE = boolstream[78];
		SYSFLAG_ENABLERUSHHOUR = boolstream[157];
		SYSFLAG_GENERATETESTDATA = boolstream[158];
	}
	/// <summary>
	/// Writes each flag into the same slot that SetSystemFlageboolstream reads, including the slots
	/// that Set skips when m_LoadSystemFlage is false, so a save followed by a load round-trips
	/// every mapped flag. Slots with no flag are left as the caller passed them, and the array must
	/// hold at least 163 entries.
	/// </summary>
	public virtual void GetSystemFlageboolstream(bool[] boolstream)
	{
		boolstream[0] = SYSFLAG_NONE;
		boolstream[1] = SYSFLAG_SYSTEM;
		boolstream[2] = SYSFLAG_DEBUGINFOTOFILE;
		boolstream[3] = SYSFLAG_RUNTIMEDEBUGINFO;
		boolstream[6] = SYSFLAG_MOREDEBUGINFO;
		boolstream[4] = SYSFLAG_SAVEALLSUBMITS;
		boolstream[5] = SYSFLAG_JUSTINTIME;

		boolstream[7] = SYSFLAG_ENABLESTATISTICS;
		boolstream[8] = SYSFLAG_DISABLENEWFUNCTION;
		boolstream[15] = SYSFLAG_ENABLERIDENCRYPTION;
		boolstream[16] = SYSFLAG_GENERATEDETAILLOG;
		boolstream[17] = SYSFLAG_SQLUPDATELOG;
		boolstream[10] = SYSFLAG_AUTOBACKUPSQL;
		boolstream[11] = SYSFLAG_DISABLEDEVELOPING;
		boolstream[12] = SYSFLAG_SHOWDEBUGINFO;
		boolstream[13] = SYSFLAG_USESMALLDATETIME;
		boolstream[18] = ConnectionObj.SYSFLAG_ENABLESQLTRACKING;
		boolstream[19] = SYSFLAG_ENABLEGCCOLLECT;
		boolstream[102] = SYSFLAG_SAVEURL;

		boolstream[20] = SYSFLAG_CHINESE;
		boolstream[21] = SYSFLAG_TOPMENU;
		boolstream[22] = SYSFLAG_BOTTOMMENU;
		boolstream[23] = SYSFLAG_HOMEPAGE;
		boolstream[24] = SYSFLAG_HIDEDISABLEDMENU;
		boolstream[25] = SYSFLAG_VOICEPROMPT;

		boolstream[30] = SYSFLAG_ALINK;
		boolstream[31] = SYSFLAG_LOCALTIME;
		boolstream[35] = SYSFLAG_ALUMNISITE;
		boolstream[36] = SYSFLAG_USERSINUP;
		boolstream[37] = SYSFLAG_SIGNUPEMAIL;
		boolstream[38] = SYSFLAG_USERVERIFY;
		boolstream[39] = SYSFLAG_PRIMARYADDR;
		boolstream[51] = SYSFLAG_AUTOREPLY;

		boolstream[55] = SYSFLAG_AUTOEMAIL;
		boolstream[53] = SYSFLAG_EMAILPASSWORD;
		boolstream[54] = SYSFLAG_REMEMBERUSERNAME;

		boolstream[60] = SYSFLAG_RESUME;
		boolstream[61] = SYSFLAG_FULLNAME;
		boolstream[62] = SYSFLAG_SELECTIONPAGE;
		boolstream[63] = SYSFLAG_NAMEALLOWDUPLICATE;
		boolstream[64] = SYSFLAG_USERCONTROL;

		boolstream[71] = SYSFLAG_ACCESSDENIED;
		boolstream[72] = SYSFLAG_ANNOUNCEON;
		boolstream[73] = SYSFLAG_IPCONTROL;
		boolstream[74] = SYSFLAG_DISABLEIPCONTROL;
		boolstream[76] = SYSFLAG_GENERALNOTIFY;
		boolstream[78] = SYSFLAG_GENERALANNOUNCE;

		boolstream[80] = SYSFLAG_SESSIONRESUME;
		boolstream[81] = SYSFLAG_AUTOREFRESH;
		boolstream[82] = SYSFLAG_POPUPOFF;
		boolstream[83] = SYSFLAG_VERIFYSESSION;

		boolstream[110] = REDMESSAGE_NEWPOST;
		boolstream[111] = REDMESSAGE_AMESSAGE;
		boolstream[112] = REDMESSAGE_BMESSAGE;

		boolstream[90] = SYSFLAG_WEBSITLIVE;
		boolstream[91] = SYSFLAG_NOSTRANGER;
		boolstream[92] = SYSFLAG_NOOUTSIZELINK;
		boolstream[93] = SYSFLAG_SECURITYCTRL;
		boolstream[94] = SYSFLAG_EXTERNALREQUEST;
		boolstream[97] = SYSFLAG_AUTOSTARTUNTILITY;
		boolstream[98] = SYSFLAG_SAVEPAGEPERFORMANCE;
		boolstream[99] = SYSFLAG_INTERNALCACHE;
		boolstream[100] = SYSFLAG_INTERNALHOLDINGCACHE;
		boolstream[101] = SYSFLAG_PERMANENTSESSION;
		boolstream[157] = SYSFLAG_ENABLERUSHHOUR;
		boolstream[158] = SYSFLAG_GENERATETESTDATA;
		boolstream[159] = SYSFLAG_BBSMESSAGEENABLE;
		boolstream[160] = SYSFLAG_SHOWADS;
		boolstream[161] = SYSFLAG_SAVEURLLOG;
		boolstream[162] = SYSFLAG_STOPEXPIRING;
	}
	/// <summary>
	/// Resets the listed switches to a known baseline before configuration or the stored array is
	/// applied. Every switch becomes false except SYSFLAG_USESMALLDATETIME, which becomes true.
	/// Several flags here, such as SYSFLAG_LOCKSYSTEMUPDATE and SYSFLAG_STOPRECORDVIEW, have no
	/// array slot. Some array-backed flags, such as SYSFLAG_MOREDEBUGINFO, are not listed and keep
	/// whatever value they had.
	/// </summary>
	public virtual void InitializeSystemFlags()
	{
		SYSFLAG_NONE = false;
		SYSFLAG_SYSTEM = false;
		SYSFLAG_DEBUGINFOTOFILE = false;
		SYSFLAG_RUNTIMEDEBUGINFO = false;
		SYSFLAG_SAVEALLSUBMITS = false;
		SYSFLAG_JUSTINTIME = false;
		// This switch belongs to DataProcessorsBase and is set through the base type.
		DataProcessorsBase.SYSFLAG_DISABLESAVE = false;
		SYSFLAG_ENABLESTATISTICS = false;
		SYSFLAG_DISABLENEWFUNCTION = false;
		SYSFLAG_ENABLERIDENCRYPTION = false;
		SYSFLAG_GENERATEDETAILLOG = false;
		SYSFLAG_SQLUPDATELOG = false;
		SYSFLAG_LOCKSYSTEMUPDATE = false;
		SYSFLAG_AUTOBACKUPSQL = false;
		SYSFLAG_DISABLEDEVELOPING = false;
		SYSFLAG_SHOWDEBUGINFO = false;
		SYSFLAG_USESMALLDATETIME = true;
		SYSFLAG_CHINESE = false;
		SYSFLAG_TOPMENU = false;
		SYSFLAG_BOTTOMMENU = false;
		SYSFLAG_HOMEPAGE = false;
		SYSFLAG_HIDEDISABLEDMENU = false;
		SYSFLAG_VOICEPROMPT = false;
		SYSFLAG_ALINK = false;
		SYSFLAG_LOCALTIME = false;
		SYSFLAG_ALUMNISITE = false;
		SYSFLAG_USERSINUP = false;
		SYSFLAG_SIGNUPEMAIL = false;
		SYSFLAG_USERVERIFY = false;
		SYSFLAG_PRIMARYADDR = false;
		SYSFLAG_AUTOREPLY = false;
		SYSFLAG_AUTOEMAIL = false;
		SYSFLAG_EMAILPASSWORD = false;
		SYSFLAG_REMEMBERUSERNAME = false;
		SYSFLAG_RESUME = false;
		SYSFLAG_FULLNAME = false;
		SYSFLAG_SELECTIONPAGE = false;
		SYSFLAG_NAMEALLOWDUPLICATE = false;
		SYSFLAG_USERCONTROL = false;
		SYSFLAG_ACCESSDENIED = false;
		SYSFLAG_IPCONTROL = false;
		SYSFLAG_DISABLEIPCONTROL = false;
		SYSFLAG_SESSIONRESUME = false;
		SYSFLAG_AUTOREFRESH = false;
		SYSFLAG_POPUPOFF = false;
		SYSFLAG_VERIFYSESSION = false;
		REDMESSAGE_NEWPOST = false;
		REDMESSAGE_AMESSAGE = false;
		REDMESSAGE_BMESSAGE = false;
		SYSFLAG_WEBSITLIVE = false;
		SYSFLAG_NOSTRANGER = false;
		SYSFLAG_NOOUTSIZELINK = false;
		SYSFLAG_SECURITYCTRL = false;
		SYSFLAG_ANNOUNCEON = false;
		SYSFLAG_EXTERNALREQUEST = false;
		SYSFLAG_STOPRECORDVIEW = false;
		SYSFLAG_STOPDEMORECORDVIEW = false;
		SYSFLAG_AUTOSTARTUNTILITY = false;
		SYSFLAG_REBOOTNOTIFY = false;
		SYSFLAG_GENERALNOTIFY = false;
		SYSFLAG_GENERALANNOUNCE = false;
	}
	
	/// <summary>
	/// Applies one configuration entry and returns true when the key is recognised, including keys
	/// accepted with no action such as webserver or dsn. It returns false for an unknown key. Key
	/// matching is case-insensitive because the key is lowercased first, but values are used as
	/// given. A null key throws, and so does a null value for keys that call methods on it, such as
	/// clientid or domaintype.
	/// </summary>
	public virtual bool SetAppValue(string _keyname,string keyval)
	{
		// Every comparison below is against lowercase literals, so this lowercasing is what makes
		// "AppName" and "appname" equivalent.
		string keyname = _keyname.ToLower();
		if(keyname == "appname")
		{
			// The application name is pushed into the static copy and the log writer so code
			// without this instance reports the same name.
			m_AppName = keyval;
			DataProcessorsBase._staticAppName = m_AppName;
			RuntimeInfoWriterBase.AppName = DataProcessorsBase._staticAppName;
		}
		else if(keyname == "homeurl")
		{
			// Empty or null values are ignored, so an earlier home URL survives a blank entry.
			if(!(keyval == null || keyval=="") )
			{
				m_SiteHomeURL = keyval;
				if(keyval.Length>0 && !keyval.EndsWith("/")) m_SiteHomeURL += "/";
				m_WeChatStartURL = m_SiteHomeURL.Substring(7);
			}
		}
		else if(keyname == "website") m_WebSiteName = keyval;
		else if(keyname == "clientid") m_ClientSystemID = keyval.ToUpper();
		else if(keyname == "clientsystemid") m_ClientSystemID = keyval.ToUpper();
		else if(keyname == "clientrecordid") m_ClientRecordID = WebPageLib.ConvertToInt32(keyval);
		else if(keyname == "feedbackemail") m_FeedbackEmail = keyval;
		else if(keyname == "defaultpage") m_DefaultPage = keyval.Replace("|","&");
		else if(keyname == "portalurl") {m_PortalUrl = keyval; m_DefaultPage = m_PortalUrl + "index.aspx";}
		else if(keyname == "domaintype") m_DomainType = keyval.Split(',');
		else if(keyname == "webserver") {}
		else if(keyname == "appid") m_AppID = WebPageLib.ConvertToInt32(keyval);
		else if(keyname == "usertitle") m_UserTitle = keyval;
		else if(keyname == "title") m_AppTitle = keyval;
		else if(keyname == "sqlserver") {if(string.Compare(keyval,"{DBSETTINGDEV}",true)==0) m_SQLServer = GetDBSettingFromRegistry("sqlserverdev"); else if(string.Compare(keyval,"{DBSETTING}",true)==0) m_SQLServer = GetDBSettingFromRegistry("sqlserver"); else m_SQLServer = keyval;}
		else if(keyname == "dataprovider") m_DataProvider = keyval;
		else if(keyname == "database") m_Database = keyval;
		else if(keyname == "dsn") {}
		else if(keyname == "uid") {if(string.Compare(keyval,"{DBSETTING}",true)==0) m_ConnectUID = GetDBSettingFromRegistry("uid"); else m_ConnectUID = keyval; RuntimeInfoWriter.RuntimeReport("m_ConnectUID: {0}",m_ConnectUID);}
		else if(keyname == "pwd") {if(string.Compare(keyval,"{DBSETTING}",true)==0) m_ConnectPWD = Utils.PasswordDecoding(GetDBSettingFromRegistry("pwd")); else m_ConnectPWD = Utils.PasswordDecoding(keyval); RuntimeInfoWriter.RuntimeReport("m_ConnectPWD: {0}",string.IsNullOrEmpty(m_ConnectPWD) ? "" : "******");} 
		else if(keyname == "userdb") m_UserDB = keyval;
		else if(keyname == "dbarchived") m_DBArchived = keyval;
		else if(keyname == "cfgxmlfile") m_cfgXmlFile = keyval;
		else if(keyname == "bannerfile") m_BannerFile = keyval;
		else if(keyname == "videourl") m_VideoURL = keyval;
		else if(keyname == "localizexml") GetAppSettingXML(GetCfgFile(keyval));
		else if(keyname == "logfilespath") {DataProcessorsBase._staticWorkingDir = ReplaceByDBSetting(keyval);RuntimeInfoWriterBase.LoggingBasePath = DataProcessorsBase._staticWorkingDir;RuntimeError._staticWorkingDir = DataProcessorsBase._staticWorkingDir;}
		else if(keyname == "workingfolderlist") m_WorkingFolderList = keyval;
		else if(keyname == "diskfilekeepdays") m_DiskFileKeepDays = Utils.GetObjectIntegerValue(keyval);
		else if(keyname == "extenaldatapath") m_ExtenalDataPath = keyval;
		else if(keyname == "importdatapath") m_ImportDataPath = ReplaceByDBSetting(keyval);
		else if(keyname == "topmenu") SYSFLAG_TOPMENU = IsSetToOn(keyval);
		else if(keyname == "bottommenu") SYSFLAG_BOTTOMMENU = IsSetToOn(keyval);
		else if(keyname == "alink") SYSFLAG_ALINK = IsSetToOn(keyval);
		else if(keyname == "resume") SYSFLAG_RESUME = IsSetToOn(keyval);
		else if(keyname == "localtime") SYSFLAG_LOCALTIME = IsSetToOn(keyval);
		else if(keyname == "chinese") SYSFLAG_CHINESE = IsSetToOn(keyval);
		else if(keyname == "autobackupsql") SYSFLAG_AUTOBACKUPSQL = IsSetToOn(keyval);
		else if(keyname == "processdownload") SYSFLAG_PROCESSDOWNLOAD = IsSetToOn(keyval);
		else if(keyname == "processdbupdate") SYSFLAG_PROCESSDBUPDATE = IsSetToOn(keyval);
		else if(keyname == "systemrushhouram") m_SystemRushHourAM = new TimePeriod(keyval);
		else if(keyname == "systemrushhourpm") m_SystemRushHourPM = new TimePeriod(keyval);
		else if(keyname == "cachecontentimage") SYSFLAG_CACHECONTENTIMAGE = IsSetToOn(keyval);
		else if(keyname == "cachepageimage") SYSFLAG_CACHEPAGEIMAGE = IsSetToOn(keyval);
		else if(keyname == "sitestatistics") SYSFLAG_ENABLESTATISTICS = IsSetToOn(keyval);
		else if(keyname == "homepage") SYSFLAG_HOMEPAGE = IsSetToOn(keyval);
		else if(keyname == "hidedisabledmenu") SYSFLAG_HIDEDISABLEDMENU = IsSetToOn(keyval);
		else if(keyname == "voiceprompt") SYSFLAG_VOICEPROMPT = IsSetToOn(keyval);
		else if(keyname == "usesmalldatetime") SYSFLAG_USESMALLDATETIME = IsSetToOn(keyval);
		else if(keyname == "enabletracking") ConnectionObj.SYSFLAG_ENABLESQLTRACKING = IsSetToOn(keyval);
		else if(keyname == "enablegccollect") SYSFLAG_ENABLEGCCOLLECT = IsSetToOn(keyval);
		else if(keyname == "alumnisite") SYSFLAG_ALUMNISITE = IsSetToOn(keyval);
		else if(keyname == "fullname") SYSFLAG_FULLNAME = IsSetToOn(keyval);
		else if(keyname == "selectionpage") SYSFLAG_SELECTIONPAGE = IsSetToOn(keyval);
		else if(keyname == "nameallowduplicate") SYSFLAG_NAMEALLOWDUPLICATE = IsSetToOn(keyval);
		else if(keyname == "usersignup") SYSFLAG_USERSINUP = IsSetToOn(keyval);
		else if(keyname == "userverify") SYSFLAG_USERVERIFY = IsSetToOn(keyval);
		else if(keyname == "usercontrol") SYSFLAG_USERCONTROL = IsSetToOn(keyval);
		else if(keyname == "enablepagecache") SYSFLAG_ENABLEPAGECACHE = IsSetToOn(keyval);
		else if(keyname == "accessdenied") SYSFLAG_ACCESSDENIED = IsSetToOn(keyval);
		else if(keyname == "ipcontrol") SYSFLAG_IPCONTROL = IsSetToOn(keyval);
		else if(keyname == "refuseaccessfrom") m_RefuseAccessFrom = WebPageLib.ConvertToInt16(keyval);
		else if(keyname == "refuseaccessto") m_RefuseAccessTo = WebPageLib.ConvertToInt16(keyval);
		else if(keyname == "sessionresume") SYSFLAG_SESSIONRESUME = IsSetToOn(keyval);
		else if(keyname == "verifyusersession") SYSFLAG_VERIFYSESSION = IsSetToOn(keyval);
		else if(keyname == "autorefresh") SYSFLAG_AUTOREFRESH = IsSetToOn(keyval);
		else if(keyname == "popupoff") SYSFLAG_POPUPOFF = IsSetToOn(keyval);
		else if(keyname == "externalrequest") SYSFLAG_EXTERNALREQUEST = IsSetToOn(keyval);
		else if(keyname == "websitlive") SYSFLAG_WEBSITLIVE = IsSetToOn(keyval);
		else if(keyname == "signupemail") SYSFLAG_SIGNUPEMAIL = IsSetToOn(keyval);
		else if(keyname == "autoreply") SYSFLAG_AUTOREPLY = IsSetToOn(keyval);
		else if(keyname == "autoemail") SYSFLAG_AUTOEMAIL = IsSetToOn(keyval);
		else if(keyname == "emailpassword") SYSFLAG_EMAILPASSWORD = IsSetToOn(keyval);
		else if(keyname == "rememberusername") SYSFLAG_REMEMBERUSERNAME = IsSetToOn(keyval);
		else if(keyname == "primaryaddr") SYSFLAG_PRIMARYADDR = IsSetToOn(keyval);
		else if(keyname == "signuprights") m_SignupRights = WebPageLib.ConvertToInt32(keyval);
		else if(keyname == "maxipsession") m_MaxIPSession = WebPageLib.ConvertToInt32(keyval);
		else if(keyname == "modifytimeout") m_ModifyTimeout = WebPageLib.ConvertToInt32(keyval);
		else if(keyname == "maxreportline") m_MaxReportLine = WebPageLib.ConvertToInt32(keyval);
		else if(keyname == "maxdownloadline") {if(IsCenterSystem()) m_MaxDownloadLine = WebPageLib.ConvertToInt32(keyval); else m_MaxDownloadLine = 500000;}
		else if(keyname == "downloadrestriction") m_DownloadRestriction = WebPageLib.ConvertToInt32(keyval);
		else if(keyname == "secondlocation") m_SecondLocation = WebPageLib.ConvertToInt32(keyval);
		else if(keyname == "debuglevel") m_DebugSetting = WebPageLib.ConvertToInt32(keyval);
		else if(keyname == "pagelength") m_PageLength = WebPageLib.ConvertToInt32(keyval);
		else if(keyname == "pooling") m_Pooling = IsSetToOn(keyval);
		else if(keyname == "anotationbgcolor") m_AnotationbgColor = keyval;
		else if(keyname == "emailencoding") {if(keyval == "UTF8") m_EmailEncoding = 1; else if(keyval == "GB2312") m_EmailEncoding = 2; else m_EmailEncoding = 0;}
		else if(keyname == "maintenancehour") m_MaintenanceHour = TimeSpan.Parse(keyval);
		else if(keyname == "synchronizehour") m_SynchronizeHour = TimeSpan.Parse(keyval);
		else if(keyname == "ismasterserver") {}
		else if(keyname == "slaveserver") {if(m_ServerType==SERVERTYPE.MASTER && IsSetToOn(keyval)) m_ServerType = SERVERTYPE.SLAVE;}
		else if(keyname == "standbyserver") {if(m_ServerType==SERVERTYPE.MASTER && IsSetToOn(keyval)) m_ServerType = SERVERTYPE.STANDBY;}
		else if(keyname == "syncstandbyserver") m_IsSyncStandbyServer = IsSetToOn(keyval);
		else if(keyname == "logfiletransfer") m_LogfileTransfer = IsSetToOn(keyval);
		else if(keyname == "showruntimeinfo") SYSFLAG_RUNTIMEDEBUGINFO = IsSetToOn(keyval);
		else if(keyname == "verifyitemexist") {}
		else if(keyname == "accesslog") m_AccessLog = IsSetToOn(keyval);
		else if(keyname == "errorreport") m_ErrorReport = IsSetToOn(keyval);
		else if(keyname == "masterconnection") 
		{
			// Keeps the raw text first; the password part is rewritten further down before the
			// string is published.
			m_ConnectionString = keyval;
			// Detection of the provider and the password key works on a lowercased copy, so
			// matching ignores case while the original casing of other parts is kept.
			string lcs = m_ConnectionString.ToLower();
			// With no explicit provider the string is treated as SQL Server. When a provider is
			// present, its name picks SQL Server, Oracle or generic OLE DB.
			if(lcs.IndexOf("provider") >= 0)
			{
				if(lcs.IndexOf("sqloledb") >=0) BzObject.m_DataProvider = DATAPROVIDER.MSSQLDB;
				else if(lcs.IndexOf("msdaora") >=0) BzObject.m_DataProvider = DATAPROVIDER.ORACLEDB;
				else BzObject.m_DataProvider = DATAPROVIDER.OLEDB;
			}
			else
				BzObject.m_DataProvider = DATAPROVIDER.MSSQLDB;

			// The password value is replaced by Utils.PasswordDecoding of that value, and only
			// when the key appears after the first character. For "Server=s;Password=abc;Db=d":
			// "password" is at 9, so ipp1 becomes 17, ipp2 becomes 18 (just after "="), and ipp1
			// becomes 21 (the next ";"). That gives prefix "Server=s;Password=", value "abc" and
			// suffix ";Db=d".
			int ipp1 = lcs.IndexOf("password");
			if(ipp1 > 0)
			{
				ipp1 += 8;
				int ipp2 = 1 + lcs.IndexOf("=",ipp1);
				ipp1 = lcs.IndexOf(";",ipp2);
				// With no semicolon after the password, the value runs to the end of the string.
				if(ipp1 < 0) ipp1 = lcs.Length;
				string prf = m_ConnectionString.Substring(0,ipp2);
				string suf = m_ConnectionString.Substring(ipp1);
				string pwr = m_ConnectionString.Substring(ipp2, ipp1 - ipp2);
				// Spaces around the encoded value are dropped before decoding, but the prefix and
				// suffix keep their own spacing.
				pwr = pwr.Trim();
				lcs = prf + Utils.PasswordDecoding(pwr) + suf;
				m_ConnectionString = prf + Utils.PasswordDecoding(pwr) + suf;
			}
			// The decoded string becomes the default for ProcessHandle, so it must be final by
			// this point.
			ProcessHandle.DefaultConnectionString = m_ConnectionString;
		}
		else if(keyname == "transacationlog") m_LogDBConnection = ReplaceByDBSetting(keyval);
		else if(keyname == "dataconnection") m_DataConnection = ReplaceByDBSetting(keyval);
		else if(keyname == "pageperformancedb") {if(IsCenterSystem()) DataProcessorsBase.m_PageLogConnectionString = ReplaceByDBSetting(keyval);}
		else if(keyname == "ipdbconnection") m_IPDBConnection = ReplaceByDBSetting(keyval);
		else if(keyname == "piechartcoloe") WebGraphic.SetDefaultColorSets(keyval);
		else if(keyname == "remoteserver") m_RemoteServer = "http://"+keyval+"/";
		else if(keyname == "monitorurl") m_MonitorURL = keyval;
		else if(keyname == "masterdomain") m_MasterDomain = keyval;
		else if(keyname == "userprofilemodulenme") m_UserProfileModuleNme = keyval;
		else if(keyname == "systemusermodulenme") m_SystemUserModuleNme = keyval;
		else if(keyname == "organizationmodulenme") m_OrganizationModuleNme = keyval;
		else if(keyname == "masterserver") m_MasterServer = keyval;
		else if(keyname == "usedefaultuser") m_UseDefaultUser = IsSetToOn(keyval);

		else if(keyname == "controlcenterlurl") {m_DataCenterConfig.SetControlCenterlURL(keyval); m_DataCenterConfig.ControlCenterlURLAuto = keyval;}
		else if(keyname == "datacenterid") {m_DataCenterConfig.CurrentDataCenter.DataCenterID = Utils.GetObjectIntegerValue(keyval); m_DataCenterConfig.SetConsoleRecordID(m_ConsoleRecordID);}

		else if(keyname == "araprogrampath") m_ARAProgramPath = keyval;
		else return false;

		// Reached by every recognised key, including those that only log or do nothing.
		return true;
	}

	/// <summary>
	/// Indexes each *.html file in the Help folder under m_RootDir by its lowercased file name,
	/// mapped to its full path, so lookups ignore case. The list is not cleared, and an existing
	/// name keeps its first path, so repeat calls only add new files.
	/// </summary>
	public void ScanHelpFile()
	{
		try
		{
			// m_RootDir is concatenated directly, so it must already end with a path separator for
			// the folder path to be correct.
			DirectoryInfo dir = new DirectoryInfo(m_RootDir+"Help\\");
			foreach(FileInfo file in dir.GetFiles("*.html"))
			{
				string flnm = file.Name.ToLower();
				if(!m_HelpFileList.ContainsKey(flnm)) m_HelpFileList.Add(flnm, file.FullName);
			}
		}
		catch(Exception ex)
		{ 
			// A missing Help folder or an I/O error is logged here instead of being thrown, which
			// leaves whatever entries were added before the failure.
			DataProcessorsBase.DumpError(ex,System.Reflection.MethodBase.GetCurrentMethod(),GetDefaultProcessHandle());
		}
	}

	/// <summary>
	/// Reloads the IP access-control table into m_IPAddressList, keyed by IP address and ordered by
	/// address in the query. Addresses already listed keep their AccessCount. The new dictionary replaces it
	/// only after every row has been read, so readers never see a half-filled replacement.
	/// </summary>
	public void BuildIPAddressList()
	{
		try
		{
			// Without an IP database connection the method stops here, leaving the list empty
			// rather than keeping the old entries.
			if(m_IPDBConnection == null) { m_IPAddressList.Clear(); return; }
			Dictionary<string, IPAccessCtrl> tmpList = new Dictionary<string, IPAccessCtrl>();

			// The query object owns its connection handle and is disposed when the using block
			// ends, including on an exception.
			using (BzObject tobj = new BzObject(new ProcessHandle((WebPageLib)null, m_IPDBConnection)))
			{
				tobj.OpenQuery("SELECT * FROM IPDB ORDER BY ipaddress", 0);
				IPAccessCtrl ipac = null;
				while(!tobj.EOF)
				{
					// Each row yields the address, its AccessCtrl code, its creation time and its
					// record ID.
					IPAccessCtrl newitem = new IPAccessCtrl(tobj.ValueString("ipaddress"),tobj.ValueInt("AccessCtrl"));
					newitem.CreateTime = tobj.ValueDateTime("CreateTime");
					newitem.RecordID = tobj.RecordID;
					if(m_IPAddressList.TryGetValue(newitem.IPAddr, out ipac))
					{
						newitem.AccessCount = ipac.AccessCount;
					}
					// A second row with the same ipaddress makes Dictionary.Add throw. The catch
					// below logs it, and m_IPAddressList keeps the old entries because the swap is
					// never reached.
					tmpList.Add(newitem.IPAddr,newitem);
					tobj.MoveNext();
				}
			}
			// Swapping the reference in one assignment publishes the complete set at once.
			m_IPAddressList = tmpList;
			RuntimeInfoWriter.RuntimeReport("BuildIPAddressList Total Items:"+m_IPAddressList.Count);
		}
		catch(System.Exception ex) 
		{ 
			// Any database or duplicate-key failure is logged rather than thrown, so callers must
			// not assume the list was rebuilt.
			DataProcessorsBase.DumpError(ex); 
		}
	}
}

#endregion
}
