/*
 * 替身：Furion 框架的中间件扩展（状态码规范化、规范化文档、跨域、多语言、SignalR 集线器）。
 */
using Furion;
using Furion.Authorization;
using Furion.SpecificationDocument;
using Furion.UnifyResult;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Abstractions;
using Microsoft.AspNetCore.SignalR;

namespace Microsoft.AspNetCore.Builder;

/// <summary>
/// Furion 中间件扩展
/// </summary>
public static class FurionApplicationBuilderExtensions
{
    /// <summary>
    /// 未开始的 401、403 响应交给规范化提供器；授权异常的结果在此发送
    /// </summary>
    public static IApplicationBuilder UseUnifyResultStatusCodes(this IApplicationBuilder app) => app.Use(async (context, next) =>
    {
        await next();
        if (context.Response.HasStarted || context.Response.StatusCode is not (StatusCodes.Status401Unauthorized or StatusCodes.Status403Forbidden)) return;

        if (context.Items[AppAuthorizeHandler.ResultKey] is IActionResult result)
            await result.ExecuteResultAsync(new ActionContext(context, context.GetRouteData(), new ActionDescriptor()));
        else
            await context.RequestServices.GetRequiredService<IUnifyResultProvider>().OnResponseStatusCodes(context, context.Response.StatusCode, new UnifyResultSettingsOptions());
    });

    /// <summary>
    /// 提供 Swagger JSON 与 Swagger UI，路由前缀为空时在站点根目录
    /// </summary>
    public static IApplicationBuilder UseInject(this IApplicationBuilder app, string routePrefix) => app.UseSwagger().UseSwaggerUI(options =>
    {
        options.RoutePrefix = routePrefix;
        foreach (var group in SpecificationDocumentBuilder.GetOpenApiGroups())
            options.SwaggerEndpoint("/" + group.RouteTemplate, group.Title);
    });

    /// <summary>
    /// 启用跨域
    /// </summary>
    public static IApplicationBuilder UseCorsAccessor(this IApplicationBuilder app) => app.UseCors();

    /// <summary>
    /// 启用请求多语言
    /// </summary>
    public static IApplicationBuilder UseAppLocalization(this IApplicationBuilder app) => app.UseRequestLocalization();

    /// <summary>
    /// 将扫描到的程序集中每个集线器映射到“/类名”
    /// </summary>
    public static void MapHubs(this IEndpointRouteBuilder endpoints)
    {
        var mapHub = typeof(HubEndpointRouteBuilderExtensions).GetMethod(nameof(HubEndpointRouteBuilderExtensions.MapHub), 1, [typeof(IEndpointRouteBuilder), typeof(string)])!;
        // Unlike Furion, which maps only hubs marked with its MapHub attribute at the path that
        // attribute gives, this stub maps every Hub subclass among the scanned types to "/" plus
        // its class name.
        foreach (var hub in App.EffectiveTypes.Where(type => typeof(Hub).IsAssignableFrom(type)))
            mapHub.MakeGenericMethod(hub).Invoke(null, [endpoints, "/" + hub.Name]);
    }
}
