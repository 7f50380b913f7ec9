/*
 * Builds an in-memory two-level tree of provinces and their cities/counties from two database
 * tables, and answers name lookups from it. Province nodes are keyed "省-" plus the Provinces
 * RecordID, and county nodes "县-" plus the 市县表 RecordID, so callers pass those record ids.
 */
using System.Collections.Generic;
using System.Linq;

namespace MelraBex
{
    public class ProvinceInfoCache
    {
        static CacheObjectTreeEx<DataPair> BuildCache()
        {
            var tree = new CacheObjectTreeEx<DataPair>("ROOT", "省");
            tree.BuildTree(parent =>
            {
                // The whole tree is loaded during the root's pass; for deeper levels the callback
                // adds nothing.
                if (parent.Level == 0)
                {
                    BzObject.GetQueryFormDataSets("select * from Provinces with(nolock)").NavigatorObjects((FormDataRow obj省Row) =>
                    {
                        var data = new DataPair();
                        data.Key = "省-" + obj省Row.RecordID.ToString();
                        data.Value = obj省Row.ValueString("Province");
                        var Holder = parent.Add(data.Key, data.Value, data);

                        BzObject.GetQueryFormDataSets("SELECT * FROM 市县表 with(nolock) WHERE 省={0}", obj省Row.RecordID).NavigatorObjects((FormDataRow obj县Row) =>
                        {
                            var data1 = new DataPair();
                            data1.Key = "县-" + obj县Row.RecordID.ToString();
                            data1.Value = obj县Row.ValueString("市县");
                            Holder.Add(data1.Key, data1.Value, data1);
                            return true;
                        });

                        return true;
                    });
                }
                return true;
            });

            return tree;
        }

        /// <summary>
        /// Built when the class is first used, so the first access runs every query; nothing here
        /// refreshes it later.
        /// </summary>
        public static CacheObjectTreeEx<DataPair> Cache = BuildCache();

        public static string GetCityName(int cityid)
        {
            // An unknown id gives ""; otherwise the province name and the county name are joined,
            // e.g. "A" and "B" give "A,B".
            var node = Cache.GetTreeNode("县-" + cityid.ToString());
            if (node == null)
                return "";
            else
                return node.Parent.Data.Value + "," + node.Data.Value;
        }

        public static List<DataPair> GetProvinceCityList(string Province)
        {
            // Expects the province RecordID as text, e.g. "12" reads key "省-12".
            return Cache.GetChildren("省-" + Province);
        }
    }
}
