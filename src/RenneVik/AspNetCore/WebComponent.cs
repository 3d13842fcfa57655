/*
 * Applies host-wide logging and Kestrel settings when the component is loaded with the
 * WebApplicationBuilder. Load is virtual, so derived components can replace or extend it.
 */
using Microsoft.AspNetCore.Server.Kestrel.Core;

namespace RenneVik.AspNetCore;

/// <summary>
/// 表示一个 Web 组件的基础类。
/// Web组件一般为第三方组件，对应库类的Furion 组件一般为 .NET 自带的组件和 Furion 组件/Web组件的区别和作用
/// </summary>
public class WebComponent : IWebComponent
{
    public virtual void Load(WebApplicationBuilder builder, ComponentContext componentContext)
    {
        // Drops every entry whose category starts with Microsoft.Hosting or Microsoft.AspNetCore,
        // whatever its level, and otherwise keeps Information and above. For example, a Warning
        // from Microsoft.AspNetCore.Routing is dropped, and so is a Debug entry from application
        // code.
        builder.Logging.AddFilter((provider, category, logLevel) =>
        {
            // 排除特定日志输出
            if (new string[] { "Microsoft.Hosting", "Microsoft.AspNetCore" }.Any(u => category.StartsWith(u)))
            {
                return false;
            }

            // 排除 Information 以下级别的日志
            return logLevel >= LogLevel.Information;
        });

        builder.WebHost.ConfigureKestrel(u =>
        {
            u.Limits.KeepAliveTimeout = TimeSpan.FromMinutes(30);
            u.Limits.RequestHeadersTimeout = TimeSpan.FromSeconds(30);
            // Kestrel rejects request bodies larger than 30,000,000 bytes, about 28.6 MiB, with
            // status 413.
            u.Limits.MaxRequestBodySize = 30_000_000; // 请求体大小上限约 30 MB
        });
    }
}
