/*
 * Defines the numeric codes the rest of the system uses in place of literals: record and document
 * kinds, page areas, form and submit identifiers, property slots, match and SQL comparison
 * operators, server and service roles, print and output modes, rendering stages and a registry
 * access mask. Nothing here runs, and the meaning lies only in the values that other code compares
 * and casts. Changing a number therefore changes which code it matches. Several enums give one
 * value two names, and a few end with a member that counts the ones before it.
 */
using System.Web;
using System.Data.OleDb;

namespace MelraBex
{
    /// <summary>
    /// Numbered like System.DayOfWeek, Sunday 0 through Saturday 6, so casting between the two
    /// keeps the day: (DAYOFWEEK)DateTime.Now.DayOfWeek names the same weekday.
    /// </summary>
    public enum DAYOFWEEK
    {
        SUNDAY = 0,
        MONDAY = 1,
        TUESDAY = 2,
        WEDNESDAY = 3,
        THURSDAY = 4,
        FRIDAY = 5,
        SATURDAY = 6,
    }
    /// <summary>
    /// NULL = 0 is also what default(DOCTYPE) and an unassigned field hold. The source groups
    /// members by range, but declaration order does not follow the numbers. Enum.GetValues returns
    /// them sorted by value, so UNKNOWN = 99999 comes after PORTALROWS = 99996 even though it is
    /// declared before it.
    /// </summary>
    public enum DOCTYPE
    {
        NULL = 0,
        PATRON = 1,
        MATERIAL = 2,
        COLLECTION = 3,
        BOOK = 4,
        COMPONENT = 5,
        PERIODICAL = 6,
        PICTURE = 7,
        MAP = 8,
        THESIS = 9,
        COMPINDEX = 10,
        COLLECTIONINDEX = 11,
        /// <summary>
        /// Numbering jumps from 11 to 50 here, and 57 is unused between IMAGE and TEXT. Casting 12
        /// or 57 yields an unnamed DOCTYPE for which Enum.IsDefined returns false.
        /// </summary>
        COMPARTICLE = 50,
        MARCRECORD = 51,
        AUDIO = 52,
        VIDEO = 53,
        MUSIC = 54,
        MOVIE = 55,
        IMAGE = 56,
        TEXT = 58,
        GAME = 59,

        SERIAL = 60,
        SERIALINDEX = 61,
        PERIODICALINDEX = 62,
        SERIALITEM = 63,
        SERIALARTICLE = 64,
        REGULATED = 65,
        REGULATEDINDEX = 66,

        ORIGINALORDER = 70,
        ORIGINALORDERDETAIL = 71,
        IMPORTORDER = 72,
        IMPORTORDERDETAIL = 73,

        DATAFILE = 100,
        RESEARCH = 101,

        SEATINGRECORD = 102,
        CAMERACAPTURED = 103,
        PARLIAMENTMEETING = 104,
        CONTRACT = 105,

        CIRCULATIONSERVICE = 200,
        PURCHASINGSERVICE = 201,
        ACQUISITIONSERVICE = 202,
        SERIALSERVICE = 203,
        INVENTORYSERVICE = 204,
        BINDINGSERVICE = 205,
        CATALOGINGSERVICE = 206,
        WORKFLOW = 207,

        METADATA = 300,
        SLIDE = 301,
        TABLE = 302,
        E_RESOURCE = 303,
        FORM = 304,
        DRAWING = 305,
        PORTFOLIO = 306,
        QUESTIONINDEX = 307,
        QUESTION = 308,
        TEXTBOOK = 309,
        COURSEWARE = 310,
        WEBCOURSE = 311,
        CHILDRENZONE = 312,
        ETEXTBOOK = 313,

        LOCATION = 400,
        CATEGORY = 401,

        FINANCIAL = 500,

        COMPLAINTS = 900,
        SUGGESTIONS = 901,
        PROBLEM = 902,
        NFC = 903,
        INCIDENT = 904,
        EQUIPMENT = 905,
        CALENDER = 906,
        CALENDERINDEX = 907,
        EQUIPMENTINDEX = 908,
        MERCHANDISE = 909,
        MERCHANDISEINDEX = 910,
        JOB = 911,
        REPORT = 912,

        BOOKINVENTORY = 1001,
        FILEATTACHMENT = 1002,
        DEVICEIOREPORT = 1003,
        /// <summary>
        /// SUARTIFACT has the same value, 1003, as DEVICEIOREPORT, so the two are equal at runtime.
        /// A switch cannot list both as cases, and ToString on 1003 may print either name.
        /// </summary>
        SUARTIFACT = 1003,
        SUMETADATA = 1004,
        IMPORTFROM = 1005,
        EXPORTTAO = 1006,

        CSLNOPEN = 1096,
        MEMBERINFO = 1097,
        PROJECTINFO = 1098,
        USERINFO = 1099,
        GUESTINFO = 1100,
        USERAPPLY = 1101,
        VOLUNTEERINFO = 1102,
        KEN_QUESTION = 1103,
        USERORGANIZATION = 1104,
        DEPENDENTINFO = 1105,
        REPORTWIZARD = 1110,
        RELATEDPERSON = 1111,
        ADJUSTDATA = 1120,
        USERDEFINED = 1200,
        USERDEFINED2 = 1201,
        USERDEFINED3 = 1202,
        USERDEFINED4 = 1203,
        USERDEFINED5 = 1204,
        USERDEFINED6 = 1205,
        USERDEFINED7 = 1206,
        USERDEFINED8 = 1207,
        USERDEFINED9 = 1208,
        URI = 1220,
        ORGANIZATION = 1240,
        DEVICE = 1300,

        RECOGNITION_DEVICE = 1301,
        STORAGE_DEVICE = 1302,
        STORAGE_DEVICE30 = 1303,
        DEVICEIO_LOG = 1399,

        CSLNSMS = 6000,
        NOTIFY = 6001,

        FLOW = 6100,
        STEP = 6101,
        SQUENCE = 6102,

        SCRIPT = 6400,
        VSCRIPT = 6401,
        DEPLOY = 6500,

        PICTURENOTIFY = 6700,
        DVDEVICE = 6701,
        DVCHANNEL = 6702,
        DVENCODER = 6703,
        DVENCODEREX = 6710,
        VOLUNINFOINDEX = 6711,
        VOLUNINFO = 6712,
        VOLUNTEERDUTYINDEX = 6713,
        VOLUNTEERDUTY = 6714,
        NEWSPAPERNOTIFY = 6720,
        ACTIVITYNOTIFY = 6730,
        INTERNALINFO = 6740,

        MUSICNOTIFY = 6780,
        METADATAMUSIC = 6781,
        SEATMODELTYPE = 6800,
        ACTIVITY = 6810,
        ACTIVITYROOM = 6820,
        VOLUNTEERAPPLY = 6830,
        ACTIVITYCHECKIN = 6840,
        SEATAGENDA = 6850,
        PATRONDONATION = 6860,
        READINGTASK = 6870,

        /// <summary>
        /// READALOUD (6800), PROGRAMMESS (6810) and SEATTYPE (6820) repeat the values of
        /// SEATMODELTYPE, ACTIVITY and ACTIVITYROOM above, so each pair compares equal and the pair
        /// cannot be told apart once reduced to a number. READALOUD_RESULT at 6801 is the only one
        /// of these that is unique.
        /// </summary>
        READALOUD = 6800,
        READALOUD_RESULT = 6801,
        PROGRAMMESS = 6810,
        SEATTYPE = 6820,
        FILEATTACHMENTCLASS = 6900,
        SUARTIFACTCLASS = 6901,
        SUARTIFACTINDEX = 6902,

        APPLICATION = 7001,
        DATALOGS = 7002,
        PROJECT = 7003,
        PROJECTPHASE = 7004,
        PROJECTRELATED = 7005,
        PROJECTTASKLIST = 7006,
        PROJECTTASK = 7007,
        PROJECTLIST = 7008,

