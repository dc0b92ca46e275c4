using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using DocumentFormat.OpenXml;
using Lornetec.Docx.Layout.Model;
using Lornetec.Docx.Layout.Units;
using A = DocumentFormat.OpenXml.Drawing;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace Lornetec.Docx.Layout.Parsing;

internal sealed record TableStyleBlock(
    TableBorders? TableBorders,
    TableCellBorders? CellBorders,
    string? CellShadingFillHex,
    string? TableShadingFillHex = null,
    ParagraphPropertiesDelta? Paragraph = null,
    RunPropertiesDelta? Run = null,
    CellMarginOverride CellMargins = default,
    TableCellVerticalAlignment? VerticalAlignment = null,
    bool? RowIsHeader = null,
    bool? RowCantSplit = null)
{
    public static TableStyleBlock Empty { get; } = new(null, null, null);

    /// <summary>
    /// Each field of the overlay wins when set; unset fields keep this block's value, so layers
    /// must be applied from the lowest to the highest priority.
    /// </summary>
    public TableStyleBlock Overlay(TableStyleBlock over) => new(
        TableFormatReader.OverlayTableBorders(TableBorders, over.TableBorders),
        TableFormatReader.OverlayCellBorders(CellBorders, over.CellBorders),
        over.CellShadingFillHex ?? CellShadingFillHex,
        over.TableShadingFillHex ?? TableShadingFillHex,
        MergeParagraphDelta(Paragraph, over.Paragraph),
        MergeRunDelta(Run, over.Run),
        CellMargins.Overlay(over.CellMargins),
        over.VerticalAlignment ?? VerticalAlignment,
        over.RowIsHeader ?? RowIsHeader,
        over.RowCantSplit ?? RowCantSplit)
    {
    };

    private static ParagraphPropertiesDelta? MergeParagraphDelta(
        ParagraphPropertiesDelta? a,
        ParagraphPropertiesDelta? b)
    {
        // Both sides absent stays null, so an unset paragraph layer remains distinguishable from
        // an empty one.
        if (a is null && b is null)
            return null;

        // The base delta is cloned so that overlaying never mutates a delta shared by another
        // style block.
        var merged = a is null ? new ParagraphPropertiesDelta() : a.Clone();
        if (b is not null)
            merged.Overlay(b);
        return merged;
    }

    private static RunPropertiesDelta? MergeRunDelta(
        RunPropertiesDelta? a,
        RunPropertiesDelta? b)
    {
        // Both sides absent stays null, keeping "no run settings" apart from an empty delta.
        if (a is null && b is null)
            return null;

        var merged = a is null ? new RunPropertiesDelta() : a.Clone();
        if (b is not null)
            merged.Overlay(b);
        return merged;
    }
}

internal static class TableValueReader
{
    /// <summary>
    /// Reads a cell spacing declaration. Negative twip magnitudes are retained
    /// and rejected by the public input validator.
    /// </summary>
    internal static double? ParseCellSpacing(W.TableCellSpacing? spacing)
    {
        if (spacing is null)
            return null;

        var type = OoxmlToken.RawText(spacing.Type);
        // nil means an explicit zero spacing, which differs from the null returned when no spacing
        // is declared.
        if (type == "nil")
            return 0d;
        // A missing type is treated like dxa; any other type, such as pct, is not supported for
        // spacing and reads as unspecified.
        if (type is null or "dxa")
            return OoxmlMeasure.SignedTwipsOrUniversalToPoints(spacing.Width?.InnerText);

        return null;
    }

    /// <summary>
    /// OOXML on/off property: elements with optional val="0" / "false" / "off" are false;
    /// elements with no val or any other attribute value are true.
    /// </summary>
    internal static bool ReadOnOffToggle(OpenXmlLeafElement? toggle)
    {
        if (toggle is null)
            return false;

        var val = toggle.GetAttributes().FirstOrDefault(a => a.LocalName == "val").Value;
        // A missing or unrecognised val counts as on, because the element's presence alone
        // switches the property on.
        return OoxmlToken.OnOff(val) ?? true;
    }

    /// <summary>
    /// Reads an optional OOXML boolean toggle. Absence means "not specified" so
    /// it can be distinguished from an explicit false.
    /// </summary>
    internal static bool? ReadOptionalOnOffToggle(OpenXmlLeafElement? toggle) =>
        toggle is null ? null : ReadOnOffToggle(toggle);

    /// <summary>
    /// Reads w:jc val enum (left/start, center, right/end). Unknown values fall back to left.
    /// </summary>
    internal static TableJustification? ReadJustification(W.TableJustification? jc)
    {
        if (jc is null)
            return null;

        var val = jc.GetAttributes().FirstOrDefault(a => a.LocalName == "val").Value;
        // A jc element with no val attribute is read as left rather than as unspecified.
        if (val is null)
            return TableJustification.Left;
        if (val.Equals("center", StringComparison.OrdinalIgnoreCase))
            return TableJustification.Center;
        if (val.Equals("right", StringComparison.OrdinalIgnoreCase)
            || val.Equals("end", StringComparison.OrdinalIgnoreCase))
            return TableJustification.Right;
        return TableJustification.Left;
    }

    /// <summary>
    /// Reads a w:tblInd indentation value in points.
    /// A missing type or <c>type="dxa"</c> is read as twips (a missing or unreadable
    /// width yields 0); any other type yields 0.
    /// </summary>
    internal static double? ReadIndentPoints(W.TableIndentation? indent)
    {
        if (indent is null)
            return null;

        var type = OoxmlToken.RawText(indent.Type);

        if (type is null || type == "dxa")
            return OoxmlMeasure.SignedTwipsOrUniversalToPoints(indent.Width?.InnerText) ?? 0d;

        // Non-twip types such as pct are not converted and give no indent.
        return 0d;
    }

    internal static TableWidthValue ParseWidth(string? width, string? type)
    {
        if (type == "nil")
            return new TableWidthValue(TableWidthType.Nil, 0);
        if (type == "pct")
        {
            if (width is null)
                return TableWidthValue.Auto;
            // An explicit trailing percent sign is taken as a direct percentage, so "50%" gives 50
            // rather than being divided by fifty.
            if (width.EndsWith('%') && OoxmlMeasure.TryParseNumber(width.TrimEnd('%'), out var directPercent))
                return TableWidthValue.Percent(directPercent);
            // pct width without a percent sign is in fiftieths of a percent, so 2500 gives 50
            // percent; an unparseable value falls back to auto.
            return OoxmlMeasure.TryParseNumber(width, out var pctFiftieths) ? TableWidthValue.Percent(pctFiftieths / 50d) : TableWidthValue.Auto;
        }
        if (type == "dxa" || type is null)
        {
            // A dxa or untyped width may still carry a percent sign and is then read as a
            // percentage instead of twips.
            if (width is not null && width.EndsWith('%') && OoxmlMeasure.TryParseNumber(width.TrimEnd('%'), out var directPercent))
                return TableWidthValue.Percent(directPercent);
            if (OoxmlMeasure.SignedTwipsOrUniversalToPoints(width) is { } pt)
                return TableWidthValue.Points(pt);
        }
        // Any other type, or a dxa width that cannot be read, yields auto rather than failing.
        return TableWidthValue.Auto;
    }
}
