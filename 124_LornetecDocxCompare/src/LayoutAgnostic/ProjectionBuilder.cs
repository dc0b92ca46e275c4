namespace Lornetec.Docx.Compare.LayoutAgnostic;

/// <summary>
/// The ordered actions of a projection.
/// </summary>
internal sealed record ProjectionPlan(IReadOnlyList<ProjectionAction> Actions);

/// <summary>
/// A paragraph group whose changes are rendered in place.
/// </summary>
internal sealed record ReplaceInPlaceAction(ParagraphGroup Group) : ProjectionAction;


/// <summary>
/// A paragraph group emitted as a tracked structure.
/// </summary>
internal sealed record StrikeStructureAction(ParagraphGroup Group) : ProjectionAction;

/// <summary>
/// A step that emits nothing.
/// </summary>
internal sealed record SkipAction() : ProjectionAction;

/// <summary>
/// An inserted body table, emitted as one stream entry.
/// </summary>
///
/// <param name="Run">
/// The entry's paragraph units, in body order.
/// </param>
internal sealed record InsertNewTableAction(IReadOnlyList<ParagraphUnit> Run) : ProjectionAction;

/// <summary>
/// New-side units inserted into an enclosing structure table.
/// </summary>
///
/// <param name="StructureTableKey">
/// The key of the enclosing structure table.
/// </param>
///
/// <param name="Right">
/// The run of new-side units.
/// </param>
internal sealed record InsertIntoStructureTableAction(
    string StructureTableKey,
    IReadOnlyList<ParagraphUnit> Right
) : ProjectionAction;

/// <summary>
/// A tracked insertion action at body level.
/// </summary>
///
/// <param name="Group">
/// The paragraph group to insert.
/// </param>
internal sealed record InsertBodyAction(ParagraphGroup Group) : ProjectionAction;
