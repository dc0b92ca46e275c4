using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

/// <summary>One row of an index preview: a section heading or an entry with its label.</summary>
public sealed record IndexRowDto
{
    [JsonPropertyName("entryId")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? EntryId { get; init; }

    [JsonPropertyName("title")]
    public required string Title { get; init; }

    /// <summary>Empty for a section heading or an entry with no placement.</summary>
    [JsonPropertyName("label")]
    public required string Label { get; init; }

    [JsonPropertyName("level")]
    public required int Level { get; init; }

    [JsonPropertyName("section")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public bool? Section { get; init; }

    [JsonPropertyName("struck")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public bool? Struck { get; init; }

    [JsonPropertyName("withdrawn")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public bool? Withdrawn { get; init; }

    [JsonPropertyName("date")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? Date { get; init; }
}

/// <summary>Where a staged change lands: the parent and index, with a hint message.</summary>
public sealed record PlacementDto
{
    [JsonPropertyName("parentId")]
    public required string? ParentId { get; init; }

    [JsonPropertyName("index")]
    public required int Index { get; init; }

    /// <summary>Message key, e.g. "moveBefore", "moveInto" or "moveToEnd".</summary>
    [JsonPropertyName("hintKey")]
    public required string HintKey { get; init; }

    [JsonPropertyName("params")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public System.Collections.Generic.IReadOnlyDictionary<string, object?>? Params { get; init; }
}

/// <summary>A bundle a library document is in; pinned when every entry of it there is pinned.</summary>
public sealed record LibraryDocumentBundleDto
{
    [JsonPropertyName("bundleId")]
    public required string BundleId { get; init; }

    [JsonPropertyName("name")]
    public required string Name { get; init; }

    [JsonPropertyName("pinned")]
    public required bool Pinned { get; init; }
}

/// <summary>One OS file dropped on the app window.</summary>
public sealed record DroppedFileDto
{
    [JsonPropertyName("path")]
    public required string Path { get; init; }

    [JsonPropertyName("bytes")]
    public required long Bytes { get; init; }
}
