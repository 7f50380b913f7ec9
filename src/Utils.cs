using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Management;
using System.Reflection;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Xml;
using System.Xml.Serialization;

namespace MelraBex
{
    /// <summary>
    /// Shared helpers: typed values, web.config appSettings, logs in the log files folder, files,
    /// text and HTML helpers. Where WebPageLib, ActiveUserList or another class already has the
    /// logic, the member here hands on to it.
    /// </summary>
    public static class Utils
    {
        private const string Base64Digits = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz-_";
        private static readonly DateTime IntDateTimeBase = SamllDateTime.DATE2000_01_01;

        public static RequestHistory Global_CriticalMessage = new RequestHistory("CriticalMessage", 1000, 1000);
        private static RequestHistory Global_SystemMessage = DataProcessorsBase.CreateSystemMessage();
        private static RequestHistory Global_ServiceHistory = new RequestHistory("ServiceHistory", 1000, 1000);

        public static Regex RegexTags = new Regex(@"<[^>]*>", RegexOptions.Compiled);

        #region typed values
        public static int GetObjectIntegerValue(object obj) { return WebPageLib.GetObjectIntegerValue(obj); }
        public static int GetObjectIntegerValue(this string text) { return WebPageLib.GetObjectIntegerValue(text); }
        public static DateTime GetObjectDateTimeValue(object obj) { return WebPageLib.GetObjectDateTimeValue(obj); }
        public static decimal GetObjectDecimalValue(object obj) { return WebPageLib.GetObjectDecimalValue(obj); }
        public static double GetObjectFloatValue(object obj) { return WebPageLib.GetObjectFloatValue(obj); }
        public static string GetObjectStringValue(object obj) { return WebPageLib.GetObjectStringValue(obj); }
        public static bool GetObjectBooleanValue(object obj) { return WebPageLib.GetObjectBooleanValue(obj); }
        public static bool IsDigit(string text) { return WebPageLib.IsDigit(text); }
        public static bool IsSetToOn(string text) { return ActiveUserList.IsSetToOn(text); }

        public static long GetObjectlongValue(object obj)
        {
            try
            {
                if (obj != null)
                    return Convert.ToInt64(obj);
            }
            catch (Exception)
            {
            }
            return 0;
        }

        /// <summary>
        /// true, on or yes (any case, spaces around ignored) is true; anything else, or null, is false.
        /// </summary>
        public static bool GetObjectStringBooleanValue(this string text)
        {
            return text != null && ActiveUserList.IsSetToOn(text.Trim());
        }

        public static T GetObjectPropertyValue<T>(object obj, string name)
        {
            object value = WebPageLib.GetObjectPropertyValue(obj, name);
            return value is T ? (T)value : default(T);
        }

        /// <summary>
        /// A plain decimal number: optional sign, digits and one decimal point. Empty text is not a number.
        /// </summary>
        public static bool IsNumber(string text)
        {
            decimal value;
            return !string.IsNullOrEmpty(text) && decimal.TryParse(text, NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite
                | NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out value);
        }

        public static bool IsNumeric(string text) { return IsNumber(text); }

        public static bool StartWithNumeric(string text)
        {
            return !string.IsNullOrEmpty(text) && char.IsDigit(text[0]);
        }

        /// <summary>
        /// The number at the start of the text ("03日" gives 3); 0 when there is none.
        /// </summary>
        public static double GetNumberValue(string text)
        {
            if (text == null)
                return 0;
            text = text.Trim();
            int end = 0;
            if (end < text.Length && (text[end] == '-' || text[end] == '+'))
                end++;
            bool dot = false;
            for (; end < text.Length; end++)
            {
                if (text[end] == '.' && !dot)
                    dot = true;
                else if (!char.IsDigit(text[end]))
                    break;
            }
            double value;
            double.TryParse(text.Substring(0, end), NumberStyles.Float, CultureInfo.InvariantCulture, out value);
            return value;
        }

