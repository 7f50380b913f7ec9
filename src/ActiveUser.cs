/*
 * Keeps a process-wide cache of per-visitor session data and runs queued work on a fixed set of
 * worker threads. ActiveUserConnections maps a string key to UserSessionData. The key is either
 * the "UserSessionId" cookie or the ASP.NET session id. Each UserSessionData yields
 * UserSessionBase entries, which the search, count, IP and messaging helpers enumerate through
 * GetAllUsers. AsynchronousRequest wraps one delegate of several shapes. AsyncThreadBase queues
 * these requests under a lock and lets its worker threads drain them. AsyncThreadMonitor remembers
 * the requests it started and polls their Completed flags to throttle or wait.
 */
using System;
using System.Web;
using System.Web.SessionState;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Text;
using System.Threading;

using System.Diagnostics;
namespace MelraBex
{
    /// <summary>
    /// Singleton cache of UserSessionData keyed by string; the base container is given the name
    /// "UserConnection".
    /// </summary>
    public class ActiveUserConnections : GlobalCacheContainer<String, UserSessionData>
    {
        /// <summary>
        /// All callers share the one instance held in _instance, which is created when the type is
        /// initialised.
        /// </summary>
        public static ActiveUserConnections Cache { get { return _instance; } }
        private static readonly ActiveUserConnections _instance = new ActiveUserConnections();
        /// <summary>
        /// Diagnostic tallies; the end and close counters are bumped with Interlocked in
        /// IISSessionEnd so concurrent session-end events don't lose counts.
        /// </summary>
        public int IISSessionStartCount = 0;
        public int IISSessionEndCounr = 0;
        public int CloseUserSessionByID = 0;
        public int CloseUserSessionByCookie = 0;

        /// <summary>
        /// IP address to notes; AddRestrictionIPAddr adds to it, ResetBlockIPAddress empties it and
        /// CleanSessionByIPAddress removes one entry.
        /// </summary>
        public Dictionary<string, string> m_RestrictionIPAddr;
        public ActiveUserConnections() : base("UserConnection") { m_RestrictionIPAddr = new Dictionary<string, string>(); }
        
        /// <summary>
        /// Lazy view over GetAllUsers; every LINQ query below walks the whole cache again when it
        /// runs.
        /// </summary>
        public IEnumerable<UserSessionBase> ActiveUsers { get { return GetAllUsers(); } }

        /// <summary>
        /// Comes from UserSessionData's static add/delete counters, not from the cache contents;
        /// for example, 120 adds and 95 deletes give 25.
        /// </summary>
        public int ActiveUserCount { get { return UserSessionData.UserSessionAddCount - UserSessionData.UserSessionDelCount;} }

        public int GetLiveSessionCount()
        {
            // Adds up every entry's SessionCount, then subtracts one for each entry that has any
            // sessions, so only sessions beyond the first per entry count; counts 3, 1 and 0 give
            // 4 - 2 = 2.
            return Container.Values.Sum(x => x.SessionCount) - Container.Values.Count(x => x.SessionCount > 0);

        }

        /// <summary>
        /// Prefers the permanent cookie key and falls back to the ASP.NET session id. With no
        /// current HttpContext, GetUserCookie returns "" and only the id path runs.
        /// </summary>
        public void IISSessionEnd(String SessionID)
        {
            Interlocked.Increment(ref IISSessionEndCounr);
            UserSessionData CacheData = null;
            String UserCookie = GetUserCookie("UserSessionId");

            if (!String.IsNullOrEmpty(UserCookie))
            {
                CacheData = GetExistingCacheObject(UserCookie);
                if (CacheData != null)  //Close From permanent session.
                {
                    Interlocked.Increment(ref CloseUserSessionByCookie);
                    CloseUserSession(CacheData);
                    // Returning here keeps the cookie and id counters exclusive, so one end event
                    // closes one entry.
                    return;
                }
            }
            CacheData = GetExistingCacheObject(SessionID);

            if (CacheData == null) return;
            Interlocked.Increment(ref CloseUserSessionByID);
            CloseUserSession(CacheData);
        }

        /// <summary>
        /// Looks up without creating, so an unknown key does nothing.
        /// </summary>
        public void CloseUserSession(String key)
        {
            UserSessionData CacheData = GetExistingCacheObject(key);
            if (CacheData == null) return;
            CloseUserSession(CacheData);
        }

        /// <summary>
        /// The entry's session is cleared before the base class removes the key, while it can still
        /// be looked up.
        /// </summary>
        public override void RemoveCache(string key)
        {
            CloseUserSession(key);
            base.RemoveCache(key);
        }


        /// <summary>
        /// A null argument is ignored, and any exception from ClearUserSession is swallowed so
        /// callers such as RemoveCache carry on.
        /// </summary>
        public void CloseUserSession(UserSessionData objWebUserSession)
        {
            try
            {
                if (objWebUserSession != null )
                {
                    objWebUserSession.ClearUserSession();
                }
            }
            catch (Exception) { }
        }

