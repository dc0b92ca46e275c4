using System.Globalization;
using Lornetec.ComparisonData.Converters.Ideal;
using Lornetec.Docx.Format;
using Lornetec.Docx.Format.Colours;
using Lornetec.Docx.Format.Styles;
using Lornetec.Docx.Schema;
using Lornetec.Xml;

namespace Lornetec.Docx.RedlineSideBySide;

/// <summary>
/// Compares the effective formatting on either side of a text change.
/// </summary>
/// <remarks>
/// <para>
/// Revisioning writes the insertion with the run properties from the revision
/// document, and the deletion with the run properties copied from the original
/// document. A run that carries <c>w:rPrChange</c> has its formatting changed
/// as well as its text. Comparing the run's direct properties against that
/// record, both unresolved, gives the change in
/// formatting without comparing the two paths.
/// </para>
/// </remarks>
internal sealed class FormattingSpans(
    DocxDocument revision,
    DocxDocument left)
{
    /// <summary>
    /// Effective run properties for each run, computed once and shared by every character in that
    /// run.
    /// </summary>
    private readonly Dictionary<XElement, XElement> sources = new();

    private readonly EffectiveStyleDefinitionsCache Styles =
        revision.MainDocxPart.EffectiveStyleDefinitionsCache;

    /// <summary>
    /// Theme parts are read for fonts, and the theme caches for colours; either part may be absent,
    /// in which case the theme lookups find nothing.
    /// </summary>
    private readonly IReadOnlyXElement FontScheme = left.MainDocxPart.ThemePart?.XRoot;
    private readonly IReadOnlyXElement RevisionScheme = revision.MainDocxPart.ThemePart?.XRoot;
    private readonly ThemeCache leftScheme = ThemeCache.From(left);
    private readonly ThemeCache rightScheme = ThemeCache.From(revision);

    private readonly Dictionary<(XElement Container, Column Column), Restyle> cache = new();

    private enum Column
    {
        ASCII,
        HighAnsi,
        EastAsian,
        ComplexScript,
    }

    public Restyle? Of(XElement paragraph, Atom atom)
    {
        // Only characters inside a text element of a run, in a paragraph marked with both a left
        // and a right paragraph id, are compared.
        if (
            atom.Kind is SpanKind.Match &&
            atom.Source.Name == XNames.W.t &&
            paragraph.Attribute(DR.leftParaId) is not null &&
            paragraph.Attribute(DR.rightParaId) is not null &&
            atom.Source.Parent is { Name: var name } container &&
            name == XNames.W.r)
        {
        }
        else
        {
            return null;
        }

        // The formatting change is recorded on the run it applies to, which
        // for an inserted run is the run that contains the text. A run carries
        // one record, so the same answer serves both the old side and the new.
        var before = container.Element(XNames.W.rPr)?.Element(XNames.W.rPrChange)?.Element(XNames.W.rPr);
        if (before is null)
        {
            return null;
        }

        // The effective properties resolve the run's style, and are shared by
        // every character in the run.
        if (!sources.TryGetValue(container, out var after))
        {
            sources[container] = after = this.Styles.GetEffectiveRunProperties(container).ToXElement();
        }

        // The column is chosen per character, so one run can hold entries for several columns; the
        // cache key pairs the run with the column so each is computed once.
        var column = Of(atom.Value, after);
        var key = (container, column);
        if (!this.cache.TryGetValue(key, out var result))
        {
            this.cache[key] = result = Of(before, container.Element(XNames.W.rPr)!, column);
        }

        return result;
    }

    private Restyle? Of(XElement before, XElement after, Column column)
    {
        var deltas = new List<StyleDelta>();

        var oldEmphasis = Emphasis(before, column);
        var newEmphasis = Emphasis(after, column);
        // The old value is kept under this name for the key below, which joins old and new values
        // of every property in a fixed order.
        string? emphasis = oldEmphasis;
        if (emphasis != newEmphasis)
        {
            deltas.Add(new StyleDelta
            {
                Kind = "emphasis",
                Value = new EmphasisStyleDeltaValue
                {
                    Original = oldEmphasis,
                    Modified = newEmphasis,
                },
            });
        }

        var old = Colour(before, this.leftScheme);
        var new1 = Colour(after, this.rightScheme);
        string? color = old;
        // Black stands in for automatic on both sides, so automatic against explicit black is no
        // change. Automatic against white on the other side is also skipped, since that pairing is
        // not reported as a colour change.
        if (!Matches(before, after, XNames.W.color) &&
            (color ?? "#000000") != (new1 ?? "#000000") && (old is not null || new1 != "#FFFFFF") &&
            (new1 is not null || old != "#FFFFFF"))
        {
            deltas.Add(new StyleDelta
            {
                Kind = "color",
                Value = new StyleDeltaValue
                {
                    Original = old ?? "#000000",
                    Modified = new1 ?? "#000000",
                },
            });
        }

        var leftFont = Font(before, column, this.FontScheme);
        var rightFont = Font(after, column, this.RevisionScheme);
        string? font = leftFont;
        // A font change needs a named face on both sides; when either side names none, nothing is
        // reported. Names compare without case, so "Arial" and "arial" match.
        if (!Matches(before, after, XNames.W.rFonts) &&
            font is not null && rightFont is not null &&
            !string.Equals(font, rightFont, StringComparison.OrdinalIgnoreCase))
        {
            deltas.Add(new StyleDelta
            {
                Kind = "font",
                Value = new StyleDeltaValue
                {
                    Original = font,
                    Modified = rightFont,
                },
            });
        }

        // Points, halved from the stored half-points.
        var leftSize = Size(before, column);
        var rightSize = Size(after, column);
        double size = leftSize;
        if (size != rightSize)
        {
            deltas.Add(new StyleDelta
            {
                Kind = "size",
                Value = new StyleDeltaValue
                {
                    Original = size,
                    Modified = rightSize,
                },
            });
        }

        // Two runs with the same before and after values get the same key, so their changes group
        // together; no deltas gives null rather than an empty restyle.
        return deltas.Count is 0 ? null : new Restyle(
            string.Join(
                "|",
                emphasis,
                newEmphasis,
                color,
                new1,
                font,
                rightFont,
                size.ToString(CultureInfo.InvariantCulture),
                rightSize.ToString(CultureInfo.InvariantCulture)),
            deltas);
    }

    /// <summary>
    /// Whether both sides carry the element, or neither, with the same
    /// attributes.
    /// </summary>
    private static bool Matches(XElement before, XElement after, XName name)
    {
        var left = before.Element(name);
        var right = after.Element(name);
        if (left is null || right is null)
        {
            // One side carrying the element and the other not is a mismatch, even where the
            // resolved values might agree.
            return left is null && right is null;
        }

        // Equal attribute sets mean the element itself is unchanged, so the colour or font
        // comparison is skipped even if the two themes resolve it differently.
        return Canonical(left) == Canonical(right);
    }

    /// <summary>
    /// The language a character is laid out in, and therefore which of the
    /// four columns holds its font.
    /// </summary>
    private static Column Of(char value, XElement properties) =>
        // The run marks itself complex-script or right-to-left, or the
        // character lies from Hebrew up to Georgian, or in Khmer.
        On(properties, XNames.W.cs) || On(properties, XNames.W.rtl) ||
        value is >= (char)0x0590 and < (char)0x10A0 or >= (char)0x1780 and < (char)0x1800 ? Column.ComplexScript :
        value < (char)0x0080 ? Column.ASCII :
        // East Asian rows, compatibility ideographs, and fullwidth and halfwidth forms.
        value is >= (char)0x2E80 and < (char)0xD7B0 or >= (char)0xF900 and < (char)0xFB00 or >= (char)0xFF00 and < (char)0xFFF0 ? Column.EastAsian :
        Column.HighAnsi;

    private static string? Emphasis(XElement properties, Column column)
    {
        var bold = On(properties, column is Column.ComplexScript ? XNames.W.bCs : XNames.W.b);
        var italic = On(properties, column is Column.ComplexScript ? XNames.W.iCs : XNames.W.i);

        // Fixed order, for a stable key.
        return string.Join(
            " ",
            new[] { (bold, "bold"), (italic, "italics") }
                .Where(x => x.Item1)
                .Select(x => x.Item2));
    }

    private static bool On(XElement properties, XName name)
    {
        if (properties.Element(name) is not { } element)
        {
            return false;
        }

        var value = element.Attribute(XNames.W.val)?.Value;

        // A missing value means on.
        return value is null or "1" or "true" or "on";
    }

    private static string? Colour(XElement properties, ThemeCache scheme)
    {
        if (properties.Element(XNames.W.color) is not { } element)
        {
            return null;
        }

        // A theme reference resolves to the scheme's value; the literal is the
        // fallback when the theme part is not present.
        System.Drawing.Color rgb = default;
        if (element.Attribute(XNames.W.themeColor) is not null &&
            scheme.TryResolveThemeColor(element, out rgb))
        {
            // Theme colours come out as six uppercase hex digits with a leading hash, the same
            // form as the literal value below.
            return $"#{rgb.R:X2}{rgb.G:X2}{rgb.B:X2}";
        }

        var value = element.Attribute(XNames.W.val)?.Value;

        // The word automatic.
        return value is null or "auto" ? null : $"#{value.ToUpperInvariant()}";
    }

    private static double Size(XElement properties, Column column) =>
        // Complex script has its own size.
        properties.Element(column is Column.ComplexScript ? XNames.W.szCs : XNames.W.sz)?
            .Attribute(XNames.W.val)?.Value is { } raw &&
        double.TryParse(raw, NumberStyles.Float, CultureInfo.InvariantCulture, out var halfPoints) ? halfPoints /
        2.0 : 10.0;

    /// <summary>
    /// The font that run properties name for one column.
    /// </summary>
    /// <param name="rPr">
    /// Run properties that may carry <c>w:rFonts</c>.
    /// </param>
    /// <param name="column">
    /// Selects ascii, h-ansi, east-Asian, or complex script.
    /// </param>
    private static string? Font(XElement rPr, Column column, IReadOnlyXElement? scheme)
    {
        if (rPr.Element(XNames.W.rFonts) is not { } element)
        {
            return null;
        }

        // Any column not listed reads the complex script attributes.
        var (name, theme) = column switch
        {
            Column.ASCII => (XNames.W.ascii, XNames.W.asciiTheme),
            Column.HighAnsi => (XNames.W.hAnsi, XNames.W.hAnsiTheme),
            Column.EastAsian => (XNames.W.eastAsia, XNames.W.eastAsiaTheme),
            _ => (XNames.W.cs, XNames.W.cstheme),
        };

        // The theme reference wins when present, as Word writes it, and the
        // theme part is what gives it meaning; unresolved, the reference itself
        // stands.
        return element.Attribute(theme)?.Value is { } tag ?
            ThemeFont(tag, column, scheme) ?? tag :
            // The literal name is the fallback.
            element.Attribute(name)?.Value;
    }

    private static string? ThemeFont(string theme, Column column, IReadOnlyXElement? scheme)
    {
        var fonts = scheme?.Descendants(XNames.A.fontScheme).FirstOrDefault();
        // Any theme tag not starting with "major" reads the minor font group.
        var group = theme.StartsWith("major", StringComparison.Ordinal) ? fonts?.Element(XNames.A.majorFont) :
            fonts?.Element(XNames.A.minorFont);

        // East Asian and complex script have their own faces in the scheme.
        var face = column switch
        {
            Column.EastAsian => XNames.A.ea,
            Column.ComplexScript => XNames.A.cs,
            _ => XNames.A.latin,
        };

        // An empty typeface counts as unresolved, so the caller falls back to the tag itself.
        return group?.Element(face)?.Attribute("typeface")?.Value is { Length: > 0 } typeface ? typeface : null;
    }

    /// <summary>
    /// Resolves an element to a key that holds when two describe the same
    /// formatting.
    /// </summary>
    /// <remarks>
    /// The attributes are sorted, so their order on the element does not
    /// matter.
    /// </remarks>
    internal static string Canonical(XElement e) =>
        // Ordinal orders by UTF-16 code unit, the same on every platform.
        string.Join(";", e.Attributes().Select(x => $"{x.Name}={x.Value}").OrderBy(x => x, StringComparer.Ordinal));
}
