using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Lornetec.Docx.Compare.Tables;
using Lornetec.Docx.Format;
using Lornetec.Docx.Model.Parsers;
using Lornetec.Docx.Schema;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xml;

namespace Lornetec.Docx.Compare.Preprocessing.Steps;

/// <summary>
/// Resolves percentage-width preferences on <c>w:tc</c> elements to absolute <c>dxa</c> widths.
///
/// Every table that doesn't nest inside another table or a text box is stamped with the width of
/// the text band of the section it lives in (<c>textBandTwips</c>). For each table whose primary
/// preferred width (<c>tblW</c>) resolves to an absolute width, the cells' <c>tcW</c> preferences
/// given as a percentage are converted to twips against that width. A table nested in a cell
/// resolves its percentage against the width of that cell's grid columns. Tables with an
/// <c>auto</c>, missing, unparseable or zero <c>tblW</c> leave their cells alone.
/// </summary>
internal class MakePreferredCellWidthsAbsolute : IProcessingStep
{
    private const int DefaultTextBandTwips = 9360;
    private const int DefaultPageWidthTwips = 12240;
    private const int DefaultMarginTwips = 1440;
    private const int PctMax = 5000;
    private const char PctSymbol = '%';
    private const string WidthTypeAuto = "auto";
    private const string WidthTypePct = "pct";
    private const string WidthTypeDxa = "dxa";

    public void Preprocess(DocxDocument document)
    {
        var mainDocumentSectPrs =
            document.MainDocxPart.XRoot?.Descendants(XNames.W.sectPr).ToArray() ??
            Array.Empty<XElement>();
        // The last sectPr in the body is the fallback band for parts that no section references.
        var mainDocumentWidthTwips = TextBandWidthTwips(mainDocumentSectPrs.LastOrDefault());

        // Headers and footers take the text band of the sections referencing them.
        var partTextBands = TextBandTwipsByPart(document.MainDocxPart, mainDocumentSectPrs);

        foreach (var part in document.ContentParts)
        {
            // The starting band only applies to tables after the last sectPr inside this part.
            // Headers and footers usually have none, so they keep their mapped width.
            var textBandTwips = partTextBands.GetValueOrDefault(part.Uri, mainDocumentWidthTwips);
            var xRoot = part.XRoot.AssertNotNull();
            // Walking backwards, each sectPr governs the tables that precede it.
            foreach (var descendant in xRoot.Descendants(XNames.W.tbl, XNames.W.sectPr).ToArray().EnumerateReversed())
            {
                if (descendant.Name == XNames.W.sectPr)
                {
                    textBandTwips = TextBandWidthTwips(descendant);
                    continue;
                }

                // Only top-level tables are stamped with the text band, because nested tables and
                // text-box tables lay out inside a narrower container. Cell conversion below still
                // runs for every table, nested ones included.
                if (!descendant.Ancestors().Any(e => e.Name.IsAnyOf(XNames.W.tbl, XNames.W.txbxContent)))
                    descendant.SetAttributeValue(DR.textBandTwips, textBandTwips);

                // A nested table's percentage is of the cell holding it, not of the text band.
                if (TryParseTblWidthTwips(descendant, ContainingCellWidthTwips(descendant) ?? textBandTwips, out var tableWidthTwips))
                    MakeCellsWithPreferredWidthsAbsolute(descendant, tableWidthTwips);
            }
        }
    }

    public void Postprocess(DocxDocument document)
    {
    }

    /// <summary>
    /// Map each header and footer part referenced from a <c>sectPr</c> to the width of the text
    /// band of that section. A part shared between sections gets the narrowest of their bands.
    /// </summary>
    private static Dictionary<Uri, int> TextBandTwipsByPart(
        MainDocxPart mainDocxPart,
        IReadOnlyList<XElement> sectPrs)
    {
        var textBandTwipsByPart = new Dictionary<Uri, int>();

        foreach (var sectPr in sectPrs)
        {
            var textBandTwips = TextBandWidthTwips(sectPr);

            foreach (var reference in sectPr.Elements(XNames.W.headerReference)
                .Concat(sectPr.Elements(XNames.W.footerReference)))
            {
                var referenceId = reference.Attribute(XNames.R.id)?.Value;
                if (referenceId is null)
                    continue;
                if (!mainDocxPart.TryGetPartById(referenceId, out var referencedPart))
                    continue;
                // A part referenced by several sections keeps the narrowest band, so its tables
                // fit in each of them.
                var textBand = textBandTwipsByPart.TryGetValue(referencedPart.Uri, out var recorded)
                    ? System.Math.Min(recorded, textBandTwips)
                    : textBandTwips;

                textBandTwipsByPart[referencedPart.Uri] = textBand;
            }
        }

        return textBandTwipsByPart;
    }

    private static int TextBandWidthTwips(XElement? sectPr)
    {
        if (sectPr is null)
            return DefaultTextBandTwips;

        var pageSize = sectPr.Element(XNames.W.pgSz)?.Attribute(XNames.W.w);
        var pageWidth = pageSize is null
            ? DefaultPageWidthTwips
            : Conversions.ParseTwips(pageSize);

        var pageMargins = sectPr.Element(XNames.W.pgMar);
        var pageMargin = pageMargins?.Attribute(XNames.W.left);
        var leftMargin = pageMargin is null
            ? DefaultMarginTwips
            : Conversions.ParseTwips(pageMargin);

        pageMargin = pageMargins?.Attribute(XNames.W.right);
        var rightMargin = pageMargin is null
            ? DefaultMarginTwips
            : Conversions.ParseTwips(pageMargin);

        // Margins wider than the page clamp to 0 rather than a negative band. The defaults give
        // 12240 - 1440 - 1440 = 9360, which equals DefaultTextBandTwips.
        return System.Math.Max(0, pageWidth - leftMargin - rightMargin);
    }

