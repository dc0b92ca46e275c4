namespace Lornetec.CompareTool.Setup;

using Lornetec.Office.InstallationInfo;
using Lornetec.Utilities.NetFramework.Extensions;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Utilities.NetStandard.Files;
using log4net;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using Directory = System.IO.Directory;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Xml;

internal static class OfficeVsto
{
    private static readonly ILog Log = LogManager.GetLogger(typeof(OfficeVsto));

    // add-ins to be deployed are defined here
    private static readonly Dictionary<string, string> OutlookAddin = new()
    {
        { "Id", "Lornetec.CompareTool.OutlookAddIn" },
        { "Archive", "LornetecOutlookAddIn-bin.zip" },
        { "FriendlyName", "Lornetec Outlook Add-in" },
        { "Description", "Review changes fast and error-free"}
    };

    private static readonly Dictionary<string, string> WordAddin = new()
    {
        { "Id", "Lornetec.CompareTool.WordAddIn" },
        { "Archive", "LornetecWordAddIn-bin.zip" },
        { "FriendlyName", "Lornetec Word Add-in" },
        { "Description", "Review changes fast and error-free"}
    };

    private static readonly Dictionary<string, string> ExcelAddin = new()
    {
        { "Id", "Lornetec.CompareTool.ExcelAddIn" },
        { "Archive", "LornetecExcelAddIn-bin.zip" },
        { "FriendlyName", "Lornetec Excel Add-in" },
        { "Description", "Review changes fast and error-free"}
    };

    private static readonly string BundledAddinsDir = Path.Combine(AppInstall.AppPath, "Integrations");

    private static readonly string InstalledAddinsDir = AppInstall.AppInstaller == AppInstall.InstallerType.Msi
        ? Path.Combine(AppInstall.AppPath, "VstoAddins")
        : Lornetec.Settings.ProductDirectories.LornetecVstoAppData;

    private static IOfficeInstallationInfo? _officeInstallationInfo;

    internal static void Install(SetupShared.InstallScope scope)
    {
        // Each app is handled on its own: any failure or exception skips only that app, so the
        // other add-ins still install.
        foreach (var app in DiscoverSelectedApps())
        {
            try
            {
                // The steps run in this order on purpose: validate, extract the files, trust the
                // manifest, then register. Registration comes last so the registry never points
                // Office at a manifest whose files are not yet on disk or not yet trusted.
                var result = Validate(scope, app);
                if (result != VstoAddinInstallResult.Success)
                {
                    Log.Info($"[VSTO] {app}: validation result = {result}. Skipping.");
                    continue;
                }

                // Stage files
                if (!ExtractVstoAddinIfNecessary(app))
                {
                    Log.Info($"Extraction of VSTO add-in failed for {app}. Skipping further steps for this app.");
                    continue;
                }

                // Trust (manifest sign)
                var manifestPath = GetLatestSignedVstoManifest(app);
                // The application manifest must be trusted before registration. Otherwise Office
                // would find the add-in registered but would not load it.
                if (!WindowsCrypt.Install(scope, (FilePath)manifestPath))
                {
                    Log.Info($"WindowsCrypt installation failed for {app}. Skipping further steps for this app.");
                    continue;
                }

                // This reads the archive again to rebuild the manifest path. That path must match
                // the install directory that extraction just used.
                var installResult = InstallToRegistrySafe(scope, app);
                if (installResult != VstoAddinInstallResult.Success)
                {
                    Log.Info($"[VSTO] {app}: registry install failed ({installResult}).");
                    continue;
                }

                Log.Info($"[VSTO] {app}: installation completed successfully.");
            }
            catch (Exception ex)
            {
                Log.Error($"[VSTO] {app}: fatal error, continuing with next add-in.", ex);
                // move on to next app
            }
        }
    }

    private static VstoAddinInstallResult InstallToRegistrySafe(SetupShared.InstallScope scope, VstoOfficeApp app)
    {
        var meta = GetBundledAddinMetadata(app);
        var archivePath = Path.Combine(BundledAddinsDir, meta["Archive"]);
        // A null ID or version means the archive could not be opened or held no usable .vsto
        // manifest.
        var (addinId, version) = GetAddinMetadataFromVstoArchive(archivePath);
        if (addinId is null || version is null)
        {
            return VstoAddinInstallResult.InvalidAddinArchive;
        }
        var addinInstallDir = GetAddinInstallDir(app, version);
        // The deployment manifest is named after the add-in ID taken from the archive, not after
        // the ID in the static metadata. Validate checks that the two agree.
        var deploymentManifestPath = Path.Combine(addinInstallDir, addinId + ".vsto");

        // Register
        if (!InstallToRegistry(
            scope,
            app,
            deploymentManifestPath,
            meta["Id"],
            meta["FriendlyName"],
            meta["Description"]))
        {
            return VstoAddinInstallResult.RegistrationFailed;
        }

        return VstoAddinInstallResult.Success;
    }

