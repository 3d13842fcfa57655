/*
 * Keeps one lazily connected Redis multiplexer per connection name, shared across threads, and
 * hands out databases from it. A blank name maps to the Redis connection string.
 */
using System.Collections.Concurrent;
using StackExchange.Redis;

namespace RenneVik.Caching;

/// <summary>
/// Redis 连接池：每个连接名称一个多路复用器，首次使用时连接，
/// 连接字符串取自配置 ConnectionStrings（默认名称为 Redis）
/// </summary>
public class ConnectionPool(IConfiguration configuration) : IConnectionPool
{
    /// <summary>
    /// Wrapping the task in Lazy means only one ConnectAsync starts per name even when threads race
    /// in GetOrAdd. A faulted task stays in the dictionary, so later calls for that name rethrow
    /// its error.
    /// </summary>
    private readonly ConcurrentDictionary<string, Lazy<Task<ConnectionMultiplexer>>> _connections = new();

    /// <inheritdoc />
    public IDatabase GetDatabase(string name = "")
    {
        // Blocks the calling thread until the shared connection task completes.
        return GetDatabaseAsync(name, CancellationToken.None).GetAwaiter().GetResult();
    }

    /// <inheritdoc />
    public async Task<IDatabase> GetDatabaseAsync(string name, CancellationToken cancellationToken)
    {
        var key = name.HasVal() ? name : "Redis";
        var connection = _connections.GetOrAdd(key, k => new Lazy<Task<ConnectionMultiplexer>>(() => ConnectionMultiplexer.ConnectAsync(configuration.GetConnectionString(k)!)));
        // Cancellation stops only this wait; the shared connection attempt keeps running for later
        // callers.
        return (await connection.Value.WaitAsync(cancellationToken).ConfigureAwait(false)).GetDatabase();
    }
}
