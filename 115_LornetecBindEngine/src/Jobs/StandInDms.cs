/*
 * Mimics a document management destination by copying files into workspace and folder
 * subdirectories under a root and tracking each written path in memory. SendAsync records an id,
 * version and rising stamp per path and returns a versioned name. FetchAsync maps such a name back
 * to its file, and Latest returns the most recently stamped file for an extension.
 */
using Lornetec.Bind.Types;

namespace Lornetec.Bind.Engine.Jobs;

public sealed class StandInDms : IDmsDestination
{
    private string root;
    /// <summary>
    /// Keyed by full file path, case-insensitively, so paths differing only in case share one entry
    /// and one id.
    /// </summary>
    private readonly Dictionary<string, (int id, int version, int stamp)> live;
    private int nextId;
    private int nextStamp;

    public StandInDms(string root)
    {
        this.root = root;
        live = new Dictionary<string, (int id, int version, int stamp)>(StringComparer.OrdinalIgnoreCase);
    }

    public async Task<string> SendAsync(ExportDestinationDmsDto destination, string fileName, string path, bool overwrite, CancellationToken ct)
    {
        var file = FolderDestinations.Inside(FolderOf(destination), fileName);
        var existed = File.Exists(file);
        if (existed && !overwrite)
            throw new DestinationFailedException($"{fileName} is already there", null);

        await FolderDestinations.CopyAsync(path, file, overwrite, ct).ConfigureAwait(false);

        lock (live)
        {
            // A path still on disk and already tracked keeps its id and bumps its version;
            // otherwise a new id is taken, at version 2 if the file existed untracked. First send
            // gives STANDIN!1.1, overwriting it gives STANDIN!1.2.
            var (id, version) = live.TryGetValue(file, out var held) && existed
                ? (held.id, held.version + 1)
                : (++nextId, existed ? 2 : 1);
            // Every write carries a new stamp whichever way the version runs.
            live[file] = (id, version, ++nextStamp);
            return VersionFileName(id, version);
        }
    }

    public IReadOnlyList<string> Existing(ExportDestinationDmsDto destination, IReadOnlyList<string> fileNames)
    {
        return [.. fileNames.Where(n => File.Exists(Path.Combine(FolderOf(destination), n)))];
    }

    public async Task<byte[]> FetchAsync(DmsSystem system, string documentId)
    {
        string? file;
        lock (live)
            file = live.Where(d => VersionFileName(d.Value.id, 0) == GuidOf(documentId)).Select(d => d.Key).FirstOrDefault();
        if (file == null || !File.Exists(file))
            throw new BindQueryException("notFound", new Dictionary<string, object?> { ["id"] = documentId });
        return await File.ReadAllBytesAsync(file).ConfigureAwait(false);
    }

    public (string fileName, string trait)? Latest(string extension)
    {
        lock (live)
            return live.Where(d => d.Key.EndsWith(extension, StringComparison.OrdinalIgnoreCase))
                       .OrderByDescending(d => d.Value.stamp)
                       .Select(d => ((string fileName, string trait)?)(VersionFileName(d.Value.id, d.Value.version), Path.GetFileName(d.Key)))
                       .FirstOrDefault();
    }

    /// <summary>
    /// Version 0 yields the bare id form used only for lookup; versions returned from SendAsync
    /// start at 1.
    /// </summary>
    private static string VersionFileName(int id, int version) => version == 0 ? $"STANDIN!{id}" : $"STANDIN!{id}.{version}";

    // STANDIN!5.2 and STANDIN!5 name the same document; the part before the
    // first dot is what matters.
    private static string GuidOf(string fileName) => fileName.Split('.')[0];

    private string FolderOf(ExportDestinationDmsDto destination) => Path.Combine(root, destination.WorkspaceName, destination.Folder);
}
