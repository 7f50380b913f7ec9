namespace MelraBex.PELNEDORService {
    using System;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.7.3190.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/")]
    public class PELNEDORLibraryProfile : object {
        
        private int recordIdField;
        
        private string systemIdField;
        
        private int recordTypeField;
        
        private string libraryField;
        
        private string shortNameField;
        
        private int productIdField;
        
        private int primaryUnionField;
        
        private int businessField;
        
        private string addressField;
        
        private string cityField;
        
        private string zipCodeField;
        
        private string contActField;
        
        private string phoneField;
        
        private string faxField;
        
        private string mobileField;
        
        private string emailField;
        
        private ulong options64Field;
        
        private int displayField;
        
        private int functionCtrlField;
        
        private int styleField;
        
        private int controlerField;
        
        private int printLinesField;
        
        private int pageLengthField;
        
        private string discountField;
        
        private string acLengthField;
        
        private string callnumberStyleField;
        
        private string displayOrderField;
        
        private decimal maximumDueField;
        
        private string userIdCardNoField;
        
        private string userBarcodeField;
        
        private string registrationField;
        
        private string bookBarcodeField;
        
        private string menuOthersField;
        
        private int statusField;
        
        private string pageColorSetField;
        
        private string bannerField;
        
        private System.DateTime agreementField;
        
        private System.DateTime startTimeField;
        
        private System.DateTime createTimeField;
        
        private System.DateTime renewDateField;
        
        private System.DateTime expiresDateField;
        
        private int feesField;
        
        private System.DateTime lastAccessField;
        
        private System.DateTime lastUseField;
        
        private string templateField;
        
        private int updateFlageField;
        
        private int notifyfqsField;
        
        private int visitCountField;
        
        private int mdCountField;
        
        private string taxoNomicField;
        
        private string codeLengthField;
        
        private int usageCtrlField;
        
        private int importLimitField;
        
        private string marcQualityField;
        
        private string controlField;
        
        private string notesField;
        
        private string messageField;
        
        private string infoField;
        
        private int securityTypeField;
        
        private string userRightsField;
        
        private int mgrLevelField;
        
        private int pagesCountField;
        
        private int userLoginCountField;
        
        private int guestLoginCountField;
        
        private int adMinLoginCountField;
        
        private int programCtrlField;
        
        private string localDbNameField;
        
        private string xmlDataField;
        
        private string customnumberField;
        
        private string locationCodeField;
        
        private int locationTypeCodeField;
        
        private int locationeconCodeField;
        
        private int locationFolkCodeField;
        
        private int schoolhostCodeField;
        
        private int schoolTypeCodeField;
        
        private string firstTeachLanguageField;
        
        private string secondTeachLanguageField;
        
        private string schoolMasterField;
        
        private System.DateTime establishmentDateField;
        
        private string telephoneField;
        
        private int maxenrollnumberField;
        
        private System.DateTime updatedField;
        
        private int dataCenterIDField;
        
        private int sortKeyField;
        
        /// <remarks/>
        public int RecordId {
            get {
                return this.recordIdField;
            }
            set {
                this.recordIdField = value;
            }
        }
        
        /// <remarks/>
        public string SystemId {
            get {
                return this.systemIdField;
            }
            set {
                this.systemIdField = value;
            }
        }
        
        /// <remarks/>
        public int RecordType {
            get {
                return this.recordTypeField;
            }
            set {
                this.recordTypeField = value;
            }
        }
        
        /// <remarks/>
        public string Library {
            get {
                return this.libraryField;
            }
            set {
                this.libraryField = value;
            }
        }
        
        /// <remarks/>
        public string ShortName {
            get {
                return this.shortNameField;
            }
            set {
                this.shortNameField = value;
            }
        }
        
        /// <remarks/>
        public int ProductId {
            get {
                return this.productIdField;
            }
            set {
                this.productIdField = value;
            }
        }
        
        /// <remarks/>
        public int PrimaryUnion {
            get {
                return this.primaryUnionField;
            }
            set {
                this.primaryUnionField = value;
            }
        }
        
        /// <remarks/>
        public int Business {
            get {
                return this.businessField;
            }
            set {
                this.businessField = value;
            }
        }
        
        /// <remarks/>
        public string Address {
            get {
                return this.addressField;
            }
            set {
                this.addressField = value;
            }
        }
        
        /// <remarks/>
        public string City {
            get {
                return this.cityField;
            }
            set {
                this.cityField = value;
            }
        }
        
        /// <remarks/>
        public string ZipCode {
            get {
                return this.zipCodeField;
            }
            set {
                this.zipCodeField = value;
            }
        }
        
        /// <remarks/>
        public string contAct {
            get {
                return this.contActField;
            }
            set {
                this.contActField = value;
            }
        }
        
        /// <remarks/>
        public string Phone {
            get {
                return this.phoneField;
            }
            set {
                this.phoneField = value;
            }
        }
        
        /// <remarks/>
        public string Fax {
            get {
                return this.faxField;
            }
            set {
                this.faxField = value;
            }
        }
        
        /// <remarks/>
        public string Mobile {
            get {
                return this.mobileField;
            }
            set {
                this.mobileField = value;
            }
        }
        
        /// <remarks/>
        public string Email {
            get {
                return this.emailField;
            }
            set {
                this.emailField = value;
            }
        }
        
        /// <remarks/>
        public ulong Options64 {
            get {
                return this.options64Field;
            }
            set {
                this.options64Field = value;
            }
        }
        
        /// <remarks/>
        public int Display {
            get {
                return this.displayField;
            }
            set {
                this.displayField = value;
            }
        }
        
        /// <remarks/>
        public int FunctionCtrl {
            get {
                return this.functionCtrlField;
            }
            set {
                this.functionCtrlField = value;
            }
        }
        
        /// <remarks/>
        public int Style {
            get {
                return this.styleField;
            }
            set {
                this.styleField = value;
            }
        }
        
        /// <remarks/>
        public int Controler {
            get {
                return this.controlerField;
            }
            set {
                this.controlerField = value;
            }
        }
        
        /// <remarks/>
        public int PrintLines {
            get {
                return this.printLinesField;
            }
            set {
                this.printLinesField = value;
            }
        }
        
        /// <remarks/>
        public int PageLength {
            get {
                return this.pageLengthField;
            }
            set {
                this.pageLengthField = value;
            }
        }
        
        /// <remarks/>
        public string Discount {
            get {
                return this.discountField;
            }
            set {
                this.discountField = value;
            }
        }
        
        /// <remarks/>
        public string AcLength {
            get {
                return this.acLengthField;
            }
            set {
                this.acLengthField = value;
            }
        }
        
        /// <remarks/>
        public string CallnumberStyle {
            get {
                return this.callnumberStyleField;
            }
            set {
                this.callnumberStyleField = value;
            }
        }
        
        /// <remarks/>
        public string DisplayOrder {
            get {
                return this.displayOrderField;
            }
            set {
                this.displayOrderField = value;
            }
        }
        
        /// <remarks/>
        public decimal MaximumDue {
            get {
                return this.maximumDueField;
            }
            set {
                this.maximumDueField = value;
            }
        }
        
        /// <remarks/>
        public string UserIdCardNo {
            get {
                return this.userIdCardNoField;
            }
            set {
                this.userIdCardNoField = value;
            }
        }
        
        /// <remarks/>
        public string UserBarcode {
            get {
                return this.userBarcodeField;
            }
            set {
                this.userBarcodeField = value;
            }
        }
        
        /// <remarks/>
        public string Registration {
            get {
                return this.registrationField;
            }
            set {
                this.registrationField = value;
            }
        }
        
        /// <remarks/>
        public string BookBarcode {
            get {
                return this.bookBarcodeField;
            }
            set {
                this.bookBarcodeField = value;
            }
        }
        
        /// <remarks/>
        public string MenuOthers {
            get {
                return this.menuOthersField;
            }
            set {
                this.menuOthersField = value;
            }
        }
        
        /// <remarks/>
        public int Status {
            get {
                return this.statusField;
            }
            set {
                this.statusField = value;
            }
        }
        
        /// <remarks/>
        public string PageColorSet {
            get {
                return this.pageColorSetField;
            }
            set {
                this.pageColorSetField = value;
            }
        }
        
        /// <remarks/>
        public string banner {
            get {
                return this.bannerField;
            }
            set {
                this.bannerField = value;
            }
        }
        
        /// <remarks/>
        public System.DateTime Agreement {
            get {
                return this.agreementField;
            }
            set {
                this.agreementField = value;
            }
        }
        
        /// <remarks/>
        public System.DateTime StartTime {
            get {
                return this.startTimeField;
            }
            set {
                this.startTimeField = value;
            }
        }
        
        /// <remarks/>
        public System.DateTime CreateTime {
            get {
                return this.createTimeField;
            }
            set {
                this.createTimeField = value;
            }
        }
        
        /// <remarks/>
        public System.DateTime RenewDate {
            get {
                return this.renewDateField;
            }
            set {
                this.renewDateField = value;
            }
        }
        
        /// <remarks/>
        public System.DateTime ExpiresDate {
            get {
                return this.expiresDateField;
            }
            set {
                this.expiresDateField = value;
            }
        }
        
        /// <remarks/>
        public int Fees {
            get {
                return this.feesField;
            }
            set {
                this.feesField = value;
            }
        }
        
        /// <remarks/>
        public System.DateTime LastAccess {
            get {
                return this.lastAccessField;
            }
            set {
                this.lastAccessField = value;
            }
        }
        
        /// <remarks/>
        public System.DateTime LastUse {
            get {
                return this.lastUseField;
            }
            set {
                this.lastUseField = value;
            }
        }
        
        /// <remarks/>
        public string Template {
            get {
                return this.templateField;
            }
            set {
                this.templateField = value;
            }
        }
        
        /// <remarks/>
        public int UpdateFlage {
            get {
                return this.updateFlageField;
            }
            set {
                this.updateFlageField = value;
            }
        }
        
        /// <remarks/>
        public int Notifyfqs {
            get {
                return this.notifyfqsField;
            }
            set {
                this.notifyfqsField = value;
            }
        }
        
        /// <remarks/>
        public int VisitCount {
            get {
                return this.visitCountField;
            }
            set {
                this.visitCountField = value;
            }
        }
        
        /// <remarks/>
        public int mdCount {
            get {
                return this.mdCountField;
            }
            set {
                this.mdCountField = value;
            }
        }
        
        /// <remarks/>
        public string TaxoNomic {
            get {
                return this.taxoNomicField;
            }
            set {
                this.taxoNomicField = value;
            }
        }
        
        /// <remarks/>
        public string CodeLength {
            get {
                return this.codeLengthField;
            }
            set {
                this.codeLengthField = value;
            }
        }
        
        /// <remarks/>
        public int UsageCtrl {
            get {
                return this.usageCtrlField;
            }
            set {
                this.usageCtrlField = value;
            }
        }
        
        /// <remarks/>
        public int ImportLimit {
            get {
                return this.importLimitField;
            }
            set {
                this.importLimitField = value;
            }
        }
        
        /// <remarks/>
        public string MarcQuality {
            get {
                return this.marcQualityField;
            }
            set {
                this.marcQualityField = value;
            }
        }
        
        /// <remarks/>
        public string Control {
            get {
                return this.controlField;
            }
            set {
                this.controlField = value;
            }
        }
        
        /// <remarks/>
        public string Notes {
            get {
                return this.notesField;
            }
            set {
                this.notesField = value;
            }
        }
        
        /// <remarks/>
        public string Message {
            get {
                return this.messageField;
            }
            set {
                this.messageField = value;
            }
        }
        
        /// <remarks/>
        public string Info {
            get {
                return this.infoField;
            }
            set {
                this.infoField = value;
            }
        }
        
        /// <remarks/>
        public int SecurityType {
            get {
                return this.securityTypeField;
            }
            set {
                this.securityTypeField = value;
            }
        }
        
        /// <remarks/>
        public string UserRights {
            get {
                return this.userRightsField;
            }
            set {
                this.userRightsField = value;
            }
        }
        
        /// <remarks/>
        public int MgrLevel {
            get {
                return this.mgrLevelField;
            }
            set {
                this.mgrLevelField = value;
            }
        }
        
        /// <remarks/>
        public int PagesCount {
            get {
                return this.pagesCountField;
            }
            set {
                this.pagesCountField = value;
            }
        }
        
        /// <remarks/>
        public int UserLoginCount {
            get {
                return this.userLoginCountField;
            }
            set {
                this.userLoginCountField = value;
            }
        }
        
        /// <remarks/>
        public int GuestLoginCount {
            get {
                return this.guestLoginCountField;
            }
            set {
                this.guestLoginCountField = value;
            }
        }
        
        /// <remarks/>
        public int adMinLoginCount {
            get {
                return this.adMinLoginCountField;
            }
            set {
                this.adMinLoginCountField = value;
            }
        }
        
        /// <remarks/>
        public int ProgramCtrl {
            get {
                return this.programCtrlField;
            }
            set {
                this.programCtrlField = value;
            }
        }
        
        /// <remarks/>
        public string LocalDbName {
            get {
                return this.localDbNameField;
            }
            set {
                this.localDbNameField = value;
            }
        }
        
        /// <remarks/>
        public string XmlData {
            get {
                return this.xmlDataField;
            }
            set {
                this.xmlDataField = value;
            }
        }
        
        /// <remarks/>
        public string Customnumber {
            get {
                return this.customnumberField;
            }
            set {
                this.customnumberField = value;
            }
        }
        
        /// <remarks/>
        public string LocationCode {
            get {
                return this.locationCodeField;
            }
            set {
                this.locationCodeField = value;
            }
        }
        
        /// <remarks/>
        public int LocationTypeCode {
            get {
                return this.locationTypeCodeField;
            }
            set {
                this.locationTypeCodeField = value;
            }
        }
        
        /// <remarks/>
        public int LocationeconCode {
            get {
                return this.locationeconCodeField;
            }
            set {
                this.locationeconCodeField = value;
            }
        }
        
        /// <remarks/>
        public int LocationFolkCode {
            get {
                return this.locationFolkCodeField;
            }
            set {
                this.locationFolkCodeField = value;
            }
        }
        
        /// <remarks/>
        public int SchoolhostCode {
            get {
                return this.schoolhostCodeField;
            }
            set {
                this.schoolhostCodeField = value;
            }
        }
        
        /// <remarks/>
        public int SchoolTypeCode {
            get {
                return this.schoolTypeCodeField;
            }
            set {
                this.schoolTypeCodeField = value;
            }
        }
        
        /// <remarks/>
        public string FirstTeachLanguage {
            get {
                return this.firstTeachLanguageField;
            }
            set {
                this.firstTeachLanguageField = value;
            }
        }
        
        /// <remarks/>
        public string SecondTeachLanguage {
            get {
                return this.secondTeachLanguageField;
            }
            set {
                this.secondTeachLanguageField = value;
            }
        }
        
        /// <remarks/>
        public string SchoolMaster {
            get {
                return this.schoolMasterField;
            }
            set {
                this.schoolMasterField = value;
            }
        }
        
        /// <remarks/>
        public System.DateTime EstablishmentDate {
            get {
                return this.establishmentDateField;
            }
            set {
                this.establishmentDateField = value;
            }
        }
        
        /// <remarks/>
        public string Telephone {
            get {
                return this.telephoneField;
            }
            set {
                this.telephoneField = value;
            }
        }
        
        /// <remarks/>
        public int Maxenrollnumber {
            get {
                return this.maxenrollnumberField;
            }
            set {
                this.maxenrollnumberField = value;
            }
        }
        
        /// <remarks/>
        public System.DateTime Updated {
            get {
                return this.updatedField;
            }
            set {
                this.updatedField = value;
            }
        }
        
        /// <remarks/>
        public int DataCenterID {
            get {
                return this.dataCenterIDField;
            }
            set {
                this.dataCenterIDField = value;
            }
        }
        
        /// <remarks/>
        public int SortKey {
            get {
                return this.sortKeyField;
            }
            set {
                this.sortKeyField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.7.3190.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/")]
    public class PELNEDORUserProfile : object {
        
        private int recordIdField;
        
        private int libraryIdField;
        
        private int originalIdField;
        
        private int categoryIdField;
        
        private int departmentIdField;
        
        private int disableField;
        
        private int userLevelField;
        
        private int statusField;
        
        private int startposField;
        
        private string ipAddressField;
        
        private string companyField;
        
        private string fullnameField;
        
        private string titleField;
        
        private string firstNameField;
        
        private string lastNameField;
        
        private string userNameField;
        
        private string passwordField;
        
        private int deletedField;
        
        private int optionsField;
        
        private string idCardNoField;
        
        private string barcodeField;
        
        private int gEnderField;
        
        private string personalIdField;
        
        private string phoneField;
        
        private string mobileField;
        
        private string zipCodeField;
        
        private string emailField;
        
        private string addressField;
        
        private int accessLevelField;
        
        private System.DateTime createTimeField;
        
        private System.DateTime lastUpdateField;
        
        private System.DateTime lastAccessField;
        
        private int borrowLimtField;
        
        private int borrowedField;
        
        private decimal penaltyField;
        
        private decimal amountOwedField;
        
        private decimal overDueField;
        
        private decimal depositField;
        
        private string userRightsField;
        
        private int borrowedCountField;
        
        private int reservedCountField;
        
        private int yTDField;
        
        private int mTDField;
        
        private int thisSemesterField;
        
        private int lastSemesterField;
        
        private int lastyearField;
        
        private int lastmonthField;
        
        private int sysFlageField;
        
        private int instanceField;
        
        private int linkIdField;
        
        private System.DateTime expiresDateField;
        
        private string notesField;
        
        private string xmlDataField;
        
        /// <remarks/>
        public int RecordId {
            get {
                return this.recordIdField;
            }
            set {
                this.recordIdField = value;
            }
        }
        
        /// <remarks/>
        public int LibraryId {
            get {
                return this.libraryIdField;
            }
            set {
                this.libraryIdField = value;
            }
        }
        
        /// <remarks/>
        public int OriginalId {
            get {
                return this.originalIdField;
            }
            set {
                this.originalIdField = value;
            }
        }
        
        /// <remarks/>
        public int categoryId {
            get {
                return this.categoryIdField;
            }
            set {
                this.categoryIdField = value;
            }
        }
        
        /// <remarks/>
        public int DepartmentId {
            get {
                return this.departmentIdField;
            }
            set {
                this.departmentIdField = value;
            }
        }
        
        /// <remarks/>
        public int Disable {
            get {
                return this.disableField;
            }
            set {
                this.disableField = value;
            }
        }
        
        /// <remarks/>
        public int UserLevel {
            get {
                return this.userLevelField;
            }
            set {
                this.userLevelField = value;
            }
        }
        
        /// <remarks/>
        public int Status {
            get {
                return this.statusField;
            }
            set {
                this.statusField = value;
            }
        }
        
        /// <remarks/>
        public int Startpos {
            get {
                return this.startposField;
            }
            set {
                this.startposField = value;
            }
        }
        
        /// <remarks/>
        public string IpAddress {
            get {
                return this.ipAddressField;
            }
            set {
                this.ipAddressField = value;
            }
        }
        
        /// <remarks/>
        public string Company {
            get {
                return this.companyField;
            }
            set {
                this.companyField = value;
            }
        }
        
        /// <remarks/>
        public string Fullname {
            get {
                return this.fullnameField;
            }
            set {
                this.fullnameField = value;
            }
        }
        
        /// <remarks/>
        public string Title {
            get {
                return this.titleField;
            }
            set {
                this.titleField = value;
            }
        }
        
        /// <remarks/>
        public string FirstName {
            get {
                return this.firstNameField;
            }
            set {
                this.firstNameField = value;
            }
        }
        
        /// <remarks/>
        public string LastName {
            get {
                return this.lastNameField;
            }
            set {
                this.lastNameField = value;
            }
        }
        
        /// <remarks/>
        public string UserName {
            get {
                return this.userNameField;
            }
            set {
                this.userNameField = value;
            }
        }
        
        /// <remarks/>
        public string Password {
            get {
                return this.passwordField;
            }
            set {
                this.passwordField = value;
            }
        }
        
        /// <remarks/>
        public int Deleted {
            get {
                return this.deletedField;
            }
            set {
                this.deletedField = value;
            }
        }
        
        /// <remarks/>
        public int Options {
            get {
                return this.optionsField;
            }
            set {
                this.optionsField = value;
            }
        }
        
        /// <remarks/>
        public string IdCardNo {
            get {
                return this.idCardNoField;
            }
            set {
                this.idCardNoField = value;
            }
        }
        
        /// <remarks/>
        public string Barcode {
            get {
                return this.barcodeField;
            }
            set {
                this.barcodeField = value;
            }
        }
        
        /// <remarks/>
        public int gEnder {
            get {
                return this.gEnderField;
            }
            set {
                this.gEnderField = value;
            }
        }
        
        /// <remarks/>
        public string PersonalId {
            get {
                return this.personalIdField;
            }
            set {
                this.personalIdField = value;
            }
        }
        
        /// <remarks/>
        public string Phone {
            get {
                return this.phoneField;
            }
            set {
                this.phoneField = value;
            }
        }
        
        /// <remarks/>
        public string Mobile {
            get {
                return this.mobileField;
            }
            set {
                this.mobileField = value;
            }
        }
        
        /// <remarks/>
        public string ZipCode {
            get {
                return this.zipCodeField;
            }
            set {
                this.zipCodeField = value;
            }
        }
        
        /// <remarks/>
        public string Email {
            get {
                return this.emailField;
            }
            set {
                this.emailField = value;
            }
        }
        
        /// <remarks/>
        public string Address {
            get {
                return this.addressField;
            }
            set {
                this.addressField = value;
            }
        }
        
        /// <remarks/>
        public int AccessLevel {
            get {
                return this.accessLevelField;
            }
            set {
                this.accessLevelField = value;
            }
        }
        
        /// <remarks/>
        public System.DateTime CreateTime {
            get {
                return this.createTimeField;
            }
            set {
                this.createTimeField = value;
            }
        }
        
        /// <remarks/>
        public System.DateTime LastUpdate {
            get {
                return this.lastUpdateField;
            }
            set {
                this.lastUpdateField = value;
            }
        }
        
        /// <remarks/>
        public System.DateTime LastAccess {
            get {
                return this.lastAccessField;
            }
            set {
                this.lastAccessField = value;
            }
        }
        
        /// <remarks/>
        public int BorrowLimt {
            get {
                return this.borrowLimtField;
            }
            set {
                this.borrowLimtField = value;
            }
        }
        
        /// <remarks/>
        public int Borrowed {
            get {
                return this.borrowedField;
            }
            set {
                this.borrowedField = value;
            }
        }
        
        /// <remarks/>
        public decimal Penalty {
            get {
                return this.penaltyField;
            }
            set {
                this.penaltyField = value;
            }
        }
        
        /// <remarks/>
        public decimal AmountOwed {
            get {
                return this.amountOwedField;
            }
            set {
                this.amountOwedField = value;
            }
        }
        
        /// <remarks/>
        public decimal OverDue {
            get {
                return this.overDueField;
            }
            set {
                this.overDueField = value;
            }
        }
        
        /// <remarks/>
        public decimal Deposit {
            get {
                return this.depositField;
            }
            set {
                this.depositField = value;
            }
        }
        
        /// <remarks/>
        public string UserRights {
            get {
                return this.userRightsField;
            }
            set {
                this.userRightsField = value;
            }
        }
        
        /// <remarks/>
        public int BorrowedCount {
            get {
                return this.borrowedCountField;
            }
            set {
                this.borrowedCountField = value;
            }
        }
        
        /// <remarks/>
        public int ReservedCount {
            get {
                return this.reservedCountField;
            }
            set {
                this.reservedCountField = value;
            }
        }
        
        /// <remarks/>
        public int YTD {
            get {
                return this.yTDField;
            }
            set {
                this.yTDField = value;
            }
        }
        
        /// <remarks/>
        public int MTD {
            get {
                return this.mTDField;
            }
            set {
                this.mTDField = value;
            }
        }
        
        /// <remarks/>
        public int ThisSemester {
            get {
                return this.thisSemesterField;
            }
            set {
                this.thisSemesterField = value;
            }
        }
        
        /// <remarks/>
        public int LastSemester {
            get {
                return this.lastSemesterField;
            }
            set {
                this.lastSemesterField = value;
            }
        }
        
        /// <remarks/>
        public int Lastyear {
            get {
                return this.lastyearField;
            }
            set {
                this.lastyearField = value;
            }
        }
        
        /// <remarks/>
        public int Lastmonth {
            get {
                return this.lastmonthField;
            }
            set {
                this.lastmonthField = value;
            }
        }
        
        /// <remarks/>
        public int SysFlage {
            get {
                return this.sysFlageField;
            }
            set {
                this.sysFlageField = value;
            }
        }
        
        /// <remarks/>
        public int Instance {
            get {
                return this.instanceField;
            }
            set {
                this.instanceField = value;
            }
        }
        
        /// <remarks/>
        public int LinkId {
            get {
                return this.linkIdField;
            }
            set {
                this.linkIdField = value;
            }
        }
        
        /// <remarks/>
        public System.DateTime ExpiresDate {
            get {
                return this.expiresDateField;
            }
            set {
                this.expiresDateField = value;
            }
        }
        
        /// <remarks/>
        public string Notes {
            get {
                return this.notesField;
            }
            set {
                this.notesField = value;
            }
        }
        
        /// <remarks/>
        public string XmlData {
            get {
                return this.xmlDataField;
            }
            set {
                this.xmlDataField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.7.3190.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/")]
    public class PatronUpdateInfo : object {
        
        private int libraryIdField;
        
        private int statusField;
        
        private string fullNameField;
        
        private string iDCardNoField;
        
        private string barcodeField;
        
        private string genderField;
        
        private string categoryField;
        
        private string userNameField;
        
        private string passwordField;
        
        private string departmentField;
        
        private bool deletedField;
        
        private int borrowLimitField;
        
        private string rFIDField;
        
        private string mobileField;
        
        private string studentIdField;
        
        private string personalIDField;
        
        private System.DateTime expiresDateField;
        
        /// <remarks/>
        public int LibraryId {
            get {
                return this.libraryIdField;
            }
            set {
                this.libraryIdField = value;
            }
        }
        
        /// <remarks/>
        public int Status {
            get {
                return this.statusField;
            }
            set {
                this.statusField = value;
            }
        }
        
        /// <remarks/>
        public string FullName {
            get {
                return this.fullNameField;
            }
            set {
                this.fullNameField = value;
            }
        }
        
        /// <remarks/>
        public string IDCardNo {
            get {
                return this.iDCardNoField;
            }
            set {
                this.iDCardNoField = value;
            }
        }
        
        /// <remarks/>
        public string Barcode {
            get {
                return this.barcodeField;
            }
            set {
                this.barcodeField = value;
            }
        }
        
        /// <remarks/>
        public string Gender {
            get {
                return this.genderField;
            }
            set {
                this.genderField = value;
            }
        }
        
        /// <remarks/>
        public string Category {
            get {
                return this.categoryField;
            }
            set {
                this.categoryField = value;
            }
        }
        
        /// <remarks/>
        public string UserName {
            get {
                return this.userNameField;
            }
            set {
                this.userNameField = value;
            }
        }
        
        /// <remarks/>
        public string Password {
            get {
                return this.passwordField;
            }
            set {
                this.passwordField = value;
            }
        }
        
        /// <remarks/>
        public string Department {
            get {
                return this.departmentField;
            }
            set {
                this.departmentField = value;
            }
        }
        
        /// <remarks/>
        public bool Deleted {
            get {
                return this.deletedField;
            }
            set {
                this.deletedField = value;
            }
        }
        
        /// <remarks/>
        public int BorrowLimit {
            get {
                return this.borrowLimitField;
            }
            set {
                this.borrowLimitField = value;
            }
        }
        
        /// <remarks/>
        public string RFID {
            get {
                return this.rFIDField;
            }
            set {
                this.rFIDField = value;
            }
        }
        
        /// <remarks/>
        public string Mobile {
            get {
                return this.mobileField;
            }
            set {
                this.mobileField = value;
            }
        }
        
        /// <remarks/>
        public string StudentId {
            get {
                return this.studentIdField;
            }
            set {
                this.studentIdField = value;
            }
        }
        
        /// <remarks/>
        public string PersonalID {
            get {
                return this.personalIDField;
            }
            set {
                this.personalIDField = value;
            }
        }
        
        /// <remarks/>
        public System.DateTime ExpiresDate {
            get {
                return this.expiresDateField;
            }
            set {
                this.expiresDateField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.7.3190.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/")]
    public class CirculationStatistic : object {
        
        private int libraryIDField;
        
        private string operationField;
        
        private string statisticTypeField;
        
        private int todayField;
        
        private int yesterdayField;
        
        private int thisWeekField;
        
        private int lastWeekField;
        
        private int thisMonthField;
        
        private int lastMonthField;
        
        private int thisYearField;
        
        private int lastYearField;
        
        private int thisSemesterField;
        
        private int lastSemesterField;
        
        /// <remarks/>
        public int LibraryID {
            get {
                return this.libraryIDField;
            }
            set {
                this.libraryIDField = value;
            }
        }
        
        /// <remarks/>
        public string Operation {
            get {
                return this.operationField;
            }
            set {
                this.operationField = value;
            }
        }
        
        /// <remarks/>
        public string StatisticType {
            get {
                return this.statisticTypeField;
            }
            set {
                this.statisticTypeField = value;
            }
        }
        
        /// <remarks/>
        public int Today {
            get {
                return this.todayField;
            }
            set {
                this.todayField = value;
            }
        }
        
        /// <remarks/>
        public int Yesterday {
            get {
                return this.yesterdayField;
            }
            set {
                this.yesterdayField = value;
            }
        }
        
        /// <remarks/>
        public int ThisWeek {
            get {
                return this.thisWeekField;
            }
            set {
                this.thisWeekField = value;
            }
        }
        
        /// <remarks/>
        public int LastWeek {
            get {
                return this.lastWeekField;
            }
            set {
                this.lastWeekField = value;
            }
        }
        
        /// <remarks/>
        public int ThisMonth {
            get {
                return this.thisMonthField;
            }
            set {
                this.thisMonthField = value;
            }
        }
        
        /// <remarks/>
        public int LastMonth {
            get {
                return this.lastMonthField;
            }
            set {
                this.lastMonthField = value;
            }
        }
        
        /// <remarks/>
        public int ThisYear {
            get {
                return this.thisYearField;
            }
            set {
                this.thisYearField = value;
            }
        }
        
        /// <remarks/>
        public int LastYear {
            get {
                return this.lastYearField;
            }
            set {
                this.lastYearField = value;
            }
        }
        
        /// <remarks/>
        public int ThisSemester {
            get {
                return this.thisSemesterField;
            }
            set {
                this.thisSemesterField = value;
            }
        }
        
        /// <remarks/>
        public int LastSemester {
            get {
                return this.lastSemesterField;
            }
            set {
                this.lastSemesterField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.7.3190.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/")]
    public class ExtPatron : object {
        
        private int userIDField;
        
        private string fullNameField;
        
        private string barcodeField;
        
        private string iDCardNoField;
        
        private string personalIDField;
        
        private string mobileField;
        
        private int statusField;
        
        /// <remarks/>
        public int UserID {
            get {
                return this.userIDField;
            }
            set {
                this.userIDField = value;
            }
        }
        
        /// <remarks/>
        public string FullName {
            get {
                return this.fullNameField;
            }
            set {
                this.fullNameField = value;
            }
        }
        
        /// <remarks/>
        public string Barcode {
            get {
                return this.barcodeField;
            }
            set {
                this.barcodeField = value;
            }
        }
        
        /// <remarks/>
        public string IDCardNo {
            get {
                return this.iDCardNoField;
            }
            set {
                this.iDCardNoField = value;
            }
        }
        
        /// <remarks/>
        public string PersonalID {
            get {
                return this.personalIDField;
            }
            set {
                this.personalIDField = value;
            }
        }
        
        /// <remarks/>
        public string Mobile {
            get {
                return this.mobileField;
            }
            set {
                this.mobileField = value;
            }
        }
        
        /// <remarks/>
        public int Status {
            get {
                return this.statusField;
            }
            set {
                this.statusField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.7.3190.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/")]
    public class YearMonth : object {
        
        private int valueField;
        
        /// <remarks/>
        public int Value {
            get {
                return this.valueField;
            }
            set {
                this.valueField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.7.3190.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/")]
    public class MARCCache : object {
        
        private int marcTypeField;
        
        private double priceField;
        
        private short flageField;
        
        private byte qualityField;
        
        private int verifierField;
        
        private int refCountField;
        
        private int marcOwnerIDField;
        
        private int originalIDField;
        
        private string languangeField;
        
        private string[] keywordsField;
        
        private string mARCDataStringField;
        
        private int syncFlagField;
        
        private int ordinalIDField;
        
        private int objectKeyField;
        
        private int recordIDField;
        
        private string titleField;
        
        private string titleExField;
        
        private string titlePinYinField;
        
        private string authorField;
        
        private YearMonth pubDateField;
        
        private string publisherField;
        
        private string iSBNField;
        
        private string taxonomicField;
        
        private string seriesField;
        
        /// <remarks/>
        public int MarcType {
            get {
                return this.marcTypeField;
            }
            set {
                this.marcTypeField = value;
            }
        }
        
        /// <remarks/>
        public double Price {
            get {
                return this.priceField;
            }
            set {
                this.priceField = value;
            }
        }
        
        /// <remarks/>
        public short Flage {
            get {
                return this.flageField;
            }
            set {
                this.flageField = value;
            }
        }
        
        /// <remarks/>
        public byte Quality {
            get {
                return this.qualityField;
            }
            set {
                this.qualityField = value;
            }
        }
        
        /// <remarks/>
        public int Verifier {
            get {
                return this.verifierField;
            }
            set {
                this.verifierField = value;
            }
        }
        
        /// <remarks/>
        public int RefCount {
            get {
                return this.refCountField;
            }
            set {
                this.refCountField = value;
            }
        }
        
        /// <remarks/>
        public int MarcOwnerID {
            get {
                return this.marcOwnerIDField;
            }
            set {
                this.marcOwnerIDField = value;
            }
        }
        
        /// <remarks/>
        public int OriginalID {
            get {
                return this.originalIDField;
            }
            set {
                this.originalIDField = value;
            }
        }
        
        /// <remarks/>
        public string Languange {
            get {
                return this.languangeField;
            }
            set {
                this.languangeField = value;
            }
        }
        
        /// <remarks/>
        public string[] Keywords {
            get {
                return this.keywordsField;
            }
            set {
                this.keywordsField = value;
            }
        }
        
        /// <remarks/>
        public string MARCDataString {
            get {
                return this.mARCDataStringField;
            }
            set {
                this.mARCDataStringField = value;
            }
        }
        
        /// <remarks/>
        public int SyncFlag {
            get {
                return this.syncFlagField;
            }
            set {
                this.syncFlagField = value;
            }
        }
        
        /// <remarks/>
        public int OrdinalID {
            get {
                return this.ordinalIDField;
            }
            set {
                this.ordinalIDField = value;
            }
        }
        
        /// <remarks/>
        public int ObjectKey {
            get {
                return this.objectKeyField;
            }
            set {
                this.objectKeyField = value;
            }
        }
        
        /// <remarks/>
        public int RecordID {
            get {
                return this.recordIDField;
            }
            set {
                this.recordIDField = value;
            }
        }
        
        /// <remarks/>
        public string Title {
            get {
                return this.titleField;
            }
            set {
                this.titleField = value;
            }
        }
        
        /// <remarks/>
        public string TitleEx {
            get {
                return this.titleExField;
            }
            set {
                this.titleExField = value;
            }
        }
        
        /// <remarks/>
        public string TitlePinYin {
            get {
                return this.titlePinYinField;
            }
            set {
                this.titlePinYinField = value;
            }
        }
        
        /// <remarks/>
        public string Author {
            get {
                return this.authorField;
            }
            set {
                this.authorField = value;
            }
        }
        
        /// <remarks/>
        public YearMonth PubDate {
            get {
                return this.pubDateField;
            }
            set {
                this.pubDateField = value;
            }
        }
        
        /// <remarks/>
        public string Publisher {
            get {
                return this.publisherField;
            }
            set {
                this.publisherField = value;
            }
        }
        
        /// <remarks/>
        public string ISBN {
            get {
                return this.iSBNField;
            }
            set {
                this.iSBNField = value;
            }
        }
        
        /// <remarks/>
        public string Taxonomic {
            get {
                return this.taxonomicField;
            }
            set {
                this.taxonomicField = value;
            }
        }
        
        /// <remarks/>
        public string Series {
            get {
                return this.seriesField;
            }
            set {
                this.seriesField = value;
            }
        }
    }
}
