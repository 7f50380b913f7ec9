/*
 * Caches WeChat users keyed by OpenID, loading and saving them in the WeChatReferring table
 * through BzObject queries. WechatUserContainer is a singleton GlobalCacheContainer of these
 * users. It can rebuild itself from the whole table, which happens every half hour on server type
 * 0, refresh a single entry, or load a missing user on demand through BuildWechatUserInfo. Ordinal
 * ids come from one shared static counter that is raised atomically and reset to 0 on each full
 * rebuild. SaveWeChatReferring updates the user's existing row or inserts a new one; after an
 * insert it queues an asynchronous refresh of the user's profile.
 */
using System;
using System.Collections.Generic;

namespace MelraBex {

	[System.Serializable()]
	[System.Diagnostics.DebuggerDisplay("OpenId={ObjectKey}, NickName={NickName}, UserID={UserID}, WeChatUserID={WeChatUserID}")]
	public class WechatUser : OrdinalCache,  IExpirableCache<String, WechatUser>
	{
        /// <summary>
        /// Shared by all users. SetID and the insert path of SaveWeChatReferring raise it with
        /// Interlocked.Increment, and BuildWechatUserContainer sets it back to 0. After a rebuild,
        /// ids therefore start again at 1.
        /// </summary>
        public static int WechatUserOrdinalID = 0;
		public String ObjectKey{ get; set; }
		/// <summary>
		/// Read-only alias for ObjectKey, which is also the key in the container.
		/// </summary>
		public String OpenID
		{
			get
			{
				return ObjectKey;
			}
		}

		public String Domain { get; set; }
		public int DataCenter { get; set; }
		public String NickName { get; set; }
        public String RealName { get; set; }
        public String Sex { get; set; }
        public String Province { get; set; }
		public String City { get; set; }
		public String HeadimgUrl { get; set; }
		public int UserID { get; set; }
        public int StaticUserID { get; set; }
        public int UserLevel { get; set; }
		public int LibraryID { get; set; }
        public int DepartmentID { get; set; }
        public DateTime CreateTime { get; set; }
        public DateTime SubscribeTime { get; set; }
        public String GroupTitle { get; set; }
        public String GroupName { get; set; }
        public int WeChatUserID { get; set; }
		public int WordCount { get; set; }
		public int BookCount { get; set; }
		public int Ranking { get; set; }
		public int ContestPassed { get; set; }
		public int ContestRanking { get; set; }
		public int ContestTimeSpan { get; set; }
        public int  SpecialId { get; set; }
		public DateTime ContestTime { get; set; }
		public bool IsExpired { get { return false; } }

        /// <summary>
        /// Example: NickName "nick" with Domain "lib" gives "nick/lib". A null or empty Domain
        /// gives just "nick".
        /// </summary>
        public String DisplayName
        {
            get
            {
                String strDomainName = "";
                if (String.IsNullOrEmpty(this.Domain))
                {
                    strDomainName = NickName;
                }
                else
                {
                    strDomainName = NickName + "/" + this.Domain;
                }
                return strDomainName;
            }
        }

        /// <summary>
        /// True for UserLevel 20 and above. IsOperator covers levels 1 to 19, so a level of 0 or
        /// below is neither.
        /// </summary>
        public bool IsPatron()
        {
            if ( this.UserLevel > 0 && this.UserLevel >= 20 )
            {
                return true;
            }
            return false;
        }

        public bool IsOperator()
        {
            if ( this.UserLevel > 0 && this.UserLevel < 20)
            {
                return true;
            }
            return false;
        }

        public List<QuizResult> objQuizResult { get; set; }

        public WechatUser()
        {
        }

		public WechatUser( string openid )
		{
			this.CacheInit(openid);
		}

		/// <summary>
		/// Takes the next value of the shared counter, so ids follow the order in which users are
		/// assigned.
		/// </summary>
		public void SetID()
		{
			this.OrdinalID = (uint)System.Threading.Interlocked.Increment( ref WechatUser.WechatUserOrdinalID );
		}

        public void CacheInit(String Key)
		{
			this.ObjectKey = Key;
		}

        public void UpdateCacheData(WechatUser rhs)
        {
            uint saveOrdinalID = this.OrdinalID;
            uint rhsOrdinalID = rhs.OrdinalID;
        }
		
		/// <summary>
		/// Return null if cache object are same; otherwise, return the change log
		/// </summary>
        public String GetCacheChangeLog(WechatUser olditem)
		{
			return null;
		}

