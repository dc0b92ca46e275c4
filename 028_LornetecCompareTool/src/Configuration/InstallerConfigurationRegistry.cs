/*
 * Declares the installer's admin-managed setting for creating a desktop shortcut, which defaults
 * to true. It lives in the Installer settings namespace and carries policy metadata naming the
 * display and explanation text keys.
 */
using Lornetec.Settings;
using Lornetec.Settings.Policy;

namespace Lornetec.CompareTool.Configuration;

public static class InstallerConfigurationRegistry
{
    private static readonly SettingsNamespace Installer = new("Installer");

    [ManagedPolicy(
        Groups = ["Installer"],
        PolicyName = "Installer_CreateDesktopShortcut",
        DisplayNameKey = "Installer_CreateDesktopShortcut",
        ExplainTextKey = "Installer_CreateDesktopShortcut_Explain",
        SupportedOn = "SupportedOn_Desktop_2_12_200",
        Category = "Installer")]
    public static readonly BooleanSetting CreateDesktopShortcut =
        Installer.Bool("CreateDesktopShortcut", true, TierScope.AdminManaged);
}
