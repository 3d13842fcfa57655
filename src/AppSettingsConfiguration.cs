using Furion;

/// <summary>
/// 配置类
/// </summary>
public class AppSettingsConfiguration
{
    /// <summary>
    /// 获取或设置用于配置应用程序设置的选项
    /// </summary>
    /// <remarks>该属性用于访问或修改应用程序的配置选项。</remarks>

    public AppSettingsOptions? AppSettings { get; set; }
}
