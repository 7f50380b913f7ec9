/*
 * Records for sign-ups. 报名结果 carries the status of one sign-up attempt together with JoinItId,
 * RefNo and a message, and 报名数据 holds one sign-up row with its personal fields and record status.
 * Both are serializable property bags; only 报名结果 adds behaviour, in the form of a status
 * conversion and a chaining setter.
 */
namespace MelraBex
{
    using System;

    using System.Diagnostics;

    #region class 报名结果

    /// <summary>
    /// 报名结果
    /// </summary>    
    [Serializable]
    [DebuggerDisplay("状态={状态}, JoinItId={JoinItId}, RefNo={RefNo}")]
    public class 报名结果
    {
        /// <summary>
        /// 报名表ID
        /// </summary>
        public int JoinItId { get; set; }

        /// <summary>
        /// 状态
        /// </summary>
        public 报名状态 状态 { get; set; }

        /// <summary>
        /// 重名计数
        /// </summary>
        public int RefNo { get; set; }

        /// <summary>
        /// A temporary message to be consumed
        /// </summary>
        public string Message { get; set; }

        public 报名结果() { }
        public 报名结果(报名状态 value) { 状态 = value; }

        /// <summary>
        /// Used for "if" statement for a 报名结果 result
        /// </summary>
        public static implicit operator 报名状态(报名结果 value)
        {
            // Lets a 报名结果 be compared with or switched on as a 报名状态. Converting a null 报名结果 throws
            // NullReferenceException because the property is read directly.
            return value.状态;
        }

        public 报名结果 SetStatus(报名状态 s)
        {
            状态 = s;
            // Returns the same instance, so a status can be set inline, for example inside a
            // return statement.
            return this;
        }

        /// <summary>
        /// Declared with new rather than override, so it runs only through a 报名结果-typed reference.
        /// String formatting, or a call through object, uses the default ToString instead.
        /// </summary>
        public new string ToString()
        {
            return 状态.ToString();
        }
    }
    #endregion

    #region class 报名数据

    /// <summary>
    /// 报名数据
    /// </summary>    
    [Serializable]
    [DebuggerDisplay("姓名={姓名}, 分班={分班结果}, 出生日期={出生日期}, 年龄={年龄}, 状态={报名状态}")]
    public class 报名数据
    {
        /// <summary>
        /// 记录ID
        /// </summary>
        public int RecordID { get; set; }

        /// <summary>
        /// 报名使用的学生档案ID
        /// </summary>
        public int UserProfileID { get; set; }

        /// <summary>
        /// 报名使用的用户档案ID
        /// </summary>
        public int WechatUserID { get; set; }

        /// <summary>
        /// 报名序号
        /// </summary>
        public int 序号 { get; set; }

        /// <summary>
        /// 姓名
        /// </summary>
        public string 姓名 { get; set; }

        /// <summary>
        /// 是否双胞胎
        /// </summary>
        public bool 双胞胎 { get; set; }

        /// <summary>
        /// 性别
        /// </summary>
        public string 性别 { get; set; }

        /// <summary>
        /// 身份证号
        /// </summary>
        public string 身份证号 { get; set; }

        /// <summary>
        /// 联系电话
        /// </summary>
        public string 联系电话 { get; set; }

        /// <summary>
        /// 年龄
        /// </summary>
        public int 年龄 { get; set; }

        /// <summary>
        /// 出生日期
        /// </summary>
        public DateTime 出生日期 { get; set; }

        /// <summary>
        /// 表格排序序号
        /// </summary>
        public int 排序序号 { get; set; }

        /// <summary>
        /// 分班结果
        /// </summary>
        public int 分班结果 { get; set; }

        /// <summary>
        /// 报名状态
        /// </summary>
        public 报名记录状态 报名状态 { get; set; }
    }
    #endregion
}