        /// <summary>
        /// The integer that follows prefix (any case) in text, up to one of the stop characters; -1 when prefix is absent.
        /// </summary>
        public static int GetNextNumber(string text, string prefix, params char[] stops)
        {
            int pos = text.IndexOf(prefix, StringComparison.OrdinalIgnoreCase);
            if (pos < 0)
                return -1;
            pos += prefix.Length;
            int end = stops == null || stops.Length == 0 ? -1 : text.IndexOfAny(stops, pos);
            return GetObjectIntegerValue((end < 0 ? text.Substring(pos) : text.Substring(pos, end - pos)).Trim());
        }

        /// <summary>
        /// Seconds from 2000-01-01 and back.
        /// </summary>
        public static DateTime GetIntDateTime(int value) { return IntDateTimeBase.AddSeconds(value); }
        public static int GetDateTimeInt(DateTime value) { return (int)(value - IntDateTimeBase).TotalSeconds; }

        public static int CalculateAge(DateTime birthDate)
        {
            DateTime today = DateTime.Today;
            int age = today.Year - birthDate.Year;
            if (today.Month < birthDate.Month || (today.Month == birthDate.Month && today.Day < birthDate.Day))
                age--;
            return age;
        }

        /// <summary>
        /// A name (e.g. "文章目录") or number of a DOCTYPE; empty text gives NULL, an unknown name 未知.
        /// </summary>
        public static DOCTYPE GetSystemObjectType(string name)
        {
            DOCTYPE type;
            if (string.IsNullOrEmpty(name))
                return DOCTYPE.NULL;
            return Enum.TryParse(name.Trim(), true, out type) ? type : DOCTYPE.未知;
        }

        public static DOCTYPE GetSystemObjectType(int value) { return (DOCTYPE)value; }

        public static char ToCSLNBase64(int value) { return Base64Digits[value]; }
        public static int FromCSLNBase64(char c) { return Base64Digits.IndexOf(c); }
        public static char ToPELNEDORBase64(int value) { return ToCSLNBase64(value); }
        public static int FromPELNEDORBase64(char c) { return FromCSLNBase64(c); }
        #endregion

        #region web.config appSettings and environment
        public static string GetConfiguration(string name) { return WebPageLib.GetConfiguration(name, ""); }
        public static int GetConfigurationInteger(string name, int defval) { return WebPageLib.GetConfigurationInteger(name, defval); }
        public static bool GetConfigurationOnorOff(string name) { return WebPageLib.GetConfigurationOnorOff(name, false); }

        public static bool IsDevelopmentSite = GetConfigurationOnorOff("IsDevelopmentSite");
        public static bool EnableRequestslog = GetConfigurationOnorOff("EnableRequestslog");

        public static string ServicePassword
        {
            get { return GetConfiguration("ServicePassword"); }
        }

        /// <summary>
        /// 2 when key is the DefaultSecurityKey appSetting (unset: never), otherwise 0.
        /// </summary>
        public static int CheckDefaultSecurityKey(string key)
        {
            string master = GetConfiguration("DefaultSecurityKey");
            return !string.IsNullOrEmpty(master) && key == master ? 2 : 0;
        }

        public static bool Is64BitsMode
        {
            get { return Environment.Is64BitProcess; }
        }

        public static bool Is64bitOS
        {
            get { return Environment.Is64BitOperatingSystem; }
        }

        /// <summary>
        /// Working set of this process in KB.
        /// </summary>
        public static long GetMemoryUsage() { return PerformanceMonitoring.GetMemoryUsage() / 1024; }

        /// <summary>
        /// Available memory of the machine in KB.
        /// </summary>
        public static long CheckAvailableMemory() { return PerformanceMonitoring.GetAvailableMemory() / 1024; }

        public static string MemoryStatus
        {
            get { return string.Format("Memory: {0:N0}K", GetMemoryUsage()); }
        }

        public static string CPUUsage
        {
            get { return string.Format("CPU: {0:N0}% ", PerformanceMonitoring.GetSystemCPUUsage()); }
        }

        public static string GetCPUId()
        {
            try
            {
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT ProcessorId FROM Win32_Processor"))
                {
                    foreach (ManagementObject item in searcher.Get())
                        return Convert.ToString(item["ProcessorId"]);
                }
            }
            catch (Exception)
            {
            }
            return "";
        }