        /// <summary>
        /// Doubles each single quote so the value can sit inside a quoted SQL literal, for example
        /// a'b becomes a''b. A null value is returned as null.
        /// </summary>
        internal static String SqlEscape(String value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Copies the recordset's current row into this object, mapping the RecordID column to
        /// WeChatUserID. Fields the query does not select, such as RealName, Sex and UserLevel,
        /// keep their current values, and OrdinalID is not touched.
        /// </summary>
        public void BuildCache(BzObject BzObjectRS)
        {
            this.ObjectKey = BzObjectRS.ValueString("OpenID");
            this.Domain = BzObjectRS.ValueString("Domain");
            this.NickName = BzObjectRS.ValueString("NickName");
            this.Province = BzObjectRS.ValueString("Province");
            this.City = BzObjectRS.ValueString("City");
            this.UserID = BzObjectRS.ValueInt("UserID"); 
            this.DataCenter = BzObjectRS.ValueInt("DataCenter");
            this.LibraryID = BzObjectRS.ValueInt("LibraryID");
            this.CreateTime = BzObjectRS.ValueDateTime("CreateTime");
            this.WeChatUserID = BzObjectRS.ValueInt("RecordID");
			this.WordCount = BzObjectRS.ValueInt("WordCount");
			this.BookCount = BzObjectRS.ValueInt("BookCount");
			this.Ranking = BzObjectRS.ValueInt("Ranking");
            this.HeadimgUrl = BzObjectRS.ValueString("HeadimgUrl");
            this.StaticUserID = BzObjectRS.ValueInt("StaticUserID");
            this.SubscribeTime = BzObjectRS.ValueDateTime("SubscribeTime");
        }

		/// <summary>
		/// Build the WeChat user info from WeChatReferring table
		/// </summary>
		public bool BuildWechatUserInfo()
		{
            // Returns true only when a row exists for ObjectKey. When there is no row it sets
            // CreateTime and returns false. Any exception is logged and also gives false.
            try
            {
                using ( BzObject BzObjectRS = new BzObject() )
                {
                    String sql = "SELECT W.RecordID, W.OpenID, W.Domain, W.DataCenter, W.NickName, W.UserID, W.StaticUserID, W.LibraryID, W.Province, W.City,W.HeadimgUrl,W.CreateTime,WordCount,BookCount,Ranking, SubscribeTime FROM WeChatReferring W WITH(NOLOCK) WHERE openid='" + SqlEscape(this.ObjectKey) + "'";
                    BzObjectRS.OpenQuery(sql);

                    if ( !BzObjectRS.EOF )
                    {
                        this.BuildCache( BzObjectRS);
                        return true;
                    }
                    else
                    {
                        // No stored row: the user gets the current time as CreateTime.
                        this.CreateTime = System.DateTime.Now;
                    }
                }
            }
            catch ( Exception oerr )
            {
                MelraBex.DataProcessorsBase.DumpError( oerr );
            }
			return false;
        }

        /// <summary>
        /// Domain is taken from SubFolder, and DataCenter and RealName are cleared. SubscribeTime
        /// is refreshed only when Subscribe is true, so an unsubscribe keeps the earlier time. A
        /// LibraryID of 0 means use the setting's library, unless that library is 1002, in which
        /// case it stays 0. The save always runs with createonly false, so an existing row is
        /// updated.
        /// </summary>
        public bool SaveSubscribe( WechatSetting WechatSetting, int LibraryID, String SubFolder, bool Subscribe )
        {
            this.Domain = SubFolder;
            this.DataCenter = 0;
            this.RealName = "";
            if ( Subscribe )
            {
                this.SubscribeTime = System.DateTime.Now;
            }
            if ( LibraryID == 0 )
            {
                if ( WechatSetting.LibraryID != 1002 )
                {
                    this.LibraryID = WechatSetting.LibraryID;
                }
                else
                {
                    this.LibraryID = 0;
                }
            }
            else
            {
                this.LibraryID = LibraryID;
            }
            return this.SaveWeChatReferring( WechatSetting, false );
        }

		/// <summary>
		/// update the WeChatReferring table with the new user information
		/// </summary>
        public bool SaveWeChatReferring( WechatSetting WechatSetting, bool createonly )
		{
            // An empty OpenID is logged and rejected before any database access.
            if ( String.IsNullOrEmpty(this.OpenID) )
            {
                MelraBex.Utils.WechatActivityLog( "WeChat ProcessUserLogin 无效 OpenID: {0}", new object[] { this.OpenID } );
                return false;
            }

            // With library 1002, Domain is cleared, so an existing row is updated without touching
            // its Domain column.
            if ( WechatSetting.LibraryID == 1002 )
            {
                this.Domain = "";
            }

            // Only logs. The save still goes ahead.
            if ( !String.IsNullOrEmpty(this.Domain) && WechatSetting.LibraryID == 0 )
            {
                MelraBex.DataProcessorsBase.PrintError( "SaveWeChatReferring LibraryID is 0 for OpenID:{0}", new object[] { this.OpenID } );
            }

            // A value above 0 is taken as an existing row, and it also becomes this user's
            // WeChatUserID.
            this.WeChatUserID = BzObject.SQLGetIntValue("SELECT RecordID FROM WeChatReferring WITH(NOLOCK) where OpenID='{0}'", new object[] { SqlEscape(OpenID) } );
            // A SubscribeTime in year 1900 or earlier is replaced with FormDataList.DATE1900_01_01
            // before it is written. This includes an unset DateTime, whose year is 1.
            if ( this.SubscribeTime.Year <= 1900 )
            {
                this.SubscribeTime = FormDataList.DATE1900_01_01;
            }
            if ( this.WeChatUserID > 0 )
            {
                // createonly only makes sure a row exists, so an existing row is left unchanged.
                if (createonly)
                    return true;

                // An empty Domain uses the statement that leaves the stored Domain value as it is.
                if ( String.IsNullOrEmpty( this.Domain ) )
                {
                    BzObject.SQLExecute("UPDATE WeChatReferring SET UserId={0}, LibraryID={1}, DataCenter={2}, SubscribeTime='{3}' WHERE  OpenID='{4}'", new object[] { this.UserID, this.LibraryID, this.DataCenter, SubscribeTime.ToString(), SqlEscape(this.OpenID) });
                }
                else
                {
                    BzObject.SQLExecute("UPDATE WeChatReferring SET UserId={0}, LibraryID={1}, DataCenter={2}, Domain='{3}', SubscribeTime='{4}' WHERE  OpenID='{5}'", new object[] { this.UserID, this.LibraryID, this.DataCenter, SqlEscape(this.Domain), SubscribeTime.ToString(), SqlEscape(this.OpenID) });
                }
            }
            else
            {
                // Insert path: the user gets a new ordinal id, and the new RecordID returned by
                // Insert becomes WeChatUserID. The queued UpdateWeChatUserInfo call runs later on
                // this same object.
                this.OrdinalID = (uint)System.Threading.Interlocked.Increment( ref WechatUser.WechatUserOrdinalID );
                BzObject  objBill = new BzObject();
                objBill.AddItem( "Domain", this.Domain );
                objBill.AddItem( "DataCenter", this.DataCenter );
                objBill.AddItem( "LibraryId", this.LibraryID );
                objBill.AddItem( "UserID", this.UserID );
                objBill.AddItem( "OpenID", this.OpenID );
                objBill.AddDateTimeItem( "SubscribeTime", this.SubscribeTime );
                this.WeChatUserID = objBill.Insert( "WeChatReferring" );
                MelraBex.AsyncThreadQueue.StartAsynchronousMethod(()=>{ConnectWeChatService.UpdateWeChatUserInfo(this);});
            }
            return true;
		}


    }//WechatUser
    
