namespace MelraBex.CSLNUtility {

    /// <summary>
    /// SOAP client of the CSLNUtility service, which sits beside CSLNService.asmx on the central server.
    /// </summary>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="CSLNUtilitySoap", Namespace="http://tempuri.org/")]
    public partial class CSLNUtility : System.Web.Services.Protocols.SoapHttpClientProtocol {

        public CSLNUtility() {
            this.Url = new System.Uri(new System.Uri(global::MelraBex.Properties.Settings.Default._7902Lib30_CSLNService_CSLNService), "CSLNUtility.asmx").ToString();
        }

        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/UploadExcelFile", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public ExcelData UploadExcelFile(int LibraryID, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] Buffer) {
            object[] results = this.Invoke("UploadExcelFile", new object[] {
                        LibraryID,
                        Buffer});
            return ((ExcelData)(results[0]));
        }
    }
}
