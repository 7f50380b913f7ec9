/*
 * Declares two serializable value holders, the callback signatures for formatting a name per
 * library, building a page element and handling a report dataset, and the contract a report line
 * implements. A report line carries identifying and header text plus a total. It exposes
 * per-column values, text and links addressed by a ColumnDefine, and compares itself with another
 * line of the same type T.
 */
using System;
using System.Web;
using System.Data.OleDb;

namespace MelraBex
{
    #region General Object
    /// <summary>
    /// Because the class is marked [Serializable], binary serialization writes both public string
    /// fields as they are, including null.
    /// </summary>
    [Serializable]
    public class ValueSqlMatch
    {
        public string m_MatchPrefix;
        public string m_MatchSuffix;
    }

    /// <summary>
    /// The four fields are typed object, so serializing an instance succeeds only when every value
    /// stored in them is null or itself serializable.
    /// </summary>
    [Serializable]
    public class ValueExpreRange
    {
        public object m_Begin;
        public object m_End;
        public object m_IncBegin;
        public object m_IncEnd;
    }

    #endregion

    public delegate string FormatCallbakDelegate(int LibraryID, string name);

    public delegate void PageBuilderCallBack(iPageBuiler Builder, AspxPageElement ele);

    public interface IReportLine<T>
    {
        void SetMaxColumns( int maxcols );
        void CalculateSummery();
        int m_LineRecordID { get; set; }
        string m_LineID { get; set; }       // Folder Name
        string m_Header { get; set; }       // Folder Hearder infomation
        string m_SubHeader { get; set; }    // Folder SubHeader infomation
        string m_InlineNotes { get; set; }  // Folder inline note
        string m_Link { get; set; }  // Folder Link
        double m_Total { get; set; }   // total values of the line

        double GetColumnCalculateValue(ColumnDefine Coldef);  // get the column value
        string GetColumnText(ColumnDefine Coldef);            // get the column value string
        string GetColumnLink(ColumnDefine Coldef);
        /// <summary>
        /// T is the implementing line type, so a line is compared with another line under the
        /// column chosen by SortBy.
        /// </summary>
        int GetCompare(ColumnDefine SortBy, T Second);
        void SetColumnData(ColumnDefine Coldef, object CellData, string CellLink);
        void CalculatePercentage(double basevalue, int incol, int outcol);
    }

    public delegate bool GenericReportHandler(ReportDataGridCache objDataset);
}
