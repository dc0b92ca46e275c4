/*
 * Lists the result formats a comparison can produce, each with a fixed numeric value.
 */
namespace Lornetec.CompareRunner;

public enum ComparisonOutput
{
    Lornetec = 0,
    Redline = 1,
    RedlineDocx = 2,
    TrackChangesWord = 3,
    ChangedPages = 4,
    RedlineExcel = 5,
    NativeOffice = 6,
    RedlinePowerpoint = 7,
    DeparturesTable = 8,
    TextOnly = 9,
}