        public static DateTime RetrievAssemblyBuildTime()
        {
            return File.GetLastWriteTime(typeof(Utils).Assembly.Location);
        }

        public static void RecycleAppPool()
        {
            HttpRuntime.UnloadAppDomain();
        }

        public static string GetClientIPAddress()
        {
            try
            {
                if (HttpContext.Current != null)
                    return HttpContext.Current.Request.UserHostAddress;
            }
            catch (Exception)
            {
            }
            return "";
        }

        /// <summary>
        /// The path of the current request and a line break, for error logs; "" outside a request.
        /// </summary>
        public static string GetCurrentPageName()
        {
            try
            {
                if (HttpContext.Current != null)
                    return HttpContext.Current.Request.Path + "\r\n";
            }
            catch (Exception)
            {
            }
            return "";
        }

        /// <summary>
        /// The site's address as the browser reached it, "http://host:port/app/": callers add page names to it
        /// and SetHomeURL cuts "http://" off it.
        /// </summary>
        public static string GetStartURL(HttpRequest request)
        {
            return request.Url.GetLeftPart(UriPartial.Authority) + request.ApplicationPath.TrimEnd('/') + "/";
        }
        public static string GetUserCookie(string name) { return ActiveUserConnections.GetUserCookie(name); }

        /// <summary>
        /// The page name of a path: the file name up to its first dot ("/lib/index.aspx" gives "index").
        /// </summary>
        public static string GetWebPageName(string path)
        {
            if (string.IsNullOrEmpty(path))
                return "";
            string name = path.Substring(path.LastIndexOfAny(new char[] { '/', '\\' }) + 1);
            int dot = name.IndexOf('.');
            return dot < 0 ? name : name.Substring(0, dot);
        }
        #endregion

        #region logs (files in the log files folder, DataProcessorsBase._staticWorkingDir)
        private static void WriteLog(string logFile, string fmt, object[] args)
        {
            try
            {
                DataProcessorsBase.SaveRuntimeMessage(logFile, null, args == null || args.Length == 0 ? fmt : string.Format(fmt, args));
            }
            catch (Exception)
            {
            }
        }

        public static void SystemMessage(string fmt, params object[] args)
        {
            Global_SystemMessage.BuildRequestHistory(0, fmt, args);
            WriteLog("SystemMessage.log", fmt, args);
        }

        public static void ServiceHistory(int requestID, string fmt, params object[] args)
        {
            Global_ServiceHistory.BuildRequestHistory(requestID, fmt, args);
            WriteLog("ServiceHistory.log", fmt, args);
        }

        public static void CriticalMessage(string fmt, params object[] args)
        {
            Global_CriticalMessage.BuildRequestHistory(0, fmt, args);
            WriteLog("CriticalMessage.log", fmt, args);
        }

        public static void ProcessMessage(string fmt, params object[] args) { WriteLog("ProcessMessage.log", fmt, args); }
        public static void GlobalErrorLog(string fmt, params object[] args) { WriteLog("GlobalError.log", fmt, args); }
        public static void CacheUpdateLog(string fmt, params object[] args) { WriteLog("CacheUpdate.log", fmt, args); }
        public static void UserActivityLog(string fmt, params object[] args) { WriteLog("UserActivity.log", fmt, args); }
        public static void WechatActivityLog(string fmt, params object[] args) { WriteLog("WechatActivity.log", fmt, args); }
        public static void ThirdPartyActivityLog(string fmt, params object[] args) { WriteLog("ThirdPartyActivity.log", fmt, args); }
        public static void ThirdPartyExceptionLog(string fmt, params object[] args) { WriteLog("ThirdPartyException.log", fmt, args); }
        public static void ExternalRequestLog(string fmt, params object[] args) { WriteLog("ExternalRequest.log", fmt, args); }
        public static void WriteToLogFile(string fmt, params object[] args) { WriteLog("LogFile.log", fmt, args); }
        public static void BuildRuntimeDebugInfo(string fmt, params object[] args) { DataProcessorsBase.RuntimeDebugInfo(fmt, args); }

