/*
 * Keeps the application's licence state (activated flag, product key, customer name, trial flag,
 * days remaining) in step with a stored activation file, an online activation API and a legacy
 * licence store. Activate and Deactivate change the stored activation and the in-memory state, and
 * SetActivation re-reads the file, checks it and either applies it, retries activation after the
 * grace period or clears the state. SetActivation runs at startup through OnStartup and again once
 * a day from a timer set up in the constructor. After each state change, subscribers learn of it
 * through the ActivateChanged event raised by ActivationChangedTrigger.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Lornetec.ExceptionHandling;
using Lornetec.Licensing.v2;
using Lornetec.Settings;
using Lornetec.Utilities.NetStandard;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using log4net;
using System.Diagnostics;
using System.Reflection;
using System.Reactive;

namespace Lornetec.Licensing
{
    public class Validator
    {
        private readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private readonly SettingsNamespace _settingsNamespace =
            new SettingsNamespace(Constants.LornetecPublicApiServicesSettingsNamespace);

        private readonly object _activatedLock = new object();

        private readonly object _productKeyLock = new object();

        /// <summary>
        /// Held while raising ActivateChanged from Activate and Deactivate, so those two paths
        /// never invoke the handlers at the same moment.
        /// </summary>
        private readonly object _activatedTriggerLocked = new object();

        private readonly IIntervalsEmitter _intervalsEmitter;
        private readonly ActivationApiClient _activationApiClient;
        private readonly IActivationService _activationService;
        private readonly ILicenseFileManager _licenseFileManager;
        private readonly LegacyActivationStore _legacyActivationStore;

        private bool _activated;
        private string _productKey;
        public event EventHandler<ActivationDetailsArgs> ActivateChanged;

        public Validator(
            IIntervalsEmitter intervalsEmitter,
            ActivationApiClient activationApiClient,
            IActivationService activationService,
            ILicenseFileManager licenseFileManager,
            LegacyActivationStore legacyActivationStore)
        {
            _intervalsEmitter = intervalsEmitter;
            _activationApiClient = activationApiClient;
            _activationService = activationService;
            _licenseFileManager = licenseFileManager;
            _legacyActivationStore = legacyActivationStore;

            // First signal is at one minute past midnight of the next local day, then every 24
            // hours; built at 15:00, the first check runs at 00:01 the next day.
            _intervalsEmitter.Signals(new DateTimeOffset(DateTime.Today.AddDays(1).AddMinutes(1)), TimeSpan.FromHours(24)).Subscribe(UpdateActivation);
        }

        /// <summary>
        /// Runs on the timer's callback and blocks it until SetActivation has finished, including
        /// any online renewal it starts.
        /// </summary>
        private void UpdateActivation(Unit _) {
            _log.Debug("24-hours elapsed. Checking for renewal.");
            SetActivation().GetAwaiter().GetResult();
        }

        /// <summary>
        /// Whole days between now and expiry, with the sign dropped, so an expired licence also
        /// gives a positive value; null once deactivated.
        /// </summary>
        public int? LicenseRemaining { get; private set; }

        public bool IsTrial { get; private set;}

        public string ValidatedName { get; private set; }

        public bool IsLegacy { get; private set; }

        /// <summary>
        /// The setter only updates the flag under its lock and raises no event; callers raise
        /// ActivateChanged themselves through ActivationChangedTrigger.
        /// </summary>
        public bool Activated
        {
            get => _activated;
            private set {
                lock (_activatedLock) {
                    if (_activated == value) {
                        return;
                    }

                    _activated = value;
                }
            }
        }

        /// <summary>
        /// Set to an empty string rather than null whenever the licence is cleared or converted
        /// from a legacy file.
        /// </summary>
        public string ProductKey
        {
            private set {
                lock (_productKeyLock) {
                    if (_productKey == value) {
                        return;
                    }
                }

                _productKey = value;
            }
            get => _productKey;
        }

        /// <summary>
        /// A response carrying an ErrorType returns at once without touching the licence file;
        /// otherwise the activation is persisted, applied to the in-memory state and announced. The
        /// isSilent flag is passed on to event handlers, and renewal passes true.
        /// </summary>
        public async Task<ActivationResponse> Activate(string licenseKey, bool isSilent = false) {
            _log.InfoFormat("Activation in process...");

            var productInfo = ProductInfoProvider.ProductInfo;
            var activationResponse = await _activationApiClient.ActivateProductKey(licenseKey);
            if (activationResponse.ErrorType != null) {
                Activated = false;
                return activationResponse;
            }

            // A successful server answer is still checked locally; if that check fails, the
            // response is replaced by one carrying the fixed error id below, and nothing is
            // written to disk.
            if (activationResponse.IsSuccess 
                && !_activationService.ValidateActivation(activationResponse.Activation)) {
                _log.ErrorFormat("New activation indicates invalid license.");
                Activated = false;
                var errResponse = new ActivationErrorResponse {
                    Id = "lic-v2-0-0-activate-invalid-new-response"
                };
                return new ActivationResponse(activationResponse.Activation, errResponse);
            }

            // Written to the licence file first, so a later SetActivation reads the same
            // activation that is being applied here.
            _licenseFileManager.CreatePersistentInstance(activationResponse.Activation);
            _log.Info("Activation stored in license file.");

            SetLegacyVariablesViaActivation(activationResponse.Activation, true);

            lock (_activatedTriggerLocked) {
                ActivationChangedTrigger(isSilent);
            }

            return activationResponse;
        }

        /// <summary>
        /// With a licence file, the server is told first and local state is cleared only after
        /// that; if the call or the file removal throws, the warning is logged and all state stays
        /// as it was.
        /// </summary>
        public void Deactivate()
        {
            Activation persistentActivation = _licenseFileManager.GetPersistent();
            if (persistentActivation != null) {
                try {
                    _activationApiClient.Deactivate(persistentActivation);

                    _licenseFileManager.RemovePersistent();
                    _log.InfoFormat($"License file deleted.");
                    Console.WriteLine($"License file deleted.");

                    ValidatedName = null;
                    LicenseRemaining = null;
                    Activated = false;
                    ProductKey = string.Empty;
                    LicenseInfoProvider.RevertToDefaultLogic();

                    lock (_activatedTriggerLocked) {
                        ActivationChangedTrigger();
                    }
                } catch (Exception ex) {
                    _log.Warn("License file deletion failed.", ex);
                }
            } else if (persistentActivation == null && IsLegacy) {
                _legacyActivationStore.DestroyPersisted();
                ValidatedName = null;
                LicenseRemaining = null;
                Activated = false;
                ProductKey = string.Empty;
                IsLegacy = false;
            }
        }

        /// <summary>
        /// Handlers get a snapshot of Activated and ProductKey taken at the time of the call, plus
        /// the isSilent flag.
        /// </summary>
        public void ActivationChangedTrigger(bool isSilent = false) {
            _log.Debug($"Activation changed (isOnd: {isSilent}). Invoking event handler...");
            ActivateChanged?.Invoke(this, new ActivationDetailsArgs(Activated, ProductKey, isSilent));
        }

        /// <summary>
        /// A missing file, or an invalid activation still inside its grace period, clears the
        /// state; an invalid activation past its grace period triggers an online re-activation with
        /// the current ProductKey.
        /// </summary>
        public async Task SetActivation() {
            var persistentActivation = _licenseFileManager.GetPersistent();
            if (persistentActivation == null) {
                _log.Debug("No activation found in account file.");
                DeactivateLicense();
                return;
            }

            if (_activationService.ValidateActivation(persistentActivation)) {
                if (persistentActivation.LicenseIsTrial) {
                    // A trial also records its UTC expiry in a setting keyed by product name, but
                    // only the first time, as SetDeftradeTrialNameEnd leaves a non-empty value
                    // alone.
                    SetDeftradeTrialNameEnd(persistentActivation.ProductName, persistentActivation.ExpiresOn.ToUniversalTime().ToString());
                }

                SetLegacyVariablesViaActivation(persistentActivation, true);

                ActivationChangedTrigger(true);
            } else {
                if (_activationService.IsAfterGracePeriod(persistentActivation, DateTimeProvider.UtcNow)) {
                    _log.Debug("License and grace period are expired. Trying activation again.");
                    await HandleActivationRenewal();
                } else {
                    DeactivateLicense();
                }
            }
        }

        private StringSetting GetDefTradeTrialDatabase(string productName)
        {
            return _settingsNamespace.LoadString(Constants.DefTradeTrialKeyPrefix + productName, "");
        }

        private void SetDeftradeTrialNameEnd(string productName, string expirationDateTime)
        {
            var setting = GetDefTradeTrialDatabase(productName);
            if (!string.IsNullOrEmpty(setting.Value)) {
                return;
            }
            // The expiry text is stored with its characters in reverse order.
            var name = new string(expirationDateTime.Reverse().ToArray());
            setting.Value = name;
        }

        /// <summary>
        /// Announces the cleared state without the silent flag, unlike the successful path in
        /// SetActivation.
        /// </summary>
        private void DeactivateLicense() {
            _log.Debug("License could not be validated. Deactivating...");
            Activated = false;
            ProductKey = string.Empty;
            ActivationChangedTrigger();
        }

        private void SetLegacyVariablesViaActivation(Activation activation, bool isActive) {
            Activated = isActive;
            ValidatedName = activation.CustomerName;
            IsTrial = activation.LicenseIsTrial;
            ProductKey = string.IsNullOrWhiteSpace(activation.ProductKey) ? string.Empty : activation.ProductKey; // We always want an empty string, not a null (for backwards compatibility).

            // Don't allow negative values in our legacy settings (as we used TimeSpans previously)
            var remainingSpan = DateTime.UtcNow - activation.ExpiresOn.ToUniversalTime();
            // Duration drops the sign: expiry 10.5 days ahead gives -10.5 days, then 10.5, then 10
            // after the int cast truncates it; expiry 2 days ago gives 2.
            remainingSpan = remainingSpan.Duration();
            LicenseRemaining = (int)remainingSpan.TotalDays;

            // Points LicenseInfoProvider at this activation's id, with false marking it as a
            // non-legacy licence.
            LicenseInfoProvider.Setup(() => new LicenseInfoProvider.LicenseInfo(activation.LicenseActivationId, false));
        }

        /// <summary>
        /// Exceptions are passed to the shared exception handler instead of being thrown to the
        /// caller.
        /// </summary>
        public void OnStartup()
        {
            try {
                SetActivation().GetAwaiter().GetResult();
            }
            catch(Exception exception) {
                ExceptionsPubSub.Instance.RequestHandling(exception);
            }
        }

        /// <summary>
        /// Takes its values directly from an already-read legacy licence and does not contact the
        /// server or write a licence file.
        /// </summary>
        public void ActivateBaseOnLegacyLicenseFile(bool isTrial, int? licenseRemaining, string validatedName, string activationString) {
            _log.Debug($"Handling legacy license conversion...");

            IsLegacy = true;
            Activated = true;
            IsTrial = isTrial;
            LicenseRemaining = licenseRemaining;
            ValidatedName = validatedName;
            ProductKey = string.Empty;

            LicenseInfoProvider.Setup(() => new LicenseInfoProvider.LicenseInfo(activationString, true));
            ActivationChangedTrigger(true); // We're handling retroactive activation, so we don't want trial handling, etc.
        }

        /// <summary>
        /// Failures are only logged, and exceptions also go to the shared handler, so the daily
        /// timer and startup never see an exception from here.
        /// </summary>
        private async Task HandleActivationRenewal()
        {
            _log.Debug("Handling activation renewal...");
            try
            {
                var response = await Activate(ProductKey, true);
                if (!response.IsSuccess)
                {
                    _log.Warn("Activation renewal was not successful: " + response.FriendlyErrorMessage);
                }
            }
            catch (Exception e)
            {
                _log.Error("Activation renewal failed.", e);
                ExceptionsPubSub.Instance.RequestHandling(e);
            }
        }
    }
}