    /// <summary>
    /// An app counts as selected only if its bundled ZIP exists. Absent archives are skipped
    /// quietly here, before Validate runs.
    /// </summary>
    private static IEnumerable<VstoOfficeApp> DiscoverSelectedApps()
    {
        foreach (var app in new[] { VstoOfficeApp.Word, VstoOfficeApp.Excel, VstoOfficeApp.Outlook })
        {
            var meta = GetBundledAddinMetadata(app);
            var archive = meta["Archive"];
            var archivePath = Path.Combine(BundledAddinsDir, archive);

            if (!File.Exists(archivePath))
            {
                Log.Info($"[VSTO] {app}: ZIP not present → feature not selected. Skipping.");
                continue;
            }

            yield return app;
        }
    }

    /// <summary>
    /// Indicates the result of a VSTO add-in installation attempt.
    /// </summary>
    internal enum VstoAddinInstallResult
    {
        Unknown = 0,
        Success,
        FeatureNotInstalled,
        AddinArchiveNotFound,
        OfficeAppNotFound,
        VstoRuntimeNotFound,
        InvalidAddinArchive,
        LatestOrNewerInstalled,
        RegistrationFailed
    }

    /// <summary>
    /// Indicates an Office app for which a VSTO add-in exists.
    /// </summary>
    internal enum VstoOfficeApp { Outlook, Word, Excel }

    /// <summary>
    /// Attempts to install the VSTO add-in for the currently logged on user (Current User)
    /// rather than on the entire system (Local Machine).
    /// </summary>
    internal static VstoAddinInstallResult InstallForUser(VstoOfficeApp app)
    {
        var scope = SetupShared.InstallScope.User;
        var result = Validate(scope, app);
        if (result != VstoAddinInstallResult.Success)
        {
            return result;
        }

        if (!ExtractVstoAddinIfNecessary(app))
        {
            return VstoAddinInstallResult.InvalidAddinArchive;
        }
        // As in the bulk Install, the application manifest must be trusted before registration.
        // Otherwise Office would find the add-in registered but would not load it.
        if (!WindowsCrypt.Install(scope, (FilePath)GetLatestSignedVstoManifest(app)))
        {
            return VstoAddinInstallResult.RegistrationFailed;
        }
        // This calls the private per-app Install overload, not the bulk Install that loops over
        // every app.
        return Install(scope, app);
    }

    /// <summary>
    /// Validates whether or not an add-in can be / should be installed for the specified app.
    /// </summary>
    internal static VstoAddinInstallResult Validate(
        SetupShared.InstallScope scope,
        VstoOfficeApp officeApp)
    {
        // Get details of our bundled add-in
        var ourBundledAddin = GetBundledAddinMetadata(officeApp);
        var ourAddinInstallArchivePath = Path.Combine(BundledAddinsDir, ourBundledAddin["Archive"]);
        var addinInstallArchiveExists = File.Exists(ourAddinInstallArchivePath);

        // Only MSI installations support selective add-in installation
        if (AppInstall.AppInstaller == AppInstall.InstallerType.Msi && !addinInstallArchiveExists)
        {
            Log.Info($"{officeApp} add-in feature was not selected for installation.");
            return VstoAddinInstallResult.FeatureNotInstalled;
        }

        Log.Info($"Installing VSTO add-in for {officeApp} (Scope: {scope}) ...");

        if (AppInstall.AppInstaller != AppInstall.InstallerType.Msi && !addinInstallArchiveExists)
        {
            Log.Error($"Path to the VSTO add-in installation archive is invalid: {ourAddinInstallArchivePath}");
            return VstoAddinInstallResult.AddinArchiveNotFound;
        }

        // Don't install if officeApp is not installed
        var officeAvailable = OfficeInstallationInfo.Available;
        if (!officeAvailable)
        {
            Log.Info($"Not installing add-in as {officeApp} was not found.");
            return VstoAddinInstallResult.OfficeAppNotFound;
        }

        // Don't install if VSTO is not installed
        if (!IsVstoRuntimeInstalled())
        {
            Log.Error("Unable to install add-in as the VSTO runtime was not found.");
            return VstoAddinInstallResult.VstoRuntimeNotFound;
        }

        // Determine ID and version of add-in we're going to install
        var (addinId, addinBundledVersion) = GetAddinMetadataFromVstoArchive(ourAddinInstallArchivePath);
        if (addinId is null || addinBundledVersion is null)
        {
            Log.Error($"VSTO add-in installation metadata could not be read: {ourAddinInstallArchivePath}");
            return VstoAddinInstallResult.InvalidAddinArchive;
        }
        if (addinId != ourBundledAddin["Id"])
        {
            Log.Error($"VSTO add-in ID is different from the expected ID: {addinId}");
            return VstoAddinInstallResult.InvalidAddinArchive;
        }

        // A null result covers three cases: not registered, manifest file missing, or version
        // folder name unparseable. All three are treated as "install fresh".
        var addinVersionCurrentlyInstalled = GetAddinVersionCurrentlyInstalled(scope, officeApp, addinId);
        if (addinVersionCurrentlyInstalled is null)
        {
            Log.Info($"{officeApp} add-in not detected (or incomplete). Will install.");
            return VstoAddinInstallResult.Success;
        }

        if (addinVersionCurrentlyInstalled > addinBundledVersion)
        {
            Log.Info($"Installed {officeApp} add-in is newer: {addinVersionCurrentlyInstalled} > {addinBundledVersion}. Keeping existing.");
            return VstoAddinInstallResult.LatestOrNewerInstalled;
        }

        // At the same version, only a per-file SHA-256 match against the archive counts as intact.
        // A missing or changed file leads to a reinstall.
        if (addinVersionCurrentlyInstalled == addinBundledVersion)
        {
            var installDir = GetAddinInstallDir(officeApp, addinVersionCurrentlyInstalled);

            // Intact: directory exists *and* its files match the archive
            if (Directory.Exists(installDir) && VerifyFileIntegrity(installDir, ourAddinInstallArchivePath))
            {
                Log.Info($"Installed {officeApp} add-in is same version and intact: {addinVersionCurrentlyInstalled}.");
                return VstoAddinInstallResult.LatestOrNewerInstalled;
            }

            // Otherwise fall through to install logic to repair / reinstall
            Log.Warn($"Installed {officeApp} {addinVersionCurrentlyInstalled} appears broken/incomplete. Will reinstall.");
            return VstoAddinInstallResult.Success;
        }

        // Only an older installed version reaches this line.
        Log.Info($"Installed {officeApp} is older ({addinVersionCurrentlyInstalled} < {addinBundledVersion}). Will upgrade.");
        return VstoAddinInstallResult.Success;
    }

