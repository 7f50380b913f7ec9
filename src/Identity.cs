/*
 * Hands out sequential numbers per key from the ItemIdentity table and holds a row lock while a
 * number is in use. GetIdentity makes sure the key's row exists, polls until one UPDATE stamps
 * locktime and InstanceID on the row while it is unlocked or stale, then reads IDValue. The caller finishes with
 * UpdateIdentity, which stores the next value and clears the lock, or with ReleaseIdentity, which
 * clears the lock without advancing. m_Identity caches the held number, and zero means nothing is
 * held. The first GetIdentity in the process also clears every lock.
 */
namespace MelraBex
{
    using System;
    using System.Collections;
    using System.Data.SqlClient;
    using System.Threading;

    public class Identity : BzObject
    {
        /// <summary>
        /// Static, so it is shared by all instances; it is set once the first GetIdentity has run
        /// CleanAllFlag.
        /// </summary>
        private static bool m_Initialized;
        public string m_IdentityKey;
        public int m_InstanceID;
        public int m_Identity;


        public Identity(ProcessHandle ph, string key, int id)
            : base(ph)
        {
            m_IdentityKey = key;
            m_InstanceID = id;
        }

        /// <summary>
        /// Doubles each single quote so the value can sit inside a quoted SQL literal, for example
        /// O'Neil becomes O''Neil; null is returned as null.
        /// </summary>
        private static string SqlText(string value)
        {
            if (value == null)
                return null;

            return value.Replace("'", "''");
        }

        /// <summary>
        /// Clears the lock and instance on every row of the table, not just this key, and drops the
        /// cached number.
        /// </summary>
        public void CleanAllFlag()
        {
            String sql = "UPDATE ItemIdentity SET locktime=null, InstanceID=0";
            DirectExecute(sql);
            m_Identity = 0;
        }

        /// <summary>
        /// Writes back the held value plus one, so holding 41 stores 42. Only a locked row for this
        /// key is changed, and the lock is cleared in the same statement.
        /// </summary>
        public void UpdateIdentity()
        {
            if (m_Identity == 0)
                return;

            m_Identity++;
            String sql = "UPDATE ItemIdentity SET locktime=null, IDValue=" + m_Identity.ToString()
                + ", InstanceID=0 WHERE locktime is not null and ItemKey='" + SqlText(m_IdentityKey) + "'";
            DirectExecute(sql);
            m_Identity = 0;
        }

        /// <summary>
        /// Clears this key's lock and leaves IDValue as it was, so the held number will be handed
        /// out again.
        /// </summary>
        public void ReleaseIdentity()
        {
            if (m_Identity == 0)
                return;

            String sql = "UPDATE ItemIdentity SET locktime=null, InstanceID=0 WHERE locktime is not null and ItemKey='" + SqlText(m_IdentityKey) + "'";
            DirectExecute(sql);
            m_Identity = 0;
        }


        public int GetIdentity()
        {
            // A number already held is returned again without touching the table, until Update or
            // Release resets it to zero.
            if (m_Identity != 0)
                return m_Identity;

            if (!m_Initialized)
            {
                CleanAllFlag();
                m_Initialized = true;
            }
            m_Identity = 0;

            string sql = "SELECT * FROM ItemIdentity WHERE ItemKey='" + SqlText(m_IdentityKey) + "'";
            LoadData(sql);
            if (EOF)
            {
                sql = "INSERT INTO ItemIdentity (ItemKey, IDValue) values('" + SqlText(m_IdentityKey) + "', 1)";
                DirectExecute(sql);
            }
            else
                CloseQuery();

            int count = 0;
            // count++ < 10 runs the body for count 0 through 9, giving ten tries 200 ms apart,
            // about two seconds in all.
            while (count++ < 10)
            {
                // A lock older than five minutes counts as free, so an instance that never
                // released its lock blocks the key for at most five minutes.
                // The lock is taken in one UPDATE, so two callers cannot both read the same value.
                int claimed;
                using (SqlConnection conn = new SqlConnection(m_DataAccess.ConnectionString))
                using (SqlCommand cmd = new SqlCommand("UPDATE ItemIdentity SET locktime=@now, InstanceID=@instance WHERE ItemKey=@key and (locktime is null or locktime<@stale)", conn))
                {
                    cmd.Parameters.AddWithValue("@now", DateTime.Now);
                    cmd.Parameters.AddWithValue("@instance", m_InstanceID);
                    cmd.Parameters.AddWithValue("@key", m_IdentityKey);
                    cmd.Parameters.AddWithValue("@stale", DateTime.Now.AddMinutes(-5));
                    conn.Open();
                    claimed = cmd.ExecuteNonQuery();
                }
                sql = "SELECT * FROM ItemIdentity WHERE ItemKey='" + SqlText(m_IdentityKey) + "'";
                if (claimed == 0 || !LoadData(sql) || EOF)
                {
                    System.Threading.Thread.Sleep(200);
                    continue;
                }

                m_Identity = ValueInt("IDValue");
                break;
            }
            CloseQuery();

            // Stamps the lock with the current time and this instance's ID so that other callers
            // skip the row.
            if (m_Identity != 0)
            {
                sql = "UPDATE ItemIdentity SET locktime='" + DateTime.Now.ToString("s") + "', InstanceID=" + m_InstanceID.ToString() + " WHERE ItemKey='" + SqlText(m_IdentityKey) + "'";
                DirectExecute(sql);
            }
            return m_Identity;
        }
    }

    public class IdentityCollection : ArrayList
    {
        public IdentityCollection()
            : base()
        {
        }

        public Identity this[int idx]
        {
            get
            {
                // An index out of range returns null instead of throwing as ArrayList would.
                if (idx < 0 || idx >= Count)
                    return null;

                return (Identity)base[idx];
            }
        }
    }

}
