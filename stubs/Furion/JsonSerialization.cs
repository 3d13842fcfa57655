/*
 * 替身：Furion 框架的 JSON 序列化，交由 Newtonsoft.Json。
 */
using Newtonsoft.Json;

namespace Furion.JsonSerialization;

/// <summary>
/// JSON 静态类
/// </summary>
public static class JSON
{
    /// <summary>
    /// 序列化对象
    /// </summary>
    public static string Serialize(object value) => JsonConvert.SerializeObject(value);
}
