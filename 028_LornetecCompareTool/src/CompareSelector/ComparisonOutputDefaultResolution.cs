using Lornetec.CompareRunner;

namespace Lornetec.CompareTool.CompareSelector;

/// <summary>
/// The outcome of resolving the default comparison output: the resolved point, the layer that produced it,
/// the inputs it was resolved from, and the layers that were passed over as invalid.
/// </summary>
public sealed record ComparisonOutputDefaultResolution(
    ComparisonOutput Resolved,
    ComparisonOutputDefaultLayer AppliedLayer,
    string Reason,
    ComparisonOutputDefaults Inputs,
    IReadOnlyList<string> SkippedLayers)
{
    /// <summary>
    /// Compares the skipped layers element by element, because the compiler-generated record
    /// equality would compare the list reference.
    /// </summary>
    public bool Equals(ComparisonOutputDefaultResolution? other)
        => other is not null
           && Resolved == other.Resolved
           && AppliedLayer == other.AppliedLayer
           && Reason == other.Reason
           && Inputs == other.Inputs
           && SkippedLayers.SequenceEqual(other.SkippedLayers);

    /// <summary>
    /// Uses only the count of skipped layers, which stays consistent with Equals since equal
    /// sequences have equal counts.
    /// </summary>
    public override int GetHashCode()
        => HashCode.Combine(Resolved, AppliedLayer, Reason, Inputs, SkippedLayers.Count);

    /// <summary>
    /// Produces, for example, "SideBySide via User (explicit); skipped: Admin", and leaves the
    /// suffix out when nothing was skipped.
    /// </summary>
    public override string ToString()
        => $"{Resolved} via {AppliedLayer} ({Reason})"
           + (SkippedLayers.Count == 0 ? "" : "; skipped: " + string.Join(", ", SkippedLayers));
}
