#nullable enable
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text;
using Lornetec.Docx.Model.Parsers;
using Lornetec.Docx.Model.Styles.Properties;
using Lornetec.Docx.Model.Styles.PropertyContainers;
using Lornetec.Docx.Schema;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xml;
using static Lornetec.Docx.Model.Parsers.Conversions;

namespace Lornetec.Docx.Model.Styles;

/// <summary>
/// Represents a style definition within a style definitions part.
/// </summary>
public sealed record StyleDefinition : StylePropertyContainer
{
    /// <summary>
    /// Keeps the style's properties in the style element's ordering; the id, type and the
    /// per-kind styles are set through the init properties.
    /// </summary>
    public StyleDefinition(IEnumerable<StyleProperty> properties)
        : base(_elementOrdering, properties)
    {
    }

    /// <summary>
    /// The ID of this style.
    /// </summary>
    public required string StyleId { get; init; }

    /// <summary>
    /// The type of this style.
    /// </summary>
    public required StyleDefinitionType Type { get; init; }

    /// <summary>
    /// True if this style is the default style for its type, false otherwise.
    /// </summary>
    public required bool IsDefault { get; init; }

    /// <summary>
    /// True if this style is a custom style, false otherwise.
    /// </summary>
    public required bool IsCustom { get; init; }

    /// <summary>
    /// The run properties that are considered part of the style.
    /// </summary>
    public Style<RunProperties>? RunStyle { get; init; }

    /// <summary>
    /// The paragraph properties that are considered part of the style.
    /// </summary>
    public Style<ParagraphProperties>? ParagraphStyle { get; init; }

    /// <summary>
    /// The table properties that are considered part of the style.
    /// </summary>
    public Style<TableProperties>? TableStyle { get; init; }

    /// <summary>
    /// The table row properties that are considered part of the style.
    /// </summary>
    public Style<TableRowProperties>? TableRowStyle { get; init; }

    /// <summary>
    /// The table cell properties that are considered part of the style.
    /// </summary>
    public Style<TableCellProperties>? TableCellStyle { get; init; }

    /// <summary>
    /// The table styles that are specified through the use of conditional table style override by the style.
    /// </summary>
    public IReadOnlyList<TableStylePr> TableStylePrs { get; init; }

    /// <summary>
    /// Always false; a style definition is never considered empty.
    /// </summary>
    public override bool IsEmpty => false;

    /// <summary>
    /// Converts the offline style definition to its XML representation.
    /// </summary>
    /// <returns>The XML representation as a style element. <see cref="Styles.Style"/></returns>
    public override XElement ToXElement()
    {
        // We save the style changes element guid on the way up so when converting the run and paragraph to XML
        // we can query if the change has already been saved.
        var styleChangesXmlGuid = Guid.NewGuid();

        // The child order below follows the schema sequence for a style element: the inherited
        // container's own elements first, then pPr, rPr, tblPr, trPr, tcPr, then every conditional
        // override. Reordering these arguments changes the element order in the written file. Null
        // entries are skipped by XElement, so an omitted flag or an empty property set leaves no
        // trace.
        return new XElement(XNames.W.style,
            new XAttribute(XNames.W.type, Type.ToString().ToLowerInvariantQuiet()),
            IsDefault ? new XAttribute(XNames.W.@default, "1") : null!,
            IsCustom ? new XAttribute(XNames.W.customStyle, "1") : null!,
            new XAttribute(XNames.W.styleId, StyleId),
            this.Select(e => e.ToXElement()).ToArray<object>(),
            ParagraphStyle is null || ParagraphStyle.IsEmpty ? null : ParagraphStyle.ToXElement(styleChangesXmlGuid),
            RunStyle is null || RunStyle.IsEmpty ? null : RunStyle.ToXElement(styleChangesXmlGuid),
            TableStyle is null || TableStyle.IsEmpty ? null : TableStyle.ToXElement(),
            TableRowStyle is null || TableRowStyle.IsEmpty ? null : TableRowStyle.ToXElement(),
            TableCellStyle is null || TableCellStyle.IsEmpty ? null : TableCellStyle.ToXElement(),
            (TableStylePrs ?? Array.Empty<TableStylePr>()).Select(t => t.ToXElement()).ToArray<object>()
        );
    }

    /// <inheritdoc />
    public override string ToString()
    {
        // Mirrors the layout of a compiler-generated record ToString, with the type name, braces
        // and member list, but goes through the overridden PrintMembers.
        var builder = new StringBuilder();
        builder.Append(nameof(StyleDefinition));
        builder.Append(" { ");
        if (PrintMembers(builder))
        {
            builder.Append(' ');
        }
        builder.Append('}');
        return builder.ToString();
    }

    /// <inheritdoc />
    protected override bool PrintMembers(StringBuilder builder)
    {
        // A true result means the base wrote at least one member, so a separator is needed before
        // this record's own members; without it the first name would run into the base output.
        if (base.PrintMembers(builder))
        {
            builder.Append(", ");
        }

        builder.Append($"{nameof(StyleId)} = ");
        builder.Append(StyleId);
        builder.Append($", {nameof(Type)} = ");
        builder.Append(Type.ToString());
        builder.Append($", {nameof(IsDefault)} = ");
        builder.Append(IsDefault.ToString());
        builder.Append($", {nameof(IsCustom)} = ");
        builder.Append(IsCustom.ToString());
        builder.Append($", {nameof(RunStyle)} = ");
        // Appending a null style writes nothing after the equals sign, so an absent style shows as
        // an empty value rather than failing.
        builder.Append(RunStyle);
        builder.Append($", {nameof(ParagraphStyle)} = ");
        builder.Append(ParagraphStyle);
        builder.Append($", {nameof(TableStyle)} = ");
        builder.Append(TableStyle);
        builder.Append($", {nameof(TableRowStyle)} = ");
        builder.Append(TableRowStyle);
        builder.Append($", {nameof(TableCellStyle)} = ");
        builder.Append(TableCellStyle);
        builder.Append($", {nameof(TableStylePrs)} = ");
        // The list is appended through its own ToString, so the entries themselves are not listed
        // in the text.
        builder.Append(TableStylePrs);

        // Always true, because the members above are written unconditionally; ToString relies on
        // this to add the space before the closing brace.
        return true;
    }

    /// <summary>
    /// Fixes the order of the style's own child elements, name first and rsid last, which the
    /// inherited enumeration relies on when writing them out. A type missing from this list has no
    /// defined position, so any new child element type needs an entry here in its schema place.
    /// </summary>
    static readonly Ordering _elementOrdering = new()
    {
        typeof(Name),
        typeof(Aliases),
        typeof(BasedOn),
        typeof(Next),
        typeof(Link),
        typeof(AutoRedefine),
        typeof(Hidden),
        typeof(UiPriority),
        typeof(SemiHidden),
        typeof(UnhideWhenUsed),
        typeof(QFormat),
        typeof(Locked),
        typeof(Personal),
        typeof(PersonalCompose),
        typeof(PersonalReply),
        typeof(Rsid)
    };
}
