using System;
using System.Linq;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using log4net;
using Lornetec.Ioc;
using Lornetec.Licensing.Activation.ProductKeys;
using Lornetec.Licensing.Activation.Server;
using Lornetec.Licensing.Store;
using Lornetec.Licensing.Validation;
using Lornetec.ExceptionHandling;
using Lornetec.Utilities.NetStandard;

namespace Lornetec.Licensing.Activation.Activator
{
    // Lornetec.Licensing (the outer namespace) has older types of the same names, which would win over the using directives.
    using ActivationErrorResponse = Lornetec.Licensing.Activation.Server.ActivationErrorResponse;
    using ValidateLicenseResult = Lornetec.Licensing.Activation.Server.ValidateLicenseResult;

    /// <summary>
    /// LicenseActivator is to be used by a higher level implementation.
    /// Checks the license, and optionally activates it.
    /// </summary>
    public class LicenseActivator : ILicenseActivator, ILicenseEvents
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(LicenseActivator));
        private readonly Server.ActivationApiClient activationApiClient;
        private readonly Validation.IActivationVerifier activationVerifier;
        private readonly ILicenseStore licenseStore;
        private readonly IOfflineLicenseValidator offlineAnalysis;
        private readonly ILicenseActivationSettings activationSettings;
        private readonly ProductKeySource productKeySource;
        private readonly LicenseActivatorConfig _config;

        // Serializes activation, deactivation, renewal and the start-up check, which all touch the same
        // activation state, client and settings store.
        private readonly SemaphoreSlim gate = new(1, 1);

        // At most one background renewal attempt is in flight at a time.
        private int renewing;

        // The key of the last activation tried during a renewal; recovery keys are chosen relative to it.
        private string lastAttemptedKey;

        private LicenseActivation activation;

        private LicenseSnapshot lastSnapshot;

        /// <summary>
        /// Creates the activator.
        /// </summary>
        /// <param name="activationApiClient">The client that communicates with the activation server.</param>
        /// <param name="activationVerifier">The verifier of the activation's check period.</param>
        /// <param name="licenseStore">The storage of licence information.</param>
        /// <param name="offlineLicenseValidator">The offline validator of the stored licence.</param>
        /// <param name="activationSettings">The product's activation settings.</param>
        /// <param name="productKeyReader">The source of any product key the company preconfigured.</param>
        /// <param name="config">The runtime configuration of the activation process.</param>
        internal LicenseActivator(
            Server.ActivationApiClient activationApiClient,
            Validation.IActivationVerifier activationVerifier,
            ILicenseStore licenseStore,
            IOfflineLicenseValidator offlineLicenseValidator,
            ILicenseActivationSettings activationSettings,
            Licensing.Activation.ProductKeys.IProductKeyReader productKeyReader,
            LicenseActivatorConfig config)
        {
            this.activationApiClient = activationApiClient;
            this.activationVerifier = activationVerifier;
            this.licenseStore = licenseStore;
            offlineAnalysis = offlineLicenseValidator;
            this.activationSettings = activationSettings;
            _config = config ?? throw new ArgumentNullException(nameof(config));
            productKeySource = new ProductKeySource(productKeyReader, activationSettings, config);
        }

        /// <summary>
        /// Get the number of days the product is licensed for.
        /// </summary>
        public int? LicenseRemaining { get; private set; }

        /// <summary>
        /// Gets a value indicating whether this is a trial license.
        /// </summary>
        public bool IsTrial { get; private set; }

        /// <summary>
        /// Gets the validated name on the license.
        /// </summary>
        public string ValidatedName { get; private set; }

        /// <summary>
        /// Gets a value indicating whether this product has been activated on this machine.
        /// </summary>
        public bool Activated { get; private set; }

        /// <summary>
        /// Gets the license key.
        /// </summary>
        public string ProductKey { get; private set; }

        /// <summary>The name of the licensed product, if validated for this product.</summary>
        public string ProductName => activation?.ProductName;

        /// <summary>The licence type reported by the server.</summary>
        public string LicenseType => activation?.LicenseType;

        /// <summary>The licence expiry (UTC), if one is available.</summary>
        public DateTime? ExpiresOnUtc => activation is null ? null : activation.ExpiresOn.ToUniversalTime();

        /// <summary>
        /// Raised when the licence state changes; see <see cref="ILicenseEvents"/>.
        /// </summary>
        public event EventHandler<LicenseSnapshot> Changed;

        /// <summary>
        /// Activates a Product Key.  Fails if a conflicting activation already exists.
        /// </summary>
        /// <param name="licenseKey">The product activation key.</param>
        /// <param name="keyOrigin">Where the key came from; kept so a renewal knows which licence to use.</param>
        /// <returns>Response to the activation.</returns>
        public async Task<ActivationResponse> Activate(string licenseKey, ProductKeyOrigin keyOrigin = ProductKeyOrigin.Manual)
        {
            await gate.WaitAsync().ConfigureAwait(false);
            try
            {
                // The baseline must be taken before anything changes, otherwise the first change
                // would become the baseline and never be reported.
                EnsureBaselineSnapshot();
                return await ActivateCore(licenseKey, keyOrigin).ConfigureAwait(false);
            }
            finally
            {
                // Runs in finally so a change is reported even when the activation throws part way
                // through; it runs before the gate is released, so no other operation can alter
                // the state between the change and its report.
                NotifyIfChanged();
                gate.Release();
            }
        }

        /// <summary>
        /// The activation itself, run while the caller holds the gate.
        /// </summary>
        private async Task<ActivationResponse> ActivateCore(string licenseKey, ProductKeyOrigin keyOrigin, bool recordPolicyUsed = true)
        {
            Log.Info("Activating ...");

            ActivationResponse resp = await activationApiClient.ActivateProductKey(licenseKey).ConfigureAwait(false);

            // A null response passes this check and fails on the next line; only a response that
            // names an error type is returned as is.
            if (resp?.ErrorType != null)
            {
                Activated = false;
                return resp;
            }

            // A response without an error that is not a success skips verification but is still
            // stored and loaded as activated below.
            if (resp.IsSuccess)
            {
                LicenseSnapshot snapshot = offlineAnalysis.Validate(resp.Activation);
                if (snapshot.Status == LicenseStatus.WrongProduct)
                {
                    Log.Error("License information does not match current product");
                    Activated = false;
                    var error = new ActivationErrorResponse
                    {
                        Id = "product_mismatch",
                        Message = "License information does not match current product"
                    };
                    return new ActivationResponse(resp.Activation, error);
                }

                if (snapshot.Status != LicenseStatus.Valid)
                {
                    Log.Error("Got error in Activate: Not current");
                    Activated = false;
                    // Surface the verdict instead of answering with no error for a licence that just
                    // failed verification; nothing is written to disk in this case.
                    var error = new ActivationErrorResponse
                    {
                        Id = "expired"
                    };
                    return new ActivationResponse(resp.Activation, error);
                }

                // This key is the one the licence now attaches to, so a renewal should look it up first.
                if (recordPolicyUsed)
                {
                    // Reactivations pass false here, so re-using the stored key does not overwrite
                    // the origin recorded when the licence was first activated.
                    activationSettings.SaveActivationKeyOrigin(keyOrigin);
                }

                if (resp.Activation.LicenseIsTrial)
                {
                    // The expiry is formatted with the invariant culture so the stored text does
                    // not depend on the machine's regional settings.
                    SetTrialStartDateTimeInClientRegistry(resp.Activation.ProductName, resp.Activation.ExpiresOn.ToUniversalTime().ToString(CultureInfo.InvariantCulture));
                }
            }

            activation = resp.Activation;
            // The activation is written to the store before it is loaded, so a later offline check
            // sees the same licence that is now in use.
            licenseStore.Save(activation.ToJson());
            Log.Info("Persisted activation in Activate.");
            LoadActivation(activation, true);
            return resp;
        }

        /// <summary>
        /// Records the first verdict, so that only later changes of it are reported.
        /// </summary>
        private void EnsureBaselineSnapshot()
        {
            if (lastSnapshot == null)
            {
                lastSnapshot = offlineAnalysis.Validate();
            }
        }

        /// <summary>
        /// Recomputes the current verdict and raises <see cref="Changed"/> if it differs from the last one.
        /// Handler faults are logged, never propagated.
        /// </summary>
        private void NotifyIfChanged()
        {
            LicenseSnapshot snapshot = offlineAnalysis.Validate();

            // An unreadable store is not a state change to report.
            if (snapshot.Status == LicenseStatus.Unreadable)
            {
                return;
            }

            // The comparison ignores the activation itself, so only a change of the verdict's
            // other fields (status, tier and so on) is reported; a re-save of the same licence
            // raises nothing.
            if (lastSnapshot != null && lastSnapshot with { Activation = null } == snapshot with { Activation = null })
            {
                return;
            }

            lastSnapshot = snapshot;
            Log.Info($"Licence changed: {snapshot.Status}, {snapshot.Tier}.");
            // Copied to a local so a handler removed on another thread between the null check and
            // the call does not cause a null dereference.
            var handler = Changed;
            if (handler == null)
            {
                return;
            }

            // Each subscriber is invoked on its own so that one failing handler does not stop the
            // others from hearing of the change.
            foreach (var subscriber in handler.GetInvocationList())
            {
                try
                {
                    ((EventHandler<LicenseSnapshot>)subscriber).Invoke(this, snapshot);
                }
                catch (Exception e)
                {
                    Log.Error("A licence Changed handler failed.", e);
                }
            }
        }

        /// <inheritdoc/>
        public Task<LicenseRenewalResult> RenewIfDue() => RenewIfDue(LicenseRenewalTrigger.DailyTimer);

        /// <inheritdoc/>
        public async Task<LicenseRenewalResult> RenewIfDue(LicenseRenewalTrigger trigger)
        {
            await gate.WaitAsync().ConfigureAwait(false);
            try
            {
                EnsureBaselineSnapshot();

                // Cleared for every renewal, so recovery keys are never chosen relative to a key
                // attempted in an earlier run.
                lastAttemptedKey = null;
                LicenseRenewalOutcome outcome = await RenewCore(trigger).ConfigureAwait(false);

                switch (outcome)
                {
                    case LicenseRenewalOutcome.Licensed:
                        // Even when the stored licence renewed, keys preferred over its own are
                        // still offered, so a better licence can replace it.
                        ProductKeyAttempt attempt = await TryStoredProductKey().ConfigureAwait(false);
                        return new LicenseRenewalResult(outcome, attempt);
                    case LicenseRenewalOutcome.NoCachedLicense:
                    case LicenseRenewalOutcome.ExpiredServerCurrent:
                    case LicenseRenewalOutcome.Unlicensed:
                        // These outcomes leave the product without a licence that the server still
                        // accepts, so every recovery key is tried before giving up.
                        return await RenewFromAnotherKey(outcome).ConfigureAwait(false);
                    default:
                        return new LicenseRenewalResult(outcome, null);
                }
            }
            finally
            {
                NotifyIfChanged();
                gate.Release();
            }
        }

        /// <summary>
        /// The stored licence check and renewal itself, run while the caller holds the gate. Leaves the
        /// activation state as the verdict requires.
        /// </summary>
        private async Task<LicenseRenewalOutcome> RenewCore(LicenseRenewalTrigger trigger)
        {
            DateTime currentDate = DateTimeProvider.UtcNow;
            LicenseSnapshot snapshot = offlineAnalysis.Validate();

            if (snapshot.Status == LicenseStatus.Unreadable)
            {
                Log.Warn("The stored license could not be read: " + snapshot.ReadError);
                return LicenseRenewalOutcome.StoreUnreadable;
            }

            // A tampered store is handled like an empty one: the state is cleared and recovery
            // keys may be tried.
            // A damaged (Malformed) licence carries no activation, so it is handled the same way.
            if (snapshot.Status == LicenseStatus.Missing || snapshot.Status == LicenseStatus.BadSignature
                || snapshot.Status == LicenseStatus.Malformed)
            {
                Log.Debug($"No usable persistent license ({snapshot.Status}).");
                CleanupActivation();
                return LicenseRenewalOutcome.NoCachedLicense;
            }

            // A licence for a different product is treated like no usable licence.
            if (snapshot.Status == LicenseStatus.WrongProduct)
            {
                Log.Error("Persistent license does not match current product");
                CleanupActivation();
                return LicenseRenewalOutcome.NoCachedLicense;
            }

            LicenseActivation cachedActivation = snapshot.Activation;
            bool isActivated = snapshot.Status == LicenseStatus.Valid;
            bool mightBeExpiredOnline = snapshot.Status == LicenseStatus.Expired;

            // On start-up a valid licence is loaded without waiting for the server, unless a
            // preferred key could replace it; any due validation then runs in the background.
            if (trigger == LicenseRenewalTrigger.Startup && isActivated && !HasPreferredKey(cachedActivation))
            {
                return RenewalSkippedThisStart(snapshot, currentDate);
            }

            if (isActivated)
            {
                ApplyActivation(cachedActivation);

                if (!IsValidationDue(snapshot, currentDate, trigger))
                {
                    return LicenseRenewalOutcome.Licensed;
                }

                await RenewCachedActivation(snapshot, trigger).ConfigureAwait(false);
                // Reactivation may have cleared Activated; a check period of -1 then yields
                // AirGapped instead of Unlicensed.
                return Activated ? LicenseRenewalOutcome.Licensed : UnlicensedOutcomeFor(cachedActivation);
            }
            else if (IsPastGracePeriod(snapshot, currentDate))
            {
                Log.Debug("License after the grace period.");
                // Reached only when the licence is not valid but the date lies between grace end
                // and expiry, so the server is asked to reactivate before the licence lapses
                // outright.
                bool noAnswer = await Reactivate(cachedActivation).ConfigureAwait(false);
                if (Activated)
                {
                    return LicenseRenewalOutcome.Licensed;
                }

                CleanupActivation();
                // A server that gave no definitive answer is reported separately from a refusal,
                // except for licences never checked online (-1).
                return noAnswer && cachedActivation.LicenseCheckPeriod != -1
                    ? LicenseRenewalOutcome.LapsedServerUnreachable
                    : UnlicensedOutcomeFor(cachedActivation);
            }
            else if (mightBeExpiredOnline && cachedActivation.LicenseCheckPeriod != -1)
            {
                ValidateLicenseResult expiredResult =
                    await activationApiClient.ValidateCachedActivation(cachedActivation).ConfigureAwait(false);
                // Any answer other than Stale is final: Current means the server still holds a
                // licence, so recovery keys are tried; anything else means the server has none.
                if (expiredResult != ValidateLicenseResult.Stale)
                {
                    Log.Debug($"Expired license validation returned {expiredResult}.");
                    CleanupActivation();
                    // Recorded so that recovery keys are chosen relative to the expired key.
                    lastAttemptedKey = cachedActivation.ProductKey;
                    return expiredResult == ValidateLicenseResult.Current
                        ? LicenseRenewalOutcome.ExpiredServerCurrent
                        : LicenseRenewalOutcome.ExpiredServerLicenseAbsent;
                }

                await Reactivate(cachedActivation).ConfigureAwait(false);
                if (Activated)
                {
                    return LicenseRenewalOutcome.Licensed;
                }
            }

            CleanupActivation();
            return UnlicensedOutcomeFor(cachedActivation);
        }

        /// <summary>
        /// Whether the current date lies after the grace period's end but not after the licence expiry.
        /// </summary>
        private static bool IsPastGracePeriod(LicenseSnapshot snapshot, DateTime currentDate)
        {
            if (snapshot?.GracePeriodEndUtc is DateTime graceEnd && snapshot.ExpiresOnUtc is DateTime expiresOn)
            {
                // Both ends are inclusive of expiry: on the expiry instant itself this is still
                // true, one tick later it is false.
                return currentDate > graceEnd && currentDate <= expiresOn;
            }

            return false;
        }

        /// <summary>
        /// Loads a valid stored licence on start-up without contacting the server, and starts a background
        /// renewal when a validation is due.
        /// </summary>
        private LicenseRenewalOutcome RenewalSkippedThisStart(LicenseSnapshot snapshot, DateTime currentDate)
        {
            ApplyActivation(snapshot.Activation);
            // DailyTimer is passed so that a start-up alone never forces the server validation
            // that ManualRefresh would.
            if (IsValidationDue(snapshot, currentDate, LicenseRenewalTrigger.DailyTimer))
            {
                StartGraceRenewalIfIdle();
            }

            return LicenseRenewalOutcome.Licensed;
        }

        /// <summary>Whether a server-checked licence has product keys that should be preferred over its own.</summary>
        private bool HasPreferredKey(LicenseActivation cachedActivation)
        {
            // A check period of -1 marks a licence never checked online; such licences are never
            // replaced by another key.
            return cachedActivation.LicenseCheckPeriod != -1 && productKeySource.KeysPreferredOver(cachedActivation.ProductKey).Count > 0;
        }

        /// <summary>The outcome for a licence that could not be renewed.</summary>
        private static LicenseRenewalOutcome UnlicensedOutcomeFor(LicenseActivation cachedActivation)
        {
            if (cachedActivation.LicenseCheckPeriod != -1)
            {
                return LicenseRenewalOutcome.Unlicensed;
            }

            return LicenseRenewalOutcome.AirGapped;
        }

        /// <summary>Whether the stored licence should be validated against the server now.</summary>
        private bool IsValidationDue(LicenseSnapshot snapshot, DateTime currentDate, LicenseRenewalTrigger trigger)
        {
            LicenseActivation cachedActivation = snapshot.Activation;
            // Licences with a check period of -1 are never validated against the server, whatever
            // the trigger.
            if (cachedActivation.LicenseCheckPeriod == -1)
            {
                return false;
            }

            return trigger == LicenseRenewalTrigger.ManualRefresh
                || IsCheckPeriodDue(cachedActivation, currentDate)
                || IsNearExpiry(cachedActivation, currentDate)
                || ShouldRenewGracePeriodExpiry(snapshot, currentDate);
        }

        /// <summary>Whether the licence's check period has passed since the last successful validation.</summary>
        private bool IsCheckPeriodDue(LicenseActivation cachedActivation, DateTime currentDate)
        {
            if (!activationVerifier.IsPastCheckPeriod(cachedActivation, currentDate))
            {
                return false;
            }

            DateTime? lastValidation = activationSettings.GetLastLicenseValidation();
            // A missing date, or one in the future (for example after the clock was moved back),
            // forces a validation.
            if (!lastValidation.HasValue || lastValidation.Value > currentDate)
            {
                return true;
            }

            // The saturating add keeps a large check period from overflowing DateTime; for
            // example, a last validation on day 10 with a period of 7 makes the check due from day
            // 17.
            return currentDate >= Validation.LicenseUtils.AddDaysSaturating(lastValidation.Value, cachedActivation.LicenseCheckPeriod);
        }

        /// <summary>Whether the licence expires within the configured near-expiry window.</summary>
        private bool IsNearExpiry(LicenseActivation cachedActivation, DateTime currentDate)
        {
            // Also true for a licence that has already expired, since the difference is then
            // negative.
            return cachedActivation.ExpiresOn.ToUniversalTime() - currentDate <= TimeSpan.FromDays(_config.NearExpiryValidateWindowDays);
        }

        /// <summary>Whether the grace period ends within the configured renewal window.</summary>
        private bool ShouldRenewGracePeriodExpiry(LicenseSnapshot snapshot, DateTime currentDate)
        {
            LicenseActivation cachedActivation = snapshot?.Activation;
            if (cachedActivation != null
                && snapshot.GracePeriodEndUtc is DateTime graceEnd
                && activationVerifier.IsPastCheckPeriod(cachedActivation, currentDate))
            {
                // For example, with a window of 3 days and the grace period ending 2 days from
                // now, this returns true.
                return graceEnd - currentDate <= TimeSpan.FromDays(_config.GraceRenewWindowDays);
            }

            return false;
        }

        /// <summary>
        /// Validates a valid stored licence with the server, and reactivates it when the server reports it stale
        /// or the grace period is about to end.
        /// </summary>
        /// <param name="snapshot">The snapshot of the stored licence.</param>
        /// <param name="trigger">What triggered the renewal.</param>
        private async Task RenewCachedActivation(LicenseSnapshot snapshot, LicenseRenewalTrigger trigger)
        {
            LicenseActivation cachedActivation = snapshot.Activation;
            var serverValidation = await activationApiClient.ValidateCachedActivation(cachedActivation).ConfigureAwait(false);

            Log.Debug($"Cached activation validation for {trigger} returned {serverValidation}.");

            // Only a reply from the server counts as a validation; an unreachable server leaves
            // the last-validation date unchanged, so the check stays due.
            if (serverValidation != ValidateLicenseResult.Unreachable)
            {
                activationSettings.SetLastLicenseValidation(DateTimeProvider.UtcNow);

                // License has been checked. Either it's up to date, or expired and need to reconnect
                if (serverValidation == ValidateLicenseResult.Stale ||
                    ShouldRenewGracePeriodExpiry(snapshot, DateTimeProvider.UtcNow))
                {
                    await Reactivate(cachedActivation).ConfigureAwait(false);
                }
            }
        }

        /// <summary>
        /// Reactivates the licence with the key of the stored activation.
        /// </summary>
        /// <returns>True if the server gave no definitive answer; false if it reactivated or refused outright.</returns>
        private async Task<bool> Reactivate(LicenseActivation cachedActivation)
        {
            Log.Debug("Reactivation triggered...");
            // Recorded before the attempt so that recovery keys are chosen relative to this key
            // even if the call throws.
            lastAttemptedKey = cachedActivation.ProductKey;
            try
            {
                // Passes false so that reactivating with the stored key keeps the recorded key
                // origin.
                var reactivate = await ActivateCore(cachedActivation.ProductKey, ProductKeyOrigin.Manual, recordPolicyUsed: false).ConfigureAwait(false);

                if (reactivate is null || !reactivate.IsSuccess)
                {
                    Log.Warn($"Reactivation failed due to {reactivate?.FriendlyErrorMessage}");

                    // A failed reactivation may have cleared the state; a licence that still
                    // validates offline stays in use.
                    RestoreCachedActivationIfValid(cachedActivation);

                    // Only a definitive refusal counts as an answer; a null response or any other
                    // failure counts as no answer.
                    return !(reactivate != null && reactivate.IsDefinitiveRefusal);
                }
            }
            catch (Exception ex)
            {
                Log.Error("Reactivation failed.", ex);

                RestoreCachedActivationIfValid(cachedActivation);

                // The exception is reported but not rethrown, and counts as no answer from the
                // server.
                ExceptionsPubSub.Instance.RequestHandling(ex);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Tries the recovery keys relative to the last key attempted, so every key that could still work is
        /// offered before the activation is given up on.
        /// </summary>
        private async Task<LicenseRenewalResult> RenewFromAnotherKey(LicenseRenewalOutcome outcome)
        {
            ProductKeyAttempt attempt = await TryProductKeys(productKeySource.RecoveryKeys(lastAttemptedKey)).ConfigureAwait(false);

            return new LicenseRenewalResult(
                attempt is { Succeeded: true } ? LicenseRenewalOutcome.Licensed : outcome,
                attempt);
        }

        /// <summary>
        /// Renews a due activation and reports whether the product is activated afterwards.
        /// </summary>
        public async Task<bool> RefreshAsync()
        {
            await RenewIfDue(LicenseRenewalTrigger.ManualRefresh).ConfigureAwait(false);
            return Activated;
        }

        /// <summary>
        /// Kicks off a background renewal attempt if one is not already in flight. The attempt contends for the
        /// gate from a worker thread, so it does not block the caller.
        /// </summary>
        private void StartGraceRenewalIfIdle()
        {
            // The flag is set atomically so that two start-ups or timers cannot queue two
            // background renewals.
            if (Interlocked.CompareExchange(ref renewing, 1, 0) != 0)
            {
                return;
            }

            // The task is not awaited; it waits for the gate itself, since the caller still holds
            // the gate at this point.
            Task.Run(async () =>
            {
                try
                {
                    await RenewIfDue(LicenseRenewalTrigger.DailyTimer).ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    Log.Error("Background license refresh failed.", ex);
                }
                finally
                {
                    // Cleared in finally so that a failed attempt does not block every later
                    // background renewal.
                    Interlocked.Exchange(ref renewing, 0);
                }
            });
        }

        /// <summary>
        /// If the stored licence is valid and checked by the server, tries the product keys preferred over its
        /// own key. If none of them activates, the stored activation is loaded again.
        /// </summary>
        private async Task<ProductKeyAttempt> TryStoredProductKey()
        {
            var snapshot = offlineAnalysis.Validate();
            if (snapshot.Status != LicenseStatus.Valid || snapshot.Activation.LicenseCheckPeriod == -1)
            {
                return null;
            }

            ProductKeyAttempt attempt = await TryProductKeys(productKeySource.KeysPreferredOver(snapshot.Activation.ProductKey)).ConfigureAwait(false);
            if (attempt != null && !attempt.Succeeded)
            {
                // Failed key attempts may have cleared the state through ActivateCore, so the
                // still-valid stored licence is loaded again.
                ReloadStoredActivation();
            }

            return attempt;
        }

        /// <summary>
        /// Tries each candidate until one activates. A key the server refuses outright is passed over; the first
        /// key that gets no answer ends the attempt.
        /// </summary>
        private async Task<ProductKeyAttempt> TryProductKeys(System.Collections.Generic.IReadOnlyList<Licensing.Activation.ProductKeys.ProductKey> keys)
        {
            // An empty list returns null, unlike AllRefused, so callers can tell that no keys were
            // tried.
            if (keys.Count == 0)
            {
                return null;
            }

            foreach (Licensing.Activation.ProductKeys.ProductKey key in keys)
            {
                Log.Debug($"Trying the product key from {key.Origin}...");
                try
                {
                    var reactivate = await ActivateCore(key.Value, key.Origin).ConfigureAwait(false);

                    if (reactivate is { IsSuccess: true })
                    {
                        Log.Info($"Activated with the product key from {key.Origin}.");
                        return new ProductKeyAttempt { ActivatedKey = key.Value };
                    }

                    // A null response or any failure that is not a definitive refusal ends the
                    // loop, so later keys are not tried against a server that did not answer.
                    if (reactivate is not { IsDefinitiveRefusal: true })
                    {
                        Log.Warn($"No answer from the activation server for the key from {key.Origin}: {reactivate?.FriendlyErrorMessage}");

                        return new ProductKeyAttempt { UnreachableKey = key.Value, UnreachableMessage = reactivate?.FriendlyErrorMessage };
                    }

                    Log.Warn($"The product key from {key.Origin} did not activate: {reactivate.FriendlyErrorMessage}");
                }
                catch (Exception ex)
                {
                    // A key that could not be tried at all (say, its request failed) counts as unanswered.
                    Log.Error("Activation failed.", ex);
                    ExceptionsPubSub.Instance.RequestHandling(ex);

                    return new ProductKeyAttempt { UnreachableKey = key.Value, UnreachableMessage = ActivationResponse.CouldNotConnectMessage };
                }
            }

            Log.Warn("All product keys attempted, but none were successful");

            // Every candidate was refused outright.
            return ProductKeyAttempt.AllRefused;
        }

        /// <summary>
        /// Loads the stored activation again if it is still valid.
        /// </summary>
        private void ReloadStoredActivation()
        {
            LicenseSnapshot snapshot = offlineAnalysis.Validate();
            if (snapshot.Status == LicenseStatus.Valid)
            {
                LoadActivation(snapshot.Activation, true);
            }
        }

        /// <summary>
        /// After a failed reactivation, keeps the given activation in use if it still validates offline.
        /// </summary>
        private void RestoreCachedActivationIfValid(LicenseActivation cachedActivation)
        {
            if (offlineAnalysis.Validate(cachedActivation).Status != LicenseStatus.Valid)
            {
                return;
            }

            LoadActivation(cachedActivation, true);
        }

        /// <summary>
        /// If there is a valid stored license, load it; otherwise clear the activation state.
        /// Used on startup.
        /// </summary>
        public void OnStartup()
        {
            try
            {
                // The synchronous wait blocks the calling thread until any renewal or activation
                // in progress releases the gate.
                gate.Wait();
                try
                {
                    EnsureBaselineSnapshot();

                    LicenseSnapshot snapshot = offlineAnalysis.Validate();
                    if (snapshot.Status == LicenseStatus.Valid)
                    {
                        ApplyActivation(snapshot.Activation);
                    }
                    else
                    {
                        CleanupActivation();
                    }
                }
                finally
                {
                    NotifyIfChanged();
                    gate.Release();
                }
            }
            catch (Exception ex)
            {
                // Start-up failures are reported and not rethrown, so a licensing fault does not
                // stop start-up.
                ExceptionsPubSub.Instance.RequestHandling(ex);
            }
        }

        /// <inheritdoc/>
        public async Task Deactivate()
        {
            await gate.WaitAsync().ConfigureAwait(false);
            try
            {
                EnsureBaselineSnapshot();

                // Runs before the stored licence is read, so the key source is told of the
                // deactivation even if removal fails below.
                productKeySource.Deactivated();

                LicenseSnapshot cachedLicense = offlineAnalysis.Validate();

                // A tampered or expired store is still removed; only an empty store is left as is.
                if (cachedLicense.Status != LicenseStatus.Missing)
                {
                    var cachedActivation = cachedLicense.Activation;
                    try
                    {
                        if (cachedActivation is not null)
                        {
                            activationApiClient.Deactivate(cachedActivation);
                        }

                        licenseStore.Remove();
                        Log.Info("Destroyed activation in Deactivate.");
                        activation = null;
                        ValidatedName = null;
                        LicenseRemaining = null;
                        Activated = false;
                        ProductKey = string.Empty;
                    }
                    catch (Exception e)
                    {
                        // On a failure the in-memory state is left as it was, but the change is
                        // still checked for in finally.
                        Log.Warn("Could not remove the stored licence in Deactivate.", e);
                    }
                }
            }
            finally
            {
                NotifyIfChanged();
                gate.Release();
            }
        }

        /// <summary>Records a trial's expiry if needed and loads the activation as activated.</summary>
        private void ApplyActivation(LicenseActivation cachedActivation)
        {
            if (cachedActivation.LicenseIsTrial)
            {
                SetTrialStartDateTimeInClientRegistry(cachedActivation.ProductName, cachedActivation.ExpiresOn.ToUniversalTime().ToString(CultureInfo.InvariantCulture));
            }

            LoadActivation(cachedActivation, true);
        }

        /// <summary>Loads an activation into the activation state.</summary>
        private void LoadActivation(LicenseActivation activation, bool activated)
        {
            this.Activated = activated;
            this.ValidatedName = activation.CustomerName;
            this.IsTrial = activation.LicenseIsTrial;
            this.activation = activation;
            // Blank keys are normalised to an empty string, so ProductKey is never null after a
            // load.
            this.ProductKey = string.IsNullOrWhiteSpace(activation.ProductKey) ? string.Empty : activation.ProductKey;
            // Tell the key source which key the product is now activated with.
            productKeySource.Activated(ProductKey);
            // Rounded up so that a part day still counts: 1.2 days left gives 2, and a licence
            // that expired 0.5 days ago gives 0.
            LicenseRemaining = (int)Math.Ceiling((activation.ExpiresOn.ToUniversalTime() - DateTimeProvider.UtcNow).TotalDays);
            return;
        }

        /// <summary>Internal clean-up of the activation state held.</summary>
        private void CleanupActivation()
        {
            Log.Debug("Cleanup activation state.");
            Activated = false;
            // The loaded activation, name and remaining days are kept; only the activated flag and
            // the key are cleared.
            ProductKey = string.Empty;
        }

        /// <summary>Sets the trial licence value in the registry.</summary>
        /// <param name="productId">Character id of product.</param>
        /// <param name="value">The trial expiry (UTC) as text; it is stored reversed.</param>
        private void SetTrialStartDateTimeInClientRegistry(string productId, string value)
        {
            string existingTrialValue = activationSettings.GetTrialSettingForProductId(productId);
            if (!string.IsNullOrEmpty(existingTrialValue))
            {
                // The first recorded trial expiry is kept, so a new trial activation cannot extend
                // it.
                return; // if existing trial already in system, don't overwrite
            }

            string reversedTrialExpireTime = new string(value.Reverse().ToArray());
            activationSettings.SetTrialSettingForProductId(productId, reversedTrialExpireTime);
        }
    }
}