    internal static void Startup()
    {
        // Only MSI installs have a machine-wide copy that can make a per-user copy redundant.
        if (AppInstall.AppInstaller == AppInstall.InstallerType.Msi)
        {
            RemoveRedundantVstoAddinInstallation(VstoOfficeApp.Word);
            RemoveRedundantVstoAddinInstallation(VstoOfficeApp.Outlook);
            RemoveRedundantVstoAddinInstallation(VstoOfficeApp.Excel);
        }
    }

    internal static bool Uninstall(SetupShared.InstallScope scope)
    {
        // The non-short-circuit & makes all three uninstalls run even if an earlier one fails. The
        // result is true only if all succeed.
        return Uninstall(scope, VstoOfficeApp.Word)
            & Uninstall(scope, VstoOfficeApp.Outlook)
            & Uninstall(scope, VstoOfficeApp.Excel);
    }

    internal static bool IsVstoRuntimeInstalled()
    {
        Log.Debug("Checking if the VSTO runtime is installed ...");

        // https://learn.microsoft.com/en-us/visualstudio/vsto/how-to-deploy-the-vsto-runtime
        int? installedValue = 0;
        var installedVersion = string.Empty;

        // The runtime's setup key is read from the 32-bit view on 64-bit Windows. Install must be
        // the DWORD 1 for the runtime to count as installed.
        var regKeyName = Environment.Is64BitOperatingSystem
            ? @"Software\Wow6432Node\Microsoft\VSTO Runtime Setup\v4"
            : @"Software\Microsoft\VSTO Runtime Setup\v4";

        if (Registry.LocalMachine.TryOpenSubKey(regKeyName, false, out var regKey)
            && regKey!.TryGetDwordValue("Install", ref installedValue))
        {
            // Version is only used for logging. A missing value does not change the result.
            regKey!.TryGetStringValue("Version", out installedVersion);
        }
        // installedValue starts at 0, so a missing key or value reads as not installed.
        if (installedValue == 1)
        {
            Log.Debug(string.IsNullOrWhiteSpace(installedVersion)
                ? "VSTO runtime is installed but couldn't obtain its version."
                : $"VSTO runtime is installed (v{installedVersion}).");
        }
        else
        {
            Log.Warn("VSTO runtime is not installed.");
        }

        regKey?.Dispose();
        return installedValue == 1;
    }

    /// <summary>
    /// The target folder is InstalledAddinsDir\App\Version, with the version read from the
    /// archive's manifest. Each version therefore gets its own folder.
    /// </summary>
    internal static bool ExtractVstoAddinIfNecessary(VstoOfficeApp officeApp)
    {
        var meta = GetBundledAddinMetadata(officeApp);
        var archivePath = Path.Combine(BundledAddinsDir, meta["Archive"]);

        if (!File.Exists(archivePath))
        {
            Log.Info($"Archive missing for {officeApp}: {archivePath}. Skipping extraction.");
            return false;
        }

        var (_, version) = GetAddinMetadataFromVstoArchive(archivePath);
        if (version is null)
        {
            Log.Error($"Cannot determine version in {archivePath}. Skipping extraction.");
            return false;
        }

        var addinInstallDir = GetAddinInstallDir(officeApp, version);
        return ExtractVstoAddinIfNecessary(archivePath, addinInstallDir);
    }

