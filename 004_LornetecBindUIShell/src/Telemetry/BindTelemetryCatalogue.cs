using Lornetec.Telemetry;

namespace Lornetec.Bind.UI.Shell.Telemetry;

// Bind's own list and no other. Nothing here names a file, a finding's text, a rule or a figure; a value
// that does not fit the catalogue is dropped before it can leave.
public static class BindTelemetryCatalogue
{
    /// <summary>
    /// BindTelemetry uses these names as string literals, so a rename has to be made in both
    /// places.
    /// </summary>
    public static class Events
    {
        public const string AppStarted = "App.Started";
        public const string OpDone = "Op.Done";
        public const string SettingChanged = "Setting.Changed";
        public const string Error = "Error";
        public const string StepOpened = "Step.Opened";
    }

    public const string PageSurface = "page";

    // The settings the user may turn off.
    public const string UsageSetting = "telemetryUsage";
    public const string ErrorReportsSetting = "telemetryErrorReports";

    // The operations the Worker actually runs, so `op` is still a known value rather than free text.
    public static readonly IReadOnlyList<string> Ops =
    [
        "matter.create", "matter.open", "matter.save", "matter.saveAs", "matter.close", "matter.pack", "matter.delete",
        "sources.pick", "sources.add", "op.submit", "op.bulk", "op.undo", "op.redo", "redaction.find", "generate.preview",
        "finalise.preview", "finalise.commit", "export.preview", "export.run", "audit.saveReport",
        "rulePacks.save", "settings.set", "settings.reset", "settings.syncLibrary", "settings.publishLibrary",
    ];

    // How far in a job was.
    private static TelemetryEventSpec WithWorkerCrash(TelemetryEventSpec error)
    {
        // The copy keeps the spec from ErrorTelemetry.Spec unchanged. Only the copy gets the
        // longer list.
        var spec = error with { };
        var properties = error.Properties;
        // Two extra slots, for idle and age.
        var carried = new TelemetryProperty[2 + properties.Count];
        var at = 0;
        foreach (var property in properties)
        {
            carried[at++] = property;
        }
        carried[at++] = TelemetryProperty.Flag("idle");
        // These strings must equal those produced by BindTelemetry.AgeRange.
        carried[at++] = TelemetryProperty.Choice("age", "<1m", "1m-10m", "10m-1h", ">1h");
        spec.Properties = carried;
        return spec;
    }

    /// <summary>
    /// Lookups are ordinal, so "error" does not find "Error". A duplicate name throws when the
    /// class is first used.
    /// </summary>
    public static readonly IReadOnlyDictionary<string, TelemetryEventSpec> ByName = new[]
    {
        Usage(Events.AppStarted,
            new TelemetryProperty("ms", TelemetryKind.Duration),
            TelemetryProperty.Flag("adminEditor"),
            TelemetryProperty.Flag("library"),
            TelemetryProperty.Flag("uncleanExit"),
            new TelemetryProperty("updatedFrom", TelemetryKind.Version)),

        Usage(Events.OpDone,
            TelemetryProperty.Choice("op", Ops.ToArray()),
            TelemetryProperty.Choice("outcome", "ok", "refused", "failed"),
            new TelemetryProperty("code", TelemetryKind.Code),
            new TelemetryProperty("ms", TelemetryKind.Duration)),

        Usage(Events.SettingChanged,
            TelemetryProperty.Choice("setting", UsageSetting, ErrorReportsSetting),
            TelemetryProperty.Choice("value", "on", "off")),

        // The one stream that reaches from a page rather than from a call inside this process.
        FromPage(Usage(Events.StepOpened,
            TelemetryProperty.Choice("step", "build", "redact", "review"))),

        WithWorkerCrash(ErrorTelemetry.Spec("shell", "engine", "host", "worker", PageSurface)),
    }.ToDictionary(spec => spec.Name, StringComparer.Ordinal);

    /// <summary>
    /// The channel choices cover every value ChannelOf can produce for a known channel.
    /// </summary>
    public static readonly IReadOnlyList<TelemetryProperty> Common =
    [
        new TelemetryProperty("version", TelemetryKind.Version),
        TelemetryProperty.Choice("channel", "alpha", "beta", "live", "dev"),
    ];

    private static TelemetryEventSpec Usage(string name, params TelemetryProperty[] properties) =>
        new(name, TelemetrySwitch.Usage, properties);

    /// <summary>
    /// TrackFromPage accepts only specs marked this way.
    /// </summary>
    private static TelemetryEventSpec FromPage(TelemetryEventSpec spec) => spec with { FromPane = true };
}
