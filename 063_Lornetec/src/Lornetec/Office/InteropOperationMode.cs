namespace Lornetec.Office;

/// <summary>
///     Configures how interop operations are ran on the StaTaskScheduler.
/// </summary>
public enum InteropOperationMode
{
    /// <summary>
    ///     Specifies that interop operations are ran in parallel with operations that are not on the interop scheduler.
    /// </summary>
    /// <remarks>
    ///     Use this when you are interopping with a Microsoft Office application that hosts on a single instance (i.e.
    ///     Microsoft Excel).
    /// </remarks>
    Parallel,

    /// <summary>
    ///     Specifies that interop operations only run one at a time.
    /// </summary>
    /// <remarks>
    ///     Use this when you are interopping with a Microsoft Office application that hosts multiple instances (i.e.
    ///     Microsoft Word).
    /// </remarks>
    Sequential
}
