/*
 * Turns the text rectangle's Left/Top/Right/Bottom into four insets for a box of the given size.
 * Each edge goes through Map with a source range of the Limo offset plus the box size when set,
 * otherwise the coordinate origin plus extent. Each inset is a difference of mapped edges.
 */
namespace Lornetec.Docx.Layout.Model;

/// <summary>Inner rectangle in VML user units, converted to page points.</summary>
internal sealed partial record VmlTextRect(
    double Left,
    double Top,
    double Right,
    double Bottom,
    double OriginX,
    double OriginY,
    double CoordWidth,
    double CoordHeight,
    double? LimoX = null,
    double? LimoY = null)
{
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public BoxInsets MarginsFor(double width, double height)
    {
        double W(double c) { var a = LimoX ?? OriginX; var b = LimoX is null ? OriginX + CoordWidth : LimoX.Value + width; return Map(c, a, b, OriginX, OriginX + CoordWidth, P: false); }
        double H(double c) { var a = LimoY ?? OriginY; var b = LimoY is null ? OriginY + CoordHeight : LimoY.Value + height; return Map(c, a, b, OriginY, OriginY + CoordHeight, P: true); }
        // Math.Max floors each inset at zero, so a Right past the far edge gives a right inset of
        // 0, not a negative.
        return new(Math.Max(W(Left) - OriginX, 0), Math.Max(H(Top) - OriginY, 0),
            Math.Max(W(OriginX + CoordWidth) - W(Right), 0), Math.Max(H(OriginY + CoordHeight) - H(Bottom), 0));
    }
}
