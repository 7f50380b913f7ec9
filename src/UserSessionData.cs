/*
 * Holds the server-side state for one browser session. This includes a dictionary of per-folder
 * user sessions, request details captured from the current HTTP context, expiry timing, terminal
 * device settings, and a queue of externally pushed input. Per-folder sessions are created lazily
 * through the application's CreateNewUser; static counters track how many were created and closed.
 * IsExpired combines an early timeout for little-used sessions, a grace window after recent
 * access, and an absolute expiry time. UpdateTerminalSetting fills TerminalData from XML
 * attributes carried in the terminal's PELNEDOROne settings string. The external input methods let
 * one side queue data and another side peek, dequeue, or wait briefly for a burst of data to
 * finish.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;
using System.Web;
using System.Web.Configuration;
using System.Xml;
using System.Text;
using System.Data.OleDb;
using System.Data.Common;
using System.Net;
using System.Diagnostics;
using System.Threading;
using System.Drawing.Drawing2D;
using MelraBex;
using System.Web.Security;
using System.Security.Principal;
using System.Web.Caching;
using Microsoft.Win32;
using System.Net.NetworkInformation;
using System.Management;
using System.Timers;
using System.ServiceProcess;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.ServiceModel.Channels;
using System.Data.OracleClient;
using System.Drawing.Imaging;
using System.Security.Cryptography;
using ICSharpCode.SharpZipLib.Zip;


namespace MelraBex
{
    /// <summary>
    /// Cached per-session container. ObjectKey is the session identifier, and m_list maps each
    /// folder to the user session opened in it.
    /// </summary>
    [Serializable]
    [DebuggerDisplay("SessionID={ObjectKey}, MasterUserID={MasterUserID}, Debug={DebugInfo}, Count={m_list.Count}, AccessTime={AccessTime}, OrdinalID={OrdinalID}")]
    public class UserSessionData : MelraBex.OrdinalCache, IExpirableCache<string, UserSessionData>, IEnumerable<UserSessionBase>
    {
        /// <summary>
        /// Process-wide totals, changed with Interlocked: one is added per per-folder session
        /// created, and one per session closed in ClearUserSession.
        /// </summary>
        public static int UserSessionAddCount = 0;
        public static int UserSessionDelCount = 0;
        /// <summary>
        /// Number of hours from construction to ExpiresTime for sessions built by the parameterless
        /// constructor.
        /// </summary>
        public static int MaxUserSessionTimeout = 4;    // in hours
        public static int MinUserSessionTimeout = 3;    //for whole session

        public string ObjectKey { get; set; }
        public string MasterOpenID { get; set; }
        public string IPAddress { get; set; }
        public DateTime BuiltTime { get; set; }
        public string FullName { get; set; }
        public int PageCount { get; set; }
        public bool Denied { get; set; }
        public int MasterGroupID { get; set; }
        public int MasterUserID { get; set; }           // main user ID on master system

        
        public int RecordID { get; set; }
        public int TypeID { get; set; }
        public int Status { get; set; }
        public DateTime AccessTime { get; set; }
        public DateTime ExpiresTime { get; set; }
        public bool Updated { get; set; }
        public TerminalData Terminal { get; set; }
        
        public bool BrowserCompatible { get; set; }
        public bool AccessNewVersion { get; set; }
        public int BadRequestCount { get; set; }
        public short ScreenWidth { get; set; }
        public short JavaScriptVer { get; set; }
        
        public bool UsingNewVersion { get; set; }   // 表明手机端正通过iframe访问pc端页面
        public UserSessionBase CurrentSession { get; set; }
        public bool? IsCompatable;

        private bool? UCBrowser;
        public bool IsUCBrowser
        {
            get
            {
                // The result is cached only once an agent string exists. An empty or null agent
                // returns false without caching, so a later call re-checks after BrowserAgent is
                // set.
                if ( this.UCBrowser.HasValue )
                    return this.UCBrowser.Value;

                if ( string.IsNullOrEmpty ( this.BrowserAgent ) )
                    return false;

                this.UCBrowser = this.BrowserAgent.Contains ( "UBrowser" );

                return this.UCBrowser.Value;
            }
        }

        public string m_StartURL;
        public string m_ErrorCode;
        public bool m_Dev;
        public ExternalDataQueue m_ExternalInput;

        public bool IsExpired
        {
            get
            {
                // Sessions with fewer than 3 pages expire after 5 idle minutes, whatever their
                // ExpiresTime.
                if (this.PageCount < 3)
                {
                    if (this.AccessTime.AddMinutes(5) < DateTime.Now)
                        return true;
                }
                // A session that is not denied stays alive for 45 minutes after its last access.
                // For example, with PageCount 10 and last access 30 minutes ago, the result is
                // false even if ExpiresTime has passed.
                if (!this.Denied)
                {
                    if (this.AccessTime.AddMinutes(45) > DateTime.Now)
                        return false;
                }
                // Denied sessions, and sessions idle past 45 minutes, fall back to the absolute
                // ExpiresTime.
                return this.ExpiresTime <= DateTime.Now;
            }
        }

        public bool IsTouchSearchAvailable(List<int> loclist)
        {
            // No terminal, or no location restriction on it, means search is available everywhere.
            if (this.Terminal == null || this.Terminal.LocationList == null)
                return true;

            // A restricted terminal with no candidate locations gets no search. Otherwise the
            // result is true if any terminal location is in loclist.
            if (loclist == null)
                return false;

            foreach (int i in this.Terminal.LocationList)
            {
                if (loclist.Contains(i))
                    return true;
            }
            return false;
        }

        public bool ExternalControl { get; set; }
        
        public bool CSLNOneNewApp { get; set; }
        public int BrowserID { get; set; }
        
        public int SessionCount
        {
            get { return m_list.Count; }
        }

        public int TerminalID { get; set; }

        public string BrowserAgent { get; set; }

        public FormDataList SessionUserData { get; set; }

        public bool HasNewExternalData { get; set; }
        public bool DebugMode { get; set; }
        public bool SupressIPCheck { get; set; }

        public string MachineID
        {
            get
            {
                if (this.Terminal == null)
                    return "";
                return this.Terminal.MachineID;
            }
        }
        public TERMINALMODE TerminalMode
        {
            get
            {
                if (this.Terminal == null)
                    return TERMINALMODE.NONE;
                return this.Terminal.TerminalMode;
            }
        }
        public int CSLNOneVersion
        {
            get
            {
                if (this.Terminal == null)
                    return 0;
                return this.Terminal.CSLNONEVersion;
            }
        }

        public bool CSLNOnePrintable
        {
            get
            {
                if (this.Terminal == null)
                    return false;
                // Printing needs a terminal version above 2 and printing not disabled in its
                // settings.
                if (this.Terminal.CSLNONEVersion <= 2)
                    return false;
                return !this.Terminal.DisablePrinting;  // only for CSLN_ONE 3.01 or higher
            }
        }

        public bool IsCSLNOneClient()
        {
            // A client counts as a terminal only when terminal data exists and its mode is not
            // NONE.
            if (this.Terminal == null || this.Terminal.TerminalMode == TERMINALMODE.NONE)
                return false;
            return true;
        }


        //the key of the dictionary is the library folder of the user's current session relative to /English
        private Dictionary<string, UserSessionBase> m_list;


        /// <summary>
        /// This constructor neither sets ExpiresTime nor calls Init. ExpiresTime stays
        /// DateTime.MinValue, so IsExpired reports true once the access windows above lapse.
        /// </summary>
        public UserSessionData(string SessionID)
        {
            this.ObjectKey = SessionID;
            this.BuiltTime = DateTime.Now;
            this.AccessTime = this.BuiltTime;
            this.m_list = new Dictionary<string, UserSessionBase>();
        }

        public UserSessionData()
        {
            this.IPAddress = "";
            this.BuiltTime = DateTime.Now;
            this.AccessTime = this.BuiltTime;
            this.m_list = new Dictionary<string, UserSessionBase>();
            // The absolute expiry is MaxUserSessionTimeout hours from creation, and Init then
            // captures the current request's details.
            this.ExpiresTime = DateTime.Now.AddHours(MaxUserSessionTimeout);
            this.Init();
        }

        public void SetDebugUser()
        {
            this.m_Dev = true;
        }

        public void Init()
        {
            try
            {
                // Closing any existing per-folder sessions first means Init also works as a full
                // reset when it is called on a populated instance.
                this.ClearUserSession();
                // Request details are read only after the application has initialized and while an
                // HTTP request is in scope; otherwise IPAddress keeps its previous value.
                // Exceptions are logged and not rethrown.
                if (ActiveUserList.m_Application.IsInitialized == true && HttpContext.Current != null && HttpContext.Current.Request != null)
                {
                    this.IPAddress = HttpContext.Current.Request.ServerVariables["REMOTE_ADDR"];
                    this.BrowserAgent = HttpContext.Current.Request.ServerVariables["HTTP_USER_AGENT"];
                    this.m_StartURL = Utils.GetStartURL(HttpContext.Current.Request);
                }
            }
            catch (Exception e)
            {
                DataProcessorsBase.DumpError(e);
            }
        }

        public void ResetUserSession()
        {
            // Re-initializes every per-folder session in place without removing it, unlike
            // ClearUserSession.
            if (this.m_list.Count > 0)
            {
                foreach (UserSessionBase u in this.m_list.Values)
                {
                    u.Initialize();
                }
            }
        }
        /// <summary>
        /// Closes each per-folder session, counts each close in UserSessionDelCount, then empties
        /// the dictionary. No lock is taken here.
        /// </summary>
        public void ClearUserSession()
        {
            if (this.m_list.Count > 0)
            {
                foreach (UserSessionBase u in this.m_list.Values)
                {
                    u.CloseUserSession();
                    Interlocked.Increment(ref UserSessionDelCount);
                }
            }
            this.m_list.Clear();
        }

        /// <summary>
        /// A null result from CreateNewUser is returned without being stored or counted.
        /// </summary>
        public UserSessionBase CreateUserSession(string folder)
        {
            UserSessionBase usb = null;

            try
            {
                usb = ActiveUserList.m_Application.CreateNewUser(this, folder);
                if (usb == null)
                    return null;
                lock (this.m_list)
                {
                    // Dictionary.Add throws when the folder already has a session. The exception
                    // is logged by the catch, and the newly created session is still returned,
                    // though it is not stored.
                    this.m_list.Add(folder, usb);
                }
                Interlocked.Increment(ref UserSessionAddCount);
            }
            catch (System.Exception e)
            {
                DataProcessorsBase.DumpError(e, "folder: {0}", folder);
            }
            return usb;
        }

        //the key of the dictionary is the library folder of the user's current session relative to /English
        public UserSessionBase GetUserSession(string folder)
        {
            // Fast path: returns an existing session under the lock without creating anything.
            UserSessionBase usb;
            lock (this.m_list)
            {
                if (this.m_list.TryGetValue(folder, out usb))
                    return usb;
            }

            // An empty dictionary triggers Init, which refreshes the request details; it runs
            // outside the lock.
            if (this.m_list.Count == 0)
                this.Init();

            lock (this.m_list)
            {
                // Checks again under the lock so that two callers cannot both create and add a
                // session for the same folder.
                if (!this.m_list.TryGetValue(folder, out usb))
                {
                    usb = ActiveUserList.m_Application.CreateNewUser(this, folder);
                    if (usb == null)
                        return null;
                    this.m_list.Add(folder, usb);
                    Interlocked.Increment(ref UserSessionAddCount);
                }
                return usb;
            }
        }

        public UserSessionBase GetExistingSession(string folder)
        {
            // An empty folder or "home" is treated as the root folder "/". This lookup takes no
            // lock.
            if (string.IsNullOrEmpty(folder) || folder == "home") folder = "/";
            UserSessionBase usb;
            if (this.m_list.TryGetValue(folder, out usb))
                return usb;
            return null;
        }

        public UserSessionBase GetLastSession()
        {
            if (this.m_list.Count == 0)
                return null;
            // Takes the last value in the dictionary's enumeration order. If that session belongs
            // to the portal domain group, the one before it is used, and null is returned when the
            // portal session is the only one.
            var Items = this.m_list.Values.ToList();
            var session = Items[Items.Count - 1];
            if (session.GroupID == ActiveUserList.m_Application.m_PortalDomainID)
            {
                if (this.m_list.Count == 1)
                    return null;
                session = Items[Items.Count - 2];
            }
            return session;
        }

        #region Cache realted methods.
        public void UpdateCacheData(UserSessionData rhs)
        {
            // Matching OrdinalID values mean there is nothing to copy. Otherwise the identity,
            // timing and user-data fields are taken from rhs, while the per-folder sessions,
            // terminal and input queue stay as they are.
            if (this.OrdinalID == rhs.OrdinalID)
                return;
            this.BuiltTime = rhs.BuiltTime;
            this.RecordID = rhs.RecordID;
            this.IPAddress = rhs.IPAddress;
            this.MasterGroupID = rhs.MasterGroupID;
            this.MasterUserID = rhs.MasterUserID;
            this.TypeID = rhs.TypeID;
            this.Status = rhs.Status;
            this.AccessTime = rhs.AccessTime;
            this.ExpiresTime = rhs.ExpiresTime;
            this.SessionUserData = rhs.SessionUserData;
        }

        public string GetCacheChangeLog(UserSessionData olditem)
        {
            // No change log is produced for this cache type.
            return null;
        }
        #endregion

        #region IEnumerable

        public IEnumerator<UserSessionBase> GetEnumerator()
        {
            // Iterates over a copy of the values, so callers can add or remove sessions while
            // enumerating; null entries are skipped.
            List<UserSessionBase> values = this.m_list.Values.ToList();
            foreach (UserSessionBase m in values)
            {
                if (m != null)
                    yield return m;
            }
            yield break;
        }
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
        #endregion

        public string DebugInfo
        {
            get
            {
                StringBuilder sb = new StringBuilder();
                // Joins the folder keys with commas, for the debugger display.
                foreach (string s in m_list.Keys)
                {
                    if (sb.Length > 0) sb.Append(",");
                    sb.Append(s);
                }
                return sb.ToString();
            }
        }

        public void CacheInit(string Key)
        {
            ObjectKey = Key;
        }

        public ExternalData GetExternalInput()
        {
            if (this.m_ExternalInput == null)
                return null;

            ExternalData ed;
            // Returns null when there is no queue or it is empty. Count is read outside the lock
            // and the item is removed inside it.
            if (this.m_ExternalInput.Count > 0)
            {
                lock (this.m_ExternalInput)
                {
                    ed = this.m_ExternalInput.Dequeue();
                }
            }
            else return null;

            return ed;
        }

        public void Reset()
        {
            this.BadRequestCount = 0;
        }
        public void ResetExternalInput()
        {
            this.m_ExternalInput = null;
            this.HasNewExternalData = false;
        }
        public ExternalData CheckExternalInput()
        {
            if (this.m_ExternalInput == null)
                return null;

            ExternalData ed;
            if (this.m_ExternalInput.Count > 0)
            {
                lock (this.m_ExternalInput)
                {
                    // Same checks as GetExternalInput, but Peek leaves the item in the queue.
                    ed = this.m_ExternalInput.Peek();
                }
            }
            else return null;

            return ed;
        }

        public void StartProcessInput()
        {
            // Creates the queue on first use, or re-enables a queue that had StopProcessInput set.
            if (this.m_ExternalInput == null)
                this.m_ExternalInput = new ExternalDataQueue();
            else this.m_ExternalInput.StopProcessInput = false;
        }
        public void AddExternalInput(ExternalData.Type t, PageInfo PageInfo, string input)
        {
            try
            {
                // The queue is created lazily; when it exists but is stopped, the input is dropped
                // silently.
                if (this.m_ExternalInput == null)
                    this.m_ExternalInput = new ExternalDataQueue();
                else if (this.m_ExternalInput.StopProcessInput)
                    return;
                lock (this.m_ExternalInput)
                {
                    this.m_ExternalInput.AddQueue(t, PageInfo, input);
                }
                // Marks new data and stamps the terminal's last call time, when that object
                // exists, after the item is queued.
                this.HasNewExternalData = true;
                if (this.Terminal != null && this.Terminal.PELNEDOROne != null)
                    this.Terminal.PELNEDOROne.LastCall = DateTime.Now;
            }
            catch (Exception e)
            {
                DataProcessorsBase.DumpError(e);
            }
        }

        public bool WaitforExternalDataReady()
        {
            // Returns false at once when nothing is queued. Otherwise it always returns true once
            // the wait ends.
            if (this.m_ExternalInput == null || this.m_ExternalInput.Count == 0)
                return false;

            int n = 0;
            // Polls every 20 ms while the last receive was under 300 ms ago, at most 15 times. For
            // example, if data arrived 100 ms ago, about 10 sleeps pass before the loop stops.
            while (this.m_ExternalInput.LastReceiveTime.ElapsedMilliseconds < 300 && n++ < 15)
                Thread.Sleep(20);
            return true;
        }

        public bool HasTestData()
        {
            return this.m_ExternalInput != null && this.m_ExternalInput.HasTestData;
        }

        public void InitializeTerminalControl()
        {
            if (this.Terminal == null)
                this.Terminal = new TerminalData();
        }
        public void UpdateTerminalSetting()
        {
            // Ensures Terminal exists, so the parsing below can assign to it.
            this.InitializeTerminalControl();
            if (this.CSLNOneVersion == 0)
                this.Terminal.CSLNONEVersion = -1;  //IC刷卡设备由程序设定
            string ver = "";
            try
            {
                // These fields are reset before parsing, so a setting absent from the XML does not
                // keep a value from an earlier call.
                this.Terminal.NewCSLNOneApp = false;
                this.Terminal.PageTitle = null;
                this.Terminal.VideoFile = null;
                this.Terminal.ImageFile3C = null;
                this.Terminal.AllowUserLogin = true;
                this.Terminal.DepartmentID = 0;
                //by default, 7788 virtual keyboard is available
                if ( this.MasterGroupID == 7788 )
                    this.Terminal.VirtualKeyboard = true;

                XmlDocument doc = new XmlDocument();
                // The settings come as attributes of the XML root element. A null settings holder
                // or malformed XML throws, and the catch below ends parsing silently.
                doc.LoadXml(this.Terminal.PELNEDOROne.TerminalSettings);
                foreach (XmlNode node in doc.DocumentElement.Attributes)
                {
                    if (node.Name == "VER")
                    {
                        ver = node.Value;
                        // Only a value longer than 10 characters is dated. Its first 10 characters
                        // are parsed as a date and compared with fixed cutoffs, newest first, to
                        // set versions 6 down to 2; an older date leaves the version unchanged.
                        if (ver.Length > 10)
                        {
                            DateTime dt = Utils.GetObjectDateTimeValue(ver.Substring(0, 10));
                            if (dt >= DateTime.Parse("2019-09-26"))
                                this.Terminal.CSLNONEVersion = 6;
                            else if (dt >= DateTime.Parse("2019-09-10"))
                                this.Terminal.CSLNONEVersion = 5;
                            else if (dt >= DateTime.Parse("2019-05-23"))
                                this.Terminal.CSLNONEVersion = 4;
                            else if (dt >= DateTime.Parse("2018-10-06"))
                                this.Terminal.CSLNONEVersion = 3;
                            else if (dt >= DateTime.Parse("2017-11-27"))
                                this.Terminal.CSLNONEVersion = 2;
                        }
                        // Any VER attribute, even a short one, marks the client as the new app.
                        this.Terminal.NewCSLNOneApp = true;
                    }
                    else if (node.Name == "UserID")
                        this.Terminal.CSLNOneUserID = Utils.GetObjectIntegerValue(node.Value);
                    else if (node.Name == "MachineCPUId")
                        this.Terminal.MachineID = node.Value;
                    else if (node.Name == "Fingerprint")
                        this.Terminal.Fingerprint = Utils.GetObjectStringBooleanValue(node.Value);
                    else if (node.Name == "RFID")
                        this.Terminal.RFID = Utils.GetObjectStringBooleanValue(node.Value);
                    else if (node.Name == "TerminalMode")
                    {
                        try
                        {
                            // An unrecognized mode name is ignored and the previous TerminalMode
                            // is kept; the other enum attributes below work the same way.
                            this.Terminal.TerminalMode = (TERMINALMODE)Enum.Parse(typeof(TERMINALMODE), node.Value);
                        }
                        catch {}
                    }
                    else if (node.Name == "PassProtected")
                        this.Terminal.PasswordProtected = Utils.GetObjectStringBooleanValue(node.Value);
                    else if (node.Name == "SavePassword")
                        this.Terminal.TerminalAutoLogin = Utils.GetObjectStringBooleanValue(node.Value);
                    else if (node.Name == "VoicePrompts")
                        this.Terminal.VoicePrompts = Utils.GetObjectStringBooleanValue(node.Value);
                    else if (node.Name == "LocationID")
                        this.Terminal.LocationID = Utils.GetObjectIntegerValue(node.Value);
                    else if (node.Name == "PatronInfoReader")
                        this.Terminal.PatronInfoReader = Utils.GetObjectStringBooleanValue(node.Value);
                    else if (node.Name == "LowResolution")
                        this.Terminal.LowResolution = Utils.GetObjectStringBooleanValue(node.Value);
                    else if (node.Name == "WechatUserInfo")
                        this.Terminal.WechatUserInfo = Utils.GetObjectStringBooleanValue(node.Value);
                    else if (node.Name == "PatronCheckinInfo")
                        this.Terminal.PatronCheckinInfo = Utils.GetObjectStringBooleanValue(node.Value);
                    else if (node.Name == "AnnounceMessage")
                        this.Terminal.AnnounceMessage = Utils.GetObjectStringBooleanValue(node.Value);
                    else if (node.Name == "SaveSecurityRecord")
                        this.Terminal.SaveSecurityRecord = Utils.GetObjectStringBooleanValue(node.Value);
                    else if (node.Name == "UncheckoutReport")
                        this.Terminal.UncheckoutReport = Utils.GetObjectStringBooleanValue(node.Value);
                    else if (node.Name == "AllowUserLogin")
                        this.Terminal.AllowUserLogin = Utils.GetObjectStringBooleanValue(node.Value);

                    else if (node.Name == "VirtualKeyboard")
                        this.Terminal.VirtualKeyboard = Utils.GetObjectStringBooleanValue(node.Value);
                    else if ( node.Name == "AsyncWrite" )
                        this.Terminal.AsyncWrite = Utils.GetObjectStringBooleanValue( node.Value );
                    
                    else if (node.Name == "CheckoutMonitor")
                        this.Terminal.CheckoutMonitor = Utils.GetObjectStringBooleanValue(node.Value);
                    else if (node.Name == "PatronMonitor")
                        this.Terminal.PatronMonitor = Utils.GetObjectStringBooleanValue(node.Value);
                    else if (node.Name == "LocationList")
                        this.Terminal.LocationList = Utils.GetIdList(node.Value);
                    else if (node.Name == "Vertical")
                        this.Terminal.Vertical = Utils.GetObjectStringBooleanValue(node.Value);
                    else if (node.Name == "DisplayStyle")
                        this.Terminal.DisplayStyle = Utils.GetObjectIntegerValue(node.Value);
                    else if (node.Name == "PatronNameStyle")
                        this.Terminal.PatronNameStyle = Utils.GetObjectIntegerValue(node.Value);
                    else if (node.Name == "VideoFile")
                        this.Terminal.VideoFile = node.Value;
                    else if (node.Name == "AutoPlayVideo")
                    {
                        // The value is applied only while the current setting is 20. After it
                        // changes to another value, later calls leave it alone.
                        if (this.Terminal.AutoPlayVideo == 20)
                            this.Terminal.AutoPlayVideo = Utils.GetObjectIntegerValue(node.Value);
                    }
                    else if (node.Name == "ImageFile3C")
                        this.Terminal.ImageFile3C = node.Value;
                    else if (node.Name == "QRCodeFile")
                        this.Terminal.QRCodeFile = node.Value;
                    else if (node.Name == "FaceRecognition")
                    {
                        try
                        {
                            this.Terminal.FaceRecognition = (THIRDPARTY)Enum.Parse(typeof(THIRDPARTY), node.Value);
                        }
                        catch { }
                    }
                    else if (node.Name == "RecognitionDevice")
                    {
                        try
                        {
                            this.Terminal.RecognitionDevice = (RECOGNITIONDEVICE)Enum.Parse(typeof(RECOGNITIONDEVICE), node.Value);
                        }
                        catch { }
                    }
                    else if (node.Name == "MainChart")
                    {
                        try
                        {
                            this.Terminal.MainGraphicChart = (MAINCHART)Enum.Parse(typeof(MAINCHART), node.Value);
                        }
                        catch { }
                    }
                    else if (node.Name == "Chart2")
                    {
                        try
                        {
                            this.Terminal.GraphicChart2 = (PIECHART)Enum.Parse(typeof(PIECHART), node.Value);
                        }
                        catch { }
                    }
                    else if (node.Name == "UserAgent")
                    {
                        // An agent value with the checked prefix marks the browser as compatible,
                        // and every reported agent is logged.
                        if (node.Value.StartsWith("Mozilla/5.0"))
                            this.BrowserCompatible = true;
                        Utils.ExternalRequestLog("UpdateTerminalSetting LibraryID: {0}, <font color=blue>【{1}】</font>", this.MasterGroupID, node.Value);
                    }
                    else if (node.Name == "Countdown")
                        this.Terminal.Countdown = Utils.GetObjectIntegerValue(node.Value);
                    else if (node.Name == "PageTitle")
                        this.Terminal.PageTitle = node.Value;
                    else if (node.Name == "DoubleConfirm")
                        this.Terminal.DoubleConfirm = Utils.GetObjectStringBooleanValue(node.Value);
                    else if (node.Name == "ExternalSearch")
                        this.Terminal.ExternalSearch = Utils.GetObjectStringBooleanValue(node.Value);
                    else if (node.Name == "BookBarcode")
                        this.Terminal.BookBarcode = Utils.GetObjectStringBooleanValue(node.Value);
                    else if (node.Name == "AutoScroll")
                        this.Terminal.AutoScroll = Utils.GetObjectIntegerValue(node.Value);
                    else if (node.Name == "Message1")
                        this.Terminal.Message1 = node.Value;
                    else if (node.Name == "Message2")
                        this.Terminal.Message2 = node.Value;
                    else if (node.Name == "Message3")
                        this.Terminal.Message3 = node.Value;
                    else if (node.Name == "Message4")
                        this.Terminal.Message4 = node.Value;
                    else if (node.Name == "借阅排行榜月或年")
                        this.Terminal.借阅排行榜月或年 = node.Value;
                    else if (node.Name == "检索总分馆馆藏数据")
                        this.Terminal.检索总分馆馆藏数据 = Utils.GetObjectStringBooleanValue(node.Value);
                    else if (node.Name == "MessageFontSize")
                        this.Terminal.MessageFontSize = Utils.GetObjectIntegerValue(node.Value);
                    else if (node.Name == "AutoCreateUser")
                        this.Terminal.AutoCreateUser = Utils.GetObjectStringBooleanValue(node.Value);
                    else if (node.Name == "StyleText")
                        this.Terminal.StyleText = node.Value;
                    else if (node.Name == "DisablePrinting")
                        this.Terminal.DisablePrinting = Utils.GetObjectStringBooleanValue(node.Value);
                    else if (node.Name == "ScreenHeight")
                    {
                        // Only a positive height replaces the current ScreenHeight.
                        if (Utils.GetObjectIntegerValue(node.Value) > 0)
                            this.Terminal.ScreenHeight = Utils.GetObjectIntegerValue(node.Value);
                    }
                    else if (node.Name == "DeviceLabel")
                        this.Terminal.DeviceLabel = node.Value;
                    else if (node.Name == "DepartmentID")
                        this.Terminal.DepartmentID = Utils.GetObjectIntegerValue(node.Value);
                }
                // A countdown under 30 becomes 90. This step is skipped if parsing threw earlier.
                if (this.Terminal.Countdown < 30)
                    this.Terminal.Countdown = 90;  //default 90
            }
            catch (System.Exception) {}
            
            // Logs the resulting settings whether or not parsing succeeded. ver is empty when no
            // VER attribute was read.
            Utils.ExternalRequestLog("<font color=blue>TERMINALSETTING</font> LibraryId:{0}, Ver:{1}, NewCSLNOneApp:{2}, CSLNONEVersion:{3}, LowResolution:{4}, VoicePrompts:{5}, TerminalAutoLogin:{6}, TestMode:{7}, PasswordProtected:{8}, DisplayStyle:{9}, AllowUserLogin:{10} ", this.MasterGroupID, ver, Terminal.NewCSLNOneApp, CSLNOneVersion, Terminal.LowResolution, Terminal.VoicePrompts, Terminal.TerminalAutoLogin, Terminal.TestMode, Terminal.PasswordProtected, Terminal.DisplayStyle, Terminal.AllowUserLogin);
        }

    }

}
