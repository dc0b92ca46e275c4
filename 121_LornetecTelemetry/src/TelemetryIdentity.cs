using System;
using System.IO;
using System.Security.Cryptography;
using Lornetec.Utilities.NetCore;
using JetBrains.Annotations;


namespace Lornetec.Telemetry;

/// <summary>
/// The identifiers a telemetry report carries along - the machine's, its secret, and the run's.
/// <para />
/// The machine's two live in files in the data folder, read and written under its lock; where that can't be done - the disk is full, or read-only - they're generated afresh each
/// time rather than keeping this machine's telemetry from working at all - the only change is that they won't match up afterwards.
/// </summary>
[PublicAPI]
public static class TelemetryIdentity
{
    /// <summary>This machine's identifier - generated the first time it's asked for, then kept in the data folder.</summary>
    public static string InstallId(string dataFolder) =>
        ReadOrCreate(Path.Combine(dataFolder, "install-id"), static () => Guid.NewGuid().ToString("N"));

    /// <summary>This machine's telemetry secret - generated the first time it's asked for, kept in the data folder as hex, and handed back as raw bytes.</summary>
    public static byte[] Secret(string dataFolder) =>
        Convert.FromHexString(ReadOrCreate(Path.Combine(dataFolder, "telemetry-secret"),
                                           static () => Convert.ToHexString(RandomNumberGenerator.GetBytes(32))));

    /// <summary>One run's identifier - matched with nothing, so as short as still being one.</summary>
    public static string NewSession() =>
        Guid.NewGuid().ToString("N")[..12];

    /// <summary>
    /// Hands back the file's trimmed text if there is any; otherwise creates a value, stores it and
    /// returns that same value.
    /// </summary>
    private static string ReadOrCreate(string path, Func<string> create)
    {
        try
        {
            // The check and the write happen inside one locked call, so two callers asking at once
            // don't each store a value of their own.
            return StoreLock.With(path, () =>
            {
                if (File.Exists(path))
                {
                    string existing = File.ReadAllText(path).Trim();

                    // A file that is empty or holds only whitespace counts as missing, and is
                    // overwritten.
                    if (existing.Length > 0)
                    {
                        return existing;
                    }
                }

                string fresh = create();
                AtomicFile.WriteAllText(path, fresh);
                return fresh;
            });
        }
        catch (Exception exn) when (exn is IOException or UnauthorizedAccessException)
        {
            // This value is never stored, so each failing call gets a different one. A secret made
            // here won't match one from an earlier or later call.
            return create();
        }
    }
}
