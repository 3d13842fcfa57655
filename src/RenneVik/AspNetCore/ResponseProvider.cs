/*
 * Shapes MVC results that pass through Furion's unified-result pipeline into a Response envelope
 * carrying an error code, a localized message, extras from UnifyContext and a timestamp. The
 * success, exception, authorization and validation hooks each choose the status code and the error
 * source. They then funnel into the five-argument RESTfulResult, which picks the envelope shape
 * from the data's type and hands bool outcomes to the data-less overload. GetErrorCode maps
 * success to 0 and failure to an HTTP code, and GetMessage turns errors of any shape into a
 * localized string.
 */
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization;
using Furion;
using Furion.DataValidation;
using Furion.FriendlyException;
using Furion.JsonSerialization;
using Furion.UnifyResult;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using RenneVik.Enums;
using RenneVik.Response;
using Microsoft.AspNetCore.Http;

namespace RenneVik.AspNetCore;

/// <summary>
/// 统一规范化处理返回值
/// </summary>
[UnifyModel(typeof(Response<>))]
public class ResponseProvider : IUnifyResultProvider
{

    /// <summary>
    /// 异常返回值
    /// </summary>
    /// <param name="context"></param>
    /// <param name="metadata"></param>
    /// <returns></returns>
    public IActionResult OnException(ExceptionContext context, ExceptionMetadata metadata)
    {
        // Errors from the metadata win; otherwise the message of the metadata's exception, falling
        // back to the context's exception, becomes the error text.
        var errors = metadata?.Errors ?? (metadata.Exception ?? context.Exception)?.Message;
        Console.WriteLine("ResponseProvider -> OnException");

        // Data that is already an action result is returned as is and skips the envelope.
        if (metadata.Data is IActionResult actionResult)
            return actionResult;

        //    返回格式
        if (metadata.Data is bool succeeded)
            return new JsonResult(RESTfulResult(metadata.StatusCode, succeeded, errors),
                UnifyContext.GetSerializerSettings(context));
        // The existing result's declared type is passed on, so the envelope shape follows what the
        // action declared rather than the runtime type of Data.
        if (context.Result is ObjectResult result)
            return new JsonResult(RESTfulResult(metadata.StatusCode, true, metadata.Data, errors,
                    result.DeclaredType),
                UnifyContext.GetSerializerSettings(context));
        return new JsonResult(RESTfulResult(metadata.StatusCode, false, metadata.Data, errors),
            UnifyContext.GetSerializerSettings(context));
    }