        CORPORATION = 7010,
        CLASSROOM = 7011,
        BIGCLASS = 7012,
        SUBJECT = 7013,
        SCHOOLTERM = 7014,
        COURSE = 7015,
        COURSESCHEDULE = 7016,
        COURSEINDEX = 7017,
        STUDENTINDEX = 7018,
        TEACHERINDEX = 7019,
        CLASSCALLSHEET = 7020,
        STUDENT = 7021,
        TEACHER = 7022,
        RESEARCH_PROJECT = 7023,
        PARTICIPATION = 7024,
        STUATTENDANCE = 7025,
        MOODRECORDS = 7026,
        TERMENROLLMENT = 7027,
        DAILYSCHEDULE = 7028,
        ADMSTAFF = 7029,
        CLASSTIME = 7030,
        RESEARCH_PROJECT_INDEX = 7031,
        STAFFPRESENCE = 7032,
        COURSEDOINGS = 7033,
        COLLABORATORS = 7034,
        BRANCH = 7035,
        COURSETIME = 7036,
        COMPETITION = 7037,
        PAGESNAPSHOT = 7038,
        ACTIVITYPHOTOS = 7039,
        EXAMINDEX = 7040,
        DEPARTMENT = 7041,
        ACTIVITIES = 7042,
        ACHIEVEMENTS = 7043,
        ACHIEVEMENTSINDEX = 7044,
        EXAM = 7045,
        EXAMRELATED = 7046,

        KNOWLEDGEPOINT = 7050,
        CURRICULUM = 7057,
        GRADE = 7058,
        SECTION = 7059,

        COLLABORATIVE = 7060,
        COLLABORATORY = 7070,

        RESEARCHSUB = 7080,
        RESEARCHSUBINDEX = 7081,
        RESEARCHSUBJECT = 7082,
        RESEARCHSUBJECTINDEX = 7083,
        RESEARCHAREA = 7084,
        RESEARCHREPORT = 7085,
        RESEARCHINDEX = 7086,
        SCHOLAR = 7087,
        RESEARCH_ORG = 7088,

        LEARNINGPROGRAM = 7090,
        INSPECTIONS = 7091,
        INSPECTION = 7092,

        PORTALPAGE = 7100,
        CIUSAGE = 7101,
        SEATUSAGE = 7102,
        ITEMINVENTORY = 7103,

        CSLNSTUDENT = 7104,
        CSLNSTUINDEX = 7105,
        CSLNTEACHER = 7106,
        CSLNTEAINDEX = 7107,
        CSLNCOURSE = 7108,

        MEDALS = 7110,
        CREDIT = 7111,
        /// <summary>
        /// PATRONWRITINGS = 7012 equals BIGCLASS rather than falling in the 711x block around it,
        /// so a test for either name matches both.
        /// </summary>
        PATRONWRITINGS = 7012,

        EVENT = 7120,
        AWARD = 7121,
        AWARDEXV = 7122,
        PATRONAWARDS = 7123,
        POINTSGAINED = 7124,
        POINTSEXPEND = 7125,

        LINKLIST = 7130,
        PORTALMENU = 7131,
        APILIST = 7132,
        SURVEY = 7140,
        CSLNEVENT = 7150,
        SPOTCHECK = 7151,
        VIEWPOINT = 7200,
        PROMANAGEMENT = 7201,
        PROEMPLOYEE = 7202,
        PROREIMBURSEMENT = 7203,
        PRODETAIL = 7204,

        NEWS = 8110,
        CSLNTEMP = 9300,
        KENINTERVIEWER = 9620,
        KENQUERY = 9621,
        PICKUPLIST = 97401,
        USERRIGHTS = 98000,
        LOCALEADDRESS = 98001,
        HTTPLOGS = 98002,
        CLIENTS = 98003,
        LIBRARIES = 98004,
        LOCATION2 = 98005,
        COLLECTIONMETADATA = 98006,
        WORKERS = 98008,
        SYSODSLOGS = 98009,
        SEARCHLOGS = 98010,
        METADATAREGISTRY = 98011,
        PATRONPLATFORM = 98012,
        PORTALWEBSITE = 98013,
        WORKSHEET = 98014,
        SMSSERVICECONFIG = 98020,
        SMSTEMPLATE = 98021,
        SMSDETAILS = 98022,
        SMSBULK = 98023,
        SMSREPORT = 98024,
        SMSREPORTPERIOD = 98025,
        SMSSIGNS = 98026,
        OPERATORTYPE = 98027,
        OPERATORNOTIFY = 98028,
        QUERYLOGS = 98040,
        OPENLOGS = 98041,
        QUERYTEMPLATE = 98042,
        SUMMARYFORM = 98043,
        COMMENTSPCAE = 98050,
        COMMENTARTICLE = 98051,
        COMMENTARY = 98052,
        VALUEREQUEST = 98060,
        VALUELABEL = 98061,
        VALUEENTER = 98062,
        VALUEFUNC = 98063,
        REPLYITEM = 98070,
        REPLYTYPE = 98071,
        REPLYDONE = 98072,
        SHORTANSWER = 98073,
        WEBTEXTBOOKS = 98080,
        WEBPAGES = 98081,
        ASSESSMENTS = 98082,
        SELFANSWERS = 98083,
        FAQS = 98090,
        HOWTO = 98091,
        KENSESSION = 98100,
        KNOWLEDGEBASE = 98101,
        DATALOG = 98102,
        ORDERSMGMT = 98107,
        ORDERSDETAILS = 98108,
        NOTEPAD = 98130,
        WEICHAT = 98150,
        BBSCONFERENCE = 99000,
        SMSCENTER = 99001,
        TAO31 = 99002,
        LTC = 99003,
        WORLDAPPS = 99004,
        CSLNCLIENT = 99005,
        PERSONSEATING = 99006,
        READINGPLAN = 99007,
        PATRONDEVICE = 99008,
        PATRONDEVINDEX = 99009,
        DATASTATISTICS = 99010,
        CLIENTLOGS = 99011,
        LOGDECODE = 99012,
        REPORTFORMAT = 99013,
        ERRORLOGS = 99014,
        RFIDWORK = 99015,
        STATISTICSPLAN = 99016,
        STATIPLAN = 99017,
        STATISTICS = 99018,
        QUICKTST = 99030,
        COVERDESIGN = 99050,
        LIST = 99060,
        VIRTUALSERVICECFG = 99110,
        UTILITY = 99199,
        /// <summary>
        /// Identifiers in other scripts are ordinary C# names: Enum.Parse and ToString use them
        /// exactly as spelled, so renaming one changes any text form that is parsed back into this
        /// enum.
        /// </summary>
        环境类三级指标데이터 = 99101,
        能耗类三级指标데이터 = 99102,
        校园资源类三级指标데이터 = 99103,
        馆舍空间类数据 = 99104,
        图书馆电能数据 = 99105,
        能耗类二级指标汇总 = 99106,
        图书馆设备能耗数据 = 99107,
        环境类指标统计数据 = 99108,
        物联网指标数据 = 99109,
        典藏类三级指标数据 = 99201,
        文化类三级指标数据 = 99202,
        文化类三级指标统计 = 99203,
        采购类三级指标数据 = 99204,
        咨询类三级指标数据 = 99205,
        /// <summary>
        /// Declared last in its group but numbered 99200, below the 99201 to 99205 members above
        /// it, so sorted listings place it first.
        /// </summary>
        数据指标一级数据 = 99200,

