using System;
using System.IO;
using log4net;

namespace Lornetec.Sweeper.UI.Shell.Setup;

/// <summary>
/// The on-disk browser profile (cache, cookies, sign-in state) of one shell process. Two
/// processes must never run a browser on the same profile, so the directory is claimed through an
/// exclusive lock file beside it, held until the process ends (or this object is disposed).
/// </summary>
public sealed class CefProfileDirectory : IDisposable
{
    private static readonly ILog Log = LogManager.GetLogger(typeof(CefProfileDirectory));

    private readonly object _gate = new();
    private FileStream? _claim;

    private CefProfileDirectory(string path, bool isIsolated)
    {
        Path = path;
        IsIsolated = isIsolated;
    }

    /// <summary>The profile directory this process asks for.</summary>
    public string Path { get; }

    /// <summary>True for the isolated (admin profile editor) profile, kept apart from the user's.</summary>
    public bool IsIsolated { get; }

    /// <summary>The directory once this process holds it; null before a claim, or when the claim failed.</summary>
    public string? ClaimedPath
    {
        get
        {
            lock (_gate)
            {
                return _claim != null ? Path : null;
            }
        }
    }

    /// <summary>The profile for this process's mode; nothing is claimed yet.</summary>
    public static CefProfileDirectory ForProcess(string path, bool isolateMode) => new(path, isolateMode);

    /// <summary>
    /// Claims the directory for this process and returns it, or returns null when another process
    /// holds it (or it cannot be created): the browser then keeps its default, throwaway cache.
    /// A second call after a successful claim returns the same path.
    /// </summary>
    public string? TryClaim()
    {
        lock (_gate)
        {
            if (_claim != null)
            {
                return Path;
            }

            try
            {
                Directory.CreateDirectory(Path);
                // FileShare.None makes the open itself the lock; the OS drops it when the process
                // exits, so a crashed instance never leaves the profile claimed.
                _claim = new FileStream(LockFilePath, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
                Log.Info($"Claimed {(IsIsolated ? "isolated " : string.Empty)}CEF profile {Path}");
                return Path;
            }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
            {
                Log.Warn($"CEF profile {Path} is in use by another process or not writable; using a throwaway cache", ex);
                return null;
            }
        }
    }

    /// <summary>Gives the profile up, so another process can claim it.</summary>
    public void Dispose()
    {
        lock (_gate)
        {
            _claim?.Dispose();
            _claim = null;
        }
    }

    /// <summary>Beside the directory rather than in it, so the browser never sees the file.</summary>
    private string LockFilePath => Path.TrimEnd(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar) + ".lock";
}
