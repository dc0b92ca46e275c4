using System.Globalization;

using Lornetec.Bind.Engine.Matter;
using Lornetec.Bind.Types;

namespace Lornetec.Bind.Engine.Views;

/* MatterChanges: the hint a write returns so the editor can patch its open view instead of refetching it.
 * `Touched` are the op rows the write appended; their chains, kinds and ids make up the hint. */
public static class MatterChanges
{
    /* The most named chains and ids one hint carries; past it the hint collapses to whole-store `many`. */
    public const int NamedLimit = 1000;

    /// <summary>
    /// Any touched op puts `Entries` ahead of the op-derived and caller kinds, and `Distinct` keeps
    /// first-seen order, so it stays first. Scopes collapse by `ChainKey`, so two ops on page 5 of
    /// d1 at source version 3 give one `page:d1@3#5` scope. Ids are the op ids plus the caller's
    /// ids, each counted once. With no ops and no extra kinds, the scopes and kinds are empty.
    /// `Bounded` then counts scopes plus ids: 600 scopes and 401 ids make 1001, which is over
    /// `NamedLimit`. Both lists are then emptied and `Many` is set, while `Kinds` is kept.
    /// </summary>
    public static MatterChangedDto Of(
        int revision,
        IReadOnlyList<OpRow> touched,
        IEnumerable<MatterChangeKind>? kinds = null,
        IEnumerable<string>? ids = null) =>
        Bounded(new MatterChangedDto
        {
            Revision = revision,
            Scopes = touched.Select(ChainOf).DistinctBy(ChainKey).ToList(),
            Kinds = (touched.Count > 0 ? new[] { MatterChangeKind.Entries } : Array.Empty<MatterChangeKind>())
                .Concat(touched.SelectMany(KindsOf))
                .Concat(kinds ?? Array.Empty<MatterChangeKind>())
                .Distinct().ToList(),
            Ids = touched.Select(o => o.Id).Concat(ids ?? Array.Empty<string>()).Distinct().ToList()
        });

    /* Two hints combined into one covering both writes. */
    public static MatterChangedDto Merge(MatterChangedDto held, MatterChangedDto changed) => Bounded(new MatterChangedDto
    {
        Revision = Math.Max(held.Revision, changed.Revision),
        Scopes = held.Scopes.Concat(changed.Scopes).DistinctBy(ChainKey).ToList(),
        Kinds = held.Kinds.Concat(changed.Kinds).Distinct().ToList(),
        Ids = (held.Ids ?? Array.Empty<string>()).Concat(changed.Ids ?? Array.Empty<string>()).Distinct().ToList(),
        Many = held.Many ?? changed.Many
    });

    /* The cap: a hint that is already `many` or outgrows the limit is sent as whole-store `many` without names. */
    private static MatterChangedDto Bounded(MatterChangedDto dto) =>
        dto.Many != true && dto.Scopes.Count + (dto.Ids?.Count ?? 0) <= NamedLimit ? dto
        : dto with { Scopes = Array.Empty<ScopeRefDto>(), Ids = Array.Empty<string>(), Many = true };

    /* No ops and no kinds: a write that changed nothing the editor shows. */
    public static MatterChangedDto Unchanged(int revision) => new()
    {
        Revision = revision, Scopes = Array.Empty<ScopeRefDto>(), Kinds = Array.Empty<MatterChangeKind>()
    };

    /* What a timeline op changed, as the slices of the editor's stores it touches. */
    public static IReadOnlyList<MatterChangeKind> KindsOf(OpRow op) => op.Origin == "sourceCheck"
        ? new[] { MatterChangeKind.Integrity, MatterChangeKind.Document }
        : op.Scope switch
        {
            "page" => Array.Empty<MatterChangeKind>(),
            "document" => new[] { MatterChangeKind.Document, MatterChangeKind.Bundle },
            "bundle" when op.Kind == "setBundleDetails" => new[] { MatterChangeKind.Bundle, MatterChangeKind.Matter },
            "bundle" => new[] { MatterChangeKind.Bundle },
            _ => op.Kind switch
            {
                "addMatterTerms" or "removeMatterTerm" => new[] { MatterChangeKind.Terms },
                "addSource" => new[] { MatterChangeKind.Documents, MatterChangeKind.Document },
                "setMatterDetails" => new[] { MatterChangeKind.Bundle, MatterChangeKind.Matter },
                _ => new[] { MatterChangeKind.Bundle, MatterChangeKind.Document }
            }
        };

    /* The edited chain, as a `ScopeRefDto` (no bundle, document or page scope -> `matter` scope). */
    public static ScopeRefDto ChainOf(OpRow op) => op.Scope switch
    {
        "page" => new ScopeRefDto { Scope = OperationScope.Page, DocumentId = op.DocumentId, SourceVersion = op.SourceVersion, Page = op.Page },
        "document" => new ScopeRefDto { Scope = OperationScope.Document, DocumentId = op.DocumentId },
        "bundle" => new ScopeRefDto { Scope = OperationScope.Bundle, BundleId = op.BundleId },
        _ => new ScopeRefDto { Scope = OperationScope.Matter }
    };

    /* The canonical key form of a chain, part of the hint wire. */
    public static string ChainKey(ScopeRefDto chain) => chain.Scope switch
    {
        OperationScope.Page => $"page:{chain.DocumentId ?? "undefined"}@{chain.SourceVersion?.ToString(CultureInfo.InvariantCulture) ?? "undefined"}#{chain.Page?.ToString(CultureInfo.InvariantCulture) ?? "undefined"}",
        OperationScope.Document => "document:" + (chain.DocumentId ?? "undefined"),
        OperationScope.Bundle => "bundle:" + (chain.BundleId ?? "undefined"),
        _ => "matter"
    };
}
