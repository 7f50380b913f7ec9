/*
 * Loads menu function definitions from XML, keeps them findable by numeric index, by name, by web
 * menu and by category, and writes them back out as XML. AjaxFunctionList.BuildFunctionList reads
 * one menu node, builds an AjaxFunction for each child through BuildFunction, and hands each to
 * AjaxFunctionCollection.RegisterFunc. RegisterFunc puts the function in the index-addressed
 * FunctionList and in a per-category group. Slot 0 of FunctionList is a placeholder, so index 0
 * also means "no function" in lookups. AjaxAgrs is a separate per-request argument object whose
 * job can be claimed only until SetProcessed is called.
 */
using MelraBex;
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Xml;
using System.Diagnostics;


namespace MelraBex
{
    /// <summary>
    /// Argument bundle for one AJAX request. With IsJob and SetProcessed, several handlers can test
    /// the same object in turn, and only the first one that marks it processed acts on it.
    /// </summary>
    [DebuggerDisplay("Job={AjaxJob}, FormID={FormID}, SubmitID={SubmitID}, SubmitMode={SubmitMode}, DeleteMode={DeleteMode}}")]
    public class AjaxAgrs
    {
        public AJAXJOB AjaxJob { get; set; }
        public int SubmitID { get; set; }
        public FORMID FormID { get; set; }
        public int SelectedID { get; set; }
        public int DeleteRecordID { get; set; }
        public int AffectDataID { get; set; }
        public int ReportID { get; set; }

        public bool SubmitMode { get; set; }
        public bool DeleteMode { get; set; }
        public bool UpdateCaller { get; set; }
        public bool isSubmitAddNew { get; set; }
        public bool ContentLoaded { get; set; }
        public bool StopProcess { get; set; }
        public string Message { get; set; }
        public string OptionData { get; set; }

        public int OriginalRecordID = 0;

        /// <summary>
        /// SetProcessed sets this and nothing here clears it, so afterwards IsJob answers false for
        /// every job.
        /// </summary>
        private bool JobProcessed = false;

        public StringBuilder ProcessedRFIDList { get; set; }
        public AjaxAgrs(AJAXJOB job)
        {
            AjaxJob = job;
        }
        /// <summary>
        /// True only when the job matches and SetProcessed has not yet been called; e.g. after
        /// SetProcessed, IsJob(AjaxJob) returns false even though the job still matches.
        /// </summary>
        public bool IsJob(AJAXJOB job)
        {
            if (JobProcessed) {
                return false;
            }

            if (AjaxJob == job) {
                return true;
            }

            return false;
        }
        /// <summary>
        /// Unlike IsJob, this ignores the processed flag.
        /// </summary>
        public bool IsAddNew()
        {
            return AjaxJob == AJAXJOB.JobIDAddNew;
        }
        public void SetProcessed()
        {
            JobProcessed = true;
        }
    }

    /// <summary>
    /// One menu function entry, filled from XML attributes by BuildFunction and written back by
    /// AjaxFunctionCollection.CreateBuildinFunctionXML.
    /// </summary>
    [DebuggerDisplay("AjaxName={AjaxName}, AjaxIndex={AjaxIndex}, Handler={AjaxFunHandler}, TableName={TableName}}")]
    public class AjaxFunction : IKeyObject
    {
        public int AjaxIndex { get; set; }
        public string AjaxClass { get; set; }
        public string AjaxFunHandler { get; set; }
        public string Key { get; set; }
        public string Label { get; set; }
        public PAGECATEGORY Category { get; set; }
        public DATACLASS DataClass { get; set; }
        public int TabID { get; set; }
        public string WebMenu { get; set; }
        public string URL { get; set; }

        public string Conditions { get; set; }
        public OptionBits Options { get; set; }

        public string AjaxID { get; set; }
        public string AjaxName { get; set; }
        public string CalssName { get; set; }
        public string TableName { get; set; }

