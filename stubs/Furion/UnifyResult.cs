/*
 * 替身：Furion 框架的规范化结果（UnifyResult）部分。
 * MVC 过滤器把动作结果、未处理异常和模型验证失败交给 IUnifyResultProvider，并发送其返回的结果。
 */
using Furion.DataValidation;
using Furion.FriendlyException;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;

namespace Furion.UnifyResult;

/// <summary>
/// 规范化结果提供器
/// </summary>
public interface IUnifyResultProvider
{
    /// <summary>
    /// 异常返回值
    /// </summary>
    IActionResult OnException(ExceptionContext context, ExceptionMetadata metadata);

    /// <summary>
    /// 成功返回值
    /// </summary>
    IActionResult OnSucceeded(ActionExecutedContext context, object data);

    /// <summary>
    /// 验证失败返回值
    /// </summary>
    IActionResult OnValidateFailed(ActionExecutingContext context, ValidationMetadata metadata);

    /// <summary>
    /// 特定状态码返回值
    /// </summary>
    Task OnResponseStatusCodes(HttpContext context, int statusCode, UnifyResultSettingsOptions unifyResultSettings = null!);

    /// <summary>
    /// 授权异常返回值
    /// </summary>
    IActionResult OnAuthorizeException(DefaultHttpContext context, ExceptionMetadata metadata);
}

/// <summary>
/// 规范化模型特性
/// </summary>
[AttributeUsage(AttributeTargets.Class)]
public sealed class UnifyModelAttribute(Type modelType) : Attribute
{
    /// <summary>
    /// 模型类型
    /// </summary>
    public Type ModelType { get; } = modelType;
}

/// <summary>
/// 规范化结果设置
/// </summary>
public sealed class UnifyResultSettingsOptions
{
}

/// <summary>
/// 规范化结果上下文
/// </summary>
public static class UnifyContext
{
    /// <summary>
    /// 请求中附加数据的键
    /// </summary>
    private const string ExtrasKey = "UNIFY_RESULT_EXTRAS";

    /// <summary>
    /// 获取应用配置的 MVC Newtonsoft 序列化设置
    /// </summary>
    public static JsonSerializerSettings GetSerializerSettings(FilterContext context) => GetSerializerSettings(context.HttpContext);

    /// <summary>
    /// 获取应用配置的 MVC Newtonsoft 序列化设置
    /// </summary>
    public static JsonSerializerSettings GetSerializerSettings(HttpContext context) =>
        context.RequestServices.GetRequiredService<IOptions<MvcNewtonsoftJsonOptions>>().Value.SerializerSettings;

    /// <summary>
    /// 设置响应状态码
    /// </summary>
    public static void SetResponseStatusCodes(HttpContext context, int statusCode, UnifyResultSettingsOptions? settings) => context.Response.StatusCode = statusCode;

    /// <summary>
    /// 读取当前请求的附加数据，没有时为 null
    /// </summary>
    public static object? Take()
    {
        var httpContext = App.GetService<IHttpContextAccessor>()?.HttpContext;
        return httpContext != null && httpContext.Items.TryGetValue(ExtrasKey, out var extras) ? extras : null;
    }
}

/// <summary>
/// 规范化结果过滤器
/// </summary>
internal sealed class UnifyResultFilter(IUnifyResultProvider provider) : IAsyncActionFilter, IExceptionFilter
{
    public async Task OnActionExecutionAsync(ActionExecutingContext context, ActionExecutionDelegate next)
    {
        if (!context.ModelState.IsValid)
        {
            var errors = context.ModelState.Where(entry => entry.Value!.Errors.Count > 0)
                .ToDictionary(entry => entry.Key, entry => entry.Value!.Errors.Select(error => error.ErrorMessage).ToArray());
            context.Result = provider.OnValidateFailed(context, new ValidationMetadata { StatusCode = StatusCodes.Status400BadRequest, ValidationResult = errors });
            return;
        }

        var executed = await next();
        // In this stub, every action result goes to OnSucceeded, and its data is null unless it is
        // an ObjectResult. Furion leaves actions marked NonUnify, and results such as file
        // results, as they are.
        if (executed.Exception == null || executed.ExceptionHandled)
            executed.Result = provider.OnSucceeded(executed, (executed.Result as ObjectResult)?.Value!);
    }

    public void OnException(ExceptionContext context)
    {
        var statusCode = context.Exception is BadHttpRequestException badRequest ? badRequest.StatusCode : StatusCodes.Status500InternalServerError;
        context.Result = provider.OnException(context, new ExceptionMetadata { StatusCode = statusCode, Exception = context.Exception });
        context.ExceptionHandled = true;
    }
}
