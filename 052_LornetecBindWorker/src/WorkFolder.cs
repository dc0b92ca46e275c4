using Lornetec.Bind.Worker.Contracts;
using Lornetec.Utilities.NetStandard.Disposable;

namespace Lornetec.Bind.Worker;

/// <summary>
/// A per-comparison work folder inside the given output folder: holds the intermediate
/// artifacts, which all die with it. Its <c>.work-*</c> name marks it as scratch for the sweep.
/// </summary>
internal sealed class WorkFolder : IDisposable
{
    readonly IDisposable _claim;

    public WorkFolder(string outDir)
    {
        // Unique per instance and matching the sweep's .work-* pattern.
        Path = System.IO.Path.Combine(outDir, $".work-{Guid.NewGuid():N}");
        _claim = ScratchFolders.Hold(Path);
    }

    public string Path { get; }

    public void Dispose()
    {
        _claim.Dispose();
        try
        {
            // Failures are ignored, including a missing folder; one left behind keeps its scratch
            // name for a later sweep.
            Directory.Delete(Path, recursive: true);
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
        {
        }
    }
}
