/*
 * Keeps one database table's rows in a FormDataSets held in Cache. Rows come either from a saved
 * .cache file or from SELECT queries run through BzObject. The name-taking constructor tries
 * RestoreCache first and starts empty only when nothing loads. GetDataRow serves a row from Cache
 * or fetches it singly, while BuildTableCache replaces all rows at once. BackupCache writes Cache
 * to the file at CacheFileName, and GetObjectData with the serialization constructor define a
 * field-by-field binary layout for the same data.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Collections;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

namespace MelraBex
{
    [Serializable]
    [System.Diagnostics.DebuggerDisplay("DataName={Cache.DataName}, Count={Count}, Column={Columns}")]
    public class DataTableCache : IEnumerable<FormDataRow>, ISerializable
    {
        public FormDataSets Cache;
        public int Count { get { return this.Cache.Count; } }
        public int Columns { get { return this.Cache.DataDefine.Count; } }
        public DataTableCache()
        {
            Cache = new FormDataSets();
        }

        /// <summary>
        /// A successful RestoreCache leaves Cache as loaded from disk, including its stored
        /// DataName; an empty set is created and named only when restoring fails.
        /// </summary>
        public DataTableCache(string dataname)
        {
            if (RestoreCache(dataname) == false)
            {
                Cache = new FormDataSets();
                Cache.DataName = dataname;
            }
        }

        public FormDataRow this[int RecordID]
        {
            get
            {
                return this.GetDataRow(RecordID);
            }
        }

        /// <summary>
        /// Looks the row up by RecordID in Cache and falls back to a single-row query when it is
        /// absent. The lock on Cache covers both steps, so callers on the same instance run one at
        /// a time.
        /// </summary>
        public FormDataRow GetDataRow(int RecordID)
        {
            lock (this.Cache)
            {
                FormDataRow objRow = this.Cache.GetCacheData(RecordID);
                if (objRow == null)
                    objRow = this.BuildFormDataRow(RecordID);
                return objRow;
            }
        }


        /// <summary>
        /// Reads one row by RecordID and returns null if the query or row building throws. The
        /// column definition is built from this result only while Cache has none, so the first
        /// single-row fetch defines the columns used for later rows.
        /// </summary>
        public FormDataRow BuildFormDataRow(int RecordID)
        {
            try
            {
                string SQL = string.Format("SELECT * FROM {0} WITH(NOLOCK) WHERE RecordID={1}", this.Cache.DataName, RecordID);
                using (BzObject objBzObject = new BzObject())
                {
                    objBzObject.OpenQuery(SQL, 0);
                    if (this.Cache.DataDefine == null || this.Cache.DataDefine.Count == 0)
                    {
                        objBzObject.BuildDataDefine(this.Cache);
                    }
                    FormDataRow objRow = objBzObject.GetResultsFormDataRow(this.Cache);
                    return objRow;
                }
            }
            catch (Exception)
            {
            }
            return null;
        }

        /// <summary>
        /// Loads every row ordered by RecordID, replaces DataDefine and Container together and
        /// marks Cache as Indexed. When no result set comes back or an exception occurs, Cache is
        /// left unchanged.
        /// </summary>
        public void BuildTableCache()
        {
            try
            {
                string SQL = string.Format("SELECT * FROM {0} WITH(NOLOCK) ORDER BY RecordID", this.Cache.DataName);
                using (BzObject objBzObject = new BzObject())
                {
                    objBzObject.OpenQuery(SQL, 0);
                             
                    FormDataSets objSets = objBzObject.GetResultsFormDataSets();
                    if (objSets != null)
                    {
                        this.Cache.DataDefine = objSets.DataDefine;
                        this.Cache.Container = objSets.Container;
                        this.Cache.Indexed = true;
                    }
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Enumerates Container in stored order, which after BuildTableCache is ascending RecordID;
        /// no lock is taken.
        /// </summary>
        public IEnumerator<FormDataRow> GetEnumerator()
        {
            foreach (FormDataRow objRow in this.Cache.Container)
            {
                yield return objRow;
            }
        }

        System.Collections.IEnumerator IEnumerable.GetEnumerator()
        {
            return (this as IEnumerable<FormDataRow>).GetEnumerator();
        }

        /// <summary>
        /// Writes DataName, the Updated time and the column count, then the type byte, name and
        /// index of each column. It then writes the row count and, for each row, its RecordID
        /// followed by one object per Data slot. The serialization constructor reads in exactly
        /// this order, so the two must change together.
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext ctxt)
        {
            SerializationWriter serializeWrite = SerializationWriter.GetWriter();
            serializeWrite.Write(this.Cache.DataName);
            serializeWrite.Write(this.Cache.Updated.Time);
            List<FormDataColumn> cols = this.Cache.DataDefine.Values;
            serializeWrite.Write(cols.Count);
            foreach (FormDataColumn col in cols)
            {
                serializeWrite.Write((byte)col.Type);
                serializeWrite.Write(col.Name);
                serializeWrite.Write(col.Index);
            }

            serializeWrite.Write(this.Cache.Container.Count);
            foreach (FormDataRow obj in this.Cache.Container)
            {
                serializeWrite.Write(obj.RecordID);
                foreach (object v in obj.Data)
                {
                    serializeWrite.WriteObject(v);
                }
            }

            serializeWrite.AddToInfo(info);
        }
        /// <summary>
        /// Read once from configuration; file names are formed by plain concatenation, so the value
        /// must already end with a path separator.
        /// </summary>
        public static string CacheImagePath= Utils.GetConfiguration("CacheImagePath");
        public string CacheFileName
        {
            get
            {
                return DataTableCache.CacheImagePath + this.Cache.DataName + ".cache";
            }
        }
        
        /// <summary>
        /// Mirror of GetObjectData. A negative column or row count stops reading early and leaves
        /// the remaining parts empty.
        /// </summary>
        public DataTableCache(SerializationInfo info, StreamingContext ctxt)
        {
            SerializationReader serializeReader = SerializationReader.GetReader(info);
            this.Cache = new FormDataSets();
            this.Cache.DataDefine = new FormDataDefine();
            this.Cache.Container = new List<FormDataRow>();

            this.Cache.DataName = serializeReader.ReadString();
            this.Cache.Updated = new ObjectAging(serializeReader.ReadDateTime());
            int n = serializeReader.ReadInt32();
            if (n < 0) return;


            for (int i = 0; i < n; i++)
            {
                FormDataColumn col = new FormDataColumn();
                col.Type = (FormDataType)serializeReader.ReadByte();
                col.Name = serializeReader.ReadString();
                col.Index = serializeReader.ReadInt32();
                // Column names are keyed in lower case.
                this.Cache.DataDefine.Define.Add(col.Name.ToLower(), col);
            }
            n = serializeReader.ReadInt32();
            if (n < 0) return;
            for (int i = 0; i < n; i++)
            {
                FormDataRow objRow = new FormDataRow(this.Cache.DataDefine);
                objRow.RecordID = serializeReader.ReadInt32();

                // Reads exactly DataDefine.Count values per row, which needs Data to be sized from
                // the define given to the FormDataRow constructor.
                for (int j = 0; j < this.Cache.DataDefine.Count; j++)
                {
                    objRow.Data[j] = serializeReader.ReadObject();
                }
                this.Cache.Container.Add(objRow);
            }
        }

        /// <summary>
        /// Serializes Cache with BinaryFormatter into memory, then writes the result to
        /// CacheFileName, replacing any earlier file. Nothing is written when Cache or its DataName
        /// is missing, and errors go to DumpError.
        /// </summary>
        public void BackupCache()
        {
            try
            {
                if (this.Cache == null || string.IsNullOrEmpty(this.Cache.DataName) )
                    return;

                using (MemoryStream mstream = new MemoryStream())
                {
                    BinaryFormatter serializer = new BinaryFormatter();
                    serializer.Serialize(mstream, this.Cache);

                    using (BinaryWriter writer = new BinaryWriter(new FileStream(CacheFileName, FileMode.Create, FileAccess.Write)))
                    {
                        // GetBuffer returns the whole internal array, which can be longer than the
                        // data, so only Length bytes are written.
                        writer.Write(mstream.GetBuffer(),0,(int)mstream.Length);
                        writer.Flush();
                        writer.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                DataProcessorsBase.DumpError(ex);
            }
        }

        /// <summary>
        /// Builds the same path as CacheFileName from the given name, because Cache may not exist
        /// yet. Returns true only when a non-null FormDataSets was read; an empty name or any
        /// exception gives false.
        /// </summary>
        public bool RestoreCache(string dataname)
        {
            try
            {
                if (string.IsNullOrEmpty(dataname))
                    return false;
                string filename = DataTableCache.CacheImagePath + dataname + ".cache";
                this.Cache = (FormDataSets)Utils.RestoreMemoryCache<FormDataSets>(filename);
                return this.Cache != null;
            }
            catch (Exception ex)
            {
                DataProcessorsBase.DumpError(ex);
                return false;
            }
        }
        
        /// <summary>
        /// Copies changed values into a row that is already in Cache. Ids below 1 and rows that are
        /// not cached are ignored rather than fetched.
        /// </summary>
        public void UpdateDataTable(FormDataList objBzObject)
        {
            try
            {
                if (objBzObject.RecordID < 1)
                    return;

                FormDataRow objRow = this.Cache.GetCacheData(objBzObject.RecordID);
                if (objRow == null)
                    return;
                objRow.UpdateCache(objBzObject);
            }
            catch (Exception ex)
            {
                DataProcessorsBase.DumpError(ex);
            }
        }
    }
}
