/*
 * Bridges the signed-in user's session state and the raw request for a page. Properties expose the
 * user's current record and group profile. The error setters write into m_CurrentUser unless
 * m_SuppressError is set, and PageRedirect sends the browser elsewhere with guards for iframes and
 * repeated redirects. GetAllUserInput picks form or query-string values, and GetUserInput screens
 * guest IPs and then passes each lowercased, trimmed pair to m_QueryRS. Most remaining helpers
 * parse numbers and dates leniently, returning 0 or 1990-01-01 on bad input, or clean, escape and
 * re-encode text between UTF-8, code page 936 and ActiveUserList.DefaultEncoder.
 */
using System;
using System.Data;
using System.Text;
using System.IO;
using System.Threading;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Reflection;
using System.Collections.Specialized;
using System.Security.Permissions;

using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

using System.Linq;
using Newtonsoft.Json.Linq;

namespace MelraBex {
	public partial class WebPageLib : System.Web.UI.Page {

	/// <summary>
	/// While a record is being re-entered (m_ReEnterRecID &gt; 0), the verification record is
	/// returned instead of the current one. Before that, it is given the current record's module
	/// access rights, so both records grant the same rights.
	/// </summary>
	public WGMSRecord CurrentWGMSRecord {
		get {
			if (m_ReEnterRecID > 0) {
				m_CurrentUser.VerificationWGMSRecord.m_ModuleAccessRights = m_CurrentUser.CurrentWGMSRecord.m_ModuleAccessRights;
				return (m_CurrentUser.VerificationWGMSRecord);
			}
			return (m_CurrentUser.CurrentWGMSRecord);
		}
	}
	public int PageLength {
		// Read through CurrentUserGroup, so each access calls GetGroupProfile again rather than
		// caching the profile.
		get{return(CurrentUserGroup.m_PageLength);}
	}
	public GroupProfile CurrentUserGroup {
		get {
			return(m_CurrentUser.GetGroupProfile());
		}
	}

	public int CurrentUserGroupID {
		get {
			return(m_CurrentUser.GetGroupProfile().m_GroupID);
		}
	}


	public bool IsWechat {
		get {
			return(m_ProcessHandle.m_RequestInfo.Wechat);
		}
	}

	public virtual string BuildSignInTimeInfo()
	{
		return("");
	}
	public virtual string BuildDownloadData(PageAttribute DocId)
	{
		return("");
	}
	public string GetErrorMessage()
	{
		return(m_CurrentUser.ErrorMessage);
	}

	public void SetVoiceFile(string file)
	{
		m_CurrentUser.m_VoiceFile = file;
	}

	public virtual void SetMessage(string fmt, params object [] val) {
		if(m_SuppressError) {
			return;
		}
		// fmt and val go through String.Format, so a literal brace in fmt must be doubled or the
		// call throws FormatException.
		m_CurrentUser.SetErrorMessage(String.Format(fmt, val));
	}

        public void SetErrorMessage(ACTIONERRORCODE code, string fmt, params object[] val)
        {
		if(m_SuppressError) {
			return;
		}
		SetErrorMessage(code, String.Format(fmt, val));
	}
        /// <summary>
        /// Besides the suppression check, only the message is always stored. With
        /// ACTIONERRORCODE.忽略不置错误值 the user's existing m_ErrorCode is left untouched, so a caller
        /// can add text without overwriting an earlier code.
        /// </summary>
        public virtual void SetErrorMessage(ACTIONERRORCODE code, string  txt) {
		if(m_SuppressError) {
			return;
		}
		m_CurrentUser.SetErrorMessage(txt);
		if(code != ACTIONERRORCODE.忽略不置错误值) {
			m_CurrentUser.m_ErrorCode =code;
		}
	}
	public void ResetErrorMessage() {
		m_CurrentUser.ResetErrorMessage();
	}

	public string GetLoginInfo() {
		// The key carries the login ID, an empty second argument, and an expiry of now plus
		// MaxUserSessionTimeout hours.
		UserAccessKey UserKey = new UserAccessKey(m_CurrentUser.LoginID.ToString(), "", DateTime.Now.AddHours(UserSessionData.MaxUserSessionTimeout));
		return(UserKey.AccessKey);
	}
	
        /// <summary>
        /// Caches the folder name in FolderName on first use, so later changes to HttpContext.Items
        /// within the same page object are not seen.
        /// </summary>
        public string GetCurrentFolderName()
        {
            if (FolderName == null)
                FolderName = GetCurrentFolderName(this);
            return (FolderName);
        }


public static string GetCurrentFolderName(System.Web.UI.Page _page) {
		try
        {
            // Falls back to the portal domain name when no folder was stored for this request. The
            // catch covers calls made without a current HttpContext. A stored name is lowercased
            // before use.
            if (HttpContext.Current.Items["FolderName"] == null)
                return (ActiveUserList.m_Application.m_PortalDomainName);
            return (HttpContext.Current.Items["FolderName"].ToString().ToLower());
        }
        catch ( Exception )
        {
            return (ActiveUserList.m_Application.m_PortalDomainName);
        }
	}

	public virtual int GetCurrentProjectID() {
		return(0);
	}
	
	
	public virtual string CurrentPath() {
		return (HomeURL);	
	}
	
	/// <summary>
	/// Goes through PageRedirect, so the iframe and redirect-count guards also apply to a reload.
	/// </summary>
	public void PageReload() {
		PageRedirect(URLBuilder(null));
	}

