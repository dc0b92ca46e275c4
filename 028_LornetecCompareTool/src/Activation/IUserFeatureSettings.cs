namespace Lornetec.CompareTool.Activation;

/// <summary>
/// The per-user (registry) switches that, together with the licence, decide which features are
/// on; see <see cref="LicensedFeatures"/>.
/// </summary>
public interface IUserFeatureSettings
{
    bool DmsEnabled { get; }

    bool ImanageAutoLogInEnabled { get; }

    bool ImanageUploadAsNewVersionEnabled { get; }

    bool ImanageSaveWithRelatedEnabled { get; }

    bool SharePointEnabled { get; }

    bool NetDocsEnabled { get; }

    bool WorldoxEnabled { get; }

    bool RenvobexEnabled { get; }

    bool QuaritraEnabled { get; }

    bool OneDriveEnabled { get; }

    bool PerUserCommunicationEnabled { get; }

    bool DocxConversionEngineReadOnly { get; }
}
