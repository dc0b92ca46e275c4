namespace Lornetec.Utilities.NetStandard.Files
{
    /// <summary>
    /// An exported file: the file on disk and the user-facing name it is exported under, which may
    /// differ from the name or extension of <see cref="Source"/>.
    /// </summary>
    public record ExportTarget(FilePath Source, FileName ExportName);
}