	/// <summary>
	/// Unlike PageRedirect, this skips the iframe and count checks and does not catch the
	/// ThreadAbortException that Response.End raises, so that exception reaches the caller.
	/// </summary>
	public void BasePageRedirect(string page)
	{
		Response.Clear();
		Response.Redirect(page);
		Response.End();
	}

	public virtual void PageRedirect(string page) {
		try {
			if (String.IsNullOrEmpty(page)) {
				return;
			}
			// Inside an iframe the redirect is only logged and skipped, so the outer page keeps
			// control.
			if (m_Inframe) {
				Utils.UserActivityLog("忽略跳转 （iframe)");
				return;
			}
			// The per-user redirect counter stops loops once it exceeds MAXREDIRECTEDCOUNT, but
			// only when the session has no Terminal set. The counter is incremented on every
			// redirect that passes this check.
			if (m_WebUserSession.Terminal == null && m_CurrentUser.m_RedirectedCount > MAXREDIRECTEDCOUNT) {
				Utils.UserActivityLog("Max page redirected count excessed");
				m_ProcessHandle.m_RequestInfo.UpdateStatus("Redirect Error");
				return;
			}
			m_CurrentUser.m_RedirectedCount++;
			m_ProcessHandle.m_RequestInfo.UpdateStatus("Redirect");

			// Any URL not starting with "http" (case-insensitive) is taken as relative to
			// CurrentPath(). For example, "list.aspx" becomes HomeURL + "list.aspx" unless a
			// subclass overrides CurrentPath.
			if (page.ToLower().StartsWith("http") == false) {
				page = CurrentPath() + page;
			}
			Response.Clear();
			Response.Redirect(page);
			// Response.End aborts the thread with ThreadAbortException. That normal outcome is
			// swallowed below, while any other failure is passed to DumpError.
			Response.End();
		}
		catch (ThreadAbortException) {
		}
		catch (Exception _error) {
			DumpError(_error);
		}
	}

	public static void CopyFile(string srcPath,string dstPath)
	{
		FileIOPermission SourcePermission = new FileIOPermission(FileIOPermissionAccess.Read, Path.GetFullPath(srcPath));
		SourcePermission.AddPathList(FileIOPermissionAccess.Write | FileIOPermissionAccess.Append, Path.GetFullPath(dstPath));
		// Demand checks that callers hold read access to the source and write access to the
		// destination. Assert then lets the copy run under that permission set.
		SourcePermission.Demand();
		SourcePermission.Assert();

		FileInfo fiSrc=new FileInfo(srcPath);
		FileInfo fiDst=new FileInfo(dstPath);
		Stream sr=fiSrc.Open(FileMode.Open,FileAccess.Read,FileShare.Read);
		FileStream fs=fiDst.Open(FileMode.Create,FileAccess.Write,FileShare.None);
		try {

		//If the source is small enough just read it as buffer
		if(fiSrc.Length> Int32.MaxValue )
			throw new Exception("CopyFile requires that the source file be less than 2GB.");
		// The whole source is read into a single buffer of its length, so memory use equals the
		// file size.
		byte [] buf=new byte[(int)fiSrc.Length];
		sr.Read(buf,0,(int)fiSrc.Length);
		fs.Write(buf,0,(int)fiSrc.Length);

		}
		finally {
		sr.Close();
		fs.Close();
		}
	}

	/// <summary>
	/// Clamps only the end of the range. For example, ("abcdef", 4, 5) has 4+5 &gt; 6 and returns
	/// "ef", while ("abcdef", 1, 2) returns "bc". Null or empty text returns "".
	/// </summary>
	public static String	GetSubstring(string text, int start , int length)
	{
		if(text == null || text.Length ==0) {
			return("");
		}

		if(start + length > text.Length) {
			return (text.Substring(start));
		}
		else {
			return(text.Substring(start, length));
		}
	}

	/// <summary>
	/// Parses val as hexadecimal into an int. "1A" gives 26, and "FFFFFFFF" gives -1. Empty, null
	/// or malformed input, or overflow, ends up as 0 because every exception is swallowed.
	/// </summary>
	public static int ConvertHexToInt64(string val) {
		int _value = 0;
		try {
			if (val.Length > 0) {
				_value = int.Parse(val, System.Globalization.NumberStyles.HexNumber);
			}
		}
		catch (Exception ) {
		}
		return (_value);
	}

	public static UInt64 ConvertToInt64(string val) {
		// IsDigit accepts a leading '-', but Convert.ToUInt64 throws on negatives, so "-5" returns
		// 0 through the catch.
		if (val == null || IsDigit(val) == false) {
			return 0;
		}
		UInt64 _value = 0;
		try {
			if (val.Length > 0) {
				_value = Convert.ToUInt64(val);
			}
		}
		catch (Exception ) {
		}
		return (_value);
	}

	public static Int32 ConvertToInt32(string val) {
		// The IsDigit gate rejects signs other than a leading '-', spaces and decimals before
		// parsing. Overflow, such as "3000000000", is caught and yields 0.
		if(val == null || IsDigit(val) == false) {
			return 0;
		}
		Int32 _value = 0;
		try {
			if(val.Length > 0) {
				_value = Convert.ToInt32(val);
			}
		}
		catch(Exception ){
		}
		return(_value);
	}

	public static Int16 ConvertToInt16(string val) {
		// Same gate as ConvertToInt32. Values outside the Int16 range, such as "40000", overflow
		// inside Convert.ToInt16 and return 0.
		if(val == null || IsDigit(val) == false) {
			return 0;
		}
		Int16 _value = 0;
		try {
			if(val.Length > 0) {
				_value = Convert.ToInt16(val);
			}
		}
		catch(Exception ){
		}
		return(_value);
	}
	public static double ConvertToFloat(string val) {
		if(val == null || Utils.IsNumeric(val) == false) {
			return 0;
		}
		double _value = 0;
		try {
			if(val.Length > 0) {
				_value = Convert.ToDouble(val);
			}
		}
		catch(Exception ){
		}
		return(_value);
	}

