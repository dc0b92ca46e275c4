/*
 * Binds the metadata web UI's profile, domain-rule and add-in settings commands to their stores,
 * then pushes a fresh snapshot so the UI shows what is stored. Every handler follows one shape: it
 * deserializes the JToken payload into a DTO, calls the store inside a try block, logs any
 * exception as a warning, then invokes the push callback given to the constructor for that store.
 * Because the push runs after a failed store call too, the UI is resent the state the store
 * actually holds. A payload that deserializes to null returns from inside the try, so nothing is
 * pushed for it.
 */
using Lornetec.Sweeper.Engine.Policies;
using Lornetec.Sweeper.Types.Storage;
using Lornetec.Sweeper.Types.Transport;
using Lornetec.WebFrame.Abstractions.Transport;
using log4net;
using Newtonsoft.Json.Linq;
using System;
using DocsSettings = Lornetec.Sweeper.Types.Settings;
using System.Linq;
using Lornetec.Sweeper.Types.Extensions;

namespace Lornetec.Sweeper.UI.Shell.Metadata
{
    /// <summary>
    /// Wires the metadata web UI's mutation commands to the engine's profile + domain-rules
    /// stores. Construct once and call <see cref="Register"/> after the host attaches.
    ///
    /// Each handler deserializes the command payload, calls the store, then triggers the
    /// matching snapshot push so the Metadata web UI re-renders with the new state.
    /// </summary>
    internal sealed class MetadataProfileCommandHandlers
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(MetadataProfileCommandHandlers));

        private readonly IProfileStore _profileStore;
        private readonly DomainRulesStore _domainRulesStore;
        private readonly AddInSettingsStore _addInSettingsStore;
        /// <summary>
        /// Callbacks supplied by the owner that send the current profiles, domain rules and add-in
        /// settings to the UI; the handlers only invoke them.
        /// </summary>
        private readonly Action _pushProfiles;
        private readonly Action _pushDomainRules;
        private readonly Action _pushAddInSettings;

        public MetadataProfileCommandHandlers(
            IProfileStore profileStore,
            DomainRulesStore domainRulesStore,
            AddInSettingsStore addInSettingsStore,
            Action pushProfiles,
            Action pushDomainRules,
            Action pushAddInSettings)
        {
            _profileStore = profileStore;
            _domainRulesStore = domainRulesStore;
            _addInSettingsStore = addInSettingsStore;
            _pushProfiles = pushProfiles;
            _pushDomainRules = pushDomainRules;
            _pushAddInSettings = pushAddInSettings;
        }

        /// <summary>
        /// Binds each command name to its handler on the given host; the handlers use only the
        /// stores and callbacks passed to the constructor.
        /// </summary>
        public void Register(TransportHost transport)
        {
            transport.OnCommand("profiles.create",       HandleCreate);
            transport.OnCommand("profiles.delete",       HandleDelete);
            transport.OnCommand("profiles.rename",       HandleRename);
            transport.OnCommand("profiles.setDefault",   HandleSetDefault);
            transport.OnCommand("profiles.updateRules",  HandleUpdateRules);
            transport.OnCommand("profiles.reset",        HandleReset);
            transport.OnCommand("domainRules.setConfig", HandleDomainRulesSetConfig);
            transport.OnCommand("addIn.setSettings",     HandleAddInSetSettings);
        }

        private void HandleCreate(JToken payload)
        {
            try
            {
                var dto = payload?.ToObject<ProfileCreateDto>();
                // Returning here leaves the method before the push below, so a null payload
                // changes nothing and sends nothing.
                if (dto == null) return;
                _profileStore.CreateProfile(dto.Name);
            }
            catch (Exception ex) { Log.Warn("profiles.create failed", ex); }
            // Sits outside the try so the UI is refreshed whether or not the store call threw;
            // every handler in this class keeps this order.
            _pushProfiles();
        }

        private void HandleDelete(JToken payload)
        {
            try
            {
                var dto = payload?.ToObject<ProfileDeleteDto>();
                if (dto == null) return;
                _profileStore.DeleteProfile(dto.Id);
            }
            catch (Exception ex) { Log.Warn("profiles.delete failed", ex); }
            _pushProfiles();
        }

        private void HandleRename(JToken payload)
        {
            try
            {
                var dto = payload?.ToObject<ProfileRenameDto>();
                if (dto == null) return;
                _profileStore.RenameProfile(dto.Id, dto.NewName);
            }
            catch (Exception ex) { Log.Warn("profiles.rename failed", ex); }
            _pushProfiles();
        }

        private void HandleSetDefault(JToken payload)
        {
            try
            {
                var dto = payload?.ToObject<ProfileSetDefaultDto>();
                if (dto == null) return;
                _profileStore.SetDefaultProfile(dto.Id);
            }
            catch (Exception ex) { Log.Warn("profiles.setDefault failed", ex); }
            _pushProfiles();
        }

        private void HandleUpdateRules(JToken payload)
        {
            try
            {
                var dto = payload?.ToObject<ProfileUpdateRulesDto>();
                if (dto == null) return;
                // Converts each rule DTO to the engine's rule type before the store sees it; a
                // null Rules list throws inside Select and is caught and logged like a store
                // failure.
                var rules = dto.Rules.Select(r => r.FromDto()).ToList();
                _profileStore.UpdateProfileRules(dto.Id, rules);
            }
            catch (Exception ex) { Log.Warn("profiles.updateRules failed", ex); }
            _pushProfiles();
        }

        /// <summary>
        /// The payload is ignored, so this handler has no null-payload early return and always
        /// reaches the push.
        /// </summary>
        private void HandleReset(JToken _)
        {
            try
            {
                _profileStore.Reset();
            }
            catch (Exception ex) { Log.Warn("profiles.reset failed", ex); }
            _pushProfiles();
        }

        private void HandleDomainRulesSetConfig(JToken payload)
        {
            try
            {
                var dto = payload?.ToObject<DomainRulesConfigDto>();
                if (dto == null) return;
                // FromDto converts the DTO into the config object that Save stores; domain rules
                // get their own push callback, not the profiles one.
                _domainRulesStore.Save(dto.FromDto());
            }
            catch (Exception ex) { Log.Warn("domainRules.setConfig failed", ex); }
            _pushDomainRules();
        }

        private void HandleAddInSetSettings(JToken payload)
        {
            try
            {
                var dto = payload?.ToObject<AddInSettingsDto>();
                if (dto == null) return;
                // Builds the settings field by field from the DTO. The send-gate flags are copied
                // into a new SendGateConfig, and NewOutlookMode is converted from its wire form by
                // FromWire. A null SendGate in the payload throws here and is logged.
                var settings = new AddInSettings
                {
                    NoRecipientsProfileId = dto.NoRecipientsProfileId,
                    SendGate = new SendGateConfig
                    {
                        NotFinishedCleaning = dto.SendGate.NotFinishedCleaning,
                        UnsupportedFile     = dto.SendGate.UnsupportedFile,
                        TrackedChangesDetected = dto.SendGate.TrackedChangesDetected,
                        ProtectedFile       = dto.SendGate.ProtectedFile,
                    },
                    AttachmentSummaryFormat  = dto.AttachmentSummaryFormat,
                    AllowProfileOverride     = dto.AllowProfileOverride,
                    NewOutlookMode           = DocsSettings.NewOutlookModeWire.FromWire(dto.NewOutlookMode),
                    EmailRecipientChecking   = dto.EmailRecipientChecking,
                };
                // Save receives a complete AddInSettings built only from this payload, with no
                // earlier stored value merged in.
                _addInSettingsStore.Save(settings);
            }
            catch (Exception ex) { Log.Warn("addIn.setSettings failed", ex); }
            // Resends the add-in settings snapshot, including after a failed conversion or save.
            _pushAddInSettings();
        }
    }
}
