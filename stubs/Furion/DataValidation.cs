/*
 * 替身：Furion 框架的数据验证元数据。
 */
namespace Furion.DataValidation;

/// <summary>
/// 验证元数据
/// </summary>
public sealed class ValidationMetadata
{
    /// <summary>
    /// 状态码
    /// </summary>
    public int? StatusCode { get; set; }

    /// <summary>
    /// 验证结果
    /// </summary>
    public object? ValidationResult { get; set; }

    /// <summary>
    /// 附加数据
    /// </summary>
    public object? Data { get; set; }
}
