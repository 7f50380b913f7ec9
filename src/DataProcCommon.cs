/*
 * Converts database login details between a semicolon-separated connection string and separate
 * fields, and reads registration values from a remote command. SetConnectionString splits the text
 * into key=value pairs and stores the recognised keys. BuildConnectionString puts the fields back
 * together, choosing the format from the provider text. It also records the chosen provider kind
 * in the shared static BzObject.m_DataProvider, so that value is set only once a string has been
 * built. CSLNRemoteCommand copies system ID, record ID and record type from the REGISTRATION item
 * list.
 */
using System;
using System.Data.OleDb;
using System.Text;
using System.IO.Compression;
/// <summary>
///   DataProcCommon.cs - Main Execution Module
/// </summary>
namespace MelraBex
{
    /////////////////////////////////////////////////////////////
    /// <summary>
    /// this is the container for connection info.
    /// </summary>
    public class ConnectionInfo {
        public string m_UserID;
        public string m_Password;
        public string m_Database;
        public string m_Server;
        public string m_DataProvider;
        //----------------------------------------------------------
        /// <summary>
        /// Create the connection info from a connection string, if one is given.
        /// </summary>
        public ConnectionInfo(string text)
        {
            // Null or empty text leaves every field null.
            if (text != null && text.Length > 0) {
                SetConnectionString(text);
            }
        }
        //-------------------------------------------------------
        /// <summary>
        /// build connection string from raw data
        /// </summary>
        public string BuildConnectionString()
        {
            // Uses the stored m_Database as the catalog or database name.
            return BuildConnectionString(m_Database);
        }
        public string BuildConnectionString(string dbname)
        {
            StringBuilder conbuild = new StringBuilder();
            // With no provider, control falls through to the provider-less SQL Server format
            // below.
            if (m_DataProvider != null) {
                string sv = m_DataProvider.ToLower();
                // Matching is a case-insensitive substring test, so "SQLOLEDB.1" gives MSSQLDB,
                // and any text matching neither name gives OLEDB.
                if (sv.IndexOf("sqloledb") >= 0) {
                    BzObject.m_DataProvider = DATAPROVIDER.MSSQLDB;
                }
                else if (sv.IndexOf("msdaora") >= 0) {
                    BzObject.m_DataProvider = DATAPROVIDER.ORACLEDB;
                }
                else {
                    BzObject.m_DataProvider = DATAPROVIDER.OLEDB;
                }

                if (BzObject.m_DataProvider != DATAPROVIDER.MSSQLDB) {    // SqlClient takes no Provider=
                    conbuild.Append("Provider=");
                    conbuild.Append(m_DataProvider);
                }
                // For "MSDAORA" with user u, password p and server s, this yields
                // "Provider=MSDAORA;password=p;Persist Security Info=True;User ID=u;Data
                // Source=s".
                conbuild.Append(";password=");
                conbuild.Append(m_Password);
                conbuild.Append(";Persist Security Info=True;User ID=");
                conbuild.Append(m_UserID);
                // Only the SQL Server kind gets a catalog, so dbname is not written for Oracle or
                // generic OLE DB.
                if (BzObject.m_DataProvider == DATAPROVIDER.MSSQLDB) {
                    conbuild.Append(";Initial Catalog=");
                    conbuild.Append(dbname);
                }
                conbuild.Append(";Data Source=");
                conbuild.Append(m_Server);
                return conbuild.ToString();
            }

            // else assumes MS SQLDB
            BzObject.m_DataProvider = DATAPROVIDER.MSSQLDB;
            // Example: user u, password p, database d, server s gives "user
            // id=u;password=p;database=d;Pooling=false;server=s".
            conbuild.Append("user id=");
            conbuild.Append(m_UserID);
            conbuild.Append(";password=");
            conbuild.Append(m_Password);
            conbuild.Append(";database=");
            conbuild.Append(dbname);
            conbuild.Append(";Pooling=");
            conbuild.Append("false");
            conbuild.Append(";server=");
            conbuild.Append(m_Server);
            return conbuild.ToString();
        }
        //------------------------------------------------------------
        /// <summary>
        /// Take an ADODB connection string and then split it into several
        /// connection object properties.
        /// </summary>
        ///  @param text may be of any of the 2 formats below
        ///  <code>
        ///  1. user id=...;password=...;initial catalog=...;server=...
        ///  2. Provider=SQLOLEDB;Data Source=(local);Initial Catalog=...;User Id=...;Password=...;
        ///  </code> 
        public void SetConnectionString(string text)
        {
            try {
                string str, sp;
                foreach(string sk in text.Split(';')) {
                    // Splits at the first '=' only, so a value containing '=' stays whole, and
                    // segments with no '=' (such as the empty one after a trailing ';') are
                    // skipped.
                    var ss = sk.Split(new char[] { '=' }, 2);
                    if (ss.Length >= 2) {
                        // Keys are lower-cased and trimmed, so "User Id" matches. A repeated key
                        // overwrites the earlier value. Unknown keys are ignored, and fields
                        // absent from the text keep their prior values.
                        str = ss[0].ToLower().Trim();
                        sp = ss[1].Trim();
                        if (str == "user id") {
                            m_UserID = sp;
                        }
                        else if (str == "password") {
                            m_Password = sp;
                        }
                        else if (str == "initial catalog") {
                            m_Database = sp;
                        }
                        else if (str == "database") {
                            m_Database = sp;
                        }
                        else if (str == "server" || str == "data source") {
                            m_Server = sp;
                        }
                        else if (str == "provider") {
                            m_DataProvider = sp;
                        }
                    }
                }
            }
            catch (Exception e) {
                // Failures are reported and not rethrown. Null text fails at Split and ends up
                // here, leaving the fields unchanged.
                DataProcessorsBase.DumpError(e, System.Reflection.MethodBase.GetCurrentMethod(), ActiveUserList.m_Application.GetDefaultProcessHandle());
            }
        }
    }
    //=================================================================
    public class CSLNRemoteCommand : RemoteCommand {
        public CSLNRemoteCommand(string xmltext) : base(xmltext) {
        }
        public override void VerifyRemoteCommand()
        {
            FormDataList regd = GetItemList("REGISTRATION");
            // Without a REGISTRATION list, the client fields keep their current values.
            if (regd == null) {
                return;
            }
            // The system ID is stored upper-cased.
            m_ClientSystemID = regd.ItemString("SYSTEMID").ToUpper();
            m_ClientRecordID = regd.ValueInt("SYSTEMRECORDID");
            m_RecordType = regd.ValueInt("RECORDTYPE");
            // A zero record ID is replaced by a fixed default.
            if (m_ClientRecordID == 0) {
                m_ClientRecordID = 2673;
            }
        }
    }
}
