/*
 * Wraps a provider-specific data-access object, chosen from the static m_DataProvider and bound to
 * a ProcessHandle that supplies the connection string, and exposes it two ways. The first is a
 * forward-only cursor: LoadData or OpenQuery positions on the first row, MoveNext advances, EOF
 * ends the walk, and the Value and Item accessors look in this list's own items first and then in
 * the current reader row. The second is a set of one-shot runners for scalar queries, commands,
 * inserts and stored procedures; stored-procedure parameters accumulate through AddInputParameter
 * and AddOutputParameter until a runner consumes them. Almost every database call shares one retry
 * loop: deadlock and -2 SqlExceptions are reported and retried up to StaticMaxRety attempts unless
 * m_TimeoutRetry is off, other errors go to DumpError unless reports are suppressed, and
 * SYSFLAG_LOCKSYSTEMUPDATE stops writes. The static helpers at the end build a short-lived
 * instance on the default connection for each call.
 */
#define SQLSERVER
using System;
using System.IO;
using System.ServiceProcess;

using System.Drawing;

using System.Text;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Threading;
using MelraBex;

using System.Runtime.Serialization;

namespace MelraBex
{
    /// <summary>
    /// This Microsoft SQL Server Database access methods designed for different table.
    /// </summary>
    [Serializable()]
    [System.Diagnostics.DebuggerDisplay("Name={m_ListName}, EOF={EOF}, RecordID={RecordID}, Count={Count}, [{GetCurentSQLConnection()}]")]
    public class BzObject : FormDataList , IEnumerable<FormDataList>
    {
        /// <summary>
        /// Shared by all instances and read by SetObjectOwner while each object is being built, so
        /// changing it affects only objects created afterwards. MSSQLDB produces a SQLDBDataAccess,
        /// which is the only provider that GetSqlDataReader's cast accepts.
        /// </summary>
        public static DATAPROVIDER m_DataProvider = DATAPROVIDER.MSSQLDB;  

        /// <summary>
        /// Process-wide count of SqlExceptions numbered -1 since the last successful load. LoadData
        /// increments it, and both a successful LoadData and a successful OpenQueryByStoreProcedure
        /// reset it to 0. Other error numbers leave it unchanged.
        /// </summary>
        public static int m_DataBaseErrorCount = 0;
        /// <summary>
        /// Owns the connection and the current reader. SetObjectOwner creates it, SetConnectionText
        /// replaces it and Dispose nulls it. Most members dereference it without a null check, so
        /// after Dispose they throw or end up in their catch blocks.
        /// </summary>
        public DataAccess m_DataAccess = null;
        /// <summary>
        /// Supplies the connection string and receives detail logs, slow-query records, debug dumps
        /// and error codes. SetObjectOwner registers this object with it through AddBzObject.
        /// </summary>
        public ProcessHandle m_ProcessHandle = null;
        /// <summary>
        /// Parameters for the next stored-procedure call, in the order they were added. The add
        /// methods and the runners create the list when it is null, and a runner sets it back to
        /// null when it finishes normally, so parameters must be added again before each call.
        /// </summary>
        protected SPParameterList m_SPParameter = null;

        /// <summary>
        /// Threshold in milliseconds: when LoadData, GetSQLDataSetTable or DirectExecuteForce runs
        /// for longer than 30000 ms, that is 30 seconds measured from m_RequestedTime, the
        /// statement is passed to SaveSQLSlowQuery.
        /// </summary>
        public static int StaticSlowQueryTimeSpan = 30000; //for slow query     
        /// <summary>
        /// Timeout handed to every data-access constructor in SetObjectOwner and SetConnectionText.
        /// To change it for one object, set the CommandTimeout property after construction.
        /// </summary>
        public static int StaticCommandTimeout = 90;
        /// <summary>
        /// Attempt limit for every retry loop. The counter starts at 0, the loop runs while the
        /// counter is below 15, and each deadlock or timeout adds 1, so a statement that keeps
        /// failing that way is tried 15 times in all before its method returns the failure result.
        /// </summary>
        public static int StaticMaxRety = 15;

        /// <summary>
        /// Starts true so that row accessors see no current row until a load sets it false. The
        /// loads set it true again before each attempt, so a failed load always leaves it true.
        /// </summary>
        protected bool m_EOF = true;
        /// <summary>
        /// Each runner sets it false before starting and true only when the database call returns
        /// without an exception. ExecuteStoreProcedure returns it as its result, and
        /// StoreProcedureForNewRecord uses it to decide whether to read the output parameter.
        /// </summary>
        public bool m_QuerySuccessed = true;
        /// <summary>
        /// When false, a deadlock or timeout ends the retry loop on its first occurrence and the
        /// method takes its failure exit without reporting the retry.
        /// </summary>
        public bool m_TimeoutRetry = true;
        /// <summary>
        /// Number of MoveNext calls since the last load, which resets it to 0. HasNext compares it
        /// against a caller's maximum so that a loop can stop after a fixed number of rows.
        /// </summary>
        public int m_ReadCount = 0;
        /// <summary>
        /// Offset requested by the last OpenQuery call. GetSQLDataSetTable and GetSQLDataSet reset
        /// it to 0.
        /// </summary>
        public int m_Offset = 0;
        /// <summary>
        /// Reset by OpenQuery and the DataSet readers and incremented by every MoveNext, so after
        /// an OpenQuery with offset 3 it already reads 3.
        /// </summary>
        public int m_SeekCount = 0;

        /// <summary>
        /// Free text that LastQueryString puts in front of the last query, so error reports can
        /// carry caller context.
        /// </summary>
        public string m_Notes = "";
        private bool m_UserInput = false;

        /// <summary>
        /// Default constructor: binds to a new ProcessHandle, which provides the default connection
        /// string.
        /// </summary>
        public BzObject()
            : base()
        {            
             // SetObjectOwner also builds the data-access object and calls OpenConnection, so
             // construction already opens the connection.
             SetObjectOwner(new ProcessHandle());
        }
        /// <summary>
        /// Uses a new ProcessHandle and then overrides the command timeout for this object only.
        /// </summary>
        public BzObject(int Timeout)
            : base()
        {
            this.SetObjectOwner(new ProcessHandle());
            // Must come after SetObjectOwner: the CommandTimeout setter does nothing while
            // m_DataAccess is null, so an earlier assignment would be lost.
            this.CommandTimeout = Timeout;
        }
        /// <summary>
        /// Shares the caller's handle, so this object uses the same connection string and is
        /// registered on that handle.
        /// </summary>
        public BzObject(ProcessHandle ph, int Timeout)
            : base()
        {
            // A null handle is accepted here; SetObjectOwner replaces it with a handle built for
            // no page.
            this.SetObjectOwner(ph);
            this.CommandTimeout = Timeout;
        }
        /// <summary>
        /// Shares the caller's handle and keeps the static command timeout.
        /// </summary>
        public BzObject(ProcessHandle ph)
            : base()
        {
            this.SetObjectOwner(ph);
        }
        public BzObject(WebPageLib p)
            : base()
        {
            // Takes the page's handle, so this object's connection string, logging and error codes
            // go through that page's handle.
            this.SetObjectOwner(p.m_ProcessHandle);
        }
        public BzObject(BzObject bzobj)
            : base()
        {
            // Reuses another object's handle and therefore its connection string. Only the handle
            // is shared: this object builds and opens its own data-access object.
            this.SetObjectOwner(bzobj.m_ProcessHandle);
        }
        /// <summary>
        /// Loads a query through LoadData and then skips off rows to position the cursor. It
        /// returns false when LoadData fails or an exception escapes, and true otherwise, even for
        /// an empty result. Example: off=3 on a four-row result leaves the cursor on the fourth
        /// row; on a two-row result the loop stops at EOF after two MoveNext calls and the method
        /// still returns true.
        /// </summary>
        public virtual bool OpenQuery(string query, int off)
        {
            try
            {
                // Recorded before loading so that GetObjectInfo overrides and logs can see the
                // requested offset, even if the load fails.
                m_Offset = off;
                m_SeekCount = 0;

                // A failed LoadData has already reported the error and left m_EOF true, so
                // returning here just passes the failure on.
                if (!LoadData(query))
                    return false;

                // The postfix decrement tests off before lowering it, so exactly off rows are
                // skipped unless EOF comes first. Each skipped row also runs the PreRecordLoad and
                // PostRecordLoad hooks.
                while (!EOF && off-- > 0)
                    MoveNext();
            }
            catch (Exception e)
            {
                // Catches what LoadData throws outside its own retry loop, mainly the exception it
                // raises for long queries that contain declare, and turns it into a false result.
                string errmsg = "ERROR !!!! OpenQuery: " + query;
                if (m_SuppressesErrorReport == false)
                    DumpError(e, errmsg);
                return false;
            }
            return true;
        }
        /// <summary>
        /// String.Format template variant. Literal braces in the SQL must be doubled, and argument
        /// values are inserted as plain text, so quoting them is up to the caller; CheckSQLString
        /// doubles single quotes.
        /// </summary>
        public bool OpenQueryFormat(string msgfmt, params object[] msgval)
        {
            return OpenQuery(String.Format(msgfmt, msgval), 0);
        }
        public bool OpenQuery(string query)
        {
            return OpenQuery(query, 0);
        }
        /// <summary>
        /// QueryBuilder and StringBuilder overloads: both take the text from ToString and start at
        /// offset 0.
        /// </summary>
        public bool OpenQuery(QueryBuilder query)
        {
            return OpenQuery(query.ToString(), 0);
        }
        public bool OpenQuery(StringBuilder query)
        {
            return OpenQuery(query.ToString(), 0);
        }

        /// <summary>
        /// Returns the raw SqlDataReader behind the cursor so a caller can read it directly.
        /// </summary>
        public System.Data.SqlClient.SqlDataReader GetSqlDataReader()
        {
            // Works only when m_DataAccess is a SQLDBDataAccess, that is, when m_DataProvider was
            // MSSQLDB while this object was being built. With any other provider the cast throws
            // InvalidCastException.
            return ((SQLDBDataAccess)m_DataAccess).m_DataReader;
        }
        /// <summary>
        /// Forwards to the provider's log reset. It does nothing when no data-access object exists.
        /// </summary>
        public void ClearLogs()
        {
            if (m_DataAccess != null)
            {
                m_DataAccess.ClearLogs();
            }
        }
        /// <summary>
        /// Timeout stored on the data-access object, which is what the provider itself holds.
        /// Without a data-access object the getter returns 0 and the setter is ignored.
        /// </summary>
        public int CommandTimeout
        {
            get
            {
                if (m_DataAccess != null)
                    return m_DataAccess.m_CommandTimeout;
                return 0;
            }
            set
            {
                if (m_DataAccess != null)
                    m_DataAccess.m_CommandTimeout = value;
            }
        }
        /// <summary>
        /// Throws when m_DataAccess is null, for example after Dispose or on a deserialized object.
        /// The DebuggerDisplay attribute calls it too, so such objects show an error in the
        /// debugger.
        /// </summary>
        public string GetCurentSQLConnection()
        {
            return m_DataAccess.ConnectionString;
        }
      
        /// <summary>
        /// True only when a data-access object exists and its connection string is non-empty. It
        /// does not test whether the server can be reached.
        /// </summary>
        public bool IsValid()
        {
            if (m_DataAccess == null || string.IsNullOrEmpty(m_DataAccess.ConnectionString))
                return false;
            return true;
        }

        /// <summary>
        /// Gives base-class code this object's owning handle whenever it asks for a default handle.
        /// </summary>
        public override ProcessHandle GetDefaultProcessHandle()
        {
            return m_ProcessHandle;
        }
        /// <summary>
        /// Flag stored for callers to read; nothing in this class sets or reads it besides the
        /// property itself.
        /// </summary>
        public bool IsUserInput
        {
            get
            {
                return m_UserInput;
            }
            set
            {
                m_UserInput = value;
            }
        }

        /// <summary>
        /// Text for error messages. With no data-access object only the notes are returned;
        /// otherwise the notes and the last query are joined, for example notes "Orders" and last
        /// query "SELECT 1" give "Orders, SELECT 1".
        /// </summary>
        public string LastQueryString
        {
            get
            {
                if (m_DataAccess == null) return m_Notes;
                return this.m_Notes + ", " + this.m_DataAccess.LastQueryString;
            }
        }
        /// <summary>
        /// Attaches the object to a handle and builds the data-access object for the current
        /// provider. The order matters: the handle must be set and registered first because the
        /// connection string comes from it, and OpenConnection runs last on whichever provider
        /// object was chosen. Every constructor except the serialization one goes through here.
        /// </summary>
        void SetObjectOwner(ProcessHandle ph)
        {
            this.m_ProcessHandle = ph;
            // A null handle is replaced by one built for no page, so m_ProcessHandle is non-null
            // from here until Dispose.
            if (m_ProcessHandle == null)
                m_ProcessHandle = new ProcessHandle((WebPageLib)null);

            // Registration comes before the connection is opened, so the handle already lists this
            // object even if OpenConnection throws.
            m_ProcessHandle.AddBzObject(this);
            string ConnectionStr = m_ProcessHandle.GetConnectionString();

            if (m_DataProvider == DATAPROVIDER.MSSQLDB)
            {
                m_DataAccess = new SQLDBDataAccess(StaticCommandTimeout);
            }
            else if (m_DataProvider == DATAPROVIDER.CSLNFILES)
            {
                m_DataAccess = new CSLNFilesDataAccess(this , StaticCommandTimeout);
            }
            else if (m_DataProvider == DATAPROVIDER.ORACLEDB)
            {
                // The ORACLEDB provider receives the connection string without its Provider
                // segment. The search runs on a lower-cased copy so the key matches in any case,
                // while the cut is made on the original text to keep its casing.
                m_DataAccess = new OracleDataAccess(StaticCommandTimeout);
                string connstr = ConnectionStr.ToLower();

                int p = connstr.IndexOf("provider");
                // Provider comes first: everything up to and including the first semicolon is
                // dropped. Example: "Provider=X;Data Source=Y" becomes "Data Source=Y".
                if (p == 0)
                {
                    // When no semicolon exists, pp is -1 and Substring(0) keeps the whole string.
                    int pp = connstr.IndexOf(";");
                    ConnectionStr = ConnectionStr.Substring(pp + 1);
                }
                else if (p > 0)
                {
                    // Provider comes later: the text before it and the text after its closing
                    // semicolon are joined. Example: "User Id=a;Provider=X;Pwd=b" gives p=10 and
                    // the result "User Id=a;Pwd=b".
                    int pp = connstr.IndexOf(";", p);
                    ConnectionStr = ConnectionStr.Substring(0, p) + ConnectionStr.Substring(pp + 1);
                }
            }
            else if (m_DataProvider == DATAPROVIDER.REMOTEDB)
            {
                // REMOTEDB gets RemoteDataAccess; only SetObjectOwner has this branch.
                m_DataAccess = new RemoteDataAccess(StaticCommandTimeout);
            }
            else
            {
                // Any other provider value falls back to OleDBDataAccess.
                m_DataAccess = new OleDBDataAccess(StaticCommandTimeout);
            }
            // Runs once per object here; SetConnectionString later reopens this same provider
            // object with a different string.
            m_DataAccess.OpenConnection(ConnectionStr);
        }
        /// <summary>
        /// Sets the page on the handle. Objects built from the same handle share it, so they all
        /// see the new page.
        /// </summary>
        public void SetMonitortPage(WebPageLib p)
        {
            m_ProcessHandle.m_BzPage = p;
        }

        /// <summary>
        /// Rebuilds m_DataAccess from an explicit string using the same provider choice as
        /// SetObjectOwner. REMOTEDB has no branch here and therefore gets OleDBDataAccess. The
        /// Provider-segment stripping is the same as in SetObjectOwner.
        /// </summary>
        void SetConnectionText(string txt)
        {
            // need to seperate connection to sql server or OLE object
            string ConnectionStr = txt;

            if (m_DataProvider == DATAPROVIDER.MSSQLDB)
            {
                m_DataAccess = new SQLDBDataAccess(StaticCommandTimeout);
            }
            else if (m_DataProvider == DATAPROVIDER.CSLNFILES)
            {
                m_DataAccess = new CSLNFilesDataAccess(this , StaticCommandTimeout);
            }
            else if (m_DataProvider == DATAPROVIDER.ORACLEDB)
            {
                m_DataAccess = new OracleDataAccess(StaticCommandTimeout);
                string connstr = ConnectionStr.ToLower();

                int p = connstr.IndexOf("provider");
                if (p == 0)
                {
                    int pp = connstr.IndexOf(";");
                    ConnectionStr = ConnectionStr.Substring(pp + 1);
                }
                else if (p > 0)
                {
                    int pp = connstr.IndexOf(";", p);
                    ConnectionStr = ConnectionStr.Substring(0, p) + ConnectionStr.Substring(pp + 1);
                }
            }
            else
            {
                m_DataAccess = new OleDBDataAccess(StaticCommandTimeout);
            }
            // The new provider object replaces the reference held in m_DataAccess before it is
            // opened.
            m_DataAccess.OpenConnection(ConnectionStr);
        }