        public bool NavigatorBar { get; set; }
        public bool IsBIBId { get; set; }
        public bool ContentsOnly { get; set; }

        public string IconName { get; set; }
        public Type AjaxType { get; set; }
        public DOCTYPE DocType { get; set; }

        public static int HomePageIdx = 0;
        public static int 微信办公 ;
        public static int 功能列表 ;
        public static int 文献目录 ;
        public static int ActionHistoryIdx = 0;
        public static int FavoriteIdx = 0;
        public static int ShowFavoritesIdx = 0;
        public static int CirculationCheckOutIdx = 0;
        public static int CirculationCheckInIdx = 0;
        public static int CirculationReplaceIdx = 0;
        public static int CirculationSerialCheckInIdx = 0;
        public static int CirculationFastCheckinIdx = 0;
        public static int CirculationRenewIdx = 0;
        public static int CirculationReservesIdx = 0;
        public static int CirculationPaymentIdx = 0;
        public static int CirculationLostIdx = 0;
        public static int CirculationViolationIdx = 0;
        public static int CirculationOtherChargeIdx = 0;
        public static int CirculationDisableIdx = 0;
        public static int CirculationRefundIdx = 0;
        public static int CirculationDepositIdx = 0;
        public static int CirculationPatronCheckinIdx = 0;
        public static int CirculationBatRenewal = 0;
        public static int CirculationBatCheckInIdx = 0;
        public static int MARCViewerIdx = 0;
        public static int MARCEditorIdx = 0;
        public static int 书目数据Idx = 0;
        public static int GateMonitorIdx = 0;
        public static int MarcGenerateIdx = 0;
        public static int SubjectTreeIdx = 0;
        public static int UpdateHolderIdx = 0;
        public static int ShelfLabelsIdx = 0;
        public static int DiscussingIdx = 0;
        public static int ArticleEditorIdx = 0;
        public static int DigitalViewerIdx = 0;
        public static int 教材发放Idx = 0;
        public static int DocumentSettingIdx = 0;
        public static int ArticleListIdx = 0;
        public static int 个人空间Idx = 0;
        public static AjaxFunctionCollection Buildins;

        public AjaxFunction(string k)
        {
            // Options start with every bit clear, so IsOptionOn is false for all bits until a
            // CONDITIONS attribute is parsed.
            Options = new OptionBits(0ul);
            Key = k;
        }
        public AjaxFunction()
        {
            Options = new OptionBits(0ul);
        }

        public bool IsOptionOn(int BitIdx)
        {
            return Options.IsBitOn(BitIdx);
        }

