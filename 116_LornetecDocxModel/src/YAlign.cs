namespace Lornetec.Docx.Model;

/// <summary>
/// Vertical alignment of a frame. The mirrored values depend on page parity.
/// </summary>
public enum YAlign
{
    Inline,
    Top,
    Center,
    Bottom,
    /// <remarks>
    /// Described "For odd pages, use the top position; for even pages, use the bottom position."
    /// </remarks>
    Inside,
    /// <remarks>
    /// Described "For odd pages, use the bottom position; for even pages, use the top position."
    /// </remarks>
    Outside
}
