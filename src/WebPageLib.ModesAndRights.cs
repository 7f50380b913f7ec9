using System;
using System.Text;
using System.Collections.Specialized;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.Mail;
using System.Data.OleDb;
using System.Web.Caching;

[assembly: WebResource("Lib.Resource.css", "text/css", PerformSubstitution = true)]
[assembly: WebResource("Lib.Resource.SearchingOption.xml", "text/xml")]

namespace MelraBex
{
    public partial class WebPageLib : System.Web.UI.Page
    {
        public const int            CHARTYPE_NONE               = 0x000;
        public const int            CHARTYPE_ALPHAONLY          = 0x001;
        public const int            CHARTYPE_DIGITONLY          = 0x002;
        public const int            CHARTYPE_REMOVETAG          = 0x010;
        public const int            CHARTYPE_REMOVESINGLEQUOTE  = 0x020;
        public const int            CHARTYPE_REMOVEDOUBLEQUOTE  = 0x040;

        public const int            ACCESSCTRL_DENIED       = 30000;
        public const int            ACCESSCTRL_DENIEDA      = 30001;
        public const int            ACCESSCTRL_DENIEDB      = 30002;
        public const int            ACCESSCTRL_WARNING      = 30005;

        public const int            MONITORGROUPID          = 4136;   //  for monitoring

        // For Dump Statistic
        public static ulong                   m_TotalPagesCount       = 0;
        public static int                     m_CtrlPagesCount        = 0;
        public static int                     m_AjaxCallCount         = 0;
        public static int                     m_AjaxCallCountExt      = 0;
        public static int                     m_AjaxCallCountWechat   = 0;
        public static int                     m_WechatPagesCount      = 0;
        public static int                     m_PortalPagesCount      = 0;
        public static int                     m_HomePagesCount        = 0;
        public static int                     m_CSLNOnePagesCount     = 0;
        public static int                     m_LoginUserPagesCount   = 0;
        public static int                     m_TCPRequestCount       = 0;
        public static int                     m_BBSMessageCount       = 0;   //  for monitoring

        public PageDataSet                    m_QueryRS;
        public AjaxContentBuiler              AjaxContent;
        public byte                           m_CurrentSecurity = 0xff;
        public PageAttribute                  CSLNPageState = null;

        public string                         m_UserSessionID;
        public int                            SeekCount = -1;
        public string                         Cellcolor = "";
        public UserSessionData                m_WebUserSession;
        public UserSessionBase                m_CurrentUser;
        public PageProperties                 m_CurrentPageProperties = null;
        public WebMenuItem                    m_CurrentIMenuItem = null;
        public ProcessHandle                  m_ProcessHandle = null;
        
        public long                           m_SubmitSignature;

        public int                            m_FolderID          = -1;
        public int                            IDLength            = 4;
        public bool                           m_StyleExist        = false;
        public bool                           m_InstantDebug      = false;
        public bool                           m_ButtonDisable     = false;
        public bool                           m_EditMode          = false;
        public bool                           m_Styleless         = false;
        public bool                           m_PageClosed        = false;
        public bool                           m_FromCSLNOne       = false;
        public bool                           InputReadOnly       = false;

        public int                            SaveID              = 0;
        public int                            SubmitID            = 0;
        public bool                           AddNewRecord        = false;
        public string                         SQLSaveForm         = "";
        public string                         LogInfo             = "";
        public bool                           m_HasForm           = false;
        public bool                           m_Inframe           = false;
        public bool                           SubmitMode          = false;
        public bool                           m_SubmissionSucess  = true;  // it need to be set to false when any bug found for editable page.
        public bool                           HasPosition         = false;
        public int                            Offset              = 0;
        public string                         FirstMenuName;
        public string                         SecondMenuName;
        public string                         PageBaseURL;
        public string                         CurrentPage;
        public string                         FolderName;
        public string                         ScriptName;
        public string                         ScreenName;
        
        public string                         SourceName;
        public string                         LastFormId;
        public string                         m_PageTitle;

        public string                         PageInfo            = "";
        public string                         WarningMsg          = "";
        public string                         JobName             = "";
        public string                         ProcessInfo         = "";
        public string                         SQLConditions       = "";
        public int                            m_NextRecordID      = 0;

