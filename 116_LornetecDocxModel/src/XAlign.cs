namespace Lornetec.Docx.Model;

/// <summary>
/// Horizontal alignment of a frame. The mirrored values depend on page parity.
/// </summary>
public enum XAlign
{
    Left,
    Center,
    Right,
    /// <remarks>
    /// Described "For odd pages, use the left position; for even pages, use the right position."
    /// </remarks>
    Inside,
    /// <remarks>
    /// Described "For odd pages, use the right position; for even pages, use the left position."
    /// </remarks>
    Outside
}
