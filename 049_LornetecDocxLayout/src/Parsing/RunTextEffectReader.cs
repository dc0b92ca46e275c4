/*
 * Reads a run's text outline and text fill from the raw unknown elements in its properties.
 * ReadTextOutline and ReadTextFill pick the relevant child and pass it to Canonical, so markup
 * that differs only in attribute order, child order or number spelling gives the same string. The
 * Paint variants call those first, return null whenever they do, and then resolve one color and
 * alpha through ThemeResolver from a solid color or the first usable gradient stop.
 */
using DocumentFormat.OpenXml;
using Lornetec.Docx.Layout.Model;

namespace Lornetec.Docx.Layout.Parsing;

/// <summary>Parser-side adapter for run text outline and fill XML.</summary>
internal static class RunTextEffectReader
{
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    internal static string? ReadTextOutline(OpenXmlElement properties)
    {
        var ln = properties.Elements<OpenXmlUnknownElement>().FirstOrDefault(e =>
            e.LocalName == "ln" && e.NamespaceUri == DrawingNamespaceShape.a);
        // The outline counts only if a:ln has a child that is not noFill and is either not named
        // ...Fill or is in the w14 namespace. An ln whose sole child is a solidFill outside w14
        // yields null.
        return ln?.Elements<OpenXmlUnknownElement>().Any(e =>
            e.LocalName != "noFill" &&
            (!e.LocalName.EndsWith("Fill", StringComparison.Ordinal) ||
             e.NamespaceUri == DrawingNamespaceShape.w14)) == true
            ? Canonical(ln)
            : null;
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    internal static string? ReadTextFill(OpenXmlElement properties)
    {
        // Takes whichever comes first in child order: a gradFill in any namespace or a solidFill
        // in the a namespace.
        var child = properties.ChildElements.FirstOrDefault(e =>
            e.LocalName == "gradFill" ||
            (e.LocalName == "solidFill" && e.NamespaceUri == DrawingNamespaceShape.a));
        return child is null ? null : Canonical(child);
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    internal static TextOutlinePaint? ReadTextOutlinePaint(OpenXmlElement properties, ThemeColors? themeColors)
    {
        // A non-null string guarantees that the same a:ln exists, so First below cannot throw.
        var xml = ReadTextOutline(properties);
        if (xml is null) return null;
        var ln = properties.Elements<OpenXmlUnknownElement>().First(e =>
            e.LocalName == "ln" && e.NamespaceUri == DrawingNamespaceShape.a);
        // A missing w gives a default attribute with a null Value, which TryParse rejects.
        // Missing, unparsable or negative widths become 9525. Unlike Canonical, this keeps the raw
        // value without dividing by 12700.
        var width = double.TryParse(ln.GetAttributes().FirstOrDefault(a => a.LocalName == "w").Value,
            System.Globalization.NumberStyles.Float,
            System.Globalization.CultureInfo.InvariantCulture,
            out var v) && v >= 0 ? v : 9525d;
        var up = ln.GetAttributes().FirstOrDefault(a => a.LocalName == "u");
        // double or dbl gives Double. sng, or any value other than none on a namespaced attribute,
        // gives Single. A missing u and everything else give None.
        var underline = up.Value is "double" or "dbl" ? UnderlineStyle.Double :
            (up.Value != "none" && up.NamespaceUri is not ("" or null)) || up.Value is "sng" ? UnderlineStyle.Single : UnderlineStyle.None;
        // Uses the first solidFill, gradFill or noFill child in any namespace. With none,
        // ResolveColor returns null and the pair falls back to no color and alpha 0.
        var (color, alpha) = ResolveColor(ln.ChildElements.FirstOrDefault(e =>
            e.LocalName is "solidFill" or "gradFill" or "noFill"), themeColors) ?? (null, 0d);
        return new(xml, width, underline, color, alpha);
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    internal static TextFillPaint? ReadTextFillPaint(OpenXmlElement properties, ThemeColors? themeColors)
    {
        var xml = ReadTextFill(properties);
        // Repeats ReadTextFill's selection to get the element itself. Both are null together.
        var child = properties.ChildElements.FirstOrDefault(e => e.LocalName == "gradFill" ||
            (e.LocalName == "solidFill" && e.NamespaceUri == DrawingNamespaceShape.a));
        if (xml is null || child is null) return null;
        if (child.LocalName != "gradFill")
        {
            var color = ColorChild(child);
            var hex = color is null ? null : ThemeResolver.ResolveDrawingColorHex(color.LocalName,
                color.GetAttribute("val", string.Empty).Value, themeColors);
            var alpha = color?.Elements<OpenXmlUnknownElement>().FirstOrDefault(e => e.LocalName == "alpha");
            // Alpha is the alpha child's val divided by 100000, so 60000 gives 0.6. It is 1 when
            // there is no alpha child or val does not parse, and 0 when the color did not resolve.
            return new TextFillPaint(xml, hex, hex is null ? 0d : alpha is not null &&
                double.TryParse(alpha.GetAttribute("val", string.Empty).Value,
                    System.Globalization.CultureInfo.InvariantCulture, out var n) ? n / 100_000d : 1d);
        }
        // A gradient is reduced to the color and alpha of its first qualifying stop; later stops
        // are not read.
        var firstStop = FirstGradientStop(child);
        var stopColor = firstStop is null ? null : ColorChild(firstStop);
        var stopHex = stopColor is null ? null : ThemeResolver.ResolveDrawingColorHex(stopColor.LocalName,
            stopColor.GetAttribute("val", string.Empty).Value, themeColors);
        var stopAlpha = stopColor?.Elements<OpenXmlUnknownElement>().FirstOrDefault(e => e.LocalName == "alpha");
        return new(xml, stopHex, stopHex is null ? 0d : stopAlpha is not null &&
            double.TryParse(stopAlpha.GetAttribute("val", string.Empty).Value,
                System.Globalization.CultureInfo.InvariantCulture, out var stopValue) ? stopValue / 100_000d : 1d);
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private static (string? Color, double Alpha)? ResolveColor(OpenXmlElement? fill,
        ThemeColors? themeColors)
    {
        if (fill is null) return null;
        // noFill gives an explicit no-color pair. A null result, meaning no fill element at all,
        // is turned into the same pair by the caller.
        if (fill.LocalName == "noFill") return (null, 0d);
        // Unlike ColorChild, this takes a solidFill's first child whatever its name or namespace.
        var color = fill.LocalName == "solidFill" ? fill.ChildElements.FirstOrDefault() : FirstGradientStop(fill)?.ChildElements.FirstOrDefault();
        var hex = color is null ? null : ThemeResolver.ResolveDrawingColorHex(color.LocalName,
            color.GetAttribute("val", string.Empty).Value, themeColors);
        var alpha = color?.Elements<OpenXmlUnknownElement>().FirstOrDefault(e => e.LocalName == "alpha");
        return (hex, hex is null ? 0d : alpha is not null && double.TryParse(alpha.GetAttribute("val",
            string.Empty).Value, System.Globalization.CultureInfo.InvariantCulture, out var n) ? n / 100_000d : 1d);
    }

    /// <summary>
    /// Skips gs stops with zero or several children and returns the first a:gs with exactly one.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private static OpenXmlElement? FirstGradientStop(OpenXmlElement gradFill) =>
        gradFill.Elements<OpenXmlUnknownElement>().FirstOrDefault(e =>
            e.LocalName == "gsLst" && e.NamespaceUri == DrawingNamespaceShape.a)?
            .Elements<OpenXmlUnknownElement>().FirstOrDefault(e =>
                e.LocalName == "gs" && e.NamespaceUri == DrawingNamespaceShape.a && e.ChildElements.Count == 1);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private static OpenXmlElement? ColorChild(OpenXmlElement parent) =>
        parent.ChildElements.FirstOrDefault(e => e.NamespaceUri == DrawingNamespaceShape.a &&
            (e.LocalName is "srgbClr" or "schemeClr" or "sysClr"));

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private static OpenXmlElement? W14Child(OpenXmlElement properties, string localName) =>
        properties.Elements<OpenXmlUnknownElement>().FirstOrDefault(e => e.LocalName == localName);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private static string Canonical(OpenXmlElement element)
    {
        var builder = new System.Text.StringBuilder();
        Append(element, builder);
        return builder.ToString();
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private static void Append(OpenXmlElement element, System.Text.StringBuilder builder)
    {
        builder.Append('<').Append(element.LocalName).Append(" xmlns=\"").Append(element.NamespaceUri).Append('"');
        // Drops attributes named property and sorts the rest by namespace URI, then local name,
        // using ordinal comparison, so the source order of attributes does not affect the string.
        foreach (var attr in element.GetAttributes().Where(a => a.LocalName != "property")
            .OrderBy(a => a.NamespaceUri, StringComparer.Ordinal)
            .ThenBy(a => a.LocalName, StringComparer.Ordinal))
        {
            var value = CanonicalValue(attr.Value);
            // After number normalization, integer w or dist values on a-namespace elements are
            // divided by 12700. For example "25400.0" becomes "25400" and is written as 2.
            if (attr.LocalName is "w" or "dist" && element.NamespaceUri == DrawingNamespaceShape.a &&
                int.TryParse(value, System.Globalization.NumberStyles.Integer,
                    System.Globalization.CultureInfo.InvariantCulture, out var emu)) value = (emu / 12700d)
                .ToString(System.Globalization.CultureInfo.InvariantCulture);
            builder.Append(' ').Append(attr.NamespaceUri).Append(':').Append(attr.LocalName).Append("=\"")
                .Append(value).Append('"');
        }
        builder.Append('>');
        // OrderBy is stable, so siblings with the same name, such as several gs stops, keep their
        // document order.
        foreach (var child in element.ChildElements.OrderBy(e => e.NamespaceUri, StringComparer.Ordinal)
            .ThenBy(e => e.LocalName, StringComparer.Ordinal)) Append(child, builder);
        builder.Append("</").Append(element.LocalName).Append('>');
    }

    /// <summary>
    /// Anything that parses as a Float is rewritten in round-trip form, so "1.50" becomes "1.5" and
    /// "1e3" becomes "1000". Other text is NFC-normalized so that composed and decomposed forms
    /// match.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private static string CanonicalValue(string value)
    {
        if (double.TryParse(value, System.Globalization.NumberStyles.Float,
            System.Globalization.CultureInfo.InvariantCulture, out var n))
            return n.ToString("R", System.Globalization.CultureInfo.InvariantCulture);
        return value.Normalize(System.Text.NormalizationForm.FormC);
    }
}
