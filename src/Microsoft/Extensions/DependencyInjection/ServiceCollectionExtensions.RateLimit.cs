/*
 * Registers AspNetCoreRateLimit options from configuration, then adds the matching middleware.
 * AddRateLimit binds each of the four sections that exists and records, in two static flags,
 * whether IP or client limiting is configured. UseRateLimiting reads only those flags, so it adds
 * nothing unless AddRateLimit ran first. The flags are process-wide and are never reset to false.
 */
using AspNetCoreRateLimit;
using Furion;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Configuration;

namespace Microsoft.Extensions.DependencyInjection;

/// <summary>
/// 速率限制 ServiceCollection 拓展类
/// </summary>
public static partial class ServiceCollectionExtensions
{
    /// <summary>
    /// 判断是否存在ip频率限制配置
    /// </summary>
    private static bool hasIpRateLimit;

    /// <summary>
    /// 判断是否存在客户端频率限制配置
    /// </summary>
    private static bool hasClientRateLimit;

    /// <summary>
    /// 添加 速率限制配置
    /// </summary>
    /// <param name="services">服务上下文</param>
    /// <returns></returns>
    public static IServiceCollection AddRateLimit( this IServiceCollection services )
    {
        // 加载配置
        var ipConfiguration = App.Configuration.GetSection( "IpRateLimiting" );
        // Only the options section turns IP limiting on; a policies section on its own is bound
        // but enables no middleware.
        if ( ipConfiguration.Exists() )
        {
            services.Configure<IpRateLimitOptions>( ipConfiguration );
            hasIpRateLimit = true;
        }

        var ipPolicyConfiguration = App.Configuration.GetSection( "IpRateLimitPolicies" );
        if ( ipPolicyConfiguration.Exists() )
        {
            services.Configure<IpRateLimitPolicies>( ipPolicyConfiguration );
        }

        var clientConfiguration = App.Configuration.GetSection( "ClientRateLimiting" );
        if ( clientConfiguration.Exists() )
        {
            services.Configure<ClientRateLimitOptions>( clientConfiguration );
            hasClientRateLimit = true;
        }

        var clientPolicyConfiguration = App.Configuration.GetSection( "ClientRateLimitPolicies" );
        if ( clientPolicyConfiguration.Exists() )
        {
            services.Configure<ClientRateLimitPolicies>( clientPolicyConfiguration );
        }

        // The in-memory counter stores and IRateLimitConfiguration are registered only when at
        // least one kind of limiting is on, because the middleware added by UseRateLimiting
        // resolves them.
        if ( hasIpRateLimit || hasClientRateLimit )
        {
            // 注册限流计数器
            services.AddInMemoryRateLimiting();

            // 注册集群配置
            services.AddSingleton<IRateLimitConfiguration, RateLimitConfiguration>();
        }

        return services;
    }

    /// <summary>
    /// 注入速率限制中间件
    /// </summary>
    /// <param name="app"></param>
    /// <returns></returns>
    public static IApplicationBuilder UseRateLimiting( this IApplicationBuilder app )
    {
        // When both sections exist, both middlewares are added, with IP limiting ahead of client
        // limiting in the pipeline.
        if ( hasIpRateLimit )
        {
            app.UseIpRateLimiting();
        }

        if ( hasClientRateLimit )
        {
            app.UseClientRateLimiting();
        }

        return app;
    }
}
