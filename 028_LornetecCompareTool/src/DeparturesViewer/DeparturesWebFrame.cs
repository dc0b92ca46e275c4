using System.Globalization;
using System.Text.Json;
using ElraVan.WebHost;
using ElraVan.WebHost.ComparisonViewer;
using Lornetec.Settings;
using Lornetec.WebFrame;
using Lornetec.CompareTool.Activation;
using Lornetec.CompareTool.Configuration;
using Lornetec.CompareTool.WebFrameManagement;

namespace Lornetec.CompareTool.DeparturesViewer;

[SingletonTab]
public class DeparturesWebFrame : WebFrame<DeparturesTransport>
{
    private readonly BundleSchemeHandlerFactory schemeHandlerFactory;
    /// <summary>
    /// Called on each push rather than once, so the licensing check uses the features in effect at
    /// that moment.
    /// </summary>
    private readonly Func<LicensedFeatures> licensedFeatures;
    /// <summary>
    /// Null until SetData runs; OnAppReady checks it to decide whether there is any data to send.
    /// </summary>
    private string? registeredUrl;
    private object? nextSteps;
    private object? profiles;
    /// <summary>
    /// Null until SetData; the handlers use ?. on it, so commands that arrive earlier are ignored.
    /// </summary>
    private DeparturesViewerCallbacks? callbacks;

    public DeparturesWebFrame(
        WebFrameHostFactory factory,
        BundleSchemeHandlerFactory schemeHandlerFactory,
        Func<LicensedFeatures> licensedFeatures)
        : base(factory)
    {
        this.schemeHandlerFactory = schemeHandlerFactory;
        this.licensedFeatures = licensedFeatures;

        // Register command handlers for commands that the React side may send.
        this.Host.OnCommand("departures.openCell", OnOpenCellCommand);
        this.Host.OnCommand("departures.export", OnExportCommand);
        this.Host.OnCommand("departures.nextSteps.trigger", OnTriggerNextStepCommand);
        this.Host.OnCommand("departures.openLauncher", OnOpenLauncherCommand);
        this.Host.OnCommand("departures.recompare", OnRecompareCommand);
        this.Host.OnCommand("departures.setProfile", OnSetProfileCommand);

        // Set mount-config with the current locale.
        this.Host.SetMountConfig(new
        {
            locale = CultureInfo.CurrentUICulture.Name,
        });
    }

    public override string DisplayName => "Combined Departures";

    /// <summary>
    /// Register the given .distill.json file under a unique <c>bundle://</c> URL
    /// and push <c>departures.setDataLink</c> to the React side once the host is ready.
    /// </summary>
    public void SetData(
        string jsonFilePath,
        DeparturesViewerCallbacks callbacks,
        object? nextSteps = null,
        object? profiles = null)
    {
        // Stored before the host may be ready, so SendInitialEvents sees the latest values whether
        // SetData or OnAppReady runs it.
        this.callbacks = callbacks;
        this.nextSteps = nextSteps;
        this.profiles = profiles;

        // Unregister any previously registered .distill.json URL.
        if (registeredUrl != null)
        {
            schemeHandlerFactory.UnregisterUrl(registeredUrl);
        }

        // Register the interim .distill.json file under a bundle:// URL.
        var key = $"departures/{Guid.NewGuid():N}/combined-departures.json";
        // A new GUID on each call gives a distinct address, such as departures/<32 hex
        // digits>/combined-departures.json, so the old and new registrations never collide.
        var address = BundleResources.GetAddress(key);
        schemeHandlerFactory.RegisterUrl(address, jsonFilePath);
        // Kept so that the next SetData or Dispose can unregister it.
        registeredUrl = address;

        // If the host is already ready, push the initial events immediately.
        if (this.Host.IsReady)
        {
            SendInitialEvents();
        }
    }

    /// <summary>
    /// Covers SetData having run before the host was ready. If SetData has not run yet, nothing is
    /// sent here, and SetData sends the events itself once the host is ready.
    /// </summary>
    protected override void OnAppReady(object? sender, EventArgs e)
    {
        if (this.registeredUrl != null)
        {
            SendInitialEvents();
        }
    }

