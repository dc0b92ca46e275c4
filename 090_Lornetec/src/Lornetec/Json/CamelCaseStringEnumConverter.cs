namespace Lornetec.Json;

using Newtonsoft.Json;

using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Utilities.NetStandard;


/// <summary>
/// A <see cref="JsonConverter"/> that will serialise enum constants as camel-cased strings.
/// </summary>
public class CamelCaseStringEnumConverter : JsonConverter
{
    /// <inheritdoc />
    public override bool CanConvert(System.Type objectType) => objectType.IsEnum;

    /// <inheritdoc />
    public override void WriteJson(JsonWriter writer, object? value, JsonSerializer serializer)
        => writer.WriteValue(ToCamelCase(value?.ToString() ?? string.Empty));

    /// <inheritdoc />
    public override object? ReadJson(JsonReader reader, System.Type objectType, object? existingValue, JsonSerializer serializer)
    {
        if (reader.TokenType == JsonToken.Null && objectType.IsNullableEnum())
            return null;

        // Apart from null for a nullable enum, only string tokens are accepted, so enums written as
        // numbers are rejected rather than parsed.
        if (reader.TokenType != JsonToken.String)
            throw new JsonException("expected type string");

        if (reader.Value is not string s)
            throw new JsonException("enum values must be text");

        if (objectType.IsEnum)
        {
            if (s.IsNullOrEmpty())
                throw new JsonException("enum values cannot be null or empty");
            // Parsing ignores case, so the camel-cased text written out (e.g. "fooBar" for FooBar)
            // maps back to its constant.
            return System.Enum.Parse(objectType, s, ignoreCase: true);
        }
        
        // CanConvert only claims plain enums, so this branch is reached only when the converter is
        // applied to a nullable enum explicitly.
        if (objectType.IsNullableEnum())
        {
            // For a nullable enum an empty string reads as null instead of failing.
            if (s.IsNullOrEmpty())
                return null;
            
            return System.Enum.Parse(System.Nullable.GetUnderlyingType(objectType).AssertNotNull(), s, ignoreCase: true);
        }

        throw new JsonException("expected an enum type");
    }

    /// <summary>
    /// Only the first character is lowered: "HTTPStatus" becomes "hTTPStatus". An empty string
    /// throws here, which includes a null value written as empty.
    /// </summary>
    private static string ToCamelCase(string s)
        => char.ToLowerInvariant(s[0]) + s.Substring(1);
}
