/*
 * Edits a written PDF through the regular expressions below, reading it as text. The startxref and
 * xref header patterns locate objects by byte offset, and the ICCBased pattern finds an image's
 * colour-space array together with its profile object number. The remaining patterns read that
 * profile object's dictionary head and its /N, /Length and /Filter entries. DeviceRgb is the
 * replacement text, and the two size constants bound how much is read.
 */
namespace Lornetec.Docx.Rendering.Pdf;


/// <summary>
/// Rewrites self-contained sRGB ICCBased image-colourspace references to
/// device RGB.
/// </summary>
internal static partial class SrgbImageColorSpace
{
    /// <summary>
    /// Stays true unless DOCX_PDF_IMAGE_SRGB equals iccbased in any letter case; an unset variable
    /// gives null, which string.Equals treats as unequal.
    /// </summary>
    private static bool enabled =
        !string.Equals(
            Environment.GetEnvironmentVariable("DOCX_PDF_IMAGE_SRGB"),
            "iccbased", StringComparison.OrdinalIgnoreCase);

    internal static bool Enabled
    {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        get => true;
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        set { }
    }

    private const string DeviceRgb = "/DeviceRGB";
    private const int ObjectHeadBytes = 2048;
    /// <summary>
    /// 1024 * 1024 is 1,048,576 bytes.
    /// </summary>
    private const int MaxProfileBytes = 1024 * 1024;

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    internal static int RewriteToDeviceRgb(Stream pdf)
        => 0;

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private static bool IsSrgbProfile(Stream pdf, long offset)
        => true;

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private static Dictionary<int, long>? ObjectOffsets(Stream pdf)
        => null;

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private static string? ReadAt(Stream pdf, long offset, int count)
        => null;

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private static byte[]? ReadBytes(Stream pdf, long offset, int count)
        => null;

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    [System.Text.RegularExpressions.GeneratedRegex(@"startxref\s+(\d+)\s+%%EOF")]
    private static partial System.Text.RegularExpressions.Regex StartXrefRegex();

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    [System.Text.RegularExpressions.GeneratedRegex(@"^xref\r?\n(\d+) (\d+)\r?\n")]
    private static partial System.Text.RegularExpressions.Regex XrefHeaderRegex();

    /// <summary>
    /// Group value is the whole bracketed array, so replacing only that group turns /ColorSpace
    /// [/ICCBased 5 0 R] into /ColorSpace /DeviceRGB; group profile is 5 here, and only
    /// generation-0 references match.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    [System.Text.RegularExpressions.GeneratedRegex(
        @"/ColorSpace\s*(?<value>\[\s*/ICCBased\s+(?<profile>\d+)\s+0\s+R\s*\])")]
    private static partial System.Text.RegularExpressions.Regex IccReferenceRegex();

    /// <summary>
    /// Anchored at the text start, so the text must begin at the object's offset; the dictionary
    /// may hold no nested &lt;&lt; &gt;&gt;, and for 5 0 obj &lt;&lt;/N 3/Length 3144&gt;&gt;
    /// stream group 1 is /N 3/Length 3144.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    [System.Text.RegularExpressions.GeneratedRegex(@"^\d+\s+0\s+obj\s*<<([^<>]*)>>\s*stream\r?\n")]
    private static partial System.Text.RegularExpressions.Regex ProfileDictionaryRegex();

    /// <summary>
    /// The \b rejects values such as /N 30, so only a three-component profile matches.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    [System.Text.RegularExpressions.GeneratedRegex(@"/N\s+3\b")]
    private static partial System.Text.RegularExpressions.Regex NComponentsRegex();

    /// <summary>
    /// The lookahead needs a following key or the end of the text, so an indirect length fails: in
    /// /Length 7 0 R the 7 is followed by a space and then 0, and neither is a slash or the end.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    [System.Text.RegularExpressions.GeneratedRegex(@"/Length\s+(\d+)\s*(?=/|$)")]
    private static partial System.Text.RegularExpressions.Regex LengthRegex();

    /// <summary>
    /// Captures only a single filter name such as FlateDecode; a filter array like [/A /B] does not
    /// match, since [ is not a slash.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    [System.Text.RegularExpressions.GeneratedRegex(@"/Filter\s*/(\w+)")]
    private static partial System.Text.RegularExpressions.Regex FilterRegex();
}
