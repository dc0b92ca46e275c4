namespace Lornetec.Sweeper.Engine.Reports;

using Lornetec.Utilities.NetStandard.Files;

/// <summary>
/// Path node element containing a file path.
/// </summary>
///
/// <param name="Id">ID to store in the path element.</param>
public sealed record ResourceId(string Id)
{
    /// <summary>
    /// Creates a new <see cref="ResourceId"/> from the give file path.
    /// </summary>
    ///
    /// <param name="path">File path to use to create the element.</param>
    ///
    /// <returns><see cref="ResourceId"/> created from the given file path.</returns>
    public static ResourceId From(FilePath path) => new ResourceId(path.AsPosix());
}
