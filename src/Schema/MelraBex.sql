-- Databases, tables and stored procedures that MelraBex reads and writes (T-SQL for SQL Server).
-- WebSrv is the site's own database (DataProcessorsBase.m_UserDB); Financial holds the "StaffInfo" backup,
-- SQLUpdateLogs the SQL update journal (LogsInsert), Projects the IP table of InsertNewIPAddress.
-- Every table has the identity column RecordID that BzObject.Insert reads back through @@IDENTITY.
-- RESTOREGMS (WGMSRecord.RestoreWGMSRecord, which nothing calls) is left out: the code does not show the history
-- table its @HISTRECORDID points at. XMLMasterTableSubmited, the submitted versions of a record that
-- GetHistoryXMLString and BuildModifiedItemList read, is here as a table alone: nothing in the code fills it (it has
-- no trigger or writer) and nothing ties it to RESTOREGMS.

CREATE DATABASE WebSrv
GO
CREATE DATABASE Financial
GO
CREATE DATABASE SQLUpdateLogs
GO
CREATE DATABASE Projects
GO

USE WebSrv
GO

CREATE TABLE SiteSetting (
    RecordID int IDENTITY(1,1) NOT NULL,
    AppID int NOT NULL,
    SettingKey nvarchar(100) NOT NULL,
    SettingValue nvarchar(max) NULL
)
GO
CREATE TABLE syssetting (
    RecordID int IDENTITY(1,1) NOT NULL,
    AppID int NOT NULL,
    SystemFlage varchar(512) NULL
)
GO
-- the site's row (Global.asax starts AppID 1): SaveSystemFlags updates it, LoadSystemFlags reads it at the start
INSERT INTO syssetting (AppID) VALUES (1)
GO
CREATE TABLE StateData (
    RecordID int IDENTITY(1,1) NOT NULL,
    LibraryID int NOT NULL,
    StateKey nvarchar(200) NOT NULL,
    StateData nvarchar(max) NULL,
    SaveTime datetime NULL
)
GO
CREATE TABLE XMLTextData (
    RecordID int IDENTITY(1,1) NOT NULL,
    GroupID int NOT NULL,
    datatype int NOT NULL,
    XMLText nvarchar(max) NULL
)
GO
CREATE TABLE XMLData (
    RecordID int IDENTITY(1,1) NOT NULL,
    LibraryID int NOT NULL,
    datatype int NOT NULL,
    XMLData nvarchar(max) NULL,
    Createtime datetime NULL
)
GO
CREATE TABLE BackupData (
    RecordID int IDENTITY(1,1) NOT NULL,
    DataType nvarchar(50) NOT NULL,
    GroupID int NOT NULL,
    BackupData varbinary(max) NULL
)
GO
CREATE TABLE RuntimeEvent (
    RecordID int IDENTITY(1,1) NOT NULL,
    AppName nvarchar(100) NULL,
    CreateTime datetime NULL,
    Category int NULL,
    GroupID int NULL,
    Keywords nvarchar(50) NULL,
    IPAddress varchar(50) NULL,
    SessionId varchar(50) NULL,
    MethodName nvarchar(200) NULL,
    ScriptName nvarchar(200) NULL,
    Message nvarchar(max) NULL,
    StackTrace nvarchar(max) NULL,
    TimeSpan int NULL,
    URL nvarchar(200) NULL
)
GO
CREATE TABLE PerformanceLogs (
    RecordID int IDENTITY(1,1) NOT NULL,
    Name nvarchar(200) NULL,
    TimeSpan int NULL,
    GroupID int NULL,
    DebugInfo nvarchar(max) NULL
)
GO
CREATE TABLE ProcessLogs (
    RecordID int IDENTITY(1,1) NOT NULL,
    AppName nvarchar(100) NULL,
    ProcessName nvarchar(200) NULL,
    GroupID int NULL,
    ItemCount int NULL,
    TimeSpan int NULL,
    ProcessInfo nvarchar(max) NULL,
    CreateTime datetime NULL
)
GO
CREATE TABLE LoginHistory (
    RecordID int IDENTITY(1,1) NOT NULL,
    IPAddress varchar(50) NULL,
    Site int NULL,
    LoginType int NULL,
    GroupID int NULL,
    userid int NULL,
    SessionId varchar(50) NULL,
    CookiesUID int NULL,
    LoginName nvarchar(20) NULL,
    CookiesName nvarchar(50) NULL,
    FATime nvarchar(20) NULL,
    LATime nvarchar(20) NULL,
    CreateTime datetime NULL
)
GO
CREATE TABLE RequestLogs (
    RecordID int IDENTITY(1,1) NOT NULL,
    UserId int NULL,
    LibraryID int NULL,
    DataID int NULL,
    Notes nvarchar(500) NULL,
    Request nvarchar(max) NULL,
    Response nvarchar(max) NULL,
    IPAddress varchar(50) NULL,
    ClientData nvarchar(500) NULL
)
GO
CREATE TABLE RequestsHistory (
    RecordID int IDENTITY(1,1) NOT NULL,
    IPAddress varchar(20) NULL,
    LibraryID int NULL,
    Request nvarchar(max) NULL,
    Response nvarchar(max) NULL,
    Notes nvarchar(500) NULL,
    CreateTime datetime NULL
)
GO
CREATE TABLE LicenseLog (
    RecordID int IDENTITY(1,1) NOT NULL,
    IPAddress varchar(50) NULL,
    LicenseKey nvarchar(200) NULL,
    Password nvarchar(200) NULL,
    Expires datetime NULL,
    Createtime datetime NULL
)
GO
CREATE TABLE AccessLog (
    RecordID int IDENTITY(1,1) NOT NULL,
    IPAddress varchar(50) NULL,
    AccessTime datetime NULL,
    Site nvarchar(100) NULL,
    Type nvarchar(50) NULL,
    Cookie nvarchar(400) NULL,
    UserName nvarchar(100) NULL,
    GroupID int NULL,
    SessionID varchar(50) NULL,
    FAT nvarchar(50) NULL,
    RefURL nvarchar(400) NULL,
    DataID int NULL,
    Data nvarchar(400) NULL,
    Command nvarchar(400) NULL
)
GO
CREATE TABLE IPDB (
    RecordID int IDENTITY(1,1) NOT NULL,
    IPAddress varchar(50) NOT NULL,
    AccessCtrl int NULL,
    createtime datetime NULL,
    Denied int NOT NULL DEFAULT (0),
    LastAccess datetime NULL,
    UserName nvarchar(100) NULL,
    updateable int NULL
)
GO
CREATE TABLE images (
    RecordID int IDENTITY(1,1) NOT NULL,
    GroupID int NOT NULL,
    type int NOT NULL,
    imageid int NOT NULL,
    ImageKey varchar(40) NULL,
    Ext varchar(5) NULL,
    ImageTitle nvarchar(80) NULL,
    Bitmap varbinary(max) NULL,
    CreateTime datetime NULL
)
GO
CREATE TABLE ImagesLibrary (
    RecordID int IDENTITY(1,1) NOT NULL,
    GroupID int NOT NULL,
    type int NOT NULL,
    imageid int NOT NULL,
    ImageKey varchar(40) NULL,
    Ext varchar(5) NULL,
    Bitmap varbinary(max) NULL,
    CreateTime datetime NULL
)
GO
CREATE TABLE ModuleInfo (
    RecordID int IDENTITY(1,1) NOT NULL,
    GroupID int NOT NULL,
    CategoryID int NULL,
    MasterID int NULL,
    Type int NULL,
    Name nvarchar(100) NULL,
    Description nvarchar(500) NULL,
    Sequence int NULL,
    OneToMany int NULL,
    lock int NULL,
    ItemPerRow int NULL,
    Width int NULL,
    IDKeyName nvarchar(100) NULL,
    IDValueName nvarchar(100) NULL,
    ListCollection nvarchar(max) NULL,
    ScriptBefore nvarchar(max) NULL,
    ScriptAfter nvarchar(max) NULL,
    ScriptDelete nvarchar(max) NULL,
    HasExpression int NULL,
    VisibleCondition nvarchar(max) NULL
)
GO
CREATE TABLE XMLSchema (
    RecordID int IDENTITY(1,1) NOT NULL,
    SchemaID int NOT NULL,
    ModuleID int NOT NULL,
    MasterID int NULL,
    Sequence int NULL,
    ItemType int NULL,
    datatype int NULL,
    Name nvarchar(100) NULL,
    Text nvarchar(200) NULL,
    ExportName nvarchar(100) NULL,
    Lock bit NULL,
    Protected int NULL,
    IndexType int NULL,
    Length int NULL,
    Lines int NULL,
    Align int NULL,
    CellSpan int NULL,
    RowSpan int NULL,
    TitleSpan int NULL,
    SubTableColumns int NULL,
    HideTitle bit NULL,
    StartNewLine bit NULL,
    Request bit NULL,
    SearchAble bit NULL,
    MinValue float NULL,
    MaxValue float NULL,
    Options bigint NULL,
    Expression nvarchar(max) NULL,
    ExpreOperator int NULL,
    ExpreSouce nvarchar(200) NULL,
    ExpreValue nvarchar(200) NULL,
    Validation nvarchar(max) NULL,
    ValueSets nvarchar(max) NULL,
    DefaultValue nvarchar(200) NULL,
    Format nvarchar(100) NULL,
    Unit nvarchar(50) NULL,
    Anotation nvarchar(500) NULL,
    HideCondition nvarchar(max) NULL,
    HideItems nvarchar(500) NULL,
    HideResultCondition nvarchar(max) NULL,
    InTable nvarchar(100) NULL,
    LOOKUPID nvarchar(100) NULL,
    LookupMethod nvarchar(200) NULL,
    Result nvarchar(500) NULL,
    StyleCtrl nvarchar(500) NULL
)
GO
CREATE TABLE XMLMasterTable (
    RecordID int IDENTITY(1,1) NOT NULL,
    PersonID int NOT NULL,
    ModuleID int NOT NULL,
    UserID int NULL,
    GMSID int NULL,
    ParentRecordID int NULL,
    ParentItemID int NULL,
    UpdateModuleID int NULL,
    IDKey nvarchar(100) NULL,
    IDValue nvarchar(200) NULL,
    Brief nvarchar(max) NULL,
    XMLText nvarchar(max) NULL,
    ModuleState nvarchar(max) NULL,
    Size int NULL,
    Status int NULL,
    Notes nvarchar(500) NULL,
    CreateTime datetime NULL,
    LastUpdate datetime NULL
)
GO
-- the re-entry (复录) buffer: a second entry of XMLMasterTable rows, GMSID being the re-entered row's RecordID
CREATE TABLE XML文档复录 (
    RecordID int IDENTITY(1,1) NOT NULL,
    PersonID int NOT NULL,
    ModuleID int NOT NULL,
    UserID int NULL,
    GMSID int NULL,
    ParentRecordID int NULL,
    ParentItemID int NULL,
    UpdateModuleID int NULL,
    IDKey nvarchar(100) NULL,
    IDValue nvarchar(200) NULL,
    Brief nvarchar(max) NULL,
    XMLText nvarchar(max) NULL,
    ModuleState nvarchar(max) NULL,
    Size int NULL,
    Status int NULL,
    Notes nvarchar(500) NULL,
    CreateTime datetime NULL,
    LastUpdate datetime NULL
)
GO
-- record versions, module records, volunteers and posts of a document, the type-8 image, terminals:
-- XMLMasterTableSubmited (EMRID: the XMLMasterTable record; nothing fills it) for GetHistoryXMLString and BuildModifiedItemList;
-- 电子病历 for ActiveUserList.GetModuleDataObject; 志愿者登记 and Blogs for DocumentsObject.GetVolunteerReport and
-- GetPostCount; cslninformation for CreateImageCacheItem and SendImage; TerminalRegister for WebPageLib.TerminalID
CREATE TABLE XMLMasterTableSubmited (
    RecordID int IDENTITY(1,1) NOT NULL,
    EMRID int NOT NULL,
    XMLText nvarchar(max) NULL
)
GO
CREATE TABLE 电子病历 (
    RecordID int IDENTITY(1,1) NOT NULL,
    UserID int NOT NULL,
    ModuleID int NOT NULL,
    ParentRecordID int NULL,
    ParentItemID int NULL,
    XMLText nvarchar(max) NULL,
    CreateTime datetime NULL
)
GO
CREATE TABLE 志愿者登记 (
    RecordID int IDENTITY(1,1) NOT NULL,
    DocId int NOT NULL,
    PatronID int NOT NULL,
    CreateTime datetime NULL
)
GO
CREATE TABLE Blogs (
    RecordID int IDENTITY(1,1) NOT NULL,
    DocID int NOT NULL
)
GO
CREATE TABLE cslninformation (
    RecordID int IDENTITY(1,1) NOT NULL,
    ImageSize int NULL,
    Bitmap varbinary(max) NULL
)
GO
CREATE TABLE TerminalRegister (
    RecordID int IDENTITY(1,1) NOT NULL,
    GroupID int NOT NULL,
    IPAddr varchar(50) NULL
)
GO
CREATE TABLE UserProfile (
    RecordID int IDENTITY(1,1) NOT NULL,
    LibraryID int NULL,
    GroupID int NULL,
    DepartmentID int NULL,
    OriginalID int NULL,
    FullName nvarchar(50) NULL,
    PersonalID varchar(20) NULL,
    Mobile varchar(20) NULL,
    Gender nvarchar(10) NULL,
    Disable bit NOT NULL DEFAULT (0),
    LastUpdate datetime NULL
)
GO
-- persons and groups: the site's groups (LibraryProfile, as BuilderPersonOwnerGroupNameList and SystemIDContainer read
-- it), rights (AccessRights: Category 0 modules, 1 projects; TargetType 10 with Status 0 puts AccessID, a person, in
-- group TargetID), group membership (MemberLink), departments, research projects with their groups and members
CREATE TABLE LibraryProfile (
    RecordID int IDENTITY(1,1) NOT NULL,
    Library nvarchar(100) NULL,
    SystemID nvarchar(50) NULL,
    Status int NULL,
    RecordType int NULL
)
GO
CREATE TABLE AccessRights (
    RecordID int IDENTITY(1,1) NOT NULL,
    GroupID int NULL,
    TargetID int NULL,
    AccessID int NULL,
    TargetType int NULL,
    Category int NULL,
    Status int NULL,
    AccessRights nvarchar(max) NULL
)
GO
CREATE TABLE MemberLink (
    RecordID int IDENTITY(1,1) NOT NULL,
    MemberID int NULL,
    GroupID int NULL
)
GO
CREATE TABLE Department (
    RecordID int IDENTITY(1,1) NOT NULL,
    Name nvarchar(100) NULL
)
GO
CREATE TABLE ResearchProject (
    RecordID int IDENTITY(1,1) NOT NULL,
    GroupID int NULL,
    Title nvarchar(200) NULL,
    HasExpression int NULL,
    VisibleCondition nvarchar(max) NULL
)
GO
CREATE TABLE 课题组信息 (
    RecordID int IDENTITY(1,1) NOT NULL,
    ProjectID int NULL,
    GroupID int NULL,
    Title nvarchar(200) NULL,
    CtrlData nvarchar(max) NULL
)
GO
CREATE TABLE 课题组成员 (
    RecordID int IDENTITY(1,1) NOT NULL,
    ProjectID int NULL,
    PersonID int NULL,
    ProjectGroupID int NULL,
    GroupID int NULL,
    CreateTime datetime NULL
)
GO
CREATE TABLE GMSSearch (
    RecordID int IDENTITY(1,1) NOT NULL,
    IndexData int NOT NULL,
    GroupID int NULL,
    ModuleID int NULL,
    UserID int NULL,
    ItemID int NULL,
    Keyword nvarchar(200) NULL
)
GO
CREATE TABLE MenuSetting (
    RecordID int IDENTITY(1,1) NOT NULL,
    AppID int NOT NULL,
    GroupID int NOT NULL,
    ProjectID int NULL,
    Type int NULL,
    Sequence int NULL,
    Text nvarchar(200) NULL,
    Handler nvarchar(200) NULL,
    IDKeyFilter nvarchar(200) NULL,
    IDValueFilter nvarchar(200) NULL,
    HasExpression int NULL,
    VisibleCondition nvarchar(max) NULL
)
GO
CREATE TABLE ReportInfo (
    RecordID int IDENTITY(1,1) NOT NULL,
    itemid nvarchar(100) NULL,
    Title nvarchar(200) NULL,
    Options int NULL,
    Sortby nvarchar(200) NULL,
    OutputList nvarchar(max) NULL,
    QueryText nvarchar(max) NULL,
    Search int NULL,
    MaxLine int NULL,
    Fontsize int NULL,
    LineHeight int NULL,
    TitleFontSize int NULL,
    NoteFontSize int NULL,
    LastQueryUpdate datetime NULL
)
GO
CREATE TABLE ReportItem (
    RecordID int IDENTITY(1,1) NOT NULL,
    ReportID int NOT NULL,
    colno int NULL,
    ItemID nvarchar(100) NULL,
    Title nvarchar(200) NULL,
    condition nvarchar(500) NULL,
    expression nvarchar(max) NULL,
    align int NULL,
    MaxLength int NULL,
    options int NULL,
    width int NULL,
    QueryType int NULL
)
GO
CREATE TABLE ItemIdentity (
    RecordID int IDENTITY(1,1) NOT NULL,
    ItemKey varchar(100) NOT NULL,
    IDValue int NULL,
    locktime datetime NULL,
    InstanceID int NULL
)
GO
CREATE TABLE Documents (
    RecordID int IDENTITY(1,1) NOT NULL,
    LibraryID int NOT NULL,
    UserID int NULL,
    Campus int NULL,
    DocType int NULL,
    DataDocType int NULL,
    DocObjectId int NULL,
    ParentId int NULL,
    CategoryID int NULL,
    TopicsID int NULL,
    SourceID int NULL,
    TemplateId int NULL,
    Sequence int NULL,
    Status int NULL,
    Shareable int NULL,
    Title nvarchar(400) NULL,
    ShortName nvarchar(200) NULL,
    Subject nvarchar(400) NULL,
    Tags nvarchar(400) NULL,
    Keywords nvarchar(400) NULL,
    Brief nvarchar(max) NULL,
    text nvarchar(max) NULL,
    Method nvarchar(200) NULL,
    Attributes nvarchar(max) NULL,
    WorkData nvarchar(max) NULL,
    extUrl nvarchar(400) NULL,
    ViewCount int NOT NULL DEFAULT (0),
    LikeIt int NOT NULL DEFAULT (0),
    DisLikeIt int NOT NULL DEFAULT (0),
    Capacity int NULL,
    LimitJoin int NULL,
    PostDate datetime NULL,
    StartDate datetime NULL,
    EndDate datetime NULL,
    DateFrom datetime NULL,
    DateTo datetime NULL,
    CreateTime datetime NULL DEFAULT (getdate())
)
GO
CREATE TABLE TopicsMessage (
    RecordID int IDENTITY(1,1) NOT NULL,
    TopicsID int NOT NULL,
    TopicsType int NOT NULL,
    LibraryID int NOT NULL,
    UserID int NULL,
    SerialNo int NULL,
    msgID int NULL,
    ReplyID int NULL,
    DocPageID varchar(50) NULL,
    Status int NULL,
    Title nvarchar(200) NULL,
    Message nvarchar(max) NULL,
    ViewCount int NOT NULL DEFAULT (0),
    likesCount int NOT NULL DEFAULT (0),
    CreateTime datetime NULL DEFAULT (getdate())
)
GO
CREATE TABLE UserSessionData (
    RecordID int IDENTITY(1,1) NOT NULL,
    SessionID varchar(50) NOT NULL,
    IPAddress varchar(20) NULL,
    UserID int NULL,
    GroupID int NULL,
    TypeID int NULL,
    Status int NULL,
    AccessTime datetime NULL,
    ExpiresTime datetime NULL,
    UserData nvarchar(max) NULL
)
GO

