/*
 * Immutable records describing one changes-report row: where the change sits, its operation and
 * content type, its status with display details, notes, affected token ids and move name.
 */
using System.Collections.Generic;

namespace Lornetec.Docx.ChangeList.DeparturesTable
{
    internal record ChangesReportItem(
        string Identifier,
        string Location,
        string OperationType,
        string ContentType,
        string StatusId,
        StatusDetails StatusDetails, // Object containing the status label and color
        string Notes,
        List<string> TokenIds,
        string MoveName
    );

    internal record StatusDetails(
        string Label,
        string Color
    );
}
