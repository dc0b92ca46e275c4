using System.Collections.Generic;

namespace Lornetec.Bind.Pdf;

// One leaf operation encountered while walking a content stream. Shading and
// XObject events are opaque units (no recursion into patterns, forms, or
// images); Paint carries painted geometry.
internal abstract record ContentEvent(int Op, Affine Ctm)
{
    // The paint operator itself has no geometry of its own; the painted
    // geometry is the subpath records and the clip captured since the last
    // state restoration. FirstOp anchors the first legal break inside a run
    // of consecutive paint ops.
    public sealed record Paint(
        int Op,
        Affine Ctm,
        int FirstOp,
        IReadOnlyList<Subpath> Subpaths,
        PaintState State,
        int? ClipOp) : ContentEvent(Op, Ctm);

    // sh paints the whole clip region at Ctm.
    public sealed record Shading(int Op, Affine Ctm, Box? ClipBounds) : ContentEvent(Op, Ctm);

    /// <summary>
    /// Do places the named resource as one opaque unit at Ctm. State keeps the line, pattern and
    /// soft-mask settings in force at placement, because the object's own content is never walked.
    /// </summary>
    public sealed record XObject(int Op, Affine Ctm, string Name, PaintState State) : ContentEvent(Op, Ctm);
}
