/*
 * 替身：Furion 框架的服务注册扩展（规范化结果、规范化文档、跨域）。
 */
using Furion.SpecificationDocument;
using Furion.UnifyResult;
using Microsoft.AspNetCore.Mvc;
using Microsoft.OpenApi;

namespace Microsoft.Extensions.DependencyInjection;

/// <summary>
/// Furion 服务注册扩展
/// </summary>
public static class FurionServiceCollectionExtensions
{
    /// <summary>
    /// 注册规范化结果提供器及其过滤器
    /// </summary>
    public static IServiceCollection AddUnifyResult<TProvider>(this IServiceCollection services) where TProvider : class, IUnifyResultProvider
    {
        services.AddSingleton<IUnifyResultProvider, TProvider>();
        services.Configure<ApiBehaviorOptions>(options => options.SuppressModelStateInvalidFilter = true);
        services.Configure<MvcOptions>(options => options.Filters.Add<UnifyResultFilter>());
        return services;
    }

    /// <summary>
    /// 注册规范化文档
    /// </summary>
    public static IServiceCollection AddInject(this IServiceCollection services) =>
        services.AddSwaggerGen(options => options.SwaggerDoc(SpecificationDocumentBuilder.DefaultGroup, new OpenApiInfo { Title = SpecificationDocumentBuilder.DefaultGroup }));

    /// <summary>
    /// 注册跨域策略
    /// </summary>
    public static IServiceCollection AddCorsAccessor(this IServiceCollection services) =>
        services.AddCors(options => options.AddDefaultPolicy(policy => policy.AllowAnyOrigin().AllowAnyHeader().AllowAnyMethod()));
}
