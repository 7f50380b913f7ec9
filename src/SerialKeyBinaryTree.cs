/*
 * Keeps sets of string serial keys as runs of consecutive keys. Each run is a SerialKeyObject<T>
 * node in a binary tree, and the run's ID list holds the T value of every key in it. Nodes are
 * ordered by key length, then ordinally by first key. Lookups pass one of three nested comparers
 * to Find, which match a run by exact first key, by the key just after its last key, or by a range
 * that contains the probe. AddSerialKey extends, merges or creates runs, RemoveKey shrinks or
 * splits them, and the run set is written and rebuilt through the custom serialization writer and
 * reader.
 */
using System.Runtime.Serialization;
using System.Collections.Generic;
using System;
using System.Diagnostics;


namespace MelraBex
{
    [Serializable]
    [DebuggerDisplay("Count={Count}, BuiltTime={BuiltTime}")]
    public class SerialKeyBinaryTree<T> : BinaryTree<SerialKeyObject<T>>, ISerializable
    {
        /// <summary>
        /// Run most recently opened by BuildContainer, AddSerialKey or a split in RemoveKey;
        /// BuildContainer extends it when the next key follows on.
        /// </summary>
        public SerialKeyObject<T> CurrentKey { get; set; }
        public DateTime BuiltTime { get; set; }
        public string BuildInfo { get; set; }
        public bool IsReady { get; set; }
        /// <summary>
        /// Shared by AddSerialKey and RemoveKey so they do not overlap; the lookup and build
        /// methods here do not take it.
        /// </summary>
        private object LockCtrl=new object();

        public SerialKeyBinaryTree()
        {
            // Starts from an empty run, so a first key of non-zero length differs in Length and
            // opens a new node.
            CurrentKey = new SerialKeyObject<T>("");
        }

        #region Build Container
        /// <summary>
        /// Loads keys without searching and without the lock. A key of the same length that equals
        /// CurrentKey.NextKey joins that run; anything else opens a new node. Example: A01, A02,
        /// A04 give runs A01–A02 and A04, so keys should arrive in ascending order.
        /// </summary>
        public void BuildContainer(string newKey, T id)
        {
            if (CurrentKey == null || CurrentKey.Length != newKey.Length || CurrentKey.NextKey != newKey)
            {
                CurrentKey = new SerialKeyObject<T>(newKey, id);
                AddNode(CurrentKey);
            }
            else
                CurrentKey.SetLastKey(newKey, id);
        }

        /// <summary>
        /// Returns true when the key joins a run or opens a node. It returns false for a key
        /// already held, a key not after the matched run's last key, or a swallowed exception.
        /// </summary>
        public bool AddSerialKey(string newKey, T id)
        {
            lock (LockCtrl)
            {
                try
                {
                    SerialKeyObject<T> cur = new SerialKeyObject<T>(newKey, id);
                    // First looks for a run whose NextKey equals newKey, so the key can be
                    // appended to its end.
                    SerialKeyObject<T> idx = Find(cur, new SerialKeyBinaryTree<T>.SearchComparerMatchNext());
                    if (idx != null)
                    {
                        // failed if it isn't sequential
                        if (string.CompareOrdinal(newKey, idx.LastKey) <= 0)
                            return false;

                        idx.SetLastKey(newKey, id);
                        // check if combining with its adjacent key is necessary
                        SerialKeyObject<T> next = new SerialKeyObject<T>(idx.NextKey, id);
                        // After extending, a run starting exactly at the new NextKey is adjacent;
                        // SortComparer matches it by length and first key. Example: A01–A03 takes
                        // A04 while A05–A07 exists, so the two combine into A01–A07 and the second
                        // node is removed.
                        next = Find(next, new SerialKeyBinaryTree<T>.SortComparer());
                        if (next == null)
                            return true;

                        idx.Combine(next);
                        RemoveNode(next);
                        return true;
                    }
                    
                    // No run ends just before newKey; a run whose range already holds it means a
                    // duplicate.
                    idx = Find(cur, new SerialKeyBinaryTree<T>.SearchComparerContainMatch());
                    if (idx != null)
                        return false;

                    // find next available key and decrease by one
                    SerialKeyObject<T> replace = new SerialKeyObject<T>(SerialKeyObject<T>.GetNextSerialString(newKey));
                    // A run holding the key after newKey can take newKey as its new first key;
                    // with none, newKey starts a one-key node.
                    replace = Find(replace, new SerialKeyBinaryTree<T>.SearchComparerContainMatch());
                    if (replace == null)
                    {
                        CurrentKey = new SerialKeyObject<T>(newKey, id);
                        AddNode(CurrentKey);
                        return true;
                    }
                    replace.SetFirstKey(newKey, id);
                }
                catch (Exception)
                {
                }
                return false;
            }
        }
        #endregion

