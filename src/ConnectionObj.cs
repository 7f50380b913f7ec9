/*
 * Wraps a SqlConnection so opens and closes are counted in process-wide static counters and, while
 * tracking is on, each open connection sits in the shared ConnectionList with the text that opened
 * it. Open, or CreateSqlCommand through Open, adds the connection to the counters and the list.
 * Close reverses this once per open. The two static report methods read the counters and the list
 * to show which connections are still open, one as HTML and one as plain text.
 */
using System;
using System.Linq;
using System.Text;
using System.Data.SqlClient;
using System.Threading;

namespace MelraBex
{
    /// <summary>
    /// 无锁化的数据库连接类获取的连接类
    /// </summary>
    public class ConnectionObj: ISerialCache
    {
        /// <summary>
        /// Checked separately at Open and at Close, so adding to and removing from ConnectionList
        /// each follow the flag's value at that moment.
        /// </summary>
        public static bool SYSFLAG_ENABLESQLTRACKING = true;
        public bool Running = false;
        public bool ConnectionOpen = false;
        public string QueryInfo;
        public SqlConnection m_SqlConnection;

        /// <summary>
        /// Shown in the open-failure error message to identify this connection.
        /// </summary>
        public int SerialId { get; set; }


        public ConnectionObj()
        {
        }

        public ConnectionObj(string strConn)
        {
            m_SqlConnection = new SqlConnection(strConn);
        }
        //connections log holder 心跳维护所有数据库查询日志
        public static CacheConservation<ConnectionObj> ConnectionList = new CacheConservation<ConnectionObj>(300);
        public static int m_OpenCount = 0;  //打开连接数量
        public static int m_CloseCount = 0; //关闭连接数量
        public static int m_QueryCount = 0; //查询SqlDataReader数量
        public static int m_UpdateCount = 0; //SqlDataWriter数量
        public static int m_InsertCount = 0; //SqlDataInsert数量
        public static DateTime m_StartTime = DateTime.Now; 

        /// <summary>
        /// 不应该经常调用，本方法用于月度清零
        /// </summary>
        public static void ResetOpenCount() {
            // Keeps the count of still-open connections while zeroing opens: 10 opened and 7
            // closed become 0 and -3, and the difference is still 3.
            m_CloseCount -= m_OpenCount;
            m_OpenCount = 0;
           ResetQueryCount();
        }

        
        /// <summary>
        /// 服务器启动时清零使用，不应该随便调用
        /// </summary>
        public static void CleanOpenCount() {
            // Unlike ResetOpenCount this drops the difference, so connections opened earlier will
            // push the close count above the open count when they close.
            m_OpenCount = 0;
            m_CloseCount = 0;
            ResetQueryCount();
        }

        public static void ResetQueryCount() {
            m_QueryCount = 0;
            m_UpdateCount = 0;
            m_InsertCount = 0;
        }

        /// <summary>
        /// A second Open on an already-open wrapper returns early, so QueryInfo keeps the first
        /// caller's text and the open counter is not raised again.
        /// </summary>
        public void Open(string info) {
            if (ConnectionOpen) {
                return;
            }

            m_SqlConnection.Open();
            // If the connection is not open afterwards, the error is logged and nothing is counted
            // or tracked, and ConnectionOpen stays false.
            if (!IsOpen) {
                DataProcessorsBase.PrintError("Unable to open Connection CacheIndex:{0}, Query:{1}", SerialId, info);
                return;
            }
            QueryInfo = info;
            ConnectionOpen = true;
            // Interlocked because many requests share these static counters.
            Interlocked.Increment(ref m_OpenCount);
            if (SYSFLAG_ENABLESQLTRACKING) {
                ConnectionList.AddCache(this);
            }
        }

        public void Close() {
            // The lock and the ConnectionOpen check make Close idempotent: only the first call
            // after an Open raises the close counter.
            lock (m_SqlConnection)
            {
                if (!ConnectionOpen)
                {
                    return;
                }
                if (IsOpen)
                {
                    m_SqlConnection.Close();
                }
                if (Running)
                {
                    Running = false;
                }
                ConnectionOpen = false;
                Interlocked.Increment(ref m_CloseCount);
            }
            // Removal runs outside the lock, once the flags and counters are updated.
            if (SYSFLAG_ENABLESQLTRACKING) {
                ConnectionList.RemoveCache(this);
            }
        }

        public bool IsOpen {
            get {
                if (m_SqlConnection.State == System.Data.ConnectionState.Open) {
                    return true;
                }
                return false;
            }
        }

        public int Timeout {
            get { return  m_SqlConnection.ConnectionTimeout; }
        }

        public string Database {
            get { return  m_SqlConnection.Database; }
        }


        /// <summary>
        /// 创建一个SQLCommand
        /// </summary>
        /// <param name="query"></param>
        /// <returns></returns>
        public SqlCommand CreateSqlCommand(string query, string info) {
            // Opens the connection before returning the command, so callers can execute it
            // straight away. If the wrapper was already open, the new info is not recorded.
            SqlCommand cmd = new SqlCommand(query, m_SqlConnection);
            Open(info);
            return cmd;
        }


        /// <summary>
        /// 返回C#连接池中已经连接的清单
        /// </summary>
        public static string GetOpenConnectionView() {
            System.Text.StringBuilder content = new System.Text.StringBuilder();
            content.AppendFormat("数据库连接池(打开 / 关闭):&nbsp;&nbsp;{0}&nbsp;/&nbsp;{1}<br>", m_OpenCount, m_CloseCount);
            content.AppendFormat("ENABLESQLTRACKING: {0}<br><br>", ConnectionObj.SYSFLAG_ENABLESQLTRACKING);

            // Keeps non-null cache entries that pass the end-time filter, ordered oldest first, so
            // the view lists tracked connections together with their opening text.
            var result = from ls in MelraBex.ConnectionObj.ConnectionList.CacheContainer.Where(ls => ls != null && ls.EndTime.Year < 2014).OrderBy(ls => ls.StartTime)
                         select new { Serial=ls.SerialIndex, ls.StartTime, ls.EndTime, ls.Cache.QueryInfo };
            content.Append(MelraBex.InlineGridView.GetCacheGridView("ContentCache",result));
            return content.ToString();
        }

        /// <summary>
        /// 输出数据库连接日志信息
        /// </summary>
        public static string GetOpenConnectionLogs()
        {
            System.Text.StringBuilder content = new System.Text.StringBuilder();
            // Same selection as GetOpenConnectionView, but the header uses plain-text line breaks
            // instead of HTML, for writing to a log.
            content.AppendFormat(" \r\nTime: {0} \r\n", DateTime.Now);
            content.AppendFormat("数据库连接池(打开 / 关闭) {0} / {1} \r\n", m_OpenCount, m_CloseCount);
            content.AppendFormat("ENABLESQLTRACKING: {0} \r\n", ConnectionObj.SYSFLAG_ENABLESQLTRACKING);

            var result = from ls in MelraBex.ConnectionObj.ConnectionList.CacheContainer.Where(ls => ls != null && ls.EndTime.Year < 2014).OrderBy(ls => ls.StartTime)
                         select new { Serial = ls.SerialIndex, ls.StartTime, ls.EndTime, ls.Cache.QueryInfo };
            content.Append(MelraBex.InlineGridView.GetCacheGridView("ContentCache", result));
            return content.ToString();
        }
    }
}
