namespace RenneVik.Enums;

/// <summary>
/// 客户端类型
/// </summary>
public enum ClientType
{
    /// <summary>
    /// 电脑端
    /// </summary>
    PC,

    /// <summary>
    /// 安卓端
    /// </summary>
    Android,

    /// <summary>
    /// 苹果端
    /// </summary>
    IOS,

    /// <summary>
    /// 微信端
    /// </summary>
    WeChat
}