CREATE PROCEDURE SaveBackupData
    @DataType nvarchar(50),
    @GroupID int,
    @BackupData varbinary(max) = NULL
AS
BEGIN
    SET NOCOUNT ON
    IF EXISTS (SELECT RecordID FROM BackupData WHERE DataType = @DataType AND GroupID = @GroupID)
        UPDATE BackupData SET BackupData = @BackupData WHERE DataType = @DataType AND GroupID = @GroupID
    ELSE
        INSERT INTO BackupData (DataType, GroupID, BackupData) VALUES (@DataType, @GroupID, @BackupData)
END
GO
-- BackupWGMSRecord (a submit with backup): adds the XMLMasterTable row @RECORDID to the re-entry buffer, once; a
-- re-entry already there (ModuleID>=0, as GetVerificationRecordID reads it) is kept
CREATE PROCEDURE BACKUPGMS
    @RECORDID int
AS
BEGIN
    SET NOCOUNT ON
    IF NOT EXISTS (SELECT RecordID FROM XML文档复录 WHERE ModuleID >= 0 AND GMSID = @RECORDID)
        INSERT INTO XML文档复录 (PersonID, ModuleID, UserID, GMSID, ParentRecordID, ParentItemID, UpdateModuleID, IDKey, IDValue,
            Brief, XMLText, ModuleState, Size, Status, Notes, CreateTime, LastUpdate)
        SELECT PersonID, ModuleID, UserID, RecordID, ParentRecordID, ParentItemID, UpdateModuleID, IDKey, IDValue,
            Brief, XMLText, ModuleState, Size, Status, Notes, CreateTime, LastUpdate
        FROM XMLMasterTable WHERE RecordID = @RECORDID
