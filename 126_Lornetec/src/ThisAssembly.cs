using System;
using System.IO;
using System.Reflection;

/// <summary>
/// Helpers about the assembly this file is compiled into.
/// </summary>
internal static class ThisAssembly
{
    private static int _added;

    /// <summary>
    /// Lets assemblies that sit beside this one be found when the runtime cannot resolve them
    /// itself. Adding it more than once has no further effect.
    /// </summary>
    internal static void AddAssemblyResolver()
    {
        if (System.Threading.Interlocked.Exchange(ref _added, 1) == 1)
        {
            return;
        }

        var folder = Path.GetDirectoryName(typeof(ThisAssembly).Assembly.Location);
        AppDomain.CurrentDomain.AssemblyResolve += (_, args) =>
        {
            if (string.IsNullOrEmpty(folder))
            {
                return null;
            }

            var candidate = Path.Combine(folder, new AssemblyName(args.Name).Name + ".dll");
            return File.Exists(candidate) ? Assembly.LoadFrom(candidate) : null;
        };
    }
}
