/*
 * Holds the state of one web user session, guest or signed in: identity, authority level, right
 * and option bit masks, menu positions, counters, error messages, debug text, private messages and
 * registered cache keys. Plain fields carry the core values. Most page-level values live in a
 * DataProperties store keyed by PROPERTIES, and each such property reads through GetDataProperty
 * with a default builder and writes through SetDataProperty. Browser, address and access-time data
 * come from the linked UserSessionData, which SetLastAccess also updates. The constructor runs the
 * virtual Initialize first to install guest defaults, and many virtual members return empty
 * defaults for derived session types to override.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Collections;

namespace MelraBex
{
    [System.Diagnostics.DebuggerDisplay("Folder={m_Folder}, GroupID={GroupID}, UserID={m_USERID}, FullName={m_FullName}, OrdinalID={OrdinalID}")]
    public class UserSessionBase : OrdinalCache, System.IComparable
    {
        /// <summary>
        /// The linked browser session; several members below dereference it without a null check,
        /// so it must be set before they are read.
        /// </summary>
        public UserSessionData m_WebUserSession;
        public string m_Folder;
        public int m_USERID;
        public string m_FullName;
        public string m_LastName;
        public string m_FirstName;
        public string m_UserName;
        public string m_Mobile;
        public bool m_IPUSER;
        /// <summary>
        /// Compared against the LEVEL_ constants, where a lower number means more authority.
        /// </summary>
        public int m_UserLevel;
        /// <summary>
        /// Bit masks tested by HasRight, IsUserOptionOn and IsUserFlageOn.
        /// </summary>
        public uint m_UserRight;
        public int m_UserFlage;
        public uint m_UserOptions;
        public int m_IPUpdateCtrl;
        public bool m_Console;                              // CSLN HQ Operator
        public bool m_DisableLog;
        public int m_PagesCount;                                        // submission count, use by central lock control
        public int m_ContentCount;                                        // read count
        public int m_RestrictionCount;                               // submission count
        public int m_AccessControl;                              // Authentication access control mask
        public int m_LeftMenuID;
        public int m_FirstMenuID;
        public int m_SecondMenuID;
        public bool m_Admin;
        public bool m_NeedPassword;
        /// <summary>
        /// Starts at the creation time and is refreshed by SetLastAccess.
        /// </summary>
        public CacheAging m_Live;
        public CacheAging m_CreateTime;
        public DateTime m_LonginTime;
        public int m_StartPosition = 0;                     // session_chunk start position in center/central

        public int m_RefCount = 0; // reference count

        public string m_SessionDataID;
        public JAAXPAGE m_AjaxPage;
        public ACTIONERRORCODE m_ErrorCode;
        public List<string> m_ErrorMsgList;
        public int GroupID;
        public int m_CSLNUserLevel;
        public bool? m_IsWeChatAccess;

        // Data Properties
        protected DataProperties _Data = new DataProperties();
        /// <summary>
        /// Separate store for values implementing IExpirableProperty, reached only through
        /// GetExpirableProperty and SetExpirableProperty.
        /// </summary>
        protected ExpirableProperties _exData = new ExpirableProperties();

        // this property is used in fastcsln page design
        public object m_TempData                                            // Session page variable      
        {
            // None of the properties from here on has a field of its own. Each getter reads its
            // PROPERTIES key from _Data and passes a builder for the default (null, false or 0),
            // and each setter writes the key back.
            get
            {
                return _Data.GetDataProperty<object>(PROPERTIES.TempData, () => null);
            }
            set
            {
                _Data.SetDataProperty(PROPERTIES.TempData, value);
            }
        }

        public System.Collections.ArrayList DebugText
        {
            get
            {
                return _Data.GetDataProperty<System.Collections.ArrayList>(PROPERTIES.DebugText, () => null);
            }
            set
            {
                _Data.SetDataProperty(PROPERTIES.DebugText, value);
            }
        }

        public ArrayList m_Mesage
        {
            get
            {
                return _Data.GetDataProperty<ArrayList>(PROPERTIES.Mesage, () => null);
            }
            set
            {
                _Data.SetDataProperty(PROPERTIES.Mesage, value);
            }
        }

        public bool m_TmpView_View                            // Terminal View
        {
            get
            {
                return _Data.GetDataProperty<bool>(PROPERTIES.TmpView_View, () => false);
            }
            set
            {
                _Data.SetDataProperty(PROPERTIES.TmpView_View, value);
            }
        }

        public bool m_TmpView_Patron                          // Patron View
        {
            get
            {
                return _Data.GetDataProperty<bool>(PROPERTIES.TmpView_Patron, () => false);
            }
            set
            {
                _Data.SetDataProperty(PROPERTIES.TmpView_Patron, value);
            }
        }

        public string m_FATime
        {
            get
            {
                return _Data.GetDataProperty<string>(PROPERTIES.FATime, () => null);
            }
            set
            {
                _Data.SetDataProperty(PROPERTIES.FATime, value);
            }
        }

        public string m_SortKey
        {
            get
            {
                return _Data.GetDataProperty<string>(PROPERTIES.SortKey, () => null);
            }
            set
            {
                _Data.SetDataProperty(PROPERTIES.SortKey, value);
            }
        }

        public bool m_SortDescend
        {
            get
            {
                return _Data.GetDataProperty<bool>(PROPERTIES.SortDescend, () => false);
            }
            set
            {
                _Data.SetDataProperty(PROPERTIES.SortDescend, value);
            }
        }

        public string m_LastURL
        {
            get
            {
                return _Data.GetDataProperty<string>(PROPERTIES.LastURL, () => null);
            }
            set
            {
                _Data.SetDataProperty(PROPERTIES.LastURL, value);
            }
        }
        public string WechatHomePage
        {
            get
            {
                return _Data.GetDataProperty<string>(PROPERTIES.WechatHomePage, () => null);
            }
            set
            {
                _Data.SetDataProperty(PROPERTIES.WechatHomePage, value);
            }
        }

        public string m_RedirectPage
        {
            get
            {
                return _Data.GetDataProperty<string>(PROPERTIES.RedirectPage, () => null);
            }
            set
            {
                _Data.SetDataProperty(PROPERTIES.RedirectPage, value);
            }
        }
        public string m_LastQuery
        {
            get
            {
                return _Data.GetDataProperty<string>(PROPERTIES.LastQuery, () => null);
            }
            set
            {
                _Data.SetDataProperty(PROPERTIES.LastQuery, value);
            }
        }
        public string m_VoiceFile
        {
            get
            {
                return _Data.GetDataProperty<string>(PROPERTIES.VoiceFile, () => null);
            }
            set
            {
                _Data.SetDataProperty(PROPERTIES.VoiceFile, value);
            }
        }

        public string m_HomeTemplate
        {
            get
            {
                return _Data.GetDataProperty<string>(PROPERTIES.HomeTemplate, () => null);
            }
            set
            {
                _Data.SetDataProperty(PROPERTIES.HomeTemplate, value);
            }
        }

        public bool m_Login
        {
            get
            {
                return _Data.GetDataProperty<bool>(PROPERTIES.Login, () => false);
            }
            set
            {
                _Data.SetDataProperty(PROPERTIES.Login, value);
            }
        }

        public bool m_TransLogsShown
        {
            get
            {
                return _Data.GetDataProperty<bool>(PROPERTIES.TransLogsShown, () => false);
            }
            set
            {
                _Data.SetDataProperty(PROPERTIES.TransLogsShown, value);
            }
        }

        public bool m_CloseNotify
        {
            get
            {
                return _Data.GetDataProperty<bool>(PROPERTIES.CloseNotify, () => false);
            }
            set
            {
                _Data.SetDataProperty(PROPERTIES.CloseNotify, value);
            }
        }

        public bool m_ShowModifiedFlag
        {
            get
            {
                return _Data.GetDataProperty<bool>(PROPERTIES.ShowModifiedFlag, () => false);
            }
            set
            {
                _Data.SetDataProperty(PROPERTIES.ShowModifiedFlag, value);
            }
        }

        public int m_RedirectedCount
        {
            get
            {
                return _Data.GetDataProperty<int>(PROPERTIES.RedirectedCount, () => 0);
            }
            set
            {
                _Data.SetDataProperty(PROPERTIES.RedirectedCount, value);
            }
        }

        public int m_DataReEnter
        {
            get
            {
                return _Data.GetDataProperty<int>(PROPERTIES.DataReEnter, () => 0);
            }
            set
            {
                _Data.SetDataProperty(PROPERTIES.DataReEnter, value);
            }
        }

        public Int64 m_SubmitSignature
        {
            get
            {
                return _Data.GetDataProperty<Int64>(PROPERTIES.SubmitSignature, () => 0);
            }
            set
            {
                _Data.SetDataProperty(PROPERTIES.SubmitSignature, value);
            }
        }

        public int m_SubmitCount
        {
            get
            {
                return _Data.GetDataProperty<int>(PROPERTIES.SubmitCount, () => 0);
            }
            set
            {
                _Data.SetDataProperty(PROPERTIES.SubmitCount, value);
            }
        }

        public int m_RemoteServiceAccess
        {
            get
            {
                return _Data.GetDataProperty<int>(PROPERTIES.RemoteServiceAccess, () => 0);
            }
            set
            {
                _Data.SetDataProperty(PROPERTIES.RemoteServiceAccess, value);
            }
        }

        public int m_LinkSignature
        {
            get
            {
                return _Data.GetDataProperty<int>(PROPERTIES.LinkSignature, () => 0);
            }
            set
            {
                _Data.SetDataProperty(PROPERTIES.LinkSignature, value);
            }
        }

        public int WeChatUserID
        {
            get
            {
                return _Data.GetDataProperty<int>(PROPERTIES.WeChatUserID, () => 0);
            }
            set
            {
                _Data.SetDataProperty(PROPERTIES.WeChatUserID, value);
            }
        }

        private WGMSRecord m_VerificationWGMSRecord
        {
            get
            {
                return _Data.GetDataProperty<WGMSRecord>(PROPERTIES.VerificationWGMSRecord, () => null);
            }
            set
            {
                _Data.SetDataProperty(PROPERTIES.VerificationWGMSRecord, value);
            }
        }


        private List<string> m_CacheKeys
        {
            get
            {
                // The builder supplies an empty list when none is stored; the cache-key methods
                // lock on, and modify, whatever list this getter returns.
                return _Data.GetDataProperty<List<string>>(PROPERTIES.CacheKeys, () => new List<string>());
            }
        }

        public string OpenID { get; set; }

        public string TerminalMode
        {
            get
            {
                // Returns "" when the session, its Terminal or its PELNEDOROne is missing, so
                // unlike the pass-through properties below it works without a linked session.
                if(m_WebUserSession == null || m_WebUserSession.Terminal == null || m_WebUserSession.Terminal.PELNEDOROne == null)
                {
                    return "";
                }
                else
                {
                    return m_WebUserSession.Terminal.PELNEDOROne.TerminalMode.ToString();
                }
            }
        }
        public void ClearCacheKeys()
        {
            // Locking keeps clearing from interleaving with RegisterCacheKey and GetCacheKey,
            // which lock the same list.
            lock (m_CacheKeys)
            {
                m_CacheKeys.Clear();
            }
            m_LastURL = null;
        }

        public int RegisterCacheKey(string Key)
        {
            lock (m_CacheKeys)
            {
                // The returned index is the count before adding, so the first key gets 0 and the
                // second 1; GetCacheKey maps that index back to the key.
                int result = m_CacheKeys.Count;
                m_CacheKeys.Add(Key);
                return result;
            }
        }
        public string GetCacheKey(int idx)
        {
            lock (m_CacheKeys)
            {
                // Negative or too-large indexes yield "" rather than throwing.
                if (idx < 0 || idx >= m_CacheKeys.Count)
                {
                    return "";
                }
                return m_CacheKeys[idx];
            }
        }
        /// <summary>
        /// These read straight from m_WebUserSession and throw NullReferenceException when no
        /// session is linked.
        /// </summary>
        public string m_IPAddress { get { return m_WebUserSession.IPAddress; } }
        public string m_BrowserAgent { get { return m_WebUserSession.BrowserAgent; } }
        public int BrowserID { get { return m_WebUserSession.BrowserID; } }
        public string m_StartURL { get { return m_WebUserSession.m_StartURL; } set { m_WebUserSession.m_StartURL = value; } }
        public string m_SessionId { get { return m_WebUserSession.ObjectKey; } }
        /// <summary>
        /// Read-only view of m_Folder; SetFolder is the way to change it.
        /// </summary>
        public string Folder { get { return m_Folder; } }
        public void SetFolder(string str)
        {
            m_Folder = str;
        }

        public WGMSRecord CurrentWGMSRecord
        {
            get
            {
                // When no record is stored, the builder returns a new PRODUCTION WGMSRecord
                // constructed with zeros and initialized before it is returned.
                return _Data.GetDataProperty<WGMSRecord>(PROPERTIES.CurrentWGMSRecord, () => { WGMSRecord record = new WGMSRecord(DATABASETYPE.PRODUCTION, 0, 0); record.Initialize(); return record; });
            }
            set
            {
                _Data.SetDataProperty(PROPERTIES.CurrentWGMSRecord, value);
            }
        }

        public UserSessionBase(UserSessionData obj, string folder)
        {
            // Initialize is virtual and runs first, so a derived override executes before the
            // derived constructor body. The base Initialize touches none of the fields assigned
            // after it.
            Initialize();
            m_CreateTime = DateTime.Now;
            m_Live = m_CreateTime;
            m_WebUserSession = obj;
            m_Folder = folder;
            m_IPUSER = false;
            m_IPUpdateCtrl = 0;
            m_NeedPassword = true;
            m_PagesCount = 0;
            m_RestrictionCount = 0;
        }
        /// <summary>
        /// Taken from OrdinalID of the OrdinalCache base; it is also embedded in the link
        /// signature.
        /// </summary>
        public int ACCESSID { get { return (int)OrdinalID; } }
        public string EncryptionID { get { return "7902"; } }

        private CacheCollection m_RuntimeCacheCollection;
        public CacheCollection RuntimeCaches
        {
            get
            {
                // Created on first access and kept in the field afterwards.
                if (m_RuntimeCacheCollection == null)
                {
                    m_RuntimeCacheCollection = new CacheCollection();
                }
                return m_RuntimeCacheCollection;
            }
        }
        public FormDataList UserParameters
        {
            get
            {
                // With nothing stored, the builder yields a new empty FormDataList;
                // ResetUserParameters removes the stored value so the getter falls back to that
                // builder.
                return _Data.GetDataProperty<FormDataList>(PROPERTIES.UserParameters, () => new FormDataList());
            }
        }
        public virtual string GroupLabel
        {
            // Defaults to the numeric group id as text, so GroupID 12 gives "12".
            get { return GroupID.ToString(); }
        }
        public void ResetUserParameters()
        {
            RemoveDataProperty(PROPERTIES.UserParameters);
        }
        public void SetTerminalParameters(string xmltext)
        {
            // The incoming text is decoded with Utils.PasswordDecoding before parsing;
            // GetTerminalParameters applies Utils.PasswordEncoding to the XML it produces.
            string decString = Utils.PasswordDecoding(xmltext);
            TerminalParameters.FromXML(decString);
        }
        public string GetTerminalParameters()
        {
            return Utils.PasswordEncoding(TerminalParameters.ToXML("XML"));
        }
        public FormDataList TerminalParameters
        {
            get
            {
                return _Data.GetDataProperty<FormDataList>(PROPERTIES.TerminalParameters, () => new FormDataList());
            }
        }

        public void RemoveDataProperty(PROPERTIES name)
        {
            _Data.RemoveDataProperty(name);
        }
        public T GetExpirableProperty<T>(PROPERTIES PopertiyName, BuilderCallbak<T> callback) where T : IExpirableProperty
        {
            return _exData.GetDataProperty<T>(PopertiyName, callback);
        }
        public void SetExpirableProperty(PROPERTIES PopertiyName, IExpirableProperty obj)
        {
            _exData.SetDataProperty(PopertiyName, obj);
        }
        public int SecondMenuWidth
        {
            get
            {
                // Width tiers by screen width: 1280 gives 100, 900 gives 85 and 640 gives 75.
                if (m_WebUserSession.ScreenWidth >= 1024)
                {
                    return 100;
                }
                else if (m_WebUserSession.ScreenWidth >= 800)
                {
                    return 85;
                }
                else
                {
                    return 75;
                }
            }
        }
        public int USERID
        {
            get { return m_USERID; }
        }
        public UInt64 LoginID
        {
            // Recomputed from m_USERID on each read via GetLoginIDFromUserID.
            get { return GetLoginIDFromUserID(m_USERID); }
        }
        public bool IsSearchEngine
        {
            get 
            {
                // Browser IDs 100 to 199 inclusive are treated as search engines.
                if (BrowserID >= 100 && BrowserID < 200)
                {
                    return true;
                }
                return false;
            }
        }
        
        /// //////////////////////////// ErrorMessages //////////
        public bool HasErrorMessage
        {
            get
            {
                if (m_ErrorMsgList == null || m_ErrorMsgList.Count == 0)
                {
                    return false;
                }
                return true;
            }
        }
        public string ErrorMessage
        {
            get
            {
                if (m_ErrorMsgList == null || m_ErrorMsgList.Count == 0)
                {
                    return "";
                }
                // Messages are joined with "<br>" between them and none at the ends, so ["A", "B"]
                // gives "A<br>B".
                StringBuilder strbld = new StringBuilder();
                strbld.Append(m_ErrorMsgList[0]);
                for (int i = 1; i < m_ErrorMsgList.Count; i++)
                {
                    strbld.Append("<br>");
                    strbld.Append(m_ErrorMsgList[i]);
                }
                return strbld.ToString();
            }
        }
        public virtual void ResetErrorMessage()
        {
            // The list is emptied in place, and the code is reset even when there is no list.
            if (m_ErrorMsgList != null)
            {
                m_ErrorMsgList.Clear();
            }
            m_ErrorCode = ACTIONERRORCODE.NONE;
        }
        public void SetErrorMessage(string strMsg)
        {
            // Null or empty messages are ignored and an exact duplicate is not added again, so the
            // same error reported from several places shows once.
            if (String.IsNullOrEmpty(strMsg))
            {
                return;
            }
            if (m_ErrorMsgList == null)
            {
                m_ErrorMsgList = new List<string>();
            }
            if (!m_ErrorMsgList.Contains(strMsg))
            {
                m_ErrorMsgList.Add(strMsg);
            }
        }
        /////////////////////////////////////// 
        public static UInt64 GetLoginIDFromUserID(int userid)
        {
            // Maps a user ID to a login ID and back: user 3 gives 3 * 4567 + 7902 = 21603, and
            // GetUserIDFromLoginID(21603) gives (21603 - 7902) / 4567 = 3.
            return ((UInt64)(userid)) * 4567 + 7902;
        }
        public static int GetUserIDFromLoginID(UInt64 LoginID)
        {
            return (int)((LoginID - 7902) / 4567);
        }
        public string CurrentSortCommand
        {
            get
            {
                if (String.IsNullOrEmpty(m_SortKey))
                {
                    return "";
                }
                // With m_SortKey "Name" and m_SortDescend set the result is "Name DESC"; without a
                // key the result is "" whatever the direction flag says.
                if (m_SortDescend)
                {
                    return m_SortKey + " DESC";
                }
                return m_SortKey;
            }
        }
        public bool IsUserFlageOn(int flage)
        {
            // True when any bit of the argument is also set in the mask: with m_UserFlage 6, flag
            // 2 gives true and flag 9 gives false because 6 & 9 is 0. HasRight and IsUserOptionOn
            // test their masks the same way.
            if ((m_UserFlage & flage) == 0)
                return false;
            return true;
        }
        public bool HasRight(uint flage)
        {
            if ((m_UserRight & flage) > 0)
                return true;
            return false;
        }
        public bool IsUserOptionOn(uint flage)
        {
            if ((m_UserOptions & flage) == 0)
                return false;
            return true;
        }
        public bool HasSubFolder()
        {
            // Null, empty and "/" all count as the root folder.
            if (String.IsNullOrEmpty(m_Folder) || m_Folder == "/")
                return false;
            return true;
        }
        static public string GetDisplayName(string fullname, string firstname, string lastname)
        {
            // A last name of one or two characters goes first with no space, so "Li" and "Wei"
            // give "LiWei". A longer one gives "First Last", and an empty last name falls back to
            // the full name. A null last name throws NullReferenceException.
            if (lastname.Length == 0)
                return fullname;
            if (lastname.Length <= 2)
                return lastname + firstname;
            return firstname + " " + lastname;
        }
        public virtual string GetDisplayName()
        {
            // Same rule as the static overload, applied to the session's own name fields, which
            // Initialize sets to "" so a fresh session shows its full name "Guest".
            if (m_LastName.Length == 0)
                return m_FullName;
            if (m_LastName.Length <= 2)
                return m_LastName + m_FirstName;
            return m_FirstName + " " + m_LastName;
        }
        public virtual int GetDataCenterID()
        {
            // Base defaults are data center 0, no group profile and empty strings; derived session
            // types supply the real values.
            return 0;
        }
        public virtual GroupProfile GetGroupProfile()
        {
            return null;
        }
        public virtual string GetLocalURL()
        {
            return "";
        }
        public virtual string GetGroupName()
        {
            return "";
        }
        public virtual string GetGroupTitle()
        {
            return "";
        }
        public virtual string GetMainMenuName()
        {
            return "";
        }
        public virtual string GetDomainType()
        {
            return "";
        }
        public virtual void Initialize()
        {
            // Rights and options start with every bit set, so HasRight and IsUserOptionOn return
            // true for any nonzero mask until real values are loaded.
            m_UserOptions = UInt32.MaxValue;
            m_UserFlage = 0;
            m_UserRight = UInt32.MaxValue;
            m_FirstName = "";
            m_LastName = "";
            m_FullName = "Guest";
            m_UserName = "Guest";
            m_USERID = -1;
            m_UserLevel = UserSessionBase.LEVEL_GUEST;
            m_Admin = false;
            m_LeftMenuID = 0;
            m_FirstMenuID = 0;
            m_SecondMenuID = 0;
        }
        public int CompareTo(object obj)
        {
            if (obj == null)
            {
                return 1;
            }
            // Sorts by user ID in descending order: comparing 5 with 9 returns 1, so 9 comes
            // first. A null argument compares as smaller, and an argument of any other type throws
            // InvalidCastException at the cast.
            UserSessionBase obj1 = (UserSessionBase)obj;
            if (m_USERID < obj1.m_USERID)
            {
                return 1;
            }
            if (m_USERID > obj1.m_USERID)
            {
                return -1;
            }
            return 0;
        }
        public virtual void BuildUserInfo(StringBuilder InfoString)
        {
        }

        public bool IsDebugMode()
        {
            // Debug output needs both the linked session's m_Dev flag and the global
            // ActiveUserList.SYSFLAG_RUNTIMEDEBUGINFO flag.
            if (m_WebUserSession.m_Dev && ActiveUserList.SYSFLAG_RUNTIMEDEBUGINFO)
            {
                return true;
            }
            return false;
        }
        public void PrintDebugInfo(string info)
        {
            if (IsDebugMode())
            {
                // The list is created only when the first line is recorded in debug mode.
                if (DebugText == null)
                {
                    DebugText = new System.Collections.ArrayList();
                }
                DebugText.Add(info);
            }
        }
        public void PrintDebugInfo(string fmt, params object[] val)
        {
            try
            {
                // Any exception, such as a format string that does not fit its arguments, is
                // dropped, and no debug line is recorded.
                PrintDebugInfo(String.Format(fmt, val));
            }
            catch (Exception)
            {
            }
        }
        public WGMSRecord VerificationWGMSRecord
        {
            get
            {
                // Built on first access as a DATAVERIFICATION record and stored back through the
                // private property.
                if (m_VerificationWGMSRecord == null)
                {
                    m_VerificationWGMSRecord = new WGMSRecord(DATABASETYPE.DATAVERIFICATION, 0, 0);
                }
                return m_VerificationWGMSRecord;
            }
        }

 /////////////////Authority /////////
        public const int LEVEL_NONE = 0;
        /// <summary>
        /// A lower level grants more authority: LEVEL_CONTROLLER 5 ranks above LEVEL_ADMINSTRATOR
        /// 10, and guests sit at 100. LEVEL_MEMBER and LEVEL_TEACHER share 19, and LEVEL_MANAGEMENT
        /// and LEVEL_FINANCIAL_L1 share 15, so level checks cannot tell those pairs apart.
        /// </summary>
        public const int LEVEL_GUEST = 100;
        public const int LEVEL_TEMPACCOUNT = 90;
        public const int LEVEL_REGISTER = 30;
        public const int LEVEL_NORMALUSER = 20;
        public const int LEVEL_MEMBER = 19;
        public const int LEVEL_TEACHER = 19;
        public const int LEVEL_OPERATOR = 18;
        public const int LEVEL_MANAGEMENT = 15; // 经理             
        public const int LEVEL_POWERUSER = 11;
        public const int LEVEL_ADMINSTRATOR = 10;
        public const int LEVEL_CONTROLLER = 5;
        public const int LEVEL_FINANCIAL_L1 = 15;
        public const int LEVEL_FINANCIAL_L2 = 12;

        public bool IsRegisterAccount()
        {
            // Needs a positive user ID and exactly LEVEL_REGISTER.
            if (USERID > 0 && m_UserLevel == LEVEL_REGISTER)
            {
                return true;
            }
            return false;
        }
        public bool IsPatron()
        {
            // Any user with a positive ID and a level of 20 or higher counts, which includes
            // LEVEL_REGISTER 30 and LEVEL_TEMPACCOUNT 90; the guest level is excluded only while
            // the user ID is not positive.
            if (USERID > 0 && m_UserLevel >= 20)
            {
                return true;
            }
            return false;
        }
        public bool IsOperator()
        {
            // Any level of 18 or lower counts, so administrators, power users and controllers are
            // operators too.
            if (m_UserLevel <= 18)
            {
                return true;
            }
            return false;
        }
        public bool IsGuest()
        {
            // Decided by level alone, whatever the user ID.
            if (m_UserLevel == 100)
            {
                return true;
            }
            return false;
        }
        public bool IsAdmin()
        {
            if (m_UserLevel <= 10)
            {
                return true;
            }
            return false;
        }
        public bool IsSystemSuperAdmin()
        {
            // Strictly below 10, so LEVEL_CONTROLLER qualifies and LEVEL_ADMINSTRATOR does not.
            if (m_UserLevel < 10)
            {
                return true;
            }
            return false;
        }
        public string GetLinkSignature()
        {
            // The cast keeps only the low 32 bits of the tick count, and the result is stored in
            // m_LinkSignature. Example: signature 255 and ACCESSID 7 give "FF-7-" followed by the
            // MD5 hash of "FF-7-255", because the hash input is the text built so far plus the
            // decimal signature.
            m_LinkSignature = (int)DateTime.Now.Ticks;
            StringBuilder strbld = new StringBuilder(m_LinkSignature.ToString("X"));
            strbld.Append("-");
            strbld.Append(ACCESSID.ToString());
            strbld.Append("-");
            strbld.Append(Utils.GetMD5Hash(strbld.ToString() + m_LinkSignature.ToString()));
            return strbld.ToString();
        }
        public bool IsPowerUser()
        {
            // Levels of 11 and below, so administrators and controllers also count as power users.
            if (m_UserLevel <= LEVEL_POWERUSER)
                return true;
            return false;
        }

/////////////// sent message ////////////////
        public void ResetPrivateMessage(int type)
        {
            if (m_Mesage == null)
            {
                return;
            }
            // Walks backward so that RemoveAt does not shift entries still to be checked; every
            // stored entry must be a ShortMessage, or the cast throws.
            for (int i = m_Mesage.Count - 1; i >= 0; i--)
            {
                ShortMessage msg = (ShortMessage)m_Mesage[i];
                if (msg.m_Type == type)
                {
                    m_Mesage.RemoveAt(i);
                }
            }
        }
        public void SendPrivateMessage(string message, int type, int count)
        {
            // Counts outside 1 to 10 are ignored, and new messages are inserted at the front, so
            // the newest comes first.
            if (count < 1 || count > 10)
            {
                return;
            }
            if (m_Mesage == null)
                m_Mesage = new ArrayList();
            m_Mesage.Insert(0, new ShortMessage(message, type, count));
        }
        public virtual string CurrentPath()
        {
            // Built on m_StartURL, so it needs a linked session.
            return m_StartURL + "/";
        }
        public virtual string GetStartPage(bool UseOldVer)
        {
            // The base version ignores UseOldVer and always returns the same page.
            return "default.aspx";
        }
        public virtual void SetLastAccess()
        {
            m_Live = DateTime.Now;
            if (m_WebUserSession != null)
            {
                // The linked session's access time and page counter are updated only when a
                // session is linked; m_Live is updated either way.
                m_WebUserSession.AccessTime = DateTime.Now;
                m_WebUserSession.PageCount++;
            }
        }
        public virtual void CloseUserSession()
        {

        }

        public virtual bool IsBelongToCurrentDatacenter
        {
            // Base sessions belong to no data center and no group; derived session types override
            // both checks.
            get { return false; }
        }

        public virtual bool IsBelongTo(int GroupId)
        {
            return false;
        }
    }
}
