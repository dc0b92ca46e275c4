namespace Lornetec.CompareTool.ComparisonProgress;

/// <summary>
/// Coarse preparation phases shown to the user, in the order they run: load, validate, convert.
/// </summary>
public enum PreparationDisplayPhase
{
    /// <summary>
    /// Load input files (via DMS or local fetcher).
    /// </summary>
    Load,

    /// <summary>
    /// Contents validation.
    /// </summary>
    Validate,

    /// <summary>
    /// Backend document preparation and conversions.
    /// </summary>
    Convert
}
