/*
 * Builds tabbed dialogs into AJAX responses. TabDialog collects tabs through AddTab.
 * AjaxFormatTabDialog then writes the tab headers, a contents container holding the default tab's
 * content (filled by a callback) and empty hidden placeholders for the other tabs, and finally a
 * SetupTabsPanel command. AjaxFormatPopupTabDialog does the same and then sets up a panel or popup
 * layer and its title. Tab element ids follow "tab{NN}-{recordid}", which TabDialogTabID parses
 * back into a record id and a tab index.
 */
namespace MelraBex
{
    using System.Collections.Generic;
    using System.Diagnostics;

    public class RuntimeDebugCount
    {
    }

    [DebuggerDisplay("TabID={TabID}, RecordId={DialogRecordId}")]
    public class TabDialogTabID
    {
        public string TabID { get; set; }
        public int DialogRecordId { get; set; }
        /// <summary>
        /// For "tab03-42", TabID keeps the whole text and DialogRecordId is read from "42". Null or
        /// empty text, or text without a dash, leaves DialogRecordId at 0.
        /// </summary>
        public TabDialogTabID(string txt)
        {
            this.TabID = txt;
            if (string.IsNullOrEmpty(txt)) return;
            var ss = txt.Split(new char[] { '-' });
            if (ss.Length < 2) return;
            this.DialogRecordId = Utils.GetObjectIntegerValue(ss[1]);
        }

        public int TabIndex
        {
            // Takes the part before the first dash and drops its first three characters, so
            // "tab03-42" passes "03" to GetObjectIntegerValue. TabID must not be null here.
            get { return Utils.GetObjectIntegerValue(TabID.Split(new char[] { '-' })[0].Substring(3)); }
        }
    }

    [DebuggerDisplay("Name={DialogName}, RecordId={DialogRecordId}")]
    public class TabDialog
    {
        [DebuggerDisplay("Title={Title}, ID={ID}")]
        public class Tab
        {
            public int ID { get; set; }
            public string Title { get; set; }
            public bool Hide { get; set; }
            public string ClassName { get; set; }
            public Tab(int id, string title) { ID = id; Title = title; }
            public Tab(int id, string title, bool hide) { ID = id; Title = title; Hide = hide; }
            public Tab(int id, string title, bool hide, string classname) { ID = id; Title = title; Hide = hide; ClassName = classname; }
        }
        /// <summary>
        /// "TabDialog-" plus the name; it is used as the header div's id, as the TabPanelName page
        /// flag and as the target of SetupTabsPanel.
        /// </summary>
        private string DialogID;
        public string DialogTitle { get; set; }
        public int DialogRecordId { get; set; }
        public string DialogName { get; set; }
        public string ClassName { get; set; }
        public string ContentClass { get; set; }

        /// <summary>
        /// The order of the list is the order in which tab headers and contents are written.
        /// </summary>
        private List<Tab> TabList = new List<Tab>();
        public TabDialog(string name, int recordid)
        {
            this.DialogRecordId = recordid;
            this.DialogName = name;
            this.DialogID = "TabDialog-" + this.DialogName;
        }

