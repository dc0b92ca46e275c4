/*
 * Keeps the in-process license state in step with a persisted activation and with the activation
 * server. Activate sends a key to ActivationApiClient, checks the returned product name and
 * validity, persists the activation through ILicenseFileManager and refreshes the cached
 * properties. SetActivation runs similar checks against the persisted copy at startup and on a
 * daily timer, clearing state or reactivating once the grace period has passed. Deactivate
 * notifies the server, removes the persisted copy and resets the cache. ActivateChanged listeners
 * read Activated and ProductKey when the event is raised, so both must be updated before
 * ActivationChangedTrigger is called.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Lornetec.Utilities.NetStandard;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Licensing;
using log4net;

namespace Lornetec.CompareTool.Licensing
{

    /// <summary>
    /// Passed to IDesktopSettingsWrapper.ActivationPolicyUsed after a successful activation;
    /// Activate defaults to Manual.
    /// </summary>
    public enum PolicyType
    {
        None,
        Manual,
        CurrentUser,
        LocalMachine
    }

    public class LicenseValidator
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof (LicenseValidator));

        private readonly IPeriodicSignalSource _intervalsEmitter;
        private readonly ActivationApiClient _activationApiClient;
        private readonly IActivationService _activationService;
        private readonly ILicenseFileManager _licenseFileManager;
        private readonly IDesktopSettingsWrapper _desktopSettingsWrapper;

        /// <summary>
        /// Three separate locks: one guards writes to Activated, one guards the ProductKey
        /// comparison, and one serialises event raising in Activate and Deactivate.
        /// </summary>
        private readonly object _isActivatedLock = new object();
        private readonly object _productKeyLock = new object();
        private readonly object _notifyActivationChangedLock = new object();

        private bool _activated;
        private string _productKey = string.Empty;
        private Activation _activation;

        public event EventHandler<ActivationDetailsEventArgs> ActivateChanged;
        
        public LicenseValidator(
            IPeriodicSignalSource intervalsEmitter,
            ActivationApiClient activationApiClient,
            IActivationService activationService,
            ILicenseFileManager licenseFileManager,
            IDesktopSettingsWrapper desktopSettingsWrapper)
        {

            _intervalsEmitter = intervalsEmitter;
            _activationApiClient = activationApiClient;
            _activationService = activationService;
            _licenseFileManager = licenseFileManager;
            _desktopSettingsWrapper = desktopSettingsWrapper;

            // The first signal comes one minute past the next local midnight and then every 24
            // hours; for example, a validator built at 15:00 first checks at 00:01 the next day.
            _intervalsEmitter
                .Signals(
                    // NOTE Triggering activation validation every day.
                    new DateTimeOffset(DateTime.Today.AddDays(1).AddMinutes(1)),
                    TimeSpan.FromHours(24))
                .Subscribe(triggerActivationCheck);
        }

        private void triggerActivationCheck(System.Reactive.Unit _)
        {
            Log.Debug("Triggering background license validation...");
            // Blocks the timer callback until the whole SetActivation pass, including any
            // reactivation call, has finished.
            SetActivation().GetAwaiter().GetResult();
        }

        public int? LicenseRemaining { get; private set; }

        public bool IsTrial { get; private set; }

        public string ValidatedName { get; private set; }

        public bool Activated
        {
            get => _activated;
            // Setting an equal value is a no-op, and no event is raised here; callers raise
            // ActivateChanged themselves.
            private set
            {
                lock (_isActivatedLock)
                {
                    if (_activated == value)
                    {
                        return;
                    }

                    _activated = value;
                }
            }
        }

        public string ProductKey
        {
            get => _productKey;
            private set
            {
                lock (_productKeyLock)
                {
                    if (_productKey == value)
                    {
                        return;
                    }
                }

                _productKey = value;
            }
        }

        /// <summary>
        /// Both properties return null until an activation has been cached by Activate or
        /// updateState, and again after Deactivate.
        /// </summary>
        public string ProductName => _activation?.ProductName;

        public string LicenseType => _activation?.LicenseType;

        // This allows sharing license between variants
        private static bool IsProductNameAllowed(string productName)
        {
            // Null or empty names are rejected; otherwise the name must match one of the two
            // product ids through EqualIgnoringCase, so a license for either variant is accepted.
            if (string.IsNullOrEmpty(productName))
            {
                return false;
            }
            string productKey = productName;
            if (!productKey.EqualIgnoringCase("lornetec-compare"))
            {
                return productKey.EqualIgnoringCase("lornetec-legal");
            }

            return true;
        }

        public async Task<ActivationResponse> Activate(string licenseKey
            , bool isSilent = false, PolicyType policyType = PolicyType.Manual)
        {
            Log.Info("Activating ...");
            ActivationResponse activationResponse = await _activationApiClient.ActivateProductKey(licenseKey);

            // A response carrying ErrorType is returned unchanged and only clears Activated,
            // without persisting anything or raising an event.
            if (activationResponse?.ErrorType != null)
            {
                Activated = false;
                return activationResponse;
            }

            ActivationResponse activationResponse2;

            // A successful response must pass both the product-name check and ActivationService
            // validation. Each failure returns a new error response with its own Id and leaves
            // persisted data untouched.
            if (activationResponse.IsSuccess)
            {
                if (!IsProductNameAllowed(activationResponse.Activation.ProductName))
                {
                    Log.Error("License information does not match current product");
                    Activated = false;
                    ActivationResponse errorResponse = new ActivationResponse(activationResponse.Activation, new ActivationErrorResponse { Id = "product_mismatch", Message = "License information does not match current product" });

                    return errorResponse; // early exit
                }
            
                if (!_activationService.ValidateActivation(activationResponse.Activation))
                {
                    Log.Error("Got error in Activate: Not current");
                    Activated = false;
                    ActivationResponse errorResponse = new ActivationResponse(activationResponse.Activation, new ActivationErrorResponse { Id = "expired" });

                    return errorResponse; // early exit
                }

                // The policy is only recorded once all checks have passed.
                _desktopSettingsWrapper.ActivationPolicyUsed(policyType);
            }
            
            // The activation is persisted before the in-memory state is updated, so SetActivation
            // can later rebuild the same state from the file.
            _activation = activationResponse.Activation;
            _licenseFileManager.CreatePersistentInstance(_activation);
            Log.Info("Persisted activation in Activate.");

            var activation = _activation;
            updateState(activation, true);
            lock (_notifyActivationChangedLock)
            {
                ActivationChangedTrigger(isSilent);
            }
            activationResponse2 = activationResponse;

            return activationResponse2; // late exit
        }

        /// <summary>
        /// Does nothing when no activation is persisted, so the server is only contacted when there
        /// is something to release.
        /// </summary>
        public void Deactivate()
        {
            Activation activation = _licenseFileManager.GetPersistent();
            if (activation == null)
            {
                return;
            }

            // The server call comes first. If it or the file removal throws, the exception is
            // logged and swallowed, and the cached state and the event stay as they were.
            try
            {
                _activationApiClient.Deactivate(activation);
                _licenseFileManager.RemovePersistent();
                Log.Info("Destroyed activation in Deactivate.");

                _activation = null;
                ValidatedName = null;
                LicenseRemaining = null;

                Activated = false;
                ProductKey = string.Empty;

                lock (_notifyActivationChangedLock)
                {
                    ActivationChangedTrigger();
                }
            }
            catch (Exception ex)
            {
                Log.Warn("Deactivate called, but no persisted Activation?", ex);
            }
        }

        /// <summary>
        /// The event payload is a snapshot of Activated and ProductKey taken at this moment.
        /// </summary>
        public void ActivationChangedTrigger(bool isSilent = false)
        {
            Log.Debug($"Trigger activation changed event with isSilent = {isSilent}");
            ActivateChanged?.Invoke(this, new ActivationDetailsEventArgs(Activated, ProductKey, isSilent));
        }

        /// <summary>
        /// Outcomes: no persisted copy or a foreign product name clears the state; a valid
        /// activation refreshes the state and raises a silent event; an invalid one still inside
        /// the grace period clears the state; past the grace period it tries to reactivate.
        /// </summary>
        public async Task SetActivation()
        {
            Activation persistent = _licenseFileManager.GetPersistent();
            if (persistent == null)
            {
                Log.Debug("Persistent license not found.");
                cleanupState();
                return; // early exit
            }

            if (!IsProductNameAllowed(persistent.ProductName))
            {
                Log.Error("Persistent license does not match current product");
                cleanupState();
                return;
            }

            if (_activationService.ValidateActivation(persistent))
            {
                // Trial expiry is stored as a UTC, invariant-culture string, and only the first
                // value written for a product is kept.
                if (persistent.LicenseIsTrial)
                {
                    storeTrialSetting(persistent.ProductName,
                        persistent.ExpiresOn.ToUniversalTime().ToString(CultureInfo.InvariantCulture));
                }

                updateState(persistent, true);
                ActivationChangedTrigger(isSilent: true);
                return;
            }

            if (!_activationService.IsAfterGracePeriod(persistent, DateTimeProvider.UtcNow))
            {
                cleanupState();
                return;
            }

            Log.Debug("License after the grace period.");
            // Reactivation uses the in-memory ProductKey left by an earlier updateState, not a key
            // read from the persisted copy.
            await TriggerReactivation().ConfigureAwait(false);
        }

        private void storeTrialSetting(string productId, string expiresOn)
        {
            if (!string.IsNullOrEmpty(_desktopSettingsWrapper.GetTrialSettingForProductId(productId)))
            {
                return;
            }

            // The value is stored with its characters in reverse order.
            string storedValue = string.Concat(Enumerable.Reverse(expiresOn));
            _desktopSettingsWrapper.SetTrialSettingForProductId(productId, storedValue);
        }

        private void cleanupState()
        {
            Log.Debug("Cleanup activation state.");

            // Resets only Activated and ProductKey. ValidatedName, IsTrial, LicenseRemaining and
            // the cached activation keep their previous values.
            Activated = false;
            ProductKey = string.Empty;

            ActivationChangedTrigger();
        }

        private void updateState(Activation activation, bool isActivated)
        {
            Activated = isActivated;
            ValidatedName = activation.CustomerName;
            IsTrial = activation.LicenseIsTrial;
            _activation = activation;

            // Blank or whitespace-only keys are normalised to an empty string.
            ProductKey = string.IsNullOrWhiteSpace(activation.ProductKey) ? string.Empty : activation.ProductKey;
            var nowUtc = DateTime.UtcNow;
            var expiry = activation.ExpiresOn;
            // LicenseRemaining is the size of the gap between now and expiry in whole days,
            // truncated toward zero. For example, an expiry 30.7 days away gives 30.
            TimeSpan timeRemaining = nowUtc - expiry.ToUniversalTime();
            var remaining = timeRemaining.Duration();
            LicenseRemaining = (int)remaining.TotalDays;
        }

        /// <summary>
        /// Runs the first validation synchronously. Any exception is handed to ExceptionsPubSub
        /// instead of propagating to the caller.
        /// </summary>
        public void OnStartup()
        {
            try
            {
                SetActivation().GetAwaiter().GetResult();
            }
            catch (Exception exception)
            {
                Lornetec.ExceptionHandling.ExceptionsPubSub.Instance.RequestHandling(exception);
            }
        }

        private async Task TriggerReactivation()
        {
            try
            {
                Log.Debug("Reactivation triggered...");
                // Goes through the full Activate path silently, so a successful reactivation
                // persists the new activation and raises a silent event. A failure is only logged
                // here.
                ActivationResponse response = await Activate(ProductKey, isSilent: true).ConfigureAwait(false);
                if (!response.IsSuccess)
                {
                    Log.Warn($"Reactivation failed due to {response.FriendlyErrorMessage}");
                }
            }
            catch (Exception exception)
            {
                Log.Error($"Reactivation failed.", exception);
                ExceptionHandling.ExceptionsPubSub.Instance.RequestHandling(exception);
            }
        }
    }
}
