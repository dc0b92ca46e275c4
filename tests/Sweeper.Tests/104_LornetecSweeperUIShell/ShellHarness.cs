using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading.Tasks;
using Autofac;
using Lornetec.Ioc;
using Lornetec.Licensing;
using Lornetec.Sweeper.Engine;
using Lornetec.Sweeper.UI.Shell.Licensing;
using Lornetec.Sweeper.UI.Shell.Settings;
using Lornetec.Metadata.WebHost;
using Lornetec.Platform.Email;
using Lornetec.Sweeper.Types.Dms;
using Lornetec.Sweeper.Types.Storage;
using Lornetec.Sweeper.Types.Transport;
using Lornetec.Sweeper.UI;
using Lornetec.Sweeper.UI.Shell;
using Lornetec.Sweeper.UI.Shell.Metadata;
using Lornetec.Sweeper.UI.Shell.Platform;
using Lornetec.Sweeper.UI.Shell.Telemetry;
using Lornetec.WebFrame.Abstractions.Transport;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Lornetec.Sweeper.Tests;

/// <summary>The shell's tests share its process-wide container (ShellServices) and licence locator, so they run one at a time.</summary>
[CollectionDefinition(Name, DisableParallelization = true)]
public sealed class ShellCollection
{
    public const string Name = "Sweeper shell";
}

/// <summary>
/// The shell as ShellBootstrap builds it (ContainerBootstrap with the caller's platform services),
/// with the metadata handlers wired onto a real TransportHost the way CleanMetadataApp wires them.
/// Queries go in as the page sends them; answers are read back from the resolveQuery/rejectQuery scripts.
/// </summary>
internal sealed class ShellHarness : IDisposable
{
    private readonly ConcurrentDictionary<string, TaskCompletionSource<JToken>> _pending = new();

    public IocContainer Container { get; }
    public TransportHost Transport { get; }

    public ShellHarness(Action<IocContainer>? registerPlatformServices = null)
    {
        Container = BuildContainer(registerPlatformServices ?? (_ => { }));
        ShellServices.Container = Container.Scope;
        Transport = new TransportHost(OnScript);

        var scope = Container.Scope;
        var registry = scope.Resolve<ArtefactRegistry>();
        var journal = scope.Resolve<SessionActivityJournal>();
        var profiles = scope.Resolve<IProfileStore>();
        var telemetry = scope.Resolve<IShellTelemetrySink>();
        IMipPrologue mip = scope.TryResolve<IMipPrologue>(out var prologue) ? prologue : new NoMipPrologue();

        new MetadataStageHandler(registry, journal).Register(Transport);
        new MetadataScanHandler(registry, telemetry, journal, mip).Register(Transport);
        new MetadataCleanHandler(registry, profiles, telemetry, journal, mip).Register(Transport);
        new MetadataConvertToPdfHandler(scope.Resolve<PdfConversionRunner>(), journal, mip).Register(Transport);
        new MetadataExportHandler(registry,
            scope.TryResolve<IDmsExporter>(out var dms) ? dms : new NoOpDmsExporter(),
            scope.Resolve<ILocalExporter>(), telemetry, new NoOpDesktopExportAnnouncer(),
            scope.Resolve<IPdfBundleWriter>(), journal, scope.Resolve<MipExportGate>(),
            scope.TryResolve<IEmailExporter>(out var email) ? email : new NoOpEmailExporter(),
            scope.Resolve<DmsExportGate>()).Register(Transport);
        new MetadataProfilesHandler(profiles).Register(Transport);
        new MetadataLicenseStatusHandler(ShellAppMode.Normal).Register(Transport);
    }

    /// <summary>Sends one query the way the page does and waits for its answer.</summary>
    public async Task<T> Query<T>(string name, object? payload = null) => (await Query(name, payload)).ToObject<T>()!;