        #region Static Function
        /// <summary>
        /// Reads the request's "FolderName" item in lower case. If the item is missing, or reading
        /// it throws (for example with no HttpContext), it returns the portal domain name.
        /// </summary>
        public static String GetCurrentFolderName(System.Web.UI.Page _page)
        {
            try
            {
                if (HttpContext.Current.Items["FolderName"] == null) return ActiveUserList.m_Application.m_PortalDomainName;
                return HttpContext.Current.Items["FolderName"].ToString().ToLower();
            }
            catch (Exception) { return ActiveUserList.m_Application.m_PortalDomainName; }
        }

        /// <summary>
        /// Returns "" for a missing cookie or any error. A value longer than 40 characters that has
        /// a single or double quote after its first character is logged through SaveIlegalRequests
        /// and returned as "". A 40-character value with quotes passes unchanged.
        /// </summary>
        public static String GetUserCookie(System.Web.UI.Page _page, String CookieName)
        {
            try
            {
                HttpCookie ck = _page.Request.Cookies[CookieName];
                if (ck!=null && ck.Value != null)
                {
                    String CookieValue = ck.Value;
                    if (CookieValue.Length > 40 && CookieValue.IndexOfAny(new char[] { '\"', '\''}) > 0)
                    {
                        //Attempts of sql injection
                        DataProcessorsBase.SaveIlegalRequests("Cookies:" +CookieValue, "", "");
                        return "";
                    }
                    return CookieValue;
                }
            }
            catch (Exception) { }
            return "";
        }

        /// <summary>
        /// Same cookie screening as the page overload, but it reads HttpContext.Current and returns
        /// "" when there is no current context or request.
        /// </summary>
        public static String GetUserCookie(String CookieName) //For Page method call only.
        {
            try
            {
                if (HttpContext.Current == null || HttpContext.Current.Request == null )
                    return "";

                HttpCookie ck = HttpContext.Current.Request.Cookies[CookieName];

                if (ck != null && ck.Value != null)
                {
                    String CookieValue = ck.Value;
                    if (CookieValue.Length > 40 && CookieValue.IndexOfAny(new char[] {'\"', '\'' }) > 0)
                    {
                        //Attempts of sql injection
                        DataProcessorsBase.SaveIlegalRequests("Cookies:" + CookieValue, "", "");
                        return "";
                    }
                    return CookieValue;
                }
            }
            catch (Exception) { }
            return "";
        }

        /// <summary>
        /// An empty value expires the cookie yesterday so the browser drops it. Otherwise it
        /// expires at midnight two days after today, leaving 24 to 48 hours depending on the time
        /// it is set.
        /// </summary>
        public static void SetCookies(System.Web.UI.Page _page, String name, String val)
        {
            HttpResponse objResponse = _page.Response;
            objResponse.Cookies.Add(new HttpCookie(name, val));

            if (String.IsNullOrEmpty(val))
            {
                objResponse.Cookies[name].Expires = DateTime.Today.AddDays(-1);
            }
            else
            {
                objResponse.Cookies[name].Expires = DateTime.Today.AddDays(2);
            }
        }

        /// <summary>
        /// With permanent sessions on, the cookie key wins. When the cookie is absent, the ASP.NET
        /// id is used and written back as the cookie, so later requests keep that key even after
        /// the ASP.NET session changes.
        /// </summary>
        public static String GetUserSessionID(System.Web.UI.Page _page)
        {
            if (ActiveUserList.SYSFLAG_PERMANENTSESSION)
            {
                String SessionID = GetUserCookie(_page, "UserSessionId");
                if (String.IsNullOrEmpty(SessionID))
                {
                    SessionID = HttpContext.Current.Session.SessionID;
                    SetCookies(_page, "UserSessionId", SessionID);
                }
                return SessionID;
            }
            return HttpContext.Current.Session.SessionID;
        }
        
        public static UserSessionBase GetCurrentUserSession(System.Web.UI.Page _page)
        {
            String SubFolder = GetCurrentFolderName(_page);
            return GetCurrentUserSession(_page, SubFolder);
        }

        /// <summary>
        /// A WebPageLib page already holds its session data; other pages go through the cache using
        /// GetUserSessionID. Any exception, including a null session object, yields null.
        /// </summary>
        public static UserSessionBase GetCurrentUserSession(System.Web.UI.Page _page, String SubFolder)
        {
            try
            {
                UserSessionData WebUserSession ;
                            
                if (_page is WebPageLib)
                    WebUserSession = ((WebPageLib)_page).m_WebUserSession;
                else
                    WebUserSession = ActiveUserConnections.Cache.CreateCacheObject(GetUserSessionID(_page));

                return WebUserSession.GetUserSession(SubFolder);
            }
            catch (Exception) { }
            return null;
        }

        #endregion

