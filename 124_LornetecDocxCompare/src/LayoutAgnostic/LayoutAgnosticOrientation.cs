/*
 * Given which side supplies the structure, derives the content side and both revision kinds: a
 * right-side structure is an insertion with deleted content, and any other side is the reverse.
 */
namespace Lornetec.Docx.Compare.LayoutAgnostic;

using Lornetec.Utilities.NetStandard;

internal sealed record LayoutAgnosticOrientation(Side StructureSide)
{
    public Side ContentSide => StructureSide.OtherSide();

    public bool StructureIsModified => StructureSide == Side.Right;

    public RevisionKind StructureKind => StructureIsModified ? RevisionKind.Insertion : RevisionKind.Deletion;

    public RevisionKind ContentKind => StructureIsModified ? RevisionKind.Deletion : RevisionKind.Insertion;
}