END
GO
CREATE PROCEDURE SaveRequestsHistory
    @IPAddress varchar(20) = NULL,
    @LibraryID int,
    @Request nvarchar(max) = NULL,
    @Response nvarchar(max) = NULL,
    @Notes nvarchar(500) = NULL
AS
BEGIN
    SET NOCOUNT ON
    INSERT INTO RequestsHistory (IPAddress, LibraryID, Request, Response, Notes, CreateTime)
    VALUES (@IPAddress, @LibraryID, @Request, @Response, @Notes, GETDATE())
END
GO
CREATE PROCEDURE SaveUserSessionData
    @AccessTime datetime,
    @ExpiresTime datetime,
    @IPAddress varchar(20) = NULL,
    @SessionID varchar(50) = NULL,
    @UserID int,
    @GroupID int,
    @TypeID int,
    @Status int,
    @UserData nvarchar(max) = NULL,
    @ReturnID varchar(50) OUTPUT
AS
BEGIN
    SET NOCOUNT ON
    IF @SessionID IS NULL OR @SessionID = ''
        SET @SessionID = CONVERT(varchar(50), NEWID())
    IF EXISTS (SELECT RecordID FROM UserSessionData WHERE SessionID = @SessionID)
        UPDATE UserSessionData SET IPAddress = @IPAddress, UserID = @UserID, GroupID = @GroupID, TypeID = @TypeID,
            Status = @Status, AccessTime = @AccessTime, ExpiresTime = @ExpiresTime, UserData = @UserData
        WHERE SessionID = @SessionID
    ELSE
        INSERT INTO UserSessionData (SessionID, IPAddress, UserID, GroupID, TypeID, Status, AccessTime, ExpiresTime, UserData)
        VALUES (@SessionID, @IPAddress, @UserID, @GroupID, @TypeID, @Status, @AccessTime, @ExpiresTime, @UserData)
    SET @ReturnID = @SessionID