    /// <summary>
    /// The width of the outer grid columns spanned by the cell that holds <paramref name="table"/>,
    /// or <see langword="null"/> for a table that is not nested directly in a cell's row or whose
    /// outer table has no grid widths.
    /// </summary>
    private static int? ContainingCellWidthTwips(XElement table)
    {
        if (table.Ancestors().FirstOrDefault(e => e.Name.IsAnyOf(XNames.W.tc, XNames.W.txbxContent)) is not { } cell
            || cell.Name != XNames.W.tc || cell.Parent is not { } row || row.Name != XNames.W.tr
            || TableGrid.From(row.Parent?.Element(XNames.W.tblGrid)) is not { TableWidthTwips: > 0 } grid)
            return null;

        var (left, right) = CellUtils.GetRowCellSpans(row).ElementAt(row.Elements(XNames.W.tc).ToList().IndexOf(cell));
        return grid.ColumnWidthsInTwips.Skip(left).Take(right - left).Sum();
    }

    /// <summary>
    /// The table's primary preferred width, resolved to absolute twips against
    /// <paramref name="textBandTwips"/>, the text band or the holding cell's width (a <c>pct</c> is
    /// fiftieths of a percent of it).
    /// A missing <c>tblW</c>, a width that is missing, unparseable or <c>0</c>, and an
    /// <c>auto</c> width give <see langword="false"/>.
    /// </summary>
    private static bool TryParseTblWidthTwips(
        XElement table,
        int textBandTwips,
        out int tableWidthTwips)
    {
        tableWidthTwips = 0;

        var preferredWidth = table.Element(XNames.W.tblPr)?.Element(XNames.W.tblW);
        if (preferredWidth is null)
            return false;

        var preferredWidthValue = preferredWidth.AttributeIntegerValue(XNames.W.w);
        // A zero width is treated like no preference, so cells are not scaled against a zero-width
        // table.
        if (preferredWidthValue is null or 0)
            return false;

        var widthType = preferredWidth.AttributeValue(XNames.W.type);

        switch (widthType)
        {
            case WidthTypeAuto:
                return false;

            case WidthTypePct:
                // pct is in fiftieths of a percent, so 5000 means 100%. With a 9360 band, 2500
                // gives 9360 * 2500 / 5000 = 4680 twips. Multiplying before the integer division
                // keeps precision, and the result is truncated.
                tableWidthTwips = textBandTwips * preferredWidthValue.Value / PctMax;
                break;

            // Any type other than auto or pct, including dxa and a missing type, is taken as
            // already in twips.
            default:
                tableWidthTwips = preferredWidthValue.Value;
                break;
        }

        return true;
    }

    /// <summary>
    /// Turns each cell's <c>w:tcW</c> percentage preference (either a <c>%</c>-suffixed value or
    /// a <c>pct</c> type in fiftieths of a percent) absolute (<c>dxa</c>) against the table's
    /// absolute width. Other cells are left alone.
    /// </summary>
    private static void MakeCellsWithPreferredWidthsAbsolute(XElement table, int tableWidthTwips)
    {
        // Only direct rows and cells are visited. Cells of nested tables are handled when the walk
        // reaches that nested table.
        foreach (var cell in table.Elements(XNames.W.tr).Elements(XNames.W.tc))
        {
            var cellWidth = cell.Element(XNames.W.tcPr)?.Element(XNames.W.tcW);
            if (cellWidth is null)
                continue;

            var cellWidthType = cellWidth.Attribute(XNames.W.type)?.Value;

            if (cellWidth.AttributeValue(XNames.W.w) is not { } cellWidthText)
                continue;

            int? absoluteUnits = null;

            if (cellWidthText.EndsWith(PctSymbol) &&
                double.TryParse(
                    cellWidthText.TrimEnd(PctSymbol),
                    NumberStyles.Float,
                    CultureInfo.InvariantCulture,
                    out var cellWidthPct))
            {
                // This is a decimal percent, rounded. With a 9000-twip table, "25%" gives 2250
                // twips.
                absoluteUnits = (int)System.Math.Round(tableWidthTwips * cellWidthPct / 100);
            }

            // A plain integer with type pct overrides the percent-suffix result. A value like
            // "50%" fails int.TryParse, so a suffixed value keeps the result computed above.
            if (cellWidthType == WidthTypePct &&
                int.TryParse(
                    cellWidthText,
                    NumberStyles.Integer,
                    CultureInfo.InvariantCulture,
                    out var cellWidthFiftiethsPct))
            {
                // This uses integer fiftieths of a percent and truncates. With a 9000-twip table,
                // 1250 gives 9000 * 1250 / 5000 = 2250.
                absoluteUnits = tableWidthTwips * cellWidthFiftiethsPct / PctMax;
            }

            if (absoluteUnits is null)
                continue;

            // The type is switched to dxa along with the value, so the number is read as twips. A
            // cell is never converted twice.
            cellWidth.SetAttributeValue(XNames.W.w, absoluteUnits.Value);
            cellWidth.SetAttributeValue(XNames.W.type, WidthTypeDxa);
        }
    }
}
