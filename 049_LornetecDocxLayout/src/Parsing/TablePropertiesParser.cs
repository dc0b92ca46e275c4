using System;
using System.Collections.Generic;
using System.Linq;
using Lornetec.Docx.Layout.Model;
using Lornetec.Docx.Layout.Units;
using D = DocumentFormat.OpenXml.Wordprocessing;

namespace Lornetec.Docx.Layout.Parsing;

/// <summary>
/// Parses the direct <c>w:tblPr</c> formatting into the layout model's
/// <see cref="TableProperties"/>: borders, cell margins, width, indent, justification,
/// layout mode, bidi, cell spacing, floating position and a style reference.
/// Values the direct formatting leaves unset fall back to the resolved table style.
/// </summary>
internal static class TablePropertiesParser
{
    /// <summary>
    /// Parses the direct <c>w:tblPr</c> into <see cref="TableProperties"/>, starting from a
    /// document-contextual cell-margin default seed.
    /// </summary>
    /// <remarks>
    /// When the document has a default table style, the seed is the Word default margins.
    /// Otherwise a style-less table uses the style-less default and a styled table starts from zero.
    /// </remarks>
    internal static TableProperties ParseTableProperties(
        D.TableProperties? properties, string? styleId, TableStyleDefinition? styleDefinition,
        string sourcePath, List<Diagnostic> diagnostics, ThemeColors? themeColors = null,
        bool documentHasDefaultTableStyle = true)
    {
        // The seed the direct <c>w:tblCellMar</c> override overlays onto.
        CellMargins marginSeed = !documentHasDefaultTableStyle
            ? (styleDefinition == null ? CellMargins.StylelessDefault : new CellMargins(0, 0, 0, 0))
            : CellMargins.WordDefault;
        // This is read before the early return, although only the overlay below uses it.
        CellMarginOverride marginOverride = TableFormatReader.ReadCellMargins(properties?.TableCellMarginDefault);

        // Without a default table style, a table with neither a direct nor a style indent
        // is placed at the grid line.
        bool legacyIndentAtGridline = !documentHasDefaultTableStyle
                                      && properties?.TableIndentation is null
                                      && styleDefinition?.Indent is null;

        // A table with neither direct properties nor a resolved style keeps the defaults.
        if (properties is null && styleDefinition is null)
        {
            // Reaching here means styleDefinition is null, so the seed is always StylelessDefault.
            if (!documentHasDefaultTableStyle)
            {
                return TableProperties.Default with
                {
                    CellMargins = marginSeed,
                    LegacyIndentAtGridline = legacyIndentAtGridline,
                };
            }
            // With a default table style present, the Default record is returned unchanged, and
            // the legacy indent flag is always false in this branch.
            return TableProperties.Default;
        }

        // Table borders are resolved against the document theme at parse time; the direct
        // borders are overlaid onto the style's borders.
        TableBorders? directBorders = TableFormatReader.ReadTableBorders(properties?.TableBorders, themeColors);
        // The style borders form the base and the direct borders are laid over them. Both layers
        // come from the same theme colors.
        TableBorders? resolvedStyleBorders = TableFormatReader.OverlayTableBorders(
            styleDefinition?.Base.TableBorders, directBorders);

        // Cell margins: style margins, then the direct tblCellMar overlay, then the seed fills
        // whatever no layer authored.
        CellMarginOverride effectiveMargin = styleDefinition?.CellMargins ?? default;
        // The direct tblCellMar wins on every side it authors. For example, a style left of 5pt
        // with a direct left of 8pt gives 8pt.
        effectiveMargin = effectiveMargin.Overlay(marginOverride);
        // Sides that neither layer authors take the seed value, so a styled table in a document
        // without a default style gets 0 there.
        CellMargins resolvedMargins = effectiveMargin.Resolve(marginSeed);

        // A table with no tblPr is formatted by its applied style.
        var tables = properties == null
            ? TableProperties.Default with
            {
                StyleId = styleId,
                Borders = resolvedStyleBorders,
                CellMargins = resolvedMargins,
                LegacyIndentAtGridline = legacyIndentAtGridline,
                Justification = styleDefinition?.Justification ?? default,
                Indent = styleDefinition?.Indent ?? 0,
                CellSpacing = styleDefinition?.CellSpacing ?? 0,
            }
            : new TableProperties
            {
                StyleId = styleId,
                CellMargins = resolvedMargins,
                LegacyIndentAtGridline = legacyIndentAtGridline,
                Width = TableValueReader.ParseWidth(properties.TableWidth?.Width?.Value,
                    OoxmlToken.RawText(properties.TableWidth?.Type)),
                Indent = TableValueReader.ReadIndentPoints(properties.TableIndentation) ?? styleDefinition?.Indent ?? 0,
                Justification = TableValueReader.ReadJustification(properties.GetFirstChild<D.TableJustification>())
                                   ?? styleDefinition?.Justification ?? default,
                Layout = MapTableLayout(OoxmlToken.RawText(properties.TableLayout?.Type)),
                BidiVisual = TableValueReader.ReadOnOffToggle(properties.GetFirstChild<D.BiDiVisual>()),
                Borders = resolvedStyleBorders,
                CellSpacing = TableValueReader.ParseCellSpacing(properties.GetFirstChild<D.TableCellSpacing>())
                              ?? styleDefinition?.CellSpacing ?? 0,
                Position = ParseTablePosition(properties.TablePositionProperties,
                    properties.GetFirstChild<D.TableOverlap>(), sourcePath, diagnostics),
            };
        // In the no-tblPr branch, width, layout, bidi and floating position keep their Default
        // values, because the style does not supply them.
        return tables;
    }

