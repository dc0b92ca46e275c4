using Lornetec.Bind.Types;

namespace Lornetec.Bind.Text;

/// <summary>
/// A detected PII span on a page, with its label and confidence score.
/// </summary>
public readonly record struct PiiSpan(int Page, int Start, int Length, PiiLabel Label, float Score)
{
    /// <summary>
    /// Exclusive end, one past the last character.
    /// </summary>
    public int End => Start + Length;
}

/// <summary>
/// Outcome of a rule check: kept when there is no suppression reason.
/// </summary>
public readonly record struct RuleVerdict(SuppressionReason? Reason, bool ByRole = false)
{
    /// <summary>
    /// ByRole has no effect on Kept.
    /// </summary>
    public bool Kept => Reason is null;
}