	/// <summary>
	/// 微信用户数据箱
	/// </summary>
	public class WechatUserContainer : GlobalCacheContainer<String, WechatUser>
	{
		#region Constructor

        /// <summary>
        /// Set at the end of each full rebuild that succeeds.
        /// </summary>
        public DateTime BuiltTime;
        /// <summary>
        /// The single shared container, exposed through Cache.
        /// </summary>
        private static readonly WechatUserContainer _instance = new WechatUserContainer();
		public static WechatUserContainer Cache { get{ return _instance; } }

		public WechatUserContainer()
		: base( "UserToken")
		{
		}
		#endregion

        /// <summary>
        /// A null or empty OpenId returns null without touching the cache. Otherwise the lookup
        /// goes through the Cache singleton. Its load callback fills the user from the database and
        /// returns true even when BuildWechatUserInfo found no row.
        /// </summary>
        public WechatUser GetWechatUserByOpenId(String OpenId)
        {
			if ( String.IsNullOrEmpty( OpenId ) )
			{
				return null;
			}

			return Cache.GetCacheObject(OpenId, ( WechatUser objUser )=>
				                            {
					objUser.BuildWechatUserInfo();
					return true;
				} );
        }
        //通过微信用户静态ID 查询 Wechat User
        public WechatUser GetStaticWechatUser( int id )
        {
            // Linear scan of the cached users. It returns the first user whose StaticUserID
            // matches, or null if none does.
            foreach( WechatUser  user in this.CacheList )
            {
                if ( user.StaticUserID == id )
                {
                    return user;
                }
            }
            return null;
        }

		//通过微信用户ID 查询 Wechat User
		public WechatUser GetWechatUserByWeChatUserID(int id)
		{
			// Same linear scan, matching on WeChatUserID, which holds the table's RecordID.
			foreach (WechatUser  user in this.CacheList)
			{
				if (user.WeChatUserID == id)
				{
                    return user;
				}
			}
            return null;
        }

