/*
 * Lists comparison output formats; their integer values follow declaration order, starting from
 * zero.
 */
namespace Lornetec.CompareTool.Configuration;

public enum ComparisonOutputDto
{
    Lornetec,
    Redline,
    RedlineDocx,
    TrackChangesWord,
    ChangedPages,
    RedlineExcel,
    NativeOffice,
    RedlinePowerpoint,
    DeparturesTable,
    TextOnly
}