    /// <summary>
    /// Maps the <c>w:tblpPr</c> floating-position element onto the layout model. The keyword
    /// (<c>tblpXSpec</c>/<c>tblpYSpec</c>) wins over the absolute offset; an illegal keyword is
    /// dropped and the absolute offset used. Returns <c>null</c> for a non-floating table.
    /// </summary>
    /// <remarks>
    /// <c>w:tblOverlap w:val="never"</c> disables overlap; any other value allows it.
    /// </remarks>
    static TablePosition? ParseTablePosition(D.TablePositionProperties? p, D.TableOverlap? overlap,
        string? sourcePath, List<Diagnostic> diagnostics)
    {
        // Without tblpPr the table is not floating, and any tblOverlap element has no effect.
        if (p is null)
        {
            return null;
        }

        var horizontal = ParseAxis(p, sourcePath, diagnostics);
        var vertical = ParseYAxis(p, sourcePath, diagnostics);
        // The signed conversion accepts negative distances, and each missing side defaults to 0.
        var distances = new FloatingDistances(
            OoxmlMeasure.SignedTwipsOrUniversalToPoints(p.LeftFromText?.InnerText) ?? 0,
            OoxmlMeasure.SignedTwipsOrUniversalToPoints(p.TopFromText?.InnerText) ?? 0,
            OoxmlMeasure.SignedTwipsOrUniversalToPoints(p.RightFromText?.InnerText) ?? 0,
            OoxmlMeasure.SignedTwipsOrUniversalToPoints(p.BottomFromText?.InnerText) ?? 0);
        // An absent tblOverlap or any value other than "never" (compared case-insensitively)
        // leaves overlap allowed.
        bool allowOverlap = !string.Equals(OoxmlToken.RawText(overlap?.Val), "never", StringComparison.OrdinalIgnoreCase);
        return new TablePosition(horizontal, vertical, distances, allowOverlap);
    }

    private static TableAxisPosition ParseAxis(
        D.TablePositionProperties p, string? sourcePath, List<Diagnostic> diagnostics)
    {
        // An absent or unrecognized horizontal anchor falls back to the margin.
        var anchor = OoxmlPositionKeywords.MapAnchor(OoxmlToken.RawText(p.HorizontalAnchor), TableAnchor.Margin);

        // A keyword (xSpec) wins over the absolute offset; an illegal keyword is recorded
        // and the absolute tblpX offset is used instead.
        string? xSpec = p.TablePositionXAlignment?.InnerText;
        if (xSpec is { Length: > 0 })
        {
            if (OoxmlPositionKeywords.MapXAlign(xSpec) is { } keyword)
            {
                // When a keyword is legal the offset is always 0, and tblpX is never read.
                return new TableAxisPosition(anchor, keyword, 0);
            }

            diagnostics.Add(new Diagnostic(
                "table-float-position-keyword-illegal", DiagnosticSeverity.Warning,
                $"tblpXSpec='{xSpec}' is not a legal horizontal keyword; it was ignored and the absolute tblpX offset used instead.",
                sourcePath));
        }

        // With no keyword or an illegal one, a missing or unreadable tblpX places the table at
        // offset 0 from the anchor.
        double offset = OoxmlMeasure.SignedTwipsOrUniversalToPoints(p.TablePositionX?.InnerText) ?? 0;
        return new TableAxisPosition(anchor, TablePositionAlignment.None, offset);
    }

