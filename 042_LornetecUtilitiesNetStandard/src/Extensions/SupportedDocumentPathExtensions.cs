namespace Lornetec.Utilities.NetStandard.Extensions;

public static class SupportedDocumentPathExtensions
{
    /// <summary>
    /// Whether the path's extension is one of <see cref="FileExtensions.SupportedDocumentExtensions"/> (as written
    /// there, lower case); the file need not exist.
    /// </summary>
    public static bool IsSupportedDocument(this string path)
    {
        return FileExtensions.SupportedDocumentExtensions.Contains(path.GetExtension());
    }
}
