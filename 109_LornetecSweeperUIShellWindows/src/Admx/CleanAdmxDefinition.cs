/*
 * Builds one static, read-only description of a policy template. It sets a target namespace and
 * prefix, one category and four supported-on entries. It also has a table that pairs registry key
 * paths with the settings types whose values are read from those keys. The other code in this file
 * only builds the object. Any use of it happens wherever Definition is read.
 */
using Lornetec.Settings.Policy;
using Lornetec.Sweeper.Types.Storage;
using Lornetec.Sweeper.UI.Shell.Settings;

namespace Lornetec.Sweeper.UI.Shell.Windows.Admx;

internal static class CleanAdmxDefinition
{
    /// <summary>
    /// Key paths use escaped backslashes, so Clean\\Profiles is the key Profiles below Clean. Every
    /// path starts at Clean, and the first entry maps the Clean key itself to the licensing
    /// settings.
    /// </summary>
    public static readonly PolicyDefinition Definition = new()
    {
        TargetNamespace = "Lornetec.Policies.ZaldeRex",
        TargetPrefix = "zalderex",
        Categories =
        {
            new PolicyCategory("ZaldeRex", "Category_ZaldeRex"),
        },
        SupportedOn =
        {
            new PolicySupportedOn("ZaldeRex_1_0", "SupportedOn_ZaldeRex_1_0"),
            new PolicySupportedOn("ZaldeRex_26_06_100", "SupportedOn_ZaldeRex_26_06_100"),
            new PolicySupportedOn("ZaldeRex_26_9_2", "SupportedOn_ZaldeRex_26_9_2"),
            new PolicySupportedOn("ZaldeRex_26_10_1", "SupportedOn_ZaldeRex_26_10_1"),
        },
        RegistryTypes =
        {
            new PolicyRegistryType("Clean", typeof(SweeperLicensingSettings)),
            new PolicyRegistryType("Clean\\Profiles", typeof(ProfileRegistry)),
            new PolicyRegistryType("Clean\\Reporting", typeof(ReportingSettings)),
            new PolicyRegistryType("Clean\\Export", typeof(ExportSettings)),
            new PolicyRegistryType("Clean\\Listener", typeof(ListenerSettings)),
            new PolicyRegistryType("Clean\\Feature", typeof(CleanMipSettings)),
            new PolicyRegistryType("Clean\\DomainRules", typeof(DomainRulesRegistry)),
            new PolicyRegistryType("Clean\\AddIn", typeof(AddInSettingsRegistry)),
            new PolicyRegistryType("Clean\\iManage", typeof(SweeperImanageSettings)),
            new PolicyRegistryType("Clean\\NetDocuments", typeof(SweeperNetDocsSettings)),
            new PolicyRegistryType("Clean\\Quaritra", typeof(SweeperQuaritraSettings)),
            new PolicyRegistryType("Clean\\Activation", typeof(SweeperActivationSettings)),
        },
    };
}
