/*
 * 替身：Furion 框架的宿主部分（App、RunOptions、AppStartup 等）。
 * Furion 在此环境无法获取，这里仅实现本项目调用到的成员，交由 ASP.NET Core 完成实际工作。
 */
using Microsoft.Extensions.Options;

namespace Furion;

/// <summary>
/// 全局应用类
/// </summary>
public static class App
{
    /// <summary>
    /// 应用配置
    /// </summary>
    public static IConfiguration Configuration { get; internal set; } = default!;

    /// <summary>
    /// 根服务提供器
    /// </summary>
    internal static IServiceProvider? RootServices { get; set; }

    /// <summary>
    /// 扫描到的程序集中可实例化的类
    /// </summary>
    internal static IReadOnlyList<Type> EffectiveTypes { get; set; } = [];

    /// <summary>
    /// 获取服务：有请求时取请求的服务，否则取根服务
    /// </summary>
    public static T? GetService<T>() where T : class
    {
        var services = RootServices?.GetService<IHttpContextAccessor>()?.HttpContext?.RequestServices ?? RootServices;
        return services?.GetService<T>();
    }

    /// <summary>
    /// 获取选项
    /// </summary>
    public static T? GetOptions<T>() where T : class => GetService<IOptions<T>>()?.Value;

    /// <summary>
    /// 获取配置节绑定的对象
    /// </summary>
    public static T? GetConfig<T>(string path, bool loadPostConfigure = false) => Configuration.GetSection(path).Get<T>();
}

/// <summary>
/// 应用配置选项（AppSettings 节）
/// </summary>
public sealed class AppSettingsOptions
{
    /// <summary>
    /// 支持的包名前缀
    /// </summary>
    public string[]? SupportPackageNamePrefixs { get; set; }

    /// <summary>
    /// 外部程序集
    /// </summary>
    public string[]? ExternalAssemblies { get; set; }

    /// <summary>
    /// 排除的程序集
    /// </summary>
    public string[]? ExcludeAssemblies { get; set; }
}

/// <summary>
/// 应用启动基类，派生类的 ConfigureServices 与 Configure 由宿主调用
/// </summary>
public abstract class AppStartup
{
}

/// <summary>
/// 启动类排序特性，数值越大越先执行
/// </summary>
[AttributeUsage(AttributeTargets.Class)]
public sealed class AppStartupAttribute(int order) : Attribute
{
    /// <summary>
    /// 排序
    /// </summary>
    public int Order { get; } = order;
}

/// <summary>
/// Web 组件
/// </summary>
public interface IWebComponent
{
    /// <summary>
    /// 装载组件
    /// </summary>
    void Load(WebApplicationBuilder builder, ComponentContext componentContext);
}

/// <summary>
/// 组件上下文
/// </summary>
public sealed class ComponentContext
{
}

/// <summary>
/// 注入选项
/// </summary>
public sealed class InjectOptions
{
    internal List<Action<HostBuilderContext, IConfigurationBuilder>> AppConfigurations { get; } = [];

    /// <summary>
    /// 配置应用配置
    /// </summary>
    public void ConfigureAppConfiguration(Action<HostBuilderContext, IConfigurationBuilder> configure) => AppConfigurations.Add(configure);
}

/// <summary>
/// 运行选项
/// </summary>
public sealed class RunOptions
{
    /// <summary>
    /// 默认选项（每次新建）
    /// </summary>
    public static RunOptions Default => new();

    internal List<Action<WebApplicationBuilder, InjectOptions>> Injects { get; } = [];

    internal List<IWebComponent> Components { get; } = [];

    /// <summary>
    /// 配置注入
    /// </summary>
    public RunOptions ConfigureInject(Action<WebApplicationBuilder, InjectOptions> configure)
    {
        Injects.Add(configure);
        return this;
    }

    /// <summary>
    /// 添加 Web 组件
    /// </summary>
    public RunOptions AddWebComponent<TComponent>() where TComponent : class, IWebComponent, new()
    {
        Components.Add(new TComponent());
        return this;
    }
}
