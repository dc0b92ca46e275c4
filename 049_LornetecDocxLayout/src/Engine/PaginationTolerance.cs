namespace Lornetec.Docx.Layout.Engine;

/// <summary>
/// Shared pagination slack: the rounding tolerance used when comparing positions, and the
/// height of the thin probe strip used before a block's real height is known.
/// </summary>
internal static class PaginationTolerance
{
    /// <summary>Distances within this many points count as touching, as elsewhere in layout.</summary>
    public const double Tolerance = 0.01;

    /// <summary>Height of the probe strip, the same 1-point probe a line is first placed with.</summary>
    public const double Probe = 1;
}
