/*
 * Builds daily sequential numbers from the eight-digit date of DateTime.Today followed by a
 * five-digit counter. The counter is kept in Redis under the prefix plus that date, and the
 * synchronous and asynchronous versions do the same steps.
 */
using Furion;
using StackExchange.Redis;
using System.Globalization;
using RenneVik.Caching;

namespace System;

/// <summary>
/// 字符串扩展类
/// </summary>
public static class StringExtentions
{
    /// <summary>
    /// 生成由当前日期（yyyyMMdd）和五位递增数字组成的编号。
    /// 五位数字由 Redis 中以前缀加日期为键的计数器递增得到
    /// </summary>
    /// <param name="prefix">Redis 计数键的前缀</param>
    /// <returns>当前日期加五位递增数字组成的字符串</returns>
    public static string ToNewByDate(this string prefix)
    {
        // format 拼接 Redis 中的 Key
        string format = DateTime.Today.ToString("yyyyMMdd", CultureInfo.InvariantCulture);
        // Each prefix gets its own counter per day; the prefix only forms the key and is not part
        // of the returned number.
        string redisKey = prefix + format;
        var redis = App.GetService<IConnectionPool>().GetDatabase();

        // 检查 Redis 中的 Key 是否存在，如果没有，则进行初始化，赋予保存 1 天
        if (!redis.KeyExists(redisKey))
        {
            // Seeding 0 with a one-day expiry means the first increment of the day returns 1, and
            // old keys expire on their own.
            redis.StringSet(redisKey, 0, TimeSpan.FromDays(1), When.NotExists);
        }

        // 原子递增，返回“新值”并写回 Redis
        long newValue = redis.StringIncrement(redisKey, 1);
        // 用格式化填充值作为后五位
        string suffix = newValue.ToString("D5"); // 5 位数
        // D5 only pads; for example, counter 42 gives 00042, while a counter above 99999 yields
        // six or more digits.
        return format + suffix;
    }

    /// <summary>
    /// 异步生成由当前日期（yyyyMMdd）和五位递增数字组成的编号。
    /// 五位数字由 Redis 中以前缀加日期为键的计数器递增得到
    /// </summary>
    /// <param name="prefix">Redis 计数键的前缀</param>
    /// <param name="cancellationToken">取消操作</param>
    /// <returns>当前日期加五位递增数字组成的字符串</returns>
    public static async Task<string> ToNewByDateAsync(this string prefix, CancellationToken cancellationToken = default)
    {
        // format 拼接 Redis 中的 Key
        string format = DateTime.Today.ToString("yyyyMMdd", CultureInfo.InvariantCulture);
        string redisKey = prefix + format;
        var redis = await App.GetService<IConnectionPool>().GetDatabaseAsync("", cancellationToken).ConfigureAwait(false);

        // 检查 Redis 中的 Key 是否存在，如果没有，则进行初始化，赋予保存 1 天
        if (!await redis.KeyExistsAsync(redisKey).ConfigureAwait(false))
        {
            // The seed is the same as in the synchronous version, so both methods share one
            // counter per key.
            await redis.StringSetAsync(redisKey, 0, TimeSpan.FromDays(1), When.NotExists).ConfigureAwait(false);
        }

        // 原子递增，返回“新值”并写回 Redis
        long newValue = await redis.StringIncrementAsync(redisKey, 1).ConfigureAwait(false);
        // 用格式化填充值作为后五位
        string suffix = newValue.ToString("D5"); // 5 位数
        return format + suffix;
    }

    /// <summary>
    /// 转换为 long，无法转换时为 0
    /// </summary>
    public static long ToLong(this string? value) => long.TryParse(value, NumberStyles.Any, CultureInfo.InvariantCulture, out var result) ? result : 0;

    /// <summary>
    /// 转换为 int，无法转换时为 0
    /// </summary>
    public static int ToInt(this string? value) => int.TryParse(value, NumberStyles.Any, CultureInfo.InvariantCulture, out var result) ? result : 0;

    /// <summary>
    /// 转换为 double，无法转换时为 0
    /// </summary>
    public static double ToDouble(this string? value) => double.TryParse(value, NumberStyles.Any, CultureInfo.InvariantCulture, out var result) ? result : 0D;

    /// <summary>
    /// 转换为 float，无法转换时为 0
    /// </summary>
    public static float ToFloat(this string? value) => float.TryParse(value, NumberStyles.Any, CultureInfo.InvariantCulture, out var result) ? result : 0F;

    /// <summary>
    /// 转换为 decimal，无法转换时为 0
    /// </summary>
    public static decimal ToDecimal(this string? value) => decimal.TryParse(value, NumberStyles.Any, CultureInfo.InvariantCulture, out var result) ? result : 0M;

    /// <summary>
    /// 转换为 DateTime，无法转换时为 <see cref="DateTime.MinValue"/>
    /// </summary>
    public static DateTime ToDateTime(this string? value) => DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.None, out var result) ? result : DateTime.MinValue;

    /// <summary>
    /// 转换为 bool（true/false、1/0），无法转换时为 false
    /// </summary>
    public static bool ToBoolean(this string? value) => value.ToBoolean(false);

    /// <summary>
    /// 转换为 bool（true/false、1/0），无法转换时为默认值
    /// </summary>
    /// <param name="value">字符串</param>
    /// <param name="defaultValue">默认值</param>
    public static bool ToBoolean(this string? value, bool defaultValue)
    {
        return value?.Trim() switch
        {
            "1" => true,
            "0" => false,
            _ => bool.TryParse(value, out var result) ? result : defaultValue
        };
    }
}
