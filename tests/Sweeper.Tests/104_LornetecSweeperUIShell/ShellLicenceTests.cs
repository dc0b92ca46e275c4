using System.Threading.Tasks;
using Autofac;
using Autofac.Core;
using Lornetec.CompareTool.Ipc.NamedPipe;
using Lornetec.HttpListener.Sweeper;
using Lornetec.Licensing.Validation;
using Lornetec.Sweeper.Types;
using Newtonsoft.Json.Linq;
using Xunit;
using static Lornetec.Sweeper.Tests.ListenerTestSupport;

namespace Lornetec.Sweeper.Tests;

/// <summary>
/// Licence status after the shell's licensing bootstrap with no licence activated: the shell's
/// license.status and the in-app listener's metadata/v1/license/status both answer "not activated".
/// </summary>
[Collection(ShellCollection.Name)]
public class ShellLicenceTests
{
    [Fact]
    public async Task Unlicensed_status_is_reported_by_the_shell_and_its_listener()
    {
        using var shell = new ShellHarness();
        try
        {
            // As ShellBootstrap's licensing bootstrap: the validator goes into the locator; when it
            // cannot be built (043's public-key resource is a placeholder here) licensing stays unavailable.
            try
            {
                CleanLicenseLocator.Validator = shell.Container.Scope.Resolve<IOfflineLicenseValidator>();
            }
            catch (DependencyResolutionException)
            {
            }

            var status = await shell.Query("license.status");
            Assert.False((bool)status["activated"]!);
            Assert.Null((string?)status["productKey"]);

            var port = FreePort();
            using var listener = new SweeperListener(new FixedPortProvider(port), new EnvironmentPipeNameProvider(SweeperServicePipeConfig.Instance));
            Assert.True(listener.Run().Success);
            using var client = Client(port);
            var http = JObject.Parse(await client.GetStringAsync("metadata/v1/license/status"));
            Assert.False((bool)http["activated"]!);
            Assert.Null((string?)http["productKey"]);
        }
        finally
        {
            CleanLicenseLocator.Validator = null;
        }
    }
}
