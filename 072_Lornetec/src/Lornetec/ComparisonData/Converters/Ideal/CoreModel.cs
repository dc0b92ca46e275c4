/*
 * JSON model for comparison output. It covers content tokens with optional per-page geometry, move
 * operations split into parts, and comment overlays carrying text sub-operations. Nullable
 * properties marked WhenWritingNull are left out of the JSON when null. Lists and ids that are not
 * nullable start as empty instances, so they are always written, for example as [] or "". A
 * token's Regions hold one page's paths and rectangles each. MoveOperationDetails groups
 * MoveParts, and both MovePart and CommentDetails nest ComparisonOperation lists.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Lornetec.ComparisonData.Converters.Ideal;

/// <summary>
/// A content token of a compared document.
/// </summary>
public sealed class DocumentToken
{
    [ JsonPropertyName( "id" ) ]
    public string Id { get; set; } = string.Empty;

    [ JsonPropertyName( "kind" ) ]
    public string Kind { get; set; } = string.Empty;

    /// <summary>
    /// Left out when null. An empty list is still written as [].
    /// </summary>
    [ JsonPropertyName( "regions" ) ]
    [ JsonIgnore( Condition = JsonIgnoreCondition.WhenWritingNull ) ]
    public List < Region >? Regions { get; set; }

    /// <summary>Text value of the token.</summary>
    [ JsonPropertyName( "value" ) ]
    [ JsonIgnore( Condition = JsonIgnoreCondition.WhenWritingNull ) ]
    public string? Value { get; set; }

    /// <summary>Ordered child-token ids.</summary>
    [ JsonPropertyName( "childTokenIds" ) ]
    [ JsonIgnore( Condition = JsonIgnoreCondition.WhenWritingNull ) ]
    public List < string >? ChildTokenIds { get; set; }

    [ JsonPropertyName( "label" ) ]
    [ JsonIgnore( Condition = JsonIgnoreCondition.WhenWritingNull ) ]
    public string? Label { get; set; }

    [ JsonPropertyName( "link" ) ]
    [ JsonIgnore( Condition = JsonIgnoreCondition.WhenWritingNull ) ]
    public string? Link { get; set; }

    [ JsonPropertyName( "font" ) ]
    [ JsonIgnore( Condition = JsonIgnoreCondition.WhenWritingNull ) ]
    public string? Font { get; set; }

    [ JsonPropertyName( "commentId" ) ]
    [ JsonIgnore( Condition = JsonIgnoreCondition.WhenWritingNull ) ]
    public string? CommentId { get; set; }

    [ JsonPropertyName( "noteId" ) ]
    [ JsonIgnore( Condition = JsonIgnoreCondition.WhenWritingNull ) ]
    public string? NoteId { get; set; }

    [ JsonPropertyName( "pageIndex" ) ]
    [ JsonIgnore( Condition = JsonIgnoreCondition.WhenWritingNull ) ]
    public int? PageIndex { get; set; }

    [ JsonPropertyName( "pageNumber" ) ]
    [ JsonIgnore( Condition = JsonIgnoreCondition.WhenWritingNull ) ]
    public int? PageNumber { get; set; }

    [ JsonPropertyName( "pageCount" ) ]
    [ JsonIgnore( Condition = JsonIgnoreCondition.WhenWritingNull ) ]
    public int? PageCount { get; set; }

    [ JsonPropertyName( "gridSpan" ) ]
    [ JsonIgnore( Condition = JsonIgnoreCondition.WhenWritingNull ) ]
    public int? GridSpan { get; set; }

    [ JsonPropertyName( "vMerge" ) ]
    [ JsonIgnore( Condition = JsonIgnoreCondition.WhenWritingNull ) ]
    public string? VMerge { get; set; }

    [ JsonPropertyName( "columnIndex" ) ]
    [ JsonIgnore( Condition = JsonIgnoreCondition.WhenWritingNull ) ]
    public int? ColumnIndex { get; set; }

    /// <summary>
    /// WhenWritingNull skips only null, so false is still written.
    /// </summary>
    [ JsonPropertyName( "isContentControl" ) ]
    [ JsonIgnore( Condition = JsonIgnoreCondition.WhenWritingNull ) ]
    public bool? IsContentControl { get; set; }

    /// <summary>
    /// As with IsContentControl, false is written and only null is omitted.
    /// </summary>
    [ JsonPropertyName( "isPlaceholder" ) ]
    [ JsonIgnore( Condition = JsonIgnoreCondition.WhenWritingNull ) ]
    public bool? IsPlaceholder { get; set; }
}

/// <summary>Axis-aligned rectangle.</summary>
public sealed class Rectangle
{
    /// <summary>
    /// ContentKeyBuilder.RectangleKey formats all four sides with the "R" round-trip format. Two
    /// rectangles that differ only in the last digits of a double therefore produce different
    /// region keys.
    /// </summary>
    [ JsonPropertyName( "left" ) ]
    public double Left { get; set; }

    [ JsonPropertyName( "top" ) ]
    public double Top { get; set; }

    [ JsonPropertyName( "right" ) ]
    public double Right { get; set; }

    [ JsonPropertyName( "bottom" ) ]
    public double Bottom { get; set; }
}

/// <summary>Visible item geometry on one page.</summary>
public sealed class Region
{
    /// <summary>
    /// Not nullable, so it is always written and is 0 when never set.
    /// </summary>
    [ JsonPropertyName( "pageIndex" ) ]
    public int PageIndex { get; set; }

    /// <summary>
    /// Each path is a list of number arrays. The model does not fix how many numbers an array
    /// holds.
    /// </summary>
    [ JsonPropertyName( "paths" ) ]
    public List < List < double [ ] > > Paths { get; set; } = new();

    /// <summary>
    /// Starts empty and is written as [] when no rectangles were added.
    /// </summary>
    [ JsonPropertyName( "rectangles" ) ]
    public List < Rectangle > Rectangles { get; set; } = new();

    [ JsonPropertyName( "paragraphIndex" ) ]
    [ JsonIgnore( Condition = JsonIgnoreCondition.WhenWritingNull ) ]
    public int? ParagraphIndex { get; set; }
}

/// <summary>One part of a move operation.</summary>
public sealed class MovePart
{
    [ JsonPropertyName( "id" ) ]
    public string Id { get; set; } = string.Empty;

    /// <summary>
    /// Always written. It defaults to a fresh OperationTokenId rather than null.
    /// </summary>
    [ JsonPropertyName( "tokenId" ) ]
    public OperationTokenId TokenId { get; set; } = new();

    [ JsonPropertyName( "marks" ) ]
    public OperationMarks Marks { get; set; } = new();

    /// <summary>
    /// Written as [] when the part has no sub-operations.
    /// </summary>
    [ JsonPropertyName( "subOperations" ) ]
    public List < ComparisonOperation > SubOperations { get; set; } = new();
}

/// <summary>Details of a move operation.</summary>
public sealed class MoveOperationDetails
{
    [ JsonPropertyName( "id" ) ]
    public string Id { get; set; } = string.Empty;

    /// <summary>
    /// Written as [] when the move has no parts.
    /// </summary>
    [ JsonPropertyName( "parts" ) ]
    public List < MovePart > Parts { get; set; } = new();
}

/// <summary>Comment overlay with its text sub-operations.</summary>
public sealed class CommentDetails
{
    /// <summary>
    /// Always written, as "" if never set.
    /// </summary>
    [ JsonPropertyName( "id" ) ]
    public string Id { get; set; } = string.Empty;

    [ JsonPropertyName( "date" ) ]
    [ JsonIgnore( Condition = JsonIgnoreCondition.WhenWritingNull ) ]
    public string? Date { get; set; }

    [ JsonPropertyName( "author" ) ]
    [ JsonIgnore( Condition = JsonIgnoreCondition.WhenWritingNull ) ]
    public string? Author { get; set; }

    [ JsonPropertyName( "initials" ) ]
    [ JsonIgnore( Condition = JsonIgnoreCondition.WhenWritingNull ) ]
    public string? Initials { get; set; }

    /// <summary>
    /// A plain string here, unlike the OperationTokenId object on MovePart.
    /// </summary>
    [ JsonPropertyName( "tokenId" ) ]
    [ JsonIgnore( Condition = JsonIgnoreCondition.WhenWritingNull ) ]
    public string? TokenId { get; set; }

    /// <summary>
    /// CommentMapper fills this only with operations of the text kinds it keeps. It is written as
    /// [] when none remain.
    /// </summary>
    [ JsonPropertyName( "subOperations" ) ]
    public List < ComparisonOperation > SubOperations { get; set; } = new();

    [ JsonPropertyName( "threadRootId" ) ]
    [ JsonIgnore( Condition = JsonIgnoreCondition.WhenWritingNull ) ]
    public string? ThreadRootId { get; set; }

    /// <summary>
    /// CommentMapper sets only true or null, so when filled that way this property appears only as
    /// true.
    /// </summary>
    [ JsonPropertyName( "resolved" ) ]
    [ JsonIgnore( Condition = JsonIgnoreCondition.WhenWritingNull ) ]
    public bool? Resolved { get; set; }
}
