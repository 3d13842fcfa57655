namespace RenneVik.Response;

/// <summary>
/// 简单类型的值结果
/// </summary>
/// <typeparam name="T">值类型</typeparam>
public class ValueResult<T>
{
    /// <summary>
    /// 值
    /// </summary>
    public T? Value { get; set; }
}
