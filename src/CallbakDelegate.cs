namespace MelraBex
{
    /// <summary>
    /// 遍历回调: 对象和它的位置, 返回 false 终止遍历.
    /// </summary>
    public delegate bool CallbakDelegate<T>(T item, int index);
}
