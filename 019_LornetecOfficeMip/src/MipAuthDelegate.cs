using System;
using System.Threading;
using Lornetec.Identity;
using log4net;
using Microsoft.InformationProtection;

namespace Lornetec.Office.Mip
{
    /// <summary>
    /// MIP's authentication bridge, inverted: instead of owning Microsoft sign-in, it
    /// forwards to the application's <see cref="IAuthCoordinator"/>.
    /// </summary>
    /// <remarks>
    /// <para>
    /// MIP requests tokens on arbitrary threads, sometimes several per operation. The
    /// coordinator is thread-agnostic, so this delegate simply delegates — it never
    /// captures or restores a synchronization context.
    /// </para>
    /// <para>
    /// Each MIP call is bracketed by <see cref="BeginRequest"/> / <see cref="EndRequest"/>
    /// so the request's target tenant, cancellation, and account binding are in scope
    /// while MIP blocks inside this object.
    /// </para>
    /// </remarks>
    internal sealed class MipAuthDelegate : IAuthDelegate
    {
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod()!.DeclaringType!);

        private readonly IAuthCoordinator auth;
        private readonly object gate = new();

        /// <summary>
        /// These fields are the single request slot. Concurrent operations sharing this instance
        /// would overwrite each other's context.
        /// </summary>
        private IdentityAuthContext context;
        private CancellationToken cancellation;
        private MipException lastFailure;
        private AccountInfo account;

        public MipAuthDelegate(IAuthCoordinator authCoordinator)
        {
            this.auth = authCoordinator;
        }

        /// <summary>
        /// Bind the account MIP will sign in as.
        /// </summary>
        public void BindAccount(AccountInfo account)
        {
            lock (gate)
            {
                this.account = account;
            }
        }

        public AccountInfo BoundAccount
        {
            get
            {
                lock (gate)
                {
                    return account;
                }
            }
        }

        /// <summary>
        /// Bracket the next MIP call with its request context. A single slot holds it.
        /// </summary>
        public void BeginRequest(IdentityAuthContext context, CancellationToken ct)
        {
            lock (gate)
            {
                this.context = context;
                this.cancellation = ct;
                // Clearing the failure here keeps an earlier request's reason from being reported
                // for this one.
                this.lastFailure = null;
            }
        }

        public void EndRequest()
        {
            lock (gate)
            {
                this.context = default;
                this.cancellation = default;
                this.lastFailure = null;
            }
        }

        /// <summary>
        /// The reason the last token request failed, so the result can carry it out of MIP,
        /// which only ever sees a bare <c>null</c> access token. Cleared once taken.
        /// </summary>
        public MipException TakeLastFailure()
        {
            lock (gate)
            {
                var failure = lastFailure;
                lastFailure = null;
                return failure;
            }
        }

        /// <summary>
        /// Called by MIP with the authority it just discovered, to obtain a token for
        /// <paramref name="resource"/>.
        /// </summary>
        public string AcquireToken(Microsoft.InformationProtection.Identity identity, string authority, string resource, string claims)
        {
            IdentityAuthContext requestContext;
            CancellationToken ct;
            AccountInfo requestAccount;

            lock (gate)
            {
                requestContext = context
                    ?? throw Fail(new MipAuthRequiredException("MIP asked for a token outside a Lornetec request."));
                ct = cancellation;
                requestAccount = account;
            }

            // A CAE claims challenge makes the coordinator refuse the cached token as stale.
            bool fromChallenge = string.IsNullOrWhiteSpace(claims) == false;
            if (fromChallenge)
            {
                requestContext = requestContext with { ClaimsChallenge = claims };
            }

            // The tenant named in the authority MIP discovered takes precedence. The request's own
            // tenant applies only when the authority does not name one.
            string tenantId = AuthorityTenant.Parse(authority) ?? requestContext.TenantId;
            Log.Info($"MIP auth callback: authority={authority} tenant={tenantId ?? "(none)"} account_tenant={(string.IsNullOrEmpty(requestAccount?.HomeTenantId) ? "(none)" : requestAccount.HomeTenantId)} resource={resource}");

            requestContext = requestContext with { TenantId = tenantId };
            if (string.IsNullOrWhiteSpace(requestAccount?.HomeAccountId) == false)
            {
                // The bound account steers the coordinator toward one cached identity, so MIP does
                // not sign in as someone else.
                requestContext = requestContext with { PreferredAccountHomeId = requestAccount!.HomeAccountId };
            }

            // Decline the browser where the account cannot restore the requested tenant, so
            // every other tenant's account yields at once rather than after a login window.
            // A CAE refresh keeps its browser: its account is expected to cover the tenant.
            bool narrow = fromChallenge is false && requestAccount is not null
                       && tenantId is not null && MipTenantRouting.IsHomeTenant(requestAccount, tenantId) is false;
            if (narrow)
            {
                requestContext = requestContext with { AllowInteractive = false };
            }

            Utilities.NetStandard.Result<AuthResult, AuthFailureReason> result;
            try
            {
                var task = auth.AcquireAsync(new[] { Scopes(resource) }, requestContext, ct);
                // MIP's callback is synchronous, so this blocks the SDK thread until the
                // coordinator finishes, including any interactive sign-in.
                result = task.GetAwaiter().GetResult();
            }
            catch (OperationCanceledException)
            {
                // Cancellation is turned into a recorded sign-in failure, because MIP would
                // otherwise see only a missing token.
                throw Fail(new MipAuthRequiredException("Microsoft sign-in was cancelled."));
            }

            if (result is Utilities.NetStandard.Result<AuthResult, AuthFailureReason>.Success success)
            {
                return RememberSuccess(success.Value.AccessToken);
            }

            // A declined narrow attempt against an account on a different tenant: another
            // account may already hold the tenant, so report that rather than "tenant required".
            if (narrow
                && result is Utilities.NetStandard.Result<AuthResult, AuthFailureReason>.Failure declined
                && MipTenantRouting.AnotherAccountMayFix(declined.Reason) is true)
            {
                // The consent failure, if there is one, is kept as an inner detail, so a consent
                // problem stays visible behind the wrong-tenant report.
                throw Fail(MipWrongTenantException.For(
                    tenantId,
                    requestAccount,
                    declined.Cause,
                    MipSignIn.Describe(declined) as MipConsentRequiredException));
            }

            // Record why, so the caller sees it rather than MIP's bare "null token".
            throw Fail(MipSignIn.Describe(result));
        }

        // -- Helpers ---------------------------------------------------

        /// <summary>Derives the OAuth scope from a protection service URI.</summary>
        private static string Scopes(string resource)
        {
            // Defensive normalisation should resource ever arrive with a trailing slash.
            return resource.TrimEnd('/') + "/user_impersonation";
        }

        /// <summary>
        /// Stores the failure and returns it so callers can <c>throw Fail(...)</c>.
        /// </summary>
        private MipException Fail(MipException ex)
        {
            lock (gate)
            {
                lastFailure = ex;
            }
            return ex;
        }

        /// <summary>Clears any stored failure on success, then returns the token.</summary>
        private string RememberSuccess(string accessToken)
        {
            lock (gate)
            {
                lastFailure = null;
            }
            return accessToken;
        }
    }
}
