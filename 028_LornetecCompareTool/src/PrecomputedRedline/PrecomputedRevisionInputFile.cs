using Lornetec.Dms;
using Lornetec.Dms.InputFile;
using Lornetec.Utilities.NetStandard.Files;

namespace Lornetec.CompareTool.PrecomputedRedline;

/// <summary>
/// An input source that delegates resolution to the local file system.
/// </summary>
/// <param name="Revision">The path to the revision file.</param>
/// <param name="DisplayFileName">Name to use when displaying the document.</param>
public sealed record PrecomputedRevisionInputFile(
    FilePath Revision,
    FileName DisplayFileName
) : IInputFile
{
    #region Properties

    /// <inheritdoc />
    public FileSource Source => FileSource.Local;

    /// <inheritdoc />
    public string ResourcePath => Revision;

    /// <inheritdoc />
    public FileName OriginalFileName => DisplayFileName.WithExtension(FileExtension.Docx);

    #endregion

    /// <inheritdoc />
    public bool Equals(IInputFile other) =>
        other is PrecomputedRevisionInputFile file && Equals(file);
}
