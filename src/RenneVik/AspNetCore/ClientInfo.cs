/*
 * Classifies the requesting client by case-insensitive substring checks on its User-Agent header.
 */
using Microsoft.AspNetCore.Http;
using RenneVik.Enums;

namespace RenneVik.AspNetCore;

/// <summary>
/// 客户端信息
/// </summary>
public class ClientInfo
{
    /// <summary>
    /// 根据请求的 User-Agent 判断客户端类型
    /// </summary>
    /// <param name="request">HTTP 请求</param>
    public ClientInfo(HttpRequest request)
    {
        var userAgent = request.Headers.UserAgent.ToString();
        // MicroMessenger is tested first, so a user agent that also names Android or iPhone is
        // still classed as WeChat. Anything unmatched, including a request without a User-Agent,
        // counts as PC.
        ClientType = userAgent.Contains("MicroMessenger", StringComparison.OrdinalIgnoreCase) ? ClientType.WeChat
            : userAgent.Contains("Android", StringComparison.OrdinalIgnoreCase) ? ClientType.Android
            : userAgent.Contains("iPhone", StringComparison.OrdinalIgnoreCase) || userAgent.Contains("iPad", StringComparison.OrdinalIgnoreCase) ? ClientType.IOS
            : ClientType.PC;
    }

    /// <summary>
    /// 客户端类型
    /// </summary>
    public ClientType ClientType { get; }
}
