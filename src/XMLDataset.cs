/*
 * Stores a list of form values as XML text in the XMLTextData table, one row per GroupID and
 * datatype pair, and describes the columns and typed result tables that such lists are built from.
 * XMLDataset loads its XML in the constructor and writes it back with SaveDataset through a
 * BzObject handle that is opened and disposed for each call. FormDataDefine maps lower-cased
 * column names to FormDataColumn entries whose Index gives the slot in each row's Data array.
 * FormDataSetsCollections groups FormDataSets tables and gives them a custom binary form through
 * SerializationWriter and SerializationReader, which must write and read fields in the same order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace MelraBex
{
    /// <summary>
    /// A FormDataList whose stored XML is keyed by the pair LibraryID and Datatype.
    /// </summary>
    [Serializable]
    public class XMLDataset : FormDataList
    {
        public int LibraryID { get; set; }
        public int Datatype { get; set; }

        /// <summary>
        /// Loads any saved XML at once, so a new instance already holds the stored items when a row
        /// exists.
        /// </summary>
        public XMLDataset(int libraryid, int datatype)
        {
            this.LibraryID = libraryid;
            this.Datatype = datatype;

            using (BzObject handle = new BzObject(GetDefaultProcessHandle()))
            {
                // The two integers are appended straight into the query text, so it matches the
                // one row for this group and datatype.
                string sql = "SELECT XMLText FROM XMLTextData WHERE GroupID=" + LibraryID.ToString() + " AND datatype=" + Datatype.ToString();
                string xmlText = handle.SingleStringValue(sql);
                // When no text comes back, the list stays empty and RecordID keeps whatever value
                // the base class gave it.
                if (xmlText.Length > 0)
                {
                    this.FromXML(xmlText);
                    // RecordID is set to the library ID only after a successful load. It is the
                    // GroupID, not the table's own RecordID.
                    this.RecordID = this.LibraryID;
                }
            }
        }

        /// <summary>
        /// Decides between update and insert by looking up the existing row first. Calling it twice
        /// for a new dataset inserts once and then updates.
        /// </summary>
        public void SaveDataset()
        {
            using (BzObject handle = new BzObject(GetDefaultProcessHandle()))
            {
                string sql = "SELECT RecordID FROM XMLTextData WHERE GroupID=" + LibraryID.ToString() + " AND datatype=" + Datatype.ToString();
                int recordid = handle.SingleIntValue(sql);

                string text = this.ToXML("ITEMLIST");
                if (text != null)
                {
                    // Doubles each single quote so the XML fits inside the N'...' literal below.
                    // If ToXML returns null, the concatenation writes an empty string.
                    text = text.Replace("'", "''");
                }

                // A looked-up RecordID above zero means a row exists. Otherwise a new row is
                // created with this GroupID and datatype.
                if (recordid > 0)
                {
                    sql = "UPDATE XMLTextData SET XMLText=N'" + text + "' where RecordID=" + recordid.ToString();
                }
                else
                {
                    sql = "INSERT INTO XMLTextData (GroupID, datatype, XMLText) VALUES(" + LibraryID.ToString() + ", " + Datatype.ToString()
                        + ", N'" + text + "')";
                }
                handle.DirectExecute(sql);
            }
        }
    }

    /// <summary>
    /// Describes one column: its display name, value type and position in a row's Data array.
    /// </summary>
    [Serializable]
    [System.Diagnostics.DebuggerDisplay("Name={Name}, Type={Type.ToString()}, Index={Index}")]
    public class FormDataColumn
    {

        public FormDataColumn() { }

        public string Name { get; set; }
        public FormDataType Type { get; set; }
        public int Index { get; set; }


        /// <summary>
        /// Wraps a value with this column's name and type. The Index is not passed on.
        /// </summary>
        public FormData CreateFormData(object val)
        {
            return new FormData(this.Name, this.Type, val);
        }
    }

    /// <summary>
    /// Holds a table's column set, keyed case-insensitively by lower-casing every name on insert
    /// and lookup.
    /// </summary>
    [Serializable]
    [System.Diagnostics.DebuggerDisplay("Count={Count}")]
    public class FormDataDefine
    {
        public Dictionary<string, FormDataColumn> Define { get; set; }
        /// <summary>
        /// Starts at -1 and is copied by Clone, but nothing in this class sets it otherwise.
        /// </summary>
        public int IdentityIdx { get; set; }
        public int Count { get { return this.Define.Count; } }

        public FormDataDefine()
        {
            IdentityIdx = -1;
            this.Define = new Dictionary<string, FormDataColumn>();
        }
        /// <summary>
        /// Clears the columns only. IdentityIdx keeps its value.
        /// </summary>
        public void Reset()
        {
            this.Define.Clear();
        }

        /// <summary>
        /// The copy gets its own dictionary, but it holds the same FormDataColumn objects, so a
        /// change to a column's Name, Type or Index shows in both.
        /// </summary>
        public FormDataDefine Clone()
        {
            FormDataDefine rs = new FormDataDefine();
            rs.IdentityIdx = this.IdentityIdx;
            foreach (FormDataColumn column in this.Values)
            {
                rs.Define.Add(column.Name.ToLower(), column);
            }
            return rs;
        }

        /// <summary>
        /// Returns null instead of throwing when the name exists in any letter case. Otherwise the
        /// new column's Index equals the count before adding, so columns added in turn get 0, 1, 2
        /// and so on.
        /// </summary>
        public FormDataColumn AddItem(string name, FormDataType type)
        {
            FormDataColumn proc = null;
            string lowername = name.ToLower();

            if (this.Define.TryGetValue(lowername, out proc))
            {
                return null;
            }

            proc = new FormDataColumn();
            proc.Name = name;
            proc.Type = type;
            proc.Index = this.Define.Count;
            this.Define.Add(lowername, proc);
            return proc;
        }

        /// <summary>
        /// Builds a new list on each access, so callers can change the list without touching
        /// Define.
        /// </summary>
        public List<FormDataColumn> Values
        {
            get { return this.Define.Values.ToList(); }
        }

        /// <summary>
        /// Returns -1 both for a null or empty name and for an unknown one.
        /// </summary>
        public int GetColumnIndex(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return -1;
            }

            FormDataColumn column = null;
            if (this.Define.TryGetValue(name.ToLower(), out column))
            {
                return column.Index;
            }
            return -1;
        }

        /// <summary>
        /// Unlike the lookups around it, this calls ToLower without a null check.
        /// </summary>
        public bool IsItemExist(string name)
        {
            return this.Define.ContainsKey(name.ToLower());
        }

        public FormDataColumn GetColumnDefine(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }

            FormDataColumn column = null;
            if (this.Define.TryGetValue(name.ToLower(), out column))
            {
                return column;
            }
            return null;
        }

        /// <summary>
        /// Matches rhs columns to columns of this definition and returns pairs of (this index, rhs
        /// index). Example: with Names "a,b", no alterName, rhs columns a(0), c(1), b(2), and this
        /// holding a at 0 and b at 5, the result is (0,0) and (5,2).
        /// </summary>
        public List<IDPair> GetReferencesIndex(FormDataDefine rhs, string Names, string alterName)
        {
            Dictionary<string, int> columnNames = null;
            if (!string.IsNullOrEmpty(Names))
            {
                columnNames = new Dictionary<string, int>();
                // The filter set uses the dictionary's default comparer, so it is case-sensitive,
                // and a name listed twice makes Add throw.
                string[] names = Names.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                foreach (string name in names)
                    columnNames.Add(name, 0);
            }

            List<IDPair> rs = new List<IDPair>();
            DataPairDictionary dict = null;
            if (!string.IsNullOrEmpty(alterName))
            {
                dict = new DataPairDictionary(alterName);
            }
            foreach (FormDataColumn column in rhs.Values)
            {
                string lc = column.Name;
                // An alias found in the alterName mapping replaces the rhs name and skips the
                // Names filter. Unmapped columns must still pass the filter when one is given.
                if (dict != null)
                {
                    DataPair dp = null;
                    if (dict.TryGetValue(lc, out dp))
                    {
                        lc = dp.Value;
                    }
                    else if (columnNames != null)
                    {
                        int _value = 0;
                        if (columnNames.TryGetValue(lc, out _value) == false)
                            continue;
                    }
                }
                else if (columnNames != null)
                {
                    int _value = 0;
                    if (columnNames.TryGetValue(lc, out _value) == false)
                        continue;
                }

                // Columns that map to an empty name or to recordid in any case are never paired.
                if (string.IsNullOrEmpty(lc) || string.Equals(lc, "recordid", StringComparison.OrdinalIgnoreCase))
                    continue;
                // The lookup here is case-insensitive, unlike the Names filter above.
                FormDataColumn lhs = this.GetColumnDefine(lc);
                if (lhs != null)
                    rs.Add(new IDPair(lhs.Index, column.Index));
            }

            return rs;
        }

        /// <summary>
        /// Calls the callback with each column's position in Values. A false return stops the walk.
        /// </summary>
        public void NavigatorObjects(FormDataColumnLoopCallbak callback)
        {
            List<FormDataColumn> proc = this.Values;
            int i = 0;
            for (i = 0; i < proc.Count; i++)
            {
                FormDataColumn p = proc[i];
                // An exception from the callback is swallowed and the walk goes on with the next
                // column.
                try
                {
                    if (callback(i, p) == false)
                        break;
                }
                catch (Exception)
                {
                }
            }
        }
    }

    /// <summary>
    /// Serializes by hand through ISerializable, so GetObjectData and the info constructor must
    /// agree field by field.
    /// </summary>
    [Serializable]
    [System.Diagnostics.DebuggerDisplay("Count={Count}")]
    public class FormDataSetsCollections : IEnumerable<FormDataSets>, System.Runtime.Serialization.ISerializable
    {
        public DateTime ScanTime { get; set; }
        public int StatusCode { get; set; }
        public string Message { get; set; }

        /// <summary>
        /// A public field that the deserializing constructor replaces.
        /// </summary>
        public List<FormDataSets> Container = new List<FormDataSets>();
        public int Count { get { return this.Container.Count; } }

        public FormDataSetsCollections()
        {
        }


        #region IEnumerable<FormDataSets> Members

        public System.Collections.Generic.IEnumerator<FormDataSets> GetEnumerator()
        {
            foreach (FormDataSets t in this.Container)
            {
                yield return t;
            }
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }
        #endregion


        public void Add(FormDataSets table)
        {
            this.Container.Add(table);
        }


        /// <summary>
        /// Writes ScanTime, StatusCode, Message and the table count, then for each table its name,
        /// update time and row count.
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext ctxt)
        {
            SerializationWriter w = SerializationWriter.GetWriter();
            w.Write(this.ScanTime);
            w.Write(this.StatusCode);
            w.Write(this.Message);
            w.Write(this.Container.Count);
            foreach (FormDataSets dset in this.Container)
            {
                w.Write(dset.DataName);
                w.Write(dset.Updated.Time);
                w.Write(dset.Container.Count);
                // Column definitions and rows are written only for tables that have rows, so an
                // empty table comes back with an empty definition.
                if (dset.Container.Count != 0)
                {
                    List<FormDataColumn> fdc = dset.DataDefine.Values;
                    w.Write(fdc.Count);
                    foreach (FormDataColumn col in fdc)
                    {
                        w.Write((byte)col.Type);
                        w.Write(col.Name);
                        w.Write(col.Index);
                    }

                    foreach (FormDataRow row in dset.Container)
                    {
                        w.Write(row.RecordID);
                        // Writes every value in row.Data in slot order after the row's RecordID.
                        foreach (object v in row.Data)
                        {
                            w.WriteObject(v);
                        }
                    }
                }
            }
            w.AddToInfo(info);
        }

        /// <summary>
        /// Reads the stream in exactly the order GetObjectData wrote it.
        /// </summary>
        public FormDataSetsCollections(SerializationInfo info, StreamingContext ctxt)
        {
            SerializationReader r = SerializationReader.GetReader(info);
            this.Container = new List<FormDataSets>();
            this.ScanTime = r.ReadDateTime();
            this.StatusCode = r.ReadInt32();
            this.Message = r.ReadString();
            int tableCount = r.ReadInt32();
            for (int ti = 0; ti < tableCount; ti++)
            {
                FormDataSets dset = new FormDataSets();
                dset.DataDefine = new FormDataDefine();
                dset.Container = new List<FormDataRow>();
                dset.DataName = r.ReadString();
                // Rebuilds the aging object from the saved timestamp alone.
                dset.Updated = new ObjectAging(r.ReadDateTime());
                // The table is added before its rows are read, so an early return below still
                // leaves it in Container.
                this.Container.Add(dset);
                int rowCount = r.ReadInt32();
                if (rowCount != 0)
                {
                    int colCount = r.ReadInt32();
                    if (colCount < 0)
                    {
                        // Error, 列数不为负.
                        return;
                    }
                    for (int ci = 0; ci < colCount; ci++)
                    {
                        FormDataColumn col = new FormDataColumn();
                        col.Type = (FormDataType)r.ReadByte();
                        col.Name = r.ReadString();
                        col.Index = r.ReadInt32();
                        // Columns keep the Index they were written with. They do not go through
                        // AddItem, which would renumber them.
                        dset.DataDefine.Define.Add(col.Name.ToLower(), col);
                    }

                    for (int i = 0; i < rowCount; i++)
                    {
                        // The row is built from the rebuilt definition, and each value is read
                        // into the slot given by its position.
                        FormDataRow row = new FormDataRow(dset.DataDefine);
                        row.RecordID = r.ReadInt32();
                        // Reads one value per defined column, so the count read depends on the
                        // column count, not on how many values a row had when written.
                        for (int j = 0; j < dset.DataDefine.Count; j++)
                        {
                            row.Data[j] = r.ReadObject();
                        }

                        dset.Container.Add(row);
                    }
                }
            }
        }
    }
}