        S环境类三级指标데이터 = 99301,
        S能耗类三级指标데이터 = 99302,
        S校园资源类三级指标데이터 = 99303,
        S馆舍空间类数据 = 99304,
        S图书馆电能数据 = 99305,
        S图书馆设备能耗数据 = 99307,
        S环境类指标统计数据 = 99308,
        S技术资源指标数据 = 99401,
        S典藏与文献资源指标数据 = 99402,
        S文献其他指标数据 = 99403,
        S数据库类三级指标数据 = 99404,
        /// <summary>
        /// 99309 belongs to the 993xx run even though it is declared after the 994xx members; only
        /// the number matters, not the position.
        /// </summary>
        S物联网指标数据 = 99309,
        L典藏类三级指标数据 = 99501,
        L文化类三级指标数据 = 99502,
        L文化类三级指标统计 = 99503,
        L采购类三级指标数据 = 99504,
        L咨询类三级指标数据 = 99505,
        T技术资源指标数据 = 99601,
        T典藏与文献资源指标数据 = 99602,
        T文献其他指标数据 = 99603,
        T数据库类三级指标数据 = 99604,
        F服务绩效类三级指标数据 = 99701,
        F设备值班类三级指标数据 = 99702,
        F人员与经费 = 99703,

        /// <summary>
        /// UNKNOWN = 99999 is the largest DOCTYPE value. PORTALROWS, PORTALPIECE, PIECECONTENT and
        /// the 998xx members are declared after it but sort before it.
        /// </summary>
        HYPERLINK = 99900,
        USERNOTIFY = 99910,
        USERBROWSING = 99911,
        USERBUTTONS = 99912,
        PICLIST = 99930,
        CELLPHONECHECKING = 99940,
        ALERTNOTIFY = 99980,
        CHAT = 99990,
        UNKNOWN = 99999,

        PORTALROWS = 99996,
        PORTALPIECE = 99997,
        PIECECONTENT = 99998,

        ARITCALLABRARY = 99800,
        ARITCAL = 99801,
        ARITCASET = 99802,
        ARITCAL2 = 99803,
        FOLDER = 99811,

        网站文献 = 8201,
        活动预告 = 8202,
        本馆活动 = 8203,
        志愿者活动 = 8204,
        志愿者招募 = 8205,
        功能传阅 = 8206,
        网站留言 = 8207,
        活动历史 = 8208,
        本馆活动全部 = 8209,
        文章目录 = 8210,
        微信待办事宜 = 8211,
        布告 = 8212,
        健康咨询 = 8213,
        书目数据 = 8214,
        INDEX = 8215,
        /// <summary>
        /// 新生报名 is the DocType its sign-up queries name (DocumentsObject.取新生报名), and 未知 is another name for UNKNOWN.
        /// </summary>
        新生报名 = 5100,
        未知 = UNKNOWN,
    }
    /// <summary>
    /// Box codes run 0 to 10 for the first group and 50 to 76 for the second, with 11 to 49
    /// unnamed. GENERAL = 0 is the default.
    /// </summary>
    public enum DOCUMENTBOX
    {
        GENERAL = 0,
        BOOKINVENTORY = 1,
        VALUEBOXES = 2,
        VALUEFORMS = 3,
        CARDBOXES = 4,
        VALUESLIDERS = 5,
        INPUTDIALOG = 6,
        FLIPDIALOG = 7,
        VALUELABELS = 8,
        PICTURERENT = 9,
        QUERYBOXES = 10,
        CARDBOXMENU = 50,
        CONFIRMFORM = 51,
        INVENTORYFORM = 52,
        RECEIPTFORM = 53,
        BOOKINGFORM = 54,
        ILLINOISFORM = 55,
        BOOKREPAIR = 56,
        ILLFORM = 57,
        PROBLEMFORM = 58,
        SERVICESFORM = 59,
        REFERENCE = 60,
        REGISTERFORM = 61,
        PATRONREGISTER = 62,
        PATRONCONFIRM = 63,
        DISCARDFORM = 64,
        PROMISEFORM = 65,
        MESSAGEFORM = 66,
        PATRONLOANFORM = 67,
        FINANCIALFORM = 68,
        ACCESSFORM = 69,
        SERIALRECEIPT = 70,
        REGULATEDFORM = 71,
        PROCESSING = 72,
        PURCHASING = 73,
        ACQUISITION = 74,
        INVENTORYUPDATED = 75,
        INVENTORYBROWSING = 76,
    }
    /// <summary>
    /// Numbered 0 to 4 with FINE_NO at 0, so an uninitialised option reads as FINE_NO.
    /// </summary>
    public enum FINEOPTIOIN
    {
        FINE_NO = 0,
        FINE_ALLOWED = 1,
        FINE_NOTIME = 2,
        FINE_ORR_NOTIME = 3,
        FINE_ALWAYS = 4
    }
    /// <summary>
    /// default(FORMID) is the member with value 0, while NONE is -1, so a field left unset does not
    /// equal NONE and code must test for -1 explicitly. The numbers are sparse and unordered; for
    /// example, ID_50 is declared after JOB_LOST = 61.
    /// </summary>
    public enum FORMID
    {
        通用 = 0,
        ID_1 = 1,
        ID_2 = 2,
        ID_3 = 3,
        ID_4 = 4,
        ID_5 = 5,
        ID_6 = 6,
        ID_7 = 7,
        ID_8 = 8,
        ID_10 = 10,
        ID_11 = 11,
        /// <summary>
        /// INVOICEEDITOR reuses 11 from ID_11, so the two compare equal and ToString on 11 may
        /// print either name.
        /// </summary>
        INVOICEEDITOR = 11,
        EDIT_MEMBER = 12,
        EDIT_SEQUENCE = 13,
        PICKCAMPUS = 14,
        DATAPICKER = 15,
        QUESTION = 16,
        TEMPLATE = 17,
        ID_20 = 20,
        EDIT_COMMONDATA = 21,
        SELECTDATE = 22,
        ID_30 = 30,
        JOB_REPLACE = 60,
        JOB_LOST = 61, 
        ID_50 = 50,
        ID_51 = 51,
        NAVIGATOR = 85,
        /// <summary>
        /// Declaration order here is 85, 84, 90, 86, so the values, not the positions, decide
        /// identity.
        /// </summary>
        SETSORTKEY = 84,
        ID_90 = 90,
        USERRIGHTS = 86,
        BOOKSEARCH = 87,
        DATAENTER = 88,
        INPUTDIALOG = 89,
        快速登录 = 219,
        选择县市 = 221,
        SETTING = 100,
        通用查询 = 101,

        报销审核=1096,
        报销记录=1097,
        报销明细=1098,
        产品登记=1099,

        PORTALSEARCH = 1180,
        当前内容检索 = 1181,
        /// <summary>
        /// These members take 300, 302, 301 and 304 out of order, with 900 below; none of them
        /// collides with the 1xxxx codes.
        /// </summary>
        用户登录 = 300,
        密码确认 = 302,
        查询机检索 = 301,
        查询机新书查询 = 304,
        查询机测验 = 900,
        预约借书 = 130,
        馆藏查询 = 90,
        馆藏分类查询 = 91,
        专题文献检索 = 92,
        COMMENTARY = 1800,
        WECHAT_CHECKIN = 2000,
        CONFIRM_FINISHED=8010,
        MARC简单编辑 = 10101,
        MARC高级编辑 = 10102,
        MARC编辑VB = 10103,
        MARC编辑JS = 10104,
        索书号=10110,
        HOLDING=10111,
        总括登记=10121,
        DISCUSSINGPOST=13001,
        DISCUSSINGREPLY=13002,
        书店设置=10301,
        图书馆设置=10302,
        职能部门设置=10303,
        新书查询 = 15501,
        综合查询 = 15502,
        定向查询 = 15503,
        高级查询 = 15504,
        分类查询 = 15505,
        分面查询 = 15506,
        分类选择 = 15510,
        LIBRARYPROFILE=11000,
        USERPROFILE=11020,
        VOLUNTEER=11021,
        ADJUSTDATA=11022,
        REPORTWIZARD=11023,
        新生注册 = 12001,
        新生报名 = 12002,
        自助注册 = 12003,
        在线报名 = 12004,
        DEPARTMENT=11030,
        DEPARTMENTLIST=11031,
        资产查询=12000,
        商品信息编辑=12010,
        资产信息编辑=12020,
        设置可预约时段=12030,
        设置可预约数 = 12031,
        场馆预约记录 = 12032,
        选择场馆 = 12033,
        选择图书馆 = 12034,
        选择部门 = 12035,

