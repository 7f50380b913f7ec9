using System;
using System.Data;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Xml;

using Newtonsoft.Json;

namespace MelraBex
{
    public partial class ActiveUserList : DataProcessorsBase
    {
        /// <summary>
        /// Matches the upper-cased element name against known section tags. It returns true when a
        /// dedicated branch handled the node. Any other tag falls through to the loop at the end,
        /// which sends each non-text child to AppSettingParsing and returns false.
        /// </summary>
        public virtual bool ScanXMLSettingTag(System.Xml.XmlNode node)
        {
            string tag = node.Name.ToUpper();
            if (tag == "REPORTTYPE")
            {
                ReportInfo reptype = new ReportInfo();
                reptype.GetReportTypeSetting(node);
                m_ReportTypeList.Add(reptype);
                return true;
            }
            else if (tag == "SECURITY")
            {
                // The rights table has 20 slots unless a MAXLENGTH attribute gives another size.
                int count = 20;
                XmlNode attrib = node.Attributes.GetNamedItem("MAXLENGTH");
                if (attrib != null)
                    count = WebPageLib.ConvertToInt32(attrib.Value);
                // A new array replaces any earlier one, so only the last SECURITY section
                // survives. Each entry is stored at the index returned by AppSecurityParsing. An
                // index outside 0..count-1 is dropped, for example 7 when MAXLENGTH is 5, and
                // slots that no child fills stay null.
                m_UserRights = new UserRirgtsItem[count];
                node = node.FirstChild;
                while (node != null)
                {
                    UserRirgtsItem bzdb = new UserRirgtsItem("", 0, 0, 0);
                    int j = bzdb.AppSecurityParsing(node, this);
                    if (j >= 0 && j < count)
                        m_UserRights[j] = bzdb;
                    node = node.NextSibling;
                }
                return true;
            }
            else if (tag == "PAGEPROPERTIES")
            {
                // Pages load only while the list holds zero or one entry, so a repeated
                // PAGEPROPERTIES section does not add duplicates once two or more pages exist. The
                // count is still reported either way.
                if (m_ApplicationPages.Count <= 1)
                {
                    node = node.FirstChild;
                    while (node != null)
                    {
                        PageProperties pageProperties = new PageProperties();
                        pageProperties.GetPageProperties(node);
                        node = node.NextSibling;
                        m_ApplicationPages.Add(pageProperties);
                    }
                    // List.Sort uses the default comparer of PageProperties, so that type must be
                    // comparable or the sort throws.
                    m_ApplicationPages.Sort();
                }
                RuntimeInfoWriter.RuntimeReport("PAGEPROPERTIES Total Pages: {0}", m_ApplicationPages.Count);
                return true;
            }
            else if (tag == "FUNCTIONLIST")
            {
                // Buildins is static and built only once, even when several instances or several
                // FUNCTIONLIST sections are parsed. Each AjaxFunctionList receives the collection
                // before it is added to it.
                if (AjaxFunction.Buildins == null)
                {
                    AjaxFunction.Buildins = new AjaxFunctionCollection();
                    node = node.FirstChild;
                    while (node != null)
                    {
                        AjaxFunctionList functionList = new AjaxFunctionList("");
                        functionList.BuildFunctionList(AjaxFunction.Buildins, node);
                        node = node.NextSibling;
                        AjaxFunction.Buildins.Add(functionList);
                    }
                }

                // Every named function slot is looked up again by name each time a FUNCTIONLIST
                // tag is seen, even when the collection was already built. The static index fields
                // therefore always reflect the current Buildins contents.
                AjaxFunction.功能列表 = AjaxFunction.Buildins.GetFunctionIndex("功能列表");
                AjaxFunction.ActionHistoryIdx = AjaxFunction.Buildins.GetFunctionIndex("ActionHistory");
                AjaxFunction.FavoriteIdx = AjaxFunction.Buildins.GetFunctionIndex("Favorite");
                AjaxFunction.ShowFavoritesIdx = AjaxFunction.Buildins.GetFunctionIndex("ShowFavorites");
                AjaxFunction.CirculationCheckOutIdx = AjaxFunction.Buildins.GetFunctionIndex("借书");
                AjaxFunction.CirculationCheckInIdx = AjaxFunction.Buildins.GetFunctionIndex("还书");
                AjaxFunction.CirculationReplaceIdx = AjaxFunction.Buildins.GetFunctionIndex("赔书");
                AjaxFunction.CirculationSerialCheckInIdx = AjaxFunction.Buildins.GetFunctionIndex("报刊归还");
                AjaxFunction.CirculationFastCheckinIdx = AjaxFunction.Buildins.GetFunctionIndex("快速还书");
                AjaxFunction.CirculationRenewIdx = AjaxFunction.Buildins.GetFunctionIndex("续借");
                AjaxFunction.CirculationReservesIdx = AjaxFunction.Buildins.GetFunctionIndex("预约");
                AjaxFunction.CirculationPaymentIdx = AjaxFunction.Buildins.GetFunctionIndex("交款");
                AjaxFunction.CirculationLostIdx = AjaxFunction.Buildins.GetFunctionIndex("赔款");
                AjaxFunction.CirculationReplaceIdx = AjaxFunction.Buildins.GetFunctionIndex("赔书");
                AjaxFunction.CirculationViolationIdx = AjaxFunction.Buildins.GetFunctionIndex("处罚");
                AjaxFunction.CirculationOtherChargeIdx = AjaxFunction.Buildins.GetFunctionIndex("收费");
                AjaxFunction.CirculationDisableIdx = AjaxFunction.Buildins.GetFunctionIndex("挂失");
                AjaxFunction.CirculationDepositIdx = AjaxFunction.Buildins.GetFunctionIndex("交押金");
                AjaxFunction.CirculationRefundIdx = AjaxFunction.Buildins.GetFunctionIndex("退押金");
                AjaxFunction.CirculationPatronCheckinIdx = AjaxFunction.Buildins.GetFunctionIndex("阅览室签到");
                AjaxFunction.CirculationBatRenewal = AjaxFunction.Buildins.GetFunctionIndex("批量续借");
                AjaxFunction.CirculationBatCheckInIdx = AjaxFunction.Buildins.GetFunctionIndex("批量还书");

                AjaxFunction.MARCViewerIdx = AjaxFunction.Buildins.GetFunctionIndex("MARCViewer");
                AjaxFunction.MARCEditorIdx = AjaxFunction.Buildins.GetFunctionIndex("MarcFullEditor");
                AjaxFunction.书目数据Idx = AjaxFunction.Buildins.GetFunctionIndex("书目数据");
                AjaxFunction.GateMonitorIdx = AjaxFunction.Buildins.GetFunctionIndex("GateMonitor");
                AjaxFunction.MarcGenerateIdx = AjaxFunction.Buildins.GetFunctionIndex("MarcGenerate");
                AjaxFunction.SubjectTreeIdx = AjaxFunction.Buildins.GetFunctionIndex("SubjectTree");
                AjaxFunction.UpdateHolderIdx = AjaxFunction.Buildins.GetFunctionIndex("UpdateHolder");
                AjaxFunction.ShelfLabelsIdx = AjaxFunction.Buildins.GetFunctionIndex("ShelfLabels");

                AjaxFunction.HomePageIdx = AjaxFunction.Buildins.GetFunctionIndex("HomePage");
                AjaxFunction.微信办公 = AjaxFunction.Buildins.GetFunctionIndex("微信办公");
                AjaxFunction.文献目录 = AjaxFunction.Buildins.GetFunctionIndex("文献目录");
                AjaxFunction.ArticleEditorIdx = AjaxFunction.Buildins.GetFunctionIndex("文献");
                AjaxFunction.DigitalViewerIdx = AjaxFunction.Buildins.GetFunctionIndex("DigitalViewer");
                AjaxFunction.教材发放Idx = AjaxFunction.Buildins.GetFunctionIndex("教材发放");

                AjaxFunction.DiscussingIdx = AjaxFunction.Buildins.GetFunctionIndex("Discussing");
                AjaxFunction.DocumentSettingIdx = AjaxFunction.Buildins.GetFunctionIndex("文献设置");
                AjaxFunction.ArticleListIdx = AjaxFunction.Buildins.GetFunctionIndex("ArticleList");
                AjaxFunction.个人空间Idx = AjaxFunction.Buildins.GetFunctionIndex("个人空间");

                RuntimeInfoWriter.RuntimeReport("BuildinFunction Total Items: {0}", AjaxFunction.Buildins.Count);
                return true;
            }
            else if (tag == "DOMAINTYPE")
            {
                m_DomainTypeList.ParsingXMLSetting(node);
                return true;
            }
            else if (tag == "INDEXLIST")
            {
                SQLQueryInfo.m_IndexNameList.ParsingXMLSetting(node);
                return true;
            }
            else if (tag == "DATACENTERS")
            {
                // The data-center parser also receives m_ConsoleRecordID along with the node.
                m_DataCenterConfig.ParsingXMLSetting(m_ConsoleRecordID, node);
                return true;
            }
            else if (tag == "MODULEIDCATEGORY")
            {
                m_GlobalModuleList.m_ModuleCategoryList.GetCategorySetting(node);
                return true;
            }
            else if (tag == "WEBMENU")
            {
                // WEBMENU lists get an empty name, while MAINMENU, TOPMENU and BOTTOMMENU lists
                // are named after their tag. Every menu tag appends a new list, so a repeated tag
                // yields several entries.
                WebMenuItemList webMenu = new WebMenuItemList("");
                webMenu.GetMenuSetting(node);
                m_WebMenuList.Add(webMenu);
                return true;
            }
            else if (tag == "INPUTCTRL")
            {
                // Each INPUTCTRL section becomes one module appended to m_GlobalModuleList.
                // The start, once the settings are loaded, and BuildItemDictionary build that list's index through CreateModuleIndex.
                GMSModule group = new GMSModule("", 0);
                group.GetInputControlSetting(node);
                m_GlobalModuleList.Add(group);
                return true;
            }
            else if (tag == "MAINMENU")
            {
                WebMenuItemList webMenu = new WebMenuItemList(tag);
                webMenu.GetMenuSetting(node);
                m_WebMenuList.Add(webMenu);
                return true;
            }
            else if (tag == "TOPMENU")
            {
                WebMenuItemList webMenu = new WebMenuItemList(tag);
                webMenu.GetMenuSetting(node);
                m_WebMenuList.Add(webMenu);
                return true;
            }
            else if (tag == "BOTTOMMENU")
            {
                WebMenuItemList webMenu = new WebMenuItemList(tag);
                webMenu.GetMenuSetting(node);
                m_WebMenuList.Add(webMenu);
                return true;
            }
            else if (tag == "TEXTSTRING")
            {
                // Each child element's name becomes the text key and its inner text the value.
                node = node.FirstChild;
                while (node != null)
                {
                    SetTextString(node.Name, node.InnerText);
                    node = node.NextSibling;
                }
                return true;
            }
            else if (tag == "EMOTICONLIST")
            {
                node = node.FirstChild;
                while (node != null)
                {
                    AppSettingEmoticon(node);
                    node = node.NextSibling;
                }
                return true;
            }

            // Fallback for tags without a branch. Text nodes named "#text" are skipped, and every
            // other child, comments included, goes to AppSettingParsing, which calls back into
            // this method and so descends further.
            node = node.FirstChild;
            while (node != null)
            {
                if (node.Name != "#text")
                    AppSettingParsing(node);
                node = node.NextSibling;
            }
            return false; // as Basic Render
        }