    private static TableAxisPosition ParseYAxis(
        D.TablePositionProperties p, string? sourcePath, List<Diagnostic> diagnostics)
    {
        // An absent or unrecognized vertical anchor falls back to the margin, as on the horizontal
        // axis.
        var anchor = OoxmlPositionKeywords.MapAnchor(OoxmlToken.RawText(p.VerticalAnchor), TableAnchor.Margin);

        string? ySpec = p.TablePositionYAlignment?.InnerText;
        if (ySpec is { Length: > 0 })
        {
            if (OoxmlPositionKeywords.MapYAlign(ySpec) is { } keyword)
            {
                return new TableAxisPosition(anchor, keyword, 0);
            }

            diagnostics.Add(new Diagnostic(
                "table-float-position-keyword-illegal", DiagnosticSeverity.Warning,
                $"tblpYSpec='{ySpec}' is not a legal vertical keyword; it was ignored and the absolute tblpY offset used instead.",
                sourcePath));
        }

        double offset = OoxmlMeasure.SignedTwipsOrUniversalToPoints(p.TablePositionY?.InnerText) ?? 0;
        return new TableAxisPosition(anchor, TablePositionAlignment.None, offset);
    }

    /// <summary>Maps @w:tblLayout (CT_TblLayoutType) to the typed layout mode; default is autofit (Word's behavior).</summary>
    static TableLayout MapTableLayout(string? value) => value switch
    {
        "fixed" => TableLayout.Fixed,
        _ => TableLayout.Autofit,
    };

    /// <summary>
    /// Applies the table's direct <c>w:tblStyleRowBandSize</c>/<c>w:tblStyleColBandSize</c>
    /// onto the style definition. Only positive values override; the definition is returned
    /// unchanged when nothing differs.
    /// </summary>
    internal static TableStyleDefinition ApplyDirectBandSizes(
        TableStyleDefinition definition, D.TableProperties? properties)
    {
        if (properties == null)
        {
            return definition;
        }

        int row = definition.RowBandSize;
        int col = definition.ColBandSize;
        // Zero, negative or unparseable values fail the positive pattern and leave the style's row
        // band size in place.
        if (OoxmlToken.LenientInt(ReadChildValue(properties, "tblStyleRowBandSize")) is > 0 and var rv)
        {
            row = rv;
        }

        // Same rule for columns: only a positive direct value replaces the style's column band
        // size.
        if (OoxmlToken.LenientInt(ReadChildValue(properties, "tblStyleColBandSize")) is > 0 and var cv)
        {
            col = cv;
        }

        // Returning the same instance when neither size changed keeps reference identity for
        // callers that compare or cache style definitions.
        if (row != definition.RowBandSize || col != definition.ColBandSize)
        {
            return definition with { RowBandSize = row, ColBandSize = col };
        }
        return definition;
    }

    /// <summary>Returns the <c>val</c> attribute of the first child element with the given local name.</summary>
    private static string? ReadChildValue(D.TableProperties properties, string localName)
    {
        // Matching is by local name only, so the namespace prefix is ignored; with duplicate
        // elements only the first one counts.
        var element = properties.ChildElements.FirstOrDefault(c => c.LocalName == localName);
        if (element == null)
        {
            return null;
        }
        // OpenXmlAttribute is a struct, so when no val attribute exists FirstOrDefault yields a
        // default attribute whose Value is null rather than throwing; the caller then sees an
        // unparseable value and keeps the style's band size.
        return element.GetAttributes().FirstOrDefault(a => a.LocalName == "val").Value;
    }
}
