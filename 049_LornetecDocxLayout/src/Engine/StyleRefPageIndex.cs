using Lornetec.Docx.Layout.Model;

namespace Lornetec.Docx.Layout.Engine;

/// <summary>
/// The laid-out pages' paragraphs in document order (running head/foot, cell, and note
/// occurrences collected recursively into their top-level block, so a paragraph is visited in
/// the same order <see cref="NumberingOrdinalState"/> binds it). Resolves each queued
/// <c>STYLEREF</c> (<see cref="StyleRefDeferral"/>) a field code deferred past the break loop —
/// its page and occurrence are no longer known there — against the paragraph's settled printed
/// text; a paragraph with no printed text is skipped and the search continues.
/// </summary>
internal sealed class StyleRefPageIndex
{
    /// <summary>
    /// One occurrence's paragraph and whether its first printed thing ends a page — on its
    /// own body line (break-only <c>FirstOnPage</c>) or in a break-only run's trailing-run
    /// sense (<c>TakesOnPageOf</c>) — so the forward search reads a pagebreak.
    /// A floating paragraph (no fixed body line) never holds a break.
    /// </summary>
    private readonly record struct PageParagraph(ParagraphModel Paragraph, bool LeadingBreakOnly, bool Floating = false);

    /// <summary>
    /// A deferral's matching paragraphs on, before and after a page.
    /// </summary>
    private sealed class Lookup
    {
        /// <summary>
        /// Indexes one deferral's matching paragraphs across the page list, so each page can answer
        /// from its own page, from earlier pages or from later ones without scanning every page
        /// again.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public Lookup(IReadOnlyList<IReadOnlyList<PageParagraph>> pages, StyleRefDeferral deferral) { }

        /// <summary>
        /// Matching paragraphs on the page being resolved.
        /// </summary>
        public ParagraphModel[] OnPage { get; }

        /// <summary>
        /// Matching paragraphs on pages before the page being resolved, for when the page itself
        /// has no match.
        /// </summary>
        public ParagraphModel[] Before { get; }

        /// <summary>
        /// Matching paragraphs on pages after the page being resolved, for the forward search that
        /// reads a page break.
        /// </summary>
        public ParagraphModel[] After { get; }
    }

    /// <summary>
    /// One inner list per laid-out page, in page order. A page index passed to Resolve addresses
    /// this outer list.
    /// </summary>
    private readonly IReadOnlyList<IReadOnlyList<PageParagraph>> pages;
    /// <summary>
    /// Lookups are built once per deferral and reused for every page that resolves the same field.
    /// </summary>
    private readonly Dictionary<StyleRefDeferral, Lookup> lookups;
    /// <summary>
    /// Guards the lookup cache so concurrent Resolve calls never build or insert the same
    /// deferral's lookup twice at once.
    /// </summary>
    private readonly System.Threading.Lock lookupsLock;

    /// <summary>
    /// Private, so an index exists only through FromPages once the page set is complete.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private StyleRefPageIndex(IReadOnlyList<IReadOnlyList<PageParagraph>> pages) { }

    /// <summary>
    /// The number of pages this index holds. Valid page indices run from zero to one less than
    /// this.
    /// </summary>
    public int PageCount => default;

    /// <summary>
    /// Built from <paramref name="pageBodies"/> (each page's laid-out block frames plus its
    /// anchored floating tables) at the point the page set is complete, or null with nothing
    /// to resolve.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public static StyleRefPageIndex? FromPages(
        IEnumerable<(IReadOnlyList<BlockFrame> Frames, IReadOnlyList<FloatingTableFrame> Floating)> pageBodies) => null;

    /// <summary>
    /// Flattens frames into document order, descending into heads, feet, cells and notes. The
    /// floating flag marks paragraphs taken from anchored floating tables.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private static void Collect(IReadOnlyList<BlockFrame> frames, List<PageParagraph> paragraphs, bool floating) { }

    /// <summary>
    /// The deferred field's text on page <paramref name="pageIndex"/>.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public string? Resolve(int pageIndex, StyleRefDeferral deferral) => null;

    /// <summary>
    /// Searches a single page. fromBottom picks the last match instead of the first, and
    /// skipBreakOnly passes over an occurrence whose first printed thing only ends the page.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private static ParagraphModel? Find(IReadOnlyList<PageParagraph> page, StyleRefDeferral deferral,
                                        bool fromBottom, bool skipBreakOnly) => null;

    /// <summary>
    /// Decides whether a paragraph is one the deferred field refers to.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private static bool Matches(ParagraphModel paragraph, StyleRefDeferral deferral) => true;

    /// <summary>
    /// The occurrence's settled printed text, list label and tab included exactly as a printed
    /// head renders them.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private static string? Text(ParagraphModel paragraph, StyleRefDeferral deferral) => null;
}