        /// <summary>
        /// Re-reads only the attributes of the APPCONTROL element in appsetting.xml. Any exception
        /// ends the update silently, possibly after m_AppStyle has already been reset to 0.
        /// </summary>
        public void UpdateAppControl()
        {
            try
            {
                XmlNode xmlNode = GetXmlNode(GetCfgFile("appsetting.xml"), "APPCONTROL");
                if (xmlNode == null)
                    return;
                m_AppStyle = 0;
                foreach (XmlNode node in xmlNode.Attributes)
                    SetAppValue(node.Name, node.Value);
            }
            catch (Exception) { }
        }

        /// <summary>
        /// The base class has no group profiles and always returns null.
        /// </summary>
        public virtual GroupProfile GetGroupProfile(int groupid)
        {
            return null;
        }

        /// <summary>
        /// Returns null when no module collection exists for the group. Otherwise the result comes
        /// from the collection's name indexer.
        /// </summary>
        public virtual GMSModule GetModuleDefineInfo(GroupProfile pUserGroup, string name)
        {
            GMSModuleCollection gmsmodulelist = GetGroupControlList(pUserGroup);
            if (gmsmodulelist != null)
                return gmsmodulelist[name];

            return null;
        }

        /// <summary>
        /// The base version ignores the group and gives every caller the same global module list.
        /// </summary>
        public virtual GMSModuleCollection GetGroupControlList(GroupProfile pUserGroup)
        {
            return m_GlobalModuleList;
        }

