/*
 * Loads tabular data from Excel workbooks, uploaded workbook bytes, preloaded DataTables or CSV
 * files into a list of record containers, and builds an HTML column picker for mapping. The
 * spreadsheet paths choose one sheet, derive ColumnHeader from its column names, and turn each row
 * into a record with fields named C0, C1 and so on. The CSV path instead uses ColumnMappingList
 * positions taken from the header line. Every record passes through AddItem, which drops empty and
 * marker rows and keeps ColumnCount at the widest record seen. Errors are logged through
 * DataProcessorsBase.DumpError rather than thrown.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using MelraBex.CSLNUtility;
using System.Web;
using System.IO;

namespace MelraBex
{
    public class MSExcelUtils
	{
        /// <summary>
        /// Every accepted record, in load order; RowCount reads its size.
        /// </summary>
        public ContainerCacheList ExcelContents;
        public int RowCount
        {
            get
            {
                return this.ExcelContents.Count;
            }
        }

		/// <summary>
		/// The largest field count among accepted records, raised by AddItem as records arrive.
		/// </summary>
		public int ColumnCount;	
		/// <summary>
		/// Mappings used by the CSV path, with m_Index set from the CSV header line.
		/// </summary>
		public ColumnMappingList ColumnMappingList ;
        /// <summary>
        /// Column list rebuilt by BuildColumnHerder from the loaded sheet's lowercased column
        /// names; it is null until a sheet has been read.
        /// </summary>
        public ColumnMappingList ColumnHeader;
        public List<FileInfo> AttachedFiles;

        public int InstanceID;
        public int LibraryID;
        public List<System.Data.DataTable> ExcelDataTables;
        public MSExcelUtils()
        {
            // Built from the day of the month and the time to the second as digits. For example,
            // the 15th at 14:30:05 gives 15143005, which stays within int range.
            InstanceID = System.Convert.ToInt32(DateTime.Now.ToString("ddHHmmss"));
            ColumnMappingList = new ColumnMappingList();
            ExcelContents = new ContainerCacheList();
        }

        /// <summary>
        /// Needs ColumnHeader to be built first. Returns the position of the first column whose
        /// target name equals name exactly, skipping entries with an empty source name, or -1 if
        /// none matches. Because BuildColumnHerder lowercases names, name should be lowercase.
        /// </summary>
        public int FindColumnMappingIndex(string name)
        {
            for (int i = 0; i < ColumnHeader.Count; i++)
            {
                ColumnMapping pItem = ColumnHeader[i];
                if (string.IsNullOrEmpty(pItem.m_SourceName) == false && pItem.m_TargetName == name)
                    return i;
            }
            return -1;
        }
        /// <summary>
        /// Uses the same match as FindColumnMappingIndex but returns the mapping itself, or null.
        /// </summary>
        public ColumnMapping FindColumnMapping(string name)
        {
            foreach (ColumnMapping pItem in ColumnHeader)
            {
                if (string.IsNullOrEmpty(pItem.m_SourceName) == false && pItem.m_TargetName == name)
                    return pItem;
            }
            return null;
        }

        public void AddMapping(string source, string target, int lookup)
        {
            ColumnMapping pItem = new ColumnMapping();
            pItem.m_SourceName = source;
            pItem.m_TargetName = target;
            pItem.m_LookUp = lookup;
            this.ColumnMappingList.Add(pItem);
        }
        public void UpdateMapping(string[] TermList)
        {
            for (int i = 0; i < TermList.Length; i++)
            {
                string key = TermList[i];
                ColumnMapping pItem = this.ColumnMappingList[key];
                if (pItem != null)
                    pItem.m_Index = i;
            }
        }
        /// <summary>
        /// Gatekeeper for every loading path. An empty record is dropped, and so is any record with
        /// a cell whose display text equals either of the two literal values checked below.
        /// Otherwise ColumnCount is widened if needed and the record is appended.
        /// </summary>
        public void AddItem(ContainerCacheBase item)
        {
            if (item.Count == 0)
                return;

            for (int i = 0; i < item.Count; i++)
            {
                string num = item.objFormDataList[i].Display();
                if (num == "必备" || num == "可选")
                    return;
            }
            if (this.ColumnCount < item.Count)
                this.ColumnCount = item.Count;
            this.ExcelContents.Add(item);
        }

        /// <summary>
        /// Opens the workbook through the ACE OLE DB provider and reads every table the provider
        /// lists into its own DataTable named after that table. Any failure is logged, and null is
        /// returned instead of a partial list.
        /// </summary>
        public List<DataTable> GetExcelTables(string strilename)
        {
            try
            {
                List<DataTable> _result = new List<DataTable>();
                
                string strConnection = string.Empty;
                string extension = System.IO.Path.GetExtension(strilename);
                 
                // A .xlsx extension in any case selects the Excel 12.0 Xml format; every other
                // extension is opened as Excel 8.0.
                if (string.Equals(extension, ".xlsx", StringComparison.OrdinalIgnoreCase))
                    strConnection = "Provider=Microsoft.ACE.OLEDB.12.0;Data Source={0};Extended Properties=\"Excel 12.0 Xml\"";
                else
                    strConnection = "Provider=Microsoft.ACE.OLEDB.12.0;Data Source={0};Extended Properties=Excel 8.0";
                    RuntimeInfoWriter.RuntimeReport("ConnectionString=" + strConnection);
                
                DataTable dt = null;
                using (System.Data.OleDb.OleDbConnection conn = new System.Data.OleDb.OleDbConnection(string.Format(strConnection, strilename)))
                {
                    conn.Open();
                    RuntimeInfoWriter.RuntimeReport("oleDbConnection: " + strilename);
                    System.Data.DataTable dtSheet = conn.GetOleDbSchemaTable(System.Data.OleDb.OleDbSchemaGuid.Tables_Info, null);

                    foreach (System.Data.DataRow dr in dtSheet.Rows)
                    {
                        using (System.Data.OleDb.OleDbCommand cmd = new System.Data.OleDb.OleDbCommand())
                        {
                            cmd.Connection = conn;
                            // Square brackets let table names containing spaces or '$' be used as
                            // they are in the query.
                            cmd.CommandText = string.Format("SELECT * FROM [{0}]", dr["TABLE_NAME"].ToString());
                            RuntimeInfoWriter.RuntimeReport("TABLE_NAME:" + dr["TABLE_NAME"].ToString());
                            using (System.Data.OleDb.OleDbDataAdapter adapter = new System.Data.OleDb.OleDbDataAdapter())
                            {
                                adapter.SelectCommand = cmd;
                                dt = new System.Data.DataTable(dr["TABLE_NAME"].ToString());
                                adapter.Fill(dt);
                                _result.Add(dt);
                            }
                        }
                    }
                }
                return _result;
            }
            catch (Exception ex)
            {
                DataProcessorsBase.DumpError(ex);
            }
            return null;
        }

        /// <summary>
        /// Loads the first sheet returned by CSLNUtility.UploadExcelFile for the given library; no
        /// sheets means nothing is loaded. A row needs more than four non-empty cells to be kept, a
        /// stricter cutoff than the file-based paths use.
        /// </summary>
        public void ReadXLSData(int LibraryID, byte[] Buffer)
        {
            try
            {
                MSExcelUtils excel = new MSExcelUtils();

                CSLNUtility.CSLNUtility pCSSService = new CSLNUtility.CSLNUtility();
                ExcelData excelData = pCSSService.UploadExcelFile(LibraryID, Buffer);
                RuntimeInfoWriter.RuntimeReport("ReadXLSData: " + excelData.Message);
                DataTable[] dts = excelData.Sheets;
                if (dts == null || dts.Length == 0)
                    return;

                DataTable dt = dts[0];

                BuildColumnHerder(dt);

                foreach (DataRow dr in dt.Rows)
                {
                    try
                    {
                        int itemCount = 0;
                        ContainerCacheBase record = new ContainerCacheBase();
                        // Every cell becomes a field named by its position (C0, C1 and so on),
                        // empty ones included, so all records from one sheet have the same field
                        // count.
                        for (int i = 0; i < dr.ItemArray.Length; i++)
                        {
                            string key = Utils.GetObjectStringValue(dr[i]);
                            if (key.Length > 0)
                                itemCount++;

                            FormData formData = new FormData("C" + i.ToString(), FormDataType.__STRING, key);
                            record.AddItem(formData);
                        }
                        if (itemCount > 4)
                              AddItem(record);
                    }
                    catch (Exception ex)
                    {
                        // A row that fails is logged and skipped, and the remaining rows still
                        // load.
                        DataProcessorsBase.DumpError(ex);
                    }
                }
            }
            catch (Exception ex)
            {
                DataProcessorsBase.DumpError(ex);
            }
        }

        /// <summary>
        /// Rebuilds ColumnHeader from the table's columns, setting both source and target to the
        /// lowercased column name; m_Index stays at -1.
        /// </summary>
        public void BuildColumnHerder(DataTable objTable)
        {
            try
            {
                ColumnHeader = new ColumnMappingList();
                foreach (DataColumn dc in objTable.Columns)
                {
                    string type = dc.DataType.ToString().ToLower().Replace("system.", "");
                    string key = dc.ColumnName.ToLower();

                    ColumnMapping pItem = new ColumnMapping();
                    pItem.m_SourceName = key;
                    pItem.m_TargetName = key;

                    ColumnHeader.Add(pItem);
                }
            }
            catch (Exception ex)
            {
                MelraBex.DataProcessorsBase.DumpError(ex);
            }
        }
        /// <summary>
        /// Reads the workbook file and loads rows from one of its sheets into this instance; a
        /// separate MSExcelUtils is created only to call GetExcelTables.
        /// </summary>
        public void ReadXLSData(string strilename)
        {
            try
            {
                RuntimeInfoWriter.RuntimeReport("ReadXLSData Start strilename: " + strilename);
                MSExcelUtils excel = new MSExcelUtils();

                List<DataTable> alist = excel.GetExcelTables(strilename);
                if (alist == null || alist.Count == 0)
                    return;

                int index = 0;
                DataTable dt = alist[index++];
                // Takes the first table with at least three columns and falls back to the last
                // one. With tables of 1, 2 and 5 columns the third is used; with 1 and 2 columns,
                // the second.
                while (dt.Columns.Count <3 && index < alist.Count)
                    dt = alist[index++];

                BuildColumnHerder(dt);

                foreach (DataRow dr in dt.Rows)
                {
                    try
                    {
                        int itemCount = 0;
                        ContainerCacheBase record = new ContainerCacheBase();
                        for (int i = 0; i < dr.ItemArray.Length; i++)
                        {
                            string key = Utils.GetObjectStringValue(dr[i]);
                            if (key.Length > 0)
                                itemCount++;

                            FormData  formData = new FormData("C" + i.ToString(), FormDataType.__STRING, key);
                            record.AddItem(formData); 
                        }
                        // Rows with fewer than two non-empty cells are dropped.
                        if(itemCount > 1)
                            AddItem(record);
                    }
                    catch (Exception ex)
                    {
                        DataProcessorsBase.DumpError(ex);
                    }
                }
            }
            catch (Exception ex)
            {
                DataProcessorsBase.DumpError(ex);
            }
        }

        /// <summary>
        /// With mappings present, only mapped columns that exist in this line become fields, named
        /// by target and in mapping order. Without mappings, every cell becomes C0, C1 and so on.
        /// </summary>
        public void ImportLine(string Line)
        {
            try
            {
                ContainerCacheBase record = new ContainerCacheBase();
                string[] termlist = Line.Split(new char[] { ',' });
                if (ColumnMappingList.Count > 0)
                {
                    for (int i = 0; i < this.ColumnMappingList.Count; i++)
                    {
                        ColumnMapping colmuninfo = this.ColumnMappingList[i];
                        if (colmuninfo.m_Index >= 0 && colmuninfo.m_Index < termlist.Length)
                        {
                            string key = termlist[colmuninfo.m_Index];
                            FormData vitem = new FormData(colmuninfo.m_TargetName, FormDataType.__STRING, key);
                            record.AddItem(vitem); 
                        }
                    }
                }
                else
                {
                    for (int i = 0; i < termlist.Length; i++)
                    {
                        FormData vitem = new FormData("C" + i.ToString(), FormDataType.__STRING, termlist[i]);
                        record.AddItem(vitem); 
                         
                    }
                }
                this.AddItem(record);

            }
            catch (System.Exception ex)
            {
                DataProcessorsBase.DumpError(ex);
            }
        }

        /// <summary>
        /// Reads a UTF-8 CSV. The header line sets the ColumnMappingList positions, then each
        /// following line goes through ImportLine until the first empty line or the end of the
        /// file. Errors are logged, not thrown; an empty file gives a null first line, which fails
        /// inside the try and is only logged.
        /// </summary>
        public void ReadCSVData(string file)
        {
            System.IO.FileStream fstream = null;
            System.IO.StreamReader reader = null;
            try
            {
                fstream = new System.IO.FileStream(file, System.IO.FileMode.Open, System.IO.FileAccess.Read);
                reader = new System.IO.StreamReader(fstream, System.Text.Encoding.UTF8);
                string datalines;
                int FileLine = 1;
                datalines = reader.ReadLine();
                if (datalines.Length == 0)
                    return;

                string[] HeaderTermList = datalines.Split(new char[] { ',' });
                this.UpdateMapping(HeaderTermList);

                datalines = reader.ReadLine();
                while (datalines != null)
                {
                    if (datalines.Length == 0)
                        break;
                    this.ImportLine(datalines);
                    datalines = reader.ReadLine();
                    FileLine++;
                }
                reader.Close();
                fstream.Close();
            }
            catch (System.Exception ex)
            {
                DataProcessorsBase.DumpError(ex);
            }
            finally
            {
                if (reader != null)
                    reader.Close();
                if (fstream != null)
                    fstream.Close();
            }
        }

        /// <summary>
        /// The stored file name is lowercased but name is not, so a match needs name to be
        /// lowercase already.
        /// </summary>
        public FileInfo GetAttachFile(string name)
        {
            if (AttachedFiles == null || AttachedFiles.Count == 0)
                return null;
            try
            {
                foreach (FileInfo _fileInfo in AttachedFiles)
                {
                    if (_fileInfo.Name.ToLower() == name)
                        return _fileInfo;
                }
            }
            catch (Exception ex)
            {
                DataProcessorsBase.DumpError(ex);
            }
            return null;
        }

        /// <summary>
        /// Builds an HTML select of the CSV source column names, starting with an empty option. A
        /// match of 100 preselects the column whose name equals Selected exactly. Any other match
        /// preselects the closest name by LevenshteinDistancePercent, provided its score reaches
        /// match; names are lowercased and cut at the first '(' before comparing.
        /// </summary>
        public string BuildListControl(string name, string Selected, int match)
        {
            LevenshteinDistance distance = new LevenshteinDistance();
            System.Text.StringBuilder html = new System.Text.StringBuilder();


            html.Append("&nbsp;<select name='");
            html.Append(name);
            html.Append("' size='1' width='100'>");

            html.Append("<option value=\"\">");
            html.Append("");

            int bestIndex = -1;
            if (match != 100)
            {
                double bestScore = -1;
                for (int j = 0; j < this.ColumnMappingList.Count; j++)
                {
                    string candidate = this.ColumnMappingList[j].m_SourceName.Split(new char[] { '(' })[0].ToLower();
                    double score = distance.LevenshteinDistancePercent(Selected, candidate);
                    // Only a strictly greater score replaces the current best, so on a tie the
                    // earlier column wins; if no score reaches match, no column is preselected.
                    // For example, "Name (required)" is compared as "name ".
                    if (score >= match && score > bestScore)
                    {
                        bestScore = score;
                        bestIndex = j;
                    }
                }
            }


            for (int i = 0; i < this.ColumnMappingList.Count; i++)
            {
                ColumnMapping colmuninfo = this.ColumnMappingList[i];
                html.Append("<option value='");
                html.Append(colmuninfo.m_SourceName);
                if (match == 100)
                {
                    if (Selected == colmuninfo.m_SourceName)
                        html.Append("' selected>");
                    else
                        html.Append("'>");
                }
                else
                {
                    string sourcename = colmuninfo.m_SourceName.Split(new char[] { '(' })[0].ToLower();
                    if (i == bestIndex)
                        html.Append("' selected>");
                    else
                        html.Append("'>");
                }

                html.Append(colmuninfo.m_SourceName);
                html.Append(" </option>\n");
            }
            html.Append("</select>\n");

            return html.ToString();
        }

        /// <summary>
        /// Uses the same sheet choice and row rule as the file-based ReadXLSData, but reads from
        /// ExcelDataTables, which the caller must fill beforehand. If it is null or empty, nothing
        /// happens.
        /// </summary>
        public void ReadDataTable()
        {
            try
            {
                if (this.ExcelDataTables == null || this.ExcelDataTables.Count == 0)
                    return;

                int index = 0;
                DataTable dt = this.ExcelDataTables[index++];
                while (dt.Columns.Count < 3 && index < this.ExcelDataTables.Count)
                    dt = this.ExcelDataTables[index++];

                BuildColumnHerder(dt);

                foreach (DataRow dr in dt.Rows)
                {
                    try
                    {
                        int itemCount = 0;
                        ContainerCacheBase record = new ContainerCacheBase();
                        for (int i = 0; i < dr.ItemArray.Length; i++)
                        {
                            string key = Utils.GetObjectStringValue(dr[i]);
                            if (key.Length > 0)
                                itemCount++;

                            FormData formData = new FormData("C" + i.ToString(), FormDataType.__STRING, key);
                            record.AddItem(formData);
                        }
                        if (itemCount > 1)
                            this.AddItem(record);
                    }
                    catch (Exception ex)
                    {
                        DataProcessorsBase.DumpError(ex);
                    }
                }
            }
            catch (Exception ex)
            {
                DataProcessorsBase.DumpError(ex);
            }
        }
	}

}
