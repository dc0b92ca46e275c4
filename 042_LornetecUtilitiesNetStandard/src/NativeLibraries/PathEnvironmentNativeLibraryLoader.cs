using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Lornetec.Utilities.NetStandard.NativeLibraries;

/// <summary>
/// Legacy loader: puts the assembly's x64 or x86 folder (picked by process bitness) at the front
/// of the process PATH, so that the Windows loader finds the native libraries there when a
/// P/Invoke first needs them. Each folder is added once.
/// </summary>
public class PathEnvironmentNativeLibraryLoader : INativeLibraryLoader
{
    private static readonly object Sync = new object();
    private static readonly HashSet<string> AddedDirectories = new(StringComparer.OrdinalIgnoreCase);

    public void Initialize(Assembly? assembly = null)
    {
        assembly ??= Assembly.GetCallingAssembly();

        var assemblyDirectory = Path.GetDirectoryName(assembly.Location);
        // Assemblies loaded from memory have no location, so there is no folder to add.
        if (string.IsNullOrEmpty(assemblyDirectory))
            return;

        var nativeDirectory = Path.Combine(assemblyDirectory, Environment.Is64BitProcess ? "x64" : "x86");

        lock (Sync)
        {
            if (!AddedDirectories.Add(nativeDirectory))
                return;

            var currentPath = Environment.GetEnvironmentVariable("PATH") ?? "";
            var entries = currentPath.Split(new[] { Path.PathSeparator }, StringSplitOptions.RemoveEmptyEntries);
            if (entries.Contains(nativeDirectory, StringComparer.OrdinalIgnoreCase))
                return;

            Environment.SetEnvironmentVariable("PATH", nativeDirectory + Path.PathSeparator + currentPath);
        }
    }
}
