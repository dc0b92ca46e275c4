namespace Lornetec.CompareTool.ComparisonInputValidation;

/// <summary>
/// Tells whether validation findings can be relied on; with Partial, errors and warnings are only
/// indicative.
/// </summary>
public enum ValidationCompleteness
{
    /// <summary>
    /// All validation checks ran to completion and produced accurate results.
    /// </summary>
    Complete,
    
    /// <summary>
    /// Some checks were skipped, deferred, or produced intentionally incomplete results
    /// (e.g. stream-only inputs without a local file path). The user should not treat
    /// errors or warnings as definitive findings in this case.
    /// </summary>
    Partial
}
