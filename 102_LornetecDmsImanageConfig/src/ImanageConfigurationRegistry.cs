/*
 * Declares the iManage feature settings as static fields in one "Feature" settings namespace, each
 * with a key, a default and usually a tier scope, and exports that namespace and its enforced
 * keys. Static fields initialize in textual order, which matters for ImanageOnPremisesSelected:
 * its default reads ImanageOnPremisesServerUrl, which is declared above it. If
 * ImanageOnPremisesSelected were moved above that field, the read would hit a field that is still
 * null.
 */
using Lornetec.ExceptionHandling;
using Lornetec.Settings;

namespace Lornetec.Dms.Imanage.Config;

public class ImanageConfigurationRegistry
{
    /// <summary>
    /// Shared by every setting below, and read back by Export and GetEnforcedKeysForExport.
    /// </summary>
    private static readonly TelemetrySettingsNamespace SettingsNamespace = new("Feature");

    /// <summary>
    /// Semicolon-separated, admin-managed endpoint list that RegistryImanageEndpointStore parses as
    /// policy endpoints.
    /// </summary>
    public static readonly StringSetting ImanageEndpointsCsvPolicy =
        SettingsNamespace.LoadString("ImanageEndpointsCsvPolicy", string.Empty, TierScope.AdminManaged);

    /// <summary>
    /// User endpoint list stored as a JSON array, empty by default.
    /// </summary>
    public static readonly StringSetting ImanageEndpointsJson =
        SettingsNamespace.LoadString("ImanageEndpointsJson", "[]");

    /// <summary>
    /// Its default matches ImanageServerUrls.DefaultCloudUrl and
    /// RegistryImanageEndpointStore.DefaultCloudUrl.
    /// </summary>
    public static readonly StringSetting ImanageSelectedEndpointUrl =
        SettingsNamespace.LoadString("ImanageSelectedEndpointUrl", "https://cloudimanage.com");

    public static readonly BooleanSetting ImanageUseSystemBrowserForSignin =
        SettingsNamespace.Bool("ImanageUseSystemBrowserForSignin", false, TierScope.Standard);

    public static readonly BooleanSetting ImanageSystemBrowserSkipConfirm =
        SettingsNamespace.Bool("ImanageSystemBrowserSkipConfirm", false, TierScope.Standard);

    public static readonly BooleanSetting ImanagePersistentSessionEnabled =
        SettingsNamespace.Bool("ImanagePersistentSessionEnabled", true, TierScope.Standard);

    /// <summary>
    /// Legacy single on-premises URL. Its empty default also leaves ImanageOnPremisesSelected
    /// defaulting to false.
    /// </summary>
    public static readonly StringSetting ImanageOnPremisesServerUrl =
        SettingsNamespace.LoadString("ImanageOnPremisesServerUrl", string.Empty, TierScope.Standard);

    public static readonly StringSetting ImanageOnPremisesClientId =
        SettingsNamespace.LoadString("ImanageOnPremisesClientId", "YOUR_IMANAGE_CLIENT_ID", TierScope.Standard);

    public static readonly StringSetting ImanageCommunicationPort =
        SettingsNamespace.LoadString("ImanageCommunicationPort", "4764", TierScope.Standard);

    public static readonly BooleanSetting ImanageCommunicationEnabled =
        SettingsNamespace.Bool("ImanageCommunicationEnabled", true, TierScope.Standard);

    /// <summary>
    /// The default is computed once, during static initialization, from whether an on-premises URL
    /// was already present then.
    /// </summary>
    public static readonly BooleanSetting ImanageOnPremisesSelected =
        SettingsNamespace.Bool("ImanageOnPremisesSelected", ForceSelectOnPremWhenUrlAlreadyPresent());

    public static readonly BooleanSetting TrackChangesOutputUploadAsImanageNewVersionEnabled =
        SettingsNamespace.Bool("TrackChangesOutputUploadAsImanageNewVersionEnabled", true, TierScope.Standard);

    public static readonly BooleanSetting SaveImanageFileWithRelatedEnabled =
        SettingsNamespace.Bool("SaveImanageFileWithRelatedEnabled", true, TierScope.Standard);

    // Defaults the on-premises selection to on when an on-premises server URL
    // is already configured.
    private static bool ForceSelectOnPremWhenUrlAlreadyPresent() => !string.IsNullOrWhiteSpace(ImanageOnPremisesServerUrl.Value);

    public static IDictionary<string, object?> Export() => SettingsNamespace.Export();
    public static IEnumerable<string> GetEnforcedKeysForExport() => SettingsNamespace.GetEnforcedKeys();
}