    /// <summary>
    /// ContainerBootstrap.Build where the shell runs (Windows, macOS). Elsewhere its licensing module
    /// cannot load (025's product-key policy reader throws PlatformNotSupportedException), so the same
    /// registrations are made here with the licence validator but without the product-key reader and activator.
    /// </summary>
    private static IocContainer BuildContainer(Action<IocContainer> registerPlatformServices)
    {
        if (OperatingSystem.IsWindows() || OperatingSystem.IsMacOS())
        {
            return ContainerBootstrap.Build(ShellAppMode.Normal, registerPlatformServices);
        }

        var container = new IocContainer();
        var builder = container.Builder;
        container.Load(new SweeperEngineModule());
        builder.RegisterType<ArtefactRegistry>().AsSelf().SingleInstance();
        builder.RegisterType<SessionActivityJournal>().AsSelf().SingleInstance();
        builder.RegisterType<PdfConversionRunner>().AsSelf().SingleInstance();
        builder.RegisterType<PdfBundleWriter>().As<IPdfBundleWriter>().SingleInstance();
        builder.Register(_ => new MipExportGate(() => CleanMipSettings.MipSaveBehavior.Value)).AsSelf().SingleInstance();
        builder.RegisterType<DomainRulesStore>().AsSelf().SingleInstance();
        builder.RegisterType<AddInSettingsStore>().AsSelf().SingleInstance();
        builder.RegisterType<ProfileStore>().AsSelf().SingleInstance();
        builder.Register(c => c.Resolve<ProfileStore>()).As<IProfileStore>().SingleInstance();
        builder.RegisterType<ShellLocalExporter>().As<ILocalExporter>().SingleInstance();
        builder.RegisterType<DmsExportGate>().AsSelf().SingleInstance();
        builder.RegisterType<SweeperPersistentLicensePathProvider>().As<Lornetec.Licensing.Store.IPersistentLicensePathProvider>().SingleInstance();
        builder.RegisterType<Lornetec.Licensing.Validation.DesktopSystemFingerprintProvider>()
            .As<Lornetec.Licensing.Validation.ISystemFingerprintProvider>().SingleInstance();
        new LicenseValidationModule().Register(container);
        builder.RegisterInstance(SweeperLicensingConfiguration.CreateOfflineValidatorConfig());
        builder.RegisterModule(new ShellTelemetryModule());
        registerPlatformServices(container);
        container.Start();
        return container;
    }

    /// <summary>Sends one query the way the page does and returns the JSON answer.</summary>
    public async Task<JToken> Query(string name, object? payload = null)
    {
        var id = Guid.NewGuid().ToString("N");
        var answer = new TaskCompletionSource<JToken>(TaskCreationOptions.RunContinuationsAsynchronously);
        _pending[id] = answer;
        var message = new JObject { ["type"] = "query", ["name"] = name, ["queryId"] = id };
        if (payload is not null)
        {
            message["payload"] = JToken.FromObject(payload);
        }

        Transport.HandleMessage(message.ToString());
        return await answer.Task.WaitAsync(TimeSpan.FromSeconds(120));
    }

    /// <summary>Stages bytes through document.stage and returns the handle.</summary>
    public async Task<ArtefactHandle> Stage(string path, byte[] content) =>
        (await Query<StageResponse>("document.stage", new StageRequest { Path = path, Content = Convert.ToBase64String(content) })).Handle;

    /// <summary>
    /// Stages <paramref name="content"/> and cleans it through document.clean, keeping the
    /// <paramref name="preserve"/> kinds (camel-case transport names) by per-file override.
    /// Returns the answer and the cleaned bytes (null when the clean was refused).
    /// </summary>
    public async Task<(JToken Response, byte[]? Cleaned)> Clean(string path, byte[] content, string? profileId = null, params string[] preserve)
    {
        var request = JObject.FromObject(new MetadataCleanRequest { Path = path, Handle = await Stage(path, content), ProfileId = profileId });
        request["overrides"] = new JArray(preserve.Select(kind => new JObject
        {
            ["path"] = new JArray(path), ["kind"] = kind, ["action"] = new JObject { ["action"] = "preserve" },
        }));
        var response = await Query("document.clean", request);
        var handle = response["handle"]!.ToObject<ArtefactHandle>();
        return (response, handle.IsNone ? null : Bytes(handle));
    }

    public byte[] Bytes(ArtefactHandle handle) =>
        System.IO.File.ReadAllBytes(Container.Scope.Resolve<ArtefactRegistry>().Resolve(handle).Source.ToString());

    private void OnScript(string script)
    {
        var resolved = script.StartsWith("window.transport?.resolveQuery(", StringComparison.Ordinal);
        if (!resolved && !script.StartsWith("window.transport?.rejectQuery(", StringComparison.Ordinal))
        {
            return; // progress, heartbeat and pushed events
        }

        var open = script.IndexOf('(');
        var args = JArray.Parse("[" + script.Substring(open + 1, script.LastIndexOf(')') - open - 1) + "]");
        if (_pending.TryRemove((string)args[0]!, out var answer))
        {
            if (resolved)
            {
                answer.SetResult(JToken.Parse((string)args[1]!));
            }
            else
            {
                answer.SetException(new InvalidOperationException((string)args[1]));
            }
        }
    }

    public void Dispose()
    {
        Transport.Dispose();
        ShellServices.Container = null;
        Container.Dispose();
    }
}
