/*
 * Declares the Bind settings payload and two records that report problems with settings items.
 * Every BindSettingsValues property is nullable and skipped on write when null, so a partial
 * request serializes only the keys it carries. On read, a missing key becomes null, which keeps
 * "leave unchanged" apart from false or an empty list. The two report records instead mark their
 * members required, so deserialization throws if any member is missing.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

/// <summary>
/// The Bind settings by wire name. A set request may leave any out; a left-out setting is not
/// changed.
/// </summary>
public sealed record BindSettingsValues
{
    /// <summary>
    /// An empty list is not null: it is written as [] and so counts as a value to set.
    /// </summary>
    [JsonPropertyName("alwaysOnPatternIds")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public IReadOnlyList<string>? AlwaysOnPatternIds { get; init; }

    [JsonPropertyName("defaultOnPatternIds")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public IReadOnlyList<string>? DefaultOnPatternIds { get; init; }

    [JsonPropertyName("userOnPatternIds")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public IReadOnlyList<string>? UserOnPatternIds { get; init; }

    [JsonPropertyName("userOffPatternIds")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public IReadOnlyList<string>? UserOffPatternIds { get; init; }

    /// <summary>
    /// bool? keeps three states, with null meaning not sent; a plain bool would always send false.
    /// </summary>
    [JsonPropertyName("allowUserDefined")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public bool? AllowUserDefined { get; init; }

    [JsonPropertyName("defaultPackId")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? DefaultPackId { get; init; }

    [JsonPropertyName("allowUpdateInMatter")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public bool? AllowUpdateInMatter { get; init; }

    [JsonPropertyName("allowCustomiseInMatter")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public bool? AllowCustomiseInMatter { get; init; }

    [JsonPropertyName("allowRegex")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public bool? AllowRegex { get; init; }

    [JsonPropertyName("defaultNumberingStyleId")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? DefaultNumberingStyleId { get; init; }

    [JsonPropertyName("suggestionsEnabled")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public bool? SuggestionsEnabled { get; init; }

    /// <summary>
    /// The int? lets 0 be sent as a real width; only null means unchanged.
    /// </summary>
    [JsonPropertyName("redactListWidth")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public int? RedactListWidth { get; init; }
}

/// <summary>An audience list left out of the projection because its name is a duplicate.</summary>
public sealed record BindSettingsSkippedAudienceListDto
{
    [JsonPropertyName("name")]
    public required string Name { get; init; }
}

/// <summary>A settings item that was set aside: which collection, which item, and why.</summary>
public sealed record BindSettingsErrorItemDto
{
    /// <summary>
    /// These properties name no converter, so Kind and Key take their wire form from the enum types
    /// or the serializer options.
    /// </summary>
    [JsonPropertyName("kind")]
    public required BindSettingsErrorItemKind Kind { get; init; }

    [JsonPropertyName("id")]
    public required string Id { get; init; }

    [JsonPropertyName("name")]
    public required string Name { get; init; }

    [JsonPropertyName("key")]
    public required BindSettingsErrorItemKey Key { get; init; }
}
