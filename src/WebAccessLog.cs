/*
 * Collects the details of one web request in string properties and writes them as a row into the
 * AccessLog table. Callers set the properties and then call CreateAccessLog. That method skips
 * short, local, private-range and listed addresses and one user name. Otherwise it builds an
 * INSERT statement by concatenation, with single quotes doubled, and runs it through a new
 * BzObject. Any exception during the write is caught and discarded, so a failed write leaves no
 * row and no error.
 */
using System;
using System.Text;
using System.Data.SqlClient;

namespace MelraBex
{
    public class WebAccessLog
    {
        private string m_IPAddress;
        private string m_Command;
        private string m_Cookie;
        private string m_RefUrl;
        private string m_Site;
        private string m_UserName;
        private string m_Type;
        private string m_Data;
        private string m_ConnectionString;	
	
        public WebAccessLog(string connect)
        {
            // Starting every field as an empty string lets CreateAccessLog read Length without a
            // null check. A property set to null later makes Length throw inside the try block, so
            // that call writes nothing.
            m_ConnectionString = connect;
            m_IPAddress = "";
            m_Command = "";
            m_Cookie = "";
            m_RefUrl = "";
            m_Site = "";
            m_Type = "";
            m_UserName = "";
            m_Data = "";
        }

        #region properties
        public string IPAddress
        {
            get { return m_IPAddress; }
            set { m_IPAddress = value; }
        }
        public string Command
        {
            get { return m_Command; }
            set { m_Command = value; }
        }
        public string Cookie
        {
            get { return m_Cookie; }
            set { m_Cookie = value; }
        }
        public string RefUrl
        {
            get { return m_RefUrl; }
            set { m_RefUrl = value; }
        }
        public string Site
        {
            get { return m_Site; }
            set { m_Site = value; }
        }
        public string Type
        {
            get { return m_Type; }
            set { m_Type = value; }
        }
        public string UserName
        {
            get { return m_UserName; }
            set { m_UserName = value; }
        }
        public string Data
        {
            get { return m_Data; }
            set { m_Data = value; }
        }
        #endregion
        #region Method
        private static string EscapeSql(string value)
        {
            // Doubles each single quote, so O'Neil becomes O''Neil inside the quoted SQL literal.
            // A null value stays null, and StringBuilder appends nothing for it.
            return value == null ? null : value.Replace("'", "''");
        }

        public void CreateAccessLog()
        {
            try
            {
                // An address shorter than six characters, an empty one for example, ends the call
                // without writing a row.
                if (m_IPAddress.Length < 6)
                {
                    return;
                }
                if (m_UserName.Length > 0)
                {
                    if (m_UserName == "SAMPLEADMIN")
                    {
                        return;
                    }
                }
                // Addresses that start with or equal the ActiveUserList constants, those in the
                // 192.168.0. range and the loopback address are not logged.
                if (m_IPAddress.StartsWith(ActiveUserList.DEVELOPERIPADDRESS))
                {
                    return;
                }
                if (m_IPAddress == ActiveUserList.DEVELOPERIPADDRESS2)
                {
                    return;
                }
                if (m_IPAddress.StartsWith("192.168.0."))
                {
                    return;
                }
                if (m_IPAddress == "127.0.0.1")
                {
                    return;
                }
                StringBuilder sql = new StringBuilder();
                sql.Append("INSERT INTO AccessLog(IPAddress, AccessTime, Site, Type, Command, Cookie, UserName, RefURL, Data");
                sql.Append(") VALUES ('");
                sql.Append(EscapeSql(m_IPAddress));
                sql.Append("', '");
                // DateTime.Now is appended in its default string form for the current culture.
                sql.Append(DateTime.Now);
                sql.Append("', '");
                sql.Append(EscapeSql(m_Site));
                sql.Append("', '");
                sql.Append(EscapeSql(m_Type));
                // Command and Cookie use N-prefixed literals, so they are sent as Unicode strings;
                // the other columns use plain literals.
                sql.Append("', N'");
                // Command is cut to 398 characters before escaping. A 500-character command keeps
                // its first 398 characters, and a 397-character one is written whole. Doubling
                // quotes afterwards can still make the stored text longer than 398.
                if (m_Command.Length < 398)
                {
                    sql.Append(EscapeSql(m_Command));
                }
                else
                {
                    sql.Append(EscapeSql(m_Command.Substring(0, 398)));
                }
                sql.Append("', N'");
                sql.Append(EscapeSql(m_Cookie));
                sql.Append("', '");
                sql.Append(EscapeSql(m_UserName));
                sql.Append("', '");
                sql.Append(EscapeSql(m_RefUrl));
                sql.Append("', '");
                sql.Append(EscapeSql(m_Data));
                sql.Append("');");
                // A new BzObject is built for each log entry from the connection string that was
                // passed to the constructor.
                BzObject rObj = new BzObject(new ProcessHandle(null, m_ConnectionString));
                rObj.DirectExecute(sql.ToString());
            }
            catch
            {
            }
        }//CreateAccessLog
        #endregion
    }//WebAccessLog
}
