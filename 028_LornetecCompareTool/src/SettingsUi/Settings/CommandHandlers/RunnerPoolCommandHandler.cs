/*
 * Rebuilds the PDF runner pool from the current desktop settings. This happens when the frontend
 * sends the reload command, or when the binder reports a change to one of the keys in
 * PoolRelevantSettings. Both paths end in HandleReloadRunnerPool, which resolves the runner
 * service and hands it a freshly built runner config.
 */
using Lornetec.CompareRunner.PDFCompare;
using Lornetec.CompareTool.Configuration;
using Lornetec.CompareTool.SettingsUi.WebSettings.Settings;
using Lornetec.WebFrame.Abstractions.Settings;
using Lornetec.WebFrame.Abstractions.Transport;
using log4net;
using Newtonsoft.Json.Linq;

namespace Lornetec.CompareTool.SettingsUi.Settings.CommandHandlers;

/// <summary>
/// Handles preview.reloadRunnerPool to reinitialize the PDF runner pool.
/// </summary>
public class RunnerPoolCommandHandler(
    TransportHost transport,
    SettingsBinder binder,
    ILog log,
    IDesktopSettingsProvider settingsProvider) : CommandHandlerBase(transport, binder, log)
{
    private readonly IDesktopSettingsProvider _settingsProvider = settingsProvider;

    // Settings that, when changed, require reinitializing the runner pool so
    // the new value takes effect on subsequent comparisons.
    private static readonly HashSet<string> PoolRelevantSettings = new()
    {
        GeneralSettingsSchema.DocxToPdfConversionEngine.StateKey,
        GeneralSettingsSchema.UseSingleWordInstance.StateKey
    };

    public override void Register()
    {
        OnSafeCommand("preview.reloadRunnerPool", _ => HandleReloadRunnerPool());
        Binder.OnSettingChanged += OnSettingChanged;
    }

    private void OnSettingChanged(object? sender, SettingChangedEventArgs e)
    {
        // All other setting changes are ignored, so ordinary edits do not rebuild the pool.
        if (!PoolRelevantSettings.Contains(e.StateKey))
        {
            return;
        }

        // The binder raises this event, so a failed reload is logged here and not passed back into
        // the code that changed the setting.
        try
        {
            HandleReloadRunnerPool();
        }
        catch (Exception ex)
        {
            Log.Error($"Reloading runner pool after '{e.StateKey}' changed failed", ex);
        }
    }

    private void HandleReloadRunnerPool()
    {
        Log.Info("Reload runner pool requested");
        // If no runner service resolves, there is nothing to reload, and the request ends without
        // a log entry.
        IRunnersService? runners = ResolveService<IRunnersService>();
        if (runners is null)
        {
            return;
        }

        if (_settingsProvider is null)
        {
            Log.Warn("Settings provider not available, skipping runner pool reload");
            return;
        }

        runners.Reload(_settingsProvider.ToRunnerConfig());
    }

    protected override void DisposeCore()
    {
        // Unsubscribing stops the binder from calling into this handler after it is disposed.
        Binder.OnSettingChanged -= OnSettingChanged;
        base.DisposeCore();
    }
}
