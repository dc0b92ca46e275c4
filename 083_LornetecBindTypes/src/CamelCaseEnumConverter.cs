using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

/// <summary>
/// Writes and reads enums as their camelCase member names (JsonStringEnumMemberName still wins).
/// An enum that declares its own converter keeps it: options converters otherwise take precedence
/// over the type's attribute.
/// </summary>
public sealed class CamelCaseEnumConverter : JsonConverterFactory
{
    private static readonly JsonStringEnumConverter Inner = new(JsonNamingPolicy.CamelCase);

    public override bool CanConvert(Type typeToConvert)
        => typeToConvert.IsEnum && typeToConvert.GetCustomAttribute<JsonConverterAttribute>() is null;

    public override JsonConverter? CreateConverter(Type typeToConvert, JsonSerializerOptions options)
        => Inner.CreateConverter(typeToConvert, options);
}
