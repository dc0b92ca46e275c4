using System.Collections.Generic;
using Lornetec.Bind.Types;

namespace Lornetec.Bind.Text;

/// <summary>
/// <para>Owns the text extracted from one document, carried into one value for the runtime
/// that matches against it.</para>
/// </summary>
public sealed record DocumentText(
    /// <summary>
    /// <para>The hash of the document this text was extracted from.</para>
    /// </summary>
    string InputHash,
    /// <summary>
    /// <para>The version of the extractor that produced the text.</para>
    /// </summary>
    string ExtractorVersion,
    /// <summary>
    /// <para>The pages in order.</para>
    /// </summary>
    IReadOnlyList<PageText> Pages,
    /// <summary>
    /// <para>The fonts used in the document.</para>
    /// </summary>
    IReadOnlyList<FontInfo> Fonts)
{
    /// <summary>
    /// <para>The goto links between pages.</para>
    /// </summary>
    public IReadOnlyList<DocumentLink> Links { get; init; } = [];

    /// <summary>
    /// <para>The title and page of each outline entry, depth flattened.</para>
    /// </summary>
    public IReadOnlyList<DocumentBookmark> Bookmarks { get; init; } = [];

    /// <summary>
    /// <para>The extractor's call on the document's language.</para>
    /// </summary>
    public string? Language { get; init; }
}