        /// <summary>
        /// Applies attribute-style settings for the node's tag, then always passes the same node to
        /// ScanXMLSettingTag. A section tag found nested inside an unknown wrapper is handled
        /// there, and an unknown tag is recursed into.
        /// </summary>
        public void AppSettingParsing(XmlNode node)
        {
            if (node != null)
            {
                string tag = node.Name.ToUpper();
                if (tag == "REDMESSAGE")
                {
                    // m_RedMessage is cleared before the flag properties are set from the on/off
                    // attribute values.
                    m_RedMessage = 0;
                    foreach (XmlNode attr in node.Attributes)
                    {
                        string mark = attr.Name.ToLower();
                        if (mark == "amessage")
                            REDMESSAGE_AMESSAGE = IsSetToOn(attr.Value);
                        else if (mark == "bmessage")
                            REDMESSAGE_BMESSAGE = IsSetToOn(attr.Value);
                        else if (mark == "newpost")
                            REDMESSAGE_NEWPOST = IsSetToOn(attr.Value);
                    }
                }
                else if (tag == "APPSTYLE")
                {
                    // m_AppStyle is reset so that its value is rebuilt from this element's
                    // attributes alone.
                    m_AppStyle = 0;
                    foreach (XmlNode attr in node.Attributes)
                        SetAppValue(attr.Name, attr.Value);
                }
                else if (tag == "APPCONTROL")
                {
                    m_AppStyle = 0;
                    foreach (XmlNode attr in node.Attributes)
                        SetAppValue(attr.Name, attr.Value);
                }
                else if (tag == "DEFAULT")
                {
                    // Each DEFAULT attribute is passed by name and value to SetDefaultValue.
                    foreach (XmlNode attr in node.Attributes)
                        SetDefaultValue(attr.Name, attr.Value);
                }

                // WEBSERVER is tested separately from the chain above. The betasite flag can only
                // switch m_ServerType to BETA and never back.
                if (tag == "WEBSERVER")
                {
                    foreach (XmlNode attr in node.Attributes)
                    {
                        string mark = attr.Name.ToLower();
                        if (mark == "developing")
                            m_DeveloperSite = IsSetToOn(attr.Value);
                        else if (mark == "chineseos")
                            m_ChineseOS = IsSetToOn(attr.Value);
                        else if (mark == "betasite")
                        {
                            if (IsSetToOn(attr.Value))
                                m_ServerType = SERVERTYPE.BETA;
                        }
                    }
                    // After the attributes, the element's inner text is also stored under the key
                    // WEBSERVER.
                    SetAppValue(node.Name.ToUpper(), node.InnerText);
                }

                if (tag == "COPYRIGHTS")
                {
                    // icpLink starts empty and link starts null, so a missing ICP attribute skips
                    // the image link and a missing link attribute yields plain text.
                    string icpLink = "";
                    string link = null;
                    foreach (XmlNode attr in node.Attributes)
                    {
                        string mark = attr.Name.ToLower();
                        if (mark == "link")
                            link = attr.Value;
                        else if (mark == "icplink")
                            icpLink = attr.Value;
                    }

                    // With link value L and text T the result is <a href="L">T</a>. Without a link
                    // attribute the result is just T.
                    if (link != null)
                    {
                        _copyrights = "<a href=\"";
                        _copyrights += link;
                        _copyrights += "\">";
                        _copyrights += node.InnerText;
                        _copyrights += "</a>";
                    }
                    else
                        _copyrights = node.InnerText;
                    _homeCopyrights = _copyrights;
                    if (icpLink.Length > 0)
                    {
                        _homeCopyrights += "&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;<a href=\"" + icpLink + "\"><img border=0 src=\"{home}images/biaoshi.gif\"></img></a>";
                    }
                }
                else if (node.FirstChild != null && node.FirstChild.NodeType == XmlNodeType.Text)
                {
                    SetAppValue(tag, node.InnerText);
                }
            }
            // node may be null here, because ScanXMLSettingTag is called outside the null check
            // above.
            ScanXMLSettingTag(node);
        }