END
GO
CREATE PROCEDURE Saveimages
    @imageid int,
    @GroupID int,
    @type int,
    @Ext varchar(5) = NULL,
    @ImageKey varchar(40) = NULL,
    @ImageTitle nvarchar(80) = NULL,
    @ImageData varbinary(max) = NULL,
    @ReturnValue int OUTPUT
AS
BEGIN
    SET NOCOUNT ON
    SET @ReturnValue = 0
    IF @ImageKey IS NOT NULL AND @ImageKey <> ''
        SELECT @ReturnValue = RecordID FROM images WHERE ImageKey = @ImageKey AND GroupID = @GroupID
    ELSE IF @imageid > 0
        SELECT @ReturnValue = RecordID FROM images WHERE imageid = @imageid AND type = @type AND GroupID = @GroupID
    IF @ReturnValue > 0
        UPDATE images SET Ext = @Ext, ImageTitle = @ImageTitle, Bitmap = @ImageData, CreateTime = GETDATE()
        WHERE RecordID = @ReturnValue
    ELSE
    BEGIN
        INSERT INTO images (GroupID, type, imageid, ImageKey, Ext, ImageTitle, Bitmap, CreateTime)
        VALUES (@GroupID, @type, @imageid, @ImageKey, @Ext, @ImageTitle, @ImageData, GETDATE())
        SET @ReturnValue = SCOPE_IDENTITY()
    END
