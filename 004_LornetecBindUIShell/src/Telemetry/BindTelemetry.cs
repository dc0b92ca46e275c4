/*
 * Collects the shell's usage and error telemetry and sends it through one TelemetryPipeline. The
 * pipeline checks each event against BindTelemetryCatalogue and drops it when its user switch is
 * off. It passes every event to an AppInsightsSender, and only "Error" events also to a Sentry
 * sender. Start reads the destination keys from assembly metadata, builds both senders lazily and
 * publishes the instance as Current. In-process calls add version, channel and session; calls from
 * the page accept only catalogue events marked for the page and also add a surface tag. Status and
 * Set show and change the switches, and Flush and Dispose touch only senders already built.
 */
using System.Globalization;
using System.Reflection;
using System.Text.Json;
using Lornetec.Bind.Engine;
using Lornetec.Bind.Engine.Settings;
using Lornetec.Bind.Types;
using Lornetec.Settings;
using Lornetec.Telemetry;
using Lornetec.Velopack;
using log4net;

namespace Lornetec.Bind.UI.Shell.Telemetry;

public sealed class BindTelemetry : IDisposable
{
    public const string RoleName = "LornetecBind";
    public const string SentryProduct = "lornetec-bind";
    public const string AppInsightsMetadata = "BindAppInsightsConnection";
    public const string SentryMetadata = "BindSentryDsn";

    // A channel name is read from anywhere, so it is checked rather than trusted.
    public static string ChannelOf(string? velopack, string? configured)
    {
        // The Velopack value wins, the configured one is the fallback, and default(ReleaseChannel)
        // is used when neither parses; Live is spelled "live" by hand, every other channel by
        // ToWireString.
        var channel = ChannelHelper.ParseChannelOrDefault(velopack, ChannelHelper.ParseChannelOrDefault(configured, default));
        return channel == ReleaseChannel.Live ? "live" : channel.ToWireString();
    }

