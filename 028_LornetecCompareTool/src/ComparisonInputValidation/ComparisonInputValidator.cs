using Lornetec.CompareRunner;
using Lornetec.CompareTool.Configuration;
using Lornetec.ExceptionHandling;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Utilities.NetStandard.Files;

using LaunchSettings = Lornetec.CompareTool.ComparisonLaunchSettings;

namespace Lornetec.CompareTool.ComparisonInputValidation;

/// <summary>
/// Stateless validator; every check takes nullable left and right extensions, where null means that
/// side has not been chosen yet.
/// </summary>
public class ComparisonInputValidator
{
    /// <summary>
    /// Determines if input is valid for the comparison launch settings
    /// </summary>
    /// <param name="leftExtension">left input extension</param>
    /// <param name="rightExtension">right input extension</param>
    /// <param name="settings">launch settings to compare against</param>
    /// <returns>Result of the validation, with elaboration as to why it failed</returns>
    public static InputValidationResult ValidateLaunchSettings(FileExtension? leftExtension, FileExtension? rightExtension, LaunchSettings settings)
    {
        // Only the output type and the bulk flag of the settings take part in validation.
        return ValidateUserSelection(
            leftExtension,
            rightExtension,
            settings.OutputType,
            settings.BulkCompare);
    }
    
    /// <summary>
    /// Determines if input is valid for the comparison launch settings.
    /// 
    /// Validation can be either "success" or "failure" with a message and severity,
    /// depending on whether the input is valid or not.
    /// 
    /// The main intention behind this method is so that it can be used to control
    /// UI state in real-time so that users are not presented the option to run a
    /// compare that might fail.
    /// </summary>
    /// <param name="leftExtension">extension that user has selected on the left</param>
    /// <param name="rightExtension">extension that user has selected on the right</param>
    /// <param name="comparisonOutput">output target</param>
    /// <param name="bulkCompare">indicating whether we're in bulk compare mode</param>
    /// <returns>result of the validation</returns>
    public static InputValidationResult ValidateUserSelection(FileExtension? leftExtension, FileExtension? rightExtension, ComparisonOutput comparisonOutput, bool bulkCompare = false)
    {
        // empty list case - we can't pass until valid inputs have been chosen
        if (leftExtension == null && rightExtension == null)
        {
            // Nothing chosen is not an error, just incomplete, so the UI shows no failure message
            // before the user has picked anything.
            return new InputValidationSuccess { Completeness = ValidationCompleteness.Partial };
        }

        // supportedness check - if it's got a supported type then we can try it
        if ((new[] { leftExtension, rightExtension}).WhereHasValue().Any(ext => !ext.IsSupportedExtension()))
        {
            // Checked before routing on output type, so an unsupported extension always gets this
            // message rather than a route-specific one.
            return new InputValidationFailure { Message = Culture.Messages.Error_UnsupportedFileType };
        }

        // Note the mapping: PDF goes to the side-by-side check and Redline to the PDF-output
        // check. An enum value not listed here throws.
        return comparisonOutput switch
        {
            ComparisonOutput.Lornetec => ValidateCanCompareInSxS(leftExtension, rightExtension),
            ComparisonOutput.Redline => ValidatePdfOutput(leftExtension, rightExtension),
            ComparisonOutput.TrackChangesWord => ValidateNativeOutput(leftExtension, rightExtension),
            ComparisonOutput.RedlineDocx => ValidateDocxOutput(leftExtension, rightExtension),
            ComparisonOutput.RedlineExcel => ValidateExcelDiff(leftExtension, rightExtension),
            ComparisonOutput.RedlinePowerpoint => ValidatePowerpointDiff(leftExtension, rightExtension),
            ComparisonOutput.TextOnly => ValidateDocxOrPowerpointOutput(leftExtension, rightExtension),
            ComparisonOutput.NativeOffice => (bulkCompare)
                ? new InputValidationFailure { Message = "Native Office Compare not supported in Bulk Compare." }
                : ValidateCanCompareInNative(leftExtension, rightExtension),
            ComparisonOutput.DeparturesTable => ValidateDepartures(leftExtension, rightExtension),
            ComparisonOutput.ChangedPages => ValidateChangedPages(leftExtension, rightExtension),
            
            _ => throw new ArgumentOutOfRangeException(nameof(comparisonOutput))
        };
    }

