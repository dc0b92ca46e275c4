namespace Lornetec.Docx.Format.Styles;

/// <summary>
/// The meaning of an indent attribute: start/left, end/right and hanging/firstLine share a key,
/// and the character-unit forms have keys of their own.
/// </summary>
internal enum IndentKey
{
    Left,
    Right,
    FirstLine,
    LeftChars,
    RightChars,
    FirstLineChars,
}
