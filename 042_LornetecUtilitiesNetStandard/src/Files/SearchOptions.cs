namespace Lornetec.Utilities.NetStandard.Files
{
    /// <summary>Whether a directory search includes sub-directories.</summary>
    public enum SearchOptions
    {
        TopDirectoryOnly,
        AllDirectories,
    }
}
