/*
 * Handles application startup, page-type binding and error redirects, and loads module
 * definitions, item dictionaries and access rights from the database into shared in-memory
 * collections. SystemStart loads settings and, on a first start only, starts the background thread
 * and timers. LoadModuleCategorySetting builds the category list that LoadModuleSetting then fills
 * with modules under m_LockerLoadSchema. BuildLocalItemDictionary turns a group's loaded modules
 * into its dictionaries and also feeds the shared global dictionary. The GetXxxModuleID helpers
 * look up fixed-name ModuleInfo rows and, when asked, create or patch them and their XMLSchema
 * item rows.
 */
using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Text;
using System.Web;

namespace MelraBex
{
public partial class ActiveUserList : DataProcessorsBase
{

    /// <summary>
    /// Runs startup or restart. Settings and the IP address list are reloaded every time, while the
    /// session list, background thread, timers and developer lookups run only when isrestart is
    /// false.
    /// </summary>
    protected virtual void SystemStart(bool isrestart)
    {
        // A second concurrent call is refused here. It logs the caller's stack trace and returns
        // before the try block, so ProcessEnd is never called for a start that did not acquire the
        // locker.
        if (!SystemStartupLocker.ProcessStart(null)) {
            string strTrace = GetStackTraceWithMethods(1);
            RuntimeInfoWriter.RuntimeReport("????? SystemStart is running, StackTrace: {0}", strTrace);
            return;
        }

        try {
            CheckRegistry();
            LoadSystemSetting();
            FinalizeSetting();
            LoadSystemFlags();
            SystemPerformance.AddCheckPoint("LoadSystemSetting");

            // A restart skips this block, so the existing thread and alarm timers are kept rather
            // than replaced by new ones.
            if (!isrestart) {
                ActiveUserConnections.Cache.BuildUserSessionDataList();
                SystemPerformance.AddCheckPoint("BuildUserSessionDataList");

                m_JobProcessThread = new ProcessTriggers("Background", 500, BackgroundMainThread);
                Utils.ProcessMessage(" *** Setup BackgroundMainThread Start *** ");
                BasicAccessLog("SYS", null, 0, "! Application Start");



                // Each timer's third argument matches the interval in its name (10, 5 and 30).
                m_TenMinutesEvery = new AlarmTimer("TenMinutes", RunEveryTenMinutes, 10);
                m_FiveMinuteAlarmClock = new AlarmTimer("FiveMinutes", RunEveryFiveMinutes, 5);
                m_ThirtyMinuteAlarmClock = new AlarmTimer("ThirtyMinutes", RunEveryThirtyMinutes, 30);
                GetDeveloperIPAddress();
                if (m_7902Site == false)
                    GetMaxUnfinishedRequested();

            }
            // This runs on both start and restart, after the settings above are loaded.
            BuildIPAddressList();
            SystemPerformance.AddCheckPoint("BuildIPAddressList");
            // Returning inside try still runs the finally block, so ProcessEnd is reached on
            // success, on an early return and after a logged exception.
            return;
        } catch (Exception ex) {
            DumpError(ex);
        } finally {
            SystemStartupLocker.ProcessEnd();
        }
    }
    /// <summary>
    /// The base returns null, which makes ScanCurrentAssembly do nothing when it is given a null
    /// assembly; overrides can return a path to load instead.
    /// </summary>
    public virtual string GetIntegratedAssemblyFile()
    {
        return null;
    }
    public void ScanCurrentAssembly(Assembly currentAssembly)
    {
        try {
            // With no assembly passed in, the file named by GetIntegratedAssemblyFile is loaded. A
            // null path or a missing file ends the method quietly.
            if ((object)currentAssembly == null) {
                //current class is a part of business library, its assembly included
                string filePath = GetIntegratedAssemblyFile();
                if (filePath == null) return;
                if (!File.Exists(filePath)) return;
                currentAssembly = Assembly.LoadFrom(filePath);
            }
            m_CodeBasePath = currentAssembly.CodeBase;
            if (m_CodeBasePath.StartsWith("file:///")) {
                m_CodeBasePath = new Uri(m_CodeBasePath).LocalPath;
            }
            m_CodeBaseName = currentAssembly.ManifestModule.Name;
            SiteAccessControl.AssemblyDLLPath = m_CodeBasePath;
            SiteAccessControl.AssemblyDLLName = m_CodeBaseName;
            FileInfo fileinfo = new FileInfo(SiteAccessControl.AssemblyDLLPath);
            // VersionBuiltTime is left as it was when the assembly file cannot be found.
            if (fileinfo.Exists) {
                VersionBuiltTime = fileinfo.LastWriteTime;
            }
            foreach (Type theType in currentAssembly.GetTypes()) {
                if (theType.Namespace == "www.marcxml.com") {
                    string tmpName = theType.Name;
                    // Type names starting with "<>" are skipped, as are the fixed list of non-page
                    // type names that follows.
                    if (tmpName.StartsWith("<>")) continue;
                    if (tmpName == "Test") continue;
                    if (tmpName == "AsyncBatchProcess") continue;
                    if (tmpName == "CirculationBase") continue;
                    if (tmpName == "Global") continue;
                    if (tmpName == "CSLNUntility") continue;
                    if (tmpName == "CSLNService") continue;
                    if (tmpName == "CSLNLink") continue;
                    if (tmpName == "XMLRecord") continue;
                    if (tmpName == "CSLNUntility") continue;
                    if (tmpName == "Rss") continue;
                    if (tmpName == "ExternalLinkImport") continue;
                    if (tmpName == "TableLookup") continue;
                    if (tmpName == "InstallUntility") continue;
                    if (tmpName == "ContentProperty") continue;
                    if (tmpName == "ContentSelection") continue;
                    // The type "_default" is looked up under the page key "default".
                    if (tmpName == "_default") {
                        tmpName = "default";
                    }
                    PageProperties pageProp = m_ApplicationPages[tmpName];
                    // Only a page entry with a non-empty file name receives the type; otherwise
                    // IsCenterSystem is called and the type is not bound.
                    if (pageProp.m_FileName.Length > 0) {
                        pageProp.m_AssemblyType = theType;
                    } else {
                        IsCenterSystem();
                    }
                }
            }
            RuntimeInfoWriter.RuntimeReport("Load Assembly type from :" + currentAssembly.CodeBase);
        } catch (Exception ex) {
            DumpError(ex, MethodInfo.GetCurrentMethod(), GetDefaultProcessHandle());
        }
    }
    /// <summary>
    /// Maps an unhandled exception to a redirect page name, or to null. Only an exception whose
    /// exact type name is System.Web.HttpException with code 404 can produce a non-null result;
    /// every other case is logged and returns null.
    /// </summary>
    public string ApplicationError(Exception ex, string ScriptName, string ipadr)
    {
        if (ex.GetType().FullName == "System.Web.HttpException") {
            HttpException htex = (HttpException)ex;
            if (htex.GetHttpCode() == 404) {
                DumpError(ex);
                string pagename;
                // The page name is the text after the last "/", for example "/app/missing.aspx"
                // gives "missing.aspx"; a name with no slash is used whole.
                int pos = ScriptName.LastIndexOf("/");
                if (pos >= 0) {
                    pagename = ScriptName.Substring(pos + 1);
                } else {
                    pagename = ScriptName;
                }
                string strredirect = ErrorRedircetPage();
                // When the missing page is the error page itself (compared case-insensitively),
                // null is returned, so a 404 on the error page does not point back to that same
                // page.
                if (string.Compare(strredirect, pagename, true) == 0) return null;
                return strredirect;
            }
            string info10 = "[Application_Error] HttpCode:" + htex.GetHttpCode().ToString() + ", Message:" + ex.Message;
            DumpError(ex);
            return null;
        }
        string info12 = "[Application_Error]:" + ex.StackTrace + ", Message:" + ex.Message;
        DumpError(ex);
        return null;
    }
    /// <summary>
    /// Reads server name and local address from the current HTTP request, so it needs a live
    /// HttpContext; any failure is logged and leaves the flags unchanged.
    /// </summary>
    public virtual void InitializeApplication()
    {
        try {
            System.Web.HttpRequest request = HttpContext.Current.Request;
            m_ServerName = request.ServerVariables["SERVER_NAME"];
            m_ServerIPAddress = request.ServerVariables["LOCAL_ADDR"];
            // Matching one of the listed address prefixes, or the loopback address, sets the
            // m_7902Site, access-log and debug flags and developer user ID 7. SystemStart later
            // reads m_7902Site to decide whether to call GetMaxUnfinishedRequested.
            if (m_ServerIPAddress.StartsWith("203.0.113.70") || m_ServerIPAddress.StartsWith("203.0.113.66") || m_ServerIPAddress == "::1") {
                m_7902Site = true;
                m_AccessLog = true;
                m_SystemDebug = true;
                m_DeveloperUserID = 7;
            }
            // An exact match with TARGETSERVERIPADDR enables the access log and self-update; this
            // check is independent of the one above, and both can apply.
            if (m_ServerIPAddress == TARGETSERVERIPADDR) {
                m_AccessLog = true;
                m_SelfUpdateable = true;
            }
        } catch (Exception ex) {
            DumpError(ex);
        }
    }
    /// <summary>
    /// Reports each .aspx file in the folder that has no page entry, or whose entry has an empty
    /// file name. It only logs and changes no state.
    /// </summary>
    public void ScanProgramFile(string path)
    {
        try {
            FileInfo[] files = Utils.GetDirectoryFileList(path);
            foreach (FileInfo file in files) {
                // The file name is lower-cased before lookup, so the page keys are matched in
                // lower case.
                string tmpName = file.Name.ToLower();
                if (tmpName.EndsWith(".aspx")) {
                    PageProperties pageProp = m_Application.m_ApplicationPages[tmpName];
                    if (pageProp == null || pageProp.m_FileName.Length == 0) {
                        RuntimeInfoWriter.RuntimeReport("GetPageObject Can't Found Page: {0}", file.FullName);
                    }
                }
            }
        } catch (Exception ex) {
            DumpError(ex, MethodInfo.GetCurrentMethod(), GetDefaultProcessHandle());
        }
    }
    /// <summary>
    /// Replaces the group's two local dictionaries with new ones, then fills them from the
    /// dictionary items of each module in the group's list.
    /// </summary>
    public void BuildLocalItemDictionary(GroupProfile thegroup)
    {
        thegroup.m_LocalItemDictionary = new ItemDictionary();
        thegroup.m_LocalBaseItemDictionary = new ItemDictionary();
        for(int modulei = 0; modulei< thegroup.m_LocalModuleCtrlList.Count; modulei++){
            GMSModule pmodule = thegroup.m_LocalModuleCtrlList[modulei];
            foreach (InputControl pInputControl in pmodule.AllValues) {
                // A dictionary item goes into the local dictionary, into the base dictionary as
                // well when its module's m_Type is 1, and into the shared m_GlobalItemDictionary.
                // The global dictionary is not reset here, so every call adds to it.
                if (pInputControl.IsDictionaryItem) {
                    thegroup.m_LocalItemDictionary.Add(pInputControl);
                    if (pmodule.m_Type == 1) {
                        thegroup.m_LocalBaseItemDictionary.Add(pInputControl);
                    }
                    m_GlobalItemDictionary.Add(pInputControl);
                }
            }
        }
        // The extra CreateTime and UserProfile items are added before sorting, so they take their
        // place in the sorted list.
        BuildLoaclItemDictionary(thegroup.m_LocalItemDictionary);
        thegroup.m_LocalItemDictionary.m_ItemSortList.Sort();
        thegroup.m_LocalModuleCtrlList.CreateModuleIndex();

    }
    /// <summary>
    /// Deletes module-category (Category=0) rights for one group and target. A negative accessid
    /// drops the AccessID filter and ALL drops the type filter, so (5, 9, -1, ALL) deletes every
    /// Category 0 row for group 5, target 9.
    /// </summary>
    public void RemoveUserAcessRights(int groupid, int targetid, int accessid, ACCESSRIGHTSTYPE type)
    {
        StringBuilder strb = new StringBuilder("DELETE FROM AccessRights WHERE Category=0 AND GroupID=");
        strb.Append(groupid);
        strb.Append(" AND targetid=");
        strb.Append(targetid);
        if (accessid >= 0) {
            strb.Append(" AND accessid=");
            strb.Append(accessid);
        }
        if (type != ACCESSRIGHTSTYPE.ALL) {
            strb.Append(" AND TargetType=");
            strb.Append(System.Convert.ToInt16(type));
        }
        DirectExecute(strb.ToString());
    }
    /// <summary>
    /// Returns the SchemaID stored on the XMLSchema row whose RecordID equals the given id.
    /// </summary>
    public int GetModuleOwner(int moduleid)
    {
        string ssqlQuery = "SELECT SchemaID from XMLSchema where RecordID=" + moduleid.ToString();
        return GetSingleColumnDataInt(ssqlQuery);
    }
    /// <summary>
    /// Loads every Category 0 rights row with a positive AccessID for the target and type. A
    /// groupid of zero or less drops the group filter and spans all groups.
    /// </summary>
    public ObjectIndexContainer<AccessRights> GetModuleAccessRightsList(int groupid, int targetid, ACCESSRIGHTSTYPE type)
    {
        BzObject defaultRs = new BzObject(GetDefaultProcessHandle());
        ObjectIndexContainer<AccessRights> AccessRightsList = new ObjectIndexContainer<AccessRights>();
        try {

            StringBuilder strb = new StringBuilder("SELECT AccessRights, AccessID FROM AccessRights WHERE Category=0 AND AccessID>0 AND TargetType=");
            strb.Append(System.Convert.ToInt16(type));
            strb.Append(" AND targetid=");
            strb.Append(targetid);
            if (groupid > 0) {
                strb.Append(" AND GroupID=");
                strb.Append(groupid);
            }
            defaultRs.OpenQuery(strb.ToString());
            while (!defaultRs.EOF) {
                string _rights = defaultRs.ValueString("AccessRights");
                AccessRights arights = new AccessRights();
                // Each row's XML is parsed into a new object; target, type and access ID are then
                // set from the query, and the user level is fixed at 100.
                arights.FromXML(_rights);
                arights.m_TargetID = targetid;
                arights.m_Type = (short)type;
                arights.m_AccessID = defaultRs.ValueInt("AccessID");
                arights.m_UserLevel = 100;
                AccessRightsList.Add(arights);
                defaultRs.MoveNext();
            }
        } catch (Exception ex) {
            DumpError(ex);
        } finally {
            defaultRs.Dispose();
        }
        return AccessRightsList;
    }
    /// <summary>
    /// Same query shape as GetModuleAccessRights, but reads project rights (Category=1) and returns
    /// the parsed XML of the single value.
    /// </summary>
    public AccessRights GetProjectAccessRights(int groupid, int targetid, ACCESSRIGHTSTYPE type, int accessid)
    {
        AccessRights arights = new AccessRights();
        StringBuilder strb = new StringBuilder("SELECT AccessRights FROM AccessRights WHERE Category=1 AND TargetType=");
        strb.Append(System.Convert.ToInt16(type));
        strb.Append(" AND targetid=");
        strb.Append(targetid);
        strb.Append(" AND accessid=");
        strb.Append(accessid);
        if (groupid > 0) {
            strb.Append(" AND GroupID=");
            strb.Append(groupid);
        }

        string _rights = GetSingleColumnDataString(strb.ToString());
        arights.FromXML(_rights);
        arights.m_TargetID = targetid;
        arights.m_Type = (short)type;
        arights.m_AccessID = accessid;
        return arights;
    }
    /// <summary>
    /// Reads one module-rights (Category=0) XML value for target, type and access ID, optionally
    /// narrowed to a group, and stamps the query keys onto the parsed object.
    /// </summary>
    public AccessRights GetModuleAccessRights(int groupid, int targetid, ACCESSRIGHTSTYPE type, int accessid)
    {
        AccessRights arights = new AccessRights();
        StringBuilder strb = new StringBuilder("SELECT AccessRights FROM AccessRights WHERE Category=0 AND TargetType=");
        strb.Append(System.Convert.ToInt16(type));
        strb.Append(" AND targetid=");
        strb.Append(targetid);
        strb.Append(" AND accessid=");
        strb.Append(accessid);
        if (groupid > 0) {
            strb.Append(" AND GroupID=");
            strb.Append(groupid);
        }

        string _rights = GetSingleColumnDataString(strb.ToString());
        arights.FromXML(_rights);
        arights.m_TargetID = targetid;
        arights.m_Type = (short)type;
        arights.m_AccessID = accessid;
        return arights;
    }
    /// <summary>
    /// Empties each category of the global module list under the schema lock, then reloads the list
    /// and rebuilds the item dictionary. LoadModuleSetting replaces m_ModuleCategoryList with newly
    /// read categories.
    /// </summary>
    public void ReloadSystemSchemaSetting()
    {
        lock (m_LockerLoadSchema) {
            for (int pi = 0; pi < m_GlobalModuleList.m_ModuleCategoryList.Count; pi++) {
                ModuleCategory category = m_GlobalModuleList.m_ModuleCategoryList[pi];
                category.Clear();
            }
        }
        LoadModuleSetting(m_GlobalModuleList, 0);
        BuildItemDictionary();
    }
    public void LoadLocalSchemaSetting(GroupProfile pUserGroup)
    {
        // Group 1002 gets no local module list; elsewhere that group is mapped to group 0's
        // system-level data.
        if (pUserGroup.m_GroupID == 1002) {
            return;
        }
        pUserGroup.m_LocalModuleCtrlList = new GMSModuleCollection();
        LoadModuleSetting(pUserGroup.m_LocalModuleCtrlList, pUserGroup.m_GroupID);
    }
    public void CheckRequestedModules(int groupid)
    {

    }
    /// <summary>
    /// Returns RecordIDs of type 100 and 101 modules for the group in ascending order; group 1002
    /// reads group 0's rows. On an error the IDs collected so far are returned.
    /// </summary>
    public ArrayList GetListModuleIDList(int groupid)
    {
        ArrayList arr = new ArrayList();
        BzObject defaultRs = new BzObject(GetDefaultProcessHandle());
        try {
            if (groupid == 1002)
                groupid = 0;
            string ssql = "SELECT RecordID FROM ModuleInfo WHERE Type in (100, 101) AND GroupID=" + groupid.ToString() + " ORDER BY RecordID";

            defaultRs.OpenQuery(ssql);
            while (!defaultRs.EOF) {
                arr.Add(defaultRs.RecordID);
                defaultRs.MoveNext();
            }
        } catch (Exception ex) {
            DumpError(ex);
        } finally {
            defaultRs.Dispose();
        }
        return arr;
    }
    /// <summary>
    /// Finds the group's type 100 list module by its fixed name. With bcreate and no positive ID
    /// found, it inserts a new ModuleInfo row and returns the ID that Insert returns.
    /// </summary>
    public int GetDefaultListModuleID(int groupid, bool bcreate)
    {
        int moduleID = 0;
        BzObject defaultRs = new BzObject(GetDefaultProcessHandle());
        try {
            if (groupid == 1002)
                groupid = 0;
            string ssql = "SELECT RecordID FROM ModuleInfo WHERE Type=100 AND Name=N'列表模块' AND GroupID=" + groupid.ToString() + " ORDER BY RecordID";
            moduleID = defaultRs.SingleIntValue(ssql);
            if (moduleID <= 0 && bcreate) {
                defaultRs.AddItem("GroupID", groupid);
                defaultRs.AddItem("Name", "列表模块");
                defaultRs.AddItem("MasterID", 0);
                defaultRs.AddItem("CategoryID", 0);
                defaultRs.AddItem("OneToMany", 0);
                defaultRs.AddItem("type", 100);
                moduleID = defaultRs.Insert("ModuleInfo");
            }
        } catch (Exception ex) {
            DumpError(ex);
        } finally {
            defaultRs.Dispose();
        }
        return moduleID;
    }
    /// <summary>
    /// Finds the group's type 300 monitor module by its fixed name. Without bcreate the lookup
    /// result is returned as is; with bcreate a missing row is inserted locked, and an existing row
    /// has its lock field set to 1.
    /// </summary>
    public int GetSystemMonitorModuleID(int groupid, bool bcreate)
    {
        int moduleID = 0;
        BzObject defaultRs = new BzObject(GetDefaultProcessHandle());
        try {
            if (groupid == 1002)
                groupid = 0;
            string ssql = "SELECT RecordID FROM ModuleInfo WHERE Type=300 AND Name=N'系统监视模块' AND GroupID=" + groupid.ToString() + " ORDER BY RecordID";
            moduleID = defaultRs.SingleIntValue(ssql);
            if (!bcreate) return moduleID;
            if (moduleID == 0) {
                defaultRs.AddItem("GroupID", groupid);
                defaultRs.AddItem("Name", "系统监视模块");
                defaultRs.AddItem("MasterID", 0);
                defaultRs.AddItem("CategoryID", 0);
                defaultRs.AddItem("OneToMany", 0);
                defaultRs.AddItem("type", 300);
                defaultRs.AddItem("lock", 1);
                moduleID = defaultRs.Insert("ModuleInfo");
            } else {
                UpdateTableField(moduleID, "ModuleInfo", "lock", 1);
            }
        } catch (Exception ex) {
            DumpError(ex);
        } finally {
            defaultRs.Dispose();
        }
        return moduleID;
    }
    /// <summary>
    /// Finds or creates the group's type 10 error-tracking module. With bcreate it also repairs the
    /// module row and rebuilds its item rows when they look incomplete.
    /// </summary>
    public int GetErrorTrackingModuleID(int groupid, bool bcreate)
    {
        int moduleID = 0;
        BzObject defaultRs = new BzObject(GetDefaultProcessHandle());
        try {
            if (groupid == 1002)
                groupid = 0;
            string ssql = "SELECT RecordID FROM ModuleInfo WHERE Type=10 AND Name=N'错误数据跟踪' AND GroupID=" + groupid.ToString() + " ORDER BY RecordID";
            moduleID = defaultRs.SingleIntValue(ssql);
            if (!bcreate) return moduleID;
            if (moduleID == 0) {
                defaultRs.AddItem("GroupID", groupid);
                defaultRs.AddItem("Name", "错误数据跟踪");
                defaultRs.AddItem("MasterID", 0);
                defaultRs.AddItem("CategoryID", 0);
                defaultRs.AddItem("OneToMany", 1);
                defaultRs.AddItem("type", 10);
                defaultRs.AddItem("lock", 1);
                defaultRs.AddItem("IDKeyName", "标识码");
                defaultRs.AddItem("ScriptBefore", "DISABLEADDNEW();");
                // ListCollection holds pipe-separated column names, each followed by a CTRL tag
                // that gives its width.
                defaultRs.AddItem("ListCollection", "报告日期<CTRL WIDTH=\"120px\"/>|模块名称<CTRL WIDTH=\"180px\"/>|错误项目<CTRL WIDTH=\"150px\"/>|报告者<CTRL WIDTH=\"80px\"/>|状态<CTRL WIDTH=\"80px\"/>");
                moduleID = defaultRs.Insert("ModuleInfo");
            } else {
                // An existing row whose IDKeyName is shorter than two characters is treated as not
                // yet set up, and its lock, key, script and column list are rewritten.
                ssql = "SELECT LEN(IDKeyName) FROM ModuleInfo WHERE RecordID=" + moduleID.ToString();
                if (defaultRs.SingleIntValue(ssql) < 2) {
                    UpdateTableField(moduleID, "ModuleInfo", "lock", 1);
                    UpdateTableField(moduleID, "ModuleInfo", "IDKeyName", "标识码");
                    UpdateTableField(moduleID, "ModuleInfo", "ScriptBefore", "DISABLEADDNEW();");
                    UpdateTableField(moduleID, "ModuleInfo", "ListCollection", "报告日期<CTRL WIDTH=\"120px\"/>|模块名称<CTRL WIDTH=\"180px\"/>|错误项目<CTRL WIDTH=\"150px\"/>|报告者<CTRL WIDTH=\"80px\"/>|状态<CTRL WIDTH=\"80px\"/>");
                }
            }
            // Fewer than 9 XMLSchema rows for the module means the item set is incomplete. All of
            // them are deleted and the full set of 9 items is inserted again.
            if (GetRecordCount("XMLSchema", "ModuleID=" + moduleID.ToString()) < 9 && bcreate) {
                ssql = "DELETE FROM XMLSchema WHERE ModuleID=" + moduleID.ToString();
                DirectExecute(ssql);
                // A new record object is used for the item rows, so the fields added for the
                // ModuleInfo insert are not carried into them.
                defaultRs.Dispose();
                defaultRs = new BzObject(GetDefaultProcessHandle());
                // SchemaID, ModuleID, lock and Protected are added once here; the later inserts
                // add only Name, Text, Sequence and type-related fields.
                defaultRs.AddItem("SchemaID", groupid);
                defaultRs.AddItem("ModuleID", moduleID);
                defaultRs.AddItem("lock", 1);
                defaultRs.AddItem("Protected", MENUOPTION_NEWWINDOW);
                defaultRs.AddItem("Name", "标识码");
                defaultRs.AddItem("Text", "标识码");
                defaultRs.AddItem("Sequence", 1);
                defaultRs.AddItem("ItemType", 503);
                defaultRs.AddItem("DataType", 31);
                moduleID = defaultRs.Insert("XMLSchema");

                defaultRs.AddItem("Name", "报告日期");
                defaultRs.AddItem("Text", "报告日期");
                defaultRs.AddItem("Sequence", 2);
                defaultRs.AddItem("ItemType", 503);
                defaultRs.AddItem("DataType", 21);
                moduleID = defaultRs.Insert("XMLSchema");

                defaultRs.AddItem("Name", "报告者");
                defaultRs.AddItem("Text", "报告者");
                defaultRs.AddItem("Sequence", 3);
                defaultRs.AddItem("ItemType", 503);
                defaultRs.AddItem("DataType", 31);
                moduleID = defaultRs.Insert("XMLSchema");

                defaultRs.AddItem("Name", "状态");
                defaultRs.AddItem("Text", "状态");
                defaultRs.AddItem("Sequence", 4);
                defaultRs.AddItem("ItemType", 5);
                defaultRs.AddItem("DataType", 1);
                // The state item's ValueSets holds comma-separated label|value pairs; the next
                // item sets ValueSets to an empty string.
                defaultRs.AddItem("ValueSets", "OPEN|1,PENDING|2,CLOSED|99");
                moduleID = defaultRs.Insert("XMLSchema");

                defaultRs.AddItem("Name", "模块名称");
                defaultRs.AddItem("Text", "模块名称");
                defaultRs.AddItem("Sequence", 5);
                defaultRs.AddItem("ItemType", 503);
                defaultRs.AddItem("DataType", 31);
                defaultRs.AddItem("ValueSets", "");
                moduleID = defaultRs.Insert("XMLSchema");

                defaultRs.AddItem("Name", "错误项目");
                defaultRs.AddItem("Text", "错误项目");
                defaultRs.AddItem("Sequence", 6);
                defaultRs.AddItem("ItemType", 503);
                moduleID = defaultRs.Insert("XMLSchema");

                defaultRs.AddItem("Name", "错误内容");
                defaultRs.AddItem("Text", "错误内容");
                defaultRs.AddItem("Sequence", 7);
                defaultRs.AddItem("ItemType", 503);
                moduleID = defaultRs.Insert("XMLSchema");

                defaultRs.AddItem("Name", "注解");
                defaultRs.AddItem("Text", "注解");
                defaultRs.AddItem("Sequence", 8);
                defaultRs.AddItem("ItemType", 0);
                defaultRs.AddItem("StartNewLine", 1);
                defaultRs.AddItem("CellSpan", 7);
                defaultRs.AddItem("Length", 80);
                moduleID = defaultRs.Insert("XMLSchema");

                defaultRs.AddItem("Name", "处理记录");
                defaultRs.AddItem("Text", "处理记录");
                defaultRs.AddItem("Sequence", 9);
                // The Expression of this sub-module item names the same module that
                // GetErrorTrackingSubModuleID looks up and creates by name.
                defaultRs.AddItem("ItemType", 1031); //子模块
                defaultRs.AddItem("StartNewLine", 1);
                defaultRs.AddItem("CellSpan", 8);
                defaultRs.AddItem("Expression", "var ModuleTest= CREATEOBJECT(\"SubModule\");\nModuleTest.ModuleName=\"错误数据跟踪子模块\";\nModuleTest.WindowHeight=250;\nModuleTest.WindowWidth=680;\nModuleTest.AutoClose=True;\nModuleTest.DisplayStyle=\"inline\";\nModuleTest.EditStyle=\"inline\";\nModuleTest.HideSubmoduleOnEditMode=True;\nModuleTest.DividerColor=\"#B0E0E6\";\nreturn ModuleTest;\n");
                defaultRs.Insert("XMLSchema");
            }
        } catch (Exception ex) {
            DumpError(ex);
        } finally {
            defaultRs.Dispose();
        }

        return moduleID;
    }
    /// <summary>
    /// Finds or creates the type 99 sub-module that the error-tracking module's sub-module item
    /// refers to, following the same find, patch and rebuild pattern as that module.
    /// </summary>
    public int GetErrorTrackingSubModuleID(int groupid, bool bcreate)
    {
        int moduleID = 0;
        BzObject defaultRs = new BzObject(GetDefaultProcessHandle());
        try {
            if (groupid == 1002)
                groupid = 0;
            string ssql = "SELECT RecordID FROM ModuleInfo WHERE Type=99 AND Name=N'错误数据跟踪子模块' AND GroupID=" + groupid.ToString() + " ORDER BY RecordID";
            moduleID = defaultRs.SingleIntValue(ssql);
            if (!bcreate) return moduleID;
            if (moduleID == 0) {
                defaultRs.AddItem("GroupID", groupid);
                defaultRs.AddItem("Name", "错误数据跟踪子模块");
                defaultRs.AddItem("MasterID", 0);
                defaultRs.AddItem("CategoryID", 0);
                defaultRs.AddItem("OneToMany", 1);
                defaultRs.AddItem("type", 99);
                defaultRs.AddItem("lock", 1);
                moduleID = defaultRs.Insert("ModuleInfo");
            } else {
                // An existing sub-module with lock 0 is locked and given its column list; an
                // already locked row is left as it is.
                ssql = "SELECT lock FROM ModuleInfo WHERE RecordID=" + moduleID.ToString();
                if (defaultRs.SingleIntValue(ssql) == 0) {
                    UpdateTableField(moduleID, "ModuleInfo", "lock", 1);
                    UpdateTableField(moduleID, "ModuleInfo", "ListCollection", "提交日期<CTRL WIDTH=\"120px\"/>|报告者<CTRL WIDTH=\"80px\"/>");
                }
            }

            // With bcreate, fewer than 3 XMLSchema rows trigger a full delete and reinsert of the
            // three items.
            if (GetRecordCount("XMLSchema", "ModuleID=" + moduleID.ToString()) < 3 && bcreate) {
                ssql = "DELETE FROM XMLSchema WHERE ModuleID=" + moduleID.ToString();
                DirectExecute(ssql);
                defaultRs.Dispose();
                defaultRs = new BzObject(GetDefaultProcessHandle());
                defaultRs.AddItem("SchemaID", groupid);
                defaultRs.AddItem("ModuleID", moduleID);
                defaultRs.AddItem("lock", 1);
                defaultRs.AddItem("Protected", MENUOPTION_NEWWINDOW);
                defaultRs.AddItem("Name", "提交日期");
                defaultRs.AddItem("Text", "提交日期");
                defaultRs.AddItem("Sequence", 1);
                defaultRs.AddItem("ItemType", 501);
                // The first two items set Options 8192 and an Expression; the third resets Options
                // to 0 and Expression to an empty string.
                defaultRs.AddItem("Options", 8192);
                defaultRs.AddItem("DataType", 21);
                defaultRs.AddItem("Expression", "GETDATE();\n");
                moduleID = defaultRs.Insert("XMLSchema");

                defaultRs.AddItem("Name", "提交者");
                defaultRs.AddItem("Text", "提交者");
                defaultRs.AddItem("Sequence", 2);
                defaultRs.AddItem("ItemType", 501);
                defaultRs.AddItem("Options", 8192);
                defaultRs.AddItem("DataType", 31);
                defaultRs.AddItem("Expression", "GETENVIRONMENTDATA(\"OPERATOR\");\n");
                moduleID = defaultRs.Insert("XMLSchema");

                defaultRs.AddItem("Name", "注解");
                defaultRs.AddItem("Text", "注解");
                defaultRs.AddItem("Sequence", 3);
                defaultRs.AddItem("ItemType", 0);
                defaultRs.AddItem("StartNewLine", 1);
                defaultRs.AddItem("CellSpan", 7);
                defaultRs.AddItem("Length", 80);
                defaultRs.AddItem("Options", 0);
                defaultRs.AddItem("Expression", "");
                defaultRs.Insert("XMLSchema");
            }
        } catch (Exception ex) {
            DumpError(ex);
        } finally {
            defaultRs.Dispose();
        }

        return moduleID;
    }
    /// <summary>
    /// Builds a module with an empty name for the group and fills it from the current row of the
    /// given record, using the given category type.
    /// </summary>
    public GMSModule CreateGMSModule(BzObject SyssettingRS, int groupid, int type)
    {
        GMSModule pGMSModule = new GMSModule("",groupid);
        pGMSModule.SetModuleData(SyssettingRS, type);
        return pGMSModule;
    }
    /// <summary>
    /// Reads the master record's XML text, builds the module's page data from it, and returns the
    /// item with the given ID as a string by its name. A missing page, a missing item or any
    /// exception yields "".
    /// </summary>
    public string GetWGMSRecordItemValue(GroupProfile pUserGroup, int GMSid, int moduleid, int Itemid)
    {
        try {
            string ssql = "SELECT XMLText FROM XMLMasterTable  WHERE recordid=" + GMSid.ToString();
            string fStr = GetSingleColumnDataString(ssql);
            WGMSRecord theWGMSRecord = new WGMSRecord(DATABASETYPE.PRODUCTION, pUserGroup.m_GroupID, 0);
            PageDataSet PageData = theWGMSRecord.CreateWGMSRecordModuleFromXML(pUserGroup, moduleid, fStr, true);
            if (PageData == null) {
                return "";
            }
            InputControl theItem = PageData.m_GMSModule.GetItemByItemID(Itemid);
            if (theItem == null) {
                return "";
            }
            return PageData.ItemString(theItem.m_Name);
        } catch (Exception) {
            return "";
        }
    }
    /// <summary>
    /// Walks the list from the end, so RemoveAt does not shift entries that are still to be
    /// visited. It removes every module whose ID is below 10000001.
    /// </summary>
    public void RemoveDatabaseModule(GMSModuleCollection list)
    {
        try {
            for (int pi = list.Count - 1; pi >= 0; pi--) {
                if (list[pi].m_ModuleID < 10000001) {
                    list.RemoveAt(pi);
                }
            }
        } catch (Exception ex) {
            DumpError(ex);
        }
    }
    /// <summary>
    /// Rebuilds the categories for the group, then reads each category's ModuleInfo rows in
    /// Sequence order and adds a module to both the list and its category. The whole load runs
    /// under m_LockerLoadSchema.
    /// </summary>
    public void LoadModuleSetting(GMSModuleCollection list, int groupid)
    {
        lock (m_LockerLoadSchema) {
            BzObject defaultRs = new BzObject(GetDefaultProcessHandle());
            try {
                CheckRequestedModules(groupid);
                LoadModuleCategorySetting(list, groupid);

                string ssql;
                for (int pi = 0; pi < list.m_ModuleCategoryList.Count; pi++) {
                    ModuleCategory theCategory = list.m_ModuleCategoryList[pi];
                    // The category with ID 0 for an ordinary group uses the second query. It
                    // leaves out types 10 and 99, the error-tracking module types created above,
                    // and every type from 1000 up.
                    if (theCategory.m_CategoryID != 0 || groupid == 0 || groupid == 1002) {
                        ssql = "SELECT * FROM ModuleInfo WHERE type<=2000 AND GroupID=" + groupid.ToString() + " AND CategoryID=" + theCategory.m_CategoryID.ToString() + " ORDER BY Sequence";
                    } else {
                        ssql = "SELECT * FROM ModuleInfo WHERE type<>10 and type<>99 and type<1000 AND GroupID=" + groupid.ToString() + " AND CategoryID=" + theCategory.m_CategoryID.ToString() + " ORDER BY Sequence";
                    }
                    defaultRs.OpenQuery(ssql);
                    while (!defaultRs.EOF) {
                        string modulename = defaultRs.ValueString("Name");
                        // A module already present under this name is reused and filled again,
                        // unless it is marked as a system reference, in which case a new module
                        // replaces it in the list.
                        GMSModule theGMSModule = list[modulename];
                        if (theGMSModule == null) {
                            theGMSModule = new GMSModule(modulename, groupid);
                            list.Add(theGMSModule);
                        } else if (theGMSModule.m_SystemReference) {
                            theGMSModule = new GMSModule(modulename, groupid);
                            list.UpdateItem(modulename, theGMSModule);
                        }
                        theGMSModule.SetModuleData(defaultRs, theCategory.m_Type);
                        theGMSModule.m_Category = theCategory;
                        // Position code is the two-digit category number, then "00", then the
                        // category's count before this add plus 20 in two hex digits. For example,
                        // the first module in the first category gives "01"+"00"+"14" = "010014",
                        // and the fourth gives "010017".
                        theGMSModule.m_PositionCode =(pi + 1).ToString("D2") + "00" + (theCategory.Count + 20).ToString("X2");
                        theGMSModule.ScanItemReference();
                        theCategory.Add(theGMSModule);
                        defaultRs.MoveNext();
                    }
                    defaultRs.CloseQuery();
                }
                list.CreateModuleIndex();
            } catch (Exception ex) {
                DumpError(ex);
            } finally {
                defaultRs.Dispose();
            }
        }
    }
    /// <summary>
    /// Replaces the list's categories with MenuSetting rows for this app and group with Type below
    /// 120, in Sequence order. The Text column supplies both name and description.
    /// </summary>
    public void LoadModuleCategorySetting(GMSModuleCollection list, int groupid)
    {
        BzObject defaultRs = new BzObject(GetDefaultProcessHandle());
        try {
            list.m_ModuleCategoryList = new ModuleCategoryList();
            ModuleCategory mc;
            string ssql = "SELECT * FROM MenuSetting WHERE AppID=" + m_AppID.ToString() + " AND  GroupID=" + groupid.ToString() + " AND Type < 120 ORDER BY Sequence";
            defaultRs.OpenQuery(ssql);
            while (!defaultRs.EOF) {
                mc = new ModuleCategory();
                mc.m_CategoryName = defaultRs.ValueString("Text");
                mc.m_Description = defaultRs.ValueString("Text");
                mc.m_CategoryID = defaultRs.ValueInt("RecordID");
                mc.m_ProjectID = defaultRs.ValueInt("ProjectID");
                mc.m_Type = defaultRs.ValueInt("Type");
                mc.m_VisibleCondition = defaultRs.ValueString("VisibleCondition");
                mc.m_Handler = defaultRs.ValueString("Handler");
                mc.m_IDValueFilter = defaultRs.ValueString("IDValueFilter");
                mc.m_IDKeyFilter = defaultRs.ValueString("IDKeyFilter");
                list.m_ModuleCategoryList.Add(mc);
                defaultRs.MoveNext();
            }
            defaultRs.CloseQuery();
            // A fixed category with ID 0 and type 100 is always appended last, so
            // LoadModuleSetting handles it after every menu category.
            mc = new ModuleCategory();
            mc.m_CategoryName = "系统数据";
            mc.m_Description = "系统数据";
            mc.m_CategoryID = 0;
            mc.m_Type = 100;
            list.m_ModuleCategoryList.Add(mc);
        } catch (Exception ex) {
            DumpError(ex);
        } finally {
            defaultRs.Dispose();
        }
    }
    /// <summary>
    /// Adds a CreateTime item, using data type 21 as the date items above do, and, when the global
    /// list holds a UserProfile module, all of that module's items.
    /// </summary>
    public virtual void BuildLoaclItemDictionary(ItemDictionary theDictionary)
    {
        try {
            InputControl pInputControl = new InputControl();
            pInputControl.m_Name = "CreateTime";
            pInputControl.m_DataType = 21;
            theDictionary.Add(pInputControl);
            GMSModule moduleCtrl = m_GlobalModuleList["UserProfile"];
            if (moduleCtrl != null) {
                theDictionary.AddList(moduleCtrl, true);
            }

        } catch (Exception ex) {
            DumpError(ex);
        }
    }
    /// <summary>
    /// Reads the user's group ID from one Userprofile row, with a NOLOCK table hint.
    /// </summary>
    public int GetUserGroupID(int UserID)
    {
        string ssql = "SELECT TOP 1 GroupID from Userprofile WITH(NOLOCK) where RecordID=" + UserID.ToString();
        return GetSingleColumnDataInt(ssql);
    }
    /// <summary>
    /// Loads the data row with the given RecordID and builds its page data. A missing row returns
    /// null; an exception is logged and returns whatever was built before it.
    /// </summary>
    public PageDataSet GetModuleDataObject(int moduleid, int datarecordid)
    {
        PageDataSet pPageDataSet = null;
        WGMSRecord theWGMSRecord;
        BzObject pRs = new BzObject(GetDefaultProcessHandle());
        try {
            string ssql = "SELECT * FROM 电子病历 WHERE RecordID=" + datarecordid.ToString();
            pRs.LoadData(ssql);
            if (pRs.EOF) {
                return null;
            }
            int groupid;
            int userid = pRs.ValueInt("UserID");
            int recordmoduleid = pRs.ValueInt("ModuleID");
            // A positive ModuleID stored on the row takes precedence over the moduleid argument.
            if (recordmoduleid > 0) {
                moduleid = recordmoduleid;
            }
            
            GMSModule module = GMSModuleCollection.GetModuleInfoByModuleID(moduleid);
            // A one-to-many module takes its group from the module's m_SchemaID; otherwise the
            // group of the row's owning user is used.
            if (module.m_OneToMany) {
                groupid = module.m_SchemaID;
            } else {
                groupid = GetUserGroupID(userid);
            }
            GroupProfile pUserGroup = GetGroupProfile(groupid);
            theWGMSRecord = new WGMSRecord(DATABASETYPE.PRODUCTION, groupid, userid, true);
            pPageDataSet = new PageDataSet(m_ProcessHandle, module, theWGMSRecord, pUserGroup);
            // One-to-many data is filled from the row already loaded; otherwise GetPageEditItem
            // fills the page, and its RecordID output is not used.
            if (module.m_OneToMany) {
                theWGMSRecord.LoadWGMSRecordModuleFromQuery(pUserGroup, pPageDataSet, pRs);
            }else{
                int RecordID;
                theWGMSRecord.GetPageEditItem(pPageDataSet, out RecordID);
            }

        }catch(Exception ex){
            DumpError(ex);
        }finally{
            pRs.Dispose();
        }
        return pPageDataSet;
    }
    /// <summary>
    /// Returns "" when the page data cannot be built, otherwise the named item's string value.
    /// </summary>
    public string GetModuleItemValue(int moduleid, int datarecordid, string itemname)
    {
        PageDataSet pPage = GetModuleDataObject(moduleid, datarecordid);
        if (pPage == null) return "";
        return pPage.ItemString(itemname);
    }
    public virtual void UpdateAccessorieModuleData(int groupid, WGMSRecord theWGMSRecord, DATABASETYPE type, int PersonID, int userid) {
    }

}
}
