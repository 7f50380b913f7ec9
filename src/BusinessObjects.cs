/*
 * Supplies small domain types used around the library's WeChat service. HourMinute packs a time of
 * day into one short value and compares it with other times and with the clock part of a DateTime.
 * Thesaurus and ClassKeywords each load a comma-separated text file from a given folder into a
 * static list sorted by ordinal code, and their Get methods binary-search that list, so the Build
 * method must run first. WechatSetting, its menu types and WeChatFunctionList hold per-library
 * WeChat configuration. The two cache containers obtain access tokens and JS API tickets per
 * library, building them locally on production servers and through a remote builder elsewhere,
 * with up to five attempts.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Xml.Serialization;
using System.Collections;
using System.Xml;

namespace MelraBex
{
    /// <summary>
    /// Define a structure for Time value HH:mm
    /// </summary>
    [Serializable, DebuggerDisplay("{ToString()}")]
    public struct HourMinute
    {
        /// <summary>
        /// Encoded as hour + minute * 100, so the hour sits in the two low decimal digits and the
        /// minute above them: 09:30 is stored as 9 + 3000 = 3009.
        /// </summary>
        short _value;
        public int Value { get { return _value; } }
        /// <summary>
        /// Out-of-range parts are replaced with zero rather than rejected, so (25, 70) gives 00:00;
        /// an hour of 24 is kept.
        /// </summary>
        public HourMinute(short hh, short mm)
        {
            if (hh > 24 || hh < 0)
                hh = 0;
            if (mm > 59 || mm < 0)
                mm = 0;
            _value = (short)(hh + mm * 100);
        }

        /// <summary>
        /// Takes an already encoded value without any range checks; the cast to short truncates
        /// anything outside the short range.
        /// </summary>
        public HourMinute(int t)
        {
            _value = (short)t;
        }

        public HourMinute(short t)
        {
            _value = t;
        }

        /// <summary>
        /// Parses "hh:mm" text with Utils.GetObjectIntegerValue and clamps both parts as the short
        /// constructor does; text after a second colon is not read.
        /// </summary>
        public HourMinute(string datetime)
        {
            string[] s = datetime.Split(':');
            if (s.Length > 1)
            {
                int hh = Utils.GetObjectIntegerValue(s[0]);
                int mm = Utils.GetObjectIntegerValue(s[1]);

                if (hh > 24 || hh < 0)
                    hh = 0;
                if (mm > 59 || mm < 0)
                    mm = 0;
                _value = (short)(hh + mm * 100);
            }
            else
            {
                // Without a colon the whole text is read as an hour only, so "7" gives 07:00 and
                // anything outside 0..24 becomes 00:00.
                _value = (short)Utils.GetObjectIntegerValue(s[0]);
				if (_value > 24 || _value < 0)
					_value = 0;
            }
        }

        /// <summary>
        /// Derived parts: for 3009, Hour is 3009 % 100 = 9 and Minute is 3009 / 100 = 30.
        /// </summary>
        [XmlIgnore]
        public int Hour { get { return _value % 100; } }
        [XmlIgnore]
        public int Minute { get { return _value / 100; } }

        public override string ToString()
        {
            // Pads both parts to two digits, so 3009 prints as "09:30".
            return string.Format("{0:D2}:{1:D2}", Hour, Minute);
        }

        /// <summary>
        /// Hashing and equality both use the encoded value, so equal times always share a hash.
        /// </summary>
        public override int GetHashCode()
        {
            return Value;
        }

        public bool Equals(HourMinute obj)
        {
            return Value == obj.Value;
        }

        public override bool Equals(object obj)
        {
            if (obj is HourMinute)
                return this == (HourMinute)obj;
            return false;
        }

        public static bool operator ==(HourMinute objA, HourMinute objB)
        {
            return (objA.Value == objB.Value);
        }
        public static bool operator !=(HourMinute objA, HourMinute objB)
        {
            return (objA.Value != objB.Value);
        }

        /// <summary>
        /// Orders by hour, then by minute, and returns the difference: 09:30 against 09:45 gives 30
        /// - 45 = -15. The argument must be a boxed HourMinute, or the cast throws.
        /// </summary>
        public int CompareTo(object objB)
        {
            HourMinute objCompare = (HourMinute)objB;
            if (Hour == objCompare.Hour)
                return Minute - objCompare.Minute;
            return Hour - objCompare.Hour;
        }
        public static bool operator <(HourMinute objA, HourMinute objB)
        {
            return (objA.CompareTo(objB) < 0);
        }
        public static bool operator >(HourMinute objA, HourMinute objB)
        {
            return (objA.CompareTo(objB) > 0);
        }
        /// <summary>
        /// The mixed DateTime operators compare only the hour and minute of the DateTime and ignore
        /// its date and seconds. Example: a DateTime at 09:45 against 09:30 has equal hours and 45
        /// &gt; 30, so &gt; is true and &lt; is false.
        /// </summary>
        public static bool operator <(DateTime objA, HourMinute objB)
        {
            if (objA.Hour < objB.Hour)
                return true;
            return (objA.Hour == objB.Hour) && (objA.Minute < objB.Minute);
        }
        public static bool operator >(DateTime objA, HourMinute objB)
        {
            if (objA.Hour > objB.Hour)
                return true;
            return (objA.Hour == objB.Hour) && (objA.Minute > objB.Minute);
        }
        public static bool operator <(HourMinute objA, DateTime objB)
        {
            if (objA.Hour < objB.Hour)
                return true;
            return (objA.Hour == objB.Hour) && (objA.Minute < objB.Minute);
        }
        public static bool operator >(HourMinute objA, DateTime objB)
        {
            if (objA.Hour > objB.Hour)
                return true;
            return (objA.Hour == objB.Hour) && (objA.Minute > objB.Minute);
        }
        /// <summary>
        /// &gt;= and &lt;= exist only with the HourMinute on the left; they use the same hour-first
        /// test and also accept an equal minute.
        /// </summary>
        public static bool operator >=(HourMinute objA, DateTime objB)
        {
            if (objA.Hour > objB.Hour)
                return true;
            return (objA.Hour == objB.Hour) && (objA.Minute >= objB.Minute);
        }
        public static bool operator <=(HourMinute objA, DateTime objB)
        {
            if (objA.Hour < objB.Hour)
                return true;
            return (objA.Hour == objB.Hour) && (objA.Minute <= objB.Minute);
        }
    }

    /// <summary>
    /// 分类号與主题词对照分类表例如
    /// TP391.41,精密曲面,2,制备材料
    /// </summary>
    [DebuggerDisplay("Code={Code},Description={Description}")]
    public class Thesaurus
    {
        /// <summary>
        /// Orders entries by an ordinal comparison of Code alone, matching the sort in
        /// BuildThesaurusCache so that BinarySearch in GetThesaurus can find entries.
        /// </summary>
        public class ThesaurusSearchComparer : IComparer<Thesaurus>
        {
            public int Compare(Thesaurus objA, Thesaurus objB)
            {
                return string.CompareOrdinal(objA.Code, objB.Code);
            }
        }
        public string Code { get; set; }
        public string Node { get; set; }
        public int Level { get; set; }
        /// <summary>
        /// Names from level 1 down to this entry's level, joined by " / "; filled by
        /// BuildThesaurusCache.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Shared static list that each BuildThesaurusCache call replaces as a whole; GetThesaurus
        /// expects it sorted by Code.
        /// </summary>
        public static List<Thesaurus> ThesaurusCache = new List<Thesaurus>();

        /// <summary>
        /// path is joined to the file name by plain concatenation, so it must end with a directory
        /// separator. Exceptions are caught and dropped, so a missing file leaves an empty cache
        /// and raises nothing.
        /// </summary>
        public static void BuildThesaurusCache(string path)
        {
            try
            {
                ThesaurusCache = new List<Thesaurus>();
                // Holds the most recent name seen at each level, so a parent line must come before
                // its children; it starts with 20 slots and grows when a deeper level appears.
                string[] Nodes = new string[20];
                FileStream data = new FileStream(path + "主题词表.txt", FileMode.Open, FileAccess.Read, FileShare.Read);
                long iFileSize = data.Length;

                using (StreamReader FileObj = new StreamReader(data))
                {

                    string linebuf = FileObj.ReadLine();

                    while (linebuf != null)
                    {
                        string[] vBuffer = linebuf.Split(',');

                        // Lines with fewer than four comma-separated fields are skipped; the
                        // fields are code, node, level and name.
                        if (vBuffer.Length >= 4)
                        {
                            int iLevel = Utils.GetObjectIntegerValue(vBuffer[2]);
                            if (iLevel >= Nodes.Length) Array.Resize(ref Nodes, iLevel + 1);

                            Nodes[iLevel] = vBuffer[3];

                            StringBuilder strData = new StringBuilder();
                            // Levels are read from 1 upward and slot 0 is not read here. Example:
                            // after a level-1 line named A and a level-2 line named B, the B
                            // entry's Description is "A / B".
                            for (int i = 1; i <= iLevel; i++)
                            {
                                if (i > 1)
                                    strData.Append(" / ");
                                strData.Append(Nodes[i]);
                            }
                            ThesaurusCache.Add(new Thesaurus { Code = vBuffer[0], Node = vBuffer[1], Level = iLevel, Description = strData.ToString() });
                        }

                        linebuf = FileObj.ReadLine();
                    }
                }
                data.Close();

                // Sorting by ordinal Code after loading is what lets GetThesaurus use
                // BinarySearch, whose comparer must use the same order.
                ThesaurusCache.Sort((objA, objB) => { return string.CompareOrdinal(objA.Code, objB.Code); });

                Utils.ServiceHistory(100, "BuildThesaurusCache 主题词:{0}", ThesaurusCache.Count);
                Utils.SystemMessage("BuildThesaurusCache 主题词:{0}", ThesaurusCache.Count);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Builds a probe with only Code set and binary-searches the sorted cache. Returns null
        /// when the code is absent or the cache was never built; with duplicate codes any one of
        /// the matches may come back.
        /// </summary>
        public static Thesaurus GetThesaurus(string code)
        {
            Thesaurus item = new Thesaurus();
            item.Code = code;

            int iIndex = Thesaurus.ThesaurusCache.BinarySearch(item, new Thesaurus.ThesaurusSearchComparer());
            if (iIndex < 0)
                return null;

            return Thesaurus.ThesaurusCache[iIndex];
        }
    }

    /// <summary>
    /// 分类号与主题词对照表例如
    /// 分类号,主题词
    /// TP311.5,关系数据库系统
    /// </summary>
    [DebuggerDisplay("Code={ClassCode}, Count={Keywords.Count}")]
    public class ClassKeywords
    {
        /// <summary>
        /// Ordinal comparison on ClassCode only, the same order CacheContainer is sorted in.
        /// </summary>
        public class ClassSearchComparer : IComparer<ClassKeywords>
        {
            public int Compare(ClassKeywords objA, ClassKeywords objB)
            {
                return string.CompareOrdinal(objA.ClassCode, objB.ClassCode);
            }
        }

        public string ClassCode { get; set; }
        public List<string> Keywords { get; set; }

        public static List<ClassKeywords> CacheContainer = new List<ClassKeywords>();

        /// <summary>
        /// Reads "code,keyword" lines from the class-keyword file under path, which is also joined
        /// by concatenation, and groups them by class code; exceptions are swallowed as in
        /// BuildThesaurusCache.
        /// </summary>
        public static void BuildClassKeywordsCache(string path)
        {
            try
            {
                CacheContainer = new List<ClassKeywords>();
                ClassKeywords objClass = null;

                FileStream data = new FileStream(path + "分类号-主题词表.txt", FileMode.Open, FileAccess.Read, FileShare.Read);
                long iFileSize = data.Length;

                using (StreamReader FileObj = new StreamReader(data))
                {
                    string linebuf = FileObj.ReadLine();
                    while (linebuf != null)
                    {
                        string[] vBuffer = linebuf.Split(',');
                        if (vBuffer.Length >= 2)
                        {
                            // Only consecutive lines with the same code are merged: "TP311.5,X"
                            // then "TP311.5,Y" give one entry with keywords X and Y, but a code
                            // that reappears after a different code starts a second entry.
                            if (objClass == null || objClass.ClassCode != vBuffer[0])
                            {
                                objClass = new ClassKeywords();
                                CacheContainer.Add(objClass);
                                objClass.Keywords = new List<string>();
                                objClass.ClassCode = vBuffer[0];
                            }
                            objClass.Keywords.Add(vBuffer[1]);
                        }

                        linebuf = FileObj.ReadLine();
                    }
                }
                data.Close();

                // Sorted by ordinal code so GetClassKeywords can binary-search; when a code has
                // several entries, the search may land on any of them.
                CacheContainer.Sort((objA, objB) => { return string.CompareOrdinal(objA.ClassCode, objB.ClassCode); });

                Utils.ServiceHistory(100, "BuildClassKeywordsCache 分类号-主题词表:{0}", CacheContainer.Count);
                Utils.SystemMessage("BuildClassKeywordsCache 分类号-主题词表:{0}", CacheContainer.Count);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Same probe-and-BinarySearch lookup as GetThesaurus; returns null when the code is not
        /// found.
        /// </summary>
        public static ClassKeywords GetClassKeywords(string code)
        {
            ClassKeywords item = new ClassKeywords();
            item.ClassCode = code;

            int iIndex = ClassKeywords.CacheContainer.BinarySearch(item, new ClassKeywords.ClassSearchComparer());
            if (iIndex < 0)
                return null;

            return ClassKeywords.CacheContainer[iIndex];
        }
    }

    [Serializable]
    public class WechatMenu
    {
        public string BkImage { get; set; }
        public string Title { get; set; }
        public string Function { get; set; }
    }
    [Serializable, DebuggerDisplay("MenuName={MenuName}")]
    public class WechatContentsMenu
    {
        /// <summary>
        /// Entries of this menu; the default layout in WechatSetting.BuildDefaultSetting has
        /// twelve.
        /// </summary>
        public List<WechatMenu> List { get; set; }
        public string MenuName { get; set; }

        public WechatContentsMenu()
        {
            List = new List<WechatMenu>();
        }
    }

    [Serializable, DebuggerDisplay("WechatID={WechatID}, PrtronID={PrtronID}, LibraryID={LibraryID}")]
    public class WechatPatron
    {
        public int WechatID { get; set; }
        public int LibraryID { get; set; }
        public int PrtronID { get; set; }
        public List<string> OpenIDList { get; set; }

        public WechatPatron()
        {
            OpenIDList = new List<string>();
        }
    }

    [Serializable, DebuggerDisplay("Domain={Domain}, LibraryID={LibraryID}")]
    public class WechatSetting
    {
        public int LibraryID { get; set; }
        public string Domain { get; set; }
        public string WechatTitle { get; set; }
        public string WechatName { get; set; }
        public string AppId { get; set; }
        public string AppSecret { get; set; }
        public string SplashImage { get; set; }
        public string CheckoutTemplate { get; set; }
        public string CheckinTemplate { get; set; }
        public string ReceiveTemplate { get; set; }
        public string ReplyTemplate { get; set; }
        public string ReservationTemplate { get; set; }
        public string ExpiredTemplate { get; set; }
        public string SignupTemplate { get; set; }
        public string RegisterTemplate { get; set; }
        public string PrecheckoutTemplate { get; set; }
        public string TodoJobNotify { get; set; }
        public bool ProductionSite { get; set; }
        public string SchoolID { get; set; }
        public string StaticKey { get; set; }
        public string SubscribeLink { get; set; }
        public List<WechatMenu> MenuList { get; set; }
        public List<WechatContentsMenu> ContentsMenu { get; set; }
        /// <summary>
        /// Entries of the first contents menu. ContentsMenu must hold at least one menu, which
        /// BuildDefaultSetting ensures; the property is left out of XML serialization.
        /// </summary>
        [XmlIgnore]
        public List<WechatMenu> TopMenu { get { return ContentsMenu[0].List; } }

        public WechatSetting()
        {
            ContentsMenu = new List<WechatContentsMenu>();
        }
        /// <summary>
        /// Library 1002 always gets false; any other library counts as private once it has its own
        /// AppId.
        /// </summary>
        public bool PrivateMode
        {
            get
            {
                if (LibraryID == 1002)      // 不允许
                    return false;
                else
                    return !String.IsNullOrEmpty(AppId);
            }
        }

        /// <summary>
        /// Ensures that the first contents menu exists and has at least twelve entries. Returns
        /// true when it wrote the default entries or when AppSecret is empty; padding alone returns
        /// false unless AppSecret is empty.
        /// </summary>
        public bool BuildDefaultSetting()
        {
            bool bRun = false;
            if (ContentsMenu == null)
                ContentsMenu = new List<WechatContentsMenu>();

            WechatContentsMenu objMenu;
            if (ContentsMenu.Count == 0)
            {
                objMenu = new WechatContentsMenu();
                objMenu.MenuName = "主菜单";
                ContentsMenu.Add(objMenu);
            }
            else
                objMenu = ContentsMenu[0];

            // && binds tighter than ||: the existing list is kept and padded when it already has
            // twelve or more items, or when the library is not 2361, 3788, 3517 or 1002. Example:
            // library 500 with 5 items gets 7 blank WechatMenu entries, while library 3517 with 5
            // items gets the default list.
            if (objMenu.List != null && objMenu.List.Count >= 12 || LibraryID != 2361 && LibraryID != 3788 && LibraryID != 3517 && LibraryID != 1002)
            {
                if (objMenu.List == null)
                    objMenu.List = new List<WechatMenu>();
                while (objMenu.List.Count < 12)
                    objMenu.List.Add(new WechatMenu());
            }
            else
            {
                // Replaces any existing entries with a fixed twelve-item layout whose third item
                // depends on the library.
                objMenu.List = new List<WechatMenu>();
                objMenu.List.Add(new WechatMenu { BkImage = "1-1.png", Title = "我的读者证", Function = "WeChatAjax.aspx?job=WechatBarcode" });
                objMenu.List.Add(new WechatMenu { BkImage = "1-2.png", Title = "借书记录", Function = "wechathistory.aspx" });

                if (LibraryID == 3788)
                    objMenu.List.Add(new WechatMenu { BkImage = "1-3.png", Title = "数字悦读", Function = "http://www.ndcnc.gov.cn/juchang" });
                else if (LibraryID == 3517)
                    objMenu.List.Add(new WechatMenu { BkImage = "1-3.png", Title = "热门图书", Function = "wechatranking.aspx?state=13" });
                else
                    objMenu.List.Add(new WechatMenu { BkImage = "1-3.png", Title = "我的成绩", Function = "WeChatScore.aspx" });

                objMenu.List.Add(new WechatMenu { BkImage = "1-4.png", Title = "未还/续借", Function = "WechatLoan.aspx" });
                objMenu.List.Add(new WechatMenu { BkImage = "2-1.png", Title = "阅读测评", Function = "WeChatQuizList.aspx" });
                objMenu.List.Add(new WechatMenu { BkImage = "2-2.png", Title = "图书热评", Function = "wechatranking.aspx" });
                objMenu.List.Add(new WechatMenu { BkImage = "2-3.png", Title = "本馆热借", Function = "wechatranking.aspx?state=14" });
                objMenu.List.Add(new WechatMenu { BkImage = "2-4.png", Title = "查书/预约", Function = "wechatsearch.aspx?state=12" });
                objMenu.List.Add(new WechatMenu { BkImage = "3-1.png", Title = "读书排行", Function = "WeChatReadingRanking.aspx" });
                objMenu.List.Add(new WechatMenu { BkImage = "3-2.png", Title = "阅览室座位", Function = "WechatReadingRoom.aspx" });
                objMenu.List.Add(new WechatMenu { BkImage = "3-3.png", Title = "我的2020", Function = "WechatWhatHaveIDone.aspx" });
                objMenu.List.Add(new WechatMenu { BkImage = "3-4.png", Title = "我的荐购", Function = "WeChatRequestPurchare.aspx" });
                bRun = true;
            }

            // A missing secret also reports true, whichever branch ran.
            if (string.IsNullOrEmpty(AppSecret))
                bRun = true;

            return bRun;
        }
    }

    /// <summary>
    /// WeChatFunction. 微信功能表，包括公众号功能菜单和图书馆主页功能
    /// Name 名称, Url 跳转链接, Icon 图标，Options 多种选项按2的幂组合
    /// </summary>
    [DebuggerDisplay("Name={m_Name}, Url={m_Url}")]
    public class WeChatFunction : IKeyObject
    {
        public string m_Name;
        public string m_Url;
        public string m_Icon;
        /// <summary>
        /// Bit flags tested by IsOptionOn.
        /// </summary>
        public ulong m_Options;

        /// <summary>
        /// The name doubles as the key required by IKeyObject.
        /// </summary>
        public string Key { get { return m_Name; } }
        /// <summary>
        /// True when any bit of flage is set in m_Options, not only when all of them are: with
        /// m_Options 5, flage 4 and flage 6 both give true and flage 2 gives false.
        /// </summary>
        public bool IsOptionOn(ulong flage)
        {
            if ((m_Options & flage) == 0)
                return false;

            return true;
        }
    }

    public class WeChatFunctionList : ObjectIndexContainer<WeChatFunction>
    {
        /// <summary>
        /// Looks a function up through the container's string indexer, using the decimal text of
        /// type.
        /// </summary>
        public WeChatFunction GetProductType(int type)
        {
            return this[type.ToString()];
        }

        /// <summary>
        /// Only the icon, url and name attributes are read and others are ignored. A function is
        /// added even when some of them are absent, leaving those fields null. In url, '|' becomes
        /// '&amp;', so "a.aspx?x=1|y=2" is stored as "a.aspx?x=1&amp;y=2".
        /// </summary>
        public void ParsingXMLNode(XmlNode node)
        {
            if (node == null)
                return;

            WeChatFunction objFunc = new WeChatFunction();

            foreach (XmlAttribute attr in node.Attributes)
            {
                // Lowercased so that Icon, URL or NAME also match.
                string strName = attr.Name.ToLower();

                if (strName == "icon")
                    objFunc.m_Icon = attr.Value;
                else if (strName == "url")
                    objFunc.m_Url = attr.Value.Replace('|', '&');
                else if (strName == "name")
                {
                    objFunc.m_Name = attr.Value;
                }
            }

            Add(objFunc);
        }

        /// <summary>
        /// Walks only the direct children of node and hands each element named WECHATFUNC, in any
        /// letter case, to ParsingXMLNode; deeper descendants are not visited.
        /// </summary>
        public void ParsingXMLSetting(XmlNode node)
        {
            node = node.FirstChild;

            while (node != null)
            {
                if (node.Name.ToUpper() == "WECHATFUNC")
                    ParsingXMLNode(node);

                node = node.NextSibling;
            }
        }
    }

    // for JSSDK 
    [DebuggerDisplay("LibraryID={LibraryID}, Ticket={ApiTicket}")]
    public class JSApiTicket : OrdinalCache, IExpirableCache<int, JSApiTicket>
    {
        public int ObjectKey { get; set; }
        public int LibraryID { get; set; }

        public string ApiTicket { get; set; }
        public DateTime CreateTime { get; set; }

        /// <summary>
        /// An entry never reports itself expired.
        /// </summary>
        public bool IsExpired { get { return false; } }

        /// <summary>
        /// Records the key the entry is cached under.
        /// </summary>
        public void CacheInit(int Key)
        {
            ObjectKey = Key;
        }

        /// <summary>
        /// Does nothing, so an incoming copy leaves this entry's fields unchanged.
        /// </summary>
        public void UpdateCacheData(JSApiTicket rhs)
        {
        }
        public string GetCacheChangeLog(JSApiTicket olditem)
        {
            return "";
        }
    }

    // for wechat access token mechanism
    [Serializable, DebuggerDisplay("Created={CreateTime}, Token={AccessToken}")]
    public class WechatAccessToken
    {
        public string AccessToken { get; set; }
        public DateTime CreateTime { get; set; }
    }

    [DebuggerDisplay("Key={ObjectKey}, AppId={AppId}")]
    public class WechatToken : OrdinalCache, IExpirableCache<int, WechatToken>
    {
        public int ObjectKey { get; set; }

        public string AccessToken { get; set; }  // AccessToken

        public string AppId { get; set; }       // for public patron weChat linking PublicService
        public string AppSecret { get; set; }

        public DateTime CreateTime { get; set; }
        /// <summary>
        /// As with JSApiTicket, the entry never reports expiry by itself, and the methods below
        /// only record the key.
        /// </summary>
        public bool IsExpired { get { return false; } }

        public void CacheInit(int Key)
        {
            ObjectKey = Key;
        }

        public void UpdateCacheData(WechatToken rhs)
        {
        }
        public string GetCacheChangeLog(WechatToken olditem)
        {
            return "";
        }
    }

    public class WechatTokenCacheContainer : ExpirableCacheContainer<int, WechatToken>
    {
        /// <summary>
        /// Single shared instance; the lookup methods go through Cache even when they are called on
        /// another instance.
        /// </summary>
        private static readonly WechatTokenCacheContainer _instance = new WechatTokenCacheContainer();
        public static WechatTokenCacheContainer Cache { get { return _instance; } }

        public static readonly KeysRegister ScanLoginCaches = new KeysRegister();

        /// <summary>
        /// The base receives a cache name and a lifetime in minutes, and WechatTokenCacheBuilder is
        /// registered as DelegateCacheBuilder.
        /// </summary>
        public WechatTokenCacheContainer()
            : base("WechatToken", 60)             // 60 minutes cache time
        {
            DelegateCacheBuilder = WechatTokenCacheBuilder;           
        }

        /// <summary>
        /// Fetches a token from the WeChat service using the entry's AppId and AppSecret, which
        /// must already be set. Logs and returns false when no token comes back or an exception
        /// occurs. On success it stamps CreateTime, which UpdateCacheHolder uses for expiry, and
        /// records a runtime event carrying the library key.
        /// </summary>
        public bool WechatTokenCacheBuilder(WechatToken objCache)
        {
            try
            {
                objCache.AccessToken = ConnectWeChatService.GetToken(objCache.AppId, objCache.AppSecret);
                if (string.IsNullOrEmpty(objCache.AccessToken))
                {
                    Utils.WechatActivityLog("无法取得 AccessToken WechatTokenCacheBuilder AppId: {0}", objCache.AppId);
                    return false;
                }

                objCache.CreateTime = DateTime.Now;

                Utils.WechatActivityLog("WechatTokenCacheBuilder AppId: {0}", objCache.AppId);
                ActiveUserList.m_Application.CreateRuntimeEvent(EVENTCATEGORY.WECHAT, "WechatTokenCacheBuilder", 0, "WECHAT", "LibraryID: {0}, AppId: {1}", objCache.ObjectKey, objCache.AppId);
                return true;
            }
            catch (Exception e)
            {
                DataProcessorsBase.DumpError(e);
            }

            return false;
        }

        /// <summary>
        /// Gets the library's token from the shared cache keyed by LibraryID, and the lambda fills
        /// in an entry. It copies the credentials from setting and then makes up to five attempts:
        /// non-production servers ask the application's remote builder, and production builds
        /// locally. After five failures it returns false to the cache.
        /// </summary>
        public WechatToken GetWechatAccessToken(WechatSetting setting)
        {           
             return Cache.GetCacheObject(setting.LibraryID, USECACHE.NORMAL, (objCache) =>
             {
                 objCache.AppId = setting.AppId;
                 objCache.AppSecret = setting.AppSecret;

                 for (int i = 0; i < 5; i++)
                 {
                     if (DataProcessorsBase.BaseInstance.m_ServerType != SERVERTYPE.PRODUCTION)
                     {
                         if (ActiveUserList.m_Application.WechatTokenRemoteBuilder(objCache, setting.LibraryID))
                             return true;
                     }
                     else if (Cache.WechatTokenCacheBuilder(objCache))
                         return true;
                 }
                 return false;
             });                              
        }

        /// <summary>
        /// BETA servers resolve the OpenID from the local WechatUserContainer and return -1 when it
        /// is unknown; every other server type, production included, uses the application's remote
        /// lookup.
        /// </summary>
        public int GetWechatUserIDByOpenID(string OpenID)
        {
            if (DataProcessorsBase.BaseInstance.m_ServerType == SERVERTYPE.BETA)
            {
                WechatUser objWechat = WechatUserContainer.Cache.GetWechatUserByOpenId(OpenID);
                if (objWechat != null)
                    return objWechat.UserID;

                return -1;
            }
            else
                return ActiveUserList.m_Application.GetRemoteWechatUserIDByOpenID(OpenID);
        }

        /// <summary>
        /// On non-production servers the expiry is reset to CreateTime plus CacheLife minutes, so a
        /// token created at 10:00 with a life of 60 expires at 11:00 no matter when it was cached;
        /// on production this override changes nothing.
        /// </summary>
        protected override void UpdateCacheHolder(CacheHolder<int, WechatToken> objExpirable)
        {
            if (DataProcessorsBase.BaseInstance.m_ServerType != SERVERTYPE.PRODUCTION)
            {
                objExpirable.ExpireTime = objExpirable.CacheData.CreateTime.AddMinutes(Cache.CacheLife);
            }
        }
    }

    public class JSApiTicketCacheContainer : ExpirableCacheContainer<int, JSApiTicket>
    {
        private static readonly JSApiTicketCacheContainer _instance = new JSApiTicketCacheContainer();
        public static JSApiTicketCacheContainer Cache { get { return _instance; } }

        public static readonly KeysRegister ScanLoginCaches = new KeysRegister();

        /// <summary>
        /// Uses the same cache name and the same 60-minute lifetime as the token container.
        /// </summary>
        public JSApiTicketCacheContainer()
            : base("WechatToken", 60)             // 60 minutes cache time
        {
            DelegateCacheBuilder = JSApiTicketCacheBuilder;
        }

        /// <summary>
        /// Always requests the ticket with the fixed argument 1002, whatever library the entry is
        /// keyed by. Returns false on an empty ticket or an exception, and stamps CreateTime on
        /// success.
        /// </summary>
        public bool JSApiTicketCacheBuilder(JSApiTicket objCache)
        {
            try
            {
                objCache.ApiTicket = ConnectWeChatService.GetJSApiTicket(1002);
                if (string.IsNullOrEmpty(objCache.ApiTicket))
                {
                    Utils.WechatActivityLog("无法取得 JSApiTicket WechatJSApiTicketCacheBuilder GroupID: {0}", 1002);
                    return false;
                }
                objCache.CreateTime = DateTime.Now;

                Utils.WechatActivityLog("WechatJSApiTicketCacheBuilder GroupID: {0}, ApiTicket: {1}", 1002, objCache.ApiTicket);
                return true;
            }
            catch (Exception e)
            {
                DataProcessorsBase.DumpError(e);
            }

            return false;
        }

        /// <summary>
        /// Keyed by LibraryID like the token cache. It stores the library on the entry, then tries
        /// up to five times: remotely on non-production servers and locally on production.
        /// </summary>
        public JSApiTicket GetJSApiTicket(WechatSetting setting)
        {
            return Cache.GetCacheObject(setting.LibraryID, USECACHE.NORMAL, (objCache) =>
            {
                objCache.LibraryID = setting.LibraryID;

                for (int i = 0; i < 5; i++)
                {
                    if (DataProcessorsBase.BaseInstance.m_ServerType != SERVERTYPE.PRODUCTION)
                    {
                        if (ActiveUserList.m_Application.JSApiTicketRemoteBuilder(objCache, setting.LibraryID))
                            return true;
                    }
                    else if (Cache.JSApiTicketCacheBuilder(objCache))
                        return true;
                }
                return false;
            });
        }

        /// <summary>
        /// On non-production servers, expiry is counted from the ticket's CreateTime using the
        /// token container's CacheLife rather than this container's.
        /// </summary>
        protected override void UpdateCacheHolder(CacheHolder<int, JSApiTicket> objExpirable)
        {
            if (DataProcessorsBase.BaseInstance.m_ServerType != SERVERTYPE.PRODUCTION)
            {
                objExpirable.ExpireTime = objExpirable.CacheData.CreateTime.AddMinutes(WechatTokenCacheContainer.Cache.CacheLife);
            }
        }
    }

}
