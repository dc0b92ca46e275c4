/*
 * Declares settings under a plain SettingsNamespace named "Compare", not the telemetry namespace
 * type the other registries use. It holds a user-scoped product key string and a policy-backed
 * statistics flag.
 */
using Lornetec.Settings;
using Lornetec.Settings.Policy;

namespace Lornetec.CompareTool.Configuration;

internal class SensitiveConfigurationRegistry
{
    private static readonly SettingsNamespace SettingsNamespace = new("Compare");

    /// <summary>
    /// Unlike the frontend string settings, this passes a fourth argument, false, after the scope.
    /// </summary>
    public static readonly StringSetting ActivatedProductKey =
        SettingsNamespace.LoadString("ActivatedProductKey", string.Empty,
            TierScope.UserOnly, false);

    /// <summary>
    /// Machine-class policy over a boolean that defaults to true.
    /// </summary>
    [ManagedPolicy(
        Groups = ["Desktop"],
        PolicyName = "Desktop_SendStatistics",
        Category = "Desktop",
        PolicyClass = PolicyClass.Machine,
        DisplayNameKey = "Desktop_SendStatistics",
        ExplainTextKey = "Desktop_SendStatistics_Explain",
        SupportedOn = "SupportedOn_Desktop_2_1")]
    public static readonly BooleanSetting SendStatistics =
        SettingsNamespace.Bool(nameof(SendStatistics), true);
}
