namespace Lornetec.CompareTool.Configuration;

/// <summary>
/// Stored by numeric value, so existing numbers must not change.
/// </summary>
public enum ViewerChangeNavigationShortcutsType
{
    /// <summary>
    /// Use Ctrl + arrow keys.
    /// </summary>
    CtrlArrows = 0,

    /// <summary>
    /// Use F7 and F8.
    /// </summary>
    F7F8 = 1,

    /// <summary>
    /// Use Ctrl+P and Ctrl+N.
    /// </summary>
    CtrlPN = 2
}
