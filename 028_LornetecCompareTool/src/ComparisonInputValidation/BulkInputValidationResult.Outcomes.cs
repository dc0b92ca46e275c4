namespace Lornetec.CompareTool.ComparisonInputValidation;

/// <summary>
/// Bulk-specific input validation delta.
/// </summary>
public partial record BulkInputValidationResult;

/// <summary>
/// The file list is valid. All good!
/// </summary>
public sealed record BulkInputValid : BulkInputValidationResult;

/// <summary>
/// The file list is empty. Add some files!
/// </summary>
public sealed record BulkInputEmpty : BulkInputValidationResult;

/// <summary>
/// The file list has compatibility issues that should be shown to the user.
/// </summary>
public record BulkCompareInvalid : BulkInputValidationResult
{
    /// <summary>
    /// The 1-based indices of invalid items in the file list. Should be listed to the user.
    /// </summary>
    public required IReadOnlyList<int> InvalidIndices { get; init; }
}

/// <summary>
/// The file list contains groups with more or less than two files.
/// </summary>
public sealed record BulkMultiplePairsInvalid : BulkCompareInvalid
{
    /// <summary>
    /// Indices of the problematic groups in the file list. There never should be
    /// more than one of these. Should either be omitted from the list or only
    /// shown to the user in an "unanswerable question" kind of way.
    /// </summary>
    public required IReadOnlyList<int> IncompleteIndices { get; init; }
}
