/*
 * Holds per-report settings: report id, paging defaults, script and XSLT text, and a DataContainer
 * built from m_Scripts by InitializeReport, from which the Filter and Output containers are read.
 * GMSReportInfo adds module info looked up by report id.
 */
namespace MelraBex
{
    /// <summary>
    /// XML Report definiation, combined with XML
    /// XML module + page + group
    /// </summary>
    public class GMSReportInfo : XMLReportInfo
    {
        public GMSModule m_ReportInfo;

        public GMSReportInfo(int reportid)
            : base(reportid)
        {
            m_ReportInfo = GMSModuleCollection.GetModuleInfoByModuleID(reportid);
        }
    }

    public class XMLReportInfo
    {
        public string m_Scripts;
        public string m_XSLTText;
        public int m_Offset;
        public int m_PageLength;

        public int m_GroupID;
        public int m_ReportID;

        /// <summary>
        /// Sets defaults (offset 0, 20 lines per page) before calling the virtual LoadReportInfo,
        /// so an override runs before any derived constructor body; in GMSReportInfo, m_ReportInfo
        /// is still null at that point.
        /// </summary>
        public XMLReportInfo(int reportid)
        {
            m_ReportID = reportid;
            m_Offset = 0;
            m_PageLength = 20;       // default
            LoadReportInfo();
        }

        public virtual void LoadReportInfo()
        {
        }

        /// <summary>
        /// Filter and Output both return null until InitializeReport has built m_ReportSetting.
        /// </summary>
        public DataContainer GetReportFilter()
        {
            if (m_ReportSetting == null)
            {
                return null;
            }
            return m_ReportSetting.GetDataContainer("Filter");
        }
        public DataContainer GetReportOutput()
        {
            if (m_ReportSetting == null)
            {
                return null;
            }
            return m_ReportSetting.GetDataContainer("Output");
        }
        /// <summary>
        /// Page Report Information Definition
        /// </summary>
        public DataContainer m_ReportSetting;

        public DataContainer InitializeReport(PageDataSet _pagedataset)
        {
            m_ReportSetting = _pagedataset.GeneratorDataContainer(m_Scripts);
            return m_ReportSetting;
        }
    }
}
