/*
 * Registers the fallback request handler's options and adds DefaultRequestMiddleware to the
 * pipeline. AddDefaultRequestHandler only configures DefaultRequestOptions.
 * UseDefaultRequestHandler adds the middleware only if IDefaultHttpRequestService can be resolved
 * from the root provider while the pipeline is built.
 */
using RenneVik.AspNetCore.Configuration;
using RenneVik.AspNetCore.Middlewares;
using RenneVik.Service;

namespace RenneVik.AspNetCore.Extensions;

/// <summary>
/// 配置和使用默认请求处理的扩展方法。
/// </summary>
public static class DefaultRequestMiddlewareExtensions
{
    /// <summary>
    /// 将默认请求处理器添加到服务集合中。
    /// </summary>
    /// <param name="services">服务集合，用于管理应用程序中的所有服务。</param>
    /// <param name="configureOptions">可选的配置选项回调，用于设置默认请求处理的选项。</param>
    /// <returns>返回配置后的服务集合。</returns>
    public static IServiceCollection AddDefaultRequestHandler(this IServiceCollection services, Action<DefaultRequestOptions>? configureOptions = null)
    {
        // 如果未提供自定义配置，则使用默认选项。
        services.Configure(configureOptions ?? (options => { }));
        // Configure with an empty lambda still registers the options type, so
        // DefaultRequestOptions resolves with its property defaults when no callback is given.
        return services;
    }

    /// <summary>
    /// 使用默认请求中间件。
    /// </summary>
    /// <param name="builder">应用程序构建器，用于配置请求管道。</param>
    /// <returns>返回配置后的应用程序构建器。</returns>
    public static IApplicationBuilder UseDefaultRequestHandler(this IApplicationBuilder builder)
    {
        // 检查是否已注册默认请求处理服务
        var service = builder.ApplicationServices.GetService<IDefaultHttpRequestService>();
        // The decision is made once, when the pipeline is built, not per request. If the service
        // is absent, the builder is returned unchanged.
        if (service != null)
            // 只有在服务已注册的情况下才添加中间件
            return builder.UseMiddleware<DefaultRequestMiddleware>();

        return builder;
    }
}