	public static decimal ConvertToDecimal(string val) {
		if (val == null || Utils.IsNumeric(val) == false) {
			return 0;
		}
		decimal _value = 0;
		try {
			if (val.Length > 0) {
				_value = Convert.ToDecimal(val);
			}
		}
		catch (Exception) {
		}
		return (_value);
	}


	/// <summary>
	/// Checks run in a fixed order and the first failure returns its code: 16 for a wrong fixed
	/// length, 1&lt;&lt;30 for empty input when EMPTY is set, 32 for exceeding a positive maximum
	/// length, and 64 for a non-digit under NUMBERONLY. Because fixed length is tested first, empty
	/// input with FIXEDLENGTH and len 3 returns 16, not 1&lt;&lt;30. A null str throws.
	/// </summary>
	public static int IsValidInputeField(string str, int len, VERIFYTYPE vtype) {

		if((vtype & VERIFYTYPE.FIXEDLENGTH)!= 0) {
			if(len != str.Length) {
				return(16);
			}
		}
		if(str.Length == 0 && (vtype & VERIFYTYPE.EMPTY) != 0) {
			return(1<<30);
		}
		if((vtype & VERIFYTYPE.MAXLENGTH)!= 0) {
			if(len > 0) {
				if(str.Length >len){
					return(32);
				}
			}
		}
		if((vtype & VERIFYTYPE.NUMBERONLY)!= 0) {
			for(int i = 0; i < str.Length ; i++) {
				if(!Char.IsDigit(str[i])) {
					return(64);
				}
			}
		}
		return(0);
	}
	/// <summary>
	/// Empty input counts as valid, and len &lt;= 0 means no length limit. For example, ("123", 2)
	/// is false and ("12a", 0) is false.
	/// </summary>
	public static bool IsValidNumericField(string str, int len) {
		if(str.Length ==0) {
			return(true);
		}
		if(len > 0) {
			if(str.Length > len) {
				return(false);
			}
		}
		for(int i = 0; i < str.Length ; i++) {
			if(!Char.IsDigit(str[i])) {
				return(false);
			}
		}
		return(true);
	}

	/// <summary>
	/// Only the first character may be '-', so "-12" is true and "1-2" is false. A lone "-" passes
	/// this check, and callers then hit the parse failure path. Char.IsDigit also accepts non-ASCII
	/// decimal digits.
	/// </summary>
	public static bool IsDigit(string str) {
		if(str.Length == 0) {
			return(false);
		}
		for(int i = 0; i < str.Length ; i++) {
			if(i == 0 && str[i] == '-') {
				continue;
			}
			if(!Char.IsDigit(str[i])) {
				return(false);
			}
		}
		return(true);
	}


	/// <summary>
	/// Same as IsDigit but with no sign allowance. Empty input is false, and null throws.
	/// </summary>
	public static bool IsPureDigit(string str) {
		if(str.Length == 0) {
			return(false);
		}
		for(int i = 0; i < str.Length ; i++) {
			if (!Char.IsDigit(str[i])) {
				return(false);
			}
		}
		return(true);
	}

	/// <summary>
	/// Strips only ASCII '0'..'9' from the front, so "12ab3" becomes "ab3". All-digit input becomes
	/// "".
	/// </summary>
	public static string RemoveLeadingNumber(string str) {
		if(str == null || str.Length == 0) {
			return("");
		}
		int i;
		for(i = 0; i < str.Length ; i++) {
			if (str[i] < '0' || str[i] > '9') {
				break;
			}
		}
		return(str.Substring(i));
	}

	public static int GetIntNumberValue(string str) {
		return((int)Utils.GetNumberValue(str));
	}


	/// <summary>
	/// '&amp;' is replaced first so that the '&amp;' inside the newly inserted &amp;gt; and
	/// &amp;lt; entities is not escaped a second time.
	/// </summary>
	public static string ScanHTMLTag(string txt) {
		//<> -> & ;  &lt; &gt;
		return(txt.Replace("&", "&amp;").Replace(">", "&gt;").Replace("<", "&lt;"));
	}


	public virtual void InitializeUserInput() {

	}
	public virtual void GetUserInputDefaultItems(NameValueCollection list) {

	}

	/// <summary>
	/// Accepts years 1901 through 2049 only. Otherwise it records a 必须是日期 error, with the value
	/// formatted by the DATETIMEEDITFMT label, and returns false.
	/// </summary>
	public bool VerifyUseInputDateTimeValue(string dtname) {
		DateTime _value = ValueDateTime(dtname);
		if (_value.Year > 1900 && _value.Year < 2050) {
			return (true);
		}
		SetErrorMessage(ACTIONERRORCODE.必须是日期, ConstLabel.GetLabel(ConstLabel.LABEL.CL_时间越界, _value.ToString(ConstLabel.GetLabel(ConstLabel.LABEL.DATETIMEEDITFMT))));
		return(false);
	}

