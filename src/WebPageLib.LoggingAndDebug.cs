/*
 * Gathers the diagnostic, logging and menu-rendering helpers of the page class.
 * GetCurrentSystemInternalInfo builds one HTML dump from application-wide statics, the current
 * user and session, and the page's query data. The exception-taking DumpError overloads end in the
 * four-argument one, which passes the caller's method, found from the stack trace, together with
 * m_ProcessHandle to DataProcessorsBase and then runs the overridable ExceptionHandle hook. Form
 * posts and debug lines are appended to log files under DataProcessorsBase._staticWorkingDir. The
 * menu builders emit table cells whose links carry a _9Click parameter, and the remaining members
 * toggle sorting, sign and check record IDs, and read through m_CurrentUser, m_QueryRS and
 * CSLNPageState.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Web;
using System.Web.UI;
using System.IO;
using System.Text;

namespace MelraBex
{
    public partial class WebPageLib : System.Web.UI.Page
    {
        /// <summary>
        /// Builds a single HTML fragment of name=value pairs inside a fixed-width table for a
        /// diagnostics page. It reads static state from ActiveUserList, DataProcessorsBase and
        /// BzObject, plus m_CurrentUser, m_WebUserSession, m_QueryRS and m_CurrentPageProperties.
        /// Only the GMS module and the rush-hour periods are null-checked, and there is no try
        /// block, so a missing user, session or query set reaches the caller as an exception.
        /// </summary>
        virtual public string GetCurrentSystemInternalInfo()
        {
            StringBuilder result = new StringBuilder();

            result.Append("<br>");

            result.Append("<table border=0 width=1200><tr><td><font face='Arial' size='2'>\n");

            result.Append("AppName=" + ActiveUserList.m_Application.m_AppName + ", ");
            result.Append("APPID=" + ActiveUserList.m_Application.m_AppID.ToString() + ", ");
            result.Append("CurrentProcessID=" + ActiveUserList.m_Application.m_CurrentProcessID.ToString() + ", ");
            // The same instance ID is printed twice, once in decimal and once with the "X" hex
            // format, so 255 shows as "InstanceID=255(FF)".
            result.AppendFormat("InstanceID={0}({1}), ", DataProcessorsBase.InstanceID.ToString(), DataProcessorsBase.InstanceID.ToString("X"));
            result.Append("ServiceLocationInfo=" + DataProcessorsBase.ServiceLocationInfo + "<br>");
            result.Append("SERVERIP=" + ActiveUserList.m_Application.m_ServerIPAddress + ", ");
            result.Append("SQLSERVER=<font color=red>" + ActiveUserList.m_Application.m_SQLServer + "</font>, ");
            result.Append("DATABASE=" + ActiveUserList.m_Application.m_Database + ", ");
            result.Append("CommandTimeout=" + BzObject.StaticCommandTimeout.ToString() + ", ");
            result.Append("SQLMaxRety=" + BzObject.StaticMaxRety.ToString() + "<br>");

            result.AppendFormat("PORTALDOMAINID={0}, DOMAINNAME={1}<br>", ActiveUserList.m_Application.m_PortalDomainID, ActiveUserList.m_Application.m_PortalDomainName);
            result.AppendFormat("m_ServerType=<font color=red>{0}</font><br>", DataProcessorsBase.BaseInstance.m_ServerType.ToString());
            result.AppendFormat("JavaScriptVer={0}, ScreenWidth={1}, VersionInfo={2}<br>",
                m_WebUserSession.JavaScriptVer.ToString(), m_WebUserSession.ScreenWidth.ToString(), ActiveUserList.m_Application.m_VersionInfo);
            result.AppendFormat("CookiesExpires={0}, SYSTEMEXPIRES={1}<br>", CookiesExpires.ToString(), ActiveUserList.m_Application.SystemExpires ? "YES" : "NO");
            result.AppendFormat("LICENSEVERIFIED={0}<br>", ActiveUserList.m_Application.LicenseVerified ? "YES" : "NO");
            result.AppendFormat("SYNCSTANDBYSERVER={0}<br>", ActiveUserList.m_Application.m_IsSyncStandbyServer ? "YES" : "NO");
            result.AppendFormat("ConnectToPELNEDORService={0}<br>", ActiveUserList.m_Application.m_ConnectToPELNEDORService ? "YES" : "NO");
            result.AppendFormat("ServerDebug={0}<br>", DataProcessorsBase.ServerDebug ? "YES" : "NO");
            result.AppendFormat("REQUESTINFO RequestIndex={0}, OverlapCount={1}<br>", RequestInfo.RequestIndex, RequestInfo.OverlapCount);
            result.AppendFormat("CacheInfo GetLastObjectGlobalOrdinalID={0}<br>", OrdinalCache.GetLastObjectGlobalOrdinalID());

            result.Append("SESSIONKEY=" + ActiveUserList.SESSIONKEY + ", ");
            result.Append("DEBUGSETTING=" + ActiveUserList.m_DebugSetting.ToString() + ", ");
            result.Append("ACCESSID=" + m_CurrentUser.ACCESSID.ToString() + "<br>");
            result.Append("USERLEVEL=" + CurrentUserLevel().ToString() + "<br>");
            result.AppendFormat("StratURL={0}<br>", m_CurrentUser.m_StartURL);
            result.AppendFormat("HomeURL={0}<br>", ActiveUserList.m_Application.HomeURL);
            result.AppendFormat("SMTPServer={0}<br>", ActiveUserList.m_Application.m_EmailSMTPServer);

            result.Append("USERID=" + m_CurrentUser.USERID.ToString() + ", ");
            result.Append("USERNAME=" + m_CurrentUser.m_FullName + ", ");
            result.Append("MAXIPSESSION=" + ActiveUserList.m_Application.m_MaxIPSession.ToString() + "<br>");
            result.AppendFormat("IP={0}<br>", m_CurrentUser.m_IPAddress);
            result.Append("DOMAINTYPE=" + m_CurrentUser.GetDomainType() + ", ");
            result.Append("MENUNAME=" + m_CurrentUser.GetMainMenuName() + ", ");
            result.Append("FIRSTMENUNAME=" + FirstMenuName + ", ");
            result.Append("SECONDMENUNAME=" + SecondMenuName + "<br>");
            result.Append("CURRENTPAGECATEGORY=" + m_CurrentPageProperties.m_Category.ToString() + ", ");
            result.Append("MONITORURL=" + ActiveUserList.m_Application.m_MonitorURL + ", ");
            // When no GMS module is attached to the query set, the control-set name is printed as
            // an empty string instead of throwing.
            result.Append("CURRENTCTRLSETS=" + ((m_QueryRS.m_GMSModule == null) ? "" : m_QueryRS.m_GMSModule.ModuleName) + ", ");
            result.Append("DBERRORCOUNT=" + BzObject.m_DataBaseErrorCount.ToString() + "<br>");
            result.Append("REMOTESERVER=" + ActiveUserList.m_Application.m_RemoteServer + ", ");
            result.Append("TOTALFILEITEMCACHED=" + SiteAccessControl.CachedObjectList.Count.ToString() + "<br>");
            result.Append("PROCESSDOWNLOAD=" + ActiveUserList.SYSFLAG_PROCESSDOWNLOAD.ToString() + ", ");
            result.Append("PROCESSDBUPDATE=" + ActiveUserList.SYSFLAG_PROCESSDBUPDATE.ToString() + ", ");

            // Each rush-hour period is printed only when it is configured. With neither one set,
            // the line runs straight on to "<br>[".
            if (ActiveUserList.m_Application.m_SystemRushHourAM != null)
            {
                result.Append("RUSHHOUR AM=" + ActiveUserList.m_Application.m_SystemRushHourAM.ToTimePeriod + ", ");
            }

            if (ActiveUserList.m_Application.m_SystemRushHourPM != null)
            {
                result.Append("PM=" + ActiveUserList.m_Application.m_SystemRushHourPM.ToTimePeriod + ", ");
            }

            // Opens a bracketed block of On/Off and Yes/No flags that stays open until the "]"
            // appended after LastUpdatePagesCount.
            result.Append("<br>[");

            if (ActiveUserList.m_Application.m_AccessLog)
            {
                result.Append("Logs=On, ");
            }
            else
            {
                result.Append("Logs=Off, ");
            }

            if (ActiveUserList.m_Application.m_ErrorReport)
            {
                result.Append("ErrorReport=On, ");
            }
            else
            {
                result.Append("ErrorReport=Off, ");
            }

            // This flag is inverted: "Dev=On" is printed when SYSFLAG_DISABLEDEVELOPING is false.
            if (!ActiveUserList.SYSFLAG_DISABLEDEVELOPING)
            {
                result.Append("Dev=On, ");
            }
            else
            {
                result.Append("Dev=Off, ");
            }

            if (ActiveUserList.SYSFLAG_ENABLESTATISTICS)
            {
                result.Append("EnableStatistics=On, ");
            }
            else
            {
                result.Append("EnableStatistics=Off, ");
            }


            if (ActiveUserList.m_DeveloperSite)
            {
                result.Append("DeveloperSite=On, ");
            }
            else
            {
                result.Append("DeveloperSite=Off, ");
            }

            if (Utils.IsDevelopmentSite)
            {
                result.Append("Utils.IsDevelopmentSite=On, ");
            }
            else
            {
                result.Append("Utils.IsDevelopmentSite=Off, ");
            }

            if (ActiveUserList.SYSFLAG_ENABLESTATISTICS)
            {
                result.Append("SiteStatistics=On, ");
            }
            else
            {
                result.Append("SiteStatistics=Off, ");
            }

            if (ActiveUserList.SYSFLAG_SESSIONRESUME)
            {
                result.Append("Session Resume=On, ");
            }
            else
            {
                result.Append("Session Resume=Off, ");
            }

            result.Append("<br>");
            if (ActiveUserList.SYSFLAG_VERIFYSESSION)
            {
                result.Append("Verify Session=On, ");
            }
            else
            {
                result.Append("Verify Session=Off, ");
            }

            if (ActiveUserList.SYSFLAG_IPCONTROL)
            {
                result.Append("IP Control=On, ");
            }
            else
            {
                result.Append("IP Control=Off, ");
            }

            if (ActiveUserList.SYSFLAG_ACCESSDENIED)
            {
                result.Append("AccessDenied=On, ");
            }
            else
            {
                result.Append("AccessDenied=Off, ");
            }

            if (ActiveUserList.SYSFLAG_DISABLEIPCONTROL)
            {
                result.Append("DisableIPControl=On, ");
            }
            else
            {
                result.Append("DisableIPControl=Off, ");
            }

            if (ActiveUserList.m_SystemDebug)
            {
                result.Append("SystemDebug=On, ");
            }
            else
            {
                result.Append("SystemDebug=Off, ");
            }

            // "DisableLog" appears only when the user's flag is set. It has no "=" and no trailing
            // separator, and the next "<br>" follows directly.
            if (m_CurrentUser.m_DisableLog)
            {
                result.Append("DisableLog");
            }

            result.Append("<br>");

            if (ActiveUserList.m_Application.m_ReadOnlyMode)
            {
                result.Append("ReadOnly Mode=Yes, ");
            }
            else
            {
                result.Append("ReadOnly Mode=No, ");
            }

            // This uses the page's own IsCenterSystem(), while the IsCenterSystem line further
            // down calls the application's method of the same name.
            if (IsCenterSystem())
            {
                result.Append("Is Control System=Yes, ");
            }
            else
            {
                result.Append("Is Control System=No, ");
            }

            if (DataProcessorsBase.BaseInstance.m_ServerType == SERVERTYPE.MASTER)
            {
                result.Append("MasterServer=Yes, ");
            }
            else
            {
                result.Append("MasterServer=No, ");
            }

            if (ActiveUserList.SYSFLAG_LOCKSYSTEMUPDATE)
            {
                result.Append("SYSFLAG_LOCKSYSTEMUPDATE=Yes, ");
            }
            else
            {
                result.Append("SYSFLAG_LOCKSYSTEMUPDATE=No, ");
            }

            result.AppendFormat("<br>DefaultPage={0}<br>", ActiveUserList.m_Application.m_DefaultPage);
            result.AppendFormat("GetRegistrationStatus={0}<br>", ActiveUserList.m_Application.m_GetRegistrationStatus);
            result.AppendFormat("LastGetRegistration={0}<br>", ActiveUserList.m_Application.m_LastGetRegistration.ToString());
            result.AppendFormat("ShowSessioDebug={0}<br>", ActiveUserList.m_Application.m_ShowSessioDebug.ToString());
            result.Append("PagesCount=" + m_TotalPagesCount.ToString() + ", ");
            result.Append("LastUpdatePagesCount=" + ActiveUserList.m_Application.m_LastUpdatePagesCount.ToString() + ", ");
            result.Append("]<br>");

            result.Append("m_CacheImagePath=" + ActiveUserList.m_Application.m_CacheImagePath + "<br>");
            // Each connection string is passed through DataProcessorsBase.MaskConnectionPassword
            // before it is written into the HTML, rather than being appended as stored.
            result.Append("m_ConnectionString=" + DataProcessorsBase.MaskConnectionPassword(ActiveUserList.m_Application.m_ConnectionString) + "<br>");
            result.Append("m_DataConnection=" + DataProcessorsBase.MaskConnectionPassword(ActiveUserList.m_Application.m_DataConnection) + "<br>");
            result.Append("SecondConnectionString=" + DataProcessorsBase.MaskConnectionPassword(ActiveUserList.m_Application.GetSecondConnectionString()) + "<br>");
            result.Append("m_LogDBConnection=" + DataProcessorsBase.MaskConnectionPassword(ActiveUserList.m_Application.m_LogDBConnection) + "<br>");
            result.Append("m_MailConnection=" + DataProcessorsBase.MaskConnectionPassword(ActiveUserList.m_Application.m_MailConnection) + "<br>");
            result.Append("m_IPDBConnection=" + DataProcessorsBase.MaskConnectionPassword(ActiveUserList.m_Application.m_IPDBConnection) + "<br>");
            result.Append("m_AccessLogConnection=" + DataProcessorsBase.MaskConnectionPassword(ActiveUserList.m_Application.m_AccessLogConnection) + "<br>");
            result.Append("m_PageLogConnectionString=" + DataProcessorsBase.MaskConnectionPassword(DataProcessorsBase.m_PageLogConnectionString) + "<br>");
            result.Append("m_UpdateLogsConnection=" + DataProcessorsBase.MaskConnectionPassword(DataProcessorsBase.m_UpdateLogsConnection) + "<br>");
            result.Append("SQLUpdateCommnd UnProcessUpdate=" + SQLUpdateCommnd.UnProcessUpdate.ToString() + "<br>");
            result.Append("<br>");

            result.AppendFormat("MAXUNFINISHEDREQUESTED={0}<br>", ActiveUserList.MAXUNFINISHEDREQUESTED);
            result.AppendFormat("DEVELOPERIPADDRESS2={0}<br>", ActiveUserList.DEVELOPERIPADDRESS2);

            result.AppendFormat("m_WebUserSession.MasterGroupID/MasterUserID={0}/{1}<br>", m_WebUserSession.MasterGroupID, m_WebUserSession.MasterUserID);

            result.Append("<br>");
            result.AppendFormat("运行根目录=<font color=red>{0}</font><br>", AppDomain.CurrentDomain.BaseDirectory);
            result.AppendFormat("日志目录={0}<br>", DataProcessorsBase._staticWorkingDir);
            result.AppendFormat("MachineName={0}<br>", Environment.MachineName);
            result.AppendFormat("Is64bitOS={0}<br>", Utils.Is64bitOS);
            result.AppendFormat("Is64BitsMode={0}<br>", Utils.Is64BitsMode);
            result.AppendFormat("ServerType={0}<br>", DataProcessorsBase.BaseInstance.m_ServerType);

            result.Append("<br>");
            result.AppendFormat("IsCenterSystem={0}<br>", ActiveUserList.m_Application.IsCenterSystem());
            result.AppendFormat("IsControlCenter={0}<br>", ActiveUserList.m_Application.IsControlCenter());
            result.AppendFormat("IsDataCenter={0}<br>", ActiveUserList.m_Application.IsDataCenter());
            result.AppendFormat("控制中心URL={0}<br>", ActiveUserList.m_Application.m_DataCenterConfig.ControlCenterlURL);
            result.AppendFormat("UsingControlCenter={0}<br>", ActiveUserList.m_Application.UsingControlCenter());
            result.AppendFormat("DataCenterKey={0}<br>", ActiveUserList.m_Application.DataCenterKey);
            result.AppendFormat("DataCenterRecordID={0}<br>", ActiveUserList.m_Application.DataCenterRecordID);

            result.Append("<br>");
            result.AppendFormat("PageNotFoundErrorCount={0}<br>", ActiveUserList.m_PageNotFoundErrorCount);

            result.Append("<br>");
            result.AppendFormat("VerExpiresDate={0}<br>", ActiveUserList.m_Application.m_VersionExpiresDate);
            result.AppendFormat("VersionBuiltTime={0}<br>", ActiveUserList.m_Application.VersionBuiltTime);
            result.AppendFormat("VersionCheckCount={0}<br>", ActiveUserList.m_Application.m_VersionCheckCount);
            result.AppendFormat("ServiceConnectionKey={0}<br>", ActiveUserList.m_Application.m_ServiceConnectionKey);
            result.Append("SessionID=" + Session.SessionID.ToString() + "<br>");
            // The application's performance snapshot is serialised with ToXML(0), formatted by
            // Utils.FormatXML and appended as the last block before the table is closed.
            result.Append(Utils.FormatXML(ActiveUserList.m_Application.SystemPerformance.ToXML(0)));
            result.Append("</pre></td></tr></table><br>\n");

            return (result.ToString());
        }

        /// <summary>
        /// Logs an exception with context taken from the current request. Null input and
        /// ThreadAbortException are ignored; ASP.NET raises the latter when Response.End or a
        /// redirect stops a request. The whole body sits in a try with an empty catch, so a failure
        /// while logging never reaches the code that reported the error.
        /// </summary>
        public void DumpError(System.Exception ex)
        {
            if (ex == null)
            {
                return;
            }

            if (ex is System.Threading.ThreadAbortException)
            {
                return;
            }

            try
            {
                // Frame 0 is this method, so frame 1 is the method that called DumpError, and that
                // method is the one recorded as the source.
                MethodBase callStackInfo = (new System.Diagnostics.StackTrace()).GetFrame(1).GetMethod();

                // The context text is the online-user summary written by PrintOnlineUserInfo
                // followed by ", URL=" and the page URL.
                StringBuilder pe = new StringBuilder();
                PrintOnlineUserInfo(pe);
                pe.Append(", URL=");
                pe.Append(PageURL);

                DumpError(ex, callStackInfo, pe.ToString());
            }
            catch (System.Exception)
            {
            }
        }

        /// <summary>
        /// Formats the message with string.Format and forwards it. Frame 1 in the two-argument
        /// overload then resolves to this method rather than to its caller, and a malformed fmt
        /// throws FormatException before anything is logged.
        /// </summary>
        public void DumpError(System.Exception ex, string fmt, params object[] val)
        {
            DumpError(ex, string.Format(fmt, val));
        }

        /// <summary>
        /// Records the immediate caller as the source method and forwards the text unchanged.
        /// </summary>
        public void DumpError(System.Exception ex, string text)
        {
            MethodBase callStackInfo = (new System.Diagnostics.StackTrace()).GetFrame(1).GetMethod();
            DumpError(ex, callStackInfo, text);
        }

        /// <summary>
        /// Every exception-taking overload ends here. The error is written by
        /// DataProcessorsBase.DumpError, tagged with this page's m_ProcessHandle, and only
        /// afterwards is ExceptionHandle called, so an override runs after the entry has been
        /// logged.
        /// </summary>
        public void DumpError(System.Exception ex, MethodBase methodBase, string text)
        {
            DataProcessorsBase.DumpError(ex, methodBase, this.m_ProcessHandle, text);
            ExceptionHandle();
        }

        /// <summary>
        /// Hook that is empty in this class; derived pages override it to react after DumpError has
        /// logged an exception.
        /// </summary>
        public virtual void ExceptionHandle()
        {
        }

        /// <summary>
        /// Logs an error without an exception object. The stack text is built from a StackTrace
        /// that captures file information, and GetStackTraceWithMethods is given 1, while the
        /// caller found at frame 1 is passed as the source method.
        /// </summary>
        public void PrintError(string fmt, params object[] val)
        {
            string StackTraceText = RuntimeInfoWriterBase.GetStackTraceWithMethods(new StackTrace(true), 1);
            MethodBase callStackInfo = (new System.Diagnostics.StackTrace()).GetFrame(1).GetMethod();
            DataProcessorsBase.DumpError(StackTraceText, callStackInfo, m_ProcessHandle, string.Format(fmt, val));
        }

        /// <summary>
        /// Forwards to RuntimeInfoWriter with this page's process handle. Formatting of fmt and val
        /// is left to that call.
        /// </summary>
        public void RuntimeReport(string fmt, params object[] val)
        {
            RuntimeInfoWriter.RuntimeReport(m_ProcessHandle, fmt, val);
        }

        public void RuntimeDebugInfo(string fmt, params object[] val)
        {
            // Same pattern as RuntimeReport, but routed to DataProcessorsBase.RuntimeDebugInfo.
            DataProcessorsBase.RuntimeDebugInfo(m_ProcessHandle, fmt, val);
        }

        /// <summary>
        /// Access entries are keyed by the script name and the current user's IP address, so
        /// m_CurrentUser must be set before this is called.
        /// </summary>
        public void AccessReport(string fmt, params object[] val)
        {
            DataProcessorsBase.AccessReport(ScriptName, m_CurrentUser.m_IPAddress, fmt, val);
        }

        /// <summary>
        /// Passes the text together with the script name and client IP for the illegal-request log.
        /// </summary>
        public void SaveIlegalRequests(string text)
        {
            DataProcessorsBase.SaveIlegalRequests(text, ScriptName, m_CurrentUser.m_IPAddress);
        }
        
        /// <summary>
        /// Writes the text to the user's debug output first, then logs it with
        /// Environment.StackTrace and the caller's method. Unlike DumpDebugInfo, this overload does
        /// not check m_CurrentUser for null. It also does not call ExceptionHandle.
        /// </summary>
        public void DumpError(string text)
        {
            m_CurrentUser.PrintDebugInfo(text);
            DataProcessorsBase.DumpError(Environment.StackTrace, (new System.Diagnostics.StackTrace()).GetFrame(1).GetMethod(), this.m_ProcessHandle, text);
        }

        /// <summary>
        /// Appends every posted form field to SubmitHistory.log, each post under a header of app
        /// name, script, local time and client IP. The working directory is joined to the file name
        /// with no separator, so it must already end in one. Any exception is swallowed, so logging
        /// a submission cannot fail a request.
        /// </summary>
        public void SaveSubmitHistory()
        {
            if (DataProcessorsBase._staticWorkingDir == null
                || DataProcessorsBase._staticWorkingDir.Length == 0)
            {
                return;
            }

            FileStream fs = null;
            try
            {
                DateTime now = System.DateTime.Now;

                // FileMode.Append creates the file when it is missing and positions writes at its
                // end.
                fs = new FileStream(DataProcessorsBase._staticWorkingDir + "SubmitHistory.log", FileMode.Append, FileAccess.Write);
                StreamWriter sw = new StreamWriter(fs);
                sw.Write("\n------------------------- ");
                sw.Write(ActiveUserList.m_Application.m_AppName);
                sw.Write("/");
                sw.Write(ScriptName);
                sw.Write(":");
                sw.Write(now.ToString());
                sw.Write(":");
                sw.Write(m_CurrentUser.m_IPAddress);
                sw.WriteLine(" ------------------------- ");

                foreach (Object key in Request.Form)
                {
                    // The field name is lowercased before the lookup, the log line and the mask
                    // test. As a result, names such as "UserPassword" or "NewPWD" are caught and
                    // their values written as "******".
                    string skey = key.ToString().ToLower();
                    string sval = Request.Form[skey].ToString();
                    if (skey.Contains("password") || skey.Contains("pwd"))
                    {
                        sval = "******";
                    }
                    sw.Write(skey);
                    sw.Write(":");
                    sw.WriteLine(sval);
                }

                sw.Flush();
                sw.Close();
                fs.Close();
            }
            catch (System.Exception)
            {
            }
            finally
            {
                // Closes the stream when an exception skipped the closes inside the try block.
                if (fs != null)
                {
                    fs.Close();
                }
            }
        }
        
        /// <summary>
        /// Always sends the text to the user's debug output. It then appends
        /// "AppName::time,ScriptName:text" to DebugInfo.log, but only while SYSFLAG_DEBUGINFOTOFILE
        /// is on and a working directory is set. A write failure is recorded through
        /// SetErrorMessage with SAVELOGFILE rather than thrown.
        /// </summary>
        public void DumpDebugTextToFile(string text)
        {
            // With a single string argument, overload resolution picks DumpDebugInfo(string) over
            // the params overload, so braces in the text are not treated as format items.
            DumpDebugInfo(text);

            if(ActiveUserList.SYSFLAG_DEBUGINFOTOFILE)
            {
                if (DataProcessorsBase._staticWorkingDir == null
                || DataProcessorsBase._staticWorkingDir.Length == 0)
                {
                    return;
                }

                try
                {
                    DateTime now = System.DateTime.Now;

                    FileStream fs = new FileStream(DataProcessorsBase._staticWorkingDir + "DebugInfo.log", FileMode.Append, FileAccess.Write);
                    StreamWriter sw = new StreamWriter(fs);
                    sw.Write(ActiveUserList.m_Application.m_AppName);
                    sw.Write("::");

                    sw.Write(now.ToString());
                    sw.Write(",");
                    sw.Write(ScriptName);
                    sw.Write(":");
                    sw.WriteLine(text);

                    sw.Flush();
                    sw.Close();
                    fs.Close();
                }
                catch (System.Exception ex)
                {
                    SetErrorMessage(ACTIONERRORCODE.SAVELOGFILE, "ERROR !!!! DumpDebugTextToFile, Message >>>>>" + ex.Message);
                }
            }
        }

        /// <summary>
        /// Formatted variant. It does nothing until the application's m_Initialize is non-zero, or
        /// while there is no current user. A fmt whose placeholders do not match val throws
        /// FormatException to the caller.
        /// </summary>
        public void DumpDebugInfo(string fmt, params object[] val)
        {
            if (ActiveUserList.m_Application.m_Initialize == 0)
            {
                return;
            }

            if (m_CurrentUser == null)
            {
                return;
            }

            m_CurrentUser.PrintDebugInfo(string.Format(fmt, val));
        }

        /// <summary>
        /// Unlike the format overload, this one does not wait for the application to be
        /// initialised; only a missing current user suppresses output.
        /// </summary>
        public void DumpDebugInfo(string text)
        {
            if (m_CurrentUser == null)
            {
                return;
            }

            m_CurrentUser.PrintDebugInfo(text);
        }
                
        /// <summary>
        /// Short alias for DumpDebugInfo(string).
        /// </summary>
        public void Dump(string text)
        {
            DumpDebugInfo(text);
        }

        /// <summary>
        /// Writes the field listing straight into the response body.
        /// </summary>
        public void PrintListMember()
        {
            Response.Write(GetListMemberDebugText());
        }

        /// <summary>
        /// Produces one line per FormData in m_QueryRS, in the form "Name=..,\t Type=..,\t
        /// Value=..\n". If listing fails partway, the lines already built are kept, the error is
        /// recorded, and the current ErrorMessage is appended followed by "&lt;br&gt;".
        /// </summary>
        public string GetListMemberDebugText()
        {
            StringBuilder sb = new StringBuilder();

            try
            {
                foreach (FormData fd in m_QueryRS.Values)
                {
                    sb.Append("Name=");
                    sb.Append(fd.Name);

                    sb.Append(",\t Type=");
                    sb.Append(fd.Type.ToString());

                    sb.Append(",\t Value=");
                    sb.Append(fd.Display());
                    sb.Append("\n");
                }
            }
            catch (Exception ex)
            {
                SetErrorMessage(ACTIONERRORCODE.SAVELOGFILE, "ERROR !!!! GetListMemberDebugText, Message >>>>>" + ex.Message);

                sb.Append(ErrorMessage); ;
                sb.Append("<br>");
            }

            return (sb.ToString());
        }

        /// <summary>
        /// Returns the rendering status, a comma, and whatever a derived page adds through
        /// BuildPageDebugInfo. Exceptions are swallowed, so partial text can come back.
        /// </summary>
        public string GetPageDebugInfo()
        {
            StringBuilder sb = new StringBuilder();

            try
            {
                sb.Append(m_RenderingStatus.ToString());
                sb.Append(",");

                BuildPageDebugInfo(sb);
            }
            catch (System.Exception)
            {
            }

            return (sb.ToString());
        }

        /// <summary>
        /// Empty hook in this class; derived pages override it to add their own state to
        /// GetPageDebugInfo.
        /// </summary>
        virtual public void BuildPageDebugInfo(StringBuilder PageInfoText)
        {
        }

        /// <summary>
        /// Static entry point for code that has no page reference. It returns "" when there is no
        /// HTTP context or handler, when the page is already closed, or on any exception. That
        /// includes a handler that is not a WebPageLib, since the failed cast is caught. Otherwise
        /// the result reads "RawUrl,status,extra".
        /// </summary>
        static public string GetCurrentPageDebugInfo()
        {
            try
            {
                if (HttpContext.Current == null || HttpContext.Current.Handler == null)
                {
                    return ("");
                }

                StringBuilder PageInfoText = new StringBuilder();

                WebPageLib handler = (WebPageLib)HttpContext.Current.Handler;

                if (handler.m_PageClosed)
                {
                    return ("");
                }

                PageInfoText.Append(HttpContext.Current.Request.RawUrl);
                PageInfoText.Append(",");
                PageInfoText.Append(handler.GetPageDebugInfo());

                return (PageInfoText.ToString());
            }
            catch (System.Exception)
            {
            }

            return ("");
        }

        /// <summary>
        /// Uses the current user's left menu ID as lid and never opens a new window.
        /// </summary>
        public int BuildSecondMenuTab(StringBuilder HTMLString, int currentid, int id, string URL, string job, string text)
        {
            return (BuildSecondMenuTab(HTMLString, currentid, id, this.m_CurrentUser.m_LeftMenuID, URL, job, text, false));
        }

        /// <summary>
        /// Same as the six-argument form, but the caller chooses whether the tab opens a new
        /// window.
        /// </summary>
        public int BuildSecondMenuTab(StringBuilder HTMLString, int currentid, int id, string URL, string job, string text, bool newwin)
        {
            return (BuildSecondMenuTab(HTMLString, currentid, id, this.m_CurrentUser.m_LeftMenuID, URL, job, text, newwin));
        }

        /// <summary>
        /// Appends one second-level menu tab to HTMLString and returns how many table cells it
        /// wrote. An image tab, whose text starts with '$', writes 1 cell; a text tab writes 3:
        /// left image, label and right image.
        /// </summary>
        public int BuildSecondMenuTab(StringBuilder HTMLString, int currentid, int id, int lid, string URL, string job, string text, bool newwin)
        {
            if (text != null && text.Length > 0 && text[0] == '$')
            {
                //image menu tab
                HTMLString.Append("<td>");

                HTMLString.Append("<a class='HeadSel' href=\"");
                HTMLString.Append(URL);
                // A "?" found after the start means the URL already has a query, so "&" is used;
                // otherwise "?" starts one. A "?" at index 0 is not counted and gets another "?".
                if (URL.IndexOf("?") > 0)
                {
                    HTMLString.Append("&");
                }
                else
                {
                    HTMLString.Append("?");
                }
                // The _9Click value is id as two digits, first-menu ID as two digits, lid as two
                // hex digits, then job. For example, id 3, first menu 1, lid 26 and job "E" give
                // "03011AE". D2 and X2 only set a minimum width, so an id of 100 adds a third
                // digit.
                HTMLString.Append("_9Click=");
                HTMLString.Append(id.ToString("D2"));
                HTMLString.Append(m_CurrentUser.m_FirstMenuID.ToString("D2"));
                HTMLString.Append(lid.ToString("X2"));
                HTMLString.Append(job);
                HTMLString.Append("\"");
                if (newwin)
                {
                    HTMLString.Append(" Target=_NEW");
                }
                HTMLString.Append("><img border='0' src='");
                // Everything after the leading '$' is used as the image source.
                HTMLString.Append(text.Substring(1));
                HTMLString.Append("'></td>\n");

                return (1);
            }

            HTMLString.Append("<td id=\"smenu_");
            HTMLString.Append(id);
            HTMLString.Append("_A\" bgcolor='#");
            // The selected tab gets the highlight colour and yellow images, and its text is stored
            // in SecondMenuName, which the system dump also reports.
            if (currentid == id)
            {
                this.SecondMenuName = text; //used for page label instead of tab menu
                HTMLString.Append("E9B179");
            }
            else
            {
                HTMLString.Append("B5BCC4");
            }
            HTMLString.Append("'><img border=0 src='images/");
            if (currentid == id)
            {
                HTMLString.Append("YellowTabLeft.gif");
            }
            else
            {
                HTMLString.Append("GreyTabLeft.gif");
            }

            HTMLString.Append("'><td nowrap id=\"smenu_");
            HTMLString.Append(id);
            HTMLString.Append("_B\" bgcolor='#");
            if (currentid == id)
            {
                HTMLString.Append("E9B179");
            }
            else
            {
                HTMLString.Append("B5BCC4");
            }
            HTMLString.Append("'><A CLASS='HeadSel' HREF=\"");
            HTMLString.Append(URL);

            // javascript: URLs are written without a query separator or _9Click value, so script
            // links are left as given.
            if (!URL.StartsWith("javascript:"))
            {
                if (URL.IndexOf("?") > 0)
                {
                    HTMLString.Append("&");
                }
                else
                {
                    HTMLString.Append("?");
                }

                HTMLString.Append("_9Click=");
                HTMLString.Append(id.ToString("D2"));
                HTMLString.Append(m_CurrentUser.m_FirstMenuID.ToString("D2"));
                HTMLString.Append(lid.ToString("X2"));
                HTMLString.Append(job);
            }

            HTMLString.Append("\"");

            if (newwin)
            {
                // Text tabs use the "_blank" target, while the image branch above writes
                // Target=_NEW.
                HTMLString.Append(" Target=\"_blank\"");
            }

            HTMLString.Append("><span id=\"smenu_text_");
            HTMLString.Append(id);
            HTMLString.Append("\">");
            HTMLString.Append(text);
            HTMLString.Append("</span></A>\n");
            HTMLString.Append("</td>\n");
            HTMLString.Append("<td id=\"smenu_");
            HTMLString.Append(id);
            HTMLString.Append("_C\" bgcolor='#");
            if (currentid == id)
            {
                HTMLString.Append("E9B179");
            }
            else
            {
                HTMLString.Append("B5BCC4");
            }
            HTMLString.Append("'><img border=0 src='images/");
            if (currentid == id)
            {
                HTMLString.Append("YellowTabRight.gif");
            }
            else
            {
                HTMLString.Append("GreyTabRight.gif");
            }

            HTMLString.Append("'></td>");

            return (3);
        }

        /// <summary>
        /// Writes one left-menu row directly to Response and returns 1 for an image row or 3 for a
        /// text row. Here the image form needs at least one character after '$', so a bare "$" is
        /// shown as text. The _9Click value is built in the same order as in BuildSecondMenuTab.
        /// </summary>
        public int ShowLeftMenuTab(int lid, int sid, string URL, string job, string text)
        {
            if (text != null && text.Length > 1 && text[0] == '$')
            {
                Response.Write("<tr><td>");
                Response.Write("<a class='HeadSel' href='");
                Response.Write(URL);
                if (URL.IndexOf("?") > 0)
                {
                    Response.Write("&");
                }
                else
                {
                    Response.Write("?");
                }
                Response.Write("_9Click=");
                // A sid of -1 means the current user's second-menu ID is used in place of an
                // explicit one.
                if (sid == -1)
                {
                    Response.Write(m_CurrentUser.m_SecondMenuID.ToString("D2"));
                }
                else
                {
                    Response.Write(sid.ToString("D2"));
                }
                Response.Write(m_CurrentUser.m_FirstMenuID.ToString("D2"));
                Response.Write(lid.ToString("X2"));
                Response.Write(job);
                Response.Write("'><img border='0' src='");
                Response.Write(text.Substring(1));
                Response.Write("'></td></tr>\n");
                return (1);
            }

            Response.Write("<tr>");
            Response.Write("<td width=10><img border=0 src='images/");

            // The row is highlighted when lid matches the current user's left menu ID.
            if (m_CurrentUser.m_LeftMenuID == lid)
            {
                Response.Write("YellowLeft.gif");
            }
            else
            {
                Response.Write("BlueLeft.gif");
            }
            Response.Write("'></td><td nowrap bgcolor='#");

            if (m_CurrentUser.m_LeftMenuID == lid)
            {
                Response.Write("E9B179");
            }
            else
            {
                Response.Write("94B0F2");
            }

            Response.Write("'><A CLASS='HeadSel' HREF='");
            Response.Write(URL);
            if (URL.IndexOf("?") > 0)
            {
                Response.Write("&");
            }
            else
            {
                Response.Write("?");
            }
            Response.Write("_9Click=");
            if (sid == -1)
            {
                Response.Write(m_CurrentUser.m_SecondMenuID.ToString("D2"));
            }
            else
            {
                Response.Write(sid.ToString("D2"));
            }
            Response.Write(m_CurrentUser.m_FirstMenuID.ToString("D2"));
            Response.Write(lid.ToString("X2"));
            Response.Write(job);
            Response.Write("'>");
            Response.Write(text);
            Response.Write("</A>\n");
            Response.Write("</td>\n");
            Response.Write("<td width=10><img border=0 src='images/");

            if (m_CurrentUser.m_LeftMenuID == lid)
            {
                Response.Write("YellowRight.gif");
            }
            else
            {
                Response.Write("BlueRight.gif");
            }

            Response.Write("'></td></tr>\n");
            // Every text row is followed by a 1-pixel grey rule row and a white spacer row; image
            // rows get neither.
            Response.Write("<tr><td colspan='3' bgcolor='#888888' height=1><img src='images/pixel.gif' WIDTH='1' HEIGHT='1'></td></tr>\n");
            Response.Write("<tr><td colspan='3' bgcolor='#ffffff' height=1><img src='images/pixel.gif' WIDTH='1' HEIGHT='4'></td></tr>\n");

            return (3);
        }

        /// <summary>
        /// The error properties read straight from m_CurrentUser, which must be set.
        /// </summary>
        public ACTIONERRORCODE ErrorCode
        {
            get
            {
                return (m_CurrentUser.m_ErrorCode);
            }
        }

        public string ErrorMessage
        {
            get
            {
                return (m_CurrentUser.ErrorMessage);
            }
        }

        public bool HasErrorMessage
        {
            get
            {
                return (m_CurrentUser.HasErrorMessage);
            }
        }

        virtual public void OnClickFirstMenu()
        {
        }

        virtual public void OnClickSecondMenu()
        {
        }

        /// <summary>
        /// Handles a click on a sort column. Null keys and keys longer than 25 characters are
        /// ignored. Clicking the current key flips the direction, and a different key starts
        /// ascending. Clicking "Name" three times therefore gives ascending, descending, ascending.
        /// The key is stored before OnSortOrderChanged runs, so an override sees the new setting.
        /// </summary>
        virtual public void OnSortOrderChange(string OrderBy)
        {
            if (OrderBy == null)
            {
                return;
            }

            if (OrderBy.Length > 25) //maximum sortkey length
            {
                return;
            }

            if (m_CurrentUser.m_SortKey == OrderBy)
            {
                if (m_CurrentUser.m_SortDescend)
                {
                    m_CurrentUser.m_SortDescend = false;
                }
                else
                {
                    m_CurrentUser.m_SortDescend = true;
                }
            }
            else
            {
                m_CurrentUser.m_SortDescend = false;
            }

            m_CurrentUser.m_SortKey = OrderBy;

            //update the query with new sortkey setting
            OnSortOrderChanged();
        }

        /// <summary>
        /// Empty hook in this class; runs after the sort key and direction have been stored.
        /// </summary>
        virtual public void OnSortOrderChanged()
        {
        }

        virtual public void OnChangeSecondMenu()
        {
        }

        /// <summary>
        /// With ID encryption off, the plain number is returned. Otherwise the result is "@" + MD5
        /// of "recid-EncryptionID" + "-" + recid, so 42 becomes "@&lt;hash&gt;-42". The hash is
        /// tied to the current user's EncryptionID and will only verify against it.
        /// </summary>
        public string RecordIDEncrypting(int recid)
        {
            if (!ActiveUserList.SYSFLAG_ENABLERIDENCRYPTION)
            {
                return recid.ToString();
            }

            return ("@" + Utils.GetMD5Hash(recid.ToString() + "-" + m_CurrentUser.EncryptionID) + "-" + recid.ToString());
        }

        /// <summary>
        /// Reverses RecordIDEncrypting. It returns 0 for null, for text under 10 characters, for
        /// text without a leading '@', or when the rest does not split into exactly two parts on
        /// '-'. It also returns 0 on a hash mismatch, which sets m_DecryptingError, and on any
        /// exception. A plain numeric ID never decodes here, and neither does a negative one,
        /// because "-5" adds a third part.
        /// </summary>
        public int RecordIDDecrypting(string idtext)
        {
            try
            {
                if (idtext == null || idtext.Length < 10 || idtext[0] != '@')
                {
                    return (0);
                }

                string[] splittext = idtext.Substring(1).Split('-');
                if (splittext.Length != 2)
                {
                    return (0);
                }

                // When the session's m_Dev flag is set, the hash is not checked and any
                // well-formed token is accepted.
                if (!m_WebUserSession.m_Dev && !Utils.VerifyMD5Hash(splittext[1] + "-" + m_CurrentUser.EncryptionID, splittext[0]))
                {
                    m_DecryptingError = true;
                    return (0);
                }

                return (ConvertToInt32(splittext[1]));
            }
            catch (System.Exception)
            {
            }

            return (0);
        }

        /// <summary>
        /// Returns 0 when there is no query set. The setter writes the value to both m_QueryRS and
        /// CSLNPageState.ObjectID so the two stay equal, and it expects m_QueryRS to exist.
        /// </summary>
        public int RecordID
        {
            get
            {
                if (m_QueryRS == null)
                {
                    return (0);
                }

                return (m_QueryRS.RecordID);
            }
            set
            {
                m_QueryRS.RecordID = value;
                this.CSLNPageState.ObjectID = value;
            }
        }

        /// <summary>
        /// Reads and writes the current BibID held in CSLNPageState.
        /// </summary>
        public int PageBibID
        {
            get
            {
                return this.CSLNPageState.CurrentBibID;
            }
            set
            {
                this.CSLNPageState.CurrentBibID = value;
            }
        }

        public bool SuppressError
        {
            get
            {
                return (m_SuppressError);
            }
            set
            {
                m_SuppressError = value;
            }
        }

        /// <summary>
        /// This is the same m_GMSModule object whose name the system dump reports as
        /// CURRENTCTRLSETS.
        /// </summary>
        public GMSModule PageModuleInfo
        {
            get
            {
                return (m_QueryRS.m_GMSModule);
            }
            set
            {
                m_QueryRS.m_GMSModule = value;
            }
        }

        public PageDataSet CurrentModuleData
        {
            get
            {
                return (m_QueryRS);
            }
        }

        public string GMSDatabaseName
        {
            get
            {
                return (CurrentModuleData.GMSDatabaseName);
            }
        }

        /// <summary>
        /// Any exception, such as a missing query set or module, yields 0 rather than propagating.
        /// </summary>
        public int CurrentModuleRecordID
        {
            get
            {
                try
                {
                    return (m_QueryRS.m_GMSModule.m_RecordID);
                }
                catch (Exception)
                {
                }

                return (0);
            }
        }

        /// <summary>
        /// Same fallback as CurrentModuleRecordID: 0 when the module cannot be reached.
        /// </summary>
        public int CurrentModuleID
        {
            get
            {
                try
                {
                    return (m_QueryRS.m_GMSModule.m_ModuleID);
                }
                catch (Exception)
                {
                }

                return (0);
            }
        }

        /// <summary>
        /// Returns 0 when no CurrentWGMSRecord is loaded.
        /// </summary>
        public int CurrentPersonID
        {
            get
            {
                if (CurrentWGMSRecord == null)
                {
                    return (0);
                }

                return (CurrentWGMSRecord.PersonID);
            }
        }

    }
}