        public static void WechatActivityLog(Exception ex)
        {
            DataProcessorsBase.SaveRuntimeMessage("WechatActivity.log", ex.StackTrace, ex.TargetSite, null, ex.Message);
        }

        public static void CheckLogFileSize(string fileName, int maxLength) { DataProcessorsBase.CheckLogFileSize(fileName, maxLength); }

        /// <summary>
        /// "0.123" style: hh:mm:ss.fff, with days in front when there are any.
        /// </summary>
        public static string TimeSpanToString(TimeSpan span)
        {
            return span.Days > 0 ? span.ToString(@"d\.hh\:mm\:ss") : span.ToString(@"hh\:mm\:ss\.fff");
        }

        public static string TimeSpanToString(long milliseconds) { return TimeSpanToString(TimeSpan.FromMilliseconds(milliseconds)); }

        /// <summary>
        /// Public properties and fields of obj as HTML lines "name = value", indented by level.
        /// </summary>
        public static string GetObjectDebugInfo(object obj, int level)
        {
            StringBuilder sb = new StringBuilder();
            string indent = new StringBuilder().Insert(0, "&nbsp;", level * 4).ToString();
            foreach (MemberInfo member in obj.GetType().GetMembers(BindingFlags.Public | BindingFlags.Instance))
            {
                object value;
                try
                {
                    if (member is FieldInfo)
                        value = ((FieldInfo)member).GetValue(obj);
                    else if (member is PropertyInfo && ((PropertyInfo)member).GetIndexParameters().Length == 0)
                        value = ((PropertyInfo)member).GetValue(obj, null);
                    else
                        continue;
                }
                catch (Exception ex)
                {
                    value = ex.Message;
                }
                sb.AppendFormat("{0}{1} = {2}<br>", indent, member.Name, HttpUtility.HtmlEncode(Convert.ToString(value)));
            }
            return sb.ToString();
        }

        /// <summary>
        /// XML indented and HTML-encoded for a page (line breaks as br); text that is not XML is only encoded.
        /// </summary>
        public static string FormatXML(string xml)
        {
            if (string.IsNullOrEmpty(xml))
                return "";
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(xml);
                StringWriter writer = new StringWriter();
                XmlTextWriter xmlWriter = new XmlTextWriter(writer);
                xmlWriter.Formatting = Formatting.Indented;
                doc.WriteTo(xmlWriter);
                xmlWriter.Flush();
                xml = writer.ToString();
            }
            catch (Exception)
            {
            }
            return HttpUtility.HtmlEncode(xml).Replace("\r\n", "<br>").Replace("\n", "<br>").Replace("  ", "&nbsp;&nbsp;");
        }
        #endregion

        #region files
        public static string LoadDataFile(string fileName)
        {
            try
            {
                return File.ReadAllText(fileName);
            }
            catch (Exception)
            {
            }
            return null;
        }

        public static bool SaveDataFile(string fileName, string text)
        {
            try
            {
                File.WriteAllText(fileName, text);
                return true;
            }
            catch (Exception)
            {
            }
            return false;
        }

        public static bool SaveDataFileUTF8(string fileName, string text)
        {
            try
            {
                File.WriteAllText(fileName, text, Encoding.UTF8);
                return true;
            }
            catch (Exception)
            {
            }
            return false;
        }

        public static byte[] ReadBinaryFile(string fileName)
        {
            try
            {
                return File.ReadAllBytes(fileName);
            }
            catch (Exception)
            {
            }
            return null;
        }

        public static void WriteBytesToFile(string fileName, byte[] data) { File.WriteAllBytes(fileName, data); }
        public static void WriteTextToFile(string fileName, string text) { File.AppendAllText(fileName, text); }
        public static FileInfo[] GetDirectoryFileList(string path) { return new DirectoryInfo(path).GetFiles(); }

        /// <summary>
        /// The extension without its dot ("gif").
        /// </summary>
        public static string FileExtension(string fileName)
        {
            return Path.GetExtension(fileName ?? "").TrimStart('.');
        }

        public static void DeleteFilesWildcard(string path, string pattern)
        {
            foreach (string file in Directory.GetFiles(path, pattern))
                File.Delete(file);
        }