	public virtual void GetUserInput(NameValueCollection list) {
		// An expired system reads no input at all, so InitializeUserInput does not run either.
		if (ActiveUserList.m_Application.SystemExpires) {
			return;
		}

		if(IsGuest()) {
			try {
				IPAccessCtrl IpCtrl;
				if (ActiveUserList.m_Application.AccessDenied(m_WebUserSession.IPAddress, out IpCtrl))
				{
					RuntimeDebugInfo("拒绝访问 AccessDenied ({0}), AccessCtrl={1}， ", m_WebUserSession.IPAddress, IpCtrl.AccessCtrl);
					// Guests from a denied IP with AccessCtrl of 50 or more and no OpenID get
					// error code "9001" and user ID -99, and their input is not read. Lower
					// control levels are only logged.
					if (IpCtrl.AccessCtrl >= 50 && String.IsNullOrEmpty(m_CurrentUser.OpenID)) {
						m_WebUserSession.m_ErrorCode = "9001";
						m_CurrentUser.m_USERID = -99;
						return;
					}
				}
			}
			catch (Exception _error) {
				DumpError(_error);
			}
		}

		m_ProcessHandle.m_RequestInfo.UpdateStatus("GetUserInput1");
		String theKey = null;
		String theValue = null;
		try {
			// InitializeUserInput and ResetErrorMessage run before the empty-list check, so a
			// request with no parameters still gets the subclass defaults and a cleared error.
			InitializeUserInput();
			ResetErrorMessage();

			if(list == null || list.Count == 0) {
				return ;
			}

			if(ActiveUserList.SYSFLAG_SAVEALLSUBMITS){
				SaveSubmitHistory();
			}
			m_ProcessHandle.m_RequestInfo.UpdateStatus("GetUserInput2");
			foreach(string key in list.Keys) {
				if(String.IsNullOrEmpty(key)) continue;
				theKey = key.ToLower();
				// Keys are lowercased, and keys that are empty, longer than 100 characters, or
				// exactly "_" are skipped. The value lookup uses the lowercased key, which relies
				// on the collection matching keys case-insensitively.
				if(theKey.Length ==0 || theKey.Length >100 || theKey == "_") continue;
				theValue = list[theKey].ToString().Trim();
				// Values are trimmed before being stored. The last argument is 5 for a system
				// general admin and 10 otherwise.
				m_QueryRS.AddUserInput(this, theKey, theValue, IsSystemGeneralAdmin() ? 5 : 10);
			}
		}
		catch(Exception error) {
			// Logs the key being processed when the failure occurred and saves the submission
			// history, even when SYSFLAG_SAVEALLSUBMITS is off.
			DumpError(error, "theKey:{0}", theKey);
			SaveSubmitHistory();
		}
		finally {
			m_ProcessHandle.m_RequestInfo.UpdateStatus("GetUserInputEnd");
		}

	}
	/// <summary>
	/// Form fields take priority. The query string is read only when the form is empty, so the two
	/// are never merged.
	/// </summary>
	public void GetAllUserInput() {
		if(Request.Form.Count == 0) {
			GetUserInput(Request.QueryString);
			return;
		}
		GetUserInput(Request.Form);
	}


	/// <summary>
	/// Normalises any string DateTime.Parse accepts into the current culture's default format.
	/// Unparseable or null input yields "".
	/// </summary>
	public static string CheckDateTimeString(string strLine) {
		try {
			DateTime _dt = DateTime.Parse(strLine);
			return(_dt.ToString());
		}
		catch {
		}
		return("");
	}

	/// <summary>
	/// Expects month/day[/year] despite the variable names: date holds the month (1-12) and month
	/// holds the day (1-31). Every rejection returns 1990-01-01, which cannot be a valid result
	/// because years are limited to 1991-2050.
	/// </summary>
	public static DateTime GetDateTimeFromString(string strLine) {
		string date = "";
		string month = "";
		string year = "";

		if (strLine.Length == 0) {
			return (new DateTime(1990, 1, 1));
		}

		int pend = 0;
		int pdot = strLine.IndexOf("/", pend);
		if (pdot < 1) return (new DateTime(1990, 1, 1));
		date = strLine.Substring(pend, pdot - pend);
		if (!Utils.IsNumber(date)) return (new DateTime(1990, 1, 1));
		if (Convert.ToInt32(date) < 1 || Convert.ToInt32(date) > 12) return (new DateTime(1990, 1, 1));
		pend = pdot + 1;

		pdot = strLine.IndexOf("/", pend);
		if (pdot < 1) {
			month = strLine.Substring(pend);
		}
		else {
			month = strLine.Substring(pend, pdot - pend);
			pend = pdot + 1;
			year = strLine.Substring(pend);
		}
		if (!Utils.IsNumber(month)) return (new DateTime(1990, 1, 1));
		if (Convert.ToInt32(month) < 1 || Convert.ToInt32(month) > 31) return (new DateTime(1990, 1, 1));
		// A missing year defaults to 2001. Short years are widened: "5" becomes "2005" and "24"
		// becomes "2024".
		if (year.Length == 0) year = "2001";
		if (!Utils.IsNumber(year)) return (new DateTime(1990, 1, 1));
		//adding this to guard against premature years
		if (Convert.ToInt32(year) < 10) year = "200" + year;
		if (Convert.ToInt32(year) < 100) year = "20" + year;
		if (Convert.ToInt32(year) < 1991 || Convert.ToInt32(year) > 2050) return (new DateTime(1990, 1, 1));
		// The day is checked against the real month length, so "2/30/2024" is rejected while
		// "2/29/2024" gives 2024-02-29.
		if (Convert.ToInt32(month) > DateTime.DaysInMonth(Convert.ToInt32(year), Convert.ToInt32(date))) return (new DateTime(1990, 1, 1));
		DateTime thedate = new DateTime(Convert.ToInt32(year), Convert.ToInt32(date), Convert.ToInt32(month));
		return (thedate);
	}