        /// <summary>
        /// Attributes are applied in document order and their names are matched case-insensitively,
        /// so a later attribute overwrites what an earlier one set. NAME fills Key, Label, AjaxID
        /// and AjaxName at once. A LABEL, AJAXID or AJAXNAME that follows NAME replaces just its
        /// own field, while one that comes before NAME is overwritten by it.
        /// </summary>
        public void BuildFunction(XmlNode node)
        {
            if (node == null) {
                return;
            }
            foreach (XmlNode itm in node.Attributes) {
                string Key = itm.Name.ToLower();
                if (Key == "name") {
                    // Key is stored lowercase, which matters when CreateBuildinFunctionXML
                    // compares Label with Key.
                    this.Key = itm.Value.ToLower();
                    this.Label = itm.Value;
                    this.AjaxID = itm.Value;
                    AjaxName = itm.Value;
                } else if (Key == "label") {
                    Label = itm.Value;
                } else if (Key == "category") {
                    // Enum.Parse is case-sensitive here; an unknown name is logged and Category
                    // keeps its previous value. DATACLASS below works the same way.
                    try {
                        Category = (PAGECATEGORY)System.Enum.Parse(typeof(PAGECATEGORY), itm.Value);
                    } catch (Exception ex) {
                        DataProcessorsBase.DumpError(ex);
                    }
                } else if (Key == "dataclass") {
                    try {
                        DataClass = (DATACLASS)System.Enum.Parse(typeof(DATACLASS), itm.Value);
                    } catch (Exception ex) {
                        DataProcessorsBase.DumpError(ex);
                    }
                } else if (Key == "url") {
                    URL = itm.Value;
                } else if (Key == "tabid") {
                    TabID = Utils.GetObjectIntegerValue(itm.Value);
                } else if (Key == "ajaxindex") {
                    AjaxIndex = Utils.GetObjectIntegerValue(itm.Value);
                }else if (Key == "ajaxid") {
                    AjaxID = itm.Value;
                } else if (Key == "ajaxname") {
                    // DocType is derived here, but a later DOCTYPE attribute can still replace it.
                    AjaxName = itm.Value;
                    DocType = Utils.GetSystemObjectType(AjaxName);
                } else if (Key == "calssname") {
                    CalssName = itm.Value;
                } else if (Key == "table") {
                    TableName = itm.Value;
                } else if (Key == "isbibid") {
                    IsBIBId = Utils.GetObjectBooleanValue(itm.Value);
                } else if (Key == "contentsonly") {
                    ContentsOnly = Utils.GetObjectBooleanValue(itm.Value);
                } else if (Key == "navigatorbar") {
                    NavigatorBar = Utils.GetObjectBooleanValue(itm.Value);
                } else if (Key == "iconname") {
                    IconName = itm.Value;
                } else if (Key == "ajaxclass") {
                    // The five-character "AJAX_" prefix is what CreateBuildinFunctionXML strips
                    // with Substring(5), and an empty value leaves both fields untouched.
                    // AJAXCLASS also sets the handler, so whichever of AJAXCLASS and
                    // AJAXFUNHANDLER comes later decides AjaxFunHandler.
                    if (!string.IsNullOrEmpty(itm.Value)) {
                        AjaxClass = "AJAX_" + itm.Value;
                        AjaxFunHandler = AjaxClass;
                    }
                } else if (Key == "ajaxfunhandler") {
                    if (!string.IsNullOrEmpty(itm.Value)) {
                        AjaxFunHandler = "AJAX_" + itm.Value;
                    }
                } else if (Key == "conditions") {
                    this.Conditions = itm.Value;
                    string ConditionKeys = itm.Value.ToUpper();
                    // "=PAGE" and "INHERIT", in any case, turn on all 64 bits, so every IsOptionOn
                    // test passes.
                    if (ConditionKeys == "=PAGE" || ConditionKeys == "INHERIT") {
                        Options = (OptionBits)ulong.MaxValue;
                        continue;
                    } else {
                        // Any other value restarts the bits from zero. Each non-empty
                        // '|'-separated token then sets the bit its name maps to in the
                        // application's menu-option token list; "A||B" sets the bits for A and B
                        // and skips the empty token.
                        this.Options = (OptionBits)0ul;
                        foreach (string tokenStr in ConditionKeys.Split('|')) {
                            ConditionKeys = tokenStr.ToUpper();
                            if (ConditionKeys.Length > 0) {
                                Options.SetBit(ActiveUserList.m_Application.m_MenuOptionTokenList.GetValue(ConditionKeys));
                            }
                        }
                    }
                } else if (Key == "doctype") {
                    DocType = Utils.GetSystemObjectType(itm.Value);
                }
            }

            // Fallback when neither AJAXNAME nor DOCTYPE produced a type: the type is derived from
            // AjaxName, which NAME alone may have set.
            if (DocType == 0) {
                DocType = Utils.GetSystemObjectType(AjaxName);
            }
        }
    }

    /// <summary>
    /// A group of functions that share a key. It serves both web menus, keyed by the WEBMENU
    /// attribute, and categories, keyed by the category name.
    /// </summary>
    [DebuggerDisplay("Category={Category.ToString()}, Count={List.Count}}")]
    public class AjaxFunctionList : IKeyObject
    {
        public string Key { get; set; }
        public PAGECATEGORY Category { get; set; }
        public ObjectIndexContainer<AjaxFunction> List { get; set; }

