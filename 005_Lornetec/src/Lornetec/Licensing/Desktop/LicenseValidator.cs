using System;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Lornetec.ExceptionHandling;
using Lornetec.Settings;
using Lornetec.Utilities.NetStandard;

using log4net;

namespace Lornetec.Licensing.Desktop
{
    /// <summary>
    /// Default license validator. Retrieves the 
    /// validation results from the <see cref="ActivationApiClient"/>, 
    /// regularly checks license status, 
    /// persists activation, etc.
    /// Ultimate purpose of all of this is to settle on the <see cref="Activated"/>!
    /// 
    /// Activation is performed in <see cref="Activate"/>.
    /// All other methods either access the current activation status (<see cref="LicenseRemaining"/>, <see cref="Activated"/>, <see cref="ValidatedName"/>, <see cref="IsTrial"/>, <see cref="ExpiresOnUtc"/>), 
    /// or upon service startup initialize this one (<see cref="OnStartup"/>),
    /// or upon a timer event revalidate against the activation service (<see cref="SetActivation()"/>).
    /// </summary>
    public class LicenseValidator
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(LicenseValidator));

        // License check period marking an air-gapped (offline) license.
        private const int AirGappedLicenseCheckPeriod = -1;

        private readonly ActivationApiClient _apiClient;
        private readonly IActivationService _activationService;
        private readonly ILicenseFileManager _licenseFileManager;
        private readonly IDesktopSettingsWrapper _desktopSettings;
        private readonly LicenseValidatorConfig _config;

        // Action locking mutex
        private readonly SemaphoreSlim _apiActionLock = new SemaphoreSlim(1, 1);

        // Prevents multiple concurrent background refresh passes.
        private int _reactivationInProgress;

        private Activation? _activation;

        public event EventHandler<ActivationDetailsEventArgs>? ActivateChanged;

        /// <summary>
        /// Initializes a new instance of the <see cref="LicenseValidator"/> class.
        /// </summary>
        /// <param name="activationApiClient">
        ///     Api client.
        /// </param>
        /// <param name="activationService">
        ///     Activation service.
        /// </param>
        /// <param name="licenseFileManager">
        ///     File manager.
        /// </param>
        /// <param name="desktopSettingsWrapper">
        ///     Settings manager.
        /// </param>
        /// <param name="config">
        ///     Consumer-driven policy information.
        /// </param>
        public LicenseValidator(ActivationApiClient activationApiClient,
                                IActivationService activationService,
                                ILicenseFileManager licenseFileManager,
                                IDesktopSettingsWrapper desktopSettingsWrapper,
                                LicenseValidatorConfig config)
        {
            _apiClient = activationApiClient;
            _activationService = activationService;
            _licenseFileManager = licenseFileManager;
            _desktopSettings = desktopSettingsWrapper;
            // Only config is checked for null. The other dependencies are stored as given.
            _config = config ?? throw new ArgumentNullException(nameof(config));
        }

        #region Public properties...
#pragma warning disable S3604 // disable sonar lint on properties as yet again it doesn't grasp properties can have side effects.
        /// <summary>
        /// Number of days remaining until the license expires.
        /// null, 0-negative indicate license is expired or irrelevant.
        /// A value greater than 0 indicates the number of days remaining.
        /// </summary>
        public int? LicenseRemaining { get; private set; }
        /// <summary>
        /// <b>Current version:</b> Whether the current license is a trial license.
        /// </summary>
        public bool IsTrial { get; private set; }

        public string? ValidatedName { get; private set; }

        public bool Activated { get; private set; }
        public string? ProductKey { get; private set; }
        public string? ProductName => _activation?.ProductName;
        public string? LicenseType => _activation?.LicenseType;
        public DateTime? ExpiresOnUtc => _activation?.ExpiresOn.ToUniversalTime();
