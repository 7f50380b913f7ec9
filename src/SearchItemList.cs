/*
 * Holds search entries (name, item id, keyword) in an untyped list that also carries module,
 * group, index data, user and message context. The typed indexer returns null instead of throwing
 * for an index out of range. The INDEXTYPE constants are 1, 2 and 4, so they can be combined as
 * bit flags.
 */
using System;
using System.Collections;
using System.Data.SqlClient;
using System.Linq;
using System.Diagnostics.CodeAnalysis;

namespace MelraBex
{
    public class SearchItem
    {
        public const int INDEXTYPE_GENERAL = 1;

        public const int INDEXTYPE_IDENTITY = 2;

        public const int INDEXTYPE_UNIQUE = 4;

        public string m_Name;

        public int m_ItemID;

        public string m_Keyword;

        public SearchItem()
        {
        }
    }

    public class SearchItemList : ArrayList
    {
        public int m_ModuleID;

        public int m_GroupID;

        public int m_IndexData;

        public int m_UserID;

        public string m_Message;

        public SearchItemList()
        {
        }

        public SearchItem this[int idx]
        {
            get
            {
                if (idx < 0 || idx >= base.Count)
                {
                    return null;
                }
                return (SearchItem)base[idx];
            }
        }
    }
}