        #region RemoveKey
        /// <summary>
        /// Finds the run holding the key, then drops a one-key run, trims the matching end, or
        /// splits the run around the key. Returns false only when no run holds the key.
        /// </summary>
        public bool RemoveKey(string key)
        {
            lock (LockCtrl)
            {
                SerialKeyObject<T> cur = new SerialKeyObject<T>(key);
                SerialKeyObject<T> idx = Find(cur, new SerialKeyBinaryTree<T>.SearchComparerContainMatch());
                if (idx == null)
                    return false;

                if (idx.Count < 2)
                {
                    RemoveNode(idx);
                    return true;
                }
                else if (idx.FirstKey == key)
                {
                    idx.RemoveFirstKey();
                    return true;
                }
                else if (idx.LastKey == key)
                    idx.RemoveLastKey();
                else
                {
                    // Key inside the run: a copy of idx starting at the key after the removed one
                    // becomes CurrentKey, and idx is truncated at the key. Example: removing A03
                    // from A01–A05 yields a new node starting at A04.
                    CurrentKey = new SerialKeyObject<T>("");
                    CurrentKey.Copy(idx, SerialKeyObject<T>.GetNextSerialString(key));
                    idx.Truncate(key);
                    AddNode(CurrentKey); // re-sort
                }
                return true;
            }
        }


        /// <summary>
        /// Adds one key per ID, starting at strStartCode and stepping to the next serial each time,
        /// so the number of keys comes from IdList. Results of AddSerialKey are ignored, and an
        /// empty IdList removes strStartCode instead.
        /// </summary>
        public void SetSerialKey(string strStartCode, string strEndCode, List<T> IdList)
        {
            if (IdList.Count == 0)
            {
                RemoveKey(strStartCode);
                return;
            }

            string strCurCode = strStartCode;
            AddSerialKey(strCurCode, IdList[0]);
            for (int i = 1; i < IdList.Count; i++)
            {
                strCurCode = SerialKeyObject<T>.GetNextSerialString(strCurCode);
                AddSerialKey(strCurCode, IdList[i]);
            }
        }

        /// <summary>
        /// Moves the T value from strOldCode to strNewCode and returns it. Equal codes do nothing
        /// and return default(T); an empty old code adds the new key with default(T); an empty new
        /// code only removes the old key.
        /// </summary>
        public T UpdateSerialKey(string strOldCode, string strNewCode)
        {
            if (strOldCode == strNewCode)
                return default(T);

            T id = default(T);
            if (String.IsNullOrEmpty(strOldCode) == false)
            {
                id = FindSerialKeyObject(strOldCode);
                RemoveKey(strOldCode);
            }

            if (String.IsNullOrEmpty(strNewCode) == false)
                AddSerialKey(strNewCode, id);
            return id;
        }

        /// <summary>
        /// An empty key yields Default(), which is the first run or an empty one. Otherwise it
        /// yields the run whose range holds the key, or null.
        /// </summary>
        public SerialKeyObject<T> FindSerialKey(string key)
        {
            if (String.IsNullOrEmpty(key))
                return Default();

            SerialKeyObject<T> cur = new SerialKeyObject<T>(key);
            cur = Find(cur, new SerialKeyBinaryTree<T>.SearchComparerContainMatch());
            if (cur == null)
                return null;
            return cur;
        }

