using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml.Serialization;

namespace MelraBex.CSLNService
{
    /// <summary>
    /// 本地应用配置
    /// </summary>
    [Serializable]
    [GeneratedCode("System.Xml", "4.7.3190.0")]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [XmlType(Namespace = "http://tempuri.org/")]
    public class LocalAppConfig
    {
        private int debugLevelField;

        public int DebugLevel
        {
            get { return debugLevelField; }
            set { debugLevelField = value; }
        }
    }

    [Serializable]
    [GeneratedCode("System.Xml", "4.7.3190.0")]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [XmlType(Namespace = "http://tempuri.org/")]
    public class WechatAccessToken
    {
        private string accessTokenField;
        private DateTime createTimeField;

        public string AccessToken
        {
            get { return accessTokenField; }
            set { accessTokenField = value; }
        }

        public DateTime CreateTime
        {
            get { return createTimeField; }
            set { createTimeField = value; }
        }
    }

    [Serializable]
    [GeneratedCode("System.Xml", "4.7.3190.0")]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [XmlType(Namespace = "http://tempuri.org/")]
    public class CSLNStatus
    {
        private bool invalidAccountIDField;
        private bool invalidPasswordField;

        public bool InvalidAccountID
        {
            get { return invalidAccountIDField; }
            set { invalidAccountIDField = value; }
        }

        public bool InvalidPassword
        {
            get { return invalidPasswordField; }
            set { invalidPasswordField = value; }
        }
    }

    [Serializable]
    [GeneratedCode("System.Xml", "4.7.3190.0")]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [XmlType(Namespace = "http://tempuri.org/")]
    public class LocationItem
    {
        private int m_RecordIDField;
        private string m_NameField;
        private int m_TypeField;
        private int m_CapacityField;
        private int m_HeightField;
        private int m_WidthField;
        private int m_NavigatorField;
        private string m_XMLDataField;
        private int m_MapHeightField;
        private int m_MapWidthField;
        private string m_SeatingMapField;
        private int m_PatronCountField;
        private int m_BookCountField;
        private int m_HoldingCountField;

        public int m_RecordID
        {
            get { return m_RecordIDField; }
            set { m_RecordIDField = value; }
        }

        public string m_Name
        {
            get { return m_NameField; }
            set { m_NameField = value; }
        }

        public int m_Type
        {
            get { return m_TypeField; }
            set { m_TypeField = value; }
        }

        public int m_Capacity
        {
            get { return m_CapacityField; }
            set { m_CapacityField = value; }
        }

        public int m_Height
        {
            get { return m_HeightField; }
            set { m_HeightField = value; }
        }

        public int m_Width
        {
            get { return m_WidthField; }
            set { m_WidthField = value; }
        }

        public int m_Navigator
        {
            get { return m_NavigatorField; }
            set { m_NavigatorField = value; }
        }

        public string m_XMLData
        {
            get { return m_XMLDataField; }
            set { m_XMLDataField = value; }
        }

        public int m_MapHeight
        {
            get { return m_MapHeightField; }
            set { m_MapHeightField = value; }
        }

        public int m_MapWidth
        {
            get { return m_MapWidthField; }
            set { m_MapWidthField = value; }
        }

        public string m_SeatingMap
        {
            get { return m_SeatingMapField; }
            set { m_SeatingMapField = value; }
        }

        public int m_PatronCount
        {
            get { return m_PatronCountField; }
            set { m_PatronCountField = value; }
        }

        public int m_BookCount
        {
            get { return m_BookCountField; }
            set { m_BookCountField = value; }
        }

        public int m_HoldingCount
        {
            get { return m_HoldingCountField; }
            set { m_HoldingCountField = value; }
        }
    }

    [Serializable]
    [GeneratedCode("System.Xml", "4.7.3190.0")]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [XmlType(Namespace = "http://tempuri.org/")]
    public class CirculationData
    {
        private DateTime checkoutTimeField;
        private DateTime checkinTimeField;
        private string patronBarcodeField;
        private string bookBarcodeField;
        private string iSBNField;
        private string fullNameField;
        private string titleField;
        private string bookTypeField;
        private string callNumberField;

        public DateTime CheckoutTime
        {
            get { return checkoutTimeField; }
            set { checkoutTimeField = value; }
        }

        public DateTime CheckinTime
        {
            get { return checkinTimeField; }
            set { checkinTimeField = value; }
        }

        public string PatronBarcode
        {
            get { return patronBarcodeField; }
            set { patronBarcodeField = value; }
        }

