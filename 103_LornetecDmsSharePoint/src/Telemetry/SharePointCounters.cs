/*
 * Keeps one 64-bit total per event in a static field. Each field is written only by its own Inc
 * method through Interlocked.Increment and read only in Snapshot through Interlocked.Read. Totals
 * start at zero with the process and nothing here resets them, so a snapshot shows counts since
 * startup. The Inc methods take no arguments and return nothing, so each call adds exactly one.
 */
using System.Threading;

namespace Lornetec.Dms.SharePoint.Telemetry;

// Process-wide atomic counters for SharePoint service events.
// Thread-safe; use Snapshot() to read all values.
public static class SharePointCounters
{
    /// <summary>
    /// Fifteen auth totals. They are plain long fields because Interlocked needs a variable passed
    /// by ref, which a property cannot supply.
    /// </summary>
    private static long _authAcquireSilentSucceeded;
    private static long _authAcquireSilentFailed;
    private static long _authAcquireInteractiveSucceeded;
    private static long _authAcquireInteractiveCancelled;
    private static long _authAcquireInteractiveFailed;
    private static long _authBrokerUnavailable;
    private static long _authClaimsChallenges;
    private static long _authDebounceHits;
    private static long _authValidityProbeValid;
    private static long _authValidityProbeInvalid;
    private static long _authValidityProbeUnknown;
    private static long _authSignOutScoped;
    private static long _authAccountAdded;
    private static long _authTenantRoutingMatched;
    private static long _authTenantRoutingMissed;

    /// <summary>
    /// Twelve resolver totals. No code here links them, so the success total and the five failure
    /// totals are not forced to add up to any other count; each moves only when its own Inc method
    /// is called.
    /// </summary>
    private static long _resolverSucceeded;
    private static long _resolverFailedNotSaved;
    private static long _resolverFailedAccessDenied;
    private static long _resolverFailedNotFound;
    private static long _resolverFailedUnrecognised;
    private static long _resolverFailedOther;
    private static long _resolverShortLinkFollowed;
    private static long _resolverHydratedFallback;
    private static long _resolverMappedDrivePromoted;
    private static long _resolverVersionPinned;
    private static long _resolverSafelinkUnwrapped;
    private static long _resolverOfficeUriUnwrapped;

    /// <summary>
    /// Five discovery totals. Any ratio between them is left to whoever reads the snapshot; for
    /// example, 12 and 3 give 4.
    /// </summary>
    private static long _discoveryStarted;
    private static long _discoverySourceSucceeded;
    private static long _discoverySourceFailed;
    private static long _discoverySourceSkippedGuest;
    private static long _discoverySitesEmitted;

    /// <summary>
    /// Four Graph totals. Like the others, two of these read in one snapshot can straddle a
    /// concurrent increment, so a derived rate such as 3 in 60 (5 %) is approximate under load.
    /// </summary>
    private static long _graphRequestsSent;
    private static long _graphThrottle429;
    private static long _graphRateLimitBackoffs;
    private static long _graphPaginationFollows;

    /// <summary>
    /// Reads each field on its own, so the result is not one atomic picture. An increment racing
    /// with Snapshot can be missed in a field read early, yet already appear in a field read later.
    /// </summary>
    public static SharePointCountersSnapshot Snapshot()
    {
        // The 36 arguments (15 + 12 + 5 + 4) are positional, all long, and follow the field
        // declaration order. A swap would still compile but put a value under the wrong name.
        // Interlocked.Read keeps each 64-bit read whole, even in 32-bit processes.
        return new SharePointCountersSnapshot(
            Interlocked.Read(ref _authAcquireSilentSucceeded),
            Interlocked.Read(ref _authAcquireSilentFailed),
            Interlocked.Read(ref _authAcquireInteractiveSucceeded),
            Interlocked.Read(ref _authAcquireInteractiveCancelled),
            Interlocked.Read(ref _authAcquireInteractiveFailed),
            Interlocked.Read(ref _authBrokerUnavailable),
            Interlocked.Read(ref _authClaimsChallenges),
            Interlocked.Read(ref _authDebounceHits),
            Interlocked.Read(ref _authValidityProbeValid),
            Interlocked.Read(ref _authValidityProbeInvalid),
            Interlocked.Read(ref _authValidityProbeUnknown),
            Interlocked.Read(ref _authSignOutScoped),
            Interlocked.Read(ref _authAccountAdded),
            Interlocked.Read(ref _authTenantRoutingMatched),
            Interlocked.Read(ref _authTenantRoutingMissed),
            Interlocked.Read(ref _resolverSucceeded),
            Interlocked.Read(ref _resolverFailedNotSaved),
            Interlocked.Read(ref _resolverFailedAccessDenied),
            Interlocked.Read(ref _resolverFailedNotFound),
            Interlocked.Read(ref _resolverFailedUnrecognised),
            Interlocked.Read(ref _resolverFailedOther),
            Interlocked.Read(ref _resolverShortLinkFollowed),
            Interlocked.Read(ref _resolverHydratedFallback),
            Interlocked.Read(ref _resolverMappedDrivePromoted),
            Interlocked.Read(ref _resolverVersionPinned),
            Interlocked.Read(ref _resolverSafelinkUnwrapped),
            Interlocked.Read(ref _resolverOfficeUriUnwrapped),
            Interlocked.Read(ref _discoveryStarted),
            Interlocked.Read(ref _discoverySourceSucceeded),
            Interlocked.Read(ref _discoverySourceFailed),
            Interlocked.Read(ref _discoverySourceSkippedGuest),
            Interlocked.Read(ref _discoverySitesEmitted),
            Interlocked.Read(ref _graphRequestsSent),
            Interlocked.Read(ref _graphThrottle429),
            Interlocked.Read(ref _graphRateLimitBackoffs),
            Interlocked.Read(ref _graphPaginationFollows));
    }

