#nullable enable
using System.Runtime.CompilerServices;
using System.Text;
using Lornetec.Docx.Model.Styles.PropertyContainers;
using Lornetec.Docx.Schema;
using Lornetec.Xml;
using static Lornetec.Docx.Model.Parsers.Conversions;

namespace Lornetec.Docx.Model.Styles;

/// <summary>
/// Represents a table look description containing conditional table formatting.
/// </summary>
/// <param name="Type">The type of conditional table style.</param>
/// <param name="ParagraphProperties">The paragraph properties of this conditional table style.</param>
/// <param name="RunProperties">The run properties of this conditional table style.</param>
/// <param name="TableProperties">The table properties of this conditional table style.</param>
/// <param name="TableRowProperties">The table row properties of this conditional table style.</param>
/// <param name="TableCellProperties">The table cell properties of this conditional table style.</param>
public sealed record TableStylePr(
    TableStyleOverrideType Type,
    ParagraphProperties ParagraphProperties,
    RunProperties RunProperties,
    TableProperties TableProperties,
    TableRowProperties TableRowProperties,
    TableCellProperties TableCellProperties)
{
    /// <summary>
    /// Converts the <see cref="TableStylePr"/> to its XML representation.
    /// </summary>
    /// <returns>
    /// The <see cref="TableStylePr"/> as a <see cref="XElement"/>.
    /// </returns>
    public XElement ToXElement() => new XElement(XNames.W.tblStylePr,
        /*
         * Implictly subordinate group
         * Refer to ECMA-376, Part 1, Section 17.7.6.6
         * Only one is allowed: "a string specifying which part of the table the conditional formatting will be applied to... .
         * "If multiple sets of conditional formatting are specified for a given cell, the conditional formatting which covers the largest area of intersection will be applied to that particular cell."
         */
        ToAttributeIfNotNull(XNames.W.type, Type),
        /* 
         * Group ElementsInLocalElementOrder
         * Refer to ECMA-376, Part 1, Section 17.7.6.6
         * "pPr (Associated Paragraph Properties), rPr (Associated Run Properties), tblPr (Associated Table-Level Properties), trPr (Associated Table-Row Properties) and tcPr (Associated Table-Cell Properties)
         * need only appear once, and can appear in any order"
         */
        ParagraphProperties.IsEmpty ? null! : ParagraphProperties.ToXElement(),
        RunProperties.IsEmpty ? null! : RunProperties.ToXElement(),
        TableProperties.IsEmpty ? null! : TableProperties.ToXElement(),
        TableRowProperties.IsEmpty ? null! : TableRowProperties.ToXElement(),
        TableCellProperties.IsEmpty ? null! : TableCellProperties.ToXElement()
    );

    /// <inheritdoc/>
    public override string ToString()
    {
        var builder = new StringBuilder();
        builder.Append(nameof(TableStylePr));
        builder.Append(" { ");
        // Always true here, so the output always ends with a space before the closing brace, for
        // example "TableStylePr { Type = ..., ... }".
        if (PrintMembers(builder))
        {
            builder.Append(' ');
        }
        builder.Append('}');
        return builder.ToString();
    }

    /// <summary>
    /// Private and non-virtual because the record is sealed, so there is no derived type to extend
    /// the member list.
    /// </summary>
    private bool PrintMembers(StringBuilder builder)
    {
        // Nested property containers can recurse deeply while being printed; this throws
        // InsufficientExecutionStackException instead of crashing the process on stack overflow.
        RuntimeHelpers.EnsureSufficientExecutionStack();
        builder.Append($"{nameof(Type)} = ");
        builder.Append(Type.ToString());
        builder.Append($", {nameof(ParagraphProperties)} = ");
        // Each property set is appended through its own ToString, so the result can be long and
        // nested.
        builder.Append(ParagraphProperties);
        builder.Append($", {nameof(RunProperties)} = ");
        builder.Append(RunProperties);
        builder.Append($", {nameof(TableProperties)} = ");
        builder.Append(TableProperties);
        builder.Append($", {nameof(TableRowProperties)} = ");
        builder.Append(TableRowProperties);
        builder.Append($", {nameof(TableCellProperties)} = ");
        builder.Append(TableCellProperties);
        // Signals that members were written so the caller adds the trailing space.
        return true;
    }
}
