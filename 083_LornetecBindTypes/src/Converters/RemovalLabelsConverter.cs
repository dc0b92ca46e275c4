/*
 * Reads the removal-label group from either of two JSON shapes. A bare string is copied into all
 * three labels. Any other token is handed to `JsonSerializer` with its own Web-default options,
 * and writing always produces the object form.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using Lornetec.Bind.Types;

namespace Lornetec.Bind.Types.Converters;

#nullable enable

internal sealed class RemovalLabelsConverter : JsonConverter<TemplateSettingsLabelsRemoved>
{
  /// <summary>
  /// These private options ignore the caller's options. Web defaults mean camelCase names and
  /// case-insensitive matching, and `RespectNullableAnnotations` makes a JSON null for a
  /// non-nullable property throw.
  /// </summary>
  private static readonly JsonSerializerOptions InnerOptions = new JsonSerializerOptions(JsonSerializerDefaults.Web)
  { RespectNullableAnnotations = true };
  public override TemplateSettingsLabelsRemoved Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
  {
    // For example, "Removed" gives Superseded, ByDirection and Withdrawn all equal to "Removed".
    // It round-trips back as a three-property object.
    if (reader.TokenType == JsonTokenType.String)
    {
      string? label = reader.GetString();
      return new()
      {
        Superseded = label,
        ByDirection = label,
        Withdrawn = label,
      };
    }
    // A null result is turned into a `JsonException`, so callers never receive a null label group.
    return JsonSerializer .Deserialize<TemplateSettingsLabelsRemoved>(ref reader, InnerOptions) ?? throw new JsonException("removal labels are null");
  }
  public override void Write(Utf8JsonWriter writer, TemplateSettingsLabelsRemoved value, JsonSerializerOptions options)
    => JsonSerializer.Serialize(writer, value, InnerOptions);
}

#nullable restore
