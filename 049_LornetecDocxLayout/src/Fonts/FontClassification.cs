using System.Buffers.Binary;
using System.Runtime.CompilerServices;
using SkiaSharp;

namespace Lornetec.Docx.Layout.Fonts;

/// <summary>
/// Classifies a resolved <see cref="SKTypeface"/> from its own OS/2 table: whether it claims an East
/// Asian code page, and its average character advance.
/// </summary>
/// <remarks>
/// Both answers are computed once per face, in one read of its OS/2 table, and cached on the typeface
/// instance itself; the map's weak reference lets a disposed face go.
/// </remarks>
internal static class FontClassification
{
    /// <summary>
    /// The OS/2 tag packed big-endian as four ASCII bytes, the form GetTableData expects.
    /// </summary>
    private const uint OS_2_TAG = 0x4F53_2F32;

    /// <summary>
    /// OS/2 <c>ulCodePageRange1</c> bits 17–21: Japanese, simplified Chinese, Korean Wansung,
    /// traditional Chinese and Korean Johab.
    /// </summary>
    private const uint EastAsianCodePages = 0x003E_0000;

    /// <summary>
    /// The advance to fall back on when <c>AvgCharWidth</c> is missing or zero.
    /// </summary>
    public const double FallbackAverageCharWidthEm = 0.5;

    /// <summary>
    /// Keyed on the typeface instance, so two instances of the same font are classified separately.
    /// </summary>
    private static readonly ConditionalWeakTable<SKTypeface, Classification> FaceCache = new();

    /// <summary>
    /// The classification of <paramref name="typeface"/>, computed on first ask and kept for that face's life.
    /// </summary>
    /// <param name="typeface">A resolved typeface.</param>
    /// <returns>The face's answers.</returns>
    /// <exception cref="ArgumentNullException"><paramref name="typeface"/> is <see langword="null"/>.</exception>
    private static Classification For(SKTypeface typeface)
    {
        ArgumentNullException.ThrowIfNull(typeface);

        // GetValue may run the factory on two threads at once, but only one result is stored and
        // both callers see it.
        return FaceCache.GetValue(typeface, static face => new(face));
    }

    public static bool IsEastAsian(SKTypeface typeface) => For(typeface).EastAsian;

    public static double AverageCharWidthEm(SKTypeface typeface) => For(typeface).AverageEm;

    /// <summary>
    /// A face's per-face answers, read once from its own OS/2 bytes.
    /// </summary>
    private sealed class Classification
    {
        public Classification(SKTypeface face)
        {
            var os2 = ReadOs2(face);

            // ulCodePageRange1 is the four bytes at offset 78, so a table shorter than 82 bytes,
            // such as an early OS/2 version, never counts as East Asian.
            EastAsian = os2 is not null && os2.Length >= 82
                && (BinaryPrimitives.ReadUInt32BigEndian(os2.AsSpan(78, 4)) & EastAsianCodePages) != 0;

            // A face without the metric keeps the fallback.
            AverageEm = FallbackAverageCharWidthEm;

            // xAvgCharWidth is the signed 16-bit word at offset 2.
            if (os2 is { Length: >= 4 })
            {
                var avgCharWidth = BinaryPrimitives.ReadInt16BigEndian(os2.AsSpan(2, 2));
                var unitsPerEm = face.UnitsPerEm;
                // A zero or negative width or a zero units-per-em keeps the fallback rather than
                // producing zero, a negative or infinity.
                if (avgCharWidth > 0 && unitsPerEm > 0)
                {
                    // For example, a width of 1000 on a 2048-unit em gives about 0.488 em.
                    AverageEm = avgCharWidth / (double)unitsPerEm;
                }
            }
        }

        /// <summary>
        /// Whether any of the face's OS/2 code-page bits names a Chinese, Japanese or Korean code page.
        /// </summary>
        public bool EastAsian { get; }

        /// <summary>
        /// The face's average character advance, in em, falling back to <see cref="FallbackAverageCharWidthEm"/>.
        /// </summary>
        public double AverageEm { get; }

        /// <summary>
        /// The face's raw OS/2 bytes, or <c>null</c> when the face carries none.
        /// </summary>
        private static byte[]? ReadOs2(SKTypeface face)
        {
            return FontFaceTables.TryGetTable(face, OS_2_TAG);
        }
    }
}
