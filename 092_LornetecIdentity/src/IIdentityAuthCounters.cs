namespace Lornetec.Identity;

/// <summary>
/// Counter-increment aggregator the coordinator calls at acquire return paths,
/// validity-probe terminals, sign-out terminals, and tenant-routing findings. Consumers
/// implement it on top of their host aggregator.
/// </summary>
public interface IIdentityAuthCounters
{
    /// <summary>
    /// One method per outcome keeps implementations free of a category enum; each call is one
    /// increment.
    /// </summary>
    void AcquireSilentSucceeded();

    void AcquireSilentFailed();

    void AcquireInteractiveSucceeded();

    void AcquireInteractiveCancelled();

    void AcquireInteractiveFailed();

    void BrokerUnavailable();

    /// <summary>
    /// Counts silent attempts short-circuited for an account that just failed terminally.
    /// </summary>
    void DebounceHit();

    void ValidityProbeValid();

    void ValidityProbeInvalid();

    void ValidityProbeUnknown();

    void SignOutScoped();

    void TenantRoutingMatched();

    void TenantRoutingMissed();
}
