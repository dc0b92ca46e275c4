namespace Lornetec.CompareRunner;

/// <summary>
/// How Word comments are compared and displayed in the output.
/// </summary>
public enum RedlineCommentOption
{
    /// <summary>
    /// Compare the comments.
    /// </summary>
    CompareComments = 0,

    /// <summary>
    /// Show the comments of both the original and the modified document.
    /// </summary>
    ShowOriginalAndModified = 1,

    /// <summary>
    /// newly added comments will not be inserted in the result
    /// </summary>
    ShowOriginal = 2,

    /// <summary>
    /// Show the comments of the modified document.
    /// </summary>
    ShowModified = 3,

    /// <summary>
    /// Show no comments.
    /// </summary>
    HideAll = 4
}
