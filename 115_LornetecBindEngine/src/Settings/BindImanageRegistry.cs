/*
 * Exposes the iManage server URL as a machine policy string.
 */
using Lornetec.Settings;
using Lornetec.Settings.Policy;

namespace Lornetec.Bind.Engine.Settings;

/// <summary>
/// iManage work-management — the DMS server URL.
/// </summary>
public static class BindImanageRegistry
{
    public const string ServerUrlPolicy = "ImanageServerUrl";

    /// <summary>
    /// Aliases the setting object from the shell settings instead of loading its own, so the policy
    /// and the shell share one setting; touching this field therefore initializes
    /// BindSettingsRegistry first.
    /// </summary>
    [ManagedPolicy(
        SupportedOn = BindAdmxDefinition.SupportedOn_1_0,
        PolicyClass = PolicyClass.Machine,
        DisplayNameKey = "ImanageServerUrl",
        ExplainTextKey = "ImanageServerUrl_Explain",
        PresentationLabelKey = "ImanageServerUrl_Label",
        PolicyName = ServerUrlPolicy)]
    public static readonly StringSetting ServerUrl = BindSettingsRegistry.Shell.ImanageServerUrl;
}
