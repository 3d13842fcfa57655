namespace RenneVik.AspNetCore.Configuration;

/// <summary>
/// 表示默认请求处理的配置选项类 (<see cref="DefaultRequestOptions"/>) 。
/// </summary>
public class DefaultRequestOptions
{
    /// <summary>
    /// 获取或设置默认请求的处理消息。
    /// </summary>
    /// <value>缺省请求消息。</value>
    public string DefaultMessage { get; set; } = "已处理缺省请求";

    /// <summary>
    /// 指示是否记录请求日志。
    /// </summary>
    public bool LogRequests { get; set; } = true;
}
