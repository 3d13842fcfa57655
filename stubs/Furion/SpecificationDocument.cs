/*
 * 替身：Furion 框架的规范化文档（Swagger）部分，交由 Swashbuckle.AspNetCore。
 */
namespace Furion.SpecificationDocument;

/// <summary>
/// 规范化文档配置
/// </summary>
public sealed class SpecificationDocumentSettingsOptions
{
    /// <summary>
    /// 文档路由前缀
    /// </summary>
    public string RoutePrefix { get; set; } = string.Empty;
}

/// <summary>
/// 文档分组
/// </summary>
public sealed class SpecificationOpenApiGroup
{
    /// <summary>
    /// 文档 JSON 路由
    /// </summary>
    public string RouteTemplate { get; init; } = string.Empty;

    /// <summary>
    /// 标题
    /// </summary>
    public string Title { get; init; } = string.Empty;
}

/// <summary>
/// 规范化文档构建器
/// </summary>
public static class SpecificationDocumentBuilder
{
    /// <summary>
    /// 默认分组名
    /// </summary>
    internal const string DefaultGroup = "Default";

    /// <summary>
    /// 获取文档分组
    /// </summary>
    public static IEnumerable<SpecificationOpenApiGroup> GetOpenApiGroups() =>
        [new SpecificationOpenApiGroup { RouteTemplate = $"swagger/{DefaultGroup}/swagger.json", Title = DefaultGroup }];
}
