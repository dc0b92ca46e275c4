using Lornetec.Settings;
using Lornetec.Settings.Policy;

namespace Lornetec.Bind.Engine.Settings;

/// <summary>
/// The licensing key, stored as a single machine policy value under the Bind key.
/// </summary>
public static class BindLicensingRegistry
{
    /// <summary>
    /// The value sits on the parent Bind key itself, matching the last RegistryTypes entry.
    /// </summary>
    public const string Namespace = "Bind";

    /// <summary>
    /// MaxLength limits the policy entry to 29 characters. The default is empty.
    /// </summary>
    [ManagedPolicy(
        SupportedOn = BindAdmxDefinition.SupportedOn_1_0,
        PolicyClass = PolicyClass.Machine,
        DisplayNameKey = "ProductKey",
        ExplainTextKey = "ProductKey_Explain",
        PresentationLabelKey = "ProductKey_Label",
        PolicyName = "ProductKey",
        MaxLength = 29)]
    public static readonly StringSetting ProductKey =
        new SettingsNamespace(Namespace).LoadString("ProductKey", string.Empty,
            TierScope.Policy);
}