    /// <summary>
    /// Checks whether the comparison can happen as-is in SxS,
    /// or, speaking more broadly, whether we're going to be able to convert the input to PDF.
    /// </summary>
    private static InputValidationResult ValidateCanCompareInSxS(FileExtension? leftExtension, FileExtension? rightExtension)
    {
        // A single chosen side is validated on its own and yields a Partial success if it
        // converts.
        var extensions = new[] { leftExtension, rightExtension }.WhereHasValue().ToList();
        var completeness = (extensions.Count == 2) ? ValidationCompleteness.Complete : ValidationCompleteness.Partial;
        // The set removes duplicates, so two identical bad extensions are named once in the
        // message.
        var badExtensionSet = extensions
            .Where(ext => !ext.IsConvertibleToPdf())
            .ToHashSet();

        return badExtensionSet.Any()
            ? new InputValidationFailure { Message = $"Cannot compare these extensions in Side-by-side: {string.Join(" and ", badExtensionSet)}" }
            : new InputValidationSuccess { Completeness = completeness };
    }

    /// <summary>
    /// Checks whether the PDF output can result from the given inputs.
    /// </summary>
    private static InputValidationResult ValidatePdfOutput(FileExtension? leftExtension, FileExtension? rightExtension)
    {
        // Checked before any route is tried, so when the switch is off no extension pair can pass,
        // even an Excel or PowerPoint pair.
        if (!FeatureConfigurationRegistry.RedlinePdfOutputEnabledSetting.Value)
        {
            return new InputValidationFailure { Message = "Redline output disabled by administrator." };
        }
        
        // the native output is tried first, then the excel and powerpoint routes
        var nativeCheck = ValidateNativeOutput(leftExtension, rightExtension);
        
        // All three checks run eagerly. If none succeeds, the native failure message is the one
        // reported, not the Excel or PowerPoint ones.
        var nativeAndOffice = OrElse(nativeCheck, ValidateExcelDiff(leftExtension, rightExtension), ValidatePowerpointDiff(leftExtension, rightExtension));
        return nativeAndOffice;
    }

    /// <summary>
    /// Folds the alternatives into <paramref name="first"/> using the left-biased
    /// semantics of the <c>|</c> operator.
    /// </summary>
    /// <remarks>
    /// The first success found is returned. If there is none, the first result is returned.
    /// </remarks>
    /// <param name="first">initial result to compare to</param>
    /// <param name="alternatives">other results to compare to</param>
    /// <returns>Success if any of the results are successes, otherwise the first result</returns>
    private static InputValidationResult OrElse(InputValidationResult first, params InputValidationResult[] alternatives)
    {
        // With the | operator, the fold keeps the first success or the last failure. A failed fold
        // is therefore swapped for the first result, so the message comes from the primary route.
        var whole = alternatives.Aggregate(first, (acc, next) => acc | next);
        return whole.Succeeded ? whole : first;
    }

    /// <summary>
    /// Checks whether the native (save-as) output can result from the given inputs.
    /// </summary>
    private static InputValidationResult ValidateNativeOutput(FileExtension? leftExtension, FileExtension? rightExtension)
    {
        // Uses the same redline switch as ValidatePdfOutput, so Native output is also blocked when
        // redline is disabled.
        if (!FeatureConfigurationRegistry.RedlinePdfOutputEnabledSetting.Value)
        {
            return new InputValidationFailure { Message = "Redline output disabled by administrator." };
        }
        
        var nativeDiff = ValidateNativeDiff(leftExtension, rightExtension);
        return nativeDiff;
    }

    /// <summary>
    /// Checks whether the docx output can result from the given inputs.
    /// </summary>
    private static InputValidationResult ValidateDocxOutput(FileExtension? leftExtension, FileExtension? rightExtension)
    {
        // No administrator switch is checked here, unlike ValidateNativeOutput.
        return ValidateNativeDiff(leftExtension, rightExtension);
    }

    /// <summary>
    /// Determines whether the given extension pair can result in native (save-as) diff.
    /// </summary>
    private static InputValidationResult ValidateCanCompareInNative(FileExtension? leftExtension, FileExtension? rightExtension)
    {
        // Without OrElse, a total failure reports the Excel message, because | returns the
        // right-hand side on failure.
        return ValidateNativeDiff(leftExtension, rightExtension) | ValidatePowerpointDiff(leftExtension, rightExtension) | ValidateExcelDiff(leftExtension, rightExtension);
    }

    /// <summary>
    /// Checks whether the native diff route is probable.
    /// </summary>
    private static InputValidationResult ValidateNativeDiff(FileExtension? leftExtension, FileExtension? rightExtension)
    {
        var extensions = new[] { leftExtension, rightExtension }.WhereHasValue().ToList();
        var completeness = (extensions.Count == 2) ? ValidationCompleteness.Complete : ValidationCompleteness.Partial;
        var badExtensionSet = extensions
            .Where(ext => !ext.IsConvertibleToDocx())
            .ToHashSet();

        return badExtensionSet.Any()
            ? new InputValidationFailure { Message = $"Cannot compare these extensions in Redline: {string.Join(" and ", badExtensionSet)}" }
            : new InputValidationSuccess { Completeness = completeness };
    }