        public string                         RedirectPage        = null;
        public bool                           m_RefreshFlage      = false;
        public bool                           m_UserFlage         = false;
        public bool                           m_bCalendarScript   = false;
        public bool                           m_ErrorClose        = false;
        public bool                           m_DisableEditMode   = false;
        public bool                           m_DisableAddNew     = false;
        public bool                           m_DisableDelete     = false;
        public bool                           m_FocreEditMode     = false;
        public bool                           m_EditModeOff       = false;
        public bool                           m_HideOperationMenu = false;
        public bool                           m_HasAjaxCommonStyle= false;
        public PAGERENDERINGSTATUS            m_RenderingStatus   = PAGERENDERINGSTATUS.INITIALIZE;
        public StringBuilder                  m_EndScript;

        public bool                           IsContentPage       = false;
        public int                            CurrentUserID       = 0;
        public string                         ErrorField          = null;
        public string                         ErrorData           = null;
        public CacheAging                     PageLife            = DateTime.Now;

        public bool                           m_UserSubmittedError = false;
        public bool                           m_DecryptingError    = false;
        private bool                          m_SuppressError      = false;
		public bool                           bPageNotCount        = false;
        public bool                           IsVerySlowPage       = false;

        // Page Security Type

        public const int                SECURITYTYPE_GENERAL    = 0x00000;
        public const int                SECURITYTYPE_LOGIN      = 0x00001;
        public const int                SECURITYTYPE_CONTROL    = 0x1000002;
        public const int                SECURITYTYPE_ADDNEW     = 0x00010;
        public const int                SECURITYTYPE_SIGNUP     = 0x00020;
        public const int                SECURITYTYPE_START      = 0x00040;
        public const int                SECURITYTYPE_ADMIN      = 0x00080;
        public const int                SECURITYTYPE_REFRESH    = 0x10000000;
		
        public int                      PageSecurityType        = 0;
        public bool                     ImageUpload             = false;

        public ModuleCategory     m_CurCategoryItem;
        public bool               ShowSelectionList = false;
        public GroupProfile     DisplayGroup;
        private FormDataList    ModifiedItemList;

        public PageDataSet      m_TheModuleDataBackup;
        public PageDataSet      m_VerificationModuleData = null;

        WGMSRecordSectionList   m_SubModuleDataList = null;
        public int              m_ReEnterRecID = 0;
        public int              m_SubModuleRecordID = 0;
        public bool             m_EnableSubmoduleEdit = false;
        public bool             m_InSubModuleEditMode = false;
        public bool             m_ShowSubModuleEditCommand = false;

        DataProperties          _Data = null;
        ExpirableObjectContainer    _ObjectContainer = null;

        public string           PageMessage;
        public string           ImageKey = "";

        #region Deprecated methods
        public virtual int CurrentBibID
        {
            get
            {
                return 0;
            }
        }
        public virtual string GetAjaxString()
        {
            return "";
        }
        public virtual void ReadCurrentBibliographic(int bibid, bool reload)
        {
        }

        public virtual int GetCurrentAjaxJob()
        {
            return 0;
        }

        public virtual int GetTopicId()
        {
            if (AjaxContent == null)
                return 0;
            return AjaxContent.TopicId;
        }

        public virtual string GetPageFlags()
        {
            if (AjaxContent == null)
                return "";
            return AjaxContent.PageFlags;
        }

        public virtual int GetCurrentFunctionIndex()
        {
            return 0;
        }

        public virtual string GetHTMLHolder()
        {
            return "";
        }

        public virtual string GetPageMessage()
        {
            return "";
        }

        public virtual string GetMainPageTitle()
        {
            return "";
        }

        public virtual string GetPageTitle()
        {
            return "";
        }

        public virtual string GetMainPageContent()
        {
            return "";
        }

        public virtual string GetMainPageContent(string strTemplate)
        {
            return "";
        }

        #endregion

        public void Alert(string message)
        {
            string str = @"<Script language='JavaScript'>
                    alert('" + message + "');</Script>";
            HttpContext.Current.Response.Write(str);
        }

