/*
 * 替身：Furion 框架的友好异常元数据。
 */
namespace Furion.FriendlyException;

/// <summary>
/// 异常元数据
/// </summary>
public sealed class ExceptionMetadata
{
    /// <summary>
    /// 状态码
    /// </summary>
    public int StatusCode { get; set; }

    /// <summary>
    /// 错误信息
    /// </summary>
    public object? Errors { get; set; }

    /// <summary>
    /// 异常
    /// </summary>
    public Exception? Exception { get; set; }

    /// <summary>
    /// 附加数据
    /// </summary>
    public object? Data { get; set; }
}
