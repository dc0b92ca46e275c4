using Lornetec.Utilities.NetStandard.Files;

namespace Lornetec.Dms.InputFile;

/// <summary>
/// File-type helpers for input files.
/// </summary>
public static class InputFileExtensions
{
    /// <summary>
    /// The extension of the file's original name, which decides how the file is compared.
    /// </summary>
    public static FileExtension GetExtension(this IInputFile inputFile) => inputFile.OriginalFileName.Extension;
}
