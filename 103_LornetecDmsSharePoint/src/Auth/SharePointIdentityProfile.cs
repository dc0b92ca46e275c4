using System.Configuration;
using Lornetec.Identity;

namespace Lornetec.Dms.SharePoint.Auth
{
    /// <summary>
    /// Factory for the SharePoint-flavoured <see cref="IdentityClientProfile"/>.
    /// Wires the Lornetec 1st-party Entra app registration as this client's
    /// MSAL <c>ClientId</c>. Callers instantiate their own
    /// <see cref="AuthCoordinator"/> with the returned profile; the token cache
    /// file is <c>lornetec_msal_cache.dat</c>.
    /// </summary>
    public static class SharePointIdentityProfile
    {
        /// <summary>
        /// Setting name for the client ID.
        /// </summary>
        public const string ClientIdSettingName = "AzureApplicationClientId";

        /// <summary>
        /// Setting name for the optional per-user sign-in timeout override.
        /// </summary>
        public const string SignInTimeoutSettingName = "SharePointSignInTimeoutSeconds";

        /// <summary>
        /// Builds a fresh <see cref="IdentityClientProfile"/> for SharePoint /
        /// DMS. Call per <see cref="AuthCoordinator"/> you construct; the
        /// returned profile is not shared.
        /// </summary>
        public static IdentityClientProfile Create()
        {
            // Each call builds a new profile so coordinators never share mutable settings; the
            // timeout setting is read from app config at this moment, not later.
            return new IdentityClientProfile
            {
                DisplayName         = "SharePoint",
                ClientIdSource      = LornetecAppRegistration.ReadClientId,
                ClientIdSettingName = ClientIdSettingName,
                CloudInstanceSource = SharePointCloudConfig.ResolveCloudInstance,
                ValidityProbeScopes = SharePointScopes.Default,
                CacheFileName       = "lornetec_msal_cache.dat",
                InteractiveSignInTimeout = Lornetec.Identity.AuthCoordinator.ResolveSignInTimeout(
                    ConfigurationManager.AppSettings[SignInTimeoutSettingName],
                    SignInTimeoutSettingName),
                Events = new IdentityAuthEventIds(
                    Initialised:          "sharepoint.auth.initialised",
                    AcquireStarted:       "sharepoint.auth.acquire.started",
                    AcquireSucceededSilent:      "sharepoint.auth.acquire.succeeded.silent",
                    AcquireSucceededInteractive: "sharepoint.auth.acquire.succeeded.interactive",
                    AcquireCancelled:     "sharepoint.auth.acquire.cancelled",
                    AcquireFailedSilent:    "sharepoint.auth.acquire.failed.silent",
                    AcquireFailedInteractive: "sharepoint.auth.acquire.failed.interactive",
                    AcquireDebounced:          "sharepoint.auth.acquire.debounced",
                    BrokerUnavailable:    "sharepoint.auth.broker.unavailable",
                    SignedOut:            "sharepoint.auth.signed_out"),
                Counters = new SharePointAuthCounters(),
                RejectConsumerMsa       = true,
                DebounceSilentFailures  = true
            };
        }
    }

    /// <summary>
    /// Routes identity events through the existing SharePoint
    /// <see cref="Telemetry.SharePointCounters"/> diagnostic counters.
    /// </summary>
    internal sealed class SharePointAuthCounters : IIdentityAuthCounters
    {
        /// <summary>
        /// Each member maps one identity event to one SharePoint counter; adding a member to the
        /// interface needs a matching counter here.
        /// </summary>
        public void AcquireSilentSucceeded()             => Telemetry.SharePointCounters.IncAuthAcquireSilentSucceeded();
        public void AcquireSilentFailed()                => Telemetry.SharePointCounters.IncAuthAcquireSilentFailed();
        public void AcquireInteractiveSucceeded()        => Telemetry.SharePointCounters.IncAuthAcquireInteractiveSucceeded();
        public void AcquireInteractiveCancelled()        => Telemetry.SharePointCounters.IncAuthAcquireInteractiveCancelled();
        public void AcquireInteractiveFailed()           => Telemetry.SharePointCounters.IncAuthAcquireInteractiveFailed();
        public void BrokerUnavailable()                  => Telemetry.SharePointCounters.IncAuthBrokerUnavailable();
        public void DebounceHit()                        => Telemetry.SharePointCounters.IncAuthDebounceHits();
        public void ValidityProbeValid()                 => Telemetry.SharePointCounters.IncAuthValidityProbeValid();
        public void ValidityProbeInvalid()               => Telemetry.SharePointCounters.IncAuthValidityProbeInvalid();
        public void ValidityProbeUnknown()               => Telemetry.SharePointCounters.IncAuthValidityProbeUnknown();
        public void SignOutScoped()                      => Telemetry.SharePointCounters.IncAuthSignOutScoped();
        public void TenantRoutingMatched()               => Telemetry.SharePointCounters.IncAuthTenantRoutingMatched();
        public void TenantRoutingMissed()                => Telemetry.SharePointCounters.IncAuthTenantRoutingMissed();
    }
}
