/*
 * Reads the current user's identity from the claims of the active HttpContext, which
 * IHttpContextAccessor supplies on each property access, and exposes it as typed properties. Every
 * property goes through GetValue<TValue>, which returns the type's default when there is no
 * HttpContext. Outside a request, numeric properties therefore read 0 and string properties read
 * an empty string. Some properties add fallbacks: RealName falls back to the nickname claim,
 * ProjectId to a second key and ProjectName to a URL-encoded request header.
 */
using System.Security.Claims;
using Furion.DependencyInjection;
using Microsoft.AspNetCore.Http;

namespace RenneVik.AspNetCore;

/// <summary>
/// 表示用户管理的实现类，用于获取和管理来自 `HttpContext.User` 的用户信息和客户端信息。
/// </summary>
public partial class UserManager : IUserManager, IScoped, IPrivateDependency
{
    /// <summary>
    /// 用于获取当前请求的 <see cref="HttpContext"/> 的访问器。
    /// </summary>
    private readonly IHttpContextAccessor _httpContextAccessor;

    /// <summary>
    /// 获取当前请求的客户端信息。
    /// </summary>
    public ClientInfo? Client => _httpContextAccessor is not { HttpContext: not null } ? null : new ClientInfo(_httpContextAccessor.HttpContext.Request);

    /// <summary>
    /// 获取用户Id。
    /// </summary>
    public long UserId => GetValue<long>(ClaimTypes.NameIdentifier);

    /// <summary>
    /// 获取用户租户Id。
    /// </summary>
    public long TenantId => GetValue<long>("http://schemas.xmlsoap.org/ws/2009/09/identity/claims/ExampleUser/account/TenantId");

    /// <summary>
    /// 获取用户账户。
    /// </summary>
    public string Account => GetValue("http://schemas.xmlsoap.org/ws/2009/09/identity/claims/ExampleUser/account/nickname");

    /// <summary>
    /// 获取用户真实姓名
    /// </summary>
    public string RealName
    {
        get
        {
            var realName = GetValue("http://schemas.xmlsoap.org/ws/2009/09/identity/claims/ExampleUser/account/realname");
            // IsNullOrWhiteSpace means a blank real name, such as a single space, also falls back
            // to the nickname claim.
            return string.IsNullOrWhiteSpace(realName) ? GetValue("http://schemas.xmlsoap.org/ws/2009/09/identity/claims/ExampleUser/account/nickname") : realName;
        }
    }

    /// <summary>
    /// 是否是超级管理员（企业管理员）
    /// </summary>
    public bool IsSuperAdmin => IsSuperAdminPrivate();

    /// <summary>
    /// 获取一个值，该值指定企业Id
    /// </summary>
    public long OwnerId => GetValue<long>("http://schemas.xmlsoap.org/ws/2009/09/identity/claims/ExampleUser/account/ownerid");

    /// <summary>
    /// 获取一个值，该值指定企业名称
    /// </summary>
    public string OwnerName => GetValue("http://schemas.xmlsoap.org/ws/2009/09/identity/claims/ExampleUser/account/ownername");

    /// <summary>
    /// 获取用户的访问Project, 企业管理员可通过切换project保存时查看服务器的其它project数据
    /// </summary>
    public long ProjectId => GetProjectId();

    /// <summary>
    /// 获取一个值，该值指定Project名称
    /// </summary>
    public string ProjectName => GetProjectName();

    /// <summary>
    /// 获取一个值，该值指定团队Id
    /// </summary>
    public long CorpId => GetValue<long>("http://schemas.xmlsoap.org/ws/2009/09/identity/claims/ExampleUser/account/corpid");

    /// <summary>
    /// 获取一个值，该值指定团队名称
    /// </summary>
    public string CorpName => GetValue("http://schemas.xmlsoap.org/ws/2009/09/identity/claims/ExampleUser/account/corpname");

    /// <summary>
    /// 获取一个值，该值指定人员所属分组Id
    /// </summary>
    public long TeamId => GetValue<long>("http://schemas.xmlsoap.org/ws/2009/09/identity/claims/ExampleUser/account/teamid");

