/*
 * Exposes licensing, update, clipboard, onboarding, telemetry, troubleshooting, log-export and
 * release-channel operations to a web front end over a transport host. Each handler takes one of
 * two shapes: a QueryHandler subclass, named by the route string given to its base constructor,
 * that returns a DTO from HandleAsync; or a plain class whose Register binds a command name to a
 * void callback through host.OnCommand. The license handlers read the activator and current
 * license from the static CleanLicenseLocator and turn them into DTOs through
 * LicenseStatusDtoBuilder. Most failures become failure DTOs or log entries instead of exceptions.
 * The onboarding status query reads the same settings flags that the accept and acknowledge
 * commands set.
 */
extern alias activation;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using activation::Lornetec.Licensing.Activation.Activator;
using activation::Lornetec.Licensing.Activation.ProductKeys;
using Lornetec.Sweeper.Types;
using Lornetec.Sweeper.Types.Transport;
using Lornetec.Sweeper.UI.Shell.Platform;
using Lornetec.Sweeper.UI.Shell.Telemetry;
using Lornetec.Sweeper.UI.Shell.Updater;
using Lornetec.Velopack;
using Lornetec.WebFrame.Abstractions.Queries;
using log4net;
using Newtonsoft.Json.Linq;
using Velopack;

namespace Lornetec.Sweeper.UI.Shell.Metadata;

/// <summary>
/// The camel-case naming strategy maps the JSON property productKey onto ProductKey.
/// </summary>
[Serializable]
[Newtonsoft.Json.JsonObject(NamingStrategyType = typeof(Newtonsoft.Json.Serialization.CamelCaseNamingStrategy))]
internal sealed class ActivateLicenseRequest
{
    public string ProductKey { get; set; }
}

/// <summary>
/// Answers license.status from the current license, except in AdminProfileEditor mode, where it
/// reports activated without consulting the licensing system at all.
/// </summary>
internal sealed class MetadataLicenseStatusHandler : QueryHandler<LicenseStatusDto>
{
    private readonly ShellAppMode _appMode;

    public MetadataLicenseStatusHandler(ShellAppMode appMode = ShellAppMode.Normal) : base("license.status")
    {
        _appMode = appMode;
    }

    public override Task<LicenseStatusDto> HandleAsync()
    {
        if (_appMode == ShellAppMode.AdminProfileEditor)
            return Task.FromResult(new LicenseStatusDto { Activated = true });
        return Task.FromResult(LicenseStatusDtoBuilder.BuildStatusDto(CleanLicenseLocator.Current));
    }
}

/// <summary>
/// Answers license.refresh by asking the activator to renew if due, with the ManualRefresh trigger,
/// then reporting the resulting status.
/// </summary>
internal sealed class MetadataLicenseRefreshHandler : QueryHandler<LicenseStatusDto>
{
    private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    private readonly ShellAppMode _appMode;

    public MetadataLicenseRefreshHandler(ShellAppMode appMode = ShellAppMode.Normal) : base("license.refresh")
    {
        _appMode = appMode;
    }

    public override async Task<LicenseStatusDto> HandleAsync()
    {
        if (_appMode == ShellAppMode.AdminProfileEditor)
            return new LicenseStatusDto { Activated = true };

        var activator = CleanLicenseLocator.Activator;
        // With no activator, the same builder runs with a null license, so the caller still gets a
        // status DTO in the usual shape.
        if (activator == null)
            return LicenseStatusDtoBuilder.BuildStatusDto(null);

        // A renewal failure is logged and swallowed so the caller still receives a status. The
        // status is read after the await, so it reflects a renewal that succeeded.
        try
        {
            await activator.RenewIfDue(LicenseRenewalTrigger.ManualRefresh).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            Log.Error("License refresh failed", ex);
        }

        return LicenseStatusDtoBuilder.BuildStatusDto(CleanLicenseLocator.Current);
    }
}

