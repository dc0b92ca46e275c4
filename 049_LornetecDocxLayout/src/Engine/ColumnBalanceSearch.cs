namespace Lornetec.Docx.Layout.Engine;

using System;

/// <summary>
/// The binary search that finds the smallest column height cap a balanced multi-column
/// re-flow of a group tail fits under, and the column height Word settles on for it.
/// </summary>
/// <remarks>
/// Cap feasibility is monotone in practice — a taller cap packs more content per column
/// and never moves content to an earlier column — but the search does not assume strict
/// monotonicity; it returns the best cap it found however it halted (fits, runs out of
/// probes, or the interval shrinks below the resolution of the probe itself).
/// </remarks>
internal static class ColumnBalanceSearch
{
    // Convergence tolerance in points: anything narrower than this is below the
    // precision the column filling can honestly show.
    internal const double TolerancePoints = 0.005;

    // The probe budget. Each probe re-places the group, so bounding the count bounds the
    // balancing cost.
    internal const int MaxProbes = 24;

    internal static BalanceTarget? FindTarget(double sequentialHeight, Func<double, ProbeResult> probe)
    {
        // A balance is only worth taking when it is strictly shorter than the page's
        // sequential height, which is already known without probing.
        BalanceTarget? best = null;
        // Starting from the sequential height means only a strictly shorter result is recorded as
        // a target.
        double bestHeight = sequentialHeight;
        double lo = 0, hi = sequentialHeight;
        // The loop stops after at most 24 probes or once the interval is within 0.005 pt. A 500 pt
        // page needs about 17 halvings to get there.
        for (int probes = 0; probes < MaxProbes && hi - lo > TolerancePoints; probes++)
        {
            double candidate = (lo + hi) / 2;
            var probeResult = probe(candidate);
            // A probe reporting columns taller than the cap did not honour the cap, so it is
            // treated like one that did not fit.
            if (!probeResult.Fits || probeResult.MaxColumnHeight > candidate + TolerancePoints)
            {
                // An undersized cap (columns taller than the cap) or an infeasible one:
                // both raise the cap.
                lo = candidate;
                continue;
            }
            double height = Math.Max(0.0, probeResult.MaxColumnHeight);
            // A result must improve by more than the tolerance, so ties near the sequential height
            // leave best null.
            if (height < bestHeight - TolerancePoints)
            {
                bestHeight = height;
                best = new BalanceTarget(candidate, height);
            }
            // Feasible at `candidate` and every cap above it (monotone): chase the
            // height, which only improves within the interval.
            hi = Math.Min(candidate, height);
        }
        // A null result means no cap beat the sequential height.
        return best;
    }

    /// <summary>One probe's outcome: whether the re-flow fit the page under the probed
    /// cap, and the resulting column height measured from the group top in points.</summary>
    internal readonly record struct ProbeResult(bool Fits, double MaxColumnHeight);

    /// <summary>The winning cap and the column height the probe it produced ended at.</summary>
    internal readonly record struct BalanceTarget(double Cap, double Height);
}
