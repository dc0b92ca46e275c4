/*
 * Deserialises a polymorphic type T by testing the object against the `JsonUnionCaseAttribute`
 * list on T and deserialising into the first matching case type with the caller's options. Writing
 * uses the runtime type, so the output carries the case type's own properties and no discriminator
 * is added.
 */
using System.Text.Json;
using System.Reflection;
using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

public sealed class JsonUnionConverter<T> : JsonConverter<T> where T : class
{
  /// <summary>
  /// `OrderBy(false before true)` moves cases that test a property ahead of catch-all cases, so a
  /// fallback cannot shadow a specific case.
  /// </summary>
  private static readonly JsonUnionCaseAttribute[] Cases = typeof(T).GetCustomAttributes<JsonUnionCaseAttribute>(false).OrderBy(c => c.Property is null).ToArray();

  public override T Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
  {
    using var doc = JsonDocument.ParseValue(ref reader);
    var el = doc.RootElement;
    if (el.ValueKind != JsonValueKind.Object)
      throw new JsonException($"{typeof(T).Name}: expected an object, got {el.ValueKind}.");
    // The first match wins. `TryGetProperty` is case-sensitive, and because raw text is compared,
    // "a" matches "\"a\"" but not "\"A\"".
    foreach (var c in Cases)
      if (c.Property is null
        || (el.TryGetProperty(c.Property, out var p)
        && (c.Value is null || p.GetRawText() == c.Value)))
        return (T)JsonSerializer.Deserialize(el, c.Type, options)!;
    throw new JsonException(typeof(T).Name + ": no case matches the object.");
  }

  public override void Write(Utf8JsonWriter writer, T value, JsonSerializerOptions options)
    => JsonSerializer.Serialize(writer, value, value.GetType(), options);
}
