using System.Runtime.ExceptionServices;

namespace Lornetec.Bind.Text;

/// <summary>
/// Reads of a store file under live contention. The share mode includes
/// <see cref="FileShare.Delete"/>, so another process may delete or rename the file while it is
/// open here for reading.
/// </summary>
public static class StoredFile
{
    /// <summary>Open for reading with the share mode a delete-tolerant store read requires.</summary>
    public static FileStream OpenRead(string path) =>
        new(path, FileMode.Open, FileAccess.Read, FileShare.Read | FileShare.Delete);

    /// <summary>Read <paramref name="path"/>'s whole content even when a sweep deletes it mid-read.</summary>
    public static byte[] ReadAllBytes(string path)
    {
        using var s = OpenRead(path);
        // Length is read once, at open. If the file is shorter by read time, ReadExactly throws
        // EndOfStreamException rather than returning a partial buffer.
        var content = new byte[s.Length];
        s.ReadExactly(content);
        return content;
    }

    /// <inheritdoc cref="ReadAllBytes(string)"/>
    public static async Task<byte[]> ReadAllBytesAsync(string path, CancellationToken ct)
    {
        var s = OpenRead(path);
        try
        {
            var content = new byte[s.Length];
            await s.ReadExactlyAsync(content, ct).ConfigureAwait(false);
            return content;
        }
        finally
        {
            // Runs in finally so the handle closes even when cancellation or a short read throws.
            await s.DisposeAsync().ConfigureAwait(false);
        }
    }
}
