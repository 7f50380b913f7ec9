/*
 * Provides SerialKey, a run of consecutive string serial keys held as first key, last key, count
 * and key length, plus static helpers that step a key's trailing number up or down.
 * SerialKeyContainer keeps runs in a List sorted by length, then first key, and finds them with
 * List.BinarySearch. Its comparers match a key inside a run or just after a run's end.
 * AddSerialKey and RemoveKey change runs in place, merging, trimming, splitting or inserting to
 * keep the list sorted. The holding-barcode methods drive them for ranges and replacements.
 */
using System.Runtime.Serialization;
using System.Collections.Generic;
using System;
using System.Diagnostics;


namespace MelraBex
{
    [Serializable]
    [DebuggerDisplay("FirstKey={FirstKey},LastKey={LastKey},Count={Count}")]
    public class SerialKey:ISerializable
    {
        /// <summary>
        /// A one-key run: Count rises from 0 to 1 and Length is taken from the key, so a null key
        /// throws.
        /// </summary>
        public SerialKey(string key)
        {
            FirstKey = key;
            LastKey = FirstKey;
            Length = key.Length;
            Count++;
        }

        public int Count { get; set; }
        public int Length { get; set; }
        public string FirstKey { get; set; }
        public string LastKey { get; set; }
        /// <summary>
        /// The key that would follow the run, e.g. A05 for a run ending at A04; it is empty when
        /// LastKey has no trailing digits.
        /// </summary>
        public string NextKey
        {
            get
            {
                return GetNextSerialString(LastKey);
            }
        }

        #region Set new Last Key (remove some keys)
        /// <summary>
        /// Recounts from FirstKey, stepping successors while they compare below key, capped at
        /// 200000 keys. Example: FirstKey A01 and key A04 set LastKey to A02, then A03, with Count
        /// 3. The comparison uses culture-sensitive CompareTo, not ordinal comparison.
        /// </summary>
        public void SetNewLastKey(string key)
        {
            Count = 1;
            string nextCode = GetNextSerialString(FirstKey);
            for (; nextCode.CompareTo(key) < 0 && Count < 200000; nextCode = GetNextSerialString(nextCode))
            {
                LastKey = nextCode;
                Count++;
            }
        }
        #endregion

        #region Static Functions
        /// <summary>
        /// True for a non-empty string of digits with an optional leading minus sign.
        /// </summary>
        public static bool IsDigit(string str)
        {
            if (str.Length == 0)
                return false;
            for (int i = 0; i < str.Length; i++)
            {
                if (i == 0 && str[i] == '-')
                    continue;
                if (Char.IsDigit(str[i]) == false)
                    return false;
            }
            return true;
        }


        /// <summary>
        /// Returns 0 for null, non-digit text, or a value Convert.ToUInt64 rejects, such as "-5" or
        /// a digit run too long for UInt64.
        /// </summary>
        public static UInt64 ConvertToInt64(string val)
        {
            if (val == null || IsDigit(val) == false)
                return 0;

            UInt64 res = 0;
            try
            {
                if (val.Length > 0)
                    res = Convert.ToUInt64(val); // "0" is considered as 0
            }
            catch (Exception) { } // catch too big values
            return res;
        }

        /// <summary>
        /// Increments the trailing digit run after trimming trailing white space, keeping the
        /// prefix and zero-padding to at least the old digit count. Example: AB0099 gives AB0100,
        /// and AB9999 gives AB10000. Null, empty or a string with no trailing digits gives an empty
        /// string.
        /// </summary>
        public static string GetNextSerialString(string str)
        {
            str = str == null ? null : str.TrimEnd();
            if (str == null || str.Length == 0)
                return "";
            int idx = str.Length - 1;
            for (; idx >= 0 && Char.IsDigit(str[idx]); idx--) ;
            idx++;
            int length = str.Length - idx;
            if (length == 0)
                return "";

            UInt64 num = ConvertToInt64(str.Substring(idx)) + 1;
            string sap = "";
            if (idx > 0)
                sap = str.Substring(0, idx);
            sap += num.ToString("D" + length.ToString());
            return sap;
        }


