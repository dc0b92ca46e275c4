/*
 * The test class builds the IocContainer in its constructor. The two licensing modules are loaded
 * first. Then test doubles are registered for the licence file path, the signature check, the
 * activation settings, the product-key reader and the activation HTTP client. Start comes last.
 * The test runs one activation through ILicenseActivator and hands the response to CliActivation.
 * Dispose closes the container, then the server, then deletes the temp folder.
 */
extern alias activation;
using Autofac;
using LicenseServer.StandIn;
using Lornetec.CompareTool;
using Lornetec.CompareTool.Licensing;
using Lornetec.Ioc;
using Lornetec.Licensing.Tests;
using Xunit;

namespace Lornetec.Desktop.Tests;

using activation::Lornetec.Licensing.Activation;
using activation::Lornetec.Licensing.Activation.Activator;
using activation::Lornetec.Licensing.Activation.ProductKeys;
using IActivationHttpClientProvider = activation::Lornetec.Licensing.Activation.Server.IHttpClientProvider;

/// <summary>
/// `--activate-license KEY`: the desktop's licensing modules activate against the refusing licence-server
/// stand-in, and the refusal becomes the command line's error token and exit code.
/// </summary>
public sealed class CliActivationTests : IDisposable
{
    private readonly RefusingLicenseServer _server = new();
    private readonly string _directory = Path.Combine(Path.GetTempPath(), "lornetec-desktop-activation-" + Guid.NewGuid().ToString("N"));
    private readonly IocContainer _container = new();

    public CliActivationTests()
    {
        // The licence path points into this folder, so the folder must exist before anything might
        // write there.
        Directory.CreateDirectory(_directory);
        var settings = new InMemoryActivationSettings();
        _container.Load(new Lornetec.Licensing.LicenseValidationModule(), new CompareToolLicenseActivationModule());
        _container.Builder.RegisterInstance(new FixedLicensePath(Path.Combine(_directory, "license.json"))).As<Lornetec.Licensing.Store.IPersistentLicensePathProvider>();
        _container.Builder.RegisterInstance(new RefusingSignatureCheck()).As<Lornetec.Licensing.Validation.IEncryptionWrapper>();
        _container.Builder.RegisterInstance(settings).As<ILicenseActivationSettings>();
        // The reader gets the activated key back from the same in-memory settings the activator
        // writes to. It reads no policy keys.
        _container.Builder.RegisterInstance(new ProductKeyReader(
                new ProductKeyReaderConfig { GetActivatedProductKeyFunc = settings.GetActivatedProductKey, PolicyNamespace = "Compare" },
                new NoPolicyKeys()))
            .As<IProductKeyReader>();
        _container.Builder.RegisterInstance(new StandInClientProvider(_server)).As<IActivationHttpClientProvider>();
        // Start comes after every registration.
        _container.Start();
    }

    [Fact]
    public async Task Activation_refused_by_the_server_exits_with_could_not_connect()
    {
        // The key is not a real product key and the server refuses anyway, so activation cannot
        // succeed.
        var response = await _container.Get<ILicenseActivator>().Activate("NOT-A-PRODUCT-KEY", ProductKeyOrigin.Manual);

        Assert.False(response.IsSuccess);
        Assert.Equal(CliActivation.ExitCouldNotConnect, CliActivation.MapExitCode(response));
        Assert.Equal("COULD_NOT_CONNECT", CliActivation.ErrorToken(response));
        // No licence file is written when the server refuses.
        Assert.False(File.Exists(Path.Combine(_directory, "license.json")));
    }

    public void Dispose()
    {
        _container.Dispose();
        _server.Dispose();
        // The recursive delete also removes any files written under the folder.
        Directory.Delete(_directory, recursive: true);
    }
}
