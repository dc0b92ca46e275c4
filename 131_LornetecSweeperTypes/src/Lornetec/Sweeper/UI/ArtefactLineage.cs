using Lornetec.Sweeper.Types.Transport;

namespace Lornetec.Sweeper.UI;

/// <summary>
///   The resolved, path-free lineage metadata for one artefact.
///   <para>
///     Owns plain copies — no engine references — so it survives artefact eviction after export completes.
///   </para>
/// </summary>
public sealed record ArtefactLineage(
  ArtefactHandle Handle,
  EArtefactKind Kind,
  string ExportName,
  DmsFileOriginDto? Origin,
  ArtefactHandle? DerivedFrom,
  IReadOnlyList<ArtefactHandle> Members,
  string? ProfileId,
  string? ProfileName)
{
  /// <summary>Deep-copies the mutable containers so the result holds no reference into the engine model.</summary>
  internal ArtefactLineage Copy()
  {
    // A record's with expression is shallow, so Origin gets its own copy and Members is copied to
    // a new array; the caller's list can then change without affecting this lineage.
    return this with { Origin = Origin is null ? null : Origin with { }, Members = Members.ToArray() };
  }
}
