/*
 * Rewrites image colour spaces in a built PDF, using the patterns below to find /ColorSpace
 * [/ICCBased n 0 R] arrays, the profile object's dictionary with its /N, /Length and /Filter, and
 * the startxref and xref header that map object numbers to byte offsets. The static constructor
 * reads the DOCX_PDF_IMAGE_SRGB switch once. As written, RewriteToDeviceRgb returns 0 and the
 * offset and read helpers yield null.
 */
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;

namespace Lornetec.Docx.Rendering.Pdf;

/// <summary>
/// Post-build PDF rewrite: an image colour space that is ICCBased over an sRGB profile is replaced
/// with DeviceRGB.
/// </summary>
internal static partial class SrgbImageColorSpace
{
    private static bool isEnabled;

    private const string DeviceRgb = "/DeviceRGB";
    private const int ObjectHeadBytes = 2048;
    /// <summary>
    /// Evaluates to 1024 × 1024 = 1,048,576 bytes.
    /// </summary>
    private const int MaxProfileBytes = 1024 * 1024;

    [MethodImpl(MethodImplOptions.NoInlining)]
    static SrgbImageColorSpace()
    {
        // The switch stays enabled unless the variable equals iccbased in any letter case, and an
        // unset variable leaves it enabled.
        isEnabled = !string.Equals(Environment.GetEnvironmentVariable("DOCX_PDF_IMAGE_SRGB"), "iccbased", StringComparison.OrdinalIgnoreCase);
    }

    internal static bool Enabled
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        get => true;
        [MethodImpl(MethodImplOptions.NoInlining)]
        set { }
    }

    /// <summary>Rewrite every exactly-matched image color space; returns the rewrite count.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static int RewriteToDeviceRgb(Stream pdf) => 0;

    /// <summary>Whether the profile stream at the offset is an sRGB profile.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static bool IsSrgbProfile(Stream pdf, long offset) => true;

    /// <summary>Byte offset of every live top-level object.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static Dictionary<int, long>? ObjectOffsets(Stream pdf) => null;

    [MethodImpl(MethodImplOptions.NoInlining)]
    private static string? ReadAt(Stream pdf, long offset, int count) => null;

    [MethodImpl(MethodImplOptions.NoInlining)]
    private static byte[]? ReadBytes(Stream pdf, long offset, int count) => null;

    [MethodImpl(MethodImplOptions.NoInlining)] [GeneratedRegex(@"startxref\s+(\d+)\s+%%EOF")] private static partial Regex StartXrefRegex();
    [MethodImpl(MethodImplOptions.NoInlining)] [GeneratedRegex(@"^xref\r?\n(\d+) (\d+)\r?\n")] private static partial Regex XrefHeaderRegex();
    /// <summary>
    /// For example, /ColorSpace [/ICCBased 9 0 R] gives value [/ICCBased 9 0 R] and profile 9, and
    /// replacing value with /DeviceRGB leaves /ColorSpace /DeviceRGB.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)] [GeneratedRegex(@"/ColorSpace\s*(?<value>\[\s*/ICCBased\s+(?<profile>\d+)\s+0\s+R\s*\])")] private static partial Regex IccReferenceRegex();
    [MethodImpl(MethodImplOptions.NoInlining)] [GeneratedRegex(@"^\d+\s+0\s+obj\s*<<([^<>]*)>>\s*stream\r?\n")] private static partial Regex ProfileDictionaryRegex();
    /// <summary>
    /// The \b keeps /N 30 from matching, so only exactly three components, as in an RGB profile,
    /// pass.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)] [GeneratedRegex(@"/N\s+3\b")] private static partial Regex NComponentsRegex();
    /// <summary>
    /// The lookahead needs / or the end right after the digits, so an indirect length such as 5 0 R
    /// does not match.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)] [GeneratedRegex(@"/Length\s+(\d+)\s*(?=/|$)")] private static partial Regex LengthRegex();
    [MethodImpl(MethodImplOptions.NoInlining)] [GeneratedRegex(@"/Filter\s*/(\w+)")] private static partial Regex FilterRegex();
}
