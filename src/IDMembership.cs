/*
 * Keeps in-memory lookup caches: a list of system-ID records loaded from the LibraryProfile table,
 * and a tree of integer sets in which each container ID owns a list of member IDs. Membership
 * containers are filled with AddIDCache and can then be queried by container or by member,
 * expanded recursively into leaf IDs, combined with set operators, and saved to or restored from a
 * binary cache file. Their custom serialization writes a flat sequence of ints, and the matching
 * constructor reads it back in the same order. Restoring passes through a binder that limits which
 * types may be created. The generic variants repeat the same logic and add two per-set caches that
 * the container's serialization does not write.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.IO;
using System.Diagnostics;

namespace MelraBex
{
    /// <summary>
    /// 系統識別碼的快取集合.
    /// </summary>
    [DebuggerDisplay("Count={Count}")]
    [Serializable]
    public class SystemIDContainer
    {
        /// <summary>
        /// SystemID的集合, 每筆都是一個 string + int 的集合.
        /// </summary>
        public SerialObjectList<SystemIDCache> Container { get; set; }
        
        /// <summary>
        /// 記住總共加了幾筆.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public int Count
        {
            get
            {
                return Container.Count;
            }
        }

        public SystemIDContainer()
        {
            Container = new SerialObjectList<SystemIDCache>();
        }

        /// <summary>
        /// Sorts the entries in place using the ordering SerialObjectList applies to SystemIDCache.
        /// </summary>
        public void SortContainer()
        {
            Container.Sort();
        }

        public SystemIDCache this[string strID]
        {
            get
            {
                // The probe carries only the key, and DirectSearch looks for a stored entry that
                // matches it. The key is used exactly as given, while BuildContainer stores its
                // keys upper-cased.
                SystemIDCache bThis = new SystemIDCache();
                bThis.RecordKey = strID;
                int index = Container.DirectSearch(bThis);
                // On a miss the probe itself is returned, so callers get an object rather than
                // null. Its RecordKey is the requested key and its other fields keep their
                // defaults. It is not added to Container, so repeated misses produce separate
                // objects.
                if (index < 0)
                {
                    return bThis;
                }
                else
                {
                    return (SystemIDCache)Container[index];
                }
            }
        }

        public void AddByOrder(SystemIDCache item)
        {
            Container.AddByOrder(item);
        }

        /// <summary>
        /// Unlike AddByOrder, this passes false to SerialObjectList.AddInOrder and returns the
        /// SystemIDCache that call gives back.
        /// </summary>
        public SystemIDCache AddInOrder(SystemIDCache item)
        {
            return Container.AddInOrder(item, false);
        }

        public string GetGlobalSystemIDDebugInfo()
        {
             
            // Produces an HTML table with a header row and then one row per entry, in the order
            // the entries are stored, showing RecordKey, RecordID and Status.
            System.Text.StringBuilder sbResult = new System.Text.StringBuilder();
            sbResult.Append("<table border=1 bordercolor=\"#CDCDCD\" cellspacing=\"0\" cellpadding=\"2\">");
            sbResult.Append("<tr>");
            sbResult.Append("<th>");
            sbResult.Append("RecordKey");
            sbResult.Append("</th>");
            sbResult.Append("<th>");
            sbResult.Append("RecordID");
            sbResult.Append("</th>");
            sbResult.Append("<th>");
            sbResult.Append("Status");
            sbResult.Append("</th>");
            sbResult.Append("</tr>");
            foreach (SystemIDCache resultt in Container.ObjList)
            {
                sbResult.Append("<tr>");
                sbResult.Append("<td>");
                sbResult.Append(resultt.RecordKey);
                sbResult.Append("</td>");
                sbResult.Append("<td>");
                sbResult.Append(resultt.RecordID);
                sbResult.Append("</td>");
                sbResult.Append("<td>");
                sbResult.Append(resultt.Status);
                sbResult.Append("</td>");
                sbResult.Append("</tr>");
            }
            sbResult.Append("</table><br>");
            return sbResult.ToString();
        }

        public void BuildContainer()
        {
            try
            {
                // Rows are collected into a fresh list, and Container is replaced only after the
                // reader reaches EOF. If the query or a read throws, the exception is swallowed
                // and the previous contents stay in place.
                SerialObjectList<SystemIDCache> tempObjectList = new SerialObjectList<SystemIDCache>();

                using (BzObject bs = new BzObject())
                {
                    // WITH(NOLOCK) reads the table without taking shared locks, so rows changed by
                    // concurrent writers may be read.
                    System.Text.StringBuilder sbSQL = new System.Text.StringBuilder("SELECT systemid, RecordID, Status, RecordType" + 
                        " FROM LibraryProfile WITH(NOLOCK) ORDER BY systemid");
                    bs.OpenQuery(sbSQL.ToString(), 0);

                    // MoveNext at the bottom of the loop is what advances toward EOF; without it
                    // the same row would be read forever.
                    while (!bs.EOF)
                    {
                        SystemIDCache item = new SystemIDCache();
                        // Keys are upper-cased while loading, so any entry stored here has an
                        // upper-case RecordKey whatever the column holds.
                        item.RecordKey = bs.ValueString("systemid").ToUpper(); // 全部轉成大寫
                        item.RecordID = bs.ValueInt("RecordID");
                        item.Status = bs.ValueInt("Status");
                        item.RecordType = bs.ValueInt("RecordType");
                        tempObjectList.AddByOrder(item);
                        bs.MoveNext();
                    }
                }

                // The swap is a single reference assignment, so readers see either the old list or
                // the complete new one.
                Container = tempObjectList;
            }
            catch (System.Exception)
            {
            }
        }
    }
    
    /// <summary>
    /// 構成每筆成員員關係.
    /// </summary>
    [DebuggerDisplay("Containerid={Containerid}, Count={objIDList.Count}")]
    [Serializable]
    public class IDMembership : IComparable<IDMembership>
    {
        /// <summary>
        /// Starts with an empty member list and a Containerid of 0 until the caller sets it.
        /// </summary>
        public IDMembership()
        {
            objIDList = new SerialObjectList<int> ();
        }

        /// <summary>
        /// /// 由集合清單直接建立.
        /// </summary>
        /// <param name="list"></param>
        public IDMembership(List<int> list)
        {
            // A null or empty list gives an empty member set instead of an exception. Otherwise
            // each id is passed to AddByOrder one at a time.
            if (list == null || list.Count == 0)
            {
                objIDList = new SerialObjectList<int>();
                return;
            }
            else
            {
                objIDList = new SerialObjectList<int>();
                foreach (int id in list)
                {
                    objIDList.AddByOrder(id);
                }
            }
        }

        /// <summary>
        /// 集合的編號 ID.
        /// </summary>
        public int Containerid { get; set; }

        /// <summary>
        /// 集合內的物件清單
        /// </summary>
        public SerialObjectList<int> objIDList { get; set; }

        /// <summary>
        /// 聯集的總數.
        /// </summary>
        public int Count
        {
            get
            {
                return objIDList.Count;
            }
        }


        /// <summary>
        /// 轉換成 List<int>.
        /// </summary>
        public static explicit operator List<int>(IDMembership rhs)
        {
            // Hands out the SerialObjectList's ObjList for callers that need a plain List<int>,
            // such as GetMemberList.
            return rhs.objIDList.ObjList;
        }

        /// <summary>
        /// 是否單筆存在?
        /// </summary>
        public bool IsExists(int ObjectId)
        {
            return objIDList.IsExists(ObjectId);
        }

        public int CompareTo(IDMembership obj)
        {
            // Orders sets only by Containerid and ignores their members; for example, 3 compared
            // with 7 returns -4. This is why probes that carry nothing but a Containerid, as built
            // in RetrieveObject and AddIDCache, compare equal to the stored set with that id.
            return (this.Containerid - obj.Containerid);
        }

        public void DeleteMapping(int ObjectId)
        {
            objIDList.Remove(ObjectId);
        }

        public void UpdateMapping(int ObjectId)
        {
            // Passes false to AddInOrder, the same call SystemIDContainer.AddInOrder makes for its
            // entries.
            objIDList.AddInOrder(ObjectId, false);
        }

        /// <summary>
        /// 將兩個資料進行 AND 集合運算.
        /// </summary>
        public static IDMembership operator & (IDMembership aList, IDMembership bList)
        {
            // Every operator gives the result the Containerid of its left operand, so a & b and b
            // & a can differ in Containerid even when their members agree. The member list comes
            // from SerialObjectList's operator of the same symbol.
            IDMembership rhs = new IDMembership();
            rhs.Containerid = aList.Containerid;
            rhs.objIDList = aList.objIDList & bList.objIDList;
            return rhs;
        }

        /// <summary>
        /// 將兩個資料進行 XOR 集合運算.
        /// </summary>
        public static IDMembership operator ^ (IDMembership aList, IDMembership bList)
        {
            IDMembership rhs = new IDMembership();
            rhs.Containerid = aList.Containerid;
            rhs.objIDList = aList.objIDList ^ bList.objIDList;
            return rhs;
        }

        /// <summary>
        /// 將兩個資料進行 OR 聯集運算.
        /// </summary>
        public static IDMembership operator | (IDMembership aList, IDMembership bList)
        {
            IDMembership rhs = new IDMembership();
            rhs.Containerid = aList.Containerid;
            rhs.objIDList = aList.objIDList | bList.objIDList;
            return rhs;
        }
    }

    /// <summary>
    /// 目前為集合樹.
    /// IDMembershipContainer 存著這份關係資料與統計資料.
    /// 由於 m * n 的矩陣儲存目前以位元儲存之外的方案, 要最有效率儲存與轉換, 目前只能用寫入、讀取址檔解決.
    /// </summary>
    [DebuggerDisplay("Count={Count}, IsReady={IsReady}")]
    [Serializable]
    public class IDMembershipContainer : ISerializable
    {
        public IDMembershipContainer()
        { 
            // Starts empty. The sets are added through AddIDCache or the deserializing
            // constructor.
            objList = new SerialObjectList<IDMembership> ();
        }

        public SerialObjectList<IDMembership> objList { get; set; }

        /// <summary>
        /// 是否已經建好了?
        /// </summary>
        public bool IsReady { get; set; }

        /// <summary>
        /// 總共有幾個分類 ID
        /// </summary>
        public int Count
        {
            get
            {
                return objList.Count;
            }
        }

        /// <summary>
        /// 尋找物件的父親 list.
        /// </summary>
        public IDMembership RetrieveObject(int Containerid)
        {
            // Uses a probe that holds only the Containerid, which is all CompareTo looks at.
            // Callers in this class treat a null result as "no such container".
            IDMembership rhs = new IDMembership(); 
            rhs.Containerid = Containerid;
            return objList.RetrieveObject (rhs);
        }

        /// <summary>
        /// 獲取目前這個集合的清單.
        /// </summary>
        public List<int> GetMemberList(int Containerid)
        {
            // A missing container gives a new empty list rather than null, so callers can iterate
            // the result directly.
            IDMembership oReturn = RetrieveObject(Containerid);
            if (oReturn != null)
            {
                return (List<int>)oReturn.objIDList;
            }

            return new List<int>();
        }

        /// <summary>
        /// 獲取每個物件的隸屬集合 ID.
        /// </summary>
        public List<int> GetMembership(int id)
        {
            // Scans every set and tests each one for the id, so the cost grows with the number of
            // containers. Matches appear in the order objList holds them. If an exception occurs,
            // it is swallowed and the ids gathered so far are returned.
            List<int> tempList = new List<int>();
            try
            {
                for (int i = 0; i < objList.ObjList.Count; i++)
                {
                    IDMembership oMembers = objList.ObjList[i];
                    if (oMembers.IsExists(id))
                    {
                        tempList.Add(oMembers.Containerid);
                    }
                }
            }
            catch (Exception)
            {
            }

            return tempList;
        }

        /// <summary>
        /// 取得集合的成員物件.
        /// IDMembership 同時支援 operator &, operator ^, operator |, 也有支援 CompareTo().
        /// </summary>
        public IDMembership GetUnionMembers(int id)
        {
            // Returns only the container's direct members with no recursive expansion, or null
            // when the container is unknown.
            return RetrieveObject(id);
        }

        /// <summary>
        /// / 將所有一定會被涵蓋的集合都寫進一個list.
        /// </summary>
        public IDMembership GetUnionAllMembers(int id)
        {
            // Expands recursively and sorts the result. For example, if set 1 holds {2, 5}, set 2
            // holds {3, 4} and 5 is not a container, then id 1 yields [3, 4, 5]. An id that is not
            // a container yields just itself.
            List<int> menmbelist = new List<int>();
            BuildUnionAllMembers(menmbelist, id);
            menmbelist.Sort();
            return new IDMembership(menmbelist);
        }

        /// <summary>
        /// 遞迴方求每個物件所屬的所有集合. 
        /// 這個集合表示有關連, 但是一定不會是所有的 Member, Member 仍可能不在這個集合內。
        /// </summary>
        private void BuildUnionAllMembers(List<int> list, int id)
        {
            try
            {
                // An id that has no set of its own is a leaf and goes into the list. An id that
                // does own a set is replaced by the expansion of each of its members, so
                // intermediate container ids never appear in the result.
                IDMembership oMembers = RetrieveObject(id);
                if (oMembers == null)
                {
                    list.Add(id);
                }
                else
                {
                    foreach (int memberid in oMembers.objIDList)
                    {
                        // A leaf reached by more than one path is added once per path before the
                        // caller sorts the list. Any exception ends the walk quietly and leaves a
                        // partial list.
                        BuildUnionAllMembers(list, memberid);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        #region ISerializable 成員

        /// <summary>
        /// 最快速寫入快取的機制。但是對 xml 可讀性較低.
        /// </summary>
        public void GetObjectData(SerializationInfo info,
                           StreamingContext ctxt)
        {

            // Wire layout: the set count, then for each set its Containerid, its member count and
            // its member ids. For example, set 10 holding {1, 2} and an empty set 20 produce 2,
            // 10, 2, 1, 2, 20, 0.
            SerializationWriter writer;
            writer = SerializationWriter.GetWriter();
            writer.Write(objList.Count);
            
            for (int i = 0; i < objList.Count; i++)
            {
                IDMembership tempObj = objList[i];
                writer.Write(tempObj.Containerid);
                writer.Write(tempObj.Count);
                for (int j = 0; j < tempObj.objIDList.Count; j++)
                {
                    writer.Write(tempObj.objIDList[j]);
                }
            }

            // Stores the written buffer in info. The reading constructor below must consume the
            // values in exactly this order.
            writer.AddToInfo(info);

        }

        /// <summary>
        /// 最快速讀入的協助建構函數.
        /// </summary>
        public IDMembershipContainer(SerializationInfo info, StreamingContext ctxt)
        {
            SerializationReader reader = SerializationReader.GetReader(info);
            int i = reader.ReadInt32();
            // A negative count stops reading immediately and returns before objList is assigned.
            if (i < 0)
            {
                return;
            }

            objList = new SerialObjectList<IDMembership> ();
            for (int k = 0; k < i; k++)
            {
                IDMembership tempObj = new IDMembership();
                // Containerid is read and set before the set is passed to AddByOrder, because
                // CompareTo, the only ordering this type defines, reads it. Members are added
                // afterwards through the same reference.
                tempObj.Containerid = reader.ReadInt32();
                objList.AddByOrder(tempObj);
                int subCount = reader.ReadInt32();
                // A member count of zero reads no ids, which matches the writer emitting nothing
                // after a zero count.
                if (subCount > 0)
                {
                    for (int j = 0; j < subCount; j++)
                    {
                        int id = reader.ReadInt32();
                        tempObj.objIDList.AddByOrder(id);
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// 新增集合關係到快取. 製作快取時的程式.
        /// </summary>
        public void AddIDCache(int Containerid, int ObjectId)
        {
            //位階為 1 的集合, 整理集合關係
            IDMembership oContainer = new IDMembership();
            // The probe doubles as the new set when the container is missing, so the same object
            // is both looked up and inserted.
            oContainer.Containerid = Containerid;
            IDMembership rhs = objList.RetrieveObject(oContainer);
            if (rhs == null)
            {
                //母集合不存在, 自動新增.
                objList.AddByOrder(oContainer);
                rhs = oContainer;
            }
            // The member goes through AddByOrder whether its set was just created or already
            // existed. Calling this for each pair from scratch rebuilds the whole tree.
            rhs.objIDList.AddByOrder(ObjectId);
        }

        /// <summary>
        /// 從檔案中還原集合交叉快取表.
        /// </summary>
        public static IDMembershipContainer RestoreCacheFromFile(string CacheFile)
        {
            try
            {

                //以 binary 從快取檔中還原.
                System.IO.MemoryStream memoryStream;
                // Reads the whole file into memory before deserializing. Any failure, such as a
                // missing file, a read error or a rejected type, falls through to the catch and
                // produces null.
                using (System.IO.FileStream fs = System.IO.File.OpenRead(CacheFile))
                using (memoryStream = new System.IO.MemoryStream())
                {
                    // SetLength sizes the stream so that GetBuffer exposes at least fs.Length
                    // bytes, letting the file be read straight into the stream's backing array.
                    memoryStream.SetLength(fs.Length);
                    int len = (int)fs.Length;
                    fs.Read(memoryStream.GetBuffer(), 0, len);
                    memoryStream.Flush();
                    fs.Close();
                    System.Runtime.Serialization.Formatters.Binary.BinaryFormatter bFormatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
                    // The binder limits the types the formatter may create while reading the file.
                    bFormatter.Binder = new CacheSerializationBinder();
                    // Deserialization reads from the start of the bytes that were just loaded.
                    memoryStream.Position = 0;

                    IDMembershipContainer result = (IDMembershipContainer)bFormatter.Deserialize(memoryStream);
                    return result;
                }
            }
            catch (System.Exception)
            {
            }
            
            return null;
        }

        /// <summary>
        /// 備份快取檔.
        /// </summary>
        public bool BackupCache(string CacheFile)
        {
            //以 binary 備份集合交叉表到快取檔.
            try
            {

                // Serializes into memory first, so the target file is created, truncating any
                // existing one, only after serialization has succeeded.
                using (System.IO.MemoryStream memoryStream = new System.IO.MemoryStream())
                {
                    System.Runtime.Serialization.Formatters.Binary.BinaryFormatter bFormatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
                    bFormatter.Serialize(memoryStream, this);

                    using (System.IO.BinaryWriter bw = new System.IO.BinaryWriter(new System.IO.FileStream(CacheFile, System.IO.FileMode.Create, System.IO.FileAccess.Write)))
                    {
                        // GetBuffer can be longer than the data it holds, so only Length bytes are
                        // written.
                        bw.Write(memoryStream.GetBuffer(), 0, (int)memoryStream.Length);
                        bw.Flush();
                        bw.Close();
                    }
                }
                // True means the bytes were written. Any exception from serializing or file access
                // results in false instead.
                return true;
            }
            catch (System.Exception)
            {
            }

            return false;
        }
    }

    /// <summary>
    /// 構成每筆成員員關係.
    /// </summary>
    [DebuggerDisplay("Containerid={Containerid}, Count={objIDList.Count}")]
    [Serializable]
    public class IDMembership<T> : IComparable<IDMembership<T>>
    {
        /// <summary>
        /// Behaves like IDMembership but adds CacheSaveList and CacheTreeList. T is used only as
        /// the element type of CacheSaveList.
        /// </summary>
        public IDMembership()
        {
            objIDList = new SerialObjectList<int>();
        }

        /// <summary>
        /// /// 由集合清單直接建立.
        /// </summary>
        /// <param name="list"></param>
        public IDMembership(List<int> list)
        {
            // A null or empty list gives an empty member set. Otherwise each id is passed to
            // AddByOrder one at a time, and neither cache is set.
            if (list == null || list.Count == 0)
            {
                objIDList = new SerialObjectList<int>();
                return;
            }
            else
            {
                objIDList = new SerialObjectList<int>();
                foreach (int id in list)
                {
                    objIDList.AddByOrder(id);
                }
            }
        }


        /// <summary>
        /// 儲存目前這個 IDMembership<T> 的結果清單.
        /// </summary>
        public List<T> CacheSaveList { get; set; }



        /// <summary>
        /// 儲存目前這個 IDMembership<T> 的結果清單.
        /// </summary>
        public UnionStatisticsTree CacheTreeList { get; set; }



        /// <summary>
        /// 集合的編號 ID.
        /// </summary>
        public int Containerid { get; set; }

        /// <summary>
        /// 集合內的物件清單
        /// </summary>
        public SerialObjectList<int> objIDList { get; set; }

        /// <summary>
        /// 聯集的總數.
        /// </summary>
        public int Count
        {
            get
            {
                return objIDList.Count;
            }
        }


        /// <summary>
        /// 轉換成 List<int>.
        /// </summary>
        public static explicit operator List<int>(IDMembership<T> rhs)
        {
            return rhs.objIDList.ObjList;
        }

        /// <summary>
        /// 是否單筆存在?
        /// </summary>
        public bool IsExists(int ObjectId)
        {
            return objIDList.IsExists(ObjectId);
        }

        public int CompareTo(IDMembership<T> obj)
        {
            // Compares Containerid alone, by difference, so lookup probes that carry no caches
            // still match stored sets.
            return (this.Containerid - obj.Containerid);
        }

        public void DeleteMapping(int ObjectId)
        {
            objIDList.Remove(ObjectId);
        }

        public void UpdateMapping(int ObjectId)
        {
            objIDList.AddInOrder(ObjectId, false);
        }

        /// <summary>
        /// 將兩個資料進行 AND 集合運算.
        /// </summary>
        public static IDMembership<T> operator &(IDMembership<T> aList, IDMembership<T> bList)
        {
            // Each operator's result takes its Containerid from the left operand and carries
            // neither CacheSaveList nor CacheTreeList from either side.
            IDMembership<T> rhs = new IDMembership<T>();
            rhs.Containerid = aList.Containerid;
            rhs.objIDList = aList.objIDList & bList.objIDList;
            return rhs;
        }

        /// <summary>
        /// 將兩個資料進行 XOR 集合運算.
        /// </summary>
        public static IDMembership<T> operator ^(IDMembership<T> aList, IDMembership<T> bList)
        {
            IDMembership<T> rhs = new IDMembership<T>();
            rhs.Containerid = aList.Containerid;
            rhs.objIDList = aList.objIDList ^ bList.objIDList;
            return rhs;
        }

        /// <summary>
        /// 將兩個資料進行 OR 聯集運算.
        /// </summary>
        public static IDMembership<T> operator |(IDMembership<T> aList, IDMembership<T> bList)
        {
            IDMembership<T> rhs = new IDMembership<T>();
            rhs.Containerid = aList.Containerid;
            rhs.objIDList = aList.objIDList | bList.objIDList;
            return rhs;
        }
    }

    /// <summary>
    /// 目前為集合樹.
    /// IDMembershipContainer<T> 存著這份關係資料與統計資料.
    /// </summary>
    [DebuggerDisplay("Count={Count}, IsReady={IsReady}")]
    [Serializable]
    public class IDMembershipContainer<T> : ISerializable
    {
        public IDMembershipContainer()
        {
            // Starts empty. The sets come from AddIDCache or the deserializing constructor.
            objList = new SerialObjectList<IDMembership<T>>();
        }

        public SerialObjectList<IDMembership<T>> objList { get; set; }

        /// <summary>
        /// 是否已經建好了?
        /// </summary>
        public bool IsReady { get; set; }

        /// <summary>
        /// 總共有幾個分類 ID
        /// </summary>
        public int Count
        {
            get
            {
                return objList.Count;
            }
        }

        /// <summary>
        /// 尋找物件的父親 list.
        /// </summary>
        public IDMembership<T> RetrieveObject(int Containerid)
        {
            // Probes by Containerid alone. Callers here treat null as "no such container".
            IDMembership<T> rhs = new IDMembership<T>();
            rhs.Containerid = Containerid;
            return objList.RetrieveObject(rhs);
        }

        /// <summary>
        /// 獲取目前這個集合的清單.
        /// </summary>
        public List<int> GetMemberList(int Containerid)
        {
            // Returns a new empty list when the container is unknown.
            IDMembership<T> oReturn = RetrieveObject(Containerid);
            if (oReturn != null)
            {
                return (List<int>)oReturn.objIDList;
            }

            return new List<int>();
        }

        /// <summary>
        /// 獲取每個物件的隸屬集合 ID.
        /// </summary>
        public List<int> GetMembership(int id)
        {
            // Tests every set in turn and collects the ids of those containing the id. An
            // exception returns whatever was gathered so far.
            List<int> tempList = new List<int>();
            try
            {
                for (int i = 0; i < objList.ObjList.Count; i++)
                {
                    IDMembership<T> oMembers = objList.ObjList[i];
                    if (oMembers.IsExists(id))
                    {
                        tempList.Add(oMembers.Containerid);
                    }
                }
            }
            catch (Exception)
            {
            }

            return tempList;
        }

        /// <summary>
        /// / 將所有一定會被涵蓋的集合都寫進一個list.
        /// </summary>
        public IDMembership<T> GetUnionAllMembers(int id)
        {
            // Leaf ids reachable from id are collected recursively and then sorted. An id that
            // owns no set yields just itself.
            List<int> menmbelist = new List<int>();
            BuildUnionAllMembers(menmbelist, id);
            menmbelist.Sort();
            return new IDMembership<T>(menmbelist);
        }

        /// <summary>
        /// / 遞迴方求每個物件所屬的所有集合. 
        /// 這個集合表示有關連, 但是一定不會是所有的 Member, Member 仍可能不在這個集合內。
        /// </summary>
        private void BuildUnionAllMembers(List<int> list, int id)
        {
            try
            {
                // Non-container ids are leaves and are added. Container ids are expanded member by
                // member, and a leaf reached through several paths is added once per path.
                IDMembership<T> oMembers = RetrieveObject(id);
                if (oMembers == null)
                {
                    list.Add(id);
                }
                else
                {
                    foreach (int memberid in oMembers.objIDList)
                    {
                        BuildUnionAllMembers(list, memberid);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        #region ISerializable 成員

        /// <summary>
        /// 最快速寫入快取的機制。但是對 xml 可讀性較低.
        /// </summary>
        public void GetObjectData(SerializationInfo info,
                           StreamingContext ctxt)
        {

            // Writes the same int layout as IDMembershipContainer. CacheSaveList and CacheTreeList
            // are not part of it, so a restored container has neither cache set.
            SerializationWriter writer;
            writer = SerializationWriter.GetWriter();
            writer.Write(objList.Count);

            for (int i = 0; i < objList.Count; i++)
            {
                IDMembership<T> tempObj = objList[i];
                writer.Write(tempObj.Containerid);
                writer.Write(tempObj.Count);
                for (int j = 0; j < tempObj.objIDList.Count; j++)
                {
                    writer.Write(tempObj.objIDList[j]);
                }
            }

            writer.AddToInfo(info);

        }

        /// <summary>
        /// 最快速讀入的協助建構函數.
        /// </summary>
        public IDMembershipContainer(SerializationInfo info, StreamingContext ctxt)
        {
            SerializationReader reader = SerializationReader.GetReader(info);
            // A negative count returns before objList is assigned.
            int i = reader.ReadInt32();
            if (i < 0)
            {
                return;
            }

            objList = new SerialObjectList<IDMembership<T>>();
            for (int k = 0; k < i; k++)
            {
                IDMembership<T> tempObj = new IDMembership<T> ();
                // Containerid must be set before AddByOrder, because CompareTo reads it.
                tempObj.Containerid = reader.ReadInt32();
                objList.AddByOrder(tempObj);
                // A count of zero or less reads no member ids.
                int subCount = reader.ReadInt32();
                if (subCount > 0)
                {
                    for (int j = 0; j < subCount; j++)
                    {
                        int id = reader.ReadInt32();
                        tempObj.objIDList.AddByOrder(id);
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// / 新增集合關係到快取.
        /// </summary>
        public void AddIDCache(int Containerid, int ObjectId)
        {
            //位階為 1 的集合, 整理集合關係
            IDMembership<T> oContainer = new IDMembership<T>();
            // When the container is missing, the probe itself is inserted as the new set before
            // the member is added.
            oContainer.Containerid = Containerid;
            IDMembership<T> rhs = objList.RetrieveObject(oContainer);
            if (rhs == null)
            {
                //母集合不存在, 自動新增.
                objList.AddByOrder (oContainer);
                rhs = oContainer;
            }
            rhs.objIDList.AddByOrder(ObjectId);
        }

        /// <summary>
        /// 從檔案中還原集合交叉快取表.
        /// </summary>
        public static IDMembershipContainer<T> RestoreCacheFromFile(string CacheFile)
        {
            try
            {
                
                //以 binary 從快取檔中還原.
                System.IO.MemoryStream memoryStream;
                // Loads the whole file into memory and deserializes it through the restricting
                // binder. Any failure produces null.
                using (System.IO.FileStream fs = System.IO.File.OpenRead(CacheFile))
                using (memoryStream = new System.IO.MemoryStream())
                {
                    memoryStream.SetLength(fs.Length);
                    int len = (int)fs.Length;
                    fs.Read(memoryStream.GetBuffer(), 0, len);
                    memoryStream.Flush();
                    fs.Close();
                    System.Runtime.Serialization.Formatters.Binary.BinaryFormatter bFormatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
                    // Deserialization reads from the start of the loaded bytes.
                    bFormatter.Binder = new CacheSerializationBinder();
                    memoryStream.Position = 0;

                    IDMembershipContainer<T> result = (IDMembershipContainer<T>)bFormatter.Deserialize(memoryStream);
                    return result;
                }
            }
            catch (System.Exception)
            {
            }
            
            return null;
        }

        /// <summary>
        /// 備份快取檔.
        /// </summary>
        public bool BackupCache(string CacheFile)
        {
            //以 binary 備份集合交叉表到快取檔.
            try
            {

                // The data is serialized into memory before the target file is created with
                // FileMode.Create, which truncates any existing file.
                using (System.IO.MemoryStream memoryStream = new System.IO.MemoryStream())
                {
                    System.Runtime.Serialization.Formatters.Binary.BinaryFormatter bFormatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
                    bFormatter.Serialize(memoryStream, this);

                    System.IO.BinaryWriter bw = new System.IO.BinaryWriter(new System.IO.FileStream(CacheFile, System.IO.FileMode.Create, System.IO.FileAccess.Write));
                    // Only Length bytes of the backing buffer are written.
                    bw.Write(memoryStream.GetBuffer(), 0, (int)memoryStream.Length);
                    bw.Flush();
                    bw.Close();
                }
                // Any exception results in false instead.
                return true;
            }
            catch (System.Exception)
            {
            }

            return false;
        }
    }

    /// <summary>
    /// 限制快取檔還原時只能載入本組件的型別與基本型別.
    /// </summary>
    internal sealed class CacheSerializationBinder : SerializationBinder
    {
        public override Type BindToType(string assemblyName, string typeName)
        {
            // Passing false makes GetType return null for an unresolvable name instead of
            // throwing, so unknown and disallowed types share the rejection below.
            Type type = Type.GetType(typeName + ", " + assemblyName, false);
            if (type != null && IsAllowed(type))
            {
                return type;
            }
            // Throwing aborts the whole Deserialize call. RestoreCacheFromFile catches the
            // exception and returns null.
            throw new SerializationException("Unexpected type in cache file: " + typeName);
        }

        private static bool IsAllowed(Type type)
        {
            // Strips every array layer, so int[][] is checked as int.
            while (type.IsArray)
            {
                type = type.GetElementType();
            }
            // Primitives, string, DateTime and decimal pass whatever assembly they come from.
            if (type.IsPrimitive || type == typeof(string) || type == typeof(DateTime) || type == typeof(decimal))
            {
                return true;
            }
            // Any other type is allowed only if it is defined in the same assembly as this binder.
            return type.Assembly == typeof(CacheSerializationBinder).Assembly;
        }
    }
}
