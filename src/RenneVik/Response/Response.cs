using RenneVik.Enums;

namespace RenneVik.Response;

/// <summary>
/// 统一返回结果
/// </summary>
public class Response
{
    /// <summary>
    /// 错误代码，成功时为 0
    /// </summary>
    public int ErrorCode { get; set; }

    /// <summary>
    /// 返回信息
    /// </summary>
    public string? Message { get; set; }

    /// <summary>
    /// 返回类型
    /// </summary>
    public ResponseType Type { get; set; }

    /// <summary>
    /// 附加数据
    /// </summary>
    public object? Extras { get; set; }

    /// <summary>
    /// 返回时间
    /// </summary>
    public DateTime Time { get; set; }
}

/// <summary>
/// 带数据的统一返回结果
/// </summary>
/// <typeparam name="T">数据类型</typeparam>
public class Response<T> : Response
{
    /// <summary>
    /// 数据
    /// </summary>
    public T? Data { get; set; }
}
