/*
 * Describes one table field: its token, deferred header text, kind, layout, axis and optional text
 * getter.
 */
using Lornetec.Culture;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.Docx.ChangeList.DeparturesTable.Rendering;

internal sealed record DepartureField(
    DepartureFieldId Id,
    string TokenId,
    Func<string> Header,
    DepartureFieldKind Kind,
    DepartureLayout Layout,
    DepartureAxis Axis,
    Func<DepartureSummary, string>? Scalar)
{
    /// <summary>
    /// Every kind except header-only counts as a data field.
    /// </summary>
    public bool IsDataField => Kind != DepartureFieldKind.HeaderOnly;
}
