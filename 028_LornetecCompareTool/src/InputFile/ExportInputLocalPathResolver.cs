using System.Reflection;
using log4net;

namespace Lornetec.CompareTool.InputFile;

/// <summary>
/// Resolves the local file path (on this machine) corresponding to a compare input, for
/// export summary metadata (e.g. Original.path / Revised.path).
/// </summary>
/// <remarks>
/// Local inputs already know their local path via <c>ResourcePath</c>. For DMS-backed inputs
/// <c>ResourcePath</c> is the DMS resource identifier or URI, not a local path, so we fall back
/// to the cached local copy of the compare file. If neither exists, the original resource path
/// is returned.
/// </remarks>
public static class ExportInputLocalPathResolver
{
    private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType!);

    /// <summary>
    /// Returns null only when the input or its resource path is null. Otherwise a string always
    /// comes back, falling back to the unresolved resource path.
    /// </summary>
    public static string? Resolve(Dms.InputFile.IInputFile input, CompareRunner.ICompareFile? compareFile)
    {
        if (input == null || input.ResourcePath == null)
        {
            return null;
        }

        // A resource path that exists on disk is a local input and wins over any cached copy.
        if (System.IO.File.Exists(input.ResourcePath))
        {
            return input.ResourcePath;
        }

        // The cached copy is used only when it is non-empty and still exists on disk.
        var cached = compareFile?.FilePath?.ToString();
        if (!string.IsNullOrEmpty(cached) && System.IO.File.Exists(cached))
        {
            Log.Info($"DMS input detected, using cached local copy {cached} in place of URI {input.ResourcePath}");
            return cached;
        }

        Log.Warn($"Could not resolve a local file for {input.ResourcePath}");
        return input.ResourcePath;
    }
}
