using Lornetec.Dms.Imanage.Auth;
using Lornetec.Sweeper.UI.Shell.Settings;

namespace Lornetec.Sweeper.UI.Shell.Dms;

/// <summary>
/// <see cref="IImanageOAuthPolicy"/> bound to the Sweeper Settings UI
/// through <see cref="SweeperImanageSettings"/>.
/// </summary>
internal sealed class SweeperImanageOAuthPolicy : IImanageOAuthPolicy
{
    public bool UseSystemBrowserForSignin
        => SweeperImanageSettings.UseSystemBrowserForSignin.Value;

    /// <summary>
    /// The setter writes straight through to the stored setting, so a "don't ask again" choice
    /// persists.
    /// </summary>
    public bool SkipSystemBrowserConfirm
    {
        get => SweeperImanageSettings.SystemBrowserSkipConfirm.Value;
        set => SweeperImanageSettings.SystemBrowserSkipConfirm.Value = value;
    }
}
