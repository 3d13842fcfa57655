using Furion.Extensions;
using Newtonsoft.Json;
using RenneVik;
using RenneVik.AspNetCore;
using RenneVik.Enums;

namespace Microsoft.AspNetCore.Http;

/// <summary>
/// 提供与 HttpContextExtension 相关的扩展方法和功能。
/// </summary>
public static class HttpContextExtensions
{
    /// <summary>
    /// 根据指定的类型从 HTTP 请求头部或用户声明中获取值。
    /// </summary>
    /// <typeparam name="TValue">要获取的数据类型。</typeparam>
    /// <param name="context">HTTP 上下文。</param>
    /// <param name="type">要获取的值的类型。</param>
    /// <returns>获取到的值。</returns>
    /// <remarks>
    /// 如果请求头部不存在该类型的值，则尝试从用户声明中获取。
    /// 否则返回默认值。
    /// </remarks>
    public static TValue GetValue<TValue>(this HttpContext context, string type)
    {
        // 申明字符串返回值
        var value = string.Empty;

        // 检查 HttpContext 是否为空
        if (context != null)
        {
            // 获取 http 请求头部
            if (context.Request.Headers.TryGetValue(type, out var headerValue))
            {
                value = headerValue;
            }

            // 获取用户声明
            if (string.IsNullOrWhiteSpace(value))
            {
                value = context.User.FindFirst(type)?.Value;
            }
        }

        // 检查是否为非空白字符串
        if (!string.IsNullOrWhiteSpace(value))
        {
            // 检查类型是否为简单类型
            var isSimpleType = typeof(TValue).IsSimpleType();

            // 如果是简单类型直接转换，否则使用反序列化类型转换
            return isSimpleType ? ObsoleteObjectExtensions.ChangeType<TValue>(value.Trim()) : JsonConvert.DeserializeObject<TValue>(value.Trim(), JsonConstant.CacheSerializerSettings);
        }

        // 返回默认值
        return default;
    }

    /// <summary>
    /// GetValue是HttpContext的扩展方法，用于获取指定类型的值。
    /// </summary>
    /// <param name="context">HttpContext对象。</param>
    /// <param name="type">值的类型。</param>
    /// <returns>指定类型的值。</returns>
    public static string GetValue(this HttpContext context, string type)
    {
        // 调用GetValue方法获取指定类型的值
        return GetValue<string>(context, type);
    }

    /// <summary>
    /// 检查HttpContext是否为超级管理员。
    /// </summary>
    /// <param name="context">HttpContext对象。</param>
    /// <returns>如果为超级管理员则返回true，否则返回false。</returns>
    public static bool IsSuperAdmin(this HttpContext context)
    {
        // 比较当前用户声明中的账户类型是否为超级管理员
        var accountType = context?.User?.FindFirst("http://schemas.xmlsoap.org/ws/2009/09/identity/claims/VelraTro/account/type")?.Value;
        return string.Equals(accountType?.Trim(), AccountTypeEnum.SuperAdmin.ToString(), StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// 获取当前请求的客户端信息。
    /// </summary>
    /// <param name="context">HttpContext对象。</param>
    /// <returns><see cref="ClientInfo"/> 客户端信息。</returns>
    public static ClientInfo GetClientInfo(this HttpContext context)
    {
        return new ClientInfo(context.Request);
    }
}
