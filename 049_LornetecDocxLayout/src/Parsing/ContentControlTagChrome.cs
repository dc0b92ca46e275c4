using DocumentFormat.OpenXml.Wordprocessing;
using Lornetec.Docx.Layout.Model;
using RunProperties = Lornetec.Docx.Layout.Model.RunProperties;

namespace Lornetec.Docx.Layout.Parsing;

/// <summary>
/// Content-control tag chrome: the tag switch and the title wording, against
/// <c>w:sdtPr/w:tag</c> and the first <c>w:alias</c> child carrying <c>w:val</c>.
/// </summary>
internal static class ContentControlTagChrome
{
    /// <summary>
    /// Chrome geometry is in points. GeometryTop is 13.44 − 11.79 = 1.65.
    /// </summary>
    internal const double MarkerHeight = 13.44;
    internal const double MarkerTopAboveBaseline = 11.79;
    internal const double LineAscentDemand = 15.76;
    internal const double TitledPadding = 13.47;
    internal const double InlineEndAdvance = 11.46;
    internal const double LabelFontSize = 8d;
    internal const double LabelBaselineAboveTextBaseline = 3d;
    private const string LabelFont = "Tahoma";
    private const string UntitledLabel = "  ";
    private const string InlineFillHex = "ECF2F7";
    private const string BlockFillHex = "FCFCFC";
    private const string OutlineHex = "A0BED7";

    private static readonly int[] TahomaAdvance2048 =
    [
        640, 680, 822, 1490, 1118, 2000, 1380, 432, 784, 784, 1118, 1490, 620, 744, 620, 783,
        1118, 1118, 1118, 1118, 1118, 1118, 1118, 1118, 1118, 1118, 724, 724, 1490, 1490, 1490, 970,
        1862, 1228, 1207, 1230, 1389, 1149, 1068, 1367, 1383, 764, 853, 1204, 1019, 1578, 1367, 1449,
        1129, 1449, 1271, 1141, 1196, 1343, 1222, 1847, 1189, 1180, 1145, 784, 783, 784, 1490, 1118,
        1118, 1075, 1132, 945, 1132, 1078, 652, 1132, 1142, 468, 577, 1020, 468, 1720, 1142, 1112,
        1132, 1132, 738, 914, 685, 1142, 1020, 1520, 1014, 1020, 910, 984, 783, 984, 1490,
    ];

    /// <summary>True when the sdt properties carry a non-empty <c>w:tag</c> value.</summary>
    internal static bool ShowsTags(SdtProperties? properties) =>
        !string.IsNullOrEmpty(properties?.GetFirstChild<Tag>()?.Val?.Value);

    /// <summary>
    /// The chrome's title when the tag chrome shows: the first <c>w:alias</c> child carrying the attribute
    /// named <c>val</c> — its value, or an empty title when it carries none; null when no alias carries one.
    /// </summary>
    internal static string? Title(SdtProperties? properties)
    {
        if (!ShowsTags(properties))
        {
            return null;
        }

        // ShowsTags has already ruled out null properties.
        foreach (var child in properties!.ChildElements.Where(child => child.LocalName is "alias"))
        {
            var value = child.GetAttributes().FirstOrDefault(attribute => attribute.LocalName is "val");
            // A default attribute from FirstOrDefault has a null LocalName, which means this alias
            // has no val.
            if (value.LocalName is not null)
            {
                return value.Value ?? "";
            }
        }

        return null;
    }

    /// <summary>
    /// Builds one tag's pseudo inline text box: the chrome's wording, with known encoding and break names
    /// decomposed and other names left alone, rendered in Tahoma at <see cref="LabelFontSize"/>,
    /// fill #ecf2f7 inline and #fcfcfc as a block, the #a0bed7 outline, with the label's
    /// advance-to-shown-width factor and its baseline three points above the text baseline.
    /// </summary>
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Maintainability", "CA1502", Justification = "One documented chrome box — geometry, fill, and outline — in one constructor.")]
    internal static InlineTextBoxModel Create(ContentControlTagKind kind, string title, RunProperties carrying, string sourcePath)
    {
        var decomposed = TryDecompose(title);
        var displayed = decomposed ?? title;
        var shownWidth = MeasureLabel(displayed);
        // An empty title, or one with no printable-ASCII characters, measures 0 and takes the
        // untitled label.
        var label = shownWidth <= 0
            ? new TextBoxLabel(LabelFont, new ParsedProperties(), UntitledLabel)
            : new TextBoxLabel(LabelFont, new ParsedProperties { PointSize = LabelFontSize },
                displayed, Advance: (LabelFontSize * 4.0f / 3.0f) * (float?)(shownWidth / 20.0 / displayed.Length));
        var (fill, alpha) = kind is ContentControlTagKind.Inline
            ? (InlineFillHex, FillOpacity.Inline)
            : (BlockFillHex, FillOpacity.Block);
        return new InlineTextBoxModel(carrying, 0.6f, new[] { label }, sourcePath,
            BackgroundHex: fill, BackgroundAlpha: alpha, OutlineHex: OutlineHex,
            GeometryHeight: MarkerHeight, GeometryTop: MarkerHeight - MarkerTopAboveBaseline,
            TextBaselineAboveBoxBottom: LabelBaselineAboveTextBaseline);
    }

    /// <summary>
    /// The label's shown width in twentieths, summed from the Tahoma advances table (index = code point − 32,
    /// covering the printable ASCII range), characters outside the table counted as zero.
    /// </summary>
    internal static double MeasureLabel(string label)
    {
        double total = 0;
        foreach (var character in label)
        {
            // The table is indexed from the space character. Control characters and non-ASCII
            // characters add nothing.
            var value = character - 32;
            if (value >= 0 && value < TahomaAdvance2048.Length)
            {
                total += TahomaAdvance2048[value];
            }
        }

        // Advances are in 2048-unit em, turned into twentieths. A total of 1024 gives 10.
        return total / 2048.0 * 20.0;
    }

    /// <summary>
    /// The chrome's tag label decomposition, first match wins; null when the title is neither tag nor break
    /// (a name the chrome leaves alone).
    /// </summary>
    private static string? TryDecompose(string label)
    {
        // The first match wins, so order matters. "little-endian-ucs2" must be tested before its
        // substring "little-endian".
        if (label.Contains("common-xml", StringComparison.Ordinal))
        {
            return "XML";
        }

        if (label.Contains("little-endian-ucs2", StringComparison.Ordinal))
        {
            return "UTF-16LE";
        }

        if (label.Contains("little-endian", StringComparison.Ordinal))
        {
            return "UTF-16LE (BOM)";
        }

        if (label.Contains("ucs-2", StringComparison.Ordinal))
        {
            return "UTF-16";
        }

        if (label.Contains("ucs-4", StringComparison.Ordinal))
        {
            return "UTF-32";
        }

        if (label.Contains("unix-line", StringComparison.Ordinal))
        {
            return "LF End";
        }

        if (label.Contains("crlf", StringComparison.Ordinal))
        {
            return "CR/LF End";
        }

        if (label.Contains("carriage-return", StringComparison.Ordinal))
        {
            return "CR End";
        }

        if (label.Contains("line-separator", StringComparison.Ordinal))
        {
            return "Line Separator";
        }

        if (label.Contains("paragraph-separator", StringComparison.Ordinal))
        {
            return "Paragraph Separator";
        }

        if (label.Contains("page-break", StringComparison.Ordinal))
        {
            return "Page Break";
        }

        return null;
    }
}
