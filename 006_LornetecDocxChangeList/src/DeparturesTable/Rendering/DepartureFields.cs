/*
 * Defines the fixed list of departures-table fields and indexes them by token. Each factory sets
 * TokenId to the enum member's name, so lookups must use those names, ignoring case. ById covers
 * every field. DataById drops header-only ones, and DataField and IsColumnAxisToken both answer
 * through it. Headers are lambdas, so the resource text is read each time a header is requested.
 */
using System.Collections.Frozen;
using Lornetec.Culture;

namespace Lornetec.Docx.ChangeList.DeparturesTable.Rendering;

internal static class DepartureFields
{
    /// <summary>
    /// Only Scalar fields carry a text function; Rich and header-only fields leave it null. A Page
    /// value of 0 or below renders as an empty cell.
    /// </summary>
    public static readonly IReadOnlyList<DepartureField> All =
    [
        Scalar(
            DepartureFieldId.Page,
            () => Export.DeparturesTable_Header_Page,
            summary => summary.Page > 0 ? Lornetec.Utilities.NetStandard.Extensions.SerializationExtensions.IntToStr(summary.Page) : string.Empty,
            DepartureAxis.Column),
        Scalar(
            DepartureFieldId.DepartureId,
            () => Export.DeparturesTable_Header_DepartureId,
            summary => Lornetec.Utilities.NetStandard.Extensions.SerializationExtensions.IntToStr(summary.Number),
            DepartureAxis.Row),
        Rich(
            DepartureFieldId.Reference,
            () => Export.DeparturesTable_Header_Reference,
            DepartureAxis.Row),
        BlockRich(
            DepartureFieldId.Departure,
            () => Export.DeparturesTable_Header_Departure,
            DepartureAxis.Column),
        BlockRich(
            DepartureFieldId.ReviewNotes,
            () => Export.DeparturesTable_Header_ReviewNotes,
            DepartureAxis.Row),
        HeaderOnly(
            DepartureFieldId.CommercialImpact,
            () => Export.DeparturesTable_Header_CommercialImpact)
    ];

    /// <summary>
    /// Two tokens that differ only in case would make ToDictionary throw during type
    /// initialization.
    /// </summary>
    public static readonly IReadOnlyDictionary<string, DepartureField> ById =
        All.ToDictionary(field => field.TokenId, StringComparer.OrdinalIgnoreCase);

    public static readonly IReadOnlyDictionary<string, DepartureField> DataById =
        All.Where(field => field.IsDataField)
           .ToDictionary(field => field.TokenId, StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Returns null for unknown and header-only tokens; for example, "CommercialImpact" gives null.
    /// </summary>
    public static DepartureField? DataField(string tokenId) =>
        DataById.TryGetValue(tokenId, out var field) ? field : null;

    /// <summary>
    /// Returns false for unknown tokens as well as for row-axis fields; only Page and Departure are
    /// column-axis here.
    /// </summary>
    public static bool IsColumnAxisToken(string tokenId)
    {
        var field = DataField(tokenId);
        return field is not null && field.Axis == DepartureAxis.Column;
    }

    /// <summary>
    /// Each factory uses the row axis when no axis is passed.
    /// </summary>
    private static DepartureField Scalar(
        DepartureFieldId id,
        Func<string> header,
        Func<DepartureSummary, string> scalar,
        DepartureAxis axis = DepartureAxis.Row) =>
        new(id, id.ToString(), header, DepartureFieldKind.Scalar, DepartureLayout.Inline, axis, scalar);

    private static DepartureField Rich(
        DepartureFieldId id,
        Func<string> header,
        DepartureAxis axis = DepartureAxis.Row) =>
        new(id, id.ToString(), header, DepartureFieldKind.Rich, DepartureLayout.Inline, axis, null);

    private static DepartureField BlockRich(
        DepartureFieldId id,
        Func<string> header,
        DepartureAxis axis = DepartureAxis.Row) =>
        new(id, id.ToString(), header, DepartureFieldKind.Rich, DepartureLayout.Block, axis, null);

    private static DepartureField HeaderOnly(
        DepartureFieldId id,
        Func<string> header) =>
        new(id, id.ToString(), header, DepartureFieldKind.HeaderOnly, DepartureLayout.Inline, DepartureAxis.Row, null);
}
