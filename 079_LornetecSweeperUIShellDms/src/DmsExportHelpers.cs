using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Lornetec.Dms;
using Lornetec.Sweeper.Types.Dms;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Utilities.NetStandard.Files;
using log4net;

namespace Lornetec.Sweeper.UI.Shell.Dms;

/// <summary>
/// Shell helpers shared by the DMS export paths: naming the export targets (<see cref="ResolveNames" />) and
/// exporting one file at a time (<see cref="ExportPerFileViaDialog" />).
/// </summary>
internal static class DmsExportHelpers
{
    private static readonly ILog Log = LogManager.GetLogger(typeof(DmsExportHelpers));

    /// <summary>
    /// Reason recorded on every item left unreached because a save was cancelled.
    /// </summary>
    internal const string SaveStoppedReason = "Not attempted — save stopped.";
    /// <summary>Marks <paramref name="items"/> from <paramref name="nextIndex"/> onward as not attempted with <paramref name="reason"/>.</summary>
    internal static void MarkRemainingNotAttempted(IReadOnlyList<DmsExportItem> items, int nextIndex, string reason)
    {
        // A nextIndex equal to items.Count marks nothing.
        for (var i = nextIndex; i < items.Count; i++)
        {
            items[i].ReportNotAttempted(reason);
        }
    }

    /// <summary>Reports every item <see cref="DmsExportStatus.Cancelled"/> (the user cancelled the DMS's own export dialog).</summary>
    internal static void MarkAllCancelled(IReadOnlyList<DmsExportItem> items)
    {
        foreach (var item in items)
        {
            item.ReportCancelled();
        }
    }

    /// <summary>
    /// Prepares the processed files for the DMS export: each one's <see cref="DmsExportItem.Target"/> export name is reset to
    /// the leaf name of its current export name (see <see cref="DmsExportName.FromSourcePath" />), then, when
    /// <paramref name="deduplicate"/> is <see langword="true"/>, <see cref="UniqueFileNameResolver.ResolveExportTargets" />
    /// keeps identical names distinct. Items are returned in the same order as <paramref name="items"/>
    /// (each a <see langword="with"/> copy).
    /// </summary>
    internal static IReadOnlyList<DmsExportItem> ResolveNames(IReadOnlyList<DmsExportItem> items, bool deduplicate = true)
    {
        // Each name is reset to its leaf name; for example, an export name of
        // "C:\out\a\report.docx" becomes "report.docx".
        var targets = items.Select(item => item.Target with { ExportName = DmsExportName.FromSourcePath(item.Target.ExportName.ToString()) }).ToList();
        if (deduplicate)
        {
            targets = UniqueFileNameResolver.ResolveExportTargets(targets).ToList();
        }

        // Pairing by index relies on targets keeping the same count and order as items.
        return items.Select((item, i) => item with { Target = targets[i] }).ToList();
    }

    /// <summary>
    /// Exports each file with its own exporter call, one file at a time, reporting each item's status as it goes.
    /// </summary>
    /// <param name="exporter">The DMS's exporter, driven one file at a time here.</param>
    /// <param name="files">The processed files with their per-item target names already set (via <see cref="ResolveNames" />).</param>
    /// <returns>
    /// A summary that is successful when every attempted file was saved; a user cancel stops the loop, marks the remaining
    /// files not attempted and flags the summary as cancelled; any other failure is recorded on its item and the loop goes on.
    /// </returns>
    internal static DmsExportSummary ExportPerFileViaDialog(IOutputExporter exporter, IReadOnlyList<DmsExportItem> files)
    {
        // With an empty list the loop never runs, so the summary is successful and not cancelled.
        var success = true;
        var cancelled = false;

        for (var i = 0; i < files.Count; i++)
        {
            DmsExportItem item = files[i];
            var name = item.Target.ExportName.ToString();
            try
            {
                item.ReportSubmitted();
                // Each call gets a one-element list, so every file gets its own exporter call and
                // its own result.
                var export = exporter.Export([item.Target]);
                // A null Success means the user cancelled. The loop stops here instead of moving
                // on to the next file.
                if (export.Success is null)
                {
                    item.ReportCancelled();
                    // The remaining items start at i + 1, so the current item keeps its Cancelled
                    // status.
                    MarkRemainingNotAttempted(files, i + 1, SaveStoppedReason);
                    cancelled = true;
                    break;
                }

                // Any other result counts as a failure and the loop carries on with the next file.
                if (export.Success == true)
                {
                    item.ReportSaved();
                }
                else
                {
                    item.ReportFailed(export.ResultMsg);
                    success = false;
                }
            }
            catch (Exception ex)
            {
                // An exception is recorded on this item only; later files are still attempted and
                // the cancel flag is not changed.
                Log.Error($"{exporter.Id} upload failed for {name}", ex);
                item.ReportUnknown(ex.Message);
                success = false;
            }
        }

        // A cancelled run can still have success false when an earlier file failed.
        return new DmsExportSummary(success, Cancelled: cancelled);
    }
}

/// <summary>Builds the leaf file names DMS destinations receive, trimmed to 255 characters.</summary>
internal static class DmsExportName
{
    /// <summary>Returns the leaf name of <paramref name="sourcePath"/> (or <c>document.tmp</c> when it has none), trimmed to 255 characters.</summary>
    public static FileName FromSourcePath(string sourcePath)
    {
        // A path ending in a separator has an empty leaf name, so it falls back to document.tmp.
        var leaf = Path.GetFileName(sourcePath);
        if (string.IsNullOrWhiteSpace(leaf))
        {
            leaf = "document.tmp";
        }
        // Names are capped at 255 characters.
        return FileName.Parse(leaf).TrimToLength(255, true);
    }

    /// <summary>Returns <paramref name="fileName"/> trimmed to 255 characters, as a string.</summary>
    public static string ToSafePath(FileName fileName)
    {
        return fileName.TrimToLength(255, true).ToString();
    }
}
