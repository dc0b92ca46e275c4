namespace Lornetec.Telemetry;

using Sentry;
using Sentry.Extensibility;
using Sentry.Protocol;

/// <summary>Delivers error events to a Sentry DSN; all other events are ignored. A failing
/// backend must not disturb the caller. The SDK runs bare - no global handlers, no breadcrumbs,
/// no session tracking, no offline cache - and every event is scrubbed before it is sent.</summary>
public sealed class SentrySender : ITelemetrySender
{
    /// <summary>
    /// These properties stay out of the tags because the exception entries, stack frames, release
    /// and environment already carry their content.
    /// </summary>
    private static readonly HashSet<string> ExcludedLabels =
        ["type", "inner", "frames", "version", "channel"];
    private static readonly log4net.ILog Logger = log4net.LogManager.GetLogger(typeof(SentrySender));

    private readonly SentryClient client;
    private readonly string product;

    public SentrySender(
        string dsn, string product, string installId, string channel, string version,
        ITransport? transport = null)
    {
        this.product = product;
        var options = new SentryOptions
        {
            Dsn = dsn,
            Release = product + "@" + version,
            Environment = channel,
            ServerName = installId,
            SendDefaultPii = false,
            IsEnvironmentUser = false,
            MaxBreadcrumbs = 0,
            AttachStacktrace = false,
            AutoSessionTracking = false,
            SendClientReports = false,
            ReportAssembliesMode = ReportAssembliesMode.None,
            DetectStartupTime = StartupTimeDetectionMode.None,
            CacheDirectoryPath = null, // Off-line events are dropped rather than stored
            Debug = false,
            ShutdownTimeout = TimeSpan.FromSeconds(2),
        };
        // Sentry 7 takes the before-send hook through SetBeforeSend rather than a property.
        options.SetBeforeSend((sentryEvent, _) => Scrub(sentryEvent, installId));

        // Without these calls the SDK would hook process-wide handlers and report outside Send and
        // Scrub.
        options.DisableAppDomainUnhandledExceptionCapture();
        options.DisableUnobservedTaskExceptionCapture();
        options.DisableAppDomainProcessExitFlush();
        options.DisableDiagnosticSourceIntegration();
        if (transport is not null)
        {
            options.Transport = transport;
        }

        this.client = new SentryClient(options);
    }

    /// <summary>Null unless a usable DSN is given and the SDK starts.</summary>
    public static SentrySender? Create(string? dsn, string product, string installId, string channel, string version)
    {
        if (string.IsNullOrWhiteSpace(dsn))
        {
            return null;
        }

        var key = dsn.Trim();
        if (!Uri.TryCreate(key, UriKind.Absolute, out var uri)
            || uri.Scheme is not ("https" or "http") || uri.UserInfo.Length == 0)
        {
            Logger.Warn("SentryDsn is not a Sentry DSN; error reports go to Application Insights only");
            return null;
        }

        try
        {
            return new SentrySender(key, product, installId, channel, version);
        }
        catch (Exception caught)
        {
            Logger.Warn("Sentry did not start (" + caught.GetType().Name + "); error reports go to Application Insights only");
            return null;
        }
    }

    public void Send(SentTelemetry telemetry)
    {
        if (telemetry.Name != ErrorTelemetry.EventName)
        {
            return;
        }

        try
        {
            this.client.CaptureEvent(this.Describe(telemetry));
        }
        catch (Exception caught)
        {
            Logger.Warn("Sentry did not take " + telemetry.Name + " (" + caught.GetType().Name + ")");
        }
    }

    /// <summary>Builds the Sentry event for an error event.</summary>
    public SentryEvent Describe(SentTelemetry telemetry)
    {
        IReadOnlyDictionary<string, string> properties = telemetry.Properties;
        var type = properties.GetValueOrDefault("type") ?? ErrorTelemetry.EventName;
        var frames = properties.GetValueOrDefault("frames");
        // Only the exact text "true" counts as handled; an absent value means unhandled.
        var handled = properties.GetValueOrDefault("handled") == "true";

        // The inner types arrive outermost first. Sentry wants the chain innermost first with the
        // thrown exception last, so "A|B" becomes B, A, thrown.
        IEnumerable<SentryException> chain = FrameNames(properties.GetValueOrDefault("inner"))
            .Reverse()
            .Select(inner => new SentryException { Type = inner, Mechanism = this.Mechanism(handled) });
        var thrown = new SentryException
        {
            Type = type,
            Mechanism = this.Mechanism(handled),
            Stacktrace = frames is null
                ? null
                : new SentryStackTrace
                {
                    Frames = new List<SentryStackFrame>(
                        FrameNames(frames)
                            .Reverse().Select(StackFrame))
                }
        };

        var exceptions = chain.Append(thrown).ToList();
        var sentryEvent = new SentryEvent
        {
            Level = SentryLevel.Error,
            SentryExceptions = exceptions,
            // Group the issue by type and own-code frames, or by area when there are no frames
            Fingerprint = [type, frames ?? properties.GetValueOrDefault("area") ?? string.Empty]
        };

        foreach (var (label, value) in properties)
        {
            if (!ExcludedLabels.Contains(label))
            {
                sentryEvent.SetTag(label, value);
            }
        }

        return sentryEvent;
    }

    /// <summary>A copy of the event that keeps only level, platform, release, environment,
    /// exceptions, fingerprint, SDK name and version and tags, with the install id as server
    /// and user.</summary>
    public static SentryEvent Scrub(SentryEvent sentryEvent, string installId)
    {
        // A new event is built rather than an existing one cleared, so any field the SDK filled in
        // that is not listed here never reaches the copy.
        var scrubbed = new SentryEvent
        {
            Level = sentryEvent.Level,
            Platform = sentryEvent.Platform,
            Release = sentryEvent.Release,
            Environment = sentryEvent.Environment,
            ServerName = installId,
            User = new Sentry.SentryUser { Id = installId },
            SentryExceptions = sentryEvent.SentryExceptions,
            Fingerprint = sentryEvent.Fingerprint
        };
        scrubbed.Sdk.Name = sentryEvent.Sdk.Name;
        scrubbed.Sdk.Version = sentryEvent.Sdk.Version;
        foreach (var (label, value) in sentryEvent.Tags)
        {
            scrubbed.SetTag(label, value);
        }

        return scrubbed;
    }

    public void Dispose()
    {
        try
        {
            // The wait is bounded to match ShutdownTimeout, so exit is not held up by an
            // unreachable backend.
            this.client.FlushAsync(TimeSpan.FromSeconds(2)).GetAwaiter().GetResult();
        }
        catch (Exception caught)
        {
            Logger.Warn("Sentry could not flush at exit (" + caught.GetType().Name + ")");
        }
    }

    private Mechanism Mechanism(bool handled) => new() { Type = this.product, Handled = handled };

    /// <summary>The '|'-separated names, trimmed, without empty entries.</summary>
    private static IEnumerable<string> FrameNames(string? names)
    {
        return names is null
            ? Array.Empty<string>()
            : names.Split('|', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
    }

    private static SentryStackFrame StackFrame(string name)
    {
        // Splits at the last dot: "Lornetec.Jobs.Runner.Run" gives module "Lornetec.Jobs.Runner"
        // and function "Run". A name without a dot, or with only a leading dot, stays whole as the
        // function.
        var cut = name.LastIndexOf('.');
        return new SentryStackFrame
        {
            Module = cut > 0 ? name[..cut] : null,
            Function = cut > 0 ? name[(cut + 1)..] : name,
            InApp = true
        };
    }
}
