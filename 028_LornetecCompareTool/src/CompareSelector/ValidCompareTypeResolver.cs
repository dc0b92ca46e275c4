/*
 * Picks a comparison output type for the given file extensions. A null result means one of three
 * things: both extensions are missing, or the current output already validates, or none of
 * Lornetec, TrackChangesWord and Redline, tried in that order, is accepted.
 */
using System.Linq;
using Lornetec.CompareRunner;
using Lornetec.CompareTool.ComparisonInputValidation;
using Lornetec.Utilities.NetStandard.Files;

namespace Lornetec.CompareTool.CompareSelector;

public static class ValidCompareTypeResolver
{
    private static readonly ComparisonOutput[] OutputPreferenceOrder =
    [
        ComparisonOutput.Lornetec,
        ComparisonOutput.TrackChangesWord,
        ComparisonOutput.Redline
    ];

    public static ComparisonOutput? TryToFindAppropriateOutputType(
        FileExtension? leftExt,
        FileExtension? rightExt,
        ComparisonOutput currentOutputType,
        bool isBulkCompare)
    {
        if (leftExt == null && rightExt == null)
        {
            return null;
        }

        // The local function fixes the extensions and the bulk flag, so only the output type
        // varies between checks.
        bool IsValidOutputTypeForFirstAvailableComparisonTarget(ComparisonOutput output) =>
            ComparisonInputValidator.ValidateUserSelection(leftExt, rightExt, output, isBulkCompare) is
                InputValidationSuccess;

        if (IsValidOutputTypeForFirstAvailableComparisonTarget(currentOutputType))
        {
            return null;
        }

        // Casting to nullable makes FirstOrDefault return null, not the enum's default value, when
        // no output validates.
        return OutputPreferenceOrder
            .Where(IsValidOutputTypeForFirstAvailableComparisonTarget)
            .Cast<ComparisonOutput?>()
            .FirstOrDefault();
    }
}
