using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using Lornetec.Ioc;
using Lornetec.Sweeper.Engine;
using Lornetec.Sweeper.Engine.Policies;
using Lornetec.Sweeper.Engine.Reports;

namespace Lornetec.Sweeper.Tests;

/// <summary>
/// The engine as the shell gets it (through SweeperEngineModule), and policies that act on a few
/// kinds and preserve the rest.
/// </summary>
internal static class EngineTestSupport
{
    public static ISweeperEngine CreateEngine()
    {
        var container = new IocContainer();
        container.LoadAndStart(new SweeperEngineModule());
        return container.Get<ISweeperEngine>();
    }

    public static Engine.Policies.Config ConfigWith(IPolicy policy) =>
        new(policy, NullPasswordResolver.Instance, CultureInfo.InvariantCulture, TimeZoneInfo.Utc);

    /// <summary>Removes the listed kinds, keeps everything else.</summary>
    public static IPolicy Removing(params MetadataKind[] kinds) => new KindPolicy(kinds);

    /// <summary>Runs the exiftool program (Debian: libimage-exiftool-perl); its output, or null when it fails or is not installed.</summary>
    public static string? RunExifTool(params string[] args)
    {
        try
        {
            var info = new ProcessStartInfo("exiftool") { RedirectStandardOutput = true, RedirectStandardError = true };
            foreach (var arg in args)
            {
                info.ArgumentList.Add(arg);
            }

            using var process = Process.Start(info)!;
            var output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            return process.ExitCode == 0 ? output : null;
        }
        catch (System.ComponentModel.Win32Exception)
        {
            return null;
        }
    }

    public static byte[] ReadAll(Stream stream)
    {
        stream.Position = 0;
        using var copy = new MemoryStream();
        stream.CopyTo(copy);
        return copy.ToArray();
    }

    private sealed class KindPolicy(MetadataKind[] remove) : IPolicy
    {
        public CleaningAction GetAction(ResourcePath path, MetadataKind kind) =>
            Array.IndexOf(remove, kind) >= 0 ? new CleaningAction.Remove() : new CleaningAction.Preserve();
    }
}