        /// <summary>
        /// Deletes the files of the folder; its sub folders stay.
        /// </summary>
        public static void DeleteFoldersFiles(string path) { DeleteFilesWildcard(path, "*"); }

        /// <summary>
        /// Binary serialization of a [Serializable] object; RestoreCache reads it back.
        /// </summary>
        public static void SerializedObjectToFile(string fileName, object obj, Type type)
        {
            using (FileStream stream = new FileStream(fileName, FileMode.Create, FileAccess.Write))
                new BinaryFormatter().Serialize(stream, obj);
        }

        /// <summary>
        /// The object a binary serialization file holds; default(T) when the file is missing.
        /// </summary>
        public static T RestoreMemoryCache<T>(string fileName)
        {
            if (!File.Exists(fileName.Replace('\\', Path.DirectorySeparatorChar)))
                return default(T);
            using (FileStream stream = new FileStream(fileName, FileMode.Open, FileAccess.Read))
                return (T)new BinaryFormatter().Deserialize(stream);
        }

        public static T RestoreCache<T>(string fileName) { return RestoreMemoryCache<T>(fileName); }

        public static string SerializeObject<T>(T obj)
        {
            StringWriter writer = new StringWriter();
            new XmlSerializer(obj.GetType()).Serialize(writer, obj);
            return writer.ToString();
        }

        public static T DeserializeObject<T>(string xml)
        {
            return (T)new XmlSerializer(typeof(T)).Deserialize(new StringReader(xml));
        }
        #endregion

        #region encryption
        public static string Encrypt(string text, string key)
        {
            try
            {
                return new RijndaelEncryption(key).Encrypt(text);
            }
            catch (Exception)
            {
            }
            return "";
        }

        public static string Decrypt(string text, string key)
        {
            try
            {
                return new RijndaelEncryption(key).Decrypt(text);
            }
            catch (Exception)
            {
            }
            return "";
        }

        public static string PasswordEncoding(string text) { return Security.StringEncoding(text); }
        public static string PasswordDecoding(string text) { return Security.StringDecoding(text); }
        public static string CSLNDecrypt(string text) { return Security.StringDecoding(text); }

        /// <summary>
        /// MD5 of the UTF-8 text as 32 lower-case hex digits.
        /// </summary>
        public static string GetMD5Hash(string text)
        {
            using (MD5 md5 = MD5.Create())
            {
                StringBuilder sb = new StringBuilder();
                foreach (byte b in md5.ComputeHash(Encoding.UTF8.GetBytes(text)))
                    sb.Append(b.ToString("x2"));
                return sb.ToString();
            }
        }

        public static bool VerifyMD5Hash(string text, string hash)
        {
            return string.Equals(GetMD5Hash(text), hash, StringComparison.OrdinalIgnoreCase);
        }
        #endregion

        #region text
        /// <summary>
        /// true when text has prefix (any case) at pos.
        /// </summary>
        public static bool LeftCompare(this string text, int pos, string prefix)
        {
            return text != null && pos >= 0 && pos + prefix.Length <= text.Length
                && string.Compare(text, pos, prefix, 0, prefix.Length, StringComparison.OrdinalIgnoreCase) == 0;
        }

        /// <summary>
        /// The text from pos up to the next separator, with pos moved past that separator; null (pos
        /// unchanged) when no separator follows.
        /// </summary>
        public static string GetNextPhrase(this string text, char[] separators, ref int pos)
        {
            int end = text.IndexOfAny(separators, pos);
            if (end < 0)
                return null;
            string phrase = text.Substring(pos, end - pos);
            pos = end + 1;
            return phrase;
        }

        public static string TrimEnd(string text) { return text == null ? "" : text.TrimEnd(); }

        public static string StripHtmlTags(string text) { return text == null ? "" : RegexTags.Replace(text, ""); }
        public static string RemoveTags(string text) { return StripHtmlTags(text); }

