/*
 * Hashes each cleaned export's source file with SHA-256 and hands all the resulting trust entries
 * to the desktop export-trust store in one call, every entry tagged with the same fresh export id.
 * A file that cannot be opened or read is logged and left out rather than stopping the batch, and
 * nothing is announced when no entry is left.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using log4net;
using Lornetec.HttpListener.Sweeper;
using Lornetec.Sweeper.UI.Shell.Platform;

namespace Lornetec.Sweeper.UI.Shell.Windows.Metadata;

/// <summary>
/// Desktop implementation of <see cref="IDesktopExportAnnouncer"/>: each cleaned export is
/// hashed and announced to the desktop export-trust store under a shared export id, so the
/// add-in can look them up as one group.
/// </summary>
[System.Runtime.Versioning.SupportedOSPlatform("windows")]
internal sealed class DesktopExportAnnouncer : IDesktopExportAnnouncer
{
    private static readonly ILog Log = LogManager.GetLogger(
        MethodBase.GetCurrentMethod()!.DeclaringType!
    );

    public void Announce(IReadOnlyList<CleanedExport> exports)
    {
        if (exports.Count == 0)
            return;

        // A new GUID on each call, so exports from separate calls never share a group id.
        var exportId = Guid.NewGuid().ToString();
        var entries = new List<DesktopExportTrustEntry>(exports.Count);

        foreach (var export in exports)
        {
            try
            {
                using var stream = File.OpenRead(export.Source.ToString());
                // Lowercase hex of the 32-byte digest, so 64 characters per file.
                var sha256 = Convert.ToHexStringLower(SHA256.HashData(stream));

                entries.Add(
                    DesktopExportTrustStore.CreateEntry(
                        export.ExportName,
                        sha256,
                        export.ProfileId,
                        exportId
                    )
                );
            }
            catch (Exception exception)
            {
                Log.Warn(
                    $"Failed to hash exported file '{export.ExportName}'; the add-in will re-clean it",
                    exception
                );
            }
        }

        // Reached when every file failed to hash; the store is not called with an empty list.
        if (entries.Count == 0)
            return;

        DesktopExportTrustStore.Instance.Announce(entries);
        Log.Info($"Announced {entries.Count} cleaned export(s) to the desktop trust store, exportId={exportId}");
    }
}
