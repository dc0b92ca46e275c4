using Lornetec.Utilities.NetStandard.Files;

namespace Lornetec.Docx.ChangeList.DeparturesTable.Models;

/// <summary>
/// Represents a column in the departures table (defined by the header of the first documents).
/// </summary>
/// <param name="Header">The FileName object representing the header of the column.</param>
/// <param name="Index">The index of the column.</param>
public sealed record DepartureColumn(int Index, FileName Header);
