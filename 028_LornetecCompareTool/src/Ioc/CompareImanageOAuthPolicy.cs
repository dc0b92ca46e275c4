using Lornetec.Dms.Imanage.Auth;
using Lornetec.Dms.Imanage.Config;

namespace Lornetec.CompareTool.Ioc;

/// <summary>
/// Exposes the iManage sign-in flags held in the iManage configuration registry.
/// </summary>
internal sealed class CompareImanageOAuthPolicy : IImanageOAuthPolicy
{
    public bool UseSystemBrowserForSignin
        => ImanageConfigurationRegistry.ImanageUseSystemBrowserForSignin.Value;

    public bool SkipSystemBrowserConfirm
    {
        get => ImanageConfigurationRegistry.ImanageSystemBrowserSkipConfirm.Value;
        // The setter writes straight to the configuration registry, so changing it changes the
        // value for later sign-ins as well.
        set => ImanageConfigurationRegistry.ImanageSystemBrowserSkipConfirm.Value = value;
    }
}
