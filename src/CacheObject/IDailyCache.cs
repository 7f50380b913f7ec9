using System;

namespace MelraBex.CacheObject
{
    /// <summary>
    /// 按日存放的缓存对象.
    /// </summary>
    public interface IDailyCache<T>
    {
        DateTime Date { get; set; }

        T Clone();
    }
}
