/*
 * Copies export targets into a destination directory under names made unique there, reporting
 * progress and each saved path through optional callbacks.
 */
using System;
using System.Collections.Generic;
using Lornetec.Utilities.NetStandard.ExceptionHandling;
using Lornetec.Utilities.NetStandard.Files;
using Directory = Lornetec.Utilities.NetStandard.Files.Directory;

namespace Lornetec.Dms.Local;

public static class FileSavingHelper
{
    public static void CopyFiles(
        IList<ExportTarget> targets,
        Directory destination,
        Action<int, int> onProgress = null,
        Action<string> onSaved = null)
    {
        var targetsWithUniqueExportNames =
            UniqueFileNameResolver.ResolveExportTargets(targets, destination);

        var total = targets.Count;

        // Progress starts at zero of the full target count before any copy.
        onProgress?.Invoke(0, total);

        int processed = 0;

        foreach (var target in targetsWithUniqueExportNames)
        {
            CopySingleFile(target, destination);

            // The saved path is reported before the progress count advances.
            onSaved?.Invoke((destination / target.ExportName).ToString());
            onProgress?.Invoke(++processed, total);
        }
    }

    private static void CopySingleFile(ExportTarget file, Directory destination)
    {
        var destPath = destination / file.ExportName;

        try
        {
            // Overwrite is disabled, and any copy failure is rethrown as LornetecIoException,
            // which stops CopyFiles before later targets.
            file.Source.CopyTo(destPath, false);
        }
        catch (Exception ex)
        {
            throw new LornetecIoException($"Could not save file {destPath}: {ex.Message}");
        }
    }
}
