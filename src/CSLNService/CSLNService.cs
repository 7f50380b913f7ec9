namespace MelraBex.CSLNService {

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.7.3190.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="CSLNServiceSoap", Namespace="http://tempuri.org/")]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(OrdinalCache))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(SyncFormData[]))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(Atom[]))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(CSLNMARCData[]))]
public partial class CSLNService : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        private System.Threading.SendOrPostCallback GetAllLocationListOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetAllRuleNameListOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetAllProviderListOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetAllPatronTypeListOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetElementContentJSONOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetPrintRecordOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetPrintDataOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetPatronPrintDataOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetUpdateDownloadURLOperationCompleted;
        
        private System.Threading.SendOrPostCallback SaveDataUpdataLogsOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetSynchronizationDataOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetLibraryPatronListOperationCompleted;
        
        private System.Threading.SendOrPostCallback UploadPDFfileOperationCompleted;
        
        private System.Threading.SendOrPostCallback UploadDatasetsOperationCompleted;
        
        private System.Threading.SendOrPostCallback UploadHistorylogsOperationCompleted;
        
        private System.Threading.SendOrPostCallback CheckServiceStatusOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetDataCenterRegistrationOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetClientRegistrationOperationCompleted;
        
        private System.Threading.SendOrPostCallback CSLNSearchOperationCompleted;
        
        private System.Threading.SendOrPostCallback CSLNMARCSearchOperationCompleted;
        
        private System.Threading.SendOrPostCallback RemoteSaveXMLDataOperationCompleted;
        
        private System.Threading.SendOrPostCallback RemoteMarcSearchOperationCompleted;
        
        private System.Threading.SendOrPostCallback CSLNMARCSearchBuildinOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetBibliographicStringOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetCSLNBibliographicStringOperationCompleted;
        
        private System.Threading.SendOrPostCallback UpdateCSLNBibliographicOperationCompleted;
        
        private System.Threading.SendOrPostCallback ReadCSLNBibliographicOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetUserSessionOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetUserRemoteSessionOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetActiveSessionOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetPublisherOperationCompleted;
        
        private System.Threading.SendOrPostCallback DownloadRequestOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetDigitalContentDataSetOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetCirculationHistoryOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetHomePageHTMLOperationCompleted;
        
        private System.Threading.SendOrPostCallback UpdateLibraryHoldingStatisticOperationCompleted;
        
        private System.Threading.SendOrPostCallback UpdateLibraryHoldingClassificationStatisticOperationCompleted;
        
        private System.Threading.SendOrPostCallback UpdateLibraryHoldingUsesStatisticOperationCompleted;
        
        private System.Threading.SendOrPostCallback UpdateLibraryHoldingPublishYearStatisticOperationCompleted;
        
        private System.Threading.SendOrPostCallback UpdateLibraryHoldingAcquisitionYearStatisticOperationCompleted;
        
        private System.Threading.SendOrPostCallback UpdateLibraryPatronCategoryStatisticOperationCompleted;
        
        private System.Threading.SendOrPostCallback UpdateLibraryCirculationStatisticOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetLibrarySettingOperationCompleted;
        
        private System.Threading.SendOrPostCallback RegisterOperationCompleted;
        
        private System.Threading.SendOrPostCallback UpdateLibraryPatronInfoOperationCompleted;
        
        private System.Threading.SendOrPostCallback UploadMARCDataOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetUnionManagerListOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetUpdatedLibraryUnionMemberOperationCompleted;
        
        private System.Threading.SendOrPostCallback XMLDataImportStartOperationCompleted;
        
        private System.Threading.SendOrPostCallback XMLDataImportEndOperationCompleted;
        
        private System.Threading.SendOrPostCallback XMLDataImportOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetSimilarBibliographicRecordOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetXMLDataImportInfoOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetDataCenterConfigOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetNextBibliographicIDOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetNextUserProfileIDOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetUploadURLOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetControlCenterlURLOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetUploadServiceURLOperationCompleted;
        
        private System.Threading.SendOrPostCallback OffLineLoginOperationCompleted;
        
        private System.Threading.SendOrPostCallback UploadCSLNOffineOperationCompleted;
        
        private System.Threading.SendOrPostCallback CSLNRemoteLoginOperationCompleted;
        
        private System.Threading.SendOrPostCallback UpdateLibraryStatusOperationCompleted;
        
        private System.Threading.SendOrPostCallback SearchUserProfileOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetCSLNUserProfileOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetCSLNLibraryProfileOperationCompleted;
        
        private System.Threading.SendOrPostCallback SyncGetLibraryProfileOperationCompleted;
        
        private System.Threading.SendOrPostCallback SyncGetUserProfileOperationCompleted;
        
        private System.Threading.SendOrPostCallback SyncGetLibraryProfilesOperationCompleted;
        
        private System.Threading.SendOrPostCallback SyncSetLibraryProfilesOperationCompleted;
        
        private System.Threading.SendOrPostCallback SyncSetLibraryProfileOperationCompleted;
        
        private System.Threading.SendOrPostCallback SyncGetUserProfilesOperationCompleted;
        
        private System.Threading.SendOrPostCallback SyncSetUserProfilesOperationCompleted;
        
        private System.Threading.SendOrPostCallback SyncSetUserProfileOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetStatisticsLastUpdatedOperationCompleted;
        
        private System.Threading.SendOrPostCallback ClearLibraryDataOperationCompleted;
        
        private System.Threading.SendOrPostCallback ReloadLibraryProfileOperationCompleted;
        
        private System.Threading.SendOrPostCallback UploadPatronPhotoOperationCompleted;
        
        private System.Threading.SendOrPostCallback CleanLibraryCacheOperationCompleted;
        
        private System.Threading.SendOrPostCallback UploadWebCamPhotoOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetRFIDRecordOperationCompleted;
        
        private System.Threading.SendOrPostCallback RFIDReceivingOperationCompleted;
        
        private System.Threading.SendOrPostCallback ExternalSetInputDataOperationCompleted;
        
        private System.Threading.SendOrPostCallback ExternalSelectUserIDOperationCompleted;
        
        private System.Threading.SendOrPostCallback ExternalPatronCheckoutOperationCompleted;
        
        private System.Threading.SendOrPostCallback ExternalPatronCheckinCheckoutOperationCompleted;
        
        private System.Threading.SendOrPostCallback ExternalPatronCheckinOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetUserInfoOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetLocationListOperationCompleted;
        
        private System.Threading.SendOrPostCallback ClientRuntimeReportOperationCompleted;
        
        private System.Threading.SendOrPostCallback ExternalAppRegistrationOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetLoginOperatorInfoOperationCompleted;
        
        private System.Threading.SendOrPostCallback ExternalAppLoginOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetInventoryOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetRFIDinfoOperationCompleted;
        
        private System.Threading.SendOrPostCallback CirculationCheckoutOperationCompleted;
        
        private System.Threading.SendOrPostCallback CirculationCheckinOperationCompleted;
        
        private System.Threading.SendOrPostCallback CSLNOneRegisterOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetPassingCounterOperationCompleted;
        
        private System.Threading.SendOrPostCallback SubmitPassingCounterOperationCompleted;
        
        private System.Threading.SendOrPostCallback UploadFlowRecordsOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetLocalAppConfigOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetWechatLoginOpenIDOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetWechatAccessTokenOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetCSLNServiceStatusOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetLocationDetailsOperationCompleted;
        
        private System.Threading.SendOrPostCallback DBUpdateNotificationOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetWechatUserIDByOpenIDOperationCompleted;
        
        private System.Threading.SendOrPostCallback ExternalSelectUserAccountOperationCompleted;
        
        private System.Threading.SendOrPostCallback ExternalCreateUserAccountOperationCompleted;
        
        private System.Threading.SendOrPostCallback ServiceDataExchangeOperationCompleted;
        
        private System.Threading.SendOrPostCallback SubmitFingerprintTemplatesOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetFingerprintTemplatesOperationCompleted;
        
        private System.Threading.SendOrPostCallback SubmitFaceFeatureOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetFaceFeatureCacheOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetTemplatesCacheOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetFingerprintUserIDOperationCompleted;
        
        private System.Threading.SendOrPostCallback UploadFingerprintOperationCompleted;
        
        private System.Threading.SendOrPostCallback UploadFaceImageOperationCompleted;
        
        private System.Threading.SendOrPostCallback UpdateWeChatLinkOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetWeChatRequestsOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetDepartmentUsersOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetLastCheckoutRecordsOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetLastCheckoutLablesOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetBookRFIDLabelsOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetPatronRFIDLabelsOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetBookTitleOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetBookRFIDLableOperationCompleted;
        
        private System.Threading.SendOrPostCallback UserQueryOperationCompleted;
        
        private System.Threading.SendOrPostCallback SaveSecurityRecordOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetPopularRankingOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetWechatJSApiTicketOperationCompleted;
        
        private System.Threading.SendOrPostCallback CSLNOneOffineOperationCompleted;
        
        private System.Threading.SendOrPostCallback CSLNOneOfflineCirculationOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetWordDictionaryOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetAbbreviationListOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetTitlePinYinListOperationCompleted;
        
        private System.Threading.SendOrPostCallback SearchDictionaryOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetLibraryCatalogCacheOperationCompleted;
        
        private System.Threading.SendOrPostCallback CSLNOneOfflineHoldingsOperationCompleted;
        
        private bool useDefaultCredentialsSetExplicitly;
        
            public CSLNService() {
            this.Url = global::MelraBex.Properties.Settings.Default._7902Lib30_CSLNService_CSLNService;
            if ((this.IsLocalFileSystemWebService(this.Url) == true)) {
                this.UseDefaultCredentials = true;
                this.useDefaultCredentialsSetExplicitly = false;
            }
            else {
                this.useDefaultCredentialsSetExplicitly = true;
            }
        }
    
                    public new string Url {
                get {
                    return base.Url;
                }
                set {
                    if ((((this.IsLocalFileSystemWebService(base.Url) == true) 
                                && (this.useDefaultCredentialsSetExplicitly == false)) 
                                && (this.IsLocalFileSystemWebService(value) == false))) {
                        base.UseDefaultCredentials = false;
                    }
                    base.Url = value;
                }
            }

        public new bool UseDefaultCredentials {
                get {
                    return base.UseDefaultCredentials;
                }
                set {
                    base.UseDefaultCredentials = value;
                    this.useDefaultCredentialsSetExplicitly = true;
                }
            }

        public event GetAllLocationListCompletedEventHandler GetAllLocationListCompleted;
        
        public event GetAllRuleNameListCompletedEventHandler GetAllRuleNameListCompleted;
        
        public event GetAllProviderListCompletedEventHandler GetAllProviderListCompleted;
        
        public event GetAllPatronTypeListCompletedEventHandler GetAllPatronTypeListCompleted;
        
        public event GetElementContentJSONCompletedEventHandler GetElementContentJSONCompleted;
        
        public event GetPrintRecordCompletedEventHandler GetPrintRecordCompleted;
        
        public event GetPrintDataCompletedEventHandler GetPrintDataCompleted;
        
        public event GetPatronPrintDataCompletedEventHandler GetPatronPrintDataCompleted;
        
        public event GetUpdateDownloadURLCompletedEventHandler GetUpdateDownloadURLCompleted;
        
        public event SaveDataUpdataLogsCompletedEventHandler SaveDataUpdataLogsCompleted;
        
        public event GetSynchronizationDataCompletedEventHandler GetSynchronizationDataCompleted;
        
        public event GetLibraryPatronListCompletedEventHandler GetLibraryPatronListCompleted;
        
        public event UploadPDFfileCompletedEventHandler UploadPDFfileCompleted;
        
        public event UploadDatasetsCompletedEventHandler UploadDatasetsCompleted;
        
        public event UploadHistorylogsCompletedEventHandler UploadHistorylogsCompleted;
        
        public event CheckServiceStatusCompletedEventHandler CheckServiceStatusCompleted;
        
        public event GetDataCenterRegistrationCompletedEventHandler GetDataCenterRegistrationCompleted;
        
        public event GetClientRegistrationCompletedEventHandler GetClientRegistrationCompleted;
        
        public event CSLNSearchCompletedEventHandler CSLNSearchCompleted;
        
        public event CSLNMARCSearchCompletedEventHandler CSLNMARCSearchCompleted;
        
        public event RemoteSaveXMLDataCompletedEventHandler RemoteSaveXMLDataCompleted;
        
        public event RemoteMarcSearchCompletedEventHandler RemoteMarcSearchCompleted;
        
        public event CSLNMARCSearchBuildinCompletedEventHandler CSLNMARCSearchBuildinCompleted;
        
        public event GetBibliographicStringCompletedEventHandler GetBibliographicStringCompleted;
        
        public event GetCSLNBibliographicStringCompletedEventHandler GetCSLNBibliographicStringCompleted;
        
        public event UpdateCSLNBibliographicCompletedEventHandler UpdateCSLNBibliographicCompleted;
        
        public event ReadCSLNBibliographicCompletedEventHandler ReadCSLNBibliographicCompleted;
        
        public event GetUserSessionCompletedEventHandler GetUserSessionCompleted;
        
        public event GetUserRemoteSessionCompletedEventHandler GetUserRemoteSessionCompleted;
        
        public event GetActiveSessionCompletedEventHandler GetActiveSessionCompleted;
        
        public event GetPublisherCompletedEventHandler GetPublisherCompleted;
        
        public event DownloadRequestCompletedEventHandler DownloadRequestCompleted;
        
        public event GetDigitalContentDataSetCompletedEventHandler GetDigitalContentDataSetCompleted;
        
        public event GetCirculationHistoryCompletedEventHandler GetCirculationHistoryCompleted;
        
        public event GetHomePageHTMLCompletedEventHandler GetHomePageHTMLCompleted;
        
        public event UpdateLibraryHoldingStatisticCompletedEventHandler UpdateLibraryHoldingStatisticCompleted;
        
        public event UpdateLibraryHoldingClassificationStatisticCompletedEventHandler UpdateLibraryHoldingClassificationStatisticCompleted;
        
        public event UpdateLibraryHoldingUsesStatisticCompletedEventHandler UpdateLibraryHoldingUsesStatisticCompleted;
        
        public event UpdateLibraryHoldingPublishYearStatisticCompletedEventHandler UpdateLibraryHoldingPublishYearStatisticCompleted;
        
        public event UpdateLibraryHoldingAcquisitionYearStatisticCompletedEventHandler UpdateLibraryHoldingAcquisitionYearStatisticCompleted;
        
        public event UpdateLibraryPatronCategoryStatisticCompletedEventHandler UpdateLibraryPatronCategoryStatisticCompleted;
        
        public event UpdateLibraryCirculationStatisticCompletedEventHandler UpdateLibraryCirculationStatisticCompleted;
        
        public event GetLibrarySettingCompletedEventHandler GetLibrarySettingCompleted;
        
        public event RegisterCompletedEventHandler RegisterCompleted;
        
        public event UpdateLibraryPatronInfoCompletedEventHandler UpdateLibraryPatronInfoCompleted;
        
        public event UploadMARCDataCompletedEventHandler UploadMARCDataCompleted;
        
        public event GetUnionManagerListCompletedEventHandler GetUnionManagerListCompleted;
        
        public event GetUpdatedLibraryUnionMemberCompletedEventHandler GetUpdatedLibraryUnionMemberCompleted;
        
        public event XMLDataImportStartCompletedEventHandler XMLDataImportStartCompleted;
        
        public event XMLDataImportEndCompletedEventHandler XMLDataImportEndCompleted;
        
        public event XMLDataImportCompletedEventHandler XMLDataImportCompleted;
        
        public event GetSimilarBibliographicRecordCompletedEventHandler GetSimilarBibliographicRecordCompleted;
        
        public event GetXMLDataImportInfoCompletedEventHandler GetXMLDataImportInfoCompleted;
        
        public event GetDataCenterConfigCompletedEventHandler GetDataCenterConfigCompleted;
        
        public event GetNextBibliographicIDCompletedEventHandler GetNextBibliographicIDCompleted;
        
        public event GetNextUserProfileIDCompletedEventHandler GetNextUserProfileIDCompleted;
        
        public event GetUploadURLCompletedEventHandler GetUploadURLCompleted;
        
        public event GetControlCenterlURLCompletedEventHandler GetControlCenterlURLCompleted;
        
        public event GetUploadServiceURLCompletedEventHandler GetUploadServiceURLCompleted;
        
        public event OffLineLoginCompletedEventHandler OffLineLoginCompleted;
        
        public event UploadCSLNOffineCompletedEventHandler UploadCSLNOffineCompleted;
        
        public event CSLNRemoteLoginCompletedEventHandler CSLNRemoteLoginCompleted;
        
        public event UpdateLibraryStatusCompletedEventHandler UpdateLibraryStatusCompleted;
        
        public event SearchUserProfileCompletedEventHandler SearchUserProfileCompleted;
        
        public event GetCSLNUserProfileCompletedEventHandler GetCSLNUserProfileCompleted;
        
        public event GetCSLNLibraryProfileCompletedEventHandler GetCSLNLibraryProfileCompleted;
        
        public event SyncGetLibraryProfileCompletedEventHandler SyncGetLibraryProfileCompleted;
        
        public event SyncGetUserProfileCompletedEventHandler SyncGetUserProfileCompleted;
        
        public event SyncGetLibraryProfilesCompletedEventHandler SyncGetLibraryProfilesCompleted;
        
        public event SyncSetLibraryProfilesCompletedEventHandler SyncSetLibraryProfilesCompleted;
        
        public event SyncSetLibraryProfileCompletedEventHandler SyncSetLibraryProfileCompleted;
        
        public event SyncGetUserProfilesCompletedEventHandler SyncGetUserProfilesCompleted;
        
        public event SyncSetUserProfilesCompletedEventHandler SyncSetUserProfilesCompleted;
        
        public event SyncSetUserProfileCompletedEventHandler SyncSetUserProfileCompleted;
        
        public event GetStatisticsLastUpdatedCompletedEventHandler GetStatisticsLastUpdatedCompleted;
        
        public event ClearLibraryDataCompletedEventHandler ClearLibraryDataCompleted;
        
        public event ReloadLibraryProfileCompletedEventHandler ReloadLibraryProfileCompleted;
        
        public event UploadPatronPhotoCompletedEventHandler UploadPatronPhotoCompleted;
        
        public event CleanLibraryCacheCompletedEventHandler CleanLibraryCacheCompleted;
        
        public event UploadWebCamPhotoCompletedEventHandler UploadWebCamPhotoCompleted;
        
        public event GetRFIDRecordCompletedEventHandler GetRFIDRecordCompleted;
        
        public event RFIDReceivingCompletedEventHandler RFIDReceivingCompleted;
        
        public event ExternalSetInputDataCompletedEventHandler ExternalSetInputDataCompleted;
        
        public event ExternalSelectUserIDCompletedEventHandler ExternalSelectUserIDCompleted;
        
        public event ExternalPatronCheckoutCompletedEventHandler ExternalPatronCheckoutCompleted;
        
        public event ExternalPatronCheckinCheckoutCompletedEventHandler ExternalPatronCheckinCheckoutCompleted;
        
        public event ExternalPatronCheckinCompletedEventHandler ExternalPatronCheckinCompleted;
        
        public event GetUserInfoCompletedEventHandler GetUserInfoCompleted;
        
        public event GetLocationListCompletedEventHandler GetLocationListCompleted;
        
        public event ClientRuntimeReportCompletedEventHandler ClientRuntimeReportCompleted;
        
        public event ExternalAppRegistrationCompletedEventHandler ExternalAppRegistrationCompleted;
        
        public event GetLoginOperatorInfoCompletedEventHandler GetLoginOperatorInfoCompleted;
        
        public event ExternalAppLoginCompletedEventHandler ExternalAppLoginCompleted;
        
        public event GetInventoryCompletedEventHandler GetInventoryCompleted;
        
        public event GetRFIDinfoCompletedEventHandler GetRFIDinfoCompleted;
        
        public event CirculationCheckoutCompletedEventHandler CirculationCheckoutCompleted;
        
        public event CirculationCheckinCompletedEventHandler CirculationCheckinCompleted;
        
        public event CSLNOneRegisterCompletedEventHandler CSLNOneRegisterCompleted;
        
        public event GetPassingCounterCompletedEventHandler GetPassingCounterCompleted;
        
        public event SubmitPassingCounterCompletedEventHandler SubmitPassingCounterCompleted;
        
        public event UploadFlowRecordsCompletedEventHandler UploadFlowRecordsCompleted;
        
        public event GetLocalAppConfigCompletedEventHandler GetLocalAppConfigCompleted;
        
        public event GetWechatLoginOpenIDCompletedEventHandler GetWechatLoginOpenIDCompleted;
        
        public event GetWechatAccessTokenCompletedEventHandler GetWechatAccessTokenCompleted;
        
        public event GetCSLNServiceStatusCompletedEventHandler GetCSLNServiceStatusCompleted;
        
        public event GetLocationDetailsCompletedEventHandler GetLocationDetailsCompleted;
        
        public event DBUpdateNotificationCompletedEventHandler DBUpdateNotificationCompleted;
        
        public event GetWechatUserIDByOpenIDCompletedEventHandler GetWechatUserIDByOpenIDCompleted;
        
        public event ExternalSelectUserAccountCompletedEventHandler ExternalSelectUserAccountCompleted;
        
        public event ExternalCreateUserAccountCompletedEventHandler ExternalCreateUserAccountCompleted;
        
        public event ServiceDataExchangeCompletedEventHandler ServiceDataExchangeCompleted;
        
        public event SubmitFingerprintTemplatesCompletedEventHandler SubmitFingerprintTemplatesCompleted;
        
        public event GetFingerprintTemplatesCompletedEventHandler GetFingerprintTemplatesCompleted;
        
        public event SubmitFaceFeatureCompletedEventHandler SubmitFaceFeatureCompleted;
        
        public event GetFaceFeatureCacheCompletedEventHandler GetFaceFeatureCacheCompleted;
        
        public event GetTemplatesCacheCompletedEventHandler GetTemplatesCacheCompleted;
        
        public event GetFingerprintUserIDCompletedEventHandler GetFingerprintUserIDCompleted;
        
        public event UploadFingerprintCompletedEventHandler UploadFingerprintCompleted;
        
        public event UploadFaceImageCompletedEventHandler UploadFaceImageCompleted;
        
        public event UpdateWeChatLinkCompletedEventHandler UpdateWeChatLinkCompleted;
        
        public event GetWeChatRequestsCompletedEventHandler GetWeChatRequestsCompleted;
        
        public event GetDepartmentUsersCompletedEventHandler GetDepartmentUsersCompleted;
        
        public event GetLastCheckoutRecordsCompletedEventHandler GetLastCheckoutRecordsCompleted;
        
        public event GetLastCheckoutLablesCompletedEventHandler GetLastCheckoutLablesCompleted;
        
        public event GetBookRFIDLabelsCompletedEventHandler GetBookRFIDLabelsCompleted;
        
        public event GetPatronRFIDLabelsCompletedEventHandler GetPatronRFIDLabelsCompleted;
        
        public event GetBookTitleCompletedEventHandler GetBookTitleCompleted;
        
        public event GetBookRFIDLableCompletedEventHandler GetBookRFIDLableCompleted;
        
        public event UserQueryCompletedEventHandler UserQueryCompleted;
        
        public event SaveSecurityRecordCompletedEventHandler SaveSecurityRecordCompleted;
        
        public event GetPopularRankingCompletedEventHandler GetPopularRankingCompleted;
        
        public event GetWechatJSApiTicketCompletedEventHandler GetWechatJSApiTicketCompleted;
        
        public event CSLNOneOffineCompletedEventHandler CSLNOneOffineCompleted;
        
        public event CSLNOneOfflineCirculationCompletedEventHandler CSLNOneOfflineCirculationCompleted;
        
        public event GetWordDictionaryCompletedEventHandler GetWordDictionaryCompleted;
        
        public event GetAbbreviationListCompletedEventHandler GetAbbreviationListCompleted;
        
        public event GetTitlePinYinListCompletedEventHandler GetTitlePinYinListCompleted;
        
        public event SearchDictionaryCompletedEventHandler SearchDictionaryCompleted;
        
        public event GetLibraryCatalogCacheCompletedEventHandler GetLibraryCatalogCacheCompleted;
        
        public event CSLNOneOfflineHoldingsCompletedEventHandler CSLNOneOfflineHoldingsCompleted;
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/GetAllLocationList", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public NameIDPair[] GetAllLocationList(string AccountID, string Password) {
            object[] results = this.Invoke("GetAllLocationList", new object[] {
                        AccountID,
                        Password});
            return ((NameIDPair[])(results[0]));
        }
        
        public void GetAllLocationListAsync(string AccountID, string Password) {
            this.GetAllLocationListAsync(AccountID, Password, null);
        }
        
        public void GetAllLocationListAsync(string AccountID, string Password, object userState) {
            if ((this.GetAllLocationListOperationCompleted == null)) {
                this.GetAllLocationListOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetAllLocationListOperationCompleted);
            }
            this.InvokeAsync("GetAllLocationList", new object[] {
                        AccountID,
                        Password}, this.GetAllLocationListOperationCompleted, userState);
        }
        
        private void OnGetAllLocationListOperationCompleted(object arg) {
            if ((this.GetAllLocationListCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetAllLocationListCompleted(this, new GetAllLocationListCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/GetAllRuleNameList", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public NameIDPair[] GetAllRuleNameList(string AccountID, string Password) {
            object[] results = this.Invoke("GetAllRuleNameList", new object[] {
                        AccountID,
                        Password});
            return ((NameIDPair[])(results[0]));
        }
        
        public void GetAllRuleNameListAsync(string AccountID, string Password) {
            this.GetAllRuleNameListAsync(AccountID, Password, null);
        }
        
        public void GetAllRuleNameListAsync(string AccountID, string Password, object userState) {
            if ((this.GetAllRuleNameListOperationCompleted == null)) {
                this.GetAllRuleNameListOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetAllRuleNameListOperationCompleted);
            }
            this.InvokeAsync("GetAllRuleNameList", new object[] {
                        AccountID,
                        Password}, this.GetAllRuleNameListOperationCompleted, userState);
        }
        
        private void OnGetAllRuleNameListOperationCompleted(object arg) {
            if ((this.GetAllRuleNameListCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetAllRuleNameListCompleted(this, new GetAllRuleNameListCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/GetAllProviderList", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public NameIDPair[] GetAllProviderList(string AccountID, string Password) {
            object[] results = this.Invoke("GetAllProviderList", new object[] {
                        AccountID,
                        Password});
            return ((NameIDPair[])(results[0]));
        }
        
        public void GetAllProviderListAsync(string AccountID, string Password) {
            this.GetAllProviderListAsync(AccountID, Password, null);
        }
        
        public void GetAllProviderListAsync(string AccountID, string Password, object userState) {
            if ((this.GetAllProviderListOperationCompleted == null)) {
                this.GetAllProviderListOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetAllProviderListOperationCompleted);
            }
            this.InvokeAsync("GetAllProviderList", new object[] {
                        AccountID,
                        Password}, this.GetAllProviderListOperationCompleted, userState);
        }
        
        private void OnGetAllProviderListOperationCompleted(object arg) {
            if ((this.GetAllProviderListCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetAllProviderListCompleted(this, new GetAllProviderListCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/ExternalAppRegistration", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public ExternalRegistrationInfo ExternalAppRegistration(string ServicePassword, string SystemID, string UserName, string Password) {
            object[] results = this.Invoke("ExternalAppRegistration", new object[] {
                        ServicePassword,
                        SystemID,
                        UserName,
                        Password});
            return ((ExternalRegistrationInfo)(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/UploadHistorylogs", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public bool UploadHistorylogs(string AccountID, string Password, byte[] Buffer) {
            object[] results = this.Invoke("UploadHistorylogs", new object[] {
                        AccountID,
                        Password,
                        Buffer});
            return ((bool)(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/CSLNOneRegister", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public CSLNOneRegistrationInfo CSLNOneRegister(string AccountID, string Password, string SystemID, string MachineName, string MacAddress, string Version, string ClientType, string Notes) {
            object[] results = this.Invoke("CSLNOneRegister", new object[] {
                        AccountID,
                        Password,
                        SystemID,
                        MachineName,
                        MacAddress,
                        Version,
                        ClientType,
                        Notes});
            return ((CSLNOneRegistrationInfo)(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/UploadDatasets", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public bool UploadDatasets(string AccountID, string Password, byte[] Buffer) {
            object[] results = this.Invoke("UploadDatasets", new object[] {
                        AccountID,
                        Password,
                        Buffer});
            return ((bool)(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/GetSynchronizationData", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public SynchronizationContainer GetSynchronizationData(ConnectCredentials Credentials, string query) {
            object[] results = this.Invoke("GetSynchronizationData", new object[] {
                        Credentials,
                        query});
            return ((SynchronizationContainer)(results[0]));
        }
        
        private bool IsLocalFileSystemWebService(string url) {
            if (((url == null) 
                        || (url == string.Empty))) {
                return false;
            }
            System.Uri wsUri = new System.Uri(url);
            if (((wsUri.Port >= 1024) 
                        && (string.Compare(wsUri.Host, "localHost", System.StringComparison.OrdinalIgnoreCase) == 0))) {
                return true;
            }
            return false;
        }
    }
    
    public delegate void GetAllLocationListCompletedEventHandler(object sender, GetAllLocationListCompletedEventArgs e);
    public delegate void GetAllRuleNameListCompletedEventHandler(object sender, GetAllRuleNameListCompletedEventArgs e);
    public delegate void GetAllProviderListCompletedEventHandler(object sender, GetAllProviderListCompletedEventArgs e);
    public delegate void GetAllPatronTypeListCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
    public delegate void GetElementContentJSONCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
    public delegate void GetPrintRecordCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
    public delegate void GetPrintDataCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
    public delegate void GetPatronPrintDataCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
    public delegate void GetUpdateDownloadURLCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
    public delegate void SaveDataUpdataLogsCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
    public delegate void GetSynchronizationDataCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
    public delegate void GetLibraryPatronListCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
    public delegate void UploadPDFfileCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
    public delegate void UploadDatasetsCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
    public delegate void UploadHistorylogsCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
    public delegate void CheckServiceStatusCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
    public delegate void GetDataCenterRegistrationCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
    public delegate void GetClientRegistrationCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
    public delegate void CSLNSearchCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
    public delegate void CSLNMARCSearchCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
    public delegate void RemoteSaveXMLDataCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
    public delegate void RemoteMarcSearchCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
    public delegate void CSLNMARCSearchBuildinCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
    public delegate void GetBibliographicStringCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
    public delegate void GetCSLNBibliographicStringCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
    public delegate void UpdateCSLNBibliographicCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
    public delegate void ReadCSLNBibliographicCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
    public delegate void GetUserSessionCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
    public delegate void GetUserRemoteSessionCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
    public delegate void GetActiveSessionCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
    public delegate void GetPublisherCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
    public delegate void DownloadRequestCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
    public delegate void GetDigitalContentDataSetCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
    public delegate void GetCirculationHistoryCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
    public delegate void GetHomePageHTMLCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
    public delegate void UpdateLibraryHoldingStatisticCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
    public delegate void UpdateLibraryHoldingClassificationStatisticCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
    public delegate void UpdateLibraryHoldingUsesStatisticCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
    public delegate void UpdateLibraryHoldingPublishYearStatisticCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
    public delegate void UpdateLibraryHoldingAcquisitionYearStatisticCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
    public delegate void UpdateLibraryPatronCategoryStatisticCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
    public delegate void UpdateLibraryCirculationStatisticCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
    public delegate void GetLibrarySettingCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
    public delegate void RegisterCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
    public delegate void UpdateLibraryPatronInfoCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
    public delegate void UploadMARCDataCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
    public delegate void GetUnionManagerListCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
    public delegate void GetUpdatedLibraryUnionMemberCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
    public delegate void XMLDataImportStartCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
    public delegate void XMLDataImportEndCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
    public delegate void XMLDataImportCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
    public delegate void GetSimilarBibliographicRecordCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
    public delegate void GetXMLDataImportInfoCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
    public delegate void GetDataCenterConfigCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
    public delegate void GetNextBibliographicIDCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
    public delegate void GetNextUserProfileIDCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
    public delegate void GetUploadURLCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
    public delegate void GetControlCenterlURLCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
    public delegate void GetUploadServiceURLCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
    public delegate void OffLineLoginCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
    public delegate void UploadCSLNOffineCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
    public delegate void CSLNRemoteLoginCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
    public delegate void UpdateLibraryStatusCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
    public delegate void SearchUserProfileCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
    public delegate void GetCSLNUserProfileCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
    public delegate void GetCSLNLibraryProfileCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
    public delegate void SyncGetLibraryProfileCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
    public delegate void SyncGetUserProfileCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
    public delegate void SyncGetLibraryProfilesCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
    public delegate void SyncSetLibraryProfilesCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
    public delegate void SyncSetLibraryProfileCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
    public delegate void SyncGetUserProfilesCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
    public delegate void SyncSetUserProfilesCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
    public delegate void SyncSetUserProfileCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
    public delegate void GetStatisticsLastUpdatedCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
    public delegate void ClearLibraryDataCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
    public delegate void ReloadLibraryProfileCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
    public delegate void UploadPatronPhotoCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
    public delegate void CleanLibraryCacheCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
    public delegate void UploadWebCamPhotoCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
    public delegate void GetRFIDRecordCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
    public delegate void RFIDReceivingCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
    public delegate void ExternalSetInputDataCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
    public delegate void ExternalSelectUserIDCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
    public delegate void ExternalPatronCheckoutCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
    public delegate void ExternalPatronCheckinCheckoutCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
    public delegate void ExternalPatronCheckinCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
    public delegate void GetUserInfoCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
    public delegate void GetLocationListCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
    public delegate void ClientRuntimeReportCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
    public delegate void ExternalAppRegistrationCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
    public delegate void GetLoginOperatorInfoCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
    public delegate void ExternalAppLoginCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
    public delegate void GetInventoryCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
    public delegate void GetRFIDinfoCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
    public delegate void CirculationCheckoutCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
    public delegate void CirculationCheckinCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
    public delegate void CSLNOneRegisterCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
    public delegate void GetPassingCounterCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
    public delegate void SubmitPassingCounterCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
    public delegate void UploadFlowRecordsCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
    public delegate void GetLocalAppConfigCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
    public delegate void GetWechatLoginOpenIDCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
    public delegate void GetWechatAccessTokenCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
    public delegate void GetCSLNServiceStatusCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
    public delegate void GetLocationDetailsCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
    public delegate void DBUpdateNotificationCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
    public delegate void GetWechatUserIDByOpenIDCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
    public delegate void ExternalSelectUserAccountCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
    public delegate void ExternalCreateUserAccountCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
    public delegate void ServiceDataExchangeCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
    public delegate void SubmitFingerprintTemplatesCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
    public delegate void GetFingerprintTemplatesCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
    public delegate void SubmitFaceFeatureCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
    public delegate void GetFaceFeatureCacheCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
    public delegate void GetTemplatesCacheCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
    public delegate void GetFingerprintUserIDCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
    public delegate void UploadFingerprintCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
    public delegate void UploadFaceImageCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
    public delegate void UpdateWeChatLinkCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
    public delegate void GetWeChatRequestsCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
    public delegate void GetDepartmentUsersCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
    public delegate void GetLastCheckoutRecordsCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
    public delegate void GetLastCheckoutLablesCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
    public delegate void GetBookRFIDLabelsCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
    public delegate void GetPatronRFIDLabelsCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
    public delegate void GetBookTitleCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
    public delegate void GetBookRFIDLableCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
    public delegate void UserQueryCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
    public delegate void SaveSecurityRecordCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
    public delegate void GetPopularRankingCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
    public delegate void GetWechatJSApiTicketCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
    public delegate void CSLNOneOffineCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
    public delegate void CSLNOneOfflineCirculationCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
    public delegate void GetWordDictionaryCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
    public delegate void GetAbbreviationListCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
    public delegate void GetTitlePinYinListCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
    public delegate void SearchDictionaryCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
    public delegate void GetLibraryCatalogCacheCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
    public delegate void CSLNOneOfflineHoldingsCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
    
    public partial class GetAllLocationListCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        internal GetAllLocationListCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
            this.results = results;
        }
        public NameIDPair[] Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((NameIDPair[])(this.results[0]));
            }
        }
    }
    
    public partial class GetAllRuleNameListCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        internal GetAllRuleNameListCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
            this.results = results;
        }
        public NameIDPair[] Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((NameIDPair[])(this.results[0]));
            }
        }
    }
    
    public partial class GetAllProviderListCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        internal GetAllProviderListCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
            this.results = results;
        }
        public NameIDPair[] Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((NameIDPair[])(this.results[0]));
            }
        }
    }
}
