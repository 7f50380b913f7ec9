namespace MelraBex
{
    /// <summary>
    /// How a content list is written: paging, the viewer's rights, the link target and the template.
    /// </summary>
    public class OutputParameter
    {
        public PageAttribute PageID { get; set; }
        public DOCTYPE CacheType { get; set; }
        public TemplateSets Template { get; set; }
        public int OrdinalID { get; set; }
        public int Offset { get; set; }
        public int PageLength { get; set; }
        public bool DisablePaging { get; set; }
        public bool InPanelView { get; set; }
        public string OutputTarget { get; set; } = "";
        public string TargetTemplateFile { get; set; }
        public int AccessLevel { get; set; }
        public int ThisUserID { get; set; }
    }
}
