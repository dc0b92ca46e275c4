using System.Collections.Generic;
using System.Linq;

namespace Lornetec.Bind.Pdf;

/// <summary>The outcome of rewriting one PDF. Never per-glyph data.</summary>
public sealed record RewriteReport(
    IReadOnlyList<PageOutcome> Pages,
    IReadOnlyList<RemovedItem> Removed,
    SizeChange Size)
{
    /// <summary>True when any page was judged unsafe.</summary>
    public bool Unsafe => Pages.Any(static p => p is PageOutcome.Unsafe);
}

/// <summary>Per-page result.</summary>
public abstract record PageOutcome(int Page)
{
    /// <summary>The page was judged unsafe, with a reason and detail.</summary>
    public sealed record Unsafe(int Page, string Reason, string Detail) : PageOutcome(Page);

    /// <summary>Removal applied on this page.</summary>
    public sealed record Rewritten(int Page, RewriteStats Stats) : PageOutcome(Page);

    /// <summary>Nothing removable found on this page.</summary>
    public sealed record Unchanged(int Page) : PageOutcome(Page);
}

/// <summary>Counts of what was removed. No text/glyph values.</summary>
public readonly record struct RewriteStats(int Glyphs, int Images, int PathSegments, int Objects)
{
    /// <summary>
    /// Adds field by field, so per-page counts can be summed into a total; e.g. (2,1,0,0) +
    /// (3,0,4,1) gives (5,1,4,1).
    /// </summary>
    public static RewriteStats operator +(RewriteStats a, RewriteStats b) => new(
        a.Glyphs + b.Glyphs, a.Images + b.Images, a.PathSegments + b.PathSegments, a.Objects + b.Objects);
}

/// <summary>
/// One entry in the report's Removed list, tied by Page to the page it was removed from.
/// </summary>
public sealed record RemovedItem(int Page, RemovedKind Kind, string Detail);

/// <summary>Document size before and after the rewrite.</summary>
public readonly record struct SizeChange(long InputBytes, long OutputBytes);
