using static Lornetec.CompareTool.Setup.AppInstall;
using Lornetec.CompareTool.Updater;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Velopack;
using log4net;
using System;
using System.Configuration;
using System.Threading;
using Velopack;

namespace Lornetec.CompareTool.Configuration
{
  /// <summary>
  /// AvailableVersion is null until metadata logic supplies one.
  /// </summary>
  public record VersionState(SemanticVersion CurrentVersion, SemanticVersion AvailableVersion);

  public static class VersionProvider
  {
    /// <summary>
    /// The static initializers below call DefaultLogic and log through this logger, so it must be
    /// declared first.
    /// </summary>
    private static readonly ILog Logger = LogManager.GetLogger(typeof(VersionProvider));

    // Default logic. Return the assembly's version.
    private static readonly Func<SemanticVersion> DefaultLogic = () =>
      typeof(App).Assembly.GetName().Version.AssertNotNull().ToSemanticVersion();

    // Initialize latestState with default logic once.
    private static VersionState latestState = new VersionState(DefaultLogic(), null);

    /// <summary>
    /// Retrieves the current version of the application by accessing the latest version state.
    /// </summary>
    public static SemanticVersion CurrentVersion
    {
      // Reads one snapshot of the state, so the current and available versions always come from
      // the same VersionState.
      get { return latestState.CurrentVersion; }
    }

    public static SemanticVersion AvailableVersion
    {
      get { return latestState.AvailableVersion; }
    }

    // Atomically replace the version state with a new instance.
    private static void UpdateState(VersionState newState)
    {
      // Readers never see a half-built state. ReplaceVersionLogic and ReplaceMetadataLogic read
      // and then write without a lock, so running both at once can lose one update.
      Interlocked.Exchange(ref latestState, newState);

      var channel = CurrentReleaseChannel;

      // An empty string is logged when no available version is known, so FormatVersion is never
      // passed null.
      string availableVersionString = newState.AvailableVersion == null 
        ? string.Empty 
        : ChannelHelper.FormatVersion(newState.AvailableVersion, channel);

      Logger.Info("Version state replaced: " + ChannelHelper.FormatVersion(newState.CurrentVersion, channel) + " " + availableVersionString);
    }

    /// <summary>
    /// Replaces the version logic with a new logic to determine the current version.
    /// </summary>
    /// <param name="newLogic">A function that returns the new current version.</param>
    /// <remarks>
    /// This method allows for runtime modification of the version logic by updating the internal state.
    /// </remarks>
    public static void ReplaceVersionLogic(Func<SemanticVersion> newLogic)
    {
      // The delegate runs once; only its result is stored, not the delegate itself.
      SemanticVersion newVersion = newLogic();
      UpdateState(latestState with { CurrentVersion = newVersion });
    }

    /// <summary>
    /// Replaces the version logic with a new logic to determine the available version.
    /// </summary>
    /// <param name="newAvailableVersionLogic">A function that returns the available version.</param>
    /// <remarks>
    /// This method allows for runtime modification of the version logic by updating the internal state.
    /// </remarks>
    public static void ReplaceMetadataLogic(Func<SemanticVersion> newAvailableVersionLogic)
    {
      SemanticVersion newVersion = newAvailableVersionLogic();
      UpdateState(latestState with { AvailableVersion = newVersion });
    }

    /// <summary>
    /// Resets the version provider to its default version logic.
    /// </summary>
    /// <remarks>
    /// This method is used to revert any custom replacements of the version logic
    /// made through <see cref="ReplaceVersionLogic"/> or <see cref="ReplaceMetadataLogic"/>.
    /// It ensures that the version provider returns the default version values.
    /// </remarks>
    public static void RevertToDefault()
    {
      // Clears AvailableVersion too, not only the current version.
      UpdateState(new VersionState(DefaultLogic(), null));
    }

    public static string TryResolveCurrent()
    {
      if (AppInstaller == InstallerType.Velopack)
      {
        // SetCurrentVersion is expected to push the installed version back through
        // ReplaceVersionLogic before it is read below.
        var velopack = new VelopackUpdater(null);
        velopack.SetCurrentVersion(); // Ensure we have the latest version information
      }

      return ChannelHelper.FormatVersion(CurrentVersion, CurrentReleaseChannel);
    }

    public static string DisplayVersion
    {
      get
      {
        var channel = CurrentReleaseChannel;
        string version = "v" + ChannelHelper.FormatVersion(CurrentVersion, channel);

        // Stable builds, and channels without a friendly name, show only the version number.
        return channel == ReleaseChannel.Win || !ChannelHelper.FriendlyNames.TryGetValue(channel, out string friendlyName)
          ? version
          : version + " " + friendlyName;
      }
    }

    // default logic
    private static readonly Func<ReleaseChannel> DefaultChannel = () =>
    {
      // A missing or unparseable "ReleaseChannel" app setting falls back to STABLE.
      var channel = ChannelHelper.ParseChannelOrDefault(ConfigurationManager.AppSettings["ReleaseChannel"], ReleaseChannel.Win);
      Logger.Info($"Channel reverted to {channel}");

      return channel;
    };

    private static Func<ReleaseChannel> BetaLogic = DefaultChannel;

    /// <summary>
    /// The delegate runs on each read, so the default re-reads app settings and writes a log line
    /// every time.
    /// </summary>
    public static ReleaseChannel CurrentReleaseChannel => BetaLogic();

    // replace the logic and log the change
    public static void ReplaceCurrentChannelLogic(Func<ReleaseChannel> newLogic)
    {
      // The new delegate is run at once for the log message, so it must be callable by then.
      Interlocked.Exchange(ref BetaLogic, newLogic);

      Logger.Info($"Channel logic replaced; new channel is {newLogic()}");
    }

    // revert back to default
    public static void RevertChannelLogic()
    {
      Interlocked.Exchange(ref BetaLogic, DefaultChannel);
    }
  }
}
