using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Lornetec.Utilities.NetStandard.Files;

namespace Lornetec.Sweeper.UI.Shell.Metadata;

/// <summary>
/// Packs export targets into one zip archive, each under its export name.
/// </summary>
internal static class ZipFileWriter
{
    /// <summary>
    /// Writes every target into a new archive at <paramref name="zipPath"/> (an existing file is
    /// replaced). Clashing export names get a numbered suffix, as for any other export. Progress is
    /// reported as (files written, total) after each file. Any failure throws: a partial archive
    /// is never a result.
    /// </summary>
    public static void Write(IReadOnlyList<ExportTarget> targets, string zipPath, Action<int, int> progress)
    {
        List<ExportTarget> entries = UniqueFileNameResolver.ResolveExportTargets(targets).ToList();
        using FileStream zipStream = new FileStream(zipPath, FileMode.Create, FileAccess.Write, FileShare.None);
        using ZipArchive zip = new ZipArchive(zipStream, ZipArchiveMode.Create);
        for (int i = 0; i < entries.Count; i++)
        {
            ExportTarget entry = entries[i];
            using (Stream entryStream = zip.CreateEntry(entry.ExportName.ToString(), CompressionLevel.Optimal).Open())
            using (FileStream source = File.Open(entry.Source.ToString(), FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                source.CopyTo(entryStream);
            }
            progress?.Invoke(i + 1, entries.Count);
        }
    }
}
