using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.Utilities.NetStandard.Files;

/// <summary>
/// Adds suffixes to <see cref="FilePath"/> to prevent duplicate filenames within a given directory.
/// </summary>
public static class UniqueFileNameResolver
{
    /// <summary>
    /// Resolves file names for the targets to avoid duplicates within the same parent directory.
    /// </summary>
    public static IEnumerable<ExportTarget> ResolveExportTargets(
        IEnumerable<ExportTarget> targets)
    {
        // Case is ignored, so "Report.pdf" and "report.PDF" collide and the second one gets a
        // suffix. The set belongs to one enumeration, so enumerating the result again starts with
        // no names taken.
        var addedNames = new HashSet<FileName>(FileNameComparer.IgnoreCase);

        // For each export target, make export name unique for the target directory.
        foreach (ExportTarget target in targets.Select(a => a with { ExportName = new FileName(a.ExportName) {
            Extension = a.Source.Extension,
        } }))
        {
            // The Windows-friendly name is produced before the uniqueness check, so names are
            // compared in the form that will actually be used.
            FilePath uniqueName = ResolveUniquePath((FilePath)target.ExportName.ToWindowsFriendlyFilename().ToString(), addedNames, 255);
            // Each resolved name is reserved for the targets that follow, so which target keeps
            // the plain name depends on input order.
            addedNames.Add(uniqueName.Name);

            yield return target with { ExportName = uniqueName.Name };
        }
    }

    /// <summary>
    /// Resolves file names for the targets to avoid duplicates within the same parent directory.
    /// </summary>
    public static IEnumerable<ExportTarget> ResolveExportTargets(
        IEnumerable<ExportTarget> targets,
        Directory destination)
    {
        var addedNames = new HashSet<FileName>(FileNameComparer.IgnoreCase);

        // Add all existing file names to the list of taken names.
        addedNames.AddRange(destination.Glob("*.*", SearchOptions.TopDirectoryOnly).Select(f => f.Name));

        // For each export target, make export name unique for the target directory.
        foreach (ExportTarget target in targets.Select(a => a with { ExportName = new FileName(a.ExportName) {
            Extension = a.Source.Extension,
        } }))
        {
            FileName uniqueName = target.ExportName.ToWindowsFriendlyFilename();
            // Combining with the destination means the 255 limit covers the whole path, not just
            // the file name.
            FilePath unique = ResolveUniquePath(destination / uniqueName, addedNames, 255);
            addedNames.Add(unique.Name);

            yield return target with { ExportName = unique.Name };
        }
    }

    /// <summary>
    /// Resolves unique directory names for export targets, ensuring that each target in a given directory has a
    /// unique name by appending suffixes as necessary.
    /// </summary>
    /// <remarks>This method modifies the export names of the provided targets to be unique within their
    /// respective directories, if the files come from the same directory.
    /// The default file name comparison is case-insensitive.</remarks>
    /// <param name="targets">The collection of export targets for which unique directory names are to be resolved.</param>
    public static IEnumerable<ExportTarget> ResolveExportDirectoryTargets(
        IEnumerable<ExportTarget> targets)
    {
        // Names are tracked per source parent directory, so equal export names from different
        // folders are left unchanged. Targets without a parent all share the "" bucket.
        var existingDirectoryNamesInTargetDirectories = new Dictionary<string, HashSet<FileName>>();
        // For each supplied target, make the export name unique for the target directory.
        foreach (var target in targets)
        {
            var parentFiledDirectoryFile = target.Source.Parent?.ToString() ?? "";
            if(!existingDirectoryNamesInTargetDirectories.TryGetValue(parentFiledDirectoryFile, out HashSet<FileName>? filedFileDirectories))
            {
                filedFileDirectories = new HashSet<FileName>(FileNameComparer.IgnoreCase);
                existingDirectoryNamesInTargetDirectories.Add(parentFiledDirectoryFile, filedFileDirectories);
            }
           
            FilePath uniqueName = ResolveUniquePath((FilePath)target.ExportName.ToWindowsFriendlyFilename().ToString(), filedFileDirectories, 255);
            filedFileDirectories.Add(uniqueName.Name);
            yield return target with { ExportName = uniqueName.Name };
        }
    }

    /// <summary>
    /// Repeats until a free name fits. If the suffix pushes the path past the limit, the limit
    /// shrinks by the overflow and the base is trimmed further. Example: with a limit of 255 and a
    /// 255-character trimmed path, a 4-character suffix gives 259, so the limit becomes 251.
    /// </summary>
    static FilePath ResolveUniquePath(FilePath path, HashSet<FileName> seen, int maxLength)
    {
        while (true)
        {
            var trimmed = path.TrimToLength(maxLength);
            var duplicateIndex = FindDuplicateIndex(trimmed.Name, seen);
            if (duplicateIndex == 0) return trimmed;

            var newName = WithSuffix(trimmed.Name, duplicateIndex);
            var newPath = path.WithFileName(newName);
            if (newPath.Length <= maxLength) return newPath;

            var lenDiff = newPath.Length - trimmed.Length;
            maxLength -= lenDiff;
        }
    }

    /// <summary>
    /// Returns 0 when the name is free, otherwise the smallest index from 1 up whose suffixed form
    /// is free. Suffixes are always applied to the unsuffixed name.
    /// </summary>
    static int FindDuplicateIndex(FileName fileName, HashSet<FileName> seen)
    {
        var counter = 0;
        var test = fileName;
        while (seen.Contains(test))
        {
            var candidate = WithSuffix(fileName, ++counter);
            test = candidate;
        }

        return counter;
    }

    static FileName WithSuffix(FileName name, int index)
        => name.WithDuplicateSuffix(index);
}
