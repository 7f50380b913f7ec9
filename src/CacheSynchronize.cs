namespace MelraBex
{
    /// <summary>
    /// 同步(建立)缓存对象的数据, 成功返回 true.
    /// </summary>
    public delegate bool CacheSynchronize<T>(T cache);
}
