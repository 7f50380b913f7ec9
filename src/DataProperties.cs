/*
 * Keeps property bags keyed by the PROPERTIES enum. DataProperties stores any object, and
 * ExpirableProperties stores IExpirableProperty values that callers can mark as expired. Each
 * class has three kinds of access. A plain lookup returns default(T) when a key is absent. A
 * get-or-create lookup runs a BuilderCallbak<T> outside the lock and then stores its result. A
 * setter never creates an entry for null. In the get-or-create paths the lock covers only the
 * lookup and the store. When two callers build for the same absent key, the first store is kept
 * and the later caller gets that stored value.
 */
namespace MelraBex
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;

    [DebuggerDisplay("Count={_Data.Count}")]
    public class DataProperties
    {
        /// <summary>
        /// This dictionary is also the object that the get-or-create and set paths lock on.
        /// </summary>
        private Dictionary<PROPERTIES, object> _Data = new Dictionary<PROPERTIES, object>();

        /// <summary>
        /// 重置
        /// </summary>
        public void Reset()
        {
            _Data.Clear();
        }

        public void RemoveDataProperty(PROPERTIES name)
        {
            _Data.Remove(name);
        }

        /// <summary>
        /// 返回指定属性
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public T GetDataProperty<T>(PROPERTIES name)
        {
            object objValue;
            // A missing key gives default(T), for example null for a reference type or 0 for int.
            // A stored value of another type throws on the cast.
            if (_Data.TryGetValue(name, out objValue))
            {
                return (T)objValue;
            }
            return default(T);
        }

        /// <summary>
        /// 如果没有指定类型的实例，则调用创建方法返回指定类型的实例
        /// </summary>
        /// <param name="name"></param>
        /// <param name="callback"></param>
        /// <returns></returns>
        public T GetDataProperty<T>(PROPERTIES name, BuilderCallbak<T> callback)
        {
            // Passes AllowNulls as true, so a key stored with a null value returns null and the
            // builder is not run.
            return this.GetDataProperty<T>(name, true, callback);
        }

        /// <summary>
        /// 如果没有指定类型的实例，则调用创建方法返回指定类型的实例
        /// </summary>
        /// <param name="PopertiyName"></param>
        /// <param name="AllowNulls"></param>
        /// <param name="callback"></param>
        /// <returns></returns>
        public T GetDataProperty<T>(PROPERTIES PopertiyName, bool AllowNulls, BuilderCallbak<T> callback)
        {
            object objValue;
            bool blnFound;
            // Only the lookup is locked. The builder runs outside the lock, so a slow callback
            // does not block other callers.
            lock (_Data)
            {
                blnFound = _Data.TryGetValue(PopertiyName, out objValue);
            }
            if (blnFound)
            {
                // A found entry is returned as is when it is non-null, when nulls are allowed, or
                // when there is no builder. Example: the key holds null, AllowNulls is false and a
                // callback is given, so callback() runs and its result replaces the null.
                if (objValue != null || AllowNulls || callback == null)
                {
                    return (T)objValue;
                }
                T objResult = callback();
                lock (_Data)
                {
                    _Data[PopertiyName] = objResult;
                }
                return objResult;
            }
            // An absent key with no builder stores nothing and returns default(T).
            if (callback == null)
            {
                return default(T);
            }
            T objNew = callback();
            lock (_Data)
            {
                try
                {
                    // Another caller may have added the key while the builder ran outside the
                    // lock. In that case the stored value is returned and objNew is discarded.
                    if (_Data.ContainsKey(PopertiyName))
                    {
                        return (T)_Data[PopertiyName];
                    }
                    _Data.Add(PopertiyName, objNew);
                }
                catch (Exception ex)
                {
                    // An exception here, such as a failed cast of the stored value, is logged and
                    // objNew is returned without being stored.
                    DataProcessorsBase.DumpError(ex);
                }
                return objNew;
            }
        }

        /// <summary>
        /// 设置属性
        /// </summary>
        /// <param name="PopertiyName"></param>
        /// <param name="obj"></param>
        public void SetDataProperty(PROPERTIES PopertiyName, object obj)
        {
            lock (_Data)
            {
                // An existing key is overwritten even with null, so the key stays present. A new
                // key with a null value is skipped, so null never creates an entry.
                if (_Data.ContainsKey(PopertiyName))
                {
                    _Data[PopertiyName] = obj;
                    return;
                }
                if (obj == null)
                {
                    return;
                }
                _Data.Add(PopertiyName, obj);
            }
        }
    }

    /// <summary>
    /// IsExpired is set by callers, and Created records the local time at construction.
    /// </summary>
    [DebuggerDisplay("IsExpired={IsExpired}, Created={Created}")]
    public class DataValidity : IExpirableProperty
    {
        /// <summary>
        /// 对象有效期判断
        /// </summary>
        public bool IsExpired { get; set; }

        /// <summary>
        /// 创建时间
        /// </summary>
        public DateTime Created = DateTime.Now;
    }

    /// <summary>
    /// Works like DataProperties, but the get-or-create lookup treats an expired entry like a null
    /// one and rebuilds it.
    /// </summary>
    [DebuggerDisplay("Count={_Data.Count}")]
    public class ExpirableProperties
    {
        private Dictionary<PROPERTIES, IExpirableProperty> _Data = new Dictionary<PROPERTIES, IExpirableProperty>();

        /// <summary>
        /// 重置
        /// </summary>
        public void Reset()
        {
            _Data.Clear();
        }

        /// <summary>
        /// 移除属性
        /// </summary>
        /// <param name="name"></param>
        public void RemoveDataProperty(PROPERTIES name)
        {
            _Data.Remove(name);
        }

        /// <summary>
        /// 返回指定属性
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public T GetDataProperty<T>(PROPERTIES name) where T : IExpirableProperty
        {
            IExpirableProperty objValue;
            if (_Data.TryGetValue(name, out objValue))
            {
                return (T)objValue;
            }
            return default(T);
        }

        /// <summary>
        /// 如果没有指定类型的实例，则调用创建方法返回指定类型的实例
        /// </summary>
        /// <param name="PopertiyName"></param>
        /// <param name="callback"></param>
        /// <returns></returns>
        public T GetDataProperty<T>(PROPERTIES PopertiyName, BuilderCallbak<T> callback) where T : IExpirableProperty
        {
            IExpirableProperty objValue;
            bool blnFound;
            lock (_Data)
            {
                blnFound = _Data.TryGetValue(PopertiyName, out objValue);
            }
            if (blnFound)
            {
                // A found entry is reused only while it is non-null and not expired. With no
                // builder, even an expired or null entry is returned as is.
                if ((objValue != null && !objValue.IsExpired) || callback == null)
                {
                    return (T)objValue;
                }
                T objResult = callback();
                lock (_Data)
                {
                    IExpirableProperty objCurrent;
                    // Rechecks under the lock. If another caller already put a live entry there
                    // while this builder ran, that entry is returned and objResult is dropped.
                    if (_Data.TryGetValue(PopertiyName, out objCurrent) && objCurrent != null && !objCurrent.IsExpired)
                    {
                        return (T)objCurrent;
                    }
                    _Data[PopertiyName] = objResult;
                }
                return objResult;
            }
            if (callback == null)
            {
                return default(T);
            }
            T objNew = callback();
            lock (_Data)
            {
                try
                {
                    // This check looks only at whether the key is present. An entry added
                    // meanwhile is returned even if it is already expired.
                    if (_Data.ContainsKey(PopertiyName))
                    {
                        return (T)_Data[PopertiyName];
                    }
                    _Data.Add(PopertiyName, objNew);
                }
                catch (Exception ex)
                {
                    DataProcessorsBase.DumpError(ex);
                }
                return objNew;
            }
        }

        /// <summary>
        /// 设置属性
        /// </summary>
        /// <param name="PopertiyName"></param>
        /// <param name="obj"></param>
        public void SetDataProperty(PROPERTIES PopertiyName, IExpirableProperty obj)
        {
            lock (_Data)
            {
                if (_Data.ContainsKey(PopertiyName))
                {
                    _Data[PopertiyName] = obj;
                    return;
                }
                if (obj == null)
                {
                    return;
                }
                _Data.Add(PopertiyName, obj);
            }
        }
    }
}
