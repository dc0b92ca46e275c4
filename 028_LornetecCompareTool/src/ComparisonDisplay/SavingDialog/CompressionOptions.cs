namespace Lornetec.CompareTool.ComparisonDisplay.SavingDialog;

/// <summary>
/// How a multi-file export is delivered: loose files, one archive, or both. Checked with HasFlag,
/// so <see cref="FolderAndArchive"/> means both; the export dialog names the archive option
/// "Archive".
/// </summary>
[Flags]
public enum CompressionOptions
{
    Files = 1,
    Zip = 2,
    Archive = Zip,
    FolderAndArchive = Files | Zip
}
