/*
 * Wraps the value provider of every string property so that, during serialization, a relative path
 * ending in an image extension is written as an absolute URL built from the current HTTP request.
 * Setting values during deserialization passes them through unchanged.
 */
using System.Reflection;
using Microsoft.AspNetCore.Http;

namespace Newtonsoft.Json.Serialization;

/// <summary>
/// 图片绝对地址契约解析器：将相对路径的图片地址写为当前请求的绝对地址
/// </summary>
public class ImageAbsoluteUrlContractResolver : DefaultContractResolver
{
    /// <summary>
    /// 图片扩展名
    /// </summary>
    private static readonly string[] ImageExtensions = [".jpg", ".jpeg", ".png", ".gif", ".bmp", ".webp"];

    /// <inheritdoc />
    protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
    {
        var property = base.CreateProperty(member, memberSerialization);
        // Properties without a value provider keep their default behaviour.
        if (property.PropertyType == typeof(string) && property.ValueProvider is not null)
            property.ValueProvider = new ImageUrlValueProvider(property.ValueProvider);
        return property;
    }

    /// <summary>
    /// 读取值时转换图片地址
    /// </summary>
    private sealed class ImageUrlValueProvider(IValueProvider inner) : IValueProvider
    {
        public object? GetValue(object target)
        {
            var value = inner.GetValue(target) as string;
            // Values that already contain "://", or whose extension, taken before any query
            // string, is not in ImageExtensions, are returned as is. For example,
            // "/img/apple.png?v=2" is checked as ".png".
            if (string.IsNullOrWhiteSpace(value) || value.Contains("://")
                || !ImageExtensions.Contains(Path.GetExtension(value.Split('?')[0]), StringComparer.OrdinalIgnoreCase))
                return value;
            var request = App.GetService<IHttpContextAccessor>()?.HttpContext?.Request;
            // Outside an HTTP request there is no host to build from, so the relative path is
            // kept.
            if (request is null)
                return value;
            // The leading slash is trimmed so that exactly one slash joins PathBase and the path,
            // whether or not the value starts with one.
            return $"{request.Scheme}://{request.Host}{request.PathBase}/{value.TrimStart('/')}";
        }

        public void SetValue(object target, object? value) => inner.SetValue(target, value);
    }
}