    private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod()!.DeclaringType!);

    private readonly BindTelemetrySettings _settings;
    private readonly TelemetryPipeline _pipeline;
    /// <summary>
    /// Passed to every pipeline send; from Start it is backed by a Lazy, so the secret is read from
    /// the data folder at most once, and only when first asked for.
    /// </summary>
    private readonly Func<byte[]> _secret;
    private readonly string _version;
    private readonly string _channel;
    /// <summary>
    /// Made once per instance and stamped on every event by Common, so events from one run can be
    /// grouped.
    /// </summary>
    private readonly string _session = TelemetryIdentity.NewSession();

    // Built only when a catalogue event needs them, so a switched-off client never records.
    private readonly IReadOnlyList<Lazy<ITelemetrySender>> _clients;

    internal BindTelemetry(
        BindTelemetrySettings settings,
        Func<ITelemetrySender> appInsights,
        Func<ITelemetrySender> sentry,
        string version,
        string channel,
        Func<byte[]> secret,
        TimeProvider clock
    )
    {
        _settings = settings;
        _secret = secret;
        _channel = channel;
        // "1.2.0+abc" and "1.2.0" mean one release.
        _version = version?.Split('+')[0];

        var appInsightsClient = new Lazy<ITelemetrySender>(appInsights);
        var sentryClient = new Lazy<ITelemetrySender>(sentry);
        // Kept as a list so Made can find the Lazies whose value has already been built.
        _clients = [appInsightsClient, sentryClient];
        // The Sentry Deferred returns null for anything but "Error", so that sender is not built
        // until an error passes the switch check; the switch predicate reads the live settings, so
        // a toggle applies to the next event.
        _pipeline = new TelemetryPipeline(
            BindTelemetryCatalogue.ByName,
            new FanOut(
                new Deferred(_ => appInsightsClient.Value),
                new Deferred(sent => sent.Name == "Error" ? sentryClient.Value : null)
            ),
            stream => IsOn(settings, stream),
            clock
        );
    }

    /// <summary>
    /// Set only by Start, so it is null until Start has run.
    /// </summary>
    public static BindTelemetry Current
    {
        get;
        private set;
    }

    public string Version => _version;

    /// <summary>
    /// True once at least one sender has been built and came out non-null.
    /// </summary>
    internal bool ClientsMade => Made().Any();

    public IReadOnlyList<SentTelemetry> Recent => _pipeline.Recent;

    /// <summary>
    /// ErrorReports events read the ErrorReports setting; every other stream reads Usage.
    /// </summary>
    public static bool IsOn(BindTelemetrySettings settings, TelemetrySwitch stream) =>
        (stream == TelemetrySwitch.ErrorReports ? settings.ErrorReports : settings.Usage).Value;

    public static BindTelemetry Start(BindTelemetrySettings settings, string dataFolder, string version, string channel)
    {
        var metadata = typeof(BindTelemetry).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().ToDictionary(a => a.Key, a => a.Value);
        // Shared by both sender factories, so the install id file is read at most once and only if
        // a sender is actually built.
        var installId = new Lazy<string>(() => TelemetryIdentity.InstallId(dataFolder));
        var secret = new Lazy<byte[]>(() => TelemetryIdentity.Secret(dataFolder));
        var (appInsights, sentry) = Destinations(metadata, () => installId.Value, version, channel);

        Current = new BindTelemetry(settings, appInsights, sentry, version, channel, () => secret.Value, TimeProvider.System);
        // The "sends nowhere" note appears only when both metadata keys are blank.
        Log.Info($"Telemetry: usage {(IsOn(settings, TelemetrySwitch.Usage) ? "on" : "off")}, error reports {(IsOn(settings, TelemetrySwitch.ErrorReports) ? "on" : "off")}{(string.IsNullOrWhiteSpace(metadata.GetValueOrDefault(AppInsightsMetadata)) && string.IsNullOrWhiteSpace(metadata.GetValueOrDefault(SentryMetadata)) ? "; this build sends nowhere" : "")}");
        return Current;
    }

    // Whether anything is sent rests entirely on the secret being in the build: a missing one sends nowhere and costs nothing.
    internal static (Func<ITelemetrySender> appInsights, Func<ITelemetrySender> sentry) Destinations(
        IReadOnlyDictionary<string, string> metadata,
        Func<string> installId,
        string version,
        string channel
    )
    {
        // A missing key gives null here, the factory then returns null instead of a sender, and
        // Made drops it with OfType.
        var connection = metadata.GetValueOrDefault(AppInsightsMetadata);
        var dsn = metadata.GetValueOrDefault(SentryMetadata);
        return (
            () => string.IsNullOrWhiteSpace(connection)
                ? null
                : new AppInsightsSender(connection, RoleName, installId(), version),
            () => string.IsNullOrWhiteSpace(dsn)
                ? null
                : SentrySender.Create(dsn, SentryProduct, installId(), channel, version)
        );
    }

    /// <summary>
    /// Common is the hook that adds version, channel and session to the event's properties.
    /// </summary>
    public void Track(TelemetryEvent telemetryEvent) => _pipeline.Send(telemetryEvent, _secret, Common);

    // Never throws: this runs inside a catch block on the way out of a process.
    public void Error(Exception exception, string area, string stage = null, bool handled = false)
    {
        try
        {
            // Checking the switch first skips the cost of describing the exception when error
            // reports are off.
            if (IsOn(_settings, TelemetrySwitch.ErrorReports))
            {
                // Only a BindQueryException contributes its Key; any other exception gives null.
                Track(ErrorTelemetry.Describe(exception, area, stage, handled, e => (e as BindQueryException)?.Key));
            }
        }
        catch (Exception thrown)
        {
            // Any failure is logged and swallowed, keeping the promise not to throw.
            Log.Warn($"Telemetry could not describe an error; nothing was sent\n{Lornetec.Bind.Worker.Contracts.FailureCause.Of(thrown)}");
        }
    }

    /// <summary>
    /// Every field passes through CodeNames.Identifier or a fixed bucket, and "handled" is always
    /// true because the fault was caught by the host.
    /// </summary>
    public void WorkerError(Lornetec.Bind.Engine.Workers.WorkerFault fault) =>
        Track(TelemetryEvent.Of(
            "Error",
            ("area", "worker"),
            ("stage", CodeNames.Identifier(fault.Kind)),
            ("type", CodeNames.Identifier(fault.ErrorKey)),
            ("code", CodeNames.Identifier(fault.Exit)),
            ("handled", true),
            ("idle", fault.Idle),
            ("age", AgeRange(fault.Age))
        ));

    // How far in a job was.
    private static string AgeRange(TimeSpan? age) =>
        age is not { } value ? null
            : value.TotalMinutes < 1 ? "<1m"
            : value.TotalMinutes < 10 ? "1m-10m"
            : value.TotalHours < 1 ? "10m-1h"
            : ">1h";

    public void OpDone(string op, TelemetryTimer timer, string outcome, string code = null)
    {
        // Ops outside the catalogue list are dropped silently, so "op" can never carry free text.
        if (BindTelemetryCatalogue.Ops.Contains(op))
        {
            Track(TelemetryEvent.Of(
                "Op.Done",
                ("op", op),
                ("outcome", outcome),
                ("code", CodeNames.Identifier(code)),
                ("ms", timer.Elapsed)
            ));
        }
    }

    public void TrackFromPage(TelemetryTrackFromPageRequest request)
    {
        // Unknown names and events not marked FromPane are ignored; in the catalogue only
        // Step.Opened is marked for the page.
        if (!BindTelemetryCatalogue.ByName.TryGetValue(request.Name, out var spec) || !spec.FromPane)
        {
            return;
        }
        _pipeline.Send(new TelemetryEvent(spec.Name, PageValues(spec, request.Properties)), _secret, FromPage);
    }

    public void PageError(TelemetryPageErrorRequest request)
    {
        // Frames keep only names that CodeNames.Script accepts, at most eight. For example, 12
        // components with 3 rejected leave 9 valid names, 8 are kept, and "others" is 12 - 8 = 4.
        var type = CodeNames.Script(request.Type);
        var frames = request.Components.Select(CodeNames.Script).OfType<CodeNames>().Take(8).ToList();
        var stage = CodeNames.Identifier(request.Stage);
        // This is logged locally whatever the switches say; only the pipeline send is filtered.
        Log.Error($"The page's error boundary caught {type?.ToString() ?? "an error"}{(stage == null ? "" : $" in {stage}")}{(frames.Count > 0 ? $" under {string.Join(" < ", frames)}" : "")}");
        _pipeline.Send(TelemetryEvent.Of(
            "Error",
            ("area", "page"),
            ("stage", stage),
            ("type", type),
            ("frames", frames.Count > 0 ? CodeNames.Of(frames) : null),
            ("others", request.Components.Count - frames.Count),
            ("handled", true)
        ), _secret, FromPage);
    }

    // Only the spec's own properties are kept, each only with a value of its kind.
    private static Dictionary<string, object> PageValues(TelemetryEventSpec spec, IReadOnlyDictionary<string, object> properties)
    {
        var values = new Dictionary<string, object>(StringComparer.Ordinal);
        foreach (var property in spec.Properties)
        {
            // A null property bag or any value that is not a JsonElement is skipped, so only
            // values that came in as JSON are considered.
            var value = properties?.GetValueOrDefault(property.Name);
            if (value is not JsonElement json)
            {
                continue;
            }
            // A kind mismatch stores null under the name rather than removing it. For example,
            // "step": 3 for a Choice gives null, and 1.5 for a Count fails TryGetInt64 and also
            // gives null.
            values[property.Name] = (property.Kind, json.ValueKind) switch
            {
                (TelemetryKind.Choice or TelemetryKind.Version, JsonValueKind.String) => json.GetString(),
                (TelemetryKind.Count or TelemetryKind.Size or TelemetryKind.Duration, JsonValueKind.Number)
                    when json.TryGetInt64(out var number) => number,
                (TelemetryKind.Flag, JsonValueKind.True or JsonValueKind.False) => json.GetBoolean(),
                _ => null,
            };
        }
        return values;
    }

    /// <summary>
    /// The same as Common, plus "surface" set to "page".
    /// </summary>
    private void FromPage(Dictionary<string, string> properties)
    {
        Common(properties);
        properties["surface"] = BindTelemetryCatalogue.PageSurface;
    }

    /// <summary>
    /// A locked Acknowledged setting counts as acknowledged, because the user has no choice to
    /// confirm.
    /// </summary>
    public TelemetryStatusDto Status() => new()
    {
        Usage = Switch(_settings.Usage),
        ErrorReports = Switch(_settings.ErrorReports),
        Recent = Recent.Select(sent => new SentTelemetryDto
        {
            Name = sent.Name,
            At = sent.At.ToString("O", CultureInfo.InvariantCulture),
            Properties = sent.Properties,
        }).ToList(),
        Acknowledged = _settings.Acknowledged.Value || !_settings.Acknowledged.IsUserEditable,
    };

    public TelemetryStatusDto Set(TelemetrySetRequest request)
    {
        // Anything asked of a fixed build is refused outright rather than half-done.
        var fields = new[]
        {
            (Name: "usage", PropertyName: "telemetryUsage", Setting: _settings.Usage, Asked: request.Usage),
            (Name: "errorReports", PropertyName: "telemetryErrorReports", Setting: _settings.ErrorReports, Asked: request.ErrorReports),
        }.Where(field => field.Asked is { } value && value != field.Setting.Value).ToList();
        // Any locked field throws before any value is written. For example, a request that changes
        // both switches while usage is locked leaves errorReports unchanged as well.
        foreach (var locked in fields.Where(field => !field.Setting.IsUserEditable))
        {
            throw new BindQueryException("settingLocked", new Dictionary<string, object> { ["setting"] = locked.Name });
        }
        foreach (var field in fields)
        {
            // The value is written before tracking, so turning usage off suppresses its own
            // Setting.Changed event, while turning it on sends one.
            field.Setting.Value = field.Asked!.Value;
            Track(TelemetryEvent.Of("Setting.Changed", ("setting", field.PropertyName), ("value", field.Asked.Value ? "on" : "off")));
        }
        // Acknowledgement can only be set here, never cleared.
        if (request.Acknowledged == true && _settings.Acknowledged.IsUserEditable)
        {
            _settings.Acknowledged.Value = true;
        }
        return Status();
    }

    public void Flush(TimeSpan timeout)
    {
        var made = Made().ToList();
        if (made.Count == 0)
        {
            return;
        }
        try
        {
            // Disposal runs on a pool thread; Wait gives up after the timeout while disposal
            // carries on, and errors raised by Dispose reach the catch as an AggregateException.
            Task.Run(() => made.ForEach(client => (client as IDisposable)?.Dispose())).Wait(timeout);
        }
        catch (Exception thrown)
        {
            Log.Warn($"Telemetry could not flush ({thrown.GetType().Name})");
        }
    }

    public void Dispose()
    {
        // Read where a client was already built: disposing one is to empty it.
        foreach (var client in Made())
        {
            (client as IDisposable)?.Dispose();
        }
    }

    /// <summary>
    /// Lazies that were never built are skipped, so asking never creates a sender.
    /// </summary>
    private IEnumerable<ITelemetrySender> Made() =>
        _clients.Where(client => client.IsValueCreated).Select(client => client.Value).OfType<ITelemetrySender>();

    private static TelemetrySwitchDto Switch(BooleanSetting setting) => new()
    {
        On = setting.Value,
        Locked = !setting.IsUserEditable,
    };

    private void Common(Dictionary<string, string> properties)
    {
        var values = new Dictionary<string, object>(StringComparer.Ordinal)
        {
            ["version"] = _version,
            ["channel"] = _channel,
        };
        foreach (var property in BindTelemetryCatalogue.Common)
        {
            // Each common value is checked against its catalogue kind, and one that does not fit,
            // such as a channel outside the four choices or a null version, is left out.
            var value = TelemetrySanitiser.Value(property, values[property.Name], Array.Empty<byte>());
            if (value != null)
            {
                properties[property.Name] = value;
            }
        }
        properties["session"] = _session;
    }
}
