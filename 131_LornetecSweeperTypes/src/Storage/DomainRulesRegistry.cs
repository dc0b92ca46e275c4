#nullable enable

using Lornetec.Settings;

namespace Lornetec.Sweeper.Types.Storage {
/// <summary>
/// Defines typed settings for domain rules, matching DLP's domain_rules.json:
///   HKCU/HKLM \Software\Lornetec\Clean\DomainRules\DomainRulesJson (REG_SZ)
/// </summary>
internal static class DomainRulesRegistry {
    /// <summary>
    /// Path is relative to the settings root; the doubled backslash produces a single separator, so
    /// the key sits under Clean\DomainRules.
    /// </summary>
    private static readonly SettingsNamespace ns = new SettingsNamespace("Clean\\DomainRules");

    /// <summary>
    /// JSON string for domain routing rules. Empty string when not configured.
    /// </summary>
    [Lornetec.Settings.Policy.ManagedPolicy(
        DisplayNameKey = "ZaldeRex_DomainRulesJson",
        ExplainTextKey = "ZaldeRex_DomainRulesJson_Explain",
        PresentationLabelKey = "ZaldeRex_DomainRulesJson_Label",
        SupportedOn = "ZaldeRex_1_0",
        PolicyClass = Lornetec.Settings.Policy.PolicyClass.Both,
        IsLargeText = true)]
    public static readonly StringSetting DomainRulesJson = ns.LoadString("DomainRulesJson", "");
}
}
