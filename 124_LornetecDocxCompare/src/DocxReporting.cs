/*
 * Reporting facade over TrackMessageUtils. Plain info, error and exception messages pass straight
 * through. Validation results become tracked events whose extra properties carry the error
 * details. Failures go out either as one combined info event or as one error event per error, and
 * each per-error event gets a category that folds messages differing only in identifiers onto a
 * shared pattern.
 */
using System.Text.RegularExpressions;
using Lornetec.Docx.Compare.Validation;
using Lornetec.Monitoring;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.Docx.Compare;

public class DocxReporting
{
    private readonly TrackMessageUtils _trackMessageUtils;

    public DocxReporting(TrackMessageUtils trackMessageUtils)
    {
        _trackMessageUtils = trackMessageUtils;
    }

    public void WriteInfo(string message)
    {
        _trackMessageUtils.WriteInfo(message);
    }

    public void WriteError(string message)
    {
        _trackMessageUtils.WriteError(message);
    }

    public void WriteException(Exception exception)
    {
        _trackMessageUtils.WriteException(exception);
    }

    /// <summary>
    /// A valid result sends no event; otherwise distinct descriptions are joined with '|', so
    /// descriptions A, B, A give the single detail 'A|B'.
    /// </summary>
    public void ReportValidationFailure(ValidationResult result, string message)
    {
        if (result.IsValid)
        {
            return;
        }

        _trackMessageUtils.WriteInfo(
            message,
            propertiesOverwrite: new Dictionary<string, string>
            {
                { "Event.ValidationError.Detail", result.ValidationErrors.Select(e => e.Description).Distinct().StringJoin("|") }
            });
    }

    //Goal of this method is to group the error with the same type and not the details
    public void GroupAndReportValidationErrors(ValidationResult result, string message)
    {
        // Errors are not deduplicated here: each error sends its own event, and an empty error
        // list sends nothing.
        foreach (var error in result.ValidationErrors)
        {
            _trackMessageUtils.WriteError(
                message,
                propertiesOverwrite: getParameter(error.Description));
        }
    }

    private static Dictionary<string, string> getParameter(string error) => new Dictionary<string, string>
    {
        { "Event.ValidationError.Detail", error },
        { "Event.ValidationError.Category", getCategory(error) },
    };

    /// <summary>
    /// The checks run in order and the first match wins. A message that matches none becomes its
    /// own category, so it groups only with identical text. For example, a missing-relationship
    /// message that names rId5 and r:id gets the relationship pattern text as its category.
    /// </summary>
    private static string getCategory(string errorMsg)
    {
        if (errorMsg.Contains("The element has unexpected child element"))
        {
            return "The element has unexpected child element";
        }

        if (errorMsg.Contains("attribute is not declared"))
        {
            return "attribute is not declared";
        }

        var regex1 = new Regex("The relationship .* referenced by attribute .* does not exist.");
        var isMatch = regex1.IsMatch(errorMsg);
        if (isMatch)
        {
            return "The relationship .* referenced by attribute .* does not exist.";
        }

        var regex2 = new Regex("Element .* referenced by .* does not exist in part .*");
        var isMatch1 = regex2.IsMatch(errorMsg);
        if (isMatch1)
        {
            return "Element .* referenced by .* does not exist in part .*";
        }

        return errorMsg;
    }
}