        public virtual int GetFunctionIndex(string Name)
        {
            return 0;
        }

        public virtual string GetSelectLibraryURL(int libid)
        {
            return URLBuilder(null, JobName, "SELECTLIB=" + libid.ToString());
        }

        // AJAX request (page token): runs the "AJAX_xxx" handler of the token's function, answers the command stream, then the holder's HTML
        public virtual void ProcessAjaxRequest()
        {
            AjaxContent.Init();
            AjaxContent.OrginalAgr.SubmitMode = SubmitMode;
            AjaxContent.Excuted = AjaxContent.AjaxAction;
            if (AjaxContent.Excuted != null && !string.IsNullOrEmpty(AjaxContent.Excuted.AjaxFunHandler))
            {
                System.Reflection.MethodInfo handler = GetType().GetMethod(AjaxContent.Excuted.AjaxFunHandler);
                if (handler != null)
                {
                    m_AjaxCallCount++;
                    handler.Invoke(this, new object[] { AjaxContent.OrginalAgr });
                }
            }
            Response.Write(AjaxContent.CommandData.ToString());
            Response.Write(AjaxContent.ContentData.ToString());
            Response.End();
        }

        public string GetAjaxCommandData()
        {
            if (AjaxContent == null || AjaxContent.CommandData == null)
                return "";
            return AjaxContent.CommandData.ToString();
        }

        public string GetUserSessionID()
        {
            string userSessionId;
            if (ActiveUserList.SYSFLAG_PERMANENTSESSION == true)
            {
                userSessionId = Utils.GetUserCookie("UserSessionId");
                if (string.IsNullOrEmpty(userSessionId))
                    userSessionId = HttpContext.Current.Session.SessionID;
            }
            else
                userSessionId = HttpContext.Current.Session.SessionID;

            return userSessionId;
        }

        public string GetLoginQRCode()
        {
            string qrCode;
            string userSessionId = Utils.Encrypt(GetUserSessionID(), "ENCRYPTION_KEY");

            if (DataProcessorsBase.BaseInstance.m_ServerType == SERVERTYPE.INTRANET)
            {
                qrCode = "LOGIN" + ThisGroupID.ToString() + "-" + userSessionId;
            }
            else
            {
                qrCode = "EXT" + ThisGroupID.ToString() + "-" + userSessionId;
            }
            return qrCode;
        }


        public virtual string LoadContents(string holder, bool wait)
        {
            if (AjaxContent == null)
                return "";
            m_ProcessHandle.m_RequestInfo.UpdateStatus("LoadContents holder:{0}, wait:{1}", holder, wait);
            AjaxContent.FormatLoadContents(holder);
            if (!wait)
                return "";
            return string.Format(@"<div class=""onloading""><img src=""{0}images/loading.gif""></div>", CurrentPath());
        }

        public virtual void SetAdministratorUser()
        {
            m_CurrentUser.m_DisableLog = false;
            m_CurrentUser.m_Console = false;
            if (IsInternalUser())
            {
                m_WebUserSession.SetDebugUser();
                m_CurrentUser.m_DisableLog = true;
                return;
            }
            if (m_CurrentUser.m_IPAddress != null)
            {
                if (m_CurrentUser.m_IPAddress.StartsWith("203.0.113."))
                {
                    m_CurrentUser.m_DisableLog = true;
                    return;
                }
                if (m_CurrentUser.m_IPAddress == ActiveUserList.DEVELOPERIPADDRESS2)
                {
                    m_CurrentUser.m_DisableLog = true;
                    return;
                }
            }
        }

        public virtual bool IsConsoler()
        {
            if (m_WebUserSession.m_Dev || m_CurrentUser.m_Console)
                return true;
            return false;
        }

        public virtual bool IsDesignMode()
        {
            return false;
        }

        public virtual bool IsDebuger()
        {
            if (m_WebUserSession.m_Dev)
                return true;
            return false;
        }

        public bool IsIntenalDebuger
        {
            get
            {
                int iPass = Utils.CheckDefaultSecurityKey(CommandString("password"));
                if (iPass == 2)
                {
                    m_WebUserSession.SetDebugUser();
                    return true;
                }
                if (iPass == 1)
                    return true;
                return false;
            }
        }