        /// <summary>
        /// Must run after the module category settings are parsed. Under m_LockerLoadDictionary it
        /// installs a fresh dictionary and collects every control flagged IsDictionaryItem from
        /// each module of each category. It then adds local items, sorts, builds the module index
        /// and rebuilds the thesaurus and class-keyword caches from the Data folder.
        /// </summary>
        public void BuildItemDictionary()
        {
            lock (m_LockerLoadDictionary)
            {
                // The new dictionary is assigned before it is filled, so each call starts from an
                // empty dictionary rather than adding to the previous one.
                m_GlobalItemDictionary = new ItemDictionary();

                for (int i = 0; i < m_GlobalModuleList.m_ModuleCategoryList.Count; i++)
                {
                    ModuleCategory category = m_GlobalModuleList.m_ModuleCategoryList[i];
                    for (int j = 0; j < category.Count; j++)
                    {
                        foreach (InputControl control in category[j].AllValues)
                        {
                            if (control.IsDictionaryItem)
                                m_GlobalItemDictionary.Add(control);
                        }
                    }
                }
                BuildLoaclItemDictionary(m_GlobalItemDictionary);
                m_GlobalItemDictionary.m_ItemSortList.Sort();
                m_GlobalModuleList.CreateModuleIndex();
                Thesaurus.BuildThesaurusCache(m_RootDir + "\\Data\\");
                ClassKeywords.BuildClassKeywordsCache(m_RootDir + "\\Data\\");
            }
        }

        /// <summary>
        /// Reads INI-style lines. The key is the text before the first '=', and a line whose '=' is
        /// missing or in first place is skipped, as is a key starting with ';'. The key is
        /// upper-cased and the value is everything after that '=', untrimmed. Example: "a=b=c"
        /// stores key A with value "b=c".
        /// </summary>
        public virtual void GetAppSetting(string cfgFilePath)
        {
            try
            {
                FileStream hfile = new FileStream(cfgFilePath, FileMode.Open, FileAccess.Read, FileShare.Read);
                long length = hfile.Length;
                // Disposing the StreamReader also closes the FileStream it wraps.
                using (StreamReader streamReader = new StreamReader(hfile))
                {
                    string inputLine = streamReader.ReadLine();
                    while (inputLine != null)
                    {
                        int clen = inputLine.Length;
                        int pos = inputLine.IndexOf("=");
                        if (pos >= 1)
                        {
                            string cwKey = inputLine.Substring(0, pos);
                            if (cwKey != null && cwKey.Length > 0 && cwKey[0] != ';')
                            {
                                string cwValue = inputLine.Substring(pos + 1);
                                SetAppValue(cwKey.ToUpper(), cwValue);
                            }
                        }
                        inputLine = streamReader.ReadLine();
                    }
                }
            }
            catch (System.IO.FileNotFoundException)
            {
            }
        }

        /// <summary>
        /// The stop entry is written directly rather than queued. The job thread then receives
        /// SetEvent after the base cleanup.
        /// </summary>
        public override void CloseAll()
        {
            BasicAccessLog("SYS", null, 0, "Application Stop");
            base.CloseAll();
            if (m_JobProcessThread != null)
                m_JobProcessThread.SetEvent();
        }

        /// <summary>
        /// Clears cached sessions for the address first. It then updates the existing IPDB row or
        /// inserts a new one, rebuilds the in-memory list, and records a runtime event only for
        /// inserts. Single quotes are doubled before the address is placed in SQL, so O'x becomes
        /// O''x.
        /// </summary>
        public void CreateIPDBRecord(string ipaddr, int accessctrl, string Notes)
        {
            if (m_IPDBConnection == null)
                return;
            BzObject worker = null;
            try
            {
                ActiveUserConnections.Cache.CleanSessionByIPAddress(ipaddr);
                string sqlIPAddr = (ipaddr ?? "").Replace("'", "''");
                worker = new BzObject(new ProcessHandle(null, m_IPDBConnection));
                string SQLCommand = "SELECT recordid FROM IPDB WHERE IPAddress='" + sqlIPAddr + "'";
                // The query returns the matching record ID rather than a row count. A positive
                // value selects the update path and is reused as the WHERE key.
                int rows = worker.SingleIntValue(SQLCommand);
                if (rows > 0)
                {
                    worker.DirectExecute("UPDATE IPDB SET AccessCtrl={0}, createtime=GetDate() WHERE recordid={1}"
                        , accessctrl, rows);
                    // The in-memory list is rebuilt after every change, so AccessDenied sees the
                    // new control value at once.
                    BuildIPAddressList();
                    return;
                }
                SQLCommand = "INSERT INTO IPDB (IPAddress, AccessCtrl, createtime) Values('" + sqlIPAddr + "', "
                        + accessctrl.ToString() + ", '" + DateTime.Now.ToString() + "')";
                worker.DirectExecute(SQLCommand);
                worker.Dispose();
                worker = null;
                BuildIPAddressList();
                CreateRuntimeEvent(this.m_ProcessHandle, EVENTCATEGORY.EVENTACCESSCTRL, "CreateIPDBRecord", "", "IPAddr:{0}, AccessCtrl: {1}, {2}",
                    ipaddr, accessctrl, Notes);
            }
            catch (Exception e)
            {
                DumpError(e);
            }
            finally
            {
                if (worker != null)
                    worker.Dispose();
            }
        }

