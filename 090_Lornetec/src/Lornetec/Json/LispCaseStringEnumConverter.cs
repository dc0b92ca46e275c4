namespace Lornetec.Json;

using Newtonsoft.Json;
using System.Text.RegularExpressions;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Utilities.NetStandard;


/// <summary>
/// A <see cref="JsonConverter"/> that will serialise enum constants as lisp-cased strings.
/// </summary>
public class LispCaseStringEnumConverter : JsonConverter
{
    /// <inheritdoc />
    public override bool CanConvert(System.Type objectType) => objectType.IsEnum;

    /// <inheritdoc />
    public override void WriteJson(JsonWriter writer, object? value, JsonSerializer serializer)
        => writer.WriteValue(ToLispCase(value?.ToString() ?? string.Empty));

    /// <inheritdoc />
    public override object? ReadJson(JsonReader reader, System.Type objectType, object? existingValue, JsonSerializer serializer)
    {
        if (reader.TokenType == JsonToken.Null && objectType.IsNullableEnum())
            return null;

        // Apart from null for a nullable enum, only string tokens are accepted, so numeric enum
        // values are rejected.
        if (reader.TokenType != JsonToken.String)
            throw new JsonException("expected type string");

        if (reader.Value is not string raw_value)
            throw new JsonException("enum values must be text");
        
        // All dashes are removed before parsing, so "foo-bar" matches FooBar. Constants whose own
        // names contain no dashes still match.
        var s = raw_value.Replace("-", "");

        if (objectType.IsEnum)
        {
            if (s.IsNullOrEmpty())
                throw new JsonException("enum values cannot be null or empty");
            return System.Enum.Parse(objectType, s, ignoreCase: true);
        }
        
        if (objectType.IsNullableEnum())
        {
            // For a nullable enum an empty string, or a string of only dashes, reads as null.
            if (s.IsNullOrEmpty())
                return null;
            
            return System.Enum.Parse(System.Nullable.GetUnderlyingType(objectType).AssertNotNull(), s, ignoreCase: true);
        }

        throw new JsonException("expected an enum type");
    }

    /// <summary>
    /// Convert a string into lisp-case format.
    /// </summary>
    public static string ToLispCase(string s) {
        // A dash goes before each capital that follows a letter: "FooBar" becomes "foo-bar" and
        // "HTTP" becomes "h-t-t-p". A capital after a digit gets no dash.
        return Regex.Replace(s, @"([A-Z](?<=[A-Za-z][A-Z]))" , @"-$1").ToLowerInvariant();
    }
}