    /// <summary>
    /// Ensures the VSTO add-in archive is extracted to the appropriate location.
    /// If the archive is already extracted and unchanged, extraction is skipped.
    /// </summary>
    /// <param name="bundledAddinPath">The absolute file path to the ZIP archive.</param>
    /// <param name="addinInstallDir">The absolute directory path where we will install the VSTO add-in files.</param>
    /// <returns>True if the archive is extracted and ready for use; false if extraction failed.</returns>
    internal static bool ExtractVstoAddinIfNecessary(string bundledAddinPath, string addinInstallDir)
    {
        if (!File.Exists(bundledAddinPath))
        {
            Log.Error($"VSTO add-in archive not found: {bundledAddinPath}");
            return false;
        }

        // Check if already extracted and up-to-date
        if (Directory.Exists(addinInstallDir) && VerifyFileIntegrity(addinInstallDir, bundledAddinPath))
        {
            Log.Info("The VSTO add-in is already extracted and up-to-date.");
            return true;
        }

        // If directory exists (partially or fully wrong), clean it out first
        if (Directory.Exists(addinInstallDir))
        {
            try
            {
                Directory.Delete(addinInstallDir, recursive: true);
                Log.Debug($"Cleaned up old/partial installation directory.");
            }
            catch (Exception ex)
            {
                Log.Error($"Failed to clean up installation directory: {ex.Message}");
                return false;
            }
        }

        // Proceed to extract
        Log.Debug($"Extracting VSTO add-in to directory: {addinInstallDir}");
        try
        {
            ZipFile.ExtractToDirectory(bundledAddinPath, addinInstallDir);
            Log.Info("VSTO add-in extraction complete.");
            return true;
        }
        catch (Exception ex)
        {
            Log.Error($"Failed to extract the VSTO add-in: {ex.Message}");

            // Cleanup on failure too
            if (Directory.Exists(addinInstallDir))
            {
                try
                {
                    Directory.Delete(addinInstallDir, recursive: true);
                    Log.Debug("Cleaned up installation directory after extraction failure.");
                }
                catch (Exception cleanupEx)
                {
                    Log.Error($"Failed to clean up installation directory after extraction failure: {cleanupEx.Message}");
                }
            }

            return false;
        }
    }

    /// <summary>
    /// Installs the VSTO add-in to the specified scope.
    /// </summary>
    /// <param name="scope">The scope of the installation (e.g., user or local machine).</param>
    /// <param name="officeApp">The Office application for which to install the VSTO add-in such as <c>VstoOfficeApp.Word</c>.</param>
    /// <returns><c>VstoAddinInstallResult.Success</c> if the add-in is installed successfully.</returns>
    private static VstoAddinInstallResult Install(
        SetupShared.InstallScope scope,
        VstoOfficeApp officeApp)
    {
        var meta = GetBundledAddinMetadata(officeApp);
        var archivePath = Path.Combine(BundledAddinsDir, meta["Archive"]);
        // A null version here makes GetAddinInstallDir's AssertNotNull throw. Callers reach this
        // only after Validate has read the archive successfully.
        var (addinId, version) = GetAddinMetadataFromVstoArchive(archivePath);
        var addinInstallDir = GetAddinInstallDir(officeApp, version);
        var deploymentManifestPath = Path.Combine(addinInstallDir, addinId + ".vsto");

        // Proceed to register the VSTO add-in
        if (!InstallToRegistry(
            scope,
            officeApp,
            deploymentManifestPath,
            meta["Id"],
            meta["FriendlyName"],
            meta["Description"]))
        {
            return VstoAddinInstallResult.RegistrationFailed;
        }

        return VstoAddinInstallResult.Success;
    }

    /// <summary>
    /// Only files listed in the archive are checked. Extra files in the directory do not make it
    /// fail.
    /// </summary>
    internal static bool VerifyFileIntegrity(string directoryPath, string zipFilePath)
    {
        using var zip = ZipFile.OpenRead(zipFilePath);
        foreach (var entry in zip.Entries)
        {
            // Entry paths use the archive's relative layout, so the directory must mirror the ZIP
            // structure exactly.
            var destPath = Path.Combine(directoryPath, entry.FullName);

            // if the file doesn't exist at all, we're not ready
            if (!File.Exists(destPath))
            {
                return false;
            }

            // compare checksums of the existing file vs. the archive entry
            var fileChecksum = ComputeChecksum(destPath);
            var archiveChecksum = ComputeChecksum(entry);
            if (fileChecksum != archiveChecksum)
            {
                return false;
            }
        }
        return true;
    }

