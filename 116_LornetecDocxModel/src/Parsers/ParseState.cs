/*
 * Holds the mutable state shared across one parse: the current move-range data and two caches. The
 * caches map paragraph and run property sets to the first equal instance seen. The Style overloads
 * rebuild a style so that both its Properties and its revision's PreviousProperties go through
 * these caches.
 */
using Lornetec.Docx.Model.Content.Custom;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

using Lornetec.Docx.Model.Content;
using Lornetec.Docx.Model.Styles.PropertyContainers;
using Lornetec.Docx.Model.Styles;

namespace Lornetec.Docx.Model.Parsers;

internal class ParseState
{
    /// <summary>
    /// Only stored here, and read or written by other parsers during the parse.
    /// </summary>
    public MoveRangeData? MoveRangeData { get; set; }

    /// <summary>
    /// Lookups use the key type's equality, and each key maps to the first equal instance stored.
    /// </summary>
    private readonly Dictionary<ParagraphProperties, ParagraphProperties> cachedParagraphProperties = new();
    private readonly Dictionary<RunProperties, RunProperties> cachedRunProperties = new();

    [return: NotNullIfNotNull("style")]
    public Style<ParagraphProperties>? Deduplicate(Style<ParagraphProperties>? style)
    {
        if (style is null)
        {
            return null;
        }

        // with copies the revision record and swaps in the cached PreviousProperties.
        var revision = style.Revision is { } r
            ? r with { PreviousProperties = Deduplicate(r.PreviousProperties) }
            : null;

        // A new Style is always returned, even when nothing was replaced. Only Properties and
        // Revision carry over.
        return new Style<ParagraphProperties>
        {
            Properties = Deduplicate(style.Properties),
            Revision = revision,
        };
    }

    [return: NotNullIfNotNull("style")]
    public Style<RunProperties>? Deduplicate(Style<RunProperties>? style)
    {
        if (style is null)
        {
            return null;
        }

        var revision = style.Revision is { } r
            ? r with { PreviousProperties = Deduplicate(r.PreviousProperties) }
            : null;

        return new Style<RunProperties>
        {
            Properties = Deduplicate(style.Properties),
            Revision = revision,
        };
    }

    /// <summary>
    /// The first instance stored becomes canonical: if A is cached and an equal B arrives, A is
    /// returned and B is dropped.
    /// </summary>
    private ParagraphProperties Deduplicate(ParagraphProperties properties) =>
        cachedParagraphProperties.TryGetValue(properties, out var cached)
            ? cached
            : cachedParagraphProperties[properties] = properties;

    private RunProperties Deduplicate(RunProperties properties) =>
        cachedRunProperties.TryGetValue(properties, out var cached)
            ? cached
            : cachedRunProperties[properties] = properties;
}
