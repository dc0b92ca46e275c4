/*
 * Works on a PDF already written to disk by reading it as Latin-1 text and matching structure with
 * the regular expressions below rather than a full parser. The patterns cover the startxref offset
 * and the classic xref table header, the trailer, the page tree's /Kids, /MediaBox and a page's
 * /Contents, and a page's /Pattern resources with the named references inside them. They also
 * cover the stream keyword, /Length and a pattern's /Matrix. AppendUpdate is the entry point, and
 * its signature matches the renderer's post-write hook.
 */
namespace Lornetec.Docx.Rendering.Pdf;

using System.Text;

/// <summary>
/// Translates every retained page pattern into the private off-page band.
/// </summary>
internal static partial class OffPageContent
{
    /// <summary>
    /// Default margin for AppendUpdate and for PdfRenderer.OffPageMargin.
    /// </summary>
    internal const int Margin = 1024;

    /// <summary>
    /// An unset DOCX_PDF_OFF_PAGE gives true, and only off or false in any letter case, or the
    /// exact text 0, give false; for example OFF gives false, but no, 00 or a padded " 0" give
    /// true.
    /// </summary>
    private static bool enabled =
        Environment.GetEnvironmentVariable("DOCX_PDF_OFF_PAGE") is not { } value
        || (!value.Equals("off", StringComparison.OrdinalIgnoreCase)
            && !value.Equals("0", StringComparison.Ordinal)
            && !value.Equals("false", StringComparison.OrdinalIgnoreCase));
    /// <summary>
    /// Latin-1 maps each byte 0 to 255 to the char of the same value and back, so binary stream
    /// data survives a round trip through strings and char positions equal byte positions.
    /// </summary>
    private static readonly Encoding Latin1 = Encoding.Latin1;

    internal static bool Enabled
    {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        get => true;
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        set { }
    }

    /// <summary>
    /// The renderer passes a FileStream opened read/write on the finished file, along with the
    /// layout's page count.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    internal static void AppendUpdate(
        Stream pdf,
        int pageCount,
        int margin = Margin,
        CancellationToken cancellationToken = default)
    {
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private static List<(int Number, string Body)>? PageObjects(
        Stream pdf, string table, int size, int rootNumber, CancellationToken cancellationToken)
        => null;

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private static string? ObjectBody(Stream pdf, string table, int size, int number)
        => null;

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    internal static string? PdfNumber(double value)
        => null;

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private static string? Number(double value)
        => null;

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private static string? TranslatedPattern(
        Stream pdf, string table, int number, int size, int margin)
        => null;

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private static string? TranslateMatrix(string dictionary, int margin)
        => null;

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private static string? ReadObjectBody(Stream pdf, long start)
        => null;

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private static string? ReadAt(Stream pdf, long offset, int count)
        => null;

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private static System.Text.RegularExpressions.Regex? RefRegex(string key)
        => null;

    /// <summary>
    /// Group 1 is the decimal offset written between startxref and %%EOF, and any run of spaces or
    /// line breaks may separate the tokens.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    [System.Text.RegularExpressions.GeneratedRegex(@"startxref\s+(\d+)\s+%%EOF")]
    private static partial System.Text.RegularExpressions.Regex StartXrefRegex();

    /// <summary>
    /// With ^ and no Multiline option this matches only at the start of the text, which must begin
    /// at the xref keyword; for xref followed by a 0 12 line, group 1 is 0 (first object number)
    /// and group 2 is 12 (entry count).
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    [System.Text.RegularExpressions.GeneratedRegex(@"^xref\r?\n(\d+) (\d+)\r?\n")]
    private static partial System.Text.RegularExpressions.Regex XrefHeaderRegex();

    /// <summary>
    /// Singleline lets .*? cross lines, and because it is lazy but must reach &gt;&gt; followed by
    /// startxref, it skips inner &gt;&gt; and ends at the trailer dictionary's own closing
    /// &gt;&gt;.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    [System.Text.RegularExpressions.GeneratedRegex(
        @"^trailer\s*<<.*?>>\s*startxref", System.Text.RegularExpressions.RegexOptions.Singleline)]
    private static partial System.Text.RegularExpressions.Regex TrailerRegex();

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    [System.Text.RegularExpressions.GeneratedRegex(@"/ID\s*\[[^\]]*\]")]
    private static partial System.Text.RegularExpressions.Regex IdRegex();

    /// <summary>
    /// Matches only a box whose origin is written 0 0, with unsigned decimal width and height in
    /// groups 1 and 2, as in [0 0 595.3 841.9]; negative numbers or other spacing do not match.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    [System.Text.RegularExpressions.GeneratedRegex(@"/MediaBox \[0 0 ([0-9.]+) ([0-9.]+)\]")]
    private static partial System.Text.RegularExpressions.Regex MediaBoxRegex();

    /// <summary>
    /// Group 1 is the raw text inside the /Kids brackets, a run of references such as 4 0 R 9 0 R.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    [System.Text.RegularExpressions.GeneratedRegex(@"/Kids\s*\[([^\]]*)\]")]
    private static partial System.Text.RegularExpressions.Regex KidsRegex();

    /// <summary>
    /// Takes object numbers from generation-0 references only: 4 0 R gives 4, while 4 1 R is not
    /// matched.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    [System.Text.RegularExpressions.GeneratedRegex(@"(\d+)\s+0\s+R")]
    private static partial System.Text.RegularExpressions.Regex ObjectRefRegex();

    /// <summary>
    /// Matches a single direct reference with one space between tokens; a /Contents array does not
    /// match.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    [System.Text.RegularExpressions.GeneratedRegex(@"/Contents (\d+) 0 R")]
    private static partial System.Text.RegularExpressions.Regex ContentsRegex();

    /// <summary>
    /// Matches the /Pattern resource subdictionary only when it contains no nested &lt;&lt; or
    /// &gt;&gt;, so an inline dictionary inside it prevents a match.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    [System.Text.RegularExpressions.GeneratedRegex(@"/Pattern\s*<<[^<>]*>>")]
    private static partial System.Text.RegularExpressions.Regex PagePatternsRegex();

    /// <summary>
    /// Group 1 keeps the resource name with its trailing whitespace and group 2 the object number,
    /// so /P0 12 0 R yields /P0 and 12 and a replacement can write the name back unchanged.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    [System.Text.RegularExpressions.GeneratedRegex(@"(/[^\s/<>\[\]()]+\s*)(\d+) 0 R")]
    private static partial System.Text.RegularExpressions.Regex PatternRefRegex();

    /// <summary>
    /// Matches a dictionary's closing &gt;&gt;, the stream keyword and its CRLF or LF; stream data
    /// begins right after the match.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    [System.Text.RegularExpressions.GeneratedRegex(@">>\s*stream\r?\n")]
    private static partial System.Text.RegularExpressions.Regex StreamKeywordRegex();

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    [System.Text.RegularExpressions.GeneratedRegex(@"/Length (\d+)")]
    private static partial System.Text.RegularExpressions.Regex LengthRegex();

    /// <summary>
    /// Group 1 is the text inside the brackets; a PDF matrix is six numbers a b c d e f, of which e
    /// and f are the translation.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    [System.Text.RegularExpressions.GeneratedRegex(@"/Matrix\s*\[([^\]]*)\]")]
    private static partial System.Text.RegularExpressions.Regex MatrixRegex();
}
