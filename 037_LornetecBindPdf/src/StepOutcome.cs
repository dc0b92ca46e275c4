namespace Lornetec.Bind.Pdf;

/// <summary>
/// What one editor step did to one text. Three things only:
/// <list type="bullet">
///   <item><description><see cref="StepOutcome.Edited"/> -- glyphs removed, with the
///   rewrite statistics and the removed set.</description></item>
///   <item><description><see cref="StepOutcome.Unchanged"/> -- nothing asked to be
///   removed in this text: its bytes were not touched.</description></item>
///   <item><description><see cref="StepOutcome.Refused"/> -- the step was refused,
///   with a reason and a detail.</description></item>
/// </list>
/// </summary>
public abstract record StepOutcome
{
    /// <summary>Nothing to remove in this text: bytes not touched.</summary>
    public sealed record Unchanged : StepOutcome;

    /// <summary>Glyphs removed: the rewrite statistics and the removed set.</summary>
    public sealed record Edited(RewriteStats Stats,
        IReadOnlyList<RemovedItem> Removed) : StepOutcome;

    /// <summary>Refused: specific reason + detail.</summary>
    public sealed record Refused(string Reason, string Detail) : StepOutcome;
}
