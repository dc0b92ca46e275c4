namespace Lornetec.Telemetry;

/// <summary>The crash marker: an empty file created at run start and deleted at a clean end of
/// the run. A leftover marker at the next start shows that the previous run did not end cleanly.
/// Best-effort throughout: a marker that cannot be written or deleted changes nothing the user
/// can see.</summary>
public sealed class RunMarker
{
    private readonly string path;

    public RunMarker(string path) => this.path = path;

    /// <summary>True when a previous run left the marker: that run did not end cleanly.</summary>
    public bool Begin()
    {
        // Checked before writing, since afterwards the new marker would always be found.
        var hadPrevious = File.Exists(this.path);
        Attempt(() =>
        {
            // The full path makes a bare file name resolve to the current directory;
            // GetDirectoryName of a bare name is empty, and CreateDirectory rejects that with an
            // error Attempt does not catch.
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(this.path))!);
            File.WriteAllText(this.path, string.Empty);
        });
        return hadPrevious;
    }

    public void End() => Attempt(() => File.Delete(this.path));

    /// <summary>The version the data folder remembers when it differs from the running one; the
    /// running version is remembered afterwards. Null on a first run or when nothing can be
    /// remembered.</summary>
    public static string? UpdatedFrom(string dataFolder, string version)
    {
        var file = Path.Combine(dataFolder, "last-version");
        try
        {
            var remembered = File.Exists(file) ? File.ReadAllText(file).Trim() : null;
            if (remembered != version)
            {
                Utilities.NetCore.AtomicFile.WriteAllText(file, version);
            }

            // An empty remembered version counts as a first run. Example: remembered "2.3",
            // running "2.4" returns "2.3", and the file now holds "2.4".
            return remembered is { Length: > 0 } && remembered != version ? remembered : null;
        }
        catch (Exception caught) when (caught is IOException or UnauthorizedAccessException)
        {
            return null;
        }
    }

    private static void Attempt(Action action)
    {
        try
        {
            action();
        }
        catch (Exception caught) when (caught is IOException or UnauthorizedAccessException)
        {
        }
    }
}
