/*
 * Static helpers read DrawingML and VML markup out of generic Open XML elements, matching
 * attributes and children by local name rather than through typed SDK properties. The lookups feed
 * parsers that turn raw strings into integers, EMU lengths, booleans, percentages and alignments.
 * A missing or unreadable value comes back as null, so callers choose their own defaults. No state
 * is held, and only AddTextBoxUnsupported has a side effect: it appends to the caller's diagnostic
 * list.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using DocumentFormat.OpenXml;
using Lornetec.Docx.Layout.Model;
using Lornetec.Docx.Layout.Units;

namespace Lornetec.Docx.Layout.Drawing;

internal static class DrawingXml
{
    public const DiagnosticSeverity Info = DiagnosticSeverity.Info;
    public const DiagnosticSeverity Warning = DiagnosticSeverity.Warning;
    public const string RelationshipsNamespace =
        "http://schemas.openxmlformats.org/officeDocument/2006/relationships";
    /// <summary>
    /// Plain percentage values in the markup count thousandths of a percent, so 100000 stands for
    /// 100%.
    /// </summary>
    public const double PercentScale = 100_000.0;
    public const double RotationScale = 60_000.0;

    /// <summary>
    /// Matching is case-sensitive after trimming. Null or any unlisted keyword falls back to
    /// Offset.
    /// </summary>
    public static FloatingAlignment ParseAlignment(string? value) => value?.Trim() switch
    {
        "left" => FloatingAlignment.Left,
        "right" => FloatingAlignment.Right,
        "center" => FloatingAlignment.Center,
        "top" => FloatingAlignment.Top,
        "bottom" => FloatingAlignment.Bottom,
        "inside" => FloatingAlignment.Inside,
        "outside" => FloatingAlignment.Outside,
        _ => FloatingAlignment.Offset
    };

    /// <summary>
    /// Records an Info diagnostic instead of throwing, so unsupported text-box settings are
    /// reported and layout carries on.
    /// </summary>
    public static void AddTextBoxUnsupported(
        List<Diagnostic> diagnostics, string sourcePath, string feature, string value)
    {
        diagnostics.Add(new Diagnostic(
            "floating-textbox-feature-unsupported", Info,
            $"Text-box {feature} '{value}' is preserved but not applied in this phase.",
            sourcePath));
    }
    /// <summary>
    /// Namespace is ignored, so a prefixed attribute and an unprefixed one with the same local name
    /// both match. The first one in attribute order wins.
    /// </summary>
    public static string? Attr(OpenXmlElement? element, string localName)
    {
        if (element is null) return null;
        foreach (var attribute in element.GetAttributes())
        {
            if (string.Equals(attribute.LocalName, localName, StringComparison.Ordinal))
                return attribute.Value;
        }
        return null;
    }

    /// <summary>
    /// Unlike Attr, the namespace URI must also match exactly, which tells a relationship id apart
    /// from a plain id.
    /// </summary>
    public static string? AttrNs(OpenXmlElement? element, string localName, string namespaceUri)
    {
        if (element is null) return null;
        foreach (var attribute in element.GetAttributes())
        {
            if (string.Equals(attribute.LocalName, localName, StringComparison.Ordinal)
                && string.Equals(attribute.NamespaceUri, namespaceUri, StringComparison.Ordinal))
                return attribute.Value;
        }
        return null;
    }

    /// <summary>
    /// Searches only immediate children, in any namespace. A null parent yields null.
    /// </summary>
    public static OpenXmlElement? DirectChild(OpenXmlElement? parent, string localName)
        => parent?.ChildElements.FirstOrDefault(element =>
            string.Equals(element.LocalName, localName, StringComparison.Ordinal));

    /// <summary>
    /// Tries the relationships-namespace id first, then relid, then a bare id, but the bare id only
    /// for image-style fills.
    /// </summary>
    public static string? VmlFillImageRelationshipId(OpenXmlElement shape)
    {
        var fill = DirectChild(shape, "fill");
        if (fill is null) return null;

        var standard = AttrNs(fill, "id", RelationshipsNamespace) ?? Attr(fill, "relid");
        if (standard is not null) return standard;

        // Only frame/tile fills are images; a solid or gradient fill may
        // own an unrelated fill/@id value.
        var fillType = Attr(fill, "type");
        return fillType is "frame" or "tile" ? Attr(fill, "id") : null;
    }

    /// <summary>
    /// Walks in document order below root, excluding root itself, and returns the first element
    /// whose local name matches.
    /// </summary>
    public static OpenXmlElement? FirstDescendant(OpenXmlElement root, string localName)
        => root.Descendants<OpenXmlElement>().FirstOrDefault(element =>
            string.Equals(element.LocalName, localName, StringComparison.Ordinal));

    public static bool IsVmlShapeLike(OpenXmlElement element)
        => element.LocalName is "shape" or "curve" or "group" or "image"
            or "rect" or "oval" or "line" or "roundrect" or "polyline" or "arc";

    public static int? ParseInt(string? value)
        => int.TryParse(value?.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out var parsed)
            ? parsed
            : null;

    /// <summary>
    /// Tries a plain integer first. Next it tries a universal-measure value, converting points to
    /// EMUs at 12700 per point, so 2.5 points becomes 31750. Last it accepts any other number,
    /// truncated toward zero: 12.9 becomes 12.
    /// </summary>
    public static long? ParseLong(string? value)
    {
        if (string.IsNullOrWhiteSpace(value)) return null;
        var normalized = value.Trim();
        if (long.TryParse(normalized, NumberStyles.Integer, CultureInfo.InvariantCulture, out var parsed))
            return parsed;
        if (OoxmlMeasure.UniversalMeasureSuffixToPoints(normalized) is { } universalPoints)
            return RoundedLong(Math.Round(
                universalPoints * 914_400.0 / 72.0,
                MidpointRounding.AwayFromZero));
        return !OoxmlMeasure.TryParseNumber(normalized, out var number) ? null : RoundedLong(Math.Truncate(number));
    }

    /// <summary>
    /// Values past about ±9.2e18, or NaN, give null instead of overflowing the long cast.
    /// </summary>
    private static long? RoundedLong(double value) =>
        Math.Abs(value) <= 9.2e18 ? (long)value : null;

    public static long? AttrLong(OpenXmlElement? element, string localName)
        => ParseLong(Attr(element, localName));

    public static bool? AttrBool(OpenXmlElement? element, string localName)
        => ParseBool(Attr(element, localName));

    /// <summary>
    /// Comparison is case-insensitive after trimming, so " TRUE " gives true. Any other token,
    /// including an empty one, gives null.
    /// </summary>
    public static bool? ParseBool(string? value)
    {
        if (value is null) return null;
        ReadOnlySpan<char> token = value.AsSpan().Trim();
        return (Token(token, "1") || Token(token, "t") || Token(token, "on") || Token(token, "true"))
            ? true :
            (Token(token, "0") || Token(token, "f") || Token(token, "off") || Token(token, "false")
                ? false : null);
    }

    internal static bool Token(ReadOnlySpan<char> token, string candidate) => token.Equals(candidate.AsSpan(), StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Returns a fraction of one. "50%" gives 50/100 = 0.5, and "50000" gives 50000/100000 = 0.5.
    /// </summary>
    public static double? Percent(string? value)
        => ParsePercentToken(value) is var (numeric, isPercent)
            ? (isPercent ? numeric / 100.0 : numeric / PercentScale)
            : null;

    /// <summary>Percent in thousandths units, where 100% = 100000.</summary>
    public static double? PercentThousandths(string? value)
        => ParsePercentToken(value) is var (numeric, isPercent)
            ? (isPercent ? numeric * 1000.0 : numeric)
            : null;

    /// <summary>
    /// A trailing '%' is stripped before parsing, so a bare "%" fails and returns null.
    /// </summary>
    private static (double Numeric, bool IsPercent)? ParsePercentToken(string? value)
    {
        if (string.IsNullOrWhiteSpace(value)) return null;
        var trimmed = value.Trim();
        if (trimmed.EndsWith('%'))
            return double.TryParse(
                trimmed[..^1], NumberStyles.Float, CultureInfo.InvariantCulture, out var numeric)
                ? (numeric, true)
                : null;
        return double.TryParse(trimmed, NumberStyles.Float, CultureInfo.InvariantCulture, out var thousandths)
            ? (thousandths, false)
            : null;
    }

    /// <summary>
    /// A missing value yields 0 points rather than null.
    /// </summary>
    public static double EmuToPt(long? emu) =>
        emu.HasValue ? UnitConversions.EmusToPoints(emu.Value) : 0;

    /// <summary>
    /// Zero, negative or missing values use the fallback, clamped to at least 0. For example (null,
    /// 20) gives 20 and (0, -5) gives 0.
    /// </summary>
    public static long PositiveOr(long? value, long fallback) =>
        value is > 0 ? value.Value : Math.Max(0, fallback);

    /// <summary>
    /// Each coordinate is parsed on its own, so one can be null while the other is set.
    /// </summary>
    public static (long? X, long? Y) Offset(OpenXmlElement? off) =>
        (AttrLong(off, "x"), AttrLong(off, "y"));

    public static (long? Cx, long? Cy) Extent(OpenXmlElement? ext) =>
        (AttrLong(ext, "cx"), AttrLong(ext, "cy"));
}
