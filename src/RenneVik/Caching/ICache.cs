namespace RenneVik.Caching;

/// <summary>
/// 缓存接口，由应用程序提供实现
/// </summary>
public interface ICache
{
    /// <summary>
    /// 检索缓存
    /// </summary>
    /// <typeparam name="T">值类型</typeparam>
    /// <param name="key">键</param>
    /// <param name="type">缓存类型</param>
    /// <returns>缓存的值，没有时为默认值</returns>
    T? Retrieve<T>(string key, CacheType type);
}