        public AjaxFunctionList(string k)
        {
            Key = k;
            List = new ObjectIndexContainer<AjaxFunction>();
        }

        /// <summary>
        /// Each child node that has attributes becomes one AjaxFunction tagged with this menu's
        /// key. It goes into this list and is registered with fList, which also files it by
        /// category. Non-element children such as text or comments have null Attributes and are
        /// skipped.
        /// </summary>
        public void BuildFunctionList(AjaxFunctionCollection fList,XmlNode node)
        {
            if (node == null || node.Attributes == null) {
                return;
            }

            // WEBMENU must be read before the children, because each child copies Key into its
            // WebMenu.
            foreach(XmlNode  itm in node.Attributes) {
                if (itm.Name.ToLower() == "webmenu") {
                    Key = itm.Value.ToLower();
                }
            }

            node = node.FirstChild;
            while (node != null) {
                if (node.Attributes == null) {
                    node = node.NextSibling;
                    continue;
                }
                AjaxFunction item = new AjaxFunction();
                item.WebMenu = Key;
                item.BuildFunction(node);
                node = node.NextSibling;
                List.Add(item);
                fList.RegisterFunc(item);
            }
        }
    }

    public class AjaxFunctionCollection : ObjectIndexContainer<AjaxFunctionList>
    {
        /// <summary>
        /// Functions addressed by their AjaxIndex position, plus a name dictionary for lookup by
        /// AjaxName.
        /// </summary>
        public class AjaxFunctionContaniner : List<AjaxFunction>
        {
            public void RegisterFunc(AjaxFunction objFunc)
            {
                // Entries without an AjaxName are not stored here at all.
                if (string.IsNullOrEmpty(objFunc.AjaxName)) {
                    return;
                }

                // A missing or non-positive index gets the next free slot; with the placeholder at
                // 0, the first such function gets 1.
                if (objFunc.AjaxIndex <= 0) {
                    objFunc.AjaxIndex = this.Count;
                }
                // Pads with nulls so the slot exists: with Count 3 and AjaxIndex 7, five nulls are
                // added (Count becomes 8) and then slot 7 is set. An entry already at that slot is
                // replaced.
                while (this.Count <= objFunc.AjaxIndex) {
                    this.Add(null);
                }
                this[objFunc.AjaxIndex] = objFunc;
                // The dictionary keeps the first function registered under a name, matched by
                // exact case, even if a later function takes over its index slot.
                if (!NameDictionary.ContainsKey(objFunc.AjaxName)) {
                    this.NameDictionary.Add(objFunc.AjaxName, objFunc);
                }
            }
            public AjaxFunction GetAjaxFunctionInfo(int index)
            {
                // Index 0 is excluded, and padded slots yield null.
                if (index > 0 && index < this.Count) {
                    return this[index];
                }
                return null;
            }

            Dictionary<string, AjaxFunction> NameDictionary = new Dictionary<string, AjaxFunction>();
            public AjaxFunction GetAjaxFunctionInfo(string Name)
            {
                if (string.IsNullOrEmpty(Name)) {
                    return null;
                }

                // Names shorter than five characters are first tried as a number, so "12" returns
                // slot 12 when 12 is in range, and that slot may be a null pad. Other names, and
                // short ones whose number is out of range, fall through to the exact-case name
                // lookup.
                if(Name.Length<5) {
                    int index = Utils.GetObjectIntegerValue(Name);
                    if (index > 0 && index<this.Count) {
                        return this[index];
                    }
                }
                AjaxFunction Item = null;
                NameDictionary.TryGetValue(Name, out Item);
                return Item;
            }
        }

        /// <summary>
        /// Index-addressed view of every registered function; the collection itself holds the
        /// web-menu groups.
        /// </summary>
        public AjaxFunctionContaniner FunctionList;

