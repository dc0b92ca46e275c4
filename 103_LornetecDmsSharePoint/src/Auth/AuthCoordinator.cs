/*
 * Obtains access tokens for SharePoint and Microsoft Graph through MSAL as a public client, tracks
 * the signed-in accounts, and reports each outcome as a Result carrying an AuthFailureReason.
 * Every public entry point first runs EnsureInitializedAsync, which builds one PCA (broker-backed
 * when the startup probe allows it) and attaches a persisted or in-memory token cache.
 * AcquireAsync picks a cached account, tries a silent acquire, may refuse after repeated silent
 * failures, then runs at most one interactive flow at a time under a watchdog. A broker failure
 * triggers a second attempt on a lazily built system-browser PCA, which becomes the primary one
 * when it succeeds. Tokens from consumer accounts are rejected and their account removed. Shared
 * state is the current PCA, the broker flag, the silent-failure streak and the interactive cancel
 * source, which CancelInteractive reads from other threads.
 */
using System.Configuration;
using System.Diagnostics;
using System.Net.Http;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using Lornetec.Dms.SharePoint.Common;
using Lornetec.Dms.SharePoint.Telemetry;
using log4net;
using Microsoft.Identity.Client;
using Microsoft.Identity.Client.Broker;
using Microsoft.Identity.Client.Extensions.Msal;

namespace Lornetec.Dms.SharePoint.Auth;

