/*
 * A SQLDBDataAccess that also carries an IP address, a string identity and its creation time.
 */
using System;
namespace MelraBex
{
    public class SQLRemotingDataAccess : SQLDBDataAccess
    {
        public string m_IPAddress = "";
        public string m_ObjectIdentity = "";
        public DateTime m_CreateTime = DateTime.Now;
        public SQLRemotingDataAccess(int timeout)
            : base(timeout)
        { }
    }
}
