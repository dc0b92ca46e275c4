#pragma warning disable CS1591 // Missing XML comment for publicly visible type or member
#nullable enable

namespace Lornetec.Bind.Types;

public sealed record IdentifierRowDto
{
    [global::System.Text.Json.Serialization.JsonPropertyName("seriesName")]
    public required string SeriesName { get; init; }

    [global::System.Text.Json.Serialization.JsonPropertyName("value")]
    public required string Value { get; init; }

    [global::System.Text.Json.Serialization.JsonPropertyName("sub")]
    [global::System.Text.Json.Serialization.JsonIgnore(Condition = global::System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull)]
    public string? Sub { get; init; }

    [global::System.Text.Json.Serialization.JsonPropertyName("title")]
    public required string Title { get; init; }

    [global::System.Text.Json.Serialization.JsonPropertyName("status")]
    public required IdentifierStatus Status { get; init; }

    [global::System.Text.Json.Serialization.JsonPropertyName("statusNote")]
    [global::System.Text.Json.Serialization.JsonIgnore(Condition = global::System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull)]
    public string? StatusNote { get; init; }
}

public sealed record IdentifierSeries
{
    [global::System.Text.Json.Serialization.JsonPropertyName("id")]
    public required string Id { get; init; }

    [global::System.Text.Json.Serialization.JsonPropertyName("name")]
    public required string Name { get; init; }

    [global::System.Text.Json.Serialization.JsonPropertyName("kind")]
    public required IdentifierSeriesKind Kind { get; init; }

    [global::System.Text.Json.Serialization.JsonPropertyName("pattern")]
    public required string Pattern { get; init; }

    [global::System.Text.Json.Serialization.JsonPropertyName("scope")]
    public required IdentifierSeriesScope Scope { get; init; }

    [global::System.Text.Json.Serialization.JsonPropertyName("party")]
    [global::System.Text.Json.Serialization.JsonIgnore(Condition = global::System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull)]
    public string? Party { get; init; }

    [global::System.Text.Json.Serialization.JsonPropertyName("subIdentifiers")]
    public required IdentifierSeriesSubIdentifiers SubIdentifiers { get; init; }
}
