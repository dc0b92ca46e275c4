using System.Buffers.Binary;
using System.Runtime.CompilerServices;
using Lornetec.Docx.Layout.Text;
using SkiaSharp;

namespace Lornetec.Docx.Layout.Fonts;

/// <summary>
/// Ink-independent line metrics read straight from a face's own sfnt tables
/// (<c>head</c>, <c>hhea</c> and <c>OS/2</c>): the Win ascent and descent where the face
/// carries them, the hhea values otherwise.
/// </summary>
internal static class OpenTypeLineMetrics
{
    /// <summary>
    /// The design-unit line components, plus whether the face declares Han coverage.
    /// </summary>
    internal readonly record struct DesignMetrics(int UnitsPerEm, int Ascent, int Descent, int LineGap, bool DeclaresHan = false)
    {
        public int WinDescent { get; init; }

        public VerticalMetrics Scale(double sizePoints)
        {
            return VerticalMetrics.FromDesign(Ascent, Descent, LineGap, UnitsPerEm, sizePoints);
        }
    }

    private static readonly ConditionalWeakTable<SKTypeface, StrongBox<DesignMetrics?>> Cache = new();
    private static readonly uint HeadTag = Tag("head");
    private static readonly uint HheaTag = Tag("hhea");
    private static readonly uint Os2Tag = Tag("OS/2");
    private static readonly ConditionalWeakTable<SKTypeface, StrongBox<double?>> GdiDescentCache = new();

    /// <summary>
    /// The face's line metrics scaled to <paramref name="sizePoints"/>, or null when its tables
    /// cannot supply them.
    /// </summary>
    public static VerticalMetrics? Get(SKTypeface typeface, double sizePoints)
    {
        return Read(typeface)?.Scale(sizePoints);
    }

    public static DesignMetrics? Design(SKTypeface typeface) => Read(typeface);

    /// <summary>
    /// The face's descent as a fraction of its em, for GDI-style text-foot measurement.
    /// </summary>
    public static double? GdiDescentFraction(SKTypeface typeface)
    {
        return ReadGdiDescent(typeface);
    }

    private static double? ReadGdiDescent(SKTypeface typeface)
    {
        // One entry per typeface, computed once and held only while the typeface lives; a null
        // result is cached too, inside the box.
        return GdiDescentCache.GetValue(typeface, face =>
        {
            byte[] head = face.TryGetTableData(HeadTag, out byte[] headData) ? headData : Array.Empty<byte>();
            byte[] os2 = face.TryGetTableData(Os2Tag, out byte[] os2Data) ? os2Data : Array.Empty<byte>();
            return new StrongBox<double?>(GdiDescentFraction(head, os2));
        }).Value;
    }

    internal static double? GdiDescentFraction(ReadOnlySpan<byte> head, ReadOnlySpan<byte> os2)
    {
        double? os2Fraction = null;
        // The OS/2 path needs 96 bytes, enough to read fsSelection at 62, version at 0,
        // usWinDescent at 76 and the word at 78.
        if (os2.Length >= 96)
        {
            int num2 = BinaryPrimitives.ReadUInt16BigEndian(os2.Slice(78));
            // The Win descent is used only when both bits 7 and 8 (384) are set in the word at
            // offset 78 and the OS/2 version is at least 4.
            os2Fraction = (((num2 & 384) == 384 && BinaryPrimitives.ReadUInt16BigEndian(os2.Slice(0)) >= 4) ? Fraction(BinaryPrimitives.ReadUInt16BigEndian(os2.Slice(76)), BinaryPrimitives.ReadUInt16BigEndian(head.Slice(18))) : null);
        }
        // Falls back to head offset 16 over head unitsPerEm at 18, but needs a head of at least 18
        // bytes while reading bytes 18..19.
        return os2Fraction ?? ((head.Length < 18) ? null : Fraction(BinaryPrimitives.ReadUInt16BigEndian(head.Slice(16)), BinaryPrimitives.ReadUInt16BigEndian(head.Slice(18))));
    }

    private static double? Fraction(int descent, int upem)
    {
        // A zero unitsPerEm or descent gives null rather than dividing or returning zero; e.g. 512
        // / 2048 gives 0.25.
        if (upem <= 0 || descent <= 0)
        {
            return null;
        }
        return descent / (double)upem;
    }

    private static DesignMetrics? Read(SKTypeface typeface)
    {
        // Table reads happen once per typeface; a missing table becomes an empty span, which
        // Select turns into null.
        return Cache.GetValue(typeface, face =>
        {
            byte[] head = face.TryGetTableData(HeadTag, out byte[] headData) ? headData : Array.Empty<byte>();
            byte[] hhea = face.TryGetTableData(HheaTag, out byte[] hheaData) ? hheaData : Array.Empty<byte>();
            byte[] os2 = face.TryGetTableData(Os2Tag, out byte[] os2Data) ? os2Data : Array.Empty<byte>();
            return new StrongBox<DesignMetrics?>(Select(head, hhea, os2));
        }).Value;
    }

    internal static DesignMetrics? Select(ReadOnlySpan<byte> head, ReadOnlySpan<byte> hhea, ReadOnlySpan<byte> os2)
    {
        // head must reach unitsPerEm at offset 18 and hhea must reach lineGap at offset 8.
        if (hhea.Length < 10 || head.Length < 20)
        {
            return null;
        }
        int upem = BinaryPrimitives.ReadUInt16BigEndian(head.Slice(18));
        int winAscent = 0;
        int winDescent = 0;
        // OS/2 must reach usWinDescent at offset 76; otherwise both Win values stay 0 and the hhea
        // values are used.
        bool hasWinMetrics = os2.Length >= 78;
        if (hasWinMetrics)
        {
            winAscent = BinaryPrimitives.ReadUInt16BigEndian(os2.Slice(74));
            winDescent = BinaryPrimitives.ReadUInt16BigEndian(os2.Slice(76));
        }
        return new DesignMetrics
        {
            UnitsPerEm = upem,
            Ascent = ((winAscent > 0) ? winAscent : BinaryPrimitives.ReadInt16BigEndian(hhea.Slice(4))),
            Descent = ((winDescent > 0) ? winDescent : (-BinaryPrimitives.ReadInt16BigEndian(hhea.Slice(6)))),
            LineGap = BinaryPrimitives.ReadInt16BigEndian(hhea.Slice(8)),
            WinDescent = (hasWinMetrics ? BinaryPrimitives.ReadUInt16BigEndian(os2.Slice(76)) : 0)
        };
    }

    private static uint Tag(string tag)
    {
        // Packs four ASCII chars big-endian into the sfnt tag value; the string must hold at least
        // four chars.
        return ((uint)tag[0] << 24) | ((uint)tag[1] << 16) | ((uint)tag[2] << 8) | tag[3];
    }
}
