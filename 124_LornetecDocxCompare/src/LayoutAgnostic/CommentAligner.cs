namespace Lornetec.Docx.Compare.LayoutAgnostic;

/// <summary>
/// Aligns the comments from the left (structure) document against the right (content) document
/// by reusing <see cref="ParagraphGroupAligner"/>, the aligner that pairs paragraph units.
/// </summary>
internal static class CommentAligner
{
    /// <summary>
    /// Both lists are comment paragraph units; when both are empty the result is an empty group
    /// list without calling the paragraph aligner.
    /// </summary>
    public static IReadOnlyList<ParagraphGroup> Align(
        IReadOnlyList<ParagraphUnit> structureComments, IReadOnlyList<ParagraphUnit> contentComments)
    {
        if (structureComments.Count == 0 && contentComments.Count == 0)
        {
            return [];
        }

        return ParagraphGroupAligner.Align(structureComments, contentComments);
    }
}
