/*
 * Sends a file to an export destination, lists the file names already there, and emails path and
 * name pairs under one subject. It also opens a destination, views a path and fetches DMS
 * documents.
 */
using Lornetec.Bind.Types;

namespace Lornetec.Bind.Engine.Jobs;

public interface IOutputDestinations
{
    Task<string> SendAsync(ExportDestinationDto destination, string fileName, string path, bool overwrite, CancellationToken ct);
    IReadOnlyList<string> Existing(ExportDestinationDto destination, IReadOnlyList<string> fileNames);
    Task EmailAsync(IReadOnlyList<(string Path, string FileName)> files, string subject, CancellationToken ct);
    void Open(string destination);
    void View(string path);
    Task<byte[]> FetchAsync(DmsSystem system, string documentId);
}
