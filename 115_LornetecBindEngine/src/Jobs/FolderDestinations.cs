using System.ComponentModel;
using Lornetec.Bind.Pdf.Assemble;
using Lornetec.Bind.Types;
using Lornetec.Platform.Email;
using Lornetec.Utilities.NetStandard.Files;

namespace Lornetec.Bind.Engine.Jobs;

/// <summary>
/// Where a destination is told to put the bytes: on disk under a folder, to
/// another DMS, or into a temporary copy that is opened for viewing.
///
/// <para>
/// The file case writes into a temp sibling and renames into place, so a write
/// that fails part way leaves nothing where the real file is expected.
/// A name that would land outside the folder is refused rather than sanitised.
/// </para>
/// </summary>
public class FolderDestinations : IOutputDestinations
{
    private readonly IDmsDestination? _dms;
    private readonly IEmailExporter? _email;

    /// <summary>An instance with neither a DMS nor a mail exporter wired.</summary>
    public static readonly FolderDestinations Instance = new();

    /// <param name="dms">The backend's DMS push; null where none is wired.</param>
    /// <param name="email">The workstation's mail seam; null offers none.</param>
    public FolderDestinations(IDmsDestination? dms = null, IEmailExporter? email = null)
    {
        _dms = dms;
        _email = email;
    }

    /// <summary>
    /// Copies <paramref name="path"/> to <paramref name="fileName"/> inside
    /// the destination's folder, sends it to the DMS, or opens a temporary copy.
    /// Only the DMS case returns a value.
    /// </summary>
    public virtual async Task<string?> SendAsync(ExportDestinationDto destination, string fileName, string path, bool overwrite, CancellationToken ct)
    {
        switch (destination)
        {
            case ExportDestinationFileDto file:
                // Only a name that resolves directly inside the folder passes; "..\x.pdf" and
                // "sub\x.pdf" are both refused.
                var to = Inside(file.Folder, fileName);
                await CopyAsync(path, to, overwrite, ct).ConfigureAwait(false);
                return null;

            // With no DMS wired this case does not match, so a DMS destination falls to the
            // default and fails.
            case ExportDestinationDmsDto dms when _dms is not null:
                return await _dms.SendAsync(dms, fileName, path, overwrite, ct).ConfigureAwait(false);
            case ExportDestinationOpenDto:
                // Each open gets its own GUID folder, so copying without overwrite cannot collide
                // with an earlier view.
                var onDisk = Inside(Path.Combine(
                    Path.GetTempPath(), "Lornetec Bind", "open",
                    Guid.NewGuid().ToString("N")), fileName);
                await CopyAsync(path, onDisk, false, ct).ConfigureAwait(false);
                try { View(onDisk); return null; }
                catch (Exception error) when (error is BindQueryException or Win32Exception)
                {
                    throw new DestinationFailedException($"{fileName} not opened: {error.Message}", error);
                }

            default:
                throw new DestinationFailedException($"no {destination.GetType().Name} destination here");
        }
    }

    /// <summary>
    /// The names in <paramref name="fileNames"/> already there for a send into
    /// <paramref name="destination"/>. A destination that cannot say gives none.
    /// </summary>
    public virtual IReadOnlyList<string> Existing(ExportDestinationDto destination, IReadOnlyList<string> fileNames) =>
        destination switch
        {
            ExportDestinationFileDto file when file.Folder.Length > 0 =>
                fileNames.Where(n => File.Exists(Path.Combine(file.Folder, n))).ToList(),
            ExportDestinationDmsDto dms when _dms is not null => _dms.Existing(dms, fileNames),
            _ => Array.Empty<string>()
        };

    /// <summary>
    /// Attaches <paramref name="files"/> to a new mail client message through
    /// the exporter's email path.
    /// </summary>
    public async Task EmailAsync(IReadOnlyList<(string Path, string FileName)> files, string subject, CancellationToken ct)
    {
        // This is the only cancellation check, because ComposeAsync takes no token.
        ct.ThrowIfCancellationRequested();
        var draft = new EmailDraft(files
            .Select(f => new ExportTarget(new FilePath(f.Path), FileName.Parse(f.FileName)))
            .ToList(), subject, null, Array.Empty<string>(), new Dictionary<string, string>());
        // Without a wired exporter, the no-op exporter's result decides whether
        // NoMailClientException is thrown.
        var result = await (_email ?? new NoOpEmailExporter())
            .ComposeAsync(draft).ConfigureAwait(false);
        if (!result.Success)
        {
            throw new NoMailClientException(result.Error ?? "no mail client");
        }
    }

    /// <summary>Starts the path's own handler.</summary>
    public virtual void Open(string destination) =>
        throw new BindQueryException("notImplemented");

    /// <summary>Views the path's own handler.</summary>
    public virtual void View(string path) =>
        throw new BindQueryException("notImplemented");

    /// <summary>Reads from the DMS destination's own side.</summary>
    public Task<byte[]> FetchAsync(DmsSystem system, string documentId) =>
        _dms?.FetchAsync(system, documentId)
        ?? throw new BindQueryException("noDms");

    /// <summary>Full path of <paramref name="fileName"/> under
    /// <paramref name="folder"/>; fails when it would put the file elsewhere.</summary>
    protected internal static string Inside(string folder, string fileName)
    {
        // Both sides are made full before comparing, so "." and ".." segments are resolved first.
        // The comparison ignores case.
        var sourcePrefix = Path.GetFullPath(folder);
        var to = Path.GetFullPath(Path.Combine(sourcePrefix, fileName));
        return string.Equals(Path.TrimEndingDirectorySeparator(Path.GetDirectoryName(to) ?? ""),
                   Path.TrimEndingDirectorySeparator(sourcePrefix), StringComparison.OrdinalIgnoreCase)
            ? to
            : throw new DestinationFailedException($"{fileName} would leave {folder}");
    }

    /// <summary>Copy <paramref name="from"/> to <paramref name="to"/> through
    /// a uniquely named sibling, renamed in place, so a failure cannot strand
    /// a half-written file.</summary>
    protected internal static async Task CopyAsync(string from, string to, bool overwrite, CancellationToken ct)
    {
        // The temp file sits beside the target, so the final move is a rename in the same folder.
        // The GUID keeps concurrent sends to one name apart.
        var temp = $"{to}.{Guid.NewGuid():N}.tmp";
        try
        {
            Directory.CreateDirectory(Path.GetDirectoryName(to)!);
            // The streams must close before the move, because an open handle on the temp file
            // would block the rename.
            await using (var source = File.OpenRead(from))
            await using (var destination = File.Create(temp))
            {
                await source.CopyToAsync(destination, ct).ConfigureAwait(false);
            }
            // When overwrite is false and the target exists, Move throws IOException. That is
            // reported as DestinationFailedException, and the temp file is removed.
            File.Move(temp, to, overwrite);
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException)
        {
            Delete(temp);
            throw new DestinationFailedException($"{Path.GetFileName(to)} not written: {e.Message}", e);
        }
        catch
        {
            // Cancellation and other failures also remove the temp file, but they propagate
            // unchanged.
            Delete(temp);
            throw;
        }
    }

    /// <summary>
    /// Cleanup swallows IO and access errors so they never replace the exception that triggered it.
    /// </summary>
    private static void Delete(string path)
    {
        try { File.Delete(path); }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException) { }
    }
}
