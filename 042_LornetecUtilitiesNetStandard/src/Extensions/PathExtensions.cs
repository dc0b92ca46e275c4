using System.Reflection;
using Lornetec.Utilities.NetStandard.Files;
using Directory = Lornetec.Utilities.NetStandard.Files.Directory;

namespace Lornetec.Utilities.NetStandard.Extensions;

public static class PathExtensions
{
    /// <summary>The path of <paramref name="name"/> inside the folder <paramref name="path"/>.</summary>
    public static string Child(this string path, string name)
    {
        return Path.Combine(path, name);
    }

    /// <summary>The folder the program's assemblies were loaded from.</summary>
    public static Directory AssemblyDir => new Directory(AppContext.BaseDirectory);

    /// <summary>The running program's executable.</summary>
    public static FilePath ExecutablePath =>
        Environment.ProcessPath ?? Assembly.GetEntryAssembly()?.Location ?? string.Empty;

    /// <summary>The file's extension without the leading dot ("a/b.pdf" gives "pdf"; none gives "").</summary>
    public static string GetExtension(this string path)
    {
        return Path.GetExtension(path).TrimStart('.');
    }

    /// <summary>The file name with its extension, without the folder.</summary>
    public static string GetFileName(string path)
    {
        return Path.GetFileName(path);
    }
}