END
GO

USE Financial
GO
CREATE TABLE BackupData (
    RecordID int IDENTITY(1,1) NOT NULL,
    DataType nvarchar(50) NOT NULL,
    GroupID int NOT NULL,
    BackupData varbinary(max) NULL
)
GO
CREATE PROCEDURE SaveBackupData
    @DataType nvarchar(50),
    @GroupID int,
    @BackupData varbinary(max) = NULL
AS
BEGIN
    SET NOCOUNT ON
    IF EXISTS (SELECT RecordID FROM BackupData WHERE DataType = @DataType AND GroupID = @GroupID)
        UPDATE BackupData SET BackupData = @BackupData WHERE DataType = @DataType AND GroupID = @GroupID
    ELSE
        INSERT INTO BackupData (DataType, GroupID, BackupData) VALUES (@DataType, @GroupID, @BackupData)
END
GO

USE SQLUpdateLogs
GO
CREATE TABLE UpdateLogs (
    RecordID int IDENTITY(1,1) NOT NULL,
    LibraryID int NULL,
    IPAddress varchar(20) NULL,
    TableName varchar(20) NULL,
    CreateTime datetime NULL,
    RecID int NULL,
    Info nvarchar(max) NULL
)
GO
CREATE PROCEDURE LogsInsert
    @LibraryID int,
    @IPAddress varchar(20),
    @TableName varchar(20),
    @CreateTime datetime,
    @RecID int,
    @Info nvarchar(max)