        public T FindSerialKeyObject(string strKey)
        {
            SerialKeyObject<T> keyObj = FindSerialKey(strKey);
            if (keyObj == null)
                return default(T);
            // Asks the matched run for the value stored for this exact key.
            return keyObj.GetSerialKeyObject(strKey);
        }

        #region ISerializable Members

        /// <summary>
        /// Writes BuiltTime, the node count, then for each run its Length, FirstKey, LastKey, ID
        /// count and each ID. The constructor below reads the same order and loops the written
        /// count, so that count must match the enumerated runs.
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext ctxt)
        {
            SerializationWriter writer = SerializationWriter.GetWriter();
            writer.Write(BuiltTime);
            writer.Write(Count);
            foreach (SerialKeyObject<T> val in Enumerator())
            {
                writer.Write(val.Length);
                writer.Write(val.FirstKey);
                writer.Write(val.LastKey);
                writer.Write(val.IDList.Count);
                foreach (T d in val.IDList)
                    writer.WriteObject(d);
            }

            writer.AddToInfo(info);
        }

        /// <summary>
        /// Rebuilds the runs in stored order and passes them to BuildTree. A negative run count or
        /// ID count stops reading, and BuildTree is then never called.
        /// </summary>
        public SerialKeyBinaryTree(SerializationInfo info, StreamingContext ctxt)
        {
            SerializationReader reader = SerializationReader.GetReader(info);
            CurrentKey = new SerialKeyObject<T>("");
            BuiltTime = reader.ReadDateTime();

            int count = reader.ReadInt32();
            if (count < 0)
                return;

            List<SerialKeyObject<T>> keyList = new List<SerialKeyObject<T>>();
            for (int i = 0; i < count; ++i)
            {
                int nLength = reader.ReadInt32();
                string firstKey = reader.ReadString();
                string LastKey = reader.ReadString();
                int nCount = reader.ReadInt32();
                SerialKeyObject<T> node = new SerialKeyObject<T>(firstKey, LastKey, nLength, nCount);
                keyList.Add(node);
                if (nCount < 0)
                    return;
                for (int j = 0; j < nCount; ++j)
                {
                    T key = (T)reader.ReadObject();
                    node.IDList.Add(key);
                }
            }

            BuildTree(keyList);
        }
        #endregion

        /// <summary>
        /// Returns a key that no run holds: the key itself if free, otherwise the key after its
        /// run, e.g. A03 within A01–A05 gives A06. An empty key uses the root run's NextKey, or an
        /// empty string for an empty tree.
        /// </summary>
        public string FindAvailiableSerialKey(string key)
        {
            if (String.IsNullOrEmpty(key))
                return Root == null ? "" : Root.Data.NextKey;
            SerialKeyObject<T> curKey = new SerialKeyObject<T>(key);
            curKey = Find(curKey, new SerialKeyBinaryTree<T>.SearchComparerContainMatch());
            if (curKey == null)
                return key;
            return curKey.NextKey;
        }

        public SerialKeyObject<T> Default()
        {
            if (Root == null)
                return new SerialKeyObject<T>("");
            return GetFirst();
        }

        /// <summary>
        /// Returns the run holding the key, else the run FindCloserNode yields. Failing that, it
        /// returns the last run when the key sorts ordinally after its last key, otherwise the
        /// first run. An empty tree gives an empty run.
        /// </summary>
        public SerialKeyObject<T> FindClosestSerialKey(string key)
        {
            if (String.IsNullOrEmpty(key))
                return Default();

            SerialKeyObject<T> curKey = new SerialKeyObject<T>(key);
            SerialKeyObject<T> found = Find(curKey, new SerialKeyBinaryTree<T>.SearchComparerContainMatch());
            if (found != null)
                return found;
            TreeNode closerNode = FindCloserNode(curKey);
            if (closerNode != null)
                return closerNode.Data;
            if (Root == null)
                return new SerialKeyObject<T>("");
            curKey = GetLast(); // return the last one
            if (string.CompareOrdinal(key, curKey.LastKey) > 0) // compare string only (not including the count!)
                return curKey;
            return Default();
        }
        #endregion