/// <summary>
/// Activates a product key from the request. Every return path records exactly one
/// license-activated telemetry event, with true only on the success path.
/// </summary>
internal sealed class MetadataLicenseActivateHandler : QueryHandler<ActivateLicenseRequest, ActivationResponseDto>
{
    private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    private readonly IShellTelemetrySink _telemetry;

    public MetadataLicenseActivateHandler(IShellTelemetrySink telemetry) : base("license.activate")
    {
        _telemetry = telemetry;
    }

    public override async Task<ActivationResponseDto> HandleAsync(ActivateLicenseRequest request)
    {
        var activator = CleanLicenseLocator.Activator;
        if (activator == null)
        {
            ShellTelemetryBuilder.TrackLicenseActivated(_telemetry, false);
            return new ActivationResponseDto
                { IsSuccess = false, ErrorMessage = "License system not initialized", FriendlyErrorMessage = "License system not initialized" };
        }

        // A null request or key yields null. Trimming makes a whitespace-only key empty, for
        // example "   " becomes "", so it gets "Product key is required".
        var productKey = request?.ProductKey?.Trim();

        if (string.IsNullOrEmpty(productKey))
        {
            ShellTelemetryBuilder.TrackLicenseActivated(_telemetry, false);
            return new ActivationResponseDto { IsSuccess = false, FriendlyErrorMessage = "Product key is required" };
        }

        try
        {
            // The key is passed with the Manual origin because it was typed in through the front
            // end.
            var response = await activator.Activate(productKey, ProductKeyOrigin.Manual).ConfigureAwait(false);
            // A null response from the activator is treated as a failure with a generic message.
            if (response == null)
            {
                ShellTelemetryBuilder.TrackLicenseActivated(_telemetry, false);
                return new ActivationResponseDto { IsSuccess = false, FriendlyErrorMessage = "Activation failed" };
            }

            if (response.IsSuccess)
            {
                ShellTelemetryBuilder.TrackLicenseActivated(_telemetry, true);
                return new ActivationResponseDto { IsSuccess = true };
            }

            // On a rejected key, the activator's friendly message fills both message fields, and
            // ErrorType is stringified, or null when the response carries none.
            ShellTelemetryBuilder.TrackLicenseActivated(_telemetry, false);
            return new ActivationResponseDto
            {
                IsSuccess = false,
                ErrorMessage = response.FriendlyErrorMessage,
                FriendlyErrorMessage = response.FriendlyErrorMessage,
                ErrorType = response.ErrorType?.ToString()
            };
        }
        catch (Exception ex)
        {
            // On an exception, the raw exception text goes into ErrorMessage, while
            // FriendlyErrorMessage gets fixed text.
            Log.Error("Activation failed", ex);
            ShellTelemetryBuilder.TrackLicenseActivated(_telemetry, false);
            return new ActivationResponseDto
            {
                IsSuccess = false,
                ErrorMessage = ex.Message,
                FriendlyErrorMessage = "An error occurred during activation"
            };
        }
    }
}

/// <summary>
/// Answers license.deactivate. The call to Deactivate has no try/catch here, so an exception from
/// it leaves HandleAsync before any telemetry is recorded.
/// </summary>
internal sealed class MetadataLicenseDeactivateHandler : QueryHandler<ActivationResponseDto>
{
    private readonly IShellTelemetrySink _telemetry;

    public MetadataLicenseDeactivateHandler(IShellTelemetrySink telemetry) : base("license.deactivate")
    {
        _telemetry = telemetry;
    }

    public override async Task<ActivationResponseDto> HandleAsync()
    {
        var activator = CleanLicenseLocator.Activator;
        if (activator == null)
        {
            ShellTelemetryBuilder.TrackLicenseDeactivated(_telemetry, false);
            return new ActivationResponseDto
                { IsSuccess = false, ErrorMessage = "License system not initialized", FriendlyErrorMessage = "License system not initialized" };
        }

        await activator.Deactivate().ConfigureAwait(false);
        ShellTelemetryBuilder.TrackLicenseDeactivated(_telemetry, true);
        return new ActivationResponseDto { IsSuccess = true };
    }
}

