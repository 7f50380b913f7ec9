/*
 * Reads back values packed by the serialization writer. The bytes stored under "X" in a
 * SerializationInfo are wrapped in a memory stream and read with BinaryReader. On top of that it
 * reads length-prefixed arrays, tick-based dates, counted lists and dictionaries, and tagged
 * objects. Values must be read in the order they were written.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Collections.Generic;
using System.Data;

namespace MelraBex
{
    public class SerializationReader : BinaryReader
    {
        public SerializationReader(Stream s) : base(s)
        {
        }

        public static SerializationReader GetReader(SerializationInfo info)
        {
            byte[] buffer = (byte[])info.GetValue("X", typeof(byte[]));
            return new SerializationReader(new MemoryStream(buffer));
        }

        /// <summary>
        /// Each string is preceded by a marker byte; any value other than 11 means null and no
        /// string data follows.
        /// </summary>
        public override string ReadString()
        {
            if(ReadByte()!=11)
                return null;
            return base.ReadString();
        }

        public string ReadNotNullString()
        {
            string val = ReadString();
            if (val == null)
                return "";
            return val;
        }

        /// <summary>
        /// A length below zero means null; zero gives an empty array.
        /// </summary>
        public byte[] ReadByteArray()
        {
            int len = ReadInt32();
            byte[] val;
            if (len > 0)
                val = ReadBytes(len);
            else if (len < 0)
                val = null;
            else
                val = new byte[0];
            return val;
        }

        public char[] ReadCharArray()
        {
            int len = ReadInt32();
            if (len > 0)
                return ReadChars(len);
            if (len < 0)
                return null;
            return new char[0];
        }

        public DateTime ReadDateTime()
        {
            return new DateTime(ReadInt64());
        }

        /// <summary>
        /// A count below zero means null; each element comes from ReadObject, so it carries its own
        /// type tag.
        /// </summary>
        public IList<T> ReadList<T>()
        {
            int count = ReadInt32();
            if (count < 0)
                return null;
            IList<T> list = new List<T>();
            for (int i = 0; i < count; i++)
                list.Add((T)ReadObject());
            return list;
        }

        public IDictionary<T, U> ReadDictionary<T, U>()
        {
            int count = ReadInt32();
            if (count < 0)
                return null;
            IDictionary<T, U> dict = new Dictionary<T, U>();
            // Pairs are read key first, then value; a repeated key keeps the later value.
            for (int i = 0; i < count; i++)
                dict[(T)ReadObject()] = (U)ReadObject();
            return dict;
        }

        public object ReadObject()
        {
            // One tag byte selects how the following value is read.
            switch ((ObjType)ReadByte())
            {
                case ObjType.nullType:
                    return null;
                case ObjType.boolType:
                    return ReadBoolean();
                case ObjType.byteType:
                    return ReadByte();
                case ObjType.uint16Type:
                    return ReadUInt16();
                case ObjType.uint32Type:
                    return ReadUInt32();
                case ObjType.uint64Type:
                    return ReadUInt64();
                case ObjType.sbyteType:
                    return ReadSByte();
                case ObjType.int16Type:
                    return ReadInt16();
                case ObjType.int32Type:
                    return ReadInt32();
                case ObjType.int64Type:
                    return ReadInt64();
                case ObjType.charType:
                    return Convert.ToChar(ReadChar());
                case ObjType.stringType:
                    // Tagged strings carry no marker byte, unlike ReadString.
                    return base.ReadString();
                case ObjType.singleType:
                    return ReadSingle();
                case ObjType.doubleType:
                    return ReadDouble();
                case ObjType.decimalType:
                    return ReadDecimal();
                case ObjType.dateTimeType:
                    return ReadDateTime();
                case ObjType.byteArrayType:
                    return ReadByteArray();
                case ObjType.charArrayType:
                    return ReadCharArray();
                case ObjType.otherType:
                    // Any other type is read by BinaryFormatter straight from the underlying
                    // stream at its current position.
                    IFormatter formatter = new BinaryFormatter();
                    return formatter.Deserialize(BaseStream);
            }
            // An unknown tag returns null after consuming only the tag byte.
            return null;
        }
    }
}
