/*
 * Provides one shared lookup, built at type initialization, that maps fixed text labels to the
 * field or column names used elsewhere in the program. GetInternalName translates a label through
 * the table and returns unknown labels unchanged, so callers can pass any text through it. Several
 * labels share a target; for instance, three map to "source" and four to "Subject". Because of
 * this, the mapping cannot be reversed.
 */
using System;
using System.Collections.Generic;

namespace MelraBex
{
    public class CommonDictionary
    {
        /// <summary>
        /// Public and writable, so callers can add or change entries after construction; every user
        /// of Instance shares it.
        /// </summary>
        public Dictionary<string, string> m_Dictionary;
        /// <summary>
        /// Created once, eagerly, when the type is first used; Instance always returns this object.
        /// </summary>
        private static readonly CommonDictionary _instance = new CommonDictionary();
        public static CommonDictionary Instance
        {
            get { return _instance; }
        }
        /// <summary>
        /// The constructor is public, so other instances, each with its own copy of the table, can
        /// also be made.
        /// </summary>
        public CommonDictionary()
        {
            m_Dictionary = new Dictionary<string, string>();
            // Dictionary.Add throws on a repeated key; the empty handler would then end the table
            // at that point and leave all later entries out.
            try
            {
                m_Dictionary.Add("题名", "title");
                m_Dictionary.Add("标题", "title");
                m_Dictionary.Add("留言", "Message");
                m_Dictionary.Add("留言人", "Writer");
                m_Dictionary.Add("留言时间", "createtime");
                m_Dictionary.Add("图书馆", "library");
                m_Dictionary.Add("域名", "groupname");
                m_Dictionary.Add("发布日期", "postdate");
                m_Dictionary.Add("建库时间", "createtime");
                m_Dictionary.Add("出版时间", "pubdate");
                m_Dictionary.Add("丛书名", "series");
                m_Dictionary.Add("作者", "author");
                m_Dictionary.Add("主题词", "Subject");
                m_Dictionary.Add("标准号", "094b");
                m_Dictionary.Add("邮发号", "092b");
                m_Dictionary.Add("索书号", "callnumber");
                m_Dictionary.Add("图书售价", "saleprice");
                m_Dictionary.Add("分类号", "taxonomic");
                m_Dictionary.Add("种次号", "authorcode");
                m_Dictionary.Add("年代", "yearcode");
                m_Dictionary.Add("卷期", "volume");
                m_Dictionary.Add("今年借阅数", "ytd");
                m_Dictionary.Add("本月借阅数", "mtd");
                m_Dictionary.Add("上月借阅数", "lastmonth");
                m_Dictionary.Add("排架号", "cellcode");
                m_Dictionary.Add("复本数", "copies");
                m_Dictionary.Add("不外借数", "HiddenCnt");
                m_Dictionary.Add("定价", "price");
                m_Dictionary.Add("外借时间", "checkouttime");
                m_Dictionary.Add("应归还时间", "duedate");
                m_Dictionary.Add("归还时间", "checkintime");
                m_Dictionary.Add("续借次数", "renewcount");
                m_Dictionary.Add("发布时间", "postdate");
                m_Dictionary.Add("开始时间", "startdate");
                m_Dictionary.Add("结束时间", "enddate");
                m_Dictionary.Add("活动开始时间", "DateFrom");
                m_Dictionary.Add("活动结束时间", "DateTo");
                m_Dictionary.Add("限额人数", "capacity");
                m_Dictionary.Add("浏览次数", "ViewCount");
                m_Dictionary.Add("文章来源", "source");
                m_Dictionary.Add("活动来源", "source");
                m_Dictionary.Add("来源", "source");
                m_Dictionary.Add("活动主题", "Subject");
                m_Dictionary.Add("主题", "Subject");
                m_Dictionary.Add("分类", "Subject");
                m_Dictionary.Add("活动地点", "Place");
                m_Dictionary.Add("活动", "Brief");
                m_Dictionary.Add("活动简介", "Brief");
                m_Dictionary.Add("简介", "Brief");
                m_Dictionary.Add("场馆介绍", "Text");
                m_Dictionary.Add("商品介绍", "Text");
                m_Dictionary.Add("文章作者", "Writer");
                // Unlike the other entries, this one maps to a non-ASCII value.
                m_Dictionary.Add("资产类名", "资产类名称");
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// TryGetValue is exact and case-sensitive; a null argument throws ArgumentNullException
        /// from the dictionary.
        /// </summary>
        public string GetInternalName(string text)
        {
            string outv;
            if (m_Dictionary.TryGetValue(text, out outv))
                return outv;
            return text;
        }
    }
}
