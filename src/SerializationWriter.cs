using System;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Collections.Generic;

namespace MelraBex
{
    /// <summary>
    /// Writes what SerializationReader reads: a string is preceded by the stringType marker
    /// (a null string by nullType alone), WriteObject by its ObjType tag.
    /// </summary>
    public class SerializationWriter : BinaryWriter
    {
        public SerializationWriter(Stream s) : base(s)
        {
        }

        public static SerializationWriter GetWriter()
        {
            return new SerializationWriter(new MemoryStream());
        }

        public void AddToInfo(SerializationInfo info)
        {
            Flush();
            info.AddValue("X", ((MemoryStream)BaseStream).ToArray(), typeof(byte[]));
        }

        public override void Write(string str)
        {
            if (str == null)
            {
                Write((byte)ObjType.nullType);
                return;
            }
            Write((byte)ObjType.stringType);
            base.Write(str);
        }

        public void Write(DateTime dt)
        {
            Write(dt.Ticks);
        }

        public void WriteByteArray(byte[] data)
        {
            if (data == null)
            {
                Write(-1);
                return;
            }
            Write(data.Length);
            base.Write(data);
        }

        public void WriteCharArray(char[] data)
        {
            if (data == null)
            {
                Write(-1);
                return;
            }
            Write(data.Length);
            base.Write(data);
        }

        public void Write<T>(ICollection<T> list)
        {
            if (list == null)
            {
                Write(-1);
                return;
            }
            Write(list.Count);
            foreach (T item in list)
                WriteObject(item);
        }

        public void WriteObject(object obj)
        {
            if (obj == null)
            {
                Write((byte)ObjType.nullType);
                return;
            }
            switch (Type.GetTypeCode(obj.GetType()))
            {
                case TypeCode.Boolean:
                    Write((byte)ObjType.boolType);
                    Write((bool)obj);
                    return;
                case TypeCode.Byte:
                    Write((byte)ObjType.byteType);
                    Write((byte)obj);
                    return;
                case TypeCode.UInt16:
                    Write((byte)ObjType.uint16Type);
                    Write((ushort)obj);
                    return;
                case TypeCode.UInt32:
                    Write((byte)ObjType.uint32Type);
                    Write((uint)obj);
                    return;
                case TypeCode.UInt64:
                    Write((byte)ObjType.uint64Type);
                    Write((ulong)obj);
                    return;
                case TypeCode.SByte:
                    Write((byte)ObjType.sbyteType);
                    Write((sbyte)obj);
                    return;
                case TypeCode.Int16:
                    Write((byte)ObjType.int16Type);
                    Write((short)obj);
                    return;
                case TypeCode.Int32:
                    Write((byte)ObjType.int32Type);
                    Write((int)obj);
                    return;
                case TypeCode.Int64:
                    Write((byte)ObjType.int64Type);
                    Write((long)obj);
                    return;
                case TypeCode.Char:
                    Write((byte)ObjType.charType);
                    Write((char)obj);
                    return;
                case TypeCode.String:
                    Write((string)obj);
                    return;
                case TypeCode.Single:
                    Write((byte)ObjType.singleType);
                    Write((float)obj);
                    return;
                case TypeCode.Double:
                    Write((byte)ObjType.doubleType);
                    Write((double)obj);
                    return;
                case TypeCode.Decimal:
                    Write((byte)ObjType.decimalType);
                    Write((decimal)obj);
                    return;
                case TypeCode.DateTime:
                    Write((byte)ObjType.dateTimeType);
                    Write((DateTime)obj);
                    return;
            }
            if (obj is byte[])
            {
                Write((byte)ObjType.byteArrayType);
                WriteByteArray((byte[])obj);
                return;
            }
            if (obj is char[])
            {
                Write((byte)ObjType.charArrayType);
                WriteCharArray((char[])obj);
                return;
            }
            Write((byte)ObjType.otherType);
            new BinaryFormatter().Serialize(BaseStream, obj);
        }
    }
}