        public string BookBarcode
        {
            get { return bookBarcodeField; }
            set { bookBarcodeField = value; }
        }

        public string ISBN
        {
            get { return iSBNField; }
            set { iSBNField = value; }
        }

        public string FullName
        {
            get { return fullNameField; }
            set { fullNameField = value; }
        }

        public string Title
        {
            get { return titleField; }
            set { titleField = value; }
        }

        public string BookType
        {
            get { return bookTypeField; }
            set { bookTypeField = value; }
        }

        public string CallNumber
        {
            get { return callNumberField; }
            set { callNumberField = value; }
        }
    }

    [Serializable]
    [GeneratedCode("System.Xml", "4.7.3190.0")]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [XmlType(Namespace = "http://tempuri.org/")]
    public class CheckoutLable
    {
        private DateTime checkoutTimeField;
        private DateTime checkinTimeField;
        private string bookBarcodeField;
        private string rFIDField;

        public DateTime CheckoutTime
        {
            get { return checkoutTimeField; }
            set { checkoutTimeField = value; }
        }

        public DateTime CheckinTime
        {
            get { return checkinTimeField; }
            set { checkinTimeField = value; }
        }

        public string BookBarcode
        {
            get { return bookBarcodeField; }
            set { bookBarcodeField = value; }
        }

        public string RFID
        {
            get { return rFIDField; }
            set { rFIDField = value; }
        }
    }

    [Serializable]
    [GeneratedCode("System.Xml", "4.7.3190.0")]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [XmlType(Namespace = "http://tempuri.org/")]
    public class BookRFIDLable
    {
        private string barcodeField;
        private string titleField;
        private string rFIDField;

        public string Barcode
        {
            get { return barcodeField; }
            set { barcodeField = value; }
        }

        public string Title
        {
            get { return titleField; }
            set { titleField = value; }
        }

        public string RFID
        {
            get { return rFIDField; }
            set { rFIDField = value; }
        }
    }

    [Serializable]
    [GeneratedCode("System.Xml", "4.7.3190.0")]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [XmlType(Namespace = "http://tempuri.org/")]
    public class PopularRanking
    {
        private int bibIDField;
        private string titleField;
        private string authorField;
        private string publisherField;
        private string callNumberField;
        private int totalField;

        public int BibID
        {
            get { return bibIDField; }
            set { bibIDField = value; }
        }

        public string Title
        {
            get { return titleField; }
            set { titleField = value; }
        }

        public string Author
        {
            get { return authorField; }
            set { authorField = value; }
        }

        public string Publisher
        {
            get { return publisherField; }
            set { publisherField = value; }
        }

        public string CallNumber
        {
            get { return callNumberField; }
            set { callNumberField = value; }
        }

        public int Total
        {
            get { return totalField; }
            set { totalField = value; }
        }
    }

    [Serializable]
    [GeneratedCode("System.Xml", "4.7.3190.0")]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [XmlType(Namespace = "http://tempuri.org/")]
    public class OfflineResult
    {
        private int lineNoField;
        private int recordIDField;
        private string messageField;
        private int statusCodeField;

        public int LineNo
        {
            get { return lineNoField; }
            set { lineNoField = value; }
        }

        public int RecordID
        {
            get { return recordIDField; }
            set { recordIDField = value; }
        }

        public string Message
        {
            get { return messageField; }
            set { messageField = value; }
        }

        public int StatusCode
        {
            get { return statusCodeField; }
            set { statusCodeField = value; }
        }
    }

    [Serializable]
    [GeneratedCode("System.Xml", "4.7.3190.0")]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [XmlType(Namespace = "http://tempuri.org/")]
    public class WordDictionary
    {
        private string wordField;
        private string pinYinField;
        private int countField;

        public string Word
        {
            get { return wordField; }
            set { wordField = value; }
        }

        public string PinYin
        {
            get { return pinYinField; }
            set { pinYinField = value; }
        }

        public int Count
        {
            get { return countField; }
            set { countField = value; }
        }
    }

    [Serializable]
    [GeneratedCode("System.Xml", "4.7.3190.0")]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [XmlType(Namespace = "http://tempuri.org/")]
    public class Abbreviation
    {
        private string shortenedField;
        private string normalField;

        public string Shortened
        {
            get { return shortenedField; }
            set { shortenedField = value; }
        }

        public string Normal
        {
            get { return normalField; }
            set { normalField = value; }
        }
    }