/// <summary>
/// Builds a fresh update status from the updater on each query, with no caching here.
/// </summary>
internal sealed class MetadataUpdateStatusHandler : QueryHandler<UpdateStatusDto>
{
    private readonly VelopackUpdater _updater;

    public MetadataUpdateStatusHandler(VelopackUpdater updater) : base("update.status")
    {
        _updater = updater;
    }

    public override Task<UpdateStatusDto> HandleAsync()
    {
        return Task.FromResult(UpdateStatusFactory.Build(_updater));
    }
}

/// <summary>
/// Registers update.restart as a command, not a query, so it returns nothing to the front end.
/// </summary>
internal sealed class MetadataUpdateRestartHandler
{
    private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    private readonly VelopackUpdater _updater;
    private readonly IShellTelemetrySink _telemetry;

    public MetadataUpdateRestartHandler(VelopackUpdater updater, IShellTelemetrySink telemetry)
    {
        _updater = updater;
        _telemetry = telemetry;
    }

    public void Register(Lornetec.WebFrame.Abstractions.Transport.TransportHost host)
    {
        host.OnCommand("update.restart", Handle);
    }

    private void Handle(Newtonsoft.Json.Linq.JToken _)
    {
        // Telemetry is recorded before the null check, so restart requests are counted even when
        // no updater is configured.
        ShellTelemetryBuilder.TrackUpdateRestartRequested(_telemetry);
        if (_updater == null)
        {
            Log.Warn("Restart for update requested but no updater configured");
            return;
        }

        // When an updater is present, control goes to RestartApp; no further steps follow it in
        // this handler.
        _updater.RestartApp();
    }
}

/// <summary>
/// Opens a link from the front end in the system's default handler.
/// </summary>
internal sealed class MetadataOpenUrlHandler
{
    private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

    public void Register(Lornetec.WebFrame.Abstractions.Transport.TransportHost host)
    {
        host.OnCommand("app.openUrl", Handle);
    }

    private void Handle(Newtonsoft.Json.Linq.JToken payload)
    {
        // The payload is expected to be a bare JSON string, not an object.
        var url = payload?.ToObject<string>();
        if (string.IsNullOrWhiteSpace(url))
            return;

        // Only absolute http and https URLs pass. For example, a mailto: or file: URL is rejected
        // by the scheme test, and a relative "/help" fails TryCreate.
        if (!Uri.TryCreate(url, UriKind.Absolute, out var uri)
            || (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps))
        {
            Log.Warn($"Ignoring URL with unsupported scheme: {url}");
            return;
        }

        try
        {
            // UseShellExecute set to true lets the OS pick the default handler for the URL.
            // AbsoluteUri passes the parsed, normalized form, not the raw payload text.
            System.Diagnostics.Process.Start(
                new System.Diagnostics.ProcessStartInfo(uri.AbsoluteUri) { UseShellExecute = true });
        }
        catch (Exception ex)
        {
            Log.Error($"Failed to open URL: {url}", ex);
        }
    }
}

/// <summary>
/// Including nulls means an empty clipboard result still serializes as "text": null instead of
/// dropping the property.
/// </summary>
[Serializable]
[Newtonsoft.Json.JsonObject(NamingStrategyType = typeof(Newtonsoft.Json.Serialization.CamelCaseNamingStrategy))]
internal sealed class ClipboardTextResultDto : Lornetec.Metadata.WebHost.IClipboardTextResult
{
    [Newtonsoft.Json.JsonProperty("text", NullValueHandling = Newtonsoft.Json.NullValueHandling.Include)]
    public string Text { get; set; }
}