        /// <summary>
        /// Disposes the data-access object and drops the handle, notes and parameters before the
        /// base cleanup. Every exception is swallowed, so Dispose never throws. Afterwards any
        /// member that dereferences m_DataAccess or m_ProcessHandle fails.
        /// </summary>
        public override void Dispose()
        {
            try
            {
                if (m_DataAccess != null)
                {
                    m_DataAccess.Dispose();
                    m_DataAccess = null;
                }

                m_ProcessHandle = null;
                m_Notes = null;
                m_SPParameter = null;
                base.Dispose();
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Throws when m_DataAccess is null.
        /// </summary>
        public string GetConnectionString()
        {
            return m_DataAccess.ConnectionString;
        }

        /// <summary>
        /// Closes any open reader and reopens the existing provider object with a new string.
        /// Unlike SetConnectionText it keeps the current provider object, so it can change the
        /// connection but not the provider type. The ORACLEDB Provider-segment stripping from
        /// SetObjectOwner is repeated here.
        /// </summary>
        public void SetConnectionString(string txt)
        {
            CloseQuery();
            // need to seperate connection to sql server or OLE object
            string ConnectionStr = txt;

            // Example: "provider=x;Server=s" loses "provider=x;" and opens with "Server=s".
            if (m_DataProvider == DATAPROVIDER.ORACLEDB)
            {
                string connstr = txt.ToLower();
                int p = connstr.IndexOf("provider");
                if( p == 0 )
                {
                    int pp = connstr.IndexOf(";");
                    ConnectionStr = ConnectionStr.Substring(pp + 1);
                }
                else if (p > 0)
                {
                    int pp = connstr.IndexOf(";" , p );
                    ConnectionStr = ConnectionStr.Substring(0, p ) + ConnectionStr.Substring(pp + 1);
                }
            }
            m_DataAccess.OpenConnection(ConnectionStr);
        }

        /// <summary>
        /// String.Format variant of GetSQLDataSetTable; the same quoting rules as OpenQueryFormat
        /// apply.
        /// </summary>
        public DataTable GetSQLDataSetTableFormat(string msgfmt, params object[] msgval)
        {
            return GetSQLDataSetTable(String.Format(msgfmt, msgval));
        }

        /// <summary>
        /// Returns the first row, or null when the query failed or returned no rows; the rest of
        /// the table is dropped.
        /// </summary>
        public virtual DataRow GetSQLDataSetRow(string quertstr)
        {
            DataTable Result = GetSQLDataSetTable(quertstr);
            if (Result == null || Result.Rows.Count == 0)
                return null;

            return Result.Rows[0];
        }
        /// <summary>
        /// Reads a query into a disconnected DataTable instead of the row cursor. Before each
        /// attempt the cursor state is reset and any reader left from an earlier cursor query is
        /// closed. Deadlocks and -2 timeouts are retried, other errors are reported and end the
        /// loop. The result is null whenever no table was produced.
        /// </summary>
        public virtual DataTable GetSQLDataSetTable(string quertstr)
        {
            try
            {
                // The detail log is written before any attempt, so every call is logged whether or
                // not it succeeds.
                if (ActiveUserList.SYSFLAG_GENERATEDETAILLOG)
                    m_ProcessHandle.SaveSQLDetailLogs(quertstr);

                m_RequestedTime = DateTime.Now;
                DumpDebugInfo(quertstr);

                m_Offset = 0;
                m_SeekCount = 0;
                // Process-wide query counter on ConnectionObj. It is changed with Interlocked
                // because objects on many threads share it, and it counts calls, not attempts.
                Interlocked.Increment(ref ConnectionObj.m_QueryCount);

                bool trigConnectionTimeout = true;
                int dbTimeoutRetry = 0;
                // The flag starts true so the first pass runs. Each pass clears it, and only a
                // deadlock or timeout sets it again.
                while (trigConnectionTimeout && dbTimeoutRetry < StaticMaxRety)
                {
                    trigConnectionTimeout = false;
                    try
                    {
                        m_EOF = true;
                        m_ReadCount = 0;
                        RecordID = -1;
                        CloseQuery();
                        // Items are cleared only when no LoadType schema is in place; with
                        // m_HasTypeDefine set, the typed placeholders survive every reload.
                        if (!m_HasTypeDefine)
                            Clear();

                        // Success returns from inside the loop, so the timing check after the loop
                        // never runs for a successful call.
                        return m_DataAccess.GetSQLDataSetTable(quertstr);
                    }
                    catch (System.Threading.ThreadAbortException ee)
                    {
                        // A thread abort is logged with the query, the connection string and the
                        // GetObjectInfo detail. trigConnectionTimeout stays false, so the loop
                        // does not run again.
                        StringBuilder errmsg = new StringBuilder("ERROR:ThreadAbortException !!!! GetSQLDataSetTable: ");
                        errmsg.Append(quertstr);
                        errmsg.Append( ", Connection:" );
                        errmsg.Append(m_DataAccess.ConnectionString);
                        errmsg.Append( ", Message >>>>>:" );
                        errmsg.Append(ee.Message);
                        errmsg.Append(this.GetObjectInfo());
                        
                        CloseQuery();
                        DataProcessorsBase.SQLQueryReport(m_ProcessHandle, errmsg.ToString());
                    }
                    catch (System.Data.SqlClient.SqlException se)
                    {
                        if (se.Number == 1205)  // Transaction (Process ID) was deadlocked on lock resources with another process and has been chosen as the &quot;deadlock victim&quot; 
                        {
                            // With retries turned off, the deadlock ends the loop and the method
                            // returns null.
                            if (!m_TimeoutRetry)
                                break;
                            
                            DataProcessorsBase.SQLQueryReport(m_ProcessHandle,
                                        se.Message + "(Deadlock!, Try again, GetSQLDataSetTable:" + quertstr + "), ErrorNumber=" + se.Number.ToString());

                            // The flag brings the loop round again, and the counter bounds it at
                            // StaticMaxRety attempts.
                            trigConnectionTimeout = true;
                            dbTimeoutRetry++;
                        }
                        else if (se.Number == -2 )
                        {
                            // Number -2 is handled like a deadlock. The report labels it a
                            // timeout, and it uses the same counter, so deadlocks and timeouts
                            // together share one budget of attempts.
                            if (!m_TimeoutRetry)
                                break;

                            DataProcessorsBase.SQLQueryReport(m_ProcessHandle,
                                se.Message + "(Timeout!, Try again, GetSQLDataSetTable:" + quertstr + "), ErrorNumber=" + se.Number.ToString());

                            trigConnectionTimeout = true;
                            dbTimeoutRetry++;
                        }
                        else
                        {
                            // Any other SQL error is final: the reader is closed, the error goes
                            // to DumpError unless reports are suppressed, and the loop stops.
                            CloseQuery();

                            if (m_SuppressesErrorReport == false)
                            {
                                DumpError(se, "(GetSQLDataSetTable:" + quertstr + "), ErrorNumber=" + se.Number.ToString());
                            }
                            break;
                        }
                    }
                    catch (Exception e)
                    {
                        // Non-SQL failures are reported with the query, the connection string and
                        // the object detail, then end the loop without a retry.
                        StringBuilder errmsg = new StringBuilder("ERROR !!!! GetSQLDataSetTable: ");
                        errmsg.Append(quertstr);
                        errmsg.Append(", Connection:");
                        errmsg.Append(m_DataAccess.ConnectionString);
                        errmsg.Append(",");
                        errmsg.Append(this.GetObjectInfo());
                        CloseQuery();

                        if (m_SuppressesErrorReport == false)
                            DumpError(e, errmsg.ToString());

                        break;
                    }
                }

                // Reached only when the loop ends without a table, so this times the failed
                // attempts, retries included, from m_RequestedTime.
                TimeSpan elapsedTime = DateTime.Now - m_RequestedTime;
                if (elapsedTime.TotalMilliseconds > StaticSlowQueryTimeSpan)
                    m_ProcessHandle.SaveSQLSlowQuery(quertstr, elapsedTime.TotalMilliseconds);

            }
            catch (Exception e)
            {
                // Outer guard for failures outside the retry loop, such as SaveSQLDetailLogs or
                // DumpDebugInfo throwing. The message reuses the OpenQuery label.
                string errmsg = "ERROR !!!! OpenQuery: " + quertstr;
                if (m_SuppressesErrorReport == false)
                    DumpError(e, errmsg);
                return null;
            }
            return null;
        }

        /// <summary>
        /// Same flow as GetSQLDataSetTable, but it returns the whole DataSet so that every result
        /// table of a batch is kept. The result is null on any failure or when the retries run out.
        /// </summary>
        public virtual DataSet GetSQLDataSet(string quertstr)
        {
            try
            {
                m_Offset = 0;
                m_SeekCount = 0;

                if (ActiveUserList.SYSFLAG_GENERATEDETAILLOG)
                    m_ProcessHandle.SaveSQLDetailLogs(quertstr);

                m_RequestedTime = DateTime.Now;
                DumpDebugInfo(quertstr);

                // Counted once per call, before the retry loop, like GetSQLDataSetTable.
                Interlocked.Increment(ref ConnectionObj.m_QueryCount);

                bool trigConnectionTimeout = true;
                int dbTimeoutRetry = 0;

                while (trigConnectionTimeout && dbTimeoutRetry < StaticMaxRety )
                {
                    trigConnectionTimeout = false;
                    try
                    {
                        m_EOF = true;
                        m_ReadCount = 0;
                        RecordID = -1;

                        CloseQuery();
                        if (!m_HasTypeDefine)
                            Clear();

                        // Success returns the provider's DataSet directly and leaves the loop.
                        return (m_DataAccess.GetSQLDataSet(quertstr));
                    }
                    catch (System.Threading.ThreadAbortException ee)
                    {
                        StringBuilder errmsg = new StringBuilder("ERROR :ThreadAbortException!!!! GetSQLDataSetTable: ");
                        errmsg.Append(quertstr);
                        errmsg.Append( ", Connection:");
                        errmsg.Append(m_DataAccess.ConnectionString);
                        errmsg.Append( ", Message >>>>>:" );
                        errmsg.Append(ee.Message);
                        errmsg.Append(this.GetObjectInfo());

                        CloseQuery();
                        DataProcessorsBase.SQLQueryReport(m_ProcessHandle, errmsg.ToString());
                    }
                    catch (System.Data.SqlClient.SqlException se)
                    {
                        if (se.Number == 1205)  // Transaction (Process ID) was deadlocked on lock resources with another process and has been chosen as the &quot;deadlock victim&quot; 
                        {
                            // Here the flag is set before the retry check, but with retries off
                            // the break leaves the loop anyway, so the outcome matches the timeout
                            // branch.
                            trigConnectionTimeout = true;

                            if (!m_TimeoutRetry)
                                break;

                            DataProcessorsBase.SQLQueryReport(m_ProcessHandle,
                                se.Message + "(Deadlock!, Try again, GetSQLDataSet:" + quertstr + "), ErrorNumber=" + se.Number.ToString());

                            dbTimeoutRetry++;
                        }
                        else if (se.Number == -2)
                        {
                            if (!m_TimeoutRetry)
                                break;

                            DataProcessorsBase.SQLQueryReport(m_ProcessHandle, 
                                se.Message + "(Timeout!, Try again, GetSQLDataSet:" + quertstr + "), ErrorNumber=" + se.Number.ToString());
                            trigConnectionTimeout = true;
                            dbTimeoutRetry++;
                        }
                        else
                        {
                            // Errors that are not retried close the reader, are reported unless
                            // suppressed, and end with a null result.
                            CloseQuery();
                            if (m_SuppressesErrorReport == false)
                            {
                                DumpError(se, "(GetSQLDataSet:" + quertstr + "), ErrorNumber=" + se.Number.ToString());
                            }
                            break;
                        }
                    }
                    catch (Exception e)
                    {
                        StringBuilder errmsg = new StringBuilder("ERROR !!!! LoadData: ");
                        errmsg.Append(quertstr);
                        errmsg.Append(", Connection:");
                        errmsg.Append(m_DataAccess.ConnectionString);
                        errmsg.Append(",");
                        errmsg.Append(this.GetObjectInfo());

                        CloseQuery();
                        if (m_SuppressesErrorReport == false)
                            DumpError(e, errmsg.ToString());
                        break;
                    }
                }
            }
            catch (Exception e)
            {
                string errmsg = "ERROR !!!! OpenQuery: " + quertstr;
                if (m_SuppressesErrorReport == false)
                    DumpError(e, errmsg);
                return null;
            }
            return null;
        }
        /// <summary>
        /// Runs a stored procedure with the accumulated m_SPParameter list and positions the cursor
        /// on its first row, as LoadData does for SQL text. The result is m_EOF, so true means no
        /// rows, the reverse of LoadData. False is returned both when a row is ready and for the
        /// lock and non-retried errors, so check m_QuerySuccessed to tell them apart.
        /// </summary>
        public virtual bool OpenQueryByStoreProcedure(string procedure , int off )
        {
            // While the update lock flag is on, the procedure is only reported, not run, and the
            // method returns false with m_QuerySuccessed left as it was.
            if( ActiveUserList.SYSFLAG_LOCKSYSTEMUPDATE )
            {
                DataProcessorsBase.SQLQueryReport(m_ProcessHandle, "SYSTEMLOCK:" + procedure);
                return false;
            }
            // Cleared before the loop and set true only after a successful call, so every failure
            // exit leaves it false.
            m_QuerySuccessed = false;
            bool trigConnectionTimeout = true;
            int dbTimeoutRetry = 0;
            
            while (trigConnectionTimeout && dbTimeoutRetry < StaticMaxRety)
            {
                trigConnectionTimeout = false;
                try
                {
                    // An empty list is created when no parameters were added, so procedures
                    // without parameters still get a list.
                    if (m_SPParameter == null)
                        m_SPParameter = new SPParameterList();

                    m_EOF = true;
                    m_ReadCount = 0;
                    RecordID = -1;
                    CloseQuery();

                    if (!m_HasTypeDefine)
                        Clear();

                    // The provider's result is negated into m_EOF, so a true result means a first
                    // row is ready. With no rows the reader is closed at once.
                    m_EOF = !m_DataAccess.ExecuteQueryByStoreProcedure(procedure, m_SPParameter);
                    if (m_EOF)
                        CloseQuery();

                    // Only PostRecordLoad runs here; unlike LoadData, PreRecordLoad is not called
                    // before the procedure.
                    PostRecordLoad();

                    // Resets the process-wide count of -1 errors, as a successful LoadData does.
                    m_DataBaseErrorCount = 0;
                    m_QuerySuccessed = true;

                    return m_EOF;
                }
                catch (System.Threading.ThreadAbortException ee)
                {
                    // A thread abort is only logged. The flag stays false, so the loop ends and
                    // the method falls through to clear the parameters and return m_EOF as the
                    // attempt left it.
                    RuntimeInfoWriter.RuntimeReport(this.m_ProcessHandle, ee.Message);
                }
                catch (System.Data.SqlClient.SqlException se)
                {
                    if (se.Number == 1205)  // Transaction (Process ID) was deadlocked on lock resources with another process and has been chosen as the &quot;deadlock victim&quot; 
                    {
                        if (!m_TimeoutRetry)
                            break;
                        DataProcessorsBase.SQLQueryReport(m_ProcessHandle,
                            se.Message + "(Deadlock!, Try again, ExecuteStoreProcedure:" + procedure + "), ErrorNumber=" + se.Number.ToString());
                        trigConnectionTimeout = true;
                        dbTimeoutRetry++;
                    }
                    else if (se.Number == -2 )
                    {
                        if (!m_TimeoutRetry)
                            break;
                        DataProcessorsBase.SQLQueryReport(m_ProcessHandle,
                            se.Message + "(Timeout!, Try again, ExecuteStoreProcedure:" + procedure + "), ErrorNumber=" + se.Number.ToString());
                        trigConnectionTimeout = true;
                        dbTimeoutRetry++;
                    }
                    else 
                    {
                        if (m_SuppressesErrorReport == false)
                        {
                            DumpError(se, "(ExecuteStoreProcedure:" + procedure + "), ErrorNumber=" + se.Number.ToString());
                        }
                        // A non-retried SQL error returns false straight from the loop, before the
                        // parameter reset at the end.
                        return false;
                    }
                }
                catch (Exception e)
                {
                    // Any non-SQL failure is reported unless suppressed and returns false;
                    // m_QuerySuccessed stays false.
                    if (m_SuppressesErrorReport == false)
                        DumpError(e, "(ExecuteStoreProcedure:" + procedure + ")");
                    return false;
                }
            }
            // Reached after retries run out, after a retry was refused, or after a thread abort.
            // The parameters are dropped so the next procedure starts with an empty list.
            m_SPParameter = null;
            
            return m_EOF;
        }

        /// <summary>
        /// Index reads go through DBObject(int), so indexes past the reader's columns read list
        /// items. The text is trimmed, and DBNull converts to an empty string.
        /// </summary>
        public override string QueryStringValue(int idx)
        {
            return Convert.ToString(DBObject(idx)).Trim();
        }

        /// <summary>
        /// Any conversion failure gives 0; that includes DBNull, which Convert.ToInt32 rejects with
        /// InvalidCastException, and values outside the int range.
        /// </summary>
        public override int QueryIntValue(int idx)
        {
            try
            {
                return Convert.ToInt32(DBObject(idx));
            }
            catch (Exception)
            {
                return 0;
            }
        }
        
        /// <summary>
        /// Same rules as QueryIntValue for decimal: DBNull and unconvertible values give 0.
        /// </summary>
        public override decimal QueryDecimalValue(int idx)
        {
            try
            {
                return Convert.ToDecimal(DBObject(idx));
            }
            catch (Exception )
            {
                return 0;
            }
        }

        /// <summary>
        /// Same rules for double; text that does not parse gives 0 instead of throwing.
        /// </summary>
        public override double QueryFloatValue(int idx)
        {
            try
            {
                return Convert.ToDouble(DBObject(idx));
            }
            catch (Exception)
            {
                return 0;
            }
        }

        /// <summary>
        /// DBNull or text that cannot be parsed gives INVALIDDATETIME rather than throwing.
        /// </summary>
        public override DateTime QueryDateTimeValue(int idx)
        {
            try
            {
                return Convert.ToDateTime(DBObject(idx));
            }
            catch (Exception )
            {
                return INVALIDDATETIME;
            }
        }

        /// <summary>
        /// Name variants read the reader column directly through DBObject(name), bypassing list
        /// items, unlike ValueString and the Value accessors.
        /// </summary>
        public string QueryStringValue(String name)
        {
            return Convert.ToString(DBObject(name)).Trim();
        }

        /// <summary>
        /// Failures, including a missing column or DBNull, give 0 without being reported.
        /// </summary>
        public int QueryIntValue(String name)
        {
            try
            {
                return Convert.ToInt32(DBObject(name));
            }
            catch (Exception)
            {
                return 0;
            }
        }

        public double QueryFloatValue(String name)
        {
            try
            {
                return Convert.ToDouble(DBObject(name));
            }
            catch (Exception)
            {
                return 0;
            }
        }

        /// <summary>
        /// A missing column or an unparsable value gives INVALIDDATETIME.
        /// </summary>
        public DateTime QueryDateTimeValue(String name)
        {
            try
            {
                return Convert.ToDateTime(DBObject(name));
            }
            catch (Exception)
            {
                return INVALIDDATETIME;
            }
        }

        /// <summary>
        /// "@" is answered with -1 without asking the reader; every other name is looked up among
        /// the current result's columns.
        /// </summary>
        public int GetOrdinal(string name)
        {
            if (name == "@")
                return -1;
            int ord = m_DataAccess.GetOrdinal(name);
            return ord;
        }
        /// <summary>
        /// Returns the column name at idx in the current result, as the provider reports it.
        /// </summary>
        public string GetName(int idx)
        {
            string name = m_DataAccess.GetName(idx);
            return name;
        }

        /// <summary>
        /// Reads the named column of the current row straight from the provider; list items are not
        /// consulted.
        /// </summary>
        public virtual Object DBObject(string name)
        {
            return m_DataAccess.DBObject(name);
        }

        /// <summary>
        /// Indexes below the reader's field count read the current row; higher ones map onto this
        /// list's own items that follow the columns. Example: with 5 columns, idx 7 returns
        /// GetObjectByIndex(2).
        /// </summary>
        public virtual Object DBObject(int idx)
        {
            int L = this.FieldCount();
            if (idx < L)
                return m_DataAccess.DBObject(idx);

            return GetObjectByIndex(idx - L);
        }

        /// <summary>
        /// Negation of EOF, for callers that loop while rows remain.
        /// </summary>
        public bool NOTEOF
        {
            get
            {
                return (!m_EOF);
            }
        }
        /// <summary>
        /// Get the state of the reader
        /// </summary>
        public bool EOF
        {
            get
            {
                return m_EOF;
            }
        }
        /// <summary>
        /// False when there is no data-access object, when m_ReadCount has reached Max, or when the
        /// provider reports no data; otherwise the EOF state decides. Example: Max=10 returns false
        /// after ten MoveNext calls since the last load, even if rows remain.
        /// </summary>
        public bool HasNext(int Max)
        {
            try
            {
                if (m_DataAccess == null || m_ReadCount >= Max || !m_DataAccess.HasData())
                    return false;
                return (!m_EOF);
            }
            catch (Exception e)
            {
                // Provider errors while checking for data are reported unless suppressed and
                // treated as no next row.
                if (m_SuppressesErrorReport == false)
                    DumpError(e, "ERROR! (EOF)");
                return false;
            }
        }

        /// <summary>
        /// -1 marks the cached ID as not yet computed. The first call stores 0 when no row is
        /// current, or else the integer value of the identity column, and later calls reuse that
        /// value until something resets the cache.
        /// </summary>
        public override int GetDataSetRecordID()
        {
            if (m_DataSetRecordID == -1)
            {
                if (EOF)
                    m_DataSetRecordID = 0;
                else
                    m_DataSetRecordID = ValueInt(this.m_IdentityName);
            }
            return m_DataSetRecordID;
        }
        /// <summary>
        /// List items win over the reader: the base lookup runs first, and the current row is
        /// consulted only when it returns null and a row is current. A failed reader lookup gives
        /// null and is reported only when m_VerifyItemExist is set and reports are not suppressed.
        /// </summary>
        public override Object GetObject(string name)
        {
            try
            {
                Object o = base.GetObject(name);

                // At EOF no reader call is made, so a name missing from the list gives null
                // quietly.
                if (o == null && !EOF)
                {
                    o = DBObject(name);
                }
                return o;
            }
            catch (Exception e)
            {
                if (this.m_VerifyItemExist && this.m_SuppressesErrorReport == false)
                {
                    string errmsg = "ERROR!!!  GetObject " + name + " Not found for " + LastQueryString;
                    DumpError(e, errmsg);
                }
                return null;
            }
        }

        /// <summary>
        /// Only list items count here, not reader columns. A disabled item, such as the
        /// placeholders LoadType creates, reads as absent; an index outside the container also
        /// reads as absent.
        /// </summary>
        public override bool ItemExist(string key)
        {
            int idx = GetObjectIndex(key);
            if (idx < 0 || idx >= Container.Count || this[idx].Disable)
                return false;
            return true;
        }

        /// <summary>
        /// Delegates to the base check for an item that exists but holds no value.
        /// </summary>
        public bool ItemExistButEmpty(string name)
        {
            return base.ItemExistButEmpty(name);
        }

        /// <summary>
        /// Resolution order: an empty name gives ""; a list item gives its Display text; a name
        /// starting with an underscore stops there with ""; otherwise the current row's column is
        /// formatted by ItemDisplayText. With no current row, or when the lookup fails, the result
        /// is "".
        /// </summary>
        public override string ItemString(string name)
        {
            if (string.IsNullOrEmpty(name))
                return "";

            String str = null;
            try
            {
                FormData d = GetBaseObject(name);

                if (d != null)
                    return d.Display();

                // Names with an underscore prefix are never looked up in the reader, so a missing
                // underscore item cannot cause a column-not-found report.
                if (name[0] == '_')
                    return "";

                // The reader is asked only when it has data and a row is current; otherwise the
                // method falls through to the empty result.
                if (m_DataAccess != null && m_DataAccess.HasData() && !EOF)
                {
                    return ItemDisplayText(DBObject(name));
                }
            }
            catch (Exception e)
            {
                if (this.m_VerifyItemExist && this.m_SuppressesErrorReport == false)
                {
                    string errmsg = "ERROR!!!  " + name + " Not found  for " + LastQueryString;
                    DumpError(e, errmsg);
                }
            }
            if (str == null)
                return "";

            return (str).Trim();
        }

        /// <summary>
        /// Formats a reader value by its runtime type name: DBNull becomes "", Double and Decimal
        /// are converted through double and use MONEYFORMAT, Boolean becomes "1" or "0", and a
        /// DateTime uses the DATETIMEFORMAT label unless its year is STARTYEAR. Everything else
        /// uses ToString, and the result is trimmed. A null argument makes GetType throw, so
        /// callers must pass a non-null value.
        /// </summary>
        public static string ItemDisplayText(Object temobj )
        {
            String str = null;
            String tp = temobj.GetType().ToString();
            // DBNull is not null, so GetType above has already succeeded; the comparison is
            // against the single DBNull instance.
            if (temobj == System.Convert.DBNull)
            {
                str = "";
            }
            else if (tp == "System.Currency" && temobj.ToString().Length > 2)
            {
                str = Convert.ToDouble(temobj.ToString()).ToString(MONEYFORMAT);
            }
            else if (tp == "System.Double")
            {
                str = Convert.ToDouble(temobj.ToString()).ToString(MONEYFORMAT);
            }
            else if (tp == "System.Decimal")
            {
                str = Convert.ToDouble(temobj.ToString()).ToString(MONEYFORMAT);
            }
            else if (tp == "System.Boolean")
            {
                if (Convert.ToBoolean(temobj) == true)
                    str = "1";
                else
                    str = "0";
            }
            else if (tp == "System.DateTime")
            {
                DateTime dt = Convert.ToDateTime(temobj);
                // Dates in STARTYEAR are shown as blank, so that year marks a date as unset.
                if (dt.Year == STARTYEAR)
                {
                    return "";
                }
                str = dt.ToString(ConstLabel.GetLabel(ConstLabel.LABEL.DATETIMEFORMAT));
            }
            else
            {
                str = temobj.ToString();
            }
            if (str == null)
                return "";

            return (str).Trim();            
        }
        /// <summary>
        /// Resolves the value through GetObject and formats it with the given pattern, or with the
        /// default rules when the pattern is empty. Any exception, including a null value reaching
        /// the static formatter, gives "".
        /// </summary>
        public string ItemDisplayText(string name , string format)
        {
            try
            {
                object o = GetObject(name);
                if (string.IsNullOrEmpty(format))
                {
                    return ItemDisplayText(o);
                }
                return ItemDisplayText(o, format);
            }
            catch (Exception)
            {
            }
            return "";
        }
        /// <summary>
        /// Patterns that start with "yyyy-" or contain a colon after the first character are
        /// treated as date patterns: the value goes through ObjectToDateTime, and an invalid date
        /// gives "". Example: "HH:mm" has its colon at index 2, so the text "2020-05-01 13:45"
        /// becomes "13:45". Other values are formatted with the pattern according to their type.
        /// </summary>
        public static string ItemDisplayText(Object temobj, string format )
        {
            String str = null;
            String tp = temobj.GetType().ToString();

            // Date patterns are checked before DBNull, so a DBNull value with a date pattern
            // becomes INVALIDDATETIME in ObjectToDateTime and then "".
            if (format.StartsWith("yyyy-") || format.IndexOf(":") > 0)
            {
                DateTime dtp = ObjectToDateTime(temobj);
                if (dtp == INVALIDDATETIME)
                    return "";
                return dtp.ToString(format);
            }
            if (temobj == System.Convert.DBNull)
            {
                str = "";
            }
            else if (tp == "System.Currency" && temobj.ToString().Length > 2)
            {
                str = Convert.ToDouble(temobj.ToString()).ToString(format);
            }
            else if (tp == "System.Double")
            {
                str = Convert.ToDouble(temobj.ToString()).ToString(format);
            }
            else if (tp == "System.Boolean")
            {
                if (Convert.ToBoolean(temobj) == true)
                    str = "1";
                else
                    str = "0";
            }
            else if (tp == "System.DateTime")
            {
                str = Convert.ToDateTime(temobj).ToString(format);
            }
            else
            {
                str = temobj.ToString();
            }
            if (str == null)
                return "";

            return (str).Trim();
        }

        /// <summary>
        /// Index variant: it reads only the current row through DBObject(int) and gives "" when no
        /// row is current or the lookup fails.
        /// </summary>
        public override string ItemString(int idx)
        {
            String str = null;
            try
            {
                if (m_DataAccess != null && m_DataAccess.HasData() && !EOF)
                {
                    return ItemDisplayText(DBObject(idx));
                }
            }
            catch (Exception e)
            {
                if (this.m_VerifyItemExist && this.m_SuppressesErrorReport == false)
                {
                    string errmsg = "ERROR!!!  " + idx.ToString() + " Not found  for " + LastQueryString;
                    DumpError(e, errmsg);
                }
            }

            if (str == null)
                return "";

            return (str).Trim();
        }
        /// <summary>
        /// null, DBNull and empty text give 0. A FormatException, for example from the text "abc",
        /// also gives 0 without a report. Other failures, such as a missing column or an overflow,
        /// are reported when m_VerifyItemExist is set and then give 0.
        /// </summary>
        public override int ValueInt(string name)
        {
            try
            {
                object temobj = GetObject(name);
                if (temobj == null || temobj == System.Convert.DBNull)
                    return 0;

                // Empty text is checked before converting, because Convert.ToInt32("") would raise
                // a FormatException.
                if (temobj.ToString().Length == 0) return 0;

                return Convert.ToInt32(temobj);
            }
            catch (FormatException )
            {
                return 0;
            }
            catch (Exception e)
            {
                if (this.m_VerifyItemExist && this.m_SuppressesErrorReport == false)
                {
                    string errmsg = "ERROR!!!  ValueInt " + name + " Not found for " + LastQueryString;
                    DumpError(e, errmsg);
                }
                return 0;
            }
        }
        /// <summary>
        /// Same rules as ValueInt for ulong. A negative value makes Convert.ToUInt64 raise
        /// OverflowException, which is reported and gives 0.
        /// </summary>
        public override ulong ValueUInt64(string name)
        {
            Object temobj = null;
            try
            {
                temobj = GetObject(name);
                if (temobj == null || temobj == System.Convert.DBNull)
                    return 0;

                if (temobj.ToString().Length == 0) return 0;

                return Convert.ToUInt64(temobj);
            }
            catch (FormatException)
            {
                return 0;
            }
            catch (Exception e)
            {
                if (this.m_VerifyItemExist && this.m_SuppressesErrorReport == false)
                {
                    string errmsg = "ERROR!!!  ValueUInt64 {0} ({1}) Not found for {2} " ;
                    // The report passes a format template and its arguments to DumpError,
                    // including the raw value or the word null.
                    DumpError(e, errmsg , name , temobj == null ? "null" : temobj.ToString() , LastQueryString);
                }
                return 0;
            }
        }

        /// <summary>
        /// Same rules as ValueInt for long; values beyond the long range are reported and give 0.
        /// </summary>
        public override long ValueLong(string name)
        {
            try
            {
                object temobj = GetObject(name);
                if (temobj == null || temobj == System.Convert.DBNull)
                    return 0;

                if (temobj.ToString().Length == 0) return 0;

                return Convert.ToInt64(temobj);
            }
            catch (FormatException )
            {
                return 0;
            }
            catch (Exception e)
            {
                if (this.m_VerifyItemExist && this.m_SuppressesErrorReport == false)
                {
                    String errmsg = "ERROR!!!  ValueInt " + name + " Not found for " + LastQueryString;
                    DumpError(e, errmsg);
                }
                return 0;
            }
        }

        /// <summary>
        /// Clamps to DATE1900_01_01: null, DBNull, empty text, unparsable text and any date whose
        /// year is at or before that constant's year all give the constant. Failures other than
        /// format errors are reported first.
        /// </summary>
        public DateTime ValueSmallDateTime(string name)
        {
            try
            {
                object temobj = GetObject(name);
                if (temobj == null || temobj == System.Convert.DBNull || temobj.ToString().Length == 0)
                    return DATE1900_01_01;
                DateTime dtp = Convert.ToDateTime(temobj);
                // Whole-year comparison: any date within the constant's own year also returns the
                // constant, so every returned value is at least that constant.
                if (dtp.Year <= DATE1900_01_01.Year)
                    return DATE1900_01_01;
                return dtp;
            }
            catch (FormatException )
            {
                return DATE1900_01_01;
            }
            catch (Exception e)
            {
                if (this.m_VerifyItemExist && this.m_SuppressesErrorReport == false)
                {
                    String errmsg = "ERROR!!!  ValueDateTime " + name + " Not found for " + LastQueryString;
                    DumpError(e, errmsg);
                }
                return DATE1900_01_01;
            }
        }
        /// <summary>
        /// The result differs by case: null or DBNull give DATE1900_01_01, while invalid input
        /// gives INVALIDDATETIME. A DateTime at or before INVALIDDATETIME's year collapses to
        /// INVALIDDATETIME, and text goes through the length rules below.
        /// </summary>
        public override DateTime ValueDateTime(string name)  // DATETIME(SQLServer) <==> DateTime(C#)
        {
            try
            {
                object temobj = GetObject(name);
                if (temobj == null || temobj == System.Convert.DBNull)
                    return DATE1900_01_01;
                // A real DateTime is returned as is, apart from the year floor; no text parsing
                // takes place.
                if (temobj is DateTime)
                {
                    DateTime dtp = Convert.ToDateTime(temobj);
                    if ( dtp.Year <= INVALIDDATETIME.Year )
                        return INVALIDDATETIME;
                    return dtp;
                }

                // Text shorter than four characters is invalid.
                string txt = temobj.ToString();
                if (txt.Length < 4)
                    return INVALIDDATETIME;
                // Exactly four characters are taken as a year: "2021" gives 1 January 2021.
                if (txt.Length == 4)
                    return new DateTime(Utils.GetObjectIntegerValue(txt), 1, 1);

                // Longer text goes through DateTime.Parse with the current culture, followed by
                // the same year floor.
                DateTime dft = DateTime.Parse(temobj.ToString());
                if (dft.Year <= INVALIDDATETIME.Year)
                    return INVALIDDATETIME;
                return dft;
            }
            catch (FormatException)
            {
                return INVALIDDATETIME;
            }
            catch (Exception e)
            {
                if (this.m_VerifyItemExist && this.m_SuppressesErrorReport == false)
                {
                    String errmsg = "ERROR!!!  ValueDateTime " + name + " Not found for " + LastQueryString;

                    DumpError(e, errmsg);
                }
                return INVALIDDATETIME;
            }
        }
        /// <summary>
        /// Static twin of ValueDateTime for a raw value, except that null and DBNull give
        /// INVALIDDATETIME instead of DATE1900_01_01 and no failure is reported.
        /// </summary>
        public static DateTime ObjectToDateTime(Object FieldObj)  // DATETIME(SQLServer) <==> DateTime(C#)
        {
            try
            {
                if (FieldObj == null || FieldObj == System.Convert.DBNull)
                    return INVALIDDATETIME;
                if (FieldObj is DateTime)
                {
                    DateTime dtp = Convert.ToDateTime(FieldObj);
                    if( dtp.Year <= INVALIDDATETIME.Year)
                        return INVALIDDATETIME;
                    return dtp;
                }
                string txt = FieldObj.ToString();
                if (txt.Length < 4)
                    return INVALIDDATETIME;
                // A four-character text such as "abcd" also reaches GetObjectIntegerValue.
                // Whatever integer it yields becomes the year; a year outside 1 to 9999 makes the
                // DateTime constructor throw, and the general catch turns that into
                // INVALIDDATETIME.
                if (txt.Length == 4)
                    return new DateTime(Utils.GetObjectIntegerValue(txt), 1, 1);

                DateTime dft = DateTime.Parse(FieldObj.ToString());
                if (dft.Year <= INVALIDDATETIME.Year)
                    return INVALIDDATETIME;
                return dft;
            }
            catch (FormatException)
            {
                return INVALIDDATETIME;
            }
            catch (Exception)
            {
                return INVALIDDATETIME;
            }
        }
        /// <summary>
        /// Same length rules as ObjectToDateTime, applied to a string. A null string throws on
        /// Length, and the general catch turns that into INVALIDDATETIME.
        /// </summary>
        public static DateTime StringToDateTime(string dttext )  // DATETIME(SQLServer) <==> DateTime(C#)
        {
            try
            {
                if (dttext.Length < 4)
                    return INVALIDDATETIME;
                if (dttext.Length == 4)
                    return new DateTime(Utils.GetObjectIntegerValue(dttext), 1, 1);

                DateTime tp = DateTime.Parse(dttext);
                if (tp.Year <= INVALIDDATETIME.Year)
                    return INVALIDDATETIME;
                return tp;                
            }
            catch (FormatException)
            {
                return INVALIDDATETIME;
            }
            catch (Exception)
            {
                return INVALIDDATETIME;
            }
        }

        /// <summary>
        /// Goes through ValueFloat, so missing or null values print as zero in MONEYFORMAT.
        /// </summary>
        public override string ItemMoneyString(string name)
        {
            return ValueFloat(name).ToString(MONEYFORMAT);
        }

        /// <summary>
        /// null and DBNull give 0. Unlike ValueInt, empty text is not checked first, so "" raises a
        /// FormatException and also gives 0 without a report.
        /// </summary>
        public override double ValueFloat(string name)
        {
            try
            {
                object temobj = GetObject(name);
                if (temobj == null || temobj == System.Convert.DBNull)
                    return 0;

                return Convert.ToDouble(temobj);
            }
            catch (FormatException )
            {
                return 0;
            }
            catch (Exception e)
            {
                if (this.m_VerifyItemExist && this.m_SuppressesErrorReport == false)
                {
                    String errmsg = "ERROR!!! ValueFloat " + name + " Not found for " + LastQueryString;
                    DumpError(e, errmsg);
                }
                return 0;
            }
        }
        /// <summary>
        /// Same rules as ValueFloat for decimal; conversion goes straight from the stored object
        /// without passing through double.
        /// </summary>
        public override decimal ValueDecimal(string name)
        {
            try
            {
                object temobj = GetObject(name);
                if (temobj == null || temobj == System.Convert.DBNull)
                    return 0;

                return Convert.ToDecimal(temobj);
            }
            catch (FormatException )
            {
                return 0;
            }
            catch (Exception e)
            {
                if (this.m_VerifyItemExist && this.m_SuppressesErrorReport == false)
                {
                    String errmsg = "ERROR!!! ValueFloat " + name + " Not found for " + LastQueryString;
                    DumpError(e, errmsg);
                }
                return 0;
            }
        }

        /// <summary>
        /// Cuts the text at maxlen characters: "abcdef" with maxlen 4 gives "abcd". A negative
        /// maxlen makes Substring throw.
        /// </summary>
        public String ValueString(string name, int maxlen )
        {
            string text = ValueString(name);
            if( text.Length > maxlen )
                return text.Substring(0, maxlen);
            return text;
        }

        /// <summary>
        /// Delegates to ItemString, which catches and reports its own failures. The result is an
        /// item's Display text or the formatted column, trimmed, or "" when neither is found.
        /// </summary>
        public override String ValueString(string name)
        {
            try
            {
                return ItemString(name);
            }
            catch (Exception e)
            {
                if (this.m_VerifyItemExist && this.m_SuppressesErrorReport == false)
                {
                    string errmsg = "ERROR!!!  ValueString " + name + " Not found for " + LastQueryString;

                    DumpError(e, errmsg);
                }
                return "";
            }
        }
        /// <summary>
        /// Any nonzero integer, including a negative one, reads as Yes; a missing or null value
        /// reads as No because ValueInt returns 0.
        /// </summary>
        public String ValueStringYesOrNo(string name)
        {
            if (ValueInt(name) == 0)
                return "No";
            return "Yes";
        }

        /// <summary>
        /// Closes the provider's open reader if there is one. A null data-access object is skipped,
        /// and close errors are only reported, so callers on error paths can rely on it not
        /// throwing.
        /// </summary>
        public virtual void CloseQuery()
        {
            try
            {
                if (m_DataAccess != null)
                {
                    m_DataAccess.CloseQuery();
                }
            }
            catch (Exception e)
            {
                string errmsg = "ERROR !!!! CloseQuer";

                if (m_SuppressesErrorReport == false)
                    DumpError(e, errmsg);
            }
        }
        /// <summary>
        /// Same as CloseQuery without the null check: with no data-access object the
        /// NullReferenceException is caught and reported under this message.
        /// </summary>
        public void CloseQueryOnError()
        {
            try
            {
                m_DataAccess.CloseQuery();
            }
            catch (Exception e)
            {
                string errmsg = "ERROR !!!! CloseQuery , Message >>>>>";
                if (m_SuppressesErrorReport == false)
                    DumpError(e, errmsg);
            }
        }

        /// <summary>
        /// Expects column 0 to hold the integer ID and column 1 the name, read straight from the
        /// reader for each row. LoadData and MoveNext handle their own SQL errors, so the handlers
        /// here mostly see conversion errors from the row loop. Those end the loop and return the
        /// pairs read so far.
        /// </summary>
        public NameIDPairList GetTableNameIDPairList(string quertstr)
        {
            NameIDPairList valist = new NameIDPairList();

            if (ActiveUserList.SYSFLAG_GENERATEDETAILLOG)
                m_ProcessHandle.SaveSQLDetailLogs(quertstr);

            m_RequestedTime = DateTime.Now;
            DumpDebugInfo(quertstr);

            bool trigConnectionTimeout = true;
            int dbTimeoutRetry = 0;

            while (trigConnectionTimeout && dbTimeoutRetry < StaticMaxRety)
            {
                trigConnectionTimeout = false;
                try
                {
                    // The return value is not checked: a failed load leaves EOF true, so the loop
                    // is skipped and an empty list comes back.
                    LoadData(quertstr);

                    while (!EOF)
                    {
                        // The column order is fixed: index 1 supplies the name and index 0 the ID.
                        // A DBNull ID makes Convert.ToInt32 throw, which ends the loop.
                        valist.AddName(Convert.ToString(m_DataAccess.DBObject(1)), Convert.ToInt32(m_DataAccess.DBObject(0)));

                        MoveNext();
                    }
                    // The reader is closed only on success; error paths leave it to the next load,
                    // which closes any open reader before starting.
                    CloseQuery();

                    return valist;
                }
                catch (System.Threading.ThreadAbortException ee)
                {
                    String errmsg = "ERROR:ThreadAbortException !!!! GetTableNameIDPairList: " + quertstr + ", Message >>>>>" + ee.Message;
                    DataProcessorsBase.SQLQueryReport(m_ProcessHandle, errmsg);
                }
                catch (System.Data.SqlClient.SqlException se)
                {
                    if (se.Number == 1205)  // Transaction (Process ID) was deadlocked on lock resources with another process and has been chosen as the &quot;deadlock victim&quot; 
                    {
                        if (!m_TimeoutRetry)
                            break;
                        DataProcessorsBase.SQLQueryReport(m_ProcessHandle,
                            se.Message + "(Deadlock!, Try again, GetTableNameIDPairList:" + quertstr + "), ErrorNumber=" + se.Number.ToString());

                        trigConnectionTimeout = true;
                        dbTimeoutRetry++;
                    }
                    else if (se.Number == -2)
                    {
                        if (!m_TimeoutRetry)
                            break;
                        DataProcessorsBase.SQLQueryReport(m_ProcessHandle,
                            se.Message + "(TimeOut!, Try again, GetTableNameIDPairList:" + quertstr + "), ErrorNumber=" + se.Number.ToString());
                        trigConnectionTimeout = true;
                        dbTimeoutRetry++;
                    }
                    else 
                    {
                        if (m_SuppressesErrorReport == false)
                        {
                            DumpError(se, "(GetTableNameIDPairList:" + quertstr + "), ErrorNumber=" + se.Number.ToString());
                        }
                        break;
                    }
                }
                catch (Exception e)
                {
                    String errmsg = "ERROR !!!! GetTableNameIDPairList: " + quertstr;
                    if (m_SuppressesErrorReport == false)
                        DumpError(e, errmsg);

                    break;
                }
            }
            // Every exit besides success returns whatever the list holds at that point.
            return valist; // Error 
        }

        /// <summary>
        /// Same flow as GetTableNameIDPairList with a third integer column: each row adds the name
        /// from column 1, the ID from column 0 and a value from column 2, into a list typed by
        /// doctype.
        /// </summary>
        public IDNamesList<int> GetTableIDNamesList(DOCTYPE doctype, string quertstr)
        {
            IDNamesList<int> valist = new IDNamesList<int>(doctype);

            if (ActiveUserList.SYSFLAG_GENERATEDETAILLOG)
                m_ProcessHandle.SaveSQLDetailLogs(quertstr);

            m_RequestedTime = DateTime.Now;
            DumpDebugInfo(quertstr);

            bool trigConnectionTimeout = true;
            int dbTimeoutRetry = 0;

            while (trigConnectionTimeout && dbTimeoutRetry < StaticMaxRety)
            {
                trigConnectionTimeout = false;

                try
                {
                    LoadData(quertstr);

                    while (!EOF)
                    {
                        // All three columns must be present and non-null. A row with fewer than
                        // three columns makes the column read fail, which ends the loop with the
                        // rows gathered so far.
                        valist.AddValue(
                            Convert.ToString(m_DataAccess.DBObject(1)),
                            Convert.ToInt32(m_DataAccess.DBObject(0)) , Convert.ToInt32(m_DataAccess.DBObject(2)));

                        MoveNext();
                    }
                    CloseQuery();
                    return valist;
                }
                catch (System.Threading.ThreadAbortException ee)
                {
                    String errmsg = "ERROR:ThreadAbortException !!!! GetTableIDValuesPairList: " + quertstr + ", Message >>>>>" + ee.Message;
                    DataProcessorsBase.SQLQueryReport(m_ProcessHandle, errmsg);
                }
                catch (System.Data.SqlClient.SqlException se)
                {
                    if (se.Number == 1205)  // Transaction (Process ID) was deadlocked on lock resources with another process and has been chosen as the &quot;deadlock victim&quot; 
                    {
                        if (!m_TimeoutRetry)
                            break;
                        DataProcessorsBase.SQLQueryReport(m_ProcessHandle,
                            se.Message + "(Deadlock!, Try again, GetTableIDValuesPairList:" + quertstr + "), ErrorNumber=" + se.Number.ToString());

                        trigConnectionTimeout = true;
                        dbTimeoutRetry++;
                    }
                    else if (se.Number == -2)
                    {
                        if (!m_TimeoutRetry)
                            break;
                        DataProcessorsBase.SQLQueryReport(m_ProcessHandle,
                            se.Message + "(TimeOut!, Try again, GetTableIDValuesPairList:" + quertstr + "), ErrorNumber=" + se.Number.ToString());
                        trigConnectionTimeout = true;
                        dbTimeoutRetry++;
                    }
                    else 
                    {
                        if (m_SuppressesErrorReport == false)
                        {
                            DumpError(se, "(GetTableIDValuesPairList:" + quertstr + "), ErrorNumber=" + se.Number.ToString());
                        }
                        break;
                    }
                }
                catch (Exception e)
                {
                    String errmsg = "ERROR !!!! GetTableIDValuesPairList: " + quertstr;
                    if (m_SuppressesErrorReport == false)
                        DumpError(e, errmsg);

                    break;
                }
            }

            return valist; // Error 
        }

        /// <summary>
        /// Reads every column of every row as an int, one ValueList per row, into an array typed by
        /// doctype. Example: the rows (1,2,3) and (4,5,6) give two lists of three values each.
        /// </summary>
        public ValueArray<int> SQLGetTableValuesArray(DOCTYPE doctype, string quertstr)
        {
            ValueArray<int> valist = new ValueArray<int>(doctype);

            if (ActiveUserList.SYSFLAG_GENERATEDETAILLOG)
                m_ProcessHandle.SaveSQLDetailLogs(quertstr);

            m_RequestedTime = DateTime.Now;
            DumpDebugInfo(quertstr);

            bool trigConnectionTimeout = true;
            int dbTimeoutRetry = 0;

            while (trigConnectionTimeout && dbTimeoutRetry < StaticMaxRety)
            {
                trigConnectionTimeout = false;

                try
                {
                    LoadData(quertstr);

                    while (!EOF)
                    {
                        // The column count is taken from the reader for each row, so the inner
                        // lists always match the width of the result set.
                        int L = m_DataAccess.FieldCount();
                        ValueList<int> recdata = new ValueList<int>();
                        for (int i = 0; i < L; i++)
                        {
                            recdata.Add(Convert.ToInt32(m_DataAccess.DBObject(i)));
                        }
                        valist.Add(recdata);
                        MoveNext();
                    }
                    CloseQuery();
                    return valist;
                }
                catch (System.Threading.ThreadAbortException ee)
                {
                    String errmsg = "ERROR:ThreadAbortException !!!! GetTableIDValuesPairList: " + quertstr + ", Message >>>>>" + ee.Message;
                    DataProcessorsBase.SQLQueryReport(m_ProcessHandle, errmsg);
                }
                catch (System.Data.SqlClient.SqlException se)
                {
                    if (se.Number == 1205)  // Transaction (Process ID) was deadlocked on lock resources with another process and has been chosen as the &quot;deadlock victim&quot; 
                    {
                        if (!m_TimeoutRetry)
                            break;
                        DataProcessorsBase.SQLQueryReport(m_ProcessHandle,
                            se.Message + "(Deadlock!, Try again, GetTableIDValuesPairList:" + quertstr + "), ErrorNumber=" + se.Number.ToString());

                        trigConnectionTimeout = true;
                        dbTimeoutRetry++;
                    }
                    else if (se.Number == -2 )
                    {
                        if (!m_TimeoutRetry)
                            break;
                        DataProcessorsBase.SQLQueryReport(m_ProcessHandle,
                            se.Message + "(TimeOut!, Try again, GetTableIDValuesPairList:" + quertstr + "), ErrorNumber=" + se.Number.ToString());
                        trigConnectionTimeout = true;
                        dbTimeoutRetry++;
                    }
                    else 
                    {
                        if (m_SuppressesErrorReport == false)
                        {
                            DumpError(se, "(GetTableIDValuesPairList:" + quertstr + "), ErrorNumber=" + se.Number.ToString());
                        }
                        break;
                    }
                }
                catch (Exception e)
                {
                    String errmsg = "ERROR !!!! GetTableIDValuesPairList: " + quertstr;
                    if (m_SuppressesErrorReport == false)
                        DumpError(e, errmsg);

                    break;
                }
            }

            return valist; // Error 
        }

        /// <summary>
        /// Collects column 0 of each row as an int; a DBNull or non-numeric value ends the read
        /// with the IDs gathered so far.
        /// </summary>
        public List<int> GetTableRecoridList(string quertstr)
        {
            List<int> valist = new List<int>();
            
            if (ActiveUserList.SYSFLAG_GENERATEDETAILLOG)
                m_ProcessHandle.SaveSQLDetailLogs(quertstr);

            m_RequestedTime = DateTime.Now;
            DumpDebugInfo(quertstr);

            bool trigConnectionTimeout = true;
            int dbTimeoutRetry = 0;

            while (trigConnectionTimeout && dbTimeoutRetry < StaticMaxRety)
            {
                trigConnectionTimeout = false;
                try
                {
                    LoadData(quertstr);
                    while (!EOF)
                    {
                        Object t = m_DataAccess.DBObject(0);
                        valist.Add(Convert.ToInt32(t));
                        MoveNext();
                    }
                    CloseQuery();

                    return valist;
                }
                catch (System.Threading.ThreadAbortException ee)
                {
                    String errmsg = "ERROR:ThreadAbortException !!!! GetTableRecoridList: " + quertstr + ", Message >>>>>" + ee.Message;
                    DataProcessorsBase.SQLQueryReport(m_ProcessHandle, errmsg);
                }
                catch (System.Data.SqlClient.SqlException se)
                {
                    if (se.Number == 1205)  // Transaction (Process ID) was deadlocked on lock resources with another process and has been chosen as the &quot;deadlock victim&quot; 
                    {
                        if (!m_TimeoutRetry)
                            break;
                        DataProcessorsBase.SQLQueryReport(m_ProcessHandle,
                            se.Message + "(Deadlock!, Try again, GetTableRecoridList:" + quertstr + "), ErrorNumber=" + se.Number.ToString());

                        trigConnectionTimeout = true;
                        dbTimeoutRetry++;
                    }
                    else if (se.Number == -2 )
                    {
                        if (!m_TimeoutRetry)
                            break;
                        DataProcessorsBase.SQLQueryReport(m_ProcessHandle,
                            se.Message + "(TimeOut!, Try again, GetTableRecoridList:" + quertstr + "), ErrorNumber=" + se.Number.ToString());
                        trigConnectionTimeout = true;
                        dbTimeoutRetry++;
                    }
                    else 
                    {
                        if (m_SuppressesErrorReport == false)
                        {
                            DumpError(se, "(GetTableRecoridList:" + quertstr + "), ErrorNumber=" + se.Number.ToString());
                        }
                        break;
                    }
                }
                catch (Exception e)
                {
                    String errmsg = "ERROR !!!! GetTableRecoridList: " + quertstr;
                    if (m_SuppressesErrorReport == false)
                        DumpError(e, errmsg);

                    break;
                }
            }

            return valist; // Error 
        }
        /// <summary>
        /// Reads two integer columns per row: column 0 fills m_RecordID and column 1 fills m_Value.
        /// </summary>
        public List<IDPair> GetTableRecoridPairList(string quertstr)
        {
            List<IDPair> valist = new List<IDPair>();

            if (ActiveUserList.SYSFLAG_GENERATEDETAILLOG)
                m_ProcessHandle.SaveSQLDetailLogs(quertstr);

            m_RequestedTime = DateTime.Now;
            DumpDebugInfo(quertstr);

            bool trigConnectionTimeout = true;
            int dbTimeoutRetry = 0;

            while (trigConnectionTimeout && dbTimeoutRetry < StaticMaxRety)
            {
                trigConnectionTimeout = false;

                try
                {
                    LoadData(quertstr);
                    while (!EOF)
                    {
                        IDPair pair = new IDPair();
                        Object t = m_DataAccess.DBObject(0);
                        pair.m_RecordID = Convert.ToInt32(t);
                        t = m_DataAccess.DBObject(1);
                        pair.m_Value = Convert.ToInt32(t);
                        valist.Add(pair);
                        MoveNext();
                    }
                    CloseQuery();

                    return valist;
                }
                catch (System.Threading.ThreadAbortException ee)
                {
                    String errmsg = "ERROR:ThreadAbortException !!!! GetTableRecoridPairList: " + quertstr + ", Message >>>>>" + ee.Message;
                    DataProcessorsBase.SQLQueryReport(m_ProcessHandle, errmsg);
                }
                catch (System.Data.SqlClient.SqlException se)
                {
                    if (se.Number == 1205)  // Transaction (Process ID) was deadlocked on lock resources with another process and has been chosen as the &quot;deadlock victim&quot; 
                    {
                        if (!m_TimeoutRetry)
                            break;
                        DataProcessorsBase.SQLQueryReport(m_ProcessHandle,
                            se.Message + "(Deadlock!, Try again, GetTableRecoridPairList:" + quertstr + "), ErrorNumber=" + se.Number.ToString());

                        trigConnectionTimeout = true;
                        dbTimeoutRetry++;
                    }
                    else if (se.Number == -2 )
                    {
                        if (!m_TimeoutRetry)
                            break;
                        DataProcessorsBase.SQLQueryReport(m_ProcessHandle,
                            se.Message + "(TimeOut!, Try again, GetTableRecoridPairList:" + quertstr + "), ErrorNumber=" + se.Number.ToString());
                        trigConnectionTimeout = true;
                        dbTimeoutRetry++;
                    }
                    else 
                    {
                        if (m_SuppressesErrorReport == false)
                        {
                            DumpError(se, "(GetTableRecoridPairList:" + quertstr + "), ErrorNumber=" + se.Number.ToString());
                        }
                        break;
                    }
                }
                catch (Exception e)
                {
                    String errmsg = "ERROR !!!! GetTableRecoridPairList: " + quertstr;
                    if (m_SuppressesErrorReport == false)
                        DumpError(e, errmsg);

                    break;
                }
            }
            return valist; // Error 
        }

        /// <summary>
        /// String.Format variant of SingleIntValue, with the same quoting rules as OpenQueryFormat.
        /// </summary>
        public int FormatSingleIntValue(string msgfmt, params object[] msgval)
        {
            return SingleIntValue(String.Format(msgfmt, msgval));
        }

        /// <summary>
        /// Runs a scalar query through the provider. DBNull gives false; any other value goes
        /// through Convert.ToBoolean, so a numeric 0 is false, a nonzero number is true and a null
        /// scalar is false. Every failure also gives false, which cannot be told apart from a false
        /// result.
        /// </summary>
        public bool SingleBoolValue(String quertstr)
        {
            if (ActiveUserList.SYSFLAG_GENERATEDETAILLOG)
                m_ProcessHandle.SaveSQLDetailLogs(quertstr);

            m_RequestedTime = DateTime.Now;
            DumpDebugInfo(quertstr);

            bool trigConnectionTimeout = true;
            int dbTimeoutRetry = 0;

            while (trigConnectionTimeout && dbTimeoutRetry < StaticMaxRety)
            {
                trigConnectionTimeout = false;
                try
                {
                    
                    object obj = m_DataAccess.ExecuteScalar(quertstr);
                    bool retval = false;
                    // The DBNull test compares against the single DBNull instance; a null scalar
                    // passes it, and Convert.ToBoolean(null) returns false.
                    if (obj != DBNull.Value)
                    {
                        retval = Convert.ToBoolean(obj);
                    }
                    return retval;
                }
                catch (System.Threading.ThreadAbortException ee)
                {
                    String errmsg = "ERROR:ThreadAbortException !!!! SingleIntValue: " + quertstr + ", Message >>>>>" + ee.Message;
                    DataProcessorsBase.SQLQueryReport(m_ProcessHandle, errmsg);
                }
                catch (System.Data.SqlClient.SqlException se)
                {
                    if (se.Number == 1205)  // Transaction (Process ID) was deadlocked on lock resources with another process and has been chosen as the &quot;deadlock victim&quot; 
                    {
                        if (!m_TimeoutRetry)
                            break;
                        DataProcessorsBase.SQLQueryReport(m_ProcessHandle,
                            se.Message + "(Deadlock!, Try again, SingleIntValue:" + quertstr + "), ErrorNumber=" + se.Number.ToString());

                        trigConnectionTimeout = true;
                        dbTimeoutRetry++;
                    }
                    else if (se.Number == -2 )
                    {
                        if (!m_TimeoutRetry)
                            break;
                        DataProcessorsBase.SQLQueryReport(m_ProcessHandle,
                            se.Message + "(TimeOut!, Try again, SingleIntValue:" + quertstr + "), ErrorNumber=" + se.Number.ToString());
                        trigConnectionTimeout = true;
                        dbTimeoutRetry++;
                    }
                    else 
                    {
                        if (m_SuppressesErrorReport == false)
                        {
                            DumpError(se, "(SingleIntValue:" + quertstr + "), ErrorNumber=" + se.Number.ToString());
                        }
                        break;
                    }
                }
                catch (Exception e)
                {
                    String errmsg = "ERROR !!!! SingleIntValue: " + quertstr;
                    if (m_SuppressesErrorReport == false)
                        DumpError(e, errmsg);
                    break;
                }
            }
            return false;
        }
        /// <summary>
        /// Same as SingleIntValue for long: DBNull, a null scalar and every failure give 0.
        /// </summary>
        public long SingleLongValue(String quertstr)
        {
            if (ActiveUserList.SYSFLAG_GENERATEDETAILLOG)
                m_ProcessHandle.SaveSQLDetailLogs(quertstr);

            m_RequestedTime = DateTime.Now;
            DumpDebugInfo(quertstr);

            bool trigConnectionTimeout = true;
            int dbTimeoutRetry = 0;

            while (trigConnectionTimeout && dbTimeoutRetry < StaticMaxRety)
            {
                trigConnectionTimeout = false;
                
                try
                {
                    Object obj = m_DataAccess.ExecuteScalar(quertstr);
                    long retval = 0;
                    if (obj != DBNull.Value)
                    {
                        retval = Convert.ToInt64(obj);
                    }
                    return retval;
                }
                catch (System.Threading.ThreadAbortException ee)
                {
                    String errmsg = "ERROR:ThreadAbortException !!!! SingleIntValue: " + quertstr + ", Message >>>>>" + ee.Message;
                    DataProcessorsBase.SQLQueryReport(m_ProcessHandle, errmsg);
                }
                catch (System.Data.SqlClient.SqlException se)
                {
                    if (se.Number == 1205)  // Transaction (Process ID) was deadlocked on lock resources with another process and has been chosen as the &quot;deadlock victim&quot; 
                    {
                        if (!m_TimeoutRetry)
                            break;
                        DataProcessorsBase.SQLQueryReport(m_ProcessHandle,
                            se.Message + "(Deadlock!, Try again, SingleIntValue:" + quertstr + "), ErrorNumber=" + se.Number.ToString());

                        trigConnectionTimeout = true;
                        dbTimeoutRetry++;
                    }
                    else if (se.Number == -2 )
                    {
                        if (!m_TimeoutRetry)
                            break;
                        DataProcessorsBase.SQLQueryReport(m_ProcessHandle,
                            se.Message + "(TimeOut!, Try again, SingleIntValue:" + quertstr + "), ErrorNumber=" + se.Number.ToString());
                        trigConnectionTimeout = true;
                        dbTimeoutRetry++;
                    }
                    else 
                    {
                        if (m_SuppressesErrorReport == false)
                        {
                            DumpError(se, "(SingleIntValue:" + quertstr + "), ErrorNumber=" + se.Number.ToString());
                        }
                        break;
                    }
                }
                catch (Exception e)
                {
                    String errmsg = "ERROR !!!! SingleIntValue: " + quertstr;
                    if (m_SuppressesErrorReport == false)
                        DumpError(e, errmsg);
                    break;
                }
            }
            return 0;
        }
        /// <summary>
        /// Returns 0 for DBNull, for a null scalar because Convert.ToInt32(null) is 0, and for
        /// every failure, so 0 cannot separate an empty result from an error. Many helpers here
        /// test its result with &gt; 0 to decide whether a row exists.
        /// </summary>
        public int SingleIntValue(String quertstr)
        {
            if (ActiveUserList.SYSFLAG_GENERATEDETAILLOG)
                m_ProcessHandle.SaveSQLDetailLogs(quertstr);

            m_RequestedTime = DateTime.Now;
            DumpDebugInfo(quertstr);

            bool trigConnectionTimeout = true;
            int dbTimeoutRetry = 0;

            while (trigConnectionTimeout && dbTimeoutRetry < StaticMaxRety)
            {
                trigConnectionTimeout = false;
                
                try
                {
                    Object obj = m_DataAccess.ExecuteScalar(quertstr);
                    int retval = 0;
                    // A value outside the int range or an unconvertible value throws inside the
                    // try, is reported by the general handler and gives 0.
                    if (obj != DBNull.Value)
                    {
                        retval = Convert.ToInt32(obj);
                    }
                    return retval;
                }
                catch (System.Threading.ThreadAbortException ee)
                {
                    String errmsg = "ERROR:ThreadAbortException !!!! SingleIntValue: " + quertstr + ", Message >>>>>" + ee.Message;
                    DataProcessorsBase.SQLQueryReport(m_ProcessHandle, errmsg);
                }
                catch (System.Data.SqlClient.SqlException se)
                {
                    if (se.Number == 1205)  // Transaction (Process ID) was deadlocked on lock resources with another process and has been chosen as the &quot;deadlock victim&quot; 
                    {
                        if (!m_TimeoutRetry)
                            break;
                        DataProcessorsBase.SQLQueryReport(m_ProcessHandle,
                            se.Message + "(Deadlock!, Try again, SingleIntValue:" + quertstr + "), ErrorNumber=" + se.Number.ToString());

                        trigConnectionTimeout = true;
                        dbTimeoutRetry++;
                    }
                    else if (se.Number == -2 )
                    {
                        if (!m_TimeoutRetry)
                            break;
                        DataProcessorsBase.SQLQueryReport(m_ProcessHandle,
                            se.Message + "(TimeOut!, Try again, SingleIntValue:" + quertstr + "), ErrorNumber=" + se.Number.ToString());
                        trigConnectionTimeout = true;
                        dbTimeoutRetry++;
                    }
                    else 
                    {
                        if (m_SuppressesErrorReport == false)
                        {
                            DumpError(se, "(SingleIntValue:" + quertstr + "), ErrorNumber=" + se.Number.ToString());
                        }
                        break;
                    }
                }
                catch (Exception e)
                {
                    String errmsg = "ERROR !!!! SingleIntValue: " + quertstr;
                    if (m_SuppressesErrorReport == false)
                        DumpError(e, errmsg);
                    break;
                }
            }
            return 0;
        }

        /// <summary>
        /// Scalar double reader. Unlike the other scalar readers, a non-retried SQL error goes to
        /// SQLQueryReport unconditionally, even when m_SuppressesErrorReport is set, and the detail
        /// log is written after the debug dump rather than before it.
        /// </summary>
        public double SingleFloatValue(String quertstr)
        {
            m_RequestedTime = DateTime.Now;
            DumpDebugInfo(quertstr);
            if (ActiveUserList.SYSFLAG_GENERATEDETAILLOG)
                m_ProcessHandle.SaveSQLDetailLogs(quertstr);

            bool trigConnectionTimeout = true;
            int dbTimeoutRetry = 0;

            while (trigConnectionTimeout && dbTimeoutRetry < StaticMaxRety)
            {
                trigConnectionTimeout = false;

                try
                {
                    Object obj = m_DataAccess.ExecuteScalar(quertstr);
                    double retval = 0;
                    if (obj != DBNull.Value)
                    {
                        retval = Convert.ToDouble(obj);
                    }
                    return retval;
                }
                catch (System.Threading.ThreadAbortException ee)
                {
                    String errmsg = "ERROR:ThreadAbortException !!!! SingleFloatValue: " + quertstr + ", Message >>>>>" + ee.Message;
                    DataProcessorsBase.SQLQueryReport(m_ProcessHandle, errmsg);
                }
                catch (System.Data.SqlClient.SqlException se)
                {
                    if (se.Number == 1205)  // Transaction (Process ID) was deadlocked on lock resources with another process and has been chosen as the &quot;deadlock victim&quot; 
                    {
                        if (!m_TimeoutRetry)
                            break;
                        DataProcessorsBase.SQLQueryReport(m_ProcessHandle,
                            se.Message + "(Deadlock!, Try again, SingleIntValue:" + quertstr + "), ErrorNumber=" + se.Number.ToString());

                        trigConnectionTimeout = true;
                        dbTimeoutRetry++;
                    }
                    else if (se.Number == -2 )
                    {
                        if (!m_TimeoutRetry)
                            break;
                        DataProcessorsBase.SQLQueryReport(m_ProcessHandle, 
                            se.Message + "(Timeout!, Try again, SingleIntValue:" + quertstr + "), ErrorNumber=" + se.Number.ToString());
                        trigConnectionTimeout = true;
                        dbTimeoutRetry++;
                    }
                    else 
                    {
                        // Reported through SQLQueryReport rather than DumpError, so the suppress
                        // flag has no effect on this path.
                        DataProcessorsBase.SQLQueryReport(m_ProcessHandle,
                            se.Message + "(SingleIntValue:" + quertstr + "), ErrorNumber=" + se.Number.ToString());
                        break;
                    }
                }
                catch (Exception e)
                {
                    String errmsg = "ERROR !!!! SingleFloatValue: " + quertstr;
                    if (m_SuppressesErrorReport == false)
                        DumpError(e, errmsg);

                    break;
                }
            }
            return 0;
        }

        /// <summary>
        /// Same flow as SingleFloatValue for decimal, including unconditional reporting of SQL
        /// errors that are not retried.
        /// </summary>
        public decimal SingleDecimalValue(String quertstr)
        {
            m_RequestedTime = DateTime.Now;
            DumpDebugInfo(quertstr);
            if (ActiveUserList.SYSFLAG_GENERATEDETAILLOG)
                m_ProcessHandle.SaveSQLDetailLogs(quertstr);

            bool trigConnectionTimeout = true;
            int dbTimeoutRetry = 0;

            while (trigConnectionTimeout && dbTimeoutRetry < StaticMaxRety)
            {
                trigConnectionTimeout = false;

                try
                {
                    Object obj = m_DataAccess.ExecuteScalar(quertstr);
                    decimal retval = 0;
                    if (obj != DBNull.Value)
                    {
                        retval = Convert.ToDecimal(obj);
                    }
                    return retval;
                }
                catch (System.Threading.ThreadAbortException ee)
                {
                    String errmsg = "ERROR:ThreadAbortException !!!! SingleFloatValue: " + quertstr + ", Message >>>>>" + ee.Message;
                    DataProcessorsBase.SQLQueryReport(m_ProcessHandle, errmsg);
                }
                catch (System.Data.SqlClient.SqlException se)
                {
                    if (se.Number == 1205)  // Transaction (Process ID) was deadlocked on lock resources with another process and has been chosen as the &quot;deadlock victim&quot; 
                    {
                        if (!m_TimeoutRetry)
                            break;
                        DataProcessorsBase.SQLQueryReport(m_ProcessHandle,
                            se.Message + "(Deadlock!, Try again, SingleIntValue:" + quertstr + "), ErrorNumber=" + se.Number.ToString());

                        trigConnectionTimeout = true;
                        dbTimeoutRetry++;
                    }
                    else if (se.Number == -2 )
                    {
                        if (!m_TimeoutRetry)
                            break;
                        DataProcessorsBase.SQLQueryReport(m_ProcessHandle,
                            se.Message + "(Timeout!, Try again, SingleIntValue:" + quertstr + "), ErrorNumber=" + se.Number.ToString());
                        trigConnectionTimeout = true;
                        dbTimeoutRetry++;
                    }
                    else 
                    {
                        DataProcessorsBase.SQLQueryReport(m_ProcessHandle,
                            se.Message + "(SingleIntValue:" + quertstr + "), ErrorNumber=" + se.Number.ToString());
                        break;
                    }
                }
                catch (Exception e)
                {
                    String errmsg = "ERROR !!!! SingleFloatValue: " + quertstr;
                    if (m_SuppressesErrorReport == false)
                        DumpError(e, errmsg);

                    break;
                }
            }
            return 0;
        }


        /// <summary>
        /// DBNull and every failure give INVALIDDATETIME; a null scalar becomes DateTime.MinValue
        /// through Convert.ToDateTime(null).
        /// </summary>
        public DateTime SingleDateTimeValue(String quertstr)
        {
            m_RequestedTime = DateTime.Now;
            DumpDebugInfo(quertstr);
            if (ActiveUserList.SYSFLAG_GENERATEDETAILLOG)
                m_ProcessHandle.SaveSQLDetailLogs(quertstr);

            bool trigConnectionTimeout = true;
            int dbTimeoutRetry = 0;

            while (trigConnectionTimeout && dbTimeoutRetry < StaticMaxRety)
            {
                trigConnectionTimeout = false;

                try
                {
                    Object obj = m_DataAccess.ExecuteScalar(quertstr);
                    // Starts at INVALIDDATETIME so that a DBNull result keeps that value.
                    DateTime retval = INVALIDDATETIME;
                    if (obj != DBNull.Value)
                    {
                        retval = Convert.ToDateTime(obj);
                    }
                    return retval;
                }
                catch (System.Threading.ThreadAbortException ee)
                {
                    String errmsg = "ERROR:ThreadAbortException !!!! SingleDateTimeValue: " + quertstr + ", Message >>>>>" + ee.Message;
                    DataProcessorsBase.SQLQueryReport(m_ProcessHandle, errmsg);
                }
                catch (System.Data.SqlClient.SqlException se)
                {
                    if (se.Number == 1205)  // Transaction (Process ID) was deadlocked on lock resources with another process and has been chosen as the &quot;deadlock victim&quot; 
                    {
                        if (!m_TimeoutRetry)
                            break;
                        DataProcessorsBase.SQLQueryReport(m_ProcessHandle,
                            se.Message + "(Deadlock!, Try again, SingleDateTimeValue:" + quertstr + "), ErrorNumber=" + se.Number.ToString());

                        trigConnectionTimeout = true;
                        dbTimeoutRetry++;
                    }
                    else if (se.Number == -2 )
                    {
                        if (!m_TimeoutRetry)
                            break;
                        DataProcessorsBase.SQLQueryReport(m_ProcessHandle,
                            se.Message + "(Timeout!, Try again, SingleDateTimeValue:" + quertstr + "), ErrorNumber=" + se.Number.ToString());

                        trigConnectionTimeout = true;
                        dbTimeoutRetry++;
                    }
                    else
                    {
                        if (m_SuppressesErrorReport == false)
                        {
                            DumpError(se, "(SingleDateTimeValue:" + quertstr + "), ErrorNumber=" + se.Number.ToString());
                        }
                        break;
                    }
                }
                catch (Exception e)
                {
                    String errmsg = "ERROR !!!! SingleDateTimeValue: " + quertstr;
                    if (m_SuppressesErrorReport == false)
                        DumpError(e, errmsg);

                    break;
                }
            }
            return INVALIDDATETIME;
        }

        /// <summary>
        /// Drops the time of day; an INVALIDDATETIME result comes back with its time part removed
        /// as well.
        /// </summary>
        public DateTime SingleDateValue(String quertstr)
        {
            return SingleDateTimeValue(quertstr).Date;
        }

        /// <summary>
        /// Returns the scalar as trimmed text: "" for DBNull or a null scalar, and "" when an error
        /// ends the loop or the retries run out.
        /// </summary>
        public String SingleStringValue(String quertstr)
        {
            m_RequestedTime = DateTime.Now;
            DumpDebugInfo(quertstr);
            if ( ActiveUserList.SYSFLAG_GENERATEDETAILLOG )
                m_ProcessHandle.SaveSQLDetailLogs(quertstr);

            bool trigConnectionTimeout = true;
            int dbTimeoutRetry = 0;

            while (trigConnectionTimeout && dbTimeoutRetry < StaticMaxRety)
            {
                trigConnectionTimeout = false;
                try
                {
                    Object obj = m_DataAccess.ExecuteScalar(quertstr);
                    string retval = "";
                    if (obj != DBNull.Value)
                    {
                        retval = Convert.ToString(obj);
                    }
                    return retval.Trim();
                }
                catch (System.Threading.ThreadAbortException ee)
                {
                    String errmsg = "ERROR :ThreadAbortException!!!! SingleStringValue: " + quertstr + ", Message >>>>>" + ee.Message;
                    DataProcessorsBase.SQLQueryReport(m_ProcessHandle, errmsg);
                }
                catch (System.Data.SqlClient.SqlException se)
                {
                    if (se.Number == 1205)  // Transaction (Process ID) was deadlocked on lock resources with another process and has been chosen as the &quot;deadlock victim&quot; 
                    {
                        if (!m_TimeoutRetry)
                            break;
                        DataProcessorsBase.SQLQueryReport(m_ProcessHandle, 
                            se.Message + "(Deadlock!, Try again, SingleStringValue:" + quertstr + "), ErrorNumber=" + se.Number.ToString());

                        trigConnectionTimeout = true;
                        dbTimeoutRetry++;
                    }
                    else if (se.Number == -2 )
                    {
                        if (!m_TimeoutRetry)
                            break;
                        DataProcessorsBase.SQLQueryReport(m_ProcessHandle,
                            se.Message + "(Timeout!, Try again, SingleStringValue:" + quertstr + "), ErrorNumber=" + se.Number.ToString());

                        trigConnectionTimeout = true;
                        dbTimeoutRetry++;
                    }
                    else 
                    {
                        if (m_SuppressesErrorReport == false)
                        {
                            DumpError(se, "(SingleStringValue:" + quertstr + "), ErrorNumber=" + se.Number.ToString());
                        }
                        break;
                    }
                }
                catch (Exception e)
                {
                    String errmsg = "ERROR !!!! SingleStringValue: " + quertstr;
                    if (m_SuppressesErrorReport == false)
                        DumpError(e, errmsg );
                    // continue re-tests the loop condition, which is false after this pass, so the
                    // loop ends just as a break would.
                    continue;
                }
            }
            return "";
        }

        /// <summary>
        /// Subclass hook. LoadData calls it once before its retry loop, and MoveNext calls it
        /// before every row advance.
        /// </summary>
        public virtual void PreRecordLoad()
        {
        }
        /// <summary>
        /// Subclass hook. It runs after each successful LoadData or OpenQueryByStoreProcedure and
        /// after every MoveNext, by which point m_EOF already reflects the new position.
        /// </summary>
        public virtual void PostRecordLoad()
        {
        }
        /// <summary>
        /// go to next line of records of a query
        /// </summary>
        public virtual bool MoveNext()
        {
            try
            {
                // m_QuerySuccessed is false while the advance is in flight, and RecordID is reset
                // to -1 before the hooks run, so neither hook sees the previous row's ID.
                m_QuerySuccessed = false;
                m_ReadCount++;
                m_SeekCount++;
                RecordID = -1;
                PreRecordLoad();
                // The provider's result is negated: when it reports no further row, m_EOF becomes
                // true. The method returns m_EOF, so true means the cursor is exhausted, not that
                // a row was read.
                m_EOF = !m_DataAccess.ReadQuery();
                PostRecordLoad();
                m_QuerySuccessed = true;

                return m_EOF;
            }
            catch (Exception e)
            {
                string errmsg = "ERROR !!!! MoveNext";        
                // A read failure sets error code Err106 on the handle and forces EOF, which ends
                // any caller's while (!EOF) loop. The true result matches the exhausted case.
                m_ProcessHandle.SetErrorMessage(ACTIONERRORCODE.Err106, null);

                if (m_SuppressesErrorReport == false)
                    DumpError(e, errmsg );
                m_QuerySuccessed = false;
                m_EOF = true;
                return true;
            }
        }

        /// <summary>
        /// String.Format variant of LoadData.
        /// </summary>
        public bool FormatLoadData(string msgfmt, params object[] msgval)
        {
            return LoadData(String.Format(msgfmt, msgval));
        }

        /// <summary>
        /// Get the following on line query of the select statement.
        /// </summary>
        public bool LoadData(String quertstr)
        {
            // An empty or null query resets the cursor state, closes any reader and returns false
            // without touching the database.
            if (string.IsNullOrEmpty(quertstr))
            {
                m_EOF = true;
                m_ReadCount = 0;
                RecordID = -1;
                CloseQuery();

                return false;
            }
            m_RequestedTime = DateTime.Now;
            DumpDebugInfo(quertstr);

            // Queries longer than 200 characters whose lower-cased text contains "declare"
            // anywhere are refused. The exception is thrown before the retry loop, so it reaches
            // the caller; OpenQuery catches it. Contains matches substrings, so a column named
            // declared_on in such a query counts too.
            if (quertstr.Length > 200 && quertstr.ToLower().Contains("declare"))
            {
                throw new Exception("SQL injection");
            }

            // The detail log is written after the declare check, so a refused query is dumped to
            // debug but not saved to the detail log.
            if (ActiveUserList.SYSFLAG_GENERATEDETAILLOG)
                this.m_ProcessHandle.SaveSQLDetailLogs(quertstr);

            // PreRecordLoad runs once per call before any attempt, while PostRecordLoad runs only
            // after an attempt succeeds.
            PreRecordLoad();
            bool trigConnectionTimeout = true;
            // Counted once per call, before any attempt, like the other loaders.
            Interlocked.Increment(ref ConnectionObj.m_QueryCount);
            m_QuerySuccessed = false;
            int dbTimeoutRetry = 0;
            while (trigConnectionTimeout && dbTimeoutRetry < StaticMaxRety)
            {
                trigConnectionTimeout = false;
                try
                {
                    m_EOF = true;
                    m_ReadCount = 0;
                    RecordID = -1;

                    CloseQuery();
                    if (!m_HasTypeDefine)
                        Clear();

                    // The provider's result is negated into m_EOF. A query with no rows closes the
                    // reader at once and still returns true, so true means the query ran, not that
                    // rows exist.
                    m_EOF = !m_DataAccess.ReadQuery(quertstr);
                    if (m_EOF)
                        CloseQuery();
                    PostRecordLoad();
                    // A success resets the process-wide count of -1 errors.
                    m_DataBaseErrorCount = 0;
                    // The elapsed time runs from m_RequestedTime, set before the loop, so failed
                    // attempts before this success count toward the slow-query threshold.
                    TimeSpan elapsedTime = DateTime.Now - m_RequestedTime;
                    if( elapsedTime.TotalMilliseconds > StaticSlowQueryTimeSpan)
                        m_ProcessHandle.SaveSQLSlowQuery(quertstr, elapsedTime.TotalMilliseconds );
                    m_QuerySuccessed = true;

                    return true;
                }
                catch (System.Threading.ThreadAbortException ee)
                {
                    StringBuilder errmsg = new StringBuilder("ERROR :ThreadAbortException!!!! LoadData: ");
                    errmsg.Append(quertstr);
                    errmsg.Append(", Connection:");
                    errmsg.Append(m_DataAccess.ConnectionString);
                    errmsg.Append(", Message >>>>>:");
                    errmsg.Append(ee.Message);
                    errmsg.Append(this.GetObjectInfo());
                    CloseQuery();
                    DataProcessorsBase.SQLQueryReport(m_ProcessHandle, errmsg.ToString() );
                }
                catch (System.Data.SqlClient.SqlException se)
                {
                    // -1 is added to the process-wide error count, with no retry, and then falls
                    // through to the shared close-and-report block below.
                    if (se.Number == -1 ) //connection broken
                    {
                        m_DataBaseErrorCount++;
                    }
                    else if (se.Number == 1205)  // Transaction (Process ID) was deadlocked on lock resources with another process and has been chosen as the &quot;deadlock victim&quot; 
                    {
                        if (!m_TimeoutRetry)
                            break;
                        DataProcessorsBase.SQLQueryReport(m_ProcessHandle, 
                            se.Message + "(Deadlock!, Try again, LoadData:" + quertstr + "), ErrorNumber=" + se.Number.ToString());

                        trigConnectionTimeout = true;
                        dbTimeoutRetry++;
                        // continue skips the shared close-and-report block below; the flag is
                        // already set, so the loop runs again.
                        continue;
                    }
                    else if (se.Number == -2 )
                    {
                        if (!m_TimeoutRetry)
                            break;
                        DataProcessorsBase.SQLQueryReport(m_ProcessHandle,
                            se.Message + "(Timeout!, Try again, LoadData:" + quertstr + "), ErrorNumber=" + se.Number.ToString());

                        trigConnectionTimeout = true;
                        dbTimeoutRetry++;
                        continue;
                    }
                    else if (se.Number == 4060)
                    {
                        // Error 4060 marks the system as needing installation when installation is
                        // allowed. The error is still reported and the load ends.
                        if (ActiveUserList.m_InstallAble)
                        {
                            ActiveUserList.m_SystemNeedInstall = true;
                        }
                    }
                    else if (se.Number == 18456 && ActiveUserList.m_InstallAble && string.IsNullOrEmpty(DataProcessorsBase.BaseInstance.m_ConnectPWD))
                    {
                        // For error 18456 the install flag is set only when installation is
                        // allowed and no connection password is configured.
                        ActiveUserList.m_SystemNeedInstall = true;
                    }

                    // Every SQL error that is not retried reaches this point: the reader is
                    // closed, the error is reported unless suppressed, and the loop ends.
                    CloseQuery();
                    if (m_SuppressesErrorReport == false)
                    {
                        DumpError(se, "(LoadData:" + quertstr + "), ErrorNumber=" + se.Number.ToString() );
                    }
                    break;
                }
                catch (InvalidOperationException ioe)
                {
                    // A connection-pool exhaustion message is retried like a timeout and uses the
                    // same attempt budget. The match is a case-sensitive substring test on the
                    // message text.
                    if (ioe.Message.Contains("max pool size was reached"))
                    {
                        if (!m_TimeoutRetry)
                            break;
                        DataProcessorsBase.SQLQueryReport(m_ProcessHandle,
                           ioe.Message + "(Timeout!, Try again, LoadData:" + quertstr + ")");

                        trigConnectionTimeout = true;
                        dbTimeoutRetry++;

                    }
                    else
                    {
                        StringBuilder errmsg = new StringBuilder("ERROR !!!! LoadData: ");
                        errmsg.Append(quertstr);
                        errmsg.Append(", Connection:");
                        if (m_DataAccess != null)
                            errmsg.Append(m_DataAccess.ConnectionString);

                        errmsg.Append(",");
                        errmsg.Append(this.GetObjectInfo());
                        CloseQuery();
                        if (m_SuppressesErrorReport == false)
                        {
                            DumpError(ioe, errmsg.ToString());
                        }
                        break;
                    }
                }
                catch (Exception e)
                {
                    StringBuilder errmsg = new StringBuilder("ERROR !!!! LoadData: ");
                    errmsg.Append(quertstr);
                    errmsg.Append(", Connection:");
                    if (m_DataAccess != null)
                        errmsg.Append(m_DataAccess.ConnectionString);
                    errmsg.Append(",");
                    errmsg.Append(this.GetObjectInfo());
                    CloseQuery();
                    if (m_SuppressesErrorReport == false)
                    {
                        DumpError(e, errmsg.ToString());
                    }
                    break;
                }
                
            }
            // Reached when the retries run out or an error breaks the loop; m_QuerySuccessed is
            // still false.
            return false;
        }
        /// <summary>
        /// Extra context added to error messages by the loaders; it is empty here, and subclasses
        /// override it to describe their own state.
        /// </summary>
        public virtual string GetObjectInfo()
        {
            return "";
        }
        /// <summary>
        /// Builds a T-SQL script that repeats the current stored-procedure call for logging: input
        /// parameters become name=value pairs, and output parameters become DECLAREd name_out
        /// variables, OUTPUT arguments and a closing SELECT. Only the logs see this text; the
        /// runners pass the parameter list itself to the provider.
        /// </summary>
        public string BuildStoreProcedureDebugString(string procedure)
        {
            StringBuilder vl = new StringBuilder();
            StringBuilder defines = new StringBuilder();
            StringBuilder Prams = new StringBuilder();

            try
            {
                // With no parameter list, the NullReferenceException on Count is swallowed and the
                // script is just EXEC followed by the procedure name.
                for (int i = 0; i < m_SPParameter.Count; i++)
                {
                    DBParameter para = m_SPParameter[i];
                    if (para.m_Direction == 0)
                    {
                        // Input parameters with a null value are left out of the script, and so
                        // are Char parameters that IsEmpty reports as empty.
                        if (para.m_Value != null && (para.m_Type != (int)DataType.Char || (para.m_Type == (int)DataType.Char && !para.IsEmpty())))
                        {
                            if (Prams.Length > 0)
                                Prams.Append(",");
                            Prams.Append(para.m_Name);
                            Prams.Append("=");
                            // Numeric types are written bare; character, date and other types are
                            // wrapped in single quotes without escaping, since the text is only
                            // logged.
                            if (para.m_Type == (int)DataType.Int)
                                Prams.Append(para.m_Value);
                            else if (para.m_Type == (int)DataType.SmallInt)
                                Prams.Append(para.m_Value);
                            else if (para.m_Type == (int)DataType.Money)
                                Prams.Append(para.m_Value);
                            else if (para.m_Type == (int)DataType.Char)
                            {
                                Prams.Append("'");
                                Prams.Append(para.m_Value);
                                Prams.Append("'");
                            }
                            else if (para.m_Type == (int)DataType.VarChar)
                            {
                                Prams.Append("'");
                                Prams.Append(para.m_Value);
                                Prams.Append("'");
                            }
                            else if (para.m_Type == (int)DataType.DateTime)
                            {
                                Prams.Append("'");
                                Prams.Append(para.m_Value.ToString());
                                Prams.Append("'");
                            }
                            else if (para.m_Type != (int)DataType.Image && (para.m_Direction != 0 || !para.IsEmpty()))
                            {
                                Prams.Append("'");
                                Prams.Append(para.m_Value.ToString());
                                Prams.Append("'");
                            }
                        }
                    }
                    else
                    {
                        // Each output parameter adds a name_out variable to the final SELECT list,
                        // a name=name_out OUTPUT argument and a DECLARE for the variable.
                        if (vl.Length > 0)
                            vl.Append(",");
                        vl.Append(para.m_Name);
                        vl.Append("_out");

                        if (Prams.Length > 0)
                            Prams.Append(",");
                        Prams.Append(para.m_Name);
                        Prams.Append("=");
                        Prams.Append(para.m_Name);
                        Prams.Append("_out  OUTPUT");

                        defines.Append("DECLARE ");
                        defines.Append(para.m_Name);
                        defines.Append("_out");

                        if (para.m_Type == (int)DataType.Int)
                            defines.Append(" int;");
                        else if (para.m_Type == (int)DataType.SmallInt)
                            defines.Append(" int;");
                        else if (para.m_Type == (int)DataType.Money)
                            defines.Append(" money;");
                        else if (para.m_Type == (int)DataType.Char)
                        {
                            // A Char output with size 0 is declared varchar(MAX); any other size
                            // becomes char of that size.
                            if (para.m_Size == 0)
                            {
                                defines.Append(" varchar(MAX);");
                            }
                            else
                            {
                                defines.Append(" char(");
                                defines.Append(para.m_Size);
                                defines.Append(");");
                            }
                        }
                        else if (para.m_Type == (int)DataType.VarChar)
                        {
                            defines.Append(" varchar(");
                            defines.Append(para.m_Size);
                            defines.Append(");");
                        }
                        else if (para.m_Type == (int)DataType.DateTime)
                            defines.Append(" datetime;");
                        else if (para.m_Type != (int)DataType.Image)
                        {
                            defines.Append(" varchar(");
                            defines.Append(para.m_Size);
                            defines.Append(");");
                        }
                    }
                }
            }
            catch (Exception)
            { 
            }
            // Without output parameters no SELECT is appended. Example: input @id of type Int with
            // value 5 and output @new of type Int give "DECLARE @new_out int; EXEC proc
            // @id=5,@new=@new_out  OUTPUT; SELECT @new_out".
            if (vl.Length == 0)
                return defines.ToString() + " EXEC " + procedure + " " + Prams.ToString();
            return defines.ToString() + " EXEC " + procedure + " " + Prams.ToString() + "; SELECT " + vl.ToString();
        }
        /// <summary>
        /// First result table of the procedure, or null when it failed or returned no tables.
        /// </summary>
        public DataTable StoreProcedureGetDataTable(string procedure)
        {
            DataSet ds = StoreProcedureGetDataSet(procedure);
            if (ds != null && ds.Tables.Count > 0)
                return ds.Tables[0];
            return null;
        }
        /// <summary>
        /// Runs the procedure with the accumulated parameters and returns its result sets, or null
        /// when the lock is on, an error occurs or the retries run out. It neither closes a reader
        /// nor changes the cursor state.
        /// </summary>
        public DataSet StoreProcedureGetDataSet(string procedure)
        {
            if (ActiveUserList.SYSFLAG_LOCKSYSTEMUPDATE)
            {
                DataProcessorsBase.SQLQueryReport(m_ProcessHandle, "SYSTEMLOCK:" + procedure);
                return null;
            }
            m_QuerySuccessed = false;
            bool trigConnectionTimeout = true;
            int dbTimeoutRetry = 0;
            while (trigConnectionTimeout && dbTimeoutRetry < StaticMaxRety)
            {
                trigConnectionTimeout = false;

                try
                {
                    if (m_SPParameter == null)
                        m_SPParameter = new SPParameterList();

                    // On success the parameter list is kept; it is cleared only by the path at the
                    // end of the method.
                    DataSet results = m_DataAccess.StoreProcedureGetDataSet(procedure, m_SPParameter);
                    m_QuerySuccessed = true;

                    return results;
                }
                catch (System.Threading.ThreadAbortException ee)
                {
                    // A thread abort is logged and ends the loop with a null result.
                    RuntimeInfoWriter.RuntimeReport(this.m_ProcessHandle, ee.Message);
                    break;
                }
                catch (System.Data.SqlClient.SqlException se)
                {
                    if (se.Number == 1205)  // Transaction (Process ID) was deadlocked on lock resources with another process and has been chosen as the &quot;deadlock victim&quot; 
                    {
                        if (!m_TimeoutRetry)
                            break;
                        DataProcessorsBase.SQLQueryReport(m_ProcessHandle, 
                            se.Message + "(Deadlock!, Try again, ExecuteStoreProcedure:" + procedure + "), ErrorNumber=" + se.Number.ToString());

                        trigConnectionTimeout = true;
                        dbTimeoutRetry++;
                    }
                    else if (se.Number == -2 )
                    {
                        if (!m_TimeoutRetry)
                            break;
                        DataProcessorsBase.SQLQueryReport(m_ProcessHandle, 
                            se.Message + "(Timeout!, Try again, ExecuteStoreProcedure:" + procedure + "), ErrorNumber=" + se.Number.ToString());

                        trigConnectionTimeout = true;
                        dbTimeoutRetry++;
                    }
                    else 
                    {
                        if (m_SuppressesErrorReport == false)
                        {
                            DumpError(se, "(ExecuteStoreProcedure:" + procedure + "), ErrorNumber=" + se.Number.ToString());
                        }
                        return null;
                    }
                }
                catch (Exception e)
                {
                    if (m_SuppressesErrorReport == false)
                        DumpError(e, "(ExecuteStoreProcedure:" + procedure + ")");
                    return null;
                }
            }
            // Reached only after a break or after the retries run out; the parameter list is
            // cleared for the next call.
            m_SPParameter = null;

            return null;
        }
        /// <summary>
        /// Runs a stored procedure for its side effects and returns m_QuerySuccessed. m_SPParameter
        /// is cleared at the end, so callers who need output values must keep the DBParameter
        /// objects that AddOutputParameter returned.
        /// </summary>
        public bool ExecuteStoreProcedure(string procedure)
        {

            // The script is logged to the update log before the lock check, so a call refused by
            // the lock is still recorded there.
            String debugsqlstring = BuildStoreProcedureDebugString(procedure);
            SQLUpdateCommnd.SaveSQLUpdateCommnd(this.GetCurentSQLConnection(), debugsqlstring );
            if( ActiveUserList.SYSFLAG_RUNTIMEDEBUGINFO )
                DumpDebugInfo( debugsqlstring  );
            
            if (ActiveUserList.SYSFLAG_LOCKSYSTEMUPDATE)
            {
                DataProcessorsBase.SQLQueryReport(m_ProcessHandle, "SYSTEMLOCK:" + procedure);
                return false;
            }
            m_QuerySuccessed = false;

            bool trigConnectionTimeout = true;
            int dbTimeoutRetry = 0;
            while (trigConnectionTimeout && dbTimeoutRetry < StaticMaxRety)
            {
                trigConnectionTimeout = false;
                
                try
                {
                    if (m_SPParameter == null)
                        m_SPParameter = new SPParameterList();
                    
                    // On success the loop ends because trigConnectionTimeout is still false; no
                    // return is made inside the try.
                    m_DataAccess.ExecuteStoreProcedure(procedure, m_SPParameter);
                    m_QuerySuccessed = true;
                }
                catch (System.Threading.ThreadAbortException ee)
                {
                    // A thread abort leaves m_QuerySuccessed false and ends the loop, so the
                    // method closes up and returns false.
                    RuntimeInfoWriter.RuntimeReport(this.m_ProcessHandle, ee.Message);
                }
                catch (System.Data.SqlClient.SqlException se)
                {
                    if (se.Number == 1205)  // Transaction (Process ID) was deadlocked on lock resources with another process and has been chosen as the &quot;deadlock victim&quot; 
                    {
                        if (!m_TimeoutRetry)
                            break;
                        DataProcessorsBase.SQLQueryReport(m_ProcessHandle, 
                                   se.Message + "(Deadlock!, Try again, ExecuteStoreProcedure:" + procedure + "), ErrorNumber=" + se.Number.ToString());

                        trigConnectionTimeout = true;
                        dbTimeoutRetry++;
                    }
                    else if (se.Number == -2)
                    {
                        if (!m_TimeoutRetry)
                            break;
                        DataProcessorsBase.SQLQueryReport(m_ProcessHandle,
                                   se.Message + "(Timeout!, Try again, ExecuteStoreProcedure:" + procedure + "), ErrorNumber=" + se.Number.ToString());

                        trigConnectionTimeout = true;
                        dbTimeoutRetry++;
                    }
                    else
                    {
                        if (m_SuppressesErrorReport == false)
                        {
                            DumpError(se, "(ExecuteStoreProcedure:" + procedure + "), ErrorNumber=" + se.Number.ToString());
                        }
                        return false;
                    }
                }
                catch (Exception e)
                {
                    if (m_SuppressesErrorReport == false)
                        DumpError(e, "(ExecuteStoreProcedure:" + procedure + ")");
                    return false;
                }
            }
            // Closes any reader the procedure opened and clears the parameters after success,
            // exhausted retries or a thread abort.
            CloseQuery();
            m_SPParameter = null;

            return m_QuerySuccessed;
        }

        /// <summary>
        /// Runs a procedure, then finds the parameter named ResultName and logs its trimmed value
        /// together with the script. It returns true once the procedure has run, whether or not
        /// ResultName was found; the value itself is not returned, so callers read it from the
        /// parameter object they added.
        /// </summary>
        public bool StoreProcedureForNewRecord(string procedure, string ResultName)
        {

            // Unlike ExecuteStoreProcedure, the script goes to the update log only after a
            // successful run, together with the result value.
            String debugsqlstring = BuildStoreProcedureDebugString(procedure);
            if( ActiveUserList.SYSFLAG_RUNTIMEDEBUGINFO )
                DumpDebugInfo(debugsqlstring);

            if (ActiveUserList.SYSFLAG_LOCKSYSTEMUPDATE)
            {
                DataProcessorsBase.SQLQueryReport(m_ProcessHandle, "SYSTEMLOCK:" + procedure);
                return false;
            }
            String ret_val = null;
            m_QuerySuccessed = false;
            bool trigConnectionTimeout = true;
            int dbTimeoutRetry = 0;
            while (trigConnectionTimeout && dbTimeoutRetry < StaticMaxRety)
            {
                trigConnectionTimeout = false;
                try
                {
                    if (m_SPParameter == null)
                        m_SPParameter = new SPParameterList();

                    m_DataAccess.ExecuteStoreProcedure(procedure, m_SPParameter);
                    m_QuerySuccessed = true;
                }
                catch (System.Threading.ThreadAbortException ee)
                {
                    RuntimeInfoWriter.RuntimeReport(this.m_ProcessHandle, ee.Message);
                }
                catch (System.Data.SqlClient.SqlException se)
                {
                    if (se.Number == 1205 )  // Transaction (Process ID) was deadlocked on lock resources with another process and has been chosen as the &quot;deadlock victim&quot; 
                    {
                        if (!m_TimeoutRetry)
                            break;
                        DataProcessorsBase.SQLQueryReport(m_ProcessHandle,
                            se.Message + "(Deadlock!, Try again, ExecuteStoreProcedure:" + procedure + "), ErrorNumber=" + se.Number.ToString());

                        trigConnectionTimeout = true;
                        dbTimeoutRetry++;
                    }
                    else if (se.Number == -2 )
                    {
                        if (!m_TimeoutRetry)
                            break;
                        DataProcessorsBase.SQLQueryReport(m_ProcessHandle, 
                            se.Message + "(Timeout!, Try again, ExecuteStoreProcedure:" + procedure + "), ErrorNumber=" + se.Number.ToString());

                        trigConnectionTimeout = true;
                        dbTimeoutRetry++;
                    }
                    else 
                    {
                        if (m_SuppressesErrorReport == false)
                        {
                            DumpError(se, "(ExecuteStoreProcedure:" + procedure + "), ErrorNumber=" + se.Number.ToString());
                        }
                        return false;
                    }
                }
                catch (Exception e)
                {
                    if (m_SuppressesErrorReport == false)
                        DumpError(e, "(ExecuteStoreProcedure:" + procedure + ")");
                    return false;
                }
            }
            // A thread abort or exhausted retries leave m_QuerySuccessed false, and the method
            // returns false here with the parameters still in place.
            if (!m_QuerySuccessed)
                return false;
            try
            {
                // When several parameters share the name, the last one wins. A null m_Value throws
                // here and is reported, but the method still returns true.
                foreach (DBParameter para in m_SPParameter)
                {
                    if (para.m_Name == ResultName)
                    {
                        ret_val = para.m_Value.ToString().TrimEnd();
                    }
                }

                SQLUpdateCommnd.SaveSQLUpdateCommnd(this.GetCurentSQLConnection(), debugsqlstring, ret_val );
            }
            catch (Exception e)
            {
                if (m_SuppressesErrorReport == false)
                    DumpError(e, "(ExecuteStoreProcedure SaveSQLUpdateCommnd:" + procedure + ")");
            }
            CloseQuery();
            m_SPParameter = null;

            return true; 
        }

        /// <summary>
        /// String.Format variant of DirectExecute.
        /// </summary>
        public bool DirectExecute(string msgfmt, params object[] msgval)
        {
            return DirectExecute(String.Format(msgfmt, msgval));
        }

        /// <summary>
        /// Refuses to run while SYSFLAG_LOCKSYSTEMUPDATE is set, reporting the text and returning
        /// false; otherwise it calls DirectExecuteForce, which ignores the lock.
        /// </summary>
        public bool DirectExecute(string text)
        {
            if (ActiveUserList.SYSFLAG_LOCKSYSTEMUPDATE)
            {
                DataProcessorsBase.SQLQueryReport(m_ProcessHandle, "SYSTEMLOCK:" + text);
                return false;
            }
            return DirectExecuteForce(text);
        }

        /// <summary>
        /// Forwards to the handle, so it throws when the handle is null, for example after Dispose.
        /// </summary>
        public void DumpDebugInfo(string text)
        {
            m_ProcessHandle.DumpDebugInfo(text);
        }
       
        /// <summary>
        /// Runs SQL that returns no rows, with retries, and returns true only on success. Timing
        /// starts before the first attempt, so retries count toward the slow-query threshold.
        /// </summary>
        public bool DirectExecuteForce(string text)
        {
            m_RequestedTime = DateTime.Now;
            DumpDebugInfo(text);

            // The text goes to the update log before the first attempt, so failed statements are
            // logged as well.
            SQLUpdateCommnd.SaveSQLUpdateCommnd(this.GetCurentSQLConnection(), text );
            
            // Counts calls under m_UpdateCount, once per call and not once per attempt.
            Interlocked.Increment(ref ConnectionObj.m_UpdateCount);
            bool trigConnectionTimeout = true;
            int dbTimeoutRetry = 0;

            m_QuerySuccessed = false;

            while (trigConnectionTimeout && dbTimeoutRetry < StaticMaxRety)
            {
                trigConnectionTimeout = false;
                try
                {
                    m_DataAccess.Execute(text);
                    TimeSpan elapsedTime = DateTime.Now - m_RequestedTime;
                    if (elapsedTime.TotalMilliseconds > StaticSlowQueryTimeSpan)
                        m_ProcessHandle.SaveSQLSlowQuery(text, elapsedTime.TotalMilliseconds);
                    m_QuerySuccessed = true;

                    return true;
                }
                catch (System.Threading.ThreadAbortException ee)
                {
                    RuntimeInfoWriter.RuntimeReport(this.m_ProcessHandle, ee.Message);
                }
                catch (System.Data.SqlClient.SqlException se)
                {
                    if (se.Number == 1205)  // Transaction (Process ID) was deadlocked on lock resources with another process and has been chosen as the &quot;deadlock victim&quot; 
                    {
                        if (!m_TimeoutRetry)
                            break;
                        DataProcessorsBase.SQLQueryReport(m_ProcessHandle, 
                            se.Message + "(Deadlock!, Try again, DirectExecuteForce:" + text + "), ErrorNumber=" + se.Number.ToString());

                        trigConnectionTimeout = true;
                        dbTimeoutRetry++;
                    }
                    else if (se.Number == -2 )
                    {
                        if (!m_TimeoutRetry)
                            break;
                        DataProcessorsBase.SQLQueryReport(m_ProcessHandle, 
                            se.Message + "(Timeout!, Try again, DirectExecuteForce:" + text + "), ErrorNumber=" + se.Number.ToString());

                        trigConnectionTimeout = true;
                        dbTimeoutRetry++;
                    }
                    else                     
                    {
                        if (m_SuppressesErrorReport == false)
                        {
                            DumpError(se, "(DirectExecuteForce:" + text + "), ErrorNumber=" + se.Number.ToString());
                        }
                        return false;
                    }
                }
                catch (Exception e)
                {
                    if (m_SuppressesErrorReport == false)
                    {
                        DumpError(e, "(DirectExecuteForce:" + text + ")");
                    }
                    return false;
                }
            }
            return false;
        }
        public delegate void InsertAsyncDelegate(String dnname);
        /// <summary>
        /// Builds insert text from this object's items. Text under 10 characters means there is
        /// nothing to insert and gives -1; otherwise the result is DirectInsert's new ID, or 0 on
        /// failure or when the lock is on.
        /// </summary>
        public int Insert(string dnname)
        {
            String insertsql = GetSQLInserString(dnname);
            if (insertsql.Length < 10)
                return -1;
            return DirectInsert(insertsql);
        }

        /// <summary>
        /// Queues InsertAsyncProc on AsyncThreadQueue and returns at once. The insert text is built
        /// later on the worker thread from this object's items, so item changes made before the
        /// worker runs are included.
        /// </summary>
        public void InsertAsync(string dnname)
        {
            AsyncThreadQueue.StartAsynchronousMethod(dnname, delegate(object paramete)
            { InsertAsyncProc((string)paramete);});
        }
        void InsertAsyncProc(String dnname)
        {
            // The worker runs the insert on its own BzObject, with a new handle on the same
            // connection string, separate from this object's data-access object; only the SQL text
            // is taken from this object.
            BzObject bzobj = new BzObject(new ProcessHandle((WebPageLib)null, this.GetCurentSQLConnection()));
            string insertsql = GetSQLInserString(dnname);
            if (insertsql.Length < 10)
                return;
            bzobj.DirectInsert(insertsql);
        }

        /// <summary>
        /// Same as Insert, but builds the text with GetSQLInserString(..., false), the form that
        /// the IDENTITY_INSERT wrappers in this class use.
        /// </summary>
        public int InsertWithRecordID(string dnname)
        {
            String insertsql = GetSQLInserString(dnname, false);
            if (insertsql.Length < 10)
                return -1;
            return DirectInsert(insertsql);
        }

        /// <summary>
        /// Upserts by RecordID. Nothing happens when RecordID is below 1; an existing row is
        /// updated; otherwise the row is inserted with IDENTITY_INSERT switched on around it, so
        /// that the explicit identity value is accepted.
        /// </summary>
        public void SaveDataRecord(string tablename)
        {
            try
            {
                if (this.RecordID < 1)
                    return;

                // The existence test reads the RecordID column under NOLOCK; any value above 0
                // means the row exists.
                if (SingleIntValue(String.Format("SELECT RecordID FROM {0} WITH(NOLOCK) WHERE RecordID={1}", tablename, RecordID)) > 0)
                {
                    this.Update(tablename, RecordID);
                    return;
                }
                // The table name is bracketed under dbo, and the same table name appears in both
                // SET statements that wrap the insert.
                DirectExecute("SET IDENTITY_INSERT dbo.[{0}] ON; {1} SET IDENTITY_INSERT dbo.[{0}] OFF;", tablename, GetSQLInserString(tablename, false));
            }
            catch (Exception e)
            {
                RuntimeError.DumpError(e);
            }
        }

        /// <summary>
        /// Subclass hook. DirectInsert and ExecuteInsertWithTrigger call it when the loop ends
        /// without a new ID, and SimpleInsert calls it only for errors that are not retried.
        /// </summary>
        public virtual void OnInsertFailed()
        {
        }
        /// <summary>
        /// Subclass hook that receives the new ID; SimpleInsert passes 0 because it does not read
        /// an ID back.
        /// </summary>
        public virtual void OnInsertSucceeded(int recid)
        {
        }

        public delegate void InsertNewDelegate(BzObject BzObj);

        /// <summary>
        /// Runs an insert without reading back a new ID. Unlike DirectInsert, the text is built
        /// before the lock check with no length test, nothing is written to the update log, and
        /// there is no result, so check m_QuerySuccessed afterwards.
        /// </summary>
        public void SimpleInsert(string dnname)
        {
            String insertsql = GetSQLInserString(dnname);
            if (ActiveUserList.SYSFLAG_LOCKSYSTEMUPDATE)
            {
                DataProcessorsBase.SQLQueryReport(m_ProcessHandle, "SYSTEMLOCK:" + insertsql);
                return;
            }
            Interlocked.Increment(ref ConnectionObj.m_InsertCount);
            m_QuerySuccessed = false;
            bool trigConnectionTimeout = true;
            int dbTimeoutRetry = 0;
            while (trigConnectionTimeout && dbTimeoutRetry < StaticMaxRety)
            {
                trigConnectionTimeout = false;

                try
                {
                    m_DataAccess.SimpleInsert(insertsql);
                    OnInsertSucceeded(0);
                    m_QuerySuccessed = true;
                    return;
                }
                catch (System.Threading.ThreadAbortException ee)
                {
                    DataProcessorsBase.SQLQueryReport(m_ProcessHandle ,
                        ee.Message + "(SimpleInsert:" + insertsql + ")");
                    // continue re-tests the loop condition, which is false here, so a thread abort
                    // ends the loop without calling OnInsertFailed.
                    continue;
                }
                catch (System.Data.SqlClient.SqlException se)
                {
                    if (se.Number == 1205)  // Transaction (Process ID) was deadlocked on lock resources with another process and has been chosen as the &quot;deadlock victim&quot; 
                    {
                        if (!m_TimeoutRetry)
                            break;
                        DataProcessorsBase.SQLQueryReport(m_ProcessHandle, 
                            se.Message + "(Deadlock!, Try again, SimpleInsert:" + insertsql + "), ErrorNumber=" + se.Number.ToString());

                        trigConnectionTimeout = true;
                        dbTimeoutRetry++;
                    }
                    else if (se.Number == -2 )
                    {
                        if (!m_TimeoutRetry)
                            break;
                        DataProcessorsBase.SQLQueryReport(m_ProcessHandle, 
                            se.Message + "(Timeout!, Try again, SimpleInsert:" + insertsql + "), ErrorNumber=" + se.Number.ToString());

                        trigConnectionTimeout = true;
                        dbTimeoutRetry++;
                    }
                    else 
                    {
                        if (m_SuppressesErrorReport == false)
                        {
                            DumpError(se, "(SimpleInsert:" + insertsql + "), ErrorNumber=" + se.Number.ToString());
                        }
                        // Only non-retried SQL errors and other exceptions call OnInsertFailed;
                        // exhausted retries and refused retries leave the loop without it.
                        OnInsertFailed();
                        break;
                    }
                }
                catch (Exception e)
                {
                    if (m_SuppressesErrorReport == false)
                    {
                        DumpError(e, "(SimpleInsert:" + insertsql + ")");
                    }
                    OnInsertFailed();
                    break;
                }
            }
        }
        /// <summary>
        /// Uses m_ListName as the table when none is given, and restores by the current RecordID
        /// with a RecordID= condition and no identity-range check.
        /// </summary>
        public void RecordRestore(string dnname)
        {
            if (dnname == null || dnname.Length == 0)
                dnname = this.m_ListName;
            string conditon = "RecordID=" + this.RecordID.ToString();

            RecordRestore(dnname, this.RecordID, conditon, false);
        }
        /// <summary>
        /// Writes this object's items back to a table: an existing row is updated, otherwise the
        /// row is inserted with IDENTITY_INSERT so that it gets recordid. With noidexcess set, an
        /// ID beyond the table's current identity is skipped. Example: with IDENT_CURRENT 120,
        /// recordid 130 does nothing, and recordid 100 with no row re-inserts row 100.
        /// </summary>
        public void RecordRestore(string tablename, int recordid, string condition, bool noidexcess)
        {
            if (noidexcess)
            {
                if (!ValidRecordID(tablename, recordid))
                    return ;
            }
            // A non-empty condition takes priority over the ID for the update; an empty one
            // updates by recordid.
            if (RecordUpdateable(tablename, recordid) == true)
            {
                if (condition == null || condition.Length == 0)
                    Update(tablename, recordid);
                else
                    Update(tablename, condition);
            }
            else
            {
                // The identity item is added before the insert text is built, so the explicit ID
                // is part of it.
                AddItem(m_IdentityName, recordid);
                string sqlStr = "SET IDENTITY_INSERT " + tablename + " ON; " +
                     GetSQLInserString(tablename, false) + "; " + "SET IDENTITY_INSERT " + tablename + " OFF";

                DirectInsert(sqlStr);
            }
        }

        /// <summary>
        /// Updates the rows matching the condition, or inserts when none match. This insert is not
        /// wrapped in IDENTITY_INSERT, so an identity value in the items is accepted only if the
        /// table allows it.
        /// </summary>
        public void RecordRestore(string tablename, string condition)
        {
            if (RecordUpdateable(tablename, condition) == true)
            {
                Update(tablename, condition);
            }
            else
            {
                string sqlStr = GetSQLInserString(tablename, false);
                DirectInsert(sqlStr);
            }
        }
        /// <summary>
        /// A RecordID above 0 updates that row and returns the same ID; otherwise the row is
        /// inserted and the new ID is returned, 0 when the insert fails. The result does not show
        /// whether the update succeeded.
        /// </summary>
        public int SaveFormData(string name)
        {
            int recid = 0;
            string SQLString = "";

            try
            {
                recid = this.RecordID;
                if (this.RecordID > 0)
                {
                    SQLString = GetSQLUpdateString(name, this.RecordID);
                    this.DirectExecute(SQLString);
                }
                else
                {
                    SQLString = GetSQLInserString(name);
                    recid = DirectInsert(SQLString);
                }
            }
            catch (Exception e)
            {
                DumpError(e);
            }

            return recid;
        }
 
        public bool Update(string dnname, string msgfmt, params object[] msgval)
        {
            return Update(dnname, String.Format(msgfmt, msgval));
        }

        /// <summary>
        /// Builds SET text for all items with no key. Text under 20 characters counts as nothing to
        /// change and returns true without running a query; otherwise the caller's condition is
        /// appended after WHERE as raw SQL.
        /// </summary>
        public bool Update(string dnname, string condition)
        {
            string SQLString = GetSQLUpdateString(dnname, -1);
            if (SQLString.Length < 20)
                return true;
            SQLString += " WHERE ";
            SQLString += condition;
            return DirectExecute(SQLString);
        }

        /// <summary>
        /// Builds the update keyed by recid. Text of 20 characters or fewer counts as nothing to
        /// change and returns true.
        /// </summary>
        public bool Update(string dnname, int recid)
        {
            String SQLString = GetSQLUpdateString(dnname, recid);
            if (SQLString.Length <= 20)
                return true;
            return DirectExecute(SQLString);
        }

        public delegate void UpdateAsyncDelegate2(string dnname, string condition);
        /// <summary>
        /// Queued: the worker builds the UPDATE from this object's items when it runs and executes
        /// it on a separate object bound to the same connection string.
        /// </summary>
        public void UpdateAsync(string dnname, string condition)
        {
            AsyncThreadQueue.StartAsynchronousMethod(delegate()
            { UpdateAsyncProc(dnname, condition); });
        }
        void UpdateAsyncProc(String dnname, string condition)
        {
            // A new handle with the same connection string keeps the worker's reader and error
            // state apart from this object.
            BzObject bzobj = new BzObject(new ProcessHandle((WebPageLib)null, this.GetCurentSQLConnection()));

            string SQLString = GetSQLUpdateString(dnname, -1);

            SQLString += " WHERE ";
            SQLString += condition;
            bzobj.DirectExecute(SQLString);
        }

        public delegate void UpdateAsyncDelegate1(string dnname, int recid);
        /// <summary>
        /// Queued variant keyed by record ID. The worker applies the same 20-character minimum as
        /// Update before running anything.
        /// </summary>
        public void UpdateAsync(string dnname, int recid)
        {
            AsyncThreadQueue.StartAsynchronousMethod(delegate()
            { UpdateAsyncProc(dnname, recid); });
        }
        void UpdateAsyncProc(String dnname, int recid)
        {
            BzObject bzobj = new BzObject(new ProcessHandle((WebPageLib)null, this.GetCurentSQLConnection()));

            String SQLString = GetSQLUpdateString(dnname, recid);
            if (SQLString.Length > 20)
                bzobj.DirectExecute(SQLString);
        }
        
        /// <summary>
        /// Runs insert text and returns the new ID from the provider, or 0 on failure, when the
        /// lock is on, or when the retries run out. OnInsertFailed runs on every failure exit
        /// except the lock.
        /// </summary>
        public int DirectInsert(string sqlstring)
        {
            if (ActiveUserList.SYSFLAG_LOCKSYSTEMUPDATE)
            {
                DataProcessorsBase.SQLQueryReport(m_ProcessHandle, "SYSTEMLOCK:" + sqlstring);
                return 0 ;
            }

            int newid = 0;

            Interlocked.Increment(ref ConnectionObj.m_InsertCount);

            m_QuerySuccessed = false;
            bool trigConnectionTimeout = true;
            int dbTimeoutRetry = 0;
            while (trigConnectionTimeout && dbTimeoutRetry < StaticMaxRety)
            {
                trigConnectionTimeout = false;
                try
                {
                    // The ID comes from the provider's ExecuteInsert, and OnInsertSucceeded sees
                    // it before the caller does.
                    newid = m_DataAccess.ExecuteInsert(sqlstring);
                    OnInsertSucceeded(newid);
                    m_QuerySuccessed = true;

                    return newid;
                }
                catch (System.Threading.ThreadAbortException ee)
                {
                    DataProcessorsBase.SQLQueryReport(m_ProcessHandle,
                        ee.Message + "(DirectInsert:" + sqlstring + ")");
                }
                catch (System.Data.SqlClient.SqlException se)
                {
                    if (se.Number == 1205)  // Transaction (Process ID) was deadlocked on lock resources with another process and has been chosen as the &quot;deadlock victim&quot; 
                    {
                        if (!m_TimeoutRetry)
                            break;

                        DataProcessorsBase.SQLQueryReport(m_ProcessHandle,
                            se.Message + "(Deadlock!, Try again, DirectInsert:" + sqlstring + "), ErrorNumber=" + se.Number.ToString());

                        trigConnectionTimeout = true;
                        dbTimeoutRetry++;
                    }
                    else if (se.Number == -2)
                    {
                        if (!m_TimeoutRetry)
                            break;

                        DataProcessorsBase.SQLQueryReport(m_ProcessHandle,
                            se.Message + "(Timeout!, Try again, DirectInsert:" + sqlstring + "), ErrorNumber=" + se.Number.ToString());

                        trigConnectionTimeout = true;
                        dbTimeoutRetry++;
                    }
                    else
                    {
                        if (m_SuppressesErrorReport == false)
                        {
                            DumpError(se, "(DirectInsert:" + sqlstring + "), ErrorNumber=" + se.Number.ToString());
                        }
                        break;
                    }
                }
                catch (Exception e)
                {
                    if (m_SuppressesErrorReport == false)
                    {
                        DumpError(e, "(DirectInsert:" + sqlstring + ")");
                    }
                    break;
                }
                finally
                {
                    // finally runs on every pass, including the successful return, so each attempt
                    // is logged with the ID it produced, or 0 when it failed.
                    SQLUpdateCommnd.SaveSQLUpdateCommnd(this.GetCurentSQLConnection(), sqlstring, newid);
                }
            }

            // Reached after a break or after the retries run out.
            OnInsertFailed();

            return 0;
        }
        /// <summary>
        /// Same flow as DirectInsert through the provider's ExecuteInsertWithTrigger, but it counts
        /// under m_UpdateCount instead of m_InsertCount.
        /// </summary>
        public int ExecuteInsertWithTrigger(string sqlstring)
        {
            if (ActiveUserList.SYSFLAG_LOCKSYSTEMUPDATE)
            {
                DataProcessorsBase.SQLQueryReport(m_ProcessHandle, "SYSTEMLOCK:" + sqlstring);
                return 0 ;
            }

            Interlocked.Increment(ref ConnectionObj.m_UpdateCount);

            int newid = 0;
            m_QuerySuccessed = false;
            bool trigConnectionTimeout = true;
            int dbTimeoutRetry = 0;
            while (trigConnectionTimeout && dbTimeoutRetry < StaticMaxRety)
            {
                trigConnectionTimeout = false;
                try
                {
                    newid = m_DataAccess.ExecuteInsertWithTrigger(sqlstring);
                    OnInsertSucceeded(newid);
                    m_QuerySuccessed = true;

                    return newid;
                }
                catch (System.Threading.ThreadAbortException ee)
                {
                    DataProcessorsBase.SQLQueryReport(m_ProcessHandle,
                        ee.Message + "(ExecuteInsertWithTrigger:" + sqlstring + ")");
                }
                catch (System.Data.SqlClient.SqlException se)
                {
                    if (se.Number == 1205)  // Transaction (Process ID) was deadlocked on lock resources with another process and has been chosen as the &quot;deadlock victim&quot; 
                    {
                        if (!m_TimeoutRetry)
                            break;
                        DataProcessorsBase.SQLQueryReport(m_ProcessHandle,
                            se.Message + "(Deadlock!, Try again, ExecuteInsertWithTrigger:" + sqlstring + "), ErrorNumber=" + se.Number.ToString());

                        trigConnectionTimeout = true;
                        dbTimeoutRetry++;
                    }
                    else if (se.Number == -2)
                    {
                        if (!m_TimeoutRetry)
                            break;
                        DataProcessorsBase.SQLQueryReport(m_ProcessHandle,
                            se.Message + "(Timeout!, Try again, ExecuteInsertWithTrigger:" + sqlstring + "), ErrorNumber=" + se.Number.ToString());

                        trigConnectionTimeout = true;
                        dbTimeoutRetry++;
                    }
                    else
                    {
                        if (m_SuppressesErrorReport == false)
                        {
                            DumpError(se, "(ExecuteInsertWithTrigger:" + sqlstring + "), ErrorNumber=" + se.Number.ToString());
                        }
                        break;
                    }
                }
                catch (Exception e)
                {
                    if (m_SuppressesErrorReport == false)
                    {
                        DumpError(e, "(ExecuteInsertWithTrigger:" + sqlstring + ")");
                    }
                    break;
                }
                finally
                {
                    SQLUpdateCommnd.SaveSQLUpdateCommnd(this.GetCurentSQLConnection(), sqlstring, newid);
                }
            }

            OnInsertFailed();

            return 0;
        }

        /// <summary>
        /// A null or empty condition counts the whole table. Example: ("Orders", "Status=1") runs
        /// SELECT COUNT(*) FROM Orders WHERE Status=1.
        /// </summary>
        public int GetRecordCount(string table, string condition)
        {
            string temstr = "SELECT COUNT(*) FROM " + table;
            if (condition != null && condition.Length > 0)
                temstr = temstr + " WHERE " + condition;

            return SingleIntValue(temstr);
        }

        /// <summary>
        /// Returns the scalar of the identity query ordered by identity, 0 when nothing matches.
        /// Unlike IsRecordExist, it always appends WHERE, so the condition must not be empty.
        /// </summary>
        public int GetTableRecordID(string table, string condition)
        {
            string temstr = "SELECT " + m_IdentityName + " FROM " + table + " WHERE " + condition + " ORDER BY " + m_IdentityName;

            return SingleIntValue(temstr);
        }
        /// <summary>
        /// A row exists when the identity value read back is above 0, so a row whose identity is 0
        /// or negative reads as missing.
        /// </summary>
        public bool IsRecordExist(string table, string condition)
        {
            string temstr = "SELECT " + m_IdentityName + " FROM " + table + " WHERE " + condition;

            return SingleIntValue(temstr) > 0;
        }
        /// <summary>
        /// Looks up a single identity value in the given table, keyed by m_IdentityName.
        /// </summary>
        public bool IsRecordExist(string table, int recid)
        {
            string temstr = "SELECT " + m_IdentityName + " FROM " + table + " WHERE " + m_IdentityName + "=" + recid.ToString();

            return SingleIntValue(temstr) > 0;
        }

        /// <summary>
        /// Doubles every single quote so the text can sit inside a SQL string literal, for example
        /// O'Brien becomes O''Brien. Text over 600 characters is first checked for "declare" used
        /// as a standalone word and is refused with an exception. Null or empty input is returned
        /// unchanged.
        /// </summary>
        public static string CheckSQLString(string strLine)
        {
            if (strLine == null || strLine.Length == 0)
                return strLine;

            // Only the first occurrence of declare is examined, and only when more than 300
            // characters follow its start. That length test also guarantees that s[p + 7] is
            // inside the string.
            if (strLine.Length > 600)
            {
                string s = strLine.ToLower();
                int p = s.IndexOf("declare");
                // At the very start, declare followed by a non-letter, such as "declare @x",
                // throws.
                if (p == 0 && strLine.Length - p > 300)
                {
                    if( s[p + 7] < 'a' ||  s[p + 7] > 'z' )
                        throw new Exception("SQL injection");
                }
                // Later in the text, both the character after and the character before must be
                // non-letters, so "declared" or "undeclare" does not trigger it.
                if (p > 0 && strLine.Length - p > 300)
                {
                    if (s[p + 7] < 'a' || s[p + 7] > 'z')
                    {
                        if (s[p - 1] < 'a' || s[p - 1] > 'z')
                            throw new Exception("SQL injection");
                    }
                }
            }
            StringBuilder temString = new StringBuilder();

            int start = 0, sep;

            sep = strLine.IndexOf("'", start);
            // Walks from quote to quote, copying each stretch and writing two quotes in place of
            // one; the tail after the last quote is appended once the loop ends.
            while (sep >= 0)
            {
                temString.Append(strLine.Substring(start, sep - start));
                temString.Append("''");
                start = sep + 1;
                sep = strLine.IndexOf("'", start);
            }

            temString.Append(strLine.Substring(start));

            return temString.ToString();
        }

        /// <summary>
        /// Writes a Unicode literal whose quotes are doubled by CheckSQLString. The table and field
        /// names are inserted as given, and rows are matched on m_IdentityName.
        /// </summary>
        public void UpdateTableField(int recordid, string table, string fieldname, String strVal)
        {
            StringBuilder sql = new StringBuilder();
            sql.Append("UPDATE ");
            sql.Append(table);
            sql.Append(" SET ");
            sql.Append(fieldname);
            sql.Append("=N'");
            sql.Append(CheckSQLString(strVal));
            sql.Append("' WHERE ");
            sql.Append(m_IdentityName);
            sql.Append("=");
            sql.Append(recordid.ToString());
            DirectExecute(sql.ToString());
        }


        /// <summary>
        /// The value is written with DateTime.ToString(), so its text follows the current culture
        /// and the server has to parse it.
        /// </summary>
        public void UpdateTableField(int recordid, string table, string fieldname, DateTime dateVal)
        {
            StringBuilder sql = new StringBuilder();
            sql.Append("UPDATE ");
            sql.Append(table);
            sql.Append(" SET ");
            sql.Append(fieldname);
            sql.Append("='");
            sql.Append(dateVal.ToString());
            sql.Append("' WHERE ");
            sql.Append(m_IdentityName);
            sql.Append("=");
            sql.Append(recordid.ToString());
            DirectExecute(sql.ToString());
        }
        /// <summary>
        /// An integer needs no quoting; the update runs through DirectExecute, so the lock flag
        /// applies.
        /// </summary>
        public void UpdateTableField(int recordid, string table, string fieldname, int intVal)
        {
            StringBuilder sql = new StringBuilder();
            sql.Append("UPDATE ");
            sql.Append(table);
            sql.Append(" SET ");
            sql.Append(fieldname);
            sql.Append("=");
            sql.Append(intVal.ToString());
            sql.Append(" WHERE ");
            sql.Append(m_IdentityName);
            sql.Append("=");
            sql.Append(recordid.ToString());
            DirectExecute(sql.ToString());
        }

        /// <summary>
        /// fVal.ToString() uses the current culture's number format.
        /// </summary>
        public void UpdateTableField(int recordid, string table, string fieldname, double fVal)
        {
            StringBuilder sql = new StringBuilder();
            sql.Append("UPDATE ");
            sql.Append(table);
            sql.Append(" SET ");
            sql.Append(fieldname);
            sql.Append("=");
            sql.Append(fVal.ToString());
            sql.Append(" WHERE ");
            sql.Append(m_IdentityName);
            sql.Append("=");
            sql.Append(recordid.ToString());
            DirectExecute(sql.ToString());
        }

        /// <summary>
        /// Sets the field to NULL on the row whose identity equals recordid.
        /// </summary>
        public void EmptyTableField(int recordid, string table, string fieldname)
        {
            StringBuilder sql = new StringBuilder();
            sql.Append("UPDATE ");
            sql.Append(table);
            sql.Append(" SET ");
            sql.Append(fieldname);
            sql.Append("=null WHERE ");
            sql.Append(m_IdentityName);
            sql.Append("=");
            sql.Append(recordid.ToString());
            DirectExecute(sql.ToString());
        }

        /// <summary>
        /// Copies a column of the current row into the list under its own name. Only a null return
        /// is skipped; DBNull is not null and is copied.
        /// </summary>
        public void ReadColume(String name)
        {
            Object obj = DBObject(name);
            if (obj != null)
                this.AddItem(name, obj);
        }

        /// <summary>
        /// Same as ReadColume, but the item is stored under newname.
        /// </summary>
        public void ReadColume(String newname, String name)
        {
            Object obj = DBObject(name);
            if (obj != null)
                this.AddItem(newname, obj);
        }

        /// <summary>
        /// Reads one row by identity, copies its columns into this object and closes the reader. If
        /// the row is missing, LoadRecord(this) takes its EOF path.
        /// </summary>
        public void LoadRecord(string table, int recid)
        {
            string tmstr = "SELECT * FROM " + table + " WHERE " + m_IdentityName + "=" + recid.ToString();
            this.LoadData(tmstr);
            this.LoadRecord();
            this.CloseQuery();
        }

        /// <summary>
        /// Column count of the current result from the provider; DBObject(int) uses it to split
        /// indexes between reader columns and list items.
        /// </summary>
        public int FieldCount()
        {
            return m_DataAccess.FieldCount();
        }

        /// <summary>
        /// Copies the current row into this object's own items.
        /// </summary>
        public void LoadRecord()
        {
            LoadRecord(this);
        }

        /// <summary>
        /// Appends every column of the current row to dateset as a new item and then builds its
        /// index. The column whose name matches m_IdentityName, compared case-insensitively, also
        /// sets dateset.RecordID. At EOF nothing is read from the reader, and Clone is called with
        /// dateset when this list has a container.
        /// </summary>
        public void LoadRecord(FormDataList dateset)
        {
            if (m_EOF)
            {
                if (this.Container != null)
                {
                    Clone(dateset);
                }
                return;
            }
            for (int i = 0; i < m_DataAccess.FieldCount(); i++)
            {
                Object obj = m_DataAccess.DBObject(i);
                string name = m_DataAccess.GetName(i);
                if (String.Compare(name, m_IdentityName , true) == 0)
                {
                    dateset.RecordID = ConvertInt(obj);
                    dateset.Append(CreateItem(name, obj));
                }
                else
                {
                    dateset.Append(CreateItem(name, obj));
                }
            }
            // The index is built after every column has been appended, so lookups by name see all
            // of them.
            dateset.CreateIndex();
        }

        /// <summary>
        /// Builds default-valued items shaped like the current result: integer and Boolean columns
        /// get 0, Double and Decimal get 0.0, strings and chars get "", DateTime gets
        /// INVALIDDATETIME, and other type codes are skipped. A current row is required, so at EOF
        /// the list is empty; an error part way returns what was built.
        /// </summary>
        public FormData.List GetTemplate()
        {
            FormData.List temp = new FormData.List();
            if (m_EOF)
            {
                return temp;
            }
            try
            {
                for (int i = 0; i < m_DataAccess.FieldCount(); i++)
                {
                    string name = m_DataAccess.GetName(i);
                    TypeCode fdtp = m_DataAccess.GetTypeCode(i);
                    switch (fdtp)
                    {
                        case TypeCode.Empty:
                            break;
                        case TypeCode.Boolean:
                            temp.AddItem(name, 0);
                            break;
                        case TypeCode.Char:
                            temp.AddItem(name, "");
                            break;
                        case TypeCode.SByte:
                            temp.AddItem(name, 0);
                            break;
                        case TypeCode.Byte:
                            temp.AddItem(name, 0);
                            break;
                        case TypeCode.Int16:
                            temp.AddItem(name, 0);
                            break;
                        case TypeCode.UInt16:
                            temp.AddItem(name, 0);
                            break;
                        case TypeCode.Int32:
                            temp.AddItem(name, 0);
                            break;
                        case TypeCode.UInt32:
                            temp.AddItem(name, 0);
                            break;
                        case TypeCode.Int64:
                            temp.AddItem(name, 0);
                            break;
                        case TypeCode.UInt64:
                            temp.AddItem(name, 0);
                            break;
                        case TypeCode.Single:
                            temp.AddItem(name, 0);
                            break;
                        case TypeCode.Double:
                            temp.AddItem(name, 0.0);
                            break;
                        case TypeCode.Decimal:
                            temp.AddItem(name, 0.0);
                            break;
                        case TypeCode.DateTime:
                            temp.AddDateTimeItem(name, INVALIDDATETIME);
                            break;
                        case TypeCode.String:
                            temp.AddItem(name, "");
                            break;

                        default:
                            break;
                    }

                }
            }
            catch (Exception)
            {
            }

            return temp ;
        }
        /// <summary>
        /// Adds the values of the current row in column order without names; at EOF nothing is
        /// added.
        /// </summary>
        public void LoadRecord(DataObjectList dateset)
        {
            if (m_EOF)
            {
                return;
            }
            for (int i = 0; i < m_DataAccess.FieldCount(); i++)
            {
                Object obj = m_DataAccess.DBObject(i);
                dateset.AddItem(obj);
            }
        }

        /// <summary>
        /// Copies columns by name. The identity column is always copied and sets RecordID; other
        /// columns are filtered through Dictionary when one is given, keeping only names it maps to
        /// a non-null InputControl.
        /// </summary>
        public void LoadRecord(FormDataList dateset, InputItemBaseList Dictionary)
        {
            if (m_EOF)
            {
                return;
            }

            for (int i = 0; i < m_DataAccess.FieldCount(); i++)
            {
                Object obj = m_DataAccess.DBObject(i);
                string name = m_DataAccess.GetName(i);
                if (String.Compare(name, m_IdentityName, true) == 0)
                {
                    dateset.RecordID = ConvertInt(obj);
                    dateset.AddItem(name, obj );
                }
                else
                {
                    if (Dictionary == null)
                        dateset.AddItem(name, obj);
                    else
                    {
                        InputControl item = Dictionary[name];
                        if (item != null)
                            dateset.AddItem(name, obj);
                    }
                }
            }
        }

        /// <summary>
        /// Collects column 0 of each row as ulong. A conversion error, for example from a negative
        /// number or DBNull, stops the read without a report and returns the values gathered so
        /// far; the finally block closes the reader on every path.
        /// </summary>
        public List<ulong> GetQueryIntegerList(string SQLString)
        {
            try
            {
                // The result of OpenQuery is not checked: a failed open leaves EOF true, so the
                // list comes back empty.
                OpenQuery(SQLString, 0);
                List<ulong> strl = new List<ulong>();

                try
                {
                    while (!this.EOF)
                    {
                        Object tm = m_DataAccess.DBObject(0);
                        strl.Add(Convert.ToUInt64(tm));
                        this.MoveNext();
                    }
                    CloseQuery();
                }
                catch (Exception)
                {
                }

                return strl;
            }
            finally
            {
                CloseQuery();
            }
        }

        /// <summary>
        /// Collects column 0 of each row as trimmed text; DBNull becomes "", and errors return the
        /// strings gathered so far.
        /// </summary>
        public List<string> GetQueryStringList(string SQLString)
        {
            try
            {
                OpenQuery(SQLString, 0);
                List<string> strl = new List<string>();

                try
                {
                    while (!this.EOF)
                    {
                        Object tm = m_DataAccess.DBObject(0);
                        strl.Add(Convert.ToString(tm).Trim());
                        this.MoveNext();
                    }
                    CloseQuery();
                }
                catch (Exception)
                {
                }

                return strl;
            }
            finally
            {
                CloseQuery();
            }
        }

        /// <summary>
        /// Column 0 gives the name and column 1 the integer value, both read through the Utils
        /// helpers; read errors return the pairs gathered so far.
        /// </summary>
        public ValueList<NameValuePair> SQLGetNameValuePairs(string SQLString)
        {
            try
            {
                OpenQuery(SQLString, 0);
                ValueList<NameValuePair>  valist = new ValueList<NameValuePair>();

                try
                {
                    while (!this.EOF)
                    {
                        NameValuePair pair = new NameValuePair();
                        pair.m_Name = Utils.GetObjectStringValue(m_DataAccess.DBObject(0));
                        pair.m_Value = Utils.GetObjectIntegerValue(m_DataAccess.DBObject(1)) ;
                        valist.Add(pair);
                        this.MoveNext();
                    }
                    CloseQuery();
                }
                catch (Exception)
                {
                }

                return valist;
            }
            finally
            {
                CloseQuery();
            }
        }

        /// <summary>
        /// Opens the query and gathers one FormDataList per row; the finally block closes the
        /// reader.
        /// </summary>
        public FormDataContainer GetQueryResults(string SQLString)
        {
            try
            {
                OpenQuery(SQLString, 0);
                return GetQueryResults();
            }
            finally
            {
                CloseQuery();
            }
        }
        /// <summary>
        /// Returns the provider's FormDataSets for the query. No rows or any exception give a new
        /// empty set, and the reader is closed in every case.
        /// </summary>
        public FormDataSets GetFormDataSets(string SQLString)
        {
            try
            {
                OpenQuery(SQLString, 0);
                if (!EOF)
                {
                    return m_DataAccess.GetResultsFormDataSets();// return one set.
                }
                return new FormDataSets();    // no record return, return a clean one.
            }
            catch (Exception)
            {
            }
            finally
            {
                CloseQuery();
            }
            return new FormDataSets();  // exception return a clean one
        }

        /// <summary>
        /// null at EOF; otherwise the provider builds one row for results.
        /// </summary>
        public FormDataRow GetResultsFormDataRow(FormDataSets results)
        {
            if (EOF)
                return null;
            return m_DataAccess.GetResultsFormDataRow(results);
        }

        /// <summary>
        /// Lets the provider fill in results' column definitions from the current result; at EOF
        /// nothing happens.
        /// </summary>
        public void BuildDataDefine(FormDataSets results)
        {
            if (EOF)
                return ;
            m_DataAccess.BuildDataDefine(results);
        }

        /// <summary>
        /// Converts the remaining result through the provider and closes the reader afterwards; at
        /// EOF it returns null.
        /// </summary>
        public FormDataSets GetResultsFormDataSets()
        {
            if (EOF)// return one set.
                return null;

            try
            {
                return m_DataAccess.GetResultsFormDataSets();
            }
            finally
            {
                CloseQuery();
            }

        }

        /// <summary>
        /// Copies only the first row into a new FormDataList; with no rows the list comes from
        /// LoadRecord's EOF path. The reader is always closed.
        /// </summary>
        public FormDataList GetQueryFirstResult(string msgfmt, params object[] msgval)
        {
            try
            {
                OpenQuery(String.Format(msgfmt, msgval), 0);
                FormDataList dateset = new FormDataList();
                LoadRecord(dateset);

                return dateset;
            }
            finally
            {
                CloseQuery();
            }
        }

        /// <summary>
        /// Drains the open cursor into one FormDataList per row. An exception stops collecting and
        /// returns the rows read so far, and the cursor must already be positioned, for example by
        /// OpenQuery.
        /// </summary>
        public FormDataContainer GetQueryResults()
        {
            FormDataContainer vec = new FormDataContainer();
            try
            {
                while (!this.EOF)
                {
                    FormDataList tem = new FormDataList();

                    LoadRecord(tem);
                    vec.Add(tem);

                    this.MoveNext();
                }
                CloseQuery();
            }
            catch (Exception)
            {
            }

            return vec;
        }

        /// <summary>
        /// Writes each non-identity column of the current row as a trimmed attribute on the element
        /// the writer has open; DBNull becomes an empty attribute.
        /// </summary>
        public void WriteRecordToXML(System.Xml.XmlTextWriter myXmlWriter)
        {
            if (m_EOF)
            {
                return;
            }
            for (int i = 0; i < m_DataAccess.FieldCount(); i++)
            {
                Object obj = m_DataAccess.DBObject(i);
                string name = m_DataAccess.GetName(i);
                if (String.Compare(name, m_IdentityName, true) == 0)
                {
                    continue;
                }
                else
                {
                    myXmlWriter.WriteAttributeString(name, Convert.ToString(obj).Trim());
                }
            }
        }

        /// <summary>
        /// Builds a schema of disabled placeholder items from sp_columns output: names are
        /// lower-cased, each SQL type maps to a default value, identity int columns are left out
        /// and unknown types get "". Setting m_HasTypeDefine makes later loads skip Clear, so these
        /// typed items persist across queries.
        /// </summary>
        public override bool LoadType(string table)
        {
            if (table == null || table.Length == 0)
                return false;

            // sp_columns returns one row per column, with COLUMN_NAME and TYPE_NAME read below.
            string temstr = "sp_columns @table_name ='" + table + "'";

            this.LoadData(temstr);

            while (!EOF)
            {
                // The direct string casts require both columns to be non-null text; DBNull would
                // throw here, outside any catch in this method.
                string name = ((string)this.DBObject("COLUMN_NAME")).ToLower();
                string type = (string)this.DBObject("TYPE_NAME");
                if (type == "int identity")
                {
                }
                else if (type == "int")
                {
                    AddItem(name, 0);
                }
                else if (type == "smallint")
                {
                    AddItem(name, 0);
                }
                else if (type == "char")
                {
                    AddItem(name, "");
                }
                else if (type == "nchar")
                {
                    AddItem(name, "");
                }
                else if (type == "nvarchar")
                {
                    AddItem(name, "");
                }
                else if (type == "datetime")
                {
                    AddDateTimeItem(name, DateTime.Now);
                    AddDateTimeItem(name, INVALIDDATETIME);
                }
                else if (type == "smalldatetime")
                {
                    AddDateTimeItem(name, DateTime.Now);
                    AddDateTimeItem(name, INVALIDDATETIME);
                }
                else if (type == "smallmoney")
                {
                    AddItem(name, 0.00);
                }
                else if (type == "money")
                {
                    AddItem(name, 0.00);
                }
                else if (type == "tinyint")
                {
                    AddItem(name, 0);
                }
                else if (type == "binary")
                {
                    AddItem(name, 0);
                }
                else
                {
                    AddItem(name, "");
                }
                MoveNext();
            }
            CloseQuery();
            // All placeholders are disabled, so ItemExist reports them as absent while they stay
            // disabled.
            foreach (FormData fd in this.Values)
            {
                fd.Disable = true;
            }

            // Returns true and sets the flag when at least one item exists afterwards; items that
            // were present before the call count too.
            if (this.Count > 0)
            {
                m_HasTypeDefine = true;
                return true;
            }

            m_HasTypeDefine = false;
            return false;
        }

        /// <summary>
        /// Selects a column named RecordID while filtering on m_IdentityName; any value above 0
        /// means the row exists and can be updated.
        /// </summary>
        public bool RecordUpdateable(string table, int recordid)
        {
            string temstr = "SELECT RecordID FROM " + table + " WHERE " + m_IdentityName + "=" + recordid.ToString();
            if (SingleIntValue(temstr) > 0)
                return true;
            return false;
        }

        /// <summary>
        /// Counts the matching rows; any count above 0 means there is something to update.
        /// </summary>
        public bool RecordUpdateable(string table, string condition)
        {
            string temstr = "SELECT count(*) FROM " + table + " WHERE " + condition;
            if (SingleIntValue(temstr) > 0)
                return true;
            return false;
        }

        /// <summary>
        /// True when the table's current identity has reached recordid. Example: IDENT_CURRENT 120
        /// accepts 100 and 120 but rejects 130; a missing table gives 0 and rejects every positive
        /// ID.
        /// </summary>
        public bool ValidRecordID(string table, int recordid)
        {
            string temstr = "SELECT IDENT_CURRENT('" + table + "')";
            if (SingleIntValue(temstr) >= recordid)
                return true;
            return false;
        }

        /// <summary>
        /// Import that only updates existing rows and never inserts.
        /// </summary>
        public void Import(string path, string table, int recordid)
        {
            Import(path, table, recordid, true);
        }

        /// <summary>
        /// Reads a record from XML and writes it to the table. A path ending in .xml is used as is;
        /// otherwise the name is path + table + recordid + ".xml", so "bak/" with Orders and 42
        /// gives "bak/Orders42.xml".
        /// </summary>
        public void Import(string path, string table, int recordid, bool updateonly)
        {
            try
            {
                string filename;
                if (path.EndsWith(".xml"))
                {
                    filename = path;
                }
                else
                {
                    filename = path + table + recordid.ToString() + ".xml";
                }
                // Reads the whole file as UTF-8. The stream is closed only on this path; an
                // exception before Close leaves it to the general catch.
                FileStream fs = File.OpenRead(filename);

                StreamReader fileStreamR = new StreamReader(fs, System.Text.Encoding.UTF8);
                fileStreamR.BaseStream.Seek(0, SeekOrigin.Begin);
                string dd = fileStreamR.ReadToEnd();
                fileStreamR.Close();
                // Content under 20 characters is ignored, which includes the "<DELETED>" marker
                // that Export writes.
                if (dd == null || dd.Length < 20)
                    return;
                // Only when FromXML succeeds: an ID within the identity range is updated if its
                // row exists and left alone if not, and an ID beyond the range is inserted unless
                // updateonly is set.
                if (FromXML(dd) == true)//if success
                {
                    if (ValidRecordID(table, recordid))
                    {
                        if (RecordUpdateable(table, recordid))
                        {
                            Update(table, recordid);
                        }
                    }
                    else
                    {
                        if (!updateonly)
                        {
                            Insert(table);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                if (m_SuppressesErrorReport == false)
                {
                    DumpError(e, "(Import:" + table + ", recordid:" + recordid.ToString() + ")");
                }
            }
        }

        /// <summary>
        /// Deletes by identity, with an extra condition joined by "and". IDs below 1 are refused
        /// with false.
        /// </summary>
        public bool DeleteRecordExt(string dbname, int recid, string condition)
        {
            if (recid < 1)
                return false;
            string deletemsg = "DELETE FROM " + dbname + " WHERE " + m_IdentityName + "=" + recid.ToString() + " and " + condition;

            return DirectExecute(deletemsg);
        }

        /// <summary>
        /// An empty condition returns false without running anything; a null condition throws on
        /// Length.
        /// </summary>
        public bool DeleteRecord(string dbname, string condition)
        {
            if (condition.Length < 1)
                return false;
            string deletemsg = "DELETE FROM " + dbname + " WHERE " + condition ;

            return DirectExecute(deletemsg);
        }

        /// <summary>
        /// IDs below 1 are refused; otherwise the single row with that identity is deleted, subject
        /// to the lock flag.
        /// </summary>
        public bool DeleteRecord(string dbname, int recid)
        {
            if (recid < 1)
                return false;
            string deletemsg = "DELETE FROM " + dbname + " where " + m_IdentityName + "=" + recid.ToString();

            return DirectExecute(deletemsg);
        }

        /// <summary>
        /// Loads the row and writes it as XML. A missing row whose ID the identity has already
        /// passed is written as "&lt;DELETED&gt;", and a missing row beyond it leaves the file
        /// empty. The reader is closed in finally.
        /// </summary>
        public void Export(string path, string table, int recordid)
        {
            try
            {
                LoadRecord(table, recordid);
                string filename;
                if (path.EndsWith(".xml"))
                {
                    filename = path;
                }
                else
                {
                    filename = path + table + recordid.ToString() + ".xml";
                }
                // FileMode.Create truncates an existing file before the row check, so both
                // missing-row cases overwrite it.
                FileStream fs = new FileStream(filename, FileMode.Create, FileAccess.Write);
                StreamWriter fileStreamW = new StreamWriter(fs, System.Text.Encoding.UTF8);
                if (EOF)
                {
                    if (ValidRecordID(table, recordid))
                        fileStreamW.WriteLine("<DELETED>");
                }
                else
                {
                    fileStreamW.WriteLine(	ToXML(table));
                }
                fileStreamW.Flush();
                fileStreamW.Close();

                return;
            }
            catch (Exception e)
            {
                if (m_SuppressesErrorReport == false)
                {
                    DumpError(e, "(Export:" + table + ", recordid:" + recordid.ToString() + ")");
                }
                return;
            }
            finally
            {
                CloseQuery();
            }
        }

        /// <summary>
        /// Runs a fixed sequence through DirectExecute: enable allow updates, reconfigure, clear
        /// and then set bit 0x01 of the identity column's colstat in syscolumns, then disable allow
        /// updates and reconfigure again. Each statement runs on its own, so a failed step does not
        /// stop the rest.
        /// </summary>
        public void RestoreLastIdentity(string tablename)
        {
            string sqlstr = "sp_configure 'allow updates', '1'";
            DirectExecute(sqlstr);
            sqlstr = "RECONFIGURE WITH OVERRIDE";
            DirectExecute(sqlstr);
            sqlstr = "UPDATE syscolumns SET colstat = colstat & ~CAST(0x01 AS smallint) WHERE id = OBJECT_ID('"
                           + tablename + "')  and name = '" + m_IdentityName + "'";
            DirectExecute(sqlstr);
            sqlstr = "UPDATE syscolumns SET colstat = colstat | CAST(0x01 AS smallint)  WHERE id = OBJECT_ID('" + tablename
                    + "')  and name = '" + m_IdentityName + "'";
            DirectExecute(sqlstr);
            sqlstr = "sp_configure 'allow updates', '0'";
            DirectExecute(sqlstr);
            sqlstr = "RECONFIGURE WITH OVERRIDE";
            DirectExecute(sqlstr);
        }

        /// <summary>
        /// Passes the query to the provider and returns its cache item unchanged.
        /// </summary>
        public FileCacheItem GetFileCacheItem(string querystring)
        {
            return m_DataAccess.GetFileCacheItem(querystring);
        }
        /// <summary>
        /// Returns the provider's byte result for the query; exceptions are not caught here.
        /// </summary>
        public byte[] ReadImage(string querystring)
        {
            return m_DataAccess.ReadImage(querystring);
        }

        /// <summary>
        /// Any provider exception gives null.
        /// </summary>
        public byte[] ReadBinaryData(string tablename, string columnname, int recordid)
        {
            try
            {
                return m_DataAccess.ReadBinaryData(tablename, columnname, recordid);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Any provider exception gives false.
        /// </summary>
        public bool WriteBinaryData(string tablename, string columnname, int recordid, byte[] binarydata)
        {
            try
            {
                return m_DataAccess.WriteBinaryData(tablename, columnname, recordid, binarydata);
            }
            catch (Exception)
            {
                return false;
            }
        }
        /// <summary>
        /// Both sentinel dates are sent as a null value, so callers can pass either one to mean no
        /// date; any other value is passed as a DateTime parameter.
        /// </summary>
        public DBParameter AddInputParameter(String name, DateTime val )
        {
            if (val == DATE1900_01_01)
                return AddInputParameter(name, (int)DataType.DateTime, 0, null);
            if (val == INVALIDDATETIME)
                return AddInputParameter(name, (int)DataType.DateTime, 0, null);
            
            return AddInputParameter(name, (int)DataType.DateTime, 0, val);
        }

        /// <summary>
        /// Int parameter with size 0.
        /// </summary>
        public DBParameter AddInputParameter(String name, int val)
        {
            return AddInputParameter(name, (int)DataType.Int, 0, val);
        }
        /// <summary>
        /// A double is sent as Money.
        /// </summary>
        public DBParameter AddInputParameter(String name, double val)
        {
            return AddInputParameter(name, (int)DataType.Money, 0, val);
        }
        /// <summary>
        /// A null or empty string is added as a null value with size 0, otherwise as Char with the
        /// given size; BuildStoreProcedureDebugString then leaves the null one out.
        /// </summary>
        public DBParameter AddInputParameter(String name, String val, int size)
        {
            if (String.IsNullOrEmpty(val))
                return AddInputParameter(name, (int)DataType.Char, 0, null);
            return AddInputParameter(name, (int)DataType.Char, size, val);
        }
        /// <summary>
        /// Parameters are appended in call order, which is also the order
        /// BuildStoreProcedureDebugString writes them in.
        /// </summary>
        public DBParameter AddInputParameter( String name , int type, int size, Object val)
        {
            if (m_SPParameter == null)
                m_SPParameter = new SPParameterList();

            DBParameter temp = new DBParameter();

            temp.m_Name = name;
            temp.m_Type = type;
            temp.m_Size = size;
            temp.m_Value = val;
            // Direction 0 marks an input parameter; the debug script and the runners tell inputs
            // from outputs by this field.
            temp.m_Direction = 0;
            this.m_SPParameter.Add(temp);

            return temp;
        }
        /// <summary>
        /// Direction 1 marks an output and no value is set. The returned object is the only way to
        /// read the result after the call, because the runners clear the list.
        /// </summary>
        public DBParameter AddOutputParameter(String name, int type, int size)
        {
            if (m_SPParameter == null)
                m_SPParameter = new SPParameterList();

            DBParameter temp = new DBParameter();

            temp.m_Name = name;
            temp.m_Type = type;
            temp.m_Size = size;
            temp.m_Direction = 1;
            this.m_SPParameter.Add(temp);

            return temp;
        }
        /// <summary>
        /// DataRow helpers: a missing column throws ArgumentException and DBNull fails conversion
        /// with InvalidCastException; both are caught and turned into the type's default.
        /// </summary>
        public static double GetTableColumnFloat(DataRow ResultRow, string name)
        {
            try
            {
                return Convert.ToDouble(ResultRow[name]);
            }
            catch (Exception)
            {
                return 0;
            }
        }
        public static long GetTableColumnLong(DataRow ResultRow, string name)
        {
            try
            {
                return Convert.ToInt64(ResultRow[name]);
            }
            catch (Exception)
            {
                return 0;
            }
        }
        public static int GetTableColumnInt(DataRow ResultRow, string name)
        {
            try
            {
                return Convert.ToInt32(ResultRow[name]);
            }
            catch (Exception)
            {
                return 0;
            }
        }
        /// <summary>
        /// Convert.ToString turns DBNull into "", so only a missing column reaches the catch.
        /// </summary>
        public static string GetTableColumnString(DataRow ResultRow, string name)
        {
            try
            {
                return Convert.ToString(ResultRow[name]).Trim();
            }
            catch (Exception)
            {
                return "";
            }
        }
        public static bool GetTableColumnBool(DataRow ResultRow, string name)
        {
            try
            {
                return Convert.ToBoolean(ResultRow[name]);
            }
            catch (Exception)
            {
                return false;
            }
        }
        /// <summary>
        /// A missing column or DBNull gives INVALIDDATETIME.
        /// </summary>
        public static DateTime GetTableColumnDateTime(DataRow ResultRow, string name)
        {
            try
            {
                return Convert.ToDateTime(ResultRow[name]);
            }
            catch (Exception)
            {
                return INVALIDDATETIME;
            }
        }

        //------------------------------------------------------------------

        void TurnOffAutoClose(System.Data.SqlClient.SqlConnection connection)
        {

            // The state before opening is kept so that the finally block closes the connection
            // only if this method opened it.
            System.Data.ConnectionState originalState = connection.State;
            // Locks on the connection object, so callers that lock the same object cannot
            // interleave open, command and close.
            lock (connection)
            {
                try
                {
                    if (originalState != System.Data.ConnectionState.Open)
                        connection.Open();

                    System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand();
                    cmd.Connection = connection;
                    // sp_dboption receives the connection's current database name; any error is
                    // swallowed.
                    cmd.CommandText = String.Format("exec sp_dboption '{0}','autoclose','false'", connection.Database);
                    cmd.ExecuteNonQuery();
                }
                catch (Exception)
                {
                }
                finally
                {
                    if (connection.State == System.Data.ConnectionState.Open && originalState != System.Data.ConnectionState.Open)
                        connection.Close();
                }
            }
        }


        /// <summary>
        /// After the base reset the cached dataset ID is set to 0, not the -1 sentinel, so
        /// GetDataSetRecordID returns 0 until something changes it. The reader is closed and EOF is
        /// forced.
        /// </summary>
        public override void Reset()
        {
            base.Reset();
            this.m_DataSetRecordID = 0;
            
            CloseQuery();
            m_EOF = true;
        }

        public virtual void UpdateFormDataList(DataObjectList objCache)
        {
        }
        /// <summary>
        /// Closes the reader and sets m_EOF false before copying, so the object acts as positioned
        /// on a record: GetDataSetRecordID reads the identity item, and GetObject finds the copied
        /// items through the base lookup first.
        /// </summary>
        public void UpdateFormDataList(ContainerCacheBase objCache)
        {
            CloseQuery();
            m_EOF = false;
            UpdateFormDataList(objCache.objFormDataList);
        }

        /// <summary>
        /// Same preparation as the cache variant, then the base copies objList's items into this
        /// list.
        /// </summary>
        public override void UpdateFormDataList(FormDataList objList)
        {
            CloseQuery();
            m_EOF = false;
            base.UpdateFormDataList(objList); ;
        }
        
        /// <summary>
        /// Serialization uses only the base data; the connection and handle are not stored.
        /// </summary>
        public override void GetObjectData(SerializationInfo info, StreamingContext ctxt)
        {
            base.GetObjectData(info, ctxt);
        }

        /// <summary>
        /// Does not call SetObjectOwner, so a deserialized object has neither a handle nor a
        /// data-access object, and database calls on it fail.
        /// </summary>
        public BzObject(SerializationInfo info, StreamingContext ctxt)
            :
            base(info, ctxt)
        {
        }

        /// <summary>
        /// Yields this same object once per row and advances afterwards, so each element is valid
        /// only until the next iteration. Enumeration starts from the current position and does not
        /// reload, so a second pass over a drained cursor yields nothing.
        /// </summary>
        IEnumerator IEnumerable.GetEnumerator()
        {
            while (!this.EOF)
            {
                yield return this;

                this.MoveNext();
            }
        }
        /// <summary>
        /// Typed twin of the enumerator above, with the same rules: copy values out before moving
        /// on.
        /// </summary>
        public IEnumerator<FormDataList> GetEnumerator()
        {
            while (!this.EOF)
            {
                yield return this;

                this.MoveNext();
            }
        }
        
        /// <summary>
        /// Text of the last stored error message, or "" when none is set.
        /// </summary>
        public string GetQueryMessage()
        {
            if (m_ErrorMessage == null)
                return  "";
            return m_ErrorMessage.ToString();
        }

        /// <summary>
        /// -1 means no limit: every row is visited until EOF or until the callback returns false.
        /// </summary>
        public void NavigatorObjects(RowNavigator callback)
        {
            NavigatorObjects(-1, callback);
        }
        /// <summary>
        /// Calls callback with a running index for each row and closes the reader at the end. Total
        /// counts down after each callback, and the check for 0 happens after the call, so Total=2
        /// visits indexes 0, 1 and 2 and Total=0 visits only index 0.
        /// </summary>
        public void NavigatorObjects(int Total , RowNavigator callback )
        {
            try
            {
                int idx = 0;
                while (!this.EOF)
                {
                    if (!callback(idx++) || Total == 0)
                        break;
                    if (Total > 0)
                        Total--;
                    this.MoveNext();
                };
                CloseQuery();

            }
            catch (Exception e)
            {
                DumpError(e);
            }
        }

        //Static functions------------------------------------

        public static int SQLGetTableRecordID(string table, string condition)
        {
            // Picks the lowest RecordID among the matches under NOLOCK, 0 when none match. The
            // column is RecordID here whatever m_IdentityName says.
            return BzObject.SQLGetIntValue("SELECT TOP 1 RecordID from " + table + "  WITH(NOLOCK) WHERE " + condition + " ORDER BY recordid");
        }

        /// <summary>
        /// The NOLOCK hint is added only together with a condition; without one a plain count runs.
        /// </summary>
        public static int SQLGetRecordCount(string table, string condition)
        {
            string temstr = "SELECT COUNT(*) FROM " + table;
            if (condition != null && condition.Length > 0)
                temstr = temstr + "  WITH(NOLOCK)  WHERE " + condition;
            return BzObject.SQLGetIntValue(temstr);
        }

        /// <summary>
        /// MAX of a column read as an int; an empty match gives 0 through the scalar rules of
        /// SingleIntValue.
        /// </summary>
        public static int SQLGetMaxColumnData(string table, string Column, string condition)
        {
            string temstr = "SELECT MAX(" + Column + ") FROM " + table;
            if (condition != null && condition.Length > 0)
                temstr = temstr + "  WITH(NOLOCK)  WHERE " + condition;
            return BzObject.SQLGetIntValue(temstr);
        }

        /// <summary>
        /// IDENT_CURRENT on the default connection; a table that does not exist gives 0.
        /// </summary>
        public static int SQLGetLastIdentity(string table)
        {
            return SQLGetIntValue("SELECT IDENT_CURRENT('" + table + "')");
        }
        /// <summary>
        /// Uses a throwaway object on the given connection string and disposes it afterwards.
        /// </summary>
        public static int SQLGetLastIdentity(string table, string connection)
        {
            using (BzObject bzobj = new BzObject(new ProcessHandle((WebPageLib)null, connection)))
            {
                return bzobj.SingleIntValue("SELECT IDENT_CURRENT('" + table + "')");
            }
        }

        /// <summary>
        /// True when sysobjects lists a user table with this name under dbo.
        /// </summary>
        public static bool CheckDataBaseTable(string tablename)
        {
            string litecatsql = "select * from dbo.sysobjects where id = object_id(N'[dbo].[" + tablename + "]') and OBJECTPROPERTY(id, N'IsUserTable') = 1";
            using (BzObject staff = new BzObject())
            {
                return staff.CheckSysobjects(litecatsql);
            }

        }
        /// <summary>
        /// True when the query returns at least one row; failures give false.
        /// </summary>
        public bool CheckSysobjects(string sqlString)
        {
            try
            {
                this.LoadData(sqlString);
                if (!this.EOF)
                    return true;
            }
            catch (Exception e)
            {
                DumpError(e);
            }
            return false;
        }
        /// <summary>
        /// New object on the default connection whose items are filled from source by SetData.
        /// </summary>
        public static BzObject SQLCreateBzObject<T>(T source)
        {
            BzObject bzobj = new BzObject();
            bzobj.SetData<T>(source);
            return bzobj;
        }

        /// <summary>
        /// Each of these list helpers creates a new object on the default connection for every
        /// call.
        /// </summary>
        public static List<string> SQLGetStringLList(string SQLString)
        {
            BzObject bzobj = new BzObject();
            return bzobj.GetQueryStringList(SQLString);
        }
        public static ValueList<NameValuePair> SQLGetNameValuePairs(string msgfmt, params object[] msgval)
        {
            BzObject bzobj = new BzObject();
            return bzobj.SQLGetNameValuePairs(String.Format(msgfmt, msgval));
        }
        public static List<string> SQLGetStringLList(string msgfmt, params object[] msgval)
        {
            BzObject bzobj = new BzObject();

            return bzobj.GetQueryStringList(String.Format(msgfmt, msgval));
        }

        public static List<ulong> SQLGetIntegerList(string SQLString)
        {
            BzObject bzobj = new BzObject();
            return bzobj.GetQueryIntegerList(SQLString);
        }

        public static List<ulong> SQLGetIntegerList(string msgfmt, params object[] msgval)
        {
            BzObject bzobj = new BzObject();

            return bzobj.GetQueryIntegerList(String.Format(msgfmt, msgval));
        }
        
        /// <summary>
        /// The helper object is disposed once the table is built; the returned DataTable is
        /// disconnected and stays usable.
        /// </summary>
        public static System.Data.DataTable SQLGetDataTable(string msgfmt, params object[] msgval)
        {
            using (BzObject bzobject = new BzObject())
            {
                return bzobject.GetSQLDataSetTableFormat(msgfmt, msgval);
            }
        }
        /// <summary>
        /// Gathers every row of the query into a container on a new default-connection object.
        /// </summary>
        public static FormDataContainer SQLGetFormDataContainer(string SQLString )
        {
            BzObject bzobj = new BzObject();
            return bzobj.GetQueryResults(SQLString);
        }
        public static FormDataContainer SQLGetQueryFormDataContainer(string msgfmt, params object[] msgval)
        {
            BzObject bzobj = new BzObject();
            return bzobj.GetQueryResults( String.Format(msgfmt, msgval));
        }
        /// <summary>
        /// First row only, read into a new FormDataList.
        /// </summary>
        public static FormDataList SQLGetQueryFirstFormData(string SQLString )
        {
            BzObject bzobj = new BzObject();
            return bzobj.GetQueryFirstResult(SQLString);
        }
        public static FormDataList SQLGetQueryFirstFormData(string msgfmt, params object[] msgval)
        {
            BzObject bzobj = new BzObject();
            return bzobj.GetQueryFirstResult(String.Format(msgfmt, msgval));
        }

        /// <summary>
        /// Runs a formatted command through DirectExecute on a disposable object, so the lock flag
        /// applies.
        /// </summary>
        public static bool SQLExecute(string msgfmt, params object[] msgval)
        {
            using (BzObject bzobj = new BzObject())
            {

                return bzobj.DirectExecute(String.Format(msgfmt, msgval));
            }
        }
        public static bool SQLExecute(string sqlstring)
        {
            using (BzObject bzobj = new BzObject())
            {
                return bzobj.DirectExecute(sqlstring);
            }
        }

        /// <summary>
        /// Returns the new ID, or 0 on failure or when the lock is on.
        /// </summary>
        public static int SQLInsert(string sqlstring)
        {
            using (BzObject bzobj = new BzObject())
            {
                return bzobj.DirectInsert(sqlstring);
            }
        }

        public static String SQLGetStringValue(string msgfmt, params object[] msgval)
        {
            using (BzObject bzobj = new BzObject())
            {
                return bzobj.SingleStringValue(String.Format(msgfmt, msgval));
            }
        }

        /// <summary>
        /// Formatted scalar helpers: each opens a disposable object, runs one Single read and
        /// returns its default on failure.
        /// </summary>
        public static int SQLGetIntValue(string msgfmt, params object[] msgval)
        {
            using (BzObject bzobj = new BzObject())
            {
                return bzobj.SingleIntValue(String.Format(msgfmt, msgval));
            }
        }
        public static long SQLGetLongtValue(string msgfmt, params object[] msgval)
        {
            using (BzObject bzobj = new BzObject())
            {
                return bzobj.SingleLongValue(String.Format(msgfmt, msgval));
            }
        }
        public static bool SQLGetBoolValue(string msgfmt, params object[] msgval)
        {
            using (BzObject bzobj = new BzObject())
            {
                return bzobj.SingleBoolValue(String.Format(msgfmt, msgval));
            }
        }

        public static decimal SQLGetDecimalValue(string msgfmt, params object[] msgval)
        {
            using (BzObject bzobj = new BzObject())
            {
                return bzobj.SingleDecimalValue(String.Format(msgfmt, msgval));
            }
        }


        public static DateTime SQLGetDateTimeValue(string msgfmt, params object[] msgval)
        {
            using (BzObject bzobj = new BzObject())
            {
                return bzobj.SingleDateTimeValue(String.Format(msgfmt, msgval));
            }
        }

        /// <summary>
        /// Field-update helpers: each wraps one UpdateTableField call in a disposable object on the
        /// default connection.
        /// </summary>
        public static void SQLUpdateField(int recordid, string table, string fieldname, String strVal)
        {
            using (BzObject bzobj = new BzObject())
            {
                bzobj.UpdateTableField(recordid, table, fieldname, strVal);
            }
        }


        public static void SQLUpdateField(int recordid, string table, string fieldname, DateTime dateVal)
        {
            using (BzObject bzobj = new BzObject())
            {
                bzobj.UpdateTableField(recordid, table, fieldname, dateVal);
            }
        }
        public static void SQLUpdateField(int recordid, string table, string fieldname, int intVal)
        {
            using (BzObject bzobj = new BzObject())
            {
                bzobj.UpdateTableField(recordid, table, fieldname, intVal);
            }
        }
        public static void SQLUpdateField(int recordid, string table, string fieldname, double fVal)
        {
            using (BzObject bzobj = new BzObject())
            {
                bzobj.UpdateTableField(recordid, table, fieldname, fVal);
            }
        }
        /// <summary>
        /// A decimal is narrowed to double and written with the double overload's culture-dependent
        /// formatting.
        /// </summary>
        public static void SQLUpdateField(int recordid, string table, string fieldname, decimal fVal)
        {
            using (BzObject bzobj = new BzObject())
            {
                bzobj.UpdateTableField(recordid, table, fieldname, (double)fVal);
            }
        }

        /// <summary>
        /// FormDataSets helpers: each builds a new object and calls GetFormDataSets, which returns
        /// an empty set on failure.
        /// </summary>
        public static FormDataSets GetQueryFormDataSets(StringBuilder SQLString)
        {
            BzObject bzobj = new BzObject();
            return bzobj.GetFormDataSets(SQLString.ToString());
        }

        public static FormDataSets GetQueryFormDataSets(string SQLString)
        {
            BzObject bzobj = new BzObject();
            return bzobj.GetFormDataSets(SQLString);
        }
        public static FormDataSets GetQueryFormDataSets(string msgfmt, params object[] msgval)
        {
            BzObject bzobj = new BzObject();
            return bzobj.GetFormDataSets(String.Format(msgfmt, msgval));
        }

        /// <summary>
        /// First row of the formatted query, or null when nothing came back.
        /// </summary>
        public static FormDataRow GetQueryFirstFormDataRow(string msgfmt, params object[] msgval)
        {
            FormDataSets fmds =  GetQueryFormDataSets(msgfmt, msgval);
            if (fmds != null && fmds.Count > 0)
                return fmds[0];
            return null;
        }
        /// <summary>
        /// Calls callback once per row with the cursor object itself; returning false stops early.
        /// The result is true when at least one row was seen, whether or not the callback stopped;
        /// errors are logged and the current result is kept.
        /// </summary>
        public static bool SQLPopulateData(string SQLString, OpenQueryCallbakDelegate callback)
        {
            bool ret = false;
            try
            {
                using (BzObject tmobj = new BzObject())
                {
                    tmobj.OpenQuery(SQLString, 0);
                    while (!tmobj.EOF)
                    {
                        ret = true;
                        // ret is set before the callback runs, so a callback that stops on the
                        // first row still yields true.
                        if (!callback(tmobj))
                            break;

                        tmobj.MoveNext();
                    }
                }
            }
            catch (Exception e)
            {
                DataProcessorsBase.DumpError(e);
            }
            return ret;
        }
        /// <summary>
        /// Copies the definition and rows of a new query into the caller's Cache instead of
        /// returning a new set, and returns whether any rows came back.
        /// </summary>
        public static bool BuildFormDataSets(FormDataSets Cache, QueryBuilder query)
        {
            FormDataSets fmds = BzObject.GetQueryFormDataSets(query.ToString());
            Cache.DataDefine = fmds.DataDefine;
            Cache.Container = fmds.Container;

            return (fmds.Count > 0);
        }

        public static bool BuildFormDataSets(FormDataSets Cache, string msgfmt, params object[] msgval)
        {
            FormDataSets fmds = BzObject.GetQueryFormDataSets(msgfmt, msgval);
            Cache.DataDefine = fmds.DataDefine;
            Cache.Container = fmds.Container;

            return (fmds.Count > 0);
        }

        /// <summary>
        /// Reads the BackupData blob for a name and group, or null on failure.
        /// </summary>
        public static byte[] LoadBackupData(string Name, int GroupID)
        {
            try
            {
                string sql;
                // Quotes in the name are doubled before it goes into the N'' literal; a null name
                // becomes "".
                string safeName = (Name ?? "").Replace("'", "''");
                // The name StaffInfo is read from the three-part Financial.dbo.BackupData table
                // instead of the default database's table.
                if (Name == "StaffInfo")
                {
                    sql = String.Format("SELECT TOP 1 BackupData FROM [Financial].[dbo].[BackupData] WITH(NOLOCK) WHERE DataType=N'{0}'" +
                        "AND GroupID={1}", safeName, GroupID);
                }
                else
                {
                    sql = String.Format("SELECT TOP 1 BackupData FROM BackupData WITH(NOLOCK) WHERE DataType=N'{0}'" +
                       "AND GroupID={1}", safeName, GroupID);
                }

                using (BzObject bzobj = new BzObject())
                {
                    return bzobj.ReadImage(sql.ToString());
                }
            }
            catch (Exception e)
            {
                DataProcessorsBase.DumpError(e);
            }
            return null;
        }
        /// <summary>
        /// Stores a blob through the SaveBackupData procedure; errors are logged, not thrown.
        /// </summary>
        public static void SaveBackupData(string Name, int GroupID, byte[] data )
        {
            try
            {
                using (BzObject bzobj = new BzObject())
                {

                    bzobj.AddInputParameter("@DataType", (int)DataType.Char, 50, Name);
                    bzobj.AddInputParameter("@GroupID", (int)DataType.Int, 0, GroupID);
                    bzobj.AddInputParameter("@BackupData", (int)DataType.Image, 0, data);
                    // StaffInfo again targets the procedure in the Financial database; every other
                    // name uses the default database.
                    if (Name == "StaffInfo")
                    {
                        bzobj.ExecuteStoreProcedure("[Financial].[dbo].[SaveBackupData]");
                    }
                    else
                    {
                        bzobj.ExecuteStoreProcedure("SaveBackupData");
                    }
                }
            }
            catch (Exception e)
            {
                DataProcessorsBase.DumpError(e);
            }
        }
        /// <summary>
        /// Formatted wrappers: errors while formatting or reading give an empty list rather than
        /// null.
        /// </summary>
        public static NameIDPairList SQLGetNameIDPairList(string msgfmt, params object[] msgval)
        {
            try
            {
                using (BzObject bzobj = new BzObject())
                {
                    return bzobj.GetTableNameIDPairList(String.Format(msgfmt, msgval));
                }
            }
            catch (Exception e)
            {
                DataProcessorsBase.DumpError(e);
            }
            return new NameIDPairList();
        }
        /// <summary>
        /// An empty list from the parameterless constructor is returned on error, without the
        /// doctype.
        /// </summary>
        public static IDNamesList<int> SQLGetTableIDNamesList(DOCTYPE doctype, string msgfmt, params object[] msgval)
        {
            try
            {
                using (BzObject bzobj = new BzObject())
                {
                    return bzobj.GetTableIDNamesList(doctype, String.Format(msgfmt, msgval));
                }
            }
            catch (Exception e)
            {
                DataProcessorsBase.DumpError(e);
            }
            return new IDNamesList<int>();
        }
        public static ValueArray<int> SQLGetTableValuesArray(DOCTYPE doctype, string msgfmt, params object[] msgval)
        {
            try
            {
                using (BzObject bzobj = new BzObject())
                {
                    return bzobj.SQLGetTableValuesArray(doctype, String.Format(msgfmt, msgval));
                }
            }
            catch (Exception e)
            {
                DataProcessorsBase.DumpError(e);
            }
            return new ValueArray<int>();
        }
        public static List<int> SQLGetIDList(string msgfmt, params object[] msgval)
        {
            try
            {
                using (BzObject bzobj = new BzObject())
                {
                    return bzobj.GetTableRecoridList(String.Format(msgfmt, msgval));
                }
            }
            catch (Exception e)
            {
                DataProcessorsBase.DumpError(e);
            }
            return new List<int>();
        }

        public static List<IDPair> SQLGetIDValueList(string msgfmt, params object[] msgval)
        {
            try
            {
                using (BzObject bzobj = new BzObject())
                {
                    return bzobj.GetTableRecoridPairList(String.Format(msgfmt, msgval));
                }
            }
            catch (Exception e)
            {
                DataProcessorsBase.DumpError(e);
            }
            return new List<IDPair>();
        }
        /// <summary>
        /// Upsert keyed on GroupID and datatype: an existing RecordID above 0 gets its XMLText
        /// replaced, otherwise a new row is inserted.
        /// </summary>
        public static void SaveXMLTextData(String xmldata, int groupid, int datatype)
        {
            string addsql = "SELECT RecordID FROM XMLTextData WHERE GroupID=" + groupid.ToString() + " AND datatype=" + datatype.ToString();

            int recid = SQLGetIntValue(addsql);
            // Quotes are doubled and the text is sent as a Unicode literal in either statement;
            // null XML becomes "".
            string safeXml = (xmldata ?? "").Replace("'", "''");

            if (recid > 0)
            {
                addsql = "UPDATE XMLTextData SET XMLText=N'" + safeXml + "' where RecordID=" + recid.ToString();
            }
            else
            {
                addsql = "INSERT INTO XMLTextData (GroupID, datatype, XMLText) VALUES(" + groupid.ToString()
                    + ", " + datatype.ToString() + ", N'" + safeXml + "')";
            }
            BzObject.SQLExecute(addsql);
        }

        /// <summary>
        /// Looks up the first RecordID that matches the formatted condition. If one is found, only
        /// the named column is updated; otherwise a new object receives the column item, callback
        /// adds any other items the row needs, and Insert writes the row.
        /// </summary>
        public static void SaveTableData(string tableName, String colnumName, String ColumnData, InsertNewDelegate callback, string msgfmt, params object[] msgval)
        {
            try
            {
                // The table name and condition are formatted into the query as given; only
                // ColumnData has its quotes doubled below.
                int ItemID = BzObject.SQLGetIntValue("SELECT RecordID FROM {0} WITH(NOLOCK) WHERE {1}", tableName, String.Format(msgfmt, msgval));

                if (ItemID > 0)
                {
                    String sql = String.Format("UPDATE {0} SET {1}='{2}' where RecordID={3}",
                        tableName, colnumName, (ColumnData ?? "").Replace("'", "''"), ItemID);
                    BzObject.SQLExecute(sql);
                }
                else
                {
                    using (BzObject bzobj = new BzObject())
                    {
                        // The column is added before callback runs, so callback can read it or
                        // overwrite it before the insert.
                        bzobj.AddItem(colnumName, ColumnData);
                        callback(bzobj);

                        bzobj.Insert(tableName);
                    }
                }
            }
            catch (Exception e)
            {
                DataProcessorsBase.DumpError(e);
            }
        }
    }
}