        /// <summary>
        /// Groups keyed by the PAGECATEGORY name.
        /// </summary>
        ObjectIndexContainer<AjaxFunctionList> CategoryList;
        public AjaxFunctionCollection()
        {
            FunctionList = new AjaxFunctionContaniner();
            CategoryList = new ObjectIndexContainer<AjaxFunctionList>();
            // Placeholder at slot 0, so real functions start at 1 and 0 can mean "none".
            FunctionList.Add(new AjaxFunction(""));
        }

        /// <summary>
        /// Returns the category group, or null when none exists for that name.
        /// </summary>
        public AjaxFunctionList GetCategoryWebMenu(string Category)
        {
            return CategoryList[Category];
        }

        /// <summary>
        /// The category group is created on first use. An item joins its category even when
        /// FunctionList skipped it for lacking an AjaxName.
        /// </summary>
        public void RegisterFunc(AjaxFunction item)
        {
            FunctionList.RegisterFunc(item);

            string strCategory  = item.Category.ToString();
            AjaxFunctionList objItm = CategoryList[strCategory];
            if (objItm == null) {
                objItm = new AjaxFunctionList(strCategory);
                objItm.Category = item.Category;
                CategoryList.Add(objItm);
            }
            objItm.List.Add(item);
        }
        /// <summary>
        /// When WebMenu is set, files the item under that web-menu group, creating the group on
        /// demand. It then registers the item by index, name and category.
        /// </summary>
        public new void Add(AjaxFunction item)
        {
            if(!string.IsNullOrEmpty(item.WebMenu)) {
                AjaxFunctionList objItem = this[item.WebMenu];
                if (objItem == null) {
                    objItem = new AjaxFunctionList(item.WebMenu);
                    this.Add(objItem);
                }
                objItem.List.Add(item);
            }
            RegisterFunc(item);
        }

        public AjaxFunction GetAjaxFunctionInfo(int index)
        {
            if (index == 0) {
                return null;
            }
            return FunctionList.GetAjaxFunctionInfo(index);
        }

        public AjaxFunction GetAjaxFunctionInfo(string Name)
        {
            return FunctionList.GetAjaxFunctionInfo(Name);
        }

        /// <summary>
        /// Returns 0 both when the name is unknown and when the function has no handler, so callers
        /// can treat 0 as "not callable".
        /// </summary>
        public int GetFunctionIndex(string Name)
        {
            AjaxFunction info = GetAjaxFunctionInfo(Name);
            if (info == null) {
                return 0;
            }
            if (info.AjaxFunHandler == null || info.AjaxFunHandler.Length == 0) {
                return 0;
            }
            return info.AjaxIndex;
        }