	public void CreateAccessLog() { 
		// Submissions are logged with type "SUBMIT" and ordinary views with an empty type.
		if(SubmitMode) {
			CreateAccessLog("SUBMIT");
		}
		else {
			CreateAccessLog("");
		}
	}

	public void CreateAccessLog(string type) {
		// Logging happens only when m_7902Site is set and the user has not disabled logging.
		if(ActiveUserList.m_7902Site) {
			try {
				if (m_CurrentUser.m_DisableLog) {
					return;
				}
				// The log entry is built as script name plus query string, then "->LogInfo" if
				// any, then ";SaveID=" for submits. LogInfo is cleared after a successful write so
				// it is not repeated in the next entry.
				string DocInfo = ScriptName + "?" +Request.ServerVariables["QUERY_STRING"] ;
				if(LogInfo.Length > 0) {
					DocInfo += "->" + LogInfo;
				}
				if(SubmitMode) {
					DocInfo += ";SaveID=" + SaveID;
				}
				ActiveUserList.m_Application.CreateAccessLog(type, m_CurrentUser, RecordID, DocInfo);
				LogInfo = "";
			}
			catch(Exception e) {
				DumpError(e);
			}
		}
	}
#region  OBSOLETE
	/// <summary>
	/// Returns the first path segment after the application path and sets CurrentPage as a side
	/// effect. For example, ApplicationPath "/app" and SCRIPT_NAME "/App/Admin/x.aspx" give vfs_pos
	/// 5 and "admin". A script directly under the root has no further '/', so IndexOf returns -1
	/// and "" is returned.
	/// </summary>
	public virtual string GetSubFolder() {
		int vfs_pos = Request.ApplicationPath.Length;
		String scriptName = Request.ServerVariables["SCRIPT_NAME"];
		CurrentPage = scriptName.ToLower();
		if (CurrentPage[vfs_pos] == '/') {
			vfs_pos ++;
		}
		int posEnd = CurrentPage.IndexOf("/", vfs_pos);
		if(posEnd < 2) {
			return("");
		}
		string SubPath = CurrentPage.Substring(vfs_pos, posEnd - vfs_pos);
		return(SubPath);
	}
#endregion

	/// <summary>
	/// Counts words that start with any listed keyword, at most one match per word, comparing
	/// case-insensitively. The text is first reduced to letters and single spaces. For example,
	/// "Buy now, CHEAP!" with ["buy","che"] becomes "buy now cheap" and scores 2. The count is
	/// returned as a float.
	/// </summary>
	public static float AnalysisMessage(string _text, string [] wordlist) {
		if(_text == null || _text.Length == 0 || wordlist == null || wordlist.Length == 0) {
			return(0);
		}

		string text = RemoveNoneTextChar(_text.ToLower());
		int matched = 0;
		int last = text.Length;
		int i = 0;
		while(i < text.Length) {
			for(int j = 0; j < wordlist.Length ; j ++) {
				string keystr = wordlist[j];
				if(last - i >= keystr.Length && String.Compare(text.Substring(i, keystr.Length), keystr, true) == 0) {
					matched ++;
					break;
				}
			}
			// After testing a word start, these loops skip the rest of the word and then any
			// spaces or punctuation, so the next pass begins at the next word.
			for(i++ ; i < text.Length && !Char.IsPunctuation(text[i]) && text[i] != ' '; i++) ;
			for( ; i < text.Length && (Char.IsPunctuation(text[i]) || text[i] == ' '); i++) ;
		}
		return(matched);
	}
	/// <summary>
	/// Unlike the static Convert helpers, there is no digit pre-check here. A bad value is logged
	/// through DataProcessorsBase.DumpError together with the offending string, and 0 is returned.
	/// </summary>
	public int ConvertInt(string str) {
		try {
			if(str == null || str.Length == 0) {
				return(0);
			}
			return(Convert.ToInt32(str));
		}
		catch(Exception error) {
			DataProcessorsBase.DumpError(error, MethodBase.GetCurrentMethod(), this.m_ProcessHandle, str);
			return(0);
		}
	}

	public double ConvertNumber(string str) {
		try {
			if(str == null || str.Length == 0) {
				return(0);
			}
			return(Convert.ToDouble(str));
		}
		catch(Exception error) {
			DataProcessorsBase.DumpError(error, MethodBase.GetCurrentMethod(), this.m_ProcessHandle, str);
			return(0);
		}
	}

	public static bool StringHasChinese(string orgtxt) {
		if(orgtxt == null || orgtxt.Length == 0) {
			return(false);
		}
		for(int i = 0; i < orgtxt.Length ; i ++) {
			// Any code unit above 128 counts, so accented Latin letters return true as well as CJK
			// text.
			if(orgtxt[i] > 128) {
				return(true);
			}
		}
		return(false);
	}

	public static bool StringHasNumber(string orgtxt) {
		if(orgtxt == null || orgtxt.Length == 0) {
			return(false);
		}
		for(int i = 0; i < orgtxt.Length ; i ++) {
			if(orgtxt[i] >= '0' && orgtxt[i] <= '9') {
				return(true);
			}
		}
		return(false);
	}