        请假记录 = 12301,
        用章申请 = 12302,
        报修申请 = 12303,
        代课登记 = 12304,
        代接报备 = 12306,

        文件传阅=12401,

        每日食谱=14001,
        课程设置=14002,
        相关教师=14500,
        晨检数据查询=15001,
        教师考勤查询=15002,
        学生考勤查询=15003,
        班级考勤查询=15004,
        通讯录查询=15005,
        学生健康查询=15010,
        考勤统计=15030,
        健康申报=15031,

        班级资源查询=15101,
        档案目录查询=15102,
        个人空间查询=15103,
        微能力查询=15104,
        教学研究查询=15105,
        家教知识查询=15110,
        课程表查询=15111,
        活动剪影查询=15112,
        阅读学习留言=15113,

        PATRONDOWNLOAD = 30101,
        IPARDEDIT = 30102,
        SIMPLEINPUT = 30103,
        /// <summary>
        /// SimpleInput repeats 30103 from SIMPLEINPUT and differs only in case, which C# allows.
        /// Enum.Parse with ignoreCase set returns 30103 for either spelling.
        /// </summary>
        SimpleInput = 30103,
        公共馆数据上报 = 30104,

        积分设定 = 30201,
        联合目录 = 30202,
        活动报名=4001,
        志愿者管理=4101,
        志愿者招募报名=4102,
        阅读签到=4103,
        本馆特征 = 1001,
        管理单位 = 1002,
        系统设置 = 1003,
        高级设置 = 1004,
        文献种类 = 1005,
        数据特征 = 1006,
        开通功能 = 1007,
        产品详情 = 1008,
        开票信息 = 1009,
        付款记录 = 1010,
        产品明细 = 1020,
        资产归还查询=2050,
        DailyHour = 1090,
        NONE = -1
    }
    /// <summary>
    /// Values are grouped as 0-5, 8-11, 50 and 90-96, with __DBNULL at 99 and __DELETE at 999
    /// outside every group. default(FormDataType) is __STRING.
    /// </summary>
    public enum FormDataType
    {
        __STRING = 0,
        __INT = 1,
        __BOOL = 2,
        __DATE = 3,
        __DATETIME = 4,
        __MONEY = 5,
        __CTRL1 = 8,
        __CTRL = 9,
        __XML = 10,
        __CODE = 11,
        __EXP = 50,
        __OBJECT = 90,
        __CONTAINER = 91,
        __FORMDATA = 92,
        __LIST = 93,
        __BYTES = 94,
        __ARRAY = 95,
        __JOSNOBJECT = 96,
        __DBNULL = 99,
        __DELETE = 999
    }
    /// <summary>
    /// Numbered 0 to 44 without gaps, and END = 45 is one past the last, so END equals the number
    /// of areas. For example, new string[(int)HTMLHOLDER.END] has slots 0..44, one per area. A new
    /// area must take 45, and END must move to 46, to keep this.
    /// </summary>
    public enum HTMLHOLDER
    {
        MAINCONTENT = 0,
        POPUPLAYER = 1,
        SUBCONTENT = 2,
        ISYSTEMOBJECT = 3,
        MAINPANEL = 4,
        AJAXPANEL = 5,
        NOTIFYPANEL = 6,
        AJAXERRORNOTIFY = 7,
        AJAXCONTENT = 8,
        ONSCREENDIV = 9,
        INPUTDIALOG = 10,
        DIALOGNOTIFY = 11,
        DIALOGCONTENT = 12,
        DIALOGTITLE = 13,
        POPUPDATAENTER = 14,
        DATAENTERTITLE = 15,
        DATAENTERNOTIFY = 16,
        DATAENTERCONTENT = 17,
        POPUPTITLE = 18,
        POPUPNOTIFY = 19,
        POPUPCONTENT = 20,
        BANKIMAGE = 21,
        INVOICEIMAGE = 22,
        FINANCIAL = 23,
        PRINTAREA = 24,
        STOPICON = 25,
        HOLDINGSUBJECTRESULTS = 26,
        DVACTIVITY = 27,
        LEFTCONTENTS = 28,
        RIGHTCONTENTS = 29,
        COMMANDPANEL = 30,
        TOPCONTENT = 31,
        UPSIDECONTENTS = 32,
        DOWNSIDECONTENTS = 33,
        SUBCONTENTLIST = 34,
        BRIEFINFO = 35,
        COMMANDTABS = 36,
        MIDDLECONTENT = 37,
        AJAXSELECTOR = 38,
        INLINEPLAY = 39,
        PLAYWINDOW = 40,
        TRANSLOGS = 41,
        CONTENTTEMPDATA = 42,
        PRINTCONTENTTEMPDATA = 43,
        SHORTCUTMENU = 44,
        END = 45
    }
    /// <summary>
    /// The numbers are sparse: 6, 13-19, 22-28 and others are unused, and AJAXPAGE stands alone at
    /// 999. Casting an arbitrary int can therefore produce an unnamed value.
    /// </summary>
    public enum JAAXPAGE 
    {
        HOME = 0,
        ADMIN = 1,
        SELFSERVICE = 2, // 10寸触屏自助机
        SELFVERTICAL = 3, // 7寸触屏自助机
        TOUCH = 4,
        GATEMONITOR = 5, // 门禁监控机
        WORKSTATION = 7,
        SHELFLABELS = 8,  // 书架标志控制机
        PATRONCHECKIN = 9, // 读者签到
        BIGDATA = 10, //主控机原电视墙界面
        PATRONSELFCHECKIN = 11, //读者签到.触屏机
        WBIGDATA = 12, //开门原界面
        UNATTENDED = 20,  // 值班管理系统
        电子班牌 = 21,
        VIEWER = 29, //看图只读机
        PORTAL = 30, //资源探寻机
        PORTAL2020 = 31, // 2020资源检索
        INDEX2020 = 32, // 2020首页
        CSLNONELOGIN = 48, //学校登录界面
        LOGIN = 50, // 图书馆登录界面
        CSLNHOME = 51, // 学校管理主页
        CLIENTHOME = 52, // 智能手环主页
        CIRCULATION = 70,
        HTMLEDITOR = 71,
        MARCEDITOR = 72,
        WEICHAT = 80,
        IMAGEVIEW = 90,
        OTHERS = 99,
        AJAXPAGE = 999
    }
    /// <summary>
    /// NONE = 0 is the default when no join kind has been assigned.
    /// </summary>
    public enum JOINTYPE
    {
        NONE = 0,
        LEFTJOIN = 1,
        RIGHTJOIN = 2,
        INNERJOIN = 3
    }
    /// <summary>
    /// UNLOCK = 0 is the default state of an unassigned field.
    /// </summary>
    public enum LOCKSTATUS
    {
        UNLOCK = 0,
        LOCK = 1,
        WAITING = 2
    }
    public enum MAINCHART
    {
        NONE = 0,
        ARRIVEDCHART = 1,
        CHECKOUTCHART = 2
    }
    public enum MATCHDATATYPE
    {
        INTEGER = 0,
        DECIMAL = 1,
        DOUBLE = 2,
        TEXT = 3,
        DATETIME = 4
    }
    /// <summary>
    /// Values have gaps at 4, 6-7 and 9-19. LESSorEQUAL shares 25 with LESS, so a comparison
    /// against either matches both. The numbering differs from SQLExpres (GREAT is 23 here but 2
    /// there), so a cast between the two enums changes meaning.
    /// </summary>
    public enum MATCHOPERATES
    {
        PREFIX = 0,
        SUFFIX = 1,
        MIDDLE = 2,
        ABSOLUTE = 3,
        NOTEQUAL = 5,
        RANGE = 8,
        CONTAINS = 20,
        INCLUDE = 21,
        EXCLUDE = 22,
        GREAT = 23,
        GREATorEQUAL = 24,
        LESS = 25,
        LESSorEQUAL = 25,
        EQUAL = 26,
        ISNULL = 27
    }
    public enum MOUDLEVIEWSTYLE
    {
        NORMAL = 0,
        SELECTION = 1,
        POPUPMENU = 2
    }
    /// <summary>
    /// Starts at 1, so default(SERVICECLASS), which is 0, is not a named member, and an unassigned
    /// field matches no case.
    /// </summary>
    public enum SERVICECLASS
    {
        CENTERSYSTEM = 1, // master
        SMALLSYSTEM = 2,  // slave
        LOCALSYSTEM = 3,  // intranet
        SPECIALSYSTEM = 4, // 专用小系统
        CSLNLITE = 5, // csln简洁版
    }
    /// <summary>
    /// With no explicit values, NotSupport is 0 and Error is 5, and NotSupport is the default.
    /// Reordering members renumbers them.
    /// </summary>
    public enum MethodRsult
    {
        NotSupport,
        Continue,
        Stop,
        Abort,
        Warning,
        Error
    }
    /// <summary>
    /// NOTYET and CLOSED are other names for NONE, the start state in which no header is open yet.
    /// </summary>
    public enum OPENCLOSE
    {
        NONE = 0,
        NOTYET = NONE,
        CLOSED = NONE,
        OPEN = 1,
        CLOSE = 2
    }
    /// <summary>
    /// SCREEN = 0 is the default output mode.
    /// </summary>
    public enum OUTPUTMODE
    {
        SCREEN = 0,
        WEBPAGE = SCREEN,
        MODULE = 1,
        PRINTER = 2,
        FILE = 3,
        EMAIL = 4,
        DOWNLOAD = 5
    }
    /// <summary>
    /// Byte-backed tag with 19 codes, 0 to 18, so each fits in a single byte; nullType is 0.
    /// Because it is internal, only this assembly can use it.
    /// </summary>
    internal enum ObjType : byte
    {
        nullType = 0,
        boolType = 1,
        byteType = 2,
        uint16Type = 3,
        uint32Type = 4,
        uint64Type = 5,
        sbyteType = 6,
        int16Type = 7,
        int32Type = 8,
        int64Type = 9,
        charType = 10,
        stringType = 11,
        singleType = 12,
        doubleType = 13,
        decimalType = 14,
        dateTimeType = 15,
        byteArrayType = 16,
        charArrayType = 17,
        otherType = 18
    }
    /// <summary>
    /// Several names share a value: GMS客户管理 and 客户管理 are both 20, 数据管理 and 流通管理 are both 4, and 首页
    /// and 健康管理 are both 40. Each pair compares equal, and ToString may print either name. 档案管理 =
    /// 30 is declared after 31, and 一般类数据 = 45 is declared before 32 to 44.
    /// </summary>
    public enum PAGECATEGORY
    {
        系统管理 = 0,
        系统设置 = 1,
        图书管理 = 2,
        馆藏管理 = 3,
        流通管理 = 4,
        期刊管理 = 5,
        公共类 = 9,
        单位管理 = 10,
        读者管理 = 11,
        押金与罚款 = 12,
        网页管理 = 15,
        统计报表 = 19,
        客户管理 = 20,
        订单管理 = 21,
        书目管理 = 22,
        积分管理 = 24,
        系统工具 = 25,
        模块定义 = 26,
        CSLN书目管理 = 27,
        CSLN客户管理 = 28,
        辅助类 = 29,
        人事财务 = 31,
        档案管理 = 30,
        资产管理 = 39,
        健康管理 = 40,
        GMS客户管理 = 20,
        数据管理 = 4, 

