/*
 * 替身：Furion 框架的 Serve.Run 宿主启动。
 * 按顺序：创建 WebApplication、应用注入回调的配置、装载 Web 组件、扫描程序集中的 AppStartup
 * 调用 ConfigureServices，构建后在管道建立时（IStartupFilter）调用各启动类的 Configure。
 */
using System.Reflection;
using Furion.DependencyInjection;

namespace Furion;

/// <summary>
/// 应用启动
/// </summary>
public static class Serve
{
    /// <summary>
    /// 构建并运行应用，命令行参数传给构建器
    /// </summary>
    public static void Run(RunOptions options) => Build(options, Environment.GetCommandLineArgs()[1..]).Run();

    /// <summary>
    /// 构建应用
    /// </summary>
    private static WebApplication Build(RunOptions options, string[] args)
    {
        // In this stub, Assembly.GetTypes keeps non-public classes too, such as AppStartupFilter
        // below. Furion's scan keeps only public types and skips those marked SuppressSniffer.
        var builder = WebApplication.CreateBuilder(args);
        App.Configuration = builder.Configuration;

        foreach (var configure in options.Injects)
        {
            var injectOptions = new InjectOptions();
            configure(builder, injectOptions);
            var context = new HostBuilderContext(new Dictionary<object, object>()) { Configuration = builder.Configuration, HostingEnvironment = builder.Environment };
            injectOptions.AppConfigurations.ForEach(action => action(context, builder.Configuration));
        }

        options.Components.ForEach(component => component.Load(builder, new ComponentContext()));

        var types = GetAssemblies(builder).SelectMany(assembly => assembly.GetTypes()).Where(type => type.IsClass && !type.IsAbstract).ToList();
        App.EffectiveTypes = types;

        builder.Services.AddHttpContextAccessor();
        foreach (var type in types.Where(type => typeof(IScoped).IsAssignableFrom(type)))
        {
            foreach (var service in type.GetInterfaces().Where(service => service.Namespace != typeof(IScoped).Namespace))
                builder.Services.AddScoped(service, type);
        }

        var startups = types.Where(type => typeof(AppStartup).IsAssignableFrom(type))
            .OrderByDescending(type => type.GetCustomAttribute<AppStartupAttribute>()?.Order ?? 0)
            .Select(type => (AppStartup)Activator.CreateInstance(type)!)
            .ToList();
        foreach (var startup in startups)
            startup.GetType().GetMethod("ConfigureServices")?.Invoke(startup, [builder.Services]);
        builder.Services.AddTransient<IStartupFilter>(_ => new AppStartupFilter(startups));

        var app = builder.Build();
        App.RootServices = app.Services;
        return app;
    }

    /// <summary>
    /// 扫描程序集：入口程序集、其引用中名称以支持前缀开头的程序集、外部程序集，排除指定程序集
    /// </summary>
    private static List<Assembly> GetAssemblies(WebApplicationBuilder builder)
    {
        var settings = builder.Configuration.GetSection("AppSettings").Get<AppSettingsOptions>() ?? new AppSettingsOptions();
        var prefixes = settings.SupportPackageNamePrefixs ?? [];
        var excludes = settings.ExcludeAssemblies ?? [];
        var entry = Assembly.Load(builder.Environment.ApplicationName);

        return new[] { entry }
            .Concat(entry.GetReferencedAssemblies().Where(name => prefixes.Any(prefix => name.Name!.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))).Select(Assembly.Load))
            .Concat((settings.ExternalAssemblies ?? []).Select(Assembly.Load))
            .Where(assembly => !excludes.Contains(assembly.GetName().Name, StringComparer.OrdinalIgnoreCase))
            .Distinct()
            .ToList();
    }

    /// <summary>
    /// 建立管道时调用各启动类的 Configure，参数从容器中获取
    /// </summary>
    private sealed class AppStartupFilter(List<AppStartup> startups) : IStartupFilter
    {
        public Action<IApplicationBuilder> Configure(Action<IApplicationBuilder> next) => app =>
        {
            foreach (var startup in startups)
            {
                var method = startup.GetType().GetMethod("Configure");
                method?.Invoke(startup, method.GetParameters()
                    .Select(parameter => parameter.ParameterType == typeof(IApplicationBuilder) ? app : app.ApplicationServices.GetRequiredService(parameter.ParameterType))
                    .ToArray());
            }
            next(app);
        };
    }
}
