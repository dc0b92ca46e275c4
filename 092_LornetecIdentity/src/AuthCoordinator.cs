using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

using log4net;

using Microsoft.Identity.Client;
using Microsoft.Identity.Client.Broker;
using Microsoft.Identity.Client.Extensions.Msal;

using Lornetec.Utilities.NetStandard;

namespace Lornetec.Identity
{
    /// <summary>
    /// MSAL Entra ID coordinator. Public-client, organizations authority.
    ///
    /// On Windows 10 (build 17763 or later) outside a remote session this
    /// runs interactively through the WAM broker, reusing existing Windows
    /// sign-ins without a browser round-trip. When the broker is not usable,
    /// or a broker attempt fails for environmental reasons, it signs in over
    /// the system browser with a WithDefaultRedirectUri app.
    /// </summary>
    public sealed partial class AuthCoordinator : IAuthCoordinator, IInteractiveSignInController, IDisposable
    {
        /// <summary>
        /// The logger is named after the declaring type, so the three partial files all log under
        /// one name.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(MethodInfo.GetCurrentMethod()!.DeclaringType!);

        /// <summary>
        /// The reserved tenant identifier for the Microsoft consumer (personal
        /// MSA) home tenant. An account whose home tenant is this value is a
        /// consumer account, which the app's supported-accounts model rejects.
        /// </summary>
        public const string ConsumerMsaTenantId = "9188040d-6c67-4c5b-b112-36a304b66dad";
        /// <summary>
        /// Supplies the client id, cloud, cache file name, event names, counters and the behaviour
        /// switches read throughout; it is read and never replaced.
        /// </summary>
        private readonly IdentityClientProfile profile;

        // After this many consecutive silent-auth failures, interactive
        // requests that were not user-initiated are short-circuited for
        // EmergencyStopWindow so a stuck token loop doesn't hammer the
        // broker / STS.
        private const int EmergencyStopThreshold = 2;
        /// <summary>
        /// A failure older than this window no longer counts toward the stop; the next debounce
        /// check then resets the tracking.
        /// </summary>
        private static readonly TimeSpan EmergencyStopWindow = TimeSpan.FromMinutes(10);

        // Loud consent-missing message, shared by the silent short-circuit
        // (where the error code alone is too generic to act on) and the
        // interactive classification. Exposed as ConsentRequiredMessage so
        // the UI shows the same actionable text instead of raw
        // "AADSTS65001: ..." from the MSAL exception.
        public const string ConsentRequiredMessage =
            "Sign-in was not completed because consent was declined. " +
            "If your organisation requires admin approval for Lornetec, " +
            "ask your Microsoft 365 administrator to approve it, then try again.";

        // Error codes carried by MSAL exceptions when the broker rejects the
        // request before the OAuth flow begins (the broker did not run). Such
        // an attempt is retried against a dedicated system-browser PCA.
        //
        // MSAL also emits WAM-prefixed error codes that vary by OS build;
        // those are matched by prefix in IsBrokerOrRedirectFailure.
        private static readonly HashSet<string> BrokerOrRedirectMarkers = new HashSet<string>(StringComparer.Ordinal)
        {
            "broker_unavailable",
            "wam_failed",
            "wam_unavailable",
            "wam_no_account_match",
            "invalid_client",
            "wam_api_contract_violation",
        };

        // Serialises PCA construction (primary and fallback).
        private readonly SemaphoreSlim initLock = new SemaphoreSlim(1, 1);

        // Only one interactive sign-in runs at a time; the source of the
        // running one is kept so CancelInteractive can stop it.
        private readonly SemaphoreSlim interactiveLock = new SemaphoreSlim(1, 1);
        /// <summary>
        /// Holds the linked source of the running authorize and null between authorizes.
        /// CancelInteractive reads it without a lock, so it may see a source already disposed.
        /// </summary>
        private volatile CancellationTokenSource? interactiveCts;

        // Set by CancelInteractive() and cleared when an authorize starts.
        // Tells a user cancel apart from the interactive timeout: both reach
        // the attempt as OperationCanceledException, and only the
        // user-initiated one may be reported as Cancelled.
        private volatile bool interactiveAuthorizeCancelRequested;

        /// <summary>
        /// Changed only through SetInteractiveInFlight, so the flag and the
        /// InteractiveInFlightChanged event move together.
        /// </summary>
        private volatile bool interactiveInFlight;

        // Protected by initLock. Two PCA instances:
        //   pca           - primary; built WITH broker when the probe found a
        //                   usable one, WITHOUT otherwise.
        //   fallbackPca   - built WITHOUT broker, but WITH
        //                   WithDefaultRedirectUri(). Used when a broker
        //                   attempt fails. Created lazily on the first such
        //                   failure; reused for the rest of the session.
        private volatile IPublicClientApplication? pca;
        /// <summary>
        /// Built without the broker and registered on the same cache helper as pca, so accounts
        /// from either app show up in both caches.
        /// </summary>
        private IPublicClientApplication? fallbackPca;
        /// <summary>
        /// Null means persistence could not be verified and each app keeps its tokens in memory
        /// only.
        /// </summary>
        private MsalCacheHelper? cacheHelper;
        // Resolved once (first init) rather than read straight from the
        // settings source.
        private string? authorityOverride;
        /// <summary>
        /// Kept apart from authorityOverride because null is a valid resolved value: an unset
        /// override must not trigger another read.
        /// </summary>
        private bool authorityOverrideResolved;

        // Volatile so IsBrokerAvailableAsync can read without taking the
        // init lock. Set at PCA build time from ProbeBrokerAvailable, and
        // cleared when a broker attempt fails over to the system browser.
        private volatile bool brokerSupported;

        // Read through Volatile so threads see the state published by
        // EnsureInitialisedAsync.
        private bool initialised;