    /// <summary>
    /// The data link always goes first; the next steps, profiles and status tags that follow are
    /// each sent only when present.
    /// </summary>
    private void SendInitialEvents()
    {
        // 1. Set the data link.
        this.Host.PushEvent("departures.setDataLink", new
        {
            dataLink = registeredUrl,
        });

        // 2. Optionally push next-steps config.
        if (nextSteps != null)
        {
            this.Host.PushEvent("departures.setNextSteps", nextSteps);
        }

        // 3. Optionally push profiles config.
        if (profiles != null)
        {
            this.Host.PushEvent("departures.setProfiles", profiles);
        }

        // 4. Push custom status tags gated on LicensedFeatures.
        PushCustomStatusTagsIfLicensed();
    }

    /// <summary>
    /// Reads the configured custom status tag set from <see cref="FrontendConfigurationRegistry"/>
    /// and pushes it to the viewer. Nothing is pushed when
    /// LicensedFeatures.AdvancedViewerFeaturesEnabled is false or the parsed set is empty.
    /// </summary>
    private void PushCustomStatusTagsIfLicensed()
    {
        var features = licensedFeatures();
        if (!features.AdvancedViewerFeaturesEnabled)
        {
            return;
        }

        // Parsed on every push, so a changed setting takes effect at the next SetData or ready
        // event.
        var configValue = FrontendConfigurationRegistry.CustomStatusTags.Value;
        var tags = CustomStatusTagsHelper.ParseJsonString(configValue);
        if (tags.Count == 0)
        {
            return;
        }

        // Sent as an object with a single tags property.
        this.Host.PushEvent("departures.setStatusTags", new { tags });
    }

    public override void Dispose()
    {
        GC.SuppressFinalize(this);

        // Clearing the field afterwards makes a second Dispose skip the unregister.
        if (registeredUrl != null)
        {
            schemeHandlerFactory.UnregisterUrl(registeredUrl);
            registeredUrl = null;
        }

        base.Dispose();
    }

    /// <summary>
    /// Payload shapes for incoming commands; JsonOptions matches their property names to JSON keys
    /// without regard to case.
    /// </summary>
    private sealed class OpenCellPayload
    {
        public int ColumnIndex { get; set; }
        public string[]? OperationIds { get; set; }
    }

    private sealed class ExportPayload
    {
        public string? Format { get; set; }
        public DeparturesExportAnnotation[]? Annotations { get; set; }
    }

    private sealed class SetProfilePayload
    {
        public string? Name { get; set; }
    }

    private void OnOpenCellCommand(string json)
    {
        Log.Info("Departures openCell command received: " + (json ?? "(null)"));
        if (string.IsNullOrEmpty(json))
        {
            return;
        }

        try
        {
            // A JSON null literal deserializes to null and is skipped. A missing OperationIds
            // becomes an empty array, and a missing ColumnIndex stays 0.
            var payload = JsonSerializer.Deserialize<OpenCellPayload>(json, JsonOptions);
            if (payload != null)
            {
                callbacks?.OnOpenCell(payload.ColumnIndex, payload.OperationIds ?? []);
            }
        }
        catch (JsonException ex)
        {
            Log.Warn($"Failed to parse departures.openCell payload: {ex.Message}");
        }
    }

    private void OnExportCommand(string json)
    {
        Log.Info("Departures export command received: " + (json ?? "(null)"));
        if (string.IsNullOrEmpty(json))
        {
            return;
        }

        try
        {
            var payload = JsonSerializer.Deserialize<ExportPayload>(json, JsonOptions);
            // An export without a format is dropped, while missing annotations become an empty
            // array.
            if (payload?.Format != null)
            {
                callbacks?.OnExport(payload.Format, payload.Annotations ?? []);
            }
        }
        catch (JsonException ex)
        {
            Log.Warn($"Failed to parse departures.export payload: {ex.Message}");
        }
    }

    /// <summary>
    /// The payload is ignored; the command only signals the caller.
    /// </summary>
    private void OnOpenLauncherCommand(string json)
    {
        Log.Info("Departures openLauncher command received");
        callbacks?.OnOpenLauncher();
    }

