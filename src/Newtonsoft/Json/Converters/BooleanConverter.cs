/*
 * Newtonsoft.Json converter for bool and bool? that reads any token through its invariant text
 * form and writes the value unchanged.
 */
namespace Newtonsoft.Json.Converters;

/// <summary>
/// bool 转换器：可从 true/false、1/0 及其字符串读取
/// </summary>
public class BooleanConverter : JsonConverter
{
    /// <inheritdoc />
    public override bool CanConvert(Type objectType) => objectType == typeof(bool) || objectType == typeof(bool?);

    /// <inheritdoc />
    public override object? ReadJson(JsonReader reader, Type objectType, object? existingValue, JsonSerializer serializer)
    {
        // A JSON null gives false for a non-nullable bool and null for bool?.
        if (reader.TokenType == JsonToken.Null)
            return objectType == typeof(bool) ? false : null;
        // Numbers and booleans become invariant text first, for example 1 becomes "1", and the
        // ToBoolean extension turns that text into the result.
        return Convert.ToString(reader.Value, System.Globalization.CultureInfo.InvariantCulture).ToBoolean();
    }

    /// <inheritdoc />
    public override void WriteJson(JsonWriter writer, object? value, JsonSerializer serializer)
    {
        writer.WriteValue(value);
    }
}