        public bool IntenalDebuger(string Password)
        {
            int iPass = Utils.CheckDefaultSecurityKey(Password);
            if (iPass == 2)
            {
                m_WebUserSession.SetDebugUser();
                return true;
            }
            if (iPass == 1)
                return true;
            return false;
        }

        public string GetCacheContentData(ContentCacheKey objCacheKey)
        {
            return ActiveUserList.m_Application.GetCacheContentData(objCacheKey, USECACHE.USEEXPIRED);
        }

        public static WebPageLib GetCurrentPageObject()
        {

            try
            {
                if (HttpContext.Current == null)
                    return null;
                if (HttpContext.Current.Handler is WebPageLib)
                    return (WebPageLib)HttpContext.Current.Handler;
                if (HttpContext.Current.Handler is DirectPageHandler)
                    return (WebPageLib)((DirectPageHandler)HttpContext.Current.Handler).PageObject;
            }
            catch (Exception)
            {
            }
            return null;
        }


        public void OutputDebugData(NameValueCollection list)
        {
            try
            {
                string theKey = null;
                string theValue = null;
                foreach (string key in list)
                {
                    if (string.IsNullOrEmpty(key) == true)
                        continue;
                    theKey = key.ToLower();
                    if (theKey.Length == 0 || theKey.Length > 100 || theKey == "_")
                        continue;
                    theValue = list[theKey].ToString().Trim();
                    Utils.ThirdPartyActivityLog("theKey={0}, theValue={1}", theKey, theValue);
                }
            }
            catch (Exception)
            {
            }
        }

        public void SaveTerminalParameters()
        {
            string value = m_CurrentUser.GetTerminalParameters();
            SetCookies(ActiveUserList.m_Application.m_AppName + "PARA", value);
        }

        public void LoadTerminalParameters(UserSessionBase pUser)
        {
            string paraname = ActiveUserList.m_Application.m_AppName + "PARA";
            string value = GetUserCookie(paraname);
            if (value.Length > 0)
                pUser.SetTerminalParameters(value);
        }

        public virtual void SetTableStyle(HTMLBuilderBase table)
        {
        }

        public int TerminalID
        {
            get
            {
                if (m_WebUserSession.TerminalID == 0)
                {
                    m_WebUserSession.TerminalID = GetUserCookieInt("tno");
                    if (m_WebUserSession.TerminalID == 0)
                    {
                        string ip = Request.ServerVariables["REMOTE_ADDR"];
                        m_WebUserSession.TerminalID = ActiveUserList.m_Application.CreateTerminalRegister(ThisGroupID, ip);
                        SetCookies("tno", m_WebUserSession.TerminalID.ToString());
                    }
                }
                return m_WebUserSession.TerminalID;
            }
        }

        public virtual bool IsAddNew()
        {
            return AddNewRecord;
        }

        public bool IsViewOnlyMode()
        {
            return !m_EditMode && !m_FocreEditMode;
        }

        public bool IsEditMode()
        {
            if (m_EditModeOff)
                return false;
            return (m_EditMode || m_FocreEditMode);
        }

        public void SetDisableEditMode(bool flag)
        {
            m_EditModeOff = flag;
        }

        public bool EditMode
        {
            set
            {
                m_EditMode = value;
            }
        }

        public ProcessTimeSpan PageTimeSpan
        {
            get
            {
                return m_ProcessHandle.m_TimeSpan;
            }
        }

        public virtual bool IsSubmissionSucess()
        {
            return m_SubmissionSucess;
        }

        public virtual bool IsGroupManager()
        {
            return false;
        }

        public virtual void HideOperationMenu(bool hide)
        {
            m_HideOperationMenu = hide;
            if (m_HideOperationMenu)
            {
                DisableEditMode(true);
                DisableAddNew(true);
            }
        }

        public virtual void DisableEditMode(bool disable)
        {
            m_DisableEditMode = disable;
            if (IsEditMode() && disable)
            {
                EditMode = false;
            }
        }

        public virtual void DisableAddNew(bool disable)
        {
            m_DisableAddNew = disable;
        }

        public virtual void DisableDelete()
        {
            m_DisableDelete = true;
        }

