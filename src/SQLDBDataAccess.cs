/*
 * Runs SQL Server queries, inserts, binary reads and writes, and stored procedures through
 * SqlClient, with each database connection wrapped in a ConnectionObj. OpenConnection stores the
 * connection string and builds one shared connection. Most one-shot calls borrow a connection from
 * GetNewConnection and close it in a finally block; GetNewConnection returns the shared connection
 * when it is not open and a fresh one otherwise. ReadQuery(string) and
 * ExecuteQueryByStoreProcedure work differently: they leave an open SqlDataReader in m_DataReader,
 * already on its first row. The reader accessors, GetResultsFormDataSets and GetResultsFormDataRow
 * then consume that reader until CloseQuery releases it. LastQueryString is overwritten at the
 * start of each call, and the write paths also pass it to the asynchronous SQL log when
 * ActiveUserList.SYSFLAG_SQLUPDATELOG is set.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using System.Data.OleDb;
using System.Data.Common;
using System.Xml;
using System.Threading;
using System.Collections.Concurrent;

namespace MelraBex
{
    /// <summary>
    /// An instance holds one current reader and one shared connection, so it carries the state of a
    /// single result set at a time; each call that opens a reader assigns a new one to
    /// m_DataReader.
    /// </summary>
    public class SQLDBDataAccess : DataAccess
    {
        /// <summary>
        /// Reader left open by ReadQuery(string) and ExecuteQueryByStoreProcedure; null means no
        /// active result, and most accessors below then answer as if empty (0 fields, null names
        /// and values).
        /// </summary>
        public SqlDataReader m_DataReader;
        /// <summary>
        /// Shared connection built by OpenConnection; GetNewConnection hands it out while it is not
        /// open, and CloseQuery closes it when a reader sequence ends.
        /// </summary>
        public ConnectionObj m_SqlConnection;

        /// <summary>
        /// Only forwards timeout to the base DataAccess constructor; the command methods below take
        /// their timeout from m_CommandTimeout.
        /// </summary>
        public SQLDBDataAccess(int timeout) : base(timeout)
        {
        }

        /// <summary>
        /// Normalises the connection string and creates the shared ConnectionObj without running
        /// any query; the LastQueryString it leaves is a timestamp and the database name, not SQL.
        /// </summary>
        public override void OpenConnection(string txt)
        {
            // The match is case-insensitive and finds 'provider' anywhere in the text, so
            // 'Provider=SQLOLEDB;Data Source=srv' is rewritten; a null string skips this step and
            // is stored as it is.
            if (txt != null && txt.IndexOf("provider", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                // an OLE DB form (Provider=sqloledb;...): SqlClient takes no Provider=
                DbConnectionStringBuilder builder = new DbConnectionStringBuilder();
                // Parsing splits the text into key/value pairs; text that is not valid
                // connection-string syntax makes this assignment throw, and nothing is stored.
                builder.ConnectionString = txt;
                // Removes only a key named provider; if 'provider' matched only inside another
                // value, the rebuilt string keeps every pair.
                builder.Remove("provider");
                // For 'Provider=SQLOLEDB;Data Source=srv' the rebuilt string carries only the Data
                // Source pair, which SqlClient accepts.
                txt = builder.ConnectionString;
            }
            ConnectionString = txt;
            m_SqlConnection = new ConnectionObj( ConnectionString);
            // Holds the setup time and the database name until the first query overwrites it.
            LastQueryString = DateTime.Now.ToString() + ": " + m_SqlConnection.Database;
        }

        #region READER
        /// <summary>
        /// Releases the current reader and then the shared connection; it ends each reader sequence
        /// started by ReadQuery(string) or ExecuteQueryByStoreProcedure.
        /// </summary>
        public override void CloseQuery()
        {
            // Errors from closing the reader are swallowed so that the connection below still gets
            // closed.
            try
            {
                if (m_DataReader != null)
                {
                    m_DataReader.Close();
                    m_DataReader = null;
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                // Clears the field even when Close threw, so HasData reports false afterwards.
                m_DataReader = null;
            }

            // Runs whether or not a reader existed, so CloseQuery also closes the shared
            // connection after an aborted or empty read.
            if (m_SqlConnection != null)
                m_SqlConnection.Close();
        }

        /// <summary>
        /// Reports only whether a reader object is held, not whether it has rows or is positioned
        /// on one.
        /// </summary>
        public override bool HasData()
        {
            if (m_DataReader != null) return true;
            return false;
        }

        /// <summary>
        /// Returns 0 without a reader, which makes BuildDataDefine produce an empty definition.
        /// </summary>
        public override int FieldCount()
        {
            if (m_DataReader == null) return 0;
            return m_DataReader.FieldCount;
        }

        /// <summary>
        /// Without a reader this returns null; otherwise it returns the name of the column at
        /// zero-based position idx.
        /// </summary>
        public override string GetName(int idx)
        {
            if (m_DataReader == null) return null;
            return m_DataReader.GetName( idx);
        }

        /// <summary>
        /// Unlike its neighbours this has no null check, so it needs an active reader; an int
        /// column gives TypeCode.Int32, and a varbinary column gives TypeCode.Object because byte[]
        /// has no dedicated code.
        /// </summary>
        public override TypeCode GetTypeCode(int idx)
        {
            Type t = m_DataReader.GetFieldType(idx);
            return Type.GetTypeCode(t);
        }

        /// <summary>
        /// Without a reader this returns 0, the same value a real first column would give.
        /// </summary>
        public override int GetOrdinal(string name)
        {
            if (m_DataReader == null) return 0;
            return m_DataReader.GetOrdinal( name);
        }

        /// <summary>
        /// Reads by column name from the current row; a database NULL comes back as DBNull.Value,
        /// which the FormData helpers below turn into null.
        /// </summary>
        public override object DBObject(string name)
        {
            if (m_DataReader == null) return null;
            return m_DataReader[name];
        }

        /// <summary>
        /// Reads by ordinal from the current row; the index must be below FieldCount, and
        /// DBNull.Value stands for NULL.
        /// </summary>
        public override object DBObject(int idx)
        {
            if (m_DataReader == null) return null;
            return m_DataReader[idx];
        }
        #endregion

        #region Thread Mode
        /// <summary>
        /// Returns the shared connection while it is closed, so sequential calls keep reusing one
        /// object. Once it is open, for example while a reader from ReadQuery(string) is live, each
        /// call gets its own ConnectionObj on the same connection string. Callers close whichever
        /// object they were given.
        /// </summary>
        public override ConnectionObj GetNewConnection()
        {
            if (!m_SqlConnection.IsOpen) return m_SqlConnection;
            return new ConnectionObj(ConnectionString);
        }
        #endregion

        /// <summary>
        /// Returns the first column of the first row; as with SqlCommand.ExecuteScalar, no rows
        /// gives null and a NULL value gives DBNull.Value.
        /// </summary>
        public override object ExecuteScalar(string quertstr)
        {
            LastQueryString = quertstr;

            ConnectionObj obj = GetNewConnection();
            try
            {
                using (SqlCommand command = obj.CreateSqlCommand(quertstr, LastQueryString))
                {
                    command.CommandTimeout = m_CommandTimeout;
                    obj.Running = true;
                    object o = command.ExecuteScalar();
                    obj.Running = false;
                    return o;
                }
            }
            finally
            {
                // Runs on success and failure alike, and also applies when the object is the
                // shared connection handed out by GetNewConnection.
                obj.Close();
            }
        }

        /// <summary>
        /// EXECUTE QUERY
        /// </summary>
        /// <param name="text">Query String</param>
        /// <returns></returns>
        public override bool Execute(string text)
        {
            // Runs a statement that returns no rows; success gives true and failures surface as
            // exceptions, so the method never returns false.
            LastQueryString = text;

            // The log call is made before execution, so a statement that later fails has still
            // been passed to the logger.
            if (ActiveUserList.SYSFLAG_SQLUPDATELOG)
            {
                DataProcessorsBase.AsyncSaveSQLDetailLogs(LastQueryString, null);
            }

            ConnectionObj obj = GetNewConnection();
            try
            {
                using (SqlCommand command = obj.CreateSqlCommand(text, LastQueryString))
                {
                    // Unlike SimpleInsert, this applies the configured command timeout.
                    command.CommandTimeout = m_CommandTimeout;
                    obj.Running = true;
                    command.ExecuteNonQuery();
                    obj.Running = false;
                    return true;
                }
            }
            finally
            {
                obj.Close();
            }
        }

        /// <summary>
        /// Reflects only the shared connection, not the extra connections GetNewConnection may
        /// create.
        /// </summary>
        public override bool IsConnectionOpen()
        {
            return m_SqlConnection.IsOpen;
        }

        /// <summary>
        /// Same flow as Execute, but it returns nothing and does not set CommandTimeout, so the
        /// command keeps the timeout it was created with.
        /// </summary>
        public override void SimpleInsert(string sqlstring)
        {
            LastQueryString = sqlstring;

            if (ActiveUserList.SYSFLAG_SQLUPDATELOG)
            {
                DataProcessorsBase.AsyncSaveSQLDetailLogs(LastQueryString, null);
            }

            ConnectionObj obj = GetNewConnection();

            try
            {
                using (SqlCommand command = obj.CreateSqlCommand(sqlstring, LastQueryString))
                {
                    obj.Running = true;
                    command.ExecuteNonQuery();
                    obj.Running = false;
                }
            }
            finally
            {
                obj.Close();
            }
        }

        /// <summary>
        /// Runs an insert and returns the identity value it produced, or 0 when no value is read.
        /// </summary>
        public override int ExecuteInsert(string sqlstring)
        {
            LastQueryString = sqlstring;

            if (ActiveUserList.SYSFLAG_SQLUPDATELOG)
            {
                DataProcessorsBase.AsyncSaveSQLDetailLogs(LastQueryString, null);
            }

            string query = "";
            int rID = 0;
            ConnectionObj obj = GetNewConnection();
            SqlDataReader dr = null;

            try
            {
                // Builds one batch, so 'INSERT INTO T(a) VALUES(1)' becomes 'SET NOCOUNT ON;
                // INSERT INTO T(a) VALUES(1); SELECT @@IDENTITY AS NewID;'. NOCOUNT suppresses
                // row-count messages, and @@IDENTITY is the last identity the session produced,
                // including one produced by a trigger.
                query = "SET NOCOUNT ON; " + sqlstring + "; SELECT @@IDENTITY AS NewID;";

                using (SqlCommand command = obj.CreateSqlCommand(query, LastQueryString))
                {
                    obj.Running = true;
                    // A reader, not ExecuteNonQuery, is needed so the row from the trailing SELECT
                    // can be read.
                    dr = command.ExecuteReader();
                    obj.Running = false;

                    // @@IDENTITY comes back as a decimal, so Convert.ToInt32 is used rather than a
                    // cast; a NULL or an empty result leaves rID at 0, and a value beyond int
                    // range makes the conversion throw.
                    if (dr.Read() && dr[0] != Convert.DBNull) 
                        rID = Convert.ToInt32(dr[0]);
                }
            }
            finally
            {
                // The reader is closed before the connection; dr is still null if ExecuteReader
                // threw.
                if (dr != null) 
                    dr.Close();

                obj.Close();
            }

            return rID;
        }

        /// <summary>
        /// Unlike ExecuteInsert, no identity query is added: the id must come from the first column
        /// of the first row that the caller's own SQL returns. With no result set Read is false and
        /// 0 is returned.
        /// </summary>
        public override int ExecuteInsertWithTrigger(string sqlstring)
        {
            LastQueryString = sqlstring;

            if (ActiveUserList.SYSFLAG_SQLUPDATELOG)
            {
                DataProcessorsBase.AsyncSaveSQLDetailLogs(LastQueryString, null);
            }

            string query = "";
            int rID = 0;
            ConnectionObj obj = GetNewConnection();
            SqlDataReader dr = null;

            try
            {
                // Only SET NOCOUNT ON is prefixed, so the first result the reader sees comes from
                // the caller's statement.
                query = "SET NOCOUNT ON; " + sqlstring;

                using (SqlCommand command = obj.CreateSqlCommand(query, LastQueryString))
                {
                    obj.Running = true;
                    dr = command.ExecuteReader();
                    obj.Running = false;

                    if (dr.Read() && dr[0] != Convert.DBNull)
                        rID = Convert.ToInt32(dr[0]);
                }
            }
            finally
            {
                if (dr != null)
                    dr.Close();

                obj.Close();
            }

            return rID;
        }

        /// <summary>
        /// Reads one cached file record from the first row, which must carry Bitmap, CreateTime,
        /// Ext and recordid columns; a query with no rows returns null.
        /// </summary>
        public override FileCacheItem GetFileCacheItem(string querystring)
        {
            LastQueryString = querystring;
            ConnectionObj obj = GetNewConnection();
            try
            {
                using (SqlCommand command = obj.CreateSqlCommand(querystring, LastQueryString))
                {
                    SqlDataReader dr = command.ExecuteReader();
                    // Only the first row is used, even when the query returns more.
                    if (dr.HasRows)
                    {
                        dr.Read();

                        // Direct casts: a NULL Bitmap or CreateTime, or a column of another type,
                        // throws InvalidCastException, which propagates after the connection is
                        // closed.
                        FileCacheItem fi = new FileCacheItem((byte[])dr["Bitmap"]);

                        fi.LastWriteTime = (DateTime)(dr["CreateTime"]);
                        // Only trailing spaces are trimmed, so padding such as that from a
                        // fixed-width column goes away: 'png ' becomes 'png'.
                        fi.Ext = ((string)dr["Ext"]).TrimEnd();
                        fi.ContentID = dr["recordid"].ToString();

                        return fi;
                    }
                }
            }
            finally
            {
                obj.Close();
            }
            return null;
        }

        /// <summary>
        /// With no rows ExecuteScalar gives null and the cast passes it through, but a NULL value
        /// (DBNull.Value) makes the cast throw.
        /// </summary>
        public override byte[] ReadImage(string querystring)
        {
            LastQueryString = querystring;
            ConnectionObj obj = GetNewConnection();
            try
            {
                using (SqlCommand command = obj.CreateSqlCommand(querystring, LastQueryString))
                {
                    obj.Running = true;
                    return (Byte[])command.ExecuteScalar();
                }
            }
            finally
            {
                // Reset in finally, so Running is cleared even when the query throws.
                obj.Running = false;
                obj.Close();
            }
        }

        /// <summary>
        /// Fetches one binary cell by table, column and RecordID, returning null when the row is
        /// absent, the value is NULL, or any exception occurs, because the catch swallows every
        /// error.
        /// </summary>
        public override byte[] ReadBinaryData(string tablename, string columnname, int recordid)
        {
            LastQueryString = "ReadBinaryData, recordid: " + recordid.ToString();

            ConnectionObj obj = GetNewConnection();
            try
            {
                // The command below is bound straight to the inner SqlConnection, so that
                // connection must be open before ExecuteReader.
                obj.Open(LastQueryString);
                // Table and column names are joined into the text, and the int id formats as
                // digits: ('Docs','Body',7) gives 'SELECT Body FROM Docs WHERE RecordID=7'.
                using (SqlCommand command = new SqlCommand("SELECT " + columnname + " FROM " + tablename + " WHERE RecordID=" + recordid.ToString(), obj.m_SqlConnection))
                {
                    byte[] rections = null;
                    obj.Open(LastQueryString);
                    obj.Running = true;
                    // SequentialAccess streams columns in order; IsDBNull(0) is checked before
                    // GetValue(0) on the same column, which keeps the forward-only order this mode
                    // requires, and GetValue still returns the whole value.
                    SqlDataReader dr = command.ExecuteReader(CommandBehavior.SequentialAccess);
                    obj.Running = false;
                    if (dr.Read() && !dr.IsDBNull(0))
                    {
                        rections = (byte[])dr.GetValue(0);
                    }
                    // Still null here when no row matched or the value was NULL.
                    return rections;
                }
            }
            catch
            {
            }
            finally
            {
                obj.Close();
            }
            return null;
        }

        /// <summary>
        /// Overwrites one binary cell through a DataSet round trip: it loads the row with a SELECT,
        /// assigns the new bytes, and lets SqlDataAdapter.Update send a parameterised UPDATE. It
        /// returns true once Update completes, and false when no row has that recordid or when the
        /// catch swallows an exception.
        /// </summary>
        public override bool WriteBinaryData(string tablename, string columnname, int recordid, byte[] binarydata)
        {
            LastQueryString = "WriteBinaryData, recordid: " + recordid.ToString();
            ConnectionObj obj = GetNewConnection();

            try
            {
                // Running is set before the connection opens and stays set through the whole
                // fill-and-update sequence, until finally.
                obj.Running = true;
                obj.Open(LastQueryString);

                SqlDataAdapter da = new SqlDataAdapter();

                using (SqlCommand cmd = new SqlCommand())
                {
                    cmd.CommandText = "SELECT " + columnname + " FROM " + tablename + " WHERE recordid=" + recordid.ToString();
                    cmd.Connection = obj.m_SqlConnection;
                    da.SelectCommand = cmd;

                    // Maps the adapter's default source name 'Table' to a DataTable named after
                    // tablename, with both listed columns mapped to themselves.
                    da.TableMappings.AddRange(new System.Data.Common.DataTableMapping[] {
                    new System.Data.Common.DataTableMapping("Table", tablename, new System.Data.Common.DataColumnMapping[] {
                    new System.Data.Common.DataColumnMapping(columnname, columnname) ,
                    new System.Data.Common.DataColumnMapping("recordid", "recordid") })});

                    DataSet dsQuiz = new DataSet();

                    // Filled rows start as Unchanged, so a later value change is what marks a row
                    // as needing an update.
                    da.Fill(dsQuiz, tablename);
                    // Fill creates the table from the result schema even when no row matches, so
                    // an absent record shows up as Rows.Count == 0.
                    DataTable dtblQuiz = dsQuiz.Tables[0];
                    if (dsQuiz.Tables.Count > 0 && dtblQuiz.Rows.Count > 0)
                    {
                        using (SqlCommand updateCommand = new SqlCommand())
                        {
                            // The column name serves as both column and parameter name: column
                            // Body on table Docs gives 'UPDATE Docs SET Body=@Body WHERE
                            // recordid=7', and the bytes travel as a parameter, not as text.
                            updateCommand.CommandText = "UPDATE " + tablename + " SET " + columnname + "=@" + columnname + " WHERE recordid=" + recordid.ToString();
                            updateCommand.Connection = obj.m_SqlConnection;
                            // Size -1 means varbinary(max), and the source column ties the
                            // parameter to the DataRow value that Update reads for each modified
                            // row.
                            updateCommand.Parameters.Add(new SqlParameter("@" + columnname, SqlDbType.VarBinary, -1, columnname));
                            da.UpdateCommand = updateCommand;

                            // The assignment marks the row Modified, which is what makes da.Update
                            // issue the UPDATE; an unchanged row would produce no command.
                            dtblQuiz.Rows[0][columnname] = binarydata;
                            da.Update(dsQuiz, tablename);
                        }
                        // Reached only after Update returns without throwing; exceptions skip to
                        // the catch and end in false.
                        return true;
                    }
                }
            }
            catch
            {
            }
            finally
            {
                // Reset in finally, so a failure and the no-row case both clear Running.
                obj.Running = false;
                obj.Close();
            }
            return false;
        }

        /// <summary>
        /// Advances the current reader and returns false once the rows run out; it needs
        /// m_DataReader to be set, and GetResultsFormDataSets relies on it to step through rows.
        /// </summary>
        public override bool ReadQuery()
        {
            return m_DataReader.Read();
        }

        /// <summary>
        /// Runs the query on the shared connection and leaves the reader open in m_DataReader,
        /// already on its first row; true means that row exists. The caller reads the row with
        /// DBObject or the FormData helpers, advances with ReadQuery(), and ends with CloseQuery,
        /// which closes both the reader and the connection.
        /// </summary>
        public override bool ReadQuery(string quertstr)
        {
            LastQueryString = quertstr;
            using (SqlCommand command = m_SqlConnection.CreateSqlCommand(quertstr, LastQueryString))
            {
                command.CommandTimeout = m_CommandTimeout;
                m_SqlConnection.Running = true;
                m_DataReader = command.ExecuteReader();
                m_SqlConnection.Running = false;
                return m_DataReader.Read();
            }
        }

        /// <summary>
        /// Fills a DataSet on the shared connection and returns its first table; a batch that
        /// yields no result set leaves the DataSet without tables, and Tables[0] then throws.
        /// </summary>
        public override DataTable GetSQLDataSetTable(string quertstr)
        {
            LastQueryString = quertstr;
            m_SqlConnection.Running = true;
            m_SqlConnection.Open(LastQueryString);
            // Fill leaves an already open connection open, so the explicit Close below is what
            // ends it.
            SqlDataAdapter da = new SqlDataAdapter(quertstr, m_SqlConnection.m_SqlConnection);
            DataSet ds = new DataSet();
            da.Fill(ds);
            m_SqlConnection.Running = false;
            m_SqlConnection.Close();
            return ds.Tables[0];
        }

        /// <summary>
        /// Same as GetSQLDataSetTable, but it returns every result set of the batch as its own
        /// table (Table, Table1, ...) and closes the shared connection in finally.
        /// </summary>
        public override DataSet GetSQLDataSet(string quertstr)
        {
            LastQueryString = quertstr;

            m_SqlConnection.Running = true;
            m_SqlConnection.Open(LastQueryString);
            try
            {
                SqlDataAdapter da = new SqlDataAdapter(quertstr, m_SqlConnection.m_SqlConnection);
                DataSet ds = new DataSet();
                da.Fill(ds);
                m_SqlConnection.Running = false;
                return ds;
            }
            finally
            {
                m_SqlConnection.Close();
            }
        }

        /// <summary>
        /// Calls a stored procedure, returns the first column of its first row, and copies output
        /// parameter values back into the given SPParameterList. Input parameters whose value is
        /// null, string-typed inputs that IsEmpty reports as empty, and dates before 1900 are not
        /// added to the command at all.
        /// </summary>
        public override object ExecuteStoreProcedure(string procedure, SPParameterList parameter)
        {
            LastQueryString = "StoreProcedure: " + procedure;

            if (ActiveUserList.SYSFLAG_SQLUPDATELOG)
            {
                DataProcessorsBase.AsyncSaveSQLDetailLogs(LastQueryString, null);
            }

            ConnectionObj obj = GetNewConnection();

            try
            {
                using (SqlCommand command = obj.CreateSqlCommand(procedure, LastQueryString))
                {
                    command.CommandType = CommandType.StoredProcedure;

                    // When Utils.IsDevelopmentSite is set, the timeout drops to 5 seconds; no
                    // other method in this class does this.
                    if (Utils.IsDevelopmentSite)
                        command.CommandTimeout = 5;
                    else
                        command.CommandTimeout = m_CommandTimeout;

                    if (parameter != null)
                    {
                        // Each DBParameter becomes a new SqlParameter. The m_Type chain below
                        // picks its SqlDbType, and any type not listed falls back to fixed-length
                        // Char; every direction other than input is sent as Output.
                        for (int i = 0; i < parameter.Count; ++i)
                        {
                            DBParameter dbp = parameter[i];
                            SqlParameter mycommand = new SqlParameter();
                            if (dbp.m_Direction == DBParameter.InputParameter)
                            {
                                if (dbp.m_Value == null) continue;  // 如果输入参数为空，则用默认值。

                                mycommand.Direction = ParameterDirection.Input;
                            }
                            else mycommand.Direction = ParameterDirection.Output;

                            mycommand.ParameterName = dbp.m_Name;

                            // Number maps to int and id to bigint; values are assigned as they
                            // are, and SqlClient converts them when the command runs.
                            if (dbp.m_Type == DBParameter.DB_Number)
                            {
                                mycommand.SqlDbType = SqlDbType.Int;
                                mycommand.Value = dbp.m_Value;
                            }
                            else if (dbp.m_Type == DBParameter.DB_id)
                            {
                                mycommand.SqlDbType = SqlDbType.BigInt;
                                mycommand.Value = dbp.m_Value;
                            }
                            else if (dbp.m_Type == DBParameter.DB_Float)
                            {
                                mycommand.SqlDbType = SqlDbType.Float;
                                mycommand.Value = dbp.m_Value;
                            }
                            else if (dbp.m_Type == DBParameter.DB_Char)
                            {
                                if (dbp.m_Direction == DBParameter.InputParameter && dbp.IsEmpty()) continue;   // 如果输入参数为空， 则用默认值。

                                mycommand.SqlDbType = SqlDbType.VarChar;
                                // m_Size is applied as given here, while
                                // ExecuteQueryByStoreProcedure sets Size only when it is positive.
                                mycommand.Size = dbp.m_Size;
                                mycommand.Value = dbp.m_Value;
                            }
                            else if (dbp.m_Type == DBParameter.DB_NVarChar)
                            {
                                if (dbp.m_Direction == DBParameter.InputParameter && dbp.IsEmpty()) continue;

                                mycommand.SqlDbType = SqlDbType.NVarChar;
                                mycommand.Size = dbp.m_Size;
                                mycommand.Value = dbp.m_Value;
                            }
                            else if (dbp.m_Type == DBParameter.DB_Date)
                            {
                                try
                                {
                                    // Convert.ToDateTime accepts DateTime values or parseable
                                    // strings, and null gives DateTime.MinValue (year 1), so a
                                    // null date is skipped even for an output parameter. An
                                    // unparseable value throws into the empty catch and leaves the
                                    // parameter with only its name and direction.
                                    DateTime DBDate = Convert.ToDateTime(dbp.m_Value);
                                    if (DBDate.Year < 1900) continue;

                                    mycommand.SqlDbType = SqlDbType.DateTime;
                                    mycommand.Value = dbp.m_Value;
                                }
                                catch (Exception)
                                {
                                }
                            }
                            else if (dbp.m_Type == DBParameter.DB_Image)
                            {
                                // Image, NText and XML values pass through without an emptiness
                                // check or a size.
                                mycommand.SqlDbType = SqlDbType.Image;
                                mycommand.Value = dbp.m_Value;
                            }
                            else if (dbp.m_Type == DBParameter.DB_NText)
                            {
                                mycommand.SqlDbType = SqlDbType.NText;
                                mycommand.Value = dbp.m_Value;
                            }
                            else if (dbp.m_Type == DBParameter.DB_XML)
                            {
                                mycommand.SqlDbType = SqlDbType.Xml;
                                mycommand.Value = dbp.m_Value;
                            }
                            else
                            {
                                if (dbp.m_Direction == DBParameter.InputParameter && dbp.IsEmpty()) continue;

                                mycommand.SqlDbType = SqlDbType.Char;
                                mycommand.Size = dbp.m_Size;
                                mycommand.Value = dbp.m_Value;
                            }


                            command.Parameters.Add(mycommand);
                        }
                    }
                    m_SqlConnection.Running = true;
                    // ExecuteScalar completes the call, so output parameter values are available
                    // once it returns; a procedure without a result set gives null.
                    object v = command.ExecuteScalar();
                    m_SqlConnection.Running = false;
                    // Copies outputs back by name. Number and id go through the integer helper,
                    // Float through the float helper, and Date through the date helper. Char,
                    // NVarChar and every other type go through the string helper, while Image
                    // values are left unchanged.
                    for (int i = 0; parameter != null && i < parameter.Count; ++i)
                    {
                        DBParameter dbp = parameter[i];
                        if (dbp.m_Direction != DBParameter.InputParameter)
                        {
                            if (dbp.m_Type == DBParameter.DB_Number)
                            {
                                dbp.m_Value = Utils.GetObjectIntegerValue(command.Parameters[dbp.m_Name].Value);
                            }
                            else if (dbp.m_Type == DBParameter.DB_id)
                            {
                                dbp.m_Value = Utils.GetObjectIntegerValue(command.Parameters[dbp.m_Name].Value);
                            }
                            else if (dbp.m_Type == DBParameter.DB_Float)
                            {
                                dbp.m_Value = Utils.GetObjectFloatValue(command.Parameters[dbp.m_Name].Value);
                            }
                            else if (dbp.m_Type == DBParameter.DB_Char)
                            {
                                dbp.m_Value = Utils.GetObjectStringValue(command.Parameters[dbp.m_Name].Value);
                            }
                            else if (dbp.m_Type == DBParameter.DB_NVarChar)
                            {
                                dbp.m_Value = Utils.GetObjectStringValue(command.Parameters[dbp.m_Name].Value);
                            }
                            else if (dbp.m_Type == DBParameter.DB_Date)
                            {
                                dbp.m_Value = Utils.GetObjectDateTimeValue(command.Parameters[dbp.m_Name].Value);
                            }
                            else if (dbp.m_Type == DBParameter.DB_Image)
                            {
                            }
                            else
                            {
                                dbp.m_Value = Utils.GetObjectStringValue(command.Parameters[dbp.m_Name].Value);
                            }
                        }
                    }
                    return v;
                }
            }
            finally
            {
                obj.Close();
            }
        }

        /// <summary>
        /// Builds parameters the same way as ExecuteStoreProcedure, but without the development
        /// timeout, and fills a DataSet with every result set the procedure returns; output values
        /// are not copied back into the list.
        /// </summary>
        public override DataSet StoreProcedureGetDataSet(string procedure, SPParameterList parameter)
        {
            LastQueryString = "StoreProcedure: " + procedure;

            if (ActiveUserList.SYSFLAG_SQLUPDATELOG)
            {
                DataProcessorsBase.AsyncSaveSQLDetailLogs(LastQueryString, null);
            }
            ConnectionObj obj = GetNewConnection();

            try
            {
                using (SqlCommand command = obj.CreateSqlCommand(procedure, LastQueryString))
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandTimeout = m_CommandTimeout;
                    if (parameter != null)
                    {
                        for (int i = 0; i < parameter.Count; ++i)
                        {
                            DBParameter dbp = parameter[i];
                            SqlParameter mycommand = new SqlParameter();
                            if (dbp.m_Direction == DBParameter.InputParameter)
                            {
                                if (dbp.m_Value == null) continue;
                                mycommand.Direction = ParameterDirection.Input;
                            }
                            else mycommand.Direction = ParameterDirection.Output;

                            mycommand.ParameterName = dbp.m_Name;

                            if (dbp.m_Type == DBParameter.DB_Number)
                            {
                                mycommand.SqlDbType = SqlDbType.Int;
                                mycommand.Value = dbp.m_Value;
                            }
                            else if (dbp.m_Type == DBParameter.DB_id)
                            {
                                mycommand.SqlDbType = SqlDbType.BigInt;
                                mycommand.Value = dbp.m_Value;
                            }
                            else if (dbp.m_Type == DBParameter.DB_Float)
                            {
                                mycommand.SqlDbType = SqlDbType.Float;
                                mycommand.Value = dbp.m_Value;
                            }
                            else if (dbp.m_Type == DBParameter.DB_Char)
                            {
                                if (dbp.m_Direction == DBParameter.InputParameter && dbp.IsEmpty()) continue;
                                mycommand.SqlDbType = SqlDbType.VarChar;
                                mycommand.Size = dbp.m_Size;
                                mycommand.Value = dbp.m_Value;
                            }
                            else if (dbp.m_Type == DBParameter.DB_NVarChar)
                            {
                                if (dbp.m_Direction == DBParameter.InputParameter && dbp.IsEmpty()) continue;

                                mycommand.SqlDbType = SqlDbType.NVarChar;
                                mycommand.Size = dbp.m_Size;
                                mycommand.Value = dbp.m_Value;
                            }
                            else if (dbp.m_Type == DBParameter.DB_Date)
                            {
                                try
                                {
                                    DateTime DBDate = Convert.ToDateTime(dbp.m_Value);
                                    if (DBDate.Year < 1900) continue;

                                    mycommand.SqlDbType = SqlDbType.DateTime;
                                    mycommand.Value = dbp.m_Value;
                                }
                                catch (Exception)
                                {
                                }
                            }
                            else if (dbp.m_Type == DBParameter.DB_Image)
                            {
                                mycommand.SqlDbType = SqlDbType.Image;
                                mycommand.Value = dbp.m_Value;
                            }
                            else if (dbp.m_Type == DBParameter.DB_NText)
                            {
                                mycommand.SqlDbType = SqlDbType.NText;
                                mycommand.Value = dbp.m_Value;
                            }
                            else if (dbp.m_Type == DBParameter.DB_XML)
                            {
                                mycommand.SqlDbType = SqlDbType.Xml;
                                mycommand.Value = dbp.m_Value;
                            }
                            else
                            {
                                if (dbp.m_Direction == DBParameter.InputParameter && dbp.IsEmpty()) continue;

                                mycommand.SqlDbType = SqlDbType.Char;
                                mycommand.Size = dbp.m_Size;
                                mycommand.Value = dbp.m_Value;
                            }

                            command.Parameters.Add(mycommand);
                        }
                    }
                    m_SqlConnection.Running = true;
                    // Wrapping the command lets Fill run it on the command's connection; Fill
                    // opens a closed connection and closes it again afterwards, and leaves an open
                    // one open.
                    SqlDataAdapter da = new SqlDataAdapter(command);
                    DataSet ds = new DataSet();
                    da.Fill(ds);
                    m_SqlConnection.Running = false;
                    return ds;
                }
            }
            finally
            {
                obj.Close();
            }
        }

        /// <summary>
        /// Calls a stored procedure and keeps its reader open in m_DataReader on the first row,
        /// returning whether that row exists; the rows are then read like ReadQuery(string) results
        /// and released with CloseQuery.
        /// </summary>
        public override bool ExecuteQueryByStoreProcedure(string procedure, SPParameterList parameter)
        {
            LastQueryString = "StoreProcedure: " + procedure;

            if (ActiveUserList.SYSFLAG_SQLUPDATELOG)
            {
                DataProcessorsBase.AsyncSaveSQLDetailLogs(LastQueryString, null);
            }

            using (SqlCommand command = GetNewConnection().CreateSqlCommand(procedure, LastQueryString))
            {
                command.CommandType = CommandType.StoredProcedure;
                command.CommandTimeout = m_CommandTimeout;
                if (parameter != null)
                {
                    for (int i = 0; i < parameter.Count; ++i)
                    {
                        DBParameter dbp = parameter[i];
                        SqlParameter mycommand = new SqlParameter();
                        if (dbp.m_Direction == DBParameter.InputParameter)
                        {
                            if (dbp.m_Value == null) continue;
                            mycommand.Direction = ParameterDirection.Input;
                        }
                        else mycommand.Direction = ParameterDirection.Output;

                        mycommand.ParameterName = dbp.m_Name;

                        if (dbp.m_Type == DBParameter.DB_Number)
                        {
                            mycommand.SqlDbType = SqlDbType.Int;
                            mycommand.Value = dbp.m_Value;
                        }
                        else if (dbp.m_Type == DBParameter.DB_id)
                        {
                            mycommand.SqlDbType = SqlDbType.BigInt;
                            mycommand.Value = dbp.m_Value;
                        }
                        else if (dbp.m_Type == DBParameter.DB_Float)
                        {
                            mycommand.SqlDbType = SqlDbType.Float;
                            mycommand.Value = dbp.m_Value;
                        }
                        else if (dbp.m_Type == DBParameter.DB_Char)
                        {
                            if (dbp.m_Direction == DBParameter.InputParameter && dbp.IsEmpty()) continue;

                            mycommand.SqlDbType = SqlDbType.VarChar;
                            // Size is set only when positive, so a zero or negative m_Size lets
                            // SqlClient infer the size from the value.
                            if (dbp.m_Size > 0)
                                mycommand.Size = dbp.m_Size;

                            mycommand.Value = dbp.m_Value;
                        }
                        else if (dbp.m_Type == DBParameter.DB_NVarChar)
                        {
                            if (dbp.m_Direction == DBParameter.InputParameter && dbp.IsEmpty()) continue;

                            mycommand.SqlDbType = SqlDbType.NVarChar;
                            if (dbp.m_Size > 0)
                                mycommand.Size = dbp.m_Size;

                            mycommand.Value = dbp.m_Value;
                        }
                        else if (dbp.m_Type == DBParameter.DB_Date)
                        {
                            try
                            {
                                DateTime DBDate = Convert.ToDateTime(dbp.m_Value);
                                if (DBDate.Year < 1900) continue;

                                mycommand.SqlDbType = SqlDbType.DateTime;
                                mycommand.Value = dbp.m_Value;
                            }
                            catch (Exception)
                            {
                            }
                        }
                        else if (dbp.m_Type == DBParameter.DB_DateOnly)
                        {
                            try
                            {
                                DateTime DBDate = Convert.ToDateTime(dbp.m_Value);
                                if (DBDate.Year < 1900) continue;

                                mycommand.SqlDbType = SqlDbType.Date;
                                mycommand.Value = dbp.m_Value;
                            }
                            catch (Exception)
                            {
                            }
                        }
                        else if (dbp.m_Type == DBParameter.DB_Image)
                        {
                            mycommand.SqlDbType = SqlDbType.Image;
                            mycommand.Value = dbp.m_Value;
                        }
                        else if (dbp.m_Type == DBParameter.DB_NText)
                        {
                            mycommand.SqlDbType = SqlDbType.NText;
                            mycommand.Value = dbp.m_Value;
                        }
                        else if (dbp.m_Type == DBParameter.DB_XML)
                        {
                            mycommand.SqlDbType = SqlDbType.Xml;
                            mycommand.Value = dbp.m_Value;
                        }
                        else
                        {
                            if (dbp.m_Direction == DBParameter.InputParameter && dbp.IsEmpty()) continue;

                            mycommand.SqlDbType = SqlDbType.Char;
                            if (dbp.m_Size > 0)
                                mycommand.Size = dbp.m_Size;

                            mycommand.Value = dbp.m_Value;
                        }


                        command.Parameters.Add(mycommand);
                    }
                }
                m_SqlConnection.Running = true;
                // With default behaviour the reader keeps its connection open for the reader's
                // whole lifetime.
                m_DataReader = command.ExecuteReader();
                m_SqlConnection.Running = false;
                return m_DataReader.Read();
            }
        }
        /// <summary>
        /// Rebuilds results.DataDefine from the current reader's columns in order, mapping each
        /// column's TypeCode to a FormDataType. Integer-like codes, including Char and Byte, become
        /// __INT, and Single, Double and Decimal become __MONEY. Boolean, DateTime and String map
        /// to their own kinds, DBNull to __DBNULL, and anything else, such as byte[] or Guid
        /// columns, to __OBJECT.
        /// </summary>
        public override void BuildDataDefine(FormDataSets results)
        {
            // Any exception is swallowed, leaving the definition with the columns added so far.
            try
            {
                results.DataDefine.Reset();
                for (int i = 0; i < FieldCount(); ++i)
                {
                    string name = GetName(i);
                    TypeCode tc = GetTypeCode(i);
                    // A column named recordid in any letter case marks the identity; with columns
                    // Name, RecordID, Amount it is found at i = 1, when Count is 1, so IdentityIdx
                    // becomes 1 provided Reset left the definition empty.
                    if (string.Compare(name, "recordid", true) == 0)
                        results.DataDefine.IdentityIdx = results.DataDefine.Count;
                    switch (tc)
                    {
                        case TypeCode.Empty:
                            {
                                results.DataDefine.AddItem(name, FormDataType.__OBJECT);
                                break;
                            }
                        case TypeCode.Object:
                            {
                                results.DataDefine.AddItem(name, FormDataType.__OBJECT);
                                break;
                            }
                        case TypeCode.DBNull:
                            {
                                results.DataDefine.AddItem(name, FormDataType.__DBNULL);
                                break;
                            }
                        case TypeCode.Boolean:
                            {
                                results.DataDefine.AddItem(name, FormDataType.__BOOL);
                                break;
                            };
                        case TypeCode.Char:
                            {
                                results.DataDefine.AddItem(name, FormDataType.__INT);
                                break;
                            };
                        case TypeCode.SByte:
                            {
                                results.DataDefine.AddItem(name, FormDataType.__INT);
                                break;
                            };
                        case TypeCode.Byte:
                            {
                                results.DataDefine.AddItem(name, FormDataType.__INT);
                                break;
                            };
                        case TypeCode.Int16:
                            {
                                results.DataDefine.AddItem(name, FormDataType.__INT);
                                break;
                            };
                        case TypeCode.UInt16:
                            {
                                results.DataDefine.AddItem(name, FormDataType.__INT);
                                break;
                            };
                        case TypeCode.Int32:
                            {
                                results.DataDefine.AddItem(name, FormDataType.__INT);
                                break;
                            };
                        case TypeCode.UInt32:
                            {
                                results.DataDefine.AddItem(name, FormDataType.__INT);
                                break;
                            };
                        case TypeCode.Int64:
                            {
                                results.DataDefine.AddItem(name, FormDataType.__INT);
                                break;
                            };
                        case TypeCode.UInt64:
                            {
                                results.DataDefine.AddItem(name, FormDataType.__INT);
                                break;
                            };
                        case TypeCode.Single:
                            {
                                results.DataDefine.AddItem(name, FormDataType.__MONEY);
                                break;
                            };
                        case TypeCode.Double:
                            {
                                results.DataDefine.AddItem(name, FormDataType.__MONEY);
                                break;
                            };
                        case TypeCode.Decimal:
                            {
                                results.DataDefine.AddItem(name, FormDataType.__MONEY);
                                break;
                            };
                        case TypeCode.DateTime:
                            {
                                results.DataDefine.AddItem(name, FormDataType.__DATETIME);
                                break;
                            };
                        case TypeCode.String:
                            {
                                results.DataDefine.AddItem(name, FormDataType.__STRING);
                                break;
                            };
                        default:
                            {
                                results.DataDefine.AddItem(name, FormDataType.__OBJECT);
                                break;
                            }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Turns the rest of the current result set into a FormDataSets. The reader must already be
        /// on a row, as left by ReadQuery(string) or ExecuteQueryByStoreProcedure returning true,
        /// because the loop copies the current row before advancing.
        /// </summary>
        public override FormDataSets GetResultsFormDataSets()
        {
            FormDataSets results = new FormDataSets();
            try
            {
                BuildDataDefine(results);
                // A do-while is used because the first row was already read by the call that
                // opened the reader; reading first would skip that row. If no current row exists,
                // the value access throws and the catch returns results without that row.
                do
                {
                    FormDataRow row = new FormDataRow(results.DataDefine);
                    for (int i = 0; i < results.DataDefine.Count; ++i)
                    {
                        row.Data[i] = DBObject(i);
                        // DBNull.Value becomes null, so users of FormDataRow see only one form of
                        // missing value.
                        if (row.Data[i] == Convert.DBNull) row.Data[i] = null;
                    }
                    if (results.DataDefine.IdentityIdx >= 0)
                    {
                        // Copies the recordid column into RecordID through the row's integer
                        // accessor.
                        row.RecordID = row.IntValue(results.DataDefine.IdentityIdx);
                    }
                    results.Container.Add(row);
                }
                while (ReadQuery());
            }
            catch (Exception)
            {
            }
            finally
            {
                // The reader and the shared connection are released here on success or failure, so
                // a new ReadQuery(string) is needed before reading again.
                CloseQuery();
            }
            return results;
        }


        /// <summary>
        /// Builds one FormDataRow from the reader's current row against the definition already in
        /// results; it does not advance the reader, and it returns null when anything fails, such
        /// as having no current row.
        /// </summary>
        public override FormDataRow GetResultsFormDataRow(FormDataSets results)
        {
            try
            {
                FormDataRow row = new FormDataRow(results.DataDefine);
                for (int i = 0; i < results.DataDefine.Count; ++i)
                {
                    row.Data[i] = DBObject(i);
                    if (row.Data[i] == Convert.DBNull) row.Data[i] = null;
                }
                if (results.DataDefine.IdentityIdx >= 0)
                {
                    row.RecordID = row.IntValue(results.DataDefine.IdentityIdx);
                }
                return row;
            }
            catch (Exception)
            {
            }
            return null;
        }
    }
}
