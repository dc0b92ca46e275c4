/*
 * Sends a file to a DMS destination, reports which of the given file names already exist there,
 * and fetches documents by id.
 */
using Lornetec.Bind.Types;

namespace Lornetec.Bind.Engine.Jobs;

public interface IDmsDestination
{
    Task<string> SendAsync(ExportDestinationDmsDto destination, string fileName, string path, bool overwrite, CancellationToken ct);
    IReadOnlyList<string> Existing(ExportDestinationDmsDto destination, IReadOnlyList<string> fileNames);
    Task<byte[]> FetchAsync(DmsSystem system, string documentId);
}
