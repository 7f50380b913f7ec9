using System.Collections.Generic;
using System.Diagnostics;

namespace MelraBex
{
    /// <summary>
    /// 以名称存放的可过期对象; 对象不存在或已过期时调用创建方法.
    /// </summary>
    [DebuggerDisplay("Count={_Data.Count}")]
    public class ExpirableObjectContainer
    {
        private Dictionary<string, IExpirableProperty> _Data = new Dictionary<string, IExpirableProperty>();

        public T GetCacheDataObject<T>(string ObjectName, BuilderCallbak<T> callback) where T : IExpirableProperty
        {
            lock (_Data)
            {
                IExpirableProperty objValue;
                if (_Data.TryGetValue(ObjectName, out objValue) && objValue != null && !objValue.IsExpired)
                {
                    return (T)objValue;
                }
                if (callback == null)
                {
                    return default(T);
                }
                T objNew = callback();
                _Data[ObjectName] = objNew;
                return objNew;
            }
        }
    }
}
