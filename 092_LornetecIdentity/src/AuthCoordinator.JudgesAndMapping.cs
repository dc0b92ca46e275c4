using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using Microsoft.Identity.Client;
using Lornetec.Utilities.NetStandard;

namespace Lornetec.Identity
{
    /// <summary>
    /// Static MSAL-outcome predicates, the failure-reason mappings shared by
    /// every acquire path, the emergency-stop bookkeeping, account-change
    /// publication, and parent-window resolution for the interactive builder.
    /// </summary>
    public partial class AuthCoordinator
    {
        /// <summary>
        /// The caller's token also counts as a user cancel, so a caller abort is never reported as
        /// a timeout.
        /// </summary>
        internal static bool IsUserCancellation(bool callerCancelled, bool cancelRequested, bool nativeUserCancel)
        {
            // Caller-token, CancelInteractive, and MSAL's user-cancelled
            // signature are the three user-cancellation signals.
            return callerCancelled || cancelRequested || nativeUserCancel;
        }

        /// <summary>
        /// Turns a cancelled attempt into the authorize result: Cancelled when
        /// the user or caller cancelled, otherwise the interactive timeout
        /// expired and the sign-in is reported as failed.
        /// </summary>
        private Result<AuthResult, AuthFailureReason> DescribeCancelledAttempt(
            bool userCancellation,
            CancellationToken ct)
        {
            // If neither signal is set, the cancellation came from the interactive timeout.
            if (AuthCoordinator.IsUserCancellation(
                    ct.IsCancellationRequested,
                    this.interactiveAuthorizeCancelRequested,
                    userCancellation))
            {
                this.profile.Counters.AcquireInteractiveCancelled();
                return Result.Cancelled<AuthResult, AuthFailureReason>();
            }

            log.Warn($"[{this.profile.Events.AcquireFailedInteractive}] interactive sign-in watchdog expired " + $"after {this.InteractiveSignInTimeout.TotalSeconds:F0}s; sign-in flow never completed");
            this.profile.Counters.AcquireInteractiveFailed();
            return Result.Fail<AuthResult, AuthFailureReason>(
                AuthFailureReason.InteractiveFailed,
                this.profile.DisplayName + " sign-in timed out before completing. Please try signing in again.");
        }

        /// <summary>
        /// Returns a Fail Result with the right reason for the post-silent
        /// branch when AllowInteractive is false; null otherwise so the
        /// caller can fall through to interactive.
        /// </summary>
        internal static Result<AuthResult, AuthFailureReason>? DescribeSilentFailure(Exception ex, bool allowInteractive)
        {
            if (allowInteractive)
            {
                return null;
            }
            var reason = AuthCoordinator.ClassifyFailure(ex);

            // AccountNotInTenant is account-level, not consent: its message
            // is the surfaced exception's own.
            string message = reason switch
            {
                AuthFailureReason.ConsentRequired => ConsentRequiredMessage,
                AuthFailureReason.AccountNotInTenant => ex.Message,
                _ => "No cached account; interactive sign-in required",
            };
            return Result.Fail<AuthResult, AuthFailureReason>(reason, message, cause: ex);
        }

        internal static string DescribeInteractiveFailure(Exception ex)
        {
            // Only the consent wording replaces the MSAL text; everything
            // else keeps the MSAL message.
            return ex is MsalException msal && AuthCoordinator.IsConsentFailure(msal)
                ? ConsentRequiredMessage
                : ex.Message;
        }

        /// <summary>
        /// Whether an MSAL acquisition failed because consent was declined or
        /// is missing.
        /// </summary>
        internal static bool IsConsentFailure(MsalException ex)
        {
            // && binds tighter than ||, so the classification test applies only to UI-required
            // exceptions, while the error-code and message checks apply to any MSAL exception.
            return ex is MsalUiRequiredException uiReq
                   && uiReq.Classification == UiRequiredExceptionClassification.ConsentRequired
                   || ex.ErrorCode == "access_denied"
                   || ex.ErrorCode == "consent_required"
                   || ex.Message.Contains("AADSTS65001:", StringComparison.Ordinal)
                   || ex.Message.Contains("AADSTS650057:", StringComparison.Ordinal);
        }

