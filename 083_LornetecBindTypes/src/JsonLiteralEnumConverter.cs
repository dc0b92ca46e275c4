/*
 * Converts enum values to and from exact JSON strings. Each public static field maps to its
 * `JsonStringEnumMemberName` value, or to its field name when there is none. Reading accepts only
 * string tokens that match case-sensitively, so numbers are rejected.
 */
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

public sealed class JsonLiteralEnumConverter<T> : JsonConverter<T> where T : struct, Enum
{
  /// <summary>
  /// `ToDictionary` throws if two members share an underlying value or a name. That failure
  /// surfaces as a type-initialisation error the first time the converter is used for that T.
  /// </summary>
  private static readonly Dictionary<T, string> NamesByValue = typeof(T).GetFields(BindingFlags.Public | BindingFlags.Static).ToDictionary(f => (T)f.GetValue(null)!, f => f.GetCustomAttribute<JsonStringEnumMemberNameAttribute>()?.Name ?? f.Name);

  private static readonly Dictionary<string, T> ValuesByName = NamesByValue.ToDictionary(p => p.Value, p => p.Key);

  public override T Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options) => reader.TokenType == JsonTokenType.String && ValuesByName.TryGetValue(reader.GetString()!, out var value) ? value : throw new JsonException(typeof(T).Name + ": not one of its values.");

  /// <summary>
  /// A value with no declared member, such as (T)99, is missing from the dictionary, so the indexer
  /// throws `KeyNotFoundException` instead of writing a number.
  /// </summary>
  public override void Write(Utf8JsonWriter writer, T value, JsonSerializerOptions options) => writer.WriteStringValue(NamesByValue[value]);
}
