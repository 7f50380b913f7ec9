/*
 * Holds one run of consecutive serial keys that share a prefix and a fixed-width trailing number,
 * such as AB001 through AB005. IDList carries one value per key in key order, so a key's distance
 * from FirstKey is its index. The static helpers split a key into prefix and trailing digits and
 * step that number up or down while keeping its zero-padded width. The instance methods grow,
 * shrink, split and join runs by moving FirstKey or LastKey and adjusting IDList and Count with
 * them. GetObjectData and the serialization constructor write and read the same field order.
 */
using System;
using System.Collections.Generic;

namespace MelraBex
{
    /// <summary>
    /// Key上下限的一个集合
    /// </summary>
    [Serializable]
    [System.Diagnostics.DebuggerDisplayAttribute("FirstKey={FirstKey},LastKey={LastKey},Count={Count}")]
    public class SerialKeyObject<T> : System.Runtime.Serialization.ISerializable, IComparable<SerialKeyObject<T>>
    {
        /// <summary>
        /// Inclusive ends of the run; after construction they change only through the Set, Remove,
        /// Combine, Truncate and Copy methods, each of which also adjusts IDList.
        /// </summary>
        private string _FirstKey;
        private string _LastKey;
        /// <summary>
        /// 可序列化
        /// </summary>
        internal SerialKeyObject(string ff, string lk, int len, int count)
        {
            // Used when restoring from a stream: IDList starts empty with room for count entries
            // while Count is preset, so the caller must add exactly count IDs for the two to
            // agree.
            IDList = new List<T>(count);
            Length = len;
            _FirstKey = ff;
            _LastKey = lk;
            Count = count;
        }

        /// <summary>
        /// Creates a one-key run whose single ID is default(T); the container builds such runs as
        /// search probes.
        /// </summary>
        public SerialKeyObject(string key)
            : this(key, default(T))
        {
        }

        public SerialKeyObject(string key, T id)
        {
            // FirstKey is set here, and SetLastKey then sets LastKey, appends id and raises Count
            // from 0 to 1.
            IDList = new List<T>();
            _FirstKey = key;
            Length = key.Length;
            SetLastKey(key, id);
        }

        /// <summary>
        /// 计算出的上下限的个数
        /// </summary>
        public int Count
        {
            // Number of keys in the run; the mutating methods change it together with IDList.
            get;
            set;
        }

        public int Length
        {
            // Width of the keys in characters, taken from the first key; the comparers order by it
            // before comparing keys, so runs of different widths sort apart.
            get;
            set;
        }

        public string FirstKey
        {
            get
            {
                return _FirstKey;
            }
        }
        public string LastKey
        {
            get
            {
                return _LastKey;
            }
        }

        public List<T> IDList
        {
            get;
            set;
        }

        public string NextKey
        {
            get
            {
                // The key right after LastKey, e.g. LastKey AB009 gives AB010; the container uses
                // it to decide whether a new key extends this run.
                return GetNextSerialString(LastKey);
            }
        }

        public ulong FirstKeyValue
        {
            get
            {
                // Numeric value of the trailing digits, e.g. AB012 gives 12; GetDistance subtracts
                // this from a key's value.
                return GetSerialStringNumberValue(FirstKey);
            }
        }

        public ulong LastKeyValue
        {
            get
            {
                return GetSerialStringNumberValue(LastKey);
            }
        }


        public bool IsContains(string key)
        {
            // Ordinal string test with both ends inclusive; it matches numeric order only while
            // prefix and width agree.
            if (string.CompareOrdinal(key, FirstKey) < 0)
            {
                return false;
            }
            if (string.CompareOrdinal(LastKey, key) < 0)
            {
                return false;
            }
            return true;
        }

        public void SetFirstKey(string key, T id)
        {
            // The caller passes the key just before FirstKey, so index 0 of IDList keeps matching
            // FirstKey.
            _FirstKey = key;
            IDList.Insert(0, id);
            this.Count++;
        }

        public void SetLastKey(string key, T id)
        {
            // The caller passes NextKey, so the new ID lands at index Count - 1 after the
            // increment.
            _LastKey = key;
            IDList.Add(id);
            this.Count++;
        }

