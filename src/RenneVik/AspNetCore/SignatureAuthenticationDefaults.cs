namespace RenneVik.AspNetCore;

/// <summary>
/// 用户授权的默认方案
/// </summary>
public static class SignatureAuthenticationDefaults
{
    /// <summary>
    /// 授权认证操作
    /// </summary>
    public const string AuthenticationScheme = "Signature";

    /// <summary>
    /// 授权认证操作错误消息缓存
    /// </summary>
    public const string AuthenticateFailMsgKey = "SignatureAuthenticateFailMsg";
}
