/*
 * Keeps the application's license state in step with the persisted activation and the activation
 * backend. SetActivation, run once by OnStartup and then daily from the interval emitter, reads
 * the license file, validates it, and either fills the public properties, clears them, or silently
 * reactivates with the current ProductKey. Activate and Deactivate call the API client, write or
 * remove the license file and update the same properties. After a successful update each of these
 * raises ActivateChanged with the current Activated and ProductKey values.
 */
extern alias activation;
using System;
using System.Linq;
using System.Reactive;
using System.Reflection;
using System.Threading.Tasks;
using Lornetec.CompareTool.Configuration;
using Lornetec.ExceptionHandling;
using Lornetec.Licensing;
using Lornetec.Utilities.NetStandard;
using log4net;

namespace Lornetec.CompareTool.Licensing
{
    public class Validator
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private readonly IIntervalsEmitter intervalsEmitter;
        private readonly ActivationApiClient activationClient;
        private readonly IActivationService activationService;
        private readonly ILicenseFileManager licenseFileManager;
        private readonly IDesktopSettingsWrapper desktopSettingsWrapper;
        /// <summary>
        /// Activated's setter locks activationLock and ProductKey's setter locks productKeyLock;
        /// activationChangedLock is taken only by Activate and Deactivate around raising the event.
        /// </summary>
        private readonly object activationLock = new object();
        private readonly object productKeyLock = new object();
        private readonly object activationChangedLock = new object();
        private bool _activated;
        private string productKey;
        /// <summary>
        /// Last activation set by Activate or SetActivationProperties and cleared by Deactivate;
        /// ProductName reads it and is null while it is null.
        /// </summary>
        private activation::Lornetec.Licensing.Activation _activation;
        private EventHandler<ActivationDetailsEventArgs> _activateChanged;

        public event EventHandler<ActivationDetailsEventArgs> ActivateChanged
        {
            // Subscribes without a lock: the combined delegate is built from a snapshot and
            // published with CompareExchange, and the loop retries if another thread replaced
            // _activateChanged in between, so no concurrent subscription is lost.
            add
            {
                var eventHandler = _activateChanged;
                EventHandler<ActivationDetailsEventArgs> originalEventHandler;
                do
                {
                    originalEventHandler = eventHandler;
                    var desired = (EventHandler<ActivationDetailsEventArgs>) Delegate.Combine(originalEventHandler, value);
                    eventHandler = System.Threading.Interlocked.CompareExchange(ref _activateChanged, desired, originalEventHandler);
                } while (eventHandler != originalEventHandler);
            }

            // Same retry loop as add, using Delegate.Remove; removing a handler that is not
            // subscribed leaves the delegate unchanged.
            remove
            {
                var eventHandler = _activateChanged;
                EventHandler<ActivationDetailsEventArgs> originalEventHandler;
                do
                {
                    originalEventHandler = eventHandler;
                    var desired = (EventHandler<ActivationDetailsEventArgs>) Delegate.Remove(originalEventHandler, value);
                    eventHandler = System.Threading.Interlocked.CompareExchange(ref _activateChanged, desired, originalEventHandler);
                } while (eventHandler != originalEventHandler);
            }
        }

        public Validator(IIntervalsEmitter intervalsEmitter, ActivationApiClient activationApiClient, IActivationService activationService, ILicenseFileManager licenseFileManager, IDesktopSettingsWrapper desktopSettingsWrapper)
        {
            this.intervalsEmitter = intervalsEmitter;
            activationClient = activationApiClient;
            this.activationService = activationService;
            this.licenseFileManager = licenseFileManager;
            this.desktopSettingsWrapper = desktopSettingsWrapper;
            // Asks for a first signal one minute after the next local midnight and one every 24
            // hours after that; constructed at 15:00, the first validation is due at 00:01 the
            // next day. Each signal runs BackgroundValidation.
            this.intervalsEmitter.Signals(new DateTimeOffset((DateTime.Today.AddDays(1)).AddMinutes(1)), TimeSpan.FromHours(24)).Subscribe(_ => BackgroundValidation());
        }