AS
BEGIN
    SET NOCOUNT ON
    INSERT INTO UpdateLogs (LibraryID, IPAddress, TableName, CreateTime, RecID, Info)
    VALUES (@LibraryID, @IPAddress, @TableName, @CreateTime, @RecID, @Info)
END
GO

USE Projects
GO
CREATE TABLE IPDB (
    RecordID int IDENTITY(1,1) NOT NULL,
    IPAddress varchar(50) NOT NULL,
    AccessCtrl int NULL,
    createtime datetime NULL,
    Denied int NOT NULL DEFAULT (0),
    LastAccess datetime NULL,
    UserName nvarchar(100) NULL,
    updateable int NULL
)
GO

-- sign-ups and quizzes
-- DocumentsObject: sign-ups (JoinIt, 身份证报名 for new-student sign-ups by ID card), likes (LikeIt);
-- QuizInfo / QuizProfile / QuizTemplate: quiz books, their questions, each answer, the result per user and its history.
USE WebSrv
GO
CREATE TABLE JoinIt (
    RecordID int IDENTITY(1,1) NOT NULL,
    LibraryID int NOT NULL,
    UserID int NULL,
    DocId int NOT NULL,
    Type int NOT NULL DEFAULT (0),
    Campus int NULL,
    RefNo int NULL,
    ID nvarchar(50) NULL,
    FullName nvarchar(100) NULL,
    Mobile nvarchar(50) NULL,
    XMLData nvarchar(max) NULL,
    Status int NOT NULL DEFAULT (0),
    DataSource int NULL,
    Canceled int NOT NULL DEFAULT (0),
    Comment nvarchar(400) NULL,
    SignIn datetime NULL,
    CreatedTime datetime NULL DEFAULT (getdate())
)
GO
CREATE TABLE 身份证报名 (
    RecordID int IDENTITY(1,1) NOT NULL,
    LibraryID int NOT NULL,
    UserID int NULL,
    DocId int NOT NULL,
    Type int NOT NULL DEFAULT (0),
    Campus int NULL,
    RefNo int NULL,
    ID nvarchar(50) NULL,
    FullName nvarchar(100) NULL,
    Mobile nvarchar(50) NULL,
    XMLData nvarchar(max) NULL,
    Status int NOT NULL DEFAULT (0),
    DataSource int NULL,
    Deleted int NOT NULL DEFAULT (0),
    CreatedTime datetime NULL DEFAULT (getdate())
)
GO
CREATE TABLE LikeIt (
    RecordID int IDENTITY(1,1) NOT NULL,
    LibraryID int NOT NULL,
    UserID int NOT NULL,
    DocId int NOT NULL,
    Type int NOT NULL DEFAULT (0),
    CreatedTime datetime NULL DEFAULT (getdate())
)
GO
CREATE TABLE QuizBooks (
    RecordID int IDENTITY(1,1) NOT NULL,
    BibId int NOT NULL DEFAULT (0),
    DocObjectId int NULL,
    Title nvarchar(400) NULL,
    Author nvarchar(200) NULL,
    Publisher nvarchar(200) NULL,
    Subject nvarchar(400) NULL,
    Description nvarchar(max) NULL,
    WordCount int NULL,
    Status int NOT NULL DEFAULT (0),
    Type nvarchar(50) NULL,
    Source nvarchar(100) NULL,
    Category nvarchar(100) NULL,
    DataType int NULL,
    WeChatUserID int NULL,
    NumberOfQuestion int NULL,
    Required int NULL,
    MaximumDaily int NULL,
    OpenOnPassed bit NOT NULL DEFAULT (0),
    OpenToPublic bit NOT NULL DEFAULT (0),
    StartTime datetime NULL,
    EndTime datetime NULL,
    CreateTime datetime NULL DEFAULT (getdate())
)
GO
CREATE TABLE QuizTemplates (
    RecordID int IDENTITY(1,1) NOT NULL,
    QuizSubjectID int NOT NULL,
    BibID int NOT NULL DEFAULT (0),
    ParentID int NOT NULL DEFAULT (0),
    SortKey int NOT NULL DEFAULT (0),
    AnswerType int NOT NULL DEFAULT (0),
    Answer int NOT NULL DEFAULT (-1),
    Subject nvarchar(400) NULL,
    Questions nvarchar(max) NULL,
    Status int NOT NULL DEFAULT (0),
    SubmitedBy int NULL,
    CreateTime datetime NULL DEFAULT (getdate())
)
GO
CREATE TABLE QuizRecords (
    RecordID int IDENTITY(1,1) NOT NULL,
    UserID int NOT NULL,
    QuizId int NOT NULL,
    BibID int NOT NULL,
    QuizSubjectID int NOT NULL,
    TemplateID int NOT NULL,
    Answer int NULL,
    Keyin nvarchar(400) NULL,
    TimeSpan int NULL,
    Correct bit NOT NULL DEFAULT (0),
    QuizTime datetime NULL
)
GO
CREATE TABLE QuizResults (
    RecordID int IDENTITY(1,1) NOT NULL,
    UserID int NOT NULL,
    QuizId int NOT NULL,
    QuizSubjectID int NOT NULL,
    BibID int NOT NULL,
    Passed int NOT NULL DEFAULT (0),
    TimeSpan int NULL,
    QuizTime datetime NULL
)
GO
CREATE TABLE QuizHistory (
    RecordID int IDENTITY(1,1) NOT NULL,
    UserID int NOT NULL,
    QuizId int NOT NULL,
    QuizSubjectID int NOT NULL,
    BibID int NOT NULL,
    Passed int NOT NULL DEFAULT (0),
    TimeSpan int NULL,
    QuizTime datetime NULL
)
GO

