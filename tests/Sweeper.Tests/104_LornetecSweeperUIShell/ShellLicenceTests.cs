using System;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading.Tasks;
using Autofac;
using Autofac.Core;
using Lornetec.CompareTool.Ipc.NamedPipe;
using Lornetec.HttpListener.Sweeper;
using Lornetec.Licensing.Validation;
using Lornetec.Sweeper.Types;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Lornetec.Sweeper.Tests;

/// <summary>
/// Licence status after the shell's licensing bootstrap with no licence activated: the shell's
/// license.status and the in-app listener's metadata/v1/license/status both answer "not activated".
/// </summary>
[Collection(ShellCollection.Name)]
public class ShellLicenceTests
{
    private sealed class FixedPortProvider(int port) : IPortProvider
    {
        public int ResolvePort() => port;
    }

    private static int FreePort()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        return port;
    }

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
            using var client = new HttpClient { BaseAddress = new Uri($"http://127.0.0.1:{port}/") };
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
