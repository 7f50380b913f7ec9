/*
 * Rolls numeric report rows up a tree, adding each branch's children column by column into the
 * branch's own row.
 */
using System;
using System.Collections.Generic;

namespace MelraBex
{
    [System.Diagnostics.DebuggerDisplay("ID={Root.ID}, Title={Root.Title}, Count={Count}")]
    public class UnionStatisticsTree:CacheObjectTree<NumberReportLine>
    {
        public int NumberOfColmuns { get; set; }

        public UnionStatisticsTree(int id, string t):base(id,t) { }
        /// <summary>
        /// 计算节点数据的合集
        /// </summary>
        public void CalculateSummery()
        {
            try
            {
                // Deepest branches first, so a parent sums children whose own totals are already
                // in place.
                List<CacheTreeNode<NumberReportLine>> NodeList = GetListWithoutLeaves();
                NodeList.Sort((objA, objB) => objB.Level - objA.Level);
                double value = 0.0;
                foreach (CacheTreeNode<NumberReportLine> node in NodeList)
                {
                    if (node.Children == null) continue;
                    // A branch without a row gets a new one sized to NumberOfColmuns.
                    if (node.Data == null)
                        node.Data = new NumberReportLine(NumberOfColmuns);

                    for (int i = 0; i < node.Data.m_ItemList.Length; i++)
                    {
                        value = 0.0;
                        foreach (var n in node.Children)
                        {
                            if (n.Data != null)
                                value = value + n.Data.m_ItemList[i];
                        }
                        // The sum is added to the branch's existing value rather than assigned: a
                        // branch holding 1 with children 3 and 4 ends at 8. Disabled children are
                        // summed too, and each child needs at least as many columns as the parent.
                        node.Data.m_ItemList[i] += value;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception stops the roll-up where it occurred and goes to DumpError.
                DataProcessorsBase.DumpError(ex, "CalculateSummery");
            }
        }
    }
}