    // Auth
    public static void IncAuthAcquireSilentSucceeded()    { Interlocked.Increment(ref _authAcquireSilentSucceeded); }
    /// <summary>
    /// Each Inc method is a single Interlocked.Increment, callable from any thread at once without
    /// a lock and without losing a count. At long.MaxValue the total wraps to long.MinValue instead
    /// of throwing.
    /// </summary>
    public static void IncAuthAcquireSilentFailed()        { Interlocked.Increment(ref _authAcquireSilentFailed); }
    public static void IncAuthAcquireInteractiveSucceeded() { Interlocked.Increment(ref _authAcquireInteractiveSucceeded); }
    public static void IncAuthAcquireInteractiveCancelled() { Interlocked.Increment(ref _authAcquireInteractiveCancelled); }
    public static void IncAuthAcquireInteractiveFailed()   { Interlocked.Increment(ref _authAcquireInteractiveFailed); }
    /// <summary>
    /// There is no dedupe, so calling this twice for one event counts two.
    /// </summary>
    public static void IncAuthBrokerUnavailable()          { Interlocked.Increment(ref _authBrokerUnavailable); }
    public static void IncAuthClaimsChallenges()           { Interlocked.Increment(ref _authClaimsChallenges); }
    public static void IncAuthDebounceHits()               { Interlocked.Increment(ref _authDebounceHits); }
    public static void IncAuthValidityProbeValid()         { Interlocked.Increment(ref _authValidityProbeValid); }
    public static void IncAuthValidityProbeInvalid()       { Interlocked.Increment(ref _authValidityProbeInvalid); }
    public static void IncAuthValidityProbeUnknown()       { Interlocked.Increment(ref _authValidityProbeUnknown); }
    public static void IncAuthSignOutScoped()              { Interlocked.Increment(ref _authSignOutScoped); }
    public static void IncAuthAccountAdded()               { Interlocked.Increment(ref _authAccountAdded); }
    public static void IncAuthTenantRoutingMatched()       { Interlocked.Increment(ref _authTenantRoutingMatched); }
    public static void IncAuthTenantRoutingMissed()        { Interlocked.Increment(ref _authTenantRoutingMissed); }

    // Resolver
    public static void IncResolverSucceeded()              { Interlocked.Increment(ref _resolverSucceeded); }
    /// <summary>
    /// Adding a counter needs three matching pieces: a field, an Inc method like these, and a
    /// Snapshot argument in the same position.
    /// </summary>
    public static void IncResolverFailedNotSaved()         { Interlocked.Increment(ref _resolverFailedNotSaved); }
    public static void IncResolverFailedAccessDenied()     { Interlocked.Increment(ref _resolverFailedAccessDenied); }
    public static void IncResolverFailedNotFound()         { Interlocked.Increment(ref _resolverFailedNotFound); }
    public static void IncResolverFailedUnrecognised()     { Interlocked.Increment(ref _resolverFailedUnrecognised); }
    public static void IncResolverFailedOther()            { Interlocked.Increment(ref _resolverFailedOther); }
    public static void IncResolverShortLinkFollowed()      { Interlocked.Increment(ref _resolverShortLinkFollowed); }
    public static void IncResolverHydratedFallback()       { Interlocked.Increment(ref _resolverHydratedFallback); }
    public static void IncResolverMappedDrivePromoted()    { Interlocked.Increment(ref _resolverMappedDrivePromoted); }
    public static void IncResolverVersionPinned()          { Interlocked.Increment(ref _resolverVersionPinned); }
    public static void IncResolverSafelinkUnwrapped()      { Interlocked.Increment(ref _resolverSafelinkUnwrapped); }
    public static void IncResolverOfficeUriUnwrapped()     { Interlocked.Increment(ref _resolverOfficeUriUnwrapped); }

    // Discovery
    public static void IncDiscoveryStarted()               { Interlocked.Increment(ref _discoveryStarted); }
    /// <summary>
    /// The incremented value is discarded, so a caller that needs the current total must go through
    /// Snapshot.
    /// </summary>
    public static void IncDiscoverySourceSucceeded()       { Interlocked.Increment(ref _discoverySourceSucceeded); }
    public static void IncDiscoverySourceFailed()          { Interlocked.Increment(ref _discoverySourceFailed); }
    public static void IncDiscoverySourceSkippedGuest()    { Interlocked.Increment(ref _discoverySourceSkippedGuest); }
    public static void IncDiscoverySitesEmitted()          { Interlocked.Increment(ref _discoverySitesEmitted); }

    // Graph request lifecycle
    public static void IncGraphRequestsSent()              { Interlocked.Increment(ref _graphRequestsSent); }
    /// <summary>
    /// Touches only the throttle total, not _graphRequestsSent. A throttled request shows in both
    /// totals only if the caller also calls IncGraphRequestsSent.
    /// </summary>
    public static void IncGraphThrottle429()               { Interlocked.Increment(ref _graphThrottle429); }
    public static void IncGraphRateLimitBackoffs()         { Interlocked.Increment(ref _graphRateLimitBackoffs); }
    public static void IncGraphPaginationFollows()         { Interlocked.Increment(ref _graphPaginationFollows); }
}
