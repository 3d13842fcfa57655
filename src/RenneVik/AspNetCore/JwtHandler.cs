/*
 * Authorizes each request: non-PC clients and super admins pass outright, while other PC requests
 * must, for every endpoint authorize attribute that names roles, hold at least one of its
 * comma-separated roles.
 */
using DotNetCore.CAP;
using Furion.Authorization;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using RenneVik.Caching;
using RenneVik.Enums;

namespace RenneVik.AspNetCore;

/// <summary>
/// JwtHandler 类
/// </summary>
public class JwtHandler : AppAuthorizeHandler
{
    /// <summary>
    /// 请求管道授权处理
    /// </summary>
    /// <param name="context">授权处理上下文</param>
    /// <param name="httpContext">请求上下文</param>
    /// <returns></returns>
    /// <remarks>
    /// 每次请求会执行一次
    /// </remarks>
    public override async Task<bool> PipelineAsync( AuthorizationHandlerContext context, DefaultHttpContext httpContext )
    {
        return await CheckAuthorizeAsync( httpContext );
    }

    /// <summary>
    /// 角色权限校验
    /// </summary>
    /// <param name="httpContext"></param>
    /// <returns></returns>
    private static Task<bool> CheckAuthorizeAsync( DefaultHttpContext httpContext )
    {
        // 获取当前请求的客户端类型
        var isPc = httpContext.GetClientInfo().ClientType == ClientType.PC;

        // 非PC端直接通过
        if ( !isPc )
        {
            return Task.FromResult( true );
        }

        // 如果是超级管理员,直接通过
        if ( httpContext.IsSuperAdmin() )
        {
            return Task.FromResult( true );
        }

        // 须具备终点声明的角色之一
        var authorizeData = httpContext.GetEndpoint()?.Metadata.GetOrderedMetadata<IAuthorizeData>() ?? [];
        // Attributes with blank Roles are ignored, and All over none yields true, so an endpoint
        // without role lists lets the request pass; e.g. Roles = "Admin, Editor" passes a user in
        // role Editor after trimming.
        return Task.FromResult( authorizeData.Where( u => !string.IsNullOrWhiteSpace( u.Roles ) )
            .All( u => u.Roles.Split( ',' ).Any( role => httpContext.User.IsInRole( role.Trim() ) ) ) );
    }
}
