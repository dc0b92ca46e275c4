using System.Collections.Generic;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using Lornetec.Docx.Layout.Model;

namespace Lornetec.Docx.Layout.Parsing;

/// <summary>
/// Resolved table style: the base block, the conditional <c>w:tblStylePr</c>
/// blocks, banding sizes, the merged paragraph and run deltas, cell margins
/// and the table-level justification, indent and cell spacing.
/// </summary>
internal sealed record TableStyleDefinition(
    string StyleId,
    TableStyleBlock Base,
    IReadOnlyDictionary<TableStyleOverrideValues, TableStyleBlock> Conditionals,
    int RowBandSize,
    int ColBandSize,
    bool HasRunOrParagraphFormatting,
    bool HasDeferredInsideCellBorders,
    ParagraphPropertiesDelta ParagraphDelta,
    RunPropertiesDelta RunDelta,
    CellMarginOverride CellMargins,
    Model.TableJustification? Justification = null,
    double? Indent = null,
    double? CellSpacing = null);

/// <summary>
/// Paragraph and run properties that a table style contributes to the
/// paragraphs inside the table.
/// </summary>
internal sealed record TableStyleParagraphContext(
    ParagraphPropertiesDelta Paragraph,
    RunPropertiesDelta Run);