    internal static string ComputeChecksum(string filePath)
    {
        using var fs = File.OpenRead(filePath);
        return Convert.ToHexString(SHA256.HashData(fs));
    }

    internal static string ComputeChecksum(ZipArchiveEntry entry)
    {
        using var stream = entry.Open();
        return Convert.ToHexString(SHA256.HashData(stream));
    }

    private static bool InstallToRegistry(
        SetupShared.InstallScope scope,
        VstoOfficeApp officeApp,
        string deploymentManifestPath,
        string addinId,
        string friendlyName,
        string description)
    {
        Log.Debug($"Registering VSTO add-in for {officeApp} (Scope: {scope}) ...");

        var root = SetupShared.GetRootRegistryKey(scope);
        var keyPath = GetAddInKeyPath(officeApp, addinId, root);
        // The root comes from the scope: the current user or the whole machine.
        if (!root.TryOpenOrCreateSubKey(keyPath, out var key))
        {
            Log.Error($"Failed to open or create the VSTO add-in registry key: " +
                      $"{root.GetShortRootKeyString()}\\{keyPath}");
            return false;
        }

        var manifest = $"file:///{deploymentManifestPath}|vstolocal";

        try
        {
            key!.SetValue("FriendlyName", friendlyName, RegistryValueKind.String);
            key.SetValue("Description", description, RegistryValueKind.String);
            key.SetValue("Manifest", manifest, RegistryValueKind.String);
            // LoadBehavior 3 tells Office to load the add-in at startup.
            key.SetValue("LoadBehavior", 3);
        }
        catch (Exception ex)
        {
            Log.Error($"Exception registering Lornetec add-in: {addinId}", ex);
            return false;
        }
        finally
        {
            key!.Dispose();
        }
        return true;
    }

    /// <summary>
    /// Uninstalls the specified Office VSTO add-in for the specified installation scope.
    /// </summary>
    /// <param name="scope">The installation scope (user or local machine).</param>
    /// <param name="officeApp">The Office application for which to uninstall the VSTO add-in.</param>
    /// <returns>True if uninstalled successfully (or not installed).</returns>
    internal static bool Uninstall(SetupShared.InstallScope scope, VstoOfficeApp officeApp)
    {
        Log.Info($"Uninstalling VSTO add-in for {officeApp} (Scope: {scope}) ...");

        var meta = GetBundledAddinMetadata(officeApp);
        var addinId = meta["Id"];

        // If the add-in is registered but its manifest file is gone, it counts as not installed
        // and the registry key is left in place.
        var currentVersion = GetAddinVersionCurrentlyInstalled(scope, officeApp, addinId);
        if (currentVersion is null)
        {
            Log.Debug($"The VSTO add-in is not installed: {addinId}");
            return true;
        }

        return RemoveFromRegistry(scope, officeApp, addinId);
    }

    private static bool RemoveFromRegistry(
        SetupShared.InstallScope scope,
        VstoOfficeApp officeApp,
        string addinId)
    {
        var root = SetupShared.GetRootRegistryKey(scope);
        var registryKeyPath = GetAddInKeyPath(officeApp, addinId, root);

        Log.Debug($"Unregistering VSTO add-in for {officeApp} (Scope: {scope}) ...");

        try
        {
            // If the key is missing, that is not an error, so removal can be repeated.
            root.DeleteSubKeyTree(registryKeyPath, throwOnMissingSubKey: false);
        }
        catch (Exception ex)
        {
            Log.Error($"Exception deleting registry key: {root.GetShortRootKeyString()}\\{registryKeyPath}", ex);
            return false;
        }
        return true;
    }

    private static bool ConvertAddinInstallResult(VstoAddinInstallResult result) => result == VstoAddinInstallResult.Success;

    /// <summary>
    /// Extracts the ID (described as add-in name in the VSTO deployment manifest) and version of a VSTO addin by examining its deployment manifest XML.
    /// </summary>
    private static (string? addinId, Version? version) GetAddinMetadataFromDeploymentManifest(XmlDocument xmlDoc)
    {
        // VSTO deployment manifests put assemblyIdentity in the asm.v1 namespace. Without this
        // prefix mapping the XPath matches nothing.
        var nsMgr = new XmlNamespaceManager(xmlDoc.NameTable);
        nsMgr.AddNamespace("asmv1", "urn:schemas-microsoft-com:asm.v1");

        // Find the first <assemblyIdentity name="..." version="..." />
        var identityNode = xmlDoc.SelectSingleNode(
            "//asmv1:assemblyIdentity[@name and @version]",
            nsMgr);

        if (identityNode is null)
        {
            Log.Error("Failed to locate the \"assemblyIdentity\" node in the VSTO deployment manifest.");
            return (null, null);
        }

        // Every ".vsto" in the name is removed. For example, "Lornetec.CompareTool.WordAddIn.vsto"
        // becomes "Lornetec.CompareTool.WordAddIn".
        var addinId = identityNode.Attributes!["name"].AssertNotNull().Value.Replace(".vsto", string.Empty);
        if (!Version.TryParse(identityNode.Attributes!["version"].AssertNotNull().Value, out var addinVersion))
        {
            Log.Error($"Failed to parse the \"version\" attribute in the VSTO deployment manifest for add-in: {addinId}");
            // The ID is still returned without a version, and callers treat that as an invalid
            // archive.
            return (addinId, null);
        }

        Log.Debug($"Successfully parsed add-in details from VSTO deployment manifest: " +
                 $"{addinId} (v{addinVersion})");
        return (addinId, addinVersion);
    }