	/// <summary>
	/// Drops &lt;...&gt; tags up to and including '&gt;', control characters, digits and
	/// punctuation. It keeps letters, turns &amp;nbsp; into a space and collapses runs of spaces
	/// into one.
	/// </summary>
	public static string RemoveNoneTextChar(string orgtxt) {
		if(orgtxt == null || orgtxt.Length == 0) {
			return(orgtxt);
		}
		StringBuilder outstr =new StringBuilder();
		int i = 0;
		int space_cnt = 0;
		while(i < orgtxt.Length) {
			char ch = orgtxt[i++];
			 if(ch == '<') {
				 while(i < orgtxt.Length && orgtxt[i] != '>') {
					 i++;
				 }
				 if(i < orgtxt.Length && orgtxt[i] == '>') {
					 i++;
				 }
			 }
			 else if(ch < ' ') {
				 ;
			 }
			else {
				// When "&nbsp;" starts at the current character, it is treated as a space and i
				// skips its remaining five characters.
				if(Utils.LeftCompare(orgtxt, i - 1, "&nbsp;")) {
					ch = ' ';
					i += 5;
				}
				if (ch == ' ') {
					if (space_cnt > 0) {
						continue;
					}
					space_cnt++;
					outstr.Append(ch);
				}
				else {
					// Any non-space character, kept or not, ends a run of spaces. So "a1 2 b"
					// becomes "a  b": the dropped '2' splits the spaces into two runs.
					space_cnt = 0;
					if (Char.IsLetter(ch)) {
						outstr.Append(ch);
					}
				}
			}
		}
		return(outstr.ToString());
	}

	public static string RemovePunctuation(string orgtxt) {
		if(orgtxt == null || orgtxt.Length == 0) {
			return(orgtxt);
		}
		StringBuilder outstr =new StringBuilder();
		for(int i = 0; i < orgtxt.Length ; i ++) {
			// Periods are kept even though they are punctuation, so decimal numbers such as "3.5"
			// survive.
			if(orgtxt[i] == '.') {
				outstr.Append(orgtxt[i]);
			}
			else if(!Char.IsPunctuation(orgtxt[i])) {
				outstr.Append(orgtxt[i]);
			}
		}
		return(outstr.ToString());
	}

	public static string RemovePunctuationAndSpace(string orgtxt) {
		if(orgtxt == null || orgtxt.Length == 0) {
			return(orgtxt);
		}
		StringBuilder outstr =new StringBuilder();
		for(int i = 0; i < orgtxt.Length ; i ++) {
			// Underscores survive, but all other punctuation and every character up to and
			// including ' ' (controls and space) is removed.
			if(orgtxt[i] != '_' && Char.IsPunctuation(orgtxt[i])) {
				continue;
			}
			if(orgtxt[i] <= ' ') {
				continue;
			}
			outstr.Append(orgtxt[i]);
		}
		return(outstr.ToString());
	}
	public static string RemoveNoneChineseText(string orgtxt) {
		if(orgtxt == null || orgtxt.Length == 0) {
			return(orgtxt);
		}
		StringBuilder outstr =new StringBuilder();
		for(int i = 0; i < orgtxt.Length ; i ++) {
			// Keeps ASCII letters and every character from 0x80 up, except the U+FF10-U+FF5A
			// range. Digits, ASCII punctuation and spaces are dropped.
			if(orgtxt[i] >= 'A' && orgtxt[i] <= 'Z') {
				outstr.Append(orgtxt[i]);
			}
			else if(orgtxt[i] >= 'a' && orgtxt[i] <= 'z') {
				outstr.Append(orgtxt[i]);
			}
			else if(orgtxt[i] >= 0x80) {
				if(orgtxt[i] >= 0xff10 && orgtxt[i] <= 0xff5a) {
					continue;
				}
				outstr.Append(orgtxt[i]);
			}
		}
		return(outstr.ToString());
	}

	public static string RemoveNoneAcsii(string orgtxt) {
		if(orgtxt == null || orgtxt.Length == 0) {
			return(orgtxt);
		}
		StringBuilder outstr =new StringBuilder();
		for(int i = 0; i < orgtxt.Length ; i ++) {
			// Keeps code units up to and including 0x80, and drops everything above.
			if ( orgtxt[i] <= 0x80 ) {
				outstr.Append(orgtxt[i]);
			}
		}
		return(outstr.ToString());
	}
	public static string VerifyXMLText(string orgtxt) {
		if(orgtxt == null || orgtxt.Length == 0) {
			return(orgtxt);
		}
		StringBuilder outstr =new StringBuilder();
		for(int i = 0; i < orgtxt.Length ; i ++) {
			// Both quote kinds become &quot;. Newlines and carriage returns become character
			// references so they survive inside attribute values, and other control characters are
			// dropped.
			if(orgtxt[i] == '"' || orgtxt[i] == '\'') {
				outstr.Append("&quot;");
			}
			else if(orgtxt[i] == '<') {
				outstr.Append("&lt;");
			}
			else if(orgtxt[i] == '>') {
				outstr.Append("&gt;");
			}
			else if(orgtxt[i] == '\n') {
				outstr.Append("&#xA;");
			}
			else if(orgtxt[i] == '\r') {
				outstr.Append("&#xD;");
			}
			else if(orgtxt[i] >= ' ') {
				outstr.Append(orgtxt[i]);
			}
		}
		return(outstr.ToString());
	}

	public static string ConvertQuotation(string orgtxt) {
		if(orgtxt == null || orgtxt.Length == 0) {
			return(orgtxt);
		}
		StringBuilder outstr =new StringBuilder();
		bool QuotationStart = false;
		for(int i = 0; i < orgtxt.Length ; i ++) {
			// Straight quotes alternate between opening “ and closing ”. Existing curly quotes
			// also flip the state, so 'say "hi"' becomes 'say “hi”' and a straight quote after a “
			// becomes ”.
			if(orgtxt[i] == '"' || orgtxt[i] == '\'') {
				if(QuotationStart) {
					outstr.Append("\u201d");
				}
				else {
					outstr.Append("\u201c");
				}
				if(QuotationStart) {
					QuotationStart = false;
				}	
				else {
					QuotationStart = true;
				}
			}
			else {
				if(orgtxt[i] == 0x201c || orgtxt[i] == 0x201d) {
					if(QuotationStart) {
						QuotationStart = false;
					}	
					else {
						QuotationStart = true;
					}
				}
				outstr.Append(orgtxt[i]);
			}
		}
		return(outstr.ToString());
	}