        // Debounce state for silent-failure backoff: consecutive failure
        // count, ticks of the last silent failure, and its reason.
        private int consecutiveSilentFailures;
        /// <summary>
        /// Stored as DateTime ticks so Interlocked can read and write it atomically; 0 means no
        /// failure has been recorded.
        /// </summary>
        private long lastSilentFailureTicks;
        /// <summary>
        /// Held as an int so it can go through Volatile.Read and Volatile.Write; it is read back as
        /// an AuthFailureReason.
        /// </summary>
        private int lastSilentFailureReasonValue;

        /// <summary>
        /// Not read by any code in these files.
        /// </summary>
        private static readonly TimeSpan BrokerDiscoveryTimeout = TimeSpan.FromSeconds(10);

        // Requested on every builder.
        private static readonly string[] ClientCapabilities = new[] { "cp1" };

        /// <summary>
        /// Nothing is built here: the apps and the cache are created lazily by
        /// EnsureInitialisedAsync on the first call that needs them.
        /// </summary>
        public AuthCoordinator(IdentityClientProfile profile)
        {
            // Starts at the same value ResetFailureTracking writes, so a fresh instance matches a
            // reset one.
            this.lastSilentFailureReasonValue = (int)AuthFailureReason.NoCachedAccount;
            this.profile = profile;
        }