    /// <summary>
    /// Extracts the ID (described as add-in name in the VSTO deployment manifest) and version of a bundled VSTO addin by examining its deployment manifest XML.
    /// </summary>
    /// <param name="archivePath">
    /// The absolute file path of the VSTO add-in archive (ZIP file containing the VSTO and DLL files).
    /// </param>
    private static (string? addinId, Version? version) GetAddinMetadataFromVstoArchive(string archivePath)
    {
        ZipArchive zipArchive;
        try
        {
            zipArchive = ZipFile.OpenRead(archivePath);
        }
        catch (Exception ex)
        {
            Log.Error($"Failed to open or read the VSTO add-in archive: {archivePath}", ex);
            return (null, null);
        }

        var foundDeploymentManifest = false;
        string? addinId = null;
        Version? addinVersion = null;
        foreach (var entry in zipArchive.Entries)
        {
            // Entries are matched by file name, ignoring case. Only the first .vsto entry is read,
            // because both branches below break.
            if (!entry.Name.EndsWith(".vsto", StringComparison.OrdinalIgnoreCase))
            {
                // Not the VSTO manifest file we're looking for
                continue;
            }

            foundDeploymentManifest = true;
            // With no XML resolver, the manifest cannot make the parser fetch external entities or
            // DTDs.
            var deploymentManifestXmlDoc = new XmlDocument { XmlResolver = null };
            using (var sr = new StreamReader(entry.Open()))
            using (var stream = XmlReader.Create(sr, new XmlReaderSettings { XmlResolver = null }))
            {
                try
                {
                    deploymentManifestXmlDoc.Load(stream);
                }
                catch (XmlException ex)
                {
                    Log.Error($"Failed to parse the VSTO add-in deployment manifest: " +
                              $"{archivePath} -> {entry}", ex);
                    // On a parse error the ID and version stay null, while foundDeploymentManifest
                    // is still true, so the "no manifest" log below is not written.
                    break;
                }

                (addinId, addinVersion) = GetAddinMetadataFromDeploymentManifest(deploymentManifestXmlDoc);
                break;
            }
        }

        if (!foundDeploymentManifest)
        {
            Log.Error($"No VSTO deployment manifest was found in the archive: {archivePath}");
        }

        zipArchive.Dispose();
        return (addinId, addinVersion);
    }

    internal static Version? GetAddinVersionCurrentlyInstalled(
        SetupShared.InstallScope scope,
        VstoOfficeApp app,
        string addinId)
    {
        // A registry value that is blank or whitespace counts the same as a missing one.
        if (!TryGetManifestPath(scope, app, addinId, out var manifestPath) || string.IsNullOrWhiteSpace(manifestPath))
        {
            Log.Debug($"{addinId} VSTO add-in is not installed.");
            return null;
        }

        // IMPORTANT:
        //   The presence of the registry value "Manifest" is not a guarantee that the add-in is installed.
        //   We must always check the file system to see if the manifest file actually exists.
        if (!File.Exists(manifestPath))
        {
            Log.Warn($"Registry claims {addinId} is installed, but manifest is missing: {manifestPath}");
            return null;
        }

        var directoryName = Path.GetFileName(Path.GetDirectoryName(manifestPath));
        if (directoryName != null && Version.TryParse(directoryName, out var version))
        {
            return version;
        }
        else
        {
            Log.Error($"Failed to parse version directory for {addinId}: {directoryName}");
            return null;
        }
    }

