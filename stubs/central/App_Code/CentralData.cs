// Stands in for the central server's data layer: its own tables in the CSLNCentral database of the SQL Server
// stand-in (central.sql), read and written through MelraBex's own BzObject, zipped the way DownloadFormData unzips.
using System;
using System.Configuration;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using MelraBex;
using C = MelraBex.CSLNService;

public static class CentralData
{
    static readonly string Connection = Environment.GetEnvironmentVariable("CENTRAL_CONNECTION")
        ?? ConfigurationManager.AppSettings["CentralConnection"];

    public static FormDataSets Query(string sql)
    {
        using (BzObject bz = new BzObject(new ProcessHandle(null, Connection)))
            return bz.GetFormDataSets(sql);
    }

    public static bool SaveUpload(string accountId, string kind, byte[] data)
    {
        using (BzObject bz = new BzObject(new ProcessHandle(null, Connection)))
        {
            bz.AddInputParameter("@AccountID", (int)DataType.VarChar, 50, accountId);
            bz.AddInputParameter("@Kind", (int)DataType.VarChar, 20, kind);
            bz.AddInputParameter("@Size", (int)DataType.Int, 0, data == null ? 0 : data.Length);
            bz.AddInputParameter("@Data", (int)DataType.Image, 0, data);
            return bz.ExecuteStoreProcedure("SaveUpload");
        }
    }

    // the rows of the query, one SyncFormData (an Atom a column) a row
    public static C.SynchronizationContainer GetSynchronizationContainer(string sql)
    {
        List<C.SyncFormData> rows = new List<C.SyncFormData>();
        foreach (FormDataList row in Query(sql))
        {
            List<C.Atom> atoms = new List<C.Atom>();
            for (int i = 0; i < row.Count; i++)
                atoms.Add(new C.Atom { Name = row[i].Name, Value = row[i].Val, Type = row[i].Type });
            rows.Add(new C.SyncFormData { RecordID = row.RecordID, DataList = atoms.ToArray() });
        }
        return new C.SynchronizationContainer { UpdatedList = rows.ToArray(), ScanTime = DateTime.Now, Total = rows.Count };
    }

    public static byte[] Zip(object data)
    {
        using (MemoryStream stream = new MemoryStream())
        {
            new BinaryFormatter().Serialize(stream, data);
            return ZipUntility.BuildZipData("data", stream.ToArray());
        }
    }
}
