/*
 * Command-line options parsed with the CommandLine library: two optional scope values for
 * initializing or cleaning up integrations, and a hidden switch.
 */
using System.Reflection;

using CommandLine;


namespace Lornetec.CompareTool
{
    [Obfuscation(Exclude = true)]
    internal sealed class DesktopCliOptions
    {
        [Option('i', "initialize", Required = false, HelpText = "Installs Word and Outlook Add-ins, Windows Context Menu, and Lornetec URL scheme. Choose 'User' to initialize for the current user or 'System' for all users on this machine. The application will exit after initialization.")]
        public CliInitOptions? Initialize { get; set; }

        [Option("cleanup-init", Required = false, HelpText = "Cleans up previously initialized settings, including Word and Outlook Add-ins, Windows Context Menu, and Lornetec URL scheme. Specify 'User' to clean settings for the current user or 'System' for all users. The application will exit after cleanup.")]
        public CliInitOptions? CleanupInit { get; set; }

        /// <summary>
        /// Hidden keeps this switch out of generated help; it is false unless passed.
        /// </summary>
        [Option("withCefDebug", Required = false, Hidden = true)]
        public bool WithCefDebug { get; set; }
    }
}
