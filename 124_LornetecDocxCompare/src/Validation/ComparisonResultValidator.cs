/*
 * Checks a track-changes revision document against the two documents it was built from, and
 * reports only the validation problems the revision adds. Each of the three files is validated
 * separately through DocxValidator. The error descriptions of the left and right files form a set,
 * and any revision error whose description is in that set is discarded before the rest is reported
 * through the supplied DocxReporting.
 */
using Autofac;
using log4net;
using System;
using System.Linq;

namespace Lornetec.Docx.Compare.Validation
{
  sealed class ComparisonResultValidator
  {
    private readonly string LeftPath;
    private readonly string RightPath;
    private readonly string RevisionPath;
    private readonly DocxReporting mDocxReporting;

    private static readonly ILog mLog =
      LogManager.GetLogger(typeof(ComparisonResultValidator));

    public ComparisonResultValidator(string leftPath, string rightPath, string revisionPath, DocxReporting docxReporting)
    {
      LeftPath = leftPath;
      RightPath = rightPath;
      RevisionPath = revisionPath;
      mDocxReporting = docxReporting;
    }

    /// <summary>
    /// Validates both inputs and the revision; the result holds only the errors new to the revision.
    /// </summary>
    public ValidationResult ValidateAndReport()
    {
      return ValidateTrackChangesComparisonResults(DocxValidator.Run(LeftPath), DocxValidator.Run(RightPath));
    }

    private ValidationResult ValidateTrackChangesComparisonResults(ValidationResult inputValidation, ValidationResult comparisonResultValidation)
    {
      // Matching is by description text only, so a revision error is dropped even when its XPath
      // or part differs from an input error with the same text.
      var origErrors = inputValidation.ValidationErrors.Select(e => e.Description)
                                      .Concat(comparisonResultValidation.ValidationErrors.Select(e => e.Description))
                                      .ToHashSet();

      // Distinct relies on ValidationErrorInfoLite equality, so it collapses errors that agree in
      // description, XPath and part URI.
      var trackChangedValidation = new ValidationResult(DocxValidator.Run(RevisionPath)
                                                                     .ValidationErrors
                                                                     .Where(r => !origErrors.Contains(r.Description))
                                                                     .Distinct()
                                                                     .ToArray());

      ReportResults(trackChangedValidation);
      return trackChangedValidation;
    }

    private void ReportResults(ValidationResult trackChangeValidationResult)
    {
      // An empty error list writes only the valid message; otherwise the failure message is
      // followed by the grouped errors.
      if (trackChangeValidationResult.IsValid)
      {
        mDocxReporting.WriteInfo("TrackChangesDocxValid");
        return;
      }
      mDocxReporting.WriteError("TrackChangesDocxInvalid");
      mDocxReporting.GroupAndReportValidationErrors(
        trackChangeValidationResult, "TrackChangesValidationErrors");
    }
  }
}
