using Lornetec.Docx.Model.Parsers;
using Lornetec.Docx.Schema;
using Lornetec.Xml;

namespace Lornetec.Docx.Model.Styles.Properties;

/// <summary>
///     Resolved CNFSTYLE property from a style, which
///     specifies the conditional formatting being applied to the paragraph, table, or table
///     element in addition to the formatting applied based on this table's table style
/// </summary>
public sealed record CnfStyle(
    string? Value,
    bool? FirstRow,
    bool? LastRow,
    bool? FirstColumn,
    bool? LastColumn,
    bool? OddVBand,
    bool? EvenVBand,
    bool? OddHBand,
    bool? EvenHBand,
    bool? FirstRowFirstColumn,
    bool? FirstRowLastColumn,
    bool? LastRowFirstColumn,
    bool? LastRowLastColumn) : ReplacementProperty(XNames.W.cnfStyle)
{
    /// <summary>
    ///     Conditional formatting code designated by a
    ///     combination of flags which are enabled
    /// </summary>
    public string? Value { get; init; } = Value;

    /// <summary>
    ///     Flag specifying whether conditional formatting is applied to the first
    ///     row when conditional formatting to be applied based on first
    ///     row/last row
    /// </summary>
    public bool? FirstRow { get; init; } = FirstRow;

    /// <summary>
    ///     Flag specifying whether a paragraph, element or table belongs to the
    ///     last row, where the meaning varies by the element that the attribute is
    ///     applied to
    /// </summary>
    public bool? LastRow { get; init; } = LastRow;

    /// <summary>
    ///     Flag specifying whether a paragraph, cell or table belongs to the
    ///     first column which differs per applicable element
    /// </summary>
    public bool? FirstColumn { get; init; } = FirstColumn;

    /// <summary>
    ///     Flag specifying whether a paragraph, cell table belongs to the last
    ///     column, which varies per applicable element causing conditional
    ///     formatting to be applied
    /// </summary>
    public bool? LastColumn { get; init; } = LastColumn;

    /// <summary>
    ///     Flag specifying whether conditional formatting is applied to bands of
    ///     odd numbered columns, applied on a per paragraph, table, or cell level
    /// </summary>
    public bool? OddVBand { get; init; } = OddVBand;

    /// <summary>
    ///     Flag specifying whether conditional formatting is applied to bands of
    ///     even numbered columns, applied in a per paragraph, cell, or table way
    /// </summary>
    public bool? EvenVBand { get; init; } = EvenVBand;

    /// <summary>
    ///     Flag specifying whether conditional formatting is applied in bands or
    ///     odd numbered rows which varies per element
    /// </summary>
    public bool? OddHBand { get; init; } = OddHBand;

    /// <summary>
    ///     Flag specifying whether or not conditional formatting is applied in
    ///     bands of even numbered rows applied on a per paragraph, cell, or table
    ///     implementation
    /// </summary>
    public bool? EvenHBand { get; init; } = EvenHBand;

    /// <summary>
    ///     Flag specifying whether conditional formatting is applied to the
    ///     intersection between the first row and first column of a table
    /// </summary>
    public bool? FirstRowFirstColumn { get; init; } = FirstRowFirstColumn;

    /// <summary>
    ///     Flag specifying whether conditional formatting is applied to the
    ///     intersection of the first row and last column of a table
    /// </summary>
    public bool? FirstRowLastColumn { get; init; } = FirstRowLastColumn;

    /// <summary>
    ///     Flag specifying whether conditional formatting is applied to the intersection of
    ///     the last row and first column of a table
    /// </summary>
    public bool? LastRowFirstColumn { get; init; } = LastRowFirstColumn;

    /// <summary>
    ///     Flag specifying whether conditional formatting is applied to the
    ///     intersection of the last row and last column of a table
    /// </summary>
    public bool? LastRowLastColumn { get; init; } = LastRowLastColumn;

    /// <summary>
    ///     Method for converting a certain element into
    ///     a proper instance of the resolved CNFSTYLE
    ///     property instance
    /// </summary>
    /// <param name="element">
    ///     Element to be converted into the property
    /// </param>
    /// <returns>
    ///     The resolved CNFSTYLE property instance with the
    ///     corresponding values from a base element
    /// </returns>
    public static CnfStyle From(IReadOnlyXElement element) =>
        new(element.Attribute(XNames.W.val)?.Value,
            element.Attribute(XNames.W.firstRow).StOnOffToBool(),
            element.Attribute(XNames.W.lastRow).StOnOffToBool(),
            element.Attribute(XNames.W.firstColumn).StOnOffToBool(),
            element.Attribute(XNames.W.lastColumn).StOnOffToBool(),
            element.Attribute(XNames.W.oddVBand).StOnOffToBool(),
            element.Attribute(XNames.W.evenVBand).StOnOffToBool(),
            element.Attribute(XNames.W.oddHBand).StOnOffToBool(),
            element.Attribute(XNames.W.evenHBand).StOnOffToBool(),
            element.Attribute(XNames.W.firstRowFirstColumn).StOnOffToBool(),
            element.Attribute(XNames.W.firstRowLastColumn).StOnOffToBool(),
            element.Attribute(XNames.W.lastRowFirstColumn).StOnOffToBool(),
            element.Attribute(XNames.W.lastRowLastColumn).StOnOffToBool());

    /// <inheritdoc/>
    public override XElement? ToXElement() =>
        new(XName,
            Conversions.ToAttributeIfNotNull(XNames.W.val, Value),
            Conversions.ToAttributeIfNotNull(XNames.W.firstRow, FirstRow),
            Conversions.ToAttributeIfNotNull(XNames.W.lastRow, LastRow),
            Conversions.ToAttributeIfNotNull(XNames.W.firstColumn, FirstColumn),
            Conversions.ToAttributeIfNotNull(XNames.W.lastColumn, LastColumn),
            Conversions.ToAttributeIfNotNull(XNames.W.oddVBand, OddVBand),
            Conversions.ToAttributeIfNotNull(XNames.W.evenVBand, EvenVBand),
            Conversions.ToAttributeIfNotNull(XNames.W.oddHBand, OddHBand),
            Conversions.ToAttributeIfNotNull(XNames.W.evenHBand, EvenHBand),
            Conversions.ToAttributeIfNotNull(XNames.W.firstRowFirstColumn, FirstRowFirstColumn),
            Conversions.ToAttributeIfNotNull(XNames.W.firstRowLastColumn, FirstRowLastColumn),
            Conversions.ToAttributeIfNotNull(XNames.W.lastRowFirstColumn, LastRowFirstColumn),
            Conversions.ToAttributeIfNotNull(XNames.W.lastRowLastColumn, LastRowLastColumn));
}
