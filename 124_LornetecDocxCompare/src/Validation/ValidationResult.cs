using System.Collections.Generic;
using System.Linq;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.Docx.Compare.Validation
{
  /// <summary>
  /// Immutable set of validation errors, with known harmless errors already filtered out on
  /// construction.
  /// </summary>
  public class ValidationResult
  {
    private readonly IReadOnlyCollection<ValidationErrorInfoLite> mValidationErrors;

    public IReadOnlyCollection<ValidationErrorInfoLite> ValidationErrors => mValidationErrors;

    public bool IsValid => ValidationErrors.Count == 0;

    /// <summary>
    /// Every result passes through the exclusion list, including the inputs' results, so excluded
    /// errors never reach the comparison of old and new errors.
    /// </summary>
    public ValidationResult(IEnumerable<ValidationErrorInfoLite> validationErrors)
    {
      mValidationErrors = validationErrors
        .Where(err =>
        {
          return !sErrorExclusions.Any(excl => excl.IsMatch(err));
        })
        .ToReadOnlyCollection();
    }

    private static readonly List<ValidationErrorExclusion> sErrorExclusions =
      new List<ValidationErrorExclusion>() {
        
        // [../w:spacing/@w:line] 
        // The MinInclusive constraint failed. The value must be greater than or equal to 1.
        new ValidationErrorExclusion(
          "The MinInclusive constraint failed. The value must be greater than or equal to 1.", // Description
          ".*", // XPath
          ".*"), // PartUri

        new ValidationErrorExclusion(
          @"^Element 'w:footnote' referenced.*does not exist in part '/word/footnotes\.xml'",
          ".*",
          "/word/glossary/footnotes"),

        // For some reason the glpyhDB.xml isn't found
        // [ ../v:wkit/a:blip/@r:embed] The relationship '...' referenced by attribute '...' does not exist.
        new ValidationErrorExclusion(
          // description
          "The relationship '.*' referenced by attribute .* does not exist.",
          // xpath
          "a:blip",
          // partUri
          ".*"),

        // [www:glossary/w:fldChar]
        // [ .../m:oMath/m:r/w:del/w:r/w:fldChar] The element has invalid child element 'http://schemas.openxmlformats.org/wordprocessingml/2006/main:del'.
        new ValidationErrorExclusion (
          // description - look for del as the invalid parent
          "The element has invalid child element 'http://schemas.openxmlformats.org/wordprocessingml/2006/main:(del|ins)'",
          // xpath
          "m:r",
          // partUri
          ".*"), 
     };
  }
}