#pragma warning restore S3604
        #endregion

        /// <summary>
        /// Validates and activates the current license key. 
        /// Used to do a new activation (as opposed to refreshing an existing activation).
        /// </summary>
        /// <param name="licenseKey">Product key.</param>
        /// <param name="isSilent">
        /// Passed on with the <see cref="ActivateChanged"/> event raised after a successful activation.
        /// </param>
        /// <param name="policyType">Activation policy recorded in the settings after a successful activation.</param>
        public async Task<ActivationResponse> Activate(string licenseKey, bool isSilent = false, PolicyType policyType = PolicyType.Manual)
        {
            // If we already have an open action with the Activation API, wait for it.
            await _apiActionLock.WaitAsync().ConfigureAwait(false);
            try
            {
                // Ok, carry on as usual.
                return await ActivateCore(licenseKey, isSilent: isSilent, policyType: policyType).ConfigureAwait(false);
            }
            finally
            {
                _apiActionLock.Release();
            }
        }

        private async Task<ActivationResponse> ActivateCore(string licenseKey, bool isSilent, PolicyType policyType, bool recordPolicyUsed = true)
        {
            Log.Info("Activating ...");
            var response = await _apiClient.ActivateProductKey(licenseKey).ConfigureAwait(false);
            if (response?.ErrorType != null)
            {
                Activated = false;
                return response;
            }

            if (response.IsSuccess)
            {
                // product id mismatch
                if (!_config.IsValidProduct(response.Activation.ProductName))
                {
                    Log.Error("License information does not match current product");
                    Activated = false;
                    // Let's fake an activation error response...
                    var invalidActivation = new ActivationErrorResponse
                    {
                        Id = "product_mismatch",
                        Message = "License information does not match current product"
                    };
                    // The failed response still carries the returned activation for the caller.
                    // Nothing is persisted and no event is raised.
                    return new ActivationResponse(response.Activation, invalidActivation);
                }

                if (!_activationService.ValidateActivation(response.Activation))
                {
                    Log.Error($"Got error in {nameof(Activate)}: Not current");
                    Activated = false;
                    // Let's fake an activation error response...
                    var invalidActivation = new ActivationErrorResponse { Id = "expired" };
                    return new ActivationResponse(response.Activation, invalidActivation);
                }

                if (recordPolicyUsed)
                {
                    // The policy is recorded only after the product and validity checks have
                    // passed.
                    _desktopSettings.ActivationPolicyUsed(policyType);
                }

                // check for trial licence
                if (response.Activation.LicenseIsTrial)
                {
                    SetTrialSettingForProductId(
                        response.Activation.ProductName,
                        response.Activation.ExpiresOn.ToUniversalTime().ToString(CultureInfo.InvariantCulture));
                }
            }

            _activation = response.Activation;
            // The activation is persisted before the public state is set and listeners are
            // notified. Anything reading the file from an event handler therefore sees the new
            // activation.
            _licenseFileManager.CreatePersistentInstance(_activation);
            Log.Info("Persisted activation in Activate.");

            SetValidationState(_activation, active: true);

            ActivationChangedTrigger(isSilent);

            return response;
        }

        public void Deactivate()
        {
            // This is a synchronous wait, so calling this on a thread that must not block will
            // stall until any running check or activation finishes.
            _apiActionLock.Wait();

            try
            {
                var activation = _licenseFileManager.GetPersistent();

                if (activation == null)
                {
                    return;
                }

                try
                {
                    // The service is told first. If it throws, the file and the in-memory state
                    // stay as they were, and only a warning is logged.
                    _apiClient.Deactivate(activation);

                    _licenseFileManager.RemovePersistent();
                    Log.Info("Destroyed activation in Deactivate.");

                    _activation = null;
                    ValidatedName = null;
                    LicenseRemaining = null;
                    Activated = false;
                    // The key is set to empty rather than null, matching CleanupActivationState.
                    ProductKey = string.Empty;
                    ActivationChangedTrigger();
                }
                catch (Exception ex)
                {
                    Log.Warn($"{nameof(Deactivate)} called, but no persisted Activation?", ex);
                }
            }
            finally
            {
                _apiActionLock.Release();
            }
        }

        public void ActivationChangedTrigger(bool isSilent = false)
        {
            Log.Debug($"Trigger activation changed event with {nameof(isSilent)} = {isSilent}");
            // Handlers run synchronously on the calling thread, usually while _apiActionLock is
            // held, so they must not call Activate, Deactivate or SetActivation.
            ActivateChanged?.Invoke(
                this,
                new ActivationDetailsEventArgs(Activated, ProductKey ?? string.Empty, isSilent));
        }

        /// <summary>
        /// Do the initial activation on service startup.
        /// </summary>
        public void OnStartup()
        {
            try
            {
                // This blocks the startup thread until the cached state is applied. Exceptions are
                // passed to the shared handler instead of failing startup.
                SetActivation(LicenseCheckTrigger.Startup).GetAwaiter().GetResult();
            }
            catch (Exception e)
            {
                ExceptionsPubSub.Instance.RequestHandling(e);
            }
        }

        /// <summary>
        /// Performs the license check (refreshes/revalidates the activation).
        /// Determines the current state based on the persisted license and its validity.
        /// Used for periodic check of activation status (as opposed to <see cref="Activate"/>).
        /// </summary>
        public Task<LicenseCheckOutcome> SetActivation()
            => SetActivation(LicenseCheckTrigger.DailyTimer);

        public async Task<LicenseCheckOutcome> SetActivation(LicenseCheckTrigger trigger)
        {
            // Prevent multiple concurrent actions.
            await _apiActionLock.WaitAsync().ConfigureAwait(false);
            try
            {
                return await SetActivationCore(trigger).ConfigureAwait(false);
            }
            finally
            {
                _apiActionLock.Release();
            }
        }

        /// <summary>
        /// Manual activation check requested by an end-user action.
        /// Returns true when the check left the license activated.
        /// </summary>
        public async Task<bool> RefreshAsync()
        {
            await SetActivation(LicenseCheckTrigger.ManualRefresh).ConfigureAwait(false);
            return Activated;
        }

        private async Task<LicenseCheckOutcome> SetActivationCore(LicenseCheckTrigger trigger)
        {
            var cached = _licenseFileManager.GetPersistent();
            if (cached is null)
            {
                Log.Debug("Persistent license not found.");
                CleanupActivationState();
                return LicenseCheckOutcome.NoCachedLicense;
            }

            if (!_config.IsValidProduct(cached.ProductName))
            {
                Log.Error("Persistent license does not match current product");
                CleanupActivationState();
                return LicenseCheckOutcome.NoCachedLicense;
            }

            var now = DateTimeProvider.UtcNow;
            // Validity is computed once, before branching, so the startup and the timer/manual
            // paths judge the same cached activation.
            var activationValid = _activationService.ValidateActivation(cached);
            // Startup never awaits the activation service. It applies the cached state at once,
            // and any network check runs in the background after the lock is released.
            if (trigger == LicenseCheckTrigger.Startup)
            {
                return SetStartupActivation(cached, now, activationValid);
            }

            if (activationValid)
            {
                ApplyValidActivation(cached);
                if (!ShouldRevalidate(cached, now, trigger))
                {
                    return LicenseCheckOutcome.Licensed;
                }

                await RevalidateCachedActivation(cached, trigger).ConfigureAwait(false);
                // The revalidation may clear Activated, so the outcome is read from the state
                // afterwards rather than from the earlier ApplyValidActivation.
                return Activated ? LicenseCheckOutcome.Licensed : GetUnlicensedOutcome(cached);
            }

            if (_activationService.IsAfterGracePeriod(cached, now))
            {
                Log.Debug("License after the grace period.");
                await ReactivateCachedActivation(cached).ConfigureAwait(false);
                if (Activated)
                {
                    return LicenseCheckOutcome.Licensed;
                }

                CleanupActivationState();
                return GetUnlicensedOutcome(cached);
            }

            // An expired air-gapped license is never checked online and falls through to cleanup
            // with the AirGapped outcome.
            if (_activationService.IsExpired(cached, now) && cached.LicenseCheckPeriod != AirGappedLicenseCheckPeriod)
            {
                var validateLicenseResult = await _apiClient.ValidateCachedActivation(cached).ConfigureAwait(false);
                if (validateLicenseResult != ValidateLicenseResult.Current)
                {
                    Log.Debug($"Expired license validation returned {validateLicenseResult}.");
                    CleanupActivationState();
                    // Any result other than Valid or Invalid is reported as Unreachable, so the
                    // caller can tell a rejected license from a failed call.
                    return validateLicenseResult == ValidateLicenseResult.Stale
                        ? LicenseCheckOutcome.ExpiredServerCurrent
                        : LicenseCheckOutcome.ExpiredServerUnreachable;
                }

                await ReactivateCachedActivation(cached).ConfigureAwait(false);
                if (Activated)
                {
                    return LicenseCheckOutcome.Licensed;
                }
            }

            CleanupActivationState();
            return GetUnlicensedOutcome(cached);
        }

        /// <summary>
        /// Startup activation does not contact the activation server directly;
        /// when a check is due it is started in the background.
        /// </summary>
        private LicenseCheckOutcome SetStartupActivation(Activation cached, DateTime now, bool activationValid)
        {
            if (activationValid)
            {
                ApplyValidActivation(cached);
            }
            else
            {
                CleanupActivationState();
            }

            if (ShouldRefreshAtStartup(cached, now, activationValid))
            {
                StartBackgroundRefresh();
            }

            if (!activationValid)
            {
                return GetUnlicensedOutcome(cached);
            }

            return LicenseCheckOutcome.Licensed;
        }

        private bool ShouldRefreshAtStartup(Activation cached, DateTime now, bool activationValid)
        {
            if (!activationValid)
            {
                // && binds tighter than ||. A license past its grace period always refreshes,
                // while an expired one refreshes only when it is not air-gapped.
                return _activationService.IsAfterGracePeriod(cached, now)
                    || _activationService.IsExpired(cached, now) && cached.LicenseCheckPeriod != AirGappedLicenseCheckPeriod;
            }

            return ShouldRevalidate(cached, now, LicenseCheckTrigger.DailyTimer);
        }

        /// <summary>
        /// The outcome depends only on whether the cached license is air-gapped, so the UI can show
        /// offline licenses differently from ordinary unlicensed ones.
        /// </summary>
        private static LicenseCheckOutcome GetUnlicensedOutcome(Activation cached) =>
            cached.LicenseCheckPeriod != AirGappedLicenseCheckPeriod
                ? LicenseCheckOutcome.Unlicensed
                : LicenseCheckOutcome.AirGapped;

        /// <summary>
        /// Air-gapped licenses never revalidate; others revalidate on a manual refresh,
        /// when the check period has passed or when the license is near expiry.
        /// </summary>
        private bool ShouldRevalidate(Activation cached, DateTime now, LicenseCheckTrigger trigger) =>
            cached.LicenseCheckPeriod != AirGappedLicenseCheckPeriod
            && (trigger == LicenseCheckTrigger.ManualRefresh
                || ShouldReactivate(cached, now)
                || IsNearExpiry(cached, now));

        private bool ShouldReactivate(Activation cached, DateTime now)
        {
            var due = _activationService.IsPastCheckPeriod(cached, now);
            if (!due)
            {
                return false;
            }

            var lastValidation = _desktopSettings.GetLastLicenseValidation();
            // A missing timestamp, or one later than now (for example after the clock was set
            // back), counts as due rather than suppressing checks indefinitely.
            if (lastValidation is null || lastValidation > now)
            {
                return true;
            }

            // For example, with LicenseCheckPeriod 7 and a last validation on the 1st at 10:00
            // UTC, the check is due from the 8th at 10:00 UTC.
            return now >= lastValidation.Value.AddDays(cached.LicenseCheckPeriod);
        }

        /// <summary>
        /// This is also true once the license has expired, because the difference is then negative.
        /// For example, with a 14-day window, a license expiring in 10 days is revalidated.
        /// </summary>
        private bool IsNearExpiry(Activation cached, DateTime now) =>
            cached.ExpiresOn.ToUniversalTime() - now <= TimeSpan.FromDays(_config.NearExpiryValidateWindowDays);

        /// <summary>
        /// Fire-and-forget background license check, guarded so only
        /// one refresh pass runs at a time.
        /// </summary>
        private void StartBackgroundRefresh()
        {
            // Only the caller that switches the flag from 0 to 1 starts a pass. Any other caller
            // returns at once, so at most one background refresh is queued or running.
            if (Interlocked.CompareExchange(ref _reactivationInProgress, 1, 0) != 0)
            {
                return;
            }

            // The new task waits on _apiActionLock inside SetActivation. When this is reached from
            // OnStartup, it runs only after the startup check releases the lock.
            _ = Task.Run(() => RefreshInBackground());
        }

        /// <summary>
        /// Runs outside any caller, so every exception is logged here and never escapes. The flag
        /// is reset in the finally block, so a failed pass does not block later background
        /// refreshes.
        /// </summary>
        private async Task RefreshInBackground()
        {
            try
            {
                try
                {
                    // The daily-timer trigger is used, so a background pass revalidates only when
                    // the check period or near-expiry rule requires it.
                    await SetActivation(LicenseCheckTrigger.DailyTimer).ConfigureAwait(false);
                }
                catch (Exception e)
                {
                    Log.Error("Background license refresh failed.", e);
                }
            }
            finally
            {
                Interlocked.Exchange(ref _reactivationInProgress, 0);
            }
        }

        /// <summary>
        /// Validates the cached activation with the activation service, records the
        /// validation time when the service answered and reactivates when it is valid.
        /// </summary>
        private async Task RevalidateCachedActivation(Activation cached, LicenseCheckTrigger trigger)
        {
            var validateLicenseResult = await _apiClient.ValidateCachedActivation(cached).ConfigureAwait(false);
            Log.Debug($"Cached activation validation for {trigger} returned {validateLicenseResult}.");

            // The time is recorded whenever the service answered, Valid or Invalid. Only
            // Unreachable leaves the old time, so the next check is still due and tries again.
            if (validateLicenseResult != ValidateLicenseResult.Unreachable)
            {
                _desktopSettings.SetLastLicenseValidation(DateTimeProvider.UtcNow);
            }

            if (validateLicenseResult == ValidateLicenseResult.Current)
            {
                await ReactivateCachedActivation(cached).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Calls the API activation service in an attempt to refresh the cached
        /// activation by the product key; on failure the cached activation is
        /// kept as long as it is still valid.
        /// </summary>
        /// <param name="cached">
        /// The <see cref="Activation"/> model containing
        /// details about the license.
        /// </param>
        private async Task ReactivateCachedActivation(Activation cached)
        {
            Log.Debug("Reactivation triggered...");
            try
            {
                // ActivateCore is called rather than Activate because the caller already holds
                // _apiActionLock. SemaphoreSlim is not reentrant, so calling Activate would wait
                // forever. recordPolicyUsed is false so a refresh keeps the policy recorded by the
                // user's own activation.
                var reactivation = await ActivateCore(cached.ProductKey, true, PolicyType.Manual, recordPolicyUsed: false).ConfigureAwait(false);
                if (reactivation is null || !reactivation.IsSuccess)
                {
                    // Failed to (re)activate, for any reason, so fall back to the cached activation.
                    Log.Warn($"Reactivation failed due to {reactivation?.FriendlyErrorMessage}");
                    RestoreCachedActivation(cached);
                }
            }
            catch (Exception ex)
            {
                Log.Error("Reactivation failed.", ex);
                RestoreCachedActivation(cached);
                // The state is restored before the exception is published, so handlers see the
                // fallback state.
                ExceptionsPubSub.Instance.RequestHandling(ex);
            }
        }

        private void RestoreCachedActivation(Activation cached)
        {
            // Falling back is done only while the cached activation is still valid. Otherwise the
            // state left by the failed attempt is kept.
            if (!_activationService.ValidateActivation(cached))
            {
                return;
            }

            SetValidationState(cached, active: true);
        }

        /// <summary>
        /// Wires up activation from a valid cached activation and records the trial expiry if any.
        /// </summary>
        private void ApplyValidActivation(Activation cached)
        {
            if (cached.LicenseIsTrial)
            {
                SetTrialSettingForProductId(
                    cached.ProductName,
                    cached.ExpiresOn.ToUniversalTime().ToString(CultureInfo.InvariantCulture));
            }

            SetValidationState(cached, active: true);
            // Applying cached state is reported silently, while cleanup in CleanupActivationState
            // raises a non-silent event.
            ActivationChangedTrigger(isSilent: true);
        }

        private void CleanupActivationState()
        {
            Log.Debug("Cleanup activation state.");
            Activated = false;
            ProductKey = String.Empty;
            ActivationChangedTrigger(isSilent: false);
        }

        /// <summary>
        /// Sets the public activation state from the given activation.
        /// </summary>
        private void SetValidationState(Activation activation, bool active)
        {
            Activated = active;
            ValidatedName = activation.CustomerName;
            IsTrial = activation.LicenseIsTrial;
            _activation = activation;
            // Blank keys are normalised to empty so ActivationDetailsEventArgs never receives
            // whitespace.
            ProductKey = string.IsNullOrWhiteSpace(activation.ProductKey)
                ? String.Empty 
                : activation.ProductKey;
            // Use Ceiling because we are calculating
            // in days and want to count a partial day as a whole day.
            LicenseRemaining = (int)Math.Ceiling((activation.ExpiresOn.ToUniversalTime() - DateTimeProvider.UtcNow).TotalDays);
        }

        private void SetTrialSettingForProductId(string product, string trialExpiryEncoded)
        {
            // Only the first trial expiry recorded for a product is kept. Later activations or
            // refreshes never overwrite it.
            if (!string.IsNullOrEmpty(_desktopSettings.GetTrialSettingForProductId(product)))
            {
                return;
            }

            // The expiry is stored with its characters reversed, so a reader must reverse it back
            // before parsing the invariant-culture date.
            var obfuscatedString = new string(trialExpiryEncoded.Reverse().ToArray());
            _desktopSettings.SetTrialSettingForProductId(product, obfuscatedString);
        }
    }
}
