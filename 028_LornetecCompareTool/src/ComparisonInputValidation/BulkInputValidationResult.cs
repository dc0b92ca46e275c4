#nullable enable


namespace Lornetec.CompareTool.ComparisonInputValidation;

/// <summary>
/// Base of the bulk outcomes: empty, valid, or invalid with row indices.
/// </summary>
public abstract partial record BulkInputValidationResult;