        public virtual void SetEditMode()
        {
            m_FocreEditMode = true;
            m_DisableEditMode = false;
        }


        public virtual string GetPageWidth()
        {
            return "100%";
        }


        public virtual void GotoModule(string modulename, string param)
        {
        }

        public virtual bool CanSaveSumbitForm()
        {
            if (ErrorCode != ACTIONERRORCODE.NONE)
            {
                EditMode = true;
                if (ErrorCode == ACTIONERRORCODE.必须是数字)
                {
                    string msg = ConstLabel.GetLabel(ConstLabel.LABEL.INPUTDATAERROR, ErrorData);
                    msg += ", ";
                    msg += ConstLabel.GetLabel(ConstLabel.LABEL.CL_必须是数字, ConstLabel.GetLabel(ConstLabel.LABEL.CL_内容));
                    SetErrorMessage(ACTIONERRORCODE.错误, msg);
                }
                else if (ErrorCode < ACTIONERRORCODE.ENDOFACTIONERR)
                {
                    string msg = ConstLabel.GetLabel(ConstLabel.LABEL.INPUTDATAERROR, ErrorCode.ToString());
                    SetErrorMessage(ACTIONERRORCODE.错误, msg);
                }
                else
                    SetErrorMessage(ACTIONERRORCODE.错误, "未知错误（{0})", ErrorCode);
                return false;
            }

            if (RecordID > 0 && !CanSaveModifiedForm())
            {
                EditMode = true;
                SetErrorMessage(ACTIONERRORCODE.CANNOTSAVE, ConstLabel.GetLabel(ConstLabel.LABEL.OPERATIONDENIAL));
                return false;
            }
            if (RecordID == 0 && !CANUSERDOADD && !CANUSERDOOPERATION)
            {
                EditMode = true;
                SetErrorMessage(ACTIONERRORCODE.CANNOTSAVE, ConstLabel.GetLabel(ConstLabel.LABEL.OPERATIONDENIAL));
                return false;
            }

            return true;
        }

        public virtual string PageGUID
        {
            get
            {
                return this.CSLNPageState.PageGUID;
            }
        }

        public string PageID
        {
            get
            {
                return PageGUID;
            }
        }


        public int ThisGroupID
        {
            get;
            set;
        }

        public int ThisLibraryID
        {
            get
            {
                return ThisGroupID;
            }
        }

        public virtual bool CanSaveModifiedForm()
        {
            return (CANUSERDOMODIFY || CANUSERDOOPERATION);
        }

        public string SetEditMode(string sep)
        {
            if (IsEditMode())
                return sep + "CanEditMode=1";
            return sep + "CanEditMode=0";
        }

        public virtual void AccessDenial(byte securityval)
        {
            Response.Write("<font color='red' size='5'><p align='center'><br>");
            Response.Write(ConstLabel.GetLabel(ConstLabel.LABEL.ACCESSDENIAL));
            Response.Write("</font>");
        }

        public virtual void OperationDenial(byte securityval)
        {
            Response.Write("<font color='red' size='5'><p align='center'><br>");
            Response.Write(ConstLabel.GetLabel(ConstLabel.LABEL.OPERATIONDENIAL));
            Response.Write("</font>");
        }

        public virtual bool CanDoModuleDesign()
        {
            return true;
        }


        public virtual bool IsNormalUser()
        {
            int usrlvl = CurrentUserLevel();
            if (usrlvl <= 20 && usrlvl > 18)
                return true;
            return false;
        }

        public virtual bool VerifyOptionState(OptionBits options)
        {
            if (options.IsBitOn(60))
                return false;
            if (options.IsBitOn(54) && CurrentUserLevel() > 5)
                return false;
            if (options.IsBitOn(55) && CurrentUserLevel() > 10)
                return false;
            if (options.IsBitOn(56) && CurrentUserLevel() > 18)
                return false;
            if (options.IsBitOn(57) && CurrentUserLevel() <= 18)
                return false;
            if (options.IsBitOn(36) && CurrentUserLevel() > 19)
                return false;
            if (options.IsBitOn(37) && CurrentUserLevel() <= 19)
                return false;
            if (options.IsBitOn(58) && !IsNormalUser())
                return false;
            if (options.IsBitOn(59) && CurrentUserLevel() <= 20)
                return false;
            if (options.IsBitOn(33) && CurrentUserLevel() > 20)
                return false;

            if (options.IsBitOn(44) && !IsDebuger() && ActiveUserList.m_DebugSetting < 20)
                return false;
            if (options.IsBitOn(38) && !CanDoModuleDesign())
                return false;
            if (options.IsBitOn(45) && !IsDebuger())
                return false;
            if (options.IsBitOn(46) && !IsDemo())
                return false;

            return true;
        }