        /// <summary>
        /// Reloads the cache from the UserSessionData table, keeping rows whose stored expiry is
        /// not yet past. A failure is dumped, and rows added before it stay cached.
        /// </summary>
        public void BuildUserSessionDataList()
        {
            try
            {
                PerformanceTimer objTimer = new PerformanceTimer();
                using (BzObject objBzList = new BzObject())
                {
                    // DateTime.Now goes into the SQL text through String.Format, so the literal
                    // uses the current culture's date format.
                    String strSql = String.Format("SELECT * FROM UserSessionData WITH(NOLOCK)  WHERE ExpiresTime>='{0}'", DateTime.Now);
                    objBzList.OpenQuery(strSql, 0);

                    foreach (FormDataList objRow in objBzList)  
                    {
                        UserSessionData WebSession = new UserSessionData(objBzList.ValueString("SessionID"));
                        WebSession.IPAddress = objBzList.ValueString("IPAddress");
                        WebSession.MasterGroupID = objBzList.ValueInt("GroupID");
                        WebSession.MasterUserID = objBzList.ValueInt("UserID");
                        WebSession.TypeID = objBzList.ValueInt("TypeID");
                        WebSession.Status = objBzList.ValueInt("Status");
                        // Cached expiry is the stored value plus two hours; a stored 10:00 becomes
                        // 12:00.
                        WebSession.ExpiresTime = objBzList.ValueDateTime("ExpiresTime").AddHours(2);

                        // Status 99 is stored as 0 with the m_Dev flag set.
                        if (WebSession.Status == 99)
                        {
                            WebSession.Status = 0;
                            WebSession.m_Dev = true;
                        }
                        WebSession.SessionUserData = FormDataList.CreateFromXml(objBzList.ValueString("UserData"));

                        AddCache(WebSession);
                    }
                }

                // Logs the timer's values once every row has been added.
                RuntimeInfoWriter.RuntimeReport("BuildActivedUserSessionList Total Loaded: {0}, TimeSpan: {1} ", objTimer.Progress, objTimer.ToString());
            }
            catch (Exception ex) { DataProcessorsBase.DumpError(ex); }
        }


        #region Counting Session Count

       

        /// <summary>
        /// Linear scan over every live session; null when no ACCESSID matches.
        /// </summary>
        public UserSessionBase GetAccessUserInfo(int id) { return Cache.ActiveUsers.Where(s => s.ACCESSID == id).FirstOrDefault(); ; }

        public List<UserSessionBase> SearchActiveUserList(String ipaddr)
        {
            // Exact string match on the address, with no wildcard or prefix handling.
            return Cache.ActiveUsers.Where(s => s.m_IPAddress == ipaddr).ToList();
        }

        public List<UserSessionBase> SearchActiveUserList(String ipaddr, int userrecid)
        {
            return Cache.ActiveUsers.Where(s => s.m_IPAddress == ipaddr && s.m_USERID == userrecid).ToList();
        }

       
        public List<UserSessionBase> GetGroupUserList(int groupid)
        {
            return Cache.ActiveUsers.Where(s => s.GroupID == groupid).ToList();
        }

        //Return Last User Instance
        public UserSessionBase GetActiveUserInfo(int id)
        {
            // Of the user's sessions, takes the one with the latest m_Live.Time; null when the
            // user has none.
            return Cache.ActiveUsers.Where(s => s.USERID == id).OrderByDescending(s=>s.m_Live.Time).FirstOrDefault();
        }

        /// <summary>
        /// Counts sessions, not distinct users; one user on two sessions counts 2.
        /// </summary>
        public Int32 UserInstanceCount(int userid)
        {
            return Cache.ActiveUsers.Where(s => s.USERID == userid).Count();
        }

        public Int32 LibraryUserInstanceCount(int groupid)
        {
            return Cache.ActiveUsers.Where(s => s.GroupID == groupid).Count();
        }

        /// <summary>
        /// Clears Denied on every cached entry and empties the whole restriction dictionary.
        /// </summary>
        public void ResetBlockIPAddress(String ipaddr)
        {
            foreach (UserSessionData o in this)
            {
                o.Denied = false; //Reset all blok IP
            }
            m_RestrictionIPAddr.Clear();
        }

        /// <summary>
        /// Stars are stripped first, so "10.0.*" becomes "10.0." and matches any stored address
        /// containing that text. Matches are undenied, cleared and given an expiry
        /// MinUserSessionTimeout minutes from now. Errors such as a null address are swallowed.
        /// </summary>
        public void CleanSessionByIPAddress(String ipaddr)
        {
            try
            {
                ipaddr = ipaddr.Replace("*", "");
                foreach (UserSessionData o in this)
                {
                    if (o.IPAddress.Contains(ipaddr))
                    {
                        o.Denied = false;
                        o.ClearUserSession();
                        o.ExpiresTime = DateTime.Now.AddMinutes(UserSessionData.MinUserSessionTimeout);
                    }
                }

                // The restriction entry is looked up under the address after the stars are
                // stripped.
                if (m_RestrictionIPAddr.ContainsKey(ipaddr))
                {
                    m_RestrictionIPAddr.Remove(ipaddr);
                }
            }
            catch (Exception) { }
        }

        #endregion

