/*
 * Immutable list marker records with level, index, rendered value and format, in ordered,
 * unordered and null kinds.
 */
using Lornetec.Html.Model.Converters;

namespace Lornetec.Html.Model.Elements;

public abstract record ListMarker(int Level, int Index, string Value, string MarkerFormat);

/// <summary>
/// HtmlParagraph.IsListItem is false exactly for this type.
/// </summary>
public sealed record NullListMarker() : ListMarker(0, 0, "", "");

public sealed record UnorderedListMarker(int Level, int Index = 0, string Value = "", string MarkerFormat = "")
    : ListMarker(Level, Index, Value, MarkerFormat)
{
    internal ListLevelContext? Context { get; init; }
}

public sealed record OrderedListMarker(int Level, int Index = 0, string Value = "", string MarkerFormat = "")
    : ListMarker(Level, Index, Value, MarkerFormat)
{
    internal ListLevelContext? Context { get; init; }
}