        /// <summary>
        /// Reports whether an account is a Microsoft consumer (personal MSA)
        /// account, which the app does not support as a sign-in outcome.
        /// </summary>
        public static bool IsConsumerMsa(AccountInfo account)
        {
            // Throws if HomeTenantId is null; callers pass AccountInfo built with empty-string
            // fallbacks.
            return account.HomeTenantId.Equals(ConsumerMsaTenantId, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// The prefix checks accept any wam_ or WAM_provider_error_ code, not only the listed
        /// markers; matching is case-sensitive.
        /// </summary>
        private static bool IsBrokerOrRedirectFailure(string? errorCode)
        {
            return errorCode != null
                && (BrokerOrRedirectMarkers.Contains(errorCode)
                    || errorCode.StartsWith("WAM_provider_error_", StringComparison.Ordinal)
                    || errorCode.StartsWith("wam_", StringComparison.Ordinal));
        }

        /// <summary>
        /// Interactive-sign-in timeout, read from the profile so the
        /// authenticator can override the default via its side-load source.
        /// </summary>
        private TimeSpan InteractiveSignInTimeout => this.profile.InteractiveSignInTimeout;

        /// <summary>
        /// Resolves an interactive-sign-in timeout from a configured value,
        /// clamped to [60, 3600] seconds; anything unusable gives 5 minutes.
        /// </summary>
        public static TimeSpan ResolveSignInTimeout(string? configured, string settingName)
        {
            // Zero, negative and non-numeric values fall through to the default. For example "30"
            // clamps to 60 s and "7200" clamps to 3600 s.
            if (int.TryParse(configured, out int seconds) && seconds > 0)
            {
                int clamped = Math.Clamp(seconds, 60, 3600);
                if (clamped != seconds)
                {
                    log.Warn($"{settingName}={seconds} outside [60,3600]; clamping to {clamped}s");
                }
                return TimeSpan.FromSeconds(clamped);
            }
            // Null or blank means "not configured" and uses the default without a warning; only a
            // value that is present but unusable is logged.
            if (!string.IsNullOrWhiteSpace(configured))
            {
                log.Warn($"{settingName}='{configured}' is not a positive integer; using the 5-minute default");
            }
            return TimeSpan.FromMinutes(5);
        }

        /// <summary>
        /// Raised with true when an authorize goes into flight and false when
        /// it leaves flight, on whichever thread the coordinator happens to be
        /// running on. Handlers that touch UI state are responsible for
        /// marshalling to their own UI thread.
        /// </summary>
        public event Action<bool>? InteractiveInFlightChanged;

        /// <summary>
        /// Whether an authorize is currently awaiting the user.
        /// </summary>
        public bool IsInteractiveInFlight => this.interactiveInFlight;

        /// <summary>
        /// Cancels the authorize that is currently awaiting the user, and
        /// no-ops when none is. Safe from any thread: it touches only
        /// volatile state, never a lock.
        /// </summary>
        public void CancelInteractive()
        {
            // The flag is set before the cancel. Otherwise DescribeCancelledAttempt could see the
            // cancellation without the flag and report a timeout instead of Cancelled.
            this.interactiveAuthorizeCancelRequested = true;
            try
            {
                this.interactiveCts?.Cancel();
            }
            catch (ObjectDisposedException)
            {
                // The authorize finished and disposed its source between the
                // read and the cancel; there is nothing left to cancel.
            }
        }

        /// <summary>
        /// Runs on whichever thread calls it, both while the interactive lock is held and in the
        /// finally block that releases it.
        /// </summary>
        private void SetInteractiveInFlight(bool inFlight)
        {
            this.interactiveInFlight = inFlight;
            // The delegate is copied into a local once, so a subscriber added or removed during
            // the loop does not change this notification.
            Action<bool>? handlers = this.InteractiveInFlightChanged;
            if (handlers == null)
            {
                return;
            }
            // One throwing handler must not deny the rest the notification.
            foreach (Delegate handler in handlers.GetInvocationList())
            {
                try
                {
                    ((Action<bool>)handler)(inFlight);
                }
                catch (Exception ex)
                {
                    log.Warn("InteractiveInFlightChanged subscriber threw: " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Current emergency-stop failure reason, read lock-free.
        /// </summary>
        private AuthFailureReason LastSilentFailureReason =>
            (AuthFailureReason)Volatile.Read(ref this.lastSilentFailureReasonValue);

        /// <summary>
        /// Fires when the cached account set changes: a sign-out or a newly
        /// authorized account. Subscribers must not block.
        /// </summary>
        public event EventHandler<AccountsChangedEventArgs>? AccountsChanged;

        public async Task<Result<AuthResult, AuthFailureReason>> AcquireAsync(
            IReadOnlyCollection<string> scopes,
            IdentityAuthContext ctx,
            CancellationToken ct)
        {
            await this.EnsureInitialisedAsync(ct).ConfigureAwait(false);
            // pca is null after initialisation only if construction failed; EnsureInitialisedAsync
            // throws, rather than returning, when the client id is missing.
            if (this.pca == null)
            {
                return Result.Fail<AuthResult, AuthFailureReason>(AuthFailureReason.Unknown, "AuthCoordinator failed to initialise");
            }

            string[] scopeArray = scopes.ToArray();

            // Snapshot the reference so a concurrent fallback switch cannot
            // swap it mid-flight.
            IPublicClientApplication capturedPca = this.pca;

            // Attempt a silent acquisition when we have cached state, using
            // the preferred cached account when one is named.
            IList<IAccount> cachedAccounts = (await capturedPca.GetAccountsAsync().ConfigureAwait(false)).ToList();
            // The same method records tenant-routing matched or missed counters whenever a
            // preference is given.
            IAccount? account = this.SelectPreferredAccount(cachedAccounts, ctx.PreferredAccountHomeId);
            // The bail-out applies only when the cache holds accounts. With an empty cache the
            // request falls into the no-account branches, and may prompt if interactive sign-in is
            // allowed.
            if (!string.IsNullOrEmpty(ctx.PreferredAccountHomeId)
                && account == null
                && cachedAccounts.Count > 0)
            {
                // A preference was given but no cached account matches
                // (the preferred account isn't signed in). Bail out instead
                // of silently acquiring for another account.
                return Result.Fail<AuthResult, AuthFailureReason>(
                    AuthFailureReason.NoCachedAccount,
                    $"Requested {this.profile.DisplayName} account is not signed in; sign in to that account in Settings and retry.");
            }

            // A forced picker, or an outstanding claims challenge, routes
            // through the interactive authorize: silent re-acquisition would
            // return the cached token.
            if (account != null && string.IsNullOrEmpty(ctx.ClaimsChallenge) && !ctx.ForceAccountPicker)
            {
                try
                {
                    log.Debug($"[{this.profile.Events.AcquireStarted}] silent home={account.HomeAccountId?.Identifier ?? "?"}");
                    // The tenant override is applied to the silent request too, so the token comes
                    // from the requested tenant and not the account's home tenant.
                    var silent = capturedPca.AcquireTokenSilent(scopeArray, account);
                    if (!string.IsNullOrWhiteSpace(ctx.TenantId))
                    {
                        silent = silent.WithTenantId(ctx.TenantId!);
                    }
                    var silentResult = await silent.ExecuteAsync(ct).ConfigureAwait(false);

                    // Account-eligibility check: a consumer-MSA account is
                    // rejected.
                    var accepted = await this.AfterMsalAcquireAsync(capturedPca, silentResult).ConfigureAwait(false);
                    // A non-null value means the consumer-MSA guard rejected the account and
                    // already removed it from the cache; failure tracking is then left unchanged.
                    if (accepted != null)
                    {
                        return accepted;
                    }

                    // A success clears the emergency-stop state, so later interactive requests are
                    // no longer debounced.
                    this.ResetFailureTracking();
                    this.profile.Counters.AcquireSilentSucceeded();
                    log.Info($"[{this.profile.Events.AcquireSucceededSilent}] tenant={silentResult.TenantId}");
                    return Result.Ok<AuthResult, AuthFailureReason>(ToAuthResult(silentResult));
                }
                catch (MsalUiRequiredException ex)
                {
                    // Silent path indicates new credentials are needed.
                    this.RecordFailure(ClassifyFailure(ex));
                    this.profile.Counters.AcquireSilentFailed();
                    // When interactive sign-in is allowed this returns null and execution
                    // continues to the debounce check and the interactive path.
                    var described = DescribeSilentFailure(ex, ctx.AllowInteractive);
                    if (described != null)
                    {
                        return described;
                    }
                    // AllowInteractive=true: fall through to interactive.
                }
                catch (OperationCanceledException)
                {
                    // A silent cancel is reported as Cancelled and is not counted toward the
                    // emergency stop.
                    return Result.Cancelled<AuthResult, AuthFailureReason>();
                }
                catch (Exception ex)
                {
                    // Any other failure counts toward the emergency stop as well, including
                    // network errors.
                    AuthFailureReason reason = ClassifyFailure(ex);
                    this.RecordFailure(reason);
                    log.Warn($"[{this.profile.Events.AcquireFailedSilent}] {ex.Message}");

                    // With interactive sign-in allowed, execution falls through and the prompt is
                    // attempted despite the error.
                    if (!ctx.AllowInteractive)
                    {
                        return Result.Fail<AuthResult, AuthFailureReason>(reason, ex.Message, cause: ex);
                    }
                }
            }
            else if (!ctx.AllowInteractive)
            {
                // No cached account and non-interactive requested: fail fast
                // rather than open a prompt the user didn't ask for.
                return Result.Fail<AuthResult, AuthFailureReason>(AuthFailureReason.NoCachedAccount, "No cached account; interactive sign-in required");
            }

            // Interactive path. Debounce when recent silent failures suggest a
            // stuck loop. Consent-rooted reasons get the consent message.
            if (this.ShouldDebounceInteractive(ctx))
            {
                // The consecutive failure count is read here without Volatile, so the logged
                // number may lag the count the decision used.
                log.Info($"[{this.profile.Events.AcquireDebounced}] silent_failures={this.consecutiveSilentFailures} window_minutes={EmergencyStopWindow.TotalMinutes:F0}");
                this.profile.Counters.DebounceHit();
                var reason = this.LastSilentFailureReason;
                if (reason == AuthFailureReason.ConsentRequired)
                {
                    return Result.Fail<AuthResult, AuthFailureReason>(
                        AuthFailureReason.ConsentRequired,
                        ConsentRequiredMessage);
                }
                return Result.Fail<AuthResult, AuthFailureReason>(
                    AuthFailureReason.NoCachedAccount,
                    "Silent auth has failed repeatedly; please open Settings → Authorize to sign in");
            }

            // Waits here, and so serialises, while another interactive sign-in is showing; the
            // caller's token can abandon the wait.
            await this.interactiveLock.WaitAsync(ct).ConfigureAwait(false);
            // The linked source carries the caller's token, the timeout and CancelInteractive.
            // Only the caller's token and the cancel flag distinguish a real cancel from the
            // timeout.
            using (CancellationTokenSource interactiveSource = CancellationTokenSource.CreateLinkedTokenSource(ct))
            {
                CancellationToken interactiveToken = interactiveSource.Token;
                // Cleared only after the lock is taken, so a cancel aimed at the previous
                // authorize does not leak into this one.
                this.interactiveAuthorizeCancelRequested = false;
                this.interactiveCts = interactiveSource;
                // The timeout runs from here and covers both the broker attempt and any browser
                // retry, not each attempt separately.
                interactiveSource.CancelAfter(this.InteractiveSignInTimeout);
                try
                {
                    this.SetInteractiveInFlight(true);
                    // Resolved once and reused by both attempts, so the retry is parented to the
                    // same window.
                    nint hwnd = ResolveParentHwnd(ctx.ParentWindowHandle);

                    // When forcing an account picker, omit the account so the
                    // provider shows its picker rather than the previous one.
                    IAccount? selectedAccount = ctx.ForceAccountPicker ? null : account;

                    RunAttempt primary = await this.ExecuteInteractiveAttemptAsync(
                        capturedPca, scopeArray, selectedAccount, ctx.ClaimsChallenge, ctx.TenantId, hwnd, interactiveToken).ConfigureAwait(false);

                    if (primary.Outcome == AttemptOutcome.Succeeded)
                    {
                        var accepted = await this.AfterMsalAcquireAsync(capturedPca, primary.Result!).ConfigureAwait(false);
                        if (accepted != null)
                        {
                            return accepted;
                        }

                        this.ResetFailureTracking();
                        this.profile.Counters.AcquireInteractiveSucceeded();
                        log.Info($"[{this.profile.Events.AcquireSucceededInteractive}] tenant={primary.Result?.TenantId}");
                        // The account list is published only on an interactive success; a silent
                        // success does not change the cached account set.
                        List<AccountInfo> signedIn = (await capturedPca.GetAccountsAsync().ConfigureAwait(false)).Select(ToAccountInfo).ToList();
                        this.PublishAccountsChanged(signedIn);
                        return Result.Ok<AuthResult, AuthFailureReason>(ToAuthResult(primary.Result!));
                    }

                    if (primary.Outcome == AttemptOutcome.Cancelled)
                    {
                        return this.DescribeCancelledAttempt(primary.UserCancelled, ct);
                    }

                    // Only a broker failure is retried on the system browser; every other failure
                    // is returned as it stands.
                    if (primary.Outcome != AttemptOutcome.NeedsFallback)
                    {
                        this.profile.Counters.AcquireInteractiveFailed();
                        return Result.Fail<AuthResult, AuthFailureReason>(
                            primary.Exception != null ? ClassifyFailure(primary.Exception) : AuthFailureReason.InteractiveFailed,
                            primary.Exception != null ? DescribeInteractiveFailure(primary.Exception) : "Interactive sign-in failed",
                            cause: primary.Exception);
                    }

                    // The broker did not run: retry on the system-browser app.
                    log.Warn($"[{this.profile.Events.BrokerUnavailable}] error_code={primary.ErrorCode ?? "unknown"}; retrying with system browser");
                    // Cleared before the retry so IsBrokerAvailableAsync reports false from now
                    // on, whatever the retry's outcome.
                    this.brokerSupported = false;
                    this.profile.Counters.BrokerUnavailable();

                    // Uses the interactive token, so the timeout and CancelInteractive also cover
                    // building the fallback app.
                    IPublicClientApplication? retry = await this.GetFallbackPcaAsync(interactiveToken).ConfigureAwait(false);
                    if (retry == null)
                    {
                        return Result.Fail<AuthResult, AuthFailureReason>(
                            AuthFailureReason.BrokerUnavailable,
                            primary.Exception?.Message ?? "Broker unavailable and system-browser fallback could not be initialised",
                            cause: primary.Exception);
                    }

                    RunAttempt secondary = await this.ExecuteInteractiveAttemptAsync(
                        retry, scopeArray, selectedAccount, ctx.ClaimsChallenge, ctx.TenantId, hwnd, interactiveToken).ConfigureAwait(false);

                    if (secondary.Outcome == AttemptOutcome.Succeeded)
                    {
                        // Switched to the browser app only after it has succeeded, so later calls
                        // skip the broker for the rest of the session. The switch happens even if
                        // the guard below then rejects the account.
                        this.pca = retry;
                        var accepted = await this.AfterMsalAcquireAsync(retry, secondary.Result!).ConfigureAwait(false);
                        if (accepted != null)
                        {
                            return accepted;
                        }

                        this.ResetFailureTracking();
                        this.profile.Counters.AcquireInteractiveSucceeded();
                        log.Info($"[{this.profile.Events.AcquireSucceededInteractive}] tenant={secondary.Result?.TenantId} via=browser");
                        List<AccountInfo> signedIn = (await retry.GetAccountsAsync().ConfigureAwait(false)).Select(ToAccountInfo).ToList();
                        this.PublishAccountsChanged(signedIn);
                        return Result.Ok<AuthResult, AuthFailureReason>(ToAuthResult(secondary.Result!));
                    }

                    if (secondary.Outcome == AttemptOutcome.Cancelled)
                    {
                        return this.DescribeCancelledAttempt(secondary.UserCancelled, ct);
                    }

                    this.profile.Counters.AcquireInteractiveFailed();
                    // Classified directly rather than through ClassifyFailure, so a network error
                    // here is reported as InteractiveFailed.
                    AuthFailureReason fallbackReason = AuthFailureReason.InteractiveFailed;
                    if (secondary.Exception is MsalException msal)
                    {
                        if (IsConsentFailure(msal))
                        {
                            fallbackReason = AuthFailureReason.ConsentRequired;
                        }
                        else if (IsAccountNotInTenant(msal))
                        {
                            fallbackReason = AuthFailureReason.AccountNotInTenant;
                        }
                    }
                    return Result.Fail<AuthResult, AuthFailureReason>(
                        fallbackReason,
                        secondary.Exception != null ? DescribeInteractiveFailure(secondary.Exception) : "System-browser fallback failed",
                        cause: secondary.Exception);
                }
                finally
                {
                    // Cleared before the lock is released, so a CancelInteractive arriving after
                    // this cannot reach the next authorize's source.
                    this.interactiveCts = null;
                    this.SetInteractiveInFlight(false);
                    this.interactiveLock.Release();
                }
            }
        }

        public async Task<AccountInfo?> GetCurrentAccountAsync(CancellationToken ct)
        {
            await this.EnsureInitialisedAsync(ct).ConfigureAwait(false);
            if (this.pca == null)
            {
                return null;
            }

            IList<IAccount> accounts = (await this.pca.GetAccountsAsync().ConfigureAwait(false)).ToList();
            // With no preference this takes whatever AccountSelection.IndexOfPreferred picks from
            // the full list.
            IAccount? account = this.SelectPreferredAccount(accounts, null);
            return account == null ? null : ToAccountInfo(account);
        }

        public async Task<IReadOnlyList<AccountInfo>> GetAccountsAsync(CancellationToken ct)
        {
            await this.EnsureInitialisedAsync(ct).ConfigureAwait(false);
            if (this.pca == null)
            {
                return Array.Empty<AccountInfo>();
            }

            return (await this.pca.GetAccountsAsync().ConfigureAwait(false)).Select(ToAccountInfo).ToList();
        }

        /// <summary>
        /// Silent acquire of <see cref="IdentityClientProfile.ValidityProbeScopes"/> for one cached
        /// account; a failure on the broker app is re-checked on the system-browser app.
        /// </summary>
        public async Task<AccountValidity> CheckAccountValidityAsync(string homeAccountId, CancellationToken ct)
        {
            await this.EnsureInitialisedAsync(ct).ConfigureAwait(false);
            DateTimeOffset now = DateTimeOffset.UtcNow;
            if (this.pca == null)
            {
                this.profile.Counters.ValidityProbeUnknown();
                return new AccountValidity(homeAccountId, AccountValidityStatus.Unknown, now, "AuthCoordinator failed to initialise");
            }

            IPublicClientApplication capturedPca = this.pca;
            bool viaBroker = this.brokerSupported;
            try
            {
                IAccount? account = (await capturedPca.GetAccountsAsync().ConfigureAwait(false))
                    .FirstOrDefault(a => string.Equals(a.HomeAccountId?.Identifier, homeAccountId, StringComparison.Ordinal));
                if (account == null)
                {
                    this.profile.Counters.ValidityProbeInvalid();
                    return new AccountValidity(homeAccountId, AccountValidityStatus.Invalid, now, "Account not in cache");
                }

                await capturedPca.AcquireTokenSilent(this.profile.ValidityProbeScopes, account).ExecuteAsync(ct).ConfigureAwait(false);
                this.profile.Counters.ValidityProbeValid();
                return new AccountValidity(homeAccountId, AccountValidityStatus.Valid, now, null);
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception ex) when (viaBroker)
            {
                return await this.ProbeValidityWithFallbackAsync(homeAccountId, now, ex, ct).ConfigureAwait(false);
            }
            catch (MsalUiRequiredException ex)
            {
                this.profile.Counters.ValidityProbeInvalid();
                return new AccountValidity(homeAccountId, AccountValidityStatus.Invalid, now, ex.Message);
            }
            catch (Exception ex) when (IsTransient(ex))
            {
                this.profile.Counters.ValidityProbeUnknown();
                return new AccountValidity(homeAccountId, AccountValidityStatus.Unknown, now, ex.Message);
            }
            catch (Exception ex)
            {
                this.profile.Counters.ValidityProbeInvalid();
                return new AccountValidity(homeAccountId, AccountValidityStatus.Invalid, now, ex.Message);
            }
        }

        /// <summary>
        /// Re-checks an account against the system-browser app after the
        /// primary probe failed with <paramref name="primary"/>.
        /// </summary>
        private async Task<AccountValidity> ProbeValidityWithFallbackAsync(
            string homeAccountId,
            DateTimeOffset now,
            Exception primary,
            CancellationToken ct)
        {
            try
            {
                IPublicClientApplication? fallback = await this.GetFallbackPcaAsync(ct).ConfigureAwait(false);
                if (fallback == null)
                {
                    this.profile.Counters.ValidityProbeInvalid();
                    return new AccountValidity(homeAccountId, AccountValidityStatus.Invalid, now, primary.Message);
                }

                // Account ids are matched by ordinal comparison, the same way as in SignOutAsync
                // and the MSA guard.
                IAccount? account = (await fallback.GetAccountsAsync().ConfigureAwait(false))
                    .FirstOrDefault(a => string.Equals(a.HomeAccountId?.Identifier, homeAccountId, StringComparison.Ordinal));
                if (account == null)
                {
                    this.profile.Counters.ValidityProbeInvalid();
                    return new AccountValidity(homeAccountId, AccountValidityStatus.Invalid, now, "Account not in fallback cache");
                }

                // The token is discarded; only whether a silent acquire still succeeds matters to
                // the probe.
                await fallback.AcquireTokenSilent(this.profile.ValidityProbeScopes, account).ExecuteAsync(ct).ConfigureAwait(false);
                this.profile.Counters.ValidityProbeValid();
                return new AccountValidity(homeAccountId, AccountValidityStatus.Valid, now, null);
            }
            catch (MsalUiRequiredException ex)
            {
                this.profile.Counters.ValidityProbeInvalid();
                return new AccountValidity(homeAccountId, AccountValidityStatus.Invalid, now, ex.Message);
            }
            catch (Exception ex) when (IsTransient(ex))
            {
                this.profile.Counters.ValidityProbeUnknown();
                return new AccountValidity(homeAccountId, AccountValidityStatus.Unknown, now, ex.Message);
            }
            catch
            {
                // Any other error is reported with the primary probe's message, not the message of
                // this exception.
                this.profile.Counters.ValidityProbeInvalid();
                return new AccountValidity(homeAccountId, AccountValidityStatus.Invalid, now, primary.Message);
            }
        }

        /// <summary>
        /// Removes the cached account named by <paramref name="homeAccountId"/>,
        /// or every cached account when it is null. Only a full sign-out
        /// resets the emergency-stop counters.
        /// </summary>
        public async Task<Result<bool, AuthFailureReason>> SignOutAsync(string? homeAccountId, CancellationToken ct)
        {
            await this.EnsureInitialisedAsync(ct).ConfigureAwait(false);
            if (this.pca == null)
            {
                return Result.Fail<bool, AuthFailureReason>(AuthFailureReason.Unknown, "Not initialised");
            }

            try
            {
                List<IAccount> accounts = (await this.pca.GetAccountsAsync().ConfigureAwait(false)).ToList();
                foreach (IAccount account in accounts)
                {
                    // A null id removes every account; an id that matches nothing removes none,
                    // and is still reported as a success.
                    if (homeAccountId != null
                        && !string.Equals(account.HomeAccountId?.Identifier, homeAccountId, StringComparison.Ordinal))
                    {
                        continue;
                    }
                    // Removal uses only the current primary app; both apps share the cache helper
                    // when persistence works.
                    await this.pca.RemoveAsync(account).ConfigureAwait(false);
                }

                if (homeAccountId == null)
                {
                    // A single-account sign-out keeps the failure counters, so a debounce already
                    // running stays in force.
                    this.ResetFailureTracking();
                }
                this.profile.Counters.SignOutScoped();
                log.Info($"[{this.profile.Events.SignedOut}] scope={(homeAccountId == null ? "all" : "single")}");

                List<AccountInfo> remaining = (await this.pca.GetAccountsAsync().ConfigureAwait(false)).Select(ToAccountInfo).ToList();
                this.PublishAccountsChanged(remaining);
                return Result.Ok<bool, AuthFailureReason>(true);
            }
            catch (Exception ex)
            {
                return Result.Fail<bool, AuthFailureReason>(AuthFailureReason.Unknown, ex.Message, cause: ex);
            }
        }

        private static AccountInfo ToAccountInfo(IAccount account)
        {
            // The tenant id appears twice: the home tenant also fills the fourth field, the one
            // IsConsumerMsa checks.
            return new AccountInfo(
                account.Username ?? string.Empty,
                account.HomeAccountId?.TenantId ?? string.Empty,
                account.HomeAccountId?.Identifier ?? string.Empty,
                account.HomeAccountId?.TenantId ?? string.Empty);
        }

        private IAccount? SelectPreferredAccount(IList<IAccount> accounts, string? preferredHomeAccountId)
        {
            var homeIds = new List<string>(accounts.Count);
            foreach (IAccount account in accounts)
            {
                homeIds.Add(account.HomeAccountId?.Identifier ?? string.Empty);
            }

            int? index = AccountSelection.IndexOfPreferred(homeIds, preferredHomeAccountId);
            if (!string.IsNullOrEmpty(preferredHomeAccountId))
            {
                if (index.HasValue)
                {
                    this.profile.Counters.TenantRoutingMatched();
                }
                else
                {
                    this.profile.Counters.TenantRoutingMissed();
                }
            }

            return index.HasValue ? accounts[index.Value] : null;
        }

        public Task<bool> IsBrokerAvailableAsync(CancellationToken ct)
        {
            // Returns the probe result, or false after a broker attempt has failed over; it does
            // not initialise the apps.
            return Task.FromResult(this.brokerSupported);
        }

        string IAuthCoordinator.ConsentRequiredMessage => ConsentRequiredMessage;

        private async Task EnsureInitialisedAsync(CancellationToken ct)
        {
            // Fast path without the lock; the Volatile.Write at the end makes pca and cacheHelper
            // visible before this reads true.
            if (Volatile.Read(ref this.initialised)) return;

            await this.initLock.WaitAsync(ct).ConfigureAwait(false);
            try
            {
                // Checked again under the lock because another caller may have finished
                // initialising while this one waited.
                if (this.initialised) return;

                string? clientId = this.profile.ClientIdSource();
                if (string.IsNullOrWhiteSpace(clientId))
                {
                    log.Error($"{this.profile.ClientIdSettingName} is not configured. {this.profile.DisplayName} auth will not work. Check that release config transforms applied or that App.config has been patched.");
                    // This throw leaves initialised false, so every later call tries again and
                    // fails again until a client id is configured.
                    throw new InvalidOperationException($"{this.profile.ClientIdSettingName} is not configured");
                }

                var cloudInstance = this.profile.CloudInstanceSource();
                string? authority = this.GetAuthorityOverride();

                // The probe runs once per instance; a later change of session or OS is not
                // detected.
                this.brokerSupported = ProbeBroker();

                this.cacheHelper = await this.CreateCacheHelperAsync("MSAL").ConfigureAwait(false);

                this.pca = BuildPublicClientApplication(clientId, cloudInstance, authority, this.brokerSupported);

                // Registered before initialised is published, so no acquire can run against an app
                // whose cache is not yet attached.
                this.cacheHelper?.RegisterCache(this.pca.UserTokenCache);
                Volatile.Write(ref this.initialised, true);
                log.Info($"[{this.profile.Events.Initialised}] cloud={cloudInstance} broker={this.brokerSupported} " + $"cache={(this.cacheHelper == null ? "in-memory" : "persisted")}");

                clientId = null;
                authority = null;
            }
            finally
            {
                this.initLock.Release();
            }
        }

        private string? GetAuthorityOverride()
        {
            if (this.authorityOverrideResolved)
            {
                return this.authorityOverride;
            }
            this.authorityOverride = this.profile.AuthorityOverrideSource?.Invoke();
            this.authorityOverrideResolved = true;
            return this.authorityOverride;
        }

        /// <summary>
        /// Returns the system-browser app, building it on first use.
        /// </summary>
        private async Task<IPublicClientApplication?> GetFallbackPcaAsync(CancellationToken ct)
        {
            // Read outside the lock; a stale null only leads to the re-check below, and never to a
            // second app.
            if (this.fallbackPca != null)
            {
                return this.fallbackPca;
            }

            await this.initLock.WaitAsync(ct).ConfigureAwait(false);
            try
            {
                if (this.fallbackPca != null)
                {
                    return this.fallbackPca;
                }

                string? clientId = this.profile.ClientIdSource();
                if (string.IsNullOrWhiteSpace(clientId))
                {
                    return null;
                }

                var cloudInstance = this.profile.CloudInstanceSource();
                // Reuses the primary cache helper when one exists, so both apps read the same
                // persisted accounts.
                if (this.cacheHelper == null)
                {
                    this.cacheHelper = await this.CreateCacheHelperAsync("Browser-fallback").ConfigureAwait(false);
                }

                this.fallbackPca = BuildPublicClientApplication(
                    clientId, cloudInstance, this.GetAuthorityOverride(), brokerEnabled: false);

                // If persistence failed, this app keeps its own in-memory cache and does not see
                // accounts cached by pca.
                this.cacheHelper?.RegisterCache(this.fallbackPca.UserTokenCache);
                return this.fallbackPca;
            }
            finally
            {
                this.initLock.Release();
            }
        }

        /// <summary>
        /// Splits an authority override into the instance root and the tenant
        /// beneath it. A URL that names more than a tenant, or is not an
        /// absolute https URL, is unusable and falls back to the configured
        /// cloud instance.
        /// </summary>
        internal static (string Instance, string Tenant)? SplitAuthorityOverride(string? authority)
        {
            if (string.IsNullOrWhiteSpace(authority))
                return null;

            if (!Uri.TryCreate(authority.Trim(), UriKind.Absolute, out Uri? uri)
                || !uri.Scheme.Equals(Uri.UriSchemeHttps, StringComparison.OrdinalIgnoreCase))
            {
                log.Warn($"Authority override '{authority}' is not an absolute https URL; using the configured cloud instance");
                return null;
            }

            string tenant = uri.AbsolutePath.Trim('/');
            if (tenant.Contains('/'))
            {
                log.Warn($"Authority override '{authority}' names more than a tenant; using the configured cloud instance");
                return null;
            }

            // GetLeftPart(Authority) keeps the scheme, host and any non-default port, and drops
            // any query or fragment.
            return (Instance: uri.GetLeftPart(UriPartial.Authority),
                Tenant: tenant.Length == 0 ? "organizations" : tenant);
        }

        /// <summary>
        /// Builds a PCA: with the WAM broker when <paramref name="brokerEnabled"/>,
        /// otherwise a system-browser app with the default redirect URI.
        /// </summary>
        private static IPublicClientApplication BuildPublicClientApplication(
            string clientId,
            AzureCloudInstance cloudInstance,
            string? authorityOverride,
            bool brokerEnabled)
        {
            var builder = PublicClientApplicationBuilder
                .Create(clientId)
                .WithClientCapabilities(ClientCapabilities);
            var authorityTarget = SplitAuthorityOverride(authorityOverride);
            // The third argument turns on authority validation for both the override and the
            // cloud-instance authority.
            builder = authorityTarget.HasValue
                ? builder.WithAuthority(authorityTarget.Value.Instance, authorityTarget.Value.Tenant, true)
                : builder.WithAuthority(cloudInstance, "organizations", true);
            if (brokerEnabled)
            {
                // Native WAM; the window handle is supplied per call via
                // WithParentActivityOrWindow in the interactive builder.
                // Title is what WAM shows as the consent-dialog source name.
                var brokerOptions = new BrokerOptions(BrokerOptions.OperatingSystems.Windows)
                {
                    Title = "Lornetec",
                };
                builder = builder.WithBroker(brokerOptions);
            }
            else
            {
                // The default redirect URI is set only on the non-broker app, since the broker
                // does not use it.
                builder = builder.WithDefaultRedirectUri();
            }
            return builder.Build();
        }

        internal static StorageCreationProperties BuildCacheStorageProperties(
            string cacheFileName,
            bool isMacOs)
        {
            // Directory and file name apply on every OS; only the protection of the stored cache
            // differs.
            var builder = new StorageCreationPropertiesBuilder(cacheFileName, ResolveCacheDirectory(isMacOs));

            // On Mac the cache lives in the Keychain; Windows uses DPAPI.
            if (isMacOs)
            {
                builder = builder.WithMacKeyChain("com.lornetec.msal", "MSALCache");
            }

            return builder.Build();
        }

        /// <summary>
        /// Creates the persistent token cache, or returns null (in-memory
        /// cache) when persistence cannot be verified.
        /// </summary>
        private async Task<MsalCacheHelper?> CreateCacheHelperAsync(string context)
        {
            try
            {
                MsalCacheHelper helper = await MsalCacheHelper.CreateAsync(
                    BuildCacheStorageProperties(this.profile.CacheFileName, OperatingSystem.IsMacOS())).ConfigureAwait(false);
                // Checks that the store actually works, so an environment where it cannot be used
                // drops to the in-memory cache instead of failing later.
                helper.VerifyPersistence();
                return helper;
            }
            catch (MsalCachePersistenceException ex)
            {
                log.Warn(context + " cache persistence failed; using in-memory cache: " + ex.Message);
                return null;
            }
        }

        private static string ResolveCacheDirectory(bool isMacOs)
        {
            if (!isMacOs)
            {
                return MsalCacheHelper.UserRootDirectory;
            }
            return Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.UserProfile),
                "Library",
                "Application Support",
                "Lornetec");
        }

        private static bool ProbeBroker()
        {
            return ProbeBrokerAvailable(OperatingSystem.IsWindows());
        }

        /// <summary>
        /// The WAM broker is used on Windows 10 build 17763 or later, outside
        /// a remote (RDP / Citrix) session.
        /// </summary>
        internal static bool ProbeBrokerAvailable(bool isWindows)
        {
            if (!isWindows)
            {
                return false;
            }
            try
            {
                // Remote sessions always use the browser: RDP and Citrix sessions are detected by
                // the SESSIONNAME prefix.
                if (IsRemoteSession())
                {
                    return false;
                }
                Version version = Environment.OSVersion.Version;
                // Both parts are checked separately, so only the build number is compared once the
                // major version is 10 or higher.
                return version.Major >= 10 && version.Build >= 17763;
            }
            catch
            {
                return false;
            }
        }

        internal static bool IsRemoteSession()
        {
            string? sessionName = Environment.GetEnvironmentVariable("SESSIONNAME");
            if (string.IsNullOrEmpty(sessionName))
            {
                return false;
            }
            return sessionName.StartsWith("ICA-", StringComparison.OrdinalIgnoreCase)
                || sessionName.StartsWith("RDP-", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Runs one interactive attempt against <paramref name="app"/>. A
        /// broker failure on the primary broker app is reported as
        /// NeedsFallback so the caller can retry on the system browser.
        /// </summary>
        private async Task<RunAttempt> ExecuteInteractiveAttemptAsync(
            IPublicClientApplication app,
            string[] scopes,
            IAccount? account,
            string? claimsChallenge,
            string? tenantId,
            nint hwnd,
            CancellationToken ct)
        {
            // The broker is used only by the current primary app while brokerSupported is true.
            // After a fallback switch both conditions fail, and the browser prompt applies.
            bool viaBroker = ReferenceEquals(app, this.pca) && this.brokerSupported;
            try
            {
                var builder = app.AcquireTokenInteractive(scopes).WithAccount(account);
                if (hwnd != IntPtr.Zero)
                {
                    builder = builder.WithParentActivityOrWindow(hwnd);
                }
                if (!viaBroker)
                {
                    // The browser path always shows the account picker.
                    builder = builder.WithPrompt(Prompt.SelectAccount);
                }
                if (!string.IsNullOrEmpty(claimsChallenge))
                {
                    builder = builder.WithClaims(claimsChallenge);
                }
                if (!string.IsNullOrWhiteSpace(tenantId))
                {
                    builder = builder.WithTenantId(tenantId);
                }

                AuthenticationResult result = await builder.ExecuteAsync(ct).ConfigureAwait(false);
                return RunAttempt.Success(result);
            }
            catch (MsalClientException ex) when (ex.ErrorCode == "authentication_canceled")
            {
                log.Info($"[{this.profile.Events.AcquireCancelled}] user cancelled");
                return RunAttempt.Cancelled(true);
            }
            catch (OperationCanceledException)
            {
                return RunAttempt.Cancelled(false);
            }
            catch (MsalServiceException ex) when (viaBroker && IsBrokerOrRedirectFailure(ex.ErrorCode))
            {
                log.Warn($"[{this.profile.Events.BrokerUnavailable}] code={ex.ErrorCode} message={ex.Message} additional={FlattenAdditionalData(ex.AdditionalExceptionData)}");
                return RunAttempt.NeedsFallback(ex.ErrorCode, ex);
            }
            catch (MsalClientException ex) when (viaBroker && IsBrokerOrRedirectFailure(ex.ErrorCode))
            {
                log.Warn($"[{this.profile.Events.BrokerUnavailable}] code={ex.ErrorCode} message={ex.Message}");
                return RunAttempt.NeedsFallback(ex.ErrorCode, ex);
            }
            catch (MsalServiceException ex) when (viaBroker && !IsAccountNotInTenant(ex) && !IsConsentFailure(ex))
            {
                log.Warn($"[{this.profile.Events.BrokerUnavailable}] broker svc-exception code={ex.ErrorCode}; falling back to browser. additional={FlattenAdditionalData(ex.AdditionalExceptionData)}");
                return RunAttempt.NeedsFallback(ex.ErrorCode ?? "broker_service_exception", ex);
            }
            catch (Exception ex)
            {
                string additional = ex is MsalException msal ? FlattenAdditionalData(msal.AdditionalExceptionData) : "(n/a)";
                log.Error($"[{this.profile.Events.AcquireFailedInteractive}] {ex.Message} additional={additional}", ex);
                return RunAttempt.Failed(ex);
            }
        }

        /// <summary>
        /// Disposes only the locks; the apps, the cache helper and any in-flight source are not
        /// disposed here.
        /// </summary>
        public void Dispose()
        {
            this.initLock.Dispose();
            this.interactiveLock.Dispose();
        }

        private enum AttemptOutcome
        {
            Succeeded,
            Cancelled,
            NeedsFallback,
            Failed,
        }

        /// <summary>
        /// Outcome of one interactive attempt.
        /// </summary>
        private readonly struct RunAttempt
        {
            private RunAttempt(AttemptOutcome outcome, AuthenticationResult? result, Exception? exception, string? errorCode, bool userCancelled = false)
            {
                this.Outcome = outcome;
                this.Result = result;
                this.Exception = exception;
                this.ErrorCode = errorCode;
                this.UserCancelled = userCancelled;
            }

            public AttemptOutcome Outcome { get; }

            public AuthenticationResult? Result { get; }

            public Exception? Exception { get; }

            public string? ErrorCode { get; }

            public bool UserCancelled { get; }

            public static RunAttempt Success(AuthenticationResult result)
            {
                return new RunAttempt(AttemptOutcome.Succeeded, result, null, null, false);
            }

            public static RunAttempt Cancelled(bool userCancelled = false)
            {
                return new RunAttempt(AttemptOutcome.Cancelled, null, null, null, userCancelled);
            }

            public static RunAttempt NeedsFallback(string errorCode, Exception exception)
            {
                return new RunAttempt(AttemptOutcome.NeedsFallback, null, exception, errorCode, false);
            }

            public static RunAttempt Failed(Exception exception)
            {
                return new RunAttempt(AttemptOutcome.Failed, null, exception, null, false);
            }
        }
    }
}