        /// <summary>
        /// Counts sessions from exactly this address whose page count is below pages. A session
        /// with more than 10 pages resets the count to 1. With pages = 5 and page counts 2, 3, 12,
        /// 1 the count runs 1, 2, 1, 2 and returns 2. lastUser is the last matching session seen.
        /// </summary>
        public Int32 GetIPSessionCount(String ipaddr, Int32 pages, out UserSessionBase lastUser)
        {
            lastUser = null;
            Int32 nCountByIPAddress = 0;

            try
            {
                if (ipaddr.Length < 7 || ipaddr == "0.0.0.0") { return nCountByIPAddress; }

                foreach (var objUserSession in GetAllUsers())
                {
                    if (objUserSession == null || objUserSession.m_IPAddress == "0.0.0.0" || objUserSession.m_IPAddress != ipaddr) continue;

                    if (objUserSession.m_PagesCount < pages)
                    {
                        nCountByIPAddress++;
                    }
                    else if (objUserSession.m_PagesCount > 10)
                    {
                        nCountByIPAddress = 1;
                    }
                    lastUser = objUserSession;
                }
            }
            catch (Exception) { }
            return nCountByIPAddress;
        }

        //Broadcast to other clients
        public void SendPrivateMessage(UserSessionBase m_CurrentUser, String message, int type, int count)
        {
            // Sends to every session except those sharing the sender's ACCESSID. m_CurrentUser
            // must be non-null because nothing here catches the exception.
            foreach (var objUserSession in GetAllUsers())
            {
                if (objUserSession == null || objUserSession.ACCESSID == m_CurrentUser.ACCESSID) continue;
                objUserSession.SendPrivateMessage(message, type, count);
            }
        }

        public void ReleaseUnuseObjects(ProcessTracker Tracker)
        {
        }
       

