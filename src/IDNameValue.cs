/*
 * Holds lists of ID/Name/Value triples and saves a whole list as backup data. SaveBackupData turns
 * the collection into bytes with BinaryFormatter and hands them to BzObject under a name and group
 * ID. GetBackupData reverses this, and BackupBinder must accept every type name in the stream
 * before any object is built. GetObjectData and the matching constructor define a hand-written
 * field layout through SerializationWriter and SerializationReader.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;
using System.Diagnostics;
using System.Reflection;

namespace MelraBex
{
    [Serializable]
    [DebuggerDisplay("ID={ID}, Value={Value}, Name={Name}")]
    public class IDNameValue
    {
        public int ID { get; set; }
        public int Value { get; set; }
        public string Name { get; set; }
        public IDNameValue(int id, string n, int v)
        {
            this.ID = id; this.Name = n; this.Value = v;
        }
        public IDNameValue() { }
    }

    [Serializable]
    public class IDNameValueCollections
    {
        public List<IDNameValue> Container;
        public ObjectAging CreateTime;
        /// <summary>
        /// Both constructors create Container, so Count starts at 0 for a new collection rather
        /// than failing.
        /// </summary>
        public int Count { get { return Container.Count; } }
        public IDNameValueCollections()
        {
            CreateTime = DateTime.Now; Container = new List<IDNameValue>();
        }
        /// <summary>
        /// Writes the creation time, then the item count, then ID, Value and Name for each item.
        /// The reading constructor consumes the same fields in the same order, so any change here
        /// must be mirrored there.
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext ctxt)
        {
            SerializationWriter writer = SerializationWriter.GetWriter();
            writer.Write((DateTime)this.CreateTime);
            ((BinaryWriter)writer).Write(Container.Count);
            foreach (IDNameValue a in Container)
            {
                ((BinaryWriter)writer).Write(a.ID);
                ((BinaryWriter)writer).Write(a.Value);
                ((BinaryWriter)writer).Write(a.Name);
            }
            writer.AddToInfo(info);
        }
        public IDNameValueCollections(SerializationInfo info, StreamingContext ctxt)
        {
            SerializationReader reader = SerializationReader.GetReader(info);
            Container = new List<IDNameValue>();
            CreateTime = new ObjectAging(reader.ReadDateTime());
            // A negative count leaves the list empty instead of looping; a count of 0 ends up the
            // same way through the loop.
            int num = reader.ReadInt32();
            if (num < 0)
            {
                return;
            }
            for (int i = 0; i < num; i++)
            {
                IDNameValue a = new IDNameValue();
                a.ID = reader.ReadInt32();
                a.Value = reader.ReadInt32();
                a.Name = reader.ReadString();
                Container.Add(a);
            }
        }
        public void Add(int id, string n, int v)
        {
            Container.Add(new IDNameValue(id, n, v));
        }
        /// <summary>
        /// Any failure is logged through DumpError and swallowed, so the caller cannot tell whether
        /// the backup was stored.
        /// </summary>
        public void SaveBackupData(string Name, int GroupID)
        {
            try
            {
                using (MemoryStream save_data = new MemoryStream())
                {
                    BinaryFormatter bf = new BinaryFormatter();
                    bf.Serialize(save_data, this);
                    BzObject.SaveBackupData(Name, GroupID, save_data.ToArray());
                }
            }
            catch (Exception ex) { DataProcessorsBase.DumpError(ex); }
        }
        public static IDNameValueCollections GetBackupData(string Name, int GroupID)
        {
            try
            {
                BinaryFormatter bf = new BinaryFormatter();
                bf.Binder = new BackupBinder();
                byte[] save_data = BzObject.LoadBackupData(Name, GroupID);
                // Missing bytes, empty bytes and any deserialization error all end in null, so
                // callers must read null as "no backup".
                if (save_data == null || save_data.Length == 0) return null;
                MemoryStream ms = new MemoryStream(save_data);
                return (IDNameValueCollections)bf.Deserialize(ms);
            }
            catch (Exception ex) { DataProcessorsBase.DumpError(ex); }
            return null;
        }
        private sealed class BackupBinder : SerializationBinder
        {
            /// <summary>
            /// Types from this class's own assembly are resolved by name. List&lt;IDNameValue&gt;,
            /// whose generic type lives in another assembly, is matched by the start of its type
            /// name. Every other type, and any own-assembly name that does not resolve, throws
            /// SerializationException, which GetBackupData logs before returning null.
            /// </summary>
            public override Type BindToType(string assemblyName, string typeName)
            {
                Assembly own = typeof(IDNameValueCollections).Assembly;
                if (new AssemblyName(assemblyName).Name == own.GetName().Name)
                {
                    Type t = own.GetType(typeName, false);
                    if (t != null) return t;
                }
                else if (typeName.StartsWith("System.Collections.Generic.List`1[[" + typeof(IDNameValue).FullName + ",", StringComparison.Ordinal))
                {
                    return typeof(List<IDNameValue>);
                }
                throw new SerializationException("Type not permitted in backup data: " + typeName);
            }
        }
    }
}
