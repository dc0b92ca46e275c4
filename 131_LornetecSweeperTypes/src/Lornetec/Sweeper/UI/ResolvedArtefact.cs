using Lornetec.Utilities.NetStandard.Files;

namespace Lornetec.Sweeper.UI;

/// <summary>
///   The output of resolving one artefact — a stable pinned clean file, with enough
///   provenance to tell the user what actually happened to a protected artefact.
/// </summary>
public sealed record ResolvedArtefact(
  ExportTarget Target,
  bool ProtectionStripped,
  bool? SniffedRmsProtected,
  string? DecryptedAs = null);
