using Lornetec.Docx.ChangeList.DeparturesTable.Models;

namespace Lornetec.Docx.ChangeList.DeparturesTable.Alignment;

public static class OneToManyDeparturesAligner
{
    /// <summary>
    /// Aligns per-file departures into rows of per-file cells.
    /// <paramref name="departuresByFile"/> is the departures in document order, one list per file; index 0 is the base document.
    /// Files without a cell in an insertion row are marked absent.
    /// </summary>
    public static IReadOnlyList<AlignedDepartureEntryRow> Align(IEnumerable<List<DepartureEntry>> departuresByFile)
    {
        var groupsByFile = departuresByFile.Select(DepartureGroupFactory.Build).ToList();
        // The file count is taken from the groups list itself, so every file gets a column,
        // including one with no departures.
        return DepartureGroupAligner.Align(groupsByFile, groupsByFile.Count);
    }
}
