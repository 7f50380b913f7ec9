/*
 * Report variant of ListBuilder that records a report id and output mode and keeps output options
 * as a bit set. The OO_ constants name those bits, SetOutputOption stores a combined value, and
 * IsOptionOn tests one flag through OptionsSwitch.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Net.Mail;

namespace MelraBex
{
    public class WebReportBuilder:ListBuilder
    {
        /// <summary>
        /// Each constant is a distinct single bit, so several can be ORed together; OO_LINK |
        /// OO_PREVIEW is 0x0014.
        /// </summary>
        public const uint OO_RSUMMERY = 0x0001;
        public const uint OO_BSUMMERY = 0x0002;
        public const uint OO_LINK = 0x0004;
        public const uint OO_PRINTDOWNLOAD = 0x0008;
        public const uint OO_PREVIEW = 0x0010;
        public const uint OO_HIDELEFTHEADER = 0x0020;
        public const uint OO_BARCHARTLINK = 0x0040;
        public const uint OO_NAVIGATORBAROFF = 0x0080;
        public const uint OO_NAVPAGELINE_STYLELESS = 0x0100;

        public int m_LineNumber;
        public int m_ColumnIdex;
        public int m_PageCount;
        public int m_ReportID;       		//report ID
        public string m_ScriptName;			// actual script name that call the web object
        protected OptionsSwitch m_OutputOption = (OptionsSwitch)0;
		public String m_SummaryFormat = "N2";
        public WebReportBuilder(WebPageLib page, int rptid, int width, bool border, OUTPUTMODE outmode):
            base(page,width, "rpthead", "rptcontent", border)
		{
			m_ReportID = rptid;
			m_OutputMode = outmode;
		}

        public void SetOutputOption(uint options)
        {
            // Replaces the whole option set rather than adding to it, so every wanted flag must be
            // passed in one call.
            m_OutputOption = (OptionsSwitch)options;
        }

        public bool IsOptionOn(uint flage)
        {
            return m_OutputOption.IsOptionOn(flage);
        }

    }
}
