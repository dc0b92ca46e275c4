using System.Collections.Generic;
using Lornetec.Sweeper.Types.Transport;

namespace Lornetec.Sweeper.UI.Ipc;

/// <summary>
///     Host-side seam for routing resolved IPC paths into the open DMS host as (pending) files.
/// </summary>
public interface IMetadataFileSink
{
    /// <summary>Appends resolved local paths as host files.</summary>
    void AddFiles(IReadOnlyList<StagedFileDto> files);

    /// <summary>Appends resolution failures as error rows.</summary>
    void AddFileErrors(IReadOnlyList<FailedToken> failures);
}
