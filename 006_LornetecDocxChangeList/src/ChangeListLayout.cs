namespace Lornetec.Docx.ChangeList;

/// <summary>
/// Layout shape of the content area in the HTML report. CL-specific only.
/// </summary>
public enum ChangeListLayout
{
    /// <summary>
    /// Rendered is 0, so it is the value of default(ChangeListLayout).
    /// </summary>
    Rendered = 0,
    None = 1,
}
