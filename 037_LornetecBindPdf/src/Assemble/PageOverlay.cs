using System.Text;
using Lornetec.PDF.Qpdf;
using Lornetec.PDF.Qpdf.Models;

namespace Lornetec.Bind.Pdf.Assemble;

/// <summary>
/// The page-copy path's overlay: draws the diff onto an existing page and adds the font and
/// opacity resources the drawing uses.
/// </summary>
internal sealed class PageOverlay
{
    private readonly StringBuilder _builder = new();
    private string? _userOps;
    private readonly HashSet<string> _baseFonts = [];
    private readonly HashSet<double> _alphas = [];

    public PageOverlay(DisplaySpace space) => Space = space;

    public DisplaySpace Space { get; }

    /// <summary>
    /// When set, the original content is drawn under this transform, mapped into user space.
    /// </summary>
    public Affine? Shrink { get; set; }

    /// <summary>
    /// A set Shrink alone is enough to make Commit rewrite the contents.
    /// </summary>
    public bool IsEmpty => _builder.Length == 0 && _userOps == null && Shrink == null;

    /// <summary>Sets ops drawn in user space after the original content, under the same shrink transform.</summary>
    public void DrawBoxes(string userOps) => _userOps = userOps;

    /// <summary>Appends a draw batch. The ops are computed in display space, so they are wrapped in the display-to-user transform and restored afterwards.</summary>
    public void Draw(string displayOps, IEnumerable<string> baseFonts, double? alpha = null)
    {
        // Each batch has its own q/Q, so one batch's cm never carries into the next.
        _builder.Append("q ").Append(Matrix(Space.ToUser)).Append(" cm\n").Append(displayOps).Append("\nQ\n");

        _baseFonts.UnionWith(baseFonts);

        if (alpha is { } a)
        {
            _alphas.Add(a);
        }
    }

    /// <summary>The resource name the drawing ops use for a font, with '-' removed.</summary>
    public static string FontKey(string baseFont) => "/Bind" + baseFont.Replace("-", "", StringComparison.Ordinal);

    /// <summary>The resource name a drawing op uses for an ExtGState with this opacity, to 1% precision.</summary>
    public static string AlphaKey(double alpha) => "/BindGS" + ((int)Math.Round(alpha * 100)).ToString(System.Globalization.CultureInfo.InvariantCulture);

    public void Commit(QPdfDoc doc, QPdfPage page, SharedResources shared)
    {
        if (IsEmpty)
        {
            return;
        }

        // The layout is prefix, originals, then a suffix starting with Q. This is the shape
        // PageIntegrity.CheckContentStreams accepts.
        var contents = doc.CreateArray();

        string prefix = Shrink is { } shrink ? "q " + Matrix(Space.InUserSpace(shrink)) + " cm\n" : "q\n";
        contents.Add(doc.CreateStream(Encoding.ASCII.GetBytes(prefix)));

        foreach (var original in Streams(page))
        {
            contents.Add(original);
        }

        // The boxes come after the restore in their own q/Q, so the original's graphics state does
        // not apply and the shrink is re-applied.
        string boxes = _userOps is { } ops ? (Shrink is { } s ? "q " + Matrix(Space.InUserSpace(s)) + " cm\n" : "q\n") + ops + "\nQ\n" : "";

        contents.Add(doc.CreateStream(Encoding.ASCII.GetBytes("Q\n" + boxes + _builder)));

        page.GetHandle().ReplaceKey("/Contents", contents);

        // Without fonts or opacities the resources stay as they were, so the resource comparison
        // still holds.
        if (_baseFonts.Count == 0 && _alphas.Count == 0)
        {
            return;
        }

        var resources = page.CopyResourcesForEdit();

        if (_baseFonts.Count > 0)
        {
            var fonts = EnsureSubDict(doc, resources, "/Font");

            foreach (string baseFont in _baseFonts)
            {
                fonts.ReplaceKey(FontKey(baseFont), shared.Font(baseFont));
            }
        }

        if (_alphas.Count > 0)
        {
            var gStates = EnsureSubDict(doc, resources, "/ExtGState");

            foreach (double alpha in _alphas)
            {
                gStates.ReplaceKey(AlphaKey(alpha), shared.Alpha(alpha));
            }
        }
    }

    /// <summary>
    /// Non-stream array items are ignored. A missing or other /Contents gives an empty list.
    /// </summary>
    internal static IReadOnlyList<QPdfStream> Streams(QPdfPage page) => page.Contents switch
    {
        QPdfStream stream => [stream],

        QPdfArray { Items: { } items } => [.. items.OfType<QPdfStream>()],

        _ => [],
    };

    /// <summary>Takes an incrementally editable copy of the named sub-dictionary of /Resources, or creates it.</summary>
    private static QPdfDict EnsureSubDict(QPdfDoc doc, QPdfDict resources, string name)
    {
        var current = resources.TryGetValue<QPdfDict>(name, out var d) ? d.Clone() : doc.CreateDict();

        resources.ReplaceKey(name, current);

        return current;
    }

    internal static string Matrix(Affine m) => string.Join(' ', new[] { m.A, m.B, m.C, m.D, m.E, m.F }.Select(Num));

    /// <summary>
    /// For example, 0.123456 becomes "0.1235" and 2.0 becomes "2", never in exponent form.
    /// </summary>
    internal static string Num(double v) => Math.Round(v, 4).ToString("0.####", System.Globalization.CultureInfo.InvariantCulture);
}
