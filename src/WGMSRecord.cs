/*
 * Keeps one person's record in memory and moves it between the database and XML: basic info,
 * one-to-many exam and treatment sections, nested sub-module sections and a ModuleState set of
 * per-module sys_ flags. The data lives in a PersonGMS object held in a static cache keyed by
 * database type and person id and shared, with a reference count, by every WGMSRecord attached to
 * the same person; the properties below forward to it. Loading reads the newest master-table rows
 * and parses their XMLText through the FromXML overloads. Editing goes through GetPageEditItem and
 * UpdatePageEditItem, and saving serializes back through the ToXML overloads. Side jobs include
 * search-index rows in GMSSearch, uniqueness checks, visibility flags from scripted conditions,
 * backup and restore through stored procedures, and bulk import.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Xml;
using System.IO;
using System.Text;

namespace MelraBex {
    /// <summary>
    /// Fields declared directly on an instance, such as m_GroupID, m_CurrentExamInfo,
    /// m_CurrentTreatment and m_ProcessHandle, belong to that instance alone. Anything reached
    /// through m_PersonGMS is shared with every other instance attached to the same cache key, so a
    /// change made through one instance is seen by all of them.
    /// </summary>
    [Serializable()]
    public class WGMSRecord {
        // bits of InputControl.m_SearchIndexType (XMLSchema.IndexType)
        public static class SEARCHINDEXTYPE { public const int SEARCHINDEXTYPE_IDKEY = 1; public const int SEARCHINDEXTYPE_IDENTITY = 2; }
        /// <summary>
        /// Process-wide cache of PersonGMS objects. Its keys are "P" or "V" followed by the person
        /// id, as built in CretaePersonGMS and RemoveGMSCache. Lookups, adds and removes lock on
        /// this list object.
        /// </summary>
        private static PersonGMSList m_PersonGMSList = new PersonGMSList();
        /// <summary>
        /// The person data this instance is attached to. CretaePersonGMS raises its m_RefCount when
        /// attaching, and both the next attach and the finalizer lower it again; ReleaseUnuseGMS
        /// relies on that count to tell whether an entry is still in use.
        /// </summary>
        private PersonGMS m_PersonGMS;

        /// <summary>
        /// Catch blocks below append exception messages here without a separator, and nothing in
        /// this class resets it; callers read it after XML conversion or parsing to see whether
        /// something went wrong.
        /// </summary>
        public String m_ErrorMessage = "";
        public String m_IDKeyName = "";
        /// <summary>
        /// Name of the BasicInfo item whose integer value SaveWGMSRecordBasic writes into the
        /// IDValue column of the basic row.
        /// </summary>
        public String m_IDValueName = "学籍状态";


        //Global status
        public int m_GroupID;
        public int m_CurrentEmrID;
        /// <summary>
        /// Set to true by the element-level FromXML when it meets a child element starting with
        /// sys_ that is not a sys_visible_ flag, i.e. a module time stored inside the record XML
        /// instead of in the ModuleState column.
        /// </summary>
        public bool m_OldStyleData;
        /// <summary>
        /// Per-instance value; CretaePersonGMS copies m_GroupID into it on every cached attach,
        /// while the person-0 path leaves it untouched.
        /// </summary>
        public int m_DisplayGroupID;

        /// <summary>
        /// Filled by SetCurrentProject from the BasicInfo item named by the project's
        /// m_PersonCodeName, and null when the project names none.
        /// </summary>
        public string m_PersonCode;

        public WGMSRecordSection m_CurrentModuleInfo;
        /// <summary>
        /// The exam section most recently selected by GetPageEditItem or UpdatePageEditItem, or
        /// parsed by the list-level FromXML; GetTokenValue searches it after BasicInfo.
        /// </summary>
        public WGMSRecordSection m_CurrentExamInfo;
        /// <summary>
        /// Treatment counterpart of m_CurrentExamInfo, set the same ways and searched by
        /// GetTokenValue after the exam section.
        /// </summary>
        public WGMSRecordSection m_CurrentTreatment;

        public AccessRights m_ModuleAccessRights;
        /// <summary>
        /// Consulted by IsProjectAccessable and IsModuleAccessableForTheCurrentProject; a project
        /// whose m_RecordID is 0, as the constructor creates, lets everything through.
        /// </summary>
        public ProjectProfile m_CurrentProject;

        public ActiveUserList m_OnlineUserList;

        /// <summary>
        /// Passed to every BzObject and PageDataSet this class creates, so database work and error
        /// dumps for one instance share one handle; Reset forwards to it.
        /// </summary>
        public ProcessHandle m_ProcessHandle;

        /// <summary>
        /// Chooses the table through GMSDatabaseName, the cache-key prefix, and whether backup
        /// (non-verification only) or restore (verification only) runs.
        /// </summary>
        public DATABASETYPE m_DataBaseType;

        public FormDataList m_BaseInfoTemp;


        /// <summary>
        /// Built once when the type is first used. CheckProfileUpdate tests edited item names
        /// against it to decide whether the UserProfile table needs updating.
        /// </summary>
        private static FormDataList m_UserProfileColumnList = BuildObjectTemplate("UserProfile");
        /// <summary>
        /// Column template for UserProfileAddition, tested the same way to set
        /// m_NeedUpdateProfileAddition.
        /// </summary>
        private static FormDataList m_ProfileAdditionColumnList = BuildObjectTemplate("UserProfileAddition");

        /// <summary>
        /// 构造一个登记
        /// 
        /// </summary>
        /// <param name="groupid">操作员所属权限组号信息</param>
        /// <param name="PersonID">病人的记录号</param>
        public WGMSRecord(DATABASETYPE type, int groupid, int PersonID, bool nocache) {
            // m_DataBaseType must be set before CretaePersonGMS, which builds the cache key from
            // it, and m_ProcessHandle must exist first because a cache miss queries the database
            // through it.
            m_DataBaseType = type;
            m_GroupID = groupid;
            m_ProcessHandle = new ProcessHandle();

            m_OnlineUserList = ActiveUserList.m_Application;

            m_CurrentProject = new ProjectProfile();
            m_PersonCode = null;
            // On a cache miss this loads the profile, owner groups and basic record, so
            // constructing an instance for an uncached person already runs several queries.
            CretaePersonGMS(PersonID);
            // The flag sits on the shared object, so the last instance to set it decides for all
            // sharers whether the finalizer drops the cache entry once the reference count reaches
            // zero.
            m_PersonGMS.m_ReleaseAfterComplete = nocache;
        }
        /// <summary>
        /// Defaults nocache to false, so the entry outlives this instance and is only evicted later
        /// by ReleaseUnuseGMS or an explicit ExpriedCurrentGMS.
        /// </summary>
        public WGMSRecord(DATABASETYPE type, int groupid, int PersonID)
            : this(type, groupid, PersonID, false) {
        }
        /// <summary>
        /// The finalizer runs on the garbage collector's thread. It gives back this instance's
        /// reference and, when the shared object was marked for release and no references remain,
        /// drops the cache entry keyed by the current database type and that object's person id.
        /// </summary>
        ~WGMSRecord() {
            if (m_PersonGMS != null) {
                m_PersonGMS.m_RefCount--;
                if (m_PersonGMS.m_ReleaseAfterComplete) {
                    if (m_PersonGMS.m_RefCount <= 0) {
                        RemoveGMSCache(m_PersonGMS.m_PersonID);
                    }
                }
            }
            // References are cleared only after the cache handling above, since RemoveGMSCache
            // still needs m_PersonGMS.m_PersonID.
            m_PersonGMS = null;
            m_PersonCode = null;
            m_ErrorMessage = null;
            m_CurrentModuleInfo = null;
            m_CurrentExamInfo = null;
            m_CurrentTreatment = null;
            m_ModuleAccessRights = null;
            m_CurrentProject = null;
            m_OnlineUserList = null; ;
            m_ProcessHandle = null;
        }
        /// <summary>
        /// Fetches the column template for a table through a BzObject with its own ProcessHandle,
        /// since this runs during static initialization with no instance available.
        /// </summary>
        private static FormDataList BuildObjectTemplate(string tablename) {
            BzObject objs = new BzObject(new ProcessHandle());
            FormDataList tmplist = objs.GetObjectTemplate(tablename);
            // For UserProfile, five extra names are appended to the template, so that editing any
            // of them through SetBaseInfo or UpdatePageEditItem also sets m_NeedUpdateUserProfile
            // even when the table's template does not list them.
            if (tablename == "UserProfile") {
                FormDataList NewQueryTable = new FormDataList();
                NewQueryTable.AppendArray(tmplist);
                NewQueryTable.AddItem("姓名", "");
                NewQueryTable.AddItem("学籍号", "");
                NewQueryTable.AddItem("学号", "");
                NewQueryTable.AddItem("DepartmentID", 0);
                NewQueryTable.AddItem("LibraryID", 0);
                return NewQueryTable;
            }
            return tmplist;
        }
        /// <summary>
        /// Reads the shared BasicInfo flag that SetBaseInfo sets; UpdatePageEditItem does not set
        /// it.
        /// </summary>
        public bool IsNeedUpdateBaseData() {
            return m_PersonGMS.m_BasicInfo.m_NeedSave;
        }
        /// <summary>
        /// Set once by CheckProfileUpdate when an edited name matches the UserProfile template;
        /// nothing in this class clears it.
        /// </summary>
        public bool IsNeedUpdateUserProfile() {
            return m_PersonGMS.m_NeedUpdateUserProfile;
        }
        public bool IsNeedUpdateProfileAddition() {
            return m_PersonGMS.m_NeedUpdateProfileAddition;
        }
        /// <summary>
        /// Every query and update in this class targets this table; the "V"/"P" cache-key prefix
        /// follows the same DATABASETYPE test, so verification and master copies of one person are
        /// cached apart.
        /// </summary>
        public string GMSDatabaseName {
            get {
                if (m_DataBaseType == DATABASETYPE.DATAVERIFICATION) {
                    return "XML文档复录";
                }
                else {
                    return "XMLMasterTable";
                }
            }
        }
        public void SetGroupID(int groupid) {
            // Changes only the group used by later calls; the attached person data, DisplayGroupID
            // and the loaded owner list stay as they are.
            m_GroupID = groupid;
        }
        /// <summary>
        /// Re-creates the handle and attaches a blank, uncached person-0 object, releasing the
        /// previous reference first inside CretaePersonGMS; no database work happens.
        /// </summary>
        public void Initialize() {
            m_ProcessHandle = new ProcessHandle();
            m_OnlineUserList = ActiveUserList.m_Application;

            m_CurrentProject = new ProjectProfile();
            m_PersonCode = null;
            CretaePersonGMS(0);
            m_PersonGMS.m_ReleaseAfterComplete = false;
        }

        public void Init() {
            // Acts on the shared PersonGMS, so its effect reaches every instance attached to the
            // same cache entry, not only this one.
            m_PersonGMS.Init();
            m_PersonCode = null;
        }
        /// <summary>
        /// Resolves this instance's group, rebuilds the owner list for it, and then loads the basic
        /// record with the same group; LoadCurrentPersonGMS calls this as the last step of a cache
        /// miss.
        /// </summary>
        public void BuilderPersonOwnerGroupNameList() {
            GroupProfile pUserGroup = m_OnlineUserList.GetGroupProfile(m_GroupID);
            BuilderPersonOwnerGroupNameList(pUserGroup);
            LoadWGMSRecordBasic(pUserGroup);
        }

        /// <summary>
        /// Called only from CretaePersonGMS on a cache miss. It assigns a fresh PersonGMS before
        /// querying, replacing the object created just before the call; for ids below 1 it returns
        /// with that empty object.
        /// </summary>
        private void LoadCurrentPersonGMS(int PersonID) {
            m_PersonGMS = new PersonGMS(PersonID);
            if (PersonID < 1) {
                return;
            }

            // Only enabled profiles (Disable=0) are read; when none matches, the object keeps just
            // its person id, and neither PrimaryGroupID nor the basic record is loaded.
            String str = "SELECT fullname,PersonalID ,LibraryID FROM UserProfile WITH(NOLOCK) where Disable=0 AND recordid=" + PersonID.ToString();
            BzObject objs = new BzObject(m_ProcessHandle);
            objs.OpenQuery(str, 0);
            if (objs.EOF) {
                objs.CloseQuery();
                return;
            }
            UpdateCurrentPersonGMS(objs);

            // LibraryID is read before CloseQuery because the row is no longer available after it.
            PrimaryGroupID = objs.ValueInt("LibraryID");
            objs.CloseQuery();
            // Runs after the profile fields are set, so the owner-group query and the basic-record
            // load see the person id already in place.
            BuilderPersonOwnerGroupNameList();
        }
        /// <summary>
        /// Values from the row only overwrite the shared name and identity card when non-empty. If
        /// PersonalID is empty and the row has a 身份证号 column, that column is used instead; for
        /// example an empty PersonalID with 身份证号 "X" sets IdentityCard to "X".
        /// </summary>
        public void UpdateCurrentPersonGMS(BzObject ProfileRS) {
            String strConvert = ProfileRS.ValueString("fullname");
            if (strConvert.Length > 0) {
                PersonName = strConvert;
            }
            strConvert = ProfileRS.ValueString("PersonalID");
            if (strConvert.Length == 0 && ProfileRS.ItemExist("身份证号")) {
                strConvert = ProfileRS.ValueString("身份证号");
            }
            if (strConvert.Length > 0) {
                IdentityCard = strConvert;
            }
        }
        public void BuilderPersonOwnerGroupNameList(GroupProfile pUserGroup) {
            // The list is cleared before querying, so after an error it holds only the groups read
            // before the failure, or none.
            RecordOwnerList.Clear();

            BzObject objs = new BzObject(m_ProcessHandle);
            try {
                StringBuilder sb = new StringBuilder();
                sb.Append("SELECT RECORDID, Library as 名称 FROM LibraryProfile WITH(NOLOCK) WHERE RecordID IN (");
                // The IN list is produced by PageDataSet.GetPersonAllGroupQueryString from the
                // group and PersonID, so the result depends on the person already being attached.
                sb.Append(PageDataSet.GetPersonAllGroupQueryString(pUserGroup.m_GroupID, PersonID));
                sb.Append(")");

                objs.OpenQuery(sb.ToString(), 0);
                while (!objs.EOF) {
                    // Each group becomes a DocumentsObject with CONTENTFORMAT.INVALID, carrying
                    // only its display name and record id.
                    DocumentsObject pDocument = new DocumentsObject(CONTENTFORMAT.INVALID, objs.ItemString("名称"), objs.ValueInt("RecordID"));
                    RecordOwnerList.Add(pDocument);
                    objs.MoveNext();
                }
            }
            catch (Exception err) {
                // Errors are logged and swallowed; the finally block still closes the query.
                DataProcessorsBase.DumpError(err, System.Reflection.MethodBase.GetCurrentMethod(), m_ProcessHandle);
            }
            finally {
                objs.CloseQuery();
            }
        }

        #region gms管理函数
        /// <summary>
        /// Zeroes the shared count regardless of how many instances hold the object and drops the
        /// cache entry. Instances already holding it keep using the detached object, while the next
        /// attach for this person loads a fresh copy from the database.
        /// </summary>
        public void ExpriedCurrentGMS() {
            if (m_PersonGMS != null) {
                m_PersonGMS.m_RefCount = 0;
                RemoveGMSCache(m_PersonGMS.m_PersonID);
            }
        }
        public void RemoveGMSCache(int PersonID) {
            lock (m_PersonGMSList) {
                // Same key format as CretaePersonGMS: person 42 gives "V42" in verification mode
                // and "P42" otherwise.
                String key = (m_DataBaseType == DATABASETYPE.DATAVERIFICATION ? "V" : "P") + PersonID.ToString();
                m_PersonGMSList.Remove(key);
            }
        }
        /// <summary>
        /// Attaches this instance to the person's shared data and is the only place that raises
        /// m_RefCount. The previous object's count is lowered first, so setting the same PersonID
        /// again leaves the count unchanged and only refreshes m_LastAccess.
        /// </summary>
        private void CretaePersonGMS(int PersonID) {
            if (m_PersonGMS != null) {
                m_PersonGMS.m_RefCount--;
            }
            // Person 0 gets a private blank object that never enters the cache; this path skips
            // the DisplayGroupID and m_LastAccess updates done at the end.
            if (PersonID == 0) {
                m_PersonGMS = new PersonGMS(0);
                m_PersonGMS.m_RefCount++;
                return;
            }

            String key = (m_DataBaseType == DATABASETYPE.DATAVERIFICATION ? "V" : "P") + PersonID.ToString();
            lock (m_PersonGMSList) {
                // A missing key is treated as null by the check that follows.
                m_PersonGMS = m_PersonGMSList[key];
            }
            if (m_PersonGMS == null) {
                m_PersonGMS = new PersonGMS(PersonID);
                // Loading runs outside the lock, so two threads can miss at the same time and both
                // load; the second lock below keeps whichever object reached the cache first and
                // discards the other.
                LoadCurrentPersonGMS(PersonID);
                lock (m_PersonGMSList) {
                    PersonGMS pCached = m_PersonGMSList[key];
                    if (pCached != null) {
                        m_PersonGMS = pCached;
                    }
                    else {
                        m_PersonGMSList.Add(m_PersonGMS, key);
                    }
                }
            }
            // Runs for both cache hits and misses, so every non-zero attach resets the display
            // group to this instance's group.
            DisplayGroupID = m_GroupID;
            m_PersonGMS.m_RefCount++;
            // ReleaseUnuseGMS compares this stamp with a one-minute cutoff, so an entry touched
            // less than a minute ago survives even at zero references.
            m_PersonGMS.m_LastAccess = System.DateTime.Now;
        }

        public void Reset() {
            m_ProcessHandle.Reset();
        }

        public bool NeedUpdateAccessRights {
            get { return m_PersonGMS.m_NeedUpdateAccessRights; }
            set { m_PersonGMS.m_NeedUpdateAccessRights = value; }
        }
        public String PersonName {
            get { return m_PersonGMS.m_PersonName; }
            set { m_PersonGMS.m_PersonName = value; }
        }

        /// <summary>
        /// Assigning PersonID detaches from the current person and attaches to another cache entry,
        /// loading it if needed. For example, setting 7 in master mode lowers the old count, then
        /// looks up or loads "P7".
        /// </summary>
        public int PersonID {
            get {
                return m_PersonGMS.m_PersonID;
            }
            set {
                CretaePersonGMS(value);
            }
        }
        /// <summary>
        /// The RecordID of the BasicInfo section, i.e. the master-table row with ModuleID 0 that
        /// holds the basic XML; SaveWGMSRecordBasic updates this row.
        /// </summary>
        public int BasicRecordID {
            get {
                return BasicInfo.RecordID;
            }
            set {
                BasicInfo.RecordID = value;
            }
        }
        /// <summary>
        /// Per-instance value, unlike the person properties around it that read through
        /// m_PersonGMS.
        /// </summary>
        public int DisplayGroupID {
            get { return m_DisplayGroupID; }
            set { m_DisplayGroupID = value; }
        }
        public int PrimaryGroupID {
            get { return m_PersonGMS.m_PrimaryGroupID; }
            set { m_PersonGMS.m_PrimaryGroupID = value; }
        }
        public String IdentityCard {
            get {
                return m_PersonGMS.m_IdentityCard;
            }
            set {
                m_PersonGMS.m_IdentityCard = value;
            }
        }

        /// <summary>
        /// Holds sys_ keyed flags and times per module id (visibility, lock, created, update,
        /// executed). It is persisted in the ModuleState column of the basic row, separately from
        /// XMLText.
        /// </summary>
        public FormDataList ModuleState {
            get { return m_PersonGMS.m_ModuleState; }
        }
        public WGMSRecordSection BasicInfo {
            get { return m_PersonGMS.m_BasicInfo; }
        }
        public FormDataList UserProfile {
            get { return m_PersonGMS.m_UserProfile; }
        }
        public WGMSRecordSectionList ExamInfo {
            get { return m_PersonGMS.m_ExamInfo; }
        }
        public WGMSRecordSectionList Treatment {
            get { return m_PersonGMS.m_Treatment; }
        } 
        //存储其他所有表的信息
        public WGMSRecordSectionList OthersInfo {
            get { return m_PersonGMS.m_OthersInfo; }
        }
        public DocumentsObjectList RecordOwnerList {
            get { return m_PersonGMS.m_RecordOwnerList; }
        }
        /// <summary>
        /// Overwrites or adds the value in the shared BasicInfo and marks it for saving. The name
        /// is lowercased before being checked against the profile templates, which may also set the
        /// profile update flags.
        /// </summary>
        public void SetBaseInfo(string theKey, Object result) {
            BasicInfo.AddItem(theKey, result);
            BasicInfo.m_NeedSave = true;
            
            CheckProfileUpdate(theKey.ToLower());
        }

        /// <summary>
        /// Releases the unuse GMS.
        /// </summary>
        static public void ReleaseUnuseGMS() {
            // Evicts entries that have no references and were last accessed more than one minute
            // ago, and also removes null slots. For example, an entry at count 0 last touched 90
            // seconds ago is removed, one touched 30 seconds ago is kept, and one with count 2 is
            // kept whatever its age; a negative count also counts as in use.
            try {
                System.DateTime LastAccess = System.DateTime.Now.AddMinutes(-1);
                lock (m_PersonGMSList) {
                    // Walks from the end so RemoveAt does not shift entries that have not yet been
                    // visited.
                    for (int i = m_PersonGMSList.Count - 1; i >= 0; i--) {
                        PersonGMS pGMS = m_PersonGMSList[i];
                        if (pGMS != null) {
                            if (pGMS.m_RefCount != 0) {
                                continue;
                            }
                            if (pGMS.m_LastAccess >= LastAccess) {
                                continue;
                            }
                        }

                        m_PersonGMSList.RemoveAt(i);
                    }
                }
            }
            catch (Exception err) {
                // Being static, this method has no instance handle, so errors are reported through
                // the application's default handle.
                DataProcessorsBase.DumpError(err, System.Reflection.MethodBase.GetCurrentMethod(), ActiveUserList.m_Application.GetDefaultProcessHandle());
            }
        }

        /// <summary>
        /// Builds an HTML diagnostic table of the cache with person id, name, reference count and
        /// last access. Names are HTML-encoded, and a null entry is shown as one cell spanning all
        /// four columns.
        /// </summary>
        static public string ShowCurrentPersonGMSList() {
            StringBuilder sb = new StringBuilder("");
            sb.Append("<table border=\"1\" bordercolor=\"#CDCDCD\" cellpadding=\"0\" width=\"98%\">\n");
            sb.Append("<tr>\n");
            sb.Append("<th>\n");
            sb.Append("病人记录号");
            sb.Append("</th>\n");
            sb.Append("<th>\n");
            sb.Append("病人fullname");
            sb.Append("</th>\n");
            sb.Append("<th>\n");
            sb.Append("引用计数");
            sb.Append("</th>\n");
            sb.Append("<th>\n");
            sb.Append("最后访问时间");
            sb.Append("</th>\n");
            sb.Append("</tr>\n");

            foreach (PersonGMS pGMS in m_PersonGMSList.AllValues) {
                sb.Append("<tr>\n");
                if (pGMS == null) {
                    sb.Append("<td align='center' colspan=4>\n");
                    sb.Append("Error Object");
                    sb.Append("</td>\n");
                }
                else {
                    sb.Append("<td align='center'>\n");
                    sb.Append(pGMS.m_PersonID.ToString());
                    sb.Append("</td>\n");
                    sb.Append("<td align='center'>\n");
                    sb.Append(HttpUtility.HtmlEncode(pGMS.m_PersonName));
                    sb.Append("</td>\n");
                    sb.Append("<td align='center'>\n");
                    sb.Append(pGMS.m_RefCount);
                    sb.Append("</td>\n");
                    sb.Append("<td align='center'>\n");
                    sb.Append(pGMS.m_LastAccess);
                    sb.Append("</td>\n");
                }
                sb.Append("</tr>\n");
            }
            sb.Append("</table>\n");

            return sb.ToString();
        }

        #endregion

        #region XML处理
        //Write subTree to XML
        public void ToXML(FormDataList itemlist, InputItemBaseList Dictionary, XmlTextWriter myXmlWriter, bool chechtype) {
            // Writes each item of the list as an element named by its lowercased name. Disabled
            // items, control-type items and names found neither in the dictionary nor starting
            // with sys_ are left out.
            try {
                InputControl pCtrlItem;
                WGMSRecordSectionList modulelist;
                int WrittenCount = 0;
                foreach (FormData abase in itemlist.Values) {
                    if (abase.Disable) {
                        continue;
                    }
                    string key = abase.Name.ToLower();
                    if (!Dictionary.ItemExist(key) && !key.StartsWith("sys_")) {
                        continue;
                    }

                    // The value is trimmed text, so whitespace around stored values does not reach
                    // the XML.
                    String val = abase.Val.ToString().Trim();
                    if (abase.Type == FormDataType.__CTRL ||
                        abase.Type == FormDataType.__CTRL1) {
                        continue;
                    }
                    modulelist = null;
                    pCtrlItem = null;
                    // The id is cut from the key after its fixed 14-character "sys_submodule_"
                    // prefix. For example, "sys_submodule_25_blood" gives object id 25 and element
                    // name "blood", and OthersInfo supplies the sections stored under this list's
                    // RecordID for object 25.
                    if (key.StartsWith("sys_submodule_")) {
                        int idx = key.IndexOf("_", 14);
                        if (idx > 0) {
                            string objectid = key.Substring(14, idx - 14);
                            modulelist = OthersInfo.GetRecordSets(itemlist.RecordID, WebPageLib.ConvertToInt32(objectid));
                            key = key.Substring(idx + 1);
                        }
                    }
                    else {
                        pCtrlItem = (InputControl)Dictionary[key];
                    }
                    // Type checking applies only to dictionary controls and not to sub-module
                    // lists. Every call made within this class passes false, so these checks are
                    // skipped for them.
                    if (chechtype && pCtrlItem != null && modulelist == null) {
                        // With checking on, an empty date value is logged and not written.
                        if (pCtrlItem.m_DataType == (short)BZ_OBJECT_DATATYPE.DATETIME) {    //DateTime
                            if (val.Length == 0) {
                                DataProcessorsBase.PrintError("ToXML", "0.0.0.0", "Error Data value({0}) for data Type:{1}, name:{2}", val, pCtrlItem.m_DataType, key);
                                continue;
                            }
                        }
                        else if (pCtrlItem.m_DataType < (short)BZ_OBJECT_DATATYPE.MONEY) { //数字类型
                            if (WebPageLib.ConvertToFloat(val) == 0) {
                                DataProcessorsBase.PrintError("ToXML", "0.0.0.0", "Error Data value({0}) for data Type:{1}, name:{2}", val, pCtrlItem.m_DataType, key);
                                continue;
                            }
                        }
                    }
                    if (modulelist != null) {
                        // Each child section becomes an element carrying its RecordID, ModuleName,
                        // ModuleID, CreateTime and ParentItemID attributes, followed by its own
                        // items written with checking off. The element-level FromXML reads these
                        // attributes back through GetModuleAttributes.
                        for (int iIndex = 0; iIndex < modulelist.Count; iIndex++) {
                            WGMSRecordSection pModuleData = modulelist[iIndex];
                            myXmlWriter.WriteStartElement(key);
                            myXmlWriter.WriteAttributeString("RecordID", pModuleData.RecordID.ToString());
                            myXmlWriter.WriteAttributeString("ModuleName", pModuleData.m_Name);
                            myXmlWriter.WriteAttributeString("ModuleID", pModuleData.m_ModuleID.ToString());
                            myXmlWriter.WriteAttributeString("CreateTime", pModuleData.m_CreateTime.ToString());
                            myXmlWriter.WriteAttributeString("ParentItemID", pModuleData.m_ParentItemID.ToString());
                            ToXML(pModuleData, Dictionary, myXmlWriter, false);
                            myXmlWriter.WriteEndElement();
                        }
                    }
                    else {
                        // Under a key ending in 子模块, a value longer than 40 characters that
                        // contains "0:00:00" is dropped; for example, a 45-character value
                        // containing that text is not written.
                        if (key.EndsWith("子模块") && val.Length > 40 && val.IndexOf("0:00:00") >= 0) {
                            continue;
                        }

                        myXmlWriter.WriteStartElement(key);
                        // Stored attributes must be written before WriteString, because
                        // XmlTextWriter does not accept attributes after element content.
                        if (abase.Attributes != null) {
                            for (int n = 0; n < abase.Attributes.Count; n++) {
                                DataPair apair = abase.Attributes[n];
                                myXmlWriter.WriteAttributeString(apair.Key, apair.Value);
                            }
                        }
                        myXmlWriter.WriteString(val);
                        myXmlWriter.WriteEndElement();
                    }

                    WrittenCount++;
                }
            }
            catch (Exception err) {
                // A failure leaves whatever was already written in the writer; the caller's outer
                // elements are still closed by the caller.
                m_ErrorMessage += err.Message;
                DataProcessorsBase.DumpError(err, System.Reflection.MethodBase.GetCurrentMethod(), m_ProcessHandle);
            }
        }
        //Convert Module To XML text
        public String ToXML() {
            // Serializes the whole record with the application's global dictionary instead of a
            // group dictionary.
            return ToXML(m_OnlineUserList.m_GlobalItemDictionary);
        }
        /// <summary>
        /// Wraps a single section in an element named tagname carrying RecordID and PersonID.
        /// SaveWGMSRecordModule stores this as a module row's XMLText with the module name as tag,
        /// and it returns "" on error.
        /// </summary>
        public String ToXML(FormDataList itemlist, InputItemBaseList Dictionary, string tagname) {
            try {
                StringWriter myWriter = new StringWriter();
                XmlTextWriter myXmlWriter = new XmlTextWriter(myWriter);
                myXmlWriter.Formatting = Formatting.Indented;
                myXmlWriter.Indentation = 2;

                //write <root>
                myXmlWriter.WriteStartElement(tagname);
                myXmlWriter.WriteAttributeString("RecordID", itemlist.RecordID.ToString());
                myXmlWriter.WriteAttributeString("PersonID", PersonID.ToString());
                ToXML(itemlist, Dictionary, myXmlWriter, false);

                //write </root>
                myXmlWriter.WriteEndElement();
                return myWriter.ToString();
            }
            catch (Exception err) {
                m_ErrorMessage += err.Message;
                DataProcessorsBase.DumpError(err, System.Reflection.MethodBase.GetCurrentMethod(), m_ProcessHandle);
                return "";
            }
        }
        //Convert Basic INfo To XML text
        public String BasicInfoToXML(ItemDictionary Dictionary) {
            try {
                StringWriter myWriter = new StringWriter();
                XmlTextWriter myXmlWriter = new XmlTextWriter(myWriter);
                myXmlWriter.Formatting = Formatting.Indented;
                myXmlWriter.Indentation = 2;

                //write <root>
                myXmlWriter.WriteStartElement("WGMSRecord");
                myXmlWriter.WriteAttributeString("PersonID", PersonID.ToString());

                myXmlWriter.WriteStartElement("BASICINFO");
                ToXML(BasicInfo, Dictionary, myXmlWriter, false);
                myXmlWriter.WriteEndElement();

                //write </root>
                myXmlWriter.Close();
                return myWriter.ToString();
            }
            catch (Exception err) {
                m_ErrorMessage += err.Message;
                DataProcessorsBase.DumpError(err, System.Reflection.MethodBase.GetCurrentMethod(), m_ProcessHandle);
                return "";
            }
        }
        //Convert Whole Module To XML text
        public String ToXML(ItemDictionary Dictionary) {
            try {
                StringWriter myWriter = new StringWriter();
                XmlTextWriter myXmlWriter = new XmlTextWriter(myWriter);
                myXmlWriter.Formatting = Formatting.Indented;
                myXmlWriter.Indentation = 2;

                //write <root>
                myXmlWriter.WriteStartElement("WGMSRecord");
                myXmlWriter.WriteAttributeString("PersonID", PersonID.ToString());

                UserProfile.ToXML(null, myXmlWriter, "USERPROFILE", false, true);
                myXmlWriter.WriteStartElement("BASICINFO");
                ToXML(BasicInfo, Dictionary, myXmlWriter, false);
                myXmlWriter.WriteEndElement();

                myXmlWriter.WriteStartElement("EXAMINFO");
                for (int i = 0; i < ExamInfo.Count; i++) {
                    WGMSRecordSection Module = ExamInfo[i];
                    myXmlWriter.WriteStartElement(Module.m_Name);
                    myXmlWriter.WriteAttributeString("RecordID", Module.RecordID.ToString());
                    myXmlWriter.WriteAttributeString("ModuleID", Module.m_ModuleID.ToString());
                    myXmlWriter.WriteAttributeString("CreateTime", Module.m_CreateTime.ToString());
                    ToXML(Module, Dictionary, myXmlWriter, false);
                    myXmlWriter.WriteEndElement();
                }
                myXmlWriter.WriteEndElement();  //ExamInfo

                myXmlWriter.WriteStartElement("TREATMENT");
                for (int i = 0; i < Treatment.Count; i++) {
                    WGMSRecordSection Module = Treatment[i];

                    // Treatment sections with no name are skipped, since an element cannot be
                    // written without a name; exam sections get no such check.
                    if (Module == null || Module.m_Name == null || Module.m_Name.Length < 1) {
                        continue;
                    }
                    myXmlWriter.WriteStartElement(Module.m_Name);
                    myXmlWriter.WriteAttributeString("RecordID", Module.RecordID.ToString());
                    myXmlWriter.WriteAttributeString("ModuleID", Module.m_ModuleID.ToString());
                    myXmlWriter.WriteAttributeString("CreateTime", Module.m_CreateTime.ToString());
                    ToXML(Module, Dictionary, myXmlWriter, false);
                    myXmlWriter.WriteEndElement();
                }
                myXmlWriter.WriteEndElement(); // Treatment

                //write </root>
                myXmlWriter.Close();

                return myWriter.ToString();
            }
            catch (Exception err) {
                m_ErrorMessage += err.Message;
                DataProcessorsBase.DumpError(err, System.Reflection.MethodBase.GetCurrentMethod(), m_ProcessHandle);
                return "";
            }
        }

        //FromXML

        //第一种情况为一般类型数据
        // 例如:
        // <reecordid>12345<recordid>           ---- 表示登记记录号
        // <StudyID>12345<StudyID>              ---- 表示系统的病种号
        // <姓名>张三</姓名>                      ---- 表示病人的姓名

        //第二种情况为一般类型数据
        // 例如:
        // <模块名称><recordid>12345</recordid><moduleid>12</moduleid><createtime>2004-03-08T12:34:56</createtime>
        //   <模块数据项>A项数据</模块数据项>.....<模块数据项>.....</模块数据项>
        // </模块名称>
        // <个人档案 recordid="12345">
        //   <个人档案号>xxxx</个人档案号>
        //   <姓名>张三</姓名>
        // </个人档案>
        //
        // 对第二种情况: 每个模块必须有唯一的名称
        //   <recordid>是型子模块的编号
        //   <moduleid>是型子模块的号码
        //   <createtime>是型子模块数据的产生时间
        // 
        // 可以为attribute形式:
        // <个人档案 recordid="12345">

        public bool FromXML(GroupProfile pUserGroup, FormDataList itemlist, XmlNode root, InputItemBaseList Dictionary) {
            // Parses one element into itemlist. An element with children is walked child by child;
            // an element without children has its attributes read as items. It returns false for a
            // null node or one with no attribute collection, and otherwise true unless an
            // exception occurs.
            try {
                if (root == null || root.Attributes == null) {
                    return false;
                }
                GMSModule aGMSModule = null;
                InputControl pCtrlItem;
                if (root.HasChildNodes) {
                    foreach (XmlAttribute attr in root.Attributes) {
                        string key = attr.Name.ToLower();
                        string val = attr.Value;
                        // A recordid attribute fills itemlist.RecordID only while it is still 0
                        // and the value is positive, so an id the caller already set, for example
                        // through GetModuleAttributes, takes precedence.
                        if (key == "recordid") {
                            int ModuleRecordID = FormDataList.ConvertInt(val);
                            if (ModuleRecordID > 0 && itemlist.RecordID == 0) {
                                itemlist.RecordID = ModuleRecordID;
                            }
                        }
                    }
                    XmlNode node = root.FirstChild;
                    while (node != null) {
                        FormData pData = null;
                        string key = node.Name.ToLower();
                        string val = node.InnerText;
                        // A child <recordid> follows the same rule as the attribute and is not
                        // stored as an item.
                        if (key == "recordid") {
                            int RecordID = FormDataList.ConvertInt(val);
                            if (RecordID > 0 && itemlist.RecordID == 0) {
                                itemlist.RecordID = RecordID;
                            }
                            node = node.NextSibling;
                        }
                        else if (key.StartsWith("sys_visible_")) {
                            pData = new FormData(key, FormDataType.__BOOL, FormDataList.ConvertToBool(val));
                            ModuleState.AddItem(pData);

                            node = node.NextSibling;
                        }
                        else if (key.StartsWith("sys_")) {
                            m_OldStyleData = true;
                            pData = new FormData(key, FormDataType.__DATE, FormDataList.ConvertDateTime(val));
                            ModuleState.AddItem(pData);

                            node = node.NextSibling;
                        }
                        else {
                            // The given dictionary is tried first and the global item dictionary
                            // second; a name found in neither produces no item and is only
                            // examined further when it carries attributes.
                            pCtrlItem = Dictionary[key];
                            if (pCtrlItem == null) {
                                pCtrlItem = m_OnlineUserList.m_GlobalItemDictionary[key];
                            }
                            if (pCtrlItem != null) {
                                pData = FormDataList.CreateItem(pCtrlItem.m_DataType, key, val);
                                itemlist.AddItem(pData);
                            }
                            // A child without attributes is a plain value and needs nothing more.
                            if (node.Attributes.Count <= 0) {
                                node = node.NextSibling;
                                continue;
                            }

                            //Module Control;
                            WGMSRecordSection ModuleItemList = new WGMSRecordSection();
                            ModuleItemList.m_Name = key;
                            ModuleItemList.m_ParentItem = itemlist;
                            GetModuleAttributes(ModuleItemList, node);
                            // Without parentname or moduleid the attributes belong to the item
                            // itself. For example, <weight unit="kg">60</weight> becomes item
                            // weight carrying a unit attribute.
                            if (ModuleItemList.m_ParentName == null && ModuleItemList.m_ModuleID == 0) {
                                if (pData != null) {
                                    GetFormDataAttributes(pData, node);
                                }

                                node = node.NextSibling;
                                continue;
                            }

                            // The item's text is blanked because InnerText of an element with
                            // children is the concatenation of all descendant text, which would
                            // otherwise become the item's value.
                            if (pData != null) {
                                pData.Val = "";
                            }
                            FromXML(pUserGroup, ModuleItemList, node, Dictionary);
                            // Each id and time is taken from the attributes first and, failing
                            // that, from child items of the same name; the parent item id finally
                            // falls back to the matching control's record id.
                            if (ModuleItemList.RecordID == 0) {
                                ModuleItemList.RecordID = ModuleItemList.ValueInt("RecordID");
                            }
                            if (ModuleItemList.m_ModuleID == 0) {
                                ModuleItemList.m_ModuleID = ModuleItemList.ValueInt("ModuleID");
                            }
                            if (ModuleItemList.ParentRecordID == 0) {
                                ModuleItemList.ParentRecordID = ModuleItemList.ValueInt("ParentRecordID");
                            }
                            if (ModuleItemList.m_ParentItemID == 0) {
                                ModuleItemList.m_ParentItemID = ModuleItemList.ValueInt("ParentItemID");
                            }
                            if (ModuleItemList.m_ParentItemID == 0 && pCtrlItem != null) {
                                ModuleItemList.m_ParentItemID = pCtrlItem.m_RecordID;
                            }
                            if (ModuleItemList.m_CreateTime == FormDataList.INVALIDDATETIME) {
                                ModuleItemList.m_CreateTime = ModuleItemList.ValueDateTime("CreateTime");
                            }

                            // When the module found by name in the group's control list has an id
                            // of at least 1, that id replaces whatever the XML gave; otherwise the
                            // section is dropped.
                            GMSModuleCollection theModuleCollection = m_OnlineUserList.GetGroupControlList(pUserGroup);
                            if (theModuleCollection != null) {
                                aGMSModule = theModuleCollection[ModuleItemList.m_Name];
                            }
                            if (aGMSModule != null) {
                                ModuleItemList.m_ModuleID = aGMSModule.m_ModuleID;
                            }

                            if (aGMSModule == null || aGMSModule.m_ModuleID < 1) {
                                node = node.NextSibling;
                                continue;
                            }

                            // Saved sections are keyed by record id, and unsaved ones by name and
                            // create time, e.g. "blood_" followed by the create time string.
                            if (ModuleItemList.RecordID > 0) {
                                OthersInfo.Add(ModuleItemList.RecordID.ToString(), ModuleItemList);
                            }
                            else {
                                OthersInfo.Add(ModuleItemList.m_Name + "_" + ModuleItemList.m_CreateTime.ToString(), ModuleItemList);
                            }
                            node = node.NextSibling;
                        }
                    }
                }
                else {
                    // For a childless element, only recordid, sys_ and dictionary attributes are
                    // read. Here every sys_ attribute, including sys_visible_, is stored as a
                    // date, and there is no fallback to the global dictionary.
                    foreach (XmlAttribute attr in root.Attributes) {
                        string key = attr.Name.ToLower();
                        string val = attr.Value;
                        if (key == "recordid") {
                            int ModuleRecordID = FormDataList.ConvertInt(val);
                            if (ModuleRecordID > 0 && itemlist.RecordID == 0) {
                                itemlist.RecordID = ModuleRecordID;
                            }
                        }
                        else if (key.StartsWith("sys_")) {
                            FormData pData = new FormData(key, FormDataType.__DATE, FormDataList.ConvertDateTime(val));
                            ModuleState.AddItem(pData);
                        }
                        else {
                            pCtrlItem = Dictionary[key];
                            if (pCtrlItem != null) {
                                FormData pData = FormDataList.CreateItem(pCtrlItem.m_DataType, key, val);
                                itemlist.AddItem(pData);
                            }
                        }
                    }
                }

                // The final record id is also stored as a "recordid" item, so it travels with the
                // list's data.
                FormData pData1 = new FormData("recordid", FormDataType.__INT, itemlist.RecordID);
                itemlist.AddItem(pData1);
            }
            catch (Exception err) {
                DataProcessorsBase.DumpError(err, System.Reflection.MethodBase.GetCurrentMethod(), m_ProcessHandle);
                return false;
            }
            return true;
        }
        /// <summary>
        /// Accepts three shapes. A document whose first node has no children is handed to the edit
        /// object's own FromXML. A root whose first child is basicinfo is the whole-record layout,
        /// parsed into this record and then copied into the edit object. Anything else is parsed as
        /// a single module element.
        /// </summary>
        public bool FromXML(GroupProfile pUserGroup, PageDataSet EditObject, string xmltext, ItemDictionary Dictionary) {
            if (xmltext == null || xmltext.Length == 0) {
                return false;
            }
            try {
                XmlDocument xmldoc = new XmlDocument();
                xmldoc.LoadXml(xmltext);
                if (!xmldoc.FirstChild.HasChildNodes) {
                    return EditObject.FromXML(xmldoc.FirstChild, Dictionary);
                }
                if (xmldoc.DocumentElement.ChildNodes.Count == 0) {
                    return false;
                }
                if (xmldoc.DocumentElement.ChildNodes[0].Name.ToLower() == "basicinfo") {
                    // This parse goes through the shared BasicInfo and section lists, so loading
                    // one module from whole-record text also replaces data seen by every instance
                    // on this person.
                    FromXML(pUserGroup, xmldoc.DocumentElement.ChildNodes, Dictionary);
                    int ItemCount;
                    GetPageEditItem(EditObject, out ItemCount);
                    return true;
                }
                // xmldoc.FirstChild is passed as the module element, so its own attributes and
                // children are read by the element-level overload.
                return FromXML(pUserGroup, EditObject, xmldoc.FirstChild, Dictionary);
            }
            catch (Exception err) {
                m_ErrorMessage += err.Message;
                DataProcessorsBase.DumpError(err, System.Reflection.MethodBase.GetCurrentMethod(), m_ProcessHandle);
            }
            return false;
        }
        public bool FromXML(GroupProfile pUserGroup, string xmltext) {
            // GetDictionary ignores the group, so this always parses with the global item
            // dictionary.
            return FromXML(pUserGroup, xmltext, GetDictionary(pUserGroup));
        }

        public void GetFormDataAttributes(FormData item, XmlNode node) {
            item.AddAttributes(node);
        }

        /// <summary>
        /// Attribute names are lowercased, so RecordID and recordid match alike. A createtime that
        /// does not parse appends the message to m_ErrorMessage and leaves m_CreateTime unchanged;
        /// a modulename attribute overrides the name set by the caller.
        /// </summary>
        public void GetModuleAttributes(WGMSRecordSection ModuleData, XmlNode node) {
            foreach (XmlAttribute attr in node.Attributes) {
                string key = attr.Name.ToLower();
                string val = attr.Value;
                if (key == "recordid") {
                    ModuleData.RecordID = WebPageLib.ConvertToInt32(val);
                }
                else if (key == "parentname") {
                    ModuleData.m_ParentName = val;
                }
                else if (key == "moduleid") {
                    ModuleData.m_ModuleID = WebPageLib.ConvertToInt32(val);
                }
                else if (key == "modulename") {
                    ModuleData.m_Name = val;
                }
                else if (key == "createtime") {
                    try {
                        ModuleData.m_CreateTime = DateTime.Parse(val);
                    }
                    catch (Exception err) {
                        m_ErrorMessage += err.Message;
                    }
                }
            }
        }

        public bool FromXML(GroupProfile pUserGroup, string xmltext, ItemDictionary Dictionary) {
            if (xmltext == null || xmltext.Length == 0) {
                return false;
            }
            try {
                XmlDocument xmldoc = new XmlDocument();
                xmldoc.LoadXml(xmltext);
                // Only the root's children are processed, so the root element's own name and
                // attributes are ignored.
                return FromXML(pUserGroup, xmldoc.DocumentElement.ChildNodes, Dictionary);
            }
            catch (Exception err) {
                m_ErrorMessage += err.Message;
                DataProcessorsBase.DumpError(err, System.Reflection.MethodBase.GetCurrentMethod(), m_ProcessHandle);
            }
            return false;
        }

        /// <summary>
        /// Dispatches each top-level element by lowercased name: basicinfo, examinfo, treatment, or
        /// any other name, which is merged into BasicInfo. Results of the nested element parses are
        /// not checked, so it returns true unless an exception reaches this level.
        /// </summary>
        public bool FromXML(GroupProfile pUserGroup, XmlNodeList moduleNodeList, ItemDictionary Dictionary) {
            try {
                GMSModule aGMSModule;

                for (int i = 0; i < moduleNodeList.Count; i++) {
                    XmlNode moduleNode = moduleNodeList[i];
                    string modulename = moduleNode.Name.ToLower();
                    if (modulename == "basicinfo") {
                        FromXML(pUserGroup, BasicInfo, moduleNode, Dictionary);
                        continue;
                    }
                    if (modulename == "examinfo") {
                        for (int j = 0; j < moduleNode.ChildNodes.Count; j++) {
                            XmlNode moduleItemNode = moduleNode.ChildNodes[j];
                            modulename = moduleItemNode.Name.ToLower();

                            // Reassigned on every child, so after the loop it points to the last
                            // exam section parsed, even when that section was not added.
                            m_CurrentExamInfo = new WGMSRecordSection();
                            m_CurrentExamInfo.m_Name = modulename;
                            GetModuleAttributes(m_CurrentExamInfo, moduleItemNode);

                            FromXML(pUserGroup, m_CurrentExamInfo, moduleItemNode, Dictionary);
                            // Attribute values read by GetModuleAttributes win; child items named
                            // RecordID, ModuleID, ParentRecordID, ParentItemID and CreateTime fill
                            // in only the values still unset.
                            if (m_CurrentExamInfo.RecordID == 0) {
                                m_CurrentExamInfo.RecordID = m_CurrentExamInfo.ValueInt("RecordID");
                            }
                            if (m_CurrentExamInfo.m_ModuleID == 0) {
                                m_CurrentExamInfo.m_ModuleID = m_CurrentExamInfo.ValueInt("ModuleID");
                            }
                            if (m_CurrentExamInfo.ParentRecordID == 0) {
                                m_CurrentExamInfo.ParentRecordID = m_CurrentExamInfo.ValueInt("ParentRecordID");
                            }
                            if (m_CurrentExamInfo.m_ParentItemID == 0) {
                                m_CurrentExamInfo.m_ParentItemID = m_CurrentExamInfo.ValueInt("ParentItemID");
                            }
                            if (m_CurrentExamInfo.m_CreateTime == FormDataList.INVALIDDATETIME) {
                                m_CurrentExamInfo.m_CreateTime = m_CurrentExamInfo.ValueDateTime("CreateTime");
                            }

                            // An exam section is kept only when its name resolves to a module
                            // definition with an id of at least 1, and that definition's id
                            // replaces the one from the XML.
                            aGMSModule = m_OnlineUserList.GetModuleDefineInfo(pUserGroup, m_CurrentExamInfo.m_Name);
                            if (aGMSModule != null && aGMSModule.m_ModuleID >= 1) {
                                m_CurrentExamInfo.m_ModuleID = aGMSModule.m_ModuleID;
                                if (m_CurrentExamInfo.RecordID > 0) {
                                    ExamInfo.Add(m_CurrentExamInfo.RecordID.ToString(), m_CurrentExamInfo);
                                }
                                else {
                                    ExamInfo.Add(m_CurrentExamInfo.m_Name + "_" + m_CurrentExamInfo.m_CreateTime.ToString(), m_CurrentExamInfo);
                                }
                            }
                        }
                        continue;
                    }
                    if (modulename == "treatment") {
                        for (int j = 0; j < moduleNode.ChildNodes.Count; j++) {
                            XmlNode moduleItemNode = moduleNode.ChildNodes[j];
                            modulename = moduleItemNode.Name.ToLower();
                            m_CurrentTreatment = new WGMSRecordSection();
                            m_CurrentTreatment.m_Name = modulename;
                            GetModuleAttributes(m_CurrentTreatment, moduleItemNode);
                            FromXML(pUserGroup, m_CurrentTreatment, moduleItemNode, Dictionary);
                            if (m_CurrentTreatment.RecordID == 0) {
                                m_CurrentTreatment.RecordID = m_CurrentTreatment.ValueInt("RecordID");
                            }
                            if (m_CurrentTreatment.m_ModuleID == 0) {
                                m_CurrentTreatment.m_ModuleID = m_CurrentTreatment.ValueInt("ModuleID");
                            }
                            if (m_CurrentTreatment.ParentRecordID == 0) {
                                m_CurrentTreatment.ParentRecordID = m_CurrentTreatment.ValueInt("ParentRecordID");
                            }
                            if (m_CurrentTreatment.m_ParentItemID == 0) {
                                m_CurrentTreatment.m_ParentItemID = m_CurrentTreatment.ValueInt("ParentItemID");
                            }
                            if (m_CurrentTreatment.m_CreateTime == FormDataList.INVALIDDATETIME) {
                                m_CurrentTreatment.m_CreateTime = m_CurrentTreatment.ValueDateTime("CreateTime");
                            }

                            // Unlike exam sections, treatment sections are not checked against a
                            // module definition and are always keyed by RecordID, so every unsaved
                            // section gets the key "0".
                            Treatment.Add(m_CurrentTreatment.RecordID.ToString(), m_CurrentTreatment);
                        }
                        continue;
                    }
                    //其他数据
                    BasicInfo.m_Name = modulename;
                    aGMSModule = m_OnlineUserList.GetModuleDefineInfo(pUserGroup, BasicInfo.m_Name);
                    if (aGMSModule != null) {
                        BasicInfo.m_ModuleID = aGMSModule.m_ModuleID;
                    }
                    FromXML(pUserGroup, BasicInfo, moduleNode, Dictionary);
                }
                return true;
            }
            catch (Exception err) {
                m_ErrorMessage += err.Message;
                DataProcessorsBase.DumpError(err, System.Reflection.MethodBase.GetCurrentMethod(), m_ProcessHandle);
            }
            return false;
        }


        //SAVE XML VISBLE INFO From-To GMS
        public bool NeedExecuteExpression(int moduleid) {
            // Returns true when the module's expressions were never run or last ran more than 30
            // days ago. For example, a run 31 days ago returns true and one 10 days ago returns
            // false; SetLastExecutionTime writes the stamp.
            string key = "sys_executed_" + moduleid.ToString();
            DateTime LastExecutionTime = ModuleState.ValueDateTime(key);
            if (LastExecutionTime == FormDataList.INVALIDDATETIME) {
                return true;
            }
            if ((System.DateTime.Now - LastExecutionTime).TotalDays > 30) {
                return true;
            }
            return false;
        }
        public bool IsMenuVisible(int moduleid) {
            // A missing flag means visible. Otherwise the boolean stored by SetMenuVisible under
            // the same key is returned as is.
            String key = "sys_visible_menu_" + moduleid.ToString();
            if (!ModuleState.ItemExist(key)) {
                return true;
            }
            return ModuleState.ValueBool(key);
        }
        public void SetMenuVisible(int menuid, bool hide) {
            String key = "sys_visible_menu_" + menuid.ToString();
            // The second argument is stored unchanged under the key IsMenuVisible reads, so
            // passing true makes IsMenuVisible return true.
            ModuleState.AddItem(key, hide);
        }

        /// <summary>
        /// Same rule as menus, under keys of the form sys_visible_module_&lt;id&gt;.
        /// </summary>
        public bool IsModuleVisible(int menuid) {
            String key = "sys_visible_module_" + menuid.ToString();
            if (!ModuleState.ItemExist(key)) {
                return true;
            }
            return ModuleState.ValueBool(key);
        }
        public void SetModuleVisible(int moduleid, bool hide) {
            String key = "sys_visible_module_" + moduleid.ToString();
            ModuleState.AddItem(key, hide);
        }
        /// <summary>
        /// Same rule as menus, under keys of the form sys_visible_project_&lt;id&gt;.
        /// </summary>
        public bool IsProjectVisible(int projectid) {
            String key = "sys_visible_project_" + projectid.ToString();
            if (!ModuleState.ItemExist(key)) {
                return true;
            }
            return ModuleState.ValueBool(key);
        }
        public void SetProjectVisible(int projectid, bool hide) {
            String key = "sys_visible_project_" + projectid.ToString();
            ModuleState.AddItem(key, hide);
        }

        /// <summary>
        /// The three prefixes are disabled in ModuleState rather than removed one by one.
        /// UpdateVisibleCondition calls this first so that recomputation starts from a cleared set.
        /// </summary>
        public void RemoveAllModuleVisibleFlage() {
            ModuleState.DisableAllItems("sys_visible_menu_");
            ModuleState.DisableAllItems("sys_visible_module_");
            ModuleState.DisableAllItems("sys_visible_project_");
        }
        public void SetLastExecutionTime(int moduleid) {
            String key = "sys_executed_" + moduleid.ToString();
            ModuleState.AddDateTimeItem(key, System.DateTime.Now);
        }

        public DateTime GetModuleCreatedDataTime(int moduleid) {
            String key = "sys_created_" + moduleid.ToString();
            return ModuleState.ValueDateTime(key);
        }
        public DateTime GetModuleUpdateDataTime(int moduleid) {
            String key = "sys_update_" + moduleid.ToString();
            return ModuleState.ValueDateTime(key);
        }
        /// <summary>
        /// Falls back to the created time when the module has never been updated since; both are
        /// invalid when the module has no data.
        /// </summary>
        public DateTime GetModuleLastModify(int moduleid) {
            DateTime dtTime = GetModuleUpdateDataTime(moduleid);
            if (dtTime == FormDataList.INVALIDDATETIME) {
                dtTime = GetModuleCreatedDataTime(moduleid);
            }
            return dtTime;
        }

        public bool IsModuleLocked(int moduleid) {
            string key = "sys_lock_" + moduleid.ToString();
            // Reads false unless a lock flag has been stored for this module.
            return ModuleState.ValueBool(key);
        }
        /// <summary>
        /// Persists immediately: ModuleState is written to the basic row using this instance's
        /// group, with no separate save needed.
        /// </summary>
        public void SetModuleLocked(int moduleid, bool lockstate) {
            string key = "sys_lock_" + moduleid.ToString();
            ModuleState.AddItem(key, lockstate);
            GroupProfile pUserGroup = m_OnlineUserList.GetGroupProfile(m_GroupID);
            SaveWGMSRecordModuleState(pUserGroup);
        }

        public bool IsModuleHasData(int moduleid) {
            // A module counts as having data once it has a sys_created_ time, which SetCreateTime
            // and SetLastUpdateTime write.
            if (GetModuleCreatedDataTime(moduleid) == FormDataList.INVALIDDATETIME) {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Modifiable when there is no data yet, or when timeout is positive and creation plus
        /// timeout seconds lies in the past. For example, created at 10:00:00 with timeout 3600
        /// gives false until 11:00:00 and true after; with timeout 0 any module that has data stays
        /// unmodifiable.
        /// </summary>
        public bool CanThisModuleModify(int moduleid, int timeout) {
            DateTime dtTime = GetModuleCreatedDataTime(moduleid);
            if (dtTime == FormDataList.INVALIDDATETIME) {
                return true;
            }
            if (timeout > 0) {
                dtTime = dtTime.AddSeconds(timeout);
                if (dtTime < System.DateTime.Now) {
                    return true;
                }
            }
            return false;
        }
        public void SetLastUpdateTime(int moduleid) {
            // The created time is written only on the first call, so the first save stamps both
            // times and later saves move only the update time.
            SetCreateTime(moduleid);
            String key = "sys_update_" + moduleid.ToString();
            ModuleState.AddDateTimeItem(key, System.DateTime.Now);
        }
        public void SetCreateTime(int moduleid) {
            String key = "sys_created_" + moduleid.ToString();
            if (!ModuleState.ItemExist(key)) {
                ModuleState.AddDateTimeItem(key, System.DateTime.Now);
            }
        }
        #endregion

        public bool GetPageEditItem(PageDataSet EditObject, out int nItemCount) {
            return GetPageEditItem(EditObject, EditObject.m_GMSModule, out nItemCount);
        }

        //读取对象edit页面所需要的信息
        public bool GetPageEditItem(FormDataList edititemlist, GMSModule theGMSModule, out int nItemCount) {
            // Copies, as new FormData objects, only the fields the module defines that BasicInfo
            // holds; the count reports how many were found. For example, a module of five controls
            // with three values present gives nItemCount 3.
            bool bHasData = false;
            nItemCount = 0;
            try {
                edititemlist.RecordID = BasicRecordID;
                FormData aitem;
                for (int i = 0; i < theGMSModule.Count; i++) {
                    InputControl inputctrl = theGMSModule[i];
                    aitem = BasicInfo[inputctrl.m_Name];
                    if (aitem != null) {
                        edititemlist.AddItem(new FormData(aitem));
                        nItemCount++;
                    }
                }

                // The return value comes from the module's created time in ModuleState, not from
                // the number of fields copied, so a module with copied fields but no created time
                // still returns false.
                DateTime dtCreate = GetModuleCreatedDataTime(theGMSModule.m_ModuleID);
                if (dtCreate != FormDataList.INVALIDDATETIME) {
                    bHasData = true;
                }
                // CreateTime and LastUpdate are always added, even as invalid dates, so the edit
                // set carries them back on UpdatePageEditItem.
                edititemlist.AddDateTimeItem("CreateTime", dtCreate);

                dtCreate = GetModuleUpdateDataTime(theGMSModule.m_ModuleID);
                edititemlist.AddDateTimeItem("LastUpdate", dtCreate);


            }
            catch (Exception err) {
                // Errors are logged; the out count keeps whatever was counted before the failure.
                DataProcessorsBase.DumpError(err, System.Reflection.MethodBase.GetCurrentMethod(), m_ProcessHandle);
            }
            return bHasData;
        }

        public bool UpdatePageEditItem(PageDataSet EditObject) {
            return UpdatePageEditItem(EditObject, EditObject.m_GMSModule);
        }
        //UPDATE Control Value To ItemDataList
        public bool UpdatePageEditItem(FormDataList edititemlist, GMSModule theGMSModule) {
            // Copies every enabled non-control item back into the shared BasicInfo, not only the
            // module's fields, so the CreateTime and LastUpdate added by GetPageEditItem are
            // copied too. Unlike SetBaseInfo, it does not set BasicInfo.m_NeedSave.
            foreach (FormData aitem in edititemlist.Values) {
                if (aitem.Disable) {
                    continue;
                }
                if (aitem.Type == FormDataType.__CTRL ||
                    aitem.Type == FormDataType.__CTRL1) {
                    continue;
                }
                FormData pData = new FormData(aitem);
                BasicInfo.AddItem(pData);
                CheckProfileUpdate(aitem.Name.ToLower());
            }
            return true;
        }
        public void CheckProfileUpdate(string strKey) {
            // Each flag is only raised here, never cleared, and callers pass names already
            // lowercased.
            if (!m_PersonGMS.m_NeedUpdateUserProfile && m_UserProfileColumnList.ItemExist(strKey)) {
                m_PersonGMS.m_NeedUpdateUserProfile = true;
            }
            if (!m_PersonGMS.m_NeedUpdateProfileAddition && m_ProfileAdditionColumnList.ItemExist(strKey)) {
                m_PersonGMS.m_NeedUpdateProfileAddition = true;
            }
        }

        //读取对象edit页面所需要的信息
        public bool GetPageEditItem(FormDataList edititemlist, GMSModule theGMSModule, int type, int sectionidx) {
            // Type 2 selects an exam section and type 3 a treatment section, with a 1-based
            // sectionidx: 1 means the first section. Any other type, or an index outside 1 to
            // Count, returns false without touching the edit set.
            WGMSRecordSection theRecordData = null;
            if (type == 2) {
                if (sectionidx < 1 || ExamInfo.Count < sectionidx) {
                    return false;
                }
                m_CurrentExamInfo = ExamInfo[sectionidx - 1];
                m_CurrentExamInfo.m_SectionIndex = sectionidx;
                theRecordData = m_CurrentExamInfo;
            }
            else if (type == 3) {
                if (sectionidx < 1 || Treatment.Count < sectionidx) {
                    return false;
                }
                m_CurrentTreatment = Treatment[sectionidx - 1];
                m_CurrentTreatment.m_SectionIndex = sectionidx;
                theRecordData = m_CurrentTreatment;
            }

            if (theRecordData == null) {
                return false;
            }
            FormData aitem;
            for (int i = 0; i < theGMSModule.Count; i++) {
                InputControl inputctrl = theGMSModule[i];
                aitem = theRecordData[inputctrl.m_Name];
                if (aitem != null) {
                    edititemlist.AddItem(new FormData(aitem));
                }
            }

            // The times come from ModuleState by module id, so every section of the same module
            // shows the same CreateTime and LastUpdate.
            DateTime dtCreate = GetModuleCreatedDataTime(theGMSModule.m_ModuleID);
            edititemlist.AddDateTimeItem("CreateTime", dtCreate);

            dtCreate = GetModuleUpdateDataTime(theGMSModule.m_ModuleID);
            edititemlist.AddDateTimeItem("LastUpdate", dtCreate);

            return true;
        }

        //UPDATE Control Value To ItemDataList
        public int UpdatePageEditItem(FormDataList edititemlist, GMSModule theGMSModule, int type, int sectionidx) {
            // Returns the 1-based index of the section written, or 0 for a type other than 2 or 3.
            // Callers can pass that index back to reach the same section later.
            WGMSRecordSection theRecordData = null;
            if (type == 2) {
                // An index outside 1 to Count adds a new section with the module id and the
                // current time. For example, with three exam sections and sectionidx 0 the new one
                // becomes index 4. It is keyed by its RecordID, which is 0 until saved.
                if (sectionidx < 1 || ExamInfo.Count < sectionidx) {
                    m_CurrentExamInfo = new WGMSRecordSection();
                    m_CurrentExamInfo.m_ModuleID = theGMSModule.m_ModuleID;
                    m_CurrentExamInfo.m_CreateTime = System.DateTime.Now;
                    ExamInfo.Add(m_CurrentExamInfo.RecordID.ToString(), m_CurrentExamInfo);
                    m_CurrentExamInfo.m_SectionIndex = ExamInfo.Count;
                    m_CurrentExamInfo.AddItem("ModuleID", theGMSModule.m_ModuleID);
                    m_CurrentExamInfo.AddDateTimeItem("CreateTime", System.DateTime.Now);
                    theRecordData = m_CurrentExamInfo;
                }
                else {
                    m_CurrentExamInfo = ExamInfo[sectionidx - 1];
                    m_CurrentExamInfo.m_SectionIndex = sectionidx;
                    theRecordData = m_CurrentExamInfo;
                }
            }
            else if (type == 3) {
                if (sectionidx < 1 || Treatment.Count < sectionidx) {
                    m_CurrentTreatment = new WGMSRecordSection();
                    m_CurrentTreatment.m_ModuleID = theGMSModule.m_ModuleID;
                    m_CurrentTreatment.m_CreateTime = System.DateTime.Now;
                    Treatment.Add(m_CurrentTreatment.RecordID.ToString(), m_CurrentTreatment);
                    m_CurrentTreatment.m_SectionIndex = Treatment.Count;
                    m_CurrentTreatment.AddItem("ModuleID", theGMSModule.m_ModuleID);
                    m_CurrentTreatment.AddDateTimeItem("CreateTime", System.DateTime.Now);
                    theRecordData = m_CurrentTreatment;
                }
                else {
                    m_CurrentTreatment = Treatment[sectionidx - 1];
                    m_CurrentTreatment.m_SectionIndex = sectionidx;
                    theRecordData = m_CurrentTreatment;
                }
            }
            if (theRecordData == null) {
                return 0;
            }
            // Every enabled non-control item is copied into the chosen section, replacing
            // same-named values.
            foreach (FormData aitem in edititemlist.Values) {
                if (aitem.Disable) {
                    continue;
                }
                if (aitem.Type == FormDataType.__CTRL ||
                    aitem.Type == FormDataType.__CTRL1) {
                    continue;
                }
                FormData pData = new FormData(aitem);
                theRecordData.AddItem(pData);
            }
            return theRecordData.m_SectionIndex;
        }
        /// <summary>
        /// Resolves a script variable by searching BasicInfo, then the current exam section, then
        /// the current treatment section. A name the global dictionary knows but no section holds
        /// gives null; an empty or unknown name throws ScriptException.
        /// </summary>
        public object GetTokenValue(string ItemName) {
            if (ItemName == null || ItemName.Length == 0) {
                throw new ScriptException("变量 \"NULL\" 是非法的!", ExceptionErrorCode.SCRIPT_SPELLING_ERROR);
            }
            if (BasicInfo.ItemExist(ItemName)) {
                return BasicInfo[ItemName].Val;
            }
            else if (m_CurrentExamInfo != null && m_CurrentExamInfo.ItemExist(ItemName)) {
                return m_CurrentExamInfo[ItemName].Val;
            }
            else if (m_CurrentTreatment != null && m_CurrentTreatment.ItemExist(ItemName)) {
                return m_CurrentTreatment[ItemName].Val;
            }
            else if (ActiveUserList.m_Application.m_GlobalItemDictionary[ItemName] != null) {
                return null;
            }
            throw new ScriptException("变量 \"" + ItemName + "\" 不存在!", ExceptionErrorCode.SCRIPT_SPELLING_ERROR);
        }
        public ItemDictionary GetDictionary(GroupProfile pUserGroup) {
            // The group argument is not used; every caller gets the application's global item
            // dictionary.
            return m_OnlineUserList.m_GlobalItemDictionary;
        }

        public String SaveWGMSRecordBasic(GroupProfile pUserGroup, int userid, int UpdateModuleID, string notes) {
            // Same as the full overload with backup enabled, so a successful save also runs the
            // backup procedure and queues the background master update.
            return SaveWGMSRecordBasic(pUserGroup, userid, true, UpdateModuleID, notes);
        }
        public void SaveWGMSRecordModuleState(GroupProfile pUserGroup) {
            // Without a basic row there is nothing to update, so the flags stay in memory only.
            if (BasicRecordID < 1) {
                return;
            }
            // Only the ModuleState column of the basic row is rewritten; XMLText is left as
            // stored.
            string stateinfo = ModuleState.ToXML(null, "MODULESTATE", false, false);
            BzObject objs = new BzObject(m_ProcessHandle);
            objs.AddItem("ModuleState", stateinfo);
            objs.Update(GMSDatabaseName, BasicRecordID);
        }

        //保存基本病例数据到gms
        public String SaveWGMSRecordBasic(GroupProfile pUserGroup, int userid, bool backup, int UpdateModuleID, string notes) {
            // Returns null on success, or a warning text when the save was redirected or refused.
            String strResult = null;
            // The newest ModuleID-0 row for the person is treated as the correct basic row. When a
            // different non-zero id is held, the mismatch is logged, the save is redirected to the
            // newest row, and a warning is returned with the save still carried out. For example,
            // holding 120 while the newest row is 135 saves into 135.
            int iCorrectRecordID = GetWGMSBasicdRecordID(PersonID, GMSDatabaseName);
            if (BasicRecordID > 0 && BasicRecordID != iCorrectRecordID) {
                RuntimeInfoWriter.RuntimeReport(m_ProcessHandle, "Basic Info Record Error:Current={0}, BasicRecID={1}, Name={2}, PersonID={3}, ModuleID={4}",
                    BasicRecordID.ToString(),
                    iCorrectRecordID.ToString(),
                    PersonName,
                    PersonID.ToString(),
                    UpdateModuleID.ToString());
                BasicInfo.RecordID = iCorrectRecordID;
                strResult = "警告:该操作可能产生难以预测的错误,请记录下您的操作步骤!";
            }

            // Read before serialization; a missing item presumably gives the conversion's default,
            // and the result is stored in the IDValue column.
            int nIDValue = BasicInfo.ValueInt(m_IDValueName);
            string stateinfo = ModuleState.ToXML(null, "MODULESTATE", false, false);
            string basicinfo = BasicInfoToXML(GetDictionary(pUserGroup));
            BzObject objs = new BzObject(m_ProcessHandle);
            // Only a not-yet-created basic row gets a CreateTime, so an existing row keeps its
            // original creation time.
            if (BasicRecordID < 1) {
                objs.AddDateTimeItem("CreateTime", System.DateTime.Now);
            }
            // The stored size is read first so the notes record the change in length and so the
            // shrink guard below can compare the two.
            int iCurrentLength = m_OnlineUserList.GetSingleColumnDataInt("SELECT size FROM " + GMSDatabaseName + " WHERE RecordID=" + BasicRecordID.ToString());
            notes += ", Size changes:" + (basicinfo.Length - iCurrentLength);
            // A negative UpdateModuleID, as the reindex path passes, means an automatic save. Such
            // a save is refused when the new XML is under 1000 characters and shorter than what is
            // stored. For example, stored 5000 and new 800 logs and returns without writing.
            if (UpdateModuleID < 0 && basicinfo.Length < 1000) {
                if (iCurrentLength > basicinfo.Length) {
                    RuntimeInfoWriter.RuntimeReport(m_ProcessHandle, "Basic Info Record Error:Current={0}, BasicRecID={1}, Name={2}, PersonID={3}, ModuleID={4}, oldsize=(5), newsize=(6)",
                        BasicRecordID.ToString(),
                        iCorrectRecordID.ToString(),
                        PersonName,
                        PersonID.ToString(),
                        UpdateModuleID.ToString(),
                        iCurrentLength.ToString(),
                        basicinfo.Length.ToString());
                    return strResult;
                }
            }

            // Only group 1010 runs this extra check. If BasicInfo's 随访号 is empty while GMSSearch
            // already holds a keyword for this person under the fixed module and item ids, the
            // save is refused with a warning. Any exception inside the check is ignored and the
            // save goes ahead.
            if (pUserGroup.m_GroupID == 1010) {
                try {
                    string vvv = BasicInfo.ItemString("随访号");
                    string sss = m_OnlineUserList.GetSingleColumnDataString("SELECT Keyword FROM GMSSearch WHERE ModuleID=479 and ItemID=33670 and UserID=" + PersonID);
                    if (vvv.Length == 0 && sss.Length > 0) {
                        RuntimeInfoWriter.RuntimeReport(m_ProcessHandle, "随访号为空！Current={0}, BasicRecID={1}, Name={2}, PersonID={3}, ModuleID={4}, oldsize=(5), newsize=(6)",
                            BasicRecordID.ToString(),
                            iCorrectRecordID.ToString(),
                            PersonName,
                            PersonID.ToString(),
                            UpdateModuleID.ToString(),
                            iCurrentLength.ToString(),
                            basicinfo.Length.ToString());
                        strResult = "警告:该操作可能产生难以预测的错误,请记录下您的操作步骤!";
                        return strResult;
                    }
                }
                catch (Exception) {
                }
            }

            objs.AddDateTimeItem("LastUpdate", System.DateTime.Now);
            objs.AddItem("UserID", userid);
            // ModuleID 0 marks this row as the basic record; all queries for the basic row filter
            // on it.
            objs.AddItem("ModuleID", 0);
            objs.AddItem("PersonID", PersonID);
            objs.AddItem("UpdateModuleID", UpdateModuleID);
            objs.AddItem("Notes", notes);
            objs.AddItem("Size", basicinfo.Length);

            objs.AddItem("IDValue", nIDValue);
            objs.AddItem("IDKey", "");
            objs.AddItem("XMLText", basicinfo);
            objs.AddItem("ModuleState", stateinfo);

            objs.Update(GMSDatabaseName, BasicRecordID);
            // The in-memory time is taken from the value just written, so later comparisons
            // against the stored LastUpdate start from this save.
            BasicInfo.m_LastUpdate = objs.ValueDateTime("LastUpdate");

            m_OnlineUserList.UpdateTableField(PersonID, "UserProfile", "LastUpdate", DateTime.Now.ToString());
            // The backup procedure does nothing in verification mode, but the UPDATEMASTERRECORD
            // job is still queued there.
            if (backup) {
                BackupWGMSRecord(BasicRecordID);
                m_OnlineUserList.CreateProcessQueue(BACKGROUP_PROCESSTYPE.UPDATEMASTERRECORD, PersonID, userid, pUserGroup.m_GroupID, "", false, 0);
            }
            // Runs on every successful save, whether or not backup was requested.
            m_OnlineUserList.UpdateUserProfileInfo(this);
            return strResult;
        }

        //保存对象数据到gms
        public String SaveWGMSRecordModule(GroupProfile pUserGroup, int userid, PageDataSet EditObject, bool backup, string notes) {
            // Saves one module's edit set as its own master-table row, inserting when RecordID is
            // 0 and updating otherwise. It returns null on success or a localized error text.
            String strResult = null;
            String xmldata = ToXML(EditObject, GetDictionary(pUserGroup), EditObject.m_GMSModule.ModuleName);
            // In submit mode, the XML about to be stored is first parsed into a throwaway edit set
            // with expressions enabled, and any error message from that parse blocks the save.
            if (EditObject.IsSubmitMode) {
                PageDataSet testEditObject = CreateWGMSRecordModuleFromXML(pUserGroup, EditObject.GetModuleID(), xmldata, false);
                if (testEditObject.m_ErrorMessage != null && testEditObject.m_ErrorMessage.Length > 0) {
                    strResult = ConstLabel.GetLabel(ConstLabel.LABEL.CL_数据有错) + "," + ConstLabel.GetLabel(ConstLabel.LABEL.CL_无法保存) + "!";
                    return strResult;
                }
            }
            BzObject objs = new BzObject(m_ProcessHandle);

            // A new row takes its CreateTime from the edit set when present, else the current
            // time; existing rows keep theirs.
            if (EditObject.RecordID == 0) {
                if (!EditObject.ItemExist("CreateTime")) {
                    objs.AddDateTimeItem("CreateTime", System.DateTime.Now);
                }
                else {
                    objs.AddDateTimeItem("CreateTime", EditObject.ValueDateTime("CreateTime"));
                }
            }

            if (EditObject.RecordID > 0) {
                int iCurrentLength = m_OnlineUserList.GetSingleColumnDataInt("SELECT size FROM " + GMSDatabaseName + " WHERE RecordID=" + EditObject.RecordID.ToString());
                notes += ", Size changes:" + (xmldata.Length - iCurrentLength);
            }
            objs.AddDateTimeItem("LastUpdate", System.DateTime.Now);
            objs.AddItem("UserID", userid);
            objs.AddItem("ModuleID", EditObject.m_GMSModule.m_ModuleID);
            // Module types below 200 are tied to the person; others are stored with PersonID 0.
            if (EditObject.m_GMSModule.m_Type < 200) {
                objs.AddItem("PersonID", PersonID);
            }
            else {
                objs.AddItem("PersonID", 0);
            }
            if (EditObject.m_ParentItemID > 0) {
                objs.AddItem("ParentItemID", EditObject.m_ParentItemID);
            }
            if (EditObject.m_ParentRecordID > 0) {
                objs.AddItem("ParentRecordID", EditObject.m_ParentRecordID);
            }
            objs.AddItem("Brief", BuildRecordBriefInfo(pUserGroup, EditObject));
            objs.AddItem("UpdateModuleID", EditObject.m_GMSModule.m_ModuleID);
            objs.AddItem("Notes", notes);
            objs.AddItem("Size", xmldata.Length);
            objs.AddItem("XMLText", xmldata);
            // IDKey and IDValue columns are filled only when the module names the items that
            // supply them.
            if (EditObject.m_GMSModule.m_IDKeyName.Length > 0) {
                objs.AddItem("IDKey", EditObject.ItemString(EditObject.m_GMSModule.m_IDKeyName));
            }
            if (EditObject.m_GMSModule.m_IDValueName.Length > 0) {
                objs.AddItem("IDValue", EditObject.ItemString(EditObject.m_GMSModule.m_IDValueName));
            }
            // Status comes from a "Status" item when present, otherwise from "状态".
            if (EditObject.ItemExist("Status")) {
                objs.AddItem("Status", EditObject.ValueInt("Status"));
            }
            else {
                objs.AddItem("Status", EditObject.ValueInt("状态"));
            }

            if (EditObject.RecordID > 0) {
                objs.Update(GMSDatabaseName, EditObject.RecordID);
            }
            else {
                EditObject.RecordID = objs.Insert(GMSDatabaseName);
            }
            // The edit object is closed and marked clean after the write, so it no longer reports
            // pending changes.
            EditObject.CloseQuery();
            EditObject.ClearDirty();
            if (PersonID > 0) {
                m_OnlineUserList.UpdateTableField(PersonID, "UserProfile", "LastUpdate", DateTime.Now.ToString());
            }
            if (backup) {
                BackupWGMSRecord(EditObject.RecordID);
            }
            // A RecordID still 0 after Insert means no row was created, and the error label is
            // returned; otherwise only module types below 100 queue the master update job.
            if (EditObject.RecordID == 0) {
                strResult = ConstLabel.GetLabel(ConstLabel.LABEL.CL_数据有错) + "," + ConstLabel.GetLabel(ConstLabel.LABEL.CL_无法保存) + "!";
            }
            else if (EditObject.m_GMSModule.m_Type < 100) {
                m_OnlineUserList.CreateProcessQueue(BACKGROUP_PROCESSTYPE.UPDATEMASTERRECORD, PersonID, userid, pUserGroup.m_GroupID, "", true, 0);
            }
            return strResult;
        }

        /// <summary>
        /// Builds the record brief info.
        /// </summary>
        /// <param name="pUserGroup">The p user group.</param>
        /// <param name="theDataIemlist">The theDataIemlist.</param>
        /// <returns></returns>
        public string BuildRecordBriefInfo(GroupProfile pUserGroup, PageDataSet theDataIemlist) {
            // Each list column of the module is evaluated as a script against the edit set and
            // joined with "|". The separator is added whenever i is above 0, so null results
            // skipped before the first value leave leading separators: results null, "A", "B" give
            // "|A|B".
            StringBuilder sb = new StringBuilder();
            ListItemDefine pItem;
            FormData pData;
            InputControl pInputControl;
            ItemDictionary Dictionary = pUserGroup.GetGroupDictionary();
            if (theDataIemlist.m_GMSModule.m_ListCollectionObject != null) {
                for (int i = 0; i < theDataIemlist.m_GMSModule.m_ListCollectionObject.Count; i++) {
                    pItem = theDataIemlist.m_GMSModule.m_ListCollectionObject[i];
                    object result = theDataIemlist.RenderingExpression(pItem.m_ScriptText);
                    if (result == null) {
                        continue;
                    }
                    if (i > 0) {
                        sb.Append("|");
                    }
                    // An explicit format wins; otherwise the group dictionary control named by the
                    // script text formats the value, and failing that BzObject's generic display
                    // text is used.
                    if (pItem.m_Format != null) {
                        pData = FormDataList.CreateItem(pItem.m_Title, result);
                        sb.Append(pData.Display(pItem.m_Format));
                    }
                    else {
                        pInputControl = Dictionary[pItem.m_ScriptText];
                        if (pInputControl != null) {
                            sb.Append(pInputControl.Display(result));
                        }
                        else {
                            sb.Append(BzObject.ItemDisplayText(result));
                        }
                    }
                }
            }
            return sb.ToString();
        }

        public String GetModuleXMLString(int histid) {
            string str = "SELECT XMLText FROM " + GMSDatabaseName + "  WHERE recordid=" + histid.ToString(); ;
            return m_OnlineUserList.GetSingleColumnDataString(str);
        }
        public String GetHistoryXMLString(int histid) {
            // Reads from the XMLMasterTableSubmited table instead of GMSDatabaseName, so it also
            // applies in verification mode.
            string str = "SELECT XMLText FROM XMLMasterTableSubmited  WHERE recordid=" + histid.ToString(); ;
            return m_OnlineUserList.GetSingleColumnDataString(str);
        }
        /// <summary>
        /// Returns true when a basic row was found and loaded. When none exists, a fresh
        /// initialization row is created and its id becomes BasicRecordID while the method returns
        /// false.
        /// </summary>
        public bool LoadWGMSRecordBasic(GroupProfile pUserGroup) {
            Init();
            // UserProfile is filled from the 个人信息 system module before the basic XML is read.
            BuildSystemDataList(UserProfile, "个人信息");
            // Several rows with ModuleID 0 may exist for one person; only the newest by RecordID
            // is used.
            StringBuilder sb = new StringBuilder("SELECT TOP 1 * FROM " + GMSDatabaseName + " WHERE ModuleID=0 AND PersonID=");
            sb.Append(PersonID);
            sb.Append(" ORDER BY RecordID DESC");
            RuntimeInfoWriter.RuntimeReport("SQLQueryString={0}", sb.ToString());

            BzObject objs = new BzObject(m_ProcessHandle);
            objs.OpenQuery(sb.ToString(), 0);
            if (objs.EOF) {
                objs.CloseQuery();
                BasicInfo.RecordID = CreateInitializeRecord(PersonID, 0, 0);
                return false;
            }
            FillWGMSRecordBasicInfo(pUserGroup, objs);
            objs.CloseQuery();
            // Profile columns are merged into BasicInfo after the XML, so stored profile values
            // replace same-named values from the record XML.
            AppendPersonalInfo();
            return true;
        }
        /// <summary>
        /// Reloads only when the stored LastUpdate is newer than the one in memory, so an unchanged
        /// row costs a single query.
        /// </summary>
        private bool ReLoadWGMSRecordBasic(GroupProfile pUserGroup) {
            if (BasicRecordID == 0) {
                return false;
            }
            if (m_OnlineUserList.GetSingleColumnDataDateTime("SELECT LastUpdate FROM " + GMSDatabaseName + " WHERE ModuleID=0 and recordid=" + BasicRecordID.ToString()) <= BasicInfo.m_LastUpdate) {
                return false;
            }
            StringBuilder sb = new StringBuilder("SELECT TOP 1 * FROM " + GMSDatabaseName + " WHERE ModuleID=0 and  recordid=");
            sb.Append(BasicRecordID);

            BzObject objs = new BzObject(m_ProcessHandle);
            objs.OpenQuery(sb.ToString(), 0);
            if (!objs.EOF) {
                Init();
                FillWGMSRecordBasicInfo(pUserGroup, objs);
                objs.CloseQuery();
                return true;
            }
            return false;
        }
        /// <summary>
        /// Record id and times come from the row's columns, the flags come from the ModuleState
        /// column, and the fields come from the XMLText column parsed as a whole record. The row's
        /// query is closed here.
        /// </summary>
        public void FillWGMSRecordBasicInfo(GroupProfile pUserGroup, BzObject EMRObjectRS) {
            BasicInfo.m_LastUpdate = EMRObjectRS.ValueDateTime("LastUpdate");
            BasicInfo.m_CreateTime = EMRObjectRS.ValueDateTime("createtime");
            BasicInfo.RecordID = EMRObjectRS.ValueInt("RecordID");

            string stateinfo = EMRObjectRS.ValueString("ModuleState");
            ModuleState.FromXML(stateinfo, false);

            string xmltext = EMRObjectRS.ValueString("XMLText");
            FromXML(pUserGroup, xmltext, GetDictionary(pUserGroup));
            EMRObjectRS.CloseQuery();
        }

        //添加关于这个人的所有信息
        public void AppendPersonalInfo() {
            // Loads the person's UserProfile row into BasicInfo through the UserProfile module's
            // dictionary. Errors are appended to m_ErrorMessage and logged, and the finally block
            // closes the query even on the early return.
            BzObject objs = new BzObject(m_ProcessHandle);
            try {
                StringBuilder sb = new StringBuilder("SELECT * FROM UserProfile WITH(NOLOCK) WHERE RecordID=");
                sb.Append(PersonID);
                objs.OpenQuery(sb.ToString(), 0);
                if (objs.EOF) {
                    return;
                }
                GMSModule aModule = m_OnlineUserList.m_GlobalModuleList["UserProfile"];
                // The basic record id is saved and restored around LoadRecord, so BasicInfo keeps
                // pointing at the master-table row and not at the profile row's id.
                int recordid = BasicInfo.RecordID;
                objs.LoadRecord(BasicInfo, aModule.Dictionary);
                BasicInfo.RecordID = recordid;
                objs.CloseQuery();
            }
            catch (Exception err) {
                m_ErrorMessage += err.Message;
                DataProcessorsBase.DumpError(err, System.Reflection.MethodBase.GetCurrentMethod(), m_ProcessHandle);
            }
            finally {
                objs.CloseQuery();
            }
        }

        public virtual string CurrentRecordCondition() {
            // Virtual, so subclasses can change how BuildSystemDataList picks the row; an empty
            // result stops that method before any query.
            return "recordid=" + PersonID.ToString();
        }
        /// <summary>
        /// 装载指定的系统模块, 如`个人信息'
        /// or directly assign  "SQLQueryString" as query script
        /// </summary>
        /// <param name="ModuleData">装载后的结果</param>
        /// <param name="ModuleName">指定的系统模块,如`个人信息', => "SQLQueryString" 为查询语句, 缺省为 "SELECT * FROM PersonID WHERE RecordID=" + RecordID</param>
        /// <returns></returns>
        public bool BuildSystemDataList(FormDataList ModuleData, String ModuleName) {
            // Returns true whenever the condition is non-empty, even if no row was found or an
            // error was swallowed, so the result does not say whether ModuleData was filled.
            String condition = CurrentRecordCondition();
            if (String.IsNullOrEmpty(condition)) {
                return false;
            }
            BzObject objs = new BzObject(m_ProcessHandle);
            try {
                // When a global page module with this name exists, its stored query is completed
                // by appending the person id; for example, a query ending in "RecordID=" becomes
                // "...RecordID=42". Otherwise ModuleName is used as a table name with
                // CurrentRecordCondition.
                GMSModule theModule = WebPageLib.GetGlobalPageModuleInfo(ModuleName);
                if (theModule != null) {
                    objs.OpenQuery(theModule.m_SQLQuery + PersonID.ToString(), 0);
                    if (!objs.EOF) {
                        objs.LoadRecord(ModuleData);
                    }
                }
                else {
                    StringBuilder sb = new StringBuilder("SELECT TOP 1 * FROM ");
                    sb.Append(ModuleName);
                    sb.Append(" WHERE ");
                    sb.Append(condition);
                    objs.OpenQuery(sb.ToString(), 0);
                    if (!objs.EOF) {
                        objs.LoadRecord(ModuleData);
                    }
                }
            }
            catch (Exception) {
            }
            finally {
                objs.Dispose();
            }
            return true;
        }
        /// <summary>
        /// Loads the basic record, then rebuilds all three section lists from the database, newest
        /// rows first. Each row's XML is parsed into its own section and then overridden by the
        /// row's id, module, time and parent columns.
        /// </summary>
        public bool LoadFullWGMSRecord(GroupProfile pUserGroup) {
            LoadWGMSRecordBasic(pUserGroup);

            // The lists are shared, so clearing them empties the sections for every instance on
            // this person until the queries below refill them.
            ExamInfo.Clear();
            Treatment.Clear();
            OthersInfo.Clear();

            WGMSRecordSection aEMRItem;
            StringBuilder sb = new StringBuilder("SELECT * FROM " + GMSDatabaseName + " AS B ");
            sb.Append("JOIN ModuleInfo AS M ON (M.RecordID = B.ModuleID) ");
            // Sections are sorted by the joined ModuleInfo Type: 2 goes to ExamInfo, 3 to
            // Treatment, 99 to OthersInfo; ModuleID<>0 leaves out the basic row.
            sb.Append("WHERE Type=2 AND ModuleID<>0 AND PersonID=");
            sb.Append(PersonID);
            sb.Append(" ORDER BY B.RecordID DESC");
            BzObject objs = new BzObject(m_ProcessHandle);
            objs.OpenQuery(sb.ToString(), 0);
            while (!objs.EOF) {
                aEMRItem = new WGMSRecordSection();
                string strXMLText = objs.ValueString("XMLText");
                aEMRItem.FromXML(strXMLText, GetDictionary(pUserGroup));
                aEMRItem.RecordID = objs.ValueInt("RecordID");
                aEMRItem.m_ModuleID = objs.ValueInt("ModuleID");
                aEMRItem.m_CreateTime = objs.ValueDateTime("CreateTime");
                aEMRItem.ParentRecordID = objs.ValueInt("ParentRecordID");
                aEMRItem.m_ParentItemID = objs.ValueInt("ParentItemID");
                aEMRItem.m_Name = objs.ValueString("Name");
                // Placeholder sys_submodule_ items are added so that ToXML later writes each
                // section's nested sub-module lists.
                AppendSubModuleInfo(aEMRItem);

                ExamInfo.Add(aEMRItem.RecordID.ToString(), aEMRItem);
                objs.MoveNext();
            }
            objs.CloseQuery();


            sb = new StringBuilder("SELECT * FROM " + GMSDatabaseName + " AS B ");
            sb.Append("JOIN ModuleInfo AS M ON (M.RecordID = B.ModuleID) ");
            sb.Append("WHERE Type=3 AND ModuleID<>0 AND PersonID=");
            sb.Append(PersonID);
            sb.Append(" ORDER BY B.RecordID DESC");
            objs.OpenQuery(sb.ToString(), 0);
            while (!objs.EOF) {
                aEMRItem = new WGMSRecordSection();
                string strXMLText = objs.ValueString("XMLText");
                aEMRItem.FromXML(strXMLText, GetDictionary(pUserGroup));
                aEMRItem.RecordID = objs.ValueInt("RecordID");
                aEMRItem.m_ModuleID = objs.ValueInt("ModuleID");
                aEMRItem.m_CreateTime = objs.ValueDateTime("CreateTime");
                aEMRItem.ParentRecordID = objs.ValueInt("ParentRecordID");
                aEMRItem.m_ParentItemID = objs.ValueInt("ParentItemID");
                aEMRItem.m_Name = objs.ValueString("Name");
                AppendSubModuleInfo(aEMRItem);

                Treatment.Add(aEMRItem.RecordID.ToString(), aEMRItem);
                objs.MoveNext();
            }
            objs.CloseQuery();


            sb = new StringBuilder("SELECT * FROM " + GMSDatabaseName + " AS B ");
            sb.Append("JOIN ModuleInfo AS M ON (M.RecordID = B.ModuleID) ");
            sb.Append("WHERE Type=99 AND ModuleID<>0 AND PersonID=");
            sb.Append(PersonID);
            sb.Append(" ORDER BY B.RecordID DESC");
            objs.OpenQuery(sb.ToString(), 0);
            while (!objs.EOF) {
                aEMRItem = new WGMSRecordSection();
                string strXMLText = objs.ValueString("XMLText");
                aEMRItem.FromXML(strXMLText, GetDictionary(pUserGroup));
                aEMRItem.RecordID = objs.ValueInt("RecordID");
                aEMRItem.m_ModuleID = objs.ValueInt("ModuleID");
                aEMRItem.m_CreateTime = objs.ValueDateTime("CreateTime");
                aEMRItem.ParentRecordID = objs.ValueInt("ParentRecordID");
                aEMRItem.m_ParentItemID = objs.ValueInt("ParentItemID");
                aEMRItem.m_Name = objs.ValueString("Name");

                // Sections in OthersInfo get no placeholders, so their own nested sub-modules are
                // not written by ToXML.
                OthersInfo.Add(aEMRItem.RecordID.ToString(), aEMRItem);
                objs.MoveNext();
            }
            objs.CloseQuery();

            // Profile columns are merged last so they win over values parsed from the basic XML.
            AppendPersonalInfo();

            AppendSubModuleInfo(pUserGroup);
            return true;
        }
        //Append Sub Module Info
        public void AppendSubModuleInfo(WGMSRecordSection RecordInfo) {
            // For each SUBMODULE control of the section's module, an empty item named
            // sys_submodule_<control record id>_<name> is added. For example, control 25 named
            // blood gives "sys_submodule_25_blood", from which ToXML reads 25 as the object id. An
            // unknown module adds nothing.
            try {
                InputControl pctrl;
                GMSModule theGMSModule = GMSModuleCollection.GetModuleInfoByModuleID(RecordInfo.m_ModuleID);
                if (theGMSModule == null) {
                    return;
                }
                for (int i = 0; i < theGMSModule.Count; i++) {
                    pctrl = theGMSModule[i];
                    if (pctrl.m_ItemType == CTRLITEMTYPE.SUBMODULE) {
                        RecordInfo.AddItem("sys_submodule_" + pctrl.m_RecordID.ToString() + "_" + pctrl.m_Name, "");
                    }
                }
            }
            catch (Exception err) {
                m_ErrorMessage += err.Message;
                DataProcessorsBase.DumpError(err, System.Reflection.MethodBase.GetCurrentMethod(), m_ProcessHandle);
            }
        }
        /// <summary>
        /// Adds the same placeholders to BasicInfo for the group's modules, skipping one-to-many
        /// modules.
        /// </summary>
        public void AppendSubModuleInfo(GroupProfile pUserGroup) {
            try {
                GMSModule theGMSModule;
                GMSModuleCollection theGroupModuleList = m_OnlineUserList.GetGroupControlList(pUserGroup);

                for (int m = 0; m < theGroupModuleList.Count; m++) {
                    theGMSModule = theGroupModuleList[m];
                    if (theGMSModule.m_OneToMany) {
                        continue;
                    }
                    for (int i = 0; i < theGMSModule.Count; i++) {
                        InputControl pctrl = theGMSModule[i];
                        if (pctrl.m_ItemType == CTRLITEMTYPE.SUBMODULE) {
                            BasicInfo.AddItem("sys_submodule_" + pctrl.m_RecordID.ToString() + "_" + pctrl.m_Name, "");
                        }
                    }
                }
            }
            catch (Exception err) {
                m_ErrorMessage += err.Message;
                DataProcessorsBase.DumpError(err, System.Reflection.MethodBase.GetCurrentMethod(), m_ProcessHandle);
            }
        }

        /// <summary>
        /// The PersonID parameter hides the property, so the query uses the argument and not the
        /// attached person; the newest row for that person and module is loaded.
        /// </summary>
        public PageDataSet LoadWGMSRecordModule(GroupProfile pUserGroup, int PersonID, int moduleid) {
            PageDataSet EditObject = new PageDataSet(m_ProcessHandle, GMSModuleCollection.GetModuleInfoByModuleID(moduleid), this, pUserGroup);
            StringBuilder sb = new StringBuilder("SELECT TOP 1 * FROM " + GMSDatabaseName + " WHERE PersonID=");
            sb.Append(PersonID);
            sb.Append(" AND ModuleID=");
            sb.Append(moduleid);
            sb.Append(" ORDER BY RecordID DESC");
            LoadWGMSRecordModuleFromQuery(pUserGroup, EditObject, sb.ToString());
            return EditObject;
        }

        public PageDataSet LoadWGMSRecordModule(GroupProfile pUserGroup, int recordid) {
            // No module is given here; the row's ModuleID sets it during loading.
            PageDataSet EditObject = new PageDataSet(m_ProcessHandle, null, this, pUserGroup);
            StringBuilder sb = new StringBuilder("SELECT TOP 1 * FROM " + GMSDatabaseName + " WHERE recordid=");
            sb.Append(recordid);
            LoadWGMSRecordModuleFromQuery(pUserGroup, EditObject, sb.ToString());
            return EditObject;
        }

        public void LoadWGMSRecordModule(GroupProfile pUserGroup, PageDataSet EditObject, int recordid) {
            StringBuilder sb = new StringBuilder("SELECT TOP 1 * FROM " + GMSDatabaseName + " WHERE RecordID=");
            sb.Append(recordid);
            LoadWGMSRecordModuleFromQuery(pUserGroup, EditObject, sb.ToString());
        }

        public PageDataSet LoadWGMSRecordModuleFromQuery(GroupProfile pUserGroup, BzObject EMRObjectRS) {
            PageDataSet EditObject = new PageDataSet(m_ProcessHandle, null, this, pUserGroup);
            LoadWGMSRecordModuleFromQuery(pUserGroup, EditObject, EMRObjectRS);
            return EditObject;
        }

        /// <summary>
        /// Opens the query, hands the result to the row-level overload, logs errors and always
        /// closes the query.
        /// </summary>
        public void LoadWGMSRecordModuleFromQuery(GroupProfile pUserGroup, PageDataSet EditObject, string querytxt) {
            BzObject objs = new BzObject(m_ProcessHandle);
            try {
                objs.OpenQuery(querytxt, 0);
                LoadWGMSRecordModuleFromQuery(pUserGroup, EditObject, objs);
            }
            catch (Exception err) {
                DataProcessorsBase.DumpError(err, System.Reflection.MethodBase.GetCurrentMethod(), m_ProcessHandle);
            }
            finally {
                objs.CloseQuery();
            }
        }

        public void LoadWGMSRecordModuleFromQuery(GroupProfile pUserGroup, PageDataSet EditObject, BzObject EMRObjectRS) {
            try {

                // The module is switched to the row's ModuleID before Clear and parsing, so the
                // parse uses that module's definition.
                int GlobalModuleID = EMRObjectRS.ValueInt("ModuleID");
                int RecordID = EMRObjectRS.ValueInt("RecordID");
                if (GlobalModuleID > 0) {
                    EditObject.SetCurrectCtrlModule(GlobalModuleID);
                }

                string xmltext = EMRObjectRS.ValueString("XMLText");

                EditObject.Clear();
                EditObject.AddDateTimeItem("CreateTime", EMRObjectRS.ValueDateTime("CreateTime"));

                EditObject.m_ParentItemID = EMRObjectRS.ValueInt("ParentItemID");
                EditObject.m_ParentRecordID = EMRObjectRS.ValueInt("ParentRecordID");
                EditObject.RecordID = RecordID;

                // IsAutoData selects disableExpression true, so auto-data modules are parsed
                // without scanning expressions.
                if (EditObject.IsAutoData) {
                    FillWGMSRecordModuleFromXML(pUserGroup, EditObject, xmltext, true);
                }
                else {
                    FillWGMSRecordModuleFromXML(pUserGroup, EditObject, xmltext, false);
                }
                EditObject.ModuleHasData = true;

                // If parsing replaced the module or record id, the change is logged and the row's
                // values are restored. For example, row ModuleID 12 changed to 15 logs "12=>15"
                // and resets the module to 12.
                if (EditObject.ModuleID != GlobalModuleID && GlobalModuleID > 0) {
                    DataProcessorsBase.PrintError("LoadWGMSRecordModuleFromQuery", "0.0.0.0", "内部错误, 模块号(ModuleID)被改变={0}=>{1}", GlobalModuleID.ToString(), EditObject.ModuleID.ToString());
                    EditObject.m_GMSModule = GMSModuleCollection.GetModuleInfoByModuleID(GlobalModuleID);
                }

                if (EditObject.RecordID != RecordID && RecordID > 0) {
                    DataProcessorsBase.PrintError("LoadWGMSRecordModuleFromQuery", "0.0.0.0", "内部错误, 记录号(RecordID)被改变={0}=>{1}", RecordID.ToString(), EditObject.RecordID.ToString());
                    EditObject.RecordID = RecordID;
                }
            }
            catch (Exception err) {
                DataProcessorsBase.DumpError(err, System.Reflection.MethodBase.GetCurrentMethod(), m_ProcessHandle);
            }
        }

        //分析xml模块的病历内容
        public PageDataSet CreateWGMSRecordModuleFromXML(GroupProfile pUserGroup, int moduleid, String xmltext, bool disableExpression) {
            // Builds an edit set for the module id and parses the XML into it;
            // SaveWGMSRecordModule uses this in submit mode to test XML before saving.
            PageDataSet EditObject = new PageDataSet(m_ProcessHandle, GMSModuleCollection.GetModuleInfoByModuleID(moduleid), this, pUserGroup);
            FillWGMSRecordModuleFromXML(pUserGroup, EditObject, xmltext, disableExpression);
            return EditObject;
        }

        //分析xml模块的病历内容
        public void FillWGMSRecordModuleFromXML(GroupProfile pUserGroup, PageDataSet EditObject, String xmltext, bool disableExpression) {
            // Expression items are scanned only when expressions are enabled and the set holds
            // more than two items.
            FromXML(pUserGroup, EditObject, xmltext, GetDictionary(pUserGroup));
            if (!disableExpression) {
                if (EditObject.Count > 2) {
                    EditObject.ScanExpressionItem();
                }
            }
        }

        /// <summary>
        /// Collects one search entry per indexed control value. A positive IndexTypeList is a bit
        /// mask: 1 keeps only controls with the IDKEY bit, and 0 keeps all controls. It records
        /// format errors in m_Message and returns whatever was collected before any exception.
        /// </summary>
        public SearchItemList BuildSearchItemList(GroupProfile pUserGroup, PageDataSet theDataIemlist, int IndexTypeList, bool newrecord) {
            SearchItemList titleitemList = new SearchItemList();
            try {
                titleitemList.m_ModuleID = theDataIemlist.m_GMSModule.m_ModuleID;
                titleitemList.m_GroupID = theDataIemlist.m_GMSModule.m_SchemaID;
                titleitemList.m_IndexData = theDataIemlist.RecordID;
                titleitemList.m_UserID = PersonID;
                InputControl pctrl;
                for (int i = 0; i < theDataIemlist.m_GMSModule.m_SearchIndexList.Count; i++) {
                    pctrl = theDataIemlist.m_GMSModule.m_SearchIndexList[i];
                    if (IndexTypeList > 0 && (pctrl.m_SearchIndexType & IndexTypeList) == 0) {
                        continue;
                    }
                    string name = pctrl.m_Name;
                    string result = theDataIemlist.ItemString(name);
                    // The IDKEY and IDENTITY branches compare the index type for equality, so a
                    // control with both bits set takes neither.
                    if (pctrl.m_SearchIndexType == SEARCHINDEXTYPE.SEARCHINDEXTYPE_IDKEY) {
                        DataContainer OutputInfo = theDataIemlist.GetCtrlItemProperties(pctrl);
                        if (OutputInfo != null) {
                            int IDLength = OutputInfo.m_Properties.ValueInt("idlength");
                            string prefix = OutputInfo.m_Properties.ItemString("prefix");
                            // An id length outside 1 to 20 falls back to 3. With prefix "A" and
                            // length 4, "A0012" passes while "A12" fails and adds "<text>:“A12”
                            // 格式错误! " to m_Message, where messages accumulate across controls.
                            if (IDLength < 1 || IDLength > 20) {
                                IDLength = 3;
                            }
                            bool nmorefindkey = false;
                            if (!result.StartsWith(prefix)) {
                                nmorefindkey = true;
                            }
                            else {
                                string temp = result.Substring(prefix.Length);
                                if (temp.Length != IDLength || !WebPageLib.IsDigit(temp)) {
                                    nmorefindkey = true;
                                }
                            }
                            if (nmorefindkey) {
                                if (titleitemList.m_Message == null) {
                                    titleitemList.m_Message = pctrl.m_Text;
                                }
                                else {
                                    titleitemList.m_Message += pctrl.m_Text;
                                }
                                titleitemList.m_Message += ":“";
                                titleitemList.m_Message += result;
                                titleitemList.m_Message += "” 格式错误! ";
                            }
                        }
                    }
                    else if (pctrl.m_SearchIndexType == SEARCHINDEXTYPE.SEARCHINDEXTYPE_IDENTITY) {
                        // An invalid identity value triggers a rescan of identity items and an
                        // immediate save before the value is read again. One-to-many modules save
                        // their own row; others are copied into BasicInfo and the basic row is
                        // saved with a negative module id, which makes the shrink guard in
                        // SaveWGMSRecordBasic apply.
                        if (!PageDataSet.IsIdentityValid(result)) {
                            theDataIemlist.ScanIdentityItem();
                            if (theDataIemlist.m_GMSModule.m_OneToMany) {
                                SaveWGMSRecordModule(pUserGroup, 0, theDataIemlist, true, "Reindex");
                            }
                            else {
                                UpdatePageEditItem(theDataIemlist, theDataIemlist.m_GMSModule);
                                SaveWGMSRecordBasic(pUserGroup, 0, 0 - titleitemList.m_ModuleID, "Reindex");
                            }
                            theDataIemlist.CloseQuery();

                            result = theDataIemlist.ItemString(name);
                        }
                    }
                    // Empty values produce no search entries.
                    if (result.Length <= 0) {
                        continue;
                    }
                    SearchItem aindex;
                    // Selection values are split on commas into separate entries, so "a,b" gives
                    // two entries with the same item id and keywords "a" and "b".
                    if (pctrl.m_ItemType == CTRLITEMTYPE.SELECTITEM ||
                        pctrl.m_ItemType == CTRLITEMTYPE.SELECTLIST) {
                        char[] splitchar = new char[] { ',' };
                        string[] values = result.Split(splitchar);
                        for (int j = 0; j < values.Length; j++) {
                            aindex = new SearchItem();
                            aindex.m_Name = pctrl.m_Text;
                            aindex.m_ItemID = pctrl.ItemUniqueID;
                            aindex.m_Keyword = values[j];
                            titleitemList.Add(aindex);
                        }
                    }
                    else {
                        aindex = new SearchItem();
                        aindex.m_Name = pctrl.m_Text;
                        aindex.m_ItemID = pctrl.ItemUniqueID;
                        aindex.m_Keyword = result;
                        titleitemList.Add(aindex);
                    }
                }
            }
            catch (Exception err) {
                DataProcessorsBase.DumpError(err, System.Reflection.MethodBase.GetCurrentMethod(), m_ProcessHandle);
            }
            return titleitemList;
        }
        //UPDATE INDEX TO SEARCH ITEM
        public void UpdateSearchIndex(GroupProfile pUserGroup, PageDataSet theDataIemlist, bool newrecord) {
            try {
                if (theDataIemlist.m_GMSModule == null) {
                    return;
                }
                SearchItemList objIndexList;
                {
                    objIndexList = BuildSearchItemList(pUserGroup, theDataIemlist, 0, newrecord);

                    BzObject objs = new BzObject(m_ProcessHandle);
                    StringBuilder sb = new StringBuilder("DELETE FROM GMSSearch WHERE IndexData=");

                    sb.Append(objIndexList.m_IndexData);
                    sb.Append(" AND ModuleID=");
                    sb.Append(objIndexList.m_ModuleID);
                    objs.DirectExecute(sb.ToString());
                    // The same six columns are set again before every Insert on one BzObject, so
                    // each row carries the current entry's item id and keyword.
                    for (int i = 0; i < objIndexList.Count; i++) {
                        SearchItem aindex = objIndexList[i];
                        objs.AddItem("IndexData", objIndexList.m_IndexData);
                        objs.AddItem("GroupID", objIndexList.m_GroupID);
                        objs.AddItem("ModuleID", objIndexList.m_ModuleID);
                        objs.AddItem("UserID", objIndexList.m_UserID);
                        objs.AddItem("ItemID", aindex.m_ItemID);
                        objs.AddItem("Keyword", aindex.m_Keyword);
                        objs.Insert("GMSSearch");
                    }
                }
            }
            catch (Exception err) {
                DataProcessorsBase.DumpError(err, System.Reflection.MethodBase.GetCurrentMethod(), m_ProcessHandle);
            }
        }
        /// <summary>
        /// Returns an empty string when the IDKEY values are well-formed and unused elsewhere. A
        /// format error from BuildSearchItemList is returned before any query; otherwise the text
        /// names the first keyword already indexed by another record in the same group for the same
        /// item.
        /// </summary>
        public String VerifyUniqueKey(GroupProfile pUserGroup, PageDataSet theDataIemlist, bool newrecord) {
            StringBuilder sb = new StringBuilder();
            try {
                if (theDataIemlist.m_GMSModule == null) {
                    return sb.ToString();
                }
                SearchItemList titleitemList;
                titleitemList = BuildSearchItemList(pUserGroup, theDataIemlist, SEARCHINDEXTYPE.SEARCHINDEXTYPE_IDKEY, newrecord);
                if (titleitemList.m_Message != null) {
                    sb.Append(titleitemList.m_Message);
                    return sb.ToString();
                }


                BzObject objs = new BzObject(m_ProcessHandle);
                StringBuilder sb1;
                for (int i = 0; i < titleitemList.Count; i++) {
                    SearchItem aindex = titleitemList[i];
                    sb1 = new StringBuilder("SELECT ItemID FROM GMSSearch WHERE IndexData<>");
                    sb1.Append(titleitemList.m_IndexData);
                    sb1.Append(" AND GroupID=");
                    sb1.Append(titleitemList.m_GroupID);
                    sb1.Append(" AND Keyword='");
                    // Single quotes are doubled because the keyword is placed inside a SQL string
                    // literal.
                    sb1.Append(aindex.m_Keyword == null ? null : aindex.m_Keyword.Replace("'", "''"));
                    sb1.Append("' AND ItemID=");
                    sb1.Append(aindex.m_ItemID);
                    // The query returns the ItemID of a matching row; any positive value counts as
                    // a duplicate and stops the loop.
                    if (objs.SingleIntValue(sb1.ToString()) > 0) {
                        sb.Append(aindex.m_Name);
                        sb.Append(":“");
                        sb.Append(aindex.m_Keyword);
                        sb.Append("”已经存在!");
                        break;
                    }
                }
            }
            catch (Exception err) {
                DataProcessorsBase.DumpError(err, System.Reflection.MethodBase.GetCurrentMethod(), m_ProcessHandle);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Rebuilds search rows from stored XML. A positive moduleid reindexes that one module row.
        /// Otherwise the XML is the person's basic record, and every single-instance module with
        /// data is reindexed under the given record id.
        /// </summary>
        public void ReindexXMLModules(int recordid, int moduleid, string XMLText) {
            BzObject objs = new BzObject(m_ProcessHandle);

            if (moduleid > 0) {
                GroupProfile pUserGroup;
                GMSModule theModule = GMSModuleCollection.GetModuleInfoByModuleID(moduleid);
                // When the module is not yet known, its schema id is read from XMLSchema, the
                // group profile is fetched, and the lookup is tried again; a missing schema or a
                // second failed lookup ends the call.
                if (theModule == null) {
                    string strQuery = "SELECT SchemaID FROM XMLSchema WHERE RecordID=" + moduleid.ToString();
                    int idx = objs.SingleIntValue(strQuery);
                    if (idx == 0) {
                        return;
                    }
                    pUserGroup = m_OnlineUserList.GetGroupProfile(idx);
                    theModule = GMSModuleCollection.GetModuleInfoByModuleID(moduleid);
                    if (theModule == null) {
                        return;
                    }
                }
                // The group always comes from the module's own schema id, whatever group this
                // instance has.
                pUserGroup = m_OnlineUserList.GetGroupProfile(theModule.m_SchemaID);
                PageDataSet EditObject = new PageDataSet(m_ProcessHandle, theModule, this, pUserGroup);
                EditObject.FromXML(XMLText, GetDictionary(pUserGroup));
                EditObject.RecordID = recordid;
                EditObject.ScanExpressionItem();
                UpdateSearchIndex(pUserGroup, EditObject, false);
                return;
            }

            // The basic-record path takes the group from the person's UserProfile row and returns
            // when that gives 0.
            string strQuery1 = "SELECT GroupID FROM UserProfile WITH(NOLOCK) WHERE RecordID=" + PersonID.ToString();
            int idx1 = objs.SingleIntValue(strQuery1);
            if (idx1 == 0) {
                return;
            }
            GroupProfile pUserGroup1 = m_OnlineUserList.GetGroupProfile(idx1);
            // Parsing replaces the shared record data, so every instance on this person sees the
            // restored content afterwards.
            FromXML(pUserGroup1, XMLText, GetDictionary(pUserGroup1));
            GMSModuleCollection theGMSModuleCollection = m_OnlineUserList.GetGroupControlList(pUserGroup1);
            for (int i = 0; i < theGMSModuleCollection.Count; i++) {
                GMSModule theModule = theGMSModuleCollection[i];
                if (theModule.m_OneToMany) {
                    continue;
                }
                if (!IsModuleHasData(theModule.m_ModuleID)) {
                    continue;
                }
                PageDataSet EditObject = new PageDataSet(m_ProcessHandle, theModule, this, pUserGroup1);
                int iChildCount;
                GetPageEditItem(EditObject, theModule, out iChildCount);
                EditObject.RecordID = recordid;

                // The handle is reset before each module so state from the previous module's
                // expressions does not carry over.
                m_ProcessHandle.Reset();
                EditObject.ScanExpressionItem();
                UpdateSearchIndex(pUserGroup1, EditObject, false);
            }
        }

        //添加一个记录到复录缓冲区
        public void BackupWGMSRecord(int recid) {
            // Only master-mode rows are backed up, by passing the record id to the BACKUPGMS
            // stored procedure.
            if (m_DataBaseType == DATABASETYPE.DATAVERIFICATION) {
                return;
            }
            BzObject objs = new BzObject(m_ProcessHandle);
            objs.AddInputParameter("@RECORDID", recid);
            objs.ExecuteStoreProcedure("BACKUPGMS");
        }
        //电文引起的一个记录的恢复
        public void RestoreWGMSRecord(int recid, int histid) {
            // Runs only in verification mode. RESTOREGMS brings back the history row, then the
            // restored row is re-read, this instance is attached to its person, and that row's
            // search index is rebuilt.
            if (m_DataBaseType != DATABASETYPE.DATAVERIFICATION) {
                return;
            }
            BzObject objs = new BzObject(m_ProcessHandle);
            objs.AddInputParameter("@RECORDID", recid);
            objs.AddInputParameter("@HISTRECORDID", histid);
            objs.ExecuteStoreProcedure("RESTOREGMS");

            string str = "SELECT * FROM " + GMSDatabaseName + "  WHERE RecordID=" + recid.ToString(); ;

            objs.LoadData(str);
            if (objs.EOF) {
                return;
            }
            // Going through the PersonID setter attaches this instance to the restored row's
            // person, loading it into the cache if needed.
            PersonID = objs.ValueInt("PersonID");
            int iModuleID = objs.ValueInt("ModuleID");
            String strXML = objs.ValueString("XMLText");
            objs.CloseQuery();
            ReindexXMLModules(recid, iModuleID, strXML);
        }
        /// <summary>
        /// Returns the newest RecordID for the person and module in the named table; callers treat
        /// values of 1 or more as found.
        /// </summary>
        public int GetWGMSDataRecordID(int PersonID, int moduleid, string databasename) {
            StringBuilder strQuery = new StringBuilder("SELECT TOP 1 RecordID FROM ");
            strQuery.Append(databasename);
            strQuery.Append(" WHERE ModuleID=");
            strQuery.Append(moduleid);
            strQuery.Append(" AND PersonID=");
            strQuery.Append(PersonID);
            strQuery.Append(" ORDER BY RecordID DESC");
            return m_OnlineUserList.GetSingleColumnDataInt(strQuery.ToString());
        }
        public int GetWGMSBasicdRecordID(int PersonID, string databasename) {
            return GetWGMSDataRecordID(PersonID, 0, databasename);
        }

        public int GetModuleLastRecordID(int moduleid) {
            StringBuilder strQuery = new StringBuilder("SELECT TOP 1 RecordID FROM " + GMSDatabaseName + " WHERE PersonID=");
            strQuery.Append(PersonID);
            strQuery.Append(" AND ModuleID=");
            strQuery.Append(moduleid);
            strQuery.Append(" ORDER BY RecordID DESC");
            return m_OnlineUserList.GetSingleColumnDataInt(strQuery.ToString());
        }
        public int GetVerificationRecordID(int GMSid) {
            // Maps a master row to its verification copy through the GMSid column; ModuleID>=0
            // excludes placeholder rows stored with a negative module id.
            string strQuery = "SELECT recordid FROM XML文档复录 WHERE ModuleID>=0 AND GMSid=" + GMSid.ToString();
            return m_OnlineUserList.GetSingleColumnDataInt(strQuery);
        }
        public int GetVerificationMasterRecordID(int recid) {
            // Inverse of GetVerificationRecordID: returns the master row id stored on a
            // verification row.
            string strQuery = "SELECT GMSid FROM XML文档复录 WHERE ModuleID>=0 AND recordid=" + recid.ToString();
            return m_OnlineUserList.GetSingleColumnDataInt(strQuery);
        }

        /// <summary>
        /// For the basic record (ModuleID 0), an existing row is reused; otherwise a new row is
        /// always inserted, with empty content, size 0 and note "Init".
        /// </summary>
        public int CreateInitializeRecord(int PersonID, int ModuleID, int userid) {
            BzObject objs = new BzObject(m_ProcessHandle);
            if (ModuleID == 0) {
                int recordid = GetWGMSBasicdRecordID(PersonID, GMSDatabaseName);
                if (recordid > 0) {
                    return recordid;
                }
            }

            objs.AddDateTimeItem("CreateTime", System.DateTime.Now);
            objs.AddDateTimeItem("LastUpdate", System.DateTime.Now);
            objs.AddItem("UserID", userid);
            objs.AddItem("ModuleID", ModuleID);
            objs.AddItem("PersonID", PersonID);
            objs.AddItem("ParentItemID", 0);
            objs.AddItem("ParentRecordID", 0);
            objs.AddItem("UpdateModuleID", 0);
            objs.AddItem("Notes", "Init");
            objs.AddItem("Size", 0);
            // A verification copy is linked to the person's newest master basic row through GMSID.
            if (m_DataBaseType == DATABASETYPE.DATAVERIFICATION) {
                int iMasterRecordID = GetWGMSBasicdRecordID(PersonID, "XMLMasterTable");
                objs.AddItem("GMSID", iMasterRecordID);
            }
            objs.RecordID = objs.Insert(GMSDatabaseName);
            return objs.RecordID;
        }
        /// <summary>
        /// Inserts a placeholder row with the module id negated, e.g. module 12 is stored as -12.
        /// Lookups for ModuleID 12 do not find it until SaveWGMSRecordModule rewrites ModuleID with
        /// the positive id. Returns 0 without inserting when the edit set has no valid module.
        /// </summary>
        public int CreateEmptyModuleRecord(int userid, PageDataSet EditObject, int reenterid) {
            if (EditObject.ModuleID < 1) {
                return 0;
            }
            EditObject.ModuleHasData = false;
            BzObject objs = new BzObject(m_ProcessHandle);
            string xmldata = EditObject.ToXML(EditObject.GetModuleName());

            objs.AddDateTimeItem("CreateTime", System.DateTime.Now);
            objs.AddItem("UserID", userid);
            objs.AddItem("ModuleID", 0 - EditObject.ModuleID);
            objs.AddItem("PersonID", PersonID);
            objs.AddItem("ParentItemID", 0);
            objs.AddItem("ParentRecordID", 0);
            objs.AddItem("UpdateModuleID", EditObject.ModuleID);
            objs.AddItem("Size", xmldata.Length);
            objs.AddItem("XMLText", xmldata);

            if (m_DataBaseType == DATABASETYPE.DATAVERIFICATION) {
                objs.AddItem("GMSID", reenterid);
            }
            EditObject.RecordID = objs.Insert(GMSDatabaseName);
            return EditObject.RecordID;
        }
        public FormDataList GetOutputDataSet(DataContainer OutputInfo) {
            FormData theItem;
            FormDataList result = new FormDataList();
            for (int i = 0; i < OutputInfo.m_DataList.Count; i++) {
                // Only the part after the last dot names the BasicInfo item, so "exam.weight"
                // reads weight; items missing from BasicInfo are left out of the result.
                string itemname = OutputInfo.m_DataList[i].m_ItemName;
                char[] splitchar = new char[] { '.' };
                String[] pStrName = itemname.Split(splitchar);
                if (pStrName.Length > 1) {
                    itemname = pStrName[pStrName.Length - 1];
                }
                theItem = BasicInfo[itemname];
                if (theItem != null) {
                    result.AddItem(new FormData(theItem));
                }
            }
            return result;
        }
        /// <summary>
        /// Wraps the Person element from the writer overload in a REPORT root carrying the person
        /// id.
        /// </summary>
        public String GetOutputXML(GroupProfile pUserGroup, DataContainer OutputInfo) {
            StringWriter myWriter = new StringWriter();
            XmlTextWriter myXmlWriter = new XmlTextWriter(myWriter);
            myXmlWriter.Formatting = Formatting.Indented;
            myXmlWriter.Indentation = 2;

            myXmlWriter.WriteStartElement("REPORT");
            myXmlWriter.WriteAttributeString("PersonID", PersonID.ToString());

            GetOutputXML(pUserGroup, myXmlWriter, OutputInfo);
            myXmlWriter.WriteEndElement();
            return myWriter.ToString();
        }
        //Write subTree to XML
        public void GetOutputXML(GroupProfile pUserGroup, XmlTextWriter myXmlWriter, DataContainer OutputInfo) {
            try {
                PageDataSet EditObjectData = new PageDataSet(m_ProcessHandle, null, this, pUserGroup);
                myXmlWriter.WriteStartElement("Person");
                myXmlWriter.WriteAttributeString("PersonID", PersonID.ToString());
                for (int i = 0; i < OutputInfo.m_DataList.Count; i++) {
                    ModuleDataItem theData = OutputInfo.m_DataList[i];
                    // Each requested item is resolved through GetLastEntryValue on a fresh edit
                    // set. A missing value is written as a single space, so the element still has
                    // text.
                    object oVal = EditObjectData.GetLastEntryValue(theData.m_ItemName, null);
                    myXmlWriter.WriteStartElement(theData.m_ItemName);
                    if (oVal == null) {
                        myXmlWriter.WriteString(" ");
                    }
                    else {
                        myXmlWriter.WriteString(oVal.ToString());
                    }
                    myXmlWriter.WriteEndElement();
                }
                myXmlWriter.WriteEndElement();
            }
            catch (Exception err) {
                m_ErrorMessage += err.Message;
                DataProcessorsBase.DumpError(err, System.Reflection.MethodBase.GetCurrentMethod(), m_ProcessHandle);
            }
        }

        /// <summary>
        /// Import path for records without a PersonalID: BasicInfo is saved as a module row of its
        /// own module, without backup. BasicInfo then takes that row's id, and a missing or unknown
        /// module is logged and the import stops.
        /// </summary>
        public void SystemModuleDataImport(GroupProfile pUserGroup, int UserID, bool overwrite, bool appendmode) {
            PageDataSet EditObject;

            //导入基本信息
            WGMSRecordSection ModuleData = BasicInfo;
            if (ModuleData.m_ModuleID < 1) {
                DataProcessorsBase.PrintError("ImportWGMSRecord", "0.0.0.0", "模块 can't be import, ModuleName={0}, ModuleID={1}", ModuleData.m_Name, ModuleData.m_ModuleID.ToString());
                return;
            }
            GMSModule theModule = GMSModuleCollection.GetModuleInfoByModuleID(ModuleData.m_ModuleID);
            if (theModule == null) {
                DataProcessorsBase.PrintError("ImportWGMSRecord", "0.0.0.0", "模块 can't be import, ModuleName={0}, ModuleID={1}", ModuleData.m_Name, ModuleData.m_ModuleID.ToString());
                return;
            }
            // A create time that is invalid or before year 1900 is taken from the CreateTime item,
            // and failing that from a fixed fallback constant, which is also stored as the
            // CreateTime item.
            if (ModuleData.m_CreateTime == FormDataList.INVALIDDATETIME || ModuleData.m_CreateTime.Year < 1900) {
                ModuleData.m_CreateTime = ModuleData.ValueDateTime("CreateTime");
                if (ModuleData.m_CreateTime == FormDataList.INVALIDDATETIME) {
                    ModuleData.m_CreateTime = System.DateTime.Parse("2006-09-21 00:00");
                    ModuleData.AddDateTimeItem("CreateTime", ModuleData.m_CreateTime);
                }
            }
            EditObject = new PageDataSet(m_ProcessHandle, theModule, this, pUserGroup);
            EditObject.ScanExpressionItem();
            EditObject.AppendArray(ModuleData);

            SaveWGMSRecordModule(pUserGroup, UserID, EditObject, false, "Import");

            ModuleData.RecordID = EditObject.RecordID;
        }

        /// <summary>
        /// Imports a whole-record XML for the group. The person is found by PersonalID, or created,
        /// in UserProfile; then the basic record, exam sections and sub-module sections are written
        /// in that order. Parsing fills this instance's shared BasicInfo, ExamInfo and OthersInfo.
        /// </summary>
        public void ImportWGMSRecord(GroupProfile pUserGroup, int UserID, string xmltext, bool overwrite, bool appendmode, bool suppressexpression) {
            PageDataSet EditObject;
            GMSModule aModule = m_OnlineUserList.m_GlobalModuleList["UserProfile"];
            FromXML(pUserGroup, xmltext, pUserGroup.GetGroupDictionary());

            //先装载基本的个人信息和ID信息(学类号部分)
            PageDataSet UserDataObject = new PageDataSet(m_ProcessHandle, aModule, this, pUserGroup);
            int ItemCount;
            // The UserProfile edit set is filled from the parsed BasicInfo, so identity and name
            // come from the imported XML.
            GetPageEditItem(UserDataObject, aModule, out ItemCount);

            string PersonalID = UserDataObject.ValueString("PersonalID");
            if (PersonalID.Length == 0) {
                SystemModuleDataImport(pUserGroup, UserID, overwrite, appendmode);
                return;
            }

            ChineseIDCard aIDCard = new ChineseIDCard(PersonalID);
            // An invalid identity number stops the import silently, after the XML has already been
            // parsed into memory.
            if (!aIDCard.IsValid) {
                return;
            }

            // The login password is set to the last four characters of PersonalID, and the access
            // level and group fields are fixed for imported persons.
            UserDataObject.AddItem("密码", PersonalID.Substring(PersonalID.Length - 4));
            UserDataObject.AddItem("访问级别", 20);
            UserDataObject.AddItem("注册病人", pUserGroup.m_GroupID);
            UserDataObject.AddItem("GroupID", pUserGroup.m_GroupID);
            UserDataObject.ScanExpressionItem();

            // The id is assigned directly on the shared object, not through the PersonID setter,
            // so no cache lookup or reattach happens.
            m_PersonGMS.m_PersonID = UserDataObject.SingleIntValue("SELECT RecordID FROM UserProfile WITH(NOLOCK) where PersonalID='" + PersonalID.Replace("'", "''") + "'");
            // When overwrite is false, an existing person ends the import without changing
            // anything in the database.
            if (!overwrite && m_PersonGMS.m_PersonID > 0) {
                return;
            }

            if (m_PersonGMS.m_PersonID > 0) {
                UserDataObject.Update("UserProfile", m_PersonGMS.m_PersonID);
            }
            else {
                m_PersonGMS.m_PersonID = UserDataObject.Insert("UserProfile");
            }

            //覆盖模式
            if (!appendmode) {
                string strDelete = "DELETE FROM " + GMSDatabaseName + " WHERE PersonID=" + m_PersonGMS.m_PersonID.ToString();
                m_OnlineUserList.DirectExecute(strDelete);
            }

            // Since the old rows may have been deleted, this either reuses or creates the basic
            // row.
            BasicInfo.RecordID = CreateInitializeRecord(m_PersonGMS.m_PersonID, 0, UserID);

            //导入基本信息
            GMSModule theModule;
            GMSModuleCollection theGMSModuleCollection = m_OnlineUserList.GetGroupControlList(pUserGroup);
            // Each single-instance module's fields are copied out of BasicInfo, optionally
            // recomputed by expressions, copied back, and marked as created before the basic row
            // is saved once with UpdateModuleID 0.
            for (int i = 0; i < theGMSModuleCollection.Count; i++) {
                theModule = theGMSModuleCollection[i];
                if (theModule.m_OneToMany) {
                    continue;
                }
                EditObject = new PageDataSet(m_ProcessHandle, theModule, this, pUserGroup);
                GetPageEditItem(EditObject, theModule, out ItemCount);
                EditObject.RecordID = 0;
                if (!suppressexpression) {
                    EditObject.ScanExpressionItem();
                }
                UpdatePageEditItem(EditObject);
                SetCreateTime(theModule.m_ModuleID);
            }

            BasicInfo.m_LastUpdate = System.DateTime.Now;
            SaveWGMSRecordBasic(pUserGroup, UserID, 0, "Import");
            //导入检查数据
            for (int i = 0; i < ExamInfo.Count; i++) {
                try {
                    WGMSRecordSection ModuleData = ExamInfo[i];
                    if (ModuleData.m_ModuleID < 1) {
                        DataProcessorsBase.PrintError("ImportWGMSRecord", "0.0.0.0", "模块 can't be import, ModuleName={0}, ModuleID={1}", ModuleData.m_Name, ModuleData.m_ModuleID.ToString());
                        continue;
                    }
                    theModule = GMSModuleCollection.GetModuleInfoByModuleID(ModuleData.m_ModuleID);
                    if (theModule == null) {
                        DataProcessorsBase.PrintError("ImportWGMSRecord", "0.0.0.0", "模块 can't be import, ModuleName={0}, ModuleID={1}", ModuleData.m_Name, ModuleData.m_ModuleID.ToString());
                        continue;
                    }
                    if (ModuleData.m_CreateTime == FormDataList.INVALIDDATETIME || ModuleData.m_CreateTime.Year < 1900) {
                        ModuleData.m_CreateTime = ModuleData.ValueDateTime("CreateTime");
                        if (ModuleData.m_CreateTime == FormDataList.INVALIDDATETIME) {
                            ModuleData.m_CreateTime = System.DateTime.Parse("2006-09-21 00:00");
                            ModuleData.AddDateTimeItem("CreateTime", ModuleData.m_CreateTime);
                        }
                    }

                    EditObject = new PageDataSet(m_ProcessHandle, theModule, this, pUserGroup);

                    // An existing row is matched by person, module and create time with no parent;
                    // a match is updated, otherwise RecordID 0 makes SaveWGMSRecordModule insert.
                    StringBuilder sb = new StringBuilder("SELECT RecordID FROM " + GMSDatabaseName + " WHERE ParentRecordID=0 and ParentItemID=0 and PersonID=");
                    sb.Append(m_PersonGMS.m_PersonID);
                    sb.Append(" AND ModuleID=");
                    sb.Append(ModuleData.m_ModuleID);
                    sb.Append(" AND CreateTime='");
                    sb.Append(ModuleData.m_CreateTime.ToString());
                    sb.Append("'");
                    EditObject.RecordID = UserDataObject.SingleIntValue(sb.ToString());
                    EditObject.AppendArray(ModuleData);
                    if (!suppressexpression) {
                        EditObject.ScanExpressionItem();
                    }
                    SaveWGMSRecordModule(pUserGroup, UserID, EditObject, true, "Import");
                    ModuleData.RecordID = EditObject.RecordID;
                }
                catch (Exception err) {
                    DataProcessorsBase.DumpError(err, System.Reflection.MethodBase.GetCurrentMethod(), m_ProcessHandle);
                }
            }
            for (int i = 0; i < OthersInfo.Count; i++) {
                try {
                    WGMSRecordSection ModuleData = OthersInfo[i];
                    if (ModuleData.m_ModuleID < 1) {
                        DataProcessorsBase.PrintError("ImportWGMSRecord", "0.0.0.0", "子模块 can't be import, ModuleName={0}, ModuleID={1}", ModuleData.m_Name, ModuleData.m_ModuleID.ToString());
                        continue;
                    }
                    theModule = GMSModuleCollection.GetModuleInfoByModuleID(ModuleData.m_ModuleID);
                    if (theModule == null) {
                        DataProcessorsBase.PrintError("ImportWGMSRecord", "0.0.0.0", "子模块 can't be import, ModuleName={0}, ModuleID={1}", ModuleData.m_Name, ModuleData.m_ModuleID.ToString());
                        continue;
                    }
                    if (ModuleData.m_CreateTime == FormDataList.INVALIDDATETIME) {
                        ModuleData.m_CreateTime = ModuleData.ValueDateTime("CreateTime");
                        if (ModuleData.m_CreateTime == FormDataList.INVALIDDATETIME) {
                            ModuleData.m_CreateTime = System.DateTime.Parse("2006-09-21 00:00");
                            ModuleData.AddDateTimeItem("CreateTime", ModuleData.m_CreateTime);
                        }

                    }
                    EditObject = new PageDataSet(m_ProcessHandle, theModule, this, pUserGroup);
                    if (!suppressexpression) {
                        EditObject.ScanExpressionItem();
                    }
                    // Sub-module rows are matched by parent record id and parent item id as well
                    // as by create time.
                    if (!ExpressionItem.IsEmpty(ModuleData.m_CreateTime)) {
                        StringBuilder sb = new StringBuilder("SELECT RecordID FROM " + GMSDatabaseName + " WHERE PersonID=");
                        sb.Append(m_PersonGMS.m_PersonID);
                        sb.Append(" AND ModuleID=");
                        sb.Append(ModuleData.m_ModuleID);
                        sb.Append(" AND ParentRecordID=");
                        sb.Append(ModuleData.ParentRecordID);
                        sb.Append(" AND ParentItemID=");
                        sb.Append(ModuleData.m_ParentItemID);
                        sb.Append(" AND CreateTime='");
                        sb.Append(ModuleData.m_CreateTime.ToString());
                        sb.Append("'");
                        EditObject.RecordID = UserDataObject.SingleIntValue(sb.ToString());
                    }
                    EditObject.AppendArray(ModuleData);
                    // A sub-module whose parent has no record id, for example because its exam
                    // section was skipped, is logged and not saved.
                    if (ModuleData.m_ParentItem == null || ModuleData.m_ParentItem.RecordID < 1) {
                        DataProcessorsBase.PrintError("ImportWGMSRecord", "0.0.0.0", "子模块 can't be import, Can'tfound it's parent module, ModuleName={0}, ModuleID={1}", ModuleData.m_Name, ModuleData.m_ModuleID.ToString());
                        continue;
                    }
                    SaveWGMSRecordModule(pUserGroup, UserID, EditObject, true, "Import");
                }
                catch (Exception err) {
                    DataProcessorsBase.DumpError(err, System.Reflection.MethodBase.GetCurrentMethod(), m_ProcessHandle);
                }
            }
            RuntimeInfoWriter.RuntimeReport(m_ProcessHandle, "PersonalID={0}, RecordID={1}", PersonalID, m_PersonGMS.m_PersonID);
        }

        //用于数据整合的函数
        public void UpdateListModuleData(GroupProfile pUserGroup, int moduleid) {
            // Builds an edit set for the module and refreshes its stored row; an unknown module id
            // does nothing.
            GMSModule theModule = GMSModuleCollection.GetModuleInfoByModuleID(moduleid);
            if (theModule == null) {
                return;
            }
            PageDataSet pDataSet = new PageDataSet(m_ProcessHandle, theModule, this, pUserGroup);
            UpdateListModuleData(pUserGroup, pDataSet);
        }

        //用于数据整合的函数
        public void UpdateListModuleData(GroupProfile pUserGroup, PageDataSet EditObject) {
            try {
                GMSModule theModule = EditObject.m_GMSModule;
                // The newest row for the module is reused, or a placeholder row is created. Its
                // expressions are then recomputed and the row is saved as user 0 with note
                // "AutoUpdate", without backup.
                EditObject.RecordID = GetWGMSDataRecordID(PersonID, theModule.m_ModuleID, GMSDatabaseName);
                if (EditObject.RecordID < 1) {
                    EditObject.RecordID = CreateEmptyModuleRecord(0, EditObject, 0);
                }
                EditObject.ScanExpressionItem();
                SaveWGMSRecordModule(pUserGroup, 0, EditObject, false, "AutoUpdate");
            }
            catch (Exception err) {
                DataProcessorsBase.DumpError(err, System.Reflection.MethodBase.GetCurrentMethod(), m_ProcessHandle);
            }
        }

        public bool IsProjectAccessable(int ProjectID) {
            //用于检查当前病人是否适合该项目
            if (m_CurrentProject.m_RecordID == 0) {
                return true;
            }
            if (ProjectID > 0) {
                if (m_CurrentProject.m_RecordID != ProjectID) {
                    return false;
                }
            }
            else if (m_CurrentProject.m_HideOthers) {
                //属于其他项目的模块
                return false;
            }
            return true;
        }

        public bool IsModuleAccessableForTheCurrentProject(int moduleid) {
            //用于检查当前病人是否适合该项目
            if (m_CurrentProject.m_RecordID == 0) {
                return true;
            }
            if (moduleid > 0 && m_CurrentProject.m_OptionsList != null) {
                if (m_CurrentProject.HasOption(moduleid.ToString())) {
                    return true;
                }
                return false;
            }
            return true;
        }

        public void SetCurrentProject(ProjectProfile prj) {
            m_CurrentProject = prj;
            // The person code is read from the project's named BasicInfo item at the moment the
            // project is set and does not follow later edits.
            if (m_CurrentProject.m_PersonCodeName != null && m_CurrentProject.m_PersonCodeName.Length > 0) {
                m_PersonCode = BasicInfo.ItemString(m_CurrentProject.m_PersonCodeName);
            }
            else {
                m_PersonCode = null;
            }
        }

        /// <summary>
        /// Updates the modules visible condition.
        /// </summary>
        public void UpdateVisibleCondition(GroupProfile pUserGroup, int PersonID, int userid) {
            //先清除以前设置的显示属性；因为要重新计算;
            RemoveAllModuleVisibleFlage();

            // Each step only writes flags into ModuleState; they are persisted once, together, at
            // the end.
            UpdateModuleVisibleCondition(pUserGroup, PersonID);

            UpdateMenuVisibleCondition(pUserGroup, PersonID);

            UpdateProjectVisibleCondition(pUserGroup, PersonID);

            SaveWGMSRecordModuleState(pUserGroup);
            // Raised so the access rights based on these flags are rebuilt on next use.
            NeedUpdateAccessRights = true;
        }

        /// <summary>
        /// Updates the Module visible condition.
        /// </summary>
        public void UpdateModuleVisibleCondition(GroupProfile pUserGroup, int PersonID) {
            BzObject objs = new BzObject(m_ProcessHandle);
            StringBuilder sb = new StringBuilder();
            try {

                // Conditions are evaluated against a UserProfile edit set holding a copy of
                // BasicInfo, so scripts see the person's current basic values.
                PageDataSet EditObjectData = new PageDataSet(m_ProcessHandle, WebPageLib.GetGlobalPageModuleInfo("UserProfile"), this, pUserGroup);
                EditObjectData.AppendArray(BasicInfo);

                sb.Append("SELECT RecordID, VisibleCondition FROM ModuleInfo WHERE HasExpression=1 AND GroupID IN (");
                sb.Append(PageDataSet.GetPersonAllGroupQueryString(pUserGroup.m_GroupID, PersonID));
                sb.Append(")");

                objs.OpenQuery(sb.ToString(), 0);
                while (!objs.EOF) {
                    int recordid = objs.ValueInt("RecordID");
                    string strconvert = objs.ValueString("VisibleCondition");
                    // The upper-cased result "TRUE" stores true, while "", "FALSE" or anything
                    // else stores false; other values are also logged.
                    strconvert = EditObjectData.ScriptExecute(strconvert).ToString().ToUpper();
                    bool hide;
                    if (strconvert == "") {
                        hide = false;
                    }
                    else if (strconvert == "TRUE") {
                        hide = true;
                    }
                    else if (strconvert == "FALSE") {
                        hide = false;
                    }
                    else {
                        hide = false;
                        RuntimeInfoWriter.RuntimeReport("UpdateModuleVisibleCondition return (Treu/False) result=", strconvert);
                    }
                    // Called with the hide variable as its second argument, so IsModuleVisible
                    // later returns true for modules whose condition gave TRUE.
                    SetModuleVisible(recordid, hide);
                    objs.MoveNext();
                }
            }
            catch (Exception err) {
                DataProcessorsBase.DumpError(err, System.Reflection.MethodBase.GetCurrentMethod(), m_ProcessHandle);
            }
            finally {
                objs.CloseQuery();
            }
        }

        /// <summary>
        /// Updates the menu visible condition.
        /// </summary>
        public void UpdateMenuVisibleCondition(GroupProfile pUserGroup, int PersonID) {
            BzObject objs = new BzObject(m_ProcessHandle);
            StringBuilder sb = new StringBuilder();
            try {
                PageDataSet EditObjectData = new PageDataSet(m_ProcessHandle, WebPageLib.GetGlobalPageModuleInfo("UserProfile"), this, pUserGroup);
                EditObjectData.AppendArray(BasicInfo);

                // Only menu entries of this application's AppID with an expression, in the
                // person's groups, are evaluated.
                sb.Append("SELECT RecordID, VisibleCondition FROM MenuSetting WHERE AppID=" + m_OnlineUserList.m_AppID.ToString() + " AND  HasExpression=1 AND GroupID IN (");
                sb.Append(PageDataSet.GetPersonAllGroupQueryString(pUserGroup.m_GroupID, PersonID));
                sb.Append(")");

                objs.OpenQuery(sb.ToString(), 0);
                while (!objs.EOF) {
                    int recordid = objs.ValueInt("RecordID");
                    string strconvert = objs.ValueString("VisibleCondition");
                    object result = EditObjectData.ScriptExecute(strconvert);
                    // ExpressionItem.IsTrue converts the script result, and that boolean is what
                    // IsMenuVisible returns later.
                    SetMenuVisible(recordid, ExpressionItem.IsTrue(result));
                    objs.MoveNext();
                }
            }
            catch (Exception err) {
                DataProcessorsBase.DumpError(err, System.Reflection.MethodBase.GetCurrentMethod(), m_ProcessHandle);
            }
            finally {
                objs.CloseQuery();
            }
        }

        /// <summary>
        /// Updates the project visible condition.
        /// </summary>
        /// <param name="pUserGroup">The p user group.</param>
        public void UpdateProjectVisibleCondition(GroupProfile pUserGroup, int PersonID) {
            BzObject objs = new BzObject(m_ProcessHandle);
            StringBuilder sb = new StringBuilder();
            try {
                PageDataSet EditObjectData = new PageDataSet(m_ProcessHandle, WebPageLib.GetGlobalPageModuleInfo("UserProfile"), this, pUserGroup);
                EditObjectData.AppendArray(BasicInfo);

                // Same evaluation as for menus, over ResearchProject rows of the person's groups;
                // IsProjectVisible returns the stored result.
                sb.Append("SELECT RecordID, VisibleCondition FROM ResearchProject WHERE HasExpression=1 AND GroupID IN (");
                sb.Append(PageDataSet.GetPersonAllGroupQueryString(pUserGroup.m_GroupID, PersonID));
                sb.Append(")");

                objs.OpenQuery(sb.ToString(), 0);
                while (!objs.EOF) {
                    int recordid = objs.ValueInt("RecordID");
                    string strconvert = objs.ValueString("VisibleCondition");
                    object result = EditObjectData.ScriptExecute(strconvert);
                    SetProjectVisible(recordid, ExpressionItem.IsTrue(result));
                    objs.MoveNext();
                }
            }
            catch (Exception err) {
                DataProcessorsBase.DumpError(err, System.Reflection.MethodBase.GetCurrentMethod(), m_ProcessHandle);
            }
            finally {
                objs.CloseQuery();
            }
        }
        public void SetBaseInfoTempValue(string theKey, Object result) {
        }
        
    }

}