/// <summary>
/// The clipboard read is delegated to the injected function, so this handler does not depend on how
/// or on which thread the clipboard is accessed.
/// </summary>
internal sealed class MetadataClipboardReadHandler : QueryHandler<ClipboardTextResultDto>
{
    private readonly Func<Task<string>> _readClipboardText;

    public MetadataClipboardReadHandler(Func<Task<string>> readClipboardText) : base("clipboard.readText")
    {
        _readClipboardText = readClipboardText;
    }

    public override async Task<ClipboardTextResultDto> HandleAsync()
    {
        return new ClipboardTextResultDto { Text = await _readClipboardText().ConfigureAwait(false) };
    }
}

/// <summary>
/// Holds the two onboarding flags that the front end checks before it leaves onboarding.
/// </summary>
[Serializable]
[Newtonsoft.Json.JsonObject(NamingStrategyType = typeof(Newtonsoft.Json.Serialization.CamelCaseNamingStrategy))]
internal sealed class OnboardingStatusDto
{
    public bool TermsAccepted { get; set; }
    public bool TelemetryAcknowledged { get; set; }
}

internal sealed class MetadataOnboardingStatusHandler : QueryHandler<OnboardingStatusDto>
{
    public MetadataOnboardingStatusHandler() : base("onboarding.status") { }

    /// <summary>
    /// Both values are read from the settings registry on every query, so they reflect the latest
    /// accept and acknowledge commands.
    /// </summary>
    public override Task<OnboardingStatusDto> HandleAsync() => Task.FromResult(new OnboardingStatusDto
    {
        TermsAccepted = Settings.SweeperSettingsRegistry.WereTermsAndConditionsAccepted.Value,
        TelemetryAcknowledged = Settings.SweeperSettingsRegistry.TelemetryAcknowledge.Value
    });
}

/// <summary>
/// Register is static because the command needs no state. The payload is ignored, and the flag is
/// only ever set to true, never cleared.
/// </summary>
internal sealed class MetadataAcceptTermsHandler
{
    public static void Register(Lornetec.WebFrame.Abstractions.Transport.TransportHost host)
    {
        host.OnCommand("onboarding.acceptTerms",
            _ => Settings.SweeperSettingsRegistry.WereTermsAndConditionsAccepted.Value = true);
    }
}

/// <summary>
/// Works like the terms command, but for the telemetry acknowledgement flag.
/// </summary>
internal sealed class MetadataAcknowledgeTelemetryHandler
{
    public static void Register(Lornetec.WebFrame.Abstractions.Transport.TransportHost host)
    {
        host.OnCommand("onboarding.acknowledgeTelemetry",
            _ => Settings.SweeperSettingsRegistry.TelemetryAcknowledge.Value = true);
    }
}

/// <summary>
/// Forwards front-end telemetry events to the shell's telemetry sink.
/// </summary>
internal sealed class MetadataTelemetryTrackHandler
{
    private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    private readonly IShellTelemetrySink _sink;

    public MetadataTelemetryTrackHandler(IShellTelemetrySink sink)
    {
        _sink = sink;
    }

    public void Register(Lornetec.WebFrame.Abstractions.Transport.TransportHost host)
    {
        host.OnCommand("telemetry.track", Handle);
    }

    private void Handle(Newtonsoft.Json.Linq.JToken payload)
    {
        // Any failure in deserializing, building or tracking is logged as a warning, so a
        // malformed event never throws back into the transport callback.
        try
        {
            var evt = payload?.ToObject<TelemetryEvent>();
            // A null payload or event yields null title, properties and metrics, which
            // BuildFromPayload receives as they are.
            var (title, properties, metrics) = ShellTelemetryBuilder.BuildFromPayload(evt?.Title, evt?.Properties, evt?.Metrics);
            _sink.Track(title, properties, metrics);
        }
        catch (Exception ex)
        {
            Log.Warn("Failed to process telemetry.track", ex);
        }
    }
}

