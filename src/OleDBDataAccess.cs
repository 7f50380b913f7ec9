/*
 * Implements the DataAccess operations over OLE DB around one connection object created by
 * OpenConnection, which must run before any other call. ReadQuery(string) opens that connection
 * and keeps its reader on the first row; the row accessors and ReadQuery() then work on that
 * reader until CloseQuery releases both. The one-shot commands get their connection from
 * GetNewOleDbConnection, so they can run while a query is holding the shared connection. Each of
 * them opens its connection and closes it again in a finally block.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Data.OleDb;
using System.Data.SqlClient;


namespace MelraBex
{
    public class OleDBDataAccess : DataAccess
    {
		/// <summary>
		/// Reader left open by ReadQuery(string); it is null when no query is active, and HasData
		/// tests only this field.
		/// </summary>
		public OleDbDataReader	m_DataReader;
        public OleDbConnection m_SqlConnection;
        
        /// <summary>
        /// The timeout goes to the base class; of the commands here, only Execute applies a command
        /// timeout.
        /// </summary>
        public OleDBDataAccess(int timeout) : base(timeout)
        {
        }

        /// <summary>
        /// Only stores the string and creates the connection object; the connection is opened
        /// later, by ReadQuery(string) or by a one-shot command.
        /// </summary>
        public override void OpenConnection(string txt)
        {
            ConnectionString = txt;
            m_SqlConnection = new OleDbConnection(ConnectionString);
        }

        /// <summary>
        /// Nulling the reader makes HasData report false and the accessors return their empty
        /// results until the next ReadQuery(string).
        /// </summary>
        public override void CloseQuery()
        {
			if (m_DataReader != null)
			{
				m_DataReader.Close();
				m_DataReader = null;
			}

			if (m_SqlConnection.State == ConnectionState.Open) 
				m_SqlConnection.Close();
        }

        /// <summary>
        /// True whenever a reader exists, even past the last row or for a query that returned no
        /// rows. It means a query is active, not that rows remain.
        /// </summary>
        public override bool HasData()
        {
            if (m_DataReader != null)
                return true;
            else
                return false;
        }
        /// <summary>
        /// Unlike the other accessors it has no null check, so it throws when no query is active.
        /// </summary>
        public override int FieldCount()
        {
            return m_DataReader.FieldCount;
        }
        public override string GetName(int idx)
        {
            if (m_DataReader == null)
                return null;

            return m_DataReader.GetName(idx);
        }
        /// <summary>
        /// Returns 0 with no reader, which is also the ordinal of the first column, so the result
        /// alone does not tell the two cases apart.
        /// </summary>
        public override int GetOrdinal(string name)
        {
            if (m_DataReader == null)
                return 0;

            return m_DataReader.GetOrdinal(name);
        }
        public override object DBObject(string name)
        {
            if (m_DataReader == null)
                return null;

            return m_DataReader[name];
        }
        public override object DBObject(int idx)
        {
            if (m_DataReader == null)
                return null;

            return m_DataReader[idx];
        }

        /// <summary>
        /// A closed shared connection means no query is reading, so it is handed out for reuse.
        /// While it is open a reader may depend on it, so a separate connection on the same string
        /// is built instead. For example, ExecuteScalar called inside a ReadQuery loop gets its own
        /// connection.
        /// </summary>
        public OleDbConnection GetNewOleDbConnection()
        {
			// retrieve the existing connection if it is not in use
            if (m_SqlConnection.State != ConnectionState.Open)
                return m_SqlConnection;

			// create new sql connection
			return new OleDbConnection(ConnectionString);
        }

        /// <summary>
        /// Returns the first column of the first row; the finally block still runs after the return
        /// inside try.
        /// </summary>
        public override object ExecuteScalar(string quertstr)
        {
            OleDbConnection sqlconnection = null;

            try
            {
                sqlconnection = GetNewOleDbConnection();
                OleDbCommand sqlcmd = new OleDbCommand(quertstr, sqlconnection);
                
                sqlconnection.Open();
                return sqlcmd.ExecuteScalar();
            }
            finally
            {
                if (sqlconnection != null && sqlconnection.State == ConnectionState.Open) 
                    sqlconnection.Close();
            }
        }
        
        /// <summary>
        /// Returns true whenever ExecuteNonQuery completes; failures reach the caller as
        /// exceptions, not as false.
        /// </summary>
        public override bool Execute(string text)
        {
            OleDbConnection sqlconnection = null;

            try
            {
                sqlconnection = GetNewOleDbConnection();
                OleDbCommand sqlcmd = new OleDbCommand(text, sqlconnection);

                sqlconnection.Open();

                sqlcmd.CommandTimeout = m_CommandTimeout;
                sqlcmd.ExecuteNonQuery();
            }
            finally
            {
                if (sqlconnection != null && sqlconnection.State == ConnectionState.Open) 
                    sqlconnection.Close();
            }

            return true;
        }

        public override bool IsConnectionOpen()
        {
            // already open, so reuse existing connection
            if (m_SqlConnection.State == ConnectionState.Open)
                return true;

            return false;
        }

        /// <summary>
        /// Runs a non-query the same way as Execute, but with no command timeout and no result.
        /// </summary>
        public override void SimpleInsert(string sqlstring)
        {
            OleDbConnection sqlconnection = null;
            OleDbDataReader idreader = null;

            try
            {
                sqlconnection = GetNewOleDbConnection();
                OleDbCommand sqlcmd = new OleDbCommand(sqlstring, sqlconnection);

                sqlconnection.Open();

                sqlcmd.ExecuteNonQuery();
            }
            finally
            {
                if (idreader != null) idreader.Close();
                if (sqlconnection != null && sqlconnection.State == ConnectionState.Open) 
                    sqlconnection.Close();
            }
        }


        public override int ExecuteInsert(string sqlstring)
        {
            int id = 0;
            OleDbConnection sqlconnection = null;
            OleDbDataReader idreader = null;

            try
            {
                // get new ID
                string sqlinsert = "SET NOCOUNT ON; " + sqlstring + "; SELECT @@IDENTITY AS NewID;";

                sqlconnection = GetNewOleDbConnection();
                OleDbCommand sqlcmd = new OleDbCommand(sqlinsert, sqlconnection);
                
                // prepare reader
                sqlconnection.Open();

                // For "INSERT INTO T(a) VALUES(1)" the batch reads one row holding the new
                // identity. The method returns 0 when no row comes back, and Convert.ToInt32
                // throws if that value is DBNull.
                idreader = sqlcmd.ExecuteReader();
                if (idreader.Read())
                {
                    id = Convert.ToInt32(idreader[0]);
                }
            }
            finally
            {
                if (idreader != null) idreader.Close();
                if (sqlconnection != null && sqlconnection.State == ConnectionState.Open) 
                    sqlconnection.Close();
            }

            return id;
        }

        /// <summary>
        /// Selects one column from the row whose RecordID equals recordid. SequentialAccess streams
        /// columns in order, which fits because only column 0 is read. The result is null when no
        /// row matches or the value is NULL.
        /// </summary>
        public override byte[] ReadBinaryData(string tablename, string columnname, int recordid)
        {
			OleDbConnection sqlconnection = GetNewOleDbConnection();
			OleDbCommand sqlcmd = new OleDbCommand("SELECT " + columnname + " FROM " + tablename + " WHERE RecordID=" + recordid.ToString(), sqlconnection);

            // open connection
            byte[] outbyte = null;
            sqlconnection.Open();

			// read the reader
            OleDbDataReader reader = sqlcmd.ExecuteReader(CommandBehavior.SequentialAccess);

            if (reader.Read() && !reader.IsDBNull(0))
                outbyte = (byte[])reader.GetValue(0);

            return outbyte;
        }
        /// <summary>
        /// Loads the matching row through an adapter, puts the new bytes into the row and lets
        /// Update write it back. Returns false when no row has that recordid.
        /// </summary>
        public override bool WriteBinaryData(string tablename, string columnname, int recordid, byte[] binarydata)
        {
			OleDbConnection sqlconnection = GetNewOleDbConnection();
			OleDbDataAdapter adapter = new OleDbDataAdapter();

			// Create Select Command
			OleDbCommand selectCommand = new OleDbCommand();
			selectCommand.CommandText = "SELECT " + columnname + " FROM " + tablename + " WHERE recordid=" + recordid.ToString();
			selectCommand.Connection = sqlconnection;

			// Assign to adapter
			adapter.SelectCommand = selectCommand;

			// Create Table Mapping
			adapter.TableMappings.AddRange(new DataTableMapping[] { 
				new DataTableMapping("Table", tablename, 
					new DataColumnMapping[] {
						new DataColumnMapping(columnname, columnname),
						new DataColumnMapping("recordid", "recordid") }) });

			// Fill Dataset
			DataSet t_DataSet = new DataSet();
			// Fill opens and then closes the connection itself when it starts closed. The mapping
			// makes the filled table take the name tablename.
			adapter.Fill(t_DataSet, tablename);
			DataTable t_DataTable = t_DataSet.Tables[0];
			if (t_DataSet.Tables.Count > 0 && t_DataTable.Rows.Count > 0)
			{
				// update binary column
				OleDbCommand updateCommand = new OleDbCommand();
				updateCommand.CommandText = "UPDATE " + tablename + " SET " + columnname + "=? WHERE recordid=" + recordid.ToString();
				updateCommand.Connection = sqlconnection;
				// OLE DB binds the ? placeholder by position, so the name is only a label. The
				// source column makes Update take the value from the changed row, and the size
				// comes from binarydata.Length.
				updateCommand.Parameters.Add(new OleDbParameter("@" + columnname, OleDbType.VarBinary, binarydata.Length, columnname));
				adapter.UpdateCommand = updateCommand;

				// Assigning the column marks the row Modified, and Update sends the UPDATE only
				// for modified rows.
				t_DataTable.Rows[0][columnname] = binarydata;

				// update record
				adapter.Update(t_DataSet, tablename);

				// close
				sqlconnection.Close();

				return true;
			}

            return false;
        }

        
        // read it
        public override bool ReadQuery()
        {
            // Advances the open reader and returns false past the last row. It has no null check,
            // so it throws without an active query.
            return m_DataReader.Read();
        }
        /// <summary>
        /// Opens the shared connection directly, so it must be closed: calling this twice without
        /// CloseQuery makes Open throw. The reader stays open on the connection until CloseQuery.
        /// </summary>
        public override bool ReadQuery(string quertstr)
        {
            OleDbCommand oCommand = new OleDbCommand(quertstr, m_SqlConnection);
            m_SqlConnection.Open();
            m_DataReader = oCommand.ExecuteReader();
            return m_DataReader.Read();
        }
    }
}
