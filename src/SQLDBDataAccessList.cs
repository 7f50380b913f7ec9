/*
 * Holds SQLRemotingDataAccess objects in a NameObjectCounter, reachable by position or by name. It
 * creates them under names derived from a static counter that every list shares.
 */
using System;


namespace MelraBex
{
    public class SQLDBDataAccessList : NameObjectCounter
    {
        public static int ObjectCount = 0;
        /// <summary>
        /// Out-of-range positions return null instead of throwing.
        /// </summary>
        public SQLRemotingDataAccess this[int idx]
        {              // Indexer declaration
            get
            {
                if (idx < 0 || idx >= Count)
                {
                    return null;
                }
                return (SQLRemotingDataAccess)base[idx];
            }
        }
        public SQLRemotingDataAccess this[string name]
        {              // Indexer declaration
            get
            {
                // Names are lower-cased before lookup, while Add stores names as given.
                string lowerName = name.ToLower();
                return (SQLRemotingDataAccess)base[lowerName];
            }

        }
        public void Add(string name, SQLRemotingDataAccess item)
        {
            base.Add(name, item);
        }
        /// <summary>
        /// Looks up the handle's decimal text through the string indexer.
        /// </summary>
        public SQLRemotingDataAccess GetAccessObject(int  rcHandle)
        {
            return this[rcHandle.ToString()];
        }
        /// <summary>
        /// Trace: with ObjectCount at 0, idx is 0, the counter becomes 1, the object is stored
        /// under "7902", and 0 is returned.
        /// </summary>
        public int CreateSQLDBDataAccess(string ipaddr)
        {

            SQLRemotingDataAccess access = new SQLRemotingDataAccess(1200);
            int idx=ObjectCount++;
            access.m_ObjectIdentity = (idx + 7902).ToString();
            access.m_IPAddress = ipaddr;
            Add(access.m_ObjectIdentity, access);
            return idx;
        }

    }
}
