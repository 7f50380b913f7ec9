/*
 * Holds cache records and the containers around them. ContainerCacheBase wraps a FormDataList of
 * named fields, filled from the current row of a BzObject query or copied from an object's
 * properties by reflection, and forwards nearly every read, write and arithmetic call to that
 * list. ContainerCacheList collects such records: it fills them from a query, pages them through
 * AddItem using Offset and Maximum, sorts them by field name, position, date or integer value, and
 * filters them by an SQLQueryTerm. IDDictionaryCacheContainer keys items by RecordID in a locked
 * SortedDictionary, and HistoryQueue keeps a bounded queue of recent requests that it renders as
 * an HTML table. The serializable types write and read their state through SerializationWriter and
 * SerializationReader in a fixed field order, so each GetObjectData and its deserializing
 * constructor must change together.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Diagnostics;


namespace MelraBex
{
    /// <summary>
    /// Plain status record of flags, timestamps, schedule hours and counters that callers set and
    /// read directly; the only behavior it adds is a debug view of itself.
    /// </summary>
    [Serializable]
    [DebuggerDisplay("Enable={IsEnable},Ready={IsReady},Count={Count},BuiltTime={BuiltTime}")]
    public class CacheStatue
    {
        public string RunningProcedures { get; set; }
        public int Count { get; set; }
        public bool IsEnable { get; set; }
        public bool StopProcess { get; set; }
        public bool IsReady { get; set; }
        public bool IsBackupBusy { get; set; }
        public bool IsIndexBackupBusy { get; set; }
        public bool IsBuildBusy { get; set; }
        
        public DateTime BuiltTime { get; set; }
        public int BuildCounter { get; set; }
        public int SerializeCounter { get; set; }
        public DateTime LastRebuildCache { get; set;}
        public DateTime DailyMaintenance { get; set; }
        public DateTime LastDailyPrepare { get; set; }
        public int DailyCacheRebuildHour { get; set; }
        public int DailyMaintenancHour  { get; set; }
        public int MaxRunningThread { get; set; }
        public bool ShowCacheRestoreInfo { get; set; }
      
        public bool RequestLogs { get; set; }
        public bool bDebugMode { get; set; }
        public int TestFlag { get; set; }
        public bool bDisableNewFunction { get; set; }
        public int LoadCacheFromDatabaseCount { get; set; }
        public int CacheRequestCount { get; set; }
        public int ErrorCounter { get; set; }
        public int AccessErrorCounter { get; set; }
        public int UpadteErrorCounter { get; set; }
        public int  InternalErrorCounter { get; set; }
        public int UpdateCounter { get; set; }
        public int LocalReadUserProfileInfoDetail { get; set; }
        public bool BackupCacheAndIndex { get; set; }

        /// <summary>
        /// Produces a dump of every property by passing this object to Utils.GetObjectDebugInfo
        /// with a second argument of 0.
        /// </summary>
        public string GetCacheStatueView()
        {
           return Utils.GetObjectDebugInfo(this, 0);
        }

    }

    /// <summary>
    /// Log entry for one cache update. It implements IProcesseRequest, but its ProcessRequest body
    /// is empty, so it only carries the item details and the two timing values.
    /// </summary>
    [DebuggerDisplay("Job={m_Type}, GroupID={m_GroupID}")]
    public class CacheUpdateLogs : IProcesseRequest<CacheUpdateLogs>
    {
        public DateTime CreateTime  { get; set; }
        public int  TimeSpan { get; set; }
        public int ProcessTime { get; set; }
        public int ItemKey  { get; set; }
        public int ItemID   { get; set; }
        public string  ItemValue { get; set; }
        public string  UpdateType { get; set; }
        public string  Remark { get; set; }
        public string  Description { get; set; }
        public string Source { get; set; }
        public int LibraryID { get; set;}

        /// <summary>
        /// Stores the processing time exactly as the caller passes it; no unit is imposed here.
        /// </summary>
        public void SetProcessCompleted(int processtime)
        {
            ProcessTime = processtime;
        }

        /// <summary>
        /// Measures elapsed local time since CreateTime, so CreateTime must be set first. For
        /// example, a CreateTime 2.5 seconds ago gives 2500, and the int cast drops any fractional
        /// milliseconds.
        /// </summary>
        public void SetRequestCompleted()
        {
            TimeSpan = (int)(DateTime.Now - CreateTime).TotalMilliseconds;
        }

        /// <summary>
        /// Has no body, so a worker thread that processes this object does no work.
        /// </summary>
        public void ProcessRequest(WorkThreadInfo objThread)
        {            
        }
    }

    /// <summary>
    /// Notification that carries a server name, an update type and its arguments; it inherits
    /// request handling from ProcesseRequest and adds only these three strings.
    /// </summary>
    [Serializable]
    [DebuggerDisplay("UpdateType={UpdateType}, Args={Args}")]
    public class DBUpdateNotifyInfo : ProcesseRequest, IProcesseRequest<DBUpdateNotifyInfo>
    {
        public string ServerName { get; set; }  
        public string UpdateType { get; set; }
        public string Args { get; set; }

        /// <summary>
        /// Leaves all three strings null.
        /// </summary>
        public DBUpdateNotifyInfo()
        {
        }

        public DBUpdateNotifyInfo(string servername, string type, string args)
        {
            ServerName = servername;
            UpdateType = type;
            Args = args;
        }

    }

    /// <summary>
    /// One cached record, made of the RecordID inherited from IDCacheObject and a FormDataList of
    /// named fields. Almost every member forwards to objFormDataList without a null check, so the
    /// list must be set before they are called; only Count and GetDBObjectFromCache test it for
    /// null.
    /// </summary>
    [Serializable]
    [DebuggerDisplay("RecordID={RecordID}}")]
    public class ContainerCacheBase : IDCacheObject , IFormDataReader, System.Runtime.Serialization.ISerializable
    {
        public FormDataList objFormDataList { get; set; }

        /// <summary>
        /// Both constructors increment the serial counter and the finalizer increments the remove
        /// counter, so their difference estimates how many instances have not yet been finalized.
        /// </summary>
        static int ContainerCacheSerialID = 0;
        static int ContainerCacheRemoveCount = 0;
        /// <summary>
        /// Runs on the finalizer thread when the garbage collector reclaims an instance, which is
        /// why the increment is interlocked.
        /// </summary>
        ~ContainerCacheBase()
        {
            System.Threading.Interlocked.Increment(ref ContainerCacheRemoveCount);
        }
        /// <summary>
        /// Created minus finalized; for example, 120 constructed and 100 finalized gives 20.
        /// </summary>
        public static int LiveObjectCountBase
        {
            get
            {
                return ContainerCacheSerialID - ContainerCacheRemoveCount;
            }
        }

        /// <summary>
        /// Formats the two counters and their difference, so the example above yields "120-100=20".
        /// </summary>
        public static string CacheMemeryLeakCheckBase
        {
            get
            {
                return string.Format("{0}-{1}={2}", ContainerCacheSerialID, ContainerCacheRemoveCount, LiveObjectCountBase);
            }
        }

        public List<FormData> GetFormDataList()
        {
           
            return objFormDataList.GetFormDataList();
        }

        public SyncFormData GetSyncFormData()
        {
            return objFormDataList.GetSyncFormData();
        }


        /// <summary>
        /// Builds an HTML fragment: a line-break tag and the RecordID, followed by the field list's
        /// own debug output.
        /// </summary>
        public override string GetObjectDebugInfo()
        {
            StringBuilder sbProfile = new StringBuilder();

            sbProfile.AppendFormat("<br>ContainerCacheBase RecordID:&nbsp; {0}", RecordID);
            sbProfile.Append(objFormDataList.GetObjectDebugInfo());
            
            return sbProfile.ToString();
        }

        /// <summary>
        /// Counts the instance for the live-object check and starts with an empty field list, so
        /// the forwarding members work at once.
        /// </summary>
        public ContainerCacheBase()
        {
            System.Threading.Interlocked.Increment(ref ContainerCacheSerialID);
            objFormDataList = new FormDataList();
        }

        /// <summary>
        /// Factory for one record built from the current row of bzObject; FillCacheList calls it
        /// once per row.
        /// </summary>
        public static ContainerCacheBase GetContainerCacheBase(BzObject bzObject)
        {
            ContainerCacheBase newCacheItem = new ContainerCacheBase();
            newCacheItem.SetCacheData(bzObject);
            return newCacheItem;
        }

        /// <summary>
        /// Appends the fields of another FormDataList to this record's list through AppendArray;
        /// the parameter is a field list, not a BzObject.
        /// </summary>
        public void UpdateCacheData(FormDataList bzObject)
        {
            objFormDataList.AppendArray(bzObject);
        }
    
        /// <summary>
        /// Loads the reader's current row. It turns off m_VerifyItemExist before reading RecordID
        /// by name, falls back to the reader's own RecordID when the row value reads as 0, and
        /// leaves RecordID unchanged when neither is positive.
        /// </summary>
        public virtual void SetCacheData(BzObject sqlreader)
        {
            sqlreader.m_VerifyItemExist = false;
            int theRecordID = sqlreader.ValueInt("RecordID");
            // Example: a RecordID column that gives 0 with a reader RecordID of 57 yields 57; if
            // both are 0, the record keeps its previous RecordID.
            if(theRecordID == 0 && sqlreader.RecordID > 0)
            { // Case like object such as WorkLibrary does not store recordid
                theRecordID = sqlreader.RecordID;
            }
            if (theRecordID > 0)
            {
                RecordID = theRecordID;
            }    
            // A new list replaces the old one rather than clearing it, so any other reference to
            // the previous list keeps its old contents.
            objFormDataList = new FormDataList();
            sqlreader.LoadRecord(objFormDataList); 
        }

        /// <summary>
        /// Writes RecordID, then the field list; the deserializing constructor reads them back in
        /// this same order.
        /// </summary>
        public virtual void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext ctxt)
        {
            SerializationWriter theWriter = SerializationWriter.GetWriter();
            theWriter.Write(RecordID);
            theWriter.WriteObject(objFormDataList);
            theWriter.AddToInfo(info);
        }

        /// <summary>
        /// Counts the instance just as the normal constructor does, so the live-object difference
        /// stays balanced when the finalizer later runs on a deserialized copy.
        /// </summary>
        public ContainerCacheBase(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext ctxt)
        {
            System.Threading.Interlocked.Increment(ref ContainerCacheSerialID);
            SerializationReader theReader = SerializationReader.GetReader(info);
            RecordID = theReader.ReadInt32();
            objFormDataList = (FormDataList)theReader.ReadObject();
        }

        /// <summary>
        /// Copies every public property of type T from source into the field list by name through
        /// reflection. It uses the static type T rather than the runtime type, so properties
        /// declared only on a subclass are skipped. Any exception ends the copy and returns false,
        /// while the fields added before the failure stay in place.
        /// </summary>
        public bool SetDataObject<T>(T source)
        {
          try
            {
                Type type = typeof(T);
                foreach(System.Reflection.PropertyInfo pp in type.GetProperties())
                {
                    object val = null;
                    val = pp.GetValue(source, null);
                    FormData NewData = FormDataList.CreateItem(pp.Name, val);
                    AddItem(NewData); 
                    // The compare ignores case, so recordId or RECORDID also set RecordID on both
                    // this record and its list, converted through NewData.ToInteger.
                    if (string.Compare(pp.Name, "recordid",true) == 0 )
                    {
                        RecordID = NewData.ToInteger;
                        objFormDataList.RecordID = RecordID;
                    }
                }
                return true;
            }
            catch (System.Exception)
            {
            }
            return false;
        }
        public string ItemDateTimeString(string name)
        {
            return objFormDataList.ItemDateTimeString(name);
        }


        public string ValueString(string name)
        {
            return objFormDataList.ValueString(name);
        }

        public string ItemString(string name)
        {
            return objFormDataList.ItemString(name);
        }

        public string ItemDateString(string name)
        {
            return objFormDataList.ItemDateString(name);
        }



        /// <summary>
        /// ToUpper uses the current culture, so the result can differ by locale, for example for
        /// the Turkish dotted i.
        /// </summary>
        public string ValueStringUpCase(string name)
        {
            return ValueString(name).ToUpper();
        }
        public bool ValueBool(string name)
        {
            return objFormDataList.ValueBool(name);
        }
        public int ValueInt(string name)
        {
            return objFormDataList.ValueInt(name);
        }
        public DateTime ValueDateTime(string name)
        {
            return objFormDataList.ValueDateTime(name);
        }
        public string ItemMoneyString(string name)
        {
            return objFormDataList.ItemMoneyString(name);
        }


        public double ValueFloat(string name)
        {
            return objFormDataList.ValueFloat(name);
        }
        public decimal ValueDecimal(string name)
        {
            return objFormDataList.ValueDecimal(name);
        }
        public long ValueLong(string name)
        {
            return objFormDataList.ValueLong(name);
        }
        public UInt64 ValueUInt64(string name)
        {
            return objFormDataList.ValueUInt64(name);
        }
        public double ValueMoney(string name)
        {
            return objFormDataList.ValueMoney(name);
        }
        public bool BitValue(string name)
        {
            return objFormDataList.BitValue(name);
        }
        public byte[] ValueByteArray(string name)
        {
            return objFormDataList.ValueByteArray(name);
        }
        public object GetObjectByIndex(int idx)
        {
            return objFormDataList.GetObjectByIndex(idx);
        }

        /// <summary>
        /// Passes the named field and the predicate to the list, which decides the result when the
        /// field is missing.
        /// </summary>
        public bool CheckData(string name, System.Predicate<FormData> callback)
        {
            return objFormDataList.CheckData(name, callback);
        }

        /// <summary>
        /// The three ItemAddValue overloads only choose which numeric type is passed on; unlike
        /// AddValue, they return nothing.
        /// </summary>
        public void ItemAddValue(string name, int Value)
        {
            objFormDataList.ItemAddValue(name, Value);
        }

        public void ItemAddValue(string name, double Value)
        {
            objFormDataList.ItemAddValue(name, Value);
        }

        public void ItemAddValue(string name, long Value)
        {
            objFormDataList.ItemAddValue(name, Value);
        }

        public object GetObject(string name)
        {
            return objFormDataList.GetObject(name);
        }

        /// <summary>
        /// Positional access used by the index-based comparers and by ProcessSearchFilter; the
        /// index follows the field list's order.
        /// </summary>
        public FormData this[int index]
        {
            get
            {
                return objFormDataList[index];
            }
        }

        /// <summary>
        /// Name-based access; the setter replaces the named entry in the field list.
        /// </summary>
        public FormData this[string name]
        {
            get
            {
                return objFormDataList[name];
            }
            set
            {
                objFormDataList[name] = value;
            }
        }

        public string GetItemAttributrValue(string name, string key)
        {
            return objFormDataList.GetItemAttributrValue(name, key);
        }

        public void Disable(string name)
        {
            objFormDataList.Disable(name);
        }

        public void Enable(string name)
        {
            objFormDataList.Enable(name);
        }

        public void Truncate(string name, int len)
        {
            objFormDataList.Truncate(name, len);
        }


        /// <summary>
        /// Each AddItem overload forwards to the matching FormDataList overload. The compile-time
        /// type of the value picks the overload, so a value typed as object comes here even when it
        /// holds an int or a DateTime.
        /// </summary>
        public void AddItem(string theKey, object temobj)
        {
            objFormDataList.AddItem(theKey, temobj);
        }
        public void AddItem(FormData val)
        {
            objFormDataList.AddItem(val);
        }

        public void AddItem(string name, DateTime val)
        {
            objFormDataList.AddItem(name, val);
        }
        public void AddDateTimeItem(string name, DateTime val)
        {
            objFormDataList.AddDateTimeItem(name, val);
        }
        public void AddExpression(string name, string val)
        {
            objFormDataList.AddExpression(name, val);
        }

        public void AddItem(string name, int val)
        {
            objFormDataList.AddItem(name, val);
        }

        public void AddItem(string name, bool val)
        {
            objFormDataList.AddItem(name, val);
        }

        public void AddItem(string name, double val)
        {
            objFormDataList.AddItem(name, val);
        }
        public void AddItem(string name, long val)
        {
            objFormDataList.AddItem(name, val);

        }

        public void AddItem(string name, string val)
        {
            objFormDataList.AddItem(name, val);
        }


        public void DelItem(string name)
        {
            objFormDataList.DelItem(name);
        }

        public string Display(string name)
        {
            return objFormDataList.Display(name);
        }

        public bool ItemExist(string name)
        {
            return objFormDataList.ItemExist(name);
        }

        public bool ItemExistButEmpty(string name)
        {
            return objFormDataList.ItemExistButEmpty(name);
        }

        /// <summary>
        /// Virtual so derived records can reset extra state; this version resets only the field
        /// list and leaves RecordID as it was.
        /// </summary>
        public virtual void Reset()
        {
            objFormDataList.Reset();
            
        }
        public void Clear()
        {
            objFormDataList.Clear();
        }

        /// <summary>
        /// Returns 0 for a null list, because objFormDataList has a public setter and may have been
        /// set to null.
        /// </summary>
        public int Count
        {
            get
            {
                if (objFormDataList == null)
                {
                    return 0;
                }
                return objFormDataList.Count;

            }
        }


        /// <summary>
        /// Returns whatever the field list's AddValue gives back; the argument type chooses between
        /// the int and double overloads.
        /// </summary>
        public int AddValue(string name, int Value)
        {
            return objFormDataList.AddValue(name, Value);
        }
        public int SubtractValue(string name, int Value)
        {
            return objFormDataList.SubtractValue(name, Value);
        }

        public double AddValue(string name, double Value)
        {
            return objFormDataList.AddValue(name, Value);
        }

        public double SubtractValue(string name, double Value)
        {
            return objFormDataList.SubtractValue(name, Value);
        }


        /// <summary>
        /// Copies the cached fields back into bzObject; when the list is null, bzObject is reset
        /// instead of updated.
        /// </summary>
        public void GetDBObjectFromCache(BzObject bzObject)
        {
            if (objFormDataList == null)
            {
                bzObject.Reset();
                return;
            }
            bzObject.UpdateFormDataList(objFormDataList);
        }
    }

    /// <summary>
    /// List of cached records that also carries paging state and a total-match count for a query
    /// result, plus comparers that sort by a field's name, position, date or integer value.
    /// </summary>
    [Serializable]
    public class ContainerCacheList : List<ContainerCacheBase>,System.Runtime.Serialization.ISerializable
    {
        /// <summary>
        /// Ascending ordinal comparison of the named field's string value. Ordinal means no culture
        /// rules apply, so "B" sorts before "a" and "10" before "9".
        /// </summary>
        public class ListSortCompare : IComparer<ContainerCacheBase>
        {
            public string SortName;
            public ListSortCompare(string name)
            {
                SortName = name;
            }

            public int Compare(ContainerCacheBase objA, ContainerCacheBase objB)
            {
                string value1 = objA.ValueString(SortName);
                string value2 = objB.ValueString(SortName);
                return string.CompareOrdinal(value1, value2);
            }
        }

        /// <summary>
        /// Swaps the two operands instead of negating the result, which gives descending order.
        /// </summary>
        public class ListSortCompareDesc : IComparer<ContainerCacheBase>
        {
            public string SortName;
            public ListSortCompareDesc(string name)
            {
                SortName = name;
            }

            public int Compare(ContainerCacheBase objA, ContainerCacheBase objB)
            {
                string value2 = objA.ValueString(SortName);
                string value1 = objB.ValueString(SortName);
                return string.CompareOrdinal(value1, value2);
            }
        }


        /// <summary>
        /// Compares the field at a position through Val.ToString() with an ordinal compare, so
        /// numbers sort as text, for example 100 before 20; a null Val throws
        /// NullReferenceException.
        /// </summary>
        public class ListSortIDCompare : IComparer<ContainerCacheBase>
        {
            public int SortNameID;
            public ListSortIDCompare(int idx)
            {
                SortNameID = idx;
            }

            public int Compare(ContainerCacheBase objA, ContainerCacheBase objB)
            {
                string value1 = objA[SortNameID].Val.ToString();
                string value2 = objB[SortNameID].Val.ToString();
                return string.CompareOrdinal(value1, value2);
            }
        }

        /// <summary>
        /// Same text comparison as above with the operands swapped, for descending order.
        /// </summary>
        public class ListSortIDCompareDesc : IComparer<ContainerCacheBase>
        {
            public int SortNameID;
            public ListSortIDCompareDesc(int idx)
            {
                SortNameID = idx;
            }

            public int Compare(ContainerCacheBase objA, ContainerCacheBase objB)
            {
                string value2 = objA[SortNameID].Val.ToString();
                string value1 = objB[SortNameID].Val.ToString();
                return string.CompareOrdinal(value1, value2);
            }
        }


        /// <summary>
        /// Unboxes the field at the position as a DateTime, so a value of any other type throws
        /// InvalidCastException; CheckDateTimeValue can be run first to replace non-dates.
        /// </summary>
        public class ListSortTimeCompare : IComparer<ContainerCacheBase>
        {
            public int SortNameID;
            public ListSortTimeCompare(int idx)
            {
                SortNameID = idx;
            }

            public int Compare(ContainerCacheBase objA, ContainerCacheBase objB)
            {
                DateTime value1 = (DateTime)(objA[SortNameID].Val);
                DateTime value2 = (DateTime)(objB[SortNameID].Val);

                return value1.CompareTo(value2);
            }
        }
        /// <summary>
        /// Returns value2.CompareTo(value1), which puts the newest dates first.
        /// </summary>
        public class ListSortTimeCompareDesc : IComparer<ContainerCacheBase>
        {
            public int SortNameID;
            public ListSortTimeCompareDesc(int idx)
            {
                SortNameID = idx;
            }

            public int Compare(ContainerCacheBase objA, ContainerCacheBase objB)
            {
                DateTime value1 = (DateTime)(objA[SortNameID].Val);
                DateTime value2 = (DateTime)(objB[SortNameID].Val);

                return value2.CompareTo(value1);
            }
        }

        /// <summary>
        /// Unboxes Val as an int, so a boxed long or string throws InvalidCastException. It returns
        /// the difference, for example -4 for 3 and 7, and Sort reads only the sign.
        /// </summary>
        public class ListSortIntegerCompare : IComparer<ContainerCacheBase>
        {
            public int SortNameID;
            public ListSortIntegerCompare(int idx)
            {
                SortNameID = idx;
            }

            public int Compare(ContainerCacheBase objA, ContainerCacheBase objB)
            {
                int value1 = (int)(objA[SortNameID].Val);
                int value2 = (int)(objB[SortNameID].Val);

                return  value1 - value2;
            }
        }
        /// <summary>
        /// Subtracts in the reverse order for descending order; for example, 3 and 7 give 4.
        /// </summary>
        public class ListSortIntegerCompareDesc : IComparer<ContainerCacheBase>
        {
            public int SortNameID;
            public ListSortIntegerCompareDesc(int idx)
            {
                SortNameID = idx;
            }

            public int Compare(ContainerCacheBase objA, ContainerCacheBase objB)
            {
                int value1 = (int)(objA[SortNameID].Val);
                int value2 = (int)(objB[SortNameID].Val);

                return value2 - value1;
        }
        }

        /// <summary>
        /// List.Sort is not a stable sort, so records with equal keys may change their relative
        /// order.
        /// </summary>
        public virtual void SortList(string name, bool desc)
        {
            if (desc)
            {
                Sort(new ListSortCompareDesc(name));
            }
            else
            {
                Sort(new ListSortCompare(name));

            }
        }

        /// <summary>
        /// Sorts by the text of the field at position idx, which must exist in every record because
        /// the comparer indexes each one.
        /// </summary>
        public virtual void SortList(int idx, bool desc)
        {
            if (desc)
            {
                Sort(new ListSortIDCompareDesc(idx));
            }
            else
            {
                Sort(new ListSortIDCompare(idx));

            }
        }
        
        /// <summary>
        /// Sorts by the date at position idx; every record's field there must hold a DateTime.
        /// </summary>
        public virtual void TimeSortList(int idx, bool desc)
        {
            if (desc)
            {
                Sort(new ListSortTimeCompareDesc(idx));
            }
            else
            {
                Sort(new ListSortTimeCompare(idx));

            }
        }
        /// <summary>
        /// Sorts by the int at position idx; every record's field there must hold a boxed int.
        /// </summary>
        public virtual void IntegerSortList(int idx, bool desc)
        {
            if (desc)
            {
                Sort(new ListSortIntegerCompareDesc(idx));
            }
            else
            {
                Sort(new ListSortIntegerCompare(idx));

            }
        }

        /// <summary>
        /// RequestID is used here only by serialization.
        /// </summary>
        public int RequestID { get; set; }
        /// <summary>
        /// Number of matches counted by AddItem, including those skipped for paging, or the value
        /// given to SetCount.
        /// </summary>
        int _intTotalMatched;
        /// <summary>
        /// Offset is the number of leading matches to skip; it stays fixed so that EndingIndex can
        /// use it.
        /// </summary>
        public int Offset { get; set; }
        /// <summary>
        /// Maximum is the number of records a page may hold; 0 means no limit.
        /// </summary>
        public int Maximum { get; set; }
        /// <summary>
        /// OffsetCount is the number of matches still to skip, counted down by AddItem.
        /// </summary>
        public int OffsetCount { get; set; }

        /// <summary>
        /// Never reports fewer than the records held: after five direct Add calls with
        /// _intTotalMatched at 0, it returns 5.
        /// </summary>
        public int TotalMatched
        {
            get
            {
                if (_intTotalMatched < Count)
                {
                    return Count;
                }
                return _intTotalMatched;
            }
        }

        /// <summary>
        /// Position just past the last held record within the full result; for example, Offset 20
        /// with 10 records held gives 30.
        /// </summary>
        public int EndingIndex
        {
            get
            {
                return Count + Offset;
            }
        }

        public void SetCount(int count)
        {
            _intTotalMatched = count;
        }

        /// <summary>
        /// Offset, OffsetCount and Maximum are all 0, so AddItem skips nothing and stores every
        /// item.
        /// </summary>
        public ContainerCacheList()
        {
            Maximum = 0;
        }

        /// <summary>
        /// Offset and OffsetCount both start at off: Offset keeps the start position while AddItem
        /// uses up OffsetCount.
        /// </summary>
        public ContainerCacheList(int off, int max)
        {
            Offset = off;
            OffsetCount = off;
            Maximum = max;
        }

        /// <summary>
        /// Writes RequestID, the raw match count, Offset and Maximum, then the record count and
        /// each record. OffsetCount is not written, so a deserialized list starts with it at 0 and
        /// its AddItem skips nothing.
        /// </summary>
        public void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext ctxt)
        {
            SerializationWriter theWriter = SerializationWriter.GetWriter();
            theWriter.Write(RequestID);
            theWriter.Write(_intTotalMatched);
            theWriter.Write(Offset);
            theWriter.Write(Maximum);

            theWriter.Write(Count);
            foreach (ContainerCacheBase obj in this)
            {
                theWriter.WriteObject(obj);
            }
            theWriter.AddToInfo(info);
        }

        /// <summary>
        /// Reads the fields in the order GetObjectData wrote them; a negative count stops after the
        /// header and leaves the list empty.
        /// </summary>
        public ContainerCacheList(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext ctxt)
        {
            SerializationReader theReader = SerializationReader.GetReader(info);

            RequestID = theReader.ReadInt32();

            _intTotalMatched = theReader.ReadInt32();
            Offset = theReader.ReadInt32();
            Maximum = theReader.ReadInt32();


            int count = theReader.ReadInt32();
            if (count < 0)
            {
                return;
            }
        
            for (int i = 0; i < count; i++)
            {
                ContainerCacheBase newCacheItem = (ContainerCacheBase)theReader.ReadObject();
                Add(newCacheItem);
            }
        }

        /// <summary>
        /// Paging filter that skips the first Offset matches, stores up to Maximum, counts every
        /// call in _intTotalMatched, and returns true only when the item was stored. Example with
        /// off 10, max 5 and 30 calls: calls 1 to 10 are skipped, 11 to 15 are stored, and 16 to 30
        /// are only counted, leaving Count 5 and TotalMatched 30.
        /// </summary>
        public bool AddItem(ContainerCacheBase item)
        {
            if (OffsetCount > 0)
            {
                OffsetCount--;
                _intTotalMatched++;
                return false;
            }
            if (Maximum > 0 && Count >= Maximum)
            {
                _intTotalMatched++;
                return false;
            }
            _intTotalMatched++;
            Add(item);
            return true;
        }


        /// <summary>
        /// Forces the field at indx to a DateTime in every record. A field that does not hold one
        /// gets FormDataList.INVALIDDATETIME and the datetime type, so ListSortTimeCompare can
        /// unbox it. An exception, such as an index out of range, ends the loop silently and leaves
        /// the earlier records already changed.
        /// </summary>
        public void CheckDateTimeValue(int indx)
        {
            try
            {
                foreach(ContainerCacheBase item in this)
                {
                    if( ! ( item[indx].Val is DateTime ))
                    {
                        item[indx].Type = FormDataType.__DATETIME;
                        item[indx].Val = FormDataList.INVALIDDATETIME;
                    }
                }
            }
            catch (System.Exception)
            {
            }
        }
        /// <summary>
        /// Returns a new list of the records that match one query term and leaves this list
        /// unchanged. Integer fields match exactly, or for a RANGE term fall between Term and
        /// TermTo inclusive; other fields match when their string contains Term. Any exception ends
        /// the scan and returns the matches found so far.
        /// </summary>
        public ContainerCacheList ProcessSearchFilter( SQLQueryTerm theQueryItem )
        {
            ContainerCacheList newList = new ContainerCacheList();

            try
            {
                // Strips single quotes and every capital N before parsing; for example, N'42'
                // becomes 42.
                int theMatch = Utils.GetObjectIntegerValue(theQueryItem.Term.Replace("'", "").Replace("N", ""));
                int theTO = Utils.GetObjectIntegerValue(theQueryItem.TermTo.Replace("'", "").Replace("N", ""));


                FormData ItemData = null;
                foreach(ContainerCacheBase CacheItem in this)
                {
                    // Only the first record's field sets ItemData, so its type is applied to every
                    // later record.
                    if(ItemData == null)
                    {
                        ItemData = CacheItem[theQueryItem.m_Index];                     
                    }

                    if (ItemData.Type == FormDataType.__INT)
                    {
                        int FldVal = CacheItem.ValueInt(theQueryItem.m_Index);         
                        if (theQueryItem.m_Match == MATCHOPERATES.RANGE)
                        {
                            // Example: Term 10 with TermTo 0 keeps every value from 10 upward, and
                            // Term 10 with TermTo 20 keeps 10 through 20.
                            if (FldVal >= theMatch && (theTO <= 0 || FldVal <= theTO))
                                newList.Add(CacheItem);
                        }
                        else
                        {
                            if (FldVal == theMatch)
                                newList.Add(CacheItem);
                        }

                    }
                    else
                    {
                        // Uses the raw Term with any quotes and N still in it; string.Contains is
                        // ordinal and case-sensitive.
                        if (CacheItem.ValueString(theQueryItem.m_Index).Contains(theQueryItem.Term))
                        {
                            newList.Add(CacheItem);
                        }
                    }


                }
            }
            catch (System.Exception)
            {
            }

            return newList;
        }

        /// <summary>
        /// Runs the query and appends one record per row until EOF, disposing the BzObject through
        /// the using block; records already in the list are kept. Any exception stops the fill
        /// silently, and the count reached so far is returned.
        /// </summary>
        public int FillCacheList(string strQuery)
        {
  
            try
            {
                using (BzObject objBzObject = new BzObject())
                {
                    objBzObject.m_VerifyItemExist = false;
                    objBzObject.OpenQuery(strQuery,0);
                    while(!objBzObject.EOF)
                    {
                        ContainerCacheBase newCacheItem = ContainerCacheBase.GetContainerCacheBase(objBzObject);
                        Add(newCacheItem);
                        // MoveNext must come after GetContainerCacheBase, because that call reads
                        // the current row.
                        objBzObject.MoveNext();
                    }
                }
            }
            catch (System.Exception)
            {
            }

            return Count;
        }

        /// <summary>
        /// Builds a new list filled from the query; a failed query gives an empty list rather than
        /// an exception.
        /// </summary>
        public static ContainerCacheList GetContainerCacheList(string strQuery)
        {
            ContainerCacheList newCacheList = new ContainerCacheList();
            newCacheList.FillCacheList(strQuery);            
            return newCacheList;
        }
    }

    /// <summary>
    /// Keeps the most recent request objects in a queue capped at MaxHistoryItem and renders them
    /// newest first as an HTML table.
    /// </summary>
    [DebuggerDisplay("Name={QueueName},Count={LastRequest.Count}")]
    public class HistoryQueue<T> where T : IDebugInfo<T>
    {
        public Queue<T> LastRequest { get; set; }
        public string HistoryName { get; set; }

        /// <summary>
        /// Static fields belong to each closed generic type, so each T has its own StartTime and
        /// counters; StartTime is set when that type is first used.
        /// </summary>
        static DateTime StartTime = System.DateTime.Now;
        static int CalledCount = 0;
        static int RequestIDCount = 0;

        /// <summary>
        /// Both limits are read from the MaxHistoryItem setting with a default of 500; the
        /// three-argument constructor replaces them with its own values.
        /// </summary>
        int MaxHistoryItem = Utils.GetConfigurationInteger("MaxHistoryItem", 500);
        int MaxHistoryDisplay = Utils.GetConfigurationInteger("MaxHistoryItem", 500);

        public HistoryQueue(string name)
        {
            HistoryName = name;
            LastRequest = new Queue<T>();

            MaxHistoryItem = Utils.GetConfigurationInteger("MaxHistoryItem", 500);
            MaxHistoryDisplay = Utils.GetConfigurationInteger("MaxHistoryItem", 500);
        }

        public string RunningDuration
        {
            get
            {
                StringBuilder strResult = new StringBuilder();
                strResult.Append("<hr>");
                strResult.Append("Application Start at: ");
                strResult.Append(StartTime.ToString());
                strResult.Append(", Current Time: ");
                strResult.Append(DateTime.Now.ToString());
                strResult.Append(" ProcessID:");
                strResult.Append(Process.GetCurrentProcess().Id.ToString());
                TimeSpan span = DateTime.Now - StartTime;
                strResult.Append(", Duration: ");
                strResult.Append(span.ToString());
                return strResult.ToString();
            }
        }


        public HistoryQueue(string name, int maxstore, int maxdisplay)
        {
            HistoryName = name;
            LastRequest = new Queue<T>();
            MaxHistoryItem = maxstore;
            MaxHistoryDisplay = maxdisplay;
        }


        public void CleanHistory()
        {
            LastRequest.Clear();
        }

        /// <summary>
        /// Returns an increasing ID, starting at 1, that is shared by every queue with the same T.
        /// </summary>
        public static int GetRequestID()
        {
            return System.Threading.Interlocked.Increment(ref RequestIDCount);
        }

        public delegate void ProcessAsyncDelegate(T obj);
        /// <summary>
        /// Runs the add through the delegate's BeginInvoke so the caller does not wait. The result
        /// is never collected, and a failure to start the call is swallowed.
        /// </summary>
        public void BuildHistory(T obj)
        {
            try
            {
                ProcessAsyncDelegate callback = new ProcessAsyncDelegate(this.AddHistoryAsync);
                callback.BeginInvoke(obj, null, null);
            }
            catch (System.Exception)
            {
            }
        }

        /// <summary>
        /// Stamps a serial number, then enqueues under a lock on the queue and drops the oldest
        /// entry once the count passes MaxHistoryItem; with a limit of 500, the 501st add removes
        /// the first entry.
        /// </summary>
        private void AddHistoryAsync(T obj)
        {
            try
            {
                obj.SerialID = System.Threading.Interlocked.Increment(ref CalledCount);
                lock (LastRequest)
                {
                    LastRequest.Enqueue(obj);
                    if (LastRequest.Count > MaxHistoryItem)
                    {
                        LastRequest.Dequeue();
                    }
                }
            }
            catch (System.Exception)
            {
            }
        }

        /// <summary>
        /// Walks the queue from the newest entry backwards and writes the header row once, before
        /// the first entry. The check runs after each row is written, so up to MaxHistoryDisplay +
        /// 1 rows appear, for example 501 for a limit of 500.
        /// </summary>
        public string History
        {
            get
            {

                StringBuilder tempSB = new StringBuilder(RunningDuration);
                tempSB.Append("<table width='1024' border=1 bordercolor=\"#CDCDCD\" cellspacing=\"0\" cellpadding=\"2\">");
                int DisplayCount = 0;

                for (int i = LastRequest.Count - 1; i >= 0; i--)
                {
                    T obj = LastRequest.ToArray()[i];

                    if (DisplayCount == 0)
                    {
                        obj.BuildDebugInfoHeader(tempSB, false);
                    }

                    obj.BuildDebugInfo(tempSB, false);
                    if (++DisplayCount > MaxHistoryDisplay)
                        break;
                }
                tempSB.Append("</table>");
                tempSB.Append("<br>");

                return tempSB.ToString();
            }
        }
    }

    /// <summary>
    /// Cache of items keyed by their RecordID in a SortedDictionary, so Values enumerates in
    /// ascending RecordID order. Lookups, inserts and removals lock on the dictionary.
    /// Serialization saves BuiltTime, BackupTime and the items, but not IsReady or BuildInfo.
    /// </summary>
    [Serializable]
    [DebuggerDisplay("Count={Count}, Flag={_FlagOptions}")]
    public class IDDictionaryCacheContainer<T> : IDCacheObject, System.Runtime.Serialization.ISerializable where T:IIDMemoryCache, IInProcessCache<T>
    {
        /// <summary>
        /// Same created-minus-finalized counters as ContainerCacheBase, kept separately for each
        /// closed generic type.
        /// </summary>
        static int IDDictionarySerialID = 0;
        static int IDDictionaryRemoveCount = 0;
        ~IDDictionaryCacheContainer()
        {
            System.Threading.Interlocked.Increment(ref IDDictionaryRemoveCount);
        }
        public static int LiveObjectCount
        {
            get
            {
                return IDDictionarySerialID - IDDictionaryRemoveCount;
            }
        }

        public static string CacheMemeryLeakCheck
        {
            get
            {
                return string.Format("{0}-{1}={2}", IDDictionarySerialID, IDDictionaryRemoveCount, LiveObjectCount);
            }
        }
        public bool IsReady { get; set; }

        public DateTime BuiltTime { get; set; }

        public DateTime BackupTime { get; set; }
        
        public SortedDictionary<int, T> CacheContainer { get; set;}

        public string BuildInfo { get; set; }

        public int Count 
        { 
            get
            {
                return CacheContainer.Count;
            }
        }
         

        public IDDictionaryCacheContainer()
        {
            System.Threading.Interlocked.Increment(ref IDDictionarySerialID);
            BuildInfo = "";
            CacheContainer = new SortedDictionary<int, T>();
        }

        /// <summary>
        /// Live view of the dictionary rather than a snapshot, so changes made by Add and Remove
        /// show through it.
        /// </summary>
        public SortedDictionary<int, T>.ValueCollection Values
        {
            get
            {
                return CacheContainer.Values;
            }
        }

        /// <summary>
        /// Returns default(T), which is null for reference types, when the ID is not present.
        /// </summary>
        public T GetCache(int CacheID)
        {
            T item;
            item = default(T);
            lock (CacheContainer)
            if (CacheContainer.TryGetValue(CacheID, out item))
            {
                return item;
            }
            return default(T);
        }

        public bool ContainsKey(int CacheID)
        {
          lock (CacheContainer)
          return CacheContainer.ContainsKey(CacheID);
        }

        /// <summary>
        /// Stores only new IDs. A null item or a RecordID of 0 returns default(T) without storing
        /// anything, and an ID already present returns the stored item while the argument is
        /// ignored. Otherwise the item is stored and returned, so callers should use the returned
        /// object, which may differ from the one they passed.
        /// </summary>
        public T Add(T item)
        {
            try
            {
                T newcache;

                newcache = default(T);
                if (item == null || item.RecordID == 0)
                {
                    return newcache;
                }

                lock (CacheContainer)
                if (CacheContainer.TryGetValue(item.RecordID, out newcache))
                {
                    return newcache;
                }
                else
                {
                    lock (CacheContainer)
                    {
                        CacheContainer.Add(item.RecordID, item);
                    }
                }
            }
            catch (System.Exception err)
            {
                // After an exception, the error is printed and the passed item is returned whether
                // or not it was stored.
                DataProcessorsBase.PrintError("??? System error IDDictionaryCacheContainer:Add Exception:{0}", err.Message);
            }
            return item;
        }

        /// <summary>
        /// Removing an ID that is not present changes nothing, because SortedDictionary.Remove just
        /// returns false.
        /// </summary>
        public void Remove(int CacheID)
        {
            try
            {                
                lock (CacheContainer)
                {
                    CacheContainer.Remove(CacheID);
                }
            }
            catch (System.Exception err)
            {
                DataProcessorsBase.PrintError("??? System error IDDictionaryCacheContainer:Remove Exception:{0}", err.Message);
            }
        }

               
        /// <summary>
        /// Writes BuiltTime, BackupTime, the item count and each item, in the order the
        /// deserializing constructor reads them.
        /// </summary>
        public virtual void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext ctxt)
        {
            SerializationWriter theWriter = SerializationWriter.GetWriter();
            theWriter.Write(BuiltTime);
            theWriter.Write(BackupTime);
            theWriter.Write(CacheContainer.Count);
            foreach (T theCacheItem in CacheContainer.Values)
            {
                theWriter.WriteObject(theCacheItem);
            }
            theWriter.AddToInfo(info);
        }

        /// <summary>
        /// Reads the data back in the same order. IsReady stays false and BuildInfo stays null,
        /// because neither was written. A duplicate RecordID in the data makes SortedDictionary.Add
        /// throw ArgumentException.
        /// </summary>
        public IDDictionaryCacheContainer(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext ctxt)
        {
            System.Threading.Interlocked.Increment(ref IDDictionarySerialID);
            SerializationReader theReader = SerializationReader.GetReader(info);
            BuiltTime = theReader.ReadDateTime();
            BackupTime = theReader.ReadDateTime();
            CacheContainer = new SortedDictionary<int, T>();
            int count = theReader.ReadInt32();
            if (count < 0)
            {
                return;
            }
            for (int i = 0; i < count; i++)
            {
                T newCacheItem = (T)theReader.ReadObject();
                CacheContainer.Add(newCacheItem.RecordID, newCacheItem);
            }
        }
    }

 
}
