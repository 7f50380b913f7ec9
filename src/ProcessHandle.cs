/*
 * ProcessHandle carries the context of one unit of work: an optional WebPageLib page, a connection
 * string, the current error message and code, timing checkpoints and the process ID. Its
 * page-related calls and properties forward to the page when one is present and otherwise return
 * fixed fallback values or do nothing. AddBzObject registers BzObject instances, and Dispose later
 * disposes every registered one in one pass. GroupProfile holds per-group settings, counters, a
 * default colour table and a lock-guarded file cache, plus virtual hooks whose base versions
 * return empty results. UserProfileBase identifies and orders users by ObjectKey, and
 * ReflashControl is a pair of counters that reports pending updates once.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Diagnostics;
using System.Web;
using System.Web.UI;
using System.Web.Security;
using System.Runtime.InteropServices;
using System.Data;
using System.Linq;
using System.Web.UI.HtmlControls;

namespace MelraBex
{
    /// <summary>
    /// Per-request handle; m_BzPage is null when built through the parameterless constructor, and
    /// most members below test for that before touching the page.
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("WebPage={m_BzPage}")]
    public class ProcessHandle: IDisposable
    {
        /// <summary>
        /// Read only by the parameterless constructor, which copies it at construction, so changing
        /// it later does not affect handles that already exist.
        /// </summary>
        public static string DefaultConnectionString = null;
        public string m_ErrorMsg = "";
        public WebPageLib m_BzPage;
        public string m_ConnectionString;
        public int m_DeadLoopCount;
        public int m_RenderingDeadLoopCount;
        public int m_ProcessID;
        /// <summary>
        /// The stored level is returned by ErrorScanLevel only when the handle is neither admin nor
        /// in design mode.
        /// </summary>
        private int m_ErrorScanLevel = 0;  //10:系统管理级; 1:管理组管理级; 0:普通级
        /// <summary>
        /// Filled only by AddBzObject, and only while a page is attached; Dispose walks this list.
        /// </summary>
        private List<BzObject> m_BzObjectList;
        public RequestInfo m_RequestInfo;

        public ProcessTimeSpan m_TimeSpan;
        public ACTIONERRORCODE m_ErrorCode;
 
        //bzPageObj 初始化传值为系统默认值
        public ProcessHandle(WebPageLib p)
        {
            this.m_BzPage = p;
            m_BzObjectList = new List<BzObject>();
            // AddCheckPoint forwards directly to this object.
            m_TimeSpan = new ProcessTimeSpan("");

            Process currentProcess = Process.GetCurrentProcess();
            m_ProcessID = currentProcess.Id;
            // Created with a null argument; UpdateRquestStatus still checks this field for null
            // because it is public and can be replaced.
            m_RequestInfo = new RequestInfo(null);
        }

        /// <summary>
        /// The chained this(p) runs first, so the list, timer and request info already exist when
        /// the connection string is set.
        /// </summary>
        public ProcessHandle(WebPageLib p, string connstr)
            : this(p)
        {
            m_ConnectionString = connstr;
        }

        /// <summary>
        /// With no page, AddBzObject ignores every object, and the page-state properties return
        /// their fallbacks.
        /// </summary>
        public ProcessHandle()
            : this(null)
        {
            m_ConnectionString = DefaultConnectionString;
        }

        /// <summary>
        /// True only when a page is attached and its user session has m_Dev set.
        /// </summary>
        public bool IsDebuger()
        {
            if (this.m_BzPage == null)
            {
                return false;
            }
            if (m_BzPage.m_WebUserSession.m_Dev)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Registers an object so a later Dispose releases it; nothing is recorded when no page is
        /// attached.
        /// </summary>
        public void AddBzObject(BzObject obj)
        {
            try
            {
                if (this.m_BzPage == null)
                {
                    return; 
                }

                // Once the list holds more than 1000 entries, every tracked object is disposed and
                // the list restarts with just the new one. Example: the add that finds 1001
                // entries disposes all 1001, and the list then has 1 entry.
                if (m_BzObjectList.Count >1000)
                {
                    RuntimeInfoWriter.RuntimeReport("Error In ProcessHandle need clear array. AddBzObject:" + m_BzObjectList.Count.ToString());
                    // Dispose does not empty the list, so the Clear that follows is what keeps
                    // those already-disposed objects from being disposed again by the final
                    // Dispose.
                    Dispose();
                    m_BzObjectList.Clear();
                    m_BzObjectList.Add(obj);
                    return;
                }
                m_BzObjectList.Add(obj);
            }
            catch (Exception ex)
            {
                // Failures are logged against this handle instead of being thrown to the caller.
                DataProcessorsBase.DumpError(ex, System.Reflection.MethodInfo.GetCurrentMethod(), this);
            }
        }

        //重置死循环次数
        public void Reset()
        {
            // Only m_DeadLoopCount is zeroed; m_RenderingDeadLoopCount keeps its value.
            m_DeadLoopCount = 0;
        }

        public void SetConnectionString(string connstr)
        {
            m_ConnectionString = connstr;
        }

        /// <summary>
        /// The handle's own string wins when not null. An empty string is returned as it is. A null
        /// string falls back to the application's string, read at call time.
        /// </summary>
        public string GetConnectionString()
        {
            if (m_ConnectionString != null)
            {
                return m_ConnectionString;
            }
            return ActiveUserList.m_Application.m_ConnectionString;
        }

        public void DumpDebugInfo(string text)
        {
            // With a page, debug text always goes to the page. Without one, it is written only
            // when the runtime debug flag is on.
            if (this.m_BzPage != null)
            {
                m_BzPage.DumpDebugInfo(text);
                return;
            }

            if (ActiveUserList.SYSFLAG_RUNTIMEDEBUGINFO)
            {
                DebugDump.Dump(text);
            }
        }

        // 记录错误到日志文件
        public void DumpError(string text)
        {
            // Without a page, the error is logged with the current environment stack trace under
            // the application's default process handle.
            if (this.m_BzPage != null)
            {
                m_BzPage.DumpError(text);
            }
            else
            {
                DataProcessorsBase.DumpError(System.Environment.StackTrace, System.Reflection.MethodInfo.GetCurrentMethod(), ActiveUserList.m_Application.GetDefaultProcessHandle(), text);
            }
        }

        /// <summary>
        /// This overload always records Err106. A null text is stored as an empty string, and the
        /// page, if any, is told as well.
        /// </summary>
        public void SetErrorMessage(string text)
        {
            if (this.m_BzPage != null)
            {
                m_BzPage.SetErrorMessage(ACTIONERRORCODE.Err106, text);
            }
            
            m_ErrorMsg = text == null ? "" : text;
            m_ErrorCode = ACTIONERRORCODE.Err106;        
        }

        public void SetErrorMessage(ACTIONERRORCODE errorno, string text)
        {
            if (this.m_BzPage != null)
            {
                m_BzPage.SetErrorMessage(errorno, text);
            }

            m_ErrorMsg = text == null ? "" : text;
            // This special code still replaces the message and is still passed to the page, but it
            // leaves the previous m_ErrorCode unchanged.
            if (errorno != ACTIONERRORCODE.忽略不置错误值)
            {
                m_ErrorCode = errorno;
            }
        }

        /// <summary>
        /// Clears both the page's error state and the local message and code.
        /// </summary>
        public void ResetErrorMessage()
        {
            if (this.m_BzPage != null)
            {
                m_BzPage.ResetErrorMessage();
            }

            m_ErrorMsg = "";
            m_ErrorCode = ACTIONERRORCODE.NONE;        
        }

        public void SetVoiceFile(string file)
        {
            if (this.m_BzPage != null)
            {
                m_BzPage.SetVoiceFile(file);
            }
        }

        public int AddCheckPoint(string fmt, params object[] val)
        {
            return m_TimeSpan.AddCheckPoint(fmt, val);
        }

        /// <summary>
        /// Looks the module up in the page's current control list, or in the application's global
        /// module list when there is no page.
        /// </summary>
        public GMSModule GetCurrentCtrlList(string ModuleName)
        {
            if (this.m_BzPage != null)
            {
                return m_BzPage.CurrentCtrlList[ModuleName];
            }
            return ActiveUserList.m_Application.m_GlobalModuleList[ModuleName];
        }
        /////////////  获取网页交互状态

        public bool IsDesignMode
        {
            get
            {
                if (this.m_BzPage != null && m_BzPage.IsDesignMode())
                {
                    return true;
                }
                return false;
            }
        }

        public bool IsSubmitMode
        {
            get
            {
                if (this.m_BzPage != null && this.m_BzPage.SubmitMode)
                {
                    return true;
                }
                return false;
            }
        }

        public bool IsAdmin
        {
            get
            {
                // Debug sessions count as admin, so they also get an ErrorScanLevel of 10.
                if (this.m_BzPage != null && (m_BzPage.IsAdmin() || m_BzPage.IsDebuger()))
                {
                    return true;
                }
                return false;
            }
        }

        public bool IsEditMode
        {
            get
            {
                if (this.m_BzPage != null && m_BzPage.IsEditMode())
                {
                    return true;
                }
                return false;
            }
        }

        public bool IsAddNew
        {
            get
            {
                if (this.m_BzPage != null && m_BzPage.IsAddNew())
                {
                    return true;
                }
                return false;
            }
        }

        public bool IsSubmissionSucess
        {
            get
            {
                if (this.m_BzPage != null && m_BzPage.IsSubmissionSucess())
                {
                    return true;
                }
                return false;
            }
        }

        // 获取当前用户的对象
        public UserSessionBase CurrentUser
        {
            get
            {
                if (this.m_BzPage != null)
                {
                    return m_BzPage.m_CurrentUser;
                }
                return null;
            }
        }

        // 获取当前用户ID
        public int CurrentUserID
        {
            // Returns 0 without a page; with a page it reads the user ID straight from
            // m_CurrentUser.
            get
            {
                if (m_BzPage != null)
                {
                    return m_BzPage.m_CurrentUser.m_USERID;
                }
                return 0;
            }
        }

        // 获取当前页面的记录编号
        public int CurrentRecordID
        {
            get
            {
                if (m_BzPage != null)
                {
                    return m_BzPage.RecordID;
                }
                return 0;
            }
        }

        // 获取当前页面的所属事业组
        public int CurrentGroupID
        {
            get
            {
                if (m_BzPage != null)
                {
                    // The group comes from the current user, not from the page record.
                    return m_BzPage.m_CurrentUser.GroupID;
                }
                return 0;
            }
        }

        // 获取当前页面的地址
        public string URL
        {
            get
            {
                if (m_BzPage != null)
                {
                    // RawUrl keeps the path and query string as the client requested them.
                    return m_BzPage.Request.RawUrl;
                }
                return "";
            }
        }

        // 获取当前页面的所属项目
        public int CurrentProjectID
        {
            get
            {
                if (m_BzPage != null)
                {
                    // The project ID is computed by the page; without a page the result is 0.
                    return m_BzPage.GetCurrentProjectID();
                }
                return 0;
            }
        }

        // 禁止修改数据（只写）
        public void DisableEditMode(bool bflag)
        {
            if (m_BzPage != null)
            {
                m_BzPage.DisableEditMode(bflag);
            }
        }

        // 禁止修改数据（只写）
        public void HideOperationMenu(bool bflag)
        {
            if (m_BzPage != null)
            {
                m_BzPage.HideOperationMenu(bflag);
            }
        }

        // 禁止输入数据（只写）
        public void DisableAddNew(bool bflag)
        {
            if (m_BzPage != null)
            {
                m_BzPage.DisableAddNew(bflag);
            }
        }

        // 禁止删除记录（只写）
        public void DisableDelete()
        {
            if (m_BzPage != null)
            {
                m_BzPage.DisableDelete();
            }
        }

        // 要求进入输入修改数据（只写）
        public void SetEditMode()
        {
            if (m_BzPage != null)
            {
                m_BzPage.SetEditMode();
            }
        }

        // 接口函数——从DataGrid中获取指定元素的数据（只写）
        public void GetModuleAllRecordsItemData(ModuleDataItemList DataList, string ItemName1, string ItemName2, string formatstr)
        {
            if (m_BzPage != null)
            {
                m_BzPage.GetModuleAllRecordsItemData(DataList, ItemName1, ItemName2, formatstr);
            }
        }

        // 跳转至指定模块
        public void GotoModule(string modulename, string param)
        {
            if (m_BzPage != null)
            {
                m_BzPage.GotoModule(modulename, param);
            }
        }
 
        /// <summary>
        /// 错误扫描级别
        /// </summary>
        public int ErrorScanLevel
        {
            // Precedence is admin, then design mode, then the stored value. Example: after
            // ErrorScanLevel = 1, an admin still reads 10, a designer who is not admin reads 100,
            // and anyone else reads 1.
            get
            {
                if (IsAdmin)
                {
                    return 10;
                }

                if (IsDesignMode)
                {
                    return 100;
                }
                return this.m_ErrorScanLevel;
            }
            // The setter changes only the stored value, so it has no visible effect while the
            // admin or design-mode cases apply.
            set
            {
                this.m_ErrorScanLevel = value;
            }
        }

        public string UserSessionID
        {
            get
            {
                if (m_BzPage != null)
                {
                    return m_BzPage.UserSessionID;
                }
                // A single space, not an empty string, when no page is attached.
                return " ";
            }
        }

        public string UserIPAddress
        {
            get
            {
                if (m_BzPage != null)
                {
                    return m_BzPage.UserIPAddress;
                }
                // Fixed placeholder text returned when there is no page to ask for the client
                // address.
                return "-.-.-.-";
            }
        }

        public string ScriptName
        {
            get
            {
                if (m_BzPage != null)
                {
                    return m_BzPage.ScriptName;
                }
                return "(???)";
            }
        }

        // 保存SQL详细记录
        public void SaveSQLDetailLogs(string text)
        {
            if (ActiveUserList.m_Application == null) return;

            // The text is upper-cased once, so every keyword test below ignores case.
            string st = text.ToString().ToUpper();
            // Only statements containing SELECT are logged. For example, "select * from t" passes
            // this test, while an UPDATE-only statement returns here.
            if (!st.Contains("SELECT"))
            {
                return;
            }

            // Texts containing any of these three markers are skipped, even when they contain
            // SELECT. For example, "SELECT IDENT_CURRENT('x')" is not logged.
            if (st.Contains("TRANSACATIONS"))
            {
                return;
            }

            if (st.Contains("MASTER.DBO"))
            {
                return;
            }

            if (st.Contains("IDENT_CURRENT"))
            {
                return;
            }

            // The entry is the local time, the client IP and the raw, not upper-cased text, joined
            // by colons. It is queued as a system job and not written here.
            StringBuilder sb = new StringBuilder(DateTime.Now.ToString());
            sb.Append(":");
            sb.Append(UserIPAddress);
            sb.Append(":");
            sb.Append(text);

            SystemJob job = new SystemJob(30026, sb.ToString(), 0, 0, "SaveSQL");
            ActiveUserList.m_Application.AddSystemJob(job);
        }

        // 保存SLOW QUERY
        public void SaveSQLSlowQuery(string text, double Milliseconds)
        {
            // Does nothing when no application object exists yet.
            if (ActiveUserList.m_Application == null) return;

            try
            {
                StringBuilder sb = new StringBuilder(DateTime.Now.ToString());
                sb.Append(", ");
                // "N" uses the current culture's number format with two decimals by default. For
                // example, 1234.5 becomes "1,234.50" under an English culture.
                sb.Append(Milliseconds.ToString("N"));
                sb.Append(", ");
                sb.Append(text);

                SystemJob job = new SystemJob(30029, sb.ToString(), 0, 0, "SQLSlow");
                ActiveUserList.m_Application.AddSystemJob(job);
            }
            catch (Exception ex)
            {
            }
        }

        /****
         * 以下是为了自动销毁数据库对象
         * 在BzObject回收器中使用
         * 以便在一个请求中产生的并没有释放的数据库对象在此释放，
         * 以防止数据库连接数过多
         ****/
        public void Dispose()
        {
            foreach (BzObject t in m_BzObjectList)
            {
                try
                {
                    t.Dispose();
                }
                catch (Exception ex)
                { }
            }
        }

        // 更新客户请求状态
        public void UpdateRquestStatus(string text)
        {
            // Status updates are dropped when there is no request info.
            if (this.m_RequestInfo == null)
            {
                return;
            }
            m_RequestInfo.UpdateStatus(text);
        }
    }

    /// <summary>
    /// Per-group profile with defaults set in the constructor; the virtual members below are meant
    /// for subclasses, and their base versions return null, 0, empty text or do nothing.
    /// </summary>
    [Serializable]
    [System.Diagnostics.DebuggerDisplay("RecordID={m_GroupID}, Name={m_GroupName}, Title={m_Title}")]
    public class GroupProfile : OrdinalCache
    {
        public DateTime m_LastAccess; // 上次存取此参数的时间
        public int m_RecordID;  // 记录ID数据存储供其他类使用
        public int m_GroupID;  // 组编号实际使用
        public int m_SortKey;
        public string m_GroupCode;  // 组编号使用字符
        public string m_Title;
        public string m_ShortName;
        public int m_ProductId;
        public string m_GroupName;
        public string m_CustomNumber;
 
        /// <summary>
        /// The counters and flags from here to m_BatchProcessBusy are never changed by this class,
        /// so they start at their declared or default values.
        /// </summary>
        public int m_PagesCount;

        public int m_UserLoginCount;
        public int m_GuestLoginCount;
        public int m_AdminLoginCount;
        public int m_WechatCount;
        public int m_PageLength = 20;
        public bool m_TableStyle = false;
        public bool m_BatchProcessBusy;

        public AccessStatistic m_AccessStatistic;
        public ItemReferenceList m_ModuleDefine;           // 子模块定义列表
        public GMSModuleCollection m_LocalModuleCtrlList;  // 本组个性化控制参数

        // 所有元素的字典
        public ItemDictionary m_LocalItemDictionary;       // 本地ITEM编辑器列表
        public ItemDictionary m_LocalBaseItemDictionary;   // 基本表单ITEM编辑器

        /// <summary>
        /// Shared cache keyed by string; every read and write locks on this dictionary instance.
        /// </summary>
        public Dictionary<String, FileCacheItem> m_CachedObjectList;
        /// <summary>
        /// Exactly 31 slots, and the constructor assigns each index from 0 to 30.
        /// </summary>
        public string[] m_PageColorSet = new string[31];
        protected WechatSetting _WechatSetting;

        public GroupProfile(int GroupID)
        {
            m_LastAccess = DateTime.Now;

            this.m_GroupID = GroupID;
            // The group code starts as the decimal text of the ID. For example, ID 12 gives "12".
            this.m_GroupCode = GroupID.ToString();
            this.m_RecordID = 0;
            this.m_Title = "";
            this.m_GroupName = "";
            m_CachedObjectList = new Dictionary<string, FileCacheItem>();

            m_PageColorSet[20] = "8DADE9";
            m_PageColorSet[21] = "00008B";

            m_PageColorSet[1] = "DEF3EF";
            m_PageColorSet[0] = "D65521";

            m_PageColorSet[3] = "DEF3EF";
            m_PageColorSet[2] = "D65521";

            m_PageColorSet[4] = "000000";
            m_PageColorSet[5] = "D0E3DC";
            m_PageColorSet[6] = "000000";
            m_PageColorSet[7] = "FFFFE6";

            m_PageColorSet[8] = "000000";
            m_PageColorSet[9] = "D0E3DC";
            m_PageColorSet[10] = "000000";
            m_PageColorSet[11] = "FFFFE6";

            m_PageColorSet[12] = "000000";
            m_PageColorSet[13] = "D0E3DC";
            m_PageColorSet[14] = "000000";
            m_PageColorSet[15] = "FFFFE6";
            m_PageColorSet[16] = "008866";

            m_PageColorSet[17] = "F0F0F0";
            m_PageColorSet[18] = "000000";
            m_PageColorSet[19] = "FFFFFF";

            m_PageColorSet[22] = "FFFFFF";
            m_PageColorSet[23] = "FFFFFF";
            m_PageColorSet[24] = "F0F0AF";

            m_PageColorSet[25] = "808080";
            m_PageColorSet[26] = "FFFFFF"; // 颜色搭配

            m_PageColorSet[27] = "008866";
            m_PageColorSet[28] = "FFFFFF"; // 颜色搭配

            m_PageColorSet[29] = "008866";
            m_PageColorSet[30] = "FFFFFF"; // 颜色搭配
        }

        public FileCacheItem GetCachedObject(string CacheKey)
        {
            FileCacheItem obj = null;
            // TryGetValue leaves obj null for a missing key, so callers get null instead of an
            // exception.
            lock (m_CachedObjectList)
            {
                this.m_CachedObjectList.TryGetValue(CacheKey, out obj);
            }
            return obj;
        }

        public virtual WechatSetting GetWechatSetting()
        {
            return _WechatSetting;
        }

        /// <summary>
        /// Dictionary.Add throws on a key that already exists, and that exception is swallowed, so
        /// the first item stored under a key stays and later adds are silently ignored.
        /// </summary>
        public void AddCachedObject(string CacheKey, FileCacheItem ImageItem)
        {
            try
            {
                lock (m_CachedObjectList)
                {
                    m_CachedObjectList.Add(CacheKey, ImageItem);
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// The base profile has no module controls and returns null.
        /// </summary>
        public virtual GMSModule GetModuleControlInfo(string ModuleName)
        {
            return null;
        }

        /// <summary>
        /// Returns the local dictionary, which stays null unless something assigns it.
        /// </summary>
        public virtual ItemDictionary GetGroupDictionary()
        {
            return m_LocalItemDictionary;
        }

        public virtual GroupProfile FineUserGroupProfile(string GroupName)
        {
            return null;
        }

        public virtual int GetDepartmentID(string DeptName)
        {
            return 0;
        }

        /// <summary>
        /// Returns the title, which is an empty string right after construction.
        /// </summary>
        public virtual string GetReportTitle()
        {
            return m_Title;
        }

        public virtual void GetGroupNameDictionary(DocumentsObjectDictionary ModuleDataList)
        {
        }

        public virtual void GetDepartmentNameDictionary(DocumentsObjectDictionary ModuleDataList)
        {
        }

        public virtual string GetAnnouncementText(string DocKey)
        {
            return "";
        }

        public virtual SelfAnswer GetSelfAnswer(string question)
        {
            return null;
        }
    }

    /// <summary>
    /// Users are identified and sorted by ObjectKey; the constructor sets the name to a default
    /// placeholder and the group ID to 0.
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("RecordID={m_RecordID}, Name={m_UserName}")]
    public class UserProfileBase : OrdinalCache, IComparable<UserProfileBase>
    {
        /// <summary>
        /// Set to the construction time by the constructor.
        /// </summary>
        public CacheAging m_LastAccess; // 上次存取此参数的时间

        public string m_UserName;  // 指明用户认证名称
        public int m_GroupID;
        public int m_OriginalGroupID;        // 当用户被其他组“借入”才有意义
        /// <summary>
        /// The existing comment lists the codes; the constructor starts every profile at 0.
        /// </summary>
        public int m_ErrorCode;   //  0:正常  1:w未通过验证(用户不存在/密码错误)； 2:等待超时

        public int ObjectKey { get; set; }

        /// <summary>
        /// Read-only alias of ObjectKey, so setting ObjectKey also changes m_RecordID.
        /// </summary>
        public int m_RecordID
        {
            get
            {
                return this.ObjectKey;
            }
        }

        public UserProfileBase(int RecID)
        {
            this.m_LastAccess = DateTime.Now;
            m_ErrorCode = 0;

            this.ObjectKey = RecID;
            m_GroupID = 0;
            m_UserName = "陌生人";
        }

        /// <summary>
        /// Ascending order by key, taken from the sign of the difference. For example, keys 5 and 3
        /// give 2, so 5 sorts after 3.
        /// </summary>
        public int CompareTo(UserProfileBase obj)
        {
            return this.ObjectKey - obj.ObjectKey;
        }
    }

    /// <summary>
    /// Change detector: Previous counts SetUpdate calls, and Last records the count seen by the
    /// most recent successful IsUpdated.
    /// </summary>
    public class ReflashControl
    {
        public int Previous
        {
            get;
            set;
        }

        public int Last
        {
            get;
            set;
        }

        public void SetUpdate()
        {
            Previous++;
        }

        /// <summary>
        /// Reports true once after any number of SetUpdate calls, then catches Last up to Previous.
        /// Example: from 0/0, two SetUpdate calls make Previous 2; the first IsUpdated returns true
        /// and sets Last to 2, and the next returns false.
        /// </summary>
        public bool IsUpdated()
        {
            if( Previous <= Last)
            {
                return false;
            }
            Last = Previous;
            return true;
        }

        /// <summary>
        /// Zeroes both counters, so IsUpdated returns false until the next SetUpdate.
        /// </summary>
        public void Reset()
        {
            Previous = 0;
            Last = 0;
        }
    }
}