    private void OnRecompareCommand(string json)
    {
        Log.Info("Departures recompare command received");
        // OnRecompare is optional, so the command does nothing when the caller did not supply it.
        callbacks?.OnRecompare?.Invoke();
    }

    private void OnSetProfileCommand(string json)
    {
        Log.Info("Departures setProfile command received: " + (json ?? "(null)"));
        if (string.IsNullOrEmpty(json))
        {
            return;
        }

        try
        {
            var payload = JsonSerializer.Deserialize<SetProfilePayload>(json, JsonOptions);
            // A missing or empty profile name drops the command.
            if (!string.IsNullOrEmpty(payload?.Name))
            {
                callbacks?.OnSetProfile?.Invoke(payload.Name);
            }
        }
        catch (JsonException ex)
        {
            Log.Warn($"Failed to parse departures.setProfile payload: {ex.Message}");
        }
    }

    private void OnTriggerNextStepCommand(string json)
    {
        Log.Info("Departures nextSteps.trigger command received: " + (json ?? "(null)"));
        if (string.IsNullOrEmpty(json))
        {
            return;
        }

        try
        {
            var trigger = JsonSerializer.Deserialize<DeparturesNextStepTrigger>(json, JsonOptions);
            // CategoryId defaults to "", so a payload without it is dropped; otherwise the whole
            // trigger, annotations included, goes to the callback.
            if (!string.IsNullOrEmpty(trigger?.CategoryId))
            {
                callbacks?.OnTriggerNextStep?.Invoke(trigger);
            }
        }
        catch (JsonException ex)
        {
            Log.Warn($"Failed to parse departures.nextSteps.trigger payload: {ex.Message}");
        }
    }

    /// <summary>
    /// Case-insensitive matching lets keys such as columnIndex or operationIds bind to the
    /// PascalCase properties.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions = new()
    {
        PropertyNameCaseInsensitive = true,
    };

    /// <summary>
    /// Pushes a re-run failure reason to the host so the viewer can surface it.
    /// </summary>
    public void PushRerunFailed(string reason)
    {
        Log.Info($"Departures re-run failed: {reason}");
        // Unlike SetData, nothing is kept for later: a failure reported before the host is ready
        // is only logged.
        if (this.Host.IsReady)
        {
            this.Host.PushEvent("departures.rerunFailed", new { reason });
        }
    }
}

/// <summary>
/// OnOpenCell, OnExport and OnOpenLauncher are required; the other callbacks default to null, and
/// their commands are then ignored.
/// </summary>
public sealed record DeparturesViewerCallbacks(
    Action<int, string[]> OnOpenCell,
    Action<string, DeparturesExportAnnotation[]> OnExport,
    Action OnOpenLauncher,
    Action<DeparturesNextStepTrigger>? OnTriggerNextStep = null,
    Action? OnRecompare = null,
    Action<string>? OnSetProfile = null);

public sealed class DeparturesExportAnnotation
{
    /// <summary>
    /// Nullable, so an annotation not tied to an original paragraph leaves it null, while
    /// StatusLabel and Note default to empty strings.
    /// </summary>
    public int? OriginalParagraphIndex { get; set; }
    public int ColumnIndex { get; set; }
    public string StatusLabel { get; set; } = "";
    public string Note { get; set; } = "";

    /// <summary>
    /// The combined row key this annotation references, if any.
    /// </summary>
    public string? RowKey { get; set; }
}

/// <summary>
/// Deserialized directly from the nextSteps.trigger payload; the lists start empty, so absent keys
/// never leave a list null.
/// </summary>
public sealed class DeparturesNextStepTrigger
{
    public string CategoryId { get; set; } = "";
    public List<string> OptionIds { get; set; } = [];
    public List<string> OptionFileExtensions { get; set; } = [];
    public List<string> OptionFileNames { get; set; } = [];
    public List<string> ConfigItemIds { get; set; } = [];
    public List<string> ConfigItemValues { get; set; } = [];
    public bool ZipOutput { get; set; }

    /// <summary>
    /// Optional per-row annotations captured in the viewer when the user
    /// triggered the next step.
    /// </summary>
    public DeparturesExportAnnotation[]? Annotations { get; set; }
}
