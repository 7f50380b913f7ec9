<%@ WebService Language="C#" Class="CSLNUtility" %>
// Stands in for the central server's CSLNUtility SOAP service: UploadExcelFile reads the sheets of an Excel
// file with ExcelDataReader and answers them as OLE DB's Excel driver would (one table a sheet, named
// "<sheet>$", the first row giving the column names, F<n> where it is empty).
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Web.Services;
using ExcelDataReader;

[WebService(Namespace = "http://tempuri.org/")]
public class CSLNUtility : WebService
{
    [WebMethod]
    public MelraBex.CSLNUtility.ExcelData UploadExcelFile(int LibraryID, byte[] Buffer)
    {
        List<DataTable> sheets = new List<DataTable>();
        using (IExcelDataReader reader = ExcelReaderFactory.CreateReader(new MemoryStream(Buffer)))
        {
            do
            {
                DataTable sheet = new DataTable(reader.Name + "$");
                while (reader.Read())
                {
                    object[] values = new object[reader.FieldCount];
                    for (int i = 0; i < values.Length; i++)
                        values[i] = Convert.ToString(reader.GetValue(i));
                    if (sheet.Columns.Count > 0)
                        sheet.Rows.Add(values);
                    else
                        for (int i = 0; i < values.Length; i++)
                            sheet.Columns.Add((string)values[i] == "" || sheet.Columns.Contains((string)values[i]) ? "F" + (i + 1) : (string)values[i]);
                }
                sheets.Add(sheet);
            }
            while (reader.NextResult());
        }
        return new MelraBex.CSLNUtility.ExcelData { Message = string.Format("{0}: {1} sheet(s)", LibraryID, sheets.Count), Sheets = sheets.ToArray() };
    }
}