	public static string RemoveQuotation(string orgtxt) {
		if(orgtxt == null || orgtxt.Length == 0) {
			return(orgtxt);
		}
		StringBuilder outstr =new StringBuilder();
		for(int i = 0; i < orgtxt.Length ; i ++) {
			if(orgtxt[i] != '"' && orgtxt[i] != '\'') {
				outstr.Append(orgtxt[i]);
			}
		}
		return(outstr.ToString());
	}


	public static string GB2312ToUTF8(byte [] gb2312text)
	{
		try
		{
            // Decodes the byte array as code page 936 by converting it to UTF-8 bytes and reading
            // those as chars. Any failure returns "".
            byte[] utf8bytes = Encoding.Convert(Encoding.GetEncoding(936), Encoding.UTF8, gb2312text);
            return new string(Encoding.UTF8.GetChars(utf8bytes));
		}
		catch (System.Exception )
		{
		}
		return (System.String)"";
	}

	public static string TextToHex(string text)
	{
		byte [] result = System.Text.Encoding.UTF8.GetBytes(text);
		StringBuilder sb = new StringBuilder(); 
		foreach (System.Byte b in result) 
		{ 
			// "X02" gives two uppercase hex digits per UTF-8 byte, so "A" becomes "41" and "é"
			// becomes "C3A9".
			sb.Append(b.ToString("X02")); 
		} 
		return sb.ToString();
	}


	public static string ASCIITOUTF8(string asciitext)
	{
		try
		{
			// Encodes the string with DefaultEncoder, converts those bytes to UTF-8 and decodes
			// them. Any exception returns the input unchanged.
			byte[] temparra = ActiveUserList.DefaultEncoder.GetBytes(asciitext);
			byte[] tempDes = System.Text.Encoding.Convert(ActiveUserList.DefaultEncoder, System.Text.Encoding.UTF8,temparra);
			return(new string(System.Text.Encoding.UTF8.GetChars(tempDes)));
		}
		catch (System.Exception ) {
		}
		return (asciitext);
	}

	public static string GB2312ToUTF8(string gb2312text)
	{
		try
		{
			// Since .NET strings are UTF-16, this 936 round trip returns the same characters
			// wherever code page 936 can represent them. Other characters come back as the
			// encoder's replacement character.
			byte[] temparra = System.Text.Encoding.GetEncoding(936).GetBytes(gb2312text);
			byte[] tempDes = System.Text.Encoding.Convert(System.Text.Encoding.GetEncoding(936), System.Text.Encoding.UTF8,temparra);
			return(new string(System.Text.Encoding.UTF8.GetChars(tempDes)));
		}
		catch (System.Exception ) {
		}
		return (gb2312text);
	}

	public static string UnicodeToUTF8(string gb2312text)
	{
		try
		{
			// Reinterprets DefaultEncoder bytes as UTF-8 without converting, so the result differs
			// from the input whenever the two encodings disagree.
			byte[] temparra = ActiveUserList.DefaultEncoder.GetBytes(gb2312text);
			return(new string(System.Text.Encoding.UTF8.GetChars(temparra)));
		}
		catch (System.Exception) {
		}
		return (gb2312text);
	}

	public static string UTF8TOUnicode(string utf8text)
	{
		try
		{
			// The reverse reinterpretation: UTF-8 bytes are read directly by DefaultEncoder.
			byte[] temparray = System.Text.Encoding.UTF8.GetBytes(utf8text);
			return(new string(ActiveUserList.DefaultEncoder.GetChars(temparray)));
		}
		catch (System.Exception) {
		}
		return (utf8text);
	}

	public static string UTF8TOGB2312(string utf8text)
	{
		try
		{
			byte[] temparray = System.Text.Encoding.UTF8.GetBytes(utf8text);
			byte[] desbytes = System.Text.Encoding.Convert(System.Text.Encoding.UTF8, System.Text.Encoding.GetEncoding(936), temparray);
			return(new string(System.Text.Encoding.GetEncoding(936).GetChars(desbytes)));
		}
		catch (System.Exception) {
		}
		return (utf8text);
	}

	/// <summary>
	/// Returns the code page 936 bytes for the text, or null if the conversion throws.
	/// </summary>
	public static byte[] UTF8TOGB2312Array(string utf8text)
	{
		try
		{
			byte[] temparray = System.Text.Encoding.UTF8.GetBytes(utf8text);
			return(System.Text.Encoding.Convert(System.Text.Encoding.UTF8, System.Text.Encoding.GetEncoding(936), temparray));
		}
		catch (System.Exception) {
		}
		return (null);
	}

	public static string UTF8TOISO8591(string utf8text)
	{
		try
		{
			byte[] temparray = System.Text.Encoding.UTF8.GetBytes(utf8text);
			// Converts to code page 936 bytes and then reads each byte as one code page 28591
			// character, so a double-byte character becomes two characters.
			byte[] desbytes = System.Text.Encoding.Convert(System.Text.Encoding.UTF8, System.Text.Encoding.GetEncoding(936), temparray);
			return(new string(System.Text.Encoding.GetEncoding(28591).GetChars(desbytes)));
		}
		catch (System.Exception) {
		}
		return (utf8text);
	}

