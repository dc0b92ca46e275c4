namespace Lornetec.Sweeper.Engine;

/// <summary>
/// Helper methods for <see cref="MetadataKind"/>.
/// </summary>
public static class MetadataKindExtensions
{
    /// <summary>
    /// Returns true if the metadata kind represents tracked-changes. (Insertion list, deletion list, etc) 
    /// </summary>
    /// <param name="kind">The metadata kind.</param>
    public static bool IsTrackedChanges(this MetadataKind kind)
    {
        return kind == MetadataKind.TrackedChanges ||
            kind == MetadataKind.TrackedChangesAuthor ||
            kind == MetadataKind.TrackedChangesDate;
    }

    /// <summary>
    /// Returns true if the metadata kind represents comments.
    /// </summary>
    /// <param name="kind">The metadata kind.</param>
    public static bool IsComments(this MetadataKind kind)
    {
        // Only the three Office comment kinds count; any other kind falls through to false.
        switch (kind)
        {
            case MetadataKind.Comments:
            case MetadataKind.CommentsAuthor:
            case MetadataKind.CommentsDate:
                return true;
        }
        return false;
    }
}