        public bool IsSystemLook()
        {
            return ActiveUserList.SYSFLAG_LOCKSYSTEMUPDATE;
        }

        public bool IsExternalControl
        {
            get
            {
                return m_WebUserSession.ExternalControl;
            }
        }
        public bool HidePageMenu
        {
            get
            {
                return IsForBuildinBrowser;
            }
        }

        public bool IsForBuildinBrowser
        {
            get
            {
                if (m_WebUserSession.CSLNOneVersion >= 0)
                    return m_FromCSLNOne;
                return (m_WebUserSession.CSLNOneVersion == -1);
            }
        }

        public bool IsReadOnlyMode()
        {
            return ActiveUserList.m_Application.m_ReadOnlyMode;
        }

        public bool CanUserDoView(byte security)
        {
            if ((security & 0x1) == 0)
                return false;
            return true;
        }

        public bool CanUserDoOperation(byte security)
        {
            if (IsReadOnlyMode())
                return false;

            if ((security & 0x02) == 0)
                return false;
            return true;
        }

        public bool CANUSERDOVIEW
        {
            get
            {
                if ((m_CurrentSecurity & 0x1) == 0)
                    return false;
                return true;
            }
        }

        public bool CANUSERDOOPERATION
        {
            get
            {
                if (IsReadOnlyMode())
                    return false;

                if ((m_CurrentSecurity & 0x02) == 0)
                    return false;
                return true;
            }
        }

        public bool CANUSERDOMODIFY
        {
            get
            {
                if (IsReadOnlyMode() || m_DisableEditMode)
                    return false;

                if (CANUSERDOOPERATION || (m_CurrentSecurity & 0x08) != 0)
                    return true;
                return false;
            }
        }

        public bool CANUSERDOADD
        {
            get
            {
                if (IsReadOnlyMode() || m_DisableAddNew)
                    return false;

                if (CANUSERDOOPERATION || (m_CurrentSecurity & 0x04) != 0)
                    return true;
                return false;
            }
        }

        public bool CANUSERDODELETE
        {
            get
            {
                if (IsReadOnlyMode() || m_DisableDelete)
                    return false;

                if (CANUSERDOOPERATION || (m_CurrentSecurity & 0x10) != 0)
                    return true;
                return false;
            }
        }

        public bool CanUserDo(byte val)
        {
            if ((m_CurrentSecurity & val) == 0)
                return false;
            return true;
        }

        public virtual void SetPageSecurity(byte securityval)
        {
            if (ActiveUserList.SYSFLAG_LOCKSYSTEMUPDATE)
            {
                m_CurrentSecurity = (byte)(securityval & 0x01);
                return;
            }
            m_CurrentSecurity = securityval;
        }

        public virtual bool CanRecordDelete(int recid)
        {
            return false;
        }

        public virtual void SetDefaultUser()
        {
        }

        public virtual void UserLogout()
        {
            try
            {
                if (m_WebUserSession != null)
                {
                    m_WebUserSession.Init();
                    m_WebUserSession.MasterUserID = 0;
                }
                Session.Abandon();
                SetCookies("UserSessionId", "");
                SetCookies(ActiveUserList.m_Application.m_AppName, null);
            }
            catch (Exception err)
            {
                DumpError(err);
            }
        }


        public virtual bool CheckLoginSubmit(string UserName, string Password)
        {
            return true;
        }

        public virtual bool IsPowerUser()
        {
            if (CurrentUserLevel() <= 11)
                return true;
            return false;
        }

        public virtual bool IsDemo()
        {
            return false;
        }

        public virtual bool IsGuest()
        {
            return m_CurrentUser.IsGuest();
        }