    /// <summary>
    /// Gets the currently installed file path of the VSTO add-in's deployment manifest file.
    /// </summary>
    /// <param name="scope">The installation scope (user or local machine).</param>
    /// <param name="app">Office app type.</param>
    /// <param name="addinId">The add-in's identifier.</param>
    /// <param name="path">
    /// On exit, contains the add-in's deployment manifest file path if it was found; otherwise <c>null</c>.
    /// </param>
    /// <returns><c>true</c> if the deployment manifest file path was found.</returns>
    private static bool TryGetManifestPath(
        SetupShared.InstallScope scope,
        VstoOfficeApp app,
        string addinId,
        out string? path)
    {
        path = null;
        var root = SetupShared.GetRootRegistryKey(scope);
        var registryKeyPath = GetAddInKeyPath(app, addinId, root);
        var success = root.TryGetSubKeyStringValue(registryKeyPath, "Manifest", out var manifestPath);
        if (!success)
        {
            return false;
        }
        if (string.IsNullOrWhiteSpace(manifestPath))
        {
            return false;
        }
        // Convert file:///C:\path\to\file.vsto|vstolocal to "C:\path\to\file.vsto"
        path = manifestPath!.Replace("file:///", "").Replace("|vstolocal", "");
        return true;
    }

    internal static Version? GetAddinVersionLastLoaded(VstoOfficeApp officeApp, string addinId)
    {
        // The last loaded version is kept per user, under the product's own key, whatever the
        // install scope.
        var root = Registry.CurrentUser;
        var registryKeyPath = $@"Software\Lornetec\Integrations\{officeApp}";
        if (!root.TryGetSubKeyStringValue(
            registryKeyPath,
            "LastLoadedVersion",
            out var lastLoadedStr))
        {
            Log.Debug($"{addinId} add-in not installed or has never been loaded.");
            return null;
        }
        if (!Version.TryParse(lastLoadedStr, out var loadedVersion))
        {
            Log.Error($"The \"{"LastLoadedVersion"}\" registry value for the {addinId} VSTO add-in could not be parsed.");
            return null;
        }
        Log.Debug($"Previously loaded {officeApp} add-in version: {loadedVersion}");
        return loadedVersion;
    }

    private static Dictionary<string, string> GetBundledAddinMetadata(VstoOfficeApp officeApp)
    {
        switch (officeApp)
        {
            case VstoOfficeApp.Outlook:
                return OutlookAddin;

            case VstoOfficeApp.Word:
                return WordAddin;

            case VstoOfficeApp.Excel:
                return ExcelAddin;

            default:
                throw new ArgumentOutOfRangeException(nameof(officeApp));
        }
    }

    private static void RemoveRedundantVstoAddinInstallation(VstoOfficeApp officeApp)
    {
        // This is checked again here so that the method does nothing outside MSI even if it is
        // called from elsewhere.
        if (AppInstall.AppInstaller != AppInstall.InstallerType.Msi)
        {
            return;
        }

        var meta = GetBundledAddinMetadata(officeApp);
        var addinId = meta["Id"];
        var systemInstalledAddinVersion = GetAddinVersionCurrentlyInstalled(
            scope: SetupShared.InstallScope.Machine,
            officeApp,
            addinId);
        if (systemInstalledAddinVersion is null)
        {
            Log.Debug($"VSTO add-in is not installed for the system: {addinId}");
            return;
        }

        var userInstalledAddinVersion = GetAddinVersionCurrentlyInstalled(
            scope: SetupShared.InstallScope.User,
            officeApp,
            addinId);
        if (userInstalledAddinVersion is null)
        {
            Log.Debug($"VSTO add-in is not installed for the user: {addinId}");
            return;
        }

        // If USER installed add-in is newer than the SYSTEM one, leave it alone
        if (userInstalledAddinVersion > systemInstalledAddinVersion)
        {
            Log.Warn($"VSTO add-in installed for the user is newer than system add-in: " +
                     $"{userInstalledAddinVersion} > {systemInstalledAddinVersion}");
            return;
        }

        Log.Info($"Removing redundant VSTO add-in installation (Scope: {SetupShared.InstallScope.User}) ...");
        Uninstall(SetupShared.InstallScope.User, officeApp);
    }

    private static void UpdateAddinLoadBehavior(VstoOfficeApp officeApp)
    {
        Log.Debug($"Checking if {officeApp} add-in should load when {officeApp} next starts ...");

        // The scope mirrors where each installer type registers the add-in: machine for MSI, user
        // otherwise.
        var scope = AppInstall.AppInstaller == AppInstall.InstallerType.Msi
            ? SetupShared.InstallScope.Machine
            : SetupShared.InstallScope.User;

        var meta = GetBundledAddinMetadata(officeApp);
        var addinId = meta["Id"];
        var currentInstalledVersion = GetAddinVersionCurrentlyInstalled(
            scope,
            officeApp,
            addinId);

        // Nothing to do if the add-in isn't installed
        if (currentInstalledVersion == null)
        {
            return;
        }

        var previouslyLoadedVersion = GetAddinVersionLastLoaded(officeApp, addinId);
        // A null last loaded version never equals an installed version, so an add-in that has
        // never loaded is always forced to load.
        if (currentInstalledVersion == previouslyLoadedVersion)
        {
            Log.Debug($"{officeApp} VSTO add-in v{previouslyLoadedVersion} has previously loaded.");
            return;
        }

        Log.Info($"Forcing {officeApp} VSTO add-in to load at next start to refresh UI cache.");

        // This writes to the current user's hive even for machine-scope installs, so it affects
        // only this user.
        var root = Registry.CurrentUser;
        var registryKeyPath = GetAddInKeyPath(officeApp, addinId, root);
        if (!root.TryOpenOrCreateSubKey(registryKeyPath, out var key))
        {
            Log.Error($"Failed to open or create the VSTO add-in registry key: " +
                      $"{root.GetShortRootKeyString()}\\{registryKeyPath}");
            return;
        }

        try
        {
            // LoadBehavior 16 makes Office load the add-in once on the next start, which rebuilds
            // its cached UI. Office then switches it to load on demand.
            key!.SetValue("LoadBehavior", 16);
        }
        catch (Exception ex)
        {
            Log.Error($"Exception updating LoadBehavior for Lornetec add-in: {addinId}", ex);
        }
        finally
        {
            key!.Dispose();
        }
    }