        public void Combine(SerialKeyObject<T> rhs)
        {
            // Valid only when rhs.FirstKey equals NextKey, which the container checks first; rhs
            // is left as it was and the caller drops it.
            _LastKey = rhs.LastKey;
            IDList.AddRange(rhs.IDList);
            Count += rhs.Count;

        }

        public void RemoveFirstKey()
        {
            // FirstKey steps forward by one and the ID at index 0 goes with it.
            _FirstKey = GetNextSerialString(_FirstKey);
            IDList.RemoveAt(0);
            Count--;
        }

        public void RemoveLastKey()
        {
            _LastKey = GetPriviousSerialString(_LastKey);
            // Count is lowered first so that it then names the last index of IDList.
            Count--;
            IDList.RemoveAt(Count);
        }


        /// <summary>
        /// 抽取key的一部分出来
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public bool Truncate(string key)
        {
            // Keeps only the keys before key. For FirstKey A001 and key A004 the distance is 3;
            // one less, 2, is the offset of the new LastKey A003, and Count becomes 3 with IDs 0
            // to 2 kept. A key without trailing digits gives -1 and nothing changes.
            var dis = GetDistance(key);
            if (dis < 0)
                return false;
            dis--;
            _LastKey = GetNextSerialString(FirstKey, dis);
            Count = dis + 1;
            var arrObj = new List<T>();
            for (var i = 0; i < Count; i++)
            {
                arrObj.Add(IDList[i]);
            }
            IDList = arrObj;
            return true;
        }

        public bool Copy(SerialKeyObject<T> rhs, string key)
        {
            // Makes this run the tail of rhs from key on. For rhs A001 to A005 and key A003 the
            // distance is 2, giving A003 to A005 with IDs 2 to 4 and Count 3; rhs is not modified.
            var dis = rhs.GetDistance(key);
            if (dis < 0)
                return false;
            Length = rhs.Length;
            _FirstKey = key;
            _LastKey = rhs.LastKey;
            var arrObj = new List<T>();
            for (var i = dis; i < rhs.IDList.Count; i++)
            {
                arrObj.Add(rhs.IDList[i]);
            }
            IDList = arrObj;
            Count = rhs.IDList.Count - dis;
            return true;
        }

        public static bool IsDigit(string str)
        {
            // True for a non-empty string of decimal digits; a single leading minus sign is
            // allowed.
            if (str.Length == 0)
            {
                return false;
            }
            for (var i = 0; i < str.Length; i++)
            {
                if (i == 0 && str[i] == '-')
                {
                    continue;
                }
                if (!char.IsDigit(str[i]))
                {
                    return false;
                }
            }
            return true;
        }

        public static ulong ConvertToInt64(string val)
        {
            // Gives 0 for null or non-digit input, and also when Convert.ToUInt64 throws, e.g. on
            // a negative value or one above ulong.MaxValue, since the exception is swallowed.
            if (val == null || !IsDigit(val))
            {
                return 0;
            }
            ulong vnt = 0;
            try
            {
                if (val.Length > 0)
                    vnt = Convert.ToUInt64(val);
            }
            catch (Exception ex)
            {
            }
            return vnt;
        }

        public static ulong GetSerialStringNumberValue(string str)
        {
            // Trailing spaces are dropped, then i walks back over the trailing digits and stops
            // one before them, hence the i++. For AB012, i ends at 1 and becomes 2, and 012 gives
            // 12; no trailing digits gives 0.
            str = str.TrimEnd();
            if (str == null || str.Length == 0)
            {
                return 0;
            }
            var i = str.Length - 1;
            for (; i >= 0 && char.IsDigit(str[i]); i--)
            {

            }
            i++;
            if (str.Length - i == 0)
            {
                return 0;
            }
            return ConvertToInt64(str.Substring(i));
        }

        public static string GetNextSerialString(string str)
        {
            return GetNextSerialString(str, 1);
        }


