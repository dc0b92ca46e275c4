using Lornetec.Utilities.NetStandard.Files;

namespace Lornetec.Dms;

/// <summary>
///     An exported file of a document, with the name it is shown under.
/// </summary>
/// <param name="Source">
///     The exported file on-disk.
/// </param>
/// <param name="ExportName">
///     The user-facing name of <see cref="Source"/>.
///     It may differ from the name or extension of <see cref="Source"/>.
/// </param>
public record ExportTarget(FilePath Source, FileName ExportName);
