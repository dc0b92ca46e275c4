namespace Lornetec.Bind.Engine.Settings;

using Lornetec.Bind.Types;
using System.Text.Json;

/// <summary>
/// A library's advisory write-lock: an exclusively-created, delete-on-close
/// <c>publish.lock</c> carrying a <see cref="PublishLockDto"/>. Released on dispose (the OS
/// also releases it if this process dies, thanks to <see cref="System.IO.FileOptions.DeleteOnClose"/>).
/// </summary>
internal sealed class PublishLock : IDisposable
{
    /// <summary>
    /// Kept open for the lock's lifetime; closing it deletes the file and frees the lock.
    /// </summary>
    private readonly FileStream held;

    private PublishLock(FileStream held)
    {
        this.held = held;
    }

    /// <summary>
    /// Ask for the library's publish lock. Returns the held lock, or null when someone else
    /// holds it — in which case the holder's details land in <paramref name="holder"/>.
    /// </summary>
    public static PublishLock? Take(
        string location, PublishLockDto owner, bool breakLock, out PublishLockDto? holder)
    {
        holder = null;

        string path = Path.Combine(location, "publish.lock");

        // Breaking only deletes the file; the old holder's FileShare.Delete is what lets this
        // succeed while it is still open.
        if (breakLock && File.Exists(path))
        {
            File.Delete(path);
        }

        try
        {
            // CreateNew fails if the file exists, so only one taker wins. Read sharing lets others
            // read the holder, and Delete sharing lets a later breakLock remove it.
            FileStream stream = new(
                path,
                FileMode.CreateNew,
                FileAccess.Write,
                FileShare.Read | FileShare.Delete,
                bufferSize: 4096,
                FileOptions.DeleteOnClose);

            JsonSerializer.Serialize(stream, owner, BindJson.Options);
            // Flushed so a competing ReadHolder sees the full owner record rather than an empty
            // file.
            stream.Flush(flushToDisk: true);

            return new PublishLock(held: stream);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException && File.Exists(path))
        {
            // Only when the file exists; any other failure, such as a missing directory,
            // propagates.
            holder = ReadHolder(path);

            return null;
        }
    }

    private static PublishLockDto ReadHolder(string path)
    {
        try
        {
            // Write sharing is required because the holder keeps the file open for writing.
            FileStream stream = new(path, FileMode.Open, FileAccess.Read, FileShare.Read | FileShare.Write | FileShare.Delete);

            try { return JsonSerializer.Deserialize<PublishLockDto>(stream, BindJson.Options) ?? throw new JsonException("empty"); }
            finally { stream.Dispose(); }
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or JsonException)
        {
            // A half-written or unreadable record still yields a holder: blank names, with the
            // file's write time as TakenAt in round-trip UTC form.
            return new PublishLockDto { By = "", Machine = "", TakenAt = new DateTimeOffset(File.GetLastWriteTimeUtc(path), offset: TimeSpan.Zero).ToString("O", System.Globalization.CultureInfo.InvariantCulture) };
        }
    }

    public void Dispose() => held.Dispose();
}
