namespace MelraBex
{
    /// <summary>
    /// 建立缓存的方法, rebuild 为真时表示缓存已失效需要重建.
    /// </summary>
    public delegate void BuildCacheMethod(bool rebuild);
}
