using System;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace MelraBex
{
    /// <summary>
    /// UI texts and date formats by name. The texts below are the defaults; AppCfg TEXTSTRING entries
    /// replace them through SetLabel. LabelNameList holds name -> default text, filled at start-up.
    /// </summary>
    public static class ConstLabel
    {
        public enum LABEL
        {
            NONE = 0,
            DATETIMEFORMAT, DATETIMEEDITFMT, SHORTDATETIMEFMT, SIMPLEDATETIMEFMT,
            INVALIDDATETIME, INVALIDSEARCHTREM, OPERATIONDENIAL, ACCESSDENIAL, INPUTDATAERROR,
            SUBMITFORM, SAVE, MODIFY, DELETE, CURRENTPASSWORD, NEWPASSWORD, PASSWORDVERIFY,
            CL_合计, CL_共有记录, CL_查询结果页码, CL_时间越界, CL_索书号, CL_登记号, CL_继续, CL_查询,
            CL_识别代码, CL_系统正受到攻击, CL_上传图像, CL_该功能正在设计中, CL_必须是数字, CL_内容,
            CL_提交, CL_无法保存, CL_数据有错,
        }

        private static Dictionary<LABEL, string> m_Labels = new Dictionary<LABEL, string>
        {
            { LABEL.NONE, "" },
            { LABEL.DATETIMEFORMAT, "yyyy-MM-dd HH:mm:ss" },
            { LABEL.DATETIMEEDITFMT, "yyyy-MM-dd" },
            { LABEL.SHORTDATETIMEFMT, "MM-dd HH:mm" },
            { LABEL.SIMPLEDATETIMEFMT, "yyyy-MM-dd HH:mm" },
            { LABEL.INVALIDDATETIME, "无效的日期时间" },
            { LABEL.INVALIDSEARCHTREM, "无效的查询条件" },
            { LABEL.OPERATIONDENIAL, "操作被拒绝" },
            { LABEL.ACCESSDENIAL, "访问被拒绝" },
            { LABEL.INPUTDATAERROR, "输入数据错误: {0}" },
            { LABEL.SUBMITFORM, "提交" },
            { LABEL.SAVE, "保存" },
            { LABEL.MODIFY, "修改" },
            { LABEL.DELETE, "删除" },
            { LABEL.CURRENTPASSWORD, "当前密码" },
            { LABEL.NEWPASSWORD, "新密码" },
            { LABEL.PASSWORDVERIFY, "确认密码" },
            { LABEL.CL_合计, "合计" },
            { LABEL.CL_共有记录, "共有记录 {0} 条" },
            { LABEL.CL_查询结果页码, "页码:" },
            { LABEL.CL_时间越界, "时间越界: {0}" },
            { LABEL.CL_索书号, "索书号" },
            { LABEL.CL_登记号, "登记号" },
            { LABEL.CL_继续, "继续" },
            { LABEL.CL_查询, "查询" },
            { LABEL.CL_识别代码, "识别代码" },
            { LABEL.CL_系统正受到攻击, "系统正受到攻击" },
            { LABEL.CL_上传图像, "上传图像" },
            { LABEL.CL_该功能正在设计中, "该功能正在设计中" },
            { LABEL.CL_必须是数字, "{0}必须是数字" },
            { LABEL.CL_内容, "内容" },
            { LABEL.CL_提交, "提交" },
            { LABEL.CL_无法保存, "无法保存" },
            { LABEL.CL_数据有错, "数据有错" },
        };

        public static NameValueCollection LabelNameList = new NameValueCollection();

        /// <summary>
        /// The label text; with args, its {0}.. items are filled in.
        /// </summary>
        public static string GetLabel(LABEL label, params string[] args)
        {
            string text;
            if (!m_Labels.TryGetValue(label, out text))
                return label.ToString();
            if (args == null || args.Length == 0)
                return text;
            return string.Format(text, args);
        }

        /// <summary>
        /// Sets the text of the label with that name (any case); other names are ignored.
        /// </summary>
        public static void SetLabel(string name, string text)
        {
            LABEL label;
            if (Enum.TryParse(name, true, out label) && m_Labels.ContainsKey(label))
                m_Labels[label] = text;
        }
    }
}
