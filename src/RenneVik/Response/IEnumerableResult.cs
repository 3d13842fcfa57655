namespace RenneVik.Response;

/// <summary>
/// 集合结果
/// </summary>
/// <typeparam name="T">元素类型</typeparam>
public class IEnumerableResult<T>
{
    /// <summary>
    /// 集合
    /// </summary>
    public object? Items { get; set; }
}