        /// <summary>
        /// Mirror of GetNextSerialString that subtracts one, e.g. A010 gives A009.
        /// </summary>
        public static string GetPriviousSerialString(string str)
        {
            str = str == null ? null : str.TrimEnd();
            if (str == null || str.Length == 0)
                return "";
            int idx = str.Length - 1;
            for (; idx >= 0 && Char.IsDigit(str[idx]); idx--) ;
            idx++;
            int length = str.Length - idx;
            if (length == 0)
                return "";

            UInt64 num = ConvertToInt64(str.Substring(idx)) - 1;
            string sap = "";
            if (idx > 0)
                sap = str.Substring(0, idx);
            sap += num.ToString("D" + length.ToString());
            return sap;
        }
        #endregion


        #region ISerializable Members
        /// <summary>
        /// Writes Length, FirstKey, LastKey and Count; the constructor below reads them back in the
        /// same order.
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext ctxt)
        {
            SerializationWriter writer = SerializationWriter.GetWriter();
            writer.Write(Length);
            writer.Write(FirstKey);
            writer.Write(LastKey);
            writer.Write(Count);
            writer.AddToInfo(info);
        }

        public SerialKey(SerializationInfo info, StreamingContext ctxt)
        {
            SerializationReader reader = SerializationReader.GetReader(info);
            Length = reader.ReadInt32();
            FirstKey = reader.ReadString();
            LastKey = reader.ReadString();
            Count = reader.ReadInt32();
        }
        #endregion
    }

    [Serializable]
    [DebuggerDisplay("Flag={_FlagOptions}")]
    public class SerialKeyContainer : IDCacheObject , ISerializable
    {
        /// <summary>
        /// Number of runs, not of single keys.
        /// </summary>
        public int Count
        {
            get
            {
                return SerialKeyList.Count;
            }
        }

        public List<SerialKey> SerialKeyList { get; set; }
        public SerialKey CurrentKey { get; set; }
        public bool IsReady { get; set; }
        /// <summary>
        /// Shared by AddSerialKey and RemoveKey so they do not overlap.
        /// </summary>
        private object LockCtrl=new object();

        public SerialKeyContainer()
        {
            SerialKeyList = new List<SerialKey>();
        }

        /// <summary>
        /// Restores the order that every BinarySearch here relies on.
        /// </summary>
        public void Sort()
        {
            SerialKeyList.Sort(new SortComparer());
        }

        /// <summary>
        /// Appends runs in arrival order without sorting, so keys must come ascending or Sort must
        /// run before searching. A key of the same length equal to CurrentKey.NextKey extends that
        /// run; anything else starts a new one.
        /// </summary>
        public void BuildContainer(string newKey, int id)
        {
            if (CurrentKey == null || CurrentKey.Length != newKey.Length || CurrentKey.NextKey != newKey)
            {
                CurrentKey = new SerialKey(newKey);
                SerialKeyList.Add(CurrentKey);
            }
            else
            {
                ++CurrentKey.Count;
                CurrentKey.LastKey = newKey;
            }
        }

        public class SortComparer : IComparer<SerialKey>
        {
            public int Compare(SerialKey objA, SerialKey objB)
            {
                if (objA.Length != objB.Length)
                    return objA.Length - objB.Length;
                return string.CompareOrdinal(objA.FirstKey, objB.FirstKey);
            }
        }


        /// <summary>
        /// Finds the run holding the key, then moves its first or last key inward or splits it.
        /// Returns false when no run holds the key.
        /// </summary>
        public bool RemoveKey(string key)
        {
            lock (LockCtrl)
            {
                SerialKey cur = new SerialKey(key);
                int idx = SerialKeyList.BinarySearch(cur, new SearchComparerExactMatch());
                if (idx < 0)
                    return false;
                cur = SerialKeyList[idx];
                if (cur.FirstKey == key)
                {
                    cur.FirstKey = SerialKey.GetNextSerialString(key);
                    --cur.Count;
                    return true;
                }
                else if (cur.LastKey == key)
                {
                    cur.LastKey = SerialKey.GetPriviousSerialString(key);
                    --cur.Count;
                }
                else
                {
                    // Split: the new run starts after key and keeps the old LastKey, the old run
                    // is cut to end before key, and the new run gets the remaining count. Example:
                    // A01–A05 (5) less A03 gives A01–A02 (2) and A04–A05 with 5-2-1=2. Inserting
                    // at idx+1 keeps the list sorted.
                    int count = cur.Count;
                    CurrentKey = new SerialKey(SerialKey.GetNextSerialString(key));
                    CurrentKey.LastKey = cur.LastKey;
                    cur.SetNewLastKey(key);
                    CurrentKey.Count = count - cur.Count - 1;
                    SerialKeyList.Insert(idx + 1, CurrentKey);
                }
            }
            return true;
        }

        /// <summary>
        /// Matches by range with SearchComparerPartialMatch and returns the run or null; it takes
        /// no lock.
        /// </summary>
        public SerialKey FindSerialKey(string key)
        {
            SerialKey cur = new SerialKey(key);
            int idx = SerialKeyList.BinarySearch(cur, new SearchComparerPartialMatch());
            if (idx < 0)
                return null;
            cur = SerialKeyList[idx];
            return cur;
        }

        /// <summary>
        /// Appends newKey to a run ending just before it, merging with the next run when they
        /// touch. Otherwise it rejects a key already held, prepends it to a run starting right
        /// after it, or adds a new run and re-sorts. Exceptions are swallowed.
        /// </summary>
        public bool AddSerialKey(string newKey)
        {
            lock (LockCtrl)
            {
                try
                {
                    SerialKey cur = new SerialKey(newKey);
                    int idx = SerialKeyList.BinarySearch(cur, new SearchComparerMatchNext());
                    if (idx >= 0)
                    {
                        cur = SerialKeyList[idx];
                        cur.Count++;
                        cur.LastKey = newKey;
                        // combine if necessary
                        if (idx < SerialKeyList.Count - 1)
                        {
                            string nextCode = SerialKey.GetNextSerialString(newKey);
                            SerialKey next = SerialKeyList[idx + 1];
                            // Only the next list entry is checked: A01–A03 takes A04 while the
                            // next run starts at A05, so it becomes A01–A07 and that entry is
                            // removed.
                            if (nextCode == next.FirstKey)
                            {
                                cur.LastKey = next.LastKey;
                                cur.Count += next.Count;
                                SerialKeyList.RemoveAt(idx + 1);
                            }
                        }
                        return true;
                    }
                    // look for existing serial key
                    idx = SerialKeyList.BinarySearch(cur, new SearchComparerExactMatch());
                    if (idx >= 0)
                        return false;

                    // find next available key and decrease by one
                    SerialKey replace = new SerialKey(SerialKey.GetNextSerialString(newKey));
                    // Looks for a run holding the key after newKey; if one is found, newKey
                    // becomes its first key.
                    idx = SerialKeyList.BinarySearch(replace, new SearchComparerExactMatch());
                    if (idx < 0)
                    {
                        CurrentKey = new SerialKey(newKey);
                        SerialKeyList.Add(CurrentKey);
                        Sort();
                        return true;
                    }
                    replace = SerialKeyList[idx];
                    replace.FirstKey = newKey;
                    replace.Count++;
                }
                catch (Exception)
                {
                }
                return false;
            }
        }

        /// <summary>
        /// Adds strStartCode, then each following key up to and including strEndCode by CompareTo,
        /// at most 100 more. Example: B001 to B003 adds B001, B002, B003. AddSerialKey results are
        /// ignored.
        /// </summary>
        public void SetHoldingBarcodeSerialKey(string strStartCode, string strEndCode)
        {
            AddSerialKey(strStartCode);
            if (String.IsNullOrEmpty(strEndCode) == false)
            {
                string tmp = SerialKey.GetNextSerialString(strStartCode);
                for (int i = 0; tmp.CompareTo(strEndCode) <= 0 && i < 100; tmp = SerialKey.GetNextSerialString(tmp))
                {
                    ++i;
                    AddSerialKey(tmp);
                }
            }
        }

        /// <summary>
        /// Each step is skipped when its code is empty.
        /// </summary>
        public void UpdateHoldingBarcodeSerialKey(string strOldCode, string strNewCode)
        {
            if (String.IsNullOrEmpty(strOldCode) == false)
                RemoveKey(strOldCode);

            if (String.IsNullOrEmpty(strNewCode) == false)
                AddSerialKey(strNewCode);
        }

        #region ISerializable Members

        /// <summary>
        /// Writes IsReady, the run count and each run as an object. The constructor below reads the
        /// same sequence and casts each object to SerialKey; CurrentKey is not written and is reset
        /// to an empty run.
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext ctxt)
        {
            SerializationWriter writer = SerializationWriter.GetWriter();
            writer.Write(IsReady);
            writer.Write(SerialKeyList.Count);
            foreach (SerialKey val in SerialKeyList)
                writer.WriteObject(val);

            writer.AddToInfo(info);
        }

        public SerialKeyContainer(SerializationInfo info, StreamingContext ctxt)
        {
            SerializationReader reader = SerializationReader.GetReader(info);
            CurrentKey = new SerialKey("");
            SerialKeyList = new List<SerialKey>();
            IsReady = reader.ReadBoolean();

            int count = reader.ReadInt32();
            if (count < 0)
                return;

            for (int i = 0; i < count; ++i)
            {
                SerialKey key = (SerialKey)reader.ReadObject();
                SerialKeyList.Add(key);
            }
        }
        #endregion

        /// <summary>
        /// List.BinarySearch passes the list element as objA, so 0 means the probe's first key
        /// equals that run's NextKey, i.e. the run the probe would extend.
        /// </summary>
        public class SearchComparerMatchNext : IComparer<SerialKey>
        {
            public int Compare(SerialKey objA, SerialKey objB)
            {
                if (objA.Length != objB.Length)
                    return objA.Length - objB.Length;
                int _result = string.CompareOrdinal(objA.FirstKey, objB.FirstKey);
                if (_result <= 0)
                    _result = string.CompareOrdinal(objA.NextKey, objB.FirstKey);
                return _result;
            }
        }

        public class SearchComparerExactMatch : IComparer<SerialKey>
        {
            public int Compare(SerialKey objA, SerialKey objB)
            {
                if (objA.Length != objB.Length)
                    return objA.Length - objB.Length;
                int _result = string.CompareOrdinal(objA.FirstKey, objB.FirstKey);
                // 0 when the probe's first key lies within the element's range, e.g. element
                // A01–A05 and probe A03.
                if (_result <= 0 && string.CompareOrdinal(objA.LastKey, objB.FirstKey) >= 0)
                    return 0;
                return _result;
            }
        }

        public class SearchComparerPartialMatch : IComparer<SerialKey>
        {
            public int Compare(SerialKey objA, SerialKey objB)
            {
                // Orders by length only when the element has shorter keys than the probe; a longer
                // element goes on to the key comparison.
                if (objA.Length < objB.Length)
                    return objA.Length - objB.Length;

                int _result = string.CompareOrdinal(objA.FirstKey, objB.FirstKey);
                if (_result <= 0 && string.CompareOrdinal(objA.LastKey, objB.FirstKey) >= 0)
                    return 0;
                return _result;
            }
        }

    }
}
