/*
 * Defines the object model written out as comparison JSON. ComparisonData groups document tokens
 * by document view (original, modified, inline) and groups move, comment and operation details by
 * comparison view (side-by-side, inline). Constructors create every one of these collections
 * empty, so a new instance serializes to empty arrays rather than nulls.
 * ComparisonDataJson.Serialize writes the whole graph with one shared options object. Optional
 * members marked WhenWritingNull are left out of the output while they are null.
 */
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Lornetec.ComparisonData.Converters.Ideal;

/// <summary>
/// Holds one list per document view. All three start empty, so callers can add items without null
/// checks and the output always has all three keys.
/// </summary>
public sealed class ByDocumentContext<T>
{
    [JsonPropertyName("original")]
    public List<T> Original { get; set; }

    [JsonPropertyName("modified")]
    public List<T> Modified { get; set; }

    [JsonPropertyName("inline")]
    public List<T> Inline { get; set; }

    public ByDocumentContext()
    {
        Original = new List<T>();
        Modified = new List<T>();
        Inline = new List<T>();
    }
}

/// <summary>
/// Same pattern as ByDocumentContext, with two views instead of three; both lists start empty.
/// </summary>
public sealed class ByComparisonContext<T>
{
    [JsonPropertyName("sideBySide")]
    public List<T> SideBySide { get; set; }

    [JsonPropertyName("inline")]
    public List<T> Inline { get; set; }

    public ByComparisonContext()
    {
        SideBySide = new List<T>();
        Inline = new List<T>();
    }
}

public sealed class ComparisonData
{
    [JsonPropertyName("documentTokens")]
    public ByDocumentContext<DocumentToken> DocumentTokens { get; set; }

    [JsonPropertyName("moveOperationDetails")]
    public ByComparisonContext<MoveOperationDetails> MoveOperationDetails { get; set; }

    [JsonPropertyName("commentDetails")]
    public ByComparisonContext<CommentDetails> CommentDetails { get; set; }

    [JsonPropertyName("comparisonOperations")]
    public ByComparisonContext<ComparisonOperation> ComparisonOperations { get; set; }

    /// <summary>
    /// Kept as a raw JsonElement, so whatever JSON value is assigned is written through as it
    /// stands. When the value is null the key is omitted entirely.
    /// </summary>
    [JsonPropertyName("inlineMarkupScheme")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public JsonElement? InlineMarkupScheme { get; set; }

    public ComparisonData()
    {
        DocumentTokens = new ByDocumentContext<DocumentToken>();
        MoveOperationDetails = new ByComparisonContext<MoveOperationDetails>();
        CommentDetails = new ByComparisonContext<CommentDetails>();
        ComparisonOperations = new ByComparisonContext<ComparisonOperation>();
    }
}

public static class ComparisonDataJson
{
    /// <summary>
    /// Output is compact. NaN and infinite doubles, such as those that can appear in Mark.Point,
    /// are written as the strings "NaN", "Infinity" or "-Infinity" instead of making serialization
    /// throw.
    /// </summary>
    public static readonly JsonSerializerOptions Options = new()
    {
        WriteIndented = false,
        NumberHandling = JsonNumberHandling.AllowNamedFloatingPointLiterals
    };

    public static string Serialize(ComparisonData data)
    {
        return JsonSerializer.Serialize(data, Options);
    }
}

public sealed class Mark
{
    [JsonPropertyName("pageIndex")]
    public int PageIndex { get; set; }

    [JsonPropertyName("point")]
    public double[] Point { get; set; }

    public Mark()
    {
        // Defaults to an empty array, so an unset point serializes as [] rather than null.
        Point = System.Array.Empty<double>();
    }
}

public sealed class OperationTokenId
{
    [JsonPropertyName("original")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? Original { get; set; }

    [JsonPropertyName("modified")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? Modified { get; set; }
}

public sealed class OperationMarks
{
    [JsonPropertyName("original")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public List<Mark>? Original { get; set; }

    [JsonPropertyName("modified")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public List<Mark>? Modified { get; set; }
}

public sealed class DocumentPartDetails
{
    [JsonPropertyName("id")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? Id { get; set; }

    /// <summary>
    /// Always written; it defaults to an empty string, so the key appears as "" when no value is
    /// set.
    /// </summary>
    [JsonPropertyName("kind")]
    public string Kind { get; set; } = string.Empty;
}

public sealed class StyleDeltaValue
{
    [JsonPropertyName("original")]
    public object? Original { get; set; }

    [JsonPropertyName("modified")]
    public object? Modified { get; set; }
}

/// <summary>
/// Unlike StyleDeltaValue, a null side is dropped. For example, Original = 700 with Modified = null
/// writes only "original":700.
/// </summary>
public sealed class EmphasisStyleDeltaValue
{
    [JsonPropertyName("original")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public object? Original { get; set; }

    [JsonPropertyName("modified")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public object? Modified { get; set; }
}

public sealed class StyleDelta
{
    [JsonPropertyName("kind")]
    public string Kind { get; set; }

    /// <summary>
    /// Typed as object, so the serializer writes the properties of the runtime type. The default
    /// StyleDeltaValue writes both keys even when they are null, while an EmphasisStyleDeltaValue
    /// assigned here writes only the non-null side.
    /// </summary>
    [JsonPropertyName("value")]
    public object Value { get; set; }

    public StyleDelta()
    {
        Kind = string.Empty;
        Value = new StyleDeltaValue();
    }
}

/// <summary>
/// Id and Kind are always written and default to empty strings. Every other member appears in the
/// JSON only when it is set.
/// </summary>
public sealed class ComparisonOperation
{
    [JsonPropertyName("id")]
    public string Id { get; set; }

    [JsonPropertyName("contentKey")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? ContentKey { get; set; }

    [JsonPropertyName("kind")]
    public string Kind { get; set; }

    [JsonPropertyName("tokenId")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public OperationTokenId? TokenId { get; set; }

    [JsonPropertyName("marks")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public OperationMarks? Marks { get; set; }

    [JsonPropertyName("moveId")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? MoveId { get; set; }

    [JsonPropertyName("part")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public DocumentPartDetails? Part { get; set; }

    [JsonPropertyName("label")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? Label { get; set; }

    [JsonPropertyName("deltas")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public List<StyleDelta>? Deltas { get; set; }

    [JsonPropertyName("repeatingCharacterCategory")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? RepeatingCharacterCategory { get; set; }

    public ComparisonOperation()
    {
        Id = string.Empty;
        Kind = string.Empty;
    }
}