        /// <summary>
        /// Sums each run's Count, giving the number of single keys rather than the number of nodes.
        /// </summary>
        public int GetTotalKeyCount()
        {
            var n = 0;
            foreach (SerialKeyObject<T> key in Enumerator())
            {
                n += key.Count;
            }
            return n;
        }

        /// <summary>
        /// Lists free keys in the gaps between runs in tree order, at most six per gap followed by
        /// "...", and ends with the key after the last run. Once more than 1000 entries exist,
        /// later runs only update the last key and a "...", " .", "..." marker is added. An
        /// exception ends the walk and returns what was gathered.
        /// </summary>
        public List<string> GetKeyInterstice()
        {
            List<string> keys = new List<string>();
            try
            {
                string strLastCode = null;
                int len = 0;
                foreach (SerialKeyObject<T> keyObj in Enumerator())
                {
                    if (keys.Count > 1000)
                    {
                        strLastCode = keyObj.LastKey;
                        len = -1;
                        continue;
                    }

                    if (strLastCode == null)
                    {
                        strLastCode = keyObj.LastKey;
                        continue;
                    }

                    string strCurCode = SerialKeyObject<T>.GetNextSerialString(strLastCode);
                    len = 0;
                    // Adjacent runs add nothing, since the successor of the previous last key is
                    // already the current first key. Example: A01–A03 then A07 adds A04, A05, A06.
                    while (keyObj.FirstKey != strCurCode)
                    {
                        keys.Add(strCurCode);
                        if (++len > 5)
                        {
                            keys.Add("...");
                            break;
                        }
                        strCurCode = SerialKeyObject<T>.GetNextSerialString(strCurCode);
                    }
                    strLastCode = keyObj.LastKey;
                }

                if (len == -1)
                {
                    keys.Add("...");
                    keys.Add(" .");
                    keys.Add("...");
                }
                // With an empty tree strLastCode stays null and this adds an empty string.
                keys.Add(SerialKeyObject<T>.GetNextSerialString(strLastCode));
            }
            catch (Exception)
            {
                // ignore it;
            }
            return keys;
        }

        public class SortComparer : IComparer<SerialKeyObject<T>>
        {
            public int Compare(SerialKeyObject<T> objA, SerialKeyObject<T> objB)
            {
                // Shorter keys sort first, so A9 orders before A10; equal lengths compare
                // ordinally by first key.
                if (objA.Length != objB.Length)
                    return objA.Length - objB.Length;
                return string.CompareOrdinal(objA.FirstKey, objB.FirstKey);
            }
        }

        public class SearchComparerMatchNext : IComparer<SerialKeyObject<T>>
        {
            public int Compare(SerialKeyObject<T> objA, SerialKeyObject<T> objB)
            {
                // length shouldn't be difficult
                if (objA.Length != objB.Length)
                    return objA.Length - objB.Length;
                // Returns 0 when objB.FirstKey is exactly objA.NextKey. Example: A01–A03 against
                // A04 compares A01 with A04 (negative), then A04 with A04, giving 0.
                int result = string.CompareOrdinal(objA.FirstKey, objB.FirstKey);
                if (result <= 0)
                    result = string.CompareOrdinal(objA.NextKey, objB.FirstKey);
                return result;
            }
        }

        public class SearchComparerContainMatch : IComparer<SerialKeyObject<T>>
        {
            public int Compare(SerialKeyObject<T> objA, SerialKeyObject<T> objB)
            {
                // length shouldn't be difficult
                if (objA.Length != objB.Length)
                    return objA.Length - objB.Length;
                // Returns 0 when objB.FirstKey lies within objA's range, e.g. A01–A05 against A03.
                // Otherwise the sign tells whether objA lies after or before that key.
                int result = string.CompareOrdinal(objA.FirstKey, objB.FirstKey);
                if (result <= 0)
                {
                    result = string.CompareOrdinal(objA.LastKey, objB.FirstKey);
                    if (result >= 0)
                        return 0;
                }
                return result;
            }
        }
    }
}
