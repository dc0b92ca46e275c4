using System;
using System.Collections.Generic;
using System.Collections.Immutable;

namespace Lornetec.Bind.Pdf.Assemble;

/// <summary>
/// What an <see cref="Entry"/> fills. A closed set: an Index is a
/// list of blocks, and every block kind is one of these. Termination holds
/// because every non-source variant appends exactly one page and
/// the Index - the one variant that reads the rendering - is not a renderable
/// block itself.
/// </summary>
public abstract record EntryContent
{
    /// <summary>
    /// The source document's pages, in the entry's page numbers.
    /// <see cref="Pages"/> is a *sequence*, 1-based:
    /// <c>null</c> means all of them once, in order; a longer list repeats a
    /// page; a shorter one omits. Redactions and Links are keyed by page
    /// number, which is what anchors them to a page and what keeps
    /// them attached through duplication, omission and reordering.
    /// </summary>
    public sealed record Prepared(
        string Path,
        IReadOnlyList<int>? Pages,
        IReadOnlyDictionary<int, SourceRedaction> Redactions) : EntryContent
    {
        /// <summary>
        /// Passes null Pages, so the entry renders every source page once in order, and an empty
        /// redaction map, so no page carries a redaction. Links keeps its empty default. Each call
        /// builds a new dictionary. Record equality compares Redactions by reference, so two Whole
        /// results for the same path are never equal.
        /// </summary>
        public static Prepared Whole(string path) => new(path, null, new Dictionary<int, SourceRedaction>());

        /// <summary>
        /// Caller-supplied link marks (Bind
        /// has no links concept). Each lands on its entry's rendered pages with
        /// <see cref="LinkMark.Page"/> counted inside the entry, exactly as
        /// redactions are. Appended after the entry's own links, so they sit
        /// above them in the stack.
        /// </summary>
        public IReadOnlyList<LinkMark> Links { get; init; } = Array.Empty<LinkMark>();
    }

    /// <summary>
    /// One inline placeholder page, empty or with its text.
    /// <see cref="PageOf"/> carries
    /// the page-of-pages marker the renderer resolves once the document exists.
    /// </summary>
    public sealed record Placeholder(string Text) : EntryContent
    {
        /// <summary>
        /// This is null unless set through an initializer or a with expression, because it is not
        /// in the positional constructor. Record equality still compares it, so two placeholders
        /// with the same Text but different markers differ.
        /// </summary>
        public string? PageOf { get; init; }
    }

    /// <summary>
    /// A slip sheet standing in for a file of the given page count
    /// (template-driven, 2 default). <see cref="Text"/> is the one
    /// stated extension - a designed sheet may carry a caption.
    /// </summary>
    public sealed record SlipSheet(int Pages, string Text) : EntryContent;

    /// <summary>
    /// An excerpt whose rest was struck out. It is Bind's removed-disposition piece, spelled for a page count
    /// rather than a page number: nobody writes "pages 8-11" about one excerpt
    /// in several spans. <see cref="Text"/> is the strike-out mark; empty
    /// yields a blank page, the struck-out analogue of <see cref="SlipSheet"/>.
    /// </summary>
    public sealed record StruckOut(int Pages, string Text) : EntryContent
    {
        /// <summary>The page of pages in this piece's own numbering, stamped
        /// into <see cref="Text"/> where it occurs; <c>null</c> leaves it
        /// literal.</summary>
        public string? PageOf { get; init; }
    }

    /// <summary>
    /// A page where a file was once, now removed ("Withdrawn, pages to
    /// follow"). A page rather than mere text because the
    /// original file was default-redacted at curation and the placeholder must
    /// not exceed it. <c>Text</c> is a renderer knob, not part
    /// of the assembly.
    /// </summary>
    public sealed record Withdrawn : EntryContent;
}
