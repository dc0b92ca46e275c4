extern alias activation;
using System;
using System.IO;
using Autofac;
using Lornetec.ExceptionHandling;
using Lornetec.Licensing;
using activation::Lornetec.Licensing.Activation;
using activation::Lornetec.Licensing.Activation.Activator;
using activation::Lornetec.Licensing.Activation.ProductKeys;
using Lornetec.Licensing.Store;
using Lornetec.Settings;
using IPersistentLicensePathProvider = Lornetec.Licensing.Store.IPersistentLicensePathProvider;
using ISystemFingerprintProvider = Lornetec.Licensing.Validation.ISystemFingerprintProvider;
using Lornetec.Licensing.Validation;
using Lornetec.Sweeper.UI.Shell.Settings;
using Lornetec.Utilities.NetStandard;
using Lornetec.Ioc;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.Sweeper.UI.Shell.Licensing;

/// <summary>
/// Registers the licensing services used by the shell.
/// </summary>
internal sealed class ShellLicensingModule : Module
{
    protected override void Load(ContainerBuilder builder)
    {
        builder.RegisterType<SweeperPersistentLicensePathProvider>()
            .As<IPersistentLicensePathProvider>()
            .SingleInstance();
        builder.RegisterType<DesktopSystemFingerprintProvider>()
            .As<ISystemFingerprintProvider>()
            .SingleInstance();
        builder.RegisterType<CleanLicenseActivationSettings>()
            .As<ILicenseActivationSettings>()
            .SingleInstance();

        // The two licensing modules register through this wrapper over the same builder, so their
        // services land in this container next to the types above.
        var iocContainer = new IocContainer(builder);
        new LicenseValidationModule().Register(iocContainer);
        new LicenseActivationModule().Register(iocContainer);

        // Passing a null policy reader leaves product keys to come from the registry reader
        // configuration, which reads the activated key back from the shell settings.
        // Created on first use: the platform's policy reader is only available where 025 has one
        // (Windows, macOS), and elsewhere it fails when activation first asks for a key.
        builder.Register(_ =>
                new ProductKeyReader(
                    SweeperLicensingConfiguration.CreateRegistryReaderConfig(),
                    policyReader: null))
            .As<IProductKeyReader>()
            .SingleInstance();
        builder.RegisterInstance(SweeperLicensingConfiguration.CreateOfflineValidatorConfig());
        builder.RegisterInstance(SweeperLicensingConfiguration.CreateActivatorConfig());
    }
}

/// <summary>
/// Configuration for the offline license validator, the license activator and the product key reader.
/// </summary>
internal static class SweeperLicensingConfiguration
{
    private const string MetaCleanProductName = "lornetec-clean";

    /// <summary>
    /// Licences whose product name is null, empty or differs from the clean product name, ignoring
    /// case, are rejected.
    /// </summary>
    public static OfflineLicenseValidatorConfig CreateOfflineValidatorConfig() =>
        new()
        {
            IsValidProduct = productName =>
                !string.IsNullOrEmpty(productName) &&
                productName.EqualIgnoringCase(MetaCleanProductName),
        };

    public static LicenseActivatorConfig CreateActivatorConfig() =>
        new() { ManagedKeysReplace = static _ => true };

    public static ProductKeyReaderConfig CreateRegistryReaderConfig() =>
        new()
        {
            GetActivatedProductKeyFunc = () => SweeperSettingsRegistry.ActivatedProductKey.Value,
            PolicyNamespace = "Clean",
        };
}

/// <summary>
/// Persists license JSON as <c>license.json</c> under the clean app-data directory.
/// </summary>
internal sealed class SweeperPersistentLicensePathProvider : IPersistentLicensePathProvider
{
    /// <summary>
    /// Creates the directory on each call so the licence store can write the file even on first
    /// run.
    /// </summary>
    public string GetPath()
    {
        string directory = ProductDirectories.ZaldeRexAppData;
        try
        {
            Directory.CreateDirectory(directory);
        }
        catch (Exception ex)
        {
            // A failure to create the directory is reported but not rethrown; the path is still
            // returned and the failure then shows up when the file is used.
            ExceptionsPubSub.Instance.RequestHandling(ex);
        }

        return Path.Combine(directory, "license.json");
    }
}
