namespace Lornetec.Docx.ChangeList.DeparturesTable.Extraction;

/// <summary>
/// Represents a section in a Clause summary table.
/// </summary>
/// <param name="Id">
/// Section identifier.
/// </param>
/// <param name="IsMainSection">
/// Indicates whether this is a main, top-level section.
/// </param>
/// <param name="ParentId">
/// Identifier of the parent section (the section where this
/// subsection is contained).
/// </param>
internal record ClauseSectionInfo(
	int Id,
	int? ParentId,
	bool IsMainSection
);
