using Lornetec.CompareTool.Configuration;
using Lornetec.Dms.Quaritra;
using Lornetec.Dms.Imanage.Config;
using Lornetec.HttpListener.CompareTool.Config;

namespace Lornetec.CompareTool.Activation;

/// <summary>
/// Adapts the static <see cref="FeatureConfigurationRegistry"/> (and the
/// per-user communication flag on <see cref="HttpListenerConfig"/>) to
/// <see cref="IUserFeatureSettings"/>. Used to build a
/// <see cref="LicensedFeatures"/> through <see cref="LicensedFeatures.From"/>.
/// </summary>
internal sealed class RegistryUserFeatureSettings : IUserFeatureSettings
{
    private readonly HttpListenerConfig _httpListenerConfig;

    public RegistryUserFeatureSettings(HttpListenerConfig httpListenerConfig)
    {
        _httpListenerConfig = httpListenerConfig;
    }

    public bool DmsEnabled => FeatureConfigurationRegistry.IsImanageEnabled.Value;

    public bool ImanageAutoLogInEnabled =>
        FeatureConfigurationRegistry.ImanageAutoLogInEnabled.Value;

    public bool ImanageUploadAsNewVersionEnabled =>
        ImanageConfigurationRegistry.TrackChangesOutputUploadAsImanageNewVersionEnabled.Value;

    public bool ImanageSaveWithRelatedEnabled =>
        ImanageConfigurationRegistry.SaveImanageFileWithRelatedEnabled.Value;

    public bool SharePointEnabled =>
        FeatureConfigurationRegistry.IsSharePointEnabled.Value;

    public bool NetDocsEnabled =>
        FeatureConfigurationRegistry.NetDocsEnabled.Value;

    public bool WorldoxEnabled =>
        FeatureConfigurationRegistry.IsWorldoxEnabled.Value;

    public bool RenvobexEnabled =>
        FeatureConfigurationRegistry.IsRenvobexEnabled.Value;

    /// <summary>
    /// Requires both the flag and at least one tenant in the stored JSON, so enabling the flag with
    /// no tenants still reports false.
    /// </summary>
    public bool QuaritraEnabled =>
        FeatureConfigurationRegistry.IsQuaritraEnabled.Value &&
        QuaritraTenants.HasAny(FeatureConfigurationRegistry.QuaritraTenantsJson.Value);

    // OneDrive is the only first-class cloud source that doesn't gate on a
    // licensed tier. Kept under the same per-source setting model for
    // consistency with the other still-Pro-gated sources (NetDocs, Worldox,
    // Renvobex, Renvobex 365).
    public bool OneDriveEnabled =>
        FeatureConfigurationRegistry.IsOneDriveEnabled.Value;

    /// <summary>
    /// The only member read from an instance; every other value comes from static registries at
    /// each call.
    /// </summary>
    public bool PerUserCommunicationEnabled =>
        _httpListenerConfig.PerUserCommunicationEnabled;

    /// <summary>
    /// Reports whether the engine setting is locked, which LicensedFeatures uses to hide the engine
    /// choice.
    /// </summary>
    public bool DocxConversionEngineReadOnly =>
        Configuration.Settings.DocxToPdfConversionEngine.IsReadOnly;
}
