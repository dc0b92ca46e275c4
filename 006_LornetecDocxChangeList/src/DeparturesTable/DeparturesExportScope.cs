namespace Lornetec.Docx.ChangeList.DeparturesTable;

/// <summary>What set of tokens drives the departures export.</summary>
public enum DeparturesExportScope
{
    /// <summary>
    /// Changes is 0 and is the default scope when none is set.
    /// </summary>
    Changes         = 0,
    FilteredChanges = 1,
    All             = 2,
}
