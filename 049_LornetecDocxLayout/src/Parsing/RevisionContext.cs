using Lornetec.Docx.Layout.Model;

namespace Lornetec.Docx.Layout.Parsing;

/// <summary>
/// The effective tracked-revision state the block/inline translators walk under:
/// whether the content is inserted, deleted or moved, its attribution and its
/// revision color (see <see cref="RevisionDecorator.EnterRevision"/>).
/// </summary>
internal readonly record struct RevisionContext(
    bool Inserted,
    bool Deleted,
    string? Author,
    DateTimeOffset? Date,
    ColorRgb Color)
{
    /// <summary>
    /// Within a move revision: the run is the SOURCE side (<c>moveFrom</c>, a
    /// <c>moveFromRun</c> or a paragraph-level <c>moveFrom</c> wrapper).
    /// </summary>
    internal bool MovedFrom { get; init; }

    /// <summary>
    /// Within a move revision: the run is the DESTINATION side (<c>moveTo</c>, a
    /// <c>moveToRun</c> or a paragraph-level <c>moveTo</c> wrapper). Both side
    /// flags persist for the whole of their wrapper, so a run can carry both
    /// <see cref="Deleted"/> and <see cref="MovedTo"/>; its <see cref="Kind"/> is
    /// then Delete.
    /// </summary>
    internal bool MovedTo { get; init; }

    /// <summary>
    /// Move source wins: a run in a <c>moveFrom</c> is a move source EVEN WHEN it is
    /// also marked inserted or deleted. Otherwise a deleted run is a deletion, a
    /// destination-move run a move destination, and an inserted run an insertion.
    /// </summary>
    internal RevisionKind Kind =>
        MovedFrom ? RevisionKind.MoveFrom :
        Deleted ? RevisionKind.Delete :
        MovedTo ? RevisionKind.MoveTo :
        Inserted ? RevisionKind.Insert : RevisionKind.None;
}
