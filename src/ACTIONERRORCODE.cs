/*
 * Integer result codes for operations: NONE (0) marks success, negative values mark exception and
 * lookup states, and positive values mark validation, reader, permission and system failures.
 * Every value stays below the ENDOFACTIONERR bound of 30102. Many names share one value, and such
 * names are equal at runtime. A comparison against one of them matches the others, a switch cannot
 * list them as separate cases, and converting a stored int back to the enum or to a string yields
 * only one of the names.
 */
namespace MelraBex
{
    /// <summary>枚举:操作错误代码</summary>
    public enum ACTIONERRORCODE : int
    {
        /// <summary>异常错误</summary>
        EXCEPTION = -999,      
        /// <summary>忽略</summary>
        忽略不置错误值       = -9, 
        /// <summary>数据库检索出错</summary>
        数据库检索出错       = -3,
        /// <summary>错误</summary>
        错误                 = -2,	  
        /// <summary>标识没有定义</summary>
        标识没有定义         = -1,
        /// <summary>无错误</summary>
        NONE                 = 0,     
        /// <summary>必须是数字</summary>
        必须是数字           = 1,
        /// <summary>必须是日期</summary>
        必须是日期 = 2,
        /// <summary>
        /// Err2 has the same value 2 as 必须是日期, so code testing for either name accepts both.
        /// </summary>
        Err2 = 2,
        
        /// <summary>必须是英文字母</summary>
        必须是英文字母 = 4,
        /// <summary>相同的内容已存在</summary>
        相同的内容已存在 = 9,

        /// <summary>错误数据</summary>
        DATAERROR = 10,
        /// <summary>没找到</summary>
        没找到 = 11,
        /// <summary>非正常状态</summary>
        非正常状态 = 12,
        /// <summary>系统数据不能更改</summary>
        系统数据不能更改 = 700,

        /// <summary>册数都为零不能保存</summary>
        册数不能都等于零    = 101,
        /// <summary>无效登录名</summary>
        无效登录名          = 207,
        /// <summary>无效日期</summary>
        无效日期            = 208,
        /// <summary>无法保存</summary>
        无法保存 = 910,
        /// <summary>已经保存</summary>
        警告数据已经保存 = 8,
        /// <summary>当前密码不正确</summary>
        当前密码不正确 = 206,
        /// <summary>密码长度太短</summary>
        密码长度太短 = 202,
        /// <summary>密码不匹配</summary>
        密码不匹配 = 203,
        /// <summary>该书未借出</summary>
        该书未借出          = 211,
        /// <summary>无效借阅规则</summary>
        无效借阅规则 = 809,
        /// <summary>该书已借出</summary>
        该书已借出          = 111,
        /// <summary>非本馆图书</summary>
        非本馆图书 = 112,
        /// <summary>分类号不能为空</summary>
        分类号不能为空 = 113,
        /// <summary>该书未入库</summary>
        该书未入库          = 142,
        /// <summary>预约书不能外借</summary>
        预约书不能外借  = 411,
        /// <summary>当天所还图书不能再借</summary>
        当天所还图书不能再借 = 144,
        /// <summary>现刊限制外借</summary>
        现刊不能外借 = 145, 
        /// <summary>欠款未交</summary>
        元欠款未交       = 121,
        /// <summary>有过期图书未还</summary>
        有过期图书未还   = 122,
        /// <summary>未交押金</summary>
        未交押金         = 123,
        /// <summary>图书已经达到限量</summary>
        图书已经达到限量 = 124,
        /// <summary>
        /// Values 121 to 125 form an unbroken run, and 图书不能外借 closes it at 125.
        /// </summary>
        图书不能外借 = 125,
        /// <summary>读者过期</summary>
        读者已失效       = 131,
        /// <summary>读者被停借</summary>
        读者停借         = 132,
        /// <summary>
        /// 不能删除 (133) is a different value from CANNOTDELETE (3003), 数据不可删除 (261) and 数据不可以删除
        /// (913), so a check on one of these does not catch the others.
        /// </summary>
        不能删除 = 133,
        /// <summary>图书实物数据库中有该书</summary>
        外借图书不能删除 = 134,
        /// <summary>
        /// Because this name and 外借图书不能删除 are one value, a caller receiving 134 cannot tell which
        /// of the two deletion refusals occurred.
        /// </summary>
        已装订期刊不能删除 = 134,  // 这两个错误码值最好不要分开
        /// <summary>图书不能再续借</summary>
        图书不能再续借  = 311, 
        /// <summary>续借的图书已过期</summary>
        续借逾期未还图书 = 312,
        /// <summary>逾期未还图书</summary>
        逾期未还图书    = 313,
        /// <summary>读者有欠款</summary>
        读者有欠款      = 314,
        /// <summary>挂失读者</summary>
        挂失读者        = 315,
        /// <summary>注销读者</summary>
        注销读者        = 316,
        /// <summary>图书续借须在到期前</summary>
        图书续借须在到期前 = 317,
        /// <summary>
        /// 图书无法归还, 读者审核期间, 未找到阅览室 and the later 异常错误 all equal 320, so a returned 320 alone does
        /// not identify which condition was hit.
        /// </summary>
        图书无法归还    = 320,
        /// <summary>
        /// 不能续借 (319) is apart from 图书不能再续借 (311), so the two renewal refusals compare unequal.
        /// </summary>
        不能续借        = 319,
        读者审核期间    = 320,
        未找到阅览室    = 320,
        /// <summary>未找到相应的图书借阅规则</summary>
        未找到相应的借阅规则    = 808,

