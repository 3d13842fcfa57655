/*
 * 替身：IGeekFan.AspNetCore.Knife4jUI 文档界面，交由 Swashbuckle 的 SwaggerUI 提供页面。
 */
using Swashbuckle.AspNetCore.SwaggerUI;

namespace IGeekFan.AspNetCore.Knife4jUI;

/// <summary>
/// Knife4UI 选项（RoutePrefix、SwaggerEndpoint 沿用 SwaggerUI 选项）
/// </summary>
public class Knife4UIOptions : SwaggerUIOptions
{
}

/// <summary>
/// Knife4UI 中间件扩展
/// </summary>
public static class Knife4UIBuilderExtensions
{
    /// <summary>
    /// 在选项的路由前缀处提供文档页面
    /// </summary>
    public static IApplicationBuilder UseKnife4UI(this IApplicationBuilder app, Action<Knife4UIOptions> setupAction)
    {
        var options = new Knife4UIOptions();
        setupAction(options);
        return app.UseSwaggerUI(options);
    }
}
