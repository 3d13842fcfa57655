/*
 * Handles requests that matched no endpoint. It first lets the rest of the pipeline run. Then, if
 * no endpoint was selected and an IDefaultHttpRequestService is available in the request scope, it
 * asks that service for an IActionResult, maps the result's type to a status code and executes the
 * result against a bare ActionContext. ForbidResult is not a StatusCodeResult, so it needs its own
 * branch. A StatusCodeResult carrying 429 gives 429, and any other result type, such as an
 * ObjectResult, starts from 200. Requests with a matched endpoint, or for which the service
 * returns null, keep whatever response the downstream pipeline produced.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Routing;
using RenneVik.Service;

namespace RenneVik.AspNetCore.Middlewares;

/// <summary>
/// 默认请求中间件，处理未匹配的请求。
/// </summary>
public class DefaultRequestMiddleware
{
    /// <summary>
    /// 请求委托，表示下一个中间件的执行逻辑。
    /// </summary>
    private readonly RequestDelegate _next;

    /// <summary>
    /// 默认请求中间件的构造函数。
    /// </summary>
    /// <param name="next">请求委托，表示下一个中间件的执行逻辑。</param>
    public DefaultRequestMiddleware(RequestDelegate next)
    {
        // The next delegate is supplied by the pipeline when UseMiddleware builds this middleware.
        _next = next;
    }

    /// <summary>
    /// 处理 HTTP 请求并执行默认逻辑。
    /// </summary>
    /// <param name="context">HTTP 上下文，包含请求和响应信息。</param>
    /// <returns><see cref="Task"/>。</returns>
    public async Task InvokeAsync(HttpContext context)
    {
        // 获取请求中止的取消令牌
        // 此令牌在请求被中止时被触发
        var cancellationToken = context.RequestAborted;

        // 首先执行默认中间件中的其它逻辑，以防止出现无路由的情况，出现404错误
        await _next.Invoke(context);

        // 获取当前请求的端点信息
        // 如果端点为空，表示未匹配到任何路由
        var endpoint = context.GetEndpoint();

        // 如果存在路由，则表明有请求命中相应的控制器，它的任何状态都应是Controller中返回的结果，走默认流程
        if (endpoint != null) return;

        // 获取默认请求处理服务
        var defaultHttpRequestService = context.RequestServices.GetService<IDefaultHttpRequestService>();

        // 如果未注册默认请求处理服务，则退出处理
        if (defaultHttpRequestService == null) return;

        // 执行默认请求处理服务
        var actionResult = await defaultHttpRequestService.ExecuteAsync(context, cancellationToken);

        // 如果动作结果为空，则退出处理
        if (actionResult == null) return;

        // 检查动作结果是否为各种类型的 Result
        if (actionResult is NotFoundResult)
            context.Response.StatusCode = StatusCodes.Status404NotFound;
        else if (actionResult is BadRequestResult)
            context.Response.StatusCode = StatusCodes.Status400BadRequest;
        else if (actionResult is UnauthorizedResult)
            context.Response.StatusCode = StatusCodes.Status401Unauthorized;
        else if (actionResult is ForbidResult)
            context.Response.StatusCode = StatusCodes.Status403Forbidden;
        else if (actionResult is StatusCodeResult statusResult)
            context.Response.StatusCode = statusResult.StatusCode;
        else
            context.Response.StatusCode = StatusCodes.Status200OK; // 其他结果默认设置为 200 OK

        // 执行结果
        await actionResult.ExecuteResultAsync(new ActionContext
        {
            HttpContext = context,
            RouteData = new RouteData(),
            ActionDescriptor = new Microsoft.AspNetCore.Mvc.Abstractions.ActionDescriptor()
        });
    }
}
