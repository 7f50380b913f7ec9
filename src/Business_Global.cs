/*
 * Defines the shared helpers for the business layer: a start/end time window, several result
 * carriers, a transaction base class, a terminal heartbeat record, a timestamped input queue and
 * per-terminal settings. TransactionBase routes every error through its ProcessHandle and its own
 * text buffer, and holds a static mail sender that picks one of two mail stacks depending on
 * whether the application is the center system. TerminalData keeps some of its flags on an
 * attached PELNEDOROneRuntime record and passes the Fingerprint, RFID, TerminalMode and
 * CSLNONEVersion properties through to it. TimePeriod serves two roles: it is a stopwatch through
 * Start and Stop, and it is an opening-hours window through IsBetween.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Web.Mail;
using System.Xml.Serialization;
using System.Diagnostics.CodeAnalysis;

namespace MelraBex
{
    /// <summary>
    /// Holds a start and end DateTime. Start, Stop and the Total* getters use it to measure elapsed
    /// time, and the IsBetween overloads use it to test whether an hour or a moment falls inside
    /// the window.
    /// </summary>
    [DebuggerDisplay("TimePeriod={ToTimePeriod}")]
    public class TimePeriod
    {
        /// <summary>
        /// Start of the period. A default instance leaves it at DateTime.MinValue until Start or a
        /// constructor sets it.
        /// </summary>
        public DateTime m_Strat;
        /// <summary>
        /// End of the period. A year below 1900 (for example the default MinValue) means "not
        /// stopped yet" to the duration getters, and they then stamp it with the current time.
        /// </summary>
        public DateTime m_End;

        public TimePeriod() { }
        public void Start() { m_Strat = DateTime.Now; }

        public TimePeriod(DateTime s, DateTime e)
        {
            m_Strat = s;
            m_End = e;
        }

        /// <summary>
        /// Parses "start-end" text split on '-'. For example, "08:30-17:00" yields today's 08:30
        /// and today's 17:00, because DateTime.Parse fills in the current date when given only a
        /// time. Text without '-' sets only the start. Any parse error is swallowed, so the fields
        /// keep whatever was assigned before the failure: both stay at MinValue if the start fails,
        /// and only the start is kept if the end fails.
        /// </summary>
        public TimePeriod(string text)
        {
            try
            {
                string[] line = text.Split('-');
                m_Strat = DateTime.Parse(line[0]);
                if (line.Length > 1)
                {
                    m_End = DateTime.Parse(line[1]);
                }
            }
            catch { }
        }

        /// <summary>
        /// Compares whole hours only, inclusive at both ends, so minutes are ignored. For example,
        /// a window of 08:30-17:00 accepts 8 and 17. When both ends have hour 0 the window counts
        /// as the full day and every hour passes.
        /// </summary>
        public bool IsBetween(int hour)
        {
            // 0,0 - 24小时         
            if (m_Strat.Hour == 0 && m_End.Hour == 0)
                return true;
            if (m_Strat.Hour <= hour && m_End.Hour >= hour)
                return true;

            return false;
        }

        /// <summary>
        /// Accepts every moment when both ends have hour 0. When start and end share a day-of-year,
        /// only the time of day of now is checked, at minute granularity, and its date is ignored.
        /// With 08:30-17:00, 08:29 is rejected, 08:30 is accepted, and 17:00:59 is accepted because
        /// seconds are not compared. When the window spans days, the full DateTime values are
        /// compared, so now's date matters.
        /// </summary>
        public bool IsBetween(DateTime now)
        {
            // 0,0 - 24小时         
            if (m_Strat.Hour == 0 && m_End.Hour == 0)
                return true;

            //是同一天 - 起始时间、结束时间不跨天
            if (m_Strat.DayOfYear == m_End.DayOfYear)
            {
                // Before the start hour, or in the start hour but before the start minute, the
                // moment is outside.
                if (now.Hour < m_Strat.Hour)
                    return false;
                if (now.Hour == m_Strat.Hour
                    && now.Minute < m_Strat.Minute)
                    return false;

                // The same checks mirrored for the end: a later hour, or the end hour with a later
                // minute, is outside.
                if (now.Hour > m_End.Hour)
                    return false;
                if (now.Hour == m_End.Hour
                    && now.Minute > m_End.Minute)
                    return false;

                return true;
            }

            //不是同一天 - 起始时间、结束时间跨天了
            if (m_Strat <= now && m_End >= now)
                return true;

            return false;
        }

        public string ToTimePeriod2
        {
            // Short "HH:mm-HH:mm" form, for example "08:30-17:00". ToTimePeriod below adds
            // seconds.
            get { return m_Strat.ToString("HH:mm") + "-" + m_End.ToString("HH:mm"); }
        }

        public string ToTimePeriod
        {
            get { return m_Strat.ToString("HH:mm:ss") + "-" + m_End.ToString("HH:mm:ss"); }
        }

        public string ToDatePeriod
        {
            // Date formats come from FormDataList constants, and the two ends are joined with '-'.
            get { return m_Strat.ToString(FormDataList.DATEFORMAT) + "-" + m_End.ToString(FormDataList.DATEFORMAT); }
        }

        public string ToDateTimePeriod
        {
            get { return m_Strat.ToString(FormDataList.DATETIMEFORMAT) + "-" + m_End.ToString(FormDataList.DATETIMEFORMAT); }
        }

        /// <summary>
        /// Pairs with Start: sets the end to the current time and returns the elapsed span. Calling
        /// it again moves the end forward.
        /// </summary>
        public TimeSpan Stop()
        {
            m_End = DateTime.Now;
            return m_End - m_Strat;
        }

        public TimeSpan TimeSpan
        {
            get
            {
                // Reading the span before Stop freezes the end at the first read, because the
                // field is overwritten. Later reads then return that same value, not a growing
                // one.
                if (m_End.Year < 1900) m_End = DateTime.Now;
                return m_End - m_Strat;
            }
        }
        public int TotalMinutes
        {
            get
            {
                if (m_End.Year < 1900) m_End = DateTime.Now;
                // The cast to int truncates, so a span of 90.9 minutes reports 90. The other
                // Total* getters truncate the same way.
                return (int)(m_End - m_Strat).TotalMinutes;
            }
        }
        public int TotalMilliseconds
        {
            get
            {
                if (m_End.Year < 1900) m_End = DateTime.Now;
                return (int)(m_End - m_Strat).TotalMilliseconds;
            }
        }
        public int TotalSeconds
        {
            get
            {
                if (m_End.Year < 1900) m_End = DateTime.Now;
                return (int)(m_End - m_Strat).TotalSeconds;
            }
        }
        public int TotalHours
        {
            get
            {
                if (m_End.Year < 1900) m_End = DateTime.Now;
                return (int)(m_End - m_Strat).TotalHours;
            }
        }

    }



    /// <summary>
    /// General execution result with error message
    /// </summary>
    [DebuggerDisplay("ErrorCode={ErrorCode}, RecordID={RecordID}")]
    [Serializable]
    public class CommonResults
    {
        //操作成功时构建, 或者操作失败原因
        public int RecordID;
        public int DataID;
        public object Results;
        public string Message;       
        public ACTIONERRORCODE ErrorCode;

        /// <summary>
        /// A default-built result means success, with ErrorCode NONE.
        /// </summary>
        public CommonResults() { this.ErrorCode = ACTIONERRORCODE.NONE; }

        public CommonResults(ACTIONERRORCODE code, string msg)
        {
            this.ErrorCode = code;
            this.Message = msg;
        }

        /// <summary>
        /// Carries only the exception message, tagged with ErrorCode EXCEPTION. The stack trace is
        /// not kept.
        /// </summary>
        public CommonResults(Exception ex)
        {
            this.ErrorCode = ACTIONERRORCODE.EXCEPTION;
            this.Message = ex.Message;
        }
        /// <summary>
        /// Sets only the record id. ErrorCode keeps the enum's zero value, because this constructor
        /// does not assign NONE.
        /// </summary>
        public CommonResults(int recid)
        {
            RecordID = recid;
        }

    }

    [DebuggerDisplay("StatusCode={StatusCode}, RecordID={RecordID}")]
    [Serializable]
    public class ServicesResults
    {
        //操作成功时构建, 或者操作失败原因
        public int RecordID;
        public int DataID;
        public string Message;
        public int StatusCode;

        /// <summary>
        /// StatusCode starts at -1 until a code is set, so a default instance is distinguishable
        /// from any code that is zero or above.
        /// </summary>
        public ServicesResults() { this.StatusCode = -1; }

        public ServicesResults(int code, string msg)
        {
            this.StatusCode = code;
            this.Message = msg;
        }
    }

    [DebuggerDisplay("Succe={Succe}, Message={Message}}")]
    [Serializable]
    public class VerifyResult
    {
        /// <summary>
        /// True means verification passed. The parameterless constructor gives success, and either
        /// message constructor gives failure.
        /// </summary>
        public bool Succe { get; set; }
        public string Message { get; set; }
        public string VoiceFile { get; set; }

        public VerifyResult()
        {
            Succe = true;
        }


        public VerifyResult(string msg)
        {
            Succe = false;
            Message = msg;
        }
        /// <summary>
        /// Builds the failure message with string.Format, which throws FormatException if the
        /// format refers to more arguments than were supplied.
        /// </summary>
        public VerifyResult(string format, params object[] args)
        {
            Succe = false;
            Message = string.Format(format, args);
        }
    }

    [DebuggerDisplay("Status={Status}, Message={Message}}")]
    [Serializable]
    public class TransactionResults
    {
        public int Status { get; set; }
        public string Message { get; set; }
        public DateTime DueDate { get; set; }

        public TransactionResults() { }
        /// <summary>
        /// Status and message are stored as given. DueDate stays at its default unless set
        /// afterwards.
        /// </summary>
        public TransactionResults(int r, string msg)
        {
            Status = r;
            Message = msg;
        }
    }

    /// <summary>
    /// Base for business transactions. It keeps the operator session and the ProcessHandle, and
    /// collects error text locally while also forwarding it to the handle.
    /// </summary>
    [DebuggerDisplay("WebPage={m_ProcessHandle.m_BzPage}")]
    public class TransactionBase : IDisposable
    {
        //操作者信息
        protected UserSessionBase _Operator;
        public UserSessionBase m_Operator { get { return _Operator; } }

        //流程状态
        public ProcessHandle m_ProcessHandle;
        /// <summary>
        /// Local accumulation of error text, with entries separated by CRLF. Dispose sets it to
        /// null, so the error methods must not be used after disposal.
        /// </summary>
        public StringBuilder m_ErrorMessage;

        //进入流程的时间
        public DateTime ActionDateTime;
        /// <summary>
        /// Captured at construction; DumpError reports the time elapsed since this moment.
        /// </summary>
        public DateTime ProcessDateTime;

        //通知后台的错误报告
        public ACTIONERRORCODE LastErrorCode;

        /// <summary>
        /// Reads straight from the handle, unlike LastErrorCode, which this class sets itself in
        /// SetErrorMessage.
        /// </summary>
        public ACTIONERRORCODE ErrorCode { get { return m_ProcessHandle.m_ErrorCode; } }
        public String ErrorMsg { get { return m_ProcessHandle.m_ErrorMsg; } }

        public TransactionBase(ProcessHandle ph, UserSessionBase user)
        {
            _Operator = user;
            ActionDateTime = DateTime.Now;
            ProcessDateTime = DateTime.Now;
            m_ProcessHandle = ph;
            m_ErrorMessage = new StringBuilder();
        }

        public virtual void Dispose()
        {
            m_ErrorMessage = null;
        }

        public void AddCheckPoint(string fmt, params object[] val)
        {
            m_ProcessHandle.AddCheckPoint(fmt, val);
        }

        public BzObject GetMasterBzObject()
        {
            return new BzObject(m_ProcessHandle);
        }

        /// <summary>
        /// When SYSFLAG_DISABLESAVE is on, the text is not executed but true is still returned.
        /// Callers cannot tell the two cases apart from the result.
        /// </summary>
        public bool DirectExecute(string text)
        {
            if (DataProcessorsBase.SYSFLAG_DISABLESAVE)
            {
                return true;
            }
            ActiveUserList.m_Application.DirectExecute(text);
            return true;
        }

        public void DumpDebugInfo(string text)
        {
            m_ProcessHandle.DumpDebugInfo(text);
            return;
        }

        public void DumpError(Exception ex)
        {
            DumpError(ex, "");
        }

        /// <summary>
        /// Records one error in three places. It appends to the local buffer, and when the handle
        /// has no page the text goes to the operator session instead. It always goes to the handle
        /// with its code. LastErrorCode is updated last, and only when the code is not 忽略不置错误值, so
        /// that code reports a message without changing the flow state.
        /// </summary>
        public void SetErrorMessage(string txt, ACTIONERRORCODE code)
        {
            if (m_ErrorMessage.Length > 0) m_ErrorMessage.Append("\r\n");
            m_ErrorMessage.Append(txt);

            if( m_ProcessHandle.m_BzPage == null)
            {
                m_Operator.SetErrorMessage(txt);
            }

            m_ProcessHandle.SetErrorMessage(code, txt);

            // 这个代码影响流程
            if (code != ACTIONERRORCODE.忽略不置错误值)
                LastErrorCode = code;
        }

        /// <summary>
        /// Clears the code on this object and the error on the handle, but leaves the local
        /// m_ErrorMessage text in place.
        /// </summary>
        public void ResetErrorMessage()
        {
            LastErrorCode = ACTIONERRORCODE.NONE;
            m_ProcessHandle.ResetErrorMessage();
        }

        public void SetVoiceFile(string file)
        {
            m_ProcessHandle.SetVoiceFile(file);
        }

        ///错误处理: 错误信息出现时候需要记录错误信息
        public void DumpError(Exception ex, String ErrorText)
        {
            // Always records a generic message with code Err30101 first, so LastErrorCode and the
            // handle reflect a failure whatever the exception was. The caller's text and elapsed
            // time are appended to the local buffer afterwards.
            SetErrorMessage("Errror!", ACTIONERRORCODE.Err30101);

            if (m_ErrorMessage.Length > 0) m_ErrorMessage.Append("\r\n");
            m_ErrorMessage.Append(ErrorText);
            m_ErrorMessage.Append(", TimeSpan:");
            // Appends the TimeSpan default format, for example "00:00:01.2345678" for a little
            // over one second since ProcessDateTime.
            m_ErrorMessage.Append((DateTime.Now - ProcessDateTime).ToString());

            //执行报错的功能
            System.Diagnostics.StackFrame sf = new System.Diagnostics.StackFrame(1, true);
            // Frame 1 is the direct caller of this method. When entry is through the one-argument
            // DumpError overload, that frame is the overload itself rather than the code that
            // raised the error.
            System.Reflection.MethodBase m = sf.GetMethod();
            DataProcessorsBase.DumpError(ex, m, m_ProcessHandle, ErrorText);
        }

        #region  Structural
        //简记Script Name
        public String ScriptName { get { return m_ProcessHandle.ScriptName; } }

        //发送Email
        public static void SendMail(string mailfrom, string mailto, string mailcc, string subject, string body, params string[] attachmentlist)
        {
            // Returns silently when no SMTP server is configured, when it is the literal "NONE",
            // or when there is no recipient. No error is reported in these cases.
            if (string.IsNullOrEmpty(ActiveUserList.m_Application.m_EmailSMTPServer) || ActiveUserList.m_Application.m_EmailSMTPServer == "NONE") return;
            if (string.IsNullOrEmpty(mailto)) return ;

            // The center system sends through System.Web.Mail as plain text and does not use
            // mailcc. Other installations use System.Net.Mail with an HTML body and the CC
            // address.
            if (ActiveUserList.m_Application.IsCenterSystem())
            {
                try
                {
                    System.Web.Mail.MailMessage msg = new System.Web.Mail.MailMessage();
                    if (string.IsNullOrEmpty(mailfrom))
                        msg.From = "donotreply@mailhost.example";
                    else
                        msg.From = mailfrom;
                    msg.To = mailto;

                    msg.Priority = MailPriority.Normal;
                    msg.BodyFormat = MailFormat.Text;
                    // An encoding setting of 1 selects UTF-8 and 2 selects GB2312. Any other value
                    // leaves the mail library's default body encoding.
                    if (ActiveUserList.m_Application.m_EmailEncoding == 1)
                        msg.BodyEncoding = System.Text.Encoding.UTF8;
                    else if (ActiveUserList.m_Application.m_EmailEncoding == 2)
                        msg.BodyEncoding = System.Text.Encoding.GetEncoding("GB2312");
                    msg.Subject = subject;
                    msg.Body = body;

                    // Attachments are file paths, each added Base64-encoded. The loop runs inside
                    // the try, so an attachment that cannot be created ends the send and is only
                    // logged.
                    for (int Index = 0; Index < attachmentlist.Length; Index++)
                    {
                        System.Web.Mail.MailAttachment ma = new System.Web.Mail.MailAttachment(attachmentlist[Index], System.Web.Mail.MailEncoding.Base64);
                        msg.Attachments.Add(ma);
                    }
                    // SmtpMail.SmtpServer is a static setting, so assigning it here affects every
                    // System.Web.Mail send in the process.
                    if (!string.IsNullOrEmpty(ActiveUserList.m_Application.m_EmailSMTPServer))
                        System.Web.Mail.SmtpMail.SmtpServer = ActiveUserList.m_Application.m_EmailSMTPServer;

                    // On a development site the message is built but not sent, yet the success
                    // line below is still logged.
                    if (!Utils.IsDevelopmentSite)
                        System.Web.Mail.SmtpMail.Send(msg);

                    Utils.ProcessMessage("SmtpMail to:{0} subject:{1}", mailto, subject);
                }
                catch (Exception ex)
                {
                    // Failures whose message contains "Invalid Address" go to the access report,
                    // and every other failure goes to the error log. Neither case rethrows.
                    if (ex.Message.Contains("Invalid Address"))
                        DataProcessorsBase.AccessReport("SendMail", "0.0.0.0", "SmtpMail Exception to:{0} subject:{1}, SMTP: {2}, {3}",
                            mailto, subject, ActiveUserList.m_Application.m_EmailSMTPServer, ex.Message);
                    else
                        DataProcessorsBase.PrintError("SmtpMail Exception to:{0} subject:{1}, SMTP: {2},  {3}",
                            mailto, subject, ActiveUserList.m_Application.m_EmailSMTPServer, ex.Message);
                }
            }
            else
            {
                try
                {
                    // Uses the same fallback sender address as the other branch when mailfrom is
                    // null or empty.
                    System.Net.Mail.MailMessage message = new System.Net.Mail.MailMessage(string.IsNullOrEmpty(mailfrom) ? "donotreply@mailhost.example" : mailfrom, mailto);
                    if (mailcc != null)
                    {
                        message.CC.Add(mailcc);
                    }
                    message.Priority = System.Net.Mail.MailPriority.Normal;
                    message.IsBodyHtml = true;
                    for (int Index = 0; Index < attachmentlist.Length; Index++)
                    {
                        System.Net.Mail.Attachment ma = new System.Net.Mail.Attachment(attachmentlist[Index]);
                        message.Attachments.Add(ma);
                    }
                    message.Subject = subject;
                    message.Body = body;
                    if (ActiveUserList.m_Application.m_EmailEncoding == 1)
                        message.BodyEncoding = System.Text.Encoding.UTF8;
                    else if (ActiveUserList.m_Application.m_EmailEncoding == 2)
                        message.BodyEncoding = System.Text.Encoding.GetEncoding("GB2312");
                    // The port comes from the "SMTPPort" configuration value, with 0 as the
                    // fallback. The server is the same application setting that was checked on
                    // entry.
                    System.Net.Mail.SmtpClient client = new System.Net.Mail.SmtpClient(ActiveUserList.m_Application.m_EmailSMTPServer, Utils.GetConfigurationInteger("SMTPPort", 0));
                    client.Send(message);

                    RuntimeInfoWriter.RuntimeReport("SendMail to:{0} subject:{1}", mailto, subject);
                }
                catch (Exception ex)
                {
                    DataProcessorsBase.PrintError("Mail.SmtpClient Exception to:{0} subject:{1}, SMTPServer: {2}, Message: {3}",
                        mailto, subject, ActiveUserList.m_Application.m_EmailSMTPServer, ex.Message);
                }
            }
        }
        #endregion

    }

    /// <summary>
    /// Heartbeat and runtime state of one terminal connection, stored in a cache keyed by string.
    /// Its expiry and update hooks do nothing, so entries are never reported as expired by
    /// IsExpired.
    /// </summary>
    [DebuggerDisplay("LibraryID={LibraryID}, ObjectKey={ObjectKey}, UserIPAddr={UserIPAddr}")]
    [Serializable]
    public class PELNEDOROneRuntime : OrdinalCache, IExpirableCache<string, PELNEDOROneRuntime>
    {
        //Heart-Beartruntime状况
        public int Serial { get; set; }
        public int LibraryID { get; set; }
        public string LibraryName { get; set; }
        public string Mode { get; set; }
        public int Status { get; set; }     // 0 unknown 1 alive 2 error
        public DateTime Connect { get; set; }
        public DateTime LastCall { get; set; }
        public int ErrorCode { get; set; }
        public string UserName { get; set; }

        public bool RFID { get; set; }
        public bool Fingerprint { get; set; }
        public TERMINALMODE TerminalMode { get; set; }

        public int DebugLevel { get; set; }        
        public int FingerprintNumber { get; set; }
        public int RFIDNumber { get; set; }
        public int TouchMachines { get; set; }        // 0 IR 1 Touch

        //上面源于cslnone的配置
        public string ObjectKey { get; set; }
        public string MachineName { get; set; }
        public string UserIPAddr { get; set; }
        public string Ver { get; set; }
        public int CSLNONEVersion { get; set; }
        public bool IsExpired
        {
            get
            {
                // Always false, so entries do not expire through this property.
                return false;
            }
        }
        public string TerminalSettings { get; set; }

        /// <summary>
        /// Left empty: the cache's update hook copies nothing from rhs into this entry.
        /// </summary>
        public void UpdateCacheData(PELNEDOROneRuntime rhs)
        {
        }

        public string GetCacheChangeLog(PELNEDOROneRuntime olditem)
        {
            // Returns null, meaning no change-log text is produced for an updated entry.
            return null;
        }

        public void CacheInit(string Key)
        {
        }
    }

    /// <summary>
    /// FIFO of incoming external data that also tracks when the last item arrived, through an aging
    /// timer.
    /// </summary>
    [DebuggerDisplay("Count={Count}, Elapsed={LastReceiveTime.ElapsedMilliseconds}")]
    public class ExternalDataQueue : Queue<ExternalData>
    {
        public bool HasTestData { get; set; }
        public bool StopProcessInput { get; set; }
        public ObjectAging LastReceiveTime { get; set; }

        public ExternalDataQueue()
        {
            LastReceiveTime = new ObjectAging();
        }

        /// <summary>
        /// Enqueues and then refreshes LastReceiveTime, so the elapsed time shown in the debugger
        /// display restarts with each item added.
        /// </summary>
        public void AddQueue(ExternalData.Type t, PageInfo p, String d)
        {
            this.Enqueue(new ExternalData(t, p, d));
            LastReceiveTime.Update();
        }
    }



    /// <summary>
    /// Per-terminal display and behavior settings. Four of its properties pass through to the
    /// attached PELNEDOROne runtime record.
    /// </summary>
    [Serializable]
    public class TerminalData
    {
        public Int32 CSLNOneUserID { get; set; }
        public CacheAging ActionTime { get; set; }

        public bool TestMode { get; set; }
        public bool PasswordProtected { get; set; }
        public bool TerminalAutoLogin { get; set; }
        public bool VoicePrompts { get; set; }
        public bool LowResolution { get; set; }

        public bool WechatUserInfo { get; set; }
        public bool PatronCheckinInfo { get; set; }
        public bool AnnounceMessage { get; set; }
        public bool UncheckoutReport { get; set; }
        public bool SaveSecurityRecord { get; set; }
        public bool AllowUserLogin { get; set; }
        public bool VirtualKeyboard { get; set; }
        public bool AsyncWrite { get; set; }
        public bool CheckoutMonitor { get; set; }
        public bool PatronMonitor { get; set; }
        /// <summary>
        /// Not initialized by the constructor, so it stays null until assigned.
        /// </summary>
        public List<int> LocationList { get; set; }
        public int LocationID { get; set; }
        public int PatronCheckin { get; set; }
        public string PatronFullName { get; set; }
        public bool PatronInfoReader { get; set; }
        public bool DisablePrinting { get; set; }


        public string HomeUrl { get; set; }

        public bool Vertical { get; set; }      //竖屏显示
        public bool NewCSLNOneApp { get; set; }

        public string MachineID { get; set; }   //终端机机器编号，借阅、归还时通知用

        public Int32 DisplayStyle { get; set; }
        public Int32 PatronNameStyle { get; set; }

        public Int32 AutoPlayVideo { get; set; }
        public String VideoFile { get; set; }
        public String ImageFile3C { get; set; }
        public String PageTitle { get; set; }
        
        public String DeviceLabel { get; set; }
        public String QRCodeFile { get; set; }
        public THIRDPARTY FaceRecognition { get; set; }
        public RECOGNITIONDEVICE RecognitionDevice { get; set; }
        public bool DoubleConfirm { get; set; }
        public bool ExternalSearch { get; set; }
        public bool BookBarcode { get; set; }
        
        
        public int TodayCheckoutCount { get; set; }
        public int TodayCheckinCount { get; set; }

        public int Countdown { get; set; }      // 个性化
        public MAINCHART MainGraphicChart { get; set; }
        public PIECHART GraphicChart2 { get; set; }

        public DocumentsObjectList LastContents { get; set; }

        public bool AutoCreateUser { get; set; }
        public bool AccessCountChart { get; set; }
        public Int32 AutoScroll { get; set; }
        public String Message1 { get; set; }
        public String Message2 { get; set; }
        public String Message3 { get; set; }
        public String Message4 { get; set; }
        public Int32 MessageFontSize { get; set; }
        public Int32 ScreenHeight { get; set; }
        public String StyleText { get; set; }

        /// <summary>
        /// The runtime record that backs Fingerprint, RFID, TerminalMode and CSLNONEVersion. While
        /// it is null those properties read as false, NONE or 0, and writes to them are dropped
        /// silently.
        /// </summary>
        public PELNEDOROneRuntime PELNEDOROne { get; set; }

        public String 借阅排行榜月或年 { get; set; }          //终端机借阅排行榜,分月和年
        public bool 检索总分馆馆藏数据 { get; set; }      //终端机检索查询时，是否同时检索分馆数据，检索总馆时候需要用到

        public int DepartmentID { get; set; }         // for TERMINALMODE.BORROWREAD

        /// <summary>
        /// Reads from the runtime record, giving false when no record is attached. A set with no
        /// record attached changes nothing, so reading it back still gives false.
        /// </summary>
        public bool Fingerprint
        {
            get { return PELNEDOROne != null && PELNEDOROne.Fingerprint; }
            set { if (PELNEDOROne != null) PELNEDOROne.Fingerprint = value; }
        }

        public bool RFID
        {
            get { return PELNEDOROne != null && PELNEDOROne.RFID; }
            set { if (PELNEDOROne != null) PELNEDOROne.RFID = value; }
        }

        public TERMINALMODE TerminalMode
        {
            // Falls back to TERMINALMODE.NONE without a runtime record.
            get { if( PELNEDOROne != null) return PELNEDOROne.TerminalMode; return TERMINALMODE.NONE; }
            set { if (PELNEDOROne != null) PELNEDOROne.TerminalMode = value; }
        }

        public int CSLNONEVersion
        {
            // Falls back to 0 without a runtime record.
            get { if (PELNEDOROne != null) return PELNEDOROne.CSLNONEVersion; return 0; }
            set { if (PELNEDOROne != null) PELNEDOROne.CSLNONEVersion = value; }
        }

        public TerminalData()
        {
            // AutoPlayVideo defaults to 20. The constructor assigns no other numeric default apart
            // from the two counters below.
            AutoPlayVideo = 20;

            // Both daily counters start at -1 rather than 0, so a real count of zero can be told
            // apart from no count.
            TodayCheckoutCount = -1;
            TodayCheckinCount = -1;

            NewCSLNOneApp = true;
            // Default prompt messages are filled in only on a development site. Elsewhere they
            // stay null until configured.
            if (Utils.IsDevelopmentSite)
            {
                Message1 = "请将图书放置于图书感应区域，使用身份证/条码借阅证/指纹进行识别借阅。";
                Message2 = "请将图书放置于图书感应区域。";
                Message3 = "请使用身份证/条码借阅证/指纹进行识别。";
            }

            // Assigns a DateTime to a CacheAging property, which compiles only through a
            // conversion that CacheAging defines from DateTime.
            ActionTime = DateTime.Now;
        }
    }

}
