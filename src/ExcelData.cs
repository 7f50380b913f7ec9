namespace MelraBex.CSLNUtility {

    /// <summary>
    /// Result of CSLNUtility.UploadExcelFile: the service's message and one table per sheet.
    /// </summary>
    [System.Serializable()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/")]
    public partial class ExcelData {

        public string Message { get; set; }

        public System.Data.DataTable[] Sheets { get; set; }
    }
}
