namespace RenneVik.Response;

/// <summary>
/// 列表结果（用于文档描述集合返回值）
/// </summary>
/// <typeparam name="T">元素类型</typeparam>
public class ListResult<T>
{
    /// <summary>
    /// 集合
    /// </summary>
    public IEnumerable<T>? Items { get; set; }
}
