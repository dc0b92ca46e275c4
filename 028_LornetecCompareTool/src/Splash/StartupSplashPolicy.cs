using System;
using Lornetec.CompareTool.CommandLineOptions;
using Lornetec.CompareTool.Configuration;

namespace Lornetec.CompareTool.Splash
{
    /// <summary>
    /// Decides whether a launch shows the startup splash: every launch does except a silent start.
    /// </summary>
    public static class StartupSplashPolicy
    {
        /// <summary>
        /// A silent start opens no window: the <c>lornetec://silent</c> launch, or a launch by Windows at
        /// startup (<c>--startup-windows</c>) while the start-with-Windows setting is Silent. The setting is
        /// read only for a Windows-startup launch.
        /// </summary>
        public static bool IsSilentStart(OtherDesktopOptions options, Func<WindowsStartOnStartupOptions> readStartOnStartup)
        {
            return options.SilentStartUp
                || (options.StartupWindows && readStartOnStartup() == WindowsStartOnStartupOptions.Silent);
        }

        /// <summary>
        /// Options other than <see cref="OtherDesktopOptions"/> never ask for a silent start, so they show the splash.
        /// </summary>
        public static bool ShouldShow(ICommandLineOptions options, Func<WindowsStartOnStartupOptions> readStartOnStartup)
        {
            return !(options is OtherDesktopOptions otherOptions && IsSilentStart(otherOptions, readStartOnStartup));
        }
    }
}
