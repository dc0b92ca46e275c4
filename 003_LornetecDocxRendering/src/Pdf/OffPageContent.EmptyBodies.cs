/*
 * Treats a finished PDF as text and uses the patterns below to find the startxref offset, the xref
 * header, the trailer and its /ID, and each page's /MediaBox, /Kids, /Contents, /Pattern
 * references, stream starts, /Length and /Matrix. The static constructor reads the
 * DOCX_PDF_OFF_PAGE switch once, and as written AppendUpdate and the readers write nothing or
 * yield null.
 */
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;

namespace Lornetec.Docx.Rendering.Pdf;

/// <summary>Page-sized indirect patterns for off-page vector glyph strokes in one append-only PDF update.</summary>
internal static partial class OffPageContent
{
    /// <summary>
    /// Used as the default for AppendUpdate's margin argument; callers can pass another value.
    /// </summary>
    internal const int Margin = 1024;

    private static bool isEnabled;

    /// <summary>
    /// Latin-1 maps each byte 0–255 to exactly one char, so PDF bytes decoded with it keep their
    /// byte offsets as string indices.
    /// </summary>
    private static readonly Encoding Latin1 = Encoding.Latin1;

    [MethodImpl(MethodImplOptions.NoInlining)]
    static OffPageContent()
    {
        // An unset variable means enabled, and only off, 0 or false turn it off, with off and
        // false compared ignoring case. For example, OFF or False disables it, while no or 1
        // leaves it enabled.
        string? setting = Environment.GetEnvironmentVariable("DOCX_PDF_OFF_PAGE");
        isEnabled = setting == null
            || (!setting.Equals("off", StringComparison.OrdinalIgnoreCase)
                && !setting.Equals("0", StringComparison.Ordinal)
                && !setting.Equals("false", StringComparison.OrdinalIgnoreCase));
    }

    internal static bool Enabled
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        get => true;
        [MethodImpl(MethodImplOptions.NoInlining)]
        set { }
    }

    /// <summary>
    /// Appends one incremental update.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static void AppendUpdate(Stream pdf, int pageCount, int margin = Margin, CancellationToken cancellationToken = default) { }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private static List<(int Number, string Body)>? PageObjects(Stream pdf, string table, int size, int rootNumber, CancellationToken cancellationToken) => null;

    [MethodImpl(MethodImplOptions.NoInlining)]
    private static string? ObjectBody(Stream pdf, string table, int size, int number) => null;

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static string PdfNumber(double value) => null!;

    [MethodImpl(MethodImplOptions.NoInlining)]
    private static string Number(double value) => null!;

    [MethodImpl(MethodImplOptions.NoInlining)]
    private static string? TranslatedPattern(Stream pdf, string table, int number, int size, int margin) => null;

    [MethodImpl(MethodImplOptions.NoInlining)]
    private static string? TranslateMatrix(string dictionary, int margin) => null;

    [MethodImpl(MethodImplOptions.NoInlining)]
    private static string? ReadObjectBody(Stream pdf, long start) => null;

    [MethodImpl(MethodImplOptions.NoInlining)]
    private static string? ReadAt(Stream pdf, long offset, int count) => null;

    [MethodImpl(MethodImplOptions.NoInlining)]
    private static Regex RefRegex(string key) => null!;

    /// <summary>
    /// Captures the last cross-reference offset: startxref, then 1234, then %%EOF yields 1234.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)] [GeneratedRegex(@"startxref\s+(\d+)\s+%%EOF")] private static partial Regex StartXrefRegex();
    [MethodImpl(MethodImplOptions.NoInlining)] [GeneratedRegex(@"^xref\r?\n(\d+) (\d+)\r?\n")] private static partial Regex XrefHeaderRegex();
    /// <summary>
    /// Singleline lets .*? cross line breaks, and because the lazy match must end at &gt;&gt;
    /// followed by startxref, an inner &gt;&gt; does not end it early.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)] [GeneratedRegex(@"^trailer\s*<<.*?>>\s*startxref", RegexOptions.Singleline)] private static partial Regex TrailerRegex();
    [MethodImpl(MethodImplOptions.NoInlining)] [GeneratedRegex(@"/ID\s*\[[^\]]*\]")] private static partial Regex IdRegex();
    /// <summary>
    /// Matches only boxes whose origin is written as 0 0 with single spaces, and captures the width
    /// and height; values with a sign or exponent do not match.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)] [GeneratedRegex(@"/MediaBox \[0 0 ([0-9.]+) ([0-9.]+)\]")] private static partial Regex MediaBoxRegex();
    [MethodImpl(MethodImplOptions.NoInlining)] [GeneratedRegex(@"/Kids\s*\[([^\]]*)\]")] private static partial Regex KidsRegex();
    /// <summary>
    /// Picks out the object numbers of generation-0 references: 3 0 R 7 0 R yields 3 and 7.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)] [GeneratedRegex(@"(\d+)\s+0\s+R")] private static partial Regex ObjectRefRegex();
    [MethodImpl(MethodImplOptions.NoInlining)] [GeneratedRegex(@"/Contents (\d+) 0 R")] private static partial Regex ContentsRegex();
    [MethodImpl(MethodImplOptions.NoInlining)] [GeneratedRegex(@"/Pattern\s*<<[^<>]*>>")] private static partial Regex PagePatternsRegex();
    /// <summary>
    /// Group 1 keeps the resource name with its trailing whitespace and group 2 holds the object
    /// number. For example, /P1 12 0 R gives /P1 and 12, so the number can be replaced while the
    /// name stays.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)] [GeneratedRegex(@"(/[^\s/<>\[\]()]+\s*)(\d+) 0 R")] private static partial Regex PatternRefRegex();
    [MethodImpl(MethodImplOptions.NoInlining)] [GeneratedRegex(@">>\s*stream\r?\n")] private static partial Regex StreamKeywordRegex();
    [MethodImpl(MethodImplOptions.NoInlining)] [GeneratedRegex(@"/Length (\d+)")] private static partial Regex LengthRegex();
    [MethodImpl(MethodImplOptions.NoInlining)] [GeneratedRegex(@"/Matrix\s*\[([^\]]*)\]")] private static partial Regex MatrixRegex();
}
