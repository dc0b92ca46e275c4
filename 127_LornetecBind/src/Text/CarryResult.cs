using Lornetec.Bind.Types;

namespace Lornetec.Bind.Text;

/// <summary>
/// What happened to a single range under an alignment transition.
/// </summary>
public abstract record CarryResult
{
    /// <summary>
    /// The range's entire content is unchanged; it (possibly shifted)
    /// appears verbatim in the new text.
    /// </summary>
    public sealed record Matched(TextRange Range, float Quality) : CarryResult;

    /// <summary>
    /// The range lies entirely within a changed stretch, but has exactly one
    /// best match; it carries, but the change must be surfaced for review.
    /// </summary>
    public sealed record Changed(TextRange Range) : CarryResult;

    /// <summary>
    /// The range lies within a changed stretch with two or more similarly
    /// plausible matches; it does not carry.
    /// </summary>
    public sealed record Split : CarryResult;

    /// <summary>
    /// The range's content has no substantial presence in the new text.
    /// </summary>
    public sealed record Lost : CarryResult;
}
