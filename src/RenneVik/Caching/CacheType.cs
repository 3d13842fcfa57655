namespace RenneVik.Caching;

/// <summary>
/// 缓存类型
/// </summary>
public enum CacheType
{
    /// <summary>
    /// 认证令牌
    /// </summary>
    Token
}
