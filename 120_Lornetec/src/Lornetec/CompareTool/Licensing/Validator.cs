/*
 * Tracks whether the product is activated, using a persisted license file, the activation API and
 * an activation service that judges validity. OnStartup and a daily background signal both run
 * SetActivation. SetActivation reads the persisted activation, checks its product name and
 * validity, and then adopts it, attempts a silent reactivation, or resets state. Activate sends a
 * key to the API; on a matching, valid result it persists the activation before copying it into
 * the public properties. State changes reach listeners through ActivateChanged.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Lornetec.ExceptionHandling;
using Lornetec.Licensing;
using Lornetec.Utilities.NetStandard;
using Lornetec.Utilities.NetStandard.Extensions;
using log4net;

namespace Lornetec.CompareTool.Licensing
{
    public class Validator
    {
        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private readonly ActivationApiClient activationApiClient;
        private readonly IActivationService activationService;
        private readonly IIntervalsEmitter intervalsEmitter;
        private readonly ILicenseFileManager licenseFileManager;
        private readonly IDesktopSettingsWrapper desktopSettingsWrapper;

        /// <summary>
        /// Guards only the equality check in the ProductKey setter.
        /// </summary>
        private readonly object productKeyLock = new object();

        /// <summary>
        /// Guards the compare-and-set in the Activated setter.
        /// </summary>
        private readonly object activationCheckLock = new object();
        private bool activated;

        /// <summary>
        /// Serialises the ActivationChangedTrigger calls made from Activate and Deactivate.
        /// </summary>
        private readonly object analyticsTriggerLock = new object();
        private string productKey;
        private Activation productKeyActivation;

        /// <summary>
        /// Listeners receive the current Activated and ProductKey values plus whether the change
        /// should be shown to the user.
        /// </summary>
        public event EventHandler<ActivationDetailsEventArgs> ActivateChanged;

        public Validator(
            IIntervalsEmitter intervalsEmitter,
            ActivationApiClient activationApiClient,
            IActivationService activationService,
            ILicenseFileManager licenseFileManager,
            IDesktopSettingsWrapper desktopSettingsWrapper)
        {
            this.intervalsEmitter = intervalsEmitter;
            this.activationApiClient = activationApiClient;
            this.activationService = activationService;
            this.licenseFileManager = licenseFileManager;
            this.desktopSettingsWrapper = desktopSettingsWrapper;

            // Local midnight tomorrow plus one minute: a validator built at 15:00 first
            // revalidates at 00:01 the next day, then every 24 hours.
            var startTime = new DateTimeOffset(DateTime.Today.AddDays(1).AddMinutes(1));
            this.intervalsEmitter.Signals(startTime, TimeSpan.FromHours(24)).Subscribe(this.BackgroundValidation);
        }

        /// <summary>
        /// Blocks the emitter's thread until SetActivation completes; unlike OnStartup, no
        /// exception handling wraps this call.
        /// </summary>
        private void BackgroundValidation(System.Reactive.Unit _)
        {
            Logger.Debug("Triggering background license validation...");
            this.SetActivation().GetAwaiter().GetResult();
        }

        /// <summary>
        /// Whole days between now and the activation's expiry, set by AssignActivationToState and
        /// cleared by Deactivate.
        /// </summary>
        public int? LicenseRemaining { get; private set; }

        public bool IsTrial { get; private set; }

        public string ValidatedName { get; private set; }

        /// <summary>
        ///     Is the product activated.
        /// </summary>
        public bool Activated
        {
            get => this.activated;
            // Assigning the same value returns early; no event is raised here, so callers fire
            // ActivationChangedTrigger themselves.
            private set
            {
                lock (this.activationCheckLock)
                {
                    if (this.activated == value)
                    {
                        return;
                    }

                    this.activated = value;
                }
            }
        }

        public string ProductKey
        {
            get => this.productKey;
            private set
            {
                lock (this.productKeyLock)
                {
                    if (this.productKey == value)
                    {
                        return;
                    }
                }

                this.productKey = value;
            }
        }

        public string ProductName => this.productKeyActivation?.ProductName;

        /// <summary>
        /// Accepts exactly two product names, compared case-insensitively; null or empty names
        /// never match.
        /// </summary>
        private static bool IsMatchingProductName(string productName)
        {
            if (string.IsNullOrEmpty(productName))
            {
                return false;
            }

            return productName.EqualIgnoringCase("lornetec-compare")
                || productName.EqualIgnoringCase("lornetec-legal");
        }

        /// <summary>
        ///     Activates this instance.
        /// </summary>
        /// <returns><see cref="ActivationResponse"/> instance</returns>
        public async Task<ActivationResponse> Activate(string licenseKey, bool isSilent = false, PolicyType policyType = PolicyType.Manual)
        {
            // Three outcomes: the API response is returned unchanged on error, a synthesized error
            // response is returned on product mismatch or invalid activation, or the activation is
            // persisted, applied to state and announced.
            Logger.Info("Activating ...");

            var response = await this.activationApiClient.ActivateProductKey(licenseKey);

            // Any response carrying an ErrorType clears Activated and goes back to the caller
            // without touching the persisted license.
            if (response != null && response.ErrorType != null)
            {
                this.Activated = false;
                return response;
            }
            else if (response.IsSuccess)
            {
                // Validate the product name is in the activation.
                if (!IsMatchingProductName(response.Activation.ProductName))
                {
                    Logger.Error("License information does not match current product");
                    this.Activated = false;
                    // The returned response still carries the received activation, but nothing is
                    // persisted or applied to state.
                    var activationError = new ActivationErrorResponse
                    {
                        Id = "product_mismatch",
                        Message = "License information does not match current product"
                    };
                    return new ActivationResponse(response.Activation, activationError);
                }

                // Validate the activation values.
                else if (!this.activationService.ValidateActivation(response.Activation))
                {
                    Logger.Error("Got error in Activate: Not current");
                    this.Activated = false;

                    // Validation failure is reported with the id "expired" and no message.
                    var activationError = new ActivationErrorResponse
                    {
                        Id = "expired"
                    };
                    return new ActivationResponse(response.Activation, activationError);
                }

                // The policy type is recorded only after both the product name and validity checks
                // have passed.
                this.desktopSettingsWrapper.ActivationPolicyUsed(policyType);
            }
            else
            {
                this.Activated = false;
                return response;
            }

            // Persisting comes before updating state, so a later SetActivation finds this
            // activation in the license file.
            this.productKeyActivation = response.Activation;
            this.licenseFileManager.CreatePersistentInstance(this.productKeyActivation);
            Logger.Info("Persisted activation in Activate.");
            this.AssignActivationToState(this.productKeyActivation, true);

            lock (this.analyticsTriggerLock)
            {
                this.ActivationChangedTrigger(isSilent);
            }

            return response;
        }

        public void Deactivate()
        {
            // Only a persisted activation can be deactivated; with none on disk, nothing happens.
            var activation = this.licenseFileManager.GetPersistent();
            if (activation != null)
            {
                try 
                {
                    // The remote deactivation runs first; if it throws, the license file and
                    // in-memory state stay as they were and only a warning is logged.
                    this.activationApiClient.Deactivate(activation);
                    this.licenseFileManager.RemovePersistent();
                    Logger.Info("Destroyed activation in Deactivate.");
                    this.productKeyActivation = null;
                    this.ValidatedName = null;
                    this.LicenseRemaining = null;
                    this.Activated = false;
                    this.ProductKey = string.Empty;
                    lock (this.analyticsTriggerLock)
                    {
                        this.ActivationChangedTrigger(false);
                    }
                }
                catch (Exception ex)
                {
                    Logger.Warn("Deactivate called, but no persisted Activation?", ex);
                }
            }
        }

        public void ActivationChangedTrigger(bool isSilent = false)
        {
            Logger.Debug($"Trigger activation changed event with isSilent = {isSilent}");
            // The event args capture Activated and ProductKey at the moment of invocation.
            this.ActivateChanged?.Invoke(this, new ActivationDetailsEventArgs(this.Activated, this.ProductKey, isSilent));
        }

        public async Task SetActivation()
        {
            // The license file is the only source consulted here; in-memory state is overwritten
            // or reset from it.
            var persistent = this.licenseFileManager.GetPersistent();

            if (persistent == null)
            {
                Logger.Debug("Persistent license not found.");
                this.ResetActivation();
                return;
            }

            if (!IsMatchingProductName(persistent.ProductName))
            {
                Logger.Error("Persistent license does not match current product");
                this.ResetActivation();
                return;
            }

            // this is valid -> simple activation - just use the license go to the app
            if (this.activationService.ValidateActivation(persistent))
            {
                // Trial licenses also store their expiry in desktop settings, as a UTC string.
                if (persistent.LicenseIsTrial)
                {
                    this.Do_the_other_thing(persistent.ProductName, persistent.ExpiresOn.ToUniversalTime().ToString());
                }

                this.AssignActivationToState(persistent, true);
                // Silent, because restoring a saved license is not a user-initiated change.
                this.ActivationChangedTrigger(true);
            }
            else
            {
                // When the activation fails validation, a refresh is attempted only once it is
                // past the grace period; otherwise state is reset.
                if (this.activationService.IsAfterGracePeriod(persistent, DateTimeProvider.UtcNow))
                {
                    Logger.Debug("License after the grace period.");
                    await this.AttemptLicenseRefreshBackgroundProcess().ConfigureAwait(false);
                }
                else
                {
                    this.ResetActivation();
                }
            }
        }

        private async Task AttemptLicenseRefreshBackgroundProcess()
        {
            Logger.Debug("Reactivation triggered...");

            try
            {
                // Reuses the in-memory ProductKey and activates silently, so success updates state
                // and the license file through the normal Activate path.
                var activationResponse = await this.Activate(this.ProductKey, true).ConfigureAwait(false);

                // A failed reactivation is only logged; Activate has already cleared Activated for
                // these responses.
                if (!activationResponse.IsSuccess)
                {
                    Logger.Warn("Reactivation failed due to " + activationResponse.FriendlyErrorMessage);
                }
            }
            catch (Exception ex)
            {
                // Exceptions are handed to the shared exception handler at Debug level instead of
                // propagating to SetActivation's caller.
                Logger.Error("Reactivation failed.", ex);
                ExceptionsPubSub.Instance.RequestHandling(ex, Lornetec.ExceptionHandling.LogLevel.Debug);
            }
        }

        private void AssignActivationToState(Activation activation, bool isActivated)
        {
            this.Activated = isActivated;
            this.ValidatedName = activation.CustomerName;
            this.IsTrial = activation.LicenseIsTrial;
            this.productKeyActivation = activation;
            // Null or whitespace keys are normalised to an empty string so listeners never receive
            // null from here.
            this.ProductKey = string.IsNullOrWhiteSpace(activation.ProductKey) ? string.Empty : activation.ProductKey;

            // Duration makes the gap absolute and the cast truncates: expiry 10.5 days ahead gives
            // 10, and expiry 2 days ago gives 2.
            var time = DateTime.UtcNow - activation.ExpiresOn.ToUniversalTime();
            time = time.Duration();
            this.LicenseRemaining = (int) time.TotalDays;
        }

        /// <summary>
        /// Clears only Activated and ProductKey; ValidatedName, IsTrial, LicenseRemaining and the
        /// cached activation keep their previous values. The event is raised as non-silent.
        /// </summary>
        private void ResetActivation()
        {
            Logger.Debug("Cleanup activation state.");
            this.Activated = false;
            this.ProductKey = string.Empty;
            this.ActivationChangedTrigger();
        }

        private void Do_the_other_thing(string p_productName, string p_time)
        {
            // The first stored value wins: once a setting exists for the product, later calls
            // leave it untouched.
            var value = this.desktopSettingsWrapper.GetTrialSettingForProductId(p_productName);
            if (!string.IsNullOrEmpty(value))
            {
                return;
            }

            // Store the expiration date reversed.
            var val = string.Concat(p_time.Reverse());
            this.desktopSettingsWrapper.SetTrialSettingForProductId(p_productName, val);
        }

        public void OnStartup()
        {
            try
            {
                // Blocks startup until the persisted license has been evaluated; any exception is
                // routed to the shared handler at Debug level.
                this.SetActivation().GetAwaiter().GetResult();
            }
            catch (Exception ex)
            {
                ExceptionsPubSub.Instance.RequestHandling(ex, Lornetec.ExceptionHandling.LogLevel.Debug);
            }
        }
    }
}