        private void BackgroundValidation()
        {
            Log.Debug("Triggering background license validation...");
            // Blocks the emitter's callback until the whole validation, including any reactivation
            // request, has finished.
            SetActivation().GetAwaiter().GetResult();
        }

        public int? LicenseRemaining { get; private set; }
        public bool IsTrial { get; private set; }
        public string ValidatedName { get; private set; }

        /// <summary>
        /// Changing this raises no event by itself; subscribers learn of it only through
        /// ActivationChangedTrigger.
        /// </summary>
        public bool Activated
        {
            get => _activated;
            private set
            {
                lock (activationLock)
                {
                    if (_activated == value)
                    {
                        return;
                    }

                    _activated = value;
                }
            }
        }

        /// <summary>
        /// Every path in this class that fills or clears the key sets a string, using string.Empty
        /// rather than null when there is no key.
        /// </summary>
        public string ProductKey
        {
            get => productKey;
            private set
            {
                lock (productKeyLock)
                {
                    if (productKey == value)
                    {
                        return;
                    }
                }

                productKey = value;
            }
        }

        public string ProductName => _activation?.ProductName;

        /// <summary>
        /// Sends the key to the backend and returns its response unchanged, except when a
        /// successful activation fails local validation: then Activated is cleared, nothing is
        /// persisted, and a new response with error id "expired" is returned. A null response or
        /// one with an error type also clears Activated and returns early. isSilent only reaches
        /// the event args.
        /// </summary>
        public async Task<ActivationResponse> Activate(string licenseKey,
            bool isSilent = false,
            Activation.PolicyType policyType = Activation.PolicyType.Manual)
        {
            Log.Info("Activating ...");
            var response = await activationClient.ActivateProductKey(licenseKey);

            if (response == null || response.ErrorType != null)
            {
                Activated = false;
                return response;
            }

            if (response.IsSuccess)
            {
                if (!activationService.ValidateActivation(response.Activation))
                {
                    Log.Error("Got error in Activate: Not current");
                    Activated = false;
                    return new ActivationResponse(response.Activation, new ActivationErrorResponse { Id = "expired" });
                }

                Settings.ActivationPolicyUsed.Value = policyType;
            }

             // From here the activation becomes current: the field, the license file and the
             // public properties are updated before subscribers are notified, so handlers read the
             // new values.
             _activation = response.Activation;
             licenseFileManager.CreatePersistentInstance(response.Activation);
             Log.Info("Persisted activation in Activate.");
             SetActivationProperties(response.Activation, true);

             lock (activationChangedLock)
             {
                 ActivationChangedTrigger(isSilent);
             }

             return response;
        }

        public void Deactivate()
        {
            // Does nothing when there is no license file. The backend is told first, then the file
            // is removed and the in-memory state cleared; an exception in any step is logged as a
            // warning and skips the remaining steps, so state may stay partly unchanged.
            var oldActivation = licenseFileManager.GetPersistent();
            if (oldActivation != null)
            {
                try
                {
                    activationClient.Deactivate(oldActivation);
                    licenseFileManager.RemovePersistent();
                    Log.Info("Destroyed activation in Deactivate.");
                    _activation = null;

                    ValidatedName = null;
                    LicenseRemaining = null;
                    Activated = false;
                    ProductKey = string.Empty;

                    lock (activationChangedLock)
                    {
                        ActivationChangedTrigger();
                    }
                }
                catch (Exception e)
                {
                    Log.Warn("Deactivate called, but no persisted Activation?", e);
                }
            }
        }

        /// <summary>
        /// Public so callers can re-announce the current state; the null-conditional call reads the
        /// handler field once, so a concurrent unsubscribe cannot cause a call on null.
        /// </summary>
        public void ActivationChangedTrigger(bool isSilent = false)
        {
            Log.Debug($"Trigger activation changed event with isSilent = {isSilent}");
            _activateChanged?.Invoke(this, new ActivationDetailsEventArgs(Activated, ProductKey, isSilent));
        }