        /// <summary>
        /// 获得下一个Serial
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static string GetNextSerialString(string str, int next)
        {
            // Adds next to the trailing number and pads the sum back to that width with the D
            // format. AB009 gives AB010, while AB999 gives AB1000, one character longer. A key
            // without trailing digits gives an empty string, which GetDistance relies on.
            str = str.TrimEnd();
            if (str == null || str.Length == 0)
            {
                return "";
            }
            var i = str.Length - 1;
            for (; i >= 0 && char.IsDigit(str[i]); i--)
            {

            }
            i++;
            var len = str.Length - i;
            if (len == 0)
            {
                return "";
            }
            var val = (ulong)next + ConvertToInt64(str.Substring(i));
            var ret = "";
            if (i > 0)
            {
                ret = str.Substring(0, i);
            }
            ret += val.ToString("D" + len.ToString());
            return ret;
        }

        public static string GetPriviousSerialString(string str)
        {
            // Same split as GetNextSerialString, but it subtracts one: AB010 gives AB009 at the
            // same width.
            str = str.TrimEnd();
            if (str == null || str.Length == 0)
            {
                return "";
            }
            var i = str.Length - 1;
            for (; i >= 0 && char.IsDigit(str[i]); i--)
            {

            }
            i++;
            var len = str.Length - i;
            if (len == 0)
            {
                return "";
            }
            var val = ConvertToInt64(str.Substring(i)) - (ulong)1;
            var ret = "";
            if (i > 0)
            {
                ret = str.Substring(0, i);
            }
            ret += val.ToString("D" + len.ToString());
            return ret;
        }

        public int GetDistance(string key)
        {
            // Offset by trailing number alone: FirstKey AB005 and key AB008 give 3. A value of 0
            // with an empty successor means key has no trailing digits, reported as -1. Keys
            // before FirstKey also give negative offsets, which the callers here treat as a miss.
            var val = GetSerialStringNumberValue(key);
            if (val == 0 && GetNextSerialString(key).Length == 0)
            {
                return -1;
            }
            return (int)((long)val - (long)FirstKeyValue);
        }

        public T GetSerialKeyObject(string key)
        {
            // Offsets outside IDList give default(T).
            var dis = GetDistance(key);
            if (dis < 0 || dis >= IDList.Count)
            {
                return default(T);
            }
            return IDList[dis];
        }

        public string DebugInfo
        {
            get
            {
                return FirstKey + "-" + LastKey;
            }
        }

        public void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext ctxt)
        {
            // Writes Length, both end keys, the ID count and each ID in the order the
            // serialization constructor reads them; IDList.Count stands in for Count.
            SerializationWriter sw = SerializationWriter.GetWriter();
            sw.Write(Length);
            sw.Write(FirstKey);
            sw.Write(LastKey);
            sw.Write(IDList.Count);
            foreach (var obj in IDList)
            {
                sw.WriteObject(obj);
            }
            sw.AddToInfo(info);
        }

        public SerialKeyObject(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext ctxt)
        {
            var sr = SerializationReader.GetReader(info);
            IDList = new List<T>();
            Length = sr.ReadInt32();
            _FirstKey = sr.ReadString();
            _LastKey = sr.ReadString();
            // Count comes from the stored ID count, and exactly that many IDs follow; a negative
            // count leaves IDList empty.
            this.Count = sr.ReadInt32();
#pragma warning disable 0612
#pragma warning disable 0618
            if (this.Count < 0)
            {
                return;
            }
            for (var i = 0; i < Count; i++)
#pragma warning restore 0612
#pragma warning restore 0618
            {
                var id = (T)sr.ReadObject();
                IDList.Add(id);
            }
        }

        /// <summary>
        /// 比较两个SerialKeyObject。
        /// 长度不同，比较长度；
        /// 长度相同，比较FirstKey的ASCII顺序。
        /// </summary>
        /// <param name="objB"></param>
        /// <returns></returns>
        public int CompareTo(SerialKeyObject<T> objB)
        {
            // Shorter keys sort first regardless of content, e.g. A9 before A10; equal widths fall
            // back to ordinal FirstKey.
            if (Length != objB.Length)
            {
                return Length - objB.Length;
            }
            return string.CompareOrdinal(FirstKey, objB.FirstKey);
        }
    }
}
