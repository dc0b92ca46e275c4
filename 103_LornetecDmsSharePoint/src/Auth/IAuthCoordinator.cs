#nullable enable

using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Lornetec.Dms.SharePoint.Common;

namespace Lornetec.Dms.SharePoint.Auth
{
    /// <summary>
    /// Contract for authentication coordination.
    /// </summary>
    public interface IAuthCoordinator : IInteractiveSignInController
    {
        /// <summary>
        /// Acquires an access token for the specified scopes.
        /// </summary>
        /// <param name="scopes">The scopes to request.</param>
        /// <param name="ctx">Authentication context.</param>
        /// <param name="ct">Cancellation token.</param>
        /// <returns>The authentication result.</returns>
        Task<Result<AuthResult, AuthFailureReason>> AcquireAsync(
            IReadOnlyCollection<string> scopes,
            SharePointAuthContext ctx,
            CancellationToken ct);

        /// <summary>
        /// Gets the currently selected account.
        /// </summary>
        /// <param name="ct">Cancellation token.</param>
        /// <returns>The current account or null if none.</returns>
        Task<AccountInfo?> GetCurrentAccountAsync(CancellationToken ct);

        /// <summary>
        /// Gets all cached accounts.
        /// </summary>
        /// <param name="ct">Cancellation token.</param>
        /// <returns>All cached accounts.</returns>
        Task<IReadOnlyList<AccountInfo>> GetAccountsAsync(CancellationToken ct);

        /// <summary>
        /// Checks whether a cached account still has a working identity,
        /// based on an operation-aware distinction between transient and permanent failures.
        /// Attempts silent token acquisition to determine validity.
        /// </summary>
        /// <param name="homeAccountId">Opaque account identifier.</param>
        /// <param name="ct">Cancellation token.</param>
        /// <returns>Validity result with appropriate status and reason if non-valid.</returns>
        Task<AccountValidity> CheckAccountValidityAsync(string homeAccountId, CancellationToken ct);

        /// <summary>
        /// Signs out from the specified account.
        /// </summary>
        /// <param name="homeAccountId">Opaque account identifier.</param>
        /// <param name="ct">Cancellation token.</param>
        /// <returns>Result indicating success or failure.</returns>
        Task<Result<bool, AuthFailureReason>> SignOutAsync(string homeAccountId, CancellationToken ct);

        /// <summary>
        /// Determines whether WAM broker is available on this platform/runtime.
        /// </summary>
        /// <param name="ct">Cancellation token.</param>
        /// <returns>True if broker is available, false otherwise.</returns>
        Task<bool> IsBrokerAvailableAsync(CancellationToken ct);

        /// <summary>
        /// Gets whether an interactive authentication operation is in progress.
        /// </summary>
        bool IsInteractiveInFlight { get; }

        /// <summary>
        /// Raised when the set of cached accounts changes.
        /// </summary>
        event EventHandler<AccountsChangedEventArgs>? AccountsChanged;
    }
}