    /// <summary>
    /// 图书信息
    /// </summary>
    [Serializable]
    [GeneratedCode("System.Xml", "4.7.3190.0")]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [XmlType(Namespace = "http://tempuri.org/")]
    public class LibraryCatalog
    {
        private int recordIdField;
        private int libraryIdField;
        private int bibIdField;
        private string callnumberField;
        private string taxonomicField;
        private string authorCodeField;
        private DateTime createTimeField;
        private int marcTypeField;
        private string titleField;
        private string authorField;
        private string iSBNField;

        public int RecordId
        {
            get { return recordIdField; }
            set { recordIdField = value; }
        }

        public int LibraryId
        {
            get { return libraryIdField; }
            set { libraryIdField = value; }
        }

        public int BibId
        {
            get { return bibIdField; }
            set { bibIdField = value; }
        }

        public string Callnumber
        {
            get { return callnumberField; }
            set { callnumberField = value; }
        }

        public string Taxonomic
        {
            get { return taxonomicField; }
            set { taxonomicField = value; }
        }

        public string AuthorCode
        {
            get { return authorCodeField; }
            set { authorCodeField = value; }
        }

        public DateTime CreateTime
        {
            get { return createTimeField; }
            set { createTimeField = value; }
        }

        public int MarcType
        {
            get { return marcTypeField; }
            set { marcTypeField = value; }
        }

        public string Title
        {
            get { return titleField; }
            set { titleField = value; }
        }

        public string Author
        {
            get { return authorField; }
            set { authorField = value; }
        }

        public string ISBN
        {
            get { return iSBNField; }
            set { iSBNField = value; }
        }
    }

    /// <summary>
    /// 图书馆图书数据缓存
    /// </summary>
    [Serializable]
    [GeneratedCode("System.Xml", "4.7.3190.0")]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [XmlType(Namespace = "http://tempuri.org/")]
    public class LibraryCatalogCache
    {
        private LibraryCatalog[] catalogCacheField;
        private DateTime createTimeField;

        public LibraryCatalog[] CatalogCache
        {
            get { return catalogCacheField; }
            set { catalogCacheField = value; }
        }

        public DateTime CreateTime
        {
            get { return createTimeField; }
            set { createTimeField = value; }
        }
    }

    [Serializable]
    [GeneratedCode("System.Xml", "4.7.3190.0")]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [XmlType(Namespace = "http://tempuri.org/")]
    public class OfflineHolding
    {
        private int m_LineNoField;
        private int m_BibIDField;
        private string m_BarcodeField;
        private string m_RegistrationField;
        private string m_RFIDField;
        private int m_BatchNoField;
        private int m_LocationIDField;
        private int m_RuleNameIDField;
        private int m_PatronTypeField;
        private int m_ProviderIDField;
        private DateTime m_CreateTimeField;
        private DateTime m_UploadTimeField;
        private string m_MessageField;
        private int m_StatusField;

        public int m_LineNo
        {
            get { return m_LineNoField; }
            set { m_LineNoField = value; }
        }

        public int m_BibID
        {
            get { return m_BibIDField; }
            set { m_BibIDField = value; }
        }

        public string m_Barcode
        {
            get { return m_BarcodeField; }
            set { m_BarcodeField = value; }
        }

        public string m_Registration
        {
            get { return m_RegistrationField; }
            set { m_RegistrationField = value; }
        }

        public string m_RFID
        {
            get { return m_RFIDField; }
            set { m_RFIDField = value; }
        }

        public int m_BatchNo
        {
            get { return m_BatchNoField; }
            set { m_BatchNoField = value; }
        }

        public int m_LocationID
        {
            get { return m_LocationIDField; }
            set { m_LocationIDField = value; }
        }

        public int m_RuleNameID
        {
            get { return m_RuleNameIDField; }
            set { m_RuleNameIDField = value; }
        }

        public int m_PatronType
        {
            get { return m_PatronTypeField; }
            set { m_PatronTypeField = value; }
        }

        public int m_ProviderID
        {
            get { return m_ProviderIDField; }
            set { m_ProviderIDField = value; }
        }

        public DateTime m_CreateTime
        {
            get { return m_CreateTimeField; }
            set { m_CreateTimeField = value; }
        }

        public DateTime m_UploadTime
        {
            get { return m_UploadTimeField; }
            set { m_UploadTimeField = value; }
        }

        public string m_Message
        {
            get { return m_MessageField; }
            set { m_MessageField = value; }
        }

        public int m_Status
        {
            get { return m_StatusField; }
            set { m_StatusField = value; }
        }
    }

    [Serializable]
    [GeneratedCode("System.Xml", "4.7.3190.0")]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [XmlType(Namespace = "http://tempuri.org/")]
    public class Atom
    {
        private string nameField;
        private object valueField;
        private FormDataType typeField;

