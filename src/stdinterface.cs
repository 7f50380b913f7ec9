/*
 * Declares the contracts for form readers, in-memory caches, search indexes, statistic summaries
 * and processed requests. IFormDataReader looks up a form item by name and returns it converted to
 * the requested type. The cache interfaces separate identity (record id, key, name, serial id)
 * from behaviour: filling from a DataRow, updating from another instance, expiry and debug text.
 * Many members repeat one signature across interfaces, so a single class member can satisfy
 * several interfaces at once.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Web;
using System.Data;
using System.Data.OleDb;

namespace MelraBex
{
    public interface IFormDataReader
    {
        int RecordID { get; set; }
        bool CheckData(String name, System.Predicate<FormData> callback);
        /// <summary>
        /// ItemExist - 这个名称的输入项
        /// </summary>
        /// <param name="name">输入项名称</param>
        /// <returns>存在则返回 true</returns>
		bool ItemExist(String name);
        object GetObject(String name);
        string ItemDateString(String name);
        string ItemDateTimeString(String name);
        string ValueString(String name);
        string ValueStringUpCase(String name);
        double ValueMoney(String name);
        string ItemString(String name);
        bool ValueBool(String name);
        UInt64 ValueUInt64(String name);
        int ValueInt(String name);
        DateTime ValueDateTime(String name);
        string ItemMoneyString(String name);
        decimal ValueDecimal(String name);
        double ValueFloat(String name);
        long ValueLong(String name);
        byte[] ValueByteArray(String name);
        object GetObjectByIndex(int idx);
        bool BitValue(String name);
    }
    public interface IIDCacheObject
    {
        /// <summary>
        /// This is the same int record id as RecordID elsewhere but under the m_ name, so a class
        /// implementing both this and IIDMemoryCache needs two properties.
        /// </summary>
        int m_RecordID { get; set; }
    }

    /// <summary>
    /// Extends IIDCacheObject, so anything implementing it also exposes m_RecordID.
    /// </summary>
    public interface INameCacheObject : IIDCacheObject
    {
        string m_Name { get; set; }
    }

    /// <summary>
    /// ObjectId and FillCaheData(DataRow) match IIDCache exactly, so one implementation of each
    /// serves both interfaces.
    /// </summary>
    public interface INameIDCache
    {
        int ObjectId { get; set; }
        string Name { get; set; }
        bool FillCaheData(DataRow objRow);
    }

    public interface IIDCache
    {
        int ObjectId { get; set; }
        bool FillCaheData(DataRow objRow);
    }

    /// <summary>
    /// UpdateCacheData, GetCacheChangeLog and GetObjectDebugInfo have the same signatures as in
    /// IExpirableCache, so a class implementing both with the same T shares one method for each.
    /// </summary>
    public interface IInProcessCache<T>
    {
        string GetCacheKey();
        void UpdateCacheData(T rhs);
        string GetCacheChangeLog(T olditem);
        string GetObjectDebugInfo();
    }

    /// <summary>
    /// Unlike IInProcessCache, this interface has a typed key property with a CacheInit(Key) method
    /// and a read-only IsExpired. OrdinalID is uint, so it cannot hold a negative value.
    /// </summary>
    public interface IExpirableCache<TKey, T>
    {
        TKey ObjectKey { get; set; }
        uint OrdinalID { get; set; }
        bool IsExpired { get; }
        void CacheInit(TKey Key);
        void UpdateCacheData(T rhs);
        string GetCacheChangeLog(T olditem);
        string GetObjectDebugInfo();
    }

    public interface IPersistenceCache
    {
        int GetCacheKey();
    }
    /// <summary>
    /// OrdinalID is uint here too, so one property satisfies both this interface and
    /// IExpirableCache.
    /// </summary>
    public interface IRuntimeCache
    {
        DOCTYPE CacheType { get; set; }
        uint OrdinalID { get; set; }
    }
    public interface IExpirableProperty
    {
        bool IsExpired { get; }
    }
    public interface IIDMemoryCache
    {
        int RecordID { get; set; }
    }
    public interface IKeyObject
    {
        string Key { get; }
    }
    public interface INameObject
    {
        string Name { get; }
    }
    public interface IKeyMemoryCache
    {
        string RecordKey { get; set; }
    }
    public interface ICacheBackupRestore
    {
        int GetObjectBackupSize();
        int GetObjectID();
    }
    public interface ISerialCache
    {
        int SerialId { get; set; }
    }

    public interface IDebugInfo<T>
    {
        int SerialID { get; set; }
        DateTime CreateTime { get; set; }
        void BuildDebugInfo(StringBuilder str, bool bDetail);
        void BuildDebugInfoHeader(StringBuilder str, bool bDetail);
    }
    
    
    /// <summary>
    /// RecordID is get-only here, and a public int RecordID { get; set; } also satisfies
    /// IFormDataReader, IIDMemoryCache and ISearchComparable, which declare the same name and type.
    /// </summary>
    public interface IRecordID
    {
        int RecordID { get; }
    }

    /// <summary>
    /// The three CompareTo overloads compare against an int record id, against another item, and
    /// against another item under a byte index id. Contains, StartsWith, IsEmpty and GetText take
    /// that same byte index id.
    /// </summary>
    public interface ISearchComparable<T>
    {
        int RecordID { get; set; }
        int CompareTo(int obj);
        int CompareTo(T obj);
        int CompareTo(T obj, byte indexid);

        bool Contains(T obj, byte indexid);
        bool StartsWith(T obj, byte indexid);
        bool IsEmpty(byte indexid);
        string GetText(byte indexid);
        string GetDebugInfo();
    }
    public interface ICacheBuilder
    {
        bool IsCompleted { get; set; }
    }

    public interface ICacheIndexKey
    {
        List<string> GetIndexKeys( );
    }
    public interface ICacheIndexing<TKet,T>
    {
        T Find( TKet value );
    }
    public interface IStatisticSummary<T>
    {
        DateTime Time { get; set; }
        void ReportTraffic(int index);
        T Combine(T Item);
    }

    /// <summary>
    /// In an implementing class with a public TimeSpan property, the bare name TimeSpan refers to
    /// that int, so the System.TimeSpan struct must be written out in full.
    /// </summary>
    public interface IProcesseRequest<T>
    {
        DateTime CreateTime { get; set; }
        int TimeSpan { get; set; }
        int ProcessTime { get; set; }

        void ProcessRequest(WorkThreadInfo objThread);
        /// <summary>
        /// The processing time is passed as an int, matching the type of the ProcessTime property.
        /// </summary>
        void SetProcessCompleted(int processtime);
        void SetRequestCompleted();
    }

    /// <summary>
    /// Marks a request that a BackgroundProcessor queues; it declares no member.
    /// </summary>
    public interface IDataProcesseRequest
    {
    }
    public interface iJosnObject
    {
        void BuildJson(StringBuilder JsonBuilder);
    }
}
