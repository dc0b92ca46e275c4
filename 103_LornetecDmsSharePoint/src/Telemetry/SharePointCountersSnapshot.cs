using System.Collections.Immutable;

namespace Lornetec.Dms.SharePoint.Telemetry
{
    /// <summary>
    /// Point-in-time snapshot of the SharePoint provider's telemetry counters.
    /// </summary>
    public sealed record SharePointCountersSnapshot(
        long AuthAcquireSilentSucceeded,
        long AuthAcquireSilentFailed,
        long AuthAcquireInteractiveSucceeded,
        long AuthAcquireInteractiveCancelled,
        long AuthAcquireInteractiveFailed,
        long AuthBrokerUnavailable,
        long AuthClaimsChallenges,
        long AuthDebounceHits,
        long AuthValidityProbeValid,
        long AuthValidityProbeInvalid,
        long AuthValidityProbeUnknown,
        long AuthSignOutScoped,
        long AuthAccountAdded,
        long AuthTenantRoutingMatched,
        long AuthTenantRoutingMissed,
        long ResolverSucceeded,
        long ResolverFailedNotSaved,
        long ResolverFailedAccessDenied,
        long ResolverFailedNotFound,
        long ResolverFailedUnrecognised,
        long ResolverFailedOther,
        long ResolverShortLinkFollowed,
        long ResolverHydratedFallback,
        long ResolverMappedDrivePromoted,
        long ResolverVersionPinned,
        long ResolverSafelinkUnwrapped,
        long ResolverOfficeUriUnwrapped,
        long DiscoveryStarted,
        long DiscoverySourceSucceeded,
        long DiscoverySourceFailed,
        long DiscoverySourceSkippedGuest,
        long DiscoverySitesEmitted,
        long GraphRequestsSent,
        long GraphThrottle429,
        long GraphRateLimitBackoffs,
        long GraphPaginationFollows);
}
