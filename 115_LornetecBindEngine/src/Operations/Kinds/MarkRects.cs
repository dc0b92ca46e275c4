using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using Lornetec.Bind.Types;

namespace Lornetec.Bind.Engine.Operations.Kinds;

// A step needs at least one rect, and every rect needs a finite position and a finite, positive size.
internal static class MarkRects
{
    /// <summary>
    /// A null result accepts the step. NaN and infinities fail the finiteness test, and rects with
    /// zero width or height are refused.
    /// </summary>
    public const double PageWidth = 595, PageHeight = 842;  // A4 portrait, points
    public static RefusalDto? Check(IReadOnlyList<PdfRect> rects) =>
        rects.Count > 0 && rects.All(r => double.IsFinite(r.X) && double.IsFinite(r.Y) &&
                                          double.IsFinite(r.W) && double.IsFinite(r.H) && r.W > 0 && r.H > 0)
            ? null : new RefusalDto { ReasonKey = "unknownKind" };
}
