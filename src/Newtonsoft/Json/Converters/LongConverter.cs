/*
 * Newtonsoft.Json converter for long and long? that writes the value as a JSON string and reads it
 * from either a string or a number token.
 */
using System.Globalization;

namespace Newtonsoft.Json.Converters;

/// <summary>
/// long 转换器：写为字符串以免浏览器丢失精度，可从字符串或数字读取
/// </summary>
public class LongConverter : JsonConverter
{
    /// <inheritdoc />
    public override bool CanConvert(Type objectType) => objectType == typeof(long) || objectType == typeof(long?);

    /// <inheritdoc />
    public override object? ReadJson(JsonReader reader, Type objectType, object? existingValue, JsonSerializer serializer)
    {
        // Null or a blank string gives 0 for long and null for long?, so an empty field does not
        // throw.
        if (reader.TokenType == JsonToken.Null || (reader.TokenType == JsonToken.String && string.IsNullOrWhiteSpace((string?)reader.Value)))
            return objectType == typeof(long) ? 0L : null;
        // Both "12" and 12 give 12; Convert.ToInt64 throws on text that is not an integer within
        // the long range.
        return Convert.ToInt64(reader.Value, CultureInfo.InvariantCulture);
    }

    /// <inheritdoc />
    public override void WriteJson(JsonWriter writer, object? value, JsonSerializer serializer)
    {
        // For example, 1234567890123456789 is written as "1234567890123456789".
        writer.WriteValue(Convert.ToString(value, CultureInfo.InvariantCulture));
    }
}
