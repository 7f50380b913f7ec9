namespace MelraBex
{
    /// <summary>
    /// 缓存中没有对象时, 调用它创建新的对象.
    /// </summary>
    public delegate T BuilderCallbak<T>();
}
