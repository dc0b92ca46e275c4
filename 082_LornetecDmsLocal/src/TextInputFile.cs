using Lornetec.Dms.InputFile;
using Lornetec.Utilities.NetStandard.Files;

namespace Lornetec.Dms.Local;

/// <summary>
/// An <see cref="IInputFile"/> implementation for plaintext.
/// </summary>
/// <param name="Content">
/// The string of plaintext to comapre.
/// </param>
/// <param name="FilePath">
/// The file path for the file.
/// </param>
public record TextInputFile(string Content, string FilePath) : IInputFile
{
    /// <inheritdoc />
    public FileSource Source => FileSource.Text;

    /// <inheritdoc />
    public FileName DisplayFileName => FileName.Create("TextInput", FileExtension.Txt);

    /// <inheritdoc />
    public FileName OriginalFileName => DisplayFileName;

    /// <inheritdoc />
    public string ResourcePath => $"text:{Content}";

    /// <inheritdoc />
    public bool Equals(IInputFile? other) => other != null && ResourcePath == other.ResourcePath;
}