        /// <summary>
        /// Removes every row for the address and rebuilds the in-memory list. Any failure,
        /// including one during the rebuild, is only logged.
        /// </summary>
        public void DeleteIPAddress(string ipaddr)
        {
            try
            {
                using (BzObject worker = new BzObject(new ProcessHandle(null, m_IPDBConnection)))
                    worker.DirectExecute("DELETE FROM IPDB WHERE ipaddress='" + (ipaddr ?? "").Replace("'", "''") + "'");
                BuildIPAddressList();
            }
            catch (Exception e)
            {
                DumpError(e);
            }
        }

        /// <summary>
        /// Removes all rows whose AccessCtrl is 99, then rebuilds the list. Unlike the methods
        /// above, exceptions are not caught here.
        /// </summary>
        public void ResetIPDB()
        {
            if (m_IPDBConnection == null)
                return;
            BzObject worker = new BzObject(new ProcessHandle(null, m_IPDBConnection));
            worker.DirectExecute("DELETE FROM IPDB WHERE AccessCtrl=99");
            worker.Dispose();
            BuildIPAddressList();
        }

        public bool AccessDenied(string ipaddr, out IPAccessCtrl AccessCtrl)
        {
            AccessCtrl = null;
            if (ipaddr.Length < 7 || SYSFLAG_DISABLEIPCONTROL)
                return false;
            if (m_IPDBConnection == null)
                return false;
            try
            {
                int pos = ipaddr.LastIndexOf(".");
                if (pos < 0)
                    return false;

                string subfix = ipaddr.Substring(0, pos) + ".*";
                if (!m_IPAddressList.TryGetValue(subfix, out AccessCtrl))
                {
                    if (!m_IPAddressList.TryGetValue(ipaddr, out AccessCtrl))
                        return false;
                }

                // Every match is counted, allowed or not. Control values below 10 allow the
                // request, and 10 or more deny it, log it and add one to the row's Denied counter.
                AccessCtrl.AccessCount++;
                if (AccessCtrl.AccessCtrl < 10)
                    return false;

                if (m_AccessLogConnection != null)
                {
                    WebAccessLog accessLog = new WebAccessLog(m_AccessLogConnection);
                    accessLog.IPAddress = ipaddr;
                    accessLog.Command = "AccessDenied";
                    accessLog.Type = "";
                    accessLog.Site = m_AppName;
                    accessLog.CreateAccessLog();
                }
                using (BzObject pagecontroller = new BzObject(new ProcessHandle(null, m_IPDBConnection)))
                {
                    pagecontroller.DirectExecute("UPDATE IPDB set Denied=Denied+1, LastAccess=GetDate() where RecordID={0}",
                        AccessCtrl.RecordID);
                }
                // Any exception during the check is logged and the request is allowed.
                return true;
            }
            catch (Exception ec)
            {
                DumpError(ec);
            }
            return false;
        }

        /// <summary>
        /// Uses the configured m_MaxIPSession as the per-address limit.
        /// </summary>
        public bool VerifyUserSession(string ipaddr, int browserid, out UserSessionBase lastUser)
        {
            return VerifyUserSession(ipaddr, browserid, m_MaxIPSession, out lastUser);
        }

        /// <summary>
        /// Checks run in a fixed order. The global disable flag allows everything, and the
        /// restriction list denies even when SYSFLAG_VERIFYSESSION is off. Only then is the session
        /// count compared, and with a limit of 3, four sessions deny while three pass.
        /// </summary>
        public bool VerifyUserSession(string ipaddr, int browserid, int count, out UserSessionBase lastUser)
        {
            lastUser = null;
            if (SYSFLAG_DISABLEIPCONTROL)
                return true;

            if (ActiveUserConnections.Cache.m_RestrictionIPAddr.ContainsKey(ipaddr))
                return false;
            if (!SYSFLAG_VERIFYSESSION)
                return true;

            if (ActiveUserConnections.Cache.GetIPSessionCount(ipaddr, 3, out lastUser) > count)
                return false;
            return true;
        }

