/*
 * Runs caller-built SqlCommands on one SqlConnection made from the constructor's connection
 * string. The connection is opened just before each command and closed right after, so it stays
 * closed between calls. Non-query commands report success as a bool, and queries come back as a
 * filled DataSet or null. SaveSQLLogDetail sends a LogsInsert stored-procedure call through the
 * insert path, and GetDataTableFromQuery sends raw query text through the DataSet path.
 */
using System;

using System.Data;
using System.Data.SqlClient;

namespace MelraBex
{
    public class DirectSQLDOperations
    {
        /// <summary>
        /// Shared by every call on this instance; each method attaches the incoming command to it
        /// for the length of that call.
        /// </summary>
        private SqlConnection m_objConn = null;

        /// <summary>
        /// Only builds the connection object; nothing reaches the server until the first command
        /// runs.
        /// </summary>
        public DirectSQLDOperations(string ConnectionString)
        {
            m_objConn = new SqlConnection(ConnectionString);
        }

        /// <summary>
        /// The Closed check stops a second open attempt from throwing, since SqlConnection.Open
        /// rejects a connection that is already open.
        /// </summary>
        private void OpenConnection()
        {
            if (m_objConn.State == ConnectionState.Closed)
            {
                m_objConn.Open();
            }
        }

        /// <summary>
        /// Closes only from Open, so the extra call in each finally block does nothing once the try
        /// block has already closed.
        /// </summary>
        private void CloseConnection()
        {
            if (m_objConn.State == ConnectionState.Open)
            {
                m_objConn.Close();
            }
        }

        /// <summary>
        /// Returns true only when ExecuteNonQuery completes; any exception while opening or
        /// executing is caught and becomes false. The caller keeps ownership of the command.
        /// </summary>
        public bool ExecuteProcedure_Insert(SqlCommand objCommand)
        {
            bool insert = false;
            try
            {
                OpenConnection();
                objCommand.Connection = m_objConn;

                objCommand.ExecuteNonQuery();
                CloseConnection();

                insert = true;
            }
            catch (Exception ex)
            {
            }
            finally
            {
                // Runs on both paths, so a failing command still leaves the shared connection
                // closed for the next call.
                CloseConnection();
            }

            return insert;
        }
        /// <summary>
        /// Follows the same flow as ExecuteProcedure_Insert, so either one can run any non-query
        /// command.
        /// </summary>
        public bool ExecuteProcedure_Update(SqlCommand objCommand)
        {
            bool update = false;
            try
            {
                OpenConnection();
                objCommand.Connection = m_objConn;

                objCommand.ExecuteNonQuery();
                CloseConnection();

                update = true;
            }
            catch(Exception ex)
            {
            }
            finally
            {
                CloseConnection();
            }

            return update;
        }

        /// <summary>
        /// Fill loads each result set of the command into its own table in the DataSet. On any
        /// exception the method returns null, which GetDataTableFromQuery checks for.
        /// </summary>
        public System.Data.DataSet ExecuteDatset(SqlCommand objCommand)
        {
            try
            {
                OpenConnection();
                objCommand.Connection = m_objConn;

                SqlDataAdapter da = new SqlDataAdapter(objCommand);
                DataSet ds = new DataSet();
                da.Fill(ds);

                CloseConnection();
                return ds;
            }
            catch (Exception ex)
            {
                return null;
            }
            finally
            {
                CloseConnection();
            }
        }
        /// <summary>
        /// A null IP address or table name becomes an empty string before binding. The bool from
        /// the insert is discarded, so a failed log write is not reported to the caller.
        /// </summary>
        public void SaveSQLLogDetail(int LibraryID, string IPAddress, string TableName, DateTime CreateTime, int RecID, string Info)
        {
            if (IPAddress == null) IPAddress = "";
            if (TableName == null) TableName = "";


            using (SqlCommand cmd = new SqlCommand())
            {
                // Create command
                cmd.CommandText = "LogsInsert";
                cmd.CommandType = CommandType.StoredProcedure;

                SqlParameter objsqlparm = new SqlParameter();

                objsqlparm = new SqlParameter();
                objsqlparm.ParameterName = "@LibraryID";
                objsqlparm.SqlDbType = System.Data.SqlDbType.Int;
                objsqlparm.Value = LibraryID;
                cmd.Parameters.Add(objsqlparm);

                objsqlparm = new SqlParameter();
                objsqlparm.ParameterName = "@IPAddress";
                objsqlparm.SqlDbType = System.Data.SqlDbType.VarChar;
                // Size 20 caps the value sent: a 25-character address reaches the procedure as its
                // first 20 characters, and the table name below gets the same cap.
                objsqlparm.Size = 20;
                objsqlparm.Value = IPAddress;
                cmd.Parameters.Add(objsqlparm);

                objsqlparm = new SqlParameter();
                objsqlparm.ParameterName = "@TableName";
                objsqlparm.SqlDbType = System.Data.SqlDbType.VarChar;
                objsqlparm.Size = 20;
                objsqlparm.Value = TableName;
                cmd.Parameters.Add(objsqlparm);

                objsqlparm = new SqlParameter();
                objsqlparm.ParameterName = "@CreateTime";
                objsqlparm.SqlDbType = System.Data.SqlDbType.DateTime;
                objsqlparm.Value = CreateTime;
                cmd.Parameters.Add(objsqlparm);

                objsqlparm = new SqlParameter();
                objsqlparm.ParameterName = "@RecID";
                objsqlparm.SqlDbType = System.Data.SqlDbType.Int;
                objsqlparm.Value = RecID;
                cmd.Parameters.Add(objsqlparm);


                objsqlparm = new SqlParameter();
                objsqlparm.ParameterName = "@Info";
                // NText with no Size lets Info of any length through.
                objsqlparm.SqlDbType = System.Data.SqlDbType.NText;
                objsqlparm.Value = Info;
                cmd.Parameters.Add(objsqlparm);

                // Insert
                bool result = ExecuteProcedure_Insert(cmd);
            }
        }

        /// <summary>
        /// The text runs verbatim as a single command. The result is the first table, or null when
        /// ExecuteDatset returned null or the query produced no result set; any further result sets
        /// are dropped.
        /// </summary>
        public DataTable GetDataTableFromQuery(string query)
        {
            using (SqlCommand cmd = new SqlCommand())
            {
                cmd.CommandType = CommandType.Text;
                cmd.CommandText = query;

                DataSet ds = ExecuteDatset(cmd);
                if ((ds != null) && (ds.Tables.Count > 0))
                {
                    return ds.Tables[0];
                }
            }

            return null;
        }
    }
}
