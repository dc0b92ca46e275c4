using System.Collections.Immutable;
using System.Reflection;
using Lornetec.Identity;
using Lornetec.Utilities.NetStandard;
using log4net;

namespace Lornetec.Office.Mip;

/// <summary>
/// Shared sign-in plumbing.
/// </summary>
internal static class MipSignIn
{
    private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod()!.DeclaringType!);

    /// <summary>
    /// Resolves the Entra account MIP must act as: the remembered account when a preferred home id
    /// is supplied, the first remembered account otherwise, else a sign-in.
    /// </summary>
    /// <remarks>
    /// No sign-in is started when the caller does not allow one. The caller gets
    /// <see cref="MipAuthRequiredException" /> instead.
    /// </remarks>
    public static async Task<AccountInfo> ResolveEngineAccountAsync(
        IAuthCoordinator coordinator,
        IdentityAuthContext auth,
        CancellationToken ct)
    {
        // A remembered account always wins over a new sign-in, even when interactive sign-in is
        // allowed.
        var remembered = await FindRememberedAsync(coordinator, auth, ct).ConfigureAwait(false);

        if (remembered is not null)
        {
            return RequireUsername(remembered);
        }

        if (!auth.AllowInteractive)
        {
            throw new MipAuthRequiredException(
                "No Microsoft account is signed in, and this call does not allow interactive sign-in.");
        }

        // The reply is checked only against the success case; every other result is turned into an
        // exception by Describe.
        var result = await coordinator.AcquireAsync(MipIdentityProfile.ProtectionScopes, auth, ct)
            .ConfigureAwait(false);
        if (result is not Result<AuthResult, AuthFailureReason>.Success success)
        {
            throw Describe(result);
        }

        return RequireUsername(new AccountInfo(
            success.Value.Username,
            success.Value.TenantId,
            success.Value.HomeAccountId,
            success.Value.HomeTenantId));
    }

    /// <summary>
    /// Finds the remembered account whose home id equals the preferred one, or the first remembered
    /// account when no preferred home id is given. Returns <see langword="null" /> when nothing
    /// matches or no account is remembered.
    /// </summary>
    private static async Task<AccountInfo?> FindRememberedAsync(
        IAuthCoordinator coordinator,
        IdentityAuthContext auth,
        CancellationToken ct)
    {
        var accounts = await coordinator.GetAccountsAsync(ct).ConfigureAwait(false);
        if (accounts.Count == 0)
        {
            return null;
        }

        // If a preferred home id is given but no remembered account matches, this returns null
        // instead of falling back to the first account. The ordinal comparison makes the match
        // case-sensitive.
        return string.IsNullOrEmpty(auth.PreferredAccountHomeId)
            ? accounts[0]
            : accounts.FirstOrDefault(account =>
                string.Equals(account.HomeAccountId, auth.PreferredAccountHomeId, StringComparison.Ordinal));
    }

    /// <summary>
    /// Finds the account that actually holds the <em>file's</em> tenant, so a failed open can be
    /// retried as that account.
    ///
    /// <para>
    /// It walks the attempts planned from every remembered account, probing each silently, and
    /// offers the account picker for the tenant where the plan includes one. When no attempt
    /// succeeds, the tenant's consent failure, the last transient failure or the original
    /// <see cref="MipWrongTenantException" /> is thrown.
    /// </para>
    /// </summary>
    public static async Task<string?> FindTenantAccountAsync(
        IAuthCoordinator coordinator,
        IdentityAuthContext auth,
        MipWrongTenantException wrongTenant,
        CancellationToken ct)
    {
        var accounts = await coordinator.GetAccountsAsync(ct).ConfigureAwait(false);
        var attempts = MipTenantRouting.PlanAttempts(
            accounts,
            wrongTenant.FileTenantId,
            wrongTenant.SignedInAsHomeAccountId,
            auth.AllowInteractive);
        // Starts from any consent failure already carried by the wrong-tenant error, so it
        // survives even when every attempt fails for some other reason.
        MipException? consentFailure = wrongTenant.ConsentFailure;
        Result<AuthResult, AuthFailureReason>? transientFailure = null;

        // Attempts run in planned order and the first success wins; a silent attempt that fails
        // for any reason other than cancellation moves on to the next one.
        foreach (var attempt in attempts)
        {
            // A picker attempt drops the preferred account so the user can choose freely; a silent
            // probe pins the planned account and forbids interaction. Both clear the claims
            // challenge from the original call.
            var attemptAuth = attempt.IsPicker
                ? auth with
                {
                    TenantId = attempt.TenantId,
                    ForceAccountPicker = true,
                    PreferredAccountHomeId = null,
                    ClaimsChallenge = null,
                }
                : auth with
                {
                    TenantId = attempt.TenantId,
                    PreferredAccountHomeId = attempt.AccountHomeId,
                    AllowInteractive = false,
                    ForceAccountPicker = false,
                    ClaimsChallenge = null,
                };

            Log.Info(attempt.IsPicker
                ? $"Offering the account picker for tenant {attempt.TenantId ?? "(account's own)"}."
                : $"Probing account {attempt.AccountHomeId} silently for tenant {attempt.TenantId ?? "(account's own)"}.");

            var acquired = await coordinator.AcquireAsync(
                    MipIdentityProfile.ProtectionScopes,
                    attemptAuth,
                    ct)
                .ConfigureAwait(false);
            if (acquired is Result<AuthResult, AuthFailureReason>.Success success)
            {
                // A silent probe names its account up front, so that id is returned; a picker
                // attempt has none, so the id of the account the user actually chose is returned.
                return attempt.AccountHomeId ?? success.Value.HomeAccountId;
            }

            if (attempt.IsPicker)
            {
                // Closing the picker rethrows the original wrong-tenant error rather than a
                // sign-in error, so the caller sees that the file belongs to another tenant.
                if (acquired is Result<AuthResult, AuthFailureReason>.CancelledResult ||
                    (acquired is Result<AuthResult, AuthFailureReason>.Failure { Reason: AuthFailureReason.InteractiveFailed }))
                {
                    throw wrongTenant;
                }

                // A hard picker failure ends the tenant walk.
                throw Describe(acquired);
            }

            // A cancelled silent probe first honours the caller's token; if that token was not
            // cancelled, the cancellation is reported as an auth-required error.
            if (acquired is Result<AuthResult, AuthFailureReason>.CancelledResult)
            {
                ct.ThrowIfCancellationRequested();
                throw Describe(acquired);
            }

            if (acquired is Result<AuthResult, AuthFailureReason>.Failure { Reason: AuthFailureReason.ConsentRequired })
            {
                // Remember the tenant's explanation; keep walking - a sibling account may still
                // be accepted silently.
                consentFailure = Describe(acquired);
                continue;
            }

            // Only the last transient failure is kept. Other failure reasons are dropped and the
            // walk simply continues.
            if (acquired is Result<AuthResult, AuthFailureReason>.Failure { Reason: AuthFailureReason.NetworkError })
            {
                transientFailure = acquired;
            }
        }

        // A consent failure outranks a transient one, and the original wrong-tenant error is used
        // only when neither occurred. The consent failure may come from the wrong-tenant error
        // itself, even before any attempt runs.
        throw consentFailure ?? (transientFailure is { } last
            ? Describe(last)
            : wrongTenant);
    }

    /// <summary>
    /// Maps a failed sign-in to an exception the host and Purview both understand.
    ///
    /// TransientError is the one <em>retryable</em> failure, so it maps to
    /// <see cref="MipTransientException" /> rather than to an auth failure.
    /// </summary>
    public static MipException Describe(Result<AuthResult, AuthFailureReason> result) => result switch {
        Result<AuthResult, AuthFailureReason>.CancelledResult =>
            new MipAuthRequiredException("Microsoft sign-in was cancelled."),
        Result<AuthResult, AuthFailureReason>.Failure { Reason: AuthFailureReason.NetworkError } failure =>
            new MipTransientException("Microsoft sign-in could not reach the service: " + failure.Message, failure.Cause),
        Result<AuthResult, AuthFailureReason>.Failure { Reason: AuthFailureReason.ConsentRequired } failure =>
            new MipConsentRequiredException(
                "This Microsoft 365 tenant has not approved Lornetec for protected files. " +
                "A tenant administrator must grant the application Azure Rights Management " +
                $"'user_impersonation'. ({failure.Message})",
                failure.Cause),
        Result<AuthResult, AuthFailureReason>.Failure failure => new MipAuthRequiredException(
            $"Microsoft sign-in failed ({failure.Reason}): {failure.Message}", failure.Cause)
        {
            IsUnclassified = failure.Reason == AuthFailureReason.Unknown,
        },
        Result<AuthResult, AuthFailureReason>.Success =>
            throw new InvalidOperationException("Describe describes failed sign-ins; this one succeeded."),
        _ => new MipAuthRequiredException("Microsoft sign-in returned an unrecognised result."),
    };

    /// <summary>
    /// Microsoft usually populates the username from the id token, but can omit it. Purview cannot
    /// identify a protection engine without one, so this fails with a description of the account.
    /// </summary>
    private static AccountInfo RequireUsername(AccountInfo account) =>
        string.IsNullOrWhiteSpace(account.Username)
            ? throw new MipAuthRequiredException(
                "The signed-in Microsoft account carries no username " +
                $"(tenant '{account.TenantId}', home account id '{account.HomeAccountId}'); " +
                "Purview cannot identify a protection engine without one.")
            : account;
}