        /// <summary>无效读者</summary>
        没有该读者      = 410,
        /// <summary>无效图书</summary> 
        没有该书        = 411,
        /// <summary>读者被锁定不可外借</summary>
        锁定读者不可外借 = 412,
        /// <summary>
        /// The run from 413 to 424 skips 418. Its values 415, 416, 417 and 420 are reused below, so
        /// those names are aliases of 库室配置, 该书不能在此归还, 终端配置, 无效名称 and 锁定读者.
        /// </summary>
        无效外借期限    = 413,
        标题不能为空  = 414,
        名称不能为空 = 415,
        标识字不能为空 = 416,
        /// <summary>
        /// 内容不能为空 shares 417 with both 终端配置 and 无效名称, so three names stand for one value.
        /// </summary>
        内容不能为空  = 417,
        标识字不能重复  = 419,
        该书已遗失 = 420,
        标题超长  = 421,
        分类号超长  = 422,
        数据超长  = 423,
        包含无效字符  = 424,
        /// <summary>该书没有被预约</summary>
        该书无需预约    = 401,
        /// <summary>该书在读者手中</summary>
        该书在读者手中  = 402,
        /// <summary>图书已被预约</summary> 
        已预约过        = 403,
         /// <summary>当前终端不属于本馆</summary>
        终端配置        = 417,
        /// <summary>当前终端不能外借此库室的图书</summary>
        库室配置        = 415,
        /// <summary>信用度太低,被锁定</summary>     
        锁定读者 = 420,
        /// <summary>该书只能在指定图书馆归还</summary>     
        该书不能在此归还 = 416,
        /// <summary>无效名称</summary>
        无效名称 = 417,
        /// <summary>无效字符</summary>
        无效字符 = 209,
        /// <summary>支持该项功能</summary>
        支持该项功能 = 300,
        /// <summary>异常错误</summary>     
        异常错误 = 320,
        非法数据不能保存 = 390,
        无效身份证号 = 389,
        /// <summary>
        /// Codes 431 to 439 form an ascending run with no gaps and no aliases elsewhere in the
        /// enum.
        /// </summary>
        发票号不能为空 = 431,
        批号不能为空 = 432,
        登记号不能为空 = 433,
        条形码不能为空 = 434,
        条码重复 = 435,
        登记号已被用过 = 436,
        条形码已被用过 = 437,
        数据已被用过 = 438,
        种次号已被用过 = 439,
        
        /// <summary>
        /// No other name in the enum uses 450.
        /// </summary>
        无法恢复被删除数据 = 450, 
        /// <summary>保存LOGFILE错误</summary> 
        SAVELOGFILE = 103,
        
        /// <summary>
        /// Err91 shares its value with no other name, and it sits below the 96 to 99 group and
        /// SAVELOGFILE (103).
        /// </summary>
        Err91       = 91,
        
        提交错误    = 99,

        操作错误    = 98, 
        
        无效错误    = 97,
        /// <summary>没有有效的管理登录帐号</summary> 
        无效权限   = 96,
        Err106      = 106,

        参数数量不正确 = 218,
        /// <summary>
        /// Err200 and Err810 are unique values. 810 lies just above 808 and 809, which are each
        /// shared by several names.
        /// </summary>
        Err200      = 200,
        Err810      = 810,
        上传错误    = 807,
        