        internal static bool IsAccountNotInTenant(MsalException ex)
        {
            // AADSTS50020: user account from X does not exist in tenant Y
            // AADSTS90072: passthrough auth not configured for tenant Y
            // AADSTS50034: user account does not exist in tenant Y
            return ex.Message.Contains("AADSTS50020:", StringComparison.Ordinal)
                   || ex.Message.Contains("AADSTS90072:", StringComparison.Ordinal)
                   || ex.Message.Contains("AADSTS50034:", StringComparison.Ordinal);
        }

        internal static AuthFailureReason ClassifyFailure(Exception ex)
        {
            // Transient network errors take priority so callers can decide
            // to retry.
            if (AuthCoordinator.IsTransient(ex))
            {
                return AuthFailureReason.NetworkError;
            }
            // Broker failures: MSAL couldn't reach or use the broker.
            if (ex is MsalServiceException msalSvc && AuthCoordinator.IsBrokerOrRedirectFailure(msalSvc.ErrorCode))
            {
                return AuthFailureReason.BrokerUnavailable;
            }
            if (ex is MsalException msal && AuthCoordinator.IsConsentFailure(msal))
            {
                return AuthFailureReason.ConsentRequired;
            }
            if (ex is MsalException msalAcc && AuthCoordinator.IsAccountNotInTenant(msalAcc))
            {
                return AuthFailureReason.AccountNotInTenant;
            }
            if (ex is MsalUiRequiredException)
            {
                return AuthFailureReason.NoCachedAccount;
            }
            return AuthFailureReason.Unknown;
        }

        /// <summary>
        /// Flattens MSAL's AdditionalExceptionData dictionary to a single
        /// diagnostic string.
        /// </summary>
        private static string FlattenAdditionalData(IReadOnlyDictionary<string, string>? data)
        {
            if (data == null || data.Count == 0)
            {
                return "(none)";
            }
            var sb = new System.Text.StringBuilder();
            foreach (var kv in data)
            {
                if (sb.Length > 0)
                {
                    sb.Append("; ");
                }
                sb.Append(kv.Key).Append('=').Append(kv.Value);
            }
            return sb.ToString();
        }

        internal static bool IsTransient(Exception ex)
        {
            // Unwrap once: MSAL wraps HttpRequestException in MsalServiceException.
            return ex is System.Net.Http.HttpRequestException
                || ex is System.Net.Sockets.SocketException
                || ex is TimeoutException
                || ex is OperationCanceledException
                || ex.InnerException is System.Net.Http.HttpRequestException or System.Net.Sockets.SocketException or TimeoutException;
        }

        private bool ShouldDebounceInteractive(IdentityAuthContext ctx)
        {
            if (!this.profile.DebounceSilentFailures) return false;
            int count = Volatile.Read(ref this.consecutiveSilentFailures);
            long ticks = Interlocked.Read(ref this.lastSilentFailureTicks);
            // A value of 0 means no recorded failure; any other value is converted back to a UTC
            // time.
            DateTime? lastFailure = ticks == 0L ? null : new DateTime(ticks, DateTimeKind.Utc);
            var (debounce, resetWindow) = AuthCoordinator.ShouldDebounceInteractive(
                ctx: ctx,
                consecutiveSilentFailures: count,
                lastSilentFailureUtc: lastFailure,
                nowUtc: DateTime.UtcNow,
                threshold: AuthCoordinator.EmergencyStopThreshold,
                window: AuthCoordinator.EmergencyStopWindow);

            if (resetWindow)
            {
                // Reset so the next silent failure starts a fresh window.
                this.ResetFailureTracking();
            }
            return debounce;
        }

        /// <summary>
        /// Pure decision form of the debounce. Tuple is (debounce, resetWindow).
        /// </summary>
        internal static (bool Debounce, bool ResetWindow) ShouldDebounceInteractive(
            IdentityAuthContext ctx,
            int consecutiveSilentFailures,
            DateTime? lastSilentFailureUtc,
            DateTime nowUtc,
            int threshold,
            TimeSpan window)
        {
            // UserInitiated means the user explicitly asked for a fresh
            // sign-in (Authorize button).
            if (ctx.UserInitiated) return (false, false);
            // Interactive requests pass below the threshold; a non-interactive request goes on
            // even with zero failures, but is debounced only at or above the threshold.
            if (ctx.AllowInteractive && consecutiveSilentFailures < threshold) return (false, false);
            if (lastSilentFailureUtc == null) return (false, false);
            // For example, with a 10-minute window a failure 11 minutes old gives no debounce and
            // resets the counters.
            if (nowUtc - lastSilentFailureUtc.Value > window) return (false, true);
            return (consecutiveSilentFailures >= threshold, false);
        }

