using Lornetec.CompareRunner.Grains.Contracts;
using Orleans;
using Orleans.Concurrency;
using Orleans.Runtime;

namespace Lornetec.CompareRunner.Grains;

/// <summary>
/// With StatelessWorker(1), each silo holds at most one local activation.
/// </summary>
[PrimaryGrain]
[StatelessWorker(1)]
/// <summary>
/// A dedicated cluster grain that can be queried for cluster management activities, for example retrieving the silo host name, or killing a single silo.
/// </summary>
public class ClusterAdminGrain : Grain, IClusterAdminGrain
{
    private readonly IClusterMembershipService _Membership;

    public ClusterAdminGrain(IClusterMembershipService membership)
    {
        _Membership = membership;
    }

    /// <inheritdoc />
    public async Task<string?> TryKillSiloAtPort(int siloPort)
    {
        // Returns the killed silo's address as text, or null if no live silo matched or the kill
        // failed.
        SiloAddress? siloAddress = await TryKillSiloAtPortAsync(_Membership, siloPort);

        return siloAddress?.ToString();
    }

    /// <summary>
    /// Static with the membership passed in, so it can be called without a grain activation.
    /// </summary>
    internal static async Task<SiloAddress?> TryKillSiloAtPortAsync(IClusterMembershipService membership, int siloPort)
    {
        // Dead members are skipped so a silo already out of the cluster is never targeted; if
        // several live silos share the port, the first one found is used.
        ClusterMember? targetClusterMember = membership.CurrentSnapshot.Members.Values.FirstOrDefault(m =>
            m.SiloAddress.Endpoint.Port == siloPort && m.Status != SiloStatus.Dead);

        if (targetClusterMember is null)
        {
            return default;
        }

        // A false result means membership did not accept the kill, and null is returned.
        bool wasSuccessfullyKilled = await membership.TryKill(targetClusterMember.SiloAddress);

        if (!wasSuccessfullyKilled)
        {
            return default;
        }

        return targetClusterMember.SiloAddress;
    }
}
