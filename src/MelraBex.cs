/*
 * Serves a library client's table data from a memory and disk cache rather than a live database,
 * and also provides a small direct SQL Server helper. ConnectCredentials holds an account and a
 * data-center key, which DataCenterConfig turns into data-center and control-center IDs. The
 * static side of CSLNFilesDataAccess finds a FormDataSets for a table name in three places, in
 * order: the memory cache, then a .cache file on disk, then a download using a per-table SELECT.
 * SaveDatasets and SaveAllModifiedDatasets write sets back to disk. Its instance side parses SQL
 * text with CacheSQL, runs it against those sets and hands each result row to the BzObject.
 * DataBaseOperations opens and closes one SqlConnection around each command.
 */
#region Using directives

using System;
using System.Xml.Serialization;
using System.Web.SessionState;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;
using System.Threading;
using System.Data;
using System.Data.SqlClient;

#endregion

namespace MelraBex
{
    /// <summary>
    /// Marked Serializable, so BinaryFormatter can write it. The XmlIgnore on Source only stops
    /// XmlSerializer; binary serialization still keeps Source.
    /// </summary>
    [Serializable]
    [System.Diagnostics.DebuggerDisplay("Account={AccountID}, DataCenter={m_DataCenterID}")]
	public class ConnectCredentials
	{
        public string AccountID { get; set; }
        public string Password { get; set; }

        /// <summary>
        /// The key that GetDataCenterID and GetControlCenterID pass to DataCenterConfig to get the
        /// numeric IDs.
        /// </summary>
        public string DataCenterKey { get; set; }
        public string SecurityToken { get; set; }

        [XmlIgnore]
        public string Source { get; set; }

        public string ToString()
        {
            // Only format items 0, 2 and 3 are used, so the text is the ConnectSource string
            // followed by the account ID and the password in plain form. Source appears only
            // inside ConnectSource.
            return string.Format("{0} AccountID:{2}, Password: {3} ", ConnectSource(), Source, AccountID, Password);
        }

        public string ConnectSource()
        {
            // Wraps the key and source in full-width brackets. For example, key "A" and source
            // "web" give "【 A (web)】".
            return string.Format("【 {0} ({1})】", DataCenterKey, Source);
        }

        /// <summary>
        /// The lookup is done entirely by DataCenterConfig from DataCenterKey; no ID is stored on
        /// this object.
        /// </summary>
        public int GetDataCenterID()
        {
            return DataCenterConfig.GetDataCenterID(DataCenterKey);
        }

        public int GetControlCenterID()
        {
            return DataCenterConfig.GetControlCenterID(DataCenterKey);
        }
	};	

    [System.Diagnostics.DebuggerDisplay("Results={m_QueryResults.Count}, Current={m_ReadIndex}")]
    public class CSLNFilesDataAccess : DataAccess
    {
        #region Global data variables


        /// <summary>
        /// Polled by WaitforCacheReady. No code in this class sets it to true.
        /// </summary>
        public static bool CacheReady = false;
        /// <summary>
        /// Set by SaveAllModifiedDatasets to the time its pass started, and only when the pass ends
        /// without an exception.
        /// </summary>
        public static ObjectAging LastSaveTime = null;

        /// <summary>
        /// Null until CreateCSLNDataFiles runs. Keys are upper-case table names. GetCSLNFileCache
        /// also locks on this object, so downloads run one at a time.
        /// </summary>
        public static ExpirableCommonCacheContainer<string, FormDataSets> FileDataCache = null;

        /// <summary>
        /// Set to a download notice naming the table just before each download in GetCSLNFileCache.
        /// It is not cleared afterwards.
        /// </summary>
        public static string OnScreenMessage = null;

        #endregion


        #region localdata variables

        /// <summary>
        /// Index of the next row ReadQuery will hand out. BuildFormDataContainer and each Process*
        /// method reset it to 0, and ProcessResults moves it to 1 when it loads the first row.
        /// </summary>
        private int m_ReadIndex = 0;
        /// <summary>
        /// Receives each current row through SetContainer. It is cleared when a query finds nothing
        /// or fails.
        /// </summary>
        public BzObject m_BzObject = null;
        /// <summary>
        /// The result set the read methods walk. Insert and update calls leave it unchanged.
        /// </summary>
        public FormDataSets m_QueryResults = null;
        public FormDataList m_CurrentItemList = null;
        #endregion

        #region Static functions

