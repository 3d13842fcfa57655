/*
 * Checks authentication and authorization against the running app. Tokens are HS256 JWTs built
 * here, or plain strings placed in TestCache. The tests cover the 401 and 403 envelopes, role
 * checks, and how claims and the ProjectId header come back through /test/me. They also check how
 * GetClientInfo reads the client type from a User-Agent.
 */
using System.IdentityModel.Tokens.Jwt;
using System.Net;
using System.Net.Http.Headers;
using System.Security.Claims;
using System.Text;
using Microsoft.AspNetCore.Authentication;
using Microsoft.IdentityModel.Tokens;
using Newtonsoft.Json.Linq;
using RenneVik.Enums;

namespace RenneVik.AspNetCore.Tests;

[Collection("app")]
public class AuthTests(AppFixture app)
{
    /// <summary>
    /// Prefix joined to the custom claim names below, e.g. ClaimRoot +
    /// "ExampleUser/account/ownerid".
    /// </summary>
    private const string ClaimRoot = "http://schemas.xmlsoap.org/ws/2009/09/identity/claims/";

    /// <summary>
    /// Signs with a fixed symmetric key, with "tests" as both issuer and audience and a five-minute
    /// expiry, so every token is fresh when a test runs.
    /// </summary>
    private static string Jwt(params Claim[] claims) => new JwtSecurityTokenHandler().WriteToken(new JwtSecurityToken("tests", "tests", claims,
        expires: DateTime.UtcNow.AddMinutes(5),
        signingCredentials: new SigningCredentials(new SymmetricSecurityKey(Encoding.UTF8.GetBytes("tests-signing-key-0123456789abcdef0123456789")), SecurityAlgorithms.HmacSha256)));

    /// <summary>
    /// The Authorization and ProjectId headers are added only when their argument is non-null; a
    /// null token sends an anonymous request.
    /// </summary>
    private async Task<HttpResponseMessage> Get(string path, string? token, string? projectId = null)
    {
        var request = new HttpRequestMessage(HttpMethod.Get, path);
        if (token != null) request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
        if (projectId != null) request.Headers.Add("ProjectId", projectId);
        return await app.Client.SendAsync(request);
    }

    [Fact]
    public async Task Status_envelopes_and_the_jwt_handler_pipeline()
    {
        // With no token, the 401 body carries a message text rather than an empty response.
        var anonymous = await Get("/test/me", null);
        Assert.Equal(HttpStatusCode.Unauthorized, anonymous.StatusCode);
        Assert.Equal("401 登录已过期，请重新登录", (string?)JObject.Parse(await anonymous.Content.ReadAsStringAsync())["message"]);

        var token = Jwt(new Claim(ClaimTypes.NameIdentifier, "1"));
        // The token is valid, but Forbid() in the action makes the response 403, and the
        // envelope's errorCode matches it.
        var forbidden = await Get("/test/forbidden", token);
        Assert.Equal(HttpStatusCode.Forbidden, forbidden.StatusCode);
        Assert.Equal(403, (int)JObject.Parse(await forbidden.Content.ReadAsStringAsync())["errorCode"]!);

        // PC 端非超级管理员须具备终点声明的角色
        Assert.Equal(HttpStatusCode.Forbidden, (await Get("/test/admin", token)).StatusCode);
        // The same user with a Role claim of "Admin" passes [Authorize(Roles = "Admin")].
        Assert.Equal(HttpStatusCode.OK, (await Get("/test/admin", Jwt(new Claim(ClaimTypes.NameIdentifier, "1"), new Claim(ClaimTypes.Role, "Admin")))).StatusCode);
    }

    [Fact]
    public async Task Jwt_claims_and_headers_reach_the_user_manager()
    {
        // The teamids claim holds a JSON array as text, and the account type claim is
        // "superadmin".
        var token = Jwt(new Claim(ClaimTypes.NameIdentifier, "42"),
            new Claim(ClaimRoot + "ExampleUser/account/ownerid", "7"),
            new Claim(ClaimRoot + "ExampleUser/manage/teamids", "[3,4]"),
            new Claim(ClaimRoot + "VelraTro/account/type", "superadmin"));
        // "99" travels only in the ProjectId header and is expected back as projectId.
        var me = JObject.Parse(await (await Get("/test/me", token, "99")).Content.ReadAsStringAsync())["data"]!;

        Assert.Equal(("42", "7", "99", true), ((string?)me["userId"], (string?)me["ownerId"], (string?)me["projectId"], (bool)me["isSuperAdmin"]!));
        // The "[3,4]" claim comes back as an array whose items read as the strings "3" and "4".
        Assert.Equal(["3", "4"], me["manageTeamIds"]!.Values<string>());
    }

    [Fact]
    public async Task Cached_tokens_sign_in_only_when_the_cache_holds_a_ticket()
    {
        var principal = new ClaimsPrincipal(new ClaimsIdentity([new Claim(ClaimTypes.NameIdentifier, "5")], "cache"));
        // Stores a ticket under the raw token string. TestCache.Items is static and lives in the
        // same process as the app, so the app's ICache sees the entry.
        TestCache.Items["A1b2C3d4E5f6G7h8I9j0K1l2M3n4O5p6"] = new AuthenticationTicket(principal, "cache");

        var known = await Get("/test/me", "A1b2C3d4E5f6G7h8I9j0K1l2M3n4O5p6");
        Assert.Equal("5", (string?)JObject.Parse(await known.Content.ReadAsStringAsync())["data"]!["userId"]);
        // A token of the same 32-character shape with no cache entry and no JWT form gets 401.
        Assert.Equal(HttpStatusCode.Unauthorized, (await Get("/test/me", "Zz000000000000000000000000000000")).StatusCode);
    }

    [Fact]
    public void Client_type_is_told_from_the_user_agent()
    {
        // Builds a bare DefaultHttpContext with only a User-Agent, so no server call is made.
        ClientType TypeOf(string userAgent)
        {
            var context = new DefaultHttpContext();
            context.Request.Headers.UserAgent = userAgent;
            return context.GetClientInfo().ClientType;
        }

        Assert.Equal(ClientType.PC, TypeOf("Mozilla/5.0 (Windows NT 10.0; Win64; x64)"));
        Assert.Equal(ClientType.Android, TypeOf("Mozilla/5.0 (Linux; Android 14)"));
        Assert.Equal(ClientType.IOS, TypeOf("Mozilla/5.0 (iPhone; CPU iPhone OS 17_0)"));
        // This agent also contains "iPhone", yet WeChat is expected, so MicroMessenger must take
        // precedence over the iOS match.
        Assert.Equal(ClientType.WeChat, TypeOf("Mozilla/5.0 (iPhone) MicroMessenger/8.0"));
    }
}
