/*
 * Stores cache objects in a string-keyed dictionary, with locked lookup, add and remove, and
 * binary serialisation through the ISerializable pattern. GetObjectData writes the two timestamps,
 * the entry count and each value, but not the keys. The deserialising constructor reads them back
 * in that order and re-keys each value by its RecordKey.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Diagnostics;
using System.Data.SqlClient;

namespace MelraBex
{
    /// <summary>
    /// Only BuiltTime, BackupTime and the values survive serialisation, so after reading, IsReady
    /// is false and BuildInfo is null.
    /// </summary>
    [Serializable]
    [DebuggerDisplay("Flag={_FlagOptions}")]
    public class StringDictionaryCacheContainer<T> : KeyCacheObject, ISerializable
            where T : IKeyMemoryCache, IInProcessCache<T>
    {
        #region Property

        public bool IsReady { get; set; }

        /// <summary>
        /// 作为第一期cache 的构建时间，静态作为最终cache 的构建时间。
        /// </summary>
        public DateTime BuiltTime { get; set; }

        /// <summary>
        /// 作为一期cache 构建期间，第二期cache 在构建期间 有增加记录变化，作为记下第一期cache 构建时间。
        /// </summary>
        public DateTime BackupTime { get; set; }

        public Dictionary<string, T> CacheContainer { get; set; }

        public string BuildInfo { get; set; }

        public int Count
        {
            get { return this.CacheContainer.Count; }
        }

        #endregion

        #region Constructor

        public StringDictionaryCacheContainer()
        {
            this.BuildInfo = "";
            this.CacheContainer = new Dictionary<string, T>();
        }

        #endregion

        #region Instance Property

        /// <summary>
        /// Copies the values into a new list on every read, without taking the lock.
        /// </summary>
        public List<T> ObjectList
        {
            get
            {
                return this.CacheContainer.Values.ToList();
            }
        }

        #endregion

        #region Public Method
        /// <summary>
        /// Returns default(T), which is null for reference types, when the key is absent.
        /// </summary>
        public T GetCache(string CacheID)
        {
            T obj = default(T);

            lock (this.CacheContainer)
            {
                if (CacheContainer.TryGetValue(CacheID, out obj))
                    return obj;
            }

            return default(T);
        }

        /// <summary>
        /// Reads the dictionary without taking the lock that Add, Remove and GetCache use.
        /// </summary>
        public bool ContainsKey(string strKey)
        {
            return CacheContainer.ContainsKey(strKey);
        }

        /// <summary>
        /// The first item stored under a key wins: a later Add with the same key is ignored rather
        /// than replacing it. Any exception is printed instead of thrown.
        /// </summary>
        public void Add(string strKey, T item)
        {
            try
            {
                lock (this.CacheContainer)
                {
                    if (this.CacheContainer.ContainsKey(strKey))
                       return;

                    CacheContainer.Add(strKey, item);
                }
            }
            catch (Exception e)
            {
                DataProcessorsBase.PrintError("??? System error " +
                    "StringDictionaryCacheContainer:Add "+
                    "Exception:{0}", e.Message);
            }
        }

        public void Remove(string strKey)
        {
            // Null or empty keys are ignored, which also keeps a null key away from
            // Dictionary.Remove.
            if (string.IsNullOrEmpty(strKey))
                return;

            try
            {
                lock (this.CacheContainer)
                {
                    CacheContainer.Remove(strKey);
                }
            }
            catch (Exception e)
            {
                DataProcessorsBase.PrintError("??? System error " +
                    "StringDictionaryCacheContainer:Remove " +
                    "Exception:{0}", e.Message);
            }
        }
        #endregion

        #region Serialize Methods
        #region ISerializable Members

        /// <summary>
        /// Fields are written in a fixed order that the deserialising constructor reads back:
        /// BuiltTime, BackupTime, the count through BinaryWriter's Write(int), then the values.
        /// </summary>
        public virtual void GetObjectData(SerializationInfo info,
            StreamingContext ctxt)
        {
            SerializationWriter writer = SerializationWriter.GetWriter();

            writer.Write(this.BuiltTime);
            writer.Write(this.BackupTime);

            ((System.IO.BinaryWriter)writer).Write(this.CacheContainer.Count);

            // Keys are not written, so each value must carry its own RecordKey to be found again
            // after reading.
            foreach (T item in this.CacheContainer.Values)
            {
                writer.WriteObject(item);
            }

            writer.AddToInfo(info);
        }

        // The special constructor is used to deserialize values.
        public StringDictionaryCacheContainer(SerializationInfo info, 
            StreamingContext ctxt)
        {
            // Rebuilds the dictionary keyed by each item's RecordKey. An item stored under a
            // different key comes back under its RecordKey, and two items with the same RecordKey
            // make Dictionary.Add throw.
            SerializationReader reader = SerializationReader.GetReader(info);

            this.BuiltTime = reader.ReadDateTime();
            this.BackupTime = reader.ReadDateTime();
            this.CacheContainer = new Dictionary<string, T>();

            int iCount = reader.ReadInt32();
            // A zero or negative count leaves an empty dictionary.
            if (iCount <= 0)
                return;

            for (int i = 0; i < iCount; i++)
            {
                T item = (T)reader.ReadObject();
                this.CacheContainer.Add(item.RecordKey, item);
            }
        }

        #endregion
        #endregion
    }
}
