#nullable enable

using System;
using System.Collections.Generic;
using System.Linq;
using Lornetec.CompareRunner;
using Lornetec.CompareTool.CompareSelector.MultiplePairsUi;
using Lornetec.Utilities.NetStandard.Files;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.CompareTool.ComparisonInputValidation;

/// <summary>
/// Picks a bulk mode, then checks each row with the single-pair validator.
/// </summary>
public static class BulkCompareInputValidator
{
    /// <summary>
    /// Validates all fields across all pairs according to the current
    /// comparison output.
    /// </summary>
    /// <param name="fileExtensions">
    /// A collection of all pairs' file extensions by side. For a pair to
    /// be considered, at least one of its sides is expected to not be null
    /// before this call.
    /// </param>
    /// <param name="selectedMode">
    /// An optional bulk compare mode to use for validation. If null, the mode is
    /// inferred from the consistency of file extensions across pairs.
    /// This is mainly used to ensure consistent state when modifying fields during
    /// cross-pair synchronization, as the inferred mode may change during such
    /// modifications.
    /// </param>
    public static BulkInputValidationResult ValidateUserSelection(
        IEnumerable<(FileExtension? Left, FileExtension? Right)> fileExtensions,
        ComparisonOutput comparisonOutput,
        BulkCompareMode? selectedMode = null)
    {
        // Indices are taken before filtering so reported indices point at the caller's original
        // rows, not at positions in the filtered list.
        var filledPairs = fileExtensions.Select(
            (p, index) => new IndexedFilePair(index, p.Left, p.Right)
        ).Where(
            p => p.Left is not null || p.Right is not null
        ).ToList();

        // No filled row at all is reported as empty, not as invalid.
        if (filledPairs.Any() is false)
        {
            return new BulkInputEmpty();
        }

        // An explicit mode wins over inference, so results stay stable while synchronized edits
        // briefly make the extensions look like another mode.
        var mode = selectedMode
                   ?? filledPairs.Select(p => (p.Left is not null, p.Right is not null))
                       .ToBulkCompareMode();

        return mode switch
        {
            BulkCompareMode.MultiplePairs => ValidateMultiplePairs(filledPairs, comparisonOutput),
            BulkCompareMode.MultipleOlder => ValidateMultipleOlder(filledPairs, comparisonOutput),
            BulkCompareMode.MultipleNewer => ValidateMultipleNewer(filledPairs, comparisonOutput),
            _ => throw new NotImplementedException()
        };
    }

    private record IndexedFilePair(int Index, FileExtension? Left, FileExtension? Right);

    /// <summary>
    /// Returns the original row index together with the single-pair result.
    /// </summary>
    private static (int Index, InputValidationResult Result) Validate(IndexedFilePair pair,
        ComparisonOutput comparisonOutput)
    {
        // Both sides are required, so a pair with one side empty comes back as Partial rather than
        // Complete.
        var result = ComparisonInputValidator.ValidateUserSelection(
            pair.Left,
            pair.Right,
            comparisonOutput,
            bulkCompare: true);

        return (pair.Index, result);
    }

    private static BulkInputValidationResult ValidateMultiplePairs(
        List<IndexedFilePair> pairs, ComparisonOutput comparisonOutput)
    {
        var results = pairs.Select(p => Validate(p, comparisonOutput)).ToList();
        if (results.All(r => r.Result is InputValidationSuccess
            {
                Completeness: ValidationCompleteness.Complete
            }))
        {
            return new BulkInputValid();
        }

        // Partial pairs count as incomplete but not invalid. A row appears in at most one of the
        // two index lists.
        var incompleteIndices = results.Where(r =>
                r.Result is InputValidationSuccess
                {
                    Completeness: ValidationCompleteness.Partial
                })
            .Select(r => r.Index)
            .ToList();
        var invalidIndices = results.Where(r => r.Result is InputValidationFailure)
            .Select(r => r.Index)
            .ToList();

        return new BulkMultiplePairsInvalid()
        {
            IncompleteIndices = incompleteIndices,
            InvalidIndices = invalidIndices
        };
    }

    private static BulkInputValidationResult ValidateMultipleOlder(
        List<IndexedFilePair> pairs, ComparisonOutput comparisonOutput)
    {
        // Single throws when zero or more than one Right side is filled, so this mode assumes the
        // caller or the mode inference has already guaranteed exactly one newer file.
        var newerSide = pairs.Select(p => p.Right)
            .WhereHasValue()
            .Single(); // Exactly one Right side is selected in this mode.

        // Only rows with an older file are checked. The row holding the shared newer file is
        // skipped when its Left is empty, and its Right is copied into every checked row.
        var results = pairs
            .Where(p => p.Left is not null)
            .Select(p => Validate(p with { Right = newerSide }, comparisonOutput))
            .ToList();
        if (results.All(r => r.Result is InputValidationSuccess
                {
                    Completeness: ValidationCompleteness.Complete
                }))
        {
            return new BulkInputValid();
        }

        // Partial results are not reported separately here, so a non-valid result may carry an
        // empty index list.
        var invalidIndices = results.Where(r => r.Result is InputValidationFailure)
            .Select(r => r.Index)
            .ToList();
        
        return new BulkCompareInvalid()
        {
            InvalidIndices = invalidIndices,
        };
    }

    private static BulkInputValidationResult ValidateMultipleNewer(
        List<IndexedFilePair> pairs, ComparisonOutput comparisonOutput)
    {
        // Single throws unless exactly one Left side is filled, mirroring the older-many mode.
        var olderSide = pairs.Select(p => p.Left)
            .WhereHasValue()
            .Single(); // Exactly one Left side is selected in this mode.

        // Each filled Right is paired with the one shared older file, so every row is judged as a
        // complete pair.
        var results = pairs
            .Where(p => p.Right is not null)
            .Select(p => Validate(p with { Left = olderSide }, comparisonOutput))
            .ToList();
        if (results.All(r => r.Result is InputValidationSuccess
            {
                Completeness: ValidationCompleteness.Complete
            }))
        {
            return new BulkInputValid();
        }

        var invalidIndices = results.Where(r => r.Result is InputValidationFailure)
            .Select(r => r.Index)
            .ToList();

        return new BulkCompareInvalid()
        {
            InvalidIndices = invalidIndices
        };
    }
}
