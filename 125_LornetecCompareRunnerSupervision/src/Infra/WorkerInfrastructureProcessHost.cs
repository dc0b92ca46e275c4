namespace Infra;

using System.Diagnostics;
using Lornetec.Utilities.NetStandard.Disposable;

/// <summary>
/// Base for hosts that launch worker processes: checks that the native support a host needs can be
/// loaded, and starts the workers (without a shell or a window) with their arguments passed one by one.
/// </summary>
public abstract class WorkerInfrastructureProcessHost : DisposableBase
{
    /// <summary>
    /// Runs <paramref name="nativeSetup"/>; a native library or entry point that cannot be loaded is
    /// reported as a failure of <paramref name="what"/> instead of a bare loader error.
    /// </summary>
    protected static void GuardNativeLibraryLoaded(string what, Action nativeSetup)
    {
        try
        {
            nativeSetup();
        }
        catch (Exception ex) when (ex is DllNotFoundException or EntryPointNotFoundException or BadImageFormatException)
        {
            throw new InvalidOperationException($"The native support for {what} could not be loaded", ex);
        }
    }

    /// <summary>
    /// Starts <paramref name="exePath"/> in <paramref name="workingDir"/>; each argument is passed
    /// as is, so arguments containing spaces need no quoting.
    /// </summary>
    protected Process BeginWrappedProcess(string exePath, string workingDir, IReadOnlyList<string> args)
    {
        ThrowIfDisposed();

        var psi = new ProcessStartInfo
        {
            FileName = exePath,
            WorkingDirectory = workingDir,
            UseShellExecute = false,
            CreateNoWindow = true,
        };
        foreach (string arg in args) psi.ArgumentList.Add(arg);

        return Process.Start(psi) ?? throw new InvalidOperationException("Process.Start returned null for " + exePath);
    }
}
