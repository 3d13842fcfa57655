namespace RenneVik.Enums;

/// <summary>
/// 账户类型
/// </summary>
public enum AccountTypeEnum
{
    /// <summary>
    /// 超级管理员（企业管理员）
    /// </summary>
    SuperAdmin
}