        一般类数据 = 45,
        保护类数据 = 32,
        保密类数据 = 33,
        机密类数据 = 34,
        管理类数据 = 35,
        系统类数据 = 36,
        页面控制类 = 37,
        CSLONE控制类 = 38,
        首页 = 40,
        报表与统计 = 41,
        图书馆管理 = 42,
        联合目录 = 43,
        信息类 = 44            
    }
    /// <summary>
    /// Colour slots run 0 to 30 without gaps, and ARRAYSIZE = 31 is their count, so new
    /// string[(int)PAGECOLOR.ARRAYSIZE] gives one entry per slot. New slots go before ARRAYSIZE,
    /// which then rises by one.
    /// </summary>
    public enum PAGECOLOR
    {
        TITLE = 0,
        TITLEBG = 1,
        SUBTITLE = 2,
        SUBTITLEBG = 3,
        TABLETITLE = 4,
        TABLETITLEBG = 5,
        TABLECONTENT = 6,
        TABLECONTENTBG = 7,
        BRIEFTITLE = 8,
        BRIEFTITLEBG = 9,
        BRIEFCONTENT = 10,
        BRIEFCONTENTBG = 11,
        REFTITLE = 12,
        REFTITLEBG = 13,
        REFCONTENT = 14,
        REFCONTENTBG = 15,
        LISTHEADER = 16,
        LISTHEADERBG = 17,
        LISTCONTENT = 18,
        LISTCONTENTBG = 19,
        MAINMENUBG = 20,
        MAINMENU = 21,
        CHECKOUTIDC = 22,
        CHECKINIDC = 23,
        CONFIRNBGCOLOR = 24,
        REPORTTITLE = 25,
        REPORTTITLEBG = 26,
        GENERALTITLE = 27,
        GENERALTITLEBG = 28,
        SECTIONTITLE = 29,
        SECTIONTITLEBG = 30,
        ARRAYSIZE = 31
    }
    public enum PAGEELEMENTTYPE
    {
        文章 = 0,
        函数 = 1,
        开始 = 2,
        结束 = 3,
        模板 = 4,
    }
    /// <summary>
    /// Values 0 to 10 end with COMPLETE, and 11 to 18 run from INITIALIZE to CLEANUP. INITIALIZE
    /// (11) is therefore numerically greater than COMPLETE (10), so the numeric order does not
    /// follow the order of these names.
    /// </summary>
    public enum PAGERENDERINGSTATUS
    {
        HTMLHEADER = 0,
        BODY = 1,
        TOPMENU = 2,
        BANNER = 3,
        MAINMENU = 4,
        SUBMENU = 5,
        LEFTMENU = 6,
        MESSAGE = 7,
        CONTENT = 8,
        FOOTNOTE = 9,
        COMPLETE = 10,
        INITIALIZE = 11,
        SECURITYCHECK = 12,
        DATAPREPARATION = 13,
        DATAUPDATING = 14,
        HEADERRENDERING = 15,
        CONTENTRENDERING = 16,
        FOOTNOTERENDERING = 17,
        CLEANUP = 18,
        /// <summary>
        /// Another name for HEADERRENDERING: a status below it means no page header has been sent.
        /// </summary>
        SCRIPT_PRESENTATION_STARTED = HEADERRENDERING
    }
    public enum PIECHART
    {
        NONE = 0,
        GRADESCHECKOUTCHART = 1,
        HOLDINGMAPCHART = 2
    }
    /// <summary>
    /// NONE = 0 is the default print job value.
    /// </summary>
    public enum PRINTJOB
    {
        NONE = 0,
        REPORT = 1,
        LABEL = 2,
        LABEL2 = 3,
        CARD = 4,
        PATRON = 5,
        REGISTER = 6
    }  

