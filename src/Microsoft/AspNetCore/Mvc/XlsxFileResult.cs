/*
 * Sends a stream as an xlsx download. The result does not write the response itself; it hands
 * itself to the IActionResultExecutor<XlsxFileResult> registered in the request's services.
 */
using Microsoft.AspNetCore.Mvc.Infrastructure;
using Microsoft.Extensions.DependencyInjection;

namespace Microsoft.AspNetCore.Mvc;

/// <summary>
/// Xlsx 文件结果，由请求服务中的 <see cref="IActionResultExecutor{XlsxFileResult}"/> 发送。
/// </summary>
/// <param name="fileStream">文件流</param>
public class XlsxFileResult(Stream fileStream) : FileResult("application/vnd.openxmlformats-officedocument.spreadsheetml.sheet")
{
    /// <summary>
    /// 文件流
    /// </summary>
    public Stream FileStream { get; set; } = fileStream;

    /// <inheritdoc />
    public override Task ExecuteResultAsync(ActionContext context)
    {
        // GetRequiredService throws when no executor for this type is registered, so one must be
        // in the container before an action returns this result.
        return context.HttpContext.RequestServices.GetRequiredService<IActionResultExecutor<XlsxFileResult>>().ExecuteAsync(context, this);
    }
}
