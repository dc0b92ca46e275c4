using Orleans;

namespace Lornetec.CompareRunner.Grains.Contracts;

/// <summary>
/// Cluster management grain hosted on the primary silo. Always addressed with key 0.
/// </summary>
public interface IClusterAdminGrain : IGrainWithIntegerKey
{
    /// <summary>
    /// Kills the live silo listening on the given silo port; returns the killed silo's address as
    /// text, or null when no live silo matched or the kill failed.
    /// </summary>
    Task<string?> TryKillSiloAtPort(int siloPort);
}
