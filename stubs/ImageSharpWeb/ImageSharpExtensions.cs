/*
 * 替身：SixLabors.ImageSharp.Web 图像中间件。
 * wwwroot 下的图片带 ?width= 和/或 ?height= 请求时，用 SixLabors.ImageSharp 2.1.13 缩放后按原格式发送；其他请求继续传递。
 */
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.Processing;

namespace Microsoft.AspNetCore.Builder;

/// <summary>
/// ImageSharp 中间件扩展
/// </summary>
public static class ImageSharpApplicationBuilderExtensions
{
    /// <summary>
    /// 启用图像缩放
    /// </summary>
    public static IApplicationBuilder UseImageSharp(this IApplicationBuilder app) => app.Use(async (context, next) =>
    {
        int.TryParse(context.Request.Query["width"], out var width);
        int.TryParse(context.Request.Query["height"], out var height);
        var file = context.RequestServices.GetRequiredService<IWebHostEnvironment>().WebRootFileProvider.GetFileInfo(context.Request.Path);
        var extension = Path.GetExtension(context.Request.Path.Value)?.TrimStart('.');
        var format = string.IsNullOrEmpty(extension) ? null : Configuration.Default.ImageFormatsManager.FindFormatByFileExtension(extension);
        if ((width <= 0 && height <= 0) || !file.Exists || format == null)
        {
            await next();
            return;
        }

        // This stub decodes, resizes and encodes the file again on every request. ImageSharp.Web
        // stores processed images in its cache and serves them from there.
        await using var stream = file.CreateReadStream();
        using var image = await Image.LoadAsync(stream);
        image.Mutate(operation => operation.Resize(Math.Max(width, 0), Math.Max(height, 0)));
        context.Response.ContentType = format.DefaultMimeType;
        await image.SaveAsync(context.Response.Body, Configuration.Default.ImageFormatsManager.FindEncoder(format));
    });
}
