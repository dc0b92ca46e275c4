/*
 * Routes redline commands that edit the active profile's settings and manage profiles through
 * IRedlineProfilesService. Most commands are bound through OnSafeCommand. Import and export are
 * bound straight to the transport, and each wraps its work in a dispatcher callback with its own
 * try/catch. Whenever the active profile changes, is created or is imported, the handler pushes
 * the profile list, the active profile id and every key from RedlineProfileSettingsSchema, so the
 * UI reloads all fields from the new profile. The static helpers BuildNewProfile and
 * ResolveImportedProfileName hold the copy and naming rules and touch no instance state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Lornetec.CompareTool.Profiles;
using Lornetec.CompareTool.SettingsUi.RedlineSettings.Profiles;
using Lornetec.CompareTool.SettingsUi.Settings.CommandHandlers;
using Lornetec.CompareTool.SettingsUi.WebSettings.Settings;
using Lornetec.Json;
using log4net;
using Newtonsoft.Json.Linq;

namespace Lornetec.CompareTool.SettingsUi.Settings.CommandHandlers
{
    /// <summary>
    /// Handles the 'redline.*' command namespace.
    /// Covers updateSetting (generic path-based setting update) and profile management
    /// (createProfile, deleteProfile, renameProfile, setDefault), plus import/export
    /// which read/write whole-profile JSON through <see cref="RedlineProfileExportImportService"/>
    /// (native dialogs on the UI thread).
    /// </summary>
    public class RedlineCommandHandler : CommandHandlerBase
    {
        /// <summary>
        /// Holds the active profile by name. When null, updateSetting does nothing, and create or
        /// import add the profile without switching to it.
        /// </summary>
        private readonly RedlineEditorContext _redlineContext;
        /// <summary>
        /// When null, every profile command returns at once; each handler checks it first.
        /// </summary>
        private readonly IRedlineProfilesService _redlineProfilesService;
        /// <summary>
        /// Needed only by import and export; when null, both commands are no-ops.
        /// </summary>
        private readonly RedlineProfileExportImportService _redlineExportImport;

        public RedlineCommandHandler(
            WebFrame.Abstractions.Transport.TransportHost transport,
            WebFrame.Abstractions.Settings.SettingsBinder binder,
            log4net.ILog           log,
            RedlineEditorContext   redlineContext,
            RedlineDependencies    deps)
            : base(transport, binder, log)
        {
            _redlineContext = redlineContext;
            _redlineProfilesService = deps.RedlineProfilesService;
            _redlineExportImport    = deps.RedlineExportImport;
        }

        // ------------------------------------------------------------------ Register

        public override void Register()
        {
            OnSafeCommand("redline.updateSetting",   HandleUpdateSetting);
            OnSafeCommand("redline.createProfile",   HandleCreateProfile);
            OnSafeCommand("redline.deleteProfile",   HandleDeleteProfile);
            OnSafeCommand("redline.renameProfile",   HandleRenameProfile);
            OnSafeCommand("redline.setDefault",      HandleSetDefault);
            Transport.OnCommand("redline.importProfile", HandleImportProfile);
            Transport.OnCommand("redline.exportProfile", HandleExportProfile);

            Binder.OnSettingChanged += OnRedlineSettingsChanged;
        }

        /// <summary>
        /// Builds a new user profile for Add Profile. When a base profile id is given,
        /// copies that profile; otherwise, with admin base profiles only, copies the
        /// current default profile; otherwise starts from the built-in defaults.
        /// </summary>
        /// <param name="service">Active Redline profiles service.</param>
        /// <param name="name">Requested name (caller resolves uniqueness).</param>
        /// <param name="baseProfileId">
        /// Base profile id from the UI; null or empty means use the default profile (or defaults).
        /// </param>
        /// <returns>New profile settings.</returns>
        internal static RedlineProfileSettings BuildNewProfile(
            IRedlineProfilesService service,
            string name,
            string? baseProfileId)
        {
            // An explicit id always wins. With an empty id, the default profile is copied only
            // when admin base profiles only is enabled; otherwise there is no base. For example,
            // id "" with that flag off yields a blank profile.
            var baseProfile = !string.IsNullOrEmpty(baseProfileId)
                ? service.GetProfile(baseProfileId)
                : service.BaseAdminProfilesOnlyEnabled
                    ? service.GetDefaultProfile()
                    : null;
            // A base that resolves to null, including an id GetProfile does not find, falls
            // through to a fresh settings object with only the name set.
            var newProfile = baseProfile?.CopyAsUserProfile(name) ?? new RedlineProfileSettings { Name = name };
            // The creation stamp is set to local now, replacing whatever the copied profile
            // carried.
            newProfile.Created = DateTime.Now;
            return newProfile;
        }

        private void OnRedlineSettingsChanged(object sender, WebFrame.Abstractions.Settings.SettingChangedEventArgs e)
        {
            // Only a change of the active profile id, for example a selection in the UI, triggers
            // the full re-push.
            if (e.StateKey != "redline.activeProfileId")
            {
                return;
            }
            // Re-push all profile-dependent settings when the active profile changes.
            foreach (var key in RedlineProfileSettingsSchema.AllProfileSettingKeys())
            {
                Binder.PushSetting(key);
            }
        }

        protected override void DisposeCore()
        {
            // Pairs with the subscription in Register so the binder stops calling this handler
            // after disposal.
            Binder.OnSettingChanged -= OnRedlineSettingsChanged;
            base.DisposeCore();
        }

        /// <summary>
        /// Resolves a unique profile name for an imported file.
        /// Pure function.
        /// Lookup uses the comparer of <paramref name="existingNames"/>. Preference order:
        /// 1) filename
        /// 2) Name in the JSON body
        /// 3) "Imported profile"
        /// The chosen name is clamped to 64 chars.
        /// On collision, appends " (copy)" / " (copy 2)" / " (copy 3)" until free.
        /// </summary>
        internal static string ResolveImportedProfileName(string? fileName, string? jsonName, ISet<string> existingNames)
        {
            const string fallback = "Imported profile";
            const int    maxLen   = 64;

            // A whitespace-only file name trims to empty and falls through to the JSON name, then
            // to the fallback.
            string? raw = fileName?.Trim();
            if (string.IsNullOrEmpty(raw))
            {
                raw = jsonName?.Trim();
            }
            if (string.IsNullOrEmpty(raw))
            {
                raw = fallback;
            }
            // raw is never null here, because the fallback filled any empty value.
            if (raw!.Length > maxLen)
            {
                // TrimEnd after the cut can leave fewer than 64 characters if the cut landed after
                // spaces.
                raw = raw.Substring(0, maxLen).TrimEnd();
            }

            if (!existingNames.Contains(raw))
            {
                return raw;
            }

            string stem = raw;
            // " (copy 999)" is 11 characters, so on a collision the stem is cut to 53 characters,
            // keeping suffixes up to three digits within 64. A 64-character name thus becomes its
            // first 53 characters plus " (copy)", 60 in all.
            if (stem.Length > maxLen - " (copy 999)".Length)
            {
                stem = stem.Substring(0, maxLen - " (copy 999)".Length).TrimEnd();
            }
            string candidate = stem + " (copy)";
            // Trace: with existing {"A", "A (copy)"}, the first candidate is taken, so the loop
            // tries "A (copy 2)", which is free and is returned.
            int n = 2;
            while (existingNames.Contains(candidate))
            {
                candidate = $"{stem} (copy {n++})";
            }
            return candidate;
        }

        // ------------------------------------------------------------------ Command handlers

        private void HandleUpdateSetting(JToken request)
        {
            if (_redlineContext == null)
            {
                return;
            }

            // The payload is an object with key and value; a missing value is passed on as null.
            string key  = request?["key"]?.ToString();
            JToken value = request?["value"];

            if (string.IsNullOrEmpty(key))
            {
                return;
            }

            // ApplyUpdate returns the setting key it changed, or empty when no route matches; only
            // that one key is pushed back.
            string updated = RedlineProfileSettingsSchema.ApplyUpdate(key, value, _redlineContext, Binder);
            if (!string.IsNullOrEmpty(updated))
            {
                Binder.PushSetting(updated);
            }
            else
            {
                Log.Warn($"redline.updateSetting: no route for key '{key}'");
            }
        }

        private void HandleCreateProfile(JToken request)
        {
            if (_redlineProfilesService == null)
            {
                return;
            }

            // The payload is either an object with name and an optional baseProfileId, or a bare
            // string used as the name. A missing name becomes "New Profile". The name is not made
            // unique here; AddProfile's result decides.
            string name = request is JObject ? request["name"]?.ToString() : request?.ToString();
            name = name ?? "New Profile";
            string baseProfileId = (request as JObject)?["baseProfileId"]?.ToString();
            var newProfile = BuildNewProfile(_redlineProfilesService, name, baseProfileId);

            // On refusal only the list is re-pushed and the active profile stays unchanged.
            if (!_redlineProfilesService.AddProfile(newProfile))
            {
                Log.Warn($"AddProfile returned false for '{name}'; not switching.");
                Binder.PushSetting("redline.profiles");
                return;
            }

            if (_redlineContext != null)
            {
                // The active profile is tracked by name, so the new profile becomes active through
                // its name.
                _redlineContext.ActiveProfileName = name;
            }

            Binder.PushSetting("redline.profiles");
            Binder.PushSetting("redline.activeProfileId");

            // Every profile field is pushed so the editor shows the new profile's values, not the
            // previous one's.
            foreach (var key in RedlineProfileSettingsSchema.AllProfileSettingKeys())
            {
                Binder.PushSetting(key);
            }
        }

        private void HandleDeleteProfile(JToken request)
        {
            if (_redlineProfilesService == null)
            {
                return;
            }

            // The payload is a bare id string; null or empty does nothing, and the active profile
            // is not touched here.
            string id = request?.ToString();
            if (!string.IsNullOrEmpty(id))
            {
                _redlineProfilesService.DeleteProfile(id);
                Binder.PushSetting("redline.profiles");
            }
        }

        private void HandleRenameProfile(JToken request)
        {
            if (_redlineProfilesService == null)
            {
                return;
            }

            // Payload carries the stable id, not the display name.
            string id = request?["id"]?.ToString();
            string newName = request?["newName"]?.ToString();
            // Both id and new name must be non-empty; otherwise nothing is changed or pushed.
            if (!string.IsNullOrEmpty(id) && !string.IsNullOrEmpty(newName))
            {
                bool renamed = _redlineProfilesService.RenameProfile(id, newName);

                // The active profile is tracked by the same value as the id here, so renaming the
                // active profile must also update the context or it would point at a name that no
                // longer exists. A refused rename keeps the active profile.
                if (renamed && _redlineContext?.ActiveProfileName == id)
                {
                    _redlineContext.ActiveProfileName = newName;
                }

                // Pushed even when the rename is refused, so the UI re-reads the stored names.
                Binder.PushSetting("redline.profiles");
                Binder.PushSetting("redline.activeProfileId");
            }
        }

        private void HandleSetDefault(JToken request)
        {
            if (_redlineProfilesService == null)
            {
                return;
            }

            // The payload is a bare id, and that value is assigned as the default profile name.
            string id = request?.ToString();
            if (!string.IsNullOrEmpty(id))
            {
                _redlineProfilesService.DefaultProfileName = id;
                Binder.PushSetting("redline.profiles");
            }
        }

        private void HandleImportProfile(JToken _)
        {
            if (_redlineProfilesService == null || _redlineExportImport == null)
            {
                return;
            }

            // Import is blocked while only admin base profiles are allowed, with no message to the
            // UI.
            if (_redlineProfilesService.BaseAdminProfilesOnlyEnabled)
            {
                return;
            }

            Application.Current?.Dispatcher.BeginInvoke(() =>
            {
                try
                {
                    var loaded = _redlineExportImport.LoadFile();
                    // A null result or empty content ends the import quietly.
                    if (loaded == null || string.IsNullOrEmpty(loaded.Content))
                    {
                        return;
                    }

                    // When Import yields no profile, nothing is added or pushed.
                    var newProfile = _redlineProfilesService.Import(loaded.Content);
                    if (newProfile == null)
                    {
                        return;
                    }

                    // The comparison ignores case, so an imported "Draft" collides with an
                    // existing "draft" and gets a copy suffix.
                    var existingNames = new HashSet<string>(
                        _redlineProfilesService.GetProfiles().Select(p => p.Name),
                        StringComparer.OrdinalIgnoreCase);
                    // The file name takes precedence over the name stored in the JSON body.
                    newProfile.Name = ResolveImportedProfileName(loaded.FileName, newProfile.Name, existingNames);
                    newProfile.Created = DateTime.Now;

                    if (!_redlineProfilesService.AddProfile(newProfile))
                    {
                        Log.Warn($"AddProfile returned false for imported '{newProfile.Name}'");
                        Binder.PushSetting("redline.profiles");
                        return;
                    }

                    if (_redlineContext != null)
                    {
                        _redlineContext.ActiveProfileName = newProfile.Name;
                    }

                    // Same full re-push as after creating a profile, so the editor switches to the
                    // imported profile's values.
                    Binder.PushSetting("redline.profiles");
                    Binder.PushSetting("redline.activeProfileId");
                    foreach (var key in RedlineProfileSettingsSchema.AllProfileSettingKeys())
                    {
                        Binder.PushSetting(key);
                    }
                }
                catch (Exception ex)
                {
                    Log.Error("Import profile failed", ex);
                }
            });
        }

        private void HandleExportProfile(JToken id)
        {
            // `id` is the stable profile id; profiles are looked up by id, not by name.
            if (_redlineProfilesService == null || _redlineExportImport == null)
            {
                return;
            }

            // The payload is a bare id string; null or empty exits before any dialog is queued.
            string profileId = id?.ToString();
            if (string.IsNullOrEmpty(profileId))
            {
                return;
            }

            Application.Current?.Dispatcher.BeginInvoke(() =>
            {
                try
                {
                    var profile = _redlineProfilesService.GetProfile(profileId);
                    // An id with no matching profile ends the export without opening a dialog.
                    if (profile == null)
                    {
                        return;
                    }

                    // Export as the current Redline schema.
                    string json = profile.ToLatestDto().ToJson();
                    // The profile's name is passed together with the serialized JSON.
                    _redlineExportImport.SaveFile(profile.Name, json);
                }
                catch (Exception ex)
                {
                    Log.Error("Export profile failed", ex);
                }
            });
        }
    }
}
