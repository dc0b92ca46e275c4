/*
 * Drives SharePoint sign-in, sign-out and per-account validity checks for a host UI, reporting
 * every outcome by calling a push-state callback with a state key rather than returning values.
 * Interactive flows (connect and add account) run through a wrapper that stores a cancellation
 * source, so CancelSignIn can abort them. A static flag mirrors the auth coordinator's
 * interactive-in-flight event. Connect and add-account read the cached accounts before and after
 * sign-in to spot a newly added account, bump a counter and seed the shared validity cache with a
 * Valid verdict. Errors go into a shared last-error state announced under their own key, and most
 * public operations end by pushing the status and accounts keys in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Lornetec.Dms.SharePoint.Auth;
using Lornetec.Dms.SharePoint.Telemetry;
using Lornetec.Identity;
using IAuthCoordinator = Lornetec.Identity.IAuthCoordinator;
using AccountInfo = Lornetec.Identity.AccountInfo;
using AuthFailureReason = Lornetec.Identity.AuthFailureReason;
using AuthResult = Lornetec.Identity.AuthResult;
using AccountValidityStatus = Lornetec.Identity.AccountValidityStatus;
using Lornetec.Utilities.NetStandard;
using log4net;

namespace Lornetec.Dms.SharePoint.Connections
{
    public sealed class SharePointConnectionsController : IDisposable
    {
        private static readonly ILog _log = LogManager.GetLogger(typeof(SharePointConnectionsController));

        private readonly ISharePointService _service;
        private readonly IAuthCoordinator _auth;
        /// <summary>
        /// Receives only a state key such as dms.sharepoint.accounts; the controller never passes
        /// the new value with it.
        /// </summary>
        private readonly Action<string> _pushState;
        /// <summary>
        /// Invoked inside each interactive lambda, so the parent window is resolved when a flow
        /// starts, not when the controller is built.
        /// </summary>
        private readonly Func<nint> _resolveParentHwnd;

        /// <summary>
        /// Holds the token source of the interactive flow most recently started, or null. A second
        /// flow overwrites it, so only the latest is reachable from CancelSignIn.
        /// </summary>
        private CancellationTokenSource? _inFlightInteractive;
        /// <summary>
        /// Static, so every controller instance shares one flag and the last write wins;
        /// IsSignInPending reads it without an instance.
        /// </summary>
        private static volatile bool _signInPending;

        public SharePointConnectionsController(
            ISharePointService service,
            IAuthCoordinator auth,
            Action<string> pushState,
            Func<nint> resolveParentHwnd)
        {
            _service           = service;
            _auth              = auth;
            _pushState         = pushState;
            _resolveParentHwnd = resolveParentHwnd;
            // Subscribes first and then seeds from the coordinator's current value, so the flag is
            // right even before any change event fires; Dispose removes this handler.
            _auth.InteractiveInFlightChanged += OnInteractiveInFlightChanged;
            _signInPending = _auth.IsInteractiveInFlight;
        }

        private void OnInteractiveInFlightChanged(bool inFlight)
        {
            _signInPending = inFlight;
            // Only the key is pushed; the value is read back through IsSignInPending.
            _pushState("dms.sharepoint.signInPending");
        }

        public void Dispose()
        {
            _auth.InteractiveInFlightChanged -= OnInteractiveInFlightChanged;
        }

        public Task ConnectAsync()
            => RunInteractiveAsync(ct => ConnectCoreAsync(_resolveParentHwnd(), ct));

        /// <summary>
        /// Forces the account picker, so an already cached account is not silently reused and
        /// another one can be added.
        /// </summary>
        public Task AddAccountAsync()
            => RunInteractiveAsync(ct => AddAccountCoreAsync(new IdentityAuthContext
            {
                ParentWindowHandle  = _resolveParentHwnd(),
                AllowInteractive    = true,
                ForceAccountPicker  = true,
                UserInitiated       = true,
            }, ct));

        public static bool IsSignInPending => _signInPending;

        /// <summary>
        /// Cancels the local token, which reaches Authorize or AcquireAsync, and also asks the
        /// coordinator to stop its own interactive step. Account snapshots use
        /// CancellationToken.None and are not interrupted.
        /// </summary>
        public void CancelSignIn()
        {
            _inFlightInteractive?.Cancel();
            _auth.CancelInteractive();
        }

        private async Task RunInteractiveAsync(Func<CancellationToken, Task> interactive)
        {
            using var cts = new CancellationTokenSource();
            try
            {
                _inFlightInteractive = cts;
                await interactive(cts.Token).ConfigureAwait(false);
            }
            finally
            {
                // Cleared before the using block disposes the source, so a later CancelSignIn
                // skips the local cancel and only calls the coordinator.
                _inFlightInteractive = null;
            }
        }

        public async Task DisconnectAsync()
        {
            try
            {
                // Clears the whole token cache. Any response other than SharePointFailure is
                // treated as success with no further action.
                var response = await _service.ClearTokenCache().ConfigureAwait(false);
                if (response is SharePointFailure f)
                {
                    PushConnectError(f.ErrorMessage ?? "Sign out failed.");
                }
            }
            catch (Exception e)
            {
                _log.Error("SharePoint disconnect threw", e);
                PushConnectError(e.Message);
            }
            finally
            {
                _pushState("dms.sharepoint.status");
                _pushState("dms.sharepoint.accounts");
            }
        }

        private async Task ConnectCoreAsync(nint parentWindowHandle, CancellationToken ct)
        {
            try
            {
                // If the snapshot below throws, this stays empty and every account present after
                // sign-in looks new. With after = [A, B], DiffNewAccount returns A.
                IReadOnlyList<AccountInfo> preConnectAccounts = Array.Empty<AccountInfo>();
                try
                {
                    preConnectAccounts = await _auth.GetAccountsAsync(CancellationToken.None).ConfigureAwait(false);
                }
                catch (Exception e)
                {
                    _log.Warn($"SharePoint connect pre-snapshot failed: {e.Message}");
                }

                // A result that is neither SharePointSuccess nor SharePointFailure falls through
                // with no error pushed, though the finally block still pushes status and accounts.
                var result = await _service.Authorize(false, parentWindowHandle, ct).ConfigureAwait(false);
                if (result is SharePointSuccess)
                {
                    ClearConnectError();

                    try
                    {
                        var postConnectAccounts = await _auth.GetAccountsAsync(CancellationToken.None).ConfigureAwait(false);
                        var newAccount = DiffNewAccount(preConnectAccounts, postConnectAccounts);
                        // Only the first new account found is counted and seeded; an account with
                        // an empty HomeAccountId is skipped.
                        if (newAccount != null && !string.IsNullOrEmpty(newAccount.HomeAccountId))
                        {
                            SharePointCounters.IncAuthAccountAdded();
                            SharePointAccountValidityCache.Set(
                                newAccount.HomeAccountId,
                                new SharePointAccountValidityCache.Entry(
                                    AccountValidityStatus.Valid,
                                    DateTimeOffset.UtcNow,
                                    FailureReason: null));
                        }
                    }
                    catch (Exception e)
                    {
                        // A failed seed is only logged: the connect still counts as succeeded and
                        // the error was already cleared.
                        _log.Warn($"SharePoint connect validity seed failed: {e.Message}");
                    }
                }
                else if (result is SharePointFailure fail)
                {
                    PushConnectError(fail.ErrorMessage ?? "SharePoint sign-in failed.");
                }
            }
            catch (Exception e)
            {
                _log.Error("SharePoint connect threw", e);
                PushConnectError(e.Message);
            }
            finally
            {
                _pushState("dms.sharepoint.status");
                _pushState("dms.sharepoint.accounts");
            }
        }

        // Additive sign-in: run the picker flow, then check whether the returned homeAccountId
        // was already cached. No ClearTokenCache - existing accounts stay.
        private async Task AddAccountCoreAsync(IdentityAuthContext ctx, CancellationToken ct)
        {
            try
            {
                IReadOnlyList<AccountInfo> before = Array.Empty<AccountInfo>();
                try
                {
                    before = await _auth.GetAccountsAsync(CancellationToken.None).ConfigureAwait(false);
                }
                catch (Exception e)
                {
                    _log.Warn($"SharePoint addAccount pre-snapshot failed: {e.Message}");
                }

                var result = await _auth.AcquireAsync(SharePointScopes.Default, ctx, ct).ConfigureAwait(false);
                if (result is Result<AuthResult, AuthFailureReason>.Success ok)
                {
                    ClearConnectError();

                    // Handles a null snapshot as empty. The counter rises only for an id not seen
                    // before, but the cache is set either way, so signing in again to an existing
                    // account resets its verdict to Valid with a fresh timestamp.
                    var beforeIds = new HashSet<string>(
                        (before ?? Array.Empty<AccountInfo>()).Select(a => a.HomeAccountId),
                        StringComparer.Ordinal);
                    if (!beforeIds.Contains(ok.Value.HomeAccountId))
                    {
                        SharePointCounters.IncAuthAccountAdded();
                    }
                    SharePointAccountValidityCache.Set(
                        ok.Value.HomeAccountId,
                        new SharePointAccountValidityCache.Entry(
                            AccountValidityStatus.Valid,
                            DateTimeOffset.UtcNow,
                            FailureReason: null));
                }
                else if (result is Result<AuthResult, AuthFailureReason>.Failure bad)
                {
                    _log.Warn($"SharePoint addAccount failed: {bad.Message}");
                    // Turns the failure reason into user-facing text; unmapped reasons fall back
                    // to the coordinator's message.
                    PushConnectError(MapAddAccountFailure(bad.Reason, bad.Message, _auth.ConsentRequiredMessage));
                }
            }
            catch (Exception e)
            {
                _log.Error("SharePoint addAccount threw", e);
                PushConnectError(e.Message);
            }
            finally
            {
                _pushState("dms.sharepoint.status");
                _pushState("dms.sharepoint.accounts");
            }
        }

        private void PushConnectError(string message)
        {
            // A null message is stored as empty, so LastError is never set to null here.
            SharePointConnectErrorState.LastError = message ?? string.Empty;
            _pushState("dms.sharepoint.lastConnectError");
        }

        private void ClearConnectError()
        {
            // Skips the push when there is no error to clear, so a successful flow raises no
            // lastConnectError notification unless an error was showing.
            if (string.IsNullOrEmpty(SharePointConnectErrorState.LastError))
            {
                return;
            }
            SharePointConnectErrorState.LastError = string.Empty;
            _pushState("dms.sharepoint.lastConnectError");
        }

        /// <summary>
        /// Returns the first account, in after order, whose id is absent from before, using ordinal
        /// comparison, so ids differing only by case count as different. With before = [A] and
        /// after = [A, C, D], it returns C. Returns null when nothing is new.
        /// </summary>
        private static AccountInfo? DiffNewAccount(IReadOnlyList<AccountInfo>? before, IReadOnlyList<AccountInfo> after)
        {
            var beforeIds = new HashSet<string>(
                (before ?? Array.Empty<AccountInfo>()).Select(a => a.HomeAccountId),
                StringComparer.Ordinal);
            foreach (var a in after)
            {
                if (!beforeIds.Contains(a.HomeAccountId))
                {
                    return a;
                }
            }
            return null;
        }

        /// <summary>
        /// ConsentRequired uses the coordinator-supplied text; reasons not listed use the failure's
        /// own message or, if that is null, a generic line.
        /// </summary>
        private static string MapAddAccountFailure(AuthFailureReason reason, string message, string consentRequiredMessage) =>
            reason switch
            {
                AuthFailureReason.ConsumerMsaNotSupported => "Personal Microsoft Accounts aren't supported. Sign in with a work or school account.",
                AuthFailureReason.ConsentRequired => consentRequiredMessage,
                AuthFailureReason.BrokerUnavailable => "Windows authentication broker is unavailable; SharePoint sign-in fell back to the system browser and failed.",
                AuthFailureReason.NetworkError => "Could not reach Microsoft Entra. Check the network connection and try again.",
                AuthFailureReason.NoCachedAccount => "No cached SharePoint account. Sign in to add one.",
                _ => message ?? "SharePoint sign-in failed.",
            };

        // ---- per-account row + validity helpers ---------------------------------

        // Returns one row per cached account. Uses _auth.GetAccountsAsync and the
        // in-memory SharePointAccountValidityCache for the last-known verdict.
        public static IReadOnlyList<SharePointAccountRow> ReadAccounts(IAuthCoordinator? auth)
        {
            // Blocks synchronously on the async account read. Any exception, or a null
            // coordinator, yields an empty list instead of propagating.
            if (auth == null) return Array.Empty<SharePointAccountRow>();
            try
            {
                var accounts = auth.GetAccountsAsync(CancellationToken.None).GetAwaiter().GetResult();
                if (accounts.Count > 0)
                {
                    // Drops cache entries for accounts no longer present. An empty account list
                    // leaves all existing entries in place.
                    SharePointAccountValidityCache.RetainOnly(accounts.Select(a => a.HomeAccountId));
                }
                return accounts.Select(toRow).ToArray();
            }
            catch
            {
                return Array.Empty<SharePointAccountRow>();
            }
        }

        // Returns the number of cached accounts, or 0 on any failure.
        public static int SafeAccountCount(IAuthCoordinator? auth)
        {
            if (auth == null) return 0;
            try
            {
                // Blocks synchronously like ReadAccounts but does not prune the validity cache.
                var accounts = auth.GetAccountsAsync(CancellationToken.None).GetAwaiter().GetResult();
                return accounts.Count;
            }
            catch
            {
                return 0;
            }
        }

        private static SharePointAccountRow toRow(AccountInfo account)
        {
            // Combines the live account data with the last stored verdict for the same
            // HomeAccountId.
            var entry = SharePointAccountValidityCache.Get(account.HomeAccountId);
            var tenantDisplay = DeriveTenantDisplay(account.TenantId, account.Username);
            return new SharePointAccountRow(
                HomeAccountId:        account.HomeAccountId,
                Username:             account.Username,
                TenantId:             account.TenantId,
                TenantDisplay:        tenantDisplay,
                Validity:             entry.Status,
                ValidityReason:       entry.FailureReason,
                LastCheckedUtc:       entry.CheckedAtUtc?.ToString("o"));
        }

        public static string DeriveTenantDisplay(string? tenantId, string? username)
        {
            if (!string.IsNullOrEmpty(username))
            {
                var at = username.IndexOf('@');
                if (at > 0 && at < username.Length - 1)
                {
                    return username.Substring(at + 1);
                }
            }
            if (string.IsNullOrEmpty(tenantId)) return string.Empty;
            // A GUID tenant id yields empty text, so only a non-GUID tenant value is shown as the
            // display name.
            if (Guid.TryParse(tenantId, out _))
            {
                return string.Empty;
            }
            return tenantId;
        }

        public async Task SignOutAccountAsync(string homeAccountId)
        {
            try
            {
                // Signs out a single account; other cached accounts are untouched, unlike
                // DisconnectAsync.
                var result = await _auth.SignOutAsync(homeAccountId, CancellationToken.None).ConfigureAwait(false);
                if (result is Result<bool, AuthFailureReason>.Failure fail)
                {
                    _log.Warn($"SharePoint signOutAccount({homeAccountId}) failed: {fail.Reason} {fail.Message}");
                    // Returns early on failure, so the account's cache entry is kept; the finally
                    // block still pushes status and accounts.
                    PushConnectError(fail.Message ?? "Sign out failed.");
                    return;
                }
                SharePointAccountValidityCache.Remove(homeAccountId);
            }
            catch (Exception e)
            {
                _log.Error($"SharePoint signOutAccount({homeAccountId}) threw", e);
                PushConnectError(e.Message);
            }
            finally
            {
                _pushState("dms.sharepoint.status");
                _pushState("dms.sharepoint.accounts");
            }
        }

        private async Task RefreshAccountValidityCoreAsync(string homeAccountId)
        {
            try
            {
                // Stores the coordinator's verdict together with its own CheckedAtUtc, not the
                // local clock.
                var result = await _auth.CheckAccountValidityAsync(homeAccountId, CancellationToken.None).ConfigureAwait(false);
                SharePointAccountValidityCache.Set(
                    homeAccountId,
                    new SharePointAccountValidityCache.Entry(
                        result.Status,
                        result.CheckedAtUtc,
                        result.FailureReason));
            }
            catch (Exception e)
            {
                _log.Warn($"SharePoint refreshAccountValidity({homeAccountId}) failed", e);
                // An exception is recorded as Unknown with the exception text as reason and the
                // current time, so the row can show why the check did not finish.
                SharePointAccountValidityCache.Set(
                    homeAccountId,
                    new SharePointAccountValidityCache.Entry(
                        AccountValidityStatus.Unknown,
                        DateTimeOffset.UtcNow,
                        FailureReason: e.Message));
            }
        }

        public async Task RefreshAccountValidityAsync(string homeAccountId)
        {
            await RefreshAccountValidityCoreAsync(homeAccountId).ConfigureAwait(false);
            // Pushes only the accounts key, not status, since only per-account verdicts changed.
            _pushState("dms.sharepoint.accounts");
        }

        public async Task RefreshAllAccountsAsync()
        {
            try
            {
                var accounts = await _auth.GetAccountsAsync(CancellationToken.None).ConfigureAwait(false);
                // Checks run concurrently. Each core call catches its own exceptions, so WhenAll
                // itself does not fault and only a failed account read reaches the catch below.
                await Task.WhenAll(accounts.Select(a => RefreshAccountValidityCoreAsync(a.HomeAccountId))).ConfigureAwait(false);
                // Runs only after every check has completed, whatever verdicts they produced.
                ClearConnectError();
            }
            catch (Exception e)
            {
                // This failure is logged but not pushed as a connect error, so any earlier error
                // text stays as it was.
                _log.Warn("SharePoint refreshAccounts failed", e);
            }
            finally
            {
                _pushState("dms.sharepoint.status");
                _pushState("dms.sharepoint.accounts");
            }
        }
    }
}
