using CommandLine;

namespace Lornetec.CompareTool.CommandLineOptions
{
    /// <summary>
    /// These options are required when the desktop app is run as a result of a Velopack
    /// upgrade or install.
    /// </summary>
    public class VelopackOptions : ICommandLineOptions
    {
        /// <summary>
        /// All Velopack options are hidden because they are supplied by the installer or updater,
        /// not typed by users.
        /// </summary>
        [Option("veloapp-version", Group = "Velopack", Hidden = true)]
        public bool Version { get; init; }

        /// <summary>
        /// The string options carry a value supplied with the flag; null means the flag was absent.
        /// </summary>
        [Option("veloapp-install", Group = "Velopack", Hidden = true)]
        public string? Install { get; init; }

        [Option("veloapp-obsolete", Group = "Velopack", Hidden = true)]
        public string? Obsolete { get; init; }

        [Option("veloapp-updated", Group = "Velopack", Hidden = true)]
        public string? Updated { get; init; }

        [Option("veloapp-uninstall", Group = "Velopack", Hidden = true)]
        public string? Uninstall { get; init; }
    }
}
