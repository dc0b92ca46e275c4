/*
 * Holds installer setting keys, each equal to its own identifier through nameof, in a standalone
 * static class rather than the partial key class. Its names live in a separate scope, and callers
 * qualify them with LornetecInstallerKeys.
 */
namespace Lornetec.CompareTool.AdminTemplates.Keys;

public static class LornetecInstallerKeys
{
    public const string Installer = nameof(Installer);

    public const string SupportedOn_Desktop_2_12_200 =
        nameof(SupportedOn_Desktop_2_12_200);

    /// <summary>
    /// The value keeps the leading zero, "SupportedOn_Desktop_26_06_100", so it never equals a key
    /// written with 26_6.
    /// </summary>
    public const string SupportedOn_Desktop_26_06_100 =
        nameof(SupportedOn_Desktop_26_06_100);

    /**
        // category    : Lornetec
        // subCategory : Installer
        // explain     : Key for the Installer.CreateDesktopShortcutDefaultSetting policy.
     */
    public const string Installer_CreateDesktopShortcut =
        nameof(Installer_CreateDesktopShortcut);

    public const string Installer_CreateDesktopShortcut_Explain =
        nameof(Installer_CreateDesktopShortcut_Explain);


    /**
        // category    : Lornetec
        // subCategory : Installer
        // explain     : Key for the Installer.DisableWin11ContextMenu policy.
     */
    public const string Installer_DisableWin11ContextMenu =
        nameof(Installer_DisableWin11ContextMenu);

    public const string Installer_DisableWin11ContextMenu_Explain =
        nameof(Installer_DisableWin11ContextMenu_Explain);
}