        /// <summary>
        /// Writes every web-menu group to setting\Output\AjaxFunctions.xml under the application
        /// root. It uses the attribute names BuildFunction reads, which lowercases them, so the
        /// uppercase names round-trip, and it leaves out attributes that hold defaults. An
        /// exception is logged rather than thrown.
        /// </summary>
        public void CreateBuildinFunctionXML()
        {
            try {
                StringWriter sw = new StringWriter();
                XmlTextWriter writer = new XmlTextWriter(sw);
                writer.Formatting = Formatting.Indented;
                writer.Indentation = 2;

                writer.WriteStartElement("FUNCTIONLIST");

                // Enumerating the collection skips null groups.
                foreach (AjaxFunctionList objFunctionList in this) {
                    writer.WriteStartElement("FUNCTIONS");
                    writer.WriteAttributeString("WEBMENU", objFunctionList.Key.ToUpper());
                    foreach (AjaxFunction ajaxFunction in objFunctionList.List) {
                        writer.WriteStartElement("FUNCTION");
                        writer.WriteAttributeString("NAME", ajaxFunction.AjaxName);
                        // LABEL is written only when it differs from Key, which is the lowercased
                        // name; e.g. NAME "Home" with Label "Home" still writes LABEL because Key
                        // is "home".
                        if (ajaxFunction.Label != ajaxFunction.Key) {
                            writer.WriteAttributeString("LABEL", ajaxFunction.Label);
                        }

                        if (!string.IsNullOrEmpty(ajaxFunction.IconName)) {
                            writer.WriteAttributeString("ICONNAME", (ajaxFunction.IconName));
                        }
                        // Substring(5) removes the "AJAX_" prefix that BuildFunction adds, e.g.
                        // "AJAX_Search" becomes "Search". When AjaxClass is set, AJAXFUNHANDLER is
                        // not written, because AJAXCLASS restores both fields on reload.
                        if (!string.IsNullOrEmpty(ajaxFunction.AjaxClass)) {
                            writer.WriteAttributeString("AJAXCLASS", (ajaxFunction.AjaxClass.Substring(5)));
                        }else if (string.IsNullOrEmpty(ajaxFunction.AjaxFunHandler)) {
                            writer.WriteAttributeString("AJAXFUNHANDLER", "");
                        } else {
                            writer.WriteAttributeString("AJAXFUNHANDLER", (ajaxFunction.AjaxFunHandler.Substring(5)));
                        }

                        if (!string.IsNullOrEmpty(ajaxFunction.TableName)) {
                            writer.WriteAttributeString("TABLE", ajaxFunction.TableName);
                        }
                        // "FormEditor" is written as an empty CALSSNAME, the same as a missing
                        // one.
                        if (!string.IsNullOrEmpty(ajaxFunction.CalssName) && ajaxFunction.CalssName != "FormEditor") {
                            writer.WriteAttributeString("CALSSNAME", ajaxFunction.CalssName);
                        } else {
                            writer.WriteAttributeString("CALSSNAME", "");
                        }

                        // DOCTYPE is written as the enum's integer value.
                        if (ajaxFunction.DocType != 0) {
                            writer.WriteAttributeString("DOCTYPE", ((int)ajaxFunction.DocType).ToString());
                        }
                        writer.WriteAttributeString("CATEGORY", ajaxFunction.Category.ToString());

                        // AJAXID is written only when it is not empty and differs from Key.
                        if (ajaxFunction.AjaxID != ajaxFunction.Key && !string.IsNullOrEmpty(ajaxFunction.AjaxID)) {
                            writer.WriteAttributeString("AJAXID", ajaxFunction.AjaxID);
                        }
                        if (ajaxFunction.NavigatorBar) {
                            writer.WriteAttributeString("NAVIGATORBAR", ajaxFunction.NavigatorBar.ToString());
                        }
                        if (ajaxFunction.TabID > 0) {
                            writer.WriteAttributeString("TABID", ajaxFunction.TabID.ToString());
                        }
                        if (ajaxFunction.URL != null && ajaxFunction.URL.Length > 0) {
                            writer.WriteAttributeString("URL", ajaxFunction.URL);
                        }
                        if (ajaxFunction.Conditions != null && ajaxFunction.Conditions.Length > 0) {
                            writer.WriteAttributeString("CONDITIONS", ajaxFunction.Conditions);
                        }
                        if (ajaxFunction.IsBIBId != false) {
                            writer.WriteAttributeString("ISBIBID", ajaxFunction.IsBIBId.ToString());
                        }
                        if (ajaxFunction.ContentsOnly != false) {
                            writer.WriteAttributeString("CONTENTSONLY", ajaxFunction.ContentsOnly.ToString());
                        }

                        writer.WriteEndElement();

                    }
                    writer.WriteEndElement();
                }

                writer.WriteEndElement();
                writer.Close();
                // The declaration is added as text rather than by the writer, so it names utf-8
                // instead of the StringWriter's encoding.
                string xml = "<?xml version=\"1.0\" encoding=\"utf-8\" ?>\r\n" + sw.ToString();

                Utils.SaveDataFile(ActiveUserList.m_Application.m_RootDir + "setting\\Output\\AjaxFunctions.xml", xml);
            } catch (Exception ex) {
                DataProcessorsBase.DumpError(ex, new ProcessHandle((WebPageLib)null));
            }
        }
    }
}