        private static readonly Regex RegexLinkRest = new Regex(@"^\s*=?\s*[""']?([^""'\s>]*)[^>]*>?(.*?)(</a\s*>)?$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        private static readonly Regex RegexScriptAddress = new Regex(@"^(?!(https?|ftp|mailto):)[a-z][a-z0-9+.\-]*:", RegexOptions.IgnoreCase);

        /// <summary>
        /// What follows "&lt;a href" in a message whose tags are escaped: the link keeps its address (a web,
        /// mail or relative one) and its text, both encoded; other attributes and markup do not pass.
        /// </summary>
        public static string EscapeLinkRest(string rest)
        {
            Match link = RegexLinkRest.Match(rest);
            string url = RegexScriptAddress.IsMatch(link.Groups[1].Value) ? "" : link.Groups[1].Value;
            return "='" + HttpUtility.HtmlAttributeEncode(url) + "'>" + HttpUtility.HtmlEncode(link.Groups[2].Value) + "</a>";
        }

        public static string RemoveFont(string text)
        {
            return Regex.Replace(text, @"</?font[^>]*>", "", RegexOptions.IgnoreCase);
        }

        /// <summary>
        /// A list of "name,value,name,value..." pairs: the name whose value matches; "" when none does.
        /// </summary>
        public static string ConstantListName(string TextList, string value)
        {
            return ListName(TextList, v => string.Compare(v, value ?? "", true) == 0);
        }

        public static string ConstantListName(string TextList, int value)
        {
            return ListName(TextList, v => GetObjectIntegerValue(v) == value);
        }

        public static string ConstantListName(string TextList, double value)
        {
            return ListName(TextList, v => GetObjectFloatValue(v) == value);
        }

        private static string ListName(string TextList, Predicate<string> match)
        {
            if (TextList == null)
                return "";
            string[] items = TextList.Split(',');
            for (int i = 0; i + 1 < items.Length; i += 2)
            {
                if (match(items[i + 1].Trim()))
                    return items[i];
            }
            return "";
        }

        public static string GetOptionValue(string TextList, int selected) { return ConstantListName(TextList, selected); }

        /// <summary>
        /// The text cut for a list column; WebPageLib.GetDisplayTitle does it on the current page.
        /// </summary>
        public static string GetDisplayTitle(string text, int maxlen)
        {
            WebPageLib page = WebPageLib.GetCurrentPageObject();
            return page == null ? text : page.GetDisplayTitle(text, maxlen);
        }

        /// <summary>
        /// One CSV field: quoted, with quotes doubled, when it holds a comma, quote or line break.
        /// </summary>
        public static string FormatCSVText(string text)
        {
            if (text == null)
                return "";
            if (text.IndexOfAny(new char[] { ',', '"', '\r', '\n' }) < 0)
                return text;
            return "\"" + text.Replace("\"", "\"\"") + "\"";
        }

        /// <summary>
        /// Full-width letters, digits, signs and spaces to their half-width forms.
        /// </summary>
        public static string ToDBC(string text)
        {
            char[] chars = text.ToCharArray();
            for (int i = 0; i < chars.Length; i++)
            {
                if (chars[i] == '\u3000')
                    chars[i] = ' ';
                else if (chars[i] > '\uFF00' && chars[i] < '\uFF5F')
                    chars[i] = (char)(chars[i] - 0xFEE0);
            }
            return new string(chars);
        }

        /// <summary>
        /// Text for a SQL string literal (quotes doubled).
        /// </summary>
        public static string BuildSearchString(string text) { return text == null ? "" : text.Replace("'", "''"); }

        /// <summary>
        /// Input text cut to maxlen characters (0: no limit).
        /// </summary>
        public static string ScanInput(string text, int maxlen)
        {
            return maxlen > 0 && text.Length > maxlen ? text.Substring(0, maxlen) : text;
        }

        /// <summary>
        /// Job names and the like must not carry HTML or SQL syntax.
        /// </summary>
        public static bool IsInvalidData(string text)
        {
            return text.IndexOfAny(new char[] { '<', '>', '\'', '"', ';', '(', ')' }) >= 0 || text.Contains("--");
        }

        /// <summary>
        /// true when word stands as a tag ("&lt;script") or a protocol ("javascript:") in text.
        /// </summary>
        public static bool IsRunableScript(string text, string word)
        {
            int pos = 0;
            while ((pos = text.IndexOf(word, pos, StringComparison.OrdinalIgnoreCase)) >= 0)
            {
                int before = pos - 1;
                while (before >= 0 && char.IsWhiteSpace(text[before]))
                    before--;
                pos += word.Length;
                int after = pos;
                while (after < text.Length && char.IsWhiteSpace(text[after]))
                    after++;
                if ((before >= 0 && (text[before] == '<' || text[before] == '/')) || (after < text.Length && text[after] == ':'))
                    return true;
            }
            return false;
        }

        public static bool IsValidItemName(string name)
        {
            try
            {
                XmlConvert.VerifyName(name);
                return true;
            }
            catch (Exception)
            {
            }
            return false;
        }

        /// <summary>
        /// The text between the first pair of double (or else single) quotes; "" when there is none.
        /// </summary>
        public static string RetrieveQuotData(string text)
        {
            foreach (char quote in new char[] { '"', '\'' })
            {
                int start = text.IndexOf(quote);
                int end = start < 0 ? -1 : text.IndexOf(quote, start + 1);
                if (end > start)
                    return text.Substring(start + 1, end - start - 1);
            }
            return "";
        }

        /// <summary>
        /// Arguments of a call split at the commas outside quotes: quoted text without its quotes, whole numbers as int.
        /// </summary>
        public static List<object> GetArgList(string text)
        {
            List<object> list = new List<object>();
            if (string.IsNullOrEmpty(text))
                return list;
            StringBuilder item = new StringBuilder();
            char quote = '\0';
            foreach (char c in text + ",")
            {
                if (quote != '\0')
                {
                    if (c == quote)
                        quote = '\0';
                }
                else if (c == '"' || c == '\'')
                    quote = c;
                else if (c == ',')
                {
                    string arg = item.ToString().Trim();
                    int number;
                    if (arg.Length > 1 && (arg[0] == '"' || arg[0] == '\'') && arg[arg.Length - 1] == arg[0])
                        list.Add(arg.Substring(1, arg.Length - 2));
                    else if (int.TryParse(arg, out number))
                        list.Add(number);
                    else
                        list.Add(arg);
                    item.Length = 0;
                    continue;
                }
                item.Append(c);
            }
            return list;
        }

        public static List<string> GetNameList(string text)
        {
            List<string> list = new List<string>();
            if (text != null)
            {
                foreach (string name in text.Split(','))
                {
                    if (name.Trim().Length > 0)
                        list.Add(name.Trim());
                }
            }
            return list;
        }

        public static List<int> GetIdList(string text)
        {
            return GetNameList(text).ConvertAll(GetObjectIntegerValue);
        }

        /// <summary>
        /// Document text as data pairs; the whole text is the first pair.
        /// </summary>
        public static DataPairList ParseDataPair(string text)
        {
            DataPairList list = new DataPairList();
            list.Add("", text);
            return list;
        }

        /// <summary>
        /// Splits text at the given words (whole words, any case, outside quotes; brackets stay with the
        /// parts): the first part has a null Key, each later part the word before it.
        /// </summary>
        public static DataPair[] Split(string text, string[] words)
        {
            List<DataPair> list = new List<DataPair>();
            string key = null;
            int start = 0;
            bool quoted = false;
            for (int i = 0; i < text.Length; i++)
            {
                if (text[i] == '\'')
                    quoted = !quoted;
                if (quoted || (i > 0 && !char.IsWhiteSpace(text[i - 1]) && text[i - 1] != ')'))
                    continue;
                foreach (string word in words)
                {
                    int end = i + word.Length;
                    if (LeftCompare(text, i, word) && end < text.Length && (char.IsWhiteSpace(text[end]) || text[end] == '('))
                    {
                        if (i > start)
                            list.Add(new DataPair(key, text.Substring(start, i - start).Trim()));
                        key = word;
                        start = end;
                        i = end - 1;
                        break;
                    }
                }
            }
            list.Add(new DataPair(key, text.Substring(start).Trim()));
            return list.ToArray();
        }

        public static List<T> GetListLastRange<T>(List<T> list, int count)
        {
            return list.Count <= count ? list : list.GetRange(list.Count - count, count);
        }
        #endregion
    }
}
