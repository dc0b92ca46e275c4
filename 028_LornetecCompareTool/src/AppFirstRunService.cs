using Lornetec.CompareTool.Configuration;

using ILog = log4net.ILog;

namespace Lornetec.CompareTool;

/// <summary>
/// Stores the first launch date once per settings store so telemetry can tell new installs from
/// returning ones.
/// </summary>
public class AppFirstRunService(IDesktopSettingsProvider desktopSettingsProvider)
{
    public void Handle()
    {
        // If first launch date has already been determined, skip initialization
        if (desktopSettingsProvider.LornetecFirstLaunchDate.HasValue)
        {
            // Keeps an existing date so later launches never overwrite the first one.
            return;
        }

        // Otherwise initialize it for telemetry analytics purposes
        DateTime firstLaunchDate =
            desktopSettingsProvider.LornetecFirstLaunchDate
            ?? (desktopSettingsProvider.LornetecFirstLaunchDate = DateTime.Now).Value;
    }
}