        private void RecordFailure(AuthFailureReason reason)
        {
            Interlocked.Increment(ref this.consecutiveSilentFailures);
            // Written after the count increments, so a concurrent reader can briefly see the new
            // count alongside the old time.
            Interlocked.Exchange(ref this.lastSilentFailureTicks, DateTime.UtcNow.Ticks);
            Volatile.Write(ref this.lastSilentFailureReasonValue, (int)reason);
        }

        private void ResetFailureTracking()
        {
            Interlocked.Exchange(ref this.consecutiveSilentFailures, 0);
            Interlocked.Exchange(ref this.lastSilentFailureTicks, 0L);
            Volatile.Write(ref this.lastSilentFailureReasonValue, (int)AuthFailureReason.NoCachedAccount);
        }

        private void PublishAccountsChanged(IReadOnlyList<AccountInfo>? knownSnapshot = null)
        {
            // Bump first, before the null check: an event with no subscriber
            // must still publish a new epoch.
            SignedInAccountsEpoch.Bump();
            EventHandler<AccountsChangedEventArgs>? handler = this.AccountsChanged;
            if (handler == null)
            {
                return;
            }
            if (knownSnapshot != null)
            {
                try
                {
                    handler(this, new AccountsChangedEventArgs(knownSnapshot));
                }
                catch (Exception ex)
                {
                    // Anything a subscriber throws must not escape.
                    log.Warn("AccountsChanged event handler failed: " + ex.Message);
                }
                return;
            }
            // No snapshot: query the cache on the ThreadPool.
            _ = Task.Run(async () =>
            {
                try
                {
                    // This.pca is read when the task runs, so the snapshot comes from whichever
                    // app is primary at that moment.
                    IReadOnlyList<AccountInfo> snapshot = this.pca == null
                        ? Array.Empty<AccountInfo>()
                        : (await this.pca.GetAccountsAsync().ConfigureAwait(false)).Select(ToAccountInfo).ToList();
                    handler(this, new AccountsChangedEventArgs(snapshot));
                }
                catch (Exception ex)
                {
                    // Covers both a faulted query and a throwing handler.
                    log.Warn("AccountsChanged event handler failed: " + ex.Message);
                }
            });
        }

        private static nint ResolveParentHwnd(nint supplied)
        {
            return EnsureParentHwnd(supplied, OperatingSystem.IsWindows());
        }

        /// <summary>
        /// The broker needs a parent window: the supplied one, else this
        /// process's foreground window, else the desktop window.
        /// </summary>
        internal static nint EnsureParentHwnd(nint supplied, bool isWindows)
        {
            if (supplied != IntPtr.Zero)
            {
                return supplied;
            }
            if (!isWindows)
            {
                return IntPtr.Zero;
            }
            nint foreground = NativeMethods.GetForegroundWindow();
            if (foreground != IntPtr.Zero && IsOwnProcessWindow(foreground))
            {
                return foreground;
            }
            // The desktop window is used when the foreground window belongs to another process, so
            // the broker never attaches to another app's window.
            return NativeMethods.GetDesktopWindow();
        }

        private static bool IsOwnProcessWindow(nint hwnd)
        {
            try
            {
                // GetWindowThreadProcessId returns 0 for a window that is no longer valid.
                return NativeMethods.GetWindowThreadProcessId(hwnd, out uint processId) != 0u
                    && (int)processId == Environment.ProcessId;
            }
            catch
            {
                return false;
            }
        }

        private static AuthResult ToAuthResult(AuthenticationResult result)
        {
            List<string> roles = result.ClaimsPrincipal?.FindAll("roles").Select(claim => claim.Value).ToList()
                ?? new List<string>();
            return new AuthResult(
                result.AccessToken,
                result.TenantId ?? string.Empty,
                result.Account?.Username ?? string.Empty,
                result.Account?.HomeAccountId?.Identifier ?? string.Empty,
                result.Account?.HomeAccountId?.TenantId ?? string.Empty,
                result.ExpiresOn,
                roles);
        }
    }
}
