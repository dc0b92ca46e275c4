namespace Lornetec.Tabs.Avalonia.Reorder;

/// <summary>
/// One resolved-control bounds, read at a reorder event and fed
/// straight on — never accumulated. Bounds plus window depth: that is everything
/// drop resolution reads, so nothing resolves a control there and no control type crosses this boundary.
/// </summary>
internal readonly record struct DropCandidate(
    /// <summary>Panel-space left edge.</summary>
    double X,
    /// <summary>Panel-space top edge.</summary>
    double Y,
    /// <summary>Panel-space width.</summary>
    double W,
    /// <summary>Panel-space height.</summary>
    double H,
    /// <summary>Activation recency of the containing window — higher is more recent — so the topmost
    /// window wins overlaps.</summary>
    long ActivationOrder);

/// <summary>
/// Resolves the drop target among the host windows' tab strips. Candidates are pure
/// data (<see cref="DropCandidate"/>): the caller resolves controls once and hands over bounds
/// plus window depth.
/// </summary>
internal static class DropTargetResolver
{
    /// <summary>
    /// Among the candidates whose bounds contain the point, returns the index of the one whose
    /// window was activated most recently — the topmost window wins overlaps.
    /// <c>-1</c> when the point lies over no candidate (transient).
    /// </summary>
    /// <param name="px">Point x, panel space of the candidates.</param>
    /// <param name="py">Point y, panel space of the candidates.</param>
    /// <param name="candidates">Control bounds and the activation order of their windows.</param>
    /// <returns>Index of the winning candidate, or -1 over no strip.</returns>
    public static int Resolve(double px, double py, IReadOnlyList<DropCandidate> candidates)
    {
        var best = -1;
        var depth = long.MinValue;
        for (var i = 0; i < candidates.Count; i++)
        {
            var candidate = candidates[i];
            // Edges are inclusive, so a point exactly on a shared border lies inside both
            // candidates.
            var outside = px < candidate.X || px > candidate.X + candidate.W ||
                          py < candidate.Y || py > candidate.Y + candidate.H;
            if (outside)
            {
                continue;
            }

            // Only a strictly higher order replaces the best, so on a tie the earlier candidate in
            // the list wins.
            if (best < 0 || candidate.ActivationOrder > depth)
            {
                best = i;
                depth = candidate.ActivationOrder;
            }
        }

        // Example: a point inside candidates with orders 3 and 7 returns the index of the 7.
        return best;
    }
}