        /// <summary>
        /// Builds a comma-separated list of SQL literals in fixed column order and queues it as a
        /// type 30001 job instead of writing at once. Without a user, the address, name, group,
        /// access ID and time fields fall back to zeros or empty text.
        /// </summary>
        public virtual void CreateAccessLog(string type, UserSessionBase pUser, int dataid, string LogInfo)
        {
            if (!m_AccessLog)
                return;
            if (pUser != null && pUser.m_DisableLog)
                return;
            // The timestamp is embedded with DateTime.ToString, so its format follows the server's
            // current culture.
            DateTime temp = DateTime.Now;

            StringBuilder cmdtext = new StringBuilder();
            cmdtext.Append("'");
            if (pUser != null)
                cmdtext.Append(SqlLiteralText(pUser.m_IPAddress));
            else
                cmdtext.Append("0.0.0.0");
            cmdtext.Append("', '");
            cmdtext.Append(temp.ToString());
            cmdtext.Append("', '");
            cmdtext.Append(SqlLiteralText(m_AppName));
            cmdtext.Append("', '");
            cmdtext.Append(SqlLiteralText(type));
            cmdtext.Append("', '");
            cmdtext.Append("");
            cmdtext.Append("', N'");
            if (pUser != null)
                cmdtext.Append(SqlLiteralText(pUser.m_FullName));
            else
                cmdtext.Append("");
            cmdtext.Append("', ");
            if (pUser != null)
                cmdtext.Append(pUser.GroupID);
            else
                cmdtext.Append("0");
            cmdtext.Append(", ");

            int UserID = 0;
            int LibraryID = 0;
            if (pUser != null)
            {
                // LibraryID for the job is the same GroupID written into the value list above.
                cmdtext.Append(pUser.ACCESSID);
                UserID = pUser.m_USERID;
                LibraryID = pUser.GroupID;
            }
            else
                cmdtext.Append("0");

            cmdtext.Append(", '");
            if (pUser != null)
                cmdtext.Append(pUser.m_FATime);
            else
                cmdtext.Append("");
            cmdtext.Append("', '");
            cmdtext.Append(""); // FileMD5
            cmdtext.Append("', ");
            cmdtext.Append(dataid);
            cmdtext.Append(", '");
            cmdtext.Append(""); // string _PPN
            cmdtext.Append("', N'"); // RECID
            // LogInfo must not be null. Text of 398 characters or more is cut to its first 398
            // before quotes are doubled, so a 500-character message keeps 398, and escaping may
            // then lengthen it.
            if (LogInfo.Length < 398) cmdtext.Append(SqlLiteralText(LogInfo));
            else cmdtext.Append(SqlLiteralText(LogInfo.Substring(0, 398)));
            cmdtext.Append("'");

            AddSystemJob(new SystemJob(30001, cmdtext.ToString(), UserID, LibraryID, "AccessLog"));
        }

        /// <summary>
        /// Turns null into an empty string and doubles each single quote, so It's becomes It''s.
        /// </summary>
        private static string SqlLiteralText(string value)
        {
            return (value ?? "").Replace("'", "''");
        }

        /// <summary>
        /// Same column layout as the user overload, with the given address and zeros or empty text
        /// for every user field and for dataid.
        /// </summary>
        public virtual void CreateAccessLog(string type, string ipaddr, string LogInfo)
        {
            if (!m_AccessLog)
                return;
            DateTime temp = DateTime.Now;
            StringBuilder cmdtext = new StringBuilder();
            cmdtext.Append("'");
            cmdtext.Append(SqlLiteralText(ipaddr));
            cmdtext.Append("', '");
            cmdtext.Append(temp.ToString());
            cmdtext.Append("', '");
            cmdtext.Append(SqlLiteralText(m_AppName));
            cmdtext.Append("', '");
            cmdtext.Append(SqlLiteralText(type));
            cmdtext.Append("', '");
            cmdtext.Append("");
            cmdtext.Append("', N'");
            cmdtext.Append("");
            cmdtext.Append("', ");
            cmdtext.Append("0");
            cmdtext.Append(", ");

            int UserID = 0;
            int LibraryID = 0;

            cmdtext.Append("0");
            cmdtext.Append(", '");

            cmdtext.Append("");
            cmdtext.Append("', '");
            cmdtext.Append(""); // FileMD5
            cmdtext.Append("', ");
            cmdtext.Append(0);
            cmdtext.Append(", '");
            cmdtext.Append(""); // string _PPN
            cmdtext.Append("', N'"); // RECID
            if (LogInfo.Length < 398) cmdtext.Append(SqlLiteralText(LogInfo));
            else cmdtext.Append(SqlLiteralText(LogInfo.Substring(0, 398)));
            cmdtext.Append("'");

            AddSystemJob(new SystemJob(30001, cmdtext.ToString(), UserID, LibraryID, "AccessLog"));
        }

        /// <summary>
        /// Counts only the main job queue. Log-data, singleton, priority and circulation jobs are
        /// not included.
        /// </summary>
        public int GetSystemJobCount()
        {
            return m_JobProcessQueue.RequestQueue.Count;
        }

        /// <summary>
        /// Type 30002 jobs go to the log-data queue, and every other type goes to the main queue.
        /// </summary>
        public void AddSystemJob(SystemJob newjob)
        {
            if (newjob.m_Type == 30002)
                m_LogDataJobProcessQueue.AddRequestObject(newjob);
            else
                m_JobProcessQueue.AddRequestObject(newjob);
        }

        public void AddLogDataJob(SystemJob newjob)
        {
            m_LogDataJobProcessQueue.AddRequestObject(newjob);
        }

        public void AddSingletonJob(SystemJob newjob)
        {
            m_SingletonJobProcessQueue.AddRequestObject(newjob);
        }

        public void AddPriorityJob(SystemJob newjob)
        {
            m_PriorityJobProcessQueue.AddRequestObject(newjob);
        }

        /// <summary>
        /// Skipped on development sites and for empty phrases. Otherwise the phrase is queued on
        /// the priority queue as type 30009.
        /// </summary>
        public void SavePortalSearchHistory(int UserID, int LibraryID, string Phrase)
        {
            if (Utils.IsDevelopmentSite)
                return;
            if (string.IsNullOrEmpty(Phrase))
                return;
            AddPriorityJob(new SystemJob(30009, Phrase, UserID, LibraryID, "PortalSearchHistory"));
        }

        public void AddCirculationJob(SystemJob newjob)
        {
            m_CirculationJobProcessQueue.AddRequestObject(newjob);
        }