/// <summary>
/// Clears two caches in turn: first through the injected cleaner, then the Outlook WebView cache
/// directory.
/// </summary>
internal sealed class MetadataClearAddinCacheHandler
{
    private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    private readonly IAddinCacheCleaner _cleaner;

    public MetadataClearAddinCacheHandler(IAddinCacheCleaner cleaner)
    {
        _cleaner = cleaner;
    }

    public void Register(Lornetec.WebFrame.Abstractions.Transport.TransportHost host)
    {
        host.OnCommand("troubleshooting.clearAddinCache", Handle);
    }

    private void Handle(Newtonsoft.Json.Linq.JToken _)
    {
        Log.Info("Clearing Office add-in cache");
        // A failure in the cleaner is logged and does not stop the directory deletion below.
        try
        {
            _cleaner.Clear();
        }
        catch (Exception ex)
        {
            Log.Warn("AddinCacheCleaner.Clear failed", ex);
        }

        // The path resolves under the user's local application data. For example, it ends in
        // Microsoft\Olk\EBWebView\Default\Cache.
        var webViewCache = System.IO.Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            @"Microsoft\Olk\EBWebView\Default\Cache");
        // The directory is deleted recursively only if it exists. A failure, such as a locked
        // file, is logged and ends the command.
        if (System.IO.Directory.Exists(webViewCache))
        {
            try { System.IO.Directory.Delete(webViewCache, recursive: true); }
            catch (Exception ex) { Log.Warn($"Failed to delete EBWebView cache: {webViewCache}", ex); }
        }
    }
}

/// <summary>
/// Exports logs on request, with the license snapshot and email exporter supplied at construction.
/// </summary>
internal sealed class MetadataLogExportHandler
{
    private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    private readonly Func<Lornetec.Licensing.Validation.LicenseSnapshot> _licence;
    private readonly Lornetec.Platform.Email.IEmailExporter _emailExporter;

    public MetadataLogExportHandler(Func<Lornetec.Licensing.Validation.LicenseSnapshot> licence, Lornetec.Platform.Email.IEmailExporter emailExporter)
    {
        _licence = licence;
        _emailExporter = emailExporter;
    }

    public void Register(Lornetec.WebFrame.Abstractions.Transport.TransportHost host)
    {
        host.OnCommand("report.exportLogs", Handle);
    }

    private void Handle(Newtonsoft.Json.Linq.JToken payload)
    {
        var request = payload?.ToObject<LogExportRequest>();
        // A null payload, or one that deserializes to null, is logged and dropped without a reply.
        if (request == null)
        {
            Log.Error("Failed to deserialize log export request");
            return;
        }

        // Task.Run lets the command callback return at once. The license delegate is invoked
        // inside the lambda, on a thread-pool thread, and the returned task is not awaited or
        // observed here.
        Task.Run(() => ShellLogExporter.ExportAsync(request, _licence(), _emailExporter));
    }
}


/// <summary>
/// Channels starts as an empty list, so an unavailable response serializes an empty array rather
/// than null.
/// </summary>
[Newtonsoft.Json.JsonObject(NamingStrategyType = typeof(Newtonsoft.Json.Serialization.CamelCaseNamingStrategy))]
internal sealed class ChannelInfoDto
{
    public bool IsAvailable { get; set; }
    public string CurrentChannel { get; set; }
    public string CurrentVersion { get; set; }
    public List<ChannelVersionInfoDto> Channels { get; set; } = new List<ChannelVersionInfoDto>();
}

/// <summary>
/// The defaults keep empty strings and an empty list in place of nulls when a field is not set.
/// </summary>
[Newtonsoft.Json.JsonObject(NamingStrategyType = typeof(Newtonsoft.Json.Serialization.CamelCaseNamingStrategy))]
internal sealed class ChannelVersionInfoDto
{
    public string Channel { get; set; } = "";
    public string FriendlyName { get; set; } = "";
    public List<string> Versions { get; set; } = new List<string>();
}

