/*
 * A value type that pairs a pixels-per-point scale with a flag saying whether rasters are bounded
 * to their placement. Native leaves that flag off, OfPage converts pixels per inch at 72 points
 * per inch and sets it, and GateReadback is one shared Native density.
 */
namespace Lornetec.Docx.Rendering.Painting;

/// <summary>
/// The resolution an embedded picture is decoded and drawn at.
/// </summary>
internal readonly struct ImageDensity
{
    internal const float GateReadbackPixelsPerInch = 1200f;
    /// <summary>
    /// 1200 / 72 gives about 16.67 pixels per point; the const is a compile-time value, so this
    /// static initializer does not depend on field order.
    /// </summary>
    private static readonly ImageDensity gateReadback = ImageDensity.Native(GateReadbackPixelsPerInch / 72f);
    private readonly float pixelsPerPoint;
    private readonly bool boundsRastersToPlacement;

    public static ImageDensity GateReadback => gateReadback;

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private ImageDensity(float pixelsPerPoint, bool boundsRastersToPlacement)
    {
        this.pixelsPerPoint = pixelsPerPoint;
        this.boundsRastersToPlacement = boundsRastersToPlacement;
    }

    /// <summary>
    /// The scale is stored as given with no range check, so zero or negative values pass through
    /// unchanged.
    /// </summary>
    public static ImageDensity Native(float pixelsPerPoint) => new(pixelsPerPoint, false);

    /// <summary>The density of a capture of one page at a given pixels-per-inch.</summary>
    public static ImageDensity OfPage(float pixelsPerInch) => new(pixelsPerInch / 72, true);

    public float PixelsPerPoint => pixelsPerPoint;

    public bool BoundsRastersToPlacement => boundsRastersToPlacement;

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public int RasterDecodeMaxDim(float widthPoints, float heightPoints) => 0;
}
