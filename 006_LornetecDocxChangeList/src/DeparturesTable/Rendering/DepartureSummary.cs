/*
 * Holds a departure's number and page for the scalar field text.
 */
using Lornetec.Culture;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.Docx.ChangeList.DeparturesTable.Rendering;

internal readonly record struct DepartureSummary(int Number, int Page);
