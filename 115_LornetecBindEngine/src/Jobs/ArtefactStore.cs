using System.Security.Cryptography;
using System.Text;
using Lornetec.Bind.Text;
using Lornetec.Bind.Types;
using Lornetec.Bind.Worker.Contracts;
using log4net;

namespace Lornetec.Bind.Engine.Jobs;

/// <summary>
/// The bytes a job produced, kept by hash. Results live in one directory
/// under the given root, named by their hash, so byte-identical content
/// lands on one copy; writes never overwrite what's already stored.
///
/// <para><i>Layout</i>: <c>store/{h[0..2]}/{h[2..4]}/{h}</c> for
/// bytes named by their hash; <c>keys/{h}</c> for the name each
/// generated result is found by, the content of it the hash under
/// that name.</para>
/// </summary>
internal sealed class ArtefactStore
{
    public ArtefactStore(string root) => mRoot = root;

    /// <summary>Where the bytes with this hash are — content-
    /// addressed, so it's a function of the hash, never per job.</summary>
    public string PathOf(string hash)
    {
        if (!Sha256Hex.IsValid(hash)) throw new ArgumentException($"'{hash}' isn't a SHA-256", nameof(hash));
        // For example, a hash starting "3f9a" is stored at store/3f/9a/{the full hash}.
        return Path.Combine(mRoot, "store", hash[..2], hash.Substring(2, 2), hash);
    }

    /// <summary>Move what a worker produced into the store; the hash is
    /// what names it afterwards. The worker's stated hash is checked
    /// against the file before it is moved into place.</summary>
    /// <param name="output">What the worker produced.</param>
    /// <returns>The hash the bytes are now kept under.</returns>
    public string Adopt(TaskOutput output)
    {
        string actual;
        using (var stream = File.OpenRead(output.TempPath))
            actual = Sha256Hex.Of(stream);
        // This is an exact, case-sensitive string comparison, so the stated hash must be in the
        // same form Sha256Hex.Of returns.
        if (actual != output.Hash)
            throw new GenerateException(JobErrorKey.StorageFailed, $"output {output.TempPath} doesn't hash to {output.Hash}");

        MoveIntoPlace(output.TempPath, PathOf(actual));
        return actual;
    }

    /// <summary>Store given bytes under the hash of their content.
    /// Takes what's already there without writing again — what's stored
    /// under a hash is never rewritten.</summary>
    /// <param name="bytes">The bytes being held.</param>
    /// <returns>The hash the bytes are now held under.</returns>
    public string Put(byte[] bytes)
    {
        var hash = Sha256Hex.Of(bytes);
        var path = PathOf(hash);
        if (!File.Exists(path))
        {
            // Write under a name only this attempt uses and move it into
            // place, so a racing reader never finds a partly written file
            // under the hash.
            var staging = Staging(path);
            File.WriteAllBytes(staging, bytes);
            MoveIntoPlace(staging, path);
        }
        return hash;
    }

    /// <summary>The output kept under a hash, opened for reading.</summary>
    /// <param name="hash">What <see cref="Adopt"/> said the bytes are
    /// kept under.</param>
    public FileStream OpenRead(string hash) => StoredFile.OpenRead(PathOf(hash));

    /// <summary>Move a file into the store under a hash the caller
    /// states — the bytes are not read here. Only moves where the bytes
    /// aren't in place yet; otherwise the file is deleted.</summary>
    /// <param name="path">Where the bytes are, now.</param>
    /// <param name="hash">What the bytes are under.</param>
    /// <returns>The path the bytes are stored at.</returns>
    public string Keep(string path, string hash)
    {
        // Nothing here checks that the bytes match the hash. Because a stored file is never
        // replaced, whatever lands first stays under that hash.
        var storedAt = PathOf(hash);
        MoveIntoPlace(path, storedAt);
        return storedAt;
    }

    /// <summary>The hash a remembered key was answered with, if one is
    /// and if the bytes are still here.</summary>
    public string? Find(string key)
    {
        try
        {
            var path = KeyPath(key);
            // The entry can vanish between this check and the read. The catch below turns that
            // into null.
            if (File.Exists(path))
            {
                var hash = File.ReadAllText(path);
                // An entry whose bytes are gone, or whose text is not a valid hash, counts as not
                // found.
                if (Sha256Hex.IsValid(hash) && File.Exists(PathOf(hash))) return hash;
            }
            return null;
        }
        catch (Exception x) when (x is IOException or UnauthorizedAccessException)
        {
            return null;
        }
    }

    /// <summary>Write down what a key's output was.</summary>
    public void Remember(string key, string hash)
    {
        var path = KeyPath(key);
        // Write the answer under a name only this attempt uses and
        // move it into place, so a reader never sees a partial answer.
        var staging = Staging(path);
        File.WriteAllText(staging, hash);
        try
        {
            // A later answer for the same key replaces an earlier one. Only a failed move keeps
            // the entry that is already there.
            File.Move(staging, path, overwrite: true);
        }
        catch (Exception x) when (x is IOException or UnauthorizedAccessException)
        {
            // Another job for the same inputs holds the entry; keep its
            // answer and drop this one.
            log.Warn($"Artefact index entry {Path.GetFileName(path)} not replaced ({x.GetType().Name}); kept the other job's");
            File.Delete(staging);
        }
    }

    /// <summary>The key a piece of input is remembered under, joined
    /// from the parts that make it the same input.</summary>
    /// <param name="parts">The pieces that make the input the same
    /// input.</param>
    public static string Key(params string[] parts) => string.Join('|', parts);

    /// <summary>Where a key's entry is in the index.</summary>
    private string KeyPath(string key) => Path.Combine(mRoot, "keys", Sha256Hex.Of(Encoding.UTF8.GetBytes(key)));

    /// <summary>Move a file to where it's stored, unless something is
    /// already there; the file that didn't land is deleted.</summary>
    private static void MoveIntoPlace(string path, string storedAt)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(storedAt)!);
        // What's under a hash is never removed or overwritten; a move
        // that fails because the file is now in place lost a race for
        // the same bytes.
        try
        {
            // File.Move without overwrite throws IOException when the target exists. Such a throw
            // counts as a lost race only if the stored file is there now; any other IOException
            // propagates and the source is left in place.
            if (!File.Exists(storedAt)) { File.Move(path, storedAt); return; }
        }
        catch (IOException) when (File.Exists(storedAt))
        {
        }
        // Reached when the bytes were already stored or another writer won, so the duplicate
        // source is removed.
        File.Delete(path);
    }

    /// <summary>A name for a file that's about to be moved into place —
    /// only this attempt's, in the same directory (so the move is one
    /// file-system operation).</summary>
    private static string Staging(string path)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        // The GUID makes each attempt's staging name unique, so concurrent writers never share a
        // file.
        return $"{path}.{Guid.NewGuid():N}.tmp";
    }

    private readonly string mRoot;

    private static readonly ILog log = LogManager.GetLogger(typeof(ArtefactStore));
}
