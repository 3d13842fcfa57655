namespace Newtonsoft.Json.Converters;

/// <summary>
/// 日期时间转换器，按 yyyy-MM-dd HH:mm:ss 读写
/// </summary>
public class JsonDateTimeConverter : IsoDateTimeConverter
{
    /// <summary>
    /// 初始化日期格式
    /// </summary>
    public JsonDateTimeConverter()
    {
        DateTimeFormat = "yyyy-MM-dd HH:mm:ss";
    }
}
