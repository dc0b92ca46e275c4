namespace Lornetec.Metafile.Emf;

/// <summary>The record ids a converter has to reason about: which are known, which draw,
/// and their names.</summary>
internal static class EmfRecordTypes
{
    /// <summary>The highest id that is named; ids above it are unknown.</summary>
    public const uint MaxKnown = 122;

    /// <summary>EMR_HEADER.</summary>
    public const uint Header = (uint)EmfRecordType.Header;

    /// <summary>EMR_COMMENT.</summary>
    public const uint Comment = (uint)EmfRecordType.Comment;

    /// <summary>
    /// Ids 69, 107 and 117 fall inside the named range but are not treated as known, so Name shows
    /// them in hex.
    /// </summary>
    public static bool IsKnown(uint type) =>
        type is >= 1 and <= MaxKnown and not 69 and not 107 and not 117;

    /// <summary>The records that put pixels or geometry on the device.</summary>
    public static bool IsDrawing(EmfRecordType t) => t switch
    {
        EmfRecordType.PolyBezier or EmfRecordType.Polygon or EmfRecordType.Polyline
            or EmfRecordType.PolyBezierTo or EmfRecordType.PolylineTo
            or EmfRecordType.PolyPolyline or EmfRecordType.PolyPolygon or EmfRecordType.SetPixelV
            or EmfRecordType.AngleArc or EmfRecordType.Ellipse or EmfRecordType.Rectangle
            or EmfRecordType.RoundRect or EmfRecordType.Arc or EmfRecordType.Chord
            or EmfRecordType.Pie or EmfRecordType.ExtFloodFill or EmfRecordType.LineTo
            or EmfRecordType.ArcTo or EmfRecordType.PolyDraw or EmfRecordType.FillPath
            or EmfRecordType.StrokeAndFillPath or EmfRecordType.StrokePath or EmfRecordType.FillRgn
            or EmfRecordType.FrameRgn or EmfRecordType.InvertRgn or EmfRecordType.PaintRgn
            or EmfRecordType.BitBlt or EmfRecordType.StretchBlt or EmfRecordType.MaskBlt
            or EmfRecordType.PlgBlt or EmfRecordType.SetDIBitsToDevice or EmfRecordType.StretchDIBits
            or EmfRecordType.ExtTextOutA or EmfRecordType.ExtTextOutW
            or EmfRecordType.PolyBezier16 or EmfRecordType.Polygon16 or EmfRecordType.Polyline16
            or EmfRecordType.PolyBezierTo16 or EmfRecordType.PolylineTo16
            or EmfRecordType.PolyPolyline16 or EmfRecordType.PolyPolygon16
            or EmfRecordType.PolyDraw16 or EmfRecordType.PolyTextOutA or EmfRecordType.PolyTextOutW
            or EmfRecordType.SmallTextOut or EmfRecordType.AlphaBlend
            or EmfRecordType.TransparentBlt or EmfRecordType.GradientFill =>
                true,
            _ => false,
        };

    /// <summary>The upper-cased enum name for a known id, "EMR_0x…" otherwise; indexed,
    /// so no name is built per call.</summary>
    public static string Name(uint type) =>
        type <= MaxKnown ? Names[type] : $"EMR_0x{type:X}";

    private static readonly string[] Names = BuildNames();

    private static string[] BuildNames()
    {
        string[] names = new string[(int)MaxKnown + 1];
        for (uint t = 0; t <= MaxKnown; t++)
        {
            // Id 0 is not known and so gets a hex name, which fills every slot of the table.
            names[t] = IsKnown(t)
                ? ((EmfRecordType)t).ToString().ToUpperInvariant()
                : $"EMR_0x{t:X}";
        }

        return names;
    }
}
