using Lornetec.Bind.Text;

namespace Lornetec.Bind.Engine.Redaction;

/// <summary>
/// Internal model of a redaction as planned by the engine.
/// </summary>
internal abstract record PlanMark(string MarkId)
{
    /// <summary>Optional reason attached to the mark.</summary>
    public string? Reason { get; init; }

    /// <summary>Area redaction on a page.</summary>
    public sealed record Area(string MarkId, int Page, IReadOnlyList<Quad> Rects, PlanIntent? Intent)
        : PlanMark(MarkId)
    {
        /// <summary>The rects that will be painted over geometrically.</summary>
        public IReadOnlyList<Quad> Geometric
        {
            get
            {
                // Without an intent, every rect of the mark is painted over geometrically.
                if (Intent is null)
                    return Rects;

                // Glyphs take precedence: nothing is painted geometrically, even when the intent
                // also lists rects.
                if (Intent.Glyphs is not null)
                    return [];

                // Without glyphs, the intent's rects are used in place of the mark's own Rects.
                return Intent.Rects ?? [];
            }
        }
    }

    /// <summary>Whole image on a page.</summary>
    public sealed record WholeImage(string MarkId, int Page, ImageRef Image)
        : PlanMark(MarkId);

    /// <summary>Whole page.</summary>
    public sealed record WholePage(string MarkId, int Page)
        : PlanMark(MarkId);

    /// <summary>Object redaction.</summary>
    public sealed record Object(string MarkId, ObjectRedaction Redaction)
        : PlanMark(MarkId);

    /// <summary>A page that is rasterized.</summary>
    public sealed record RasterPage(string MarkId, int Page)
        : PlanMark(MarkId);
}
