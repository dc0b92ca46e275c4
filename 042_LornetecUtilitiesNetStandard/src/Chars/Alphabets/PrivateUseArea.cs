namespace Lornetec.Utilities.NetStandard.Chars.Alphabets;

/// <summary>
/// The Private Use Area of the Basic Multilingual Plane (U+E000 to U+F8FF), where symbol fonts
/// such as Symbol and Wingdings place their glyphs.
/// </summary>
public static class PrivateUseArea
{
    public const char First = '\uE000';
    public const char Last = '\uF8FF';

    public static bool Contains(char c) => c >= First && c <= Last;
}