		/// <summary>
		/// Does nothing. The periodic reload happens in SemiHourlyCachePurging instead.
		/// </summary>
		public override void HourlyCachePurging()
		{
		}

        // called every 30 minutes
        public override void SemiHourlyCachePurging()
        {
            // Only server type 0 reloads the container from the database.
            if ( DataProcessorsBase.BaseInstance.m_ServerType == 0 )
            {
                Cache.BuildWechatUserContainer();
            }
        }

        /// <summary>
        /// Reloads one row. If an entry exists under OpenID it is refreshed in place; otherwise a
        /// new user is added under the OpenID read from the row. When no row exists, the cache
        /// stays unchanged. Exceptions are logged and swallowed.
        /// </summary>
        public void UpdateWechatUser(String OpenID)
        {
            try
            {
                using ( BzObject BzObjectRS = new BzObject() )
                {
                    String sql = "SELECT W.RecordID, W.OpenID, W.Domain, W.DataCenter, W.NickName, W.UserID, W.StaticUserID, W.LibraryID, W.Province, W.City,W.HeadimgUrl,W.CreateTime,WordCount,BookCount,Ranking, SubscribeTime FROM WeChatReferring W WITH(NOLOCK) WHERE openid='" + WechatUser.SqlEscape(OpenID) + "'";
                    BzObjectRS.OpenQuery(sql);

                    if ( !BzObjectRS.EOF )
                    {
                        WechatUser item = this[OpenID];
                        if ( item != null )
                        {
                            item.BuildCache(BzObjectRS);
                        }
                        else
                        {
                            item = new WechatUser();
                            item.BuildCache(BzObjectRS);
                            if ( !this.Container.ContainsKey( item.ObjectKey ) )
                            {
                                this.Container.Add( item.ObjectKey, item );
                            }
                        }
                    }
                }
            }
            catch ( Exception oerr )
            {
                MelraBex.DataProcessorsBase.DumpError( oerr );
            }
        }

		/// <summary>
		/// build this Cache Container from database.
		/// </summary>
        public void BuildWechatUserContainer()
        {
            // Reads the whole table into a separate dictionary and assigns it to Container only
            // after every row has been read. An exception partway through therefore leaves the
            // previous contents in place.
            try
            {
                Dictionary<String, WechatUser> container = new Dictionary<String, WechatUser>();
                PerformanceTimer timer = new PerformanceTimer();
                WechatUser.WechatUserOrdinalID = 0;
                using ( BzObject BzObjectRS = new BzObject() )
                {
                    // Rows come oldest first by CreateTime, so a duplicate OpenID keeps its oldest
                    // row. The ordinal ids 1, 2, 3 and so on follow that order.
                    String sql = "SELECT W.RecordId, W.OpenID, W.Domain, W.DataCenter, W.NickName, W.UserID, W.StaticUserID, W.LibraryID, W.Province, W.City,W.HeadimgUrl,W.CreateTime,WordCount,BookCount,Ranking,SubscribeTime FROM WeChatReferring W WITH(NOLOCK) order by CreateTime";
                    BzObjectRS.OpenQuery(sql);

                    foreach ( FormDataList li in BzObjectRS )
                    {
                        WechatUser item = new WechatUser();
                        item.BuildCache(BzObjectRS);
                        if ( !container.ContainsKey( item.ObjectKey ) )
                        {
                            // Only users that are kept get an ordinal id, so skipped duplicates
                            // leave no gaps in the numbering.
                            item.SetID();
                            container.Add( item.ObjectKey, item );
                        }
                    }
                }
                this.BuiltTime = System.DateTime.Now;
                this.Container = container;
                RuntimeInfoWriter.RuntimeReport("BuildWechatUserContainer Total Loaded: {0}, TimeSpan: {1} ", new object[] {
							this.Count, timer.ToString()} );
            }
            catch ( Exception oerr )
            {
                MelraBex.DataProcessorsBase.DumpError( oerr );
            }
        }

		/// <summary>
		/// An OpenID longer than 60 characters returns 0 without running a query. Otherwise the
		/// method returns the UserId stored for that OpenID.
		/// </summary>
		public int GetWeChatUserId(String OpenID)
		{
			if ( OpenID.Length > 60 )
			{
				return 0;
			}
			String sql = string.Format( "SELECT UserId FROM WeChatReferring WITH(NOLOCK) where OpenID='{0}'", WechatUser.SqlEscape(OpenID) );
			return DataProcessorsBase.BaseInstance.GetSingleColumnDataInt( sql );
		}
    }


} // MelraBex
