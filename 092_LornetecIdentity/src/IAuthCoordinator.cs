namespace Lornetec.Identity;

using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

using Lornetec.Utilities.NetStandard;

/// <summary>
/// The single user-facing entry point to Azure AD authentication.
/// </summary>
public interface IAuthCoordinator : IInteractiveSignInController
{
    /// <summary>
    /// Acquire an access token for the requested scopes.
    /// </summary>
    Task<Result<AuthResult, AuthFailureReason>> AcquireAsync(IReadOnlyCollection<String> scopes, IdentityAuthContext ctx, CancellationToken ct);

    /// <summary>The currently signed-in account, or null when none is cached.</summary>
    Task<AccountInfo> GetCurrentAccountAsync(CancellationToken ct);

    /// <summary>The known accounts.</summary>
    Task<IReadOnlyList<AccountInfo>> GetAccountsAsync(CancellationToken ct);

    /// <summary>
    /// Non-interactive validity probe for one account, using
    /// <see cref="IdentityClientProfile.ValidityProbeScopes"/>.
    /// </summary>
    Task<AccountValidity> CheckAccountValidityAsync(String homeAccountId, CancellationToken ct);

    /// <summary>
    /// Explicitly remove one account from the shared cache.
    /// </summary>
    Task<Result<Boolean, AuthFailureReason>> SignOutAsync(String homeAccountId, CancellationToken ct);

    /// <summary>
    /// Whether the OS broker (WAM) is reachable on this host.
    /// </summary>
    Task<Boolean> IsBrokerAvailableAsync(CancellationToken ct);

    /// <summary>
    /// Human-readable message for <see cref="AuthFailureReason.ConsentRequired"/>.
    /// </summary>
    String ConsentRequiredMessage { get; }

    /// <summary>
    /// Whether an interactive sign-in is in flight.
    /// </summary>
    Boolean IsInteractiveInFlight { get; }

    /// <summary>
    /// Fires when the signed-in accounts change.
    /// </summary>
    event EventHandler<AccountsChangedEventArgs> AccountsChanged;
}
