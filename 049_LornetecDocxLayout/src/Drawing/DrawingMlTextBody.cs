/*
 * Converts a DrawingML text body into a Word text-box story. ToWordStory reads the bodyPr autofit
 * settings once and passes each direct "p" child to ToWordParagraph. ToWordParagraph builds
 * alignment, line spacing, before/after spacing and indentation, and turns each r, fld and br
 * child into a W.Run. RunProperties builds run formatting (size, bold, italic, underline,
 * solid-fill colour and fonts) and is reused through its type parameter for paragraph-mark
 * properties, with Fonts mapping latin/ea/cs typefaces and theme tokens onto Word's four font
 * slots. DrawingML units become Word units here: hundredths of a point become half-points, and
 * points and EMU become twips.
 */
using System.Globalization;
using System.Runtime.CompilerServices;
using DocumentFormat.OpenXml;
using Lornetec.Docx.Layout.Model;
using Lornetec.Docx.Layout.Parsing;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace Lornetec.Docx.Layout.Drawing;

// Normative DrawingML: ECMA-376-1:2016 §20.1.2 specifies the text body, §21.1.3.1 paragraph
// properties, §21.1.3.2 run properties, §21.1.2.1 bodyPr, and §21.1.3.10 spcPct.
internal static class DrawingMlTextBody
{
    /// <summary>
    /// 1800 hundredths is 18 pt; SizeHundredths returns it whenever sz is missing, unparsable or
    /// not positive.
    /// </summary>
    private const int DefaultSizeHundredths = 1800;

    /// <summary>
    /// FontSlot fills the latin slot when a run names no typeface; ColorHex is the colour used when
    /// no solid fill resolves.
    /// </summary>
    internal readonly record struct Defaults(string FontSlot, string ColorHex);

    // A body counts as text when it holds text, breaks, fields, tabs or paragraph/run properties.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static bool HasText(OpenXmlElement txBody) =>
        txBody.Descendants().Any(e =>
            SemanticLocalName(e) is "t" or "br" or "fld" or "fldChar" or "pPr" or "rPr" or "tab");