    public static IOfficeInstallationInfo OfficeInstallationInfo
    {
        get
        {
            // Finding Office is done once and cached for the rest of the process. Changes to
            // Office after that are not seen.
            if (_officeInstallationInfo == null)
            {
                _officeInstallationInfo = new OfficeInstallationFinder().GetInstallationInfo();
            }
            return _officeInstallationInfo;
        }
    }

    public static string GetAddInKeyPath(VstoOfficeApp officeApp, string addinId, RegistryKey root)
    {
        // The key path depends on the OS bitness, the Office architecture and the hive. 32-bit
        // Office on 64-bit Windows reads the machine key through WOW64 redirection, which this
        // 64-bit process reaches under Wow6432Node; HKCU\Software is shared by both views. Every
        // read, write and delete in this class uses this method, so they all use the same path.
        var addInPath = Environment.Is64BitOperatingSystem && OfficeInstallationInfo.InstallArch == OfficeInstallArch.x86
                        && root.Name == Registry.LocalMachine.Name
            ? $@"Software\Wow6432Node\Microsoft\Office\{officeApp}\Addins\{addinId}"
            : $@"Software\Microsoft\Office\{officeApp}\Addins\{addinId}";

        Log.Debug($"Add-in path in use: {addInPath}");
        return addInPath;
    }

    /// <summary>
    /// Checks whether the specified add-in is registered for the MS Office application,
    /// for either the current user or the local machine.
    /// </summary>
    /// <param name="officeApp">The Office application for which to check the VSTO add-in such as <c>VstoOfficeApp.Word</c>.</param>
    /// <param name="addinId">The add-in's internal identifier.</param>
    /// <returns>True if installed in either registry CurrentUser or LocalMachine, false if neither (or if error occurred).</returns>
    public static bool IsAddInInstalled(VstoOfficeApp officeApp, string addinId)
    {
        // Each hive is probed at the path Office reads there, so the check does not depend on the
        // install scope.
        var keyPath = GetAddInKeyPath(officeApp, addinId, Registry.CurrentUser);

        try
        {
            using var userRoot = Registry.CurrentUser;
            using var userKey = userRoot.OpenSubKey(keyPath, writable: false);
            if (userKey != null)
            {
                Log.Info($"Found {addinId} in {userRoot.Name}");
                return true;
            }
        }
        catch (Exception ex)
        {
            Log.Error("Error: Could not check if add in is installed for Registry CurrentUser.", ex);
        }

        try
        {
            using var machineRoot = Registry.LocalMachine;
            using var machineKey = machineRoot.OpenSubKey(GetAddInKeyPath(officeApp, addinId, machineRoot), writable: false);
            if (machineKey != null)
            {
                Log.Info($"Found {addinId} in {machineRoot.Name}");
                return true;
            }
        }
        catch (Exception ex)
        {
            Log.Error("Error: Could not check if add in is installed for Registry LocalMachine.", ex);
        }

        Log.Debug($"Add-in {addinId} not found in CurrentUser or LocalMachine registry");
        return false;
    }

    public static string GetLatestSignedVstoManifest(VstoOfficeApp officeApp)
    {
        var meta = GetBundledAddinMetadata(officeApp);
        var archivePath = Path.Combine(BundledAddinsDir, meta["Archive"]);
        // The application manifest is Id.dll.manifest, next to the deployment manifest in the
        // versioned folder. It is the file that WindowsCrypt is given.
        var (addinId, version) = GetAddinMetadataFromVstoArchive(archivePath);
        var addinInstallDir = GetAddinInstallDir(officeApp, version);
        return Path.Combine(addinInstallDir, addinId + ".dll.manifest");
    }

    private static string GetAddinInstallDir(VstoOfficeApp officeApp, Version? addinBundledVersion)
        => Path.Combine(
            InstalledAddinsDir,
            officeApp.ToString(),
            addinBundledVersion.AssertNotNull().ToString());
}
