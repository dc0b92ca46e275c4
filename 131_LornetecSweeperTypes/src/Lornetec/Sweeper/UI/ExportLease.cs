using Lornetec.Utilities.NetStandard.Disposable;
using Lornetec.Utilities.NetStandard.Files;

namespace Lornetec.Sweeper.UI;

/// <summary>
///   The resolved wave handed to an export callback. Hold the lease strongly —
///   its pins keep the clean targets valid.
/// </summary>
/// <remarks>
///   <para>Lifetime contract: dispose the lease as soon as the export write completes. </para>
/// </remarks>
public sealed class ExportLease: IDisposable
{
  /// <summary>
  /// Disposing this collection releases every pin at once; after that the targets may no longer be
  /// valid.
  /// </summary>
  private readonly DisposableCollection pins;

  /// <summary>
  /// Targets, lineages and protectionStripped are index-aligned: entry i in each describes the same
  /// requested artefact.
  /// </summary>
  private readonly ExportTarget[] targets;

  private readonly ArtefactLineage[] lineages;

  private readonly IReadOnlyList<bool> protectionStripped;

  /// <summary>
  /// Initializes a new instance of the <see cref="ExportLease"/> class.
  /// </summary>
  internal ExportLease(
    ExportTarget[] targets,
    ArtefactLineage[] lineages,
    IReadOnlyList<bool> protectionStripped,
    DisposableCollection pins) =>
    (this.targets, this.lineages, this.protectionStripped, this.pins) = (targets, lineages, protectionStripped, pins);

  /// <summary>Clean targets for each artefact, index-aligned with the request.</summary>
  public ExportTarget[] Targets => this.targets;

  /// <summary>Lineage for each artefact, index-aligned with the request.</summary>
  public ArtefactLineage[] Lineages => this.lineages;

  /// <summary>True when each artefact's on-disk protection was stripped (rights restriction was bypassed).</summary>
  public IReadOnlyList<bool> ProtectionStripped => this.protectionStripped;

  /// <inheritdoc />
  public void Dispose()
  {
    // The arrays stay readable after disposal, but only the pins kept their targets valid, so read
    // them before disposing.
    this.pins.Dispose();
  }
}