    public async Task OnResponseStatusCodes(HttpContext context, int statusCode,
        UnifyResultSettingsOptions unifyResultSettings = null)
    {
        // 设置选项包装结果、规范化结果和异常信息
        UnifyContext.SetResponseStatusCodes(context, statusCode, unifyResultSettings);

        // UnifyContext is configured first; only 401 and 403 then get a fixed JSON body, written
        // with the app's MVC JSON options, and other codes leave the response untouched.
        switch (statusCode)
        {
            // 处理 401 状态码
            case StatusCodes.Status401Unauthorized:
                await context.Response.WriteAsJsonAsync(RESTfulResult(statusCode, false, "401 登录已过期，请重新登录"),
                    App.GetOptions<JsonOptions>()?.JsonSerializerOptions);
                break;
            // 处理 403 状态码
            case StatusCodes.Status403Forbidden:
                await context.Response.WriteAsJsonAsync(RESTfulResult(statusCode, false, "403 禁止访问，没有权限"),
                    App.GetOptions<JsonOptions>()?.JsonSerializerOptions);
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// 授权失败返回值
    /// </summary>
    /// <param name="metadata"></param>
    /// <returns></returns>
    public IActionResult OnAuthorizeException(DefaultHttpContext context, ExceptionMetadata metadata)
    {
        var errors = metadata?.Errors ?? metadata.Exception?.Message;
        Console.WriteLine("ResponseProvider -> OnAuthorizeException");
        // Always reported as a failure, using the metadata's status code.
        return new JsonResult(RESTfulResult(metadata.StatusCode, false, metadata.Data, errors),
            UnifyContext.GetSerializerSettings(context));
    }

    /// <summary>
    /// 成功返回值
    /// </summary>
    /// <param name="data"></param>
    /// <returns></returns>
    public IActionResult OnSucceeded(ActionExecutedContext context, object data)
    {
        var error = context?.Exception?.Message;
        Console.WriteLine("ResponseProvider -> OnSucceeded");

        if (data is IActionResult ac) return ac;

        //    坑：根据不同的结果类型，返回对应的 Response 格式
        if (context.Result is not ObjectResult result) return context.Result;
        // Results other than ObjectResult have already been returned unchanged, so a bool payload
        // here reports its own value as success, with status 200.
        if (data is bool succeeded)
            return new JsonResult(RESTfulResult(StatusCodes.Status200OK, succeeded, error), UnifyContext.GetSerializerSettings(context));
        if (context.Result is ObjectResult objectResult)
            return new JsonResult(RESTfulResult(StatusCodes.Status200OK, true, data, error, objectResult.DeclaredType),
                UnifyContext.GetSerializerSettings(context));
        return new JsonResult(RESTfulResult(StatusCodes.Status200OK, true, data, error),
            UnifyContext.GetSerializerSettings(context));
    }

    /// <summary>
    /// 验证失败返回值
    /// </summary>
    /// <param name="metadata">验证元数据</param>
    /// <returns></returns>
    public IActionResult OnValidateFailed(ActionExecutingContext context, ValidationMetadata metadata)
    {
        Console.WriteLine("ResponseProvider -> OnValidateFailed");
        // When the metadata has no status code, each branch uses 400. The ValidationResult serves
        // as the errors, which GetMessage serializes to JSON unless it is a string.
        if (metadata.Data is IActionResult actionResult)
            return actionResult;

        //    返回格式
        if (metadata.Data is bool succeeded)
            return new JsonResult(RESTfulResult(metadata.StatusCode ?? StatusCodes.Status400BadRequest, succeeded, metadata.ValidationResult),
                UnifyContext.GetSerializerSettings(context));
        if (context.Result is ObjectResult result)
            return new JsonResult(RESTfulResult(metadata.StatusCode ?? StatusCodes.Status400BadRequest, false, metadata.Data,
                    metadata.ValidationResult, result.DeclaredType),
                UnifyContext.GetSerializerSettings(context));
        return new JsonResult(RESTfulResult(metadata.StatusCode ?? StatusCodes.Status400BadRequest, false, metadata.Data, metadata.ValidationResult),
            UnifyContext.GetSerializerSettings(context));
    }

    #region 私有方法

    private object RESTfulResult(int statusCode, bool succeeded, object data = null, object errors = null,
        Type dataType = null)
    {
        var message = GetMessage(succeeded, errors);
        var type = succeeded ? ResponseType.Success : ResponseType.Error;
        var now = DateTime.Now;
        var extras = UnifyContext.Take();
        // An explicit declared type wins over the runtime type; with null data and no declared
        // type, the plain Response<object> at the end is used.
        dataType ??= data?.GetType();
        // 判断是否最终返回结果
        if (dataType is not null)
        {
            // A bool payload goes to the data-less overload with the bool itself deciding success,
            // and the outer error code is passed in as that call's status code.
            if (dataType == typeof(bool) || dataType == typeof(void))
                return RESTfulResult(GetErrorCode(type, statusCode), (bool)data, errors);
            // Simple types are checked before IEnumerable, so a type that is both gets the
            // single-value shape rather than the Items shape.
            if (dataType.IsSimpleType())
                return new Response<ValueResult<object>>
                {
                    ErrorCode = GetErrorCode(type, statusCode),
                    Message = message,
                    Data = new ValueResult<object>
                    {
                        Value = data
                    },
                    Type = type,
                    Extras = extras,
                    Time = now
                };
            if (typeof(System.Collections.IEnumerable).IsAssignableFrom(dataType))
                return new Response<IEnumerableResult<object>>
                {
                    ErrorCode = GetErrorCode(type, statusCode),
                    Message = message,
                    Data = new IEnumerableResult<object>
                    {
                        Items = data
                    },
                    Type = type,
                    Extras = extras,
                    Time = now
                };
        }

        return new Response<object>
        {
            ErrorCode = GetErrorCode(type, statusCode),
            Message = message,
            Data = data,
            Type = type,
            Extras = extras,
            Time = now
        };
    }

    /// <summary>
    /// Envelope without data, used for bool outcomes and for the 401 and 403 bodies; it makes its
    /// own UnifyContext.Take() call.
    /// </summary>
    private RenneVik.Response.Response RESTfulResult(int statusCode, bool succeeded, object errors = null)
    {
        var message = GetMessage(succeeded, errors);
        var type = succeeded ? ResponseType.Success : ResponseType.Error;
        return new RenneVik.Response.Response
        {
            ErrorCode = GetErrorCode(succeeded, statusCode),
            Message = message,
            Type = type,
            Extras = UnifyContext.Take(),
            Time = DateTime.Now
        };
    }

    /// <summary>
    /// 获取错误代码<br></br>
    /// 当返回成功时恒返回 0
    /// </summary>
    /// <param name="succeeded">是否成功</param>
    /// <param name="statusCode">状态码</param>
    /// <returns></returns>
    private int GetErrorCode(bool succeeded, int statusCode = StatusCodes.Status200OK)
    {
        //    请求成功时恒返回 0
        if (succeeded) return 0;

        //    否则使用 400 作为默认错误代码
        return statusCode != StatusCodes.Status200OK ? statusCode : StatusCodes.Status400BadRequest;
    }

    /// <summary>
    /// 获取错误代码<br></br>
    /// 当返回成功时恒返回 0
    /// </summary>
    /// <param name="type">返回类型</param>
    /// <param name="statusCode">状态码</param>
    /// <returns></returns>
    private int GetErrorCode(ResponseType type, int statusCode = StatusCodes.Status200OK)
    {
        // Error with 404 yields 404, Error with 200 yields 400, and Success yields 0 whatever the
        // status.
        return GetErrorCode(type == ResponseType.Success, statusCode);
    }

    /// <summary>
    /// 获取返回信息
    /// </summary>
    /// <param name="succeeded">是否成功</param>
    /// <param name="errors">错误消息</param>
    /// <returns></returns>
    private string GetMessage(bool succeeded, object errors = null)
    {
        // Null joined with an empty string becomes empty and falls through to the default
        // messages; non-string errors such as validation results are serialized to JSON first.
        var message = errors is null or string ? (errors + "") : JSON.Serialize(errors);

        // Blank text picks a localized success or failure default; any other text goes through
        // L.Get with an empty key and the text as its fallback.
        if (string.IsNullOrWhiteSpace(message))
            message = succeeded
                ? L.Get("Request_Successful", "请求成功")
                : L.Get("Request_Failed", "请求失败，请重试");
        else
            // 对消息进行本地化处理
            message = L.Get(string.Empty, message);
        return message;
    }

    #endregion
}