        public string Name
        {
            get { return nameField; }
            set { nameField = value; }
        }

        public object Value
        {
            get { return valueField; }
            set { valueField = value; }
        }

        public FormDataType Type
        {
            get { return typeField; }
            set { typeField = value; }
        }
    }

    [Serializable]
    [GeneratedCode("System.Xml", "4.7.3190.0")]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [XmlType(Namespace = "http://tempuri.org/")]
    public class SyncFormData
    {
        private Atom[] dataListField;
        private int recordIDField;
        private string dataNameField;

        public Atom[] DataList
        {
            get { return dataListField; }
            set { dataListField = value; }
        }

        public int RecordID
        {
            get { return recordIDField; }
            set { recordIDField = value; }
        }

        public string DataName
        {
            get { return dataNameField; }
            set { dataNameField = value; }
        }
    }

    [Serializable]
    [GeneratedCode("System.Xml", "4.7.3190.0")]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [XmlType(Namespace = "http://tempuri.org/")]
    public class SynchronizationContainer
    {
        private SyncFormData[] updatedListField;
        private DateTime scanTimeField;
        private int totalField;

        public SyncFormData[] UpdatedList
        {
            get { return updatedListField; }
            set { updatedListField = value; }
        }

        public DateTime ScanTime
        {
            get { return scanTimeField; }
            set { scanTimeField = value; }
        }

        public int Total
        {
            get { return totalField; }
            set { totalField = value; }
        }
    }

    [Serializable]
    [GeneratedCode("System.Xml", "4.7.3190.0")]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [XmlType(Namespace = "http://tempuri.org/")]
    public class ConnectCredentials
    {
        private string accountIDField;
        private string passwordField;
        private string dataCenterKeyField;
        private string securityTokenField;

        public string AccountID
        {
            get { return accountIDField; }
            set { accountIDField = value; }
        }

        public string Password
        {
            get { return passwordField; }
            set { passwordField = value; }
        }

        public string DataCenterKey
        {
            get { return dataCenterKeyField; }
            set { dataCenterKeyField = value; }
        }

        public string SecurityToken
        {
            get { return securityTokenField; }
            set { securityTokenField = value; }
        }
    }

    [Serializable]
    [GeneratedCode("System.Xml", "4.7.3190.0")]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [XmlType(Namespace = "http://tempuri.org/")]
    public class PatronData
    {
        private string flullNameField;
        private string genderField;
        private string barcodeField;
        private string idcardNoField;
        private string departmentField;
        private string titleField;
        private string categoryField;
        private DateTime expiresdateField;

        public string FlullName
        {
            get { return flullNameField; }
            set { flullNameField = value; }
        }

        public string Gender
        {
            get { return genderField; }
            set { genderField = value; }
        }

        public string Barcode
        {
            get { return barcodeField; }
            set { barcodeField = value; }
        }

        public string IdcardNo
        {
            get { return idcardNoField; }
            set { idcardNoField = value; }
        }

        public string Department
        {
            get { return departmentField; }
            set { departmentField = value; }
        }

        public string Title
        {
            get { return titleField; }
            set { titleField = value; }
        }

        public string Category
        {
            get { return categoryField; }
            set { categoryField = value; }
        }

        public DateTime Expiresdate
        {
            get { return expiresdateField; }
            set { expiresdateField = value; }
        }
    }

    [Serializable]
    [GeneratedCode("System.Xml", "4.7.3190.0")]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [XmlType(Namespace = "http://tempuri.org/")]
    public class ExternalRegistrationInfo
    {
        private int libraryIdField;
        private string libraryNameField;
        private string systemIDField;

        public int LibraryId
        {
            get { return libraryIdField; }
            set { libraryIdField = value; }
        }

        public string LibraryName
        {
            get { return libraryNameField; }
            set { libraryNameField = value; }
        }

        public string SystemID
        {
            get { return systemIDField; }
            set { systemIDField = value; }
        }
    }

    [Serializable]
    [GeneratedCode("System.Xml", "4.7.3190.0")]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [XmlType(Namespace = "http://tempuri.org/")]
    public class CSLNOneRegistrationInfo
    {
        private bool localSystemField;

        public bool LocalSystem
        {
            get { return localSystemField; }
            set { localSystemField = value; }
        }
    }

    [Serializable]
    [GeneratedCode("System.Xml", "4.7.3190.0")]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [XmlType(Namespace = "http://tempuri.org/")]
    public class CSLNMARCData
    {
    }
}