-- caches, outside services and performance history
-- SystemData: the template cache (ActiveUserList.BuildSystemTemplateCache); Provinces and 市县表: ProvinceInfoCache;
-- WeChatReferring, WeChatRequests, WeChatNotifyHistory: WechatUser and ConnectWeChatService; SMSNotifyHistory: SendEsms
-- (on the log database); 商品信息库: MerchandiseResponse.SearchMerchandiseRecord; CreatePerformanceHistory: RuntimeInfoWriter.
USE WebSrv
GO
CREATE TABLE SystemData (
    RecordID int IDENTITY(1,1) NOT NULL,
    LibraryID int NOT NULL,
    DataType int NOT NULL,
    DataName nvarchar(200) NULL
)
GO
CREATE TABLE Provinces (
    RecordID int IDENTITY(1,1) NOT NULL,
    Province nvarchar(50) NULL
)
GO
CREATE TABLE 市县表 (
    RecordID int IDENTITY(1,1) NOT NULL,
    省 int NOT NULL,
    市县 nvarchar(50) NULL
)
GO
CREATE TABLE WeChatReferring (
    RecordID int IDENTITY(1,1) NOT NULL,
    OpenID varchar(60) NOT NULL,
    Domain nvarchar(50) NULL,
    DataCenter int NULL,
    LibraryID int NULL,
    UserID int NULL,
    StaticUserID int NULL,
    NickName nvarchar(100) NULL,
    Sex int NULL,
    Province nvarchar(50) NULL,
    City nvarchar(50) NULL,
    HeadimgUrl nvarchar(400) NULL,
    WordCount int NULL,
    BookCount int NULL,
    Ranking int NULL,
    SubscribeTime datetime NULL,
    CreateTime datetime NULL DEFAULT (getdate())
)
GO
CREATE TABLE WeChatRequests (
    RecordID int IDENTITY(1,1) NOT NULL,
    OpenID varchar(60) NULL,
    NickName nvarchar(100) NULL,
    WechatUserID int NULL,
    LibraryID int NULL,
    UserID int NULL,
    Message nvarchar(max) NULL
)
GO
CREATE TABLE WeChatNotifyHistory (
    RecordID int IDENTITY(1,1) NOT NULL,
    LibraryID int NULL,
    OpenID varchar(60) NULL,
    templateId varchar(100) NULL,
    Subject nvarchar(200) NULL,
    UserID int NULL,
    Contents nvarchar(max) NULL,
    Result nvarchar(max) NULL
)
GO
CREATE TABLE SMSNotifyHistory (
    RecordID int IDENTITY(1,1) NOT NULL,
    LibraryID int NULL,
    Phone varchar(50) NULL,
    Subject nvarchar(200) NULL,
    UserID int NULL,
    CirculationID int NULL,
    Contents nvarchar(500) NULL,
    Result nvarchar(max) NULL
)
GO
CREATE TABLE 商品信息库 (
    RecordID int IDENTITY(1,1) NOT NULL,
    商品条码 varchar(20) NOT NULL,
    商品名称 nvarchar(200) NULL,
    生产商 nvarchar(200) NULL,
    规格型号 nvarchar(100) NULL,
    商品定价 decimal(10,2) NULL,
    产地 nvarchar(100) NULL,
    品牌 nvarchar(100) NULL,
    生产商地址 nvarchar(400) NULL,
    备注 nvarchar(max) NULL
)
GO
CREATE TABLE PerformanceHistory (
    RecordID int IDENTITY(1,1) NOT NULL,
    LibraryID int NULL,
    Name nvarchar(100) NULL,
    StartTime datetime NULL,
    StoredProcedure int NULL,
    ProcessCnt int NULL,
    Notes nvarchar(200) NULL
)
GO
CREATE PROCEDURE CreatePerformanceHistory
    @LibraryID int,
    @Name nvarchar(100),
    @StartTime datetime,
    @StoredProcedure int,
    @ProcessCnt int,
    @Notes nvarchar(200)
AS
BEGIN
    SET NOCOUNT ON
    INSERT INTO PerformanceHistory (LibraryID, Name, StartTime, StoredProcedure, ProcessCnt, Notes)
    VALUES (@LibraryID, @Name, @StartTime, @StoredProcedure, @ProcessCnt, @Notes)
END
GO