    /// <summary>
    /// Returns null when HasText finds nothing or there is no direct "p" child, so a body whose
    /// text sits only deeper than the paragraphs still yields no story.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static W.TextBoxContent? ToWordStory(
        OpenXmlElement txBody,
        Defaults defaults,
        ThemeColors theme,
        List<Diagnostic> diagnostics,
        string sourcePath)
    {
        if (!HasText(txBody)) return null;

        var paragraphs = txBody.Elements().Where(e => SemanticLocalName(e) == "p").ToList();
        if (paragraphs.Count == 0) return null;

        var content = new W.TextBoxContent();
        var bodyProperties = txBody.ChildElements.FirstOrDefault(e => SemanticLocalName(e) == "bodyPr");

        // normAutofit supplies the font scale and the line spacing reduction;
        // the other autofit modes keep the text at full size.
        var autofit = bodyProperties?.ChildElements.FirstOrDefault(e =>
            SemanticLocalName(e) is "normAutofit" or "noAutofit" or "spAutoFit");
        // When bodyPr has no autofit child, the first "p" element is tested instead; its name is
        // "p", so normAutofit is false.
        var normAutofit = SemanticLocalName(autofit ?? paragraphs[0]) == "normAutofit";
        // Example: fontScale="62500" gives 0.625; a missing or unparsable value gives 1. The clamp
        // to 0..1 keeps a value above 100000 from enlarging text.
        var scale = normAutofit
            ? Math.Clamp((Attr(autofit, "fontScale") is { } value
                ? Int(value) ?? 100000
                : 100000) / 100000.0, 0, 1)
            : 1;
        // Example: lnSpcReduction="20000" gives 0.2, so each line height is multiplied by 0.8.
        var lineReduction = normAutofit
            ? Math.Clamp((Int(Attr(autofit, "lnSpcReduction")) ?? 0) / 100000.0, 0, 1)
            : 0;

        // Without normAutofit, only the first paragraph keeps its space before and only the last
        // keeps its space after; inner paragraphs get 0 on those sides. With normAutofit, every
        // paragraph keeps both.
        for (var i = 0; i < paragraphs.Count; ++i)
            content.AppendChild(ToWordParagraph(
                paragraphs[i],
                defaults,
                scale,
                lineReduction,
                applyBefore: normAutofit || i == 0,
                applyAfter: normAutofit || i + 1 == paragraphs.Count,
                theme,
                diagnostics,
                sourcePath));

        return content;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private static W.Paragraph ToWordParagraph(
        OpenXmlElement paragraph,
        Defaults defaults,
        double fontScale,
        double lineReduction,
        bool applyBefore,
        bool applyAfter,
        ThemeColors theme,
        List<Diagnostic> diagnostics,
        string sourcePath)
    {
        var paragraphProperties = new W.ParagraphProperties();
        var pPr = paragraph.ChildElements.FirstOrDefault(e => SemanticLocalName(e) == "pPr");
        var defRPr = pPr?.ChildElements.FirstOrDefault(e => SemanticLocalName(e) == "defRPr");
        // defRPr gives the paragraph-mark formatting, and its sz also sets sizePoints, the base
        // for percentage spcBef/spcAft.
        var fallbackProperties = RunProperties<W.ParagraphMarkRunProperties>(
            defRPr, defaults, fontScale, theme, diagnostics, sourcePath);
        // With no defRPr or no sz this is 1800 / 100 = 18 points.
        var sizePoints = SizeHundredths(defRPr) / 100.0;
        var alignment = Alignment(Attr(pPr, "algn"));
        // A missing or unknown algn value becomes Left.
        paragraphProperties.Justification = new W.Justification { Val = alignment };

        // ECMA-376-1:2016 §21.1.2.1.3: a single 100% line spacing is emitted as line="240".
        // Auto line spacing counts 240ths of a line, so percentages are taken of a 12-point base.
        // A missing normAutofit defaults its proportional scale to 100%.
        var lnSpc = pPr?.ChildElements.FirstOrDefault(e => SemanticLocalName(e) == "lnSpc");
        var lineSpacing = SpacingPoints(lnSpc, 12);
        // spcPts gives an exact line height rather than a multiple of a line.
        var exactLine = Int(Attr(lnSpc?.ChildElements.FirstOrDefault(e => SemanticLocalName(e) == "spcPts"), "val")) is > 0;
        // A missing lnSpc or one that yields 0 falls back to 12 points, which Twips turns into
        // 240.
        var spacing = lineSpacing > 0 ? lineSpacing : 12;
        // The same formula serves both rules. Example: spcPct 150000 gives 12 * 1.5 = 18 pt; with
        // scale 1 and reduction 0.2 that is 14.4 pt, or 288 twips. An spcPts of 2400 gives 24 pt,
        // or 480 twips exact, which is also scaled.
        paragraphProperties.SpacingBetweenLines = new W.SpacingBetweenLines
        {
            Line = Twips(fontScale * spacing * (1 - lineReduction)),
            LineRule = exactLine ? W.LineSpacingRuleValues.Exact : W.LineSpacingRuleValues.Auto,
        };
        // Percentages here are taken of the paragraph font size. Example: 18 pt with spcPct 50000
        // gives 9 pt.
        var before = SpacingPoints(pPr?.ChildElements.FirstOrDefault(e => SemanticLocalName(e) == "spcBef"), sizePoints);
        var after = SpacingPoints(pPr?.ChildElements.FirstOrDefault(e => SemanticLocalName(e) == "spcAft"), sizePoints);
        // §21.1.3.1.7/.9: apply fontScale to spcBef/spcAft points only for real normAutofit.
        // Non-normAutofit bodies preserve full spacing on the first and last paragraphs.
        paragraphProperties.SpacingBetweenLines.BeforeAutoSpacing = false;
        paragraphProperties.SpacingBetweenLines.AfterAutoSpacing = false;
        // Example: 9 pt before with scale 0.625 is 5.625 pt; 112.5 twips rounds away from zero to
        // 113.
        paragraphProperties.SpacingBetweenLines.Before = applyBefore
            ? Twips(fontScale * before) : "0";
        paragraphProperties.SpacingBetweenLines.After = applyAfter
            ? Twips(fontScale * after) : "0";

        // marL and indent are given in EMU; a negative indent hangs.
        var indent = new W.Indentation
        {
            Left = Twips((Int(Attr(pPr, "marL")) ?? 0) / 12700.0),
        };
        // Both values divide by 12700 EMU per point before Twips. Example: marL 457200 gives 36
        // pt, or 720 twips. A missing or unparsable indent reaches the default case and writes
        // FirstLine 0.
        var indentValue = Int(Attr(pPr, "indent"));
        switch (indentValue)
        {
            case > 0: indent.FirstLine = Twips(indentValue.Value / 12700.0); break;
            // Example: indent -342900 gives Hanging 27 pt, or 540 twips.
            case < 0: indent.Hanging = Twips(-indentValue.Value / 12700.0); break;
            default: indent.FirstLine = "0"; break;
        }
        paragraphProperties.Indentation = indent;

        paragraphProperties.ParagraphMarkRunProperties = fallbackProperties;
        var out_ = new W.Paragraph(paragraphProperties);
        // Only direct r, fld and br children are converted, in document order; any other child is
        // ignored.
        foreach (var run in paragraph.ChildElements.Where(e => SemanticLocalName(e) is "r" or "fld" or "br"))
        {
            if (SemanticLocalName(run) == "br")
            {
                // A break gets its own run so it carries the br element's rPr size and font.
                out_.AppendChild(new W.Run(
                    RunProperties<W.RunProperties>(run.ChildElements.FirstOrDefault(e => SemanticLocalName(e) == "rPr"),
                        defaults, fontScale, theme, diagnostics, sourcePath),
                    new W.Break()));
                continue;
            }
            // Text comes from the first "t" child only. Runs or fields with no text are skipped
            // before RunProperties runs, so they add no font-fallback warning.
            var text = run.ChildElements.FirstOrDefault(e => SemanticLocalName(e) == "t")?.InnerText ?? "";
            if (text.Length == 0) continue;
            // Preserve keeps leading and trailing spaces in the Word text.
            out_.AppendChild(new W.Run(
                RunProperties<W.RunProperties>(run.ChildElements.FirstOrDefault(e => SemanticLocalName(e) == "rPr"),
                    defaults, fontScale, theme, diagnostics, sourcePath),
                new W.Text(text) { Space = SpaceProcessingModeValues.Preserve }));
        }
        return out_;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private static T RunProperties<T>(
        OpenXmlElement? rPr,
        Defaults defaults,
        double fontScale,
        ThemeColors theme,
        List<Diagnostic> diagnostics,
        string sourcePath)
        where T : OpenXmlCompositeElement, new()
    {
        // All formatting is built on a W.RunProperties first; when T differs, the children are
        // copied into a T at the end.
        var run = new W.RunProperties();
        // ECMA-376-1:2016 §21.1.3.2 sz is hundredths of a point and Word counts half-points;
        // fontScale derives from §21.1.2.1.3.
        var sizeHundredths = SizeHundredths(rPr);
        // Half-points are hundredths * scale / 50. Example: 1800 * 1 / 50 = 36 (18 pt); 1800 *
        // 0.625 / 50 = 22.5, which rounds to 23. The result is never below 2.
        var size = ((uint)Math.Max(2, Math.Round(sizeHundredths * fontScale / 50, MidpointRounding.AwayFromZero)))
            .ToString(CultureInfo.InvariantCulture);
        run.FontSize = new W.FontSize { Val = size };
        run.FontSizeComplexScript = new W.FontSizeComplexScript { Val = size };

        // IsOn accepts only "1" or "true", so any other value leaves italic or bold unset.
        if (IsOn(Attr(rPr, "i"))) run.Italic = new W.Italic();
        if (IsOn(Attr(rPr, "b"))) run.Bold = new W.Bold();
        var underline = Underline(Attr(rPr, "u"));
        // A missing u or "none" adds no element; any unrecognised value becomes Single.
        if (underline != W.UnderlineValues.None) run.Underline = new W.Underline { Val = underline };

        // DrawingML themeColor tokens and lumMod/lumOff components are preserved for
        // ColorRules, while Spire uses this normalized hex peer for layout/PDF.
        foreach (var component in rPr?.ChildElements ?? Enumerable.Empty<OpenXmlElement>())
        {
            // Each rPr child is wrapped with a run-properties parent context; the loop stops at
            // the first one that resolves to a solid fill hex.
            var semantic = component.ToSemanticElement(SemanticContext.Child(
                "st", component.Parent is not null ? SemanticElement.Create("run-properties", rPr!) : null));
            if (semantic?.IsResolvedSolidFill(theme, out var hex) == true)
            { run.Color = new W.Color { Val = hex }; break; }
        }
        // ??= applies the default colour only when no child resolved.
        run.Color ??= new W.Color { Val = defaults.ColorHex };

        var fonts = Fonts(rPr, defaults.FontSlot);
        if (fonts is not null) run.RunFonts = fonts;
        if ((Typeface(rPr, "latin") ?? Typeface(rPr, "ea") ?? Typeface(rPr, "cs")) is null)
        {
            // A warning is logged for every run or paragraph mark that has no typeface, and the
            // frame default font then applies.
            diagnostics.Add(new Diagnostic(DiagnosticSeverity.Warning, "text-box-font-fallback",
                "Run properties had no resolvable DrawingML font; the frame default font was applied.",
                sourcePath, rPr?.ElementPath(), "Render this file in PowerPoint to compare the exact intended font."));
        }

        // Paragraph mark properties take the same children in the same schema order.
        if (run is T same) return same;
        // The children are deep-cloned because a node can only belong to one parent, and the
        // W.RunProperties still holds them.
        var properties = new T();
        foreach (var child in run.ChildElements) properties.AppendChild(child.CloneNode(true));
        return properties;
    }

    // DrawingML latin/ea/cs slots follow the shared OOXML/DrawingML run-font object.
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static W.RunFonts? Fonts(OpenXmlElement? rPr, string fontSlot)
    {
        // With no latin, ea or cs typeface, fontSlot stands in as latin. chosen is then null only
        // when fontSlot itself is null, and no RunFonts is returned.
        var latin = Typeface(rPr, "latin");
        var eastAsian = Typeface(rPr, "ea");
        var complex = Typeface(rPr, "cs");
        // With no typeface named, the frame default font slot fills the latin slot.
        if (latin is null && complex is null && eastAsian is null) latin = fontSlot;
        // The order of preference is latin, then cs, then ea.
        var chosen = latin ?? complex ?? eastAsian;
        if (chosen is null) return null;

        // Theme font tokens are renamed to the slot they fill; other typefaces pass through.
        static string Resolve(string typeface, string slot) => typeface switch
        {
            "+mj-lt" or "+mj-ea" or "+mj-cs" => $"+mj-{slot}",
            "+mn-lt" or "+mn-ea" or "+mn-cs" => $"+mn-{slot}",
            _ => typeface,
        };
        // Example: latin "+mn-lt" with no ea or cs gives Ascii and HighAnsi "+mn-lt", EastAsia
        // "+mn-ea" and ComplexScript "+mn-cs". With latin "Arial" and ea "+mj-ea", EastAsia is
        // "+mj-ea" and the rest are "Arial".
        var fonts = new W.RunFonts
        {
            Ascii = Resolve(latin ?? chosen, "lt"),
            HighAnsi = Resolve(latin ?? chosen, "lt"),
            ComplexScript = Resolve(complex ?? latin ?? chosen, "cs"),
            EastAsia = Resolve(eastAsian ?? latin ?? chosen, "ea"),
        };
        // Theme attributes are set only for theme tokens. ThemeSlot returns the HighAnsi value,
        // which the next two steps remap to the Bidi and EastAsia variants.
        if (ThemeSlot(latin) is { } latinTheme)
        {
            fonts.AsciiTheme = latinTheme;
            fonts.HighAnsiTheme = latinTheme;
        }
        // A typeface that came from fontSlot is tested here too, so a theme token used as the
        // frame default also sets the theme attributes.
        if (ThemeSlot(complex ?? latin) is { } complexTheme)
            fonts.ComplexScriptTheme = complexTheme == W.ThemeFontValues.MajorHighAnsi
                ? W.ThemeFontValues.MajorBidi : W.ThemeFontValues.MinorBidi;
        if (ThemeSlot(eastAsian ?? latin) is { } eastAsianTheme)
            fonts.EastAsiaTheme = eastAsianTheme == W.ThemeFontValues.MajorHighAnsi
                ? W.ThemeFontValues.MajorEastAsia : W.ThemeFontValues.MinorEastAsia;
        return fonts;
    }

    /// <summary>
    /// A missing element, a missing attribute or a whitespace-only typeface all return null.
    /// </summary>
    private static string? Typeface(OpenXmlElement? rPr, string localName)
    {
        var value = Attr(rPr?.ChildElements.FirstOrDefault(e => SemanticLocalName(e) == localName), "typeface");
        return string.IsNullOrWhiteSpace(value) ? null : value;
    }

    private static W.ThemeFontValues? ThemeSlot(string? typeface)
        => typeface switch
        {
            "+mj-lt" or "+mj-ea" or "+mj-cs" => W.ThemeFontValues.MajorHighAnsi,
            "+mn-lt" or "+mn-ea" or "+mn-cs" => W.ThemeFontValues.MinorHighAnsi,
            _ => null,
        };

    /// <summary>
    /// A size of zero, a negative size or an unreadable sz falls back to 18 pt.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static double SizeHundredths(OpenXmlElement? rPr)
        => Int(Attr(rPr, "sz")) is { } value and > 0 ? value : DefaultSizeHundredths;

    // ECMA-376-1:2016 §21.1.2.1.3 spcPts stores centipoints; spcPct stores thousandths of a percent.
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static double SpacingPoints(OpenXmlElement? spacing, double paragraphSizePoints)
    {
        // A positive spcPts wins over spcPct. Example: 1200 centipoints gives 12 pt.
        var points = Int(Attr(spacing?.ChildElements.FirstOrDefault(e => SemanticLocalName(e) == "spcPts"), "val"));
        if (points is > 0) return points.Value / 100.0;
        // ECMA-376-1:2016 §21.1.3.10: leadings are percentages with three fractional digits.
        var percent = Int(Attr(spacing?.ChildElements.FirstOrDefault(e => SemanticLocalName(e) == "spcPct"), "val"));
        // Example: spcPct 150000 on a 12 pt base gives 12 * 150000 / 100000 = 18 pt. With neither
        // child positive the result is 0.
        return percent is > 0 ? paragraphSizePoints * percent.Value / 100_000 : 0;
    }

    /// <summary>
    /// 20 twips per point, rounded half away from zero: 0.025 pt gives 0.5, which becomes 1.
    /// </summary>
    private static string Twips(double points) =>
        ((int)Math.Round(points * 20, MidpointRounding.AwayFromZero)).ToString(
            System.Globalization.CultureInfo.InvariantCulture);

    private static bool IsOn(string? value) => value is "1" or "true";

    /// <summary>
    /// "l" and any unknown value both map to Left.
    /// </summary>
    private static W.JustificationValues Alignment(string? algn) => algn switch
    {
        "ctr" => W.JustificationValues.Center,
        "r" => W.JustificationValues.Right,
        "just" => W.JustificationValues.Both,
        "l" => W.JustificationValues.Left,
        _ => W.JustificationValues.Left,
    };

    /// <summary>
    /// "sng" and any unlisted style both map to Single.
    /// </summary>
    private static W.UnderlineValues Underline(string? u) => u switch
    {
        null or "none" => W.UnderlineValues.None,
        "dbl" => W.UnderlineValues.Double,
        "heavy" => W.UnderlineValues.Thick,
        "sng" => W.UnderlineValues.Single,
        _ => W.UnderlineValues.Single,
    };
}