        /// <summary>
        /// 系统保留字 equals 808, as do 未找到相应的借阅规则 and 无效读者类别, so these three compare equal.
        /// </summary>
        系统保留字  = 808,
        /// <summary>
        /// 域名已被登记过 shares 809 with 无效借阅规则, and 图书馆已经登记过 on the next line shares 910 with 无法保存.
        /// </summary>
        域名已被登记过 = 809,
        图书馆已经登记过 = 910,
        已被登记过  = 911,
        密码不能为空 = 912,
        数据不可以删除 = 913,
        Z3950错误 = 931,
        /// <summary>
        /// Err900 and 无法保存无法保存 both equal 900.
        /// </summary>
        Err900  = 900,
        密码不正确 = 260,
        新数据与原数据相同 = 602,
        数据不可删除 = 261,
        输入不正确  = 270,
        不能都是零  = 271,
        检索结果数据太多 = 272,
        不能为空 = 273,
        名称已存在 = 274,
        输入超出设定值 = 275,
        数据无效    = 276,
        不支持该项功能 = 277,
        有图书未还  = 279,
        种次号位数太短 = 280,
        数据已存在  = 283,
        文献种类不同 = 284,
        系统出错无法保存 = 500,
        数据有错无法保存 = 501,
        读者没有欠款 = 511,
        无法保存无法保存 = 900,
        域名已超过允许数量 = 950,
        非真实数据 = 998,
        无效模块 = 999,
        无效读者类别 = 808,
        /// <summary>
        /// 无效读者 equals 807, the same value as 上传错误.
        /// </summary>
        无效读者  = 807,
        等待超时   = 600,
        数据有错 = 901,
        必须修改管理员密码 = 902,
        /// <summary>
        /// Codes 2000 to 2030 interleave with CANNOTSAVE (2001) through 权限不够 (2006) without sharing
        /// any value.
        /// </summary>
        导入数据有错 = 2000,
        重复读者记录 = 2011,
        无效读者记录 = 2013,
        书目数据重复 = 2030,
        典蔵记录未找到书目数据 = 2020,
        重复典蔵记录 = 2021,
        记录不可修改 = 3102,
        非法数据 = 3300,
        无效数据 = 3310,
        图书馆已停止使用 = 5000,
        /// <summary>
        /// Err30101 is the largest listed value, one below ENDOFACTIONERR, so it still passes a
        /// less-than-30102 range check.
        /// </summary>
        Err30101 = 30101,
        /// <summary>不能打开</summary>
        CANNOTDOPEN                 =   1001,
        /// <summary>客户网络登录</summary> 
        SCANUSERLOGINHISTORY = 1111,

        //2000史无返回（所有与数据库交互过程中，出现权限记录导致的错误属于系统错误）
        /// <summary>不能保存</summary>
        CANNOTSAVE                  =   2001,
        /// <summary>不能保存关键历史数据</summary>
        CANNOTSAVE_HISTORY          =   2002,    
        /// <summary>不能保存SQL更新条件</summary>  
        CANNOTSAVE_SQLUPDATECOMMND  =   2003,
        /// <summary>权限不够</summary>
        权限不够=2006,

        
        /// <summary>非正式用户</summary>
        非正式用户限制    =   3001,
        /// <summary>操作终止</summary>
        操作终止          =   3002,
        /// <summary>不能删除</summary>
        CANNOTDELETE      =   3003,
        /// <summary>不能删除数据</summary>
        DELETEACCESSDENIAL =   3004,
        /// <summary>不能加</summary>
        CANNOTADD          =   3005,
        /// <summary>权限不够</summary>
        ACCESSDENIAL          =   3006,

        MGAETHUMBNAIL        =   5011,
        MAGERESIZE           =   5012,
        /// <summary>
        /// NOTSUPPORTEDFUNCTION (8001) is a different value from 不支持该项功能 (277).
        /// </summary>
        NOTSUPPORTEDFUNCTION =   8001,
        /// <summary>系统错误</summary>
        SYSTEMERROR          =   7902,
        /// <summary>未知错误</summary>
        UNKNOW               =   9999,

        /// <summary>网页错误</summary>
        PAGEERROR            =   9998,
        /// <summary>
        /// DATANOTFOUND (10001) is distinct from 没找到 (11), so a check on one does not match the
        /// other.
        /// </summary>
        INVALIDOBJECT        =   9997,
        DATANOTFOUND         =   10001,
        /// <summary>提交无效</summary>      
        INVALIDSUBMISSION    =   9900,
        /// <summary>
        /// 测试操作操作终止 reuses 9999, so it is equal to UNKNOW and distinct from 操作终止 (3002).
        /// </summary>
        测试操作操作终止 = 9999,
        /// <summary>上限：小于它的都是已定义的操作错误</summary>
        ENDOFACTIONERR = 30102,
    }
}
