namespace Lornetec.Bind.Text;

/// <summary>
/// The source of page text: Own, Ocr or None, with Own as the zero default.
/// </summary>
public enum TextOrigin
{
    Own = 0,
    Ocr = 1,
    None = 2,
}
