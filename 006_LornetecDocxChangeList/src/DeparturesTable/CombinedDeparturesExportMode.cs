namespace Lornetec.Docx.ChangeList.DeparturesTable;

/// <summary>Sub-mode for the combined-casetable selectors.</summary>
public enum CombinedDeparturesExportMode
{
    /// <summary>
    /// OneToMany is 0, so an unset value means OneToMany.
    /// </summary>
    OneToMany = 0,
    Timeline  = 1,
}