        public virtual bool IsSystemGeneralAdmin()
        {
            return false;
        }

        public virtual bool IsSupervisor()
        {
            return false;
        }

        public virtual bool IsAdmin()
        {
            if (CurrentUserLevel() <= 10)
                return true;
            return false;
        }

        public virtual bool IsOperator()
        {
            if (CurrentUserLevel() <= 18)
                return true;
            return false;
        }

        public virtual bool IsTeacher()
        {
            if (CurrentUserLevel() <= 19)
                return true;

            return false;
        }

        public virtual bool IsContentsEditor()
        {
            if (CurrentUserLevel() <= 18)
                return true;
            return false;
        }

        public virtual int CurrentUserLevel()
        {
            return m_CurrentUser.m_UserLevel;
        }

        public virtual bool IsSystemController()
        {
            if (CurrentUserLevel() <= 5)
                return true;
            return false;
        }
		
        public bool IsPageType(int securicy)
        {
            if ((GetPageSecurityType() & securicy) == 0)
                return false;
            return true;
        }

        public bool SecurityCheck()
        {
            return SecurityCheck(m_CurrentPageProperties);
        }


        public virtual bool SecurityCheck(WebMenuItem item)
        {
            if (ActiveUserList.SYSFLAG_SECURITYCTRL == false)
                return true;
            if (IsGuest() && !item.IsSecurity(32))
                return false;

            return true;
        }

        public virtual bool SecurityCheck(PageProperties item)
        {
            if (ActiveUserList.SYSFLAG_SECURITYCTRL == false)
                return true;
            if (item.Disable)
                return true;

            if (IsGuest() && !item.IsSecurity(32))
                return false;

            return true;
        }

        public virtual int GetPageSecurityType()
        {
            return PageSecurityType;
        }

        public bool IsRedMessageOn(int flage)
        {
            if ((ActiveUserList.m_Application.m_RedMessage & flage) > 0)
                return true;
            return false;
        }

        public string InsertNewIPAddress(string username, UserSessionBase rUser, int ipctrl)
        {
            if (rUser.m_IPAddress.Length < 7)
                return null;
            rUser.m_IPUSER = false;
            try
            {
                string safeIPAddress = rUser.m_IPAddress.Replace("'", "''");
                string safeUserName = username == null ? null : username.Replace("'", "''");
                string Sql = "SELECT username, updateable FROM IPDB where IPAddress='" + safeIPAddress + "' order by updateable DESC";
                DumpDebugTextToFile(Sql);
                BzObject ipdb = new BzObject(new ProcessHandle(null, ActiveUserList.m_Application.GenerateConnectionString("Projects")));
                ipdb.OpenQuery(Sql, 0);
                string ipname = null;
                if (!ipdb.EOF)
                {
                    rUser.m_IPUpdateCtrl = ipdb.QueryIntValue(1);
                    if (rUser.m_IPUpdateCtrl == 2 || rUser.m_IPUpdateCtrl == 3)   // only machine typed in
                        rUser.m_IPUSER = true;
                    if (rUser.m_IPUpdateCtrl == 2 || rUser.m_IPUpdateCtrl == 3 || (username == null && rUser.m_IPUpdateCtrl == 1))
                    {
                        ipname = ipdb.QueryStringValue(0);
                        DumpDebugInfo("Set UserName to " + ipname);
                    }
                    ipdb.CloseQuery();

                    if (rUser.m_IPUpdateCtrl == 1 && ipname != username && username != null)
                    {
                        ipname = null;
                        Sql = "UPDATE IPDB set UserName=N'" + safeUserName + "' where IPAddress='" + safeIPAddress + "'";
                        DumpDebugInfo("SQLString=" + Sql);
                        ipdb.DirectExecute(Sql);
                    }
                    if (ipctrl > 3)
                    {
                        Sql = "UPDATE IPDB set updateable=" + ipctrl.ToString() + " where IPAddress='" + safeIPAddress + "'";
                        DumpDebugInfo("SQLString=" + Sql);
                        ipdb.DirectExecute(Sql);
                    }
                    return ipname;
                }
                if (username == null || username == "")
                    return null;
                // New User Found!
                Sql = "INSERT into IPDB (IPAddress, UserName, updateable, createtime) Values('" + safeIPAddress + "', N'" +
                    safeUserName + "', " + ipctrl.ToString() + ", '" + DateTime.Now.ToString() + "')";
                ipdb.DirectExecute(Sql);
                return null;
            }
            catch (Exception err)
            {
                SetErrorMessage(ACTIONERRORCODE.Err200, null);
                DumpError(err);
            }
            return null;
        }

