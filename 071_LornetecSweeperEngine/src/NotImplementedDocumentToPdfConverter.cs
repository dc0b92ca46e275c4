namespace Lornetec.Sweeper.Engine;

using System.IO;
using Lornetec.Utilities.NetStandard.Files;

/// <summary>
/// A <see cref="IDocumentToPdfConverter"/> that reports no supported formats.
/// </summary>
internal class NotImplementedDocumentToPdfConverter : IDocumentToPdfConverter
{
    /// <summary>
    /// Always false, so every non-PDF, non-zip input becomes an attachment placeholder.
    /// </summary>
    public bool IsSupported(FileExtension ext)
    {
        return false;
    }

    /// <summary>
    /// Never succeeds; callers are expected to check IsSupported first.
    /// </summary>
    public Stream Convert(FileExtension ext, Stream source, string password = null)
    {
        throw new System.NotSupportedException("PDF conversion is not available");
    }
}
