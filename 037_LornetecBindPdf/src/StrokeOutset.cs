namespace Lornetec.Bind.Pdf;

/// <summary>
/// How far a stroked outline extends past its own path, for growing a removal rectangle so that it covers the stroke as well as the path.
/// </summary>
/// <remarks>
/// Used for stroked text and for stroked graphics.
/// </remarks>
internal static class StrokeOutset
{
    /// <summary>The outset for a stroke of the given width, scaled from user units to page user space — which is what the removal's rectangle is in.</summary>
    /// <param name="lineWidth">The current line width, in its own user space.</param>
    /// <param name="toUser">The matrix that takes that user space to page user space.</param>
    /// <param name="miterLimit">The graphics state's miter limit, which scales a miter join outward.</param>
    /// <param name="lineJoin">
    /// The graphics state's line join: 0 is a miter, which may extend by up to the miter limit.  Any other join extends by half the line width only.
    /// </param>
    public static double Of(double lineWidth, UglyToad.PdfPig.Core.TransformationMatrix toUser, double miterLimit, int lineJoin = 0) =>
        Of(lineWidth, Affine.Of(toUser), miterLimit, lineJoin);

    /// <inheritdoc cref="Of(double, UglyToad.PdfPig.Core.TransformationMatrix, double, int)" />
    public static double Of(double lineWidth, Affine toUser, double miterLimit, int lineJoin = 0)
    {
        // Half the width, times the matrix's largest scale, times the miter limit for a miter
        // join, with a limit below 1 counting as 1. For example, width 2, scale 1.5, limit 10 and
        // join 0 give 15; a round join gives 1.5.
        double meter = lineWidth / 2 * toUser.MaxScale * (lineJoin == 0 ? Math.Max(1.0, miterLimit) : 1.0);

        // Never less than one unit.
        return Math.Max(meter, 1.0);
    }
}
