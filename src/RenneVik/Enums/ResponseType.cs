namespace RenneVik.Enums;

/// <summary>
/// 返回类型
/// </summary>
public enum ResponseType
{
    /// <summary>
    /// 成功
    /// </summary>
    Success,

    /// <summary>
    /// 错误
    /// </summary>
    Error
}