        public string GetPasswordFromCookie(string cookies)
        {
            if (cookies == null || cookies.Length < 3)
                return "";
            int length = cookies[0] - 70;
            int rand = cookies[1];
            if (rand == 0)
                return "";  // illegal
            if (length == 0)
                return "";  // illegal
            string pd = "";
            for (int k = 0; k < length; k++)
            {
                int val = Convert.ToInt32(cookies.Substring(k * 4 + 2, 4), 16);
                val -= 4112;
                val /= rand;
                pd += ((char)val).ToString();
            }
            return pd;
        }

        public string SetPasswordToCookie(string pwd)
        {
            DateTime now = DateTime.Now;
            int rand = (int)(now.Ticks % 50);
            rand += 48; // e.g 48 ~ 97
            string cookies = "";
            cookies += ((char)(pwd.Length + 70)).ToString();
            cookies += ((char)rand).ToString();       // Position 1 is the rand random value  
            for (int k = 0; k < pwd.Length; k++)
                cookies += (pwd[k] * rand + 4112).ToString("x");

            return cookies;
        }

        public virtual bool IsLocalUser()
        {
            if (m_CurrentUser.m_IPAddress == "127.0.0.1" || m_CurrentUser.m_IPAddress == ActiveUserList.m_Application.m_ServerIPAddress)
                return true;
            return false;
        }
        public virtual bool IsInternalUser()
        {
            if (m_CurrentUser.m_IPAddress == null)
                return false;
            if (m_CurrentUser.m_IPAddress.StartsWith(ActiveUserList.DEVELOPERIPADDRESS))
                return true;
            if (m_CurrentUser.m_IPAddress == ActiveUserList.DEVELOPERIPADDRESS2)
                return true;
            if (Utils.IsDevelopmentSite)
                return true;
            return false;
        }

        public virtual bool CanThisUserDelete()
        {
            if (IsAdmin())
                return true;
            return false;
        }

        public WebPageLib()
        {
            m_ProcessHandle = new ProcessHandle(this);
            IDLength = 6;
            LogInfo = "";
            PageInfo = "";
            SQLConditions = "";
        }

        public virtual void InitPagePersistentObject()
        {
            FolderName = GetCurrentFolderName(this);
            m_CurrentUser = m_WebUserSession.GetUserSession(FolderName);
            if (m_CurrentUser == null)
                return;
            CurrentUserID = m_CurrentUser.m_USERID;
            ThisGroupID = m_CurrentUser.GroupID;
        }

        public void SetHomeURL(string strURL)
        {
            if (strURL == null || strURL.Length < 7)
                return;

            if (string.IsNullOrEmpty(ActiveUserList.m_Application.m_SiteHomeURL))
            {
                ActiveUserList.m_Application.m_SiteHomeURL = strURL;
                ActiveUserList.m_Application.m_WeChatStartURL = strURL.Substring(7);
                RuntimeReport("SetHomeURL to {0}, from: {1},  WeChatStartURL: {2}", strURL, ActiveUserList.m_Application.m_SiteHomeURL, ActiveUserList.m_Application.m_WeChatStartURL);
            }
            else if (ActiveUserList.m_Application.m_SiteHomeURL.ToLower().Contains("localhost/") == true && strURL.ToLower().Contains("localhost/") == false)
            {
                RuntimeReport("SetHomeURL to {0}, from: {1},  WeChatStartURL: {2}", strURL, ActiveUserList.m_Application.m_SiteHomeURL, strURL.Substring(7));
                ActiveUserList.m_Application.m_SiteHomeURL = strURL;
                ActiveUserList.m_Application.m_WeChatStartURL = strURL.Substring(7);
            }
        }
    }
}