        /// <summary>
        /// Zeroes every session's page count, which restarts the tallies GetIPSessionCount relies
        /// on.
        /// </summary>
        public void ResetAllUser()
        {
            try
            {
                foreach (var objUserSession in GetAllUsers() )
                {
                    if (objUserSession != null)
                        objUserSession.m_PagesCount = 0;
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Deferred iterator over the cache. Entries that are null or have SessionCount 0 are
        /// skipped without being enumerated, and null sessions are never yielded.
        /// </summary>
        public IEnumerable<UserSessionBase> GetAllUsers()
        {
            foreach (var objData in CacheList)
            {
                if (objData == null || objData.SessionCount == 0) continue;

                foreach (var objUserSession in objData)
                {
                    if (objUserSession != null)
                        yield return objUserSession;
                }
            }
        }


        /// <summary>
        /// Only the first registration of an address logs an access-control event and stores notes;
        /// repeats keep the original notes.
        /// </summary>
        public void AddRestrictionIPAddr(String ipaddr, String Notes)
        {
            if (!m_RestrictionIPAddr.ContainsKey(ipaddr))
            {
                ActiveUserList.m_Application.CreateRuntimeEvent(EVENTCATEGORY.EVENTACCESSCTRL, "AddRestrictionIPAddr", 0, ipaddr, Notes);
                m_RestrictionIPAddr.Add(ipaddr, Notes);
            }
        }


        #region CurrentUSER

        /// <summary>
        /// Instance twin of the static GetCurrentFolderName, with the same fallback to the portal
        /// domain name.
        /// </summary>
        public String GetCurrentFolderName()
        {
            try
            {
                if (HttpContext.Current.Items["FolderName"] == null) return ActiveUserList.m_Application.m_PortalDomainName;
                return HttpContext.Current.Items["FolderName"].ToString().ToLower();
            }
            catch (Exception) { return ActiveUserList.m_Application.m_PortalDomainName; }
        }

        /// <summary>
        /// Picks the key the same way GetUserSessionID does but never writes the cookie back. It
        /// returns null with no request, or on any exception such as missing session state.
        /// </summary>
        public UserSessionBase GetCurrentUserUserSession()
        {
            try
            {
                if (HttpContext.Current == null || HttpContext.Current.Request == null)
                    return null;

                HttpRequest objRequest = HttpContext.Current.Request;
                String SessionID;
                if (ActiveUserList.SYSFLAG_PERMANENTSESSION)
                {
                    SessionID = GetUserCookie("UserSessionId");
                    if (String.IsNullOrEmpty(SessionID))
                    {
                        SessionID = HttpContext.Current.Session.SessionID;
                    }
                }
                else
                {
                    SessionID = HttpContext.Current.Session.SessionID;
                }
                // Gets or creates the cache entry for this key, so a first request from a visitor
                // adds one.
                UserSessionData WebSession = CreateCacheObject(SessionID);
                String FolderName = GetCurrentFolderName();
                UserSessionBase objSession = WebSession.GetUserSession(FolderName);

                RequestHistory.RuntimeLogging("GetCurrentUserUserSession FolderName:{0}", FolderName);
                return objSession;
            }
            catch (Exception) { }
            return null;

        }


        #endregion



    }

    /// <summary>
    /// One unit of queued work: each constructor sets exactly one delegate shape, plus the tracker
    /// and parameter that shape needs, and stamps CreateTime.
    /// </summary>
    public class AsynchronousRequest
    {
        public DateTime CreateTime { get; set; }
        public TimeSpan TimeSpan { get; set; }

        public AsynchronousMethod AsyncThread { get; set; }
        public AsynchronousParameterizedMethod AsyncParameterizedThread { get; set; }
        public BackgroundProcessMethod BackgroudMethod { get; set; }
        public BackgroundProcessParameterizedMethod BackgroundParameterizedMethod { get; set; }
        public BackgroundProcessMethodWithThreadInfo BackgroudMethodWithThreadInfo { get; set; }
        public BackgroundProcessParameterizedMethodWithThreadInfo BackgroundParameterizedMethodWithThreadInfo { get; set; }


        public ProcessTracker Tracker { get; set; }
        public ProcessTimeSpan ProcessElapsed { get; set; }
        public WorkThreadInfo WordThread {get; set;}

        public Object Paramete { get; set; }
        public bool Completed { get; set; }

        /// <summary>
        /// TimeSpan covers creation to completion, so time waiting in the queue counts; queued at
        /// 10:00:00 and finished at 10:00:03 gives 3 seconds.
        /// </summary>
        public void SetProcessCompleted()
        {
            Completed = true;
            TimeSpan = (DateTime.Now - CreateTime);
        }


        public AsynchronousRequest(AsynchronousMethod method) { CreateTime = DateTime.Now; AsyncThread = method; }
        public AsynchronousRequest(Object paramete, AsynchronousParameterizedMethod method) { CreateTime = DateTime.Now; AsyncParameterizedThread = method; Paramete = paramete; }
        public AsynchronousRequest(ProcessTracker Tracker, BackgroundProcessMethod method) { CreateTime = DateTime.Now; BackgroudMethod = method; this.Tracker = Tracker; }
        public AsynchronousRequest(ProcessTracker Tracker, BackgroundProcessMethodWithThreadInfo method) { CreateTime = DateTime.Now; BackgroudMethodWithThreadInfo = method; this.Tracker = Tracker;}
        public AsynchronousRequest(ProcessTracker Tracker, Object paramete, BackgroundProcessParameterizedMethod method) { CreateTime = DateTime.Now; BackgroundParameterizedMethod = method; this.Tracker = Tracker; Paramete = paramete; }
        public AsynchronousRequest(ProcessTracker Tracker, Object paramete, BackgroundProcessParameterizedMethodWithThreadInfo method) { CreateTime = DateTime.Now; BackgroundParameterizedMethodWithThreadInfo = method; this.Tracker = Tracker; Paramete = paramete; }

        /// <summary>
        /// Live age measured from creation, usable while the request is still pending.
        /// </summary>
        public TimeSpan Elapsed { get { return DateTime.Now - CreateTime; } }

        /// <summary>
        /// Runs on a worker thread, and the delegate checks go in a fixed order. The global thread
        /// counter goes up before the call and down after it, even when the delegate throws. A
        /// missing tracker is replaced by a new "WorkThread" tracker, which is handed to the thread
        /// info.
        /// </summary>
        public void ExecuteParallelThread(WorkThreadInfo objThread)
        {
            WordThread = objThread;
            Interlocked.Increment(ref WorkThreadInfo.ProcessThreadCounter);
            if (Tracker == null) { Tracker = new ProcessTracker("WorkThread"); }
            objThread.Tracker = Tracker;
            objThread.ProcessStart = DateTime.Now;
            objThread.ProcessTotal = 0;
            objThread.ProcesedCount = 0;
            
            try
            {
                if (BackgroudMethod != null)
                {
                    // The method name, with angle brackets turned into underscores, is stored as
                    // the thread's runtime info.
                    objThread.RuntimeInfo = BackgroudMethod.Method.Name.Replace("<", "_").Replace(">", "_");
                    BackgroudMethod(Tracker);
                }
                else if (BackgroundParameterizedMethod != null)
                {
                    objThread.RuntimeInfo = BackgroundParameterizedMethod.Method.Name.Replace("<", "_").Replace(">", "_");
                    BackgroundParameterizedMethod(Tracker, Paramete);
                }
                else if (BackgroudMethodWithThreadInfo != null)
                {
                    objThread.RuntimeInfo = BackgroudMethodWithThreadInfo.Method.Name.Replace("<", "_").Replace(">", "_");
                    BackgroudMethodWithThreadInfo(objThread);
                }
                else if (BackgroundParameterizedMethodWithThreadInfo != null)
                {
                    objThread.RuntimeInfo = BackgroundParameterizedMethodWithThreadInfo.Method.Name.Replace("<", "_").Replace(">", "_");
                    BackgroundParameterizedMethodWithThreadInfo(objThread, Paramete);
                }
                else if (AsyncParameterizedThread != null)
                {
                    objThread.RuntimeInfo = AsyncParameterizedThread.Method.Name.Replace("<", "_").Replace(">", "_");
                    AsyncParameterizedThread(Paramete);
                }
                else
                {
                    // Reached when no other delegate is set; if AsyncThread is null too, the
                    // exception is swallowed by the catch below.
                    objThread.RuntimeInfo = AsyncThread.Method.Name.Replace("<", "_").Replace(">", "_"); 
                    AsyncThread();
                }
            }
            catch (Exception) { }
            // Sits after the catch so the counter stays balanced whatever the delegate does.
            Interlocked.Decrement(ref WorkThreadInfo.ProcessThreadCounter);

            WordThread = null;
        }

        /// <summary>
        /// Empty unless a worker is running this request, because WordThread is cleared when
        /// execution ends.
        /// </summary>
        public String ProgressMessage
        {
            get
            {
                try
                {
                    if (WordThread != null)
                        return WordThread.ProgressMessage;
                }
                catch (Exception) { }
                return "";
            }
        }
    }

    /// <summary>
    /// AsyncRequestQueue
    /// </summary>
    [DebuggerDisplay("Count={RequestQueue.Count}")]
    public abstract class AsyncThreadBase
    {
        /// <summary>
        /// Number of workers currently in their busy, queue-draining phase; IsCompleted treats zero
        /// as idle.
        /// </summary>
        public Int32 TotalInProcess;
        public Int32 RequestCount;
        public DateTime StartTime;

        /// <summary>
        /// Reads the queue count without taking the lock, so it is a snapshot.
        /// </summary>
        public Int32 PendingRequest {get {return RequestQueue.Count;} }
        private Queue<AsynchronousRequest> RequestQueue = new Queue<AsynchronousRequest>();
        private List<WorkThreadInfo> WorkThreadPool = new List<WorkThreadInfo>();
        /// <summary>
        /// Manual-reset event: Set wakes every waiting worker, and each worker resets it before
        /// waiting again.
        /// </summary>
        private System.Threading.EventWaitHandle WorkThreadWaitHandles;
        private int NumWorkThreadsInPool;
        
        /// <summary>
        /// Our constructor which spawns the worker threads
        /// </summary>
        public AsyncThreadBase(int numThread)
        {
            StartTime = DateTime.Now;
            NumWorkThreadsInPool = numThread;

            // create the signal objects
            WorkThreadWaitHandles = new EventWaitHandle(false, EventResetMode.ManualReset);

            // spawn the threads
            for (int i = 0; i < NumWorkThreadsInPool; i++)
            {
                // Threads created this way are foreground threads, so they keep the process alive
                // until ShutdownService makes them exit.
                Thread oThread = new Thread(WorkProcessorThread);
                // The name is "AsyncPool " plus the thread's hash code; GetThreadPool finds
                // workers by this name.
                oThread.Name = "AsyncPool " + oThread.GetHashCode().ToString();

                //Create Runtime performance.
                WorkThreadInfo objThread = new WorkThreadInfo(oThread.Name);
                objThread.WordThread = oThread;
                WorkThreadPool.Add(objThread);
                // The thread info is passed as the start argument and becomes this worker's own
                // state object.
                oThread.Start(objThread);            
            }
        }

        /// <summary>
        /// This function is invoked as a separate thread.
        /// It watches the 'requestqueue' and then processes
        /// the requests 1 by 1.
        /// </summary>
        private void WorkProcessorThread(object obj)
        {
            WorkThreadInfo objThread  = (WorkThreadInfo)obj;
            
            // Keep looping forever processing work as it arrives
            while (!WorkThreadInfo.ShutdownService)
            {
                // Marks the worker busy before draining, so IsCompleted sees a non-zero total
                // while work may still be dequeued.
                objThread.Status = THREADSTATUS.Busy; Interlocked.Increment(ref TotalInProcess);
                try
                {
                    // The count is first read without the lock. The re-check under the lock stops
                    // Dequeue from throwing when another worker took the last item.
                    while (RequestQueue.Count > 0)
                    {

                        AsynchronousRequest request;
                        lock (RequestQueue)
                        {
                            if (RequestQueue.Count==0) break;
                            request = RequestQueue.Dequeue();
                        }

                        if (request != null)
                        {
                            request.ExecuteParallelThread(objThread);

                            // Drops the delegate and parameter references once done, then stamps
                            // completion, which callers polling Completed wait for.
                            request.AsyncThread = null;
                            request.AsyncParameterizedThread = null;
                            request.Paramete = null;
                            request.SetProcessCompleted();

                            // Records the request's full time, including its queue wait, in the
                            // worker's measurements.
                            objThread.AddMeasureVolume(request.TimeSpan.TotalMilliseconds);
                        }
                    }
                }
                catch (Exception) { }

                Interlocked.Decrement(ref TotalInProcess);
                objThread.Status = THREADSTATUS.Idle;
                if (WorkThreadInfo.ShutdownService) break;
                
                // The 5000 ms timeout makes an idle worker recheck the queue at least every five
                // seconds, even without a signal.
                WorkThreadWaitHandles.Reset();
                WorkThreadWaitHandles.WaitOne(5000);
            }
            objThread.Status = THREADSTATUS.Ended;
        }
        
        /// <summary>
        /// Enqueues and counts under the lock, then signals outside it so sleeping workers wake and
        /// drain.
        /// </summary>
        public void AddRequestObject(AsynchronousRequest request)
        {
            lock (RequestQueue)
            {
                RequestQueue.Enqueue(request); RequestCount++;
            }
            WorkThreadWaitHandles.Set();// tell threadpool to wake up and process request in queue.
        }

        /// <summary>
        /// Polls every 500 ms and always sleeps at least once; it returns once no worker is in its
        /// busy phase.
        /// </summary>
        public void WaitForCompleted()
        {
            do {Thread.Sleep(500);  } while (!IsCompleted());
        }

        public Boolean IsCompleted()
        {
            return (TotalInProcess == 0);
        }

        /// <summary>
        /// Accepts a full thread name or just the suffix; "12345" is looked up as "AsyncPool
        /// 12345". Null if no worker has that name.
        /// </summary>
        public WorkThreadInfo GetThreadPool(String ThreadPoolId)
        {
            String ThreadName;
            if (!ThreadPoolId.StartsWith("AsyncPool"))
            {
                ThreadName = "AsyncPool " + ThreadPoolId.ToString(); ;
            }
            else
            {
                ThreadName = ThreadPoolId;
            }

            foreach (WorkThreadInfo o in WorkThreadPool)
            {
                if (o.ThreadName == ThreadName) { return o; }
            }
         

            return null;
        }

        /// <summary>
        /// Root element carries the pool size, queue length, start time, uptime and counters; each
        /// worker then appends its own element. An exception leaves whatever text was built so far.
        /// </summary>
        public String ThreadPoolInfoXML
        {
            get
            {
                StringBuilder objBuilder = new StringBuilder();
                try
                {
                    objBuilder.AppendFormat("<WorkThreadPool Size=\"{0}\" RequestQueue=\"{1}\" StartTime=\"{2}\" Elapsed=\"{3}\" RequestCount=\"{4}\" TotalInProcess=\"{5}\" >",
                        WorkThreadPool.Count, RequestQueue.Count , StartTime ,(DateTime.Now - StartTime).ToString(),  RequestCount, TotalInProcess);

                    foreach(WorkThreadInfo oThread in WorkThreadPool)
                    {
                        oThread.BuildRuntimeInfo(objBuilder);
                    }
                    
                    objBuilder.Append("</WorkThreadPool>");

                }
                catch (Exception) { }
                return objBuilder.ToString();
            }
        }

        public String ThreadPoolInfo
        {
            get
            {
                // After formatting, the ◢ and ◣ characters are turned into < and >.
                return Utils.FormatXML(ThreadPoolInfoXML).Replace("◢", "<").Replace("◣", ">");
            }
        }

        #region AddAsynchronousRequest

        /// <summary>
        /// Every overload wraps the delegate, enqueues it at once and returns the request, so the
        /// caller can poll Completed or Elapsed.
        /// </summary>
        public AsynchronousRequest AddAsynchronousRequest(AsynchronousMethod AsynMethod)
        {
            AsynchronousRequest request = new AsynchronousRequest(AsynMethod);
            AddRequestObject(request);
            return request;
        }

        public AsynchronousRequest AddAsynchronousRequest(Object Paramete, AsynchronousParameterizedMethod AsynMethod)
        {
            AsynchronousRequest request = new AsynchronousRequest(Paramete, AsynMethod);
            AddRequestObject(request);
            return request;
        }

        public AsynchronousRequest AddAsynchronousRequest(String Title, ProcessTracker Tracker, BackgroundProcessMethod AsynMethod)
        {
            AsynchronousRequest request = new AsynchronousRequest(Tracker, AsynMethod);
            // Titled overloads attach a ProcessTimeSpan, which AsyncThreadMonitor.ReporCompleted
            // later logs.
            request.ProcessElapsed = new ProcessTimeSpan(Title); 
            AddRequestObject(request);
            return request;
        }
        public AsynchronousRequest AddAsynchronousRequest(String Title, ProcessTracker Tracker, BackgroundProcessMethodWithThreadInfo AsynMethod)
        {
            AsynchronousRequest request = new AsynchronousRequest(Tracker, AsynMethod);
            request.ProcessElapsed = new ProcessTimeSpan(Title);
            AddRequestObject(request);
            return request;
        }
        public AsynchronousRequest AddAsynchronousRequest(ProcessTracker Tracker, BackgroundProcessMethod AsynMethod)
        {

            AsynchronousRequest request = new AsynchronousRequest(Tracker, AsynMethod);
            AddRequestObject(request);
            return request;
        }
        public AsynchronousRequest AddAsynchronousRequest(ProcessTracker Tracker, BackgroundProcessMethodWithThreadInfo AsynMethod)
        {

            AsynchronousRequest request = new AsynchronousRequest(Tracker, AsynMethod);
            AddRequestObject(request);
            return request;
        }

        public AsynchronousRequest AddAsynchronousRequest(ProcessTracker Tracker, Object Paramete, BackgroundProcessParameterizedMethod AsynMethod)
        {

            AsynchronousRequest request = new AsynchronousRequest(Tracker,Paramete,  AsynMethod);
            AddRequestObject(request);
            return request;
        }


        #endregion
    }

    [DebuggerDisplay("Count={RequestQueue.Count}")]
    public class AsyncThreadMonitor
    {
        public int Count { get { return RequestQueue.Count; } }
        public List<AsynchronousRequest> RequestQueue = new List<AsynchronousRequest>();
        public void Clear()
        {
            RequestQueue.Clear();
        }
        #region AddAsynchronousRequest

        /// <summary>
        /// Each overload forwards to AsyncThreadQueue and records the returned request for the wait
        /// and throttle helpers.
        /// </summary>
        public void StartAsynchronousMethod(AsynchronousMethod AsynMethod)
        {
            AsynchronousRequest request = AsyncThreadQueue.StartAsynchronousMethod(AsynMethod);
            RequestQueue.Add(request);
        }

        public void StartAsynchronousMethod(Object Paramete, AsynchronousParameterizedMethod AsynMethod)
        {
            AsynchronousRequest request = AsyncThreadQueue.StartAsynchronousMethod(Paramete, AsynMethod);
            RequestQueue.Add(request);
        }
      

        public void StartAsynchronousMethod(String Title, ProcessTracker Tracker, BackgroundProcessMethod threadDelegate)
        {
            AsynchronousRequest request = AsyncThreadQueue.StartAsynchronousMethod(Title, Tracker, threadDelegate);
            RequestQueue.Add(request);
        }

        public void StartAsynchronousMethod(String Title, ProcessTracker Tracker, BackgroundProcessMethodWithThreadInfo threadDelegate)
        {
            AsynchronousRequest request = AsyncThreadQueue.StartAsynchronousMethod(Title, Tracker, threadDelegate);
            RequestQueue.Add(request);
        }

        public void StartAsynchronousMethod(ProcessTracker Tracker, BackgroundProcessMethod threadDelegate)
        {
            AsynchronousRequest request = AsyncThreadQueue.StartAsynchronousMethod(Tracker, threadDelegate);
            RequestQueue.Add(request);
        }

        public void StartAsynchronousMethod(ProcessTracker Tracker, BackgroundProcessMethodWithThreadInfo threadDelegate)
        {
            AsynchronousRequest request = AsyncThreadQueue.StartAsynchronousMethod(Tracker, threadDelegate);
            RequestQueue.Add(request);
        }

        public void StartAsynchronousMethod(ProcessTracker Tracker, Object Paramete, BackgroundProcessParameterizedMethod threadDelegate)
        {
            AsynchronousRequest request = AsyncThreadQueue.StartAsynchronousMethod(Tracker, Paramete, threadDelegate);
            RequestQueue.Add(request);
        }

        public void StartAsynchronousMethod(Object Paramete, BackgroundProcessParameterizedMethod threadDelegate)
        {
            AsynchronousRequest request = AsyncThreadQueue.StartAsynchronousMethod(Paramete, threadDelegate);
            RequestQueue.Add(request);
        }

        #endregion

        /// <summary>
        /// Throttle: a zero or negative limit means no limit. Otherwise it sleeps in 500 ms steps
        /// while at least that many requests are unfinished; with a limit of 4 and 4 running, it
        /// waits until one completes.
        /// </summary>
        public void WaitForMaxAllowThread(int MaxPendungRequest)
        {
            if (MaxPendungRequest <= 0) { return; }
            while (GetPendungRequest() >= MaxPendungRequest) { Thread.Sleep(500); }
        }

        /// <summary>
        /// Both modes sleep 500 ms before their first check, so even an empty list costs one sleep.
        /// </summary>
        public void WaitForAllThreadCompleted(Boolean Report = false)
        {
            if (Report)
            {
                do
                {
                    Thread.Sleep(500);
                } while (!ReporCompleted());
            }
            else
            {
                do
                {
                    Thread.Sleep(500);
                } while (!IsCompleted());
            }
        }

        /// <summary>
        /// Walks from the end, logging and removing finished requests, and returns false at the
        /// first unfinished one. For [done, pending, done] it removes the last entry and stops,
        /// leaving the first for a later pass. Walking backwards keeps indices valid after
        /// RemoveAt.
        /// </summary>
        public Boolean ReporCompleted()
        {
            try
            {
                for (Int32 i = RequestQueue.Count - 1; i >= 0; i--)
                {
                    AsynchronousRequest request = RequestQueue[i];
                    if (!request.Completed) { return false; }
                    if (request.ProcessElapsed != null)
                    {
                        RuntimeInfoWriter.RuntimeReport("★" + Utils.FormatXML(request.ProcessElapsed.ToXML(1))); 
                    }
                    RequestQueue.RemoveAt(i);
                }
            }
            catch (Exception) { }
            return true;

        }

        /// <summary>
        /// Same backward pruning as ReporCompleted, without logging; true only once the list is
        /// empty.
        /// </summary>
        public Boolean IsCompleted()
        {
            try
            {
                for (Int32 i = RequestQueue.Count - 1; i >= 0; i--)
                {
                    if (!RequestQueue[i].Completed) { return false; }
                    RequestQueue.RemoveAt(i);
                }
            }
            catch (Exception) { }
            return true;

        }

        /// <summary>
        /// Unlike the two checks above, it scans the whole list, counting unfinished requests and
        /// removing finished ones.
        /// </summary>
        public int GetPendungRequest()
        {
            int result = 0;
            try
            {
                for (Int32 i = RequestQueue.Count - 1; i >= 0; i--)
                {
                    if (!RequestQueue[i].Completed) { result++; continue; }
                    RequestQueue.RemoveAt(i);
                }
            }
            catch (Exception) { }
            return result;
        }
    } 
}//namespace