    /// <summary>
    /// Property slots are numbered 0 to 158 without gaps, so (int)PROPERTIES.WechatHomePage + 1,
    /// which is 159, is the slot count. Appending a member at 159 keeps the run unbroken.
    /// </summary>
    public enum PROPERTIES
    {
        班主任 = 0,
        班级标语 = 1,
        实到人数 = 2,
        未到人数 = 3,
        事假人数 = 4,
        病假人数 = 5,
        今日值日 = 6,
        本节课 = 7,
        心情状态有效期 = 8,
        考勤有效期 = 9,
        流通有效期 = 10,
        典藏有效期 = 11,
        馆藏有效期 = 12,
        读者有效期 = 13,
        文献有效期 = 14,
        组织机构有效期 = 15,
        值班签到有效期 = 16,
        课程表有效期 = 17,
        年级科目有效期 = 18,
        食谱有效期 = 19,
        TempData = 20,
        DebugText = 21,
        Mesage = 22,
        TmpView_View = 23,
        TmpView_Patron = 24,
        FATime = 25,
        SortKey = 26,
        SortDescend = 27,
        LastURL = 28,
        RedirectPage = 29,
        LastQuery = 30,
        VoiceFile = 31,
        Login = 32,
        TransLogsShown = 33,
        CloseNotify = 34,
        ShowModifiedFlag = 35,
        RedirectedCount = 36,
        DataReEnter = 37,
        SubmitSignature = 38,
        SubmitCount = 39,
        RemoteServiceAccess = 40,
        LinkSignature = 41,
        WeChatUserID = 42,
        VerificationWGMSRecord = 43,
        CurrentWGMSRecord = 44,
        CacheKeys = 45,
        HomeTemplate = 46,
        TerminalParameters = 47,
        UserParameters = 48,
        Z3950Endpoints = 49,
        值班表 = 50,
        上午值班安排 = 51,
        正常签到规则 = 52,
        值班签到规则 = 53,
        签到规则列表 = 54,
        年级科目 = 55,
        本馆布告 = 56,
        课时设置 = 57,
        今日食谱 = 58,
        心情状态 = 59,
        组织机构 = 60,
        学生考勤数据集合 = 61,
        今天学生考勤数据集合 = 62,
        教师考勤数据集合 = 63,
        班级考勤数据集合 = 64,
        晨检数据集合 = 65,
        考勤统计 = 66,
        课程表 = 67,
        图书外借排行榜 = 68,
        图书预约排行榜 = 69,
        AuthorizSetting = 70,
        AwardPointsSetting = 71,
        PatronRaceList = 72,
        ExamSubjectsList = 73,
        ExamInfoList = 74,
        ClassTeacherList = 75,
        SelfAnswerContainer = 76,
        AssessmentList = 77,
        OrganizationList = 78,
        CampusList = 79,
        CapitalStatusList = 80,
        BookCaseList = 81,
        SeatingList = 82,
        UnsuitableBookContainer = 83,
        CSLNStaffList = 84,
        ActiveBigDataCache = 85,
        ActiveBigDataValueCache = 86,
        ActiveDatabaseCache = 87,
        SerialsOrderCache = 88,
        PassingCounter = 89,
        PassingCounterCache = 90,
        HotWords = 91,
        HotWordsMonthly = 92,
        PerfectReading = 93,
        TerminalSetting = 94,
        TextBookSubjectTree = 95,
        MerchandiseCategoryTree = 96,
        SiteMenuItemList = 97,
        AnnouncementInfo = 98,
        UniontPatronSummary = 99,
        HoldingStatistics = 100,
        SecurityRecords = 101,
        PersonAccessRights = 102,
        OperatorAccessRights = 103,
        UnionAccessRights = 104,
        ResearchProjectList = 105,
        UnionAccessRightsList = 106,
        OfflineUserList = 107,
        MessageList = 108,
        PopularRanking = 109,
        PatronActiveRanking = 110,
		当前编目图书馆 = 111,
        班牌班级 = 112,					  
        CurrentLibraryID = 113,
        CurrentLocationID = 114,
        LastAjaxIndexID = 115,
        CurrentCampus = 116,
        SelectedID = 117,
        SelectedValue = 118,
        CurrentEditLibrary = 119,
        CurrentEditType = 120,
        SelectedDeptID = 121,
        SelectedExamId = 122,
        AjaxSelectorIdx = 123,
        RFIDWork = 124,
        FirstNotify = 125,
        ExternalLogin = 126,
        UseOldVersion = 127,
        FastReturn = 128,
        SmartSearchStyle = 129,
        HideHomePageAD = 130,
        NewCirculationLogs = 131,
        Uploadzipflag = 132,
        ShowDataReEnter = 133,
        LastViewHistory = 134,
        LastURLBase = 135,
        SysFlag = 136,
        ProblemID = 137,
        CurrentProjectID = 138,
        CirculationWorkSheet = 139,
        EditData = 140,
        OpenDialog = 141,
        DefaultIndex = 142,
        LastSearch = 143,
        SecondQuery = 144,
        LibraryList = 145,
        ReportQuery = 146,
        TempObj = 147,
        CirculationLogs = 148,
        SelfServiceData = 149,
        QuizInfo = 150,
        QuizProfile = 151,
        HeaderDefine = 152,
        DocumentsObject = 153,
        FormDataSets = 154,
        TempDataContainer = 155,
        CurrentProject = 156,
        SecondMARCRecord = 157,
        WechatHomePage = 158,
    }
    /// <summary>
    /// SELECT = 0 is the default query type.
    /// </summary>
    public enum QUERYTYPE
    {
        SELECT = 0,
        UPDATE = 1,
        INSERT = 2,
        STOREDPROCEDURE = 3
    }
    public enum RECOGNITIONDEVICE
    {
        NONE = 0,
        FINGERPRINT = 1,
        ZKPALM = 2
    }
    public enum RECORDPOSITION
    {
        FIRST = 0,
        CURRENT = 1,
        LAST = 2
    }
    public enum RESULTTYPE
    {
        SIMPLEQUERY = 0,
        AGGREGATE = 1,
        GROUPBY = 2,
        LIST = 3
    }
    /// <summary>
    /// Registry access bits, combined with |. Read (0x20019) is QueryValue|EnumerateSubKeys|Notify
    /// (0x1+0x8+0x10 = 0x19) plus 0x20000, and Write (0x20006) is SetValue|CreateSubKey (0x2+0x4)
    /// plus 0x20000. AllAccess (0xF003F) holds all six low bits (0x3F) plus 0xF0000, and Execute
    /// has the same value as Read. With no [Flags] attribute, ToString on an unlisted combination
    /// prints the number.
    /// </summary>
    public enum RegSAM
    {
        QueryValue = 0x0001,
        SetValue = 0x0002,
        CreateSubKey = 0x0004,
        EnumerateSubKeys = 0x0008,
        Notify = 0x0010,
        CreateLink = 0x0020,
        WOW64_32Key = 0x0200,
        WOW64_64Key = 0x0100,
        /// <summary>
        /// WOW64_Res is WOW64_32Key|WOW64_64Key (0x200|0x100), so masking a value with it isolates
        /// the two view bits.
        /// </summary>
        WOW64_Res = 0x0300,
        Read = 0x00020019,
        Write = 0x00020006,
        Execute = 0x00020019,
        AllAccess = 0x000F003F
    }
    /// <summary>
    /// MASTER = 0 is the default server type; PRODUCTION and PROD are other names for it.
    /// </summary>
    public enum SERVERTYPE
    {
        MASTER = 0,
        PRODUCTION = MASTER,
        PROD = MASTER,
        BETA = 1,
        INTRANET = 2,
        SLAVE = 3,
        STANDBY = 4,
        TEST = 5,
        DEV = 6,
        CACHESERVICE=7,
        MARCSERVICE=8,
        UPDATESERVICE=9,
        LOCALBUSINESSSERVER = 10
    }
    /// <summary>
    /// Numbered 0 to 11 without gaps and starting with NOTEQUAL, so default(SQLExpres) is NOTEQUAL,
    /// not EQUAL.
    /// </summary>
    public enum SQLExpres
    {
        NOTEQUAL = 0,
        NOT_EQUAL = NOTEQUAL,
        EQUAL = 1,
        GREAT = 2,
        GREAT_EQUAL = 3,
        LESS = 4,
        LESS_EQUAL = 5,
        CONTAIN = 6,
        LIKE = 7,
        BETWEEN_A = 8,
        BETWEEN_B = 9,
        ISNOTNULL = 10,
        ISNULL = 11
    }
    /// <summary>
    /// NONE = 0 is the value when no connective has been set.
    /// </summary>
    public enum SQLOperator
    {
        NONE = 0,
        OR = 1,
        AND = 2
    }
    /// <summary>
    /// Sparse and unordered: 300-302 are declared before 12-20, and PICKLIBRARY = 200 comes last,
    /// so only the values identify a submit.
    /// </summary>
    public enum SUBMITID
    {
        GENERAL = 0,
        OPENPOPUP = 3,

