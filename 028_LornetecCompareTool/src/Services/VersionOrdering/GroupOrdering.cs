using System.Collections.Generic;

namespace Lornetec.CompareTool.Services.VersionOrdering;

/// <summary>
/// The verdict the resolvers emit for a whole sequence group: the files in their final
/// chronological order (oldest first), how confident the caller should be in that order, and
/// which resolver produced it.
///
/// The resolvers return this plain value; the caller is what owns the user-visible
/// "we could not determine the order of these files..." notification and the fallback UX, so
/// the resolvers never talk to the UI.
/// </summary>
/// <param name="Ordered">
/// The group's file IDs, oldest first. Never mutated after construction; consumers that need a
/// working list copy it.
/// </param>
/// <param name="Confidence">
/// How certain the resolver is that <paramref name="Ordered"/> is the right order. High only
/// when the evidence is unambiguous (a clean selection chain, or an unrepeated value walk);
/// Low when name priority is uniform and the set was allowed to fall back (the
/// <c>USE_STANDARD_ORDERING</c> mode) - the case where the caller should warn the user; Unknown
/// only when no resolver grounded the order at all and an arbitrary, loudly-warned order was used.
/// </param>
/// <param name="DecidedBy">
/// The resolver that produced <paramref name="Ordered"/>, for log correlation: one of
/// <c>"selection"</c>, <c>"value"</c>, <c>"name priority"</c> or <c>"lexical fallback"</c>.
/// Lets a later multi-signal resolver attribute its verdict without changing this seam.
/// </param>
/// <param name="Reason">
/// A human-readable explanation of how the order was decided, for the conflict notification's
/// technical-details copy. Empty when the resolver had nothing to say.
/// </param>
public sealed record GroupOrdering(
    IReadOnlyList<Dms.InputFile.IInputFile> Ordered,
    OrderConfidence Confidence,
    string DecidedBy,
    string Reason)
{
    /// <summary>
    /// True when every edge this verdict infers came from gap-filling: its endpoints aren't adjacent,
    /// so each latter endpoint lacks its own predecessor. Descriptions mark that edge as inferred, so
    /// the pipeline marks every edge the verdict refines too - a refinement has no edge of its own to
    /// carry the marker, and the first resolver to pass the confidence bar supplies only the order,
    /// not the absence.
    /// </summary>
    public bool ByAbsence { get; init; }
}
