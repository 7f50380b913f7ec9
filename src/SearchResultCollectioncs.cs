/*
 * Holds one set of search results. ObjList starts empty and holds the items, and MatchedCount is a
 * separately set total that need not equal the list size.
 */
namespace MelraBex
{
    using System.Collections.Generic;
    using System.Diagnostics;

    /// <summary>
    /// 搜索结果的集合
    /// </summary>
    [DebuggerDisplay("Count={MatchedCount}")]
    public class SearchResultCollectioncs<T>
    {
        public SearchResultCollectioncs()
        {
            ObjList = new List<T>();
        }

        /// <summary>
        /// 结果
        /// </summary>
        public List<T> ObjList { get; set; }

        /// <summary>
        /// 记录数量
        /// </summary>
        public int MatchedCount { get; set; }
    }
}