        USERLOGIN = 300,
        FORGOTPASSWORD = 301,
        CHANGEPASSWORD = 302,
        FINDEMPTYBARCODE = 12,
        CIRCULATIONSUBMIT = 13,
        PATRONBATCHCHECKIN = 15,
        SEARCH = 18,
        SORTKEY = 20,
        UPDATERESULTS = 50,
        ReportWizard = 100,
        PICKLIBRARY = 200
    }
    /// <summary>
    /// States are numbered 0 to 8 in declaration order, and ARRIVED = 0 is the default.
    /// </summary>
    public enum TRANSLOGSTATE
    {
        ARRIVED = 0,
        RECEIVED = 1,
        CHECKIN = 2,
        DELIVERYSTART = 3,
        DELIVERDEST = 4,
        RECEIPTSTART = 5,
        CHECKOUT = 6,
        HOLDING = 7,
        VERIFIED = 8
    }

    /// <summary>
    /// Kept in PageAttribute as a 16-bit job id; NONE = 0 is the default.
    /// </summary>
    public enum AJAXJOB
    {
        NONE = 0,
        DATAENTER = 1,
        NAVIGATOR = 2,
        USERCONFIRM = 3,
        SELECTIONADDNEW = 4,
        SELECTDOCTYPE = 5,
        SELECTTREENODE = 6,
        SEARCHFILTER = 7,
        SEARCHAGAIN = 8,
        POPUPAJAXDIALOG = 9,
        PAGEDOWNLOAD = 10,
        FILTERWIZARD = 11,
        JobIDSelected = 20,
        JobIDEdit = 21,
        JobIDUpdateHolder = 22,
        JobIDUpdateContents = 23,
        JobIDDeleted = 24,
        JobIDPopupView = 25,
        JobIDAsync = 26,
        JobIDAddNew = 27,
        JobIDSelectedTopic = 28,
        JobIDSelectedNode = 29,
        JobIDSelectEditem = 30,
        JobIDSearch = 31,
        JobIDPageHTML = 32,
        JobIDOpenSelectPanel = 33,
        JobIDListView = 34,
        JobIDGenericCommand = 35,
        JobIDDocumentView = 36
    }
    public enum AJAXTARGET
    {
        UPDATELISTVIEW = 1,
        UPDATEDETAILVIEW = 2
    }
    /// <summary>
    /// Type codes of ProcessQueue rows (column ProcessType).
    /// </summary>
    public enum BACKGROUP_PROCESSTYPE
    {
        SystemQueue = 1,
        UPDATEMASTERRECORD = 2
    }
    /// <summary>
    /// Input-item data types, numbered like the DATATYPE codes (ReportColumn.DATATYPE_*), so codes
    /// below MONEY are numeric.
    /// </summary>
    public enum BZ_OBJECT_DATATYPE
    {
        INT = 1,
        CURRENCY = 4,
        FLOATINGPOINT = 5,
        MONEY = 6,
        __DATE = 20,
        DATETIME = 21,
        DATETIME_TEMPLATE = 22,
        TEXTAREA = 61,
        AJAXBLOCK = 63,
        DATAPRIVATE = 64,
        ATTRIBUTES_DERIVED = 65
    }
    /// <summary>
    /// NONE = 0 is the state of a cache that has never been built.
    /// </summary>
    public enum CACHESTATUS
    {
        NONE = 0,
        BUILDING = 1,
        BUILDED = 2,
        NEEDREBUILD = 3
    }
    /// <summary>
    /// Follows the DATATYPE codes (ReportColumn.DATATYPE_*): below 20 numeric, 20-22 dates, from 23
    /// text. ORDER marks an ORDER BY column and is no data type.
    /// </summary>
    public enum COLUMNTYPE
    {
        _INT = 1,
        _SMALLINT = 2,
        _MONEY = 6,
        _BIGINT = 7,
        _DATE = 20,
        _DATETIME = 21,
        _NVARCHAR = 31,
        _NTEXT = 61,
        ORDER = 200
    }
    /// <summary>
    /// INDEXED = 0 keeps a key index, so a container is never a SIMPLELIST by default.
    /// </summary>
    public enum CONTAINERTYPE
    {
        INDEXED = 0,
        SIMPLELIST = 1,
        DICTIONARY = 2
    }
    /// <summary>
    /// Text is TEXT in another case; both name 2.
    /// </summary>
    public enum CONTENTFORMAT
    {
        INVALID = 0,
        Title = 1,
        Text = 2,
        TEXT = Text,
        HTML = 3
    }
    public enum CONTENTHOLDER
    {
        MAIN = 0,
        POPUP = 1,
        SUBCONTENT = 2,
        DATAENTER = 3,
        INPUTDIALOG = 4
    }
    /// <summary>
    /// Kept in one byte of PageAttribute; 0 means none.
    /// </summary>
    public enum CONTENTTYPE
    {
        ASF = 1,
        PNG = 2,
        AVI = 3,
        DOC = 4,
        PPT = 5,
        PDF = 6,
        ZIP = 7,
        XLS = 8,
        GIF = 9,
        ICO = 10,
        JPG = 11,
        WAV = 12,
        MPG = 13,
        RTF = 14,
        TXT = 15,
        MP3 = 16,
        MP4 = 17,
        SWF = 18
    }
    /// <summary>
    /// Input item kinds, stored as numbers in the ItemType column. The bands carry meaning
    /// (InputControl): below 51 key-in, below 500 editable, from 500 read-only, below 700 input,
    /// below 1000 data, from 1000 layout. Items from DATAJOIN up are not updated from posted data.
    /// </summary>
    public enum CTRLITEMTYPE
    {
        KEYIN = 1,
        TEXTBOX = 2,
        PASSWORD = 3,
        DATETIME = 4,
        NUMBERFORMAT = 5,

        CHECKBOX = 51,
        OPTION = 52,
        RADIOITEM = 53,
        RADIOLIST = 54,
        SELECTITEM = 55,
        SELECTLIST = 56,
        LOOKUP = 57,
        PICKUP = 58,
        HYBRIDITEM = 59,
        ITEMLIST = 60,
        MODULELIST = 61,
        PROJECTLIST = 62,
        DEPARTMENTLIST = 63,

        READONLY = 500,
        VARIABLE = 501,

        EXPRESSION = 700,
        PREEXPRESSION = 701,
        TEMPLATE = 702,
        DATAJOIN = 900,

