using System;
using System.IO;

namespace Lornetec.Bind.Worker.Contracts;

/// <summary>
/// The one way a worker declares one of its scratch folders alive, and
/// the one test for that declaration.
/// </summary>
public static class ScratchFolders
{
    /// <summary>Per-task scratch folders carry this prefix.</summary>
    public const string WorkPrefix = ".work-";

    /// <summary>A scratch folder younger than this is never swept.</summary>
    public static readonly TimeSpan MinAge = TimeSpan.FromMinutes(5);

    /// <summary>
    /// Creates the folder and holds its lock file open exclusively; dispose
    /// the handle when the task completes. FileOptions.DeleteOnClose removes
    /// the lock with the handle.</summary>
    public static IDisposable Hold(string folder)
    {
        // A no-op when the folder exists, so a task can re-hold its own folder.
        Directory.CreateDirectory(folder);
        // FileMode.Create truncates a leftover lock. FileShare.None makes every other open fail
        // while this handle lives, which is what IsHeld probes.
        return new FileStream(Path.Combine(folder, ".lock"),
            FileMode.Create, FileAccess.Write, FileShare.None, 1, FileOptions.DeleteOnClose);
    }

    /// <summary>
    /// True when another handle holds the folder's lock, and also when the
    /// lock can't be opened for now: sweep it next round. False when there
    /// is no lock or nobody holds it.
    /// </summary>
    public static bool IsHeld(string folder)
    {
        try
        {
            // This open succeeds only when no other handle is open. It is disposed at once, so the
            // probe doesn't itself hold the folder.
            using var held = new FileStream(Path.Combine(folder, ".lock"),
                FileMode.Open, FileAccess.ReadWrite, FileShare.None);
            return false;
        }
        catch (Exception ex) when (ex is FileNotFoundException or DirectoryNotFoundException)
        {
            // No lock file or no folder means nobody holds it, so the folder may be swept.
            return false;
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            // A sharing violation or denied access counts as held, so the folder is kept until a
            // later round.
            return true;
        }
    }

    /// <summary>
    /// Removes aged, unheld <paramref name="parent"/>/<paramref name="pattern"/>
    /// folders and returns how many went: per-folder failure is ignored,
    /// and a parent that doesn't exist yet sweeps nothing. A folder's age
    /// counts from the later of its creation and last write times.
    /// </summary>
    public static int Sweep(string parent, string pattern)
    {
        var removed = 0;
        string[] folders;
        // A missing parent throws DirectoryNotFoundException, an IOException, so this returns 0.
        try { folders = Directory.GetDirectories(parent, pattern); }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException) { return 0; }
        foreach (var folder in folders)
        {
            try
            {
                var lastSeen = Directory.GetCreationTimeUtc(folder) > Directory.GetLastWriteTimeUtc(folder)
                    ? Directory.GetCreationTimeUtc(folder) : Directory.GetLastWriteTimeUtc(folder);
                // The age test runs first, so folders younger than MinAge are never probed.
                if (DateTime.UtcNow - lastSeen < MinAge || IsHeld(folder)) continue;
                // If this throws, the catch skips the folder and it is not counted.
                Directory.Delete(folder, recursive: true);
                removed++;
            }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException) { }
        }
        return removed;
    }
}
