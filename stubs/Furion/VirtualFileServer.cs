/*
 * 替身：Furion 框架的虚拟文件服务 FS。
 */
using Microsoft.AspNetCore.StaticFiles;

namespace Furion.VirtualFileServer;

/// <summary>
/// 文件系统静态类
/// </summary>
public static class FS
{
    /// <summary>
    /// 获取文件扩展名与内容类型的映射
    /// </summary>
    public static FileExtensionContentTypeProvider GetFileExtensionContentTypeProvider() => new();
}