    /// <summary>
    /// Checks whether the two types can be diffed natively as PowerPoint files.
    /// </summary>
    private static InputValidationResult ValidatePowerpointDiff(FileExtension? leftExtension, FileExtension? rightExtension)
    {
        // Unlike the docx route, a mixed pair fails here. For example, pptx with docx matches one
        // side while both are set, so it fails; pptx with nothing chosen passes as Partial.
        var anyNull = !leftExtension.HasValue || !rightExtension.HasValue;
        var extensions = new[] { leftExtension, rightExtension}
            .Where(ext => ext.HasValue && ext.Value.IsPowerPointExtension())
            .ToList();

        // A two-element source can never yield more than two matches, so the default arm is
        // unreachable.
        return extensions.Count switch
        {
            0 => new InputValidationFailure { Message = "Expected a powerpoint file" },
            1 when anyNull => new InputValidationSuccess { Completeness = ValidationCompleteness.Partial },
            1 when !anyNull => new InputValidationFailure { Message = $"Cannot compare a {leftExtension} and {rightExtension}" },
            2 => new InputValidationSuccess(),
            _ => throw new InvalidOperationException($"impossible: pptExt count={extensions.Count}")
        };
    }
    
    /// <summary>
    /// Checks whether the two types can be diffed natively as Excel files.
    /// </summary>
    private static InputValidationResult ValidateExcelDiff(FileExtension? leftExtension, FileExtension? rightExtension)
    {
        // Workbooks and range selections count alike, so one of each is accepted as a full pair.
        var anyNull = !leftExtension.HasValue || !rightExtension.HasValue;
        var extensions = new[] { leftExtension, rightExtension}
            .WhereHasValue()
            .Where(ext =>
            {
                return ext.IsExcelWorkbookExtension() || ext.IsExcelRangeSelectionExtension();
            })
            .ToList();

        // Same 0/1/2 rules as the PowerPoint check: exactly one match is Partial only while the
        // other side is still unset.
        return extensions.Count switch
        {
            0 => new InputValidationFailure { Message = "Expected an excel file" },
            1 when anyNull => new InputValidationSuccess { Completeness = ValidationCompleteness.Partial },
            1 when !anyNull => new InputValidationFailure { Message = $"Cannot compare a {leftExtension} and {rightExtension}" },
            2 => new InputValidationSuccess(),
            _ => throw new InvalidOperationException($"impossible: xlExt count={extensions.Count}")
        };
    }

    /// <summary>
    /// Checks whether the inputs can be diffed natively as docx, or else as PowerPoint files.
    /// </summary>
    private static InputValidationResult ValidateDocxOrPowerpointOutput(FileExtension? leftExtension, FileExtension? rightExtension)
    {
        // Tried as docx first, so a failure reports the docx message.
        return OrElse(ValidateNativeDiff(leftExtension, rightExtension), ValidatePowerpointDiff(leftExtension, rightExtension));
    }

    /// <summary>
    /// Checks whether a departures table can be built from the given inputs.
    /// </summary>
    /// <param name="leftExtension">left input</param>
    /// <param name="rightExtension">right input</param>
    /// <returns>validation result</returns>
    private static InputValidationResult ValidateDepartures(FileExtension? leftExtension, FileExtension? rightExtension)
    {
        // The switch is checked first, so the administrator message takes priority over any
        // extension problem.
        if (!FeatureConfigurationRegistry.IsDeparturesTableOutputEnabled.Value)
        {
            return new InputValidationFailure { Message = "Departures Table output disabled by administrator." };
        }
        
        var nativeResult = ValidateNativeDiff(leftExtension, rightExtension);

        // The specific extension list is replaced by a generic message. On success, the native
        // result's completeness is kept.
        return (nativeResult is InputValidationFailure failure)
            ? new InputValidationFailure { Message = $"Cannot build a Departures Table for these input files" }
            : nativeResult;
    }

    /// <summary>
    /// Same shape as ValidateDepartures, gated by its own administrator switch.
    /// </summary>
    private static InputValidationResult ValidateChangedPages(FileExtension? leftExtension, FileExtension? rightExtension)
    {
        if (!FeatureConfigurationRegistry.IsChangedPagesOutputEnabled.Value)
        {
            return new InputValidationFailure { Message = "Changed pages output disabled by administrator." };
        }
        
        var nativeResult = ValidateNativeDiff(leftExtension, rightExtension);

        return (nativeResult is InputValidationFailure failure)
            ? new InputValidationFailure { Message = $"Cannot build a changed pages only output for these input files" }
            : nativeResult;
    }
}