        CONTROL = 1000,
        TABLEGROUPSTART = 1001,
        TABLEGROUPEND = 1002,
        SUBTABLE = 1003,
        HEADER1 = 1004,
        HEADER2 = 1005,
        HEADER3 = 1006,
        DIVIDER = 1007,
        NOTES = 1008,
        EMPTY = 1009,
        SUBMODULE = 1010,
        GRAPHICCHART = 1011,
        IMAGE = 1012,
        PAGEDIVIDER = 1013,
        INCLUDE = 1014
    }
    /// <summary>
    /// DATAPRODUCTION is another name for PRODUCTION, the default.
    /// </summary>
    public enum DATABASETYPE
    {
        PRODUCTION = 0,
        DATAPRODUCTION = PRODUCTION,
        DATAVERIFICATION = 1
    }
    /// <summary>
    /// No member is named in the code; values come by name or number from the function list.
    /// </summary>
    public enum DATACLASS
    {
    }
    public enum DATACONTAINERTYPE
    {
        QUERYRESULT = 0,
        GRAPHICDATA = 1,
        CROSSLINK = 2,
        MODULEDATA = 3,
        SUBMODULE = 4,
        LOOKUPDIALOG = 5,
        POPUPMENU = 6,
        SYSTEMMODULE = 7,
        IDENTITY = 8,
        SERIALNUMBER = 9,
        RECORDFILTER = 10,
        REPORTFILTER = 11,
        REPORTOUTPUT = 12,
        XMREPORT = 13,
        LISTREPORT = 14
    }
    public enum DATAPROVIDER
    {
        MSSQLDB = 0,
        ORACLEDB = 1,
        OLEDB = 2,
        REMOTEDB = 3,
        CSLNFILES = 4
    }
    /// <summary>
    /// Parameter type codes (DBParameter.m_Type). They are the DATATYPE codes, so they equal
    /// MSSQLDataTypes, XDbType and the DBParameter.DB_* constants for the same SQL type.
    /// </summary>
    public enum DataType
    {
        Int = 1,
        SmallInt = 2,
        Money = 6,
        DateTime = 21,
        Char = 23,
        VarChar = 24,
        Image = 60
    }
    public static class MSSQLDataTypes
    {
        public const int INTDATA = (int)DataType.Int;
        public const int VARCHAR = (int)DataType.VarChar;
        public const int VARBINARYMAX = (int)DataType.Image;
    }
    public static class XDbType
    {
        public const int INT = (int)DataType.Int;
        public const int NVARCHAR = ReportColumn.DATATYPE_NVARCHAR;
    }
    /// <summary>
    /// System job types (SystemJob.m_Type, an int). 30002 (log data) and 30009 (portal search)
    /// are used as literals.
    /// </summary>
    public static class DB_BACKGROUNDPROCESS_TYPE
    {
        public const int AccessLog = 30001;
        public const int HourlyDatabaseBackup = 30003;
        public const int SystemQueue = 30004;
        public const int DailyMaintenance = 30005;
        public const int SystemSynchronization = 30006;
        public const int RecycleAppool = 30007;
        public const int RuntimeJob = 30008;
        public const int SystemCleanup = 30010;
        public const int DatabaseMigration = 30011;
        public const int ScanTxtFiles = 30012;
        public const int DatabaseCopy = 30013;
        public const int UntilityProcess = 30014;
        public const int LoadSearchKeys = 30015;
        public const int SQLDetailLogs = 30026;
        public const int SQLSlowQuery = 30029;
    }
    /// <summary>
    /// Page categories (PageProperties.m_Category, a short); 0 is an ordinary page.
    /// </summary>
    public static class DB_PORTAL_PAGEPROPERTIES_CATEGORY
    {
        public const short PORTAL = 1;
        public const short BACKYARD = 2;
        public const short ANONYMITY = 3;
    }
    public enum LibraryFunctionality
    {
        AdminDefaultPortal = 4
    }
    /// <summary>
    /// Bit indexes of menu options; DISABLE is ActiveUserList.MENUOPTION_DISABLE.
    /// </summary>
    public enum MenuOptions
    {
        DISABLE = ActiveUserList.MENUOPTION_DISABLE
    }
    /// <summary>
    /// Cast to int for the event category column.
    /// </summary>
    public enum EVENTCATEGORY
    {
        SECURITY = 1,
        EVENTACCESSCTRL = 2,
        SCHEDULEDPROCESS = 3,
        WECHAT = 4,
        AUTOCORRECTERROR = 5
    }
    /// <summary>
    /// Written to and read from the binary form of exceptions as an int.
    /// </summary>
    public enum ExceptionErrorCode
    {
        SCRIPT_ERROR = 1,
        SCRIPT_SYNTAX_ERROR = 2,
        SCRIPT_SPELLING_ERROR = 3,
        DATATYPE_ERROR = 4,
        INVALID_DATETIME = 5,
        ACCESS_DENIED = 6
    }
    public enum ScheduleType
    {
        Once = 0,
        Minutes = 1,
        Hours = 2,
        Daily = 3,
        Weekly = 4,
        Monthly = 5
    }
    public enum SortItemDataTypeEnum
    {
        Text = 0,
        Number = 1,
        DateTime = 2
    }
    public enum SortOrderEnum
    {
        Ascending = 0,
        Descending = 1
    }
    /// <summary>
    /// 0 is a plain table.
    /// </summary>
    public enum TABLESTYLE
    {
        ROUNDEDCORNERS = 1
    }
    /// <summary>
    /// Filled with Enum.Parse from the terminal settings, so names must match what terminals send.
    /// </summary>
    public enum TERMINALMODE
    {
        NONE = 0,
        BORROWREAD = 1
    }
    /// <summary>
    /// Idle = 0 is the state of a new worker thread.
    /// </summary>
    public enum THREADSTATUS
    {
        Idle = 0,
        Busy = 1,
        Ended = 2
    }
    public enum TOKENTYPE
    {
        VALUE = 0,
        NAME = 1,
        FUNCTION = 2,
        FUNCTIONBEG = 3,
        FUNCTIONEND = 4,
        RETURN = 5,
        SETVALUE = 6,
        PLUS = 7,
        SUBTRACT = 8,
        MULTIPLICATION = 9,
        DIVISION = 10,
        REMAINDER = 11,
        EQUALSIGN = 12,
        NOTEQUALSIGN = 13,
        LESSSIGN = 14,
        LESSEQUALSIGN = 15,
        GREATSIGN = 16,
        GREATEQUALSIGN = 17,
        LOGICALOR = 18,
        LOGICALAND = 19
    }
    /// <summary>
    /// Numbered like TransactionInfo.UPDATETYPE_DELETE/FULL/NEW.
    /// </summary>
    public enum UPDATETYPE
    {
        DELETE = 1,
        MODIFY = 2,
        INSERT = 3
    }
    /// <summary>
    /// The number in a name is its value; it is stored as the image type of ImagesLibrary.
    /// </summary>
    public enum UPLOADTYPE
    {
        本馆活动 = 401,
        文章附件 = 402,
        场景照片 = 403,
        图像410 = 410,
        图像411 = 411,
        图像412 = 412,
        UPLOAD_702 = 702,
        UPLOAD_5000 = 5000,
        UPLOAD_99999 = 99999
    }
    public enum USECACHE
    {
        NORMAL = 0,
        REBUILD = 1,
        USEEXPIRED = 2
    }
    /// <summary>
    /// Bits tested with &amp;.
    /// </summary>
    [System.Flags]
    public enum VERIFYTYPE
    {
        NUMBERONLY = 1,
        MAXLENGTH = 2,
        FIXEDLENGTH = 4,
        EMPTY = 8
    }
    /// <summary>
    /// Cast only, from numbers kept in PageAttribute, PageFlagInfo and terminal settings; no
    /// member is named in the code.
    /// </summary>
    public enum TOPICSTYPE
    {
    }
    public enum TRANSJOBNAME
    {
    }
    public enum TARGETID
    {
    }
    public enum THIRDPARTY
    {
    }
    public enum 课程时段
    {
    }
    public enum 功能分类
    {
    }
    public enum 用户类型
    {
    }
    /// <summary>
    /// Kept in one byte of PageAttribute; 0 is an ordinary page response.
    /// </summary>
    public enum 处理分类
    {
        下载 = 1,
        图像 = 2,
        微信 = 3
    }
    public enum 内容选择
    {
        最新 = 1
    }
    /// <summary>
    /// Result of one sign-up attempt; 0 is not set.
    /// </summary>
    public enum 报名状态
    {
        成功报名 = 1,
        已经报名 = 2,
        名额已满 = 3,
        报名时间未开始 = 4,
        报名时间已结束 = 5,
        无资格报名 = 6,
        报名失败 = 7
    }
    /// <summary>
    /// Status column of a sign-up row; 未知 is no status and selects all rows.
    /// </summary>
    public enum 报名记录状态
    {
        未知 = -1,
        报名成功 = 0
    }

    // Reading-quiz answer types (10, the survey question, is tested as a number in ReadingQuizProfile).
    public enum QuizAnswerType
    {
        HTML = 1,
        LFunction = 2
    }
}
