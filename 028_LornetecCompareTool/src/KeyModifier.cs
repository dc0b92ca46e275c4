namespace Lornetec.CompareTool;

/// <summary>
/// Modifier keys of a global hot key, with the Win32 RegisterHotKey flag values, so a combination
/// is passed to it as is.
/// </summary>
[Flags]
public enum KeyModifier
{
    None = 0,
    Alt = 0x1,
    Ctrl = 0x2,
    Shift = 0x4,
    Win = 0x8
}