/// <summary>
/// Reports the current channel and version plus the versions available on each channel.
/// </summary>
internal sealed class MetadataChannelInfoHandler : QueryHandler<ChannelInfoDto>
{
    private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    private readonly IChannelManager _channelManager;

    public MetadataChannelInfoHandler(IChannelManager channelManager) : base("channel.info")
    {
        _channelManager = channelManager;
    }

    public override async Task<ChannelInfoDto> HandleAsync()
    {
        // A missing manager and one with no update feed both give IsAvailable false; they differ
        // only in the log message.
        if (_channelManager == null || !_channelManager.IsAvailable)
        {
            Log.Info(_channelManager == null
                ? "channel.info: no channel manager registered"
                : "channel.info: channel manager has no update feed");
            return new ChannelInfoDto { IsAvailable = false };
        }

        var currentChannel = _channelManager.GetCurrentChannel();
        var currentVersion = _channelManager.CurrentVersion();
        // The channel is sent as its lowercased enum name, and the version in normalized string
        // form. Either one becomes null when the manager returns null.
        var dto = new ChannelInfoDto
        {
            IsAvailable = true,
            CurrentChannel = currentChannel?.ToString().ToLowerInvariant(),
            CurrentVersion = currentVersion?.ToNormalizedString(),
        };

        // If fetching per-channel versions fails, the DTO is still returned with the current
        // channel and version, and Channels holds only the entries added before the failure.
        try
        {
            var channelVersions = await _channelManager.GetLatestVersionsDictionaryForEachChannelAsync().ConfigureAwait(false);

            foreach (var (channel, versions) in channelVersions)
            {
                dto.Channels.Add(new ChannelVersionInfoDto
                {
                    Channel = channel.ToString().ToLowerInvariant(),
                    FriendlyName = ChannelHelper.GetFriendlyName(channel),
                    Versions = versions.Select(v => v.ToNormalizedString()).ToList()
                });
            }
        }
        catch (Exception ex)
        {
            Log.Warn("Failed to fetch per-channel versions", ex);
        }

        return dto;
    }
}

/// <summary>
/// Switches the release channel; failures are reported back through the host.
/// </summary>
internal sealed class MetadataChannelSwitchHandler
{
    private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    private readonly IChannelManager _channelManager;
    /// <summary>
    /// Set by Register so the handler can push errors to the front end; it is null until Register
    /// runs.
    /// </summary>
    private Lornetec.WebFrame.Abstractions.Transport.TransportHost _host;

    public MetadataChannelSwitchHandler(IChannelManager channelManager)
    {
        _channelManager = channelManager;
    }

    public void Register(Lornetec.WebFrame.Abstractions.Transport.TransportHost host)
    {
        _host = host;
        host.OnCommand("channel.switch", Handle);
    }

    /// <summary>
    /// The method is async void to fit the void command callback. The try/catch below keeps a
    /// failed switch from escaping it and reports the failure instead.
    /// </summary>
    private async void Handle(Newtonsoft.Json.Linq.JToken payload)
    {
        // The payload is expected to be an object with a channel property, for example
        // {"channel":"..."}.
        var channelName = payload?["channel"]?.Value<string>();
        if (string.IsNullOrEmpty(channelName) || _channelManager == null)
            return;

        // Parsing ignores case. An unknown name is dropped silently, while a numeric string is
        // accepted, as Enum.TryParse allows.
        if (!Enum.TryParse<ReleaseChannel>(channelName, ignoreCase: true, out var channel))
            return;

        try
        {
            await _channelManager.SwitchChannel(channel).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            Log.Error($"channel.switch failed for '{channelName}'", ex);
            // The error is pushed to the front end with the tag channel-switch, so the UI can show
            // why the switch did not happen.
            _host?.PushError($"Failed to switch to channel {channelName}: {ex.Message}", "channel-switch");
        }
    }
}
