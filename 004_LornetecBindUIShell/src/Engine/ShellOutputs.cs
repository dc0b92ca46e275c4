using System;
using System.IO;
using System.Diagnostics;
using Lornetec.Bind.Engine;
using Lornetec.Bind.Engine.Jobs;
using Lornetec.Platform;
using Lornetec.Platform.Email;
using log4net;

namespace Lornetec.Bind.UI.Shell.Engine;

/// <summary>
/// The shell's folder-shaped outputs: the engine's default destinations with the system's launchers for opening a folder, revealing a file in its folder, and viewing a file.
/// </summary>
internal sealed class ShellOutputs : Lornetec.Bind.Engine.Jobs.FolderDestinations
{
    public ShellOutputs(IDmsDestination dms, IEmailExporter mail) : base(dms, mail) { }

    private static readonly ILog Log = LogManager.GetLogger(typeof(ShellOutputs));

    /// <summary>
    /// The email exporter for this run: the stand-in under DMS stand-in mode, else the one the host chose.
    /// </summary>
    internal static IEmailExporter MailFor(BindShellOptions options, IEmailExporter head)
        => options.DmsStandIn ? new StandInMail() : head;

    public override void Open(string destination)
    {
        // A directory is checked before a file. A path that is neither fails with notFound.
        if (Directory.Exists(destination))
        {
            // UseShellExecute hands the folder to the system file browser; without it the path
            // would be started as a program.
            Process.Start(new ProcessStartInfo(destination) { UseShellExecute = true });
        }
        else if (File.Exists(destination))
        {
            // The file, selected in its folder rather than launched; elsewhere its folder is opened.
            if (OperatingSystem.IsWindows())
                Process.Start(new ProcessStartInfo("explorer.exe", $"/select,\"{destination}\""));
            else
                Process.Start(new ProcessStartInfo(Path.GetDirectoryName(Path.GetFullPath(destination))) { UseShellExecute = true });
        }
        else throw new BindQueryException("notFound");
    }

    public override void View(string path)
    {
        // Checked first so a missing file fails as notFound rather than as a launch error. Only
        // the extension is logged, never the path.
        if (!File.Exists(path)) throw new BindQueryException("notFound");
        // The system viewer opens it.
        Log.Info($"content.open: {Path.GetExtension(path)} in the system viewer");
        // UseShellExecute opens the file with the app the system associates with its type.
        Process.Start(new ProcessStartInfo(path) { UseShellExecute = true });
    }
}
