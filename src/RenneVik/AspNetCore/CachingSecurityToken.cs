/*
 * Validates bearer tokens by treating the raw token string as a cache key instead of parsing it.
 * CanReadToken first screens the string. ValidateToken then fetches a stored AuthenticationTicket
 * under CacheType.Token and hands its principal to the authentication handler. A token therefore
 * works only while its ticket is still in the cache.
 */
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using System.Text.RegularExpressions;
using Furion;
using Microsoft.AspNetCore.Authentication;
using Microsoft.IdentityModel.Tokens;
using RenneVik.Caching;

namespace RenneVik.AspNetCore;

/// <summary>
/// 埋点：缓存认证令牌的安全令牌验证器
/// </summary>
public class CachingSecurityToken : ISecurityTokenValidator
{
    /// <summary>
    /// 获取或设置该实例有效的值，指示此令牌处理程序是否只能验证已知格式的令牌。
    /// </summary>
    public bool CanValidateToken { get; private set; } = true;

    /// <summary>
    /// 获取或设置自定义缓存
    /// </summary>
    private readonly ICache _cache;

    public CachingSecurityToken()
    {
        // Resolved once, at construction, through the Furion service locator; if this yields null,
        // CanReadToken returns false for every token.
        _cache = App.GetService<ICache>();
    }

    private int _maximumTokenSizeInBytes = 32;

    /// <summary>
    /// 获取设置，支持的字符数
    /// </summary>
    /// <value>最大支持的字符数，不能小于 1</value>
    public int MaximumTokenSizeInBytes
    {
        get { return _maximumTokenSizeInBytes; }

        set
        {
            // Zero and negative sizes are rejected; the default of 32 matches the token length the
            // pattern below requires.
            if (value < 1) throw new ArgumentOutOfRangeException(nameof(value));
            _maximumTokenSizeInBytes = value;
        }
    }

    /// <summary>
    /// 检查令牌是否可读（缓存可用且令牌格式正确）
    /// </summary>
    /// <param name="securityToken">需要检查的令牌</param>
    /// <returns><see langword="true" /> , 如果令牌可读</returns>
    public bool CanReadToken(string securityToken)
    {
        if (string.IsNullOrWhiteSpace(securityToken) || _cache is null) return false;
        return IsSecurityToken(securityToken);
    }

    /// <summary>
    /// 从缓存中检索认证票据，即 JWT 中的 jti
    /// </summary>
    /// <param name="securityToken">安全声明</param>
    /// <param name="validationParameters">验证参数</param>
    /// <param name="validatedToken">已验证的令牌</param>
    public ClaimsPrincipal ValidateToken(string securityToken, TokenValidationParameters validationParameters,
        out SecurityToken validatedToken)
    {
        validatedToken = null;
        if (!CanReadToken(securityToken)) return null;

        // The token text itself is the cache key, so a well-formed token with no cached ticket,
        // such as one never stored or already evicted, falls through to null below.
        var ticket = _cache.Retrieve<AuthenticationTicket>(securityToken,CacheType.Token);
        if (ticket is not null)
        {
            // 认证处理程序只接受带有已验证令牌的结果
            validatedToken = new JwtSecurityToken(claims: ticket.Principal.Claims);
            return ticket.Principal;
        }
        return null;
    }

    /// <summary>
    /// 检查给定的令牌是否为 32 位字母数字组成
    /// </summary>
    /// <param name="securityToken">需要检查的令牌</param>
    /// <returns><see langword="true" />  , 若令牌符合规范</returns>
    private bool IsSecurityToken(string securityToken)
    {
        // Eight characters, three groups of four, then twelve add up to 32 letters or digits with
        // nothing between them, so a GUID written without hyphens passes while the hyphenated form
        // fails.
        return new Regex(
            @"^[A-Za-z0-9]{8}([A-Za-z0-9]{4}){3}[A-Za-z0-9]{12}$").IsMatch(securityToken);
    }
}
