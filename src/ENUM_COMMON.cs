/*
 * Defines integer enums for AJAX command kinds, aggregate functions, access-right categories and
 * access-right holder types. They carry no behaviour, so callers only compare or store their
 * numeric values.
 */
namespace MelraBex
{
    /// <summary>枚举:AJAX格式</summary>
    public enum AJAXCOMMAND : int
    {
        UPDATE      = 0,
        SETARRAY    = 1,
        GRAPHDATA   = 2,
        GraphChart  = 3
    }

    /// <summary>枚举:汇总计算类型</summary>
    public enum AGGREGATETYPE : int
    {
        /// <summary>无汇总计算</summary>
        NONE        = 0,
		SUM			= 1,
		AVG			= 2,
		CONVERT		= 3,
		DATEDIFF	= 4,
		MIN			= 5,
		MAX			= 6,
		COUNT		= 7,
		COUNTDISTINCT = 8,
		DISTINCT	= 9,
		FIVECLASS	= 10,
        /// <summary>获取字符串的一部分</summary>
		SUBSTRING   = 11,
        /// <summary>获取字符串的长度</summary>
        LEN         = 12
    }
    /// <summary>
    /// Leading zeros in values such as 00 and 01 are plain decimal literals, so MODULE is 0 and
    /// PROJECT is 1.
    /// </summary>
    public enum ACCESSRIGHTSCATEGORY
    {
        /// <summary>
        /// 模块Module
        /// </summary>
        MODULE = 00,
        /// <summary>
        /// 专案Project,数据库
        /// </summary>
        PROJECT = 01,
        FUNCATION = 02,
        OTHERS = 99
    }
    public enum ACCESSRIGHTSTYPE
    {
        OPERATOR = 01,
        DOCTOR = 03,
        INDIVIDUAL = 09,
        GROUP = 10,
        PERSON = 50,
        SYSTEM = 100,
        UNION = 200,
        ALL = 999
    }
}
