using System;
using System.Data;

namespace MelraBex
{
    /// <summary>
    /// Server side of RemoteDataAccess: each access handle names one SQLRemotingDataAccess in
    /// ActiveDBList (handle = list index + 7902, its m_ObjectIdentity), and every call runs on it.
    /// </summary>
    public class RemoteDataObject : MarshalByRefObject
    {
        public static SQLDBDataAccessList ActiveDBList = new SQLDBDataAccessList();

        private static SQLRemotingDataAccess GetAccess(int rchandle)
        {
            return ActiveDBList.GetAccessObject(rchandle);
        }

        public int GetAccessHandle()
        {
            lock (ActiveDBList)
            {
                return ActiveDBList.CreateSQLDBDataAccess(Utils.GetClientIPAddress());
            }
        }

        public void ReleaseAccessHandle(int rchandle)
        {
            SQLRemotingDataAccess access = GetAccess(rchandle);
            if (access == null)
                return;
            access.Dispose();
            lock (ActiveDBList)
            {
                ActiveDBList.Remove(rchandle.ToString());
            }
        }

        public void OpenConnection(int rchandle, string connection)
        {
            GetAccess(rchandle).OpenConnection(connection);
        }

        public void Close(int rchandle)
        {
            GetAccess(rchandle).CloseQuery();
        }

        public string GetName(int rchandle, int idx)
        {
            return GetAccess(rchandle).GetName(idx);
        }

        public int GetOrdinal(int rchandle, string name)
        {
            return GetAccess(rchandle).GetOrdinal(name);
        }

        public object ExecuteScalar(int rchandle, string query)
        {
            return GetAccess(rchandle).ExecuteScalar(query);
        }

        public bool Execute(int rchandle, string text)
        {
            return GetAccess(rchandle).Execute(text);
        }

        public void SimpleInsert(int rchandle, string sqlstring)
        {
            GetAccess(rchandle).SimpleInsert(sqlstring);
        }

        public int ExecuteInsert(int rchandle, string sqlstring)
        {
            return GetAccess(rchandle).ExecuteInsert(sqlstring);
        }

        public int ExecuteInsertWithTrigger(int rchandle, string sqlstring)
        {
            return GetAccess(rchandle).ExecuteInsertWithTrigger(sqlstring);
        }

        public byte[] ReadImage(int rchandle, string query)
        {
            return GetAccess(rchandle).ReadImage(query);
        }

        public byte[] ReadBinaryData(int rchandle, string tablename, string columnname, int recordid)
        {
            return GetAccess(rchandle).ReadBinaryData(tablename, columnname, recordid);
        }

        public bool WriteBinaryData(int rchandle, string tablename, string columnname, int recordid, byte[] binarydata)
        {
            return GetAccess(rchandle).WriteBinaryData(tablename, columnname, recordid, binarydata);
        }

        public bool ReadQuery(int rchandle)
        {
            return GetAccess(rchandle).ReadQuery();
        }

        public bool ReadQuery(int rchandle, string query)
        {
            return GetAccess(rchandle).ReadQuery(query);
        }

        /// <summary>
        /// The row the reader stands on, one typed FormData per column.
        /// </summary>
        public FormData.List GetCurrentRecord(int rchandle)
        {
            SQLRemotingDataAccess access = GetAccess(rchandle);
            FormData.List row = new FormData.List();
            for (int i = 0; i < access.FieldCount(); i++)
                row.Add(FormDataList.CreateItem(access.GetName(i), access.DBObject(i)));
            return row;
        }

        public DataTable GetSQLDataSetTable(int rchandle, string query)
        {
            return GetAccess(rchandle).GetSQLDataSetTable(query);
        }

        public DataSet GetSQLDataSet(int rchandle, string query)
        {
            return GetAccess(rchandle).GetSQLDataSet(query);
        }

        public object ExecuteStoreProcedure(int rchandle, string procedure, SPParameterList parameter)
        {
            return GetAccess(rchandle).ExecuteStoreProcedure(procedure, parameter);
        }
    }
}
