/*
 * 替身：Furion 框架的授权处理基类。
 * 已认证用户访问需授权的终点时调用 PipelineAsync；其中抛出的异常交给规范化提供器的 OnAuthorizeException。
 */
using Furion.FriendlyException;
using Furion.UnifyResult;
using Microsoft.AspNetCore.Authorization;

namespace Furion.Authorization;

/// <summary>
/// 授权处理基类
/// </summary>
public abstract class AppAuthorizeHandler : IAuthorizationHandler
{
    /// <summary>
    /// 请求中待发送的授权异常结果的键
    /// </summary>
    internal const string ResultKey = "AUTHORIZE_EXCEPTION_RESULT";

    /// <summary>
    /// 授权处理
    /// </summary>
    public async Task HandleAsync(AuthorizationHandlerContext context)
    {
        if (context.User.Identity?.IsAuthenticated != true || context.Resource is not DefaultHttpContext httpContext) return;

        try
        {
            if (!await PipelineAsync(context, httpContext))
            {
                context.Fail();
                return;
            }

            foreach (var requirement in context.PendingRequirements.ToList())
                context.Succeed(requirement);
        }
        catch (Exception exception)
        {
            var provider = httpContext.RequestServices.GetRequiredService<IUnifyResultProvider>();
            httpContext.Items[ResultKey] = provider.OnAuthorizeException(httpContext, new ExceptionMetadata { StatusCode = StatusCodes.Status403Forbidden, Exception = exception });
            context.Fail();
        }
    }

    /// <summary>
    /// 请求管道授权处理，返回 false 时禁止访问
    /// </summary>
    public virtual Task<bool> PipelineAsync(AuthorizationHandlerContext context, DefaultHttpContext httpContext) => Task.FromResult(true);
}