        /// <summary>
        /// Must run before GetCSLNFileCache or SaveAllModifiedDatasets, because both use
        /// FileDataCache. Any exception is swallowed, so if a later step throws, the install flag
        /// is not set.
        /// </summary>
        public static void CreateCSLNDataFiles()
        {
            try
            {
                FileDataCache = new ExpirableCommonCacheContainer<string, FormDataSets>("CSLNFiles");

                CSLNClientInfo.SetupCSLNClientInfo();

                // An invalid client info marks the system as needing install. GetCSLNFileCache
                // also returns null for every table while the info is invalid.
                if (!CSLNClientInfo.IsValid())
                {
                    ActiveUserList.m_SystemNeedInstall = true;
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Blocks for at most about six seconds. There is one 20 ms sleep, then up to 300 more
        /// while the flag stays false. On a timeout nCount ends at 301, because the final failed
        /// check still increments it. The return value tells the caller whether the flag came up in
        /// time.
        /// </summary>
        public static bool WaitforCacheReady()
        {
            if (!CacheReady)
            {
                RuntimeInfoWriter.RuntimeReport("CSLNFilesDataAccess.CacheReady is not ready. Wait here ....");
                Thread.Sleep(20);
                int nCount = 0;
                // && short-circuits, so once CacheReady is true the counter is not incremented and
                // the report shows the exact number of extra sleeps.
                while (!CacheReady && nCount++ < 300)
                {
                    Thread.Sleep(20);
                }
                RuntimeInfoWriter.RuntimeReport("CSLNFilesDataAccess.CacheReady exit waiting, now is {0} ready, (nCount:{1})", !CacheReady ? "NOT" : "", nCount);
            }
            return CacheReady;
        }

        /// <summary>
        /// The match is case-sensitive, so callers pass upper-case names, as GetCSLNFileCache does.
        /// Seven shared tables live under the root directory's Data\CSLNFiles folder; every other
        /// name goes under the client's own DataFilePath.
        /// </summary>
        public static string GetFileName(string dataname)
        {
            switch (dataname)
            {
                case "AUTH_NAM":
                    return DataProcessorsBase.BaseInstance.m_RootDir+@"Data\CSLNFiles\AUTH_NAM.cache";

                case "AUTHCODE":
                    return DataProcessorsBase.BaseInstance.m_RootDir + @"Data\CSLNFiles\AUTHCODE.cache";

                case "MODULEINFO":
                    return DataProcessorsBase.BaseInstance.m_RootDir + @"Data\CSLNFiles\MODULEINFO.cache";
                case "XMLSCHEMA":
                    return DataProcessorsBase.BaseInstance.m_RootDir + @"Data\CSLNFiles\XMLSCHEMA.cache";
                case "XMLTEXTDATA":
                    return DataProcessorsBase.BaseInstance.m_RootDir + @"Data\CSLNFiles\XMLTEXTDATA.cache";

                case "PUBLISHER":
                    return DataProcessorsBase.BaseInstance.m_RootDir + @"Data\CSLNFiles\PUBLISHER.cache";

                case "ZIPCODE":
                    return DataProcessorsBase.BaseInstance.m_RootDir + @"Data\CSLNFiles\ZIPCODE.cache";

                // For example, "ORDERS" becomes DataFilePath + "ORDERS.cache". No separator is
                // added, so DataFilePath must already end with one.
                default:
                    return CSLNClientInfo.DataFilePath + dataname + ".cache";
            }
        }

        /// <summary>
        /// Replaces the current results with a download for the given table. The query text is
        /// built with string.Format from msgfmt and msgval, and the read index is reset so the
        /// first ReadQuery returns row 0.
        /// </summary>
        public void BuildFormDataContainer(string dataname, string msgfmt, params object[] msgval)
        {
            m_QueryResults = new DownloadFormData().GetRemoteFormDataSets(dataname, string.Format(msgfmt, msgval));
            m_ReadIndex = 0;
        }

        /// <summary>
        /// Stamps SaveTime before serializing, so the stamp is stored in the file too. Errors are
        /// logged and not rethrown, so callers cannot tell whether the write succeeded.
        /// </summary>
        public static void SaveDatasets(FormDataSets Cache)
        {
            try
            {
                Cache.SaveTime = System.DateTime.Now;

                // The file name comes from Cache.DataName, which GetCSLNFileCache sets to the
                // upper-case key when it caches a set.
                string theFilename = GetFileName(Cache.DataName);
                using (System.IO.MemoryStream theMemoryStream = new System.IO.MemoryStream())
                {
                    // Create a BinaryFormatter, this is what will serialize the object
                    System.Runtime.Serialization.Formatters.Binary.BinaryFormatter binOut = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
                    binOut.Serialize(theMemoryStream, Cache);

                    using (System.IO.BinaryWriter binWriter = new System.IO.BinaryWriter(
                        new System.IO.FileStream(theFilename, System.IO.FileMode.Create, System.IO.FileAccess.Write)))
                    {
                        // GetBuffer returns the stream's whole internal array, which can be longer
                        // than the data written. Passing Length writes only the serialized bytes.
                        // FileMode.Create replaces any existing file.
                        binWriter.Write(theMemoryStream.GetBuffer(), 0, (int)theMemoryStream.Length);
                        binWriter.Flush();
                        binWriter.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                DataProcessorsBase.DumpError(ex);
            }
        }

        /// <summary>
        /// Reads the set back from the file GetFileName gives. Returns null if restoring throws.
        /// Unlike GetCSLNFileCache, it does not add the set to the memory cache or build its index.
        /// </summary>
        public static FormDataSets LoadCSLNFileCache(string dataname)
        {
            try
            {
                return Utils.RestoreMemoryCache<FormDataSets>(GetFileName(dataname));
            }
			catch (Exception ex)
			{
                DataProcessorsBase.DumpError(ex);
			}
			return null;
        }

        /// <summary>
        /// Writes only sets whose IsDirty is true. The time is taken before the loop, so a set
        /// changed during the pass is newer than LastSaveTime. SaveDatasets logs its own errors, so
        /// one failed file does not stop the loop.
        /// </summary>
        public static void SaveAllModifiedDatasets()
        {
            try
            {
                DateTime saveTime = DateTime.Now;

                foreach (FormDataSets item in FileDataCache)
                {
                    if (item.IsDirty)
                        SaveDatasets(item);
                }
                LastSaveTime = saveTime;
            }
            catch (Exception ex)
            {
                DataProcessorsBase.DumpError(ex);
            }
        }

        /// <summary>
        /// Looks in the memory cache, then the disk file, then downloads by table. A set loaded
        /// from disk or downloaded gets an index and is added to FileDataCache before it is
        /// returned. Returns null when the client info is invalid, for VIEW_ names not held in
        /// memory or on disk, and for unknown names with no file.
        /// </summary>
        public static FormDataSets GetCSLNFileCache(string dataname)
        {
            if (!CSLNClientInfo.IsValid())
                return null;

            // Upper-casing makes "orders" and "ORDERS" the same key and file name, and makes it
            // match the upper-case cases below.
            dataname = dataname.ToUpper();

            FormDataSets retval = FileDataCache.TryGetCacheObject(dataname);
            if (retval != null)
                return retval;

            Utils.ServiceHistory(100, "Build CSLNFilesDataAccess '{0}'", dataname);
            retval = Utils.RestoreMemoryCache<FormDataSets>(GetFileName(dataname));
            if (retval != null)
            {
                // A disk copy is accepted if it has rows, or if its Updated time is not yet 72
                // hours old by IsHourOld. An empty copy that is old enough falls through to a
                // fresh download.
                if (retval.Count > 0 || !retval.Updated.IsHourOld(72))
                {
                    retval.DataName = dataname;
                    retval.CreateIndex();
                    FileDataCache.AddCache(dataname, retval);
                    // SaveTime is reset to now on load, although the file itself was not written.
                    retval.SaveTime = DateTime.Now;
                    return retval;
                }
            }

            // VIEW_ sets are never built by a query here. They come only from memory or disk, so a
            // missing view gives null to callers such as ProcessSQLQuery.
            if (dataname.StartsWith("VIEW_"))
                return null;

            string sqlstring = null;

            // Most queries are limited to the client's LibraryId, which is written into the text
            // by string.Format. Names not listed leave sqlstring null, so nothing is downloaded.
            switch (dataname)
            {
                case "SYSSETTING":
                    sqlstring = string.Format("SELECT * FROM SYSSETTING WITH(NOLOCK)");
                    break;
                case "LIBRARYPROFILE":
                    // Takes record 1002 as well as the client's own record, so the result can hold
                    // two rows.
                    sqlstring = string.Format("SELECT * FROM LIBRARYPROFILE WITH(NOLOCK) WHERE RecordId=1002 or RecordId={0}", CSLNClientInfo.Cache.LibraryId);
                    break;
                case "SITESETTING":
                    sqlstring = string.Format("select * from SiteSetting");
                    break;
                case "AUTHCODE":
                    sqlstring = string.Format("select * from authcode");
                    break;
                case "AUTH_NAM":
                    sqlstring = string.Format("select * from auth_nam");
                    break;
                case "DOCUMENTS":
                    sqlstring = string.Format("SELECT * FROM Documents WITH(NOLOCK) WHERE LibraryID={0}", CSLNClientInfo.Cache.LibraryId);
                    break;
                case "DOCTYPE":
                    sqlstring = string.Format("SELECT * FROM DocType WITH(NOLOCK) WHERE LibraryID={0}", CSLNClientInfo.Cache.LibraryId);
                    break;
                case "DATAPROPERTIES":
                    sqlstring = string.Format("SELECT * FROM DataProperties WITH(NOLOCK) WHERE LibraryID={0}", CSLNClientInfo.Cache.LibraryId);
                    break;
                case "ORDERITEMS":
                    sqlstring = string.Format("SELECT * FROM OrderItems WITH(NOLOCK) WHERE LibraryID={0}", CSLNClientInfo.Cache.LibraryId);
                    break;
                case "ORDERS":
                    sqlstring = string.Format("SELECT * FROM Orders WITH(NOLOCK) WHERE LibraryID={0}", CSLNClientInfo.Cache.LibraryId);
                    break;
                case "DATACOLLECTION":
                    sqlstring = string.Format("SELECT * FROM DataCollection WITH(NOLOCK) WHERE LibraryID={0}", CSLNClientInfo.Cache.LibraryId);
                    break;
                case "RECEIVING":
                    // History-style tables (receiving, reservation, circulation, history, serials
                    // receiving, patron check-in) only take rows from the last five years before
                    // today, formatted with FormDataList.DATEFORMAT.
                    sqlstring = string.Format("SELECT * FROM Receiving WITH(NOLOCK) WHERE LibraryID={0} and CreateTime>'{1}'", 
                            CSLNClientInfo.Cache.LibraryId, DateTime.Today.AddYears(-5).ToString(FormDataList.DATEFORMAT));
                    break;
                case "RESERVATION":
                    sqlstring = string.Format("SELECT * FROM Reservation WITH(NOLOCK) WHERE LibraryID={0} and CreateTime>'{1}'", 
                            CSLNClientInfo.Cache.LibraryId, DateTime.Today.AddYears(-5).ToString(FormDataList.DATEFORMAT));
                    break;
                case "CIRCULATION":
                    sqlstring = string.Format("SELECT * FROM Circulation WITH(NOLOCK) WHERE LibraryID={0} and CheckoutTime>'{1}'",
                         CSLNClientInfo.Cache.LibraryId, DateTime.Today.AddYears(-5).ToString(FormDataList.DATEFORMAT));
                    break;
                case "HISTORY":
                    sqlstring = string.Format("SELECT * FROM History WITH(NOLOCK) WHERE LibraryID={0} and CreateTime>'{1}'", CSLNClientInfo.Cache.LibraryId, DateTime.Today.AddYears(-5).ToString(FormDataList.DATEFORMAT));
                    break;
                case "SERIALS":
                    sqlstring = string.Format("SELECT * FROM Serials WITH(NOLOCK) WHERE LibraryID={0}", CSLNClientInfo.Cache.LibraryId);
                    break;
                case "SERIALSBOUND":
                    sqlstring = string.Format("SELECT * FROM SerialsBound WITH(NOLOCK) WHERE LibraryID={0}", CSLNClientInfo.Cache.LibraryId);
                    break;
                case "SERIALSRECEIVING":
                    sqlstring = string.Format("SELECT * FROM SerialsReceiving WITH(NOLOCK) WHERE LibraryID={0} and CreateTime>'{1}'", CSLNClientInfo.Cache.LibraryId, DateTime.Today.AddYears(-5).ToString(FormDataList.DATEFORMAT));
                    break;
                case "BIBLIOGRAPHICS":
                    sqlstring = string.Format("SELECT * FROM Bibliographics WITH(NOLOCK) WHERE RecordId in (SELECT BIBID FROM LibraryCatalog WITH(NOLOCK) WHERE LibraryID={0})", CSLNClientInfo.Cache.LibraryId);
                    break;
                case "LIBRARYCATALOG":
                    sqlstring = string.Format("SELECT * FROM LibraryCatalog WITH(NOLOCK) WHERE LibraryID={0}", CSLNClientInfo.Cache.LibraryId);
                    break;
                case "PATRONCHECKIN":
                    sqlstring = string.Format("SELECT * FROM PatronCheckin WITH(NOLOCK) WHERE LibraryID={0} and CreateTime>'{1}'", CSLNClientInfo.Cache.LibraryId, DateTime.Today.AddYears(-5).ToString(FormDataList.DATEFORMAT));
                    break;
                case "HOLDINGS":
                    sqlstring = string.Format("SELECT * FROM Holdings WITH(NOLOCK) WHERE LibraryID={0}", CSLNClientInfo.Cache.LibraryId);
                    break;
                case "HOLDINGADDITION":
                    sqlstring = string.Format("SELECT * FROM HoldingAddition WHERE RecordID in (select RecordID from Holdings WHERE libraryid={0})", CSLNClientInfo.Cache.LibraryId);
                    break;
                case "USERPROFILE":
                    sqlstring = string.Format("SELECT * FROM UserProfile WITH(NOLOCK) WHERE LibraryID={0}", CSLNClientInfo.Cache.LibraryId);
                    break;
                case "DEPARTMENT":
                    sqlstring = string.Format("SELECT * FROM Department WITH(NOLOCK) WHERE LibraryID={0}", CSLNClientInfo.Cache.LibraryId);
                    break;
                case "LOCATION":
                    sqlstring = string.Format("SELECT * FROM Location WITH(NOLOCK) WHERE LibraryID={0}", CSLNClientInfo.Cache.LibraryId);
                    break;
                case "SHELFLABELS":
                    sqlstring = string.Format("SELECT * FROM ShelfLabels WITH(NOLOCK)  where LibraryID={0}", CSLNClientInfo.Cache.LibraryId);
                    break;
                case "PATRONTYPE":
                    sqlstring = string.Format("SELECT * FROM PatronType WITH(NOLOCK) WHERE LibraryID={0}", CSLNClientInfo.Cache.LibraryId);
                    break;
                case "CATEGORIZATION":
                    // Negative RecordIDs are taken for every library, in addition to the client's
                    // own rows.
                    sqlstring = string.Format("SELECT * FROM Categorization WITH(NOLOCK) WHERE RecordID<0 OR LibraryID={0}", CSLNClientInfo.Cache.LibraryId);
                    break;
                case "PROVIDERS":
                    sqlstring = string.Format("SELECT * FROM Providers WITH(NOLOCK) WHERE LibraryID={0}", CSLNClientInfo.Cache.LibraryId);
                    break;
                case "BOOKCASES":
                    sqlstring = string.Format("SELECT * FROM Bookcases WITH(NOLOCK) where LibraryID={0}", CSLNClientInfo.Cache.LibraryId);
                    break;
                case "RULENAME":
                    sqlstring = string.Format("SELECT * FROM RuleName WITH(NOLOCK) WHERE LibraryID={0}", CSLNClientInfo.Cache.LibraryId);
                    break;
                case "RULES":
                    sqlstring = string.Format("SELECT * FROM Rules WITH(NOLOCK) WHERE LibraryID={0}", CSLNClientInfo.Cache.LibraryId);
                    break;
                case "RULEVIEW":
                    sqlstring = string.Format("SELECT * FROM RuleView WITH(NOLOCK) WHERE LibraryID={0}", CSLNClientInfo.Cache.LibraryId);
                    break;
                case "SUBJECTS":
                    // LibraryID 0 rows are shared by all libraries and are loaded with the
                    // client's own rows.
                    sqlstring = string.Format("SELECT * FROM Subjects WITH(NOLOCK) WHERE LibraryID=0 OR LibraryID={0}", CSLNClientInfo.Cache.LibraryId);
                    break;
                case "HOLIDAY":
                    // Holidays use a two-year window, and from two years ago forward, with no
                    // upper bound. They are distinct and sorted by date.
                    sqlstring = string.Format("SELECT distinct Holiday FROM Holiday WITH(NOLOCK) WHERE Holiday>='{0}' AND LibraryID={1} ORDER BY Holiday",  DateTime.Today.AddYears(-2).ToString(FormDataList.DATEFORMAT), CSLNClientInfo.Cache.LibraryId);
                    break;
                case "SUBJECTCOUNT":
                    sqlstring = string.Format("SELECT * FROM SubjectCount WITH(NOLOCK) WHERE LibraryID={0}", CSLNClientInfo.Cache.LibraryId);
                    break;
                case "TABLEOFCONTENTS":
                    // These page and image tables filter on GroupID, which takes the same
                    // LibraryId value.
                    sqlstring = string.Format("SELECT * FROM TableOfContents WITH(NOLOCK) WHERE GroupID={0}", CSLNClientInfo.Cache.LibraryId);
                    break;
                case "PAGEDESIGN":
                    sqlstring = string.Format("SELECT * FROM PageDesign WITH(NOLOCK) WHERE GroupID={0}", CSLNClientInfo.Cache.LibraryId);
                    break;
                case "IMAGESLIBRARY":
                    sqlstring = string.Format("SELECT * FROM ImagesLibrary WITH(NOLOCK) WHERE GroupID={0}", CSLNClientInfo.Cache.LibraryId);
                    break;
                case "IMAGES":
                    sqlstring = string.Format("SELECT * FROM Images WITH(NOLOCK) WHERE GroupID={0}", CSLNClientInfo.Cache.LibraryId);
                    break;
                case "UNIONMEMBER":
                    sqlstring = string.Format("SELECT * FROM UnionMember WITH(NOLOCK) WHERE Libraryid={0} ORDER BY UnionID, Libraryid", CSLNClientInfo.Cache.LibraryId);
                    break;
                case "MENUSETTING":
                    // Fixed filters, with no library limit: AppID 3000, GroupID 0, Type under 120,
                    // ordered by Sequence.
                    sqlstring = string.Format("SELECT * FROM MenuSetting WITH(NOLOCK) WHERE AppID=3000 AND  GroupID=0 AND Type < 120 ORDER BY Sequence");
                    break;
                case "LOCATIONMAP":
                    sqlstring = string.Format("SELECT * FROM LocationMap WITH(NOLOCK) WHERE LibraryID={0}", CSLNClientInfo.Cache.LibraryId);
                    break;
                case "FAVORITES":
                    sqlstring = string.Format("SELECT * FROM Favorites WITH(NOLOCK)  WHERE UserID in (SELECT RecordId FROM UserProfile WITH(NOLOCK) WHERE LibraryID={0})", CSLNClientInfo.Cache.LibraryId);
                    break;
                case "MODULEINFO":
                    // MODULEINFO and XMLSCHEMA read the same XMLSchema table but sort it
                    // differently, and are cached under separate keys and files.
                    sqlstring = string.Format("SELECT * FROM XMLSchema ORDER BY Sequence");
                    break;
                case "XMLSCHEMA":
                    sqlstring = string.Format("SELECT * FROM XMLSchema ORDER BY ModuleID, Sequence");
                    break;
                case "PUBLISHER":
                    sqlstring = string.Format("SELECT * FROM Publisher ORDER BY RecordID");
                    break;
                case "ZIPCODE":
                    sqlstring = string.Format("SELECT * FROM ZipCode ORDER BY ZipCode");
                    break;
                case "STATEDATA":
                    sqlstring = string.Format("SELECT * FROM StateData");
                    break;
                case "XMLTEXTDATA":
                    sqlstring = string.Format("SELECT * FROM XMLTextData WHERE GroupID={0}", CSLNClientInfo.Cache.LibraryId);
                    break;
                case "XMLDATA":
                    sqlstring = string.Format("SELECT * FROM XMLData WHERE LibraryID={0}", CSLNClientInfo.Cache.LibraryId);
                    break;
                case "PATRONCATEGORY":
                    sqlstring = string.Format("SELECT * FROM PatronCategory WHERE LibraryID={0}", CSLNClientInfo.Cache.LibraryId);
                    break;
                case "PATRONCATEGORYVIEW":
                    // The only case that runs a stored procedure instead of a SELECT. It passes
                    // the library id as @LibraryID.
                    sqlstring = string.Format("exec [GetPatronCategory] @LibraryID={0}", CSLNClientInfo.Cache.LibraryId);
                    break;
            }
            if (!string.IsNullOrEmpty(sqlstring))
            {
                // The lock makes downloads run one at a time. The memory-cache check above is
                // outside the lock, so it is not repeated here.
                lock (FileDataCache)
                {
                    OnScreenMessage = "下载:" + dataname;
                    DownloadFormData downloader = new DownloadFormData();
                    retval = downloader.GetRemoteFormDataSets(dataname, sqlstring);
                    // Marked, indexed and cached as the disk path does. bNeedSave then flags the
                    // client info for a later save.
                    retval.SaveTime = DateTime.Now;
                    retval.CreateIndex();
                    FileDataCache.AddCache(dataname, retval);

                    CSLNClientInfo.bNeedSave = true;
                    return retval;
                }
            }
            // Reached only with no query text. retval is then null, or the empty stale disk copy
            // rejected above, returned without being cached or indexed.
            return retval;
        }


        #endregion

        /// <summary>
        /// The timeout goes to the base DataAccess. bz is the object every loaded row is pushed
        /// into.
        /// </summary>
        public CSLNFilesDataAccess(BzObject bz, int timeout)
            : base(timeout)
        {
            this.m_BzObject = bz;
        }


        #region Database Open/Close functions

        /// <summary>
        /// There is no connection to open, because all reads go to the cached sets.
        /// </summary>
        public override void OpenConnection(string txt)
        {
            // Currently no implementation
            return;
        }

        public override void CloseQuery()
        {
            // Currently no implementation
            return;
        }

        #endregion

        #region FormDataList Query functions

        /// <summary>
        /// True only when a current row is loaded and has at least one item. It checks the current
        /// row, not the whole result.
        /// </summary>
        public override bool HasData()
        {
            if (this.m_CurrentItemList != null && this.m_CurrentItemList.Count > 0)
                return true;
            return false;
        }

        /// <summary>
        /// The item count of the current row, i.e. the number of fields it has, or 0 before any row
        /// is loaded.
        /// </summary>
        public override int FieldCount()
        {
            if (this.m_CurrentItemList == null)
                return 0;
            return this.m_CurrentItemList.Count;
        }

        /// <summary>
        /// Returns null both when no row is loaded and when idx is not below the row's item count.
        /// </summary>
        public override string GetName(int idx)
        {
            if (this.m_CurrentItemList != null && this.m_CurrentItemList.Count > 0)
            {
                if (this.m_CurrentItemList.Count > idx)
                    return this.m_CurrentItemList[idx].Name;
                return null;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Returns -1 when no row is loaded; otherwise whatever GetObjectIndex reports for the
        /// name.
        /// </summary>
        public override int GetOrdinal(string name)
        {
            if (this.m_CurrentItemList != null && this.m_CurrentItemList.Count > 0)
                return this.m_CurrentItemList.GetObjectIndex(name);
            return -1;
        }

        /// <summary>
        /// Checks ItemExist first, so an unknown column name gives null instead of reaching the
        /// indexer.
        /// </summary>
        public override object DBObject(string name)
        {
            if (this.m_CurrentItemList != null)
            {
                if (!m_CurrentItemList.ItemExist(name))
                {
                    return null;
                }
                return m_CurrentItemList[name].Val;
            }
            return null;
        }

        /// <summary>
        /// Both bounds are checked, so any idx outside 0 to Count-1 gives null.
        /// </summary>
        public override object DBObject(int idx)
        {
            if (this.m_CurrentItemList != null)
            {
                if (idx < 0 || idx >= m_CurrentItemList.Count)
                {
                    return null;
                }
                return m_CurrentItemList[idx].Val;
            }
            return null;
        }

        /// <summary>
        /// Runs the text as a query. ProcessSQLQuery loads the first row through ProcessResults,
        /// and this returns that row's first item value. It returns null if the query fails, finds
        /// no rows, or the parser reports no columns.
        /// </summary>
        public override object ExecuteScalar(string quertstr)
        {
            this.LastQueryString = quertstr;

            LastQueryString = quertstr;
            CacheSQL queryParser = new CacheSQL(quertstr);

            if (ProcessSQLQuery(queryParser) == false)
            {
                return null;
            }

            if (this.m_CurrentItemList == null || this.m_CurrentItemList.Count == 0)
                return null;

            if (queryParser.Columns.Count > 0)
                return m_CurrentItemList[0].Val;
            return null;
        }
        #endregion

        #region Public Query functions

        /// <summary>
        /// Moves to the next row and hands it to BzObject. After a query, ProcessResults has
        /// already loaded row 0 and set the index to 1. With three rows, the calls return rows 1
        /// and 2 as true, then false.
        /// </summary>
        public override bool ReadQuery()
        {
            if(this.m_QueryResults == null)
                return false;
            
            if(this.m_QueryResults.Count <= this.m_ReadIndex)
                return false;
            
            this.m_CurrentItemList = this.m_QueryResults.GetFormDataList(this.m_ReadIndex++);
            this.m_BzObject.SetContainer(this.m_CurrentItemList);
            return true;
        }

        /// <summary>
        /// Sets up results and loads the first row. The return value is ProcessSQLQuery's, so an
        /// empty result gives false.
        /// </summary>
        public override bool ReadQuery(string quertstr)
        {
            this.LastQueryString = quertstr;
            CacheSQL queryParser = new CacheSQL(quertstr);
            return ProcessSQLQuery(queryParser);
        }

        /// <summary>
        /// Dispatches on the parsed statement type. Inserts and updates count as success when the
        /// count returned is 0 or more, and -1 counts as failure. Anything else runs as a query.
        /// </summary>
        public override bool Execute(string text)
        {
            LastQueryString = text;
            CacheSQL queryParser = new CacheSQL(text);
            if (queryParser.QueryType == QUERYTYPE.UPDATE)
                return this.ProcessSQLUpdate(queryParser) >= 0;
            else if (queryParser.QueryType == QUERYTYPE.INSERT)
                return this.ProcessSQLInsert(queryParser) >= 0;
            else
                return ProcessSQLQuery(queryParser);
        }

        /// <summary>
        /// Same as ExecuteInsert, but the result is dropped.
        /// </summary>
        public override void SimpleInsert(string sqlstring)
        {
            LastQueryString = sqlstring;

            CacheSQL queryParser = new CacheSQL(sqlstring);
            ProcessSQLInsert(queryParser);
        }

        public override int ExecuteInsert(string sqlstring)
        {
            LastQueryString = sqlstring;

            CacheSQL queryParser = new CacheSQL(sqlstring);
            return ProcessSQLInsert(queryParser);
        }

        /// <summary>
        /// Goes through the same insert path as ExecuteInsert. Nothing in this class runs a
        /// trigger.
        /// </summary>
        public override int ExecuteInsertWithTrigger(string sqlstring)
        {
            LastQueryString = sqlstring;

            CacheSQL queryParser = new CacheSQL(sqlstring);
            return this.ProcessSQLInsert(queryParser);
        }

        /// <summary>
        /// Only records the query text. No image is read from the cache.
        /// </summary>
        public override byte[] ReadImage(string querystring)
        {
            LastQueryString = querystring;
            return null;
        }


        /// <summary>
        /// Read binary data from database
        /// </summary>
        public override byte[] ReadBinaryData(string tablename, string columnname, int recordid)
        {
            // Only records the record id; it always returns null.
            LastQueryString = "ReadBinaryData, recordid: " + recordid.ToString();
            return null;
        }

        /// <summary>
        /// Write binary data to database
        /// </summary>
        /// 
        public override bool WriteBinaryData(string tablename, string columnname, int recordid, byte[] binarydata)
        {
            // Only records the record id; it always returns false, so callers see every write as
            // failed.
            LastQueryString = "WriteBinaryData, recordid: " + recordid.ToString();
            return false;
        }

        #endregion

        #region Query Database into a datatable

        /// <summary>
        ///  Get all SQL data result sets in a datatable 
        /// </summary>
        /// <param name="quertstr"></param>
        /// <returns></returns>
        public override System.Data.DataTable GetSQLDataSetTable(string quertstr)
        {
            // Runs the statement by type, then returns the table of m_QueryResults. Insert and
            // update do not replace m_QueryResults, so in those cases the table is from the
            // previous query, or null if no query has run.
            LastQueryString = quertstr;

            CacheSQL queryParser = new CacheSQL(quertstr);
            if (queryParser.QueryType == QUERYTYPE.UPDATE)
                this.ProcessSQLUpdate(queryParser);
            else if (queryParser.QueryType == QUERYTYPE.INSERT)
                this.ProcessSQLInsert(queryParser);
            else
                ProcessSQLQuery(queryParser);

            if (m_QueryResults != null)
                return m_QueryResults.Table;

            return null;
        }
        /// <summary>
        /// not implemented yet
        /// </summary>
        /// <param name="quertstr"></param>
        /// <returns></returns>
        public override System.Data.DataSet GetSQLDataSet(string quertstr)
        {
            // Records the query text; always returns null.
            LastQueryString = quertstr;

            return null;
        }
        #endregion

        #region Stored Procedure Query functions

        /// <summary>
        /// The three stored-procedure methods only log the procedure name when SQL update logging
        /// is switched on. Parameters are ignored, and the methods return null or false.
        /// </summary>
        public override object ExecuteStoreProcedure(string procedure, SPParameterList parameter)
        {
            LastQueryString = "StoreProcedure: " + procedure;

            if (ActiveUserList.SYSFLAG_SQLUPDATELOG)
            {
                DataProcessorsBase.AsyncSaveSQLDetailLogs(LastQueryString, null);
            }

            return null;
        }

        public override System.Data.DataSet StoreProcedureGetDataSet(string procedure, SPParameterList parameter)
        {
            LastQueryString = "StoreProcedure: " + procedure;

            if (ActiveUserList.SYSFLAG_SQLUPDATELOG)
            {
                DataProcessorsBase.AsyncSaveSQLDetailLogs(LastQueryString, null);
            }

            return null;
        }

        public override bool ExecuteQueryByStoreProcedure(string procedure, SPParameterList parameter)
        {
            LastQueryString = "StoreProcedure: " + procedure;

            if (ActiveUserList.SYSFLAG_SQLUPDATELOG)
            {
                DataProcessorsBase.AsyncSaveSQLDetailLogs(LastQueryString, null);
            }
            return false;
        }
        #endregion

        #region Private Database functions

        /// <summary>
        /// Internal method to actually process the query into a valid Sql database query and post it.
        /// </summary>
        /// <param name="theParser"></param>
        public bool ProcessSQLQuery(CacheSQL theParser)
        {
            // Handles BIBLIOGRAPHICS and HOLDINGSLIST by reading whole cached sets. The parser
            // runs only other tables, and those two when their id pattern is missing. Any
            // exception is logged, BzObject is cleared and false is returned.
            try
            {
                this.m_ReadIndex = 0;

                if (theParser.TableName == "BIBLIOGRAPHICS")
                {
                    // A query filtered on an Updated date gets no results: BzObject is cleared and
                    // false is returned.
                    if (theParser.QueryString.Contains("WHERE (B.Updated>="))
                    {
                        m_BzObject.Clear();
                        return false;
                    }

                    // Reads the number after "WHERE B.RecordID>=". A negative result skips this
                    // branch and sends the query to the parser instead.
                    int recId = Utils.GetNextNumber(theParser.QueryString, "WHERE B.RecordID>=", ' ', '\t');
                    if (recId >= 0)
                    {
                        m_QueryResults = CSLNFilesDataAccess.GetCSLNFileCache("BIBLIOGRAPHICS");
                        // For example, recId 500 gives GetRange(500, 1000500) on the whole cached
                        // set. This path returns true without calling ProcessResults, so no row is
                        // loaded yet and the first ReadQuery starts at row 0.
                        m_QueryResults = m_QueryResults.GetRange(recId, recId + 1000000);
                        return true;
                    }
                }
                else if (theParser.TableName == "HOLDINGSLIST")
					{
                    // Requires a positive BIBID after "AND H.BIBID=". Otherwise the query goes to
                    // the parser.
                    int bibid = Utils.GetNextNumber(theParser.QueryString, "AND H.BIBID=", ' ', '\t');
					if (bibid > 0)
						{
                        // The holdings view only comes from memory or disk. If neither has it, the
                        // null result throws at GetColumnIndex, and the catch below clears
                        // BzObject and returns false.
                        m_QueryResults = CSLNFilesDataAccess.GetCSLNFileCache("VIEW_HOLDINGSVIEW");
						// A "H.Status>=0" in the query text adds a filter on a Status of 0 or more
						// to the BIBID match.
						if (theParser.QueryString.Contains("H.Status>=0"))
							{
                            int ibibid = m_QueryResults.GetColumnIndex("bibid");
                            int iStatus = m_QueryResults.GetColumnIndex("Status");
                            m_QueryResults = m_QueryResults.FindAll(x => (x.IntValue(ibibid) == bibid && x.IntValue(iStatus) >= 0));
							}
						else
							{
                            int ibibid = m_QueryResults.GetColumnIndex("bibid");
                            m_QueryResults = m_QueryResults.FindAll(x => (x.IntValue(ibibid) == bibid));
							}
						return ProcessResults(theParser);
						}
					}

                // All other queries are run by CacheSQL against the cached tables.
                m_QueryResults = theParser.ExecuteQuery();
                return this.ProcessResults(theParser);
            }
			catch (Exception error)
			{
				DataProcessorsBase.DumpError(error);
			}
			m_BzObject.Clear();
            return false;
        }

        /// <summary>
        /// Reads and places the query results, and executes inital read query for objects.
        /// </summary>
        /// <returns>true if results exist</returns>
        private bool ProcessResults(CacheSQL theParser)
        {
            // Cuts the results to MaxResults when it is positive and below the count. For example,
            // MaxResults 20 with 150 rows keeps the top 20. Then it loads row 0 into BzObject, so
            // the read index becomes 1.
            try
            {
                if (m_QueryResults != null && m_QueryResults.Count > 0)
                {
                    if (theParser.MaxResults > 0 && theParser.MaxResults < m_QueryResults.Count)
                    {
                        m_QueryResults = m_QueryResults.GetTopRecords(theParser.MaxResults);
                    }

                    this.m_CurrentItemList = this.m_QueryResults.GetFormDataList(this.m_ReadIndex++);
                    this.m_BzObject.SetContainer(this.m_CurrentItemList);
                    // Set only on success. The failure paths leave the flag as it was.
                    this.m_BzObject.m_SuppressesErrorReport = true;
                    return true;
                }
            }
			catch (Exception error)
			{
				DataProcessorsBase.DumpError(error);
			}
			// Reached when results are null or empty, or when loading throws, so BzObject never
			// keeps a row from an earlier query.
			this.m_BzObject.Clear();
            return false;
        }

        /// <summary>
        /// Returns the query results.
        /// </summary>
        public override FormDataSets GetResultsFormDataSets()
        {
            // The set as last left by a query, possibly cut to MaxResults or filtered. It can be
            // null before any query.
            return m_QueryResults;
        }

        /// <summary>
        /// Internal method to actually process the insert into the local table in memory and workspace.
        /// </summary>
        /// <param name="theParser"></param>
        public int ProcessSQLInsert(CacheSQL theParser)
        {
            // BIBLIOGRAPHICS and HOLDINGSLIST refuse inserts with -1, and BzObject is not cleared.
            // Other tables go to CacheSQL. On an exception, BzObject is cleared and -1 is
            // returned.
            try
            {
                this.m_ReadIndex = 0;

                if (theParser.TableName == "BIBLIOGRAPHICS")
                    return -1;
                else if (theParser.TableName == "HOLDINGSLIST")
                    return -1;

                return theParser.ExecuteInsert();
            }
            catch (Exception error)
            {
                DataProcessorsBase.DumpError(error);
            }

            this.m_BzObject.Clear();
            return -1;
        }

        /// <summary>
        /// Same rules as ProcessSQLInsert: the two special tables return -1, other tables go to
        /// CacheSQL's ExecuteUpdate, and an exception clears BzObject and returns -1.
        /// </summary>
        public int ProcessSQLUpdate(CacheSQL theParser)
        {
            try
            {
                this.m_ReadIndex = 0;

                if (theParser.TableName == "BIBLIOGRAPHICS")
                    return -1;
                else if (theParser.TableName == "HOLDINGSLIST")
                    return -1;

                return theParser.ExecuteUpdate();
            }
            catch (Exception error)
            {
                DataProcessorsBase.DumpError(error);
            }

            this.m_BzObject.Clear();
            return -1;
        }

        #endregion
    }


    /// <summary>
    /// Wraps one SqlConnection per instance. Each public method opens it, runs a command and closes
    /// it again, and all exceptions are turned into null or false results.
    /// </summary>
    public class DataBaseOperations
    {
        //定义全局变量
        public static string ConnectionString=Utils.GetConfiguration("ConnectionString");
        /// <summary>
        /// Read once from configuration when the type is first used, as is ConnectionString above.
        /// </summary>
        public static bool EnableQueryLogs = Utils.GetConfigurationOnorOff("EnableQueryLogs");

        //定义SqlConnection对象实例
        private System.Data.SqlClient.SqlConnection m_objConn;

        //构造函数

        public DataBaseOperations()
        {
            // Creating the connection does not open it. Each command method opens it when needed.
            m_objConn = new System.Data.SqlClient.SqlConnection(DataBaseOperations.ConnectionString);
        }

        public DataBaseOperations(string strConn)
        {
            m_objConn = new System.Data.SqlClient.SqlConnection(strConn);
        }

        //打开连接
        private void OpenConnection()
        {
			// Opens only from the Closed state. Other states are left for the command to fail on,
			// which the caller's catch handles.
			if (this.m_objConn.State == ConnectionState.Closed)
			{
	            this.m_objConn.Open();
			}

        }

        //断开连接
        private void CloseConnection()
        {
			// Closes only an Open connection, so calling it twice, as GetDataTableFromQuery's path
			// does, has no effect the second time.
			if (this.m_objConn.State == ConnectionState.Open)
			{
	            this.m_objConn.Close();
			}

        }

        /// <summary>
        /// 插入用SqlCommand执行带存储过程的插入方法
        /// </summary>
        /// <param name="SqlCommand">输入SqlCommand执行实例</param>
        /// <returns>true:成功,false:失败</returns>
        public bool ExecuteProcedure_Insert(System.Data.SqlClient.SqlCommand objCommand)
        {
            // The caller builds the command with its type and parameters. This only attaches the
            // connection and runs it. Any exception gives false and the error itself is discarded.
            try
            {
                OpenConnection();
                objCommand.Connection = this.m_objConn;
                objCommand.ExecuteNonQuery();
                CloseConnection();
                return true;
            }
            catch (System.Exception ex)
            {
                CloseConnection();
                return false;
            }
        }

        /// <summary>
        /// 更新用SqlCommand执行带存储过程的更新方法
        /// </summary>
        /// <param name="SqlCommand">输入SqlCommand执行实例</param>
        /// <returns>true:成功,false:失败</returns>
        public bool ExecuteProcedure_Update(System.Data.SqlClient.SqlCommand objCommand)
        {
            // The same steps as ExecuteProcedure_Insert. Success is only the absence of an
            // exception; the affected row count is not checked.
            try
            {
                OpenConnection();
                objCommand.Connection = this.m_objConn;
                objCommand.ExecuteNonQuery();
                CloseConnection();
                return true;
            }
            catch (System.Exception ex)
            {
                CloseConnection();
                return false;
            }

        }

        /// <summary>
        /// 用SqlCommand执行查询，返回DataSet集
        /// </summary>
        /// <param name="SqlCommand">输入SqlCommand执行实例</param>
        /// <returns>DataSet</returns>
        public System.Data.DataSet ExecuteDatset(System.Data.SqlClient.SqlCommand objCommand)
        {
            try
            {
                OpenConnection();
                // The command timeout is set to 1800 seconds (30 minutes), overriding any value
                // the caller set. Fill loads every result set into its own table.
                objCommand.CommandTimeout = 1800;
                objCommand.Connection = this.m_objConn;
                System.Data.SqlClient.SqlDataAdapter objDa = new System.Data.SqlClient.SqlDataAdapter(objCommand);
                System.Data.DataSet objds = new System.Data.DataSet();
                objDa.Fill(objds);
                CloseConnection();
                return objds;
            }
            catch (System.Exception ex)
            {
                CloseConnection();
                return null;
            }

        }

        /// <summary>
        /// 用SqlCommand执行命令，返回指定参数的值
        /// </summary>
        /// <param name="SqlCommand">输入SqlCommand执行实例</param>
        /// <returns>object</returns>
        public object ExecuteNonQuery(System.Data.SqlClient.SqlCommand objCommand, string retName)
        {
            try
            {
                // After execution, reads the named parameter's value, usually an output or return
                // parameter the caller added. An empty name gives null. A name not in the
                // collection throws in the indexer and ends in the catch, which also returns null.
                object retObj = null;
                OpenConnection();
                objCommand.Connection = this.m_objConn;
				objCommand.ExecuteNonQuery();

				if (!string.IsNullOrEmpty(retName))
				{
					retObj = objCommand.Parameters[retName].Value;
				}
                CloseConnection();
                return retObj;
            }
            catch (System.Exception ex)
            {
                CloseConnection();
                return null;
            }

        }

        /// <summary>
        /// 执行查询，返回数据表的第一个Row
        /// </summary>
        /// <param name="query">输入查询语句</param>
        /// <returns>DataRow</returns>
        public System.Data.DataRow GetTableRowFromQuery(string query)
        {
            // Null when the query failed or returned no rows. Otherwise only the first row of the
            // first table is returned.
            System.Data.DataTable theTable = GetDataTableFromQuery(query);
            if (theTable == null || theTable.Rows.Count == 0)
                return null;

            return theTable.Rows[0];
        }

        /// <summary>
        /// 执行查询，返回第一个DataTable
        /// </summary>
        /// <param name="query">输入查询语句</param>
        /// <returns>DataTable</returns>
        public System.Data.DataTable GetDataTableFromQuery(string query)
        {
            try
            {
                // ExecuteDatset opens this same connection again only if it is closed, then closes
                // it after Fill. The finally then finds it already closed.
                OpenConnection();

                System.Data.SqlClient.SqlCommand objCommand = new System.Data.SqlClient.SqlCommand();
                objCommand.Connection = this.m_objConn;
                objCommand.CommandType = System.Data.CommandType.Text;
                objCommand.CommandText = query;
                System.Data.DataSet objds = ExecuteDatset(objCommand);

                // Only the first table is returned, even if the query produced more than one
                // result set.
                if (objds != null && objds.Tables.Count > 0)
                {
                    return objds.Tables[0];
                }
                return null;
            }
            catch (System.Exception ex)
            {
                return null;
            }
            finally
            {
                CloseConnection();
            }
        }

        /// <summary>
        /// 执行查询，返回第一行第一列的值
        /// </summary>
        /// <param name="query">输入查询语句</param>
        /// <returns>object</returns>
        public object ExecuteScalar(string query)
        {
            try
            {
                OpenConnection();

                System.Data.SqlClient.SqlCommand objCommand = new System.Data.SqlClient.SqlCommand();
                objCommand.Connection = this.m_objConn;
                objCommand.CommandType = System.Data.CommandType.Text;
                objCommand.CommandText = query;

                // ADO.NET returns the first column of the first row, or null when there are no
                // rows. The finally closes the connection after the value is read.
                return objCommand.ExecuteScalar();
            }
            catch (System.Exception ex)
            {
                return null;
            }
            finally
            {
                CloseConnection();
            }
        }
    }
}
