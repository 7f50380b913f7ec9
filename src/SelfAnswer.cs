/*
 * Defines a serializable record with id, name and answer properties for a name-keyed cache. The
 * container's ClearCache override has an empty body, so calling it leaves entries in place.
 */
namespace MelraBex
{
    using System;
    using System.Diagnostics;

    /// <summary>
    /// 数据项目
    /// </summary>
    [Serializable]
    [DebuggerDisplay("BibId={BibId}, Title={Title}")]
    public class SelfAnswer: INameCacheObject, IIDCacheObject
    {
#pragma warning disable
        public int m_RecordID { get; set; }

        public string m_Name { get; set; }

        public string m_Answer { get; set; }
#pragma warning restore
    }

    public class SelfAnswerContainer : NameCacheContainer<SelfAnswer>
    {
        /// <param name="callback"></param>
        public SelfAnswerContainer(BuildCacheMethod callback) : base(callback) { }

        /// <summary>
        /// 清空缓存
        /// </summary>
        public override void ClearCache()
        {
        }
    }
}
