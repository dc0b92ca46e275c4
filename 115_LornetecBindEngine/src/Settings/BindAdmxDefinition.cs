/*
 * Defines the policy template for Bind: target namespace and prefix, output base name, one
 * category, one supported-on entry, and the registry key that each settings class maps to.
 */
using Lornetec.Settings.Policy;

namespace Lornetec.Bind.Engine.Settings;

public static class BindAdmxDefinition
{
    /// <summary>
    /// The ManagedPolicy attributes use this as their SupportedOn value, and it is also the id of
    /// the supported-on entry below.
    /// </summary>
    public const string SupportedOn_1_0 = "LornetecBind_1_0";

    /// <summary>
    /// BindLicensingRegistry maps to the parent Bind key, and the other four classes map to subkeys
    /// beneath it.
    /// </summary>
    public static readonly PolicyDefinition Definition = new()
    {
        TargetNamespace = "Lornetec.Policies.LornetecBind",
        TargetPrefix = "lornetecbind",
        OutputBaseName = "LornetecBind",
        Categories = { new PolicyCategory("LornetecBind", "Category_LornetecBind") },
        SupportedOn = { new PolicySupportedOn(SupportedOn_1_0, "SupportedOn_LornetecBind_1_0") },

        // One registry key per settings type.
        RegistryTypes =
        {
            new PolicyRegistryType(@"Bind\Settings", typeof(BindSettingsRegistry)),
            new PolicyRegistryType(@"Bind\iManage", typeof(BindImanageRegistry)),
            new PolicyRegistryType(@"Bind\Library", typeof(BindLibraryRegistry)),
            new PolicyRegistryType(@"Bind\Telemetry", typeof(BindTelemetryRegistry)),
            new PolicyRegistryType("Bind", typeof(BindLicensingRegistry))
        }
    };
}
