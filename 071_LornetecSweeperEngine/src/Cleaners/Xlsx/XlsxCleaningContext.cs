namespace Lornetec.Sweeper.Engine.Cleaners.Xlsx;

/// <summary>
/// Holds XLSX cleaning state shared across steps.
/// </summary>
internal sealed class XlsxCleaningContext
{
    /// <summary>
    /// Mutable flag that steps share while cleaning one workbook.
    /// </summary>
    public bool CalcChainDirty { get; set; }
}
