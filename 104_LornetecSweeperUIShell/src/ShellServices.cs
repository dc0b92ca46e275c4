using Autofac;
using Lornetec.Sweeper.Types.Transport;
using Lornetec.Sweeper.UI.Shell.Platform;
using Lornetec.Sweeper.UI.Shell.Updater;
using System;
using System.Collections.Generic;

namespace Lornetec.Sweeper.UI.Shell;

internal static class ShellServices
{
  /// <summary>
  /// The Autofac <see cref="ILifetimeScope"/> built in <see cref="ShellBootstrap"/>; populated once the
  /// shell container is constructed.
  /// </summary>
  public static ILifetimeScope? Container { get; set; }

  /// <summary>
  /// The Velopack updater, when one is available.
  /// </summary>
  public static VelopackUpdater? Updater { get; set; }

  /// <summary>
  /// Server side of the shell's named pipe; kept alive for the whole process. Null when the
  /// server could not be started.
  /// </summary>
  public static IShellPipeServer? PipeServer { get; set; }

  /// <summary>
  /// The ordered shell startup routine, seeded by <see cref="ShellBootstrap"/> before the
  /// Avalonia lifetime constructs.
  /// </summary>
  public static ShellStartupSequence? Startup { get; set; }

  /// <summary>
  /// Called by the shell before any first-window visibility change it initiates.
  /// </summary>
  public static Action? BeforeWindowReveal { get; set; }

  /// <summary>
  /// Installed once the MainWindow is up; accepts a batch of file paths to stage. Null until the
  /// window is ready.
  /// </summary>
  public static Action<IReadOnlyList<string>>? PushFilesHandler { get; set; }

  /// <summary>
  /// Installed by MainWindow to surface a launch or second-launch batch in the file manager.
  /// </summary>
  public static Action<IReadOnlyList<StagedFileDto>>? AddFilesHandler { get; set; }

  /// <summary>
  /// Installed by MainWindow to surface failures for a launch batch in the file manager.
  /// </summary>
  public static Action<IReadOnlyList<(string FilePath, string Error)>>? AddFileErrorsHandler { get; set; }
}

internal sealed class ShellStartupSequence
{
  /// <summary>Starts the pipe server and background services, then marks the app as ready.</summary>
  public Action SignalReady { get; init; }

  /// <summary>Boots licensing.</summary>
  public Action ResolveLicense { get; init; }

  /// <summary>Replays cold-launch files and any cold-launch URI once the main window is ready.</summary>
  public Action AfterWindow { get; init; }
}
