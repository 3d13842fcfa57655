using Newtonsoft.Json;

namespace RenneVik;

/// <summary>
/// JSON 常量
/// </summary>
public static class JsonConstant
{
    /// <summary>
    /// 缓存与配置使用的序列化设置，忽略空值
    /// </summary>
    public static readonly JsonSerializerSettings CacheSerializerSettings = new()
    {
        NullValueHandling = NullValueHandling.Ignore
    };
}
