/*
 * Registers two quickCompare commands and listens for setting changes on the binder. When the
 * comparison type or the action changes, four derived settings are re-pushed so the UI re-reads
 * them: file visibility, save-location visibility, available files and selected files. Selecting a
 * save location shows a folder picker on the UI dispatcher and stores the chosen path in the
 * feature configuration registry. Export copies the stored quick-compare configuration string to
 * the clipboard. The change handler added in Register is removed in DisposeCore.
 */
using System;
using System.Windows;
using Lornetec.CompareTool.Configuration;
using Lornetec.CompareTool.SettingsUi.Settings.CommandHandlers;
using log4net;
using Newtonsoft.Json.Linq;
using Lornetec.CompareTool.Exporters;
using Lornetec.Utilities.NetFramework.Windows;
using Newtonsoft.Json;

namespace Lornetec.CompareTool.SettingsUi.Settings.CommandHandlers
{
    /// <summary>
    /// Handles the 'quickCompare.*' command namespace.
    /// Covers save location selection (folder dialog) and copying the quick compare
    /// configuration to the clipboard, plus re-pushing visibility state when the
    /// comparison type or action changes.
    /// </summary>
    public class QuickCompareCommandHandler : CommandHandlerBase
    {
        public QuickCompareCommandHandler(
            WebFrame.Abstractions.Transport.TransportHost transport,
            WebFrame.Abstractions.Settings.SettingsBinder binder,
            log4net.ILog log)
            : base(transport, binder, log)
        {
        }

        // ------------------------------------------------------------------ Register

        public override void Register()
        {
            Transport.OnCommand("quickCompare.selectSaveLocation", HandleSelectSaveLocation);
            Transport.OnCommand("quickCompare.export", HandleExport);

            // Must stay paired with the removal in DisposeCore; otherwise the binder keeps
            // referencing this handler and calls it after disposal.
            Binder.OnSettingChanged += OnSettingsChanged;
        }

        private void OnSettingsChanged(object sender, WebFrame.Abstractions.Settings.SettingChangedEventArgs e)
        {
            // Only these two keys affect the derived values; every other change is ignored.
            if (e.StateKey != "quickCompare.comparisonType"
                && e.StateKey != "quickCompare.action")
            {
                return;
            }

            Binder.PushSetting("quickCompare.isFilesVisible");
            Binder.PushSetting("quickCompare.isSaveLocationVisible");
            Binder.PushSetting("quickCompare.availableFiles");
            Binder.PushSetting("quickCompare.selectedFiles");
        }

        protected override void DisposeCore()
        {
            Binder.OnSettingChanged -= OnSettingsChanged;
            base.DisposeCore();
        }

        // ------------------------------------------------------------------ Command handlers

        private void HandleSelectSaveLocation(JToken _)
        {
            // BeginInvoke queues the dialog on the UI thread without blocking the transport
            // caller; with no Application the command does nothing.
            Application.Current?.Dispatcher.BeginInvoke(() =>
            {
                try
                {
                    // The picker opens at the folder already saved, so a cancel leaves the user
                    // where they started.
                    var dlg = new FolderPicker
                    {
                        Title           = "Select save folder",
                        OkButtonLabel   = "Select",
                        InputPath       = Configuration.FeatureConfigurationRegistry.QuickCompareQuickLocalSaveLocation.Value
                    };

                    // Only an explicit OK (true) saves; a cancel or a null result leaves the
                    // setting and the UI untouched.
                    if (dlg.ShowDialog() is true)
                    {
                        // A null result path is stored as an empty string, then saveLocation is
                        // pushed so the UI shows the new folder.
                        Configuration.FeatureConfigurationRegistry.QuickCompareQuickLocalSaveLocation.Value = dlg.ResultPath ?? string.Empty;
                        Binder.PushSetting("quickCompare.saveLocation");
                    }
                }
                catch (Exception ex)
                {
                    Log.Error("Failed to select save location", ex);
                }
            });
        }

        private void HandleExport(JToken _)
        {
            Application.Current?.Dispatcher.BeginInvoke(() =>
            {
                try
                {
                    string value = Configuration.FeatureConfigurationRegistry.QuickCompare.Value;
                    // A null or empty configuration leaves the clipboard as it was.
                    if (!string.IsNullOrEmpty(value))
                    {
                        // The clipboard needs the UI (STA) thread, which is why this runs on the
                        // dispatcher. Failures such as the clipboard being held by another process
                        // are caught and logged below.
                        Clipboard.SetText(value);
                        Log.Info($"QuickCompare config copied to clipboard: {value}");
                    }
                }
                catch (Exception ex)
                {
                    Log.Error("Failed to export quick compare", ex);
                }
            });
        }
    }
}