	public static string UTF8TOASCII(string utf8text)
	{
		try
		{
			byte[] temparray = System.Text.Encoding.UTF8.GetBytes(utf8text);
			byte[] desbytes = System.Text.Encoding.Convert(System.Text.Encoding.UTF8, System.Text.Encoding.GetEncoding(936), temparray);
			return(new string(ActiveUserList.DefaultEncoder.GetChars(desbytes)));
		}
		catch (System.Exception e) {
			string errormsg = e.Message;
		}
		return (utf8text);
	}

	public static string UTF8TODEFAULT(string utf8text)
	{
		try
		{
			// Same pattern as UTF8TOGB2312 but uses Encoding.Default for both the conversion and
			// the decoding.
			byte[] temparray = System.Text.Encoding.UTF8.GetBytes(utf8text);
			byte[] desbytes = System.Text.Encoding.Convert(System.Text.Encoding.UTF8, System.Text.Encoding.Default, temparray);
			return(new string(System.Text.Encoding.Default.GetChars(desbytes)));
		}
		catch (System.Exception ) {
		}
		return (utf8text);
	}

	public string GB2312ToUTF8_Decoding(string gb2312text)
	{
		try
		{
			// Encodes with Encoding.Default but converts as if the bytes were code page 936. A
			// failure sets an error with code SCANUSERLOGINHISTORY and returns the input, which is
			// why this method is not static.
			byte[] tempArray = System.Text.Encoding.Default.GetBytes(gb2312text);
			byte[] tempDes = System.Text.Encoding.Convert(System.Text.Encoding.GetEncoding(936), System.Text.Encoding.UTF8,tempArray);
			string tempRes = new string(System.Text.Encoding.UTF8.GetChars(tempDes));
			return (tempRes);
		}
		catch (System.Exception e1)
		{
			SetErrorMessage(ACTIONERRORCODE.SCANUSERLOGINHISTORY, "ERROR !!!! Execute: GB2312ToUTF8_Decoding, Message >>>>>" + e1.Message);
		}
		return (System.String)gb2312text;
	}

	public byte[] TextToUTF8(string text)
	{
		return(System.Text.Encoding.UTF8.GetBytes(text));
	}

	public void CreatePageProperties() {
		FileStream fs = new System.IO.FileStream("E:\\temp\\report.xml",System.IO.FileMode.Create , System.IO.FileAccess.Write);
		StreamWriter w = new StreamWriter(fs);
		try {
		string space = " ";
		DirectoryInfo d = new DirectoryInfo(ActiveUserList.m_Application.m_RootDir);
		// Writes one <PAGE .../> line per .aspx file in the root directory. Entries whose
		// attributes include bit 0x10 are skipped.
		foreach (FileInfo fpd in d.GetFiles("*.aspx")) {
			if (((long)fpd.Attributes & (long)0x10L) > 0) {
				continue;
			}
			string accessgroup = "";
			string category = "公共类";

			string fname = fpd.Name.ToLower();
			// The page's properties come from m_ApplicationPages by lowercased file name and are
			// used without a null check.
			PageProperties pp = ActiveUserList.m_Application.m_ApplicationPages[fname];
			w.Write("<PAGE FILENAME=\"");
			w.Write(fname);
			w.Write("\"");
			// Pads so that FIRSTMENU starts in a fixed column. For example, "login.aspx" (10
			// characters) gets 17 spaces, and names of 27 or more characters get none.
			w.Write(space.PadRight(Math.Max(0, 27 - fname.Length)));
			w.Write(" FIRSTMENU=\"");
			// The page's own menu ID is preferred. Otherwise the first-level menu item found for
			// the file is used, and 0 is written when none exists. A single-digit tab ID gets a
			// trailing space to match the width of two-digit IDs.
			if (pp.m_FirstMenuID > 0) {
				w.Write(pp.m_FirstMenuID);
				w.Write("\" ");
			}
			else {
				WebMenuItem mi = ActiveUserList.m_Application.FindFirstMenuItem(pp.m_FileName);
				if (mi != null) {
					w.Write(mi.m_TabID);
					w.Write("\"");
					if (mi.m_TabID < 10) {
						w.Write(" ");
					}
				}
				else {
					w.Write("0\" ");
				}
			}
			w.Write(" SECONDMENU=\"");
			// Same fallback and padding as FIRSTMENU, using the second-level menu lookup.
			if (pp.m_SecondMenuID > 0) {
				w.Write(pp.m_SecondMenuID);
				w.Write("\" ");
			}
			else {
				WebMenuItem mi = ActiveUserList.m_Application.FindSecondMenuItem(pp.m_FileName);
				if (mi != null) {
					w.Write(mi.m_TabID);
					w.Write("\"");
					if (mi.m_TabID < 10) {
						w.Write(" ");
					}
				}
				else {
					w.Write("0\" ");
				}
			}

			w.Write(" CATEGORY=\"");
			w.Write(category);
			w.Write("\"");
			// 公共类 is three characters, so it gets one extra space plus 8 - 3 = 5 padding spaces
			// before OPTIONS. The category must not exceed 8 characters or PadRight throws.
			if (category == "公共类") {
				w.Write(" ");
			}
			w.Write(space.PadRight(8 - category.Length));
			w.Write(" OPTIONS=\"");
			w.Write("");
			w.Write("\"");
			w.Write(" ACCESSRIGHT=\"");
			w.Write(accessgroup);
			w.Write("\"");
			w.WriteLine(" />");
		}
		}
		finally {
		// The writer and stream are closed in finally, so the output file is released even if a
		// lookup throws partway through.
		w.Close();
		fs.Close();
		}
	}
}

}