        /// <summary>
        /// Writes a log row immediately through WebAccessLog, ignoring the m_AccessLog switch. It
        /// does nothing only when no access-log connection string is set.
        /// </summary>
        public void BasicAccessLog(string type, UserSessionBase pUser, int dataid, string LogInfo)
        {
            if (m_AccessLogConnection == null)
                return;
            WebAccessLog accessLog = new WebAccessLog(m_AccessLogConnection);
            if (pUser == null)
            {
                accessLog.IPAddress = "0.0.0.0";
            }
            else
            {
                accessLog.UserName = pUser.m_FullName;
                accessLog.IPAddress = pUser.m_IPAddress;
            }
            accessLog.Command = LogInfo;
            accessLog.Type = type;
            accessLog.Site = m_AppName;
            accessLog.CreateAccessLog();

        }

        /// <summary>
        /// Appends a timestamp to a file named after the current year and month in the given
        /// folder, then deletes it. The result is true only if both steps succeed, and any
        /// exception gives false.
        /// </summary>
        public static bool LoaclWriteTest(string path)
        {
            try
            {
                string tempFile = path + "\\webwritetest_" + DateTime.Today.ToString("yyyyMM") + ".txt";
                FileStream fsWrite = new FileStream(tempFile, FileMode.Append, FileAccess.Write);
                StreamWriter tr = new StreamWriter(fsWrite);
                tr.WriteLine(DateTime.Now.ToString());
                tr.Flush();
                tr.Close();
                System.IO.File.Delete(tempFile);
                return true;
            }
            catch (Exception) { }
            return false;
        }

        public static void Copy(string sourceDirectory, string targetDirectory)
        {
            DirectoryInfo diSource = new DirectoryInfo(sourceDirectory);
            DirectoryInfo diTarget = new DirectoryInfo(targetDirectory);

            CopyAll(diSource, diTarget);
        }

        /// <summary>
        /// Recursively copies files and subfolders, creating folders as needed and overwriting
        /// files of the same name. Files already in the target but absent from the source are kept.
        /// </summary>
        public static void CopyAll(DirectoryInfo source, DirectoryInfo target)
        {
            if (!System.IO.Directory.Exists(target.FullName))
            {
                System.IO.Directory.CreateDirectory(target.FullName);
            }
            foreach (System.IO.FileInfo fi in source.GetFiles())
            {
                fi.CopyTo(System.IO.Path.Combine(target.ToString(), fi.Name), true);
            }
            foreach (System.IO.DirectoryInfo diSourceSubDir in source.GetDirectories())
            {
                System.IO.DirectoryInfo nextTargetSubDir =
                  target.CreateSubdirectory(diSourceSubDir.Name);
                CopyAll(diSourceSubDir, nextTargetSubDir);
            }
        }

        /// <summary>
        /// Creates or truncates the file and writes the text with StreamWriter's default UTF-8
        /// encoding. Any exception returns false.
        /// </summary>
        public bool SaveDataFile(string filename, string text)
        {
            try
            {
                StreamWriter writer = new StreamWriter(new FileStream(filename, FileMode.Create, FileAccess.Write));
                writer.Write(text);
                writer.Flush();
                writer.Close();
                return true;
            }
            catch (FileNotFoundException) { }
            catch (Exception) { }
            return false;
        }

        /// <summary>
        /// Test servers always read from disk. Elsewhere the first read of a path is cached under
        /// that exact string and later file changes are not seen. Any failure returns null.
        /// </summary>
        public string LoadDataFileCache(string filename)
        {
            string content = null;
            try
            {
                if (DataProcessorsBase.BaseInstance.m_ServerType == SERVERTYPE.TEST)
                    return Utils.LoadDataFile(filename);
                if (m_TextFileCache.TryGetValue(filename, out content))
                    return content;
                RuntimeInfoWriter.RuntimeReport("LoadDataFile filename: {0}", filename);
                StreamReader reader = new StreamReader(System.IO.File.OpenRead(filename), DefaultEncoder);
                reader.BaseStream.Seek(0, SeekOrigin.Begin);
                content = reader.ReadToEnd();
                reader.Close();
                m_TextFileCache.Add(filename, content);
                return content;
            }
            catch (FileNotFoundException) { }
            catch (Exception) { }
            return null;
        }

        /// <summary>
        /// Reads from the setting subfolder of m_RootDir using the system ANSI code page, without
        /// caching. A missing file returns null silently, while other errors are logged and also
        /// return null.
        /// </summary>
        public string LoadExtFile(string filename)
        {
            try
            {
                StreamReader reader = new StreamReader(System.IO.File.OpenRead(m_RootDir + "setting\\" + filename), System.Text.Encoding.Default);
                reader.BaseStream.Seek(0, SeekOrigin.Begin);
                string content = reader.ReadToEnd();
                reader.Close();
                return content;
            }
            catch (FileNotFoundException) { }
            catch (Exception ec)
            {
                DumpError(ec);
            }
            return null;
        }

        public virtual void UpdateDatabaseNewColumndata()
        {
        }

        /// <summary>
        /// The base version returns the main connection string.
        /// </summary>
        public virtual string GetSecondConnectionString()
        {
            return m_ConnectionString;
        }

        public string GetLogDBConnectionString()
        {
            return m_LogDBConnection;
        }

        /// <summary>
        /// Falls back to the main connection string when no separate data connection is configured.
        /// </summary>
        public string GetDataConnectionString()
        {
            if (string.IsNullOrEmpty(m_DataConnection))
                return m_ConnectionString;
            return m_DataConnection;
        }

