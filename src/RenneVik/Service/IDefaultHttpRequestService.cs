using Microsoft.AspNetCore.Mvc;

namespace RenneVik.Service;

/// <summary>
/// 缺省请求处理服务，由应用程序提供实现，处理未匹配路由的请求
/// </summary>
public interface IDefaultHttpRequestService
{
    /// <summary>
    /// 处理请求
    /// </summary>
    /// <param name="context">HTTP 上下文</param>
    /// <param name="cancellationToken">取消操作</param>
    /// <returns>动作结果，为 null 时不处理</returns>
    Task<IActionResult?> ExecuteAsync(HttpContext context, CancellationToken cancellationToken);
}
