/*
 * Hosts the web-based settings screen: Initialize gets a WebFrameHost running the bundled Settings
 * app from the factory, attaches a SettingsBinder to its transport, and registers three setting
 * schemas and the IPC command handlers. It then sends a mount config carrying the current locale.
 * On the first AppReady after each Initialize, all settings and any stored tab are pushed and
 * OnAppReady subscribers are notified; a tab requested before then waits in _pendingInitialTab.
 * Status tags live as one JSON list in FrontendConfigurationRegistry.CustomStatusTags, and each
 * tag command reads, changes, writes and pushes that whole list. Dispose unhooks and releases
 * binder and host and clears both flags, so Initialize can build everything again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using log4net;
using Lornetec.CompareTool.Configuration;
using Lornetec.CompareTool.SettingsUi.WebSettings.Settings;
using Lornetec.CompareTool.Updater;
using Lornetec.CompareTool.Setup;
using Lornetec.CompareTool.WebFrameManagement;
using Lornetec.Culture;
using Lornetec.Ioc;
using ElraVan.WebHost;
using Lornetec.Utilities.NetStandard;
using Lornetec.WebFrame;
using Lornetec.WebFrame.Abstractions.Settings;
using Lornetec.WPF;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Lornetec.CompareTool.SettingsUi.WebSettings
{
    public class WebSettingsViewModel : IWebHostedSettingsViewModel, IDisposable
    {
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        private readonly IDesktopSettingsProvider _settingsProvider;
        private readonly SafeCommand _toggleDevtoolsCommand;
        private readonly SettingsState _settingsState;
        private readonly WebFrameHostFactory _webFrameHostFactory;

        /// <summary>
        /// Created in Initialize and set back to null in Dispose; uses outside Initialize go
        /// through null checks, so calls before Initialize or after Dispose do nothing.
        /// </summary>
        private WebFrameHost _webFrameHost;
        private SettingsBinder _settingsBinder;
        private SettingsConfig _mountConfig;
        private bool _isInitialized;
        /// <summary>
        /// Value from GuidExtensions.Identifier(8), prefixed to this instance's lifecycle log lines
        /// so that messages from several instances can be told apart.
        /// </summary>
        private readonly string _instanceId;
        /// <summary>
        /// Backing delegate for OnAppReady; it is raised only on the first AppReady after each
        /// Initialize.
        /// </summary>
        private EventHandler _onAppReady;
        private bool _isAppReady;
        /// <summary>
        /// Tab to show once the web app is ready; shared by InitialTab and SetActiveTab and cleared
        /// after being pushed, so it is applied once.
        /// </summary>
        private ESettingsTab? _pendingInitialTab;

        public WebSettingsViewModel(
            IDesktopSettingsProvider settingsProvider = null,
            SafeCommand toggleDevtoolsCommand = null,
            SettingsState settingsState = null,
            WebFrameHostFactory webFrameHostFactory = null)
        {
            _instanceId = GuidExtensions.Identifier(8);

            _settingsProvider = settingsProvider;
            _toggleDevtoolsCommand = toggleDevtoolsCommand;
            _settingsState = settingsState;
            // The other dependencies may stay null, and every later use of them is null-guarded;
            // only the host factory gets a default (the container's).
            _webFrameHostFactory = webFrameHostFactory ?? IocContainer.Instance.Get<WebFrameHostFactory>();

            Log.Info($"[{_instanceId}] WebSettingsViewModel created");
        }

        public event EventHandler OnAppReady
        {
            add => _onAppReady += value;
            remove => _onAppReady -= value;
        }

        public bool IsAppReady
        {
            get => _isAppReady;
            private set => _isAppReady = value;
        }

        /// <summary>
        /// The initial tab to display when the settings UI opens.
        /// </summary>
        public ESettingsTab? InitialTab
        {
            get => _pendingInitialTab;
            set => _pendingInitialTab = value;
        }

        /// <summary>
        /// Null until Initialize has run, and again after Dispose.
        /// </summary>
        public Form Form => _webFrameHost?.Form;

        /// <summary>
        /// Does nothing when already initialized; _isInitialized is set only after every step
        /// succeeds, so after a failure a later call tries again.
        /// </summary>
        public void Initialize()
        {
            if (_isInitialized)
            {
                return;
            }

            // Reset ready state when initializing (in case of reinitialize after dispose)
            IsAppReady = false;

            Log.Info($"[{_instanceId}] Initializing WebSettingsViewModel");

            try
            {
                // Create WebFrameHost with SettingsUi application
                _webFrameHost = _webFrameHostFactory.Create(
                    EBundledApplicationName.Settings,
                    _toggleDevtoolsCommand,
                    false);

                // Create SettingsBinder using the transport from WebFrameHost
                _settingsBinder = new SettingsBinder(_webFrameHost.Transport);

                // Register settings
                _settingsBinder.RegisterSettings(ViewerSettingsSchema.CreateSettings(IocContainer.Instance.Get<IFrontendSettingsProvider>()));
                // _settingsProvider may be null here, since the constructor gives it no default.
                _settingsBinder.RegisterSettings(GeneralSettingsSchema.CreateSettings(IocContainer.Instance.Get<UpdateStatusHolder>(), _settingsProvider));
                _settingsBinder.RegisterSettings(SideBySideSettingsSchema.CreateSettings());

                // Subscribe to setting changes from React
                _settingsBinder.OnSettingChanged += OnSettingChangedFromBinder;

                // Subscribe to app ready event from WebFrameHost
                _webFrameHost.AppReady += OnWebFrameAppReady;

                // Register IPC command handlers (for commands that need special handling)
                RegisterCommandHandlers();

                // Send mount config
                var locale = Lornetec.CompareTool.Configuration.Settings.Culture.Value.ToLanguageCode();
                _mountConfig = new SettingsConfig
                {
                    Locale = locale
                };
                _webFrameHost.SetMountConfig(_mountConfig);

                // Set last, so a throw in any earlier step leaves the view model uninitialized.
                _isInitialized = true;
                Log.Info($"[{_instanceId}] WebSettingsViewModel initialized successfully");
            }
            catch (Exception ex)
            {
                // Logged and rethrown, so the caller still sees the failure.
                Log.Error("Failed to initialize WebSettingsViewModel", ex);
                throw;
            }
        }

        /// <summary>
        /// The first AppReady after Initialize does the one-time push; IsAppReady stays true until
        /// Dispose or Initialize clears it, so later events only log.
        /// </summary>
        private void OnWebFrameAppReady(object sender, EventArgs e)
        {
            // Only do one-time setup if not already marked as ready
            // This prevents re-running setup commands on repeated AppReady events
            if (!IsAppReady)
            {
                Log.Info($"[{_instanceId}] App ready event received from React (first time)");
                IsAppReady = true;

                // Push all settings to React
                Log.Info($"[{_instanceId}] Calling PushAllSettings...");
                _settingsBinder?.PushAllSettings();
                Log.Info($"[{_instanceId}] PushAllSettings completed");

                // Set initial tab if specified
                if (_pendingInitialTab.HasValue)
                {
                    Log.Info($"[{_instanceId}] Pushing initial tab on app ready: {_pendingInitialTab}");
                    // The tab is sent as the string id from ToTabId under the "ui.activeTab" key,
                    // then cleared so a later AppReady cannot push it again.
                    _webFrameHost?.Transport.PushState("ui.activeTab", ToTabId(_pendingInitialTab.Value));
                    _pendingInitialTab = null;
                }

                // Notify our subscribers
                _onAppReady?.Invoke(this, EventArgs.Empty);
            }
            else
            {
                Log.Info($"[{_instanceId}] App ready event received from React (reinitialize) - letting subscription mechanism handle state push");
                // Don't call PushAllSettings - let SettingsBinder handle state through its subscription mechanism
            }
        }

        /// <summary>
        /// Maps command names arriving from the web app to handlers that receive the JSON payload;
        /// called only from Initialize, after _webFrameHost is set.
        /// </summary>
        private void RegisterCommandHandlers()
        {
            // Register handlers for commands that need special handling
            _webFrameHost.Transport.OnCommand("addins.openOutlookHelp", _ =>
            {
                Log.Info("Opening Outlook add-in help URL");
                try
                {
                    System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
                    {
                        FileName = "https://lornetec.com",
                        UseShellExecute = true
                    });
                }
                catch (Exception ex)
                {
                    Log.Warn("Failed to open URL: " + ex.Message);
                }
            });

            _webFrameHost.Transport.OnCommand("extensions.installFileExplorer", InstallFileExplorerExtension);

            // Status tag management commands
            _webFrameHost.Transport.OnCommand("tags.add", HandleTagAdd);
            _webFrameHost.Transport.OnCommand("tags.update", HandleTagUpdate);
            _webFrameHost.Transport.OnCommand("tags.remove", HandleTagRemove);
        }

        /// <summary>
        /// Gets the current custom status tags. Returns default tags if none are configured.
        /// </summary>
        private List<StatusTagDto> GetCustomTags()
        {
            var json = FrontendConfigurationRegistry.CustomStatusTags.Value;

            // If empty, return default tags
            if (string.IsNullOrEmpty(json))
            {
                return new List<StatusTagDto>
                {
                    new StatusTagDto { Id = "reviewed", Label = "Reviewed", Color = "#4CAF50", Shortcut = "R" },
                    new StatusTagDto { Id = "pending", Label = "Pending", Color = "#FF9800", Shortcut = "P" },
                    new StatusTagDto { Id = "rejected", Label = "Rejected", Color = "#F44336", Shortcut = "X" }
                };
            }

            // Unparseable JSON fails the command, so the stored value is never overwritten.
            try
            {
                // A stored JSON null deserializes to null and is treated as an empty list.
                var tags = JsonConvert.DeserializeObject<List<StatusTagDto>>(json) ?? new List<StatusTagDto>();
                bool needsSave = false;

                // Migration: Generate IDs for legacy tags that don't have them
                foreach (var tag in tags)
                {
                    // Tags whose "id" key is missing keep the DTO's "" default, so this catches
                    // missing as well as empty IDs.
                    if (string.IsNullOrEmpty(tag.Id))
                    {
                        // Generate an ID from label and timestamp
                        tag.Id = string.IsNullOrEmpty(tag.Label)
                            ? $"tag_{DateTime.UtcNow.Ticks}"
                            : $"tag_{tag.Label.ToLowerInvariant().Replace(" ", "-")}_{DateTime.UtcNow.Ticks}";
                        needsSave = true;
                        Log.Info($"Migrated legacy tag without ID: {tag.Label} -> {tag.Id}");
                    }
                }

                // Persist migrated tags if any were changed
                if (needsSave)
                {
                    // Migrated IDs are written back even when the caller only reads, so the same
                    // tag keeps its ID on later calls.
                    var migratedJson = JsonConvert.SerializeObject(tags);
                    FrontendConfigurationRegistry.CustomStatusTags.Value = migratedJson;
                }

                return tags;
            }
            catch (Exception ex)
            {
                Log.Error("Stored status tags could not be parsed; leaving them unchanged", ex);
                // Rethrown into the calling tag handler, whose catch logs it and returns without
                // saving.
                throw;
            }
        }

        /// <summary>
        /// Saves custom status tags and notifies React.
        /// </summary>
        private void SaveCustomTags(List<StatusTagDto> tags)
        {
            // The serialized list replaces the stored JSON as a whole; the push then sends the new
            // list to the web app, and is skipped once the binder is gone.
            var json = JsonConvert.SerializeObject(tags);
            FrontendConfigurationRegistry.CustomStatusTags.Value = json;
            _settingsBinder?.PushSetting("tags.statusTags");
        }

        /// <summary>
        /// Handles tags.add command from React.
        /// </summary>
        private void HandleTagAdd(JToken data)
        {
            // A null payload is ignored without logging.
            if (data == null)
            {
                return;
            }

            try
            {
                // Missing keys give null; label and color are required, while the shortcut may
                // stay null.
                var label = data["label"]?.ToString();
                var color = data["color"]?.ToString();
                var shortcut = data["shortcut"]?.ToString();

                if (string.IsNullOrEmpty(label) || string.IsNullOrEmpty(color))
                {
                    Log.Warn("tags.add: Missing required fields (label, color)");
                    return;
                }

                var tags = GetCustomTags();
                // The new ID is "tag_" followed by the current UTC tick count.
                var id = $"tag_{DateTime.UtcNow.Ticks}";
                tags.Add(new StatusTagDto { Id = id, Label = label, Color = color, Shortcut = shortcut });

                Log.Info($"Added status tag: {id} ({label})");
                // Saving also pushes "tags.statusTags", so the web app sees the added tag.
                SaveCustomTags(tags);
            }
            catch (Exception ex)
            {
                Log.Error("Failed to add status tag", ex);
            }
        }

        /// <summary>
        /// Handles tags.update command from React.
        /// </summary>
        private void HandleTagUpdate(JToken data)
        {
            // Updates the first tag with a matching ID; label and color are required and an
            // unknown ID is only logged.
            if (data == null)
            {
                return;
            }

            try
            {
                var id = data["id"]?.ToString();
                var label = data["label"]?.ToString();
                var color = data["color"]?.ToString();
                var shortcut = data["shortcut"]?.ToString();

                if (string.IsNullOrEmpty(id) || string.IsNullOrEmpty(label) || string.IsNullOrEmpty(color))
                {
                    Log.Warn("tags.update: Missing required fields (id, label, color)");
                    return;
                }

                var tags = GetCustomTags();
                var tag = tags.FirstOrDefault(t => t.Id == id);

                if (tag == null)
                {
                    Log.Warn($"tags.update: Tag not found: {id}");
                    return;
                }

                tag.Label = label;
                tag.Color = color;
                // The shortcut is overwritten even when the payload omits it, which clears it.
                tag.Shortcut = shortcut;

                Log.Info($"Updated status tag: {id} ({label})");
                SaveCustomTags(tags);
            }
            catch (Exception ex)
            {
                Log.Error("Failed to update status tag", ex);
            }
        }

        /// <summary>
        /// Handles tags.remove command from React.
        /// </summary>
        private void HandleTagRemove(JToken data)
        {
            if (data == null)
            {
                return;
            }

            try
            {
                // The payload is the bare tag ID rather than an object; ToString on a JSON string
                // value yields the string without quotes.
                var id = data.ToString();
                if (string.IsNullOrEmpty(id))
                {
                    Log.Warn("tags.remove: Missing tag ID");
                    return;
                }

                var tags = GetCustomTags();
                // RemoveAll drops every tag with this ID, so duplicate IDs are removed together.
                var removed = tags.RemoveAll(t => t.Id == id);

                if (removed == 0)
                {
                    Log.Warn($"tags.remove: Tag not found: {id}");
                    return;
                }

                Log.Info($"Removed status tag: {id}");
                SaveCustomTags(tags);
            }
            catch (Exception ex)
            {
                Log.Error("Failed to remove status tag", ex);
            }
        }

        /// <summary>
        /// Only keys listed in GeneralSettingsSchema.UiRefreshTriggers raise
        /// SettingsState.SettingsChanged; other changes are just logged, and nothing is raised when
        /// no SettingsState was given.
        /// </summary>
        private void OnSettingChangedFromBinder(object sender, SettingChangedEventArgs e)
        {
            Log.Debug($"Setting changed via SettingsBinder: {e.StateKey}");

            // Check if this change requires a UI refresh (e.g., surface symbols)
            if (_settingsState != null && GeneralSettingsSchema.UiRefreshTriggers.Contains(e.StateKey))
            {
                Log.Debug("Triggering SettingsState.SettingsChanged for setting: " + e.StateKey);
                _settingsState.TriggerSettingsChanged();
            }
        }

        /// <summary>
        /// The value is pushed only when the app is ready; before that it is dropped, whereas
        /// SetActiveTab stores its tab for later.
        /// </summary>
        public void SetShowExperimentalSection(bool visible)
        {
            Log.Info($"SetShowExperimentalSection: {visible}, IsAppReady: {IsAppReady}");
            if (IsAppReady)
            {
                _webFrameHost?.Transport.PushState("experimental.showExperimentalSection", visible);
            }
        }

        /// <summary>
        /// Before the app is ready the tab is stored in _pendingInitialTab, replacing any earlier
        /// stored tab, and OnWebFrameAppReady pushes it.
        /// </summary>
        public void SetActiveTab(ESettingsTab tab)
        {
            Log.Info($"SetActiveTab called: {tab}, IsAppReady: {IsAppReady}");
            if (IsAppReady)
            {
                Log.Info($"Pushing active tab to React: {tab}");
                _webFrameHost?.Transport.PushState("ui.activeTab", ToTabId(tab));
            }
            else
            {
                Log.Info($"App not ready, storing tab for later: {tab}");
                _pendingInitialTab = tab;
            }
        }

        /// <summary>
        /// Turns the tab enum into the string id sent under "ui.activeTab"; any value not listed
        /// falls back to "general".
        /// </summary>
        private static string ToTabId(ESettingsTab tab)
        {
            return tab switch
            {
                ESettingsTab.Viewer => "viewer",
                ESettingsTab.General => "general",
                ESettingsTab.SideBySide => "side-by-side",
                _ => "general"
            };
        }

        public void ForceRedraw()
        {
            // Does nothing before Initialize or after Dispose.
            _webFrameHost?.ForceRedraw();
        }

        /// <summary>
        /// Forward to the underlying WebFrame host when the host window moves.
        /// </summary>
        public void NotifyHostMoved()
        {
            _webFrameHost?.NotifyHostMoved();
        }

        /// <summary>
        /// Each handler is removed before its object is disposed, and fields are nulled, so a
        /// second call only logs; clearing both flags lets Initialize run again.
        /// </summary>
        public void Dispose()
        {
            Log.Info($"[{_instanceId}] Disposing WebSettingsViewModel");

            if (_settingsBinder != null)
            {
                _settingsBinder.OnSettingChanged -= OnSettingChangedFromBinder;
                _settingsBinder.Dispose();
                _settingsBinder = null;
            }

            if (_webFrameHost != null)
            {
                _webFrameHost.AppReady -= OnWebFrameAppReady;
                _webFrameHost.Dispose();
                _webFrameHost = null;
            }

            _isInitialized = false;
            _isAppReady = false;

            Log.Info($"[{_instanceId}] WebSettingsViewModel disposed");
        }

        /// <summary>
        /// The payload is ignored; the context menu entry is registered for the current user, and
        /// on failure only a warning is logged and nothing is pushed.
        /// </summary>
        private void InstallFileExplorerExtension(JToken data)
        {
            Log.Info("Installing file explorer context menu extension");
            try
            {
                WindowsShell.RegisterContextMenuFileEntry(SetupShared.InstallScope.User);

                // Update the status to reflect the successful installation
                _settingsBinder?.PushSetting("extensions.fileExplorer");
            }
            catch (Exception ex)
            {
                Log.Warn($"Failed to install file explorer extension: {ex.Message}");
            }
        }

        /// <summary>
        /// Status tag DTO for serialization.
        /// </summary>
        private class StatusTagDto
        {
            [JsonProperty("id")]
            public string Id { get; set; } = "";

            [JsonProperty("label")]
            public string Label { get; set; } = "";

            [JsonProperty("color")]
            public string Color { get; set; } = "";

            [JsonProperty("shortcut")]
            public string Shortcut { get; set; }
        }
    }
}