        public void AddTab(int id, string title)
        {
            TabList.Add(new Tab(id, title));
        }
        public void AddTab(int id, string title, bool hide)
        {
            TabList.Add(new Tab(id, title, hide));
        }
        public void AddTab(int id, string title, bool hide, string classname)
        {
            TabList.Add(new Tab(id, title, hide, classname));
        }
        public void AjaxFormatPopupTabDialog(AjaxContentBuiler AjaxContent, int defaulttab, GenericCallBack callback)
        {
            AjaxContent.CSLNPageState.TabIndex = defaulttab;
            AjaxFormatTabDialog(AjaxContent, defaulttab, callback);
            // After rendering, the output goes either into the open AJAX panel or into a new popup
            // layer, depending on the page state. In both cases DialogTitle becomes the popup
            // title.
            AjaxContent.OrginalAgr.UpdateCaller = false;
            if (AjaxContent.CSLNPageState.IsOpenAjaxPanel)
            {
                AjaxContent.SetupSubcontent(null);
            }
            else
            {
                AjaxContent.SetupPopupLayer();
            }
            AjaxContent.SetPopupTitle(this.DialogTitle);
        }
        public void AjaxFormatTabDialog(AjaxContentBuiler AjaxContent, int defaulttab, GenericCallBack callback)
        {
            AjaxContent.CSLNPageState.TabIndex = defaulttab;
            // Default tab 3 with record 42 gives "tab03-42", and its content div is "tab03-42-x".
            // D2 pads to at least two digits, so id 123 stays "123".
            string TabID = string.Format("tab{0}-{1}", defaulttab.ToString("D2"), this.DialogRecordId);
            string contentname = TabID + "-x";
            // The panel and active tab names go into the page flags before any markup is written.
            AjaxContent.m_PageFlags.TabPanelName = this.DialogID;
            AjaxContent.m_PageFlags.TabName = TabID;
            if (string.IsNullOrEmpty(this.ClassName))
            {
                AjaxContent.AjaxFormat("<div class='tabbed round' id='{0}' data-state=\"{1}\" data-flags=\"{2}\">\n", this.DialogID, AjaxContent.CSLNPageState.PageGUID, AjaxContent.PageFlags);
            }
            else
            {
                AjaxContent.AjaxFormat("<div class='tabbed round {3}' id='{0}' data-state=\"{1}\" data-flags=\"{2}\">\n", 
                    this.DialogID, AjaxContent.CSLNPageState.PageGUID, AjaxContent.PageFlags, this.ClassName);
            }
            AjaxContent.AjaxFormat("    <ul id='Dialog_{0}'>\n", AjaxContent.AjaxIndex);
            foreach (var itme in this.TabList)
            {
                AjaxContent.AjaxFormat("      <li id='tab{0}-{1}'", itme.ID.ToString("D2"), this.DialogRecordId);
                // Only the tab whose ID equals defaulttab is marked active; a hidden tab keeps its
                // header but with display:none.
                if (itme.ID == defaulttab)
                    AjaxContent.AjaxFormat(" class='active'");
                if (itme.Hide)
                    AjaxContent.AjaxFormat(" style='display:none;'");
                AjaxContent.AjaxFormat(">\n");
                AjaxContent.AjaxFormat(itme.Title);
                AjaxContent.AjaxFormat("</li>\n");
            }
            AjaxContent.AjaxFormat("    </ul>\n");
            AjaxContent.AjaxFormat("</div>\n");
            if (string.IsNullOrEmpty(this.ContentClass))
            {
                AjaxContent.AjaxFormat("<div class='tabcontents' id='TabDialog-{0}-x'>\n", this.DialogName);
            }
            else
            {
                AjaxContent.AjaxFormat("<div class='tabcontents {0}' id='TabDialog-{1}-x'>\n", this.ContentClass, this.DialogName);
            }
            foreach (var itme in this.TabList)
            {
                // Only the default tab's content is rendered now. SetupSubcontent names its
                // content div before the callback writes into it. Other tabs get empty hidden divs
                // with the same id pattern. If no tab matches defaulttab, the callback is never
                // invoked.
                if (itme.ID == defaulttab)
                {
                    if (string.IsNullOrEmpty(itme.ClassName))
                        AjaxContent.AjaxFormat("<div class='tabcontent' id='{0}'>\n", contentname);
                    else
                        AjaxContent.AjaxFormat("<div class='tabcontent {0}' id='{1}'>\n", itme.ClassName, contentname);
                    AjaxContent.SetupSubcontent(contentname);
                    callback.Invoke();
                    AjaxContent.AjaxFormat("</div>\n");
                }
                else
                {
                    if (string.IsNullOrEmpty(itme.ClassName))
                        AjaxContent.AjaxFormat("<div class='tabcontent' style='display:none;' id='tab{0}-{1}-x'></div>\n", itme.ID.ToString("D2"), this.DialogRecordId);
                    else
                        AjaxContent.AjaxFormat("<div class='tabcontent {0}' style='display:none;' id='tab{1}-{2}-x'></div>\n", itme.ClassName, itme.ID.ToString("D2"), this.DialogRecordId);
                }
            }
            AjaxContent.AjaxFormat("</div>\n");
            // The command target equals DialogID, the id of the header div written above.
            AjaxContent.FormatAjaxCmd("SetupTabsPanel", "TabDialog-" + this.DialogName);
        }
    }





}
