/*
 * Represents one row of the Documents table as a cached content object, and adds registration,
 * like, view-count and sign-in handling on top of it. Data enters through LoadData,
 * LoadDataFromSourceID or SetCacheData. Each stores the raw row in objDateCache and calls
 * PopulateCache, which copies columns into typed properties and parses the body with
 * SetContentText. Several properties read objDateCache directly. Attributes, WorkData, the method
 * list, the joiner list and the catalog tree are built lazily from it and kept until ResetCache
 * clears them. Registration methods write JoinIt or 身份证报名 rows through BzObject helpers and report
 * outcomes as 报名结果 and 报名状态 values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Security.Cryptography;

using System.Diagnostics;
using System.Xml.Serialization;
using System.Web;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
namespace MelraBex
{
    /// <summary>
    /// Content object that can be ordered, cached by id or name, and given an expiry source.
    /// CompareTo orders by Sequence and then by RecordID, and the debugger view shows the
    /// identifying fields named in the attribute.
    /// </summary>
    [Serializable][DebuggerDisplay("DocType={DocType}, RecordID={RecordID}, Title={Title}, TopicsID={TopicsID}, Category={Category}, GroupID={GroupID}, PostDate={PostDate}")]
    public class DocumentsObject:IIDCacheObject, INameCacheObject, IComparable<DocumentsObject>, IExpirableProperty
    {

        /// <summary>
        /// Sharing levels are plain integers. 共享级别_内部公开 and 共享级别_园长 share the value 99, so a
        /// numeric comparison cannot tell them apart.
        /// </summary>
        public const int 共享级别_公开 = 0;
        public const int 共享级别_不公开 = 109;
        public const int 共享级别_内部公开 = 99;
        public const int 共享级别_园长 = 99;
        public const int 共享级别_管理员 = 50;

        /// <summary>
        /// Fixed integer codes for an access level and for system areas. SetContentText also uses
        /// 系统图像管理 (100) as the minimum image width and height threshold.
        /// </summary>
        public const int 访问级别_管理员 = 4;
        public const int 编辑专题 = 200;
        public const int 系统图像管理 = 100;
        public const int 系统模板管理 = 101;

        public const int 本馆简介 = 111;
        public const int 入馆须知 = 112;
        public const int 开馆时间 = 113;
        public const int 办理借阅证 = 114;
        public const int 数字资源 = 118;
         public const int 用户推荐 = 104;
        public const int 平台推荐 = 105;
        public const int 首页主模块 = 106;
        public const int 健康咨询主题 = 107;

        /// <summary>
        /// Status option strings pair each label with the numeric code that follows it: label,
        /// code, label, code. 文献状态表2 adds two entries with codes 1 and 2 to the states in the first
        /// table.
        /// </summary>
        public static string 文献状态表 = "等待审核,-1,正常,0,屏蔽,-8,临时,-2,停用,-99";
        public static string 文献状态表2 = "等待审核,-1,正常,0,已发送,1,已撤回,2,屏蔽,-8,临时,-2,停用,-99";
        /// <summary>
        /// Optional expiry source. While it is null, IsExpired reports false, and SetCacheValidity
        /// replaces it.
        /// </summary>
        IExpirableProperty 有效期 = null;
        public 进度值 学习进度;
        public string DocKey;
        public bool IsExpired { get { return 有效期 != null && 有效期.IsExpired; } }
        public void SetCacheValidity(IExpirableProperty m) { 有效期 = m; }
        public string HtmlText = "";
        public FormDataList StyleControl = new FormDataList();
        
        /// <summary>
        /// Sets only RecordID; call LoadData afterwards to fill the other fields from the Documents
        /// row with that key.
        /// </summary>
        public DocumentsObject(int r)
        {
            RecordID = r;
        }
        /// <summary>
        /// 缺省构造函数
        /// </summary>
        public DocumentsObject()
        {
        }
        /// <summary>
        /// These overloads set format, title, key and optionally Category without attaching a row.
        /// Row-backed members such as LikeCount or Attributes have no data behind them until
        /// SetCacheData or LoadData supplies one.
        /// </summary>
        public DocumentsObject(CONTENTFORMAT format, string t, int r)
        {
            Format = format;
            Title = t;
            RecordID = r;
        }
        public DocumentsObject(CONTENTFORMAT format, string t, int r, int c)
        {
            Format = format;
            Title = t;
            RecordID = r;
            Category = c;
        }

        /// <summary>
        /// Orders by Sequence ascending, smaller first, and breaks ties by RecordID. Example:
        /// Sequence 3 against 5 gives -2, so this object sorts first. Equal Sequence with RecordID
        /// 10 against 7 gives 3, so the other object sorts first.
        /// </summary>
        public int CompareTo(DocumentsObject obj)
        {
            int secE = this.Sequence - obj.Sequence;
            if (secE != 0)
            {
                return secE;
            }
            return RecordID - obj.RecordID;
        }

        /// <summary>
        /// Builds a home-page PageAttribute from this document's type, RecordID and GroupID and
        /// returns its PageGUID. A new attribute is built on each read, and the registration
        /// methods log this value.
        /// </summary>
        public string PageID
        {
            get {
                PageAttribute attr = new PageAttribute(JAAXPAGE.HOME);
				attr.DocType = this.DocType;
				attr.ObjectID = this.RecordID;
                attr.LibraryID = this.GroupID;
                return attr.PageGUID;
            }
        }

        /// <summary>
        /// Aliases that read and write RecordID and Title under the m_ names.
        /// </summary>
        public Int32 m_RecordID{
            get { return RecordID; }
            set { RecordID = value;}
        }
        public String m_Name
        {
            get{ return Title;}
            set { Title = value;}
        }

        /// <summary>
        /// Maps a time code to its label with Utils.GetOptionValue over a fixed label,code list, in
        /// which 午餐 carries code 2.
        /// </summary>
        static public string GetRecipeTimeName(int time)
		{
			return Utils.GetOptionValue("上午点心,12,午餐,2,水果,11,下午点心,13", time);
		}
        
        public List<DocumentsObject> SharedDefine
        {
            get; set;
        }
        /// <summary>
        /// Child list that FindAll filters. It stays null unless a caller assigns it.
        /// </summary>
        public DocumentsObjectList ObjectContiner
        {
            get; set;
        }
        /// <summary>
        /// 从BusinessFactory得到BzObject的FormDataRow进行对象初始化
        /// </summary>
        public FormDataRow objDateCache
        {
            // Raw Documents row that PopulateCache copies from. Many properties below read it on
            // every access, and both registration methods lock on it, so it must be set before
            // they run.
            get; set;
        }

		/// <summary>
        /// 业务类型，是由哪个业务的上层语义决定
        /// </summary>
		public DOCTYPE DocType
        {
            get;
            set;
        }
		/// <summary>
        /// 两种信息类型：数据、全文
        /// </summary>
		public CONTENTFORMAT Format
        {
            get;
            set;
        }
		/// <summary>
        /// 主键
        /// </summary>
		public int RecordID
        {
            // Primary key that the SQL helpers in this class filter by. LoadDataFromSourceID
            // instead reads it as the SourceID to search for.
            get;
            set;
        }
		/// <summary>
        /// 是否可以被其它单元共享
        /// </summary>
		public int Shareable
        {
            get;
            set;
        }
        /// <summary>
        /// 系统内容对象（主页）ID
        /// </summary>
        public int DocRootID
        {
            // Id of the root content object. PopulateCache fills it from DocObjectId and falls
            // back to RecordID when that column is 0. GetMasterContent and the catalog builder use
            // it.
            get;
            set;
        }
		public int DocId
        {
            // Filled from the DocId column or, when that column is 0, from the row's own RecordID.
            get;
            set;
        }
		/// <summary>
		/// Library the document belongs to, read from LibraryID. Registration inserts and RefNo
		/// numbering are scoped by it.
		/// </summary>
		public int GroupID
        {
            get;
            set;
        }
		public int Campus
        {
            get;
            set;
        }
		public int UserID
        {
            get;
            set;
        }
		public int TopicsID
        {
            get;
            set;
        }
		/// <summary>
        /// 产生排序的条件，值越小在前面越靠近顶部
        /// </summary>
		public int Sequence
        {
            get;
            set;
        }
		public int NodeType
        {
            get;
            set;
        }
        public String URLData
        {
            get;
            set;
        }
		public int Status
        {
            get;
            set;
        }
		public int SourceID
        {
            get;
            set;
        }
		public int TemplateId
        {
            get;
            set;
        }
		public int ParentID
        {
            get;
            set;
        }
		public int Category
        {
            get;
            set;
        }
		public decimal SubmitValue
        {
            get;
            set;
        }
		public String Title
        {
            get;
            set;
        }
		public String ShortName
        {
            get;
            set;
        }
		public String SearchText
        {
            get;
            set;
        }
		public String Tags
        {
            get;
            set;
        }
        public String Keywords
        {
            get;
            set;
        }
        public String Subject
        {
            get;
            set;
        }
        public DateTime PostDate
        {
            get;
            set;
        }
        /// <summary>
        /// 显示控制
        /// </summary>
        public DisplayControl dCtrl
        {
            get;
            set;
        }
        /// <summary>
        /// 内容数据
        /// </summary>
        public DataPairList DocPageData
        {
            get;
            set;
        }
		/// <summary>
		/// 点赞数量
		/// </summary>
		public int LikeCount
		{
			// Row-backed counters return the value captured when the row was loaded.
			// UpdateDocumentsLikeItCount and UpdateDocumentsViewCount change only the database, so
			// these values stay stale until LoadData runs again.
			get { return objDateCache.ValueInt("LikeIt"); }
		}
		/// <summary>
		/// 踩（点击不喜欢）数量
		/// </summary>
		public int DisLikeCount
		{
			get { return objDateCache.ValueInt("DisLikeIt"); }
		}
		/// <summary>
		/// 浏览次数
		/// </summary>
		public int ViewCount
		{
			get { return objDateCache.ValueInt("ViewCount"); }
		}
		/// <summary>
		/// 活动名额
		/// </summary>
		public int Capacity
		{
			// Registration limit. Both registration methods treat 0 as no limit, and GetItemData
			// displays 0 as 不限.
			get { return objDateCache.ValueInt("Capacity"); }
		}
		/// <summary>
		/// 限制用户报名
		/// </summary>
		public int LimitJoin
		{
			// When this is 1, duplicate checks and lookups match by library, allowing one
			// registration per group. Any other value matches by user.
			get { return objDateCache.ValueInt("LimitJoin"); }
		}
		/// <summary>
		/// 摘要（活动讲者）
		/// </summary>
		public string Brief
		{
			get { return objDateCache.ValueString("Brief"); }
		}
		/// <summary>
		/// 留言总数
		/// </summary>
		public int PostCount
		{
			// Runs a count query on every read, unlike the row-backed counters above.
			get { return this.GetPostCount(); }
		}
		/// <summary>
		/// 报名总数
		/// </summary>
		public int JoinItCount
		{
			get { return this.GetJoinItCount(); }
		}
		/// <summary>
		/// 活动报名截至时间
		/// </summary>
		public DateTime EndDate
		{
			// The registration checks treat a date whose year is before 1900 as unset and skip the
			// matching check.
			get { return objDateCache.ValueDateTime("EndDate"); }
		}
		/// <summary>
		/// 活动报名开始时间
		/// </summary>
		public DateTime StartDate
		{
			get { return objDateCache.ValueDateTime("StartDate"); }
		}
		/// <summary>
		/// 文章时间
		/// </summary>
		public DateTime DateFrom
		{
			get { return objDateCache.ValueDateTime("DateFrom"); }
		}
		/// <summary>
		/// 文章时间
		/// </summary>
		public DateTime DateTo
		{
			get { return objDateCache.ValueDateTime("DateTo"); }
		}
        /// <summary>
        /// Unlike the other row-backed properties, this one checks for a missing row and returns an
        /// empty string in that case.
        /// </summary>
        public String ExtUrl
        {
            get
            {
                if (objDateCache != null)
                    return objDateCache.ValueString("extUrl");
                return "";
            }
        }
        /// <summary>
        /// Value of the first pair parsed by SetContentText, or empty when nothing was parsed.
        /// </summary>
        public string Text
        {
            get
            {
                if (DocPageData == null || DocPageData.Count == 0)
                    return "";
                return DocPageData[0].Value;
            }
        }
		/// <summary>
        /// 主内容记录，返回课题的学科定义记录
        /// </summary>
		public DocumentsObject GetMasterContent()
        {
            // A DocRootID of 0 means there is no root. PopulateCache gives a root document its own
            // RecordID as DocRootID, so such a document resolves to a global copy of itself. A
            // found object is cached in _MasterContent, while a null lookup is retried on the next
            // call.
            if (DocRootID == 0)
                return null;
            
            if (_MasterContent == null)
            {
				_MasterContent = SearchableContent.GlobalDocumentsObject(DocRootID);
            }
            return _MasterContent;
        }
        DocumentsObject _MasterContent = null;

         /// <summary>
		/// 学习时间
		/// </summary>
		public int 学习时间
		{
			// Read from the lazily parsed Attributes list, not from a table column.
			get { return Attributes.ValueInt("学习时间"); }
        }
        public int 主页学习时间
        {
            // Returns 0 when there is no master content.
            get {
                DocumentsObject documentsObject = this.GetMasterContent();
                if (documentsObject == null)
                    return 0;
                return documentsObject.学习时间;
            }
        }
        public int Get学习时间()
        {
            // Prefers this document's own value and falls back to the master's value only when its
            // own is 0. For example, own 0 with master 45 gives 45, while own 30 gives 30.
            int minutes = this.学习时间;
            if (minutes == 0)
            {
                minutes = this.主页学习时间;
            }
            return minutes;
        }
        /// <summary>
		/// 点赞总数
		/// </summary>
		/// <returns></returns>
		public int GetLikeItCount()
        {
            // Counts LikeIt rows of every Type for this document. The NOLOCK hint lets the count
            // include uncommitted rows.
            return BzObject.SQLGetIntValue(string.Format("SELECT count(*) from LikeIt WITH(NOLOCK) WHERE DocID={0}", this.RecordID));
        }
        /// <summary>
		/// 留言总数
		/// </summary>
		/// <returns></returns>
		public int GetPostCount()
        {
            return BzObject.SQLGetIntValue(string.Format("SELECT count(*) from Blogs WITH(NOLOCK) WHERE DocID={0}", this.RecordID));
        }
		/// <summary>
		/// 报名总数
		/// </summary>
		/// <returns></returns>
		public int GetJoinItCount()
        {
            // Rows with Canceled not 0 are left out. The capacity check in CreateJoinItRecord
            // reads this count through JoinItCount.
            return BzObject.SQLGetIntValue(string.Format("SELECT count(*) from JoinIt WITH(NOLOCK) WHERE DocID={0} and Canceled=0", this.RecordID));
        }
		/// <summary>
		/// 取报名记录ID
		/// </summary>
		/// <param name="LibraryID">图书馆ID</param>
		/// <returns></returns>
		public int GetJoinItRecordID(int LibraryID, int UserID)
        {
			// With LimitJoin 1 a library shares one registration, so the lookup ignores UserID;
			// otherwise it ignores LibraryID. Only Type 0 rows match, and the Canceled flag is not
			// checked here.
			if (this.LimitJoin == 1)
				return BzObject.SQLGetIntValue("SELECT RecordID from JoinIt WITH(NOLOCK) WHERE DocID={0} and LibraryID={1} and Type=0", this.RecordID, LibraryID);
			else
				return BzObject.SQLGetIntValue("SELECT RecordID from JoinIt WITH(NOLOCK) WHERE DocID={0} and UserID={1} and Type=0", this.RecordID, UserID);
        }

        public void ResetDocumentsViewCount()
        {
            // Sets ViewCount to 1, not 0, and clears LikeIt in the database only. The cached row
            // keeps its old values.
            BzObject.SQLExecute("UPDATE Documents set ViewCount=1,LikeIt=0 where RecordID={0}", this.RecordID);
		}
        /// <summary>
        /// 浏览次数+1
        /// </summary>
        public void UpdateDocumentsViewCount()
        {
            BzObject.SQLExecute("UPDATE Documents set ViewCount=ViewCount+1 where RecordID={0}", this.RecordID);
		}
        /// <summary>
        /// 赞次数+1
        /// </summary>
        public void UpdateDocumentsLikeItCount()
        {
            BzObject.SQLExecute("UPDATE Documents set LikeIt=LikeIt+1 where RecordID={0}", this.RecordID);
		}
		/// <summary>
		/// 检查是否已“赞”
		/// </summary>
		/// <param name="UserID">主动用户</param>
		/// <returns></returns>
		public bool CheckLikeItRecord(int UserID)
		{
			// Returns true only when the matching row's LibraryID is above 0, so a like recorded
			// with LibraryID 0 counts as absent.
			return BzObject.SQLGetIntValue("SELECT LibraryID FROM LikeIt WITH(NOLOCK) where UserID={0} and DocId={1}", UserID, this.RecordID) > 0;
		}
		/// <summary>
		/// 取报名记录
		/// </summary>
		/// <param name="UserID">主动用户</param>
		/// <returns></returns>
		public FormDataList GetJoinItRecord(int UserID)
		{
			// Returns the first JoinIt row for the user on this document, with no filter on
			// Canceled or Type.
			return BzObject.SQLGetQueryFirstFormData("SELECT * FROM JoinIt WITH(NOLOCK) where UserID={0} and DocId={1}", UserID, this.RecordID);
		}
		/// <summary>
		/// 检查是否已报名参加活动
		/// </summary>
		/// <param name="UserID">主动用户</param>
		/// <returns></returns>
		public bool CheckJoinItRecord(int GroupID, int UserID)
		{
			// Uses the same per-library or per-user split as GetJoinItRecordID. Here cancelled
			// rows are skipped and any Type matches. The result is true only when the stored
			// LibraryID is above 0.
			if (this.LimitJoin == 1)
			{
				return BzObject.SQLGetIntValue("SELECT LibraryID FROM JoinIt WITH(NOLOCK) where LibraryID={0} and DocId={1} and Canceled=0", GroupID, this.RecordID) > 0;
			}
			else
			{
				return BzObject.SQLGetIntValue("SELECT LibraryID FROM JoinIt WITH(NOLOCK) where UserID={0} and DocId={1} and Canceled=0", UserID, this.RecordID) > 0;
			}
		}
		public static bool CheckUserJoinItRecord(int docid, int UserID)
		{
			 // Static variant that matches only by user, for callers that hold just a document id.
			 return BzObject.SQLGetIntValue("SELECT LibraryID FROM JoinIt WITH(NOLOCK) where UserID={0} and DocId={1} and Canceled=0", UserID, docid) > 0;
		}
		/// <summary>
		/// 创建赞相关记录
		/// </summary>
		/// <param name="UserID">主动用户</param>
		/// <returns></returns>
		public void CreateLikeItRecord(int LibraryID, int UserID, int Type)
		{
			// Inserts a like without looking for an existing one; call CheckLikeItRecord first to
			// avoid duplicates. The like counter on Documents is separate and changes only through
			// UpdateDocumentsLikeItCount.
			using (BzObject bzTable = new BzObject())
			{
				bzTable.AddItem("LibraryID", LibraryID);
				bzTable.AddItem("UserID", UserID);
				bzTable.AddItem("DocId", this.RecordID);
				bzTable.AddItem("Type", Type);
				bzTable.SimpleInsert("LikeIt");
			}
		}
        public 报名状态 Create签到Record(UserSessionBase pUser, FormDataList itemlist, int Type)
        {
            int JoinItId;
            // Sign-in reuses a registration found by GetJoinItRecordID and applies no capacity or
            // date checks. An existing row gets SignIn from the database clock and returns 已经报名.
            // Otherwise a new JoinIt row is inserted with SignIn from the local clock and 成功报名 is
            // returned.
            JoinItId = GetJoinItRecordID(pUser.GroupID, pUser.USERID);
            if (JoinItId > 0)
            {
                RequestHistory.RuntimeLogging("【CreateJoinItRecord】 (已经签到) PageID:{0}, USERID:{1}, GroupID:{2} ", new object[] { this.PageID, pUser.USERID, pUser.GroupID });
                // XMLData is replaced only when itemlist holds more than one item. Quotes are
                // doubled because the XML is spliced into the SQL text, whereas the insert below
                // passes it through AddItem.
                if (itemlist != null && itemlist.Count > 1)
                    BzObject.SQLExecute("UPDATE JoinIt set XMLData=N'{0}', SignIn=GetDate() WHERE RecordID={1}", itemlist.ToXML("ITEMLIST").Replace("'", "''"), JoinItId);
                else
                    BzObject.SQLExecute("UPDATE JoinIt set SignIn=GetDate() WHERE RecordID={0}", JoinItId);
                return 报名状态.已经报名;
            }

            RequestHistory.RuntimeLogging("【CreateJoinItRecord】  PageID:{0}, USERID:{1}, GroupID:{2} ", new object[] { this.PageID, pUser.USERID, pUser.GroupID });
            using (BzObject bzTable = new BzObject())
            {
                bzTable.AddItem("LibraryID", pUser.GroupID);
                bzTable.AddItem("UserID", pUser.USERID);
                bzTable.AddItem("DocId", this.RecordID);
                bzTable.AddItem("Type", Type);
                bzTable.AddDateTimeItem("SignIn",DateTime.Now);
                if (itemlist != null && itemlist.Count > 1)
                {
                    bzTable.AddItem("XMLData", itemlist.ToXML("ITEMLIST"));
                }
                bzTable.SimpleInsert("JoinIt");
            }
            return 报名状态.成功报名;
        }
		/// <summary>
		/// 创建报名记录
		/// </summary>
		/// <param name="JoinUserID">报名用户</param>
		/// <returns></returns>
		public 报名结果 CreateJoinItRecord(int JoinUserID, UserSessionBase pUser, FormDataList itemlist, int Type, int Campus, 
                string FullName, string PersonalID, string Mobile, int Status)
		{
            // Locking objDateCache makes callers that share this row object run the duplicate
            // check, count, numbering and insert one at a time. Callers holding other instances
            // are not ordered by it. objDateCache must be set, because lock on null throws
            // ArgumentNullException.
            lock (objDateCache)
            {
                报名结果 报名记录 = new 报名结果();
                try
                {
                    // 新生报名 documents look for duplicates with 取新生报名, by ID number or by user when
                    // PersonalID is empty. Other types use the JoinIt lookup.
                    if (this.DocType == DOCTYPE.新生报名)
                    {
                        报名记录.JoinItId = this.取新生报名(JoinUserID, PersonalID);
                        if (报名记录.JoinItId > 0)
                        {
                            RequestHistory.RuntimeLogging("【CreateJoinItRecord】 (已经报名) PageID:{0}, USERID:{1}, GroupID:{2} ", new object[] { this.PageID, JoinUserID, pUser.GroupID });
                            报名记录.RefNo = BzObject.SQLGetIntValue("SELECT RefNo FROM JoinIt with(nolock) WHERE RecordID={0}", 报名记录.JoinItId);
                            return 报名记录.SetStatus(报名状态.已经报名);
                        }
                    }
                    else
                    {
                        报名记录.JoinItId = GetJoinItRecordID(pUser.GroupID, JoinUserID);
                        if (报名记录.JoinItId > 0)
                        {
                            RequestHistory.RuntimeLogging("【CreateJoinItRecord】 (已经报名) PageID:{0}, USERID:{1}, GroupID:{2} ", new object[] { this.PageID, JoinUserID, pUser.GroupID });
                            // An existing registration keeps its RefNo. Only XMLData may be
                            // refreshed, and only when itemlist has more than one item.
                            if (itemlist != null && itemlist.Count > 1)
                                BzObject.SQLExecute("UPDATE JoinIt set XMLData=N'{0}' WHERE RecordID={1}", itemlist.ToXML("ITEMLIST").Replace("'", "''"), 报名记录.JoinItId);

                            报名记录.RefNo = BzObject.SQLGetIntValue("SELECT RefNo FROM JoinIt with(nolock) WHERE RecordID={0}", 报名记录.JoinItId);
                            return 报名记录.SetStatus(报名状态.已经报名);
                        }
                    }

                    RequestHistory.RuntimeLogging("【CreateJoinItRecord】  PageID:{0}, USERID:{1}, GroupID:{2} ", new object[] { this.PageID, JoinUserID, pUser.GroupID });
                    // Only these document types get capacity, time-window and membership checks.
                    // Other types go straight to numbering and insert.
                    if (this.DocType == DOCTYPE.活动预告 || this.DocType == DOCTYPE.本馆活动 || DocType == DOCTYPE.志愿者招募 || DocType == DOCTYPE.志愿者活动 || this.DocType == DOCTYPE.新生报名)
                    {
                        Int32 numberCount = JoinItCount;
                        // Each read of JoinItCount runs a fresh count of non-cancelled JoinIt
                        // rows. With Capacity 30 and 30 rows counted the request is refused, and
                        // Capacity 0 skips the check.
                        if (this.Capacity > 0 && JoinItCount >= this.Capacity)
                            return 报名记录.SetStatus(报名状态.名额已满);

                        // A StartDate or EndDate whose year is before 1900 skips its check, so
                        // unset dates do not block registration.
                        if (this.StartDate.Year >= 1900 && this.StartDate > DateTime.Now)
                            return 报名记录.SetStatus(报名状态.报名时间未开始);

                        if (this.EndDate.Year >= 1900 && this.EndDate < DateTime.Now)
                            return 报名记录.SetStatus(报名状态.报名时间已结束);

                        // Membership in the document's group is required unless the document is
                        // 新生报名 or its GroupID is 1002.
                        if (DocType != DOCTYPE.新生报名 && GroupID != 1002 && pUser.IsBelongTo(this.GroupID) == false)
                            return 报名记录.SetStatus(报名状态.无资格报名);
                    }
                    // 计算报名序号
                    报名记录.RefNo = 1 + BzObject.SQLGetIntValue("SELECT MAX(RefNo) FROM JoinIt with(nolock) WHERE RefNo is not null AND LibraryID={0} AND DocId={1} ", this.GroupID, RecordID);
                    using (BzObject bzTable = new BzObject())
                    {
                        bzTable.AddItem("LibraryID", this.GroupID);
                        bzTable.AddItem("UserID",JoinUserID);
                        bzTable.AddItem("DocId", RecordID);
                        bzTable.AddItem("Type", Type);
                        bzTable.AddItem("Campus",Campus);
                        bzTable.AddItem("RefNo", 报名记录.RefNo);
                        bzTable.AddItem("ID",PersonalID);
                        bzTable.AddItem("FullName",FullName);
                        bzTable.AddItem("Mobile",Mobile);

                        if (itemlist != null && itemlist.Count > 1)
                            bzTable.AddItem("XMLData", itemlist.ToXML("ITEMLIST"));
                        bzTable.AddItem("Status", Status);

                        bzTable.AddItem("DataSource", itemlist != null ? itemlist.ValueInt("DataSource") : 0);
                        // Insert returns the new row id, and 0 is reported as 报名失败.
                        报名记录.JoinItId = bzTable.Insert("JoinIt");
                    }
                    if (报名记录.JoinItId == 0)
                        return 报名记录.SetStatus(报名状态.报名失败);

                    return 报名记录.SetStatus(报名状态.成功报名);
                }
                catch (System.Exception ex)
                {
                    // Any exception is logged through DumpError and turned into 报名失败, so callers
                    // receive a status instead of an exception.
                    DataProcessorsBase.DumpError(ex);
                    报名记录.SetStatus(报名状态.报名失败);
                }
                return 报名记录;
            }
		}
		/// <summary>
		/// 取消报名
		/// </summary>
		/// <param name="UserID">主动用户</param>
		/// <returns></returns>
		public void CancalJoinItRecord(int UserID, int DocID)
		{
			// Flags every JoinIt row of this document for the user as cancelled instead of
			// deleting it. Counts and checks that filter on Canceled then skip the rows, while
			// GetJoinUserIDList still lists them.
			BzObject.SQLExecute("UPDATE JoinIt set Canceled=1 WHERE DocID={0} and UserID={1}", this.RecordID, UserID);
		}
		/// <summary>
		/// 报名记录
		/// </summary>
		/// <param name="JoinitID">报名记录ID</param>
		/// <returns></returns>
		public FormDataList GetJoinItData(int JoinitID)
		{
			FormDataList joinitFormDataList = new FormDataList();
            // The XMLData fields are loaded first. status (lowercase), RefNo and DataSource are
            // then added from the columns. An id with no matching row leaves the list empty.
            BzObject.SQLPopulateData("SELECT Status, RefNo, DataSource, XMLData FROM JoinIt WHERE RecordID=" + JoinitID.ToString(), (BzObject bzRow) => {
                joinitFormDataList.FromXML(bzRow.ValueString("XMLData"));
                joinitFormDataList.AddItem("status", bzRow.ValueInt("status"));
                joinitFormDataList.AddItem("RefNo", bzRow.ValueInt("RefNo"));
                joinitFormDataList.AddItem("DataSource", bzRow.ValueInt("DataSource"));
                return false;
            });
			return joinitFormDataList;
		}
		/// <summary>
		/// 取报名用户的数据
		/// </summary>
		/// <param name="User"></param>
		/// <param name="typeID"></param>
		/// <returns></returns>
		public FormDataList LoadJoinItUsersData(UserSessionBase User, int typeID)
		{
			String STRCMD;
			// typeID is used as the document id. As in GetJoinItRecordID, LimitJoin decides
			// between a per-library and a per-user lookup, and an empty result gives an empty
			// list.
			if (LimitJoin == 1)
				STRCMD = BzObject.SQLGetStringValue("SELECT XMLData FROM JoinIt WHERE DocID={0} and LibraryId={1} and Type=0", typeID, User.GroupID);
			else
				STRCMD = BzObject.SQLGetStringValue("SELECT XMLData FROM JoinIt WHERE DocID={0} and UserID={1} and Type=0", typeID, User.USERID);

			if (STRCMD.Length == 0)
				return new FormDataList();

			FormDataList objForm = new FormDataList();
			objForm.FromXML(STRCMD);
			return objForm;
		}
        public int 取报名人数()
        {
            // Counts registrations created after a fixed cutoff, excluding status -1. 取中签总数 counts
            // only status 10 rows in the same window.
            return BzObject.SQLGetIntValue("SELECT COUNT(*) FROM JoinIt WHERE CreatedTime>'2021-07-01' and DocId={0} and status<>-1", RecordID);
        }
        public int 取中签总数()
        {
            return BzObject.SQLGetIntValue("SELECT COUNT(*) FROM JoinIt WHERE CreatedTime>'2021-07-01' and DocId={0} and status=10", RecordID);
        }
		public FormDataContainer GetVolunteerReport()
		{
			FormDataContainer myForm = new FormDataContainer();
			FormDataList printRow = null;
			using (BzObject bzMonth = new BzObject())
			{
                // Lists volunteer rows newest first, joined to UserProfile through PatronID to get
                // name, phone and gender. Each output row's RecordID is the PatronID, not the
                // registration id.
                string STRSQL = string.Format("SELECT Q.*, U.FullName, U.Mobile, U.Gender FROM 志愿者登记 Q with(nolock) JOIN UserProfile U WITH(NOLOCK) on U.RecordID = Q.PatronID WHERE Q.DocId={0} ORDER BY Q.RecordId desc", RecordID);
                bzMonth.OpenQuery(STRSQL, 0);
                while (!bzMonth.EOF)
                {
                    printRow = new FormDataList();

                    printRow.RecordID = bzMonth.ValueInt("PatronID");

                    printRow.AddDateTimeItem("报名时间", bzMonth.ValueDateTime("CreateTime"));

                    printRow.AddItem("报名者", bzMonth.ValueString("FullName"));
                    printRow.AddItem("电话", bzMonth.ValueString("Mobile"));
                    // Gender 1 and 2 map to 男 and 女, and 0 maps to a blank, through the same
                    // label,code option format.
                    printRow.AddItem("性别", Utils.GetOptionValue(" ,0,男,1,女,2", bzMonth.ValueInt("Gender")));

					myForm.Add(printRow);
					bzMonth.MoveNext();
				}
			}

			return myForm;
		}
		public FormDataContainer GetJoinItReport()
		{
			FormDataContainer myForm = new FormDataContainer();
			FormDataList printRow = null;
			using (BzObject bzMonth = new BzObject())
			{
                // Each JoinIt row's XML is expanded into a FormDataList that carries the JoinIt
                // RecordID and the CreatedTime. A row is kept only when it has a 联系人 or 报名者 entry.
                string STRSQL = string.Format("SELECT * FROM JoinIt WHERE DocId={0} ORDER BY RecordId desc", RecordID);
                bzMonth.OpenQuery(STRSQL, 0);
				while (!bzMonth.EOF)
				{
                    string STRData = bzMonth.ValueString("XMLData");
                    printRow = new FormDataList();
					printRow.FromXML(STRData);
                    printRow.RecordID = bzMonth.RecordID;

                    printRow.AddDateTimeItem("报名时间", bzMonth.ValueDateTime("CreatedTime"));

                    if (printRow.ValueString("联系人").Length > 0 || printRow.ValueString("报名者").Length > 0)
                    {
                        myForm.Add(printRow);
                    }
                    bzMonth.MoveNext();
				}
			}

			return myForm;
		}
        public void SetContentText(string strText)
        {
            // SearchText is the tag-stripped text with &nbsp; entities removed, taken before the
            // markers are handled.
            SearchText = Utils.StripHtmlTags(strText).Replace("&nbsp;", "");
 
			this.dCtrl = new DisplayControl();
			// The marker is normalised from its angle-bracket form to the brace form. A leading
			// marker sets KeepTag and is cut off by its 7 characters before parsing.
			strText = strText.Replace("<@@!@@>", "{@@!@@}");
			if (strText.StartsWith("{@@!@@}"))
			{
				this.dCtrl.KeepTag = true;
				strText = strText.Substring(7);
			}
			this.dCtrl.Parse(strText);

			// For activity document types, a parsed width below 系统图像管理 (100) becomes 1225 and a
			// height below it becomes 712.
			if (DocType == DOCTYPE.本馆活动 || DocType == DOCTYPE.本馆活动全部 || DocType == DOCTYPE.活动历史 || DocType == DOCTYPE.活动预告)
			{
				if (this.dCtrl.Width < DocumentsObject.系统图像管理)
					this.dCtrl.Width = 1225;

				if (this.dCtrl.Height < DocumentsObject.系统图像管理)
					this.dCtrl.Height = 712;
			}
			
            // DocPageData is parsed from the marker-stripped text, and Text returns its first
            // value.
            DocPageData = Utils.ParseDataPair(strText);
        }
        public void PopulateCache()
        {
            // Does nothing when no row is attached. Every loaded document gets Format Text.
            if (objDateCache == null)
                return;

            Format = CONTENTFORMAT.Text;

            DocId = objDateCache.ValueInt("DocId");
            if (DocId == 0)
                DocId = objDateCache.RecordID;
            GroupID = objDateCache.ValueInt("LibraryID");
            UserID = objDateCache.ValueInt("UserID");
            Campus = objDateCache.ValueInt("Campus");
            // Tags are stripped from Title and ShortName, while Tags, Keywords and Subject are
            // copied as stored.
            Title = Utils.RemoveTags(objDateCache.ValueString("Title"));
            ShortName = Utils.RemoveTags(objDateCache.ValueString("ShortName"));
            Status = objDateCache.ValueInt("Status");
            // DocType is first derived from DataDocType and then replaced by the DocType column
            // cast to the enum. If reading that column throws, the derived value stays.
            DocType = Utils.GetSystemObjectType(objDateCache.ValueInt("DataDocType"));
			Shareable = objDateCache.ValueInt("Shareable");
            this.DocRootID = objDateCache.ValueInt("DocObjectId");
            if (DocRootID == 0)
                DocRootID = this.RecordID;

            try
            {
                DocType = (DOCTYPE)objDateCache.ValueInt("DocType");
            }
            catch
            {
            }
            Category = objDateCache.ValueInt("CategoryID");
            TopicsID = objDateCache.ValueInt("TopicsID");

            PostDate = objDateCache.ValueDateTime("PostDate");
            // A PostDate before the year 2000 counts as unset and is replaced by CreateTime.
            if (PostDate.Year < 2000)
                PostDate = objDateCache.ValueDateTime("CreateTime");

            Tags = objDateCache.ValueString("Tags");
            Keywords = objDateCache.ValueString("Keywords");
            SourceID = objDateCache.ValueInt("SourceID");
            Subject = objDateCache.ValueString("Subject");
            TemplateId = objDateCache.ValueInt("TemplateId");

            
            // Runs last so that SetContentText sees the final DocType when it applies the activity
            // image sizes.
            SetContentText(objDateCache.ValueString("text"));
        }
        public void SetCacheData(FormDataRow bzobject)
        {
            // Attaches an externally loaded row without clearing the lazy caches. Call ResetCache
            // first if this object was used with another row.
            objDateCache = bzobject;
            PopulateCache();
        }
        /// <summary>
        /// 从数据库中加载数据
        /// </summary>
        public bool LoadData()
        {
            // Clears the lazy caches first so that later reads are built from the new row. Returns
            // false when no row or an empty row comes back.
            ResetCache();
            objDateCache = BzObject.GetQueryFirstFormDataRow("SELECT * FROM Documents WITH(NOLOCK) WHERE recordid={0}", this.RecordID);
            if (objDateCache == null || objDateCache.Count == 0)
                return false;

            PopulateCache();
            
            return true;
        }
        /// <summary>
        /// 按照SourceID加载记录
        /// </summary>
        public bool LoadDataFromSourceID()
        {
            // RecordID must hold the SourceID to search for. The first matching row is loaded, and
            // PopulateCache does not copy that row's RecordID column back into RecordID.
            objDateCache = BzObject.GetQueryFirstFormDataRow("SELECT * FROM Documents WITH(NOLOCK) WHERE SourceID={0}", this.RecordID);
            if (objDateCache == null || objDateCache.Count == 0)
                return false;

            PopulateCache();
            return true;
        }

        #region 为标签css替切模板内容
        /// <summary>
        /// 按模板输出内容
        /// </summary>
        /// <param name="AjaxBilder">当前的HTML输出流</param>
        /// <param name="LibraryID">执行该模板的图书馆ID</param>
        /// <param name="objTemplate">当前执行的内容模板</param>
        /// <param name="callback">获取数据的回调函数，传入参数：LibraryID模板对象名称，返回字符串</param>
        /// <returns></returns>
        public void FormatTemplate(iPageBuiler AjaxBilder, Int32 LibraryID, TemplateSets objTemplate, FormatCallbakDelegate callback)
        {
            // Without a template nothing is written.
            if (objTemplate == null)
                return;

            objTemplate.Rendering(AjaxBilder, (Texline, ele) =>
            {
                // Each template element's text comes from the callback, given the library id and
                // element name, and is cut to MaxLength when that is set. MaxLength 10 with a
                // 25-character value writes the first 10 characters; MaxLength 0 means no limit.
                String STRVALUE = callback(LibraryID, ele.Name);
                if (ele.MaxLength > 0 && ele.MaxLength < STRVALUE.Length)
                    STRVALUE = STRVALUE.Substring(0, ele.MaxLength);

                Texline.Append(STRVALUE);
            });
        }
        #endregion

        #region 建立目录
        PageCatalogTree CatalogTree = null;
        /// <summary>
        /// 建立页面目录
        /// </summary>
        /// <param name="modify"></param>
        /// <param name="SelectNodeId"></param>
        /// <returns></returns>
        public PageCatalogTree BuildPageCatalog(Boolean modify, Int32 SelectNodeId)
        {
            // Reuses the cached tree only when it exists and its selected node has the requested
            // id. Any other id rebuilds the tree from DocRootID.
            if (CatalogTree == null || CatalogTree.SelectNode == null || CatalogTree.SelectNode.ID != SelectNodeId )
                CatalogTree = BuildDocumentsPageCatalog(DocRootID, modify, SelectNodeId);
            return CatalogTree;
        }
        /// <summary>
        /// 建立文档页面目录
        /// </summary>
        /// <param name="docobjectid"></param>
        /// <returns></returns>
        public PageCatalogTree BuildDocumentsPageCatalog(Int32 docobjectid, Boolean modify, Int32 SelectNodeId)
        {
            PageCatalogTree bizTree = new PageCatalogTree();

            // The root node takes the given id and this document's Title but is registered in
            // CacheList under DocRootID. BuildPageCatalog passes DocRootID, so the two keys agree
            // on that path.
            bizTree.Root = new CacheTreeNode<PageCatalog>(null, docobjectid, this.Title);

            bizTree.CacheList.Add(DocRootID, bizTree.Root);
            try
            {
                using (BzObject bzCatalog = new BzObject())
                {
                    // Each Documents row whose DocObjectId points to the root is added in RecordID
                    // order through BuildPageCatalogTreeNode.
                    bzCatalog.OpenQueryFormat("select * From Documents WITH(NOLOCK) WHERE DocObjectId={0} ORDER BY RecordID",docobjectid);
                    while (!bzCatalog.EOF)
                    {
                        bizTree.BuildPageCatalogTreeNode(bzCatalog);
                        bzCatalog.MoveNext();
                    }
                }

                CacheTreeNode<PageCatalog> node = null;
                // In modify mode the selected node gets a placeholder child whose id is the
                // negated node id, for example -42 for node 42. Without a match, no node is
                // selected.
                if (modify && bizTree.CacheList.TryGetValue(SelectNodeId, out node))
                {
                    bizTree.SelectNode = node;
                    bizTree.Add(node, 0 - SelectNodeId, "[增加新目录/文章]", null);
                }
            }
            catch (Exception ex)
            {
            }

            // Failures while loading are swallowed, so a partial or root-only tree can be
            // returned.
            return bizTree;
        }
        #endregion
        /// <summary>
        /// Drops the cached attributes, work data, joiner list, method list and catalog so the next
        /// access rebuilds them from objDateCache. _MasterContent is not cleared here.
        /// </summary>
        public void ResetCache()
        {
            _Attributes = null;
            _WorkData = null;
            _UserIDList = null;
            _MethodList = null;
            CatalogTree = null;
        }
        FormDataList _Attributes = null;
        FormDataList _WorkData = null;

        public FormDataList Attributes
        {
            get
            {
                // Parsed once from the Attributes XML column and reused. Without a row an empty
                // list is cached, and it stays until ResetCache or UpdateAttributes replaces it.
                if (_Attributes == null)
                {
                    if (objDateCache == null)
                        _Attributes = new FormDataList();
                    else
                        _Attributes = FormDataList.CreateFromXml(objDateCache.ValueString("Attributes"));
                }
                return _Attributes;
            }
        }
        public FormDataList WorkData
        {
            get
            {
                // Same lazy pattern as Attributes, over the WorkData column. SaveWorkData writes
                // this list back.
                if (_WorkData == null)
                {
                    if (objDateCache == null)
                        _WorkData = new FormDataList();
                    else
                        _WorkData = FormDataList.CreateFromXml(objDateCache.ValueString("WorkData"));
                }
                return _WorkData;
            }
        }
        public FormDataList UpdateAttributes(string strAttributes)
        {
            // An empty argument reloads the XML from the database. Either way the result replaces
            // the cached Attributes without changing objDateCache.
            if (string.IsNullOrEmpty(strAttributes))
            {
                strAttributes = BzObject.SQLGetStringValue("SELECT Attributes FROM Documents WITH(NOLOCK) WHERE RecordID={0}", RecordID);
            }

            _Attributes = FormDataList.CreateFromXml(strAttributes);
            return _Attributes;
        }
        public void SaveWorkData()
        {
            // Nothing is written when WorkData was never read, and an empty list clears the
            // column. Otherwise the XML is written with single quotes doubled, because it is
            // spliced into the SQL text.
            if (_WorkData == null)
                return;
            if (_WorkData.Count == 0)
            {
                BzObject.SQLExecute("UPDATE Documents set WorkData='' WHERE RecordID={0}",RecordID);
                return;
            }

            BzObject.SQLExecute("UPDATE Documents set WorkData='{0}' WHERE RecordID={1}", _WorkData.ToXML("WorkData").Replace("'", "''"), RecordID);
        }
        public DocumentsObject FindAll(Predicate<DocumentsObject> callback)
        {
            // Returns a new holder object whose ObjectContiner collects the children that satisfy
            // the predicate, in their original order. An exception from the predicate, or the
            // NullReferenceException of a null ObjectContiner, is swallowed and leaves what
            // matched so far.
            DocumentsObject temp = new DocumentsObject();
            temp.ObjectContiner = new DocumentsObjectList();
            try
            {
                foreach (DocumentsObject obj in this.ObjectContiner)
                {
                    if (callback(obj))
                    {
                        temp.ObjectContiner.Add(obj);
                    }
                }
            }
            catch (Exception ex)
            {
            }
            return temp;
        }
        /// <summary>
        /// 获取从报名记录中ID
        /// </summary>
        /// <returns></returns>
        List<DocUserData> _UserIDList = null;
        public List<DocUserData> GetJoinUserIDList()
        {
            // Loaded once from every JoinIt row of this document, with no filter on Canceled or
            // Type, and reused until ResetCache.
            if (_UserIDList == null)
            {
                _UserIDList = new List<DocUserData>();
                using (BzObject bzUsers = new BzObject())
                {
                    bzUsers.OpenQueryFormat("SELECT * FROM JoinIt WITH(NOLOCK) where DocId={0}", this.RecordID);
                    while (!bzUsers.EOF)
                    {
                        DocUserData objUser = new DocUserData();
                        objUser.RecordID = bzUsers.RecordID;
                        objUser.UserID = bzUsers.ValueInt("UserID");
                        objUser.PostDate = bzUsers.ValueDateTime("CreatedTime");
                        objUser.Comment = bzUsers.ValueString("Comment");
                        _UserIDList.Add(objUser);
                        bzUsers.MoveNext();
                    }
                }
            }
            return _UserIDList;
        }
        #region 获取Method List
        public List<String> GetMethodNameList()
        {
            string strData = objDateCache.ValueString("Method");
            if (string.IsNullOrEmpty(strData))
                return new List<string>();
            // Splits on commas and spaces without dropping empty entries, so "a, b" yields a, an
            // empty string and b.
            return strData.Split(new char[] { ',', ' ' }).ToList();
        }
        List<DOCTYPE> _MethodList = null;
        public List<DOCTYPE> GetMethodList()
        {
            // Parsed once from the Method column and cached until ResetCache.
            if (_MethodList == null)
            {
                string strMethod = objDateCache.ValueString("Method");
                _MethodList = BuildMethodList(strMethod);
            }
            return _MethodList;
        }
        public static List<DOCTYPE> BuildMethodList(string strMethod)
        {
            List<DOCTYPE> dList = new List<DOCTYPE>();
            // Each comma-separated name is prefixed with 功能 and resolved through
            // GetSystemObjectType. Empty pieces and names that resolve to 未知 are skipped, and
            // surrounding spaces are not trimmed.
            string[] sp = strMethod.Split(new char[] { ',' });
            foreach (string def in sp)
            {
                if (string.IsNullOrEmpty(def))
                    continue;
                DOCTYPE docType = Utils.GetSystemObjectType("功能" + def);
                if (docType != DOCTYPE.未知)
                    dList.Add(docType);
            }
            return dList;
        }
        public bool Has功能传阅()
        {
            // Uses the cached method list, so a change to the Method column shows only after
            // ResetCache.
            List<DOCTYPE> li = GetMethodList();
            return li.Contains(DOCTYPE.功能传阅);
        }
        #endregion

        #region 活动类属性
        public TimePeriod AMPeriod
        {
            get
            {
                // Builds today's window from the hour and minute attributes. A stored hour outside
                // 0 to 23 or a minute outside 0 to 59 makes the DateTime constructor throw
                // ArgumentOutOfRangeException. PMPeriod does the same with the PM keys.
                DateTime dt = DateTime.Now;
                TimePeriod otp = new TimePeriod();
                otp.m_Strat = new DateTime(dt.Year, dt.Month, dt.Day, Attributes.ValueInt("AMHour1"), Attributes.ValueInt("AMMinutes1"), 0);
                otp.m_End = new DateTime(dt.Year, dt.Month, dt.Day, Attributes.ValueInt("AMHour2"), Attributes.ValueInt("AMMinutes2"), 0);
                return otp;
            }
        }
        public TimePeriod PMPeriod
        {
            get
            {
                DateTime dt = DateTime.Now;
                TimePeriod otp = new TimePeriod();
                otp.m_Strat = new DateTime(dt.Year, dt.Month, dt.Day, Attributes.ValueInt("PMHour1"), Attributes.ValueInt("PMMinutes1"), 0);
                otp.m_End = new DateTime(dt.Year, dt.Month, dt.Day, Attributes.ValueInt("PMHour2"), Attributes.ValueInt("PMMinutes2"), 0);
                return otp;
            }
        }
        public FormDataList GetUserJoinItData(int JoinUserID)
        {
            string xml = null;
            // Matches only by user and Type 0, whatever LimitJoin is, and returns an empty list
            // when no XML is stored.
            xml = BzObject.SQLGetStringValue("SELECT XMLData FROM JoinIt WHERE DocID={0} and UserID={1} and Type=0", RecordID, JoinUserID);
            if (xml.Length == 0)
                return new FormDataList();

            FormDataList joinitFormDataList = new FormDataList();
            joinitFormDataList.FromXML(xml);
            return joinitFormDataList;
        }

        /// <summary>
		/// 报名记录
		/// </summary>
		/// <param name="JoinitID">报名记录ID</param>
		/// <returns></returns>
		public FormDataList 取报名详情(int JoinitID)
		{
			FormDataList joinitFormDataList = new FormDataList();
            // Same layout as GetJoinItData, but it reads the 身份证报名 table.
            BzObject.SQLPopulateData("SELECT Status, RefNo, DataSource, XMLData FROM 身份证报名 WHERE RecordID=" + JoinitID.ToString(), (BzObject bzRow) => {
                joinitFormDataList.FromXML(bzRow.ValueString("XMLData"));
                joinitFormDataList.AddItem("status", bzRow.ValueInt("status"));
                joinitFormDataList.AddItem("RefNo", bzRow.ValueInt("RefNo"));
                joinitFormDataList.AddItem("DataSource", bzRow.ValueInt("DataSource"));
                return false;
            });
			return joinitFormDataList;
		}
		/// <summary>
		/// 取报名记录
		/// </summary>
		/// <param name="JoinUserID">报名用户</param>
		/// <returns></returns>
		public int 取新生报名(int JoinUserID, string PersonalID)
		{
			// Only rows of documents with DocType 5100 in this library count, and status -1 rows
			// are ignored. An empty PersonalID matches by user; otherwise the ID number alone
			// decides, with quotes doubled for the SQL text.
			if (string.IsNullOrEmpty(PersonalID))
				return BzObject.SQLGetIntValue("SELECT J.RecordID from 身份证报名 J WITH(NOLOCK) JOIN Documents D WITH(NOLOCK) ON D.RecordID=J.DocID WHERE D.DocType=5100 AND J.UserID={0} and J.LibraryID={1} and J.Type=0 AND J.Status<>-1", JoinUserID, GroupID);
			else
				return BzObject.SQLGetIntValue("SELECT J.RecordID from 身份证报名 J WITH(NOLOCK) JOIN Documents D WITH(NOLOCK) ON D.RecordID=J.DocID WHERE D.DocType=5100 AND J.ID='{0}' and J.LibraryID={1} and J.Type=0 AND J.Status<>-1", PersonalID.Replace("'", "''"), GroupID);
		}
		/// <summary>
		/// 取身份证报名数据
		/// </summary>
		/// <param name="status">报名状态</param>
		/// <returns></returns>
		public List<报名数据> 取身份证报名数据(报名记录状态 status)
		{
            List<报名数据> dList = new List<报名数据>();
			using (BzObject bzUsers = new BzObject())
			{
                // 报名记录状态.未知 selects every status, and any other value filters on that status. Both
                // queries skip deleted rows, apply a creation cutoff and return the
                // WeChatReferring UserID as ProfileID.
                if (status == 报名记录状态.未知)
                    bzUsers.OpenQueryFormat("SELECT J.*, W.UserID as ProfileID FROM 身份证报名 J WITH(NOLOCK) LEFT JOIN WeChatReferring W WITH(NOLOCK) ON W.RecordID=J.UserID  WHERE J.Deleted=0 and J.CreatedTime>'2021-07-01' and J.DocId={0} ORDER BY J.RecordId desc", this.RecordID);
                else
                    bzUsers.OpenQueryFormat("SELECT J.*, W.UserID as ProfileID FROM 身份证报名 J WITH(NOLOCK) LEFT JOIN WeChatReferring W WITH(NOLOCK) ON W.RecordID=J.UserID  WHERE J.Deleted=0 and J.CreatedTime>'2021-07-01' and J.DocId={0} and J.status={1} ORDER BY J.RecordId desc", this.RecordID, (int)status);

                while (!bzUsers.EOF)
				{
                    string idno = bzUsers.ValueString("ID");
                    Int32 UserID = bzUsers.ValueInt("UserID");
                    // Rows with neither an ID number nor a user id are skipped.
                    if (idno.Length > 0 || UserID > 0)
                    {
                        报名数据 curinvite = new 报名数据();
                        curinvite.RecordID = bzUsers.RecordID;
                        try
                        {
                            curinvite.报名状态 = (报名记录状态)bzUsers.ValueInt("status");
                        }
                        catch
                        {
                            curinvite.报名状态 = 报名记录状态.报名成功;
                        }
                        curinvite.序号 = bzUsers.ValueInt("RefNo");
                        curinvite.UserProfileID = bzUsers.ValueInt("ProfileID");
                        curinvite.WechatUserID = UserID;
                        curinvite.姓名 = bzUsers.ValueString("FullName");

                        // The twin flag is set when the name contains either 双胞胎 or 龙凤胎.
                        if (curinvite.姓名.Contains("双胞胎"))
                            curinvite.双胞胎 = true;
                        else if (curinvite.姓名.Contains("龙凤胎"))
                            curinvite.双胞胎 = true;

                        curinvite.联系电话 = bzUsers.ValueString("Mobile");
                        curinvite.身份证号 = idno;
                        // Gender and birth date come from the ID number: gender code 1 gives 男 and
                        // any other code gives 女. An age outside 0 to 120 is stored as 0.
                        ChineseIDCard birthday = new ChineseIDCard(curinvite.身份证号);

                        if (birthday.Gender == 1)
                            curinvite.性别 = "男";
                        else
                            curinvite.性别 = "女";

                        curinvite.出生日期 = birthday.BirthDate;
                        curinvite.年龄 = Utils.CalculateAge(curinvite.出生日期);
                        if (curinvite.年龄 < 0 || curinvite.年龄 > 120)
                            curinvite.年龄 = 0;
                        dList.Add(curinvite);
                    }
                    bzUsers.MoveNext();
				}
			}
			
            return dList;
		}
        /// <summary>
        /// 身份证报名列表
        /// </summary>
        public FormDataSets 身份证报名列表(bool bAllData, bool AllColumns)
        {
            // Column order here must match the argument order of each AddRowData call below.
            // AllColumns adds four address and school columns between the phone and status
            // columns.
            FormDataSets mySets = new FormDataSets();
            mySets.AddDataColumn("园区", FormDataType.__STRING);
            mySets.AddDataColumn("签号", FormDataType.__STRING);
            mySets.AddDataColumn("报名时间", FormDataType.__DATETIME);
            mySets.AddDataColumn("监护人", FormDataType.__STRING);
            mySets.AddDataColumn("姓名", FormDataType.__STRING);
            mySets.AddDataColumn("性别", FormDataType.__STRING);
            mySets.AddDataColumn("出生日期", FormDataType.__STRING);
            mySets.AddDataColumn("身份证号", FormDataType.__STRING);
            mySets.AddDataColumn("联系电话", FormDataType.__STRING);
            if (AllColumns)
            {
                mySets.AddDataColumn("户籍地址", FormDataType.__STRING);
                mySets.AddDataColumn("户籍所属派出所", FormDataType.__STRING);
                mySets.AddDataColumn("现居住地址", FormDataType.__STRING);
                mySets.AddDataColumn("曾就读幼儿园", FormDataType.__STRING);
            }
            mySets.AddDataColumn("报名状态", FormDataType.__STRING);

            FormDataList printRow = null;
            using (BzObject bzUsers = new BzObject())
            {
                // Status -1 rows are excluded, and bAllData false keeps only DataSource 0 rows.
                // Rows are ordered by RefNo descending.
                if (bAllData)
                    bzUsers.OpenQueryFormat("SELECT * FROM 身份证报名 WHERE status<>-1 AND CreatedTime>'2021-07-01' and DocId={0} ORDER BY REFNO desc", this.RecordID);
                else
                    bzUsers.OpenQueryFormat("SELECT * FROM 身份证报名 WHERE status<>-1 AND DataSource=0 AND CreatedTime>'2021-07-01' and DocId={0} ORDER BY REFNO desc", this.RecordID);
                while (!bzUsers.EOF)
                {
                    string STRData = bzUsers.ValueString("XMLData");
                    printRow = new FormDataList();
                    printRow.FromXML(STRData);
                    string idno = printRow.ValueString("身份证号");
                    string name = printRow.ValueString("报名者");
                    // Display values come from the XML, and rows whose XML has neither 身份证号 nor
                    // 报名者 are left out. The status stays 报名成功 if reading the stored status throws.
                    if (idno.Length > 0 || name.Length > 0)
                    {
                        报名记录状态 recordStatus = 报名记录状态.报名成功;
                        try
                        {
                            recordStatus = (报名记录状态)bzUsers.ValueInt("status");
                        }
                        catch
                        {
                        }
                        FormDataRow pushRow;
                        if (AllColumns)
                        {
                            pushRow = mySets.AddRowData(bzUsers.ValueString("Campus"),
                                bzUsers.ValueString("REFNO"),
                                bzUsers.ValueDateTime("CreatedTime"),
                                printRow.ValueString("监护人"),
                                printRow.ValueString("姓名"),
                                printRow.ValueString("性别"),
                                printRow.ValueString("出生日期"),
                                idno,
                                printRow.ValueString("联系电话"),
                                printRow.ValueString("户籍地址"),
                                printRow.ValueString("户籍所属派出所"),
                                printRow.ValueString("现居住地址"),
                                printRow.ValueString("曾就读幼儿园"),
                                recordStatus.ToString());
                        }
                        else
                        {
                            pushRow = mySets.AddRowData(bzUsers.ValueString("Campus"),
                                bzUsers.ValueString("REFNO"),
                                bzUsers.ValueDateTime("CreatedTime"),
                                printRow.ValueString("监护人"),
                                printRow.ValueString("姓名"),
                                printRow.ValueString("性别"),
                                printRow.ValueString("出生日期"),
                                idno,
                                printRow.ValueString("联系电话"),
                                recordStatus.ToString());
                        }
                        // The output row carries the registration id so callers can act on that
                        // record.
                        pushRow.RecordID = bzUsers.RecordID;
                    }
                    bzUsers.MoveNext();
                }
            }

            return mySets;
        }
        /// <summary>
        /// 已取消的身份证报名列表
        /// </summary>
        public FormDataSets 取消身份证报名列表()
        {
            FormDataSets mySets = new FormDataSets();
            mySets.AddDataColumn("园区", FormDataType.__STRING);
            mySets.AddDataColumn("签号", FormDataType.__STRING);
            mySets.AddDataColumn("报名时间", FormDataType.__DATETIME);
            mySets.AddDataColumn("监护人", FormDataType.__STRING);
            mySets.AddDataColumn("姓名", FormDataType.__STRING);
            mySets.AddDataColumn("性别", FormDataType.__STRING);
            mySets.AddDataColumn("出生日期", FormDataType.__STRING);
            mySets.AddDataColumn("身份证号", FormDataType.__STRING);
            mySets.AddDataColumn("联系电话", FormDataType.__STRING);
            mySets.AddDataColumn("报名状态", FormDataType.__STRING);

            FormDataList printRow = null;
            using (BzObject bzUsers = new BzObject())
            {
                // Lists only status -1 rows, newest first, in the short column layout.
                bzUsers.OpenQueryFormat("SELECT * FROM 身份证报名 WHERE status=-1 AND CreatedTime>'2021-07-01' and DocId={0} ORDER BY RecordId desc", this.RecordID);
                while (!bzUsers.EOF)
                {
                    string STRData = bzUsers.ValueString("XMLData");
                    printRow = new FormDataList();
                    printRow.FromXML(STRData);
                    string idno = printRow.ValueString("身份证号");
                    string name = printRow.ValueString("报名者");
                    if (idno.Length > 0 || name.Length > 0)
                    {
                        报名记录状态 recordStatus = 报名记录状态.报名成功;
                        try
                        {
                            recordStatus = (报名记录状态)bzUsers.ValueInt("status");
                        }
                        catch
                        {
                        }

                        mySets.AddRowData(bzUsers.ValueString("Campus"),
                            bzUsers.ValueString("REFNO"),
                            bzUsers.ValueDateTime("CreatedTime"),
                            printRow.ValueString("监护人"),
                            printRow.ValueString("姓名"),
                            printRow.ValueString("性别"),
                            printRow.ValueString("出生日期"),
                            idno,
                            printRow.ValueString("联系电话"),
                            recordStatus.ToString()).RecordID = bzUsers.RecordID;
                    }
                    bzUsers.MoveNext();
                }
            }

            return mySets;
        }
		/// <summary>
		/// 创建身份证报名记录
		/// </summary>
		/// <param name="JoinUserID">报名用户</param>
		/// <returns></returns>
		public 报名结果 创建身份证报名记录(int JoinUserID, UserSessionBase pUser, FormDataList itemlist, int Type, int Campus,
		string FullName, string PersonalID, string Mobile, int Status)
		{
            // Follows the same steps as CreateJoinItRecord against 身份证报名. Duplicates are found
            // with 取新生报名 by ID number or user. Capacity is counted by a parameterised query on its
            // own connection, excluding status -1 and deleted rows.
            lock (objDateCache)
            {
                报名结果 报名记录 = new 报名结果();
                try
                {
                    报名记录.JoinItId = this.取新生报名(JoinUserID, PersonalID);
                    if (报名记录.JoinItId > 0)
                    {
                        RequestHistory.RuntimeLogging("【CreateJoinItRecord】 (已经报名) PageID:{0}, USERID:{1}, GroupID:{2} ", new object[] { this.PageID, JoinUserID, pUser.GroupID });
                        报名记录.RefNo = BzObject.SQLGetIntValue("SELECT RefNo FROM 身份证报名 with(nolock) WHERE RecordID={0}", 报名记录.JoinItId);
                        return 报名记录.SetStatus(报名状态.已经报名);
                    }
                   

                    RequestHistory.RuntimeLogging("【CreateJoinItRecord】  PageID:{0}, USERID:{1}, GroupID:{2} ", new object[] { this.PageID, JoinUserID, pUser.GroupID });
                    if (this.DocType == DOCTYPE.活动预告 || this.DocType == DOCTYPE.本馆活动 || DocType == DOCTYPE.志愿者招募 || DocType == DOCTYPE.志愿者活动 || this.DocType == DOCTYPE.新生报名)
                    {
                        Int32 numberCount;
                        using (System.Data.SqlClient.SqlConnection conn = new System.Data.SqlClient.SqlConnection(ActiveUserList.m_Application.GetConnectionString()))
                        using (System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand("SELECT count(*) from 身份证报名 WITH(NOLOCK) WHERE DocID=@DocID and Status<>-1 and Deleted=0", conn))
                        {
                            cmd.Parameters.AddWithValue("@DocID", this.RecordID);
                            conn.Open();
                            numberCount = Convert.ToInt32(cmd.ExecuteScalar());
                        }
                        // With Capacity 30 and 30 rows counted the request is refused; Capacity 0
                        // skips the check.
                        if (this.Capacity > 0 && numberCount >= this.Capacity)
                            return 报名记录.SetStatus(报名状态.名额已满);

                        if (this.StartDate.Year >= 1900 && this.StartDate > DateTime.Now)
                            return 报名记录.SetStatus(报名状态.报名时间未开始);

                        if (this.EndDate.Year >= 1900 && this.EndDate < DateTime.Now)
                            return 报名记录.SetStatus(报名状态.报名时间已结束);

                        if (DocType != DOCTYPE.新生报名 && GroupID != 1002 && pUser.IsBelongTo(this.GroupID) == false)
                            return 报名记录.SetStatus(报名状态.无资格报名);
                    }
                    // 计算报名序号
                    报名记录.RefNo = 1 + BzObject.SQLGetIntValue("SELECT MAX(RefNo) FROM 身份证报名 with(nolock) WHERE RefNo is not null AND LibraryID={0} AND DocId={1} ", this.GroupID, RecordID);
                    using (BzObject bzTable = new BzObject())
                    {
                        bzTable.AddItem("LibraryID", this.GroupID);
                        bzTable.AddItem("UserID", JoinUserID);
                        bzTable.AddItem("DocId", RecordID);
                        bzTable.AddItem("Type", Type);
                        bzTable.AddItem("Campus", Campus);
                        bzTable.AddItem("RefNo", 报名记录.RefNo);
                        bzTable.AddItem("ID", PersonalID);
                        bzTable.AddItem("FullName", FullName);
                        bzTable.AddItem("Mobile", Mobile);

                        if (itemlist != null && itemlist.Count > 1)
                            bzTable.AddItem("XMLData", itemlist.ToXML("ITEMLIST"));
                        bzTable.AddItem("Status", Status);

                        bzTable.AddItem("DataSource", itemlist != null ? itemlist.ValueInt("DataSource") : 0);
                        报名记录.JoinItId = bzTable.Insert("身份证报名");
                    }
                    if (报名记录.JoinItId == 0)
                        return 报名记录.SetStatus(报名状态.报名失败);

                    return 报名记录.SetStatus(报名状态.成功报名);
                }
                catch (System.Exception ex)
                {
                    DataProcessorsBase.DumpError(ex);
                    报名记录.SetStatus(报名状态.报名失败);
                }
                return 报名记录;
            }
		}
		
		#region 显示模板解析
        public string GetItemData(PageAttribute tempPageId, string ItemName, RenderingCallbak callback)
        {
            FormDataColumn dataColumn = null;
            // The item name is checked against the row's column definitions, first as given and
            // then through its internal dictionary name. When the internal name matches, that name
            // is also the key used to read the value.
            if (objDateCache != null && objDateCache.Define != null)
            {
                dataColumn = objDateCache.Define.GetColumnDefine(ItemName);
                if (dataColumn == null)
                {
                    ItemName = CommonDictionary.Instance.GetInternalName(ItemName);
                    dataColumn = objDateCache.Define.GetColumnDefine(ItemName);
                }
            }
            int index = 0;
            String strResult = "";
            if (dataColumn != null)
            {
                strResult = objDateCache.ValueString(ItemName);
                // A capacity of 0 is displayed as 不限.
                if (ItemName == "capacity" && strResult == "0")
                    strResult = "不限";
            }
            else
            {
                // Names that are not columns are looked up in the row's Attributes. If the name is
                // absent there, or the row has no attributes, the callback renders a TemplateItem
                // for the name.
                if (objDateCache != null && objDateCache.Attributes != null && objDateCache.Attributes.Count > 0)
                {
                    if ((index = objDateCache.Attributes.GetObjectIndex(ItemName)) >= 0)
                    {
                        strResult = objDateCache.Attributes.ItemString(index);
                    }
                    else
                    {
                        TemplateItem item = new TemplateItem(ItemName);
                        strResult = callback(tempPageId, objDateCache, item);
                    }
                }
                else
                {
                    TemplateItem item = new TemplateItem(ItemName);
                    strResult = callback(tempPageId, objDateCache, item);
                }
            }
           
            return strResult;
        }
        #endregion
        #endregion
    }
}
