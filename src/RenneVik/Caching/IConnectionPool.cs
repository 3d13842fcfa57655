using StackExchange.Redis;

namespace RenneVik.Caching;

/// <summary>
/// Redis 连接池
/// </summary>
public interface IConnectionPool
{
    /// <summary>
    /// 获取数据库
    /// </summary>
    /// <param name="name">连接名称，空为默认连接</param>
    IDatabase GetDatabase(string name = "");

    /// <summary>
    /// 异步获取数据库
    /// </summary>
    /// <param name="name">连接名称，空为默认连接</param>
    /// <param name="cancellationToken">取消操作</param>
    Task<IDatabase> GetDatabaseAsync(string name, CancellationToken cancellationToken);
}
