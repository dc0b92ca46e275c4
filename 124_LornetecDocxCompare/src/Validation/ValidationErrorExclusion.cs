using System.Text.RegularExpressions;

namespace Lornetec.Docx.Compare.Validation
{
  /// <summary>
  /// These are catches with a regex for validation errors we've determined are not
  /// blocking for a valid track-changes revision.
  /// </summary>
  class ValidationErrorExclusion
  {
    private readonly Regex mDescription;
    private readonly Regex mXPath;
    private readonly Regex mPartUri;

    /// <summary>
    /// Each pattern is unanchored unless it says otherwise, so it matches anywhere in the field;
    /// ".*" accepts any value, including empty.
    /// </summary>
    public ValidationErrorExclusion(string description, string xPath, string partUri)
    {
      mDescription = new Regex(description);
      mXPath = new Regex(xPath);
      mPartUri = new Regex(partUri);
    }

    /// <summary>
    /// An error is excluded only when all three patterns match.
    /// </summary>
    public bool IsMatch(ValidationErrorInfoLite vei)
    {
      return 
        mDescription.IsMatch(vei.Description) &&
        mXPath.IsMatch(vei.XPath) &&
        mPartUri.IsMatch(vei.PartUri);
    }
  }
}
