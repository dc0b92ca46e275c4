using System.Collections.Generic;

namespace Lornetec.Bind.Text;

/// <summary>
/// The concrete description of every redaction: per-page redactions, flagged object
/// redactions, page operations and cleaning options. <see cref="PlanVersion"/> identifies
/// the shape.
/// </summary>
/// <param name="InputHash">The SHA-256 of the input representation.</param>
/// <param name="Pages">The per-page redactions.</param>
/// <param name="Objects">The flagged object (image-paint) redactions.</param>
/// <param name="PageOps">The page operations.</param>
/// <param name="Cleaning">What to scrub and preserve.</param>
/// <param name="PlanVersion">The plan shape identifier.</param>
public sealed record RedactionPlan(
    string InputHash,
    IReadOnlyList<PageRedaction> Pages,
    IReadOnlyList<ObjectRedaction> Objects,
    PageOpsPlan PageOps,
    CleaningPlan Cleaning,
    string PlanVersion)
{
    /// <summary>The image-paint constant.</summary>
    public const uint ImagePaint = 0;

    /// <summary>The rasterization density used by the forced-raster mode.</summary>
    public const int RasterDpi = 300;
}