/// <summary>
/// Public-client MSAL wrapper using WAM/broker when available and the system browser as fallback.
/// Tokens are kept in a persisted MSAL cache when persistence is available, otherwise in memory.
/// </summary>
/// <remarks>
/// On Windows we ask MSAL.NET to use the Microsoft Authentication Broker. If the broker
/// is unavailable on the user's machine, MSAL surfaces a well-known error and we
/// transparently fall back to the system-browser flow.
/// </remarks>
public sealed class AuthCoordinator : IAuthCoordinator, IInteractiveSignInController, IDisposable
{
    private static readonly ILog Logger = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod()!.DeclaringType!);

    /// <summary>
    /// Microsoft's tenant-ID marker for consumer (MSA) accounts — personal
    /// Hotmail / Outlook / Live sign-ins.
    /// </summary>
    public const string ConsumerMsaTenantId = "9188040d-6c67-4c5b-b112-36a304b66dad";

    /// <summary>
    /// <c>true</c> when the supplied account belongs to a Microsoft personal
    /// account rather than an Azure AD work or school tenant. We compare the
    /// account's tenant id with <see cref="ConsumerMsaTenantId"/> and also check
    /// the tenant suffix of the <c>homeAccountId</c>.
    /// </summary>
    public static bool IsConsumerMsa(AccountInfo account)
        => account.TenantId.Equals(ConsumerMsaTenantId, StringComparison.OrdinalIgnoreCase)
           || account.HomeAccountId.EndsWith("." + ConsumerMsaTenantId, StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Silent failures older than this stop counting: ShouldDebounceInteractive reports them as
    /// expired and the streak is reset, so a background caller is refused interactive sign-in only
    /// until ten minutes have passed since the last recorded failure.
    /// </summary>
    private static readonly TimeSpan AuthFailureDebounceWindow = TimeSpan.FromMinutes(10);

    /// <summary>
    /// Resolve the sign-in watchdog window from the raw <c>SharePointSignInTimeoutSeconds</c>
    /// App.config value. Missing / non-positive → 5 minutes; positive out-of-range values
    /// → clamped into 60–3600. Internal for unit tests.
    /// </summary>
    internal static TimeSpan ResolveSignInTimeout(string? configured)
    {
        // Only a positive integer takes this branch; zero, negatives and unparsable text fall
        // through to the default. Examples: "900" gives 900 s, "30" is raised to 60 s and "7200"
        // is cut to 3600 s, the last two with a warning.
        if (int.TryParse(configured, out var parsed) && parsed > 0)
        {
            var clamped = Math.Clamp(parsed, 60, 3600);
            // A warning is logged only when clamping changed the value, so in-range settings stay
            // silent.
            if (clamped != parsed)
            {
                Logger.Warn(
                    $"SharePointSignInTimeoutSeconds={parsed} outside [60,3600]; clamping to {clamped}s");
            }
            return TimeSpan.FromSeconds(clamped);
        }
        // A missing or blank setting falls back quietly; text that is present but not a positive
        // integer, such as "0", "-5" or "abc", is warned about before the same 5-minute default is
        // used.
        if (!string.IsNullOrWhiteSpace(configured))
        {
            Logger.Warn(
                $"SharePointSignInTimeoutSeconds='{configured}' is not a positive integer; " +
                "using the 5-minute default");
        }
        return TimeSpan.FromMinutes(5);
    }

    // ── Error classification ─────────────────────────────────────────────

    /// <summary>
    /// Errors that mean "the broker isn't usable right now" — fall back to the
    /// system browser.
    /// </summary>
    private static readonly HashSet<string> BrokerFallbackErrors = new(StringComparer.Ordinal)
    {
        "broker_unavailable",
        "wam_failed",
        "wam_unavailable",
        "wam_no_account_match",
        "invalid_client",
        "wam_api_contract_violation",
    };

    /// <summary>
    /// Returns <c>true</c> when the supplied error code (or any of its
    /// WAM-prefixed variants) means the broker isn't usable and we should
    /// fall back to the system browser.
    /// </summary>
    private static bool IsBrokerFallbackError(string? errorCode)
        => errorCode is not null &&
           (BrokerFallbackErrors.Contains(errorCode) ||
            errorCode.StartsWith("WAM_provider_error_", StringComparison.Ordinal) ||
            errorCode.StartsWith("wam_", StringComparison.Ordinal));

    // ── Locks ────────────────────────────────────────────────────────────

    private readonly SemaphoreSlim _initLock = new(1, 1);
    /// <summary>
    /// _authLock admits one interactive flow at a time across all callers and is not taken by
    /// silent acquires; _initLock guards both first-time initialisation and creation of the
    /// fallback PCA.
    /// </summary>
    private readonly SemaphoreSlim _authLock = new(1, 1);

    // ── State ────────────────────────────────────────────────────────────

    // ── Human sign-in watchdog state ─────────────────────────────────────
    // A single timeout bounds how long the interactive broker/browser flow may
    // run. When it fires the in-flight AcquireTokenInteractive is cancelled.
    // The window is configurable via <c>SharePointSignInTimeoutSeconds</c> in
    // App.config (60–3600s, default 5 minutes).

    // The interactive cancel-source slot is set at flow start and cleared in the
    // finally; CancelInteractive may read it from another thread.
    private volatile CancellationTokenSource? _interactiveCts;

    /// <summary>
    /// Read once when the type is initialised, so a changed SharePointSignInTimeoutSeconds value
    /// only takes effect in a new process. The same bound covers the broker attempt and any browser
    /// retry together, since both run on one cancellation token.
    /// </summary>
    private static readonly TimeSpan SignInCompletionBound =
        ResolveSignInTimeout(ConfigurationManager.AppSettings["SharePointSignInTimeoutSeconds"]);

    /// <summary>
    /// Set when the caller's <c>CancelInteractive()</c> explicitly requests cancellation
    /// so a cancelled flow surfaces <c>Cancelled</c> instead of <c>InteractiveFailed</c>.
    /// </summary>
    private volatile bool _cancelInteractiveRequested;

    /// <summary>
    /// Backs IsInteractiveInFlight; it is written only through SetInteractiveInFlight, so the flag
    /// and the event stay in step.
    /// </summary>
    private volatile bool _interactiveInFlight;

    /// <summary>
    /// Volatile because AcquireAsync may swap in the browser PCA after a broker failure while other
    /// calls read it; once initialisation succeeds it is never set back to null.
    /// </summary>
    private volatile IPublicClientApplication? _pca;
    /// <summary>
    /// Built at most once by TryCreateFallbackPcaAsync and then reused; it stays null until the
    /// broker fails or a validity probe needs it.
    /// </summary>
    private IPublicClientApplication? _fallbackPca;
    /// <summary>
    /// Both PCAs register their UserTokenCache with this one helper, so both read and write the
    /// same persisted file. Null means persistence failed and the PCA keeps MSAL's per-instance
    /// in-memory cache.
    /// </summary>
    private MsalCacheHelper? _cacheHelper;
    /// <summary>
    /// Starts as the startup probe result and is cleared after the first broker failure; nothing in
    /// this class sets it back to true.
    /// </summary>
    private volatile bool _brokerAvailable;
    /// <summary>
    /// Set only after the PCA and cache are fully built, and read with Volatile so the lock-free
    /// check in EnsureInitializedAsync sees a complete setup.
    /// </summary>
    private bool _initialized;

    /// <summary>
    /// Length of the current silent-failure streak, paired with the UTC ticks of its latest
    /// failure, where 0 ticks means none recorded. Both change through Interlocked because silent
    /// acquires run concurrently without _authLock.
    /// </summary>
    private int _consecutiveSilentFailures;
    private long _lastSilentFailureUtcTicks;

    /// <summary>
    /// Bounds only the primary validity probe; when it fires, the cancellation counts as transient
    /// and the account is reported Unknown rather than Invalid.
    /// </summary>
    private static readonly TimeSpan ProbeTimeout = TimeSpan.FromSeconds(10);
    private static readonly string[] ClientCapabilities = { "cp1" };

    // ── IInteractiveSignInController ─────────────────────────────────────

    /// <inheritdoc />
    public event Action<bool>? InteractiveInFlightChanged;

    /// <inheritdoc />
    public bool IsInteractiveInFlight => _interactiveInFlight;

    /// <inheritdoc />
    /// <remarks>
    /// Latches <c>_cancelInteractiveRequested</c> so the interactive-branch cancel handler
    /// reports a clean <c>Cancelled</c> rather than <c>InteractiveFailed</c>, then
    /// cancels the live CTS. Idempotent — called after the flow has finished it's a no-op.
    /// </remarks>
    public void CancelInteractive()
    {
        // Set before cancelling, so when the flow observes the cancellation
        // HandleInteractiveTimeout already sees the flag and reports Cancelled rather than a
        // timeout. The next AcquireAsync clears it, so a call made while nothing is running has no
        // lasting effect.
        _cancelInteractiveRequested = true;
        // The slot may be null when no flow runs, or hold a source already disposed by
        // AcquireAsync's outer finally; the null-conditional covers the first case and the catch
        // the second.
        try { _interactiveCts?.Cancel(); }
        catch (ObjectDisposedException) { /* raced the finally disposer */ }
    }

    /// <summary>
    /// Raises the event on the calling thread and invokes each subscriber separately, so one that
    /// throws is logged and the rest are still called.
    /// </summary>
    private void SetInteractiveInFlight(bool inFlight)
    {
        _interactiveInFlight = inFlight;
        var handler = InteractiveInFlightChanged;
        if (handler is null) return;
        foreach (Action<bool> subscriber in handler.GetInvocationList())
        {
            try { subscriber(inFlight); }
            catch (Exception ex) { Logger.Warn("InteractiveInFlightChanged subscriber threw: " + ex.Message); }
        }
    }

    /// <summary>
    /// Raised whenever the coordinator learns about a new set of known accounts —
    /// after every successful interactive acquisition and after sign-out.
    /// </summary>
    public event EventHandler<AccountsChangedEventArgs>? AccountsChanged;

    // ── Public API ───────────────────────────────────────────────────────

    /// <inheritdoc />
    public async Task<Result<AuthResult, AuthFailureReason>> AcquireAsync(
        IReadOnlyCollection<string> scopes,
        SharePointAuthContext ctx,
        CancellationToken ct)
    {
        // Throws InvalidOperationException to the caller when AzureApplicationClientId is missing;
        // that failure is not remembered, so the next call tries again.
        await EnsureInitializedAsync(ct).ConfigureAwait(false);
        if (_pca is null)
            return Result.Fail<AuthResult, AuthFailureReason>(AuthFailureReason.Unknown, "AuthCoordinator failed to initialise");

        // The scopes are copied once and the PCA is captured locally, so a fallback promotion by a
        // concurrent call does not change which application this call uses.
        var scopesArr = scopes.ToArray();
        var pca = _pca;

        // 1) Pick the right cached account ourselves — the preferred one when
        //    the caller asked for it.
        var accounts = await pca.GetAccountsAsync().ConfigureAwait(false);
        // Reuses MSAL's list when it already is one, since SelectCachedAccount indexes into it.
        var accountsList = accounts as IList<IAccount> ?? accounts.ToList();
        var account = SelectCachedAccount(accountsList, ctx.PreferredAccountHomeId);
        // An explicit preferred account that is missing from a non-empty cache fails fast instead
        // of silently using or prompting for another account. With an empty cache, account is null
        // and the call goes on to the interactive path if that is allowed.
        if (!string.IsNullOrEmpty(ctx.PreferredAccountHomeId) && account is null && accountsList.Count > 0)
        {
            return Result.Fail<AuthResult, AuthFailureReason>(
                AuthFailureReason.NoCachedAccount,
                "Requested SharePoint account is not signed in; sign in to that account in Settings and retry.");
        }

        // 2) Silent acquisition attempt — skipped when the caller forces the
        //    account picker or supplies a claims challenge.
        if (account is not null && string.IsNullOrEmpty(ctx.ClaimsChallenge) && !ctx.ForceAccountPicker)
        {
            try
            {
                // Only the account's home identifier is logged, never the token.
                Logger.Debug("[sharepoint.auth.acquire.started] silent home=" + (account.HomeAccountId?.Identifier ?? "?"));
                var silentResult = await pca
                    .AcquireTokenSilent(scopesArr, account)
                    .ExecuteAsync(ct)
                    .ConfigureAwait(false);

                // Even a silent token is checked: a consumer account yields
                // ConsumerMsaNotSupported, returned without resetting the failure streak or
                // counting a success.
                var silentRejection = await FinaliseSuccessAsync(pca, silentResult).ConfigureAwait(false);
                if (silentRejection is not null) return silentRejection;

                ResetSilentFailure();
                SharePointCounters.IncAuthAcquireSilentSucceeded();
                Logger.Info("[sharepoint.auth.acquire.succeeded.silent] tenant=" + silentResult.TenantId);
                return Result.Ok<AuthResult, AuthFailureReason>(ToAuthResult(silentResult));
            }
            catch (MsalUiRequiredException)
            {
                // No usable cached token — fall through to interactive.
                RecordSilentFailure();
                // UI-required means the cached credentials need user interaction; the streak
                // grows, and if AllowInteractive is false the check below returns NoCachedAccount.
                SharePointCounters.IncAuthAcquireSilentFailed();
            }
            catch (OperationCanceledException)
            {
                // Caught ahead of the general handler, so a cancelled silent call ends as
                // Cancelled without extending the failure streak.
                return Result.Cancelled<AuthResult, AuthFailureReason>();
            }
            catch (Exception ex)
            {
                // Other errors also extend the streak; when interaction is not allowed they are
                // classified by ClassifyFailure, e.g. an HttpRequestException becomes
                // NetworkError.
                RecordSilentFailure();
                Logger.Warn("[sharepoint.auth.acquire.failed.silent] " + ex.Message);
                if (!ctx.AllowInteractive)
                {
                    return Result.Fail<AuthResult, AuthFailureReason>(ClassifyFailure(ex), ex.Message, cause: ex);
                }
                // Otherwise fall through to interactive.
            }
        }

        // Reached when there was no account, the silent attempt was skipped because of a claims
        // challenge or a forced picker, or it failed; callers that disallow interaction stop here.
        if (!ctx.AllowInteractive)
        {
            return Result.Fail<AuthResult, AuthFailureReason>(
                AuthFailureReason.NoCachedAccount,
                "No cached account; interactive sign-in required");
        }

        // A call that is not user initiated is refused after two silent failures within the
        // debounce window, so repeated background requests do not keep opening sign-in prompts; a
        // user-initiated call always proceeds.
        if (ShouldDebounceSilentFailures(ctx))
        {
            Logger.Info($"[sharepoint.auth.acquire.debounced] silent_failures={_consecutiveSilentFailures} window_minutes={AuthFailureDebounceWindow.TotalMinutes:F0}");
            SharePointCounters.IncAuthDebounceHits();
            return Result.Fail<AuthResult, AuthFailureReason>(
                AuthFailureReason.NoCachedAccount,
                "Silent auth has failed repeatedly; please open Settings → Authorize to sign in");
        }

        // 3) Interactive flow, bounded by a single cancellation watchdog.
        await _authLock.WaitAsync(ct).ConfigureAwait(false);
        // The lock is awaited before this source exists and outside the try, so a caller cancelled
        // while waiting gets an OperationCanceledException and never releases a lock it did not
        // take. Linking to ct lets the caller, the watchdog and CancelInteractive all cancel one
        // token.
        var localCts = CancellationTokenSource.CreateLinkedTokenSource(ct);
        try
        {
            var token = localCts.Token;
            // Cleared per flow, so a CancelInteractive issued before this flow cannot turn a later
            // watchdog expiry into a clean cancel; publishing localCts afterwards lets
            // CancelInteractive reach this flow.
            _cancelInteractiveRequested = false;
            _interactiveCts = localCts;
            // Starts the watchdog; its expiry surfaces as a Cancelled outcome, which
            // HandleInteractiveTimeout turns into an InteractiveFailed timeout when nobody asked
            // for cancellation.
            localCts.CancelAfter(SignInCompletionBound);

            try
            {
                // Raised inside the try so the finally always lowers it again, even if window
                // lookup or the attempt throws.
                SetInteractiveInFlight(true);

                // Resolved once and reused for the browser retry, so both prompts have the same
                // owner window.
                var parentHwnd = EnsureParentHwnd(ctx.ParentWindowHandle);

                // ForceAccountPicker passes no account so the user picks one.
                var accountHint = ctx.ForceAccountPicker ? null : account;

                var interactiveOutcome = await RunInteractiveAttemptAsync(
                        pca, scopesArr, accountHint, ctx.ClaimsChallenge, parentHwnd, token)
                    .ConfigureAwait(false);

                // Result is non-null whenever Kind is Succeeded, because only
                // InteractiveOutcome.Succeeded sets it.
                if (interactiveOutcome.Kind == InteractiveOutcomeKind.Succeeded)
                {
                    // The consumer-account check runs before the streak is reset and before
                    // AccountsChanged fires, so a rejected account is never announced.
                    var rejection = await FinaliseSuccessAsync(pca, interactiveOutcome.Result!).ConfigureAwait(false);
                    if (rejection is not null) return rejection;

                    ResetSilentFailure();
                    SharePointCounters.IncAuthAcquireInteractiveSucceeded();
                    Logger.Info("[sharepoint.auth.acquire.succeeded.interactive] tenant=" + interactiveOutcome.Result?.TenantId);
                    // Accounts are re-read after sign-in so subscribers get the whole cache
                    // contents, not just the new account.
                    var allInteractive = await pca.GetAccountsAsync().ConfigureAwait(false);
                    var knownInteractive = allInteractive.Select(ToAccountInfo).ToList();
                    AccountsChangedForInteractive(knownInteractive);
                    return Result.Ok<AuthResult, AuthFailureReason>(ToAuthResult(interactiveOutcome.Result!));
                }

                // Covers a user-closed dialog, the caller's token, CancelInteractive and the
                // watchdog; HandleInteractiveTimeout tells them apart.
                if (interactiveOutcome.Kind == InteractiveOutcomeKind.Cancelled)
                    return HandleInteractiveTimeout(interactiveOutcome.NativeUserCancel, ct);

                if (interactiveOutcome.Kind == InteractiveOutcomeKind.BrokerUnavailable)
                {
                    Logger.Warn(
                        $"[sharepoint.auth.broker.unavailable] error_code={interactiveOutcome.ErrorCode ?? "unknown"}; retrying with system browser");
                    // Cleared before the retry, so IsBrokerAvailableAsync reports false from now
                    // on and RunInteractiveAttemptAsync no longer treats the primary PCA as
                    // broker-backed.
                    _brokerAvailable = false;
                    SharePointCounters.IncAuthBrokerUnavailable();
                    // Uses the flow's linked token, so waiting on _initLock here is also bounded
                    // by the watchdog. Returns null only when the client id setting is missing or
                    // blank.
                    var fallback = await TryCreateFallbackPcaAsync(token).ConfigureAwait(false);
                    if (fallback is null)
                    {
                        return Result.Fail<AuthResult, AuthFailureReason>(
                            AuthFailureReason.BrokerUnavailable,
                            interactiveOutcome.Error?.Message ?? "Broker unavailable and system-browser fallback could not be initialised",
                            cause: interactiveOutcome.Error);
                    }

                    // Same scopes, account hint, claims and window as the failed broker attempt;
                    // this PCA is not _pca, so it prompts with SelectAccount and its errors are
                    // never mapped to BrokerUnavailable.
                    var fallbackOutcome = await RunInteractiveAttemptAsync(
                            fallback, scopesArr, accountHint, ctx.ClaimsChallenge, parentHwnd, token)
                        .ConfigureAwait(false);

                    if (fallbackOutcome.Kind == InteractiveOutcomeKind.Succeeded)
                    {
                        // Promoted before the consumer check, so the browser PCA stays primary
                        // even if this particular account is then rejected.
                        _pca = fallback; // promote — subsequent silent attempts use the working PCA
                        var fallbackRejection = await FinaliseSuccessAsync(fallback, fallbackOutcome.Result!).ConfigureAwait(false);
                        if (fallbackRejection is not null) return fallbackRejection;

                        ResetSilentFailure();
                        SharePointCounters.IncAuthAcquireInteractiveSucceeded();
                        var allFallback = await fallback.GetAccountsAsync().ConfigureAwait(false);
                        var knownFallback = allFallback.Select(ToAccountInfo).ToList();
                        AccountsChangedForInteractive(knownFallback);
                        return Result.Ok<AuthResult, AuthFailureReason>(ToAuthResult(fallbackOutcome.Result!));
                    }

                    // A cancel or timeout during the retry is classified the same way as one in
                    // the first attempt.
                    if (fallbackOutcome.Kind == InteractiveOutcomeKind.Cancelled)
                        return HandleInteractiveTimeout(fallbackOutcome.NativeUserCancel, ct);

                    SharePointCounters.IncAuthAcquireInteractiveFailed();
                    // Any other browser failure reports InteractiveFailed whatever the exception
                    // type, with the consent-declined text when the service returned
                    // access_denied.
                    return Result.Fail<AuthResult, AuthFailureReason>(
                        AuthFailureReason.InteractiveFailed,
                        fallbackOutcome.Error is not null
                            ? DescribeInteractiveFailure(fallbackOutcome.Error)
                            : "System-browser fallback failed",
                        cause: fallbackOutcome.Error);
                }

                // Non-broker interactive failure.
                SharePointCounters.IncAuthAcquireInteractiveFailed();
                // Here the reason comes from ClassifyFailure, so a network fault in the primary
                // attempt is reported as NetworkError rather than InteractiveFailed.
                return Result.Fail<AuthResult, AuthFailureReason>(
                    (interactiveOutcome.Error is not null ? ClassifyFailure(interactiveOutcome.Error) : AuthFailureReason.InteractiveFailed),
                    interactiveOutcome.Error is not null ? DescribeInteractiveFailure(interactiveOutcome.Error) : "Interactive sign-in failed",
                    cause: interactiveOutcome.Error);
            }
            finally
            {
                // Unpublished before the lock is released, so a CancelInteractive arriving now
                // finds null and cannot cancel the next flow's source; the source itself is
                // disposed by the outer finally afterwards.
                _interactiveCts = null;
                SetInteractiveInFlight(false);
                _authLock.Release();
            }
        }
        finally
        {
            ((IDisposable)localCts).Dispose();
        }
    }

    /// <summary>
    /// Bounces consumer-MSA tokens: removes the account from the cache and returns a
    /// <see cref="AuthFailureReason.ConsumerMsaNotSupported"/> failure. Returns <c>null</c>
    /// when the token is acceptable.
    /// </summary>
    private static async Task<Result<AuthResult, AuthFailureReason>?> FinaliseSuccessAsync(
        IPublicClientApplication pca,
        AuthenticationResult msalResult)
    {
        // ToAuthResult turned nulls into empty strings; an empty tenant id skips the consumer
        // check and the token is accepted.
        var authResult = ToAuthResult(msalResult);
        if (string.IsNullOrEmpty(authResult.TenantId)) return null;
        // IsConsumerMsa matches a tenant id equal to ConsumerMsaTenantId or a home account id
        // ending in "." plus that id, both case-insensitively; either match alone rejects the
        // token.
        if (!IsConsumerMsa(new AccountInfo(
                authResult.Username ?? string.Empty,
                authResult.TenantId,
                authResult.HomeAccountId ?? string.Empty)))
        {
            return null;
        }

        Logger.Warn($"[sharepoint.auth.acquire.failed.interactive] consumer-MSA account rejected (tenant={authResult.TenantId})");
        try
        {
            // Removes only the cached account whose home identifier equals the token's, compared
            // ordinally; other accounts stay signed in.
            var accounts = await pca.GetAccountsAsync().ConfigureAwait(false);
            var stray = accounts.FirstOrDefault(a => string.Equals(
                a.HomeAccountId?.Identifier, authResult.HomeAccountId, StringComparison.Ordinal));
            if (stray is not null)
                await pca.RemoveAsync(stray).ConfigureAwait(false);
        }
        catch (Exception rmEx)
        {
            // A failed removal is logged and the ConsumerMsaNotSupported failure is still
            // returned.
            Logger.Warn("Consumer-MSA sign-out raised: " + rmEx.Message);
        }
        return Result.Fail<AuthResult, AuthFailureReason>(
            AuthFailureReason.ConsumerMsaNotSupported,
            "Personal Microsoft Accounts aren't supported; sign in with a work or school account.");
    }

    /// <inheritdoc />
    public async Task<AccountInfo?> GetCurrentAccountAsync(CancellationToken ct)
    {
        await EnsureInitializedAsync(ct).ConfigureAwait(false);
        if (_pca is null) return null;
        var accounts = await _pca.GetAccountsAsync().ConfigureAwait(false);
        // No preferred id is passed, so the account returned is whatever
        // AccountSelection.IndexOfPreferred yields for a null preference, and no routing counter
        // moves.
        var a = SelectCachedAccount(accounts as IList<IAccount> ?? accounts.ToList(), preferredHomeId: null);
        return a is null ? null : ToAccountInfo(a);
    }

    /// <inheritdoc />
    public async Task<IReadOnlyList<AccountInfo>> GetAccountsAsync(CancellationToken ct)
    {
        await EnsureInitializedAsync(ct).ConfigureAwait(false);
        if (_pca is null) return Array.Empty<AccountInfo>();
        // Lists only the primary PCA's accounts; after a promotion that is the browser PCA.
        var accounts = await _pca.GetAccountsAsync().ConfigureAwait(false);
        return accounts.Select(ToAccountInfo).ToList();
    }

    /// <inheritdoc />
    public async Task<AccountValidity> CheckAccountValidityAsync(string? homeAccountId, CancellationToken ct)
    {
        // One timestamp is used for every AccountValidity this call returns, including those from
        // the fallback probe.
        var now = DateTimeOffset.UtcNow;
        try
        {
            // Inside the try, so a missing client id goes to the last handler and the fallback
            // probe, which then returns Invalid with that message; cancellation while waiting for
            // the lock yields Unknown.
            await EnsureInitializedAsync(ct).ConfigureAwait(false);
            if (_pca is null)
            {
                SharePointCounters.IncAuthValidityProbeInvalid();
                return new AccountValidity(homeAccountId, AccountValidityStatus.Invalid, now, "AuthCoordinator not initialised");
            }

            // Links the caller's token with the 10-second ProbeTimeout; on expiry the silent call
            // throws OperationCanceledException, which IsTransient accepts, giving Unknown.
            using var probeCts = CancellationTokenSource.CreateLinkedTokenSource(ct);
            probeCts.CancelAfter(ProbeTimeout);
            var probeToken = probeCts.Token;

            // Matching is by exact ordinal home identifier; a null homeAccountId matches only an
            // account whose identifier is also null.
            var accounts = await _pca.GetAccountsAsync().ConfigureAwait(false);
            var target = accounts.FirstOrDefault(a =>
                string.Equals(a.HomeAccountId?.Identifier, homeAccountId, StringComparison.Ordinal));
            if (target is null)
            {
                SharePointCounters.IncAuthValidityProbeInvalid();
                return new AccountValidity(homeAccountId, AccountValidityStatus.Invalid, now, "Account not in cache");
            }

            // A silent acquire decides whether the cached account is still usable.
            _ = await _pca
                .AcquireTokenSilent(SharePointScopes.Default, target)
                .ExecuteAsync(probeToken)
                .ConfigureAwait(false);

            // Reaching this line means MSAL returned a token for SharePointScopes.Default; the
            // token itself is discarded.
            SharePointCounters.IncAuthValidityProbeValid();
            return new AccountValidity(homeAccountId, AccountValidityStatus.Valid, now);
        }
        catch (MsalUiRequiredException ex)
        {
            // UI-required means the cached credentials can no longer be used silently, so the
            // account is Invalid.
            SharePointCounters.IncAuthValidityProbeInvalid();
            return new AccountValidity(homeAccountId, AccountValidityStatus.Invalid, now, ex.Message);
        }
        catch (Exception ex) when (IsTransient(ex))
        {
            // Network faults, timeouts and cancellation leave the answer open as Unknown instead
            // of marking the account bad.
            SharePointCounters.IncAuthValidityProbeUnknown();
            return new AccountValidity(homeAccountId, AccountValidityStatus.Unknown, now, ex.Message);
        }
        catch (Exception ex)
        {
            // Any other error gets a second chance against the browser PCA's view of the cache
            // before the account is declared Invalid.
            return await ProbeFallbackCacheAsync(homeAccountId, now, ex, ct).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Repeats the validity probe against the system-browser PCA after the primary probe
    /// failed with a non-transient error.
    /// </summary>
    private async Task<AccountValidity> ProbeFallbackCacheAsync(
        string? homeAccountId,
        DateTimeOffset now,
        Exception primary,
        CancellationToken ct)
    {
        // Runs with the caller's token only; ProbeTimeout does not bound this second probe.
        try
        {
            // May create the browser PCA as a side effect; it is then kept for later fallback use.
            var fallback = await TryCreateFallbackPcaAsync(ct).ConfigureAwait(false);
            if (fallback is null)
            {
                SharePointCounters.IncAuthValidityProbeInvalid();
                // Without a fallback PCA the primary error's message is kept as the reason.
                return new AccountValidity(homeAccountId, AccountValidityStatus.Invalid, now, primary.Message);
            }

            var accounts = await fallback.GetAccountsAsync().ConfigureAwait(false);
            var target = accounts.FirstOrDefault(a =>
                string.Equals(a.HomeAccountId?.Identifier, homeAccountId, StringComparison.Ordinal));
            if (target is null)
            {
                SharePointCounters.IncAuthValidityProbeInvalid();
                return new AccountValidity(homeAccountId, AccountValidityStatus.Invalid, now, "Account not in fallback cache");
            }

            _ = await fallback
                .AcquireTokenSilent(SharePointScopes.Default, target)
                .ExecuteAsync(ct)
                .ConfigureAwait(false);

            SharePointCounters.IncAuthValidityProbeValid();
            return new AccountValidity(homeAccountId, AccountValidityStatus.Valid, now);
        }
        catch (MsalUiRequiredException ex)
        {
            SharePointCounters.IncAuthValidityProbeInvalid();
            return new AccountValidity(homeAccountId, AccountValidityStatus.Invalid, now, ex.Message);
        }
        catch (Exception ex) when (IsTransient(ex))
        {
            SharePointCounters.IncAuthValidityProbeUnknown();
            return new AccountValidity(homeAccountId, AccountValidityStatus.Unknown, now, ex.Message);
        }
        catch
        {
            // Any remaining error reports Invalid with the primary error's message rather than
            // this one's.
            SharePointCounters.IncAuthValidityProbeInvalid();
            return new AccountValidity(homeAccountId, AccountValidityStatus.Invalid, now, primary.Message);
        }
    }

    /// <inheritdoc />
    public async Task<Result<bool, AuthFailureReason>> SignOutAsync(string? homeAccountId, CancellationToken ct)
    {
        await EnsureInitializedAsync(ct).ConfigureAwait(false);
        if (_pca is null) return Result.Fail<bool, AuthFailureReason>(AuthFailureReason.Unknown, "Not initialised");

        try
        {
            // Copied into a list before removals, so the loop does not enumerate a collection that
            // RemoveAsync changes.
            var accounts = (await _pca.GetAccountsAsync().ConfigureAwait(false)).ToList();
            foreach (var a in accounts)
            {
                // A null homeAccountId removes every account; otherwise only exact ordinal matches
                // go, and an unknown id removes nothing but still succeeds.
                if (homeAccountId is not null
                    && !string.Equals(a.HomeAccountId?.Identifier, homeAccountId, StringComparison.Ordinal)) continue;
                await _pca.RemoveAsync(a).ConfigureAwait(false);
            }

            // A full sign-out clears the silent-failure streak; a single-account remove does not.
            if (homeAccountId is null) ResetSilentFailure();
            // Counted the same way for full and single-account sign-out.
            SharePointCounters.IncAuthSignOutScoped();
            Logger.Info("[sharepoint.auth.signed_out] scope=" + (homeAccountId is null ? "all" : "single"));
            // The remaining accounts are re-read and announced even when nothing was removed.
            var remainingAccounts = await _pca.GetAccountsAsync().ConfigureAwait(false);
            var knownAfterSignOut = remainingAccounts.Select(ToAccountInfo).ToList();
            AccountsChangedForInteractive(knownAfterSignOut);
            return Result.Ok<bool, AuthFailureReason>(true);
        }
        catch (Exception ex)
        {
            // An error during removal or the re-read is returned as Unknown; accounts already
            // removed stay removed.
            return Result.Fail<bool, AuthFailureReason>(AuthFailureReason.Unknown, ex.Message, cause: ex);
        }
    }

    /// <summary>Reports whether the broker probe at initialisation found WAM usable.</summary>
    public Task<bool> IsBrokerAvailableAsync(CancellationToken ct) => Task.FromResult(_brokerAvailable);

    /// <summary>
    /// Missing username, tenant or identifier become empty strings, so AccountInfo never receives
    /// null from here.
    /// </summary>
    private static AccountInfo ToAccountInfo(IAccount a) => new(
        a.Username ?? string.Empty,
        a.HomeAccountId?.TenantId ?? string.Empty,
        a.HomeAccountId?.Identifier ?? string.Empty);

    /// <summary>
    /// Picks the cached account matching <paramref name="preferredHomeId"/> and records
    /// whether the requested tenant routing matched.
    /// </summary>
    private static IAccount? SelectCachedAccount(IList<IAccount> accounts, string? preferredHomeId)
    {
        // Builds a parallel list of home identifiers, nulls as empty strings, so the returned
        // index maps straight back into accounts.
        var homeIds = new List<string>(accounts.Count);
        foreach (var account in accounts)
        {
            homeIds.Add(account.HomeAccountId?.Identifier ?? string.Empty);
        }

        var index = AccountSelection.IndexOfPreferred(homeIds, preferredHomeId);
        // Routing counters move only when a preference was given: matched when it was found,
        // missed when not.
        if (!string.IsNullOrEmpty(preferredHomeId))
        {
            if (index.HasValue) SharePointCounters.IncAuthTenantRoutingMatched();
            else SharePointCounters.IncAuthTenantRoutingMissed();
        }
        return index.HasValue ? accounts[index.Value] : null;
    }

    // ── MSAL plumbing ────────────────────────────────────────────────────

    private async Task EnsureInitializedAsync(CancellationToken ct)
    {
        // Lock-free fast path for the common initialised case; the check is repeated under
        // _initLock so concurrent first callers build only one PCA.
        if (Volatile.Read(ref _initialized)) return;

        await _initLock.WaitAsync(ct).ConfigureAwait(false);
        try
        {
            if (_initialized) return;

            var clientId = ConfigurationManager.AppSettings["AzureApplicationClientId"];
            if (string.IsNullOrWhiteSpace(clientId))
            {
                Logger.Error("AzureApplicationClientId is not configured. SharePoint auth will not work. Check that release config transforms applied or that App.config has been patched.");
                // The finally releases the lock and _initialized stays false, so each later call
                // repeats this check and throws again until the setting exists.
                throw new InvalidOperationException("AzureApplicationClientId is not configured");
            }

            var cloudInstance = ResolveAzureCloudInstance();
            // The broker decision is made once here; the primary PCA is built with or without
            // WithBroker accordingly and is not rebuilt if conditions change.
            _brokerAvailable = ProbeBrokerAvailable();
            // Created before the PCA and registered right after building it, ahead of
            // _initialized, so no caller can read accounts from a PCA whose cache is not yet
            // attached.
            _cacheHelper = await CreateCacheHelperAsync("MSAL").ConfigureAwait(false);
            _pca = CreatePublicClient(clientId, cloudInstance, _brokerAvailable);
            _cacheHelper?.RegisterCache(_pca.UserTokenCache);
            Volatile.Write(ref _initialized, true);
            Logger.Info($"[sharepoint.auth.initialised] cloud={cloudInstance} broker={_brokerAvailable} " +
                        $"cache={(_cacheHelper is null ? "in-memory" : "persisted")}");
        }
        finally
        {
            _initLock.Release();
        }
    }

    /// <summary>
    /// Lazily builds the system-browser PCA used when the broker is unavailable.
    /// Returns <c>null</c> when no client id is configured.
    /// </summary>
    private async Task<IPublicClientApplication?> TryCreateFallbackPcaAsync(CancellationToken ct)
    {
        // Unlocked fast path; the check is repeated under _initLock, which this method shares with
        // EnsureInitializedAsync, so at most one fallback PCA is built.
        if (_fallbackPca is not null) return _fallbackPca;

        await _initLock.WaitAsync(ct).ConfigureAwait(false);
        try
        {
            if (_fallbackPca is not null) return _fallbackPca;

            var clientId = ConfigurationManager.AppSettings["AzureApplicationClientId"];
            // Returns null instead of throwing, unlike EnsureInitializedAsync; callers turn null
            // into a BrokerUnavailable failure or an Invalid probe result.
            if (string.IsNullOrWhiteSpace(clientId)) return null;

            var cloudInstance = ResolveAzureCloudInstance();
            // Retries persistence when it failed during initialisation; a helper created here is
            // stored but registered only with the fallback PCA, so the primary keeps its in-memory
            // cache.
            if (_cacheHelper is null)
            {
                _cacheHelper = await CreateCacheHelperAsync("Browser-fallback").ConfigureAwait(false);
            }

            _fallbackPca = CreatePublicClient(clientId, cloudInstance, useBroker: false);
            _cacheHelper?.RegisterCache(_fallbackPca.UserTokenCache);
            return _fallbackPca;
        }
        finally
        {
            _initLock.Release();
        }
    }

    /// <summary>
    /// Both PCAs use the "organizations" authority, the Azure AD endpoint meant for work or school
    /// accounts, with authority validation on. The broker variant targets Windows; the browser
    /// variant needs a redirect URI, so MSAL's platform default is used.
    /// </summary>
    private static IPublicClientApplication CreatePublicClient(
        string clientId,
        AzureCloudInstance cloudInstance,
        bool useBroker)
    {
        var builder = PublicClientApplicationBuilder
            .Create(clientId)
            .WithAuthority(cloudInstance, "organizations", true)
            .WithClientCapabilities(ClientCapabilities); // CP1 — conditional-access support

        if (useBroker)
        {
            var options = new BrokerOptions(BrokerOptions.OperatingSystems.Windows) { Title = "Lornetec" };
            builder = builder.WithBroker(options);
        }
        else
        {
            builder = builder.WithDefaultRedirectUri();
        }

        return builder.Build();
    }

    /// <summary>
    /// On macOS the cache is additionally bound to a Keychain entry; elsewhere only the file name
    /// and directory are set, leaving protection to the extension library's platform defaults.
    /// </summary>
    internal static StorageCreationProperties BuildCacheStorageProperties(bool isMacOs)
    {
        var builder = new StorageCreationPropertiesBuilder("lornetec_msal_cache.dat", ResolveCacheDirectory(isMacOs));
        if (isMacOs)
        {
            builder = builder.WithMacKeyChain("com.lornetec.msal", "MSALCache");
        }
        return builder.Build();
    }

    /// <summary>
    /// Creates and verifies the persisted MSAL cache; returns <c>null</c> (in-memory cache)
    /// when persistence is unavailable.
    /// </summary>
    private static async Task<MsalCacheHelper?> CreateCacheHelperAsync(string context)
    {
        try
        {
            // VerifyPersistence does a write-and-read check and throws
            // MsalCachePersistenceException when the store cannot be used; only that exception
            // becomes the in-memory fallback, others propagate to the caller.
            var helper = await MsalCacheHelper
                .CreateAsync(BuildCacheStorageProperties(OperatingSystem.IsMacOS()))
                .ConfigureAwait(false);
            helper.VerifyPersistence();
            return helper;
        }
        catch (MsalCachePersistenceException ex)
        {
            Logger.Warn(context + " cache persistence failed; using in-memory cache: " + ex.Message);
            return null;
        }
    }

    /// <summary>
    /// Non-macOS platforms use the extension library's per-user root; macOS uses an app folder
    /// under Library/Application Support in the user profile.
    /// </summary>
    private static string ResolveCacheDirectory(bool isMacOs)
    {
        if (!isMacOs) return MsalCacheHelper.UserRootDirectory;
        return Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.UserProfile),
            "Library", "Application Support", "Lornetec");
    }

    /// <summary>
    /// Checks the real OS; the bool overload below lets tests force either branch.
    /// </summary>
    private static bool ProbeBrokerAvailable() => ProbeBrokerAvailable(OperatingSystem.IsWindows());

    /// <summary>
    /// WAM needs Windows 10 1809 (build 17763) or later and is not used in remote
    /// (RDP / Citrix) sessions. Internal for unit tests.
    /// </summary>
    internal static bool ProbeBrokerAvailable(bool isWindows)
    {
        // Any failure while reading the session or OS version counts as no broker, so the browser
        // flow is used.
        if (!isWindows) return false;
        try
        {
            if (IsRemoteSession()) return false;
            var version = Environment.OSVersion.Version;
            return version.Major >= 10 && version.Build >= 17763;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Relies on the SESSIONNAME variable: values such as "RDP-Tcp#0" or "ICA-CGP#1" count as
    /// remote, while "Console" or an unset variable count as local. Prefixes compare
    /// case-insensitively.
    /// </summary>
    internal static bool IsRemoteSession()
    {
        var sessionName = Environment.GetEnvironmentVariable("SESSIONNAME");
        if (string.IsNullOrEmpty(sessionName)) return false;
        return sessionName.StartsWith("ICA-", StringComparison.OrdinalIgnoreCase)
               || sessionName.StartsWith("RDP-", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// The setting is lower-cased before matching, so "USGov" selects AzureUsGovernment; a missing
    /// or unrecognised value falls back to AzurePublic. It is read on every call, including through
    /// ResolveGraphBaseUrl.
    /// </summary>
    private static AzureCloudInstance ResolveAzureCloudInstance()
        => ConfigurationManager.AppSettings["AzureCloudInstance"]?.ToLowerInvariant() switch
        {
            "usgov" or "azureusgovernment" => AzureCloudInstance.AzureUsGovernment,
            "china" or "azurechina"        => AzureCloudInstance.AzureChina,
            "germany" or "azuregermany"    => AzureCloudInstance.AzureGermany,
            _                              => AzureCloudInstance.AzurePublic,
        };

    /// <summary>
    /// Returns the Microsoft Graph API base URL for the configured cloud.
    /// </summary>
    public static string ResolveGraphBaseUrl() => ResolveAzureCloudInstance() switch
    {
        AzureCloudInstance.AzureUsGovernment => "https://graph.microsoft.us/v1.0",
        AzureCloudInstance.AzureChina         => "https://microsoftgraph.chinacloudapi.cn/v1.0",
        AzureCloudInstance.AzureGermany       => "https://graph.microsoft.de/v1.0",
        _                                     => "https://graph.microsoft.com/v1.0",
    };

    /// <summary>
    /// Runs one interactive attempt against <paramref name="pca"/> and classifies the
    /// outcome. Broker failures on the broker PCA are reported as
    /// <see cref="InteractiveOutcomeKind.BrokerUnavailable"/> so the caller can retry
    /// with the system browser.
    /// </summary>
    private async Task<InteractiveOutcome> RunInteractiveAttemptAsync(
        IPublicClientApplication pca,
        string[] scopes,
        IAccount? account,
        string? claimsChallenge,
        nint hwnd,
        CancellationToken ct)
    {
        // Only the primary PCA while the broker flag holds counts as a broker attempt; this
        // decides whether the account picker is forced and whether errors are mapped to
        // BrokerUnavailable.
        var viaBroker = ReferenceEquals(pca, _pca) && _brokerAvailable;
        try
        {
            // WithAccount(null), as when the picker is forced or nothing was cached, leaves the
            // choice of account to the user.
            var builder = pca.AcquireTokenInteractive(scopes).WithAccount(account);
            // A zero handle leaves MSAL to choose its own parent; EnsureParentHwnd returns zero
            // only when none was supplied and the platform is not Windows.
            if (hwnd != IntPtr.Zero)
            {
                builder = builder.WithParentActivityOrWindow(hwnd);
            }
            // The browser flow always shows the account picker; the broker flow keeps its default
            // prompt.
            if (!viaBroker)
            {
                builder = builder.WithPrompt(Prompt.SelectAccount);
            }
            if (!string.IsNullOrEmpty(claimsChallenge))
            {
                builder = builder.WithClaims(claimsChallenge);
            }

            var result = await builder.ExecuteAsync(ct).ConfigureAwait(false);
            return InteractiveOutcome.Succeeded(result);
        }
        catch (MsalClientException ex) when (ex.ErrorCode == "authentication_canceled")
        {
            // The user closing the dialog is flagged as native so HandleInteractiveTimeout reports
            // Cancelled even though no token was cancelled. This filter sits ahead of the broker
            // filters, so a user cancel never triggers a browser retry.
            Logger.Info("[sharepoint.auth.acquire.cancelled] user cancelled");
            return InteractiveOutcome.Cancelled(true);
        }
        catch (OperationCanceledException)
        {
            // Watchdog expiry, caller cancellation and CancelInteractive all land here without the
            // native flag; HandleInteractiveTimeout sorts them out.
            return InteractiveOutcome.Cancelled();
        }
        catch (MsalServiceException ex) when (viaBroker && IsBrokerFallbackError(ex.ErrorCode))
        {
            // IsBrokerFallbackError matches the listed codes exactly or the prefixes "wam_" and
            // "WAM_provider_error_", all case-sensitively; e.g. "wam_failed" and any other "wam_"
            // code match, but "WAM_failed" does not.
            Logger.Warn($"[sharepoint.auth.broker.unavailable] code={ex.ErrorCode} message={ex.Message} additional={FormatAdditionalData(ex.AdditionalExceptionData)}");
            return InteractiveOutcome.BrokerUnavailable(ex.ErrorCode, ex);
        }
        catch (MsalClientException ex) when (viaBroker && IsBrokerFallbackError(ex.ErrorCode))
        {
            // A client-side broker error is mapped only when its code is recognised; other client
            // errors fall to the general handler and become Failed.
            Logger.Warn($"[sharepoint.auth.broker.unavailable] code={ex.ErrorCode} message={ex.Message}");
            return InteractiveOutcome.BrokerUnavailable(ex.ErrorCode, ex);
        }
        catch (MsalServiceException ex) when (viaBroker)
        {
            // Any service error on the broker path, even one with an unrecognised code such as
            // access_denied, is treated as a broker problem and retried in the browser; a null
            // code becomes "broker_service_exception".
            Logger.Warn($"[sharepoint.auth.broker.unavailable] broker svc-exception code={ex.ErrorCode}; falling back to browser. additional={FormatAdditionalData(ex.AdditionalExceptionData)}");
            return InteractiveOutcome.BrokerUnavailable(ex.ErrorCode ?? "broker_service_exception", ex);
        }
        catch (Exception ex)
        {
            // Browser attempts and non-MSAL errors on either path end here as Failed; MSAL's
            // additional data is logged when present.
            var additional = ex is MsalException msal ? FormatAdditionalData(msal.AdditionalExceptionData) : "(n/a)";
            Logger.Error($"[sharepoint.auth.acquire.failed.interactive] {ex.Message} additional={additional}", ex);
            return InteractiveOutcome.Failed(ex);
        }
    }

    /// <summary>
    /// A user or caller cancellation counts as a clean cancel rather than a failure.
    /// Internal for unit tests.
    /// </summary>
    internal static bool IsUserCancellation(bool callerCancelled, bool cancelRequested, bool nativeUserCancel)
        => callerCancelled || cancelRequested || nativeUserCancel;

    /// <summary>
    /// Any of caller cancellation, a CancelInteractive request or a user-closed dialog gives
    /// Cancelled; only when none applies is the watchdog taken to have expired. E.g. the watchdog
    /// fires after 300 s with none of the three set, giving InteractiveFailed with the timed-out
    /// message. Only the caller's own token is checked, not the linked one.
    /// </summary>
    private Result<AuthResult, AuthFailureReason> HandleInteractiveTimeout(bool nativeUserCancel, CancellationToken callerCancellation)
    {
        if (IsUserCancellation(callerCancellation.IsCancellationRequested, _cancelInteractiveRequested, nativeUserCancel))
        {
            SharePointCounters.IncAuthAcquireInteractiveCancelled();
            return Result.Cancelled<AuthResult, AuthFailureReason>();
        }

        Logger.Warn("[sharepoint.auth.acquire.failed.interactive] interactive sign-in watchdog expired " +
                    $"after {SignInCompletionBound.TotalSeconds:F0}s; sign-in flow never completed");
        SharePointCounters.IncAuthAcquireInteractiveFailed();
        return Result.Fail<AuthResult, AuthFailureReason>(
            AuthFailureReason.InteractiveFailed,
            "SharePoint sign-in timed out before completing. Please try signing in again.");
    }

    /// <summary>
    /// Only a service exception with code access_denied gets the consent-declined text; every other
    /// error shows MSAL's own message.
    /// </summary>
    internal static string DescribeInteractiveFailure(Exception ex) =>
        ex is MsalServiceException svc && svc.ErrorCode == "access_denied"
            ? "Sign-in was not completed because consent was declined. If your organisation requires admin approval for Lornetec, ask your Microsoft 365 administrator to approve it, then try again."
            : ex.Message;

    /// <summary>
    /// Order matters: transient comes first, so an MSAL error wrapping an HttpRequestException is
    /// NetworkError; UI-required is tested before the broker check because MsalUiRequiredException
    /// is itself an MsalServiceException.
    /// </summary>
    private static AuthFailureReason ClassifyFailure(Exception ex)
    {
        if (IsTransient(ex)) return AuthFailureReason.NetworkError;
        if (ex is MsalUiRequiredException) return AuthFailureReason.NoCachedAccount;
        if (ex is MsalServiceException svc && IsBrokerFallbackError(svc.ErrorCode))
            return AuthFailureReason.BrokerUnavailable;
        return AuthFailureReason.Unknown;
    }

    /// <summary>
    /// Joins MSAL's <c>AdditionalExceptionData</c> dictionary into a single
    /// human-readable string for logging. Returned as <c>"(none)"</c>
    /// when MSAL gave us no extra context.
    /// </summary>
    private static string FormatAdditionalData(IReadOnlyDictionary<string, string>? data)
    {
        // Entries are joined as key=value with "; " between them, e.g. entries a=1 and b=2 give
        // "a=1; b=2".
        if (data is null || data.Count == 0) return "(none)";
        var sb = new System.Text.StringBuilder();
        foreach (var kvp in data)
        {
            if (sb.Length > 0) sb.Append("; ");
            sb.Append(kvp.Key).Append('=').Append(kvp.Value);
        }
        return sb.ToString();
    }

    /// <summary>
    /// Network, timeout and cancellation failures (directly or as the inner exception)
    /// count as transient.
    /// </summary>
    internal static bool IsTransient(Exception ex)
        => ex is HttpRequestException or SocketException or TimeoutException or OperationCanceledException
           || (ex.InnerException is HttpRequestException or SocketException or TimeoutException);

    /// <summary>
    /// Reads the streak and lets ShouldDebounceInteractive decide with a threshold of two failures;
    /// if the window has lapsed it also clears the streak here.
    /// </summary>
    private bool ShouldDebounceSilentFailures(SharePointAuthContext ctx)
    {
        var consecutive = Volatile.Read(ref _consecutiveSilentFailures);
        var ticks = Interlocked.Read(ref _lastSilentFailureUtcTicks);
        // Zero ticks is the reset marker and maps to null, which the rule treats as no recorded
        // failure.
        var lastFailure = ticks == 0 ? (DateTime?)null : new DateTime(ticks, DateTimeKind.Utc);

        var (debounced, expire) = ShouldDebounceInteractive(
            ctx, consecutive, lastFailure, DateTime.UtcNow,
            2, AuthFailureDebounceWindow);

        if (expire) ResetSilentFailure();
        return debounced;
    }

    /// <summary>
    /// Kept free of state so tests can pass any clock. With threshold 2 and a 10-minute window: a
    /// user-initiated call is never debounced; one failure is not enough; two failures with the
    /// last 3 minutes ago debounce; two failures with the last 12 minutes ago do not, and ask the
    /// caller to expire the streak.
    /// </summary>
    internal static (bool debounced, bool expire) ShouldDebounceInteractive(
        SharePointAuthContext ctx, int consecutiveSilentFailures, DateTime? lastSilentFailureUtc,
        DateTime nowUtc, int threshold, TimeSpan window)
    {
        if (ctx.UserInitiated) return (false, false);
        if (ctx.AllowInteractive && consecutiveSilentFailures < threshold) return (false, false);
        if (lastSilentFailureUtc is null) return (false, false);
        // Reached only at or above the threshold or when interaction is disallowed; a lapsed
        // window returns debounced=false with expire=true.
        if (nowUtc - lastSilentFailureUtc > window) return (false, true);
        return (consecutiveSilentFailures >= threshold, false);
    }

    /// <summary>Records a silent-auth failure for the debounce window.</summary>
    private void RecordSilentFailure()
    {
        // Each call extends the streak and moves the window's start to now, so a steady run of
        // failures keeps the debounce active.
        Interlocked.Increment(ref _consecutiveSilentFailures);
        Interlocked.Exchange(ref _lastSilentFailureUtcTicks, DateTime.UtcNow.Ticks);
    }

    /// <summary>Clears the silent-failure counter.</summary>
    private void ResetSilentFailure()
    {
        // Called after every accepted token and on full sign-out; zero ticks is the no-failure
        // marker read by ShouldDebounceSilentFailures.
        Interlocked.Exchange(ref _consecutiveSilentFailures, 0);
        Interlocked.Exchange(ref _lastSilentFailureUtcTicks, 0L);
    }

    /// <summary>
    /// Fires AccountsChanged on the caller's thread with the supplied snapshot; without a
    /// snapshot the accounts are queried on a background task first.
    /// </summary>
    private void AccountsChangedForInteractive(IReadOnlyList<AccountInfo>? knownSnapshot = null)
    {
        // The delegate is copied once, so subscribers added or removed later do not affect this
        // raise.
        var handler = AccountsChanged;
        if (handler is null) return;
        if (knownSnapshot is not null)
        {
            // Handler exceptions are logged and never change the sign-in or sign-out result.
            try { handler(this, new AccountsChangedEventArgs(knownSnapshot)); }
            catch (Exception ex)
            {
                Logger.Warn("AccountsChanged event handler failed: " + ex.Message);
            }
            return;
        }

        // Fire-and-forget: start a task that queries MSAL then fires.
        _ = Task.Run(async () =>
        {
            // Runs on the thread pool, so subscribers on this path are called off the caller's
            // thread, and _pca is read at that later moment.
            try
            {
                IReadOnlyList<AccountInfo> known;
                if (_pca is null) known = Array.Empty<AccountInfo>();
                else
                {
                    var accounts = await _pca.GetAccountsAsync().ConfigureAwait(false);
                    known = accounts.Select(ToAccountInfo).ToList();
                }
                handler(this, new AccountsChangedEventArgs(known));
            }
            catch (Exception ex)
            {
                Logger.Warn("AccountsChanged event handler failed: " + ex.Message);
            }
        });
    }

    /// <summary>
    /// Resolve the parent window for the interactive prompt: the caller's handle wins;
    /// otherwise the foreground window when it belongs to this process, then the desktop window.
    /// </summary>
    private static nint EnsureParentHwnd(nint supplied)
        => EnsureParentHwnd(supplied, OperatingSystem.IsWindows());

    /// <summary>
    /// Platform-injected core of <see cref="EnsureParentHwnd(nint)"/> so the non-Windows
    /// branch is testable. Internal for unit tests.
    /// </summary>
    internal static nint EnsureParentHwnd(nint supplied, bool isWindows)
    {
        // E.g. zero supplied on Windows with one of this process's windows in the foreground
        // returns that window; if another process owns the foreground window, the desktop window
        // is used instead.
        if (supplied != IntPtr.Zero) return supplied;
        if (!isWindows) return IntPtr.Zero;
        var fg = NativeMethods.GetForegroundWindow();
        if (fg != IntPtr.Zero && IsOwnedByCurrentProcess(fg)) return fg;
        return NativeMethods.GetDesktopWindow();
    }

    /// <summary>
    /// GetWindowThreadProcessId returns zero on failure, which counts as not owned; any interop
    /// exception also gives false.
    /// </summary>
    private static bool IsOwnedByCurrentProcess(nint hwnd)
    {
        try { return NativeMethods.GetWindowThreadProcessId(hwnd, out var pid) != 0 && (int)pid == Environment.ProcessId; }
        catch { return false; }
    }

    /// <summary>
    /// Null tenant, username or home id become empty strings; ExpiresOn is passed through
    /// unchanged.
    /// </summary>
    private static AuthResult ToAuthResult(AuthenticationResult r) => new(
        r.AccessToken,
        r.TenantId ?? string.Empty,
        r.Account?.Username ?? string.Empty,
        r.Account?.HomeAccountId?.Identifier ?? string.Empty,
        r.ExpiresOn);

    // ── Dispose ──────────────────────────────────────────────────────────

    public void Dispose()
    {
        // Disposes the two semaphores; a later call that waits on either would throw
        // ObjectDisposedException, so this belongs after all operations have finished.
        _initLock.Dispose();
        _authLock.Dispose();
    }

    /// <summary>
    /// Extract the tenant name from a SharePoint URL host. Returns <c>null</c> when
    /// the URL is not a recognised tenant URL.
    /// </summary>
    public static string? ExtractTenantFromUrl(string url)
    {
        // Only hosts ending in .sharepoint.com with at least three labels qualify, and the first
        // label is returned as is: "example.sharepoint.com" gives "example",
        // "example-my.sharepoint.com" gives "example-my", and malformed or relative strings give
        // null.
        try
        {
            var uri = new Uri(url); // throws UriFormatException for malformed URLs
            if (uri.Host.EndsWith(".sharepoint.com", StringComparison.OrdinalIgnoreCase))
            {
                // Host is either <tenant>.sharepoint.com or <tenant>-my.sharepoint.com
                var parts = uri.Host.Split('.');
                if (parts.Length >= 3) return parts[0];
            }
        }
        catch { /* not a parseable URL */ }
        return null;
    }

    // ── Interactive outcome ──────────────────────────────────────────────

    private enum InteractiveOutcomeKind
    {
        Succeeded,
        /// <summary>
        /// Covers both user and token cancellation; AcquireAsync chooses between Cancelled and a
        /// timeout failure.
        /// </summary>
        Cancelled,
        /// <summary>
        /// Produced only for broker attempts; AcquireAsync answers it with one browser retry.
        /// </summary>
        BrokerUnavailable,
        /// <summary>
        /// Any other error; AcquireAsync reports it without retrying.
        /// </summary>
        Failed,
    }

    /// <summary>
    /// The factories fix which fields each kind sets: Result only for Succeeded, ErrorCode only for
    /// BrokerUnavailable, Error for BrokerUnavailable and Failed, and NativeUserCancel only through
    /// Cancelled(true).
    /// </summary>
    private readonly struct InteractiveOutcome
    {
        private InteractiveOutcome(
            InteractiveOutcomeKind kind,
            AuthenticationResult? result,
            Exception? error,
            string? errorCode,
            bool nativeUserCancel = false)
        {
            Kind = kind;
            Result = result;
            Error = error;
            ErrorCode = errorCode;
            NativeUserCancel = nativeUserCancel;
        }

        public InteractiveOutcomeKind Kind { get; }

        public AuthenticationResult? Result { get; }

        public Exception? Error { get; }

        public string? ErrorCode { get; }

        public bool NativeUserCancel { get; }

        public static InteractiveOutcome Succeeded(AuthenticationResult result)
            => new(InteractiveOutcomeKind.Succeeded, result, null, null);

        /// <summary>
        /// nativeUserCancel defaults to false, which is what token cancellation uses.
        /// </summary>
        public static InteractiveOutcome Cancelled(bool nativeUserCancel = false)
            => new(InteractiveOutcomeKind.Cancelled, null, null, null, nativeUserCancel);

        /// <summary>
        /// Error is kept as the cause reported when the browser PCA cannot be created.
        /// </summary>
        public static InteractiveOutcome BrokerUnavailable(string errorCode, Exception error)
            => new(InteractiveOutcomeKind.BrokerUnavailable, null, error, errorCode);

        public static InteractiveOutcome Failed(Exception error)
            => new(InteractiveOutcomeKind.Failed, null, error, null);
    }
}