        /// <summary>
        /// Cleans unused data objects first, then passes a cutoff of now minus m_DiskFileKeepDays
        /// days to DeleteFolderFiles; with 7 keep days the cutoff is seven days back. Folders come
        /// from the comma-separated m_WorkingFolderList, lower-cased, and _staticWorkingDir is used
        /// only when that list is empty.
        /// </summary>
        public void DeleteWorkingFolderFiles()
        {
            try
            {
                CleanUnusedDataObject();
                DateTime temp = DateTime.Now.AddDays((-1) * m_DiskFileKeepDays);
                string[] array = m_WorkingFolderList.Split(new char[] { (char)',' }, StringSplitOptions.RemoveEmptyEntries);
                if (array.Length == 0 && !string.IsNullOrEmpty(DataProcessorsBase._staticWorkingDir))
                {
                    DeleteFolderFiles(_staticWorkingDir, temp, 2);
                    return;
                }

                for (int i = 0; i < array.Length; i++)
                {
                    string dirpath = array[i].ToLower();
                    DeleteFolderFiles(dirpath, temp, 2);
                }
            }
            catch (Exception e)
            {
                DumpError(e);
            }
        }

        /// <summary>
        /// Builds the request address from the AUTOBACKUP/SQLSERVERURL setting. It returns an empty
        /// string when the setting is empty, and otherwise ends the address with an empty date
        /// parameter.
        /// </summary>
        public string GetSQLServerURL()
        {
            StringBuilder URL = new StringBuilder("http://");
            string servername = GetXMLElementValue("AUTOBACKUP", "SQLSERVERURL");
            if (servername.Length == 0)
                return "";
            URL.Append(servername);
            URL.Append("/ExternalRequest.aspx?date=");
            return URL.ToString();
        }

        /// <summary>
        /// Asks for the table's maximum identity and converts the response text to an integer.
        /// Cookies are carried through sCookie, and any exception gives 0.
        /// </summary>
        public int HTTPGetTableMaxIdentity(string table, ref string sCookie)
        {
            try
            {
                string page = "http://identity-server.example/";

                string URL = page + "ExternalRequest.aspx?job=identity&t=" + table;
                string url = GetHtmlPage(URL, null, "<ADMIN_KEY_PLACEHOLDER>", ref sCookie);
                return WebPageLib.ConvertToInt32(url);
            }
            catch (Exception e)
            {
                DumpError(e);
            }
            return 0;
        }

        /// <summary>
        /// Text without '{' is returned unchanged. Otherwise "{DBSETTING/" is shortened to "{", and
        /// every registry pair is applied case-insensitively. Each key is a regular-expression
        /// pattern and each value a replacement pattern, so characters such as '.' or '$' in them
        /// have regex meaning.
        /// </summary>
        public string ReplaceByDBSetting(string text)
        {
            try
            {
                if (!text.Contains("{"))
                    return text;
                string read = text.Replace("{DBSETTING/", "{");

                foreach (DataPair dp in m_RegistryValues.Values)
                    read = System.Text.RegularExpressions.Regex.Replace(read, dp.Key, dp.Value, System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                return read;
            }
            catch (Exception ec)
            {
                DumpError(ec);
            }
            return text;
        }

        /// <summary>
        /// Reads a named string from HKLM Software\DBSetting. A missing key, a key with no values,
        /// a missing or empty value and any error all give an empty string.
        /// </summary>
        public string GetDBSettingFromRegistry(string name)
        {
            try
            {
                Microsoft.Win32.RegistryKey x = Microsoft.Win32.Registry.LocalMachine;
                x = x.OpenSubKey("Software\\DBSetting");
                using (x)
                if (x != null && x.ValueCount > 0)
                {
                    string value = (string)x.GetValue(name);
                    if (value == null || value.Length == 0)
                        return "";
                    return value;
                }
            }
            catch (Exception e)
            {
                DumpError(e);
            }
            return "";
        }

        /// <summary>
        /// Runs only when m_7902Site is set. m_AccessLogConnection is cleared first, so any early
        /// return leaves it null and disables direct access logging.
        /// </summary>
        public void CheckRegistry()
        {
            if (!m_7902Site)
                return;

            try
            {
                m_AccessLogConnection = null;
                Microsoft.Win32.RegistryKey x = Microsoft.Win32.Registry.LocalMachine;
                x = x.OpenSubKey("Software\\AccessLog");
                if (x != null && x.ValueCount > 0)
                {
                    // Builds "user id=...;password=...;database=...;server=..." from registry
                    // values. User ID, database and server are required, while the password may be
                    // missing.
                    StringBuilder cs = new StringBuilder("user id=");
                    string value = (string)x.GetValue("userid");
                    if (value == null || value.Length == 0)
                        return;
                    cs.Append(value);
                    cs.Append(";password=");
                    value = (string)x.GetValue("password");
                    cs.Append(value);
                    cs.Append(";database=");
                    value = (string)x.GetValue("database");
                    if (value == null || value.Length == 0)
                        return;
                    cs.Append(value);
                    cs.Append(";server=");
                    value = (string)x.GetValue("server");
                    if (value == null || value.Length == 0)
                        return;
                    cs.Append(value);
                    m_AccessLogConnection = cs.ToString();
                    if (m_AccessLogConnection != null && m_AccessLogConnection.Length > 0)
                    {
                        // The IPDB connection reuses the access-log connection when it is unset or
                        // shorter than 10 characters.
                        if (m_IPDBConnection == null || m_IPDBConnection.Length < 10)
                            m_IPDBConnection = m_AccessLogConnection;
                    }
                }
            }
            catch (Exception e)
            {
                DumpError(e);
            }
        }
    }
}
