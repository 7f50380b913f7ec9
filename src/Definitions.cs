/*
 * Imports comma-separated text files one row at a time through a configurable column mapping,
 * where ColumnMapping pairs a source header with a target field name. DataExchange.Import reads
 * the header line and records each mapped header's position with UpdateMapping. Then, for every
 * data row, it clears the object, turns mapped cells into FormData items via LineSplit and
 * GetItemValue, and calls the LineImport hook. Subclasses override GetItemValue to change value
 * types and LineImport to act on each finished row.
 */
using System;
using System.Diagnostics;
using System.Web;
using System.IO;
using System.Text;

namespace MelraBex
{
    [System.Diagnostics.DebuggerDisplay("Source={m_SourceName}, Target={m_TargetName}, Option={m_OptionName}")]
    public class ColumnMapping : IKeyObject
    {
        public string m_OptionName;
        public string m_TargetName;
        public string m_SourceName;
        public int m_LookUp;
        public int m_Index = -1;  //file source column index

        /// <summary>
        /// Entries in ColumnMappingList are looked up by this source header name.
        /// </summary>
        public string Key
        {
            get { return this.m_SourceName; }
        }
    }
    public class ColumnMappingList : ObjectIndexContainer<ColumnMapping>
    {
    }
    public class DataExchange : BzObject
    {
        public bool m_DeleteAfter;
        public ColumnMappingList m_ColumnMappingList;

        public DataExchange(ProcessHandle ph) : base(ph)
        {
            m_ColumnMappingList = new ColumnMappingList();
        }
        public void AddMapping(string source, string target, int lookup)
        {
            ColumnMapping pItem = new ColumnMapping();
            pItem.m_SourceName = source;
            pItem.m_TargetName = target;
            pItem.m_LookUp = lookup;
            this.m_ColumnMappingList.Add(pItem);
        }
        /// <summary>
        /// Sets each mapping's m_Index to the column where its source name appears in the header;
        /// names must match exactly. A mapping whose header is absent keeps its previous index,
        /// which is -1 on a new mapping.
        /// </summary>
        public void UpdateMapping(string[] TermList)
        {
            for (int i = 0; i < TermList.Length; i++)
            {
                string termname = TermList[i];
                ColumnMapping pItem = this.m_ColumnMappingList[termname];
                if (pItem != null)
                    pItem.m_Index = i;
            }
        }

        public virtual void LineImport()
        {
        }

        public virtual FormData GetItemValue(ColumnMapping pItem, string val)
        {
            return new FormData(pItem.m_TargetName, FormDataType.__STRING, val);
        }
        /// <summary>
        /// Adds one item per mapping whose column index is set and lies within this row's cell
        /// count; a shorter row simply omits the missing fields.
        /// </summary>
        public virtual void LineSplit(string[] TermList)
        {

            for (int i = 0; i < this.m_ColumnMappingList.Count; i++)
            {
                ColumnMapping pItem = this.m_ColumnMappingList[i];
                if (pItem.m_Index >= 0 && pItem.m_Index < TermList.Length)
                {
                    string val = TermList[pItem.m_Index];
                    AddItem(GetItemValue(pItem, val));
                }
            }
        }

        public void Import(string file)
        {
            System.IO.FileStream fstream = null;
            System.IO.StreamReader reader = null;
            try
            {
                fstream = new System.IO.FileStream(file, System.IO.FileMode.Open, System.IO.FileAccess.Read);
                // The file is decoded with code page 936, and each line then goes through
                // WebPageLib.GB2312ToUTF8 before it is split.
                reader = new System.IO.StreamReader(fstream, System.Text.Encoding.GetEncoding(936));
                string datalines;
                int FileLine = 1;
                datalines = reader.ReadLine();
                datalines = WebPageLib.GB2312ToUTF8(datalines);
                if (datalines == null || datalines.Length == 0)
                    return;

                string[] HeaderTermList = datalines.Split(new char[] { ',' });
                this.UpdateMapping(HeaderTermList);

                datalines = reader.ReadLine();
                while (datalines != null)
                {
                    // Reading stops at the first empty line, so rows after a blank line are not
                    // imported.
                    if (datalines.Length == 0)
                        break;
                    datalines = WebPageLib.GB2312ToUTF8(datalines);
                    // Clears the previous row's values, so each LineImport call sees only the
                    // current row's fields.
                    Clear();
                    HeaderTermList = datalines.Split(new char[] { ',' });
                    LineSplit(HeaderTermList);
                    LineImport();
                    datalines = reader.ReadLine();
                    FileLine++;
                }
                reader.Close();
                fstream.Close();
            }
            catch (System.Exception ex)
            {
                // The exception propagates to the caller after the finally block has closed the
                // reader and the stream.
                throw;
            }
            finally
            {
                if (reader != null)
                    reader.Close();
                if (fstream != null)
                    fstream.Close();
            }
        }
    }
}