        /// <summary>
        /// Called at startup and by the daily background signal. A missing license file clears the
        /// state; a valid one refreshes all properties and raises a silent event.
        /// </summary>
        public async Task SetActivation()
        {
            activation::Lornetec.Licensing.Activation persisted = licenseFileManager.GetPersistent();
            if (persisted == null)
            {
                Log.Debug("Persistent license not found.");
                ClearActivationProperties();
            }
            else
            {
                // An invalid license is handled by its age: past the grace period a silent
                // reactivation with the current ProductKey is tried, otherwise the state is
                // cleared.
                if (!activationService.ValidateActivation(persisted))
                {
                    if (activationService.IsAfterGracePeriod(persisted, DateTimeProvider.UtcNow))
                    {
                        Log.Debug("License after the grace period.");
                        await TriggerReactivation().ConfigureAwait(false);
                    }
                    else
                    {
                        ClearActivationProperties();
                    }
                }
                else
                {
                    if (persisted.LicenseIsTrial)
                    {
                        // Only the first trial expiry seen for a product is stored; later calls
                        // keep it.
                        SaveTrialPropertyIfNotExists(persisted.ProductName, persisted.ExpiresOn.ToUniversalTime().ToString());
                    }

                    SetActivationProperties(persisted, true);
                    ActivationChangedTrigger(true);
                }
            }
        }

        /// <summary>
        /// Any exception from Activate is logged and passed to the shared handler, so startup and
        /// background validation go on; a failed response without an exception is only logged.
        /// </summary>
        private async Task TriggerReactivation()
        {
            Log.Debug("Reactivation triggered...");
            try
            {
                var response = await Activate(ProductKey, true).ConfigureAwait(false);
                if (!response.IsSuccess)
                {
                    Log.Warn("Reactivation failed due to " + response.FriendlyErrorMessage);
                }
            }
            catch (Exception e)
            {
                Log.Error("Reactivation failed.", e);
                ExceptionsPubSub.Instance.RequestHandling(e);
            }
        }

        private void SaveTrialPropertyIfNotExists(string productId, string value)
        {
            // An existing non-empty value is kept. The new value is stored with its characters in
            // reverse order, so "abc" is saved as "cba".
            if (!string.IsNullOrEmpty(desktopSettingsWrapper.GetTrialSettingForProductId(productId)))
            {
                return;
            }

            var saveValue = string.Concat(value.Reverse());
            desktopSettingsWrapper.SetTrialSettingForProductId(productId, saveValue);
        }

        /// <summary>
        /// Resets only Activated and ProductKey; ValidatedName, IsTrial, LicenseRemaining and
        /// _activation keep their earlier values. The event is raised as not silent.
        /// </summary>
        private void ClearActivationProperties()
        {
            Log.Debug("Cleanup activation state.");
            Activated = false;
            ProductKey = string.Empty;
            ActivationChangedTrigger();
        }

        private void SetActivationProperties(activation::Lornetec.Licensing.Activation persisted, bool isActivated)
        {
            Activated = isActivated;
            ValidatedName = persisted.CustomerName;
            IsTrial = persisted.LicenseIsTrial;
            _activation = persisted;
            ProductKey = !string.IsNullOrWhiteSpace(persisted.ProductKey) ? persisted.ProductKey : string.Empty;
            var now = DateTime.UtcNow;
            // Duration() takes the absolute difference between now and expiry, and the cast
            // truncates: 10.9 days before expiry gives 10, and 3.5 days after expiry gives 3 as
            // well.
            var licenseRemainingTimeSpanAbs = (now - persisted.ExpiresOn.ToUniversalTime()).Duration();
            LicenseRemaining = (int) licenseRemainingTimeSpanAbs.TotalDays;
        }

        /// <summary>
        /// Runs the first validation synchronously; unlike BackgroundValidation, any exception is
        /// caught here and passed to the shared exception handler.
        /// </summary>
        public void OnStartup()
        {
            try
            {
                SetActivation().GetAwaiter().GetResult();
            }
            catch (Exception ex)
            {
                ExceptionsPubSub.Instance.RequestHandling(ex);
            }
        }
    }
}
