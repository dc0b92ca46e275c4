/*
 * Redirects P/Invoke resolution for an assembly to per-OS subfolders beside that assembly's file,
 * then falls back to the runtime's default search. Initialize registers the resolver once per
 * assembly, tracked in a shared static counter. The resolver builds a platform-specific path and
 * tries it before deferring.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Utilities.NetStandard.Files;
using Lornetec.Utilities.NetStandard.NativeLibraries;
using log4net;

namespace Lornetec.Utilities.NetCore;

public class NativeLibraryLoader : INativeLibraryLoader
{
    private static readonly ILog Logger = LogManager.GetLogger(typeof(NativeLibraryLoader));
    /// <summary>
    /// Counts Initialize calls per assembly across all instances, so the resolver is registered
    /// only on the first call.
    /// </summary>
    private static readonly ConcurrentDictionary<Assembly, int> Assemblies = new();

    public void Initialize(Assembly? assembly = null)
    {
        // Without an argument, the assembly whose code called Initialize gets the resolver.
        assembly ??= Assembly.GetCallingAssembly();

        // AddOrUpdate returns the stored count, which is 1 only on the first call for this
        // assembly. NativeLibrary.SetDllImportResolver throws if a resolver is already set, so
        // later calls must return early.
        var wasAlreadyInitialized = Assemblies.AddOrUpdate(assembly, 1, (_, count) => count + 1) != 1;

        if (wasAlreadyInitialized)
        {
            return;
        }

        NativeLibrary.SetDllImportResolver(assembly, LoadFromLornetecLocationOrDefault);
    }

    private static IntPtr LoadFromLornetecLocationOrDefault(string libraryName, Assembly assembly, DllImportSearchPath? path)
    {
        // The per-OS subfolders are looked up next to the assembly's file on disk.
        var directory = (Lornetec.Utilities.NetStandard.Files.Directory)Path.GetDirectoryName(assembly.Location)!.AssertNotNull();

        FilePath libraryPath;
        if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
        {
            // In a 64-bit Windows process, "foo" resolves to x64/foo.dll under the assembly's
            // directory.
            libraryPath = directory / (Environment.Is64BitProcess ? "x64" : "x86").Dir() / (libraryName + ".dll");
        }
        else if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
        {
            libraryPath = directory / "osx".Dir() / FormatMacLibraryName(libraryName);
        }
        else if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
        {
            // For example, "foo" becomes linux/libfoo.so.
            libraryPath = directory / "linux".Dir() / FormatLinuxLibraryName(libraryName);
        }
        else
        {
            throw new PlatformNotSupportedException("unsupported OS: " + RuntimeInformation.OSDescription);
        }

        Logger.Info($"Trying to load {libraryName} from {libraryPath}");
        if (NativeLibrary.TryLoad((string)libraryPath, out var libraryHandle))
        {
            return libraryHandle;
        }

        Logger.Info($"Library {libraryName} could not be loaded from {libraryPath} " +
                    $"({RuntimeInformation.ProcessArchitecture}), falling back to default loader");

        // When the bundled file cannot be loaded, the runtime's normal search runs with the
        // original search-path hints; NativeLibrary.Load throws if that also fails.
        return NativeLibrary.Load(libraryName, assembly, path);
    }

    /// <summary>
    /// Formats a library name for the linux convention (0 .so suffix, 1 lib prefix).
    /// 
    /// Internal for testing.
    /// </summary>
    internal static string FormatLinuxLibraryName(string libraryName)
    {
        var libPrefix = libraryName.StartsWith("lib", StringComparison.Ordinal) ? string.Empty : "lib";
        return $"{libPrefix}{libraryName}.so";
    }

    /// <summary>
    /// Formats a library name for the Mac convention (0 .dylib suffix, 1 lib prefix).
    /// 
    /// Internal for testing.
    /// </summary>
    internal static string FormatMacLibraryName(string libraryName)
    {
        var libPrefix = libraryName.StartsWith("lib", StringComparison.Ordinal) ? string.Empty : "lib";
        var libSuffix = libraryName.EndsWith(".dylib", StringComparison.Ordinal) ? string.Empty : ".dylib";
        // For example, "foo" becomes "libfoo.dylib" and "libfoo.dylib" stays unchanged.
        return $"{libPrefix}{libraryName}{libSuffix}";
    }
}