    /// <summary>
    /// 获取一个值，该值指定人员所属分组名称
    /// </summary>
    public string TeamName => GetValue("http://schemas.xmlsoap.org/ws/2009/09/identity/claims/ExampleUser/account/teamname");

    /// <summary>
    /// 获取一个值，该值指定用户管辖的分组编号集合
    /// </summary>
    public IEnumerable<long> ManageTeamIds => GetValue<IEnumerable<long>>("http://schemas.xmlsoap.org/ws/2009/09/identity/claims/ExampleUser/manage/teamids");

    /// <summary>
    /// 获取一个值，该值指定用户管辖的分组名称集合
    /// </summary>
    public IEnumerable<string> ManageTeamNames => GetValue<IEnumerable<string>>("http://schemas.xmlsoap.org/ws/2009/09/identity/claims/ExampleUser/manage/teamnames");

    /// <summary>
    /// 获取一个值，该值指定微信公众号OpenId
    /// </summary>
    public string OpenId => GetValue("http://schemas.xmlsoap.org/ws/2009/09/identity/claims/ExampleUser/account/openid");

    /// <summary>
    /// 获取一个值，该值指定userId的手机号
    /// </summary>
    public string Phone => GetValue(ClaimTypes.MobilePhone);

    /// <summary>
    /// 初始化构造函数。
    /// </summary>
    /// <param name="httpContextAccessor">用于访问 HTTP 上下文的访问器。</param>
    public UserManager(IHttpContextAccessor httpContextAccessor)
    {
        _httpContextAccessor = httpContextAccessor;
    }

    /// <summary>
    /// 获取指定声明类型的声明。
    /// </summary>
    /// <typeparam name="TValue">要获取的声明值的类型。</typeparam>
    /// <param name="claimType">声明类型。</param>
    /// <returns><typeparamref name="TValue"/> 声明值。</returns>
    public TValue? GetValue<TValue>(string claimType)
    {
        // The HttpContext extension is called on every access and nothing is cached, so values
        // track the current request. Without a context the default is returned, which is null for
        // the IEnumerable properties.
        return _httpContextAccessor?.HttpContext != null ? _httpContextAccessor.HttpContext.GetValue<TValue>(claimType) : default!;
    }

    /// <summary>
    /// 获取指定声明类型的声明。
    /// </summary>
    /// <param name="claimType">声明类型。</param>
    /// <returns><see cref="string"/> 声明值。</returns>
    public string GetValue(string claimType)
    {
        // Turns a missing claim into an empty string, so the string properties never return null.
        return GetValue<string>(claimType) ?? string.Empty;
    }

    private long GetProjectId()
    {
        var projectId = GetValue<long>("http://schemas.xmlsoap.org/ws/2009/09/identity/claims/ExampleUser/account/projectid");
        // A zero from the first claim, for example when it is absent, falls back to the value
        // looked up under the plain key ProjectId. If both are absent, the result is 0.
        return projectId != 0 ? projectId : GetValue<long>("ProjectId");
    }

    private string GetProjectName()
    {
        var projectName = GetValue("http://schemas.xmlsoap.org/ws/2009/09/identity/claims/ExampleUser/account/projectname");
        // The header fallback runs only when the claim is blank and a request is present.
        if (string.IsNullOrWhiteSpace(projectName) && _httpContextAccessor?.HttpContext?.Request is not null)
        {
            // A missing header is treated like an empty value.
            if (!_httpContextAccessor.HttpContext.Request.Headers.TryGetValue("ProjectName", out var headerValue))
                headerValue = string.Empty;

            // The header value is URL-decoded, so My%20Project becomes My Project. This lets
            // clients send names with non-ASCII characters in a header.
            if (!string.IsNullOrWhiteSpace(headerValue))
                projectName = System.Web.HttpUtility.UrlDecode(headerValue);
        }

        // The result can still be empty when neither the claim nor the header supplies a name.
        return projectName;
    }

    private bool IsSuperAdminPrivate()
    {
        // Without an HttpContext the user is never treated as a super admin.
        return _httpContextAccessor?.HttpContext is not null && _httpContextAccessor.HttpContext.IsSuperAdmin();
    }
}
