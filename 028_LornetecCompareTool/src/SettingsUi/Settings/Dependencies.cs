extern alias activation;
using Lornetec.CompareTool.Activation;
using Lornetec.CompareTool.Profiles;
using Lornetec.CompareTool.SettingsUi.RedlineSettings.Profiles;
using Lornetec.Dms;
using Lornetec.Dms.Imanage;
using Lornetec.Dms.Imanage.Config;
using Lornetec.Dms.NetDocuments;
using Lornetec.Dms.SharePoint;
using Lornetec.Dms.SharePoint.Connections;
using Lornetec.Identity;
using activation::Lornetec.Licensing.Activation.Activator;
using Lornetec.Licensing.Validation;
using Lornetec.Velopack;

namespace Lornetec.CompareTool.SettingsUi.Settings;

/// <summary>
/// License related dependencies record.
/// </summary>
public record LicenseDependencies(
    ILicenseActivator Activator = null,
    IOfflineLicenseValidator Validator = null,
    Func<LicensedFeatures> Features = null,
    ILicenseEvents Events = null);

/// <summary>
/// Redline related dependencies record.
/// </summary>
public record RedlineDependencies(
    IRedlineProfilesService RedlineProfilesService = null,
    RedlineProfileExportImportService RedlineExportImport = null);

/// <summary>
/// DMS related dependencies record.
/// </summary>
public record DmsDependencies(
    IImanageService ImanageService = null,
    IImanageEndpointStore ImanageEndpointStore = null,
    INetDocsSession NetDocsSession = null,
    ISharePointService SharePointService = null,
    IAuthCoordinator SharePointAuth = null,
    SharePointConnectionsControllerFactory SharePointConnectionsFactory = null,
    IEnumerable<IOutputExporter> OutputExporters = null);

/// <summary>
/// Channel related dependencies record.
/// </summary>
public record ChannelDependencies(
    IChannelManager ChannelManager = null);
