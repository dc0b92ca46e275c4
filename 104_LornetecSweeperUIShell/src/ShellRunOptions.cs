using System;

namespace Lornetec.Sweeper.UI.Shell;

public sealed record ShellRunOptions
{
  public bool StartSilently { get; init; }
  public ShellAppMode AppMode { get; init; } = ShellAppMode.Normal;

  /// <summary>
  /// Set by a launch spawned to restart after an update: the previous instance may not have
  /// exited yet, so the single-instance gate gets one short wait. Other launches keep the
  /// immediate check.
  /// </summary>
  public bool RestartWait { get; init; }

  /// <summary>File paths from a cold launch (argv). Empty when the OS delivered a bare URI instead.</summary>
  public string[] FilePaths { get; init; } = [];

  /// <summary>
  /// Cold-launch IPC message. The primary instance delivers it through its receive-side
  /// server; a losing launch forwards it to the primary in preference to <see cref="FilePaths"/>.
  /// </summary>
  public string? PendingIpcUri { get; init; }

  /// <summary>
  /// Set when the launch carries process-local options that only take effect in the primary.
  /// A losing launch rejects instead of silently dropping those options.
  /// </summary>
  public bool RequiresPrimaryInstance { get; init; }

  /// <summary>
  /// When false, a launch that loses the single-instance gate exits 0 without messaging
  /// the primary. Other launches keep the default forward.
  /// </summary>
  public bool ForwardToPrimary { get; init; } = true;

  /// <summary>
  /// CDP remote-debugging port; 0 (default) disables it.
  /// </summary>
  public int RemoteDebuggingPort { get; init; }

  /// <summary>
  /// Platform-supplied CEF profile directory, invoked before <c>Cef.Initialize</c> to claim it.
  /// Returning an empty/null path means "no claim" and leaves the default cache setup untouched.
  /// </summary>
  public Func<string?>? ClaimCefProfile { get; init; }
}
