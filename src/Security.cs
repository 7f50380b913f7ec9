/*
 * Holds helpers for encoding and access control. Security gives a reversible string encoding
 * marked by an "@@" prefix. UserAccessKey packs a password, user id and optional expiry into one
 * hex-digit string and reads it back. PageProperties and TopicSecurityItem are filled from XML
 * attributes, with option and access-right names resolved through the application's menu token
 * lists. ApplicationPages finds pages by file name with a binary search and screens requested
 * script files by path prefix and content, caching the accepted paths.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Text;
using System.Web;
using System.Linq;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.ServiceModel;
using System.Net.NetworkInformation;
using System.Security.Cryptography;


namespace MelraBex
{
    public class Security
    {
        /// <summary>
        /// Swaps bytes in place pair by pair, so calling it twice restores the input. Only the
        /// first Length/2-1 pairs are swapped: for 6 bytes, pairs (0,1) and (2,3) are swapped and
        /// (4,5) is left as it is.
        /// </summary>
        public static void EncodingAndDecoding(byte[] bytes)
        {
            try
            {
                int kl = bytes.Length / 2 - 1;
                byte k;
                for (int kn = 0; kn < kl; kn++)
                {
                    k = bytes[kn * 2];
                    bytes[kn * 2] = bytes[kn * 2 + 1];
                    bytes[kn * 2 + 1] = k;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Any input that already starts with "@@" is returned as it is, so encoding twice has no
        /// effect. Otherwise the UTF-8 bytes are swapped and Base64 encoded behind the "@@@"
        /// marker.
        /// </summary>
        public static string StringEncoding(string pwdtext)
        {
            if (pwdtext.StartsWith("@@"))
            {
                // encding already
                return pwdtext;
            }

            try
            {
                byte[] bytes = Encoding.UTF8.GetBytes(pwdtext);
                EncodingAndDecoding(bytes);
                return ("@@@" + Convert.ToBase64String(bytes));
            }
            catch (Exception)
            {
            }
            return (pwdtext);
        }

        /// <summary>
        /// "@@@" marks swapped bytes and a bare "@@" marks plain Base64. Unmarked text, or text
        /// that fails to decode, is returned unchanged.
        /// </summary>
        public static string StringDecoding(string pwdtext)
        {
            if (!pwdtext.StartsWith("@@"))
            {
                return (pwdtext);
            }
            try
            {
                byte[] bytes;
                if (pwdtext.StartsWith("@@@"))
                {
                    bytes = Convert.FromBase64String(pwdtext.Substring(3));
                    EncodingAndDecoding(bytes);
                }
                else
                {
                    bytes = Convert.FromBase64String(pwdtext.Substring(2));
                }
                return (new string(Encoding.UTF8.GetChars(bytes)));
            }
            catch (Exception)
            {
            }
            return (pwdtext);
        }
    }

    /// <summary>
    /// Credentials with an optional expiry, exchanged as the AccessKey string. A minimal expiry
    /// (year 1900 or earlier) means no expiry.
    /// </summary>
    [Serializable]
    [DebuggerDisplay("Userid={m_Userid}, Password={m_Password}")]
    public class UserAccessKey
    {
        public UserAccessKey()
        {
        }

        /// <summary>
        /// Fields are cleared before AccessKey is parsed, so parts missing from the key stay empty
        /// rather than null.
        /// </summary>
        public UserAccessKey(string key)
        {
            m_Expires = new DateTime(0L);
            m_Userid = "";
            m_Password = "";
            AccessKey = key;
        }

        public UserAccessKey(string ui, string pwd)
        {
            m_Expires = new DateTime(0L);
            m_Userid = ui;
            m_Password = pwd;
        }

        public UserAccessKey(string ui, string pwd, DateTime exp)
        {
            m_Expires = exp;
            m_Userid = ui;
            m_Password = pwd;
        }

        public DateTime Expires
        {
            get { return m_Expires; }
            set { m_Expires = value; }
        }

        public string Userid
        {
            get { return m_Userid; }
            set { m_Userid = value; }
        }

        public string Password
        {
            get { return m_Password; }
            set { m_Password = value; }
        }

        /// <summary>
        /// Parses Userid as a number and looks up the matching user record id through
        /// UserSessionBase.
        /// </summary>
        public int UserRecordID
        {
            get {
                return UserSessionBase.GetUserIDFromLoginID(WebPageLib.ConvertToInt64(Userid));
            }
        }

        /// <summary>
        /// Writes the length as two decimal digits, then each character as (code + 13) * 5 in five
        /// hex digits. "ab" gives "02" + "00226" + "0022B", because 'a' (97) gives 550 = 0x226 and
        /// 'b' (98) gives 555 = 0x22B. Null or empty text gives "00".
        /// </summary>
        public string GetCode(string text)
        {
            string hstr;
            if (text == null || text.Length == 0)
            {
                hstr = "00";
                return (hstr);
            }
            hstr = text.Length.ToString("D2");
            for (int i = 0; i < text.Length; i++)
            {
                int hch = Convert.ToInt32(text[i]);
                hch = hch + 13;
                hch = hch * 5;
                hstr = hstr + hch.ToString("X5");
            }
            return (hstr);
        }

        /// <summary>
        /// Order is password, then user id, then expiry; the expiry is written only when set, in
        /// en-US style month/day/two-digit-year hour:minute form.
        /// </summary>
        public string AccessKey
        {
            get
            {
                // get string rep.
                string expire = "";
                string encstr = GetCode(this.m_Password);
                encstr = encstr + GetCode(this.m_Userid);

                if (this.m_Expires.Year > 1900)
                {
                    expire = this.m_Expires.ToString("MM/dd/yy HH:mm");
                    expire = GetCode(expire);
                    encstr = encstr + expire;
                }
                return (encstr);
            }

            set
            {
                // from string rep.
                string input = value;
                SetCode(input);
            }
        }

        public static int ToInt(string Tt)
        {
            return (int.Parse(Tt, System.Globalization.NumberStyles.HexNumber));
        }

        /// <summary>
        /// Reverses GetCode for the character part only, five hex digits at a time: 0x226 / 5 - 13
        /// = 97, which is 'a'. Trailing digits short of a full group are ignored.
        /// </summary>
        public string DeCode(string codetext)
        {
            string rst = "";
            for (int i = 0; i < (codetext.Length / 5); i++)
            {
                int Tt = ToInt(codetext.Substring(i * 5, 5)) / 5;
                Tt = Tt - 13;
                rst = rst + Convert.ToChar(Tt).ToString();
            }
            return (rst);
        }

        /// <summary>
        /// Reads the three length-prefixed sections in the order AccessKey writes them. Each length
        /// must fit in two digits, because exactly two are read. Any exception is swallowed, so the
        /// fields decoded before the failure are kept.
        /// </summary>
        public void SetCode(string text)
        {
            try
            {
                int k = 0, z;
                // Shorter text cannot hold a two-digit length plus one encoded character, so
                // nothing is changed.
                if (text.Length < 7)
                    return;

                z = Convert.ToInt32(text.Substring(k, 2));
                k = 2;
                if (z > 0)
                {
                    string enctext = text.Substring(k, z * 5);
                    m_Password = DeCode(enctext);
                    k += (z * 5);
                }
                // The user id and expiry sections are optional; the remaining text must be longer
                // than two characters for the next section to be read.
                if (text.Length <= k + 2)
                {
                    return;
                }
                z = Convert.ToInt32(text.Substring(k, 2));
                k += 2;
                if (z > 0)
                {
                    string enctext = text.Substring(k, z * 5);
                    m_Userid = DeCode(enctext);
                    k += (z * 5);
                }
                if (text.Length <= k + 2)
                {
                    return;
                }
                z = Convert.ToInt32(text.Substring(k, 2));
                k += 2;
                if (z > 0)
                {
                    string enctext = text.Substring(k, z * 5);
                    string expire = DeCode(enctext);
                    // Parsed with en-US rules to match the month-first form AccessKey writes.
                    IFormatProvider provider = new System.Globalization.CultureInfo("en-US",true);
                    m_Expires = DateTime.Parse(expire, provider, System.Globalization.DateTimeStyles.NoCurrentDateDefault);
                    k += (z * 5);
                }
            }
            catch (Exception)
            {
            }
        }

        private string m_Userid;

        private string m_Password;

        private DateTime m_Expires;
    }


    /// <summary>
    /// Settings of one page, read from XML attributes. Instances compare by file name, which is
    /// what ApplicationPages' binary search depends on.
    /// </summary>
    [DebuggerDisplay("FileName={m_FileName}, Category={m_Category}")]
    public class PageProperties : IComparable
    {
        /// <summary>
        /// Ordinal comparison on the normalised file name; null sorts before any instance.
        /// </summary>
        public int CompareTo(object obj)
        {
            if (obj == null)
            {
                return 1;
            }
            PageProperties page = (PageProperties)obj;
            return string.CompareOrdinal(m_FileName, page.m_FileName);
        }

        /// <summary>
        /// Lower-cases the name and cuts it at the first dot, so "Home.ASPX" becomes "home". A name
        /// starting with a dot is kept whole.
        /// </summary>
        public void SetFileName(string text)
        {
            m_FileName = text.ToLower();
            int n = m_FileName.IndexOf(".");
            if (n > 0)
            {
                m_FileName = m_FileName.Substring(0, n);
            }
        }

        /// <summary>
        /// Attribute names are matched case-insensitively, and unknown attributes are ignored.
        /// </summary>
        public void GetPageProperties(XmlNode node)
        {
            if (node == null)
            {
                return;
            }
            foreach (XmlNode attribnode in node.Attributes)
            {
                string name = attribnode.Name.ToLower();
                if (name == "filename")
                {
                    SetFileName(attribnode.Value);
                }
                if (name == "tablename")
                {
                    m_TableName = attribnode.Value;
                }
                else if (name == "help")
                {
                    m_HelpFile = attribnode.Value.ToLower();
                }
                else if (name == "menuid")
                {
                    m_MenuID = attribnode.Value;
                }
                else if (name == "category")
                {
                    m_Category = ActiveUserList.m_Application.m_MenuCategoryTokenList.GetValue(attribnode.Value.ToUpper());
                }
                else if (name == "options")
                {
                    // Options are rebuilt from scratch: each non-empty '|'-separated token is
                    // upper-cased and its token-list value is switched on as a bit.
                    this.m_Options = (OptionBits)0ul;
                    string[] values = attribnode.Value.Split('|');
                    foreach (string ostr in values)
                    {
                        string ustr = ostr.ToUpper();
                        if (ustr.Length > 0)
                        {
                            m_Options.SetBit(ActiveUserList.m_Application.m_MenuOptionTokenList.GetValue(ustr));
                        }
                    }
                }
                else if (name == "accessright")
                {
                    this.m_AccessRight = 0;
                    string[] values = attribnode.Value.Split('|');
                    foreach (string ostr in values)
                    {
                        string ustr = ostr.ToUpper();
                        if (ustr.Length > 0)
                        {
                            // Each token is looked up as "SECURITY_" plus the token and ORed into
                            // one byte, so "ADMINONLY|CUSTOMER" combines the matching values.
                            m_AccessRight |= (byte)ActiveUserList.m_Application.m_MenuOptionTokenList.GetValue("SECURITY_" + ustr);
                        }
                    }
                }
                else if (name == "firstmenu")
                {
                    m_FirstMenuID = WebPageLib.ConvertToInt16(attribnode.Value);
                }
                else if (name == "secondmenu")
                {
                    m_SecondMenuID = WebPageLib.ConvertToInt16(attribnode.Value);
                }
                else if (name == "rfid")
                {
                    m_SupportRFID = Utils.GetObjectBooleanValue(attribnode.Value);
                }
            }
        }

        /// <summary>
        /// Zero means unrestricted. Otherwise access is granted when any requested bit is set:
        /// rights 6 (2|4) allow flag 4 but refuse flag 1.
        /// </summary>
        public bool IsSecurity(byte flage)
        {
            if (this.m_AccessRight == 0)
            {
                return true;
            }
            if ((m_AccessRight & flage) == 0)
            {
                return false;
            }
            return true;
        }

        public bool IsOptionOn(int BitIdx)
        {
            return (m_Options.IsBitOn(BitIdx));
        }
		
		public bool Disable
		{
			get
			{
				return IsOptionOn((int)MenuOptions.DISABLE);
			}
		}

        public string m_TableName = "";

        public string m_FileName = "";

        public byte m_AccessRight;

        public const byte SECURITY_NONE = 0;

        public const byte SECURITY_SYSTEMONLY = 1;

        public const byte SECURITY_ADMINONLY = 2;

        public const byte SECURITY_PRIMARYMEMBER = 4;

        public const byte SECURITY_SPECIALMEMBER = 8;

        public const byte SECURITY_CUSTOMER = 16;

        public const byte SECURITY_GUEST = 32;

        public const byte SECURITY_GROUPMEMBER = 64;

        public const byte SECURITY_STRANGER = 128;

        public string m_HelpFile;

        public string m_MenuID;

        public short m_Switch;

        public short m_Category;

        public OptionBits m_Options = new OptionBits(0ul);

        public short m_SecondMenuID;

        public short m_FirstMenuID;

        public GMSModule m_InputCtrlSets;

		public bool m_HasAssemblyType = true;

        public Type m_AssemblyType;

        public int m_VisitCount;

        public bool m_SupportRFID;
    }

    /// <summary>
    /// Pages kept sorted by file name, plus the cache of script paths that already passed
    /// CheckAspFile.
    /// </summary>
    public class ApplicationPages:List<PageProperties>
    {
        /// <summary>
        /// Returns true only for files under clients/, portal/ or selfservices/ that exist and
        /// whose lower-cased text contains none of the listed markers. Rejections write a security
        /// log entry and a runtime event, and any exception gives false. Accepted paths are cached,
        /// so a file is read only on its first check.
        /// </summary>
        public bool CheckAspFile(string filePath)
        {
            try
            {
                // A leading path segment is dropped unless the path already starts with portal/ or
                // clients/: "site/portal/a.aspx" becomes "portal/a.aspx".
                int pos = filePath.IndexOf("/");
                if (pos > 0)
                {
                    // stripoff the path
                    if (!filePath.StartsWith("portal/") && !filePath.StartsWith("clients/"))
                    {
                        filePath = filePath.Substring(pos + 1);
                    }
                }
                if (AspFiles.ContainsKey(filePath))
                {
                    return true;
                }

                string fullPath;
                if (DataProcessorsBase.BaseInstance.m_ServerType == SERVERTYPE.TEST)
                {
                    if (filePath.StartsWith("clients/"))
                    {
                        fullPath = "F:\\SharedData\\FTP\\IIS\\" + filePath.Replace("/", "\\");
                    }
                    else
                    {
                        fullPath = ActiveUserList.m_Application.m_RootDir + filePath.Replace("/", "\\");
                    }
                }
                else
                {
                    fullPath = ActiveUserList.m_Application.m_RootDir + filePath.Replace("/", "\\");
                }
                // The prefix check runs after the cache lookup, so it applies only to paths not
                // yet accepted.
                if (filePath.StartsWith("clients/") == false &&
                    filePath.StartsWith("portal/") == false &&
                    filePath.StartsWith("selfservices/") == false)
                {
                    Utils.GlobalErrorLog("恶意程序: {0}", filePath);
                    ActiveUserList.m_Application.CreateRuntimeEvent(EVENTCATEGORY.SECURITY, "恶意程序", 0, "***", "{0}", filePath);
                    return false;
                }
                string filetext = Utils.LoadDataFile(fullPath);
                if (filetext == null)
                {
                    Utils.GlobalErrorLog("SiteAccessControl 程序不存在: {0}", filePath);
                    ActiveUserList.m_Application.CreateRuntimeEvent(EVENTCATEGORY.SECURITY, "程序不存在", 0, "***", "{0}", filePath);
                    return (false);
                }
                // Lower-casing makes the marker checks below case-insensitive.
                filetext = filetext.ToLower();
                if (filetext.Contains("dllimport("))
                {
                    Utils.GlobalErrorLog("恶意程序: {0}", filePath);
                    ActiveUserList.m_Application.CreateRuntimeEvent(EVENTCATEGORY.SECURITY, "恶意程序", 0, "dllimport", "{0}", filePath);
                    return false;
                }
                if (filetext.Contains("import "))
                {
                    Utils.GlobalErrorLog("恶意程序: {0}", filePath);
                    ActiveUserList.m_Application.CreateRuntimeEvent(EVENTCATEGORY.SECURITY, "恶意程序", 0, "import", "{0}", filePath);
                    return false;
                }
                if (filetext.Contains("system."))
                {
                    Utils.GlobalErrorLog("恶意程序: {0}", filePath);
                    ActiveUserList.m_Application.CreateRuntimeEvent(EVENTCATEGORY.SECURITY, "恶意程序", 0, "system", "{0}", filePath);
                    return false;
                }
                if (filetext.Contains(".createelement("))
                {
                    Utils.GlobalErrorLog("恶意程序: {0}", filePath);
                    ActiveUserList.m_Application.CreateRuntimeEvent(EVENTCATEGORY.SECURITY, "恶意程序", 0, "createelement", "{0}", filePath);
                    return false;
                }

                AspFiles.Add(filePath, filePath);
                return true;
            }
            catch (Exception)
            {
            }
            return false;
        }

        public PageProperties this[int idx]
        {
            get
            {
                if (idx < 0 || idx >= Count)
                {
                    return null;
                }
                return base[idx];
            }
        }

        /// <summary>
        /// BinarySearch needs the list sorted by PageProperties.CompareTo. A name that is not found
        /// returns the first page, or null when the list is empty.
        /// </summary>
        public PageProperties this[string name]
        {
            get
            {
                PageProperties namekey = new PageProperties();
                namekey.SetFileName(name);
                int idx = BinarySearch(namekey);
                if (idx >= 0)
                {
                    return this[idx];
                }
                return this[0];
            }
        }

        /// <summary>
        /// Keyed by the normalised relative path; the value repeats the key.
        /// </summary>
        public Dictionary<string, string> AspFiles = new Dictionary<string,string>();
    }

    /// <summary>
    /// Topic settings from XML; Key is the topic type as text, which identifies the item as an
    /// IKeyObject.
    /// </summary>
    [DebuggerDisplay("Text={m_Text}, Level={m_Level}")]
    public class TopicSecurityItem : IKeyObject
    {
        public string Key
        {
            get { return m_TopicsType.ToString(); }
        }

        public void TopicSecuritySetting(XmlNode node)
        {
            if (node == null)
            {
                return;
            }
            foreach (XmlNode attribnode in node.Attributes)
            {
                string name = attribnode.Name.ToLower();
                if (name == "topicstype")
                {
                    m_TopicsType = WebPageLib.ConvertToInt16(attribnode.Value);
                }
                else if (name == "title")
                {
                    m_Text = attribnode.Value;
                }
                else if (name == "options")
                {
                    this.m_Options = (OptionBits)0ul;
                    string[] values = attribnode.Value.Split('|');
                    foreach (string ostr in values)
                    {
                        string ustr = ostr.ToUpper();
                        if (ustr.Length > 0)
                        {
                            m_Options.SetBit(ActiveUserList.m_Application.m_MenuOptionTokenList.GetValue(ustr));
                        }
                    }
                }
                else if (name == "level")
                {
                    m_Level = WebPageLib.ConvertToInt16(attribnode.Value);
                }
            }
        }

        public bool IsOptionOn(int BitIdx)
        {
            return (m_Options.IsBitOn(BitIdx));
        }

        public string m_Text;

        public short m_Level;

        public int m_TopicsType;

        public OptionBits m_Options = new OptionBits(0ul);
    }
}
