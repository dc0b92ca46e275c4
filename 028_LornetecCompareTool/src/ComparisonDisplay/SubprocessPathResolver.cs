using System;
using System.IO;
using System.Reflection;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.CompareTool.ComparisonDisplay;

public static class SubprocessPathResolver
{
    /// <summary>
    /// Overwrite for CEF browser subprocess path location.
    /// </summary>
    public static Func<string>? Overwrite { get; set; } = null;

    /// <summary>
    /// Constructs the full path to the BrowserSubprocess.exe.
    /// </summary>
    public static string SubprocessPath
    {
        get
        {
            // When set, the override is used as is, without checking whether the file exists.
            if (Overwrite != null)
            {
                return Overwrite.Invoke();
            }

            var appBasePath = AppDomain.CurrentDomain.SetupInformation.ApplicationBase ??
                              throw new InvalidOperationException("ApplicationBase is not set");

            // Try root first, then architecture-specific folder
            var rootPath = Path.Combine(appBasePath, "CefSharp.BrowserSubprocess.exe");
            if (File.Exists(rootPath)) return rootPath;

            var archFolder = Environment.Is64BitProcess ? "x64" : "x86";
            var archPath = Path.Combine(appBasePath, archFolder, "CefSharp.BrowserSubprocess.exe");
            // When neither file exists, the root path is still returned, so callers can receive a
            // path that does not exist.
            return File.Exists(archPath) ? archPath : rootPath; // Default to root
        }
    }

    /* References to CefSharp assemblies are needed otherwise `It is not possible to find the file or assembly` exception is triggered
     * For details, see:
     * https://github.com/cefsharp/CefSharp/wiki/Frequently-Asked-Questions#23-it-is-not-possible-to-find-the-file-or-assembly-cefsharpxx-exe-pass-a-valid-assemblyname-to-this-constructor
     * https://github.com/cefsharp/CefSharp/blob/master/CefSharp.Example/CefExample.cs
     */
    public static Assembly? ResolveCefBinaries(object sender, ResolveEventArgs args)
    {
        if (args.Name.StartsWithMatchingCase("CefSharp"))
        {
            // Keeps only the simple name from a full name like "CefSharp.Core, Version=…,
            // Culture=…".
            var assemblyName = args.Name.Split(new[] { ',' }, 2)[0] + ".dll";
            var executableLocation = Path.GetDirectoryName(SubprocessPath);
            if (executableLocation == null)
                return null;

            var cefAssemblyPath = Path.Combine(executableLocation, assemblyName);

            // Only load if it exists
            if (File.Exists(cefAssemblyPath))
            {
                return Assembly.LoadFile(cefAssemblyPath);
            }
        }

        // Null lets other resolvers handle the request, or lets the load fail as usual.
        return null;
    }
}
