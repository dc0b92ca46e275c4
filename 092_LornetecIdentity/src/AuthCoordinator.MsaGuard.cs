using System;
using System.Linq;
using System.Threading.Tasks;

using Microsoft.Identity.Client;

using Lornetec.Utilities.NetStandard;

namespace Lornetec.Identity
{
    /// <summary>
    /// The consumer-MSA guard around an acquire: a result whose home tenant
    /// is the reserved consumer tenant is a personal account the app does
    /// not support, is rejected, and is signed back out.
    /// </summary>
    public partial class AuthCoordinator
    {
        /// <summary>
        /// Consumer-MSA guard around an acquire.
        /// </summary>
        /// <remarks>
        /// A rejected account is removed from <paramref name="pca"/>'s cache
        /// so the next attempt cannot acquire it silently.
        /// </remarks>
        /// <returns>
        /// ConsumerMsaNotSupported when a rejection ran, else null for
        /// acceptance.
        /// </returns>
        private async Task<Result<AuthResult, AuthFailureReason>?> AfterMsalAcquireAsync(
            IPublicClientApplication pca,
            AuthenticationResult msalResult)
        {
            // Turned off by the profile, every account is accepted, including consumer accounts.
            if (!this.profile.RejectConsumerMsa)
            {
                return null;
            }

            // Project the MSAL result into the same shape the silent path
            // emits and see whether the account's home tenant is the
            // reserved consumer tenant.
            var authResult = ToAuthResult(msalResult);
            // A result without a tenant id passes the guard unchecked.
            if (string.IsNullOrEmpty(authResult.TenantId))
            {
                return null;
            }

            // The decision rests on HomeTenantId (the fourth field), not on the tenant the token
            // was issued for.
            var accountInfo = new AccountInfo(
                authResult.Username ?? string.Empty,
                authResult.TenantId,
                authResult.HomeAccountId ?? string.Empty,
                authResult.HomeTenantId ?? string.Empty);

            if (AuthCoordinator.IsConsumerMsa(accountInfo))
            {
                log.Warn($"[{this.profile.Events.AcquireFailedInteractive}] consumer-MSA account rejected (tenant={authResult.TenantId})");
                // Sign the rejected account back out so the next attempt isn't silent-ized.
                try
                {
                    // The account is looked up again by home id because the MSAL result's account
                    // object may not be the cached instance.
                    var freshAccounts = await pca.GetAccountsAsync().ConfigureAwait(false);
                    var match = freshAccounts
                        .FirstOrDefault(a => string.Equals(a.HomeAccountId?.Identifier, authResult.HomeAccountId, StringComparison.Ordinal));
                    if (match != null)
                    {
                        await pca.RemoveAsync(match).ConfigureAwait(false);
                    }
                }
                catch (Exception ex)
                {
                    log.Warn("Consumer-MSA sign-out raised: " + ex.Message);
                }
                return Result.Fail<AuthResult, AuthFailureReason>(
                    AuthFailureReason.ConsumerMsaNotSupported,
                    "Personal Microsoft Accounts aren't supported; sign in with a work or school account.");
            }
            return null;
        }
    }
}
