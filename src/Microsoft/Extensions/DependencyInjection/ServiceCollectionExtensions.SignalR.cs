/*
 * Registers SignalR with fixed hub options and the Newtonsoft.Json hub protocol, handing the
 * protocol's payload serializer settings to the caller's callback to adjust.
 */
using Microsoft.AspNetCore.SignalR;
using Newtonsoft.Json;

namespace Microsoft.Extensions.DependencyInjection;

/// <summary>
/// SignalR 拓展包
/// </summary>
public static partial class ServiceCollectionExtensions
{
    /// <summary>
    /// 注册SignalR服务并配置SignalR Hub选项和Newtonsoft.Json设置
    /// </summary>
    /// <param name="services">IServiceCollection对象，用于注册服务</param>
    /// <param name="setNewtonsoftJsonSetting">设置Newtonsoft.Json的回调方法</param>
    /// <returns>IServiceCollection对象</returns>
    public static IServiceCollection AddSignalR( this IServiceCollection services, Action<JsonSerializerSettings> setNewtonsoftJsonSetting )
    {
        _ = services.AddSignalR( ( options ) =>
        {
            options.EnableDetailedErrors = true;
            options.ClientTimeoutInterval = TimeSpan.FromMinutes( 2 );
            options.KeepAliveInterval = TimeSpan.FromMinutes( 1 );
            // 10485760 bytes is 10 × 1024 × 1024, so one incoming hub message may be up to 10 MB.
            options.MaximumReceiveMessageSize = 10485760;
        } ).AddNewtonsoftJsonProtocol( options =>
        {
            // The callback edits the protocol's own settings object, so its changes apply to hub
            // payloads.
            setNewtonsoftJsonSetting( options.PayloadSerializerSettings );
        } );

        return services;
    }
}
